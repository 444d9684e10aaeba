/*
 * Runs what follows each finished move animation and each finished game: in match mode it records
 * the move, checks for mate, repetition, move-limit draws and timeouts, then either ends the game
 * or hands the turn to the next engine; in replay mode it steps through the kifu. The USI command
 * builders share `positionCmdStr`, which is grown one move at a time during a match and rebuilt
 * from `kyokumenList[0]` and `moveList` when empty. Game end goes through `SetGameEndInfo` or
 * `SetGameEndInfoOuteSennichite` into `matchInfo`, then through saving, result recording,
 * `gameover` messages and series counters, whose timers start the next game, analysis or problem.
 * Every engine message goes through `SendToEngine`, which drops it when the process is not
 * running.
 */
namespace ShogidokoroApple;
using Foundation;
using AppKit;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Text.RegularExpressions;
using UniformTypeIdentifiers;

public partial class MainViewController : NSViewController, INSSplitViewDelegate
{
    /// <summary>
    /// Called when the board finishes animating a move. In Match mode the order matters: the move
    /// is recorded before end checks; an interrupt ends the game and returns early; an illegal
    /// action is logged; pondering is restarted; then the game either finishes or the other engine
    /// is told to move. Replay mode advances or rewinds one row per call.
    /// </summary>
    public void AnimationFinished()
    {
        if (boardMode == BoardMode.Match)
        {
            // `processNum` is the engine (0 or 1) whose move was just animated.
            int processNum = animationInfo.ProcessNum;
            if (processInfo[processNum].Ponder)
            {
                infoViewControl[processNum].SetPonderInfo(animationInfo.ShownPonderStr);
            }

            // The move is recorded unless an illegal action was flagged by the other process; an
            // interrupt still records it.
            if (!animationInfo.IsActionIllegal || animationInfo.IllegalActionProcessNum == processNum || animationInfo.IsInterruptPressed)
            {
                AddMove(animationInfo.Te);
                AddScoreIfEngine(processNum, animationInfo.Te);
                AddScoreAndPvAsCommentIfNeeded(processNum);
                SetTebanLabel();
                CheckSennichite();
                // Legal moves are regenerated for the new position; zero means the side to move
                // has no legal move, which only in human-versus-engine play ends the game here as
                // mate.
                possibleMoves = kyokumen.MakeLegalMoves(possibleMoveArray);
                if (possibleMoves == 0 &&
                    matchInfo.MatchType == MatchType.HumanToEngine)
                {
                    SetGameEndInfo(EndReason.Mate);
                }

                // Each later check is skipped once the game has ended, so the first end reason
                // found wins. With DrawMoves 256, the draw is declared once `tesu` reaches 256.
                if (!matchInfo.IsGameEnded &&
                    matchOptionPref.AdjudicateDraw &&
                    tesu >= matchOptionPref.DrawMoves)
                {
                    SetGameEndInfo(EndReason.Jishogi);
                }
                // Flag-fall is only checked when no time is added (no byoyomi or increment). E.g.
                // 600 s available and 600 s spent gives 0, which ends the game on time.
                if (!matchInfo.IsGameEnded &&
                    matchOptionPref.LoseTimeout &&
                    matchInfo.AddTimeType == AddTimeType.None)
                {
                    int leftTime = kyokumen.IsTurnSente ? matchInfo.SenteAvailableTime - timeInfo.SenteSpentTime : matchInfo.GoteAvailableTime - timeInfo.GoteSpentTime;
                    if (leftTime <= 0)
                    {
                        SetGameEndInfo(EndReason.Timeup);
                    }
                }
            }
            // The animation flag is cleared and board menus re-enabled before any branch,
            // including the early interrupt return below.
            animationInfo.AnimatingNow = false;
            MenuUtil.SetBoardViewMenuEnable(true);

            // Interrupt path: ends the game, records a CHUDAN null move, saves and records the
            // result, and returns, so no ponder restart, `gameover` message or series update
            // follows. Pending illegal-action state is also cleared so it cannot leak into the
            // next game.
            if (animationInfo.IsInterruptPressed)
            {
                animationInfo.IsInterruptPressed = false;
                SetGameEndInfo(EndReason.Interrupt);
                AddNullMove(NullMoveType.CHUDAN);
                SaveKifuIfAuto();
                AddGameResult();
                SetSeriesLabel(true);
                SetBoardMode(BoardMode.Normal);
                if (matchInfo.IsTournament)
                {
                    tournamentResultViewController.UpdatePairListView();
                }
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
                SetGameEndInfo(EndReason.IllegalAction);
                AddNullMove(NullMoveType.ILLEGAL_ACTION);
                // The side name and the engine's offending text fill the `illegalActionStr`
                // format, which is stored as the comment of the current move.
                string s = processInfo[animationInfo.IllegalActionProcessNum].WhichSide == PieceUtil.SENTE ? "Sente" : "Gote";
                string msg = string.Format(illegalActionStr, s, animationInfo.IllegalActionStr);

                SetCommentText(msg);
                _=updateCommentButton_Click(null);
                animationInfo.IsActionIllegal = false;
                animationInfo.IllegalActionProcessNum = -1;
                animationInfo.IllegalActionStr = "";
            }

            // 対局中であれば、ponderコマンドを送り、次のpositionコマンドを送って対局を進める
            if (!matchInfo.IsGameEnded)
            {
                // If the engine that just moved predicted the reply and pondering is on, it is
                // sent the position with that predicted move plus `go ponder`; an invalid
                // prediction is just discarded.
                if (processInfo[processNum].Ponder && !processInfo[processNum].PonderStr.Equals(""))
                {
                    if (processInfo[processNum].IsPonderValid)
                    {
                        infoViewControl[processNum].ClearCurrentInfoAndList(false);
                        SendPositionAndGo(processNum, processInfo[processNum].PonderStr);
                    } else
                    {
                        processInfo[processNum].PonderStr = "";
                    }
                }
                ResetByoyomiZeroIfNeeded();
                EnableMatchControls();
            }


            // ゲーム終了状態の場合
            if (matchInfo.IsGameEnded)
            {
                // A null move marking the end is only added once. Jishogi and Timeup get their own
                // null move and comment; any other reason ends as SENNICHITE (either repetition
                // kind) or TORYO.
                if (!MoveUtil.IsNullMoveLast(moveList))
                {
                    boardView.UpdateCurrentImage(animationInfo.Te);
                    boardView.NeedsDisplay = true;
                    if (matchInfo.EndReason != EndReason.Jishogi &&
                        matchInfo.EndReason != EndReason.Timeup)
                    {
                        bool isSennichite= matchInfo.EndReason == EndReason.Sennichite || matchInfo.EndReason == EndReason.OuteSennichite;
                        AddNullMove(isSennichite ? NullMoveType.SENNICHITE : NullMoveType.TORYO);
                        if (isSennichite)
                        {
                            SetCommentSennichite();
                        }
                    } else if (matchInfo.EndReason == EndReason.Jishogi)
                    {
                        AddNullMove(NullMoveType.JISHOGI);
                        SetCommentText(String.Format(Properties.Resources.EndCommentAdjudicatedDraw, matchOptionPref.DrawMoves));
                        _=updateCommentButton_Click(null);
                    } else 
                    {
                        AddNullMove(NullMoveType.TIME_UP);
                        SetCommentText(Properties.Resources.EndCommentTimeout);
                        _=updateCommentButton_Click(null);
                    }
                }
                // Result handling order: save kifu, add to the result list, then send
                // `gameover`/`quit` to the engines.
                SaveKifuIfAuto();
                AddGameResult();
                SendFinishToEngine();
                // A human-versus-engine game returns to Normal mode and shows the result from a
                // 0.1 s timer; other match types update series counters, which schedule the next
                // game.
                if (matchInfo.MatchType == MatchType.HumanToEngine)
                {
                    SetBoardMode(BoardMode.Normal);
                    TimerUtil.Start(ref resultTimer, false, 0.1, resultTimer_Tick);
                } else
                {
                    UpdateSeriesInfo();
                }
            } else // 対局続行の処理 (エンジン同士の対局の場合に限る)
            {
                if (matchInfo.MatchType == MatchType.EngineToEngine)
                {
                    // With two engines numbered 0 and 1, `1 - processNum` is the one whose turn it
                    // now is.
                    int waitingProcessNum = 1 - processNum;
                    string ponderStr = processInfo[waitingProcessNum].PonderStr;
                    if (!ponderStr.Equals(""))
                    {
                        // If the waiting engine pondered on exactly the move just played,
                        // `ponderhit` lets it keep searching; otherwise it is stopped and flagged
                        // to ignore the bestmove that `stop` produces. Either way its ponder move
                        // is cleared.
                        if (animationInfo.BestmoveStr.Equals(ponderStr))
                        {
                            infoViewControl[waitingProcessNum].ClearPonderInfo();
                            SendToEngine(waitingProcessNum, "ponderhit");
                        } else
                        {
                            processInfo[waitingProcessNum].IgnoreNextBestmove = true;
                            SendToEngine(waitingProcessNum, "stop");
                        }
                        processInfo[waitingProcessNum].PonderStr = "";
                    } else
                    {
                        infoViewControl[waitingProcessNum].ClearCurrentInfoAndList(true);
                        // A non-pondering engine gets a fresh `position` and `go`.
                        SendPositionAndGo(waitingProcessNum, "");
                    }
                }
            }

            if (!MoveUtil.IsNullMoveLast(moveList))
            {
                // Board or piece style changes made during the animation are applied now by
                // rebuilding the cached images, then the whole board is redrawn; otherwise only
                // the last move is drawn.
                if (animationInfo.IsBoardTypeChanged || animationInfo.IsKomaTypeChanged)
                {
                    if (animationInfo.IsKomaTypeChanged)
                    {
                        boardView.MakeSizedKomaImageIfNeeded();
                        animationInfo.IsKomaTypeChanged = false;
                    }
                    if (animationInfo.IsBoardTypeChanged)
                    {
                        boardView.MakeBaseImage();
                        animationInfo.IsBoardTypeChanged = false;
                    }
                    boardView.DrawCurrentImage();
                } else
                {
                    boardView.UpdateCurrentImage(animationInfo.Te);
                }
                boardView.NeedsDisplay = true;
            }

            if (matchInfo.MatchType == MatchType.HumanToEngine && viewPref.PlayKomaoto)
            {
                PlayKomaoto();
            }
        } else if (boardMode == BoardMode.Replay)
        {
            // The current replay row moves one step in the replay direction and is selected and
            // scrolled into view.
            animationInfo.CurrTesu = animationInfo.CurrTesu + (isKifuReplayForward ? 1 : -1);
            kifuTableView.SelectRow(animationInfo.CurrTesu, false);
            kifuTableView.ScrollRowToVisible(animationInfo.CurrTesu);

            // Replay stops at the last row going forward, at row 0 going backward, or when stop
            // was pressed; otherwise the next move's animation starts.
            if ((isKifuReplayForward && animationInfo.CurrTesu == kifuMoveTimeList.Count - 1) ||
                (!isKifuReplayForward && animationInfo.CurrTesu == 0) || animationInfo.IsStopPressed)
            {
                boardView.StopAnimation();
            } else 
            { 
                boardView.StartNextMoveAnimation();
            }
        }
    }
    /// <summary>
    /// Keeps `positionCmdStr` in step with the game. When empty it is built in full from the start
    /// position and all of `moveList`; otherwise only the last move is appended. E.g. "position
    /// startpos" plus 7g7f gives "position startpos moves 7g7f", and the next call appends " 3c3d".
    /// </summary>
    private void AddMoveToPositionCmdStr()
    {
        if (positionCmdStr.Equals(""))
        {
            // An even start, or a first position equal to a fresh `Kyokumen`, is sent as
            // `startpos`; anything else as an SFEN with move number 1.
            if ((matchInfo.StartingPosition == StartingPosition.NormalStart &&
                 matchInfo.Teaiwari == Teaiwari.Hirate) ||
                 kyokumenList[0].Equals(new Kyokumen()))
            {
                positionCmdStr = "position startpos";
            } else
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
        } else
        {
            Te te = MoveUtil.GetLastMove(moveList);
            // The " moves" keyword is added only if not already there, which happens when the
            // command was built before any move was made.
            if (positionCmdStr.IndexOf(" moves ") == -1)
            {
                positionCmdStr += " moves";
            }
            positionCmdStr += " " + KifuUtil.MoveToSFENString(te);
        }
    }

