/*
 * Animates each move on a timer and, once a match move lands, records it, checks whether the game
 * is over and passes the turn to the next engine through USI commands. In replay mode the same
 * timer steps through the kifu one move at a time. Engine commands are built from positionCmdStr,
 * which grows one move at a time during a match, or from a fresh string covering moves up to tesu,
 * plus time arguments worked out from matchInfo and timeInfo. At game end, matchInfo's result
 * fields are filled first, then the kifu is saved, the result is listed, engines get gameover and
 * quit, and seriesTimer schedules the next game, analysis or problem. Batch analysis and problem
 * solving reuse the same timer and file-writing path.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Media;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Shogidokoro.Properties;

namespace Shogidokoro
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Steps one animation frame per tick, using animationInfo.Count as the frame counter.
        /// Count 0 prepares the bitmaps, counts 1 to DivAllCount move the piece, and the next tick
        /// finishes. In Match mode, finishing commits the move and decides the game. In Replay
        /// mode, finishing moves the kifu selection and then either stops or pauses before the next
        /// move.
        /// </summary>
        private void animationTimer_Tick(object sender, EventArgs e)
        {
            if (boardMode == BoardMode.Match)
            {
                if (animationInfo.Count == 0)
                {
                    byte pieceType = animationInfo.Te.Piece;

                    // The background under the source square is captured, and its rectangle
                    // becomes the first "previous" rectangle, so the first moving frame also
                    // repaints the square the piece leaves.
                    moveKomaInfo.MovingKomaPrevRect = MakeMovingBackBitmap(animationInfo.FromSuji, animationInfo.FromDan, pieceType, false);
                    this.movingKomaBitmap = GetKomaBitmap(pieceType);

                    animationInfo.Count++;
                    return;
                }

                if (animationInfo.Count <= animationInfo.DivAllCount)
                {
                    // animating
                    Rectangle fromRect = GetMasuRect(animationInfo.FromSuji, animationInfo.FromDan);
                    Rectangle toRect = GetMasuRect(animationInfo.ToSuji, animationInfo.ToDan);

                    // The center starts at the source square's center and moves by
                    // Count/DivAllCount of the offset between the two squares. Example: from Left
                    // 100, Right 140 to Left 180, with DivAllCount 4 and Count 2, x = 120 + 80*2/4
                    // = 160. The multiplication comes before the division, so the integer division
                    // only truncates the final result.
                    int x = (fromRect.Left + fromRect.Right) / 2 + (toRect.Left - fromRect.Left) * animationInfo.Count / animationInfo.DivAllCount;
                    int y = (fromRect.Top + fromRect.Bottom) / 2 + (toRect.Top - fromRect.Top) * animationInfo.Count / animationInfo.DivAllCount;
                    moveKomaInfo.MovingKomaRect = new Rectangle(x - this.komaSize.Width / 2, y - this.komaSize.Height / 2,
                                                                this.komaSize.Width, this.komaSize.Height);
                    
                    // One invalidation covers both where the piece was and where it is now, so the
                    // old frame is erased and the new one drawn together. The new rectangle then
                    // becomes the previous rectangle for the next tick.
                    moveKomaInfo.InvalidRect = Rectangle.Union(moveKomaInfo.MovingKomaPrevRect, moveKomaInfo.MovingKomaRect);
                    moveKomaInfo.MovingKomaPrevRect = moveKomaInfo.MovingKomaRect;
                    moveKomaInfo.RedrawInvalidRect = true;
                    this.boardPictureBox.Invalidate(moveKomaInfo.InvalidRect);

                    animationInfo.Count++;
                    return;
                }

                // animation end now
                animationTimer.Stop();
                // The paint flag is cleared here because the piece is no longer moving; it is set
                // again only on the next moving frame.
                moveKomaInfo.RedrawInvalidRect = false;

                // ponder infoview
                int processNum = animationInfo.ProcessNum;
                if (this.processInfo[processNum].Ponder)
                {
                    // Only a pondering engine gets the line string added to its info view, read
                    // against the position as it stands now.
                    this.infoViewControl[processNum].AddInfoIfPonder(animationInfo.LineStr, this.kyokumen, isJapanese);
                }

                // The move is committed unless an illegal action was flagged against the other
                // process and no interrupt was pressed. An illegal action by the moving process
                // itself, or a pending interrupt, still records the move.
                if (!animationInfo.IsActionIllegal ||
                    (animationInfo.IsActionIllegal && animationInfo.IllegalActionProcessNum == processNum) ||
                    animationInfo.IsInterruptPressed)
                {
                    AddMove(animationInfo.Te);
                    AddScoreIfEngine(processNum, animationInfo.Te);
                    AddScoreAndPvAsCommentIfNeeded(processNum);
                    
                    SetTebanLabel();
                    // CheckSennichite treats the last kyokumenList entry as the current position,
                    // so it runs after the move and its score are recorded.
                    CheckSennichite();

                    // Legal moves are regenerated for the new position. The result array is reused
                    // below to validate the ponder move. A count of zero ends the game as mate
                    // only in human-versus-engine play.
                    possibleMoves = kyokumen.MakeLegalMoves(possibleMoveArray);
                    if (possibleMoves == 0 && this.matchInfo.MatchType == MatchType.HumanToEngine)
                    {
                        SetGameEndInfo(EndReason.Mate);
                    }

                    // Passing true makes the jishogi ending an adjudicated draw. Example: with
                    // DrawMoves 256, reaching tesu 256 ends the game as a draw.
                    if (!matchInfo.IsGameEnded && matchOptionPref.AdjudicateDraw && tesu >= matchOptionPref.DrawMoves)
                    {
                        SetGameEndInfo(EndReason.Jishogi, true);
                    }

                    // Sudden death applies only when there is neither byoyomi nor increment.
                    // IsTurnSente now refers to the side about to move, so that side's remaining
                    // time is checked. Example: AvailableTime 600 and 600 seconds spent gives 0,
                    // which ends the game as Timeup against the side to move.
                    if (!matchInfo.IsGameEnded && matchOptionPref.LoseTimeout && matchInfo.ByoyomiTime == 0 && matchInfo.IncrementTime == 0)
                    {
                        // フィッシャールールではなく切れ負けが選択されているなら
                        if (matchInfo.AvailableTime - (kyokumen.IsTurnSente ? timeInfo.SenteSpentTime : timeInfo.GoteSpentTime) <= 0)
                        {
                            // 次の手番の持ち時間がなくなれば負け
                            SetGameEndInfo(EndReason.Timeup);
                        }
                    }
                }

                animationInfo.AnimatingNow = false;
                this.rotateBoardViewToolStripMenuItem.Enabled = true;

                // The interrupt path finishes the whole game here and returns before the ponder
                // and engine-handoff steps. It also clears the illegal-action state so it does not
                // carry into the next game.
                if (animationInfo.IsInterruptPressed) // send interrupt
                {
                    animationInfo.IsInterruptPressed = false;

                    SetGameEndInfo(EndReason.Interrupt);
                    AddNullMove(NullMoveType.CHUDAN);

                    SaveKifuIfAuto();
                    AddGameResult();

                    SetSeriesLabel(true);
                    SetBoardMode(BoardMode.Normal);

                    if (this.matchInfo.IsTournament)
                    {
                        this.tournamentResultForm.UpdatePairListView();
                    }

                    // If the game was interrupted while an illegal action was pending, only the
                    // flags are cleared; no illegal-action comment is written.
                    if (animationInfo.IsActionIllegal)
                    {
                        animationInfo.IsActionIllegal = false;
                        animationInfo.IllegalActionProcessNum = -1;
                        animationInfo.IllegalActionStr = "";
                    }

                    return;
                }

                if (animationInfo.IsActionIllegal)
                {
                    // A null move is added here, so the game-end block below sees a null move as
                    // last and neither adds another nor redraws the board.
                    SetGameEndInfo(EndReason.IllegalAction);
                    AddNullMove(NullMoveType.ILLEGAL_ACTION);
                    string sideText = processInfo[animationInfo.IllegalActionProcessNum].WhichSide == Koma.SENTE ? "Sente" : "Gote";
                    // The side name comes from the offending process's WhichSide. The comment is
                    // committed through the same handler the comment button uses.
                    commentRichTextBox.Text = string.Format(illegalActionStr, sideText, animationInfo.IllegalActionStr);
                    updateCommentButton_Click(null, null);

                    animationInfo.IsActionIllegal = false;
                    animationInfo.IllegalActionProcessNum = -1;
                    animationInfo.IllegalActionStr = "";
                }

                if (!matchInfo.IsGameEnded)
                {
                    // A pondering engine that predicted a move is told to ponder on it only if
                    // that move is legal in the new position. Otherwise the prediction is dropped
                    // so it cannot be sent later.
                    if (this.processInfo[processNum].Ponder && !this.processInfo[processNum].PonderStr.Equals(""))
                    {
                        Te ponderMove = KifuUtil.SFENMoveStringToTe(this.processInfo[processNum].PonderStr, kyokumen);

                        if (MoveUtil.IsMoveValid(ponderMove, possibleMoveArray, possibleMoves))
                        {
                            this.infoViewControl[processNum].ClearCurrentInfoAndList(false);
                            SendPositionAndGo(processNum, this.processInfo[processNum].PonderStr);
                        }
                        else
                        {
                            this.processInfo[processNum].PonderStr = "";
                        }
                    }

                    ResetByoyomiZeroIfNeeded();
                    EnableMatchControls();
                }

                // The game ends, and a closing null move is added unless the interrupt or
                // illegal-action path already added one. Sennichite and perpetual check get
                // SENNICHITE plus a comment, Jishogi gets JISHOGI with the draw-moves comment,
                // Timeup gets TIME_UP, and any other reason gets TORYO.
                if (matchInfo.IsGameEnded)
                {
                    if (!MoveUtil.IsNullMoveLast(moveList))
                    {
                        UpdateCurrentBitmap(animationInfo.Te);
                        this.boardPictureBox.Refresh();

                        if (matchInfo.EndReason != EndReason.Jishogi && matchInfo.EndReason != EndReason.Timeup)
                        {
                            bool isSennichite = matchInfo.EndReason == EndReason.Sennichite || matchInfo.EndReason == EndReason.OuteSennichite;
                            AddNullMove(isSennichite ? NullMoveType.SENNICHITE : NullMoveType.TORYO);
                            if (isSennichite)
                            {
                                SetCommentSennichite();
                            }
                        }
                        else if (matchInfo.EndReason == EndReason.Jishogi)
                        {
                            AddNullMove(NullMoveType.JISHOGI);
                            commentRichTextBox.Text = string.Format(Resources.EndCommentAdjudicatedDraw, matchOptionPref.DrawMoves);
                            updateCommentButton_Click(null, null);
                        }
                        else
                        {
                            AddNullMove(NullMoveType.TIME_UP);
                            commentRichTextBox.Text = Resources.EndCommentTimeout;
                            updateCommentButton_Click(null, null);
                        }
                    }

                    // Saving and listing the result come before gameover is sent.
                    // Human-versus-engine play returns to normal mode and starts resultTimer;
                    // other match types update the series counters, which start seriesTimer.
                    SaveKifuIfAuto();
                    AddGameResult();
                    SendFinishToEngine();

                    if (matchInfo.MatchType == MatchType.HumanToEngine)
                    {
                        SetBoardMode(BoardMode.Normal);
                        resultTimer.Start();
                    }
                    else
                    {
                        UpdateSeriesInfo();
                    }
                }
                else if (matchInfo.MatchType == MatchType.EngineToEngine)
                {
                    // The processes are numbered 0 and 1, so 1 - processNum is the opponent who
                    // moves next.
                    int opProcessNum = 1 - processNum;

                    string ponderStr = this.processInfo[opProcessNum].PonderStr;

                    if (!ponderStr.Equals(""))
                    {
                        // The opponent predicted the move just played, so ponderhit lets it keep
                        // its current search.
                        if (animationInfo.BestmoveStr.Equals(ponderStr))
                        {
                            this.infoViewControl[opProcessNum].ClearPonderInfo();
                            SendToEngine(opProcessNum, "ponderhit");
                        }
                        else
                        {
                            // The prediction missed, so the opponent is stopped and told to ignore
                            // the bestmove that answers the stop.
                            this.processInfo[opProcessNum].IgnoreNextBestmove = true;
                            SendToEngine(opProcessNum, "stop");
                        }

                        this.processInfo[opProcessNum].PonderStr = "";
                    }
                    else
                    {
                        // The opponent was not pondering, so it gets a fresh position and go with
                        // its info view cleared.
                        this.infoViewControl[opProcessNum].ClearCurrentInfoAndList(true);
                        SendPositionAndGo(opProcessNum, "");
                    }
                }

                if (!MoveUtil.IsNullMoveLast(moveList))
                {
                    // If the board or piece style changed during the animation, the board is fully
                    // redrawn, and the base bitmap is rebuilt only for a board change. Otherwise
                    // only the squares touched by the move are updated.
                    if (animationInfo.IsBoardTypeChanged || animationInfo.IsKomaTypeChanged)
                    {
                        if (animationInfo.IsBoardTypeChanged)
                        {
                            MakeBaseBitmap();
                            animationInfo.IsBoardTypeChanged = false;
                        }

                        DrawCurrentBitmap();
                        animationInfo.IsKomaTypeChanged = false;
                    }
                    else
                    {
                        UpdateCurrentBitmap(animationInfo.Te);
                    }

                    this.boardPictureBox.Refresh();
                }

                // The piece sound plays only in human-versus-engine play, and only if the chosen
                // sound file exists on disk.
                if (matchInfo.MatchType == MatchType.HumanToEngine && viewPref.PlayKomaoto && File.Exists(komaotoTempPath[viewPref.KomaotoNum]))
                {
                    SoundPlayer player = new SoundPlayer(komaotoTempPath[viewPref.KomaotoNum]);
                    player.Play();
                }
            }
            else if (boardMode == BoardMode.Replay)
            {
                if (animationInfo.Count == 0)
                {
                    // Forward replay animates the next move, moveList[tesu]. Backward replay
                    // animates the move being undone, moveList[tesu - 1], from its destination
                    // back to its source.
                    Te te = this.isKifuReplayForward ? moveList[tesu] : moveList[tesu - 1];
                    animationInfo.SetReplayInfo(te, this.isKifuReplayForward, viewPref.ReplaySpeed);

                    byte pieceType = animationInfo.Te.Piece;

                    if (this.isKifuReplayForward)
                    {
                        moveKomaInfo.MovingKomaPrevRect = MakeMovingBackBitmap(animationInfo.FromSuji, animationInfo.FromDan, pieceType, false);
                    }
                    else
                    {
                        // Going backward, the background is captured at the destination and the
                        // source square is invalidated. The turn label is toggled now, except for
                        // a null move.
                        moveKomaInfo.MovingKomaPrevRect = MakeMovingBackBitmapForReverse(animationInfo.ToSuji, animationInfo.ToDan, pieceType);
                        Rectangle toRect = GetMasuRect(animationInfo.FromSuji, animationInfo.FromDan);
                        this.boardPictureBox.Invalidate(toRect);

                        if (!animationInfo.Te.IsNullMove)
                        {
                            ToggleTebanLabel();
                        }
                    }

                    this.movingKomaBitmap = GetKomaBitmap(pieceType);

                    animationInfo.Count++;
                    return;
                }

                if (animationInfo.Count <= animationInfo.DivAllCount)
                {
                    // animating
                    if (!animationInfo.Te.IsNullMove)
                    {
                        Rectangle fromRect = GetMasuRect(animationInfo.FromSuji, animationInfo.FromDan);
                        Rectangle toRect = GetMasuRect(animationInfo.ToSuji, animationInfo.ToDan);

                        int x = (fromRect.Left + fromRect.Right) / 2 + (toRect.Left - fromRect.Left) * animationInfo.Count / animationInfo.DivAllCount;
                        int y = (fromRect.Top + fromRect.Bottom) / 2 + (toRect.Top - fromRect.Top) * animationInfo.Count / animationInfo.DivAllCount;
                        moveKomaInfo.MovingKomaRect = new Rectangle(x - this.komaSize.Width / 2, y - this.komaSize.Height / 2,
                                                                    this.komaSize.Width, this.komaSize.Height);

                        moveKomaInfo.InvalidRect = Rectangle.Union(moveKomaInfo.MovingKomaPrevRect, moveKomaInfo.MovingKomaRect);
                        moveKomaInfo.MovingKomaPrevRect = moveKomaInfo.MovingKomaRect;
                        moveKomaInfo.RedrawInvalidRect = true;
                        this.boardPictureBox.Invalidate(moveKomaInfo.InvalidRect);
                    }

                    animationInfo.Count++;
                    return;
                }

                // One tick after the last frame, CurrTesu moves by one in the replay direction and
                // the list selection follows it.
                if (animationInfo.Count == animationInfo.DivAllCount + 1)
                {
                    // animation end
                    animationInfo.CurrTesu += this.isKifuReplayForward ? 1 : -1;
                    this.kifuListBox.SelectedIndex = animationInfo.CurrTesu;

                    // Replay stops at the last list item when going forward, at item 0 when going
                    // backward, or whenever stop is pressed. Otherwise the next tick is delayed by
                    // SleepTime as a pause between moves.
                    if ((this.isKifuReplayForward && animationInfo.CurrTesu == this.kifuListBox.Items.Count - 1) ||
                        (!this.isKifuReplayForward && animationInfo.CurrTesu == 0 || animationInfo.IsStopPressed))
                    {
                        StopAnimation();
                        return;
                    }

                    this.animationTimer.Interval = animationInfo.SleepTime;
                    animationInfo.Count++;
                    return;
                }

                // After the pause the tick interval returns to 25 ms. Stop is checked once more
                // before Init starts the next move's cycle from the current tesu.
                this.animationTimer.Interval = 25;

                if (animationInfo.IsStopPressed)
                {
                    StopAnimation();
                    return;
                }

                animationInfo.Init(this.tesu);
            }
        }

        /// <summary>
        /// The timer stops first, so no further tick runs while the flags are reset and the board
        /// returns to normal mode.
        /// </summary>
        private void StopAnimation()
        {
            animationTimer.Stop();
            moveKomaInfo.RedrawInvalidRect = false;
            animationInfo.AnimatingNow = false;
            animationInfo.IsStopPressed = false;
            SetBoardMode(BoardMode.Normal);
        }

        /// <summary>
        /// Keeps positionCmdStr in step with moveList, and must be called after each move is added.
        /// When the string is empty, it is rebuilt from scratch: startpos for a reset Hirate game
        /// or a first position equal to a default Kyokumen, otherwise the SFEN of kyokumenList[0]
        /// with move number 1, followed by every move. When the string is not empty, only the last
        /// move is appended. Example: "position startpos" becomes "position startpos moves m1", and
        /// later "... moves m1 m2".
        /// </summary>
        private void AddMoveToPositionCmdStr()
        {
            if (positionCmdStr.Equals(""))
            {
                if ((matchInfo.ResetPosition && matchInfo.Teaiwari == Teaiwari.Hirate) ||
                    kyokumenList[0].Equals(new Kyokumen()))
                {
                    positionCmdStr = "position startpos";
                }
                else
                {
                    positionCmdStr = "position sfen " + kyokumenList[0].GetSFENString() + " 1";
                }

                if (moveList.Count > 0)
                {
                    positionCmdStr += " moves";

                    foreach (Te te in moveList)
                    {
                        positionCmdStr += " " + KifuUtil.MoveToSFENString(te);
                    }
                }
            }
            else
            {
                Te lastMove = MoveUtil.GetLastMove(moveList);

                // Before the first move the string has no " moves " token, so " moves" is added
                // once. After that the token is found and only the move is appended.
                if (positionCmdStr.IndexOf(" moves ") == -1)
                {
                    positionCmdStr += " moves";
                }

                positionCmdStr += " " + KifuUtil.MoveToSFENString(lastMove);
            }
        }

        /// <summary>
        /// Builds the command from scratch with only the first tesu moves, so it describes the
        /// position on screen rather than the end of moveList. Unlike AddMoveToPositionCmdStr, it
        /// uses startpos only when the first position equals a default Kyokumen.
        /// </summary>
        private string GetPositionCmdStrWithMoves()
        {
            string command;

            if (kyokumenList[0].Equals(new Kyokumen()))
            {
                command = "position startpos";
            }
            else
            {
                command = "position sfen " + kyokumenList[0].GetSFENString() + " 1";
            }

            if (tesu > 0)
            {
                command += " moves";

                for (int i = 0; i < tesu; i++)
                {
                    Te te = moveList[i];
                    command += " " + KifuUtil.MoveToSFENString(te);
                }
            }

            return command;
        }

        public void SendToEngine(int processNum, string command)
        {
            // The log shows engines numbered from 1, while processInfo indices start at 0.
            debugForm.AppendLogText(string.Format(">{0}:{1}", processNum + 1, command));
            this.processInfo[processNum].Process.StandardInput.WriteLine(command);
        }

        /// <summary>
        /// When ponderStr is not empty, the predicted move is appended only to a local copy of
        /// positionCmdStr, so the shared string keeps the real moves only.
        /// </summary>
        private void SendPositionAndGo(int num, string ponderStr)
        {
            string positionCmd = positionCmdStr;
            string goCmd = "go";

            if (!ponderStr.Equals(""))
            {
                positionCmd += " " + ponderStr;
                goCmd += " ponder";
            }

            SendToEngine(num, positionCmd);

            // Remaining times are in seconds. With an increment, GetIncrementedTime adds each
            // side's accumulated increments, which depend on the move count and on who moved
            // first. Negative results are raised to 0 before conversion to milliseconds.
            int senteLeftTime = matchInfo.AvailableTime - timeInfo.SenteSpentTime;
            int goteLeftTime = matchInfo.AvailableTime - timeInfo.GoteSpentTime;
            string goString;

            if (matchInfo.IncrementTime > 0)
            {
                int senteAddedTime;
                int goteAddedTime;

                TimeUtil.GetIncrementedTime(moveList.Count, kyokumenList[0].IsTurnSente, matchInfo.IncrementTime, out senteAddedTime, out goteAddedTime);

                senteLeftTime += senteAddedTime;
                goteLeftTime += goteAddedTime;
            }

            senteLeftTime = Math.Max(senteLeftTime, 0);
            goteLeftTime = Math.Max(goteLeftTime, 0);

            goString = "";

            // Byoyomi format is used when byoyomi is set or there is no increment, so sudden death
            // sends byoyomi 0. Otherwise the same increment goes to both sides. Example:
            // AvailableTime 600, Sente spent 125 and byoyomi 10 give btime 475000 and byoyomi
            // 10000.
            if (matchInfo.ByoyomiTime > 0 || matchInfo.IncrementTime == 0)
            {
                goString = string.Format("{0} btime {1} wtime {2} byoyomi {3}", goCmd, senteLeftTime * 1000, goteLeftTime * 1000, matchInfo.ByoyomiTime * 1000);
            }
            else
            {
                goString = string.Format("{0} btime {1} wtime {2} binc {3} winc {3}", goCmd, senteLeftTime * 1000, goteLeftTime * 1000, matchInfo.IncrementTime * 1000);
            }

            SendToEngine(num, goString);
        }

        private void SendPositionAndGoMate()
        {
            // A mate search always runs on engine 0 against the current position, with its limit
            // in milliseconds or infinite.
            string positionCmd = "position sfen " + kyokumen.GetSFENString() + " 1";
            SendToEngine(0, positionCmd);

            string goString = "go mate ";

            if (problemPref.IsInfinite)
            {
                goString += "infinite";
            }
            else
            {
                goString += (problemPref.LimitTime * 1000).ToString();
            }

            SendToEngine(0, goString);
        }

        private void SendPositionAndGoForAnalyze()
        {
            // Marks engine 0 as thinking and blocks the next analysis request until this one is
            // answered, then switches the interrupt button to its analysis form.
            analyzeInfo.Status = AnalyzeEngineStatus.Thinking;
            analyzeInfo.ReadyToNextAnalyze = false;
            toolUndoButton.Enabled = true;
            toolInterruptButton.Enabled = true;
            toolInterruptButton.Image = interruptButtonImage;
            toolInterruptButton.ToolTipText = Resources.AnalyzingInterrupt;
            toolInterruptButton.Visible = false;
            toolInterruptButton.Visible = true;
            this.infoViewControl[0].SetEngineName(this.analyzePref.Engine.NameWithSuffix, 0);

            string positionCmd = GetPositionCmdStrWithMoves();
            SendToEngine(0, positionCmd);

            string goString = "go ";

            if (analyzePref.IsInfinite)
            {
                goString += "infinite";
            }
            else
            {
                // A fixed time per position is expressed as zero main time plus byoyomi.
                goString += "btime 0 wtime 0 byoyomi " + (analyzePref.LimitTime * 1000).ToString();
            }

            SendToEngine(0, goString);
        }

        private void SendPositionAndGoForAnalyzeGame()
        {
            // The position string is built only when it is empty, so later calls reuse it
            // unchanged until it is cleared.
            if (positionCmdStr.Equals(""))
            {
                positionCmdStr = GetPositionCmdStrWithMoves();
            }
            SendToEngine(0, positionCmdStr);

            SendToEngine(0, "go btime 0 wtime 0 byoyomi " + (analyzeGamePref.TimePerMove * 1000).ToString());
        }

        private void SendFinishToEngine()
        {
            // Each of the two engine slots that exists gets win, lose or draw according to its
            // side. An Interrupt status sends no gameover.
            for (int i = 0; i < 2; i++)
            {
                if (processInfo[i] != null)
                {
                    if ((matchInfo.EndStatus == EndStatus.WinSente && processInfo[i].WhichSide == Koma.SENTE) ||
                        (matchInfo.EndStatus == EndStatus.WinGote && processInfo[i].WhichSide == Koma.GOTE))
                    {
                        SendToEngine(i, "gameover win");
                    }
                    else if ((matchInfo.EndStatus == EndStatus.WinSente && processInfo[i].WhichSide == Koma.GOTE) ||
                             (matchInfo.EndStatus == EndStatus.WinGote && processInfo[i].WhichSide == Koma.SENTE))
                    {
                        SendToEngine(i, "gameover lose");
                    }
                    else if (matchInfo.EndStatus == EndStatus.Draw)
                    {
                        SendToEngine(i, "gameover draw");
                    }

                    // Engines quit only after the last game of the series, and never in Floodgate
                    // mode.
                    if (matchInfo.CurrGameIndex == matchInfo.SeriesGames && !matchInfo.IsFloodgate)
                    {
                        SendToEngine(i, "quit");
                    }
                }
            }

            if (viewPref.ClearLog)
            {
                debugForm.ClearLogText();
            }
        }

        /// <summary>
        /// Positions with the same side to move lie two entries apart, so the scan walks back from
        /// Count-3 in steps of 2. The current position counts as the first occurrence, and the
        /// fourth equal hash triggers sennichite. Example: matches at entries 8, 4 and 0 against
        /// entry 12 give count 4 at i = 0.
        /// </summary>
        private void CheckSennichite()
        {
            int count = 1;
            UInt64 currHash = kyokumenList[kyokumenList.Count - 1].HashValue;
            byte sikoFlag = kyokumenList[kyokumenList.Count - 1].Turn;

            for (int i = kyokumenList.Count - 3; i >= 0; i -= 2)
            {
                if (kyokumenList[i].HashValue == currHash)
                {
                    if ((++count) == 4)
                    {
                        // 王手の千日手
                        if (kyokumenList[kyokumenList.Count - 1].IsCheck)
                        {
                            for (int j = kyokumenList.Count - 3; j >= i; j -= 2)
                            {
                                if (!kyokumenList[j].IsCheck)
                                {
                                    break;
                                }
                                else if (j <= i)
                                {
                                    EndStatus status = sikoFlag == Koma.SENTE ? EndStatus.WinSente : EndStatus.WinGote;
                                    SetGameEndInfoOuteSennichite(status);
                                    return;
                                }
                            }
                        }
                        else if (kyokumenList[kyokumenList.Count - 2].IsCheck)
                        {
                            for (int j = kyokumenList.Count - 4; j >= i; j -= 2)
                            {
                                if (!kyokumenList[j].IsCheck)
                                {
                                    break;
                                }
                                else if (j <= i + 1)
                                {
                                    EndStatus status = sikoFlag == Koma.SENTE ? EndStatus.WinGote : EndStatus.WinSente;
                                    SetGameEndInfoOuteSennichite(status);
                                    return;
                                }
                            }
                        }

                        // If neither perpetual-check case holds, the fourth repetition is a plain
                        // sennichite, which is a draw.
                        SetGameEndInfo(EndReason.Sennichite);
                        return;
                    }
                }
            }
        }

        private void AddScoreIfEngine(int processNum, Te te)
        {
            if (IsEngineMatch())
            {
                // Engine-versus-engine play takes the score of whichever engine moved. Otherwise
                // only process 0 supplies a score and other moves get 0, so the graph still gets
                // one entry per move.
                if (matchInfo.MatchType == MatchType.EngineToEngine || processNum == 0)
                {
                    int score = infoViewControl[processNum].GetScore();
                    graphControl.AddScore(score, te);
                }
                else
                {
                    graphControl.AddScore(0, te);
                }
            }
        }

        private void SetGameEndInfo(EndReason reason)
        {
            SetGameEndInfo(reason, false);
        }

        /// <summary>
        /// The winner is worked out from the side to move in kyokumen. Mate, Resign, Timeup and
        /// IllegalMove lose for the side to move. Unadjudicated Jishogi and IllegalAction win for
        /// the side to move. Adjudicated Jishogi and Sennichite are draws. Any other reason leaves
        /// EndStatus and ResultMessage as they were.
        /// </summary>
        private void SetGameEndInfo(EndReason reason, bool adjudicateDraw)
        {
            matchInfo.IsGameEnded = true;
            matchInfo.EndReason = reason;

            if (reason == EndReason.Interrupt)
            {
                matchInfo.EndStatus = EndStatus.Interrupt;
                matchInfo.ResultMessage = Resources.GameInterrupted;
            }
            else if (reason == EndReason.Mate || reason == EndReason.Resign || reason == EndReason.Timeup || reason == EndReason.IllegalMove)
            {
                matchInfo.EndStatus = kyokumen.IsTurnSente ? EndStatus.WinGote : EndStatus.WinSente;
                matchInfo.ResultMessage = KomaochiUtil.GetWinString(kyokumenList[0], matchInfo.EndStatus);
            }
            else if ((reason == EndReason.Jishogi && !adjudicateDraw) || reason == EndReason.IllegalAction)
            {
                matchInfo.EndStatus = kyokumen.IsTurnSente ? EndStatus.WinSente : EndStatus.WinGote;
                matchInfo.ResultMessage = KomaochiUtil.GetWinString(kyokumenList[0], matchInfo.EndStatus);
            }
            else if (reason == EndReason.Jishogi & adjudicateDraw)
            {
                matchInfo.EndStatus = EndStatus.Draw;
                matchInfo.ResultMessage = Resources.AdjudicatedDraw;
            }
            else if (reason == EndReason.Sennichite)
            {
                matchInfo.EndStatus = EndStatus.Draw;
                matchInfo.ResultMessage = Resources.Sennichite;
            }
        }

        /// <summary>
        /// Perpetual check sets its status directly, because the loser was already decided by
        /// CheckSennichite. The message is the check-repeat text followed by the win text.
        /// </summary>
        private void SetGameEndInfoOuteSennichite(EndStatus status)
        {
            matchInfo.IsGameEnded = true;
            matchInfo.EndReason = EndReason.OuteSennichite;
            matchInfo.EndStatus = status;
            matchInfo.ResultMessage = Resources.CheckRepeat;
            matchInfo.ResultMessage += KomaochiUtil.GetWinString(kyokumenList[0], matchInfo.EndStatus);
        }

        private void SetCommentSennichite()
        {
            // A draw status means plain sennichite; a win status means perpetual check, whose
            // comment names the winner.
            if (matchInfo.EndStatus == EndStatus.Draw) // 普通の千日手
            {
                commentRichTextBox.Text = Resources.EndStatusDraw;
            }
            else // 王手の千日手
            {
                commentRichTextBox.Text = KomaochiUtil.GetEndCommentCheckRepeat(kyokumenList[0], matchInfo.EndStatus);
            }

            updateCommentButton_Click(null, null);
        }
        
        private void UpdateSeriesInfo()
        {
            // In odd-numbered games, or when turns do not alternate, wins go to the counter of the
            // side that won. In even-numbered games with alternating turns the sides are swapped,
            // so each win is credited to the opposite counter. Any other status counts as a draw.
            if (matchInfo.CurrGameIndex % 2 == 1 || !matchInfo.AlternateTurn)
            {
                if (matchInfo.EndStatus == EndStatus.WinSente)
                {
                    seriesInfo.SenteWinCount++;
                }
                else if (matchInfo.EndStatus == EndStatus.WinGote)
                {
                    seriesInfo.GoteWinCount++;
                }
                else
                {
                    seriesInfo.DrawCount++;
                }
            }
            else
            {
                if (matchInfo.EndStatus == EndStatus.WinSente)
                {
                    seriesInfo.GoteWinCount++;
                }
                else if (matchInfo.EndStatus == EndStatus.WinGote)
                {
                    seriesInfo.SenteWinCount++;
                }
                else
                {
                    seriesInfo.DrawCount++;
                }
            }

            SetSeriesLabel(false);

            if (matchInfo.IsTournament)
            {
                tournamentResultForm.UpdateSeriesInfo(seriesInfo);
            }

            // A 5-second pause comes before the next game of the series, and a 100 ms one after
            // the last game. For a network P2P server, CurrGameIndex is then pushed past
            // SeriesGames.
            if (matchInfo.CurrGameIndex < matchInfo.SeriesGames)
            {
                seriesTimer.Interval = 5000;
            }
            else
            {
                seriesTimer.Interval = 100;

                if (matchInfo.MatchType == MatchType.EngineToNetwork && matchInfo.IsP2PServer)
                {
                    matchInfo.CurrGameIndex++;
                }
            }

            seriesTimer.Start();
        }

        private void UpdateAnalyzeGameInfo()
        {
            // The analysis engine is told the game is over and returns to USIOK so it can take the
            // next kifu.
            SendToEngine(0, "gameover lose");
            this.processInfo[0].Status = EngineStatus.USIOK;

            // CurrGameIndex counts from 1, so the path of the kifu just analyzed is at index
            // CurrGameIndex - 1. The result is written beside it with a .kfk extension.
            string path = analyzeGameInfo.PathList[analyzeGameInfo.CurrGameIndex - 1];
            string dir = Path.GetDirectoryName(path);

            string outPath;
            if (Directory.Exists(dir))
            {
                outPath = Path.Combine(dir, Path.GetFileNameWithoutExtension(path)) + ".kfk";
                SaveGameAnalysis(outPath);
                openSavePref.openGameAnalysisDir = analyzeGamePref.SearchPath;
            }
            else
            {
                // A missing folder stops the whole batch: the engine quits and the series label is
                // set with true, as on an interrupt.
                MessageBox.Show(Resources.NoSearchLocation, Resources.Stop, MessageBoxButtons.OK, MessageBoxIcon.Error);

                SendToEngine(0, "quit");
                SetSeriesLabel(true);
                SetBoardMode(BoardMode.Normal);
                return;
            }

            if (analyzeGameInfo.CurrGameIndex < analyzeGameInfo.SeriesGames)
            {
                seriesTimer.Start();
            }
            else
            {
                // Raising CurrGameIndex past SeriesGames marks the batch as finished before the
                // engine quits.
                analyzeGameInfo.CurrGameIndex++;

                SendToEngine(0, "quit");
                SetSeriesLabel(false);
                SetBoardMode(BoardMode.Normal);

                if (viewPref.ClearLog)
                {
                    debugForm.ClearLogText();
                }
            }
        }

        private void UpdateProblemInfo()
        {
            problemInfo.AddConsecutiveMessage();

            // A problem counts as solved unless its result message starts with the time-limit text
            // or the no-mate text.
            bool isMateProblem = !problemInfo.ResultMessage.StartsWith(Resources.UnableToSolveInTimeLimit) && !problemInfo.ResultMessage.StartsWith(Resources.NoMateProblem);

            string path = problemInfo.PathList[problemInfo.CurrGameIndex - 1];
            string dir = Path.GetDirectoryName(path);
            bool dirExists = Directory.Exists(dir);
            string outPath;
            string kifuStr;

            // A solved problem is written beside its source file in the chosen kifu format. An
            // unsolved one writes nothing when the folder exists, and the batch goes on.
            if (isMateProblem && dirExists)
            {
                outPath = Path.Combine(dir, Path.GetFileNameWithoutExtension(path)) + PathUtil.KifuTypeToExtension(problemPref.SavedType);
                kifuStr = MakeKifuString(problemPref.SavedType, true);
                File.WriteAllText(outPath, kifuStr, viewPref.SavedFileEncoding);

                SetCurrFilePath(outPath);
            }
            else if (!dirExists)
            {
                MessageBox.Show(Resources.NoSearchLocation, Resources.Stop, MessageBoxButtons.OK, MessageBoxIcon.Error);

                SendToEngine(0, "quit");
                SetSeriesLabel(true);
                SetBoardMode(BoardMode.Normal);
                return;
            }

            if (problemInfo.CurrGameIndex < problemInfo.SeriesGames)
            {
                seriesTimer.Start();
            }
            else
            {
                // After the last problem, the collected messages go to a timestamp-named text file
                // in SearchPath. The file is opened with the default application, and a missing
                // application is ignored.
                problemInfo.CurrGameIndex++;

                SendToEngine(0, "quit");
                SetSeriesLabel(false);
                SetBoardMode(BoardMode.Normal);

                problemInfo.AddFinishDate(false);
                string consecutiveFilePath = Path.Combine(problemPref.SearchPath, DateTime.Now.ToString("yyyyMMdd_HHmmss")) + ".txt";
                File.WriteAllText(consecutiveFilePath, problemInfo.ConsecutiveMessage, viewPref.SavedFileEncoding);
                try { Process.Start(consecutiveFilePath); } catch (System.ComponentModel.Win32Exception) { } // 開くアプリがない環境では開かない
            }
        }

        /// <summary>
        /// Saving is skipped without notice when auto-save is off or its folder does not exist.
        /// </summary>
        private void SaveKifuIfAuto()
        {
            if (!autoSavePref.IsAutoSave)
            {
                return;
            }

            if (!Directory.Exists(autoSavePref.Path))
            {
                return;
            }

            // The file name is the start time, both player names and the extension for the chosen
            // format. ValidFileName applies to the whole name before it is joined to the folder.
            string outName = string.Format("{0} {1} vs {2}{3}",
                                            matchInfo.StartTime.ToString("yyyyMMdd_HHmmss"),
                                            this.senteNameLabel.Text,
                                            this.goteNameLabel.Text,
                                            PathUtil.KifuTypeToExtension(autoSavePref.KifuType));

            outName = PathUtil.ValidFileName(outName);
            string outPath = Path.Combine(autoSavePref.Path, outName);

            string kifuStr = MakeKifuString(autoSavePref.KifuType, true);
            File.WriteAllText(outPath, kifuStr, viewPref.SavedFileEncoding);
        }

        private void AddGameResult()
        {
            // A limit of 0 disables the result list. The local tesu, counted by CountRealMoves,
            // shadows the field of the same name.
            if (viewPref.GameResultLimitCount > 0)
            {
                int tesu = MoveUtil.CountRealMoves(moveList);
                string kifuStr = MakeKifuString(KifuType.CSA, true, false, false);
                string scoreStr = graphControl.GetScoreListStr();
                bool isKomaochi = KomaochiUtil.IsKomaochi(kyokumenList[0]);
                GameResult gameResult = new GameResult(
                    matchInfo,
                    senteNameLabel.Text,
                    goteNameLabel.Text,
                    tesu,
                    isKomaochi,
                    kifuStr,
                    scoreStr
                    );

                gameResultList.Add(gameResult);

                // The oldest entries are dropped so that at most the limit remains. Example: limit
                // 100 and 101 entries removes 1 from the front. The form's list is cleared
                // whenever entries are dropped.
                if (gameResultList.Count > viewPref.GameResultLimitCount)
                {
                    gameResultList.RemoveRange(0, gameResultList.Count - viewPref.GameResultLimitCount);
                    gameResultForm.ClearList();
                }

                isGameResultListModified = true;

                if (matchInfo.IsTournament)
                {
                    tournamentResultForm.AddGameResult(gameResult);
                }
            }
        }

        /// <summary>
        /// With resetAll, the ended flag, the engine processes for the match type and the start
        /// time are reset. The board, kifu, graph, names, info views and legal moves are always
        /// reset. The first move goes to Sente in Hirate and to Gote in other handicaps.
        /// </summary>
        private void ReadyNextMatch(bool resetAll)
        {
            if (resetAll)
            {
                matchInfo.IsGameEnded = false;

                if (matchInfo.MatchType == MatchType.EngineToEngine)
                {
                    this.processInfo[0].ReadyNextMatch();
                    this.processInfo[1].ReadyNextMatch();
                }
                else if (matchInfo.MatchType == MatchType.EngineToNetwork)
                {
                    this.processInfo[0].ReadyNextMatch();
                }

                matchInfo.StartTime = DateTime.Now;
            }

            ClearKifuInfo();

            byte turn = (matchInfo.Teaiwari == Teaiwari.Hirate) ? Koma.SENTE : Koma.GOTE;
            kyokumen = new Kyokumen(Haichi.Ban[(int)matchInfo.Teaiwari], turn); // reset

            InitializeBoard();

            graphControl.Init(turn);

            ClearNameAndTimeInfo();

            this.infoViewControl[0].ClearAllInfo();
            this.infoViewControl[1].ClearAllInfo();

            possibleMoves = kyokumen.MakeLegalMoves(possibleMoveArray);
            // Clearing positionCmdStr makes the next AddMoveToPositionCmdStr, or the next game
            // analysis command, rebuild the string from the new first position.
            positionCmdStr = "";
        }
    }
}