    /// <summary>
    /// Rebuilds the position command from scratch using only the first `tesu` moves, so it
    /// describes the position currently shown rather than the end of `moveList`. Unlike
    /// `AddMoveToPositionCmdStr`, it uses `startpos` only when the first position equals a fresh
    /// `Kyokumen`.
    /// </summary>
    private string GetPositionCmdStrWithMoves()
    {
        string positionStr;
        if (kyokumenList[0].Equals(new Kyokumen()))
        {
            positionStr = "position startpos";
        } else
        {
            positionStr = "position sfen " + kyokumenList[0].GetSFENString() + " 1";
        }

        if (tesu > 0)
        { 
            positionStr += " moves";
            for (int i = 0; i < tesu; i++)
            {
                Te te = moveList[i];
                positionStr += " " + KifuUtil.MoveToSFENString(te);
            }
        }
        return positionStr;
    }

    /// <summary>
    /// Writes one command line to an engine's standard input pipe as UTF-8 with a trailing newline.
    /// Messages to a stopped process are dropped silently. The debug log shows engines numbered
    /// from 1.
    /// </summary>
    public void SendToEngine(int processNum, string command)
    { 
        if (!processInfo[processNum].Process.IsRunning)
        {
            return;
        }
        debugViewController.AppendLogText($">{processNum+1}:{command}");

        NSData data = ((NSString)(command + "\n")).Encode(NSStringEncoding.UTF8, false);
        ((NSPipe)processInfo[processNum].Process.StandardInput).WriteHandle.Write(data, out NSError _);
    }
    /// <summary>
    /// The status is set to SendQuit before `quit` is written, so it reads SendQuit even if the
    /// process has already stopped and nothing is sent.
    /// </summary>
    private void SendQuitToEngine(int processNum)
    {
        processInfo[processNum].Status = EngineStatus.SendQuit;
        SendToEngine(processNum, "quit");
    }
    /// <summary>
    /// Sends `position` and `go` for a match move. A non-empty `ponderStr` is appended as the
    /// predicted move and turns the command into `go ponder`. Times are held in seconds and sent in
    /// milliseconds.
    /// </summary>
    private void SendPositionAndGo(int processNum, string ponderStr)
    {
        string posStr = positionCmdStr;
        string goStr = "go";
        if (!ponderStr.Equals(""))
        {
            posStr += " " + ponderStr;
            goStr += " ponder";
        }
        SendToEngine(processNum, posStr);

        int senteLeftTime = matchInfo.SenteAvailableTime - timeInfo.SenteSpentTime;
        int goteLeftTime = matchInfo.GoteAvailableTime - timeInfo.GoteSpentTime;
        // With increment time, the total increments earned so far, worked out from the move count
        // and which side began, are added to each side's remaining time.
        if (matchInfo.AddTimeType == AddTimeType.Increment)
        {
            TimeUtil.GetTotalIncrementedTime(moveList.Count, kyokumenList[0].IsTurnSente, matchInfo.SenteIncrementTime, matchInfo.GoteIncrementTime,
                out int totalSenteIncTime, out int totalGoteIncTime);
            senteLeftTime += totalSenteIncTime;
            goteLeftTime  += totalGoteIncTime;
        }
        // Remaining times are clamped at zero so no negative values are sent.
        senteLeftTime = Math.Max(senteLeftTime, 0);
        goteLeftTime = Math.Max(goteLeftTime, 0);
        // Byoyomi and no-added-time games both send `byoyomi`, using the byoyomi of this engine's
        // side. E.g. sente 480 s left, gote 300 s left and a 10 s byoyomi give "go btime 480000
        // wtime 300000 byoyomi 10000".
        if (matchInfo.AddTimeType == AddTimeType.Byoyomi ||
            matchInfo.AddTimeType == AddTimeType.None)
        {
            int byoyomiTime = processInfo[processNum].WhichSide == PieceUtil.SENTE ? matchInfo.SenteByoyomiTime : matchInfo.GoteByoyomiTime;
            goStr = string.Format("{0} btime {1} wtime {2} byoyomi {3}",
                goStr, senteLeftTime * 1000, goteLeftTime * 1000, byoyomiTime * 1000);
        } else
        {
            goStr = string.Format("{0} btime {1} wtime {2} binc {3} winc {4}",
                goStr, senteLeftTime * 1000, goteLeftTime * 1000, matchInfo.SenteIncrementTime * 1000, matchInfo.GoteIncrementTime * 1000);
        }
        SendToEngine(processNum, goStr);
    }
    /// <summary>
    /// Asks engine 0 for a mate search on the current board position, with no move list. The limit
    /// is `infinite` or the problem time limit in milliseconds.
    /// </summary>
    private void SendPositionAndGoMate()
    {
        string posStr = "position sfen " + kyokumen.GetSFENString() + " 1";
        SendToEngine(0, posStr);
        string goStr = "go mate ";
        if (problemPref.IsInfinite)
        {
            goStr += "infinite";
        } else
        {
            goStr += (problemPref.LimitTime * 1000).ToString();
        }
        SendToEngine(0, goStr);
    }
    /// <summary>
    /// Starts analysis of the displayed position on engine 0: sets Thinking status, enables undo
    /// and interrupt with the analysis tooltip, labels the mode, and sends the rebuilt position.
    /// </summary>
    private void SendPositionAndGoForAnalyze()
    {
        analyzeInfo.Status = AnalyzeEngineStatus.Thinking;
        analyzeInfo.ReadyToNextAnalyze = false;
        toolUndoButton.Enabled = true;
        toolInterruptButton.Enabled = true;
        toolInterruptButton.ShowAlternateImage(false);
        toolInterruptButton.ToolTip = Properties.Resources.AnalyzingInterruptToolTip;
        toolInterruptButton.Hidden = true;
        toolInterruptButton.Hidden = false;

        modeLabel.StringValue = Properties.Resources.Analyzing;
        infoViewControl[0].SetEngineName(analyzePref.Engine.NameWithSuffix, 0);
        string posStr = GetPositionCmdStrWithMoves();
        SendToEngine(0, posStr);
        string goStr = "go ";
        if (analyzePref.IsInfinite)
        {
            goStr += "infinite";
        } else
        {
            // A timed analysis sends zero main time and the limit as byoyomi, so the engine spends
            // about that long on each position. E.g. 5 s gives "byoyomi 5000".
            goStr += "btime 0 wtime 0 byoyomi " + (analyzePref.LimitTime * 1000).ToString();
        }
        SendToEngine(0, goStr);
    }
    /// <summary>
    /// Game analysis reuses `positionCmdStr` when it is already set and only builds it from the
    /// shown position when empty. Each move gets a fixed per-move byoyomi.
    /// </summary>
    private void SendPositionAndGoForAnalyzeGame()
    {
        if (positionCmdStr.Equals(""))
        {
            positionCmdStr = GetPositionCmdStrWithMoves();
        }
        SendToEngine(0, positionCmdStr);
        string goStr = "go btime 0 wtime 0 byoyomi " + (analyzeGamePref.TimePerMove * 1000).ToString();
        SendToEngine(0, goStr);
    }

    /// <summary>
    /// 対局終了時、将棋エンジンへ、終局したことを伝える
    /// (gameover win/lose/draw)
    /// </summary>
    private void SendFinishToEngine()
    {
        // Both engine slots are checked; an empty slot is skipped. Each engine is told win, lose
        // or draw from its own side's view. An Interrupt end status matches no branch, so no
        // `gameover` is sent.
        for (int i = 0; i < 2; i++)
        {
            if (processInfo[i] != null)
            {
                if ((matchInfo.EndStatus == EndStatus.WinSente && processInfo[i].WhichSide == PieceUtil.SENTE) ||
                    (matchInfo.EndStatus == EndStatus.WinGote && processInfo[i].WhichSide == PieceUtil.GOTE))
                {
                    SendToEngine(i, "gameover win");
                } else if ((matchInfo.EndStatus == EndStatus.WinSente && processInfo[i].WhichSide == PieceUtil.GOTE) ||
                           (matchInfo.EndStatus == EndStatus.WinGote && processInfo[i].WhichSide == PieceUtil.SENTE))
                {
                    SendToEngine(i, "gameover lose");
                } else if (matchInfo.EndStatus == EndStatus.Draw)
                {
                    SendToEngine(i, "gameover draw");
                }
                // After the last game of a series, engines get `quit` too, except in Floodgate
                // play.
                if (matchInfo.CurrGameIndex == matchInfo.SeriesGames && !matchInfo.IsFloodgate)
                { 
                    SendQuitToEngine(i);
                }
            }
        }
    }

    /// <summary>
    /// Looks for fourfold repetition. The latest position's hash is compared with every second
    /// earlier position (same side to move); `count` starts at 1 for the latest position. On the
    /// fourth match the game ends as perpetual check if one side gave check in every position of
    /// the cycle, and otherwise as a plain repetition draw.
    /// </summary>
    private void CheckSennichite()
    {
        int count = 1;
        ulong hash = kyokumenList[kyokumenList.Count - 1].HashValue;
        byte turn = kyokumenList[kyokumenList.Count - 1].Turn;

        for (int j = kyokumenList.Count - 3; j >= 0; j -= 2)
        {
            if (kyokumenList[j].HashValue == hash)
            {
                count++;
                if (count == 4)
                {
                    // If the side to move in the latest position is in check, every same-side
                    // position back to the first repeat at `j` must also be in check. Then the
                    // checking side loses, so `turn`'s side wins.
                    if (kyokumenList[kyokumenList.Count - 1].IsCheck)
                    {
                        for (int k = kyokumenList.Count - 3; k >= j; k -= 2)
                        {
                            if (!kyokumenList[k].IsCheck)
                            {
                                break;
                            }
                            if (k <= j)
                            {
                                EndStatus status = turn == PieceUtil.SENTE ? EndStatus.WinSente : EndStatus.WinGote;
                                SetGameEndInfoOuteSennichite(status);
                                return;
                            }
                        }
                    } else if (kyokumenList[kyokumenList.Count - 2].IsCheck)
                    {
                        // If instead the position before the latest is in check, the side that
                        // just moved has been checked throughout. The positions Count-4, Count-6,
                        // … down to j+1 must all be in check, and the winner is the opposite of
                        // `turn`.
                        for (int k = kyokumenList.Count - 4; k >= j; k -= 2)
                        {
                            if (!kyokumenList[k].IsCheck)
                            {
                                break;
                            }
                            if (k <= j + 1)
                            {
                                EndStatus status = turn == PieceUtil.SENTE ? EndStatus.WinGote : EndStatus.WinSente;
                                SetGameEndInfoOuteSennichite(status);
                                return;
                            }
                        }
                    }
                    // Any break in the chain of checks means an ordinary repetition draw.
                    SetGameEndInfo(EndReason.Sennichite);
                    return;
                }
            }
        }
    }
    /// <summary>
    /// Adds a graph point only in engine matches. Engine-versus-engine takes each engine's own
    /// score; otherwise only process 0's score is used and other moves are plotted as 0.
    /// </summary>
    private void AddScoreIfEngine(int processNum, Te te)
    {
        if (IsEngineMatch())
        {
            if (matchInfo.MatchType == MatchType.EngineToEngine || processNum == 0) 
            {
                int score = infoViewControl[processNum].GetScore();
                graphView.AddScore(score, te);
            } else 
            {
                graphView.AddScore(0, te);
            }
        }
    }
    /// <summary>
    /// Marks the game ended and sets the end status and result message from the reason, based on
    /// the side to move in `kyokumen`. Mate, resignation, timeout and illegal move lose for that
    /// side; entering king and illegal action win for it. Any other reason only sets IsGameEnded
    /// and EndReason.
    /// </summary>
    private void SetGameEndInfo(EndReason reason)
    {
        matchInfo.IsGameEnded = true;
        matchInfo.EndReason = reason;
        if (reason == EndReason.Interrupt)
        {
            matchInfo.EndStatus = EndStatus.Interrupt;
            matchInfo.ResultMessage = Properties.Resources.GameInterrupted;
        } else if (reason == EndReason.Mate ||
                   reason == EndReason.Resign ||
                   reason == EndReason.Timeup ||
                   reason == EndReason.IllegalMove)
        {
            matchInfo.EndStatus = kyokumen.IsTurnSente ? EndStatus.WinGote : EndStatus.WinSente;
            matchInfo.ResultMessage = KomaochiUtil.GetWinString(kyokumenList[0], matchInfo.EndStatus);
        } else if (reason == EndReason.EnteringKing ||
                   reason == EndReason.IllegalAction)
        {
            matchInfo.EndStatus = kyokumen.IsTurnSente ? EndStatus.WinSente : EndStatus.WinGote;
            matchInfo.ResultMessage = KomaochiUtil.GetWinString(kyokumenList[0], matchInfo.EndStatus);
        } else if (reason == EndReason.Jishogi)
        {
            matchInfo.EndStatus = EndStatus.Draw;
            matchInfo.ResultMessage = Properties.Resources.AdjudicatedDraw;
        } else if (reason == EndReason.Sennichite)
        { 
            matchInfo.EndStatus = EndStatus.Draw;
            matchInfo.ResultMessage = Properties.Resources.Sennichite;
        }
    }
    /// <summary>
    /// Ends the game as perpetual check with a winner already decided by `CheckSennichite`. The
    /// message is the check-repetition text followed by the winner string, which accounts for
    /// handicap starts via the first position.
    /// </summary>
    private void SetGameEndInfoOuteSennichite(EndStatus status)
    {
        matchInfo.IsGameEnded = true;
        matchInfo.EndReason = EndReason.OuteSennichite;
        matchInfo.EndStatus = status;
        matchInfo.ResultMessage = Properties.Resources.CheckRepeat;
        matchInfo.ResultMessage += KomaochiUtil.GetWinString(kyokumenList[0], matchInfo.EndStatus);
    }
    /// <summary>
    /// Writes the end comment for a repetition: the draw text for a plain repetition, or the
    /// perpetual-check text naming the winner.
    /// </summary>
    private void SetCommentSennichite()
    {
        if (matchInfo.EndStatus == EndStatus.Draw)
        {
            SetCommentText(Properties.Resources.EndStatusDraw);
        } else
        {
            SetCommentText(KomaochiUtil.GetEndCommentCheckRepeat(kyokumenList[0], matchInfo.EndStatus));
        }
        _=updateCommentButton_Click(null);
    }

    /// <summary>
    /// Counts results per series player, not per board side. On odd game numbers, or when turns do
    /// not alternate, board sente is the series sente. On even alternating games they are swapped,
    /// so e.g. WinSente in game 2 counts as a win for the series gote player.
    /// </summary>
    private void UpdateSeriesInfo()
    {
        if (matchInfo.CurrGameIndex % 2 == 1 || !matchInfo.AlternateTurn)
        {
            if (matchInfo.EndStatus == EndStatus.WinSente)
            {
                seriesInfo.SenteWinCount++;
            } else if (matchInfo.EndStatus == EndStatus.WinGote)
            {
                seriesInfo.GoteWinCount++;
            } else
            {
                seriesInfo.DrawCount++;
            }
        } else
        {
            if (matchInfo.EndStatus == EndStatus.WinSente)
            {
                seriesInfo.GoteWinCount++;
            } else if (matchInfo.EndStatus == EndStatus.WinGote)
            {
                seriesInfo.SenteWinCount++;
            } else
            {
                seriesInfo.DrawCount++;
            }
        }
        SetSeriesLabel(false);
        if (matchInfo.IsTournament)
        {
            tournamentResultViewController.UpdateSeriesInfo(seriesInfo);
        }
        double interval;
        // The next game starts after 5 s while games remain, otherwise after 0.1 s. A P2P server
        // also moves its game index past the end here.
        if (matchInfo.CurrGameIndex < matchInfo.SeriesGames)
        {
            interval = 5;
        } else
        {
            interval = 0.1;

            if (matchInfo.MatchType == MatchType.EngineToNetwork && matchInfo.IsP2PServer)
            {
                matchInfo.CurrGameIndex++;
            }
        }

        TimerUtil.Start(ref seriesTimer, false, interval, seriesTimer_Tick);
    }

    /// <summary>
    /// Finishes analysis of one game file. The engine gets `gameover lose` and its status is set
    /// back to USIOK, then the analysis is saved as .kfk beside the source kifu. `CurrGameIndex` is
    /// 1-based, hence the -1.
    /// </summary>
    private void UpdateAnalyzeGameInfo()
    {
        SendToEngine(0, "gameover lose");
        processInfo[0].Status = EngineStatus.USIOK;
        string orgPath = analyzeGameInfo.PathList[analyzeGameInfo.CurrGameIndex - 1];
        string dir = Path.GetDirectoryName(orgPath);
        // If the source folder no longer exists, the batch stops with an alert, the engine is told
        // to quit and the board returns to Normal mode.
        if (Directory.Exists(dir))
        {
            string savePath = Path.Combine(dir, Path.GetFileNameWithoutExtension(orgPath)) + ".kfk";
            SaveGameAnalysis(savePath);
            openSavePref.openGameAnalysisDir = analyzeGamePref.SearchPath;
        } else
        {
            AlertUtil.ShowStop(Properties.Resources.Stop, Properties.Resources.NoSearchLocation);
            SendQuitToEngine(0);
            SetSeriesLabel(true);
            SetBoardMode(BoardMode.Normal);
            return;
        }

        // More files start after 5 s. After the last, the index is moved past the end, the engine
        // quits and the board returns to Normal mode.
        if (analyzeGameInfo.CurrGameIndex < analyzeGameInfo.SeriesGames)
        {
            TimerUtil.Start(ref seriesTimer, false, 5, seriesTimer_Tick);
        } else
        {
            analyzeGameInfo.CurrGameIndex++;
            SendQuitToEngine(0);
            SetSeriesLabel(false);
            SetBoardMode(BoardMode.Normal);
        }
    }

    /// <summary>
    /// Records one problem's result, saves a solution kifu beside the problem file, and either
    /// schedules the next problem or finishes the batch.
    /// </summary>
    private void UpdateProblemInfo()
    {
        problemInfo.AddConsecutiveMessage();
        // No kifu is written when the result message starts with the time-limit or no-mate text,
        // since there is no solution to save.
        bool makesKifu = !problemInfo.ResultMessage.StartsWith(Properties.Resources.UnableToSolveInTimeLimit) &&
                         !problemInfo.ResultMessage.StartsWith(Properties.Resources.NoMateProblem);

        string orgPath = problemInfo.PathList[problemInfo.CurrGameIndex - 1];
        string dir = Path.GetDirectoryName(orgPath);
        bool isDirValid = Directory.Exists(dir);
        // A missing folder stops the whole batch even when no kifu would have been saved.
        if (makesKifu && isDirValid)
        {
            string savePath = Path.Combine(dir, Path.GetFileNameWithoutExtension(orgPath)) + PathUtil.KifuTypeToExtension(problemPref.SavedType);
            string kifuStr = MakeKifuString(problemPref.SavedType, true);
            File.WriteAllText(savePath, kifuStr, viewPref.SavedFileEncoding);
            SetCurrFilePath(savePath);
        } else if (!isDirValid)
        {
            AlertUtil.ShowStop(Properties.Resources.Stop, Properties.Resources.NoSearchLocation);
            SendQuitToEngine(0);
            SetSeriesLabel(true);
            SetBoardMode(BoardMode.Normal);
            return;
        }

        // The next problem starts after 1 s. After the last, the collected results are written to
        // a text file in the search folder named from the current time and opened with the
        // system's default handler.
        if (problemInfo.CurrGameIndex < problemInfo.SeriesGames)
        {
            TimerUtil.Start(ref seriesTimer, false, 1, seriesTimer_Tick);
        } else
        {
            problemInfo.CurrGameIndex++;
            SendQuitToEngine(0);
            SetSeriesLabel(false);
            SetBoardMode(BoardMode.Normal);

            problemInfo.AddFinishDate(false);
            string consecPath = Path.Combine(problemPref.SearchPath, DateTime.Now.ToString("yyyyMMdd_HHmmss")) + ".txt";
            File.WriteAllText(consecPath, problemInfo.ConsecutiveMessage, viewPref.SavedFileEncoding);
            NSWorkspace.SharedWorkspace.OpenUrl(NSUrl.CreateFileUrl(consecPath));
        }
    }

    /// <summary>
    /// Saves the finished game only when auto-save is on and its folder exists; otherwise it does
    /// nothing without a message. The file name joins the game's start time and both player labels,
    /// then is passed through `PathUtil.ValidFileName`.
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

        string fileName = string.Format("{0} {1} vs {2}{3}",
            matchInfo.StartTime.ToString("yyyyMMdd_HHmmss"),
            senteNameLabel.StringValue,
            goteNameLabel.StringValue,
            PathUtil.KifuTypeToExtension(autoSavePref.KifuType));
        fileName = PathUtil.ValidFileName(fileName);
        string savePath = Path.Combine(autoSavePref.Path, fileName);
        string kifuStr = MakeKifuString(autoSavePref.KifuType, true);
        File.WriteAllText(savePath, kifuStr, viewPref.SavedFileEncoding);
    }

    /// <summary>
    /// Stores a result entry (a CSA kifu, score list, move count and handicap flag) when the result
    /// limit is above zero. A limit of 0 disables recording.
    /// </summary>
    private void AddGameResult()
    {
        if (viewPref.GameResultLimitCount > 0)
        {
            int totalTesu = MoveUtil.CountRealMoves(moveList);
            string kifuStr = MakeKifuString(KifuType.CSA, true, false, false);
            string scoreListStr = graphView.GetScoreListStr();
            bool isKomaochi = KomaochiUtil.IsKomaochi(kyokumenList[0]);
            GameResult gameResult = new GameResult(matchInfo, senteNameLabel.StringValue, goteNameLabel.StringValue, totalTesu, isKomaochi, kifuStr, scoreListStr);
            gameResultList.Add(gameResult);
            // The oldest entries are trimmed to keep the cap, e.g. a limit of 100 with 101 entries
            // removes one from the front; the result view's list is then cleared.
            if (gameResultList.Count > viewPref.GameResultLimitCount)
            {
                gameResultList.RemoveRange(0, gameResultList.Count - viewPref.GameResultLimitCount);
                gameResultViewController.ClearList();
            }
            isGameResultListModified = true;

            if (matchInfo.IsTournament)
            {
                tournamentResultViewController.AddGameResult(gameResult);
            }
        }
    }

    /// <summary>
    /// シリーズ対局を行い、次の対局の直前に呼ばれる
    /// リセットも行う
    /// </summary>
    private void ReadyNextMatch(bool resetAll)
    {
        // `resetAll` also clears the ended flag, resets the engine-side state of each process and
        // stamps the start time; the board reset below always runs.
        if (resetAll)
        {
            matchInfo.IsGameEnded = false;
            if (matchInfo.MatchType == MatchType.EngineToEngine)
            {
                processInfo[0].ReadyNextMatch();
                processInfo[1].ReadyNextMatch();
            } else if (matchInfo.MatchType == MatchType.EngineToNetwork)
            {
                processInfo[0].ReadyNextMatch();
            }
            matchInfo.StartTime = DateTime.Now;
        }

        // リセット
        ClearKifuInfo();
        ClearGameInfo();
        // An unknown handicap falls back to even. Handicap games start with gote to move.
        if (matchInfo.Teaiwari == Teaiwari.Unknown)
        {
            matchInfo.Teaiwari = Teaiwari.Hirate;
        }
        byte turn = matchInfo.Teaiwari == Teaiwari.Hirate ? PieceUtil.SENTE : PieceUtil.GOTE;
        kyokumen = new(Haichi.Ban[(int)matchInfo.Teaiwari], turn);
        InitializeBoard();
        graphView.Init(turn);
        ClearNameAndTimeInfo();
        infoViewControl[0].ClearAllInfo();
        infoViewControl[1].ClearAllInfo();
        possibleMoves = kyokumen.MakeLegalMoves(possibleMoveArray);
        // Clearing the command makes the first `AddMoveToPositionCmdStr` of the new game rebuild
        // it from the new start position.
        positionCmdStr = "";
    }

    /// <summary>
    /// 途中局面からシリーズ対局を行い、次の対局の直前に呼ばれる
    /// SFEN文字列を読み込みリセットも行う
    /// </summary>
    private void ReadyNextMatchSFEN()
    {
        // Like `ReadyNextMatch(true)`, but the start position comes from the next SFEN in the
        // list. The handicap is read back from that position, and the graph is built from the
        // loaded moves up to `tesu`.
        matchInfo.IsGameEnded = false;
        if (matchInfo.MatchType == MatchType.EngineToEngine)
        {
            processInfo[0].ReadyNextMatch();
            processInfo[1].ReadyNextMatch();
        } else if (matchInfo.MatchType == MatchType.EngineToNetwork)
        {
            processInfo[0].ReadyNextMatch();
        }
        matchInfo.StartTime = DateTime.Now;

        // SFEN文字列を読み込んで局面設定
        OpenSFENFromList();
        // 指し手一覧を局面開始直後にする
        isSelectedIndexChangeable = true;
        // Selects the last kifu row so play resumes from the loaded position.
        kifuTableView.SelectRow(kifuTableView.RowCount - 1, false);
        // 局面追加のコメントをつける
        SetCommentText(Properties.Resources.BeginAtThisPosition);
        _=updateCommentButton_Click(null);
        // 対局条件を作成
        matchInfo.Teaiwari = kyokumenList[0].GetTeaiwari();
        // グラフを作成する
        graphView.Init(kyokumenList[0].Turn, moveList, tesu);
        // 駒台と時間表示を更新
        ClearNameAndTimeInfo();
        // 評価値、探索部、読み筋のリセット
        infoViewControl[0].ClearAllInfo();
        infoViewControl[1].ClearAllInfo();
        // 合法手生成
        possibleMoves = kyokumen.MakeLegalMoves(possibleMoveArray);
        // ポジションコマンドの初期化
        positionCmdStr = "";
    }

    /// <summary>
    /// Starts the next game of an engine-versus-engine series while `CurrGameIndex` (1-based) is
    /// within `SeriesGames`, then sends `isready` to both engines. Otherwise it ends the series, or
    /// moves a tournament on to its next pair.
    /// </summary>
    private void DoNextEngineToEngineMatch()
    {
        if (matchInfo.CurrGameIndex <= matchInfo.SeriesGames)
        {
            if (matchInfo.StartingPosition == StartingPosition.NormalStart)
            {
                ReadyNextMatch( true);
            } else
            {
                ReadyNextMatchSFEN();
            }

            // 先後入れ替えの場合
            if (matchInfo.AlternateTurn)
            { 
                // With alternating turns, engine 0 plays sente in odd games and gote in even ones.
                // Labels, process sides and info panes are swapped together, then the panes are
                // repositioned.
                senteNameLabel.StringValue = matchInfo.CurrGameIndex % 2 == 1 ? seriesInfo.SenteName : seriesInfo.GoteName;
                ToolTipUtil.SetToolTipIfNeeded(senteNameLabel);
                goteNameLabel.StringValue = matchInfo.CurrGameIndex % 2 == 1 ? seriesInfo.GoteName : seriesInfo.SenteName;
                ToolTipUtil.SetToolTipIfNeeded(goteNameLabel);
                processInfo[0].WhichSide = matchInfo.CurrGameIndex % 2 == 1 ? PieceUtil.SENTE : PieceUtil.GOTE;
                processInfo[1].WhichSide = matchInfo.CurrGameIndex % 2 == 1 ? PieceUtil.GOTE : PieceUtil.SENTE;
                infoViewControl[0].SetEngineName(seriesInfo.SenteName, processInfo[0].WhichSide);
                infoViewControl[1].SetEngineName(seriesInfo.GoteName, processInfo[1].WhichSide);
                SetInfoViewLocation();
            } else
            { 
                senteNameLabel.StringValue = seriesInfo.SenteName;
                ToolTipUtil.SetToolTipIfNeeded(senteNameLabel);
                goteNameLabel.StringValue = seriesInfo.GoteName;
                ToolTipUtil.SetToolTipIfNeeded(goteNameLabel);
                infoViewControl[0].SetEngineName(seriesInfo.SenteName, processInfo[0].WhichSide);
                infoViewControl[1].SetEngineName(seriesInfo.GoteName, processInfo[1].WhichSide);
            }
            SetSeriesLabel(false);
            SendToEngine(0, "isready"); 
            SendToEngine(1, "isready");
        } else
        { // シリーズ終了
            // In a tournament the playing pair is marked Done and the next Ready pair, if any,
            // starts after 5 s; without one, the board returns to Normal mode.
            TournamentPair tp = null!;
            if (matchInfo.IsTournament)
            {
                tp = tournamentResultViewController.FindTournamentPair(TournamentPairMode.Playing);
                if (tp != null)
                {
                    tp.Mode = TournamentPairMode.Done;
                }
                tp = tournamentResultViewController.FindTournamentPair(TournamentPairMode.Ready);
            }
            if (tp != null)
            {
                TimerUtil.Start(ref tournamentTimer, false, 5, tournamentTimer_Tick);
            } else
            { 
                SetSeriesLabel(false);
                SetBoardMode(BoardMode.Normal);
            }
        }
    }

    /// <summary>
    /// Parses an engine's mate line into a new kifu branch from the current position. Returns true
    /// when every move in it was legal, and gives the number of moves added in `tsumeCount`.
    /// </summary>
    private bool ReadCheckmateString(string line, TimeSpan timeSpan, out int tsumeCount)
    {
        int beforeTesu = tesu;
        // If the last move shown is a null move (an end marker), the branch starts before it.
        if (tesu > 0 && moveList[tesu - 1].IsNullMove)
        {
            beforeTesu = tesu - 1;
        }

        int totalSeconds = (int)timeSpan.TotalSeconds;
        // The new branch starts at the ancestor kifu holding position `beforeTesu`; the moves the
        // parser adds are counted against the starting list length.
        KifuInfo tsumeKifuInfo = new KifuInfo(kifuInfoList[currKifuInfoNum].FindAncestorKifuInfo(beforeTesu), beforeTesu + 1);
        int moveListCountOrg = tsumeKifuInfo.MoveList.Count;
        string illegalMove = KifuInfoUtil.ReadCheckmateString(line, tsumeKifuInfo, totalSeconds);
        bool isSucceed = illegalMove == null;
        tsumeCount = tsumeKifuInfo.MoveList.Count - moveListCountOrg;
        if (tsumeCount > 0)
        {
            // Added moves are merged into the kifu tree and that branch is shown; if this created
            // a different branch than the current one, the graph and analysis views switch their
            // shown moves too.
            int kifuTsumeValue = KifuInfoUtil.AddTsumeInfo(tsumeKifuInfo, kifuInfoList, currKifuInfoNum, beforeTesu);
            bool isTsumeCmdBranch = (kifuTsumeValue != currKifuInfoNum);
            SetCurrentKifuInfoList(kifuTsumeValue, true, true, 1, -1);
            if (isTsumeCmdBranch)
            {
                graphView.ChangeShowMoves(moveList, tesu);
                analyzeGameResultViewController.ChangeShowMoves(moveList, tesu);
            }
        }
        if (!isSucceed)
        {
            // An illegal move is reported as a comment on the position after the last legal move,
            // e.g. `beforeTesu` 10 with 3 legal moves puts it at 13. It is also shown now if that
            // is the current position.
            int errorIndex = beforeTesu + tsumeCount;
            string errorMessage = string.Format(illegalTsumeMoveStr, illegalMove);
            UpdateComment(errorIndex, errorMessage);
            if (errorIndex == tesu)
            {
                SetCommentText(errorMessage);
            }
        }
        return isSucceed;
    }
}
