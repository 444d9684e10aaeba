/*
 * Handles the main window's toolbar buttons: game actions (entering-king declaration, resign,
 * interrupt, undo, logout, move now), kifu navigation and replay, opening and saving, and problem
 * solving. Nearly every handler first returns if a piece is being dragged with the mouse, then
 * branches on boardMode and matchInfo.MatchType. Ending a game follows a common order: record the
 * end reason and a null move, auto-save, add the result, notify the engine or network, switch to
 * BoardMode.Normal, and start one-shot timers (resultTimer, quitTimer, logoutTimer) whose tick
 * handlers finish the work later. Navigation buttons select and scroll a row of kifuTableView
 * rather than changing the board directly. ReleaseDesignerOutlets disposes every designer outlet.
 */
using System;
using Foundation;
using AppKit;
using ShogidokoroApple.Properties;
using System.IO;
using System.Text.RegularExpressions;
using CoreGraphics;

namespace ShogidokoroApple;

public partial class MainViewController : NSViewController
{
    #region Actions

    /// <summary>
    /// Declares entering-king (nyugyoku) for the human player. In a network match %KACHI is sent to
    /// the server first; the local judgement and game ending below run only when
    /// IsHumanMatchWithoutServer is true.
    /// </summary>
    [Action("toolEnterKingButton_Click:")]
    void toolEnterKingButton_Click(NSObject sender)
    {
        // Ignores the click while a piece is dragged with the mouse, so the board does not change
        // mid-drag; most handlers below begin with the same guard.
        if (IsKomaMovingWithMouse())
        {
            return;
        }

        if (matchInfo.MatchType == MatchType.HumanToNetwork)
        {
            SendToNetwork("%KACHI");
        }

        if (IsHumanMatchWithoutServer())
        {
            // The declaration is judged with kyokumenList[0] as the argument; a failed check still
            // ends the game, as IlleagalNyugyoku rather than Nyugyoku.
            bool isWin = kyokumen.IsWinByNyugyoku(kyokumenList[0]);
            SetGameEndInfo(isWin ? EndReason.Nyugyoku : EndReason.IlleagalNyugyoku);
            AddNullMove(isWin ? NullMoveType.NYUGYOKU : NullMoveType.ILLEGAL_NYUGYOKU);
            SetCommentText(isWin ? Resources.EndCommentEnteringKing : Resources.EndCommentEnteringKingIllegal);
            // Saves the end comment just put in the text view into the current move's comment,
            // just as the update-comment button does.
            updateCommentButton_Click(null);

            SaveKifuIfAuto();
            AddGameResult();
            if (matchInfo.MatchType == MatchType.HumanToEngine)
            {
                SendFinishToEngine();
            }
            else if (matchInfo.MatchType == MatchType.HumanToNetwork && matchInfo.IsP2P && !matchInfo.IsP2PServer)
            {
                // A P2P client also logs out, and logoutTimer_Tick runs two seconds later.
                SendToNetwork("LOGOUT");
                TimerUtil.Start(ref logoutTimer, false, 2, logoutTimer_Tick);
            }

            SetBoardMode(BoardMode.Normal);
            // The result is shown from resultTimer_Tick 0.1 seconds later, after this handler and
            // the switch to Normal mode have finished.
            TimerUtil.Start(ref resultTimer, false, 0.1, resultTimer_Tick);
        }
    }

    /// <summary>
    /// Jumps to the start position by selecting row 0; kifu rows are indexed by tesu.
    /// </summary>
    [Action("toolFirstMoveButton_Click:")]
    void toolFirstMoveButton_Click(NSObject sender)
    {
        if (IsKomaMovingWithMouse())
        {
            return;
        }

        kifuTableView.SelectRow(0, false);
        kifuTableView.ScrollRowToVisible(0);
    }

    /// <summary>
    /// Replays forward to the end. With AnimateMove on, StartReplay animates the moves; otherwise
    /// the repeating kifuTimer steps from CurrTesu in the direction set by isKifuReplayForward
    /// while the board is in Replay mode.
    /// </summary>
    [Action("toolForwardMoveButton_Click:")]
    void toolForwardMoveButton_Click(NSObject sender)
    {
        if (IsKomaMovingWithMouse())
        {
            return;
        }

        // At the last move (tesu == moveList.Count) there is nothing to replay and the click does
        // nothing.
        if (tesu < moveList.Count)
        {
            if (viewPref.AnimateMove)
            {
                StartReplay(true);
                return;
            }

            isKifuReplayForward = true;
            animationInfo.CurrTesu = tesu;

            SetBoardMode(BoardMode.Replay);
            TimerUtil.Start(ref kifuTimer, repeats: true, kifuTimerInterval, kifuTimer_Tick);
        }
    }

    /// <summary>
    /// Stops whatever is running in the current board mode: a match, problem solving, analysis,
    /// game analysis or game making.
    /// </summary>
    [Action("toolInterruptButton_Click:")]
    void toolInterruptButton_Click(NSObject sender)
    {
        if (IsKomaMovingWithMouse())
        {
            return;
        }

        if (boardMode == BoardMode.Match)
        {
            // Set to true when the match should be recorded below as interrupted (CHUDAN) and the
            // board returned to Normal mode.
            bool isBtnSetting = false;
            if (matchInfo.MatchType == MatchType.HumanToHuman)
            {
                isBtnSetting = true;
            }
            else if (matchInfo.MatchType == MatchType.HumanToEngine)
            {
                // Engine 0 is sent a quit, and quitTimer_Tick follows one second later.
                SendQuitToEngine(0);
                TimerUtil.Start(ref quitTimer, false, 1, quitTimer_Tick);

                // While a move animation is playing, the end of the game is deferred:
                // IsInterruptPressed is set and the button disabled so a second click cannot
                // repeat this.
                if (animationInfo.AnimatingNow)
                {
                    animationInfo.IsInterruptPressed = true;
                    toolInterruptButton.Enabled      = false;
                }
                else
                {
                    isBtnSetting = true;
                }
            }
            else if (matchInfo.MatchType == MatchType.EngineToEngine)
            {
                // In a tournament no quit is sent here; the tournamentTimer branch further down
                // stops the tournament instead.
                if (!TimerUtil.IsValid(tournamentTimer))
                {
                    SendQuitToEngine(0);
                    SendQuitToEngine(1);
                    TimerUtil.Start(ref quitTimer, false, 1, quitTimer_Tick);

                    if (animationInfo.AnimatingNow)
                    {
                        animationInfo.IsInterruptPressed = true;
                        toolInterruptButton.Enabled      = false;
                    }
                    else
                    {
                        isBtnSetting = true;
                    }
                }
            }
            else if (matchInfo.IsP2P)
            {
                if (matchInfo.MatchType == MatchType.EngineToNetwork)
                {
                    SendQuitToEngine(0);
                    TimerUtil.Start(ref quitTimer, false, 1, quitTimer_Tick);
                }

                // P2P matches send %CHUDAN to the opponent; only the client side logs out, but
                // logoutTimer starts on both sides.
                SendToNetwork("%CHUDAN");

                if (!matchInfo.IsP2PServer)
                {
                    SendToNetwork("LOGOUT");
                }

                TimerUtil.Start(ref logoutTimer, false, 2, logoutTimer_Tick);
                isBtnSetting = true;
            }

            // A running series or tournament is stopped and the board returned to Normal without
            // recording an interruption move.
            if (TimerUtil.IsValid(seriesTimer))
            {
                TimerUtil.Stop(ref seriesTimer);
                SetSeriesLabel(true);
                SetBoardMode(BoardMode.Normal);
            }
            else if (TimerUtil.IsValid(tournamentTimer))
            {
                TimerUtil.Stop(ref tournamentTimer);
                SetSeriesLabel(true);
                SetBoardMode(BoardMode.Normal);
            }
            else if (isBtnSetting && !matchInfo.IsGameEnded)
            {
                SetGameEndInfo(EndReason.Interrupt);
                AddNullMove(NullMoveType.CHUDAN);

                SaveKifuIfAuto();
                AddGameResult();
                SetSeriesLabel(true);

                SetBoardMode(BoardMode.Normal);

                if (matchInfo.IsTournament)
                {
                    // Keeps the tournament pairing list in step with the result just added.
                    tournamentResultViewController.UpdatePairListView();
                }
            }
        }
        else if (boardMode == BoardMode.Problem)
        {
            TimerUtil.Stop(ref byoTimer);

            // In consecutive-problem mode the engine is sent a quit only if it has been started.
            if (!problemInfo.IsConsecutive() || problemInfo.EngineStarted)
            {
                SendQuitToEngine(0);
            }

            if (TimerUtil.IsValid(seriesTimer))
            {
                TimerUtil.Stop(ref seriesTimer);
            }

            TimerUtil.Start(ref quitTimer, false, 1, quitTimer_Tick);

            SetSeriesLabel(true);
            SetBoardMode(BoardMode.Normal);
            // Turns the message off before problemResultTimer_Tick runs 0.1 seconds later.
            problemInfo.ShowMessage = false;
            TimerUtil.Start(ref problemResultTimer, false, 0.1, problemResultTimer_Tick);

            // For consecutive problems the summary is written to a text file in the problem search
            // folder, named after the current time to the second, and then opened in the system's
            // default app.
            if (problemInfo.IsConsecutive())
            {
                problemInfo.AddFinishDate(true);
                string filepath    = Path.Combine(problemPref.SearchPath, DateTime.Now.ToString("yyyyMMdd_HHmmss")) + ".txt";
                File.WriteAllText(filepath, problemInfo.ConsecutiveMessage, viewPref.SavedFileEncoding);
                NSWorkspace.SharedWorkspace.OpenUrl(NSUrl.CreateFileUrl(filepath));
            }
        }
        else if (boardMode == BoardMode.Analyze)
        {
            // While the engine is thinking, "stop" is sent and the state moves to waiting for
            // bestmove; undo and interrupt stay disabled until that reply is handled, so a second
            // stop cannot be sent.
            if (analyzeInfo.Status == AnalyzeEngineStatus.Thinking)
            {
                analyzeInfo.Status = AnalyzeEngineStatus.SentStopAndWaitingBestmove;
                analyzeInfo.ReadyToNextAnalyze = false;

                toolUndoButton.Enabled      = false;
                toolInterruptButton.Enabled = false;
                SendToEngine(0, "stop");
            }
            else if (analyzeInfo.Status == AnalyzeEngineStatus.Idling)
            {
                SendPositionAndGoForAnalyze();
                SetCurrentTebanTime(WhichEngine: 0);
                StartByoTimer();
            }
        }
        else if (boardMode == BoardMode.AnalyzeGame)
        {
            // Ends game analysis the same way as problem solving: the engine quit is skipped only
            // in consecutive mode before the engine has started.
            TimerUtil.Stop(ref byoTimer);

            if (!analyzeGameInfo.IsConsecutive() || analyzeGameInfo.EngineStarted)
            {
                SendQuitToEngine(0);
            }

            if (TimerUtil.IsValid(seriesTimer))
            {
                TimerUtil.Stop(ref seriesTimer);
            }

            TimerUtil.Start(ref quitTimer, false, 1, quitTimer_Tick);

            SetSeriesLabel(true);
            SetBoardMode(BoardMode.Normal);
            ShowCurrentSpentTime();
        }
        else if (boardMode == BoardMode.MakeGame)
        {
            // In MakeGame mode a CHUDAN move is appended only when branching is off or the cursor
            // is at the last move; otherwise nothing is added and the mode simply returns to
            // Normal.
            bool isNeedScroll = false;
            if (!makeGamePref.MakeBranch || tesu == moveList.Count)
            {
                AddNullMove(NullMoveType.CHUDAN, scroll: false);
                // Keeps tesu where it is while the table reloads, so the selection does not jump.
                dontChangeTesuWhenReloaded = true;
                kifuTableView.ReloadData();

                if (!makeGamePref.MakeBranch)
                {
                    isSelectedIndexChangeable = true;
                    kifuTableView.ScrollRowToVisible(tesu);
                }

                isNeedScroll = true;
            }

            SetBoardMode(BoardMode.Normal);

            if (makeGamePref.MakeBranch)
            {
                // With branching on, the scroll waits until after SetBoardMode has switched to
                // Normal.
                if (isNeedScroll)
                {
                    kifuTableView.ScrollRowToVisible(tesu);
                }
            }
        }
    }

    /// <summary>
    /// Jumps to the last row. In changeable mode every row, a trailing null move included, can be
    /// selected.
    /// </summary>
    [Action("toolLastMoveButton_Click:")]
    void toolLastMoveButton_Click(NSObject sender)
    {
        if (IsKomaMovingWithMouse())
        {
            return;
        }

        if (IsChangeableMode())
        {
            kifuTableView.SelectRow(kifuMoveTimeList.Count - 1, false);
            kifuTableView.ScrollRowToVisible(kifuMoveTimeList.Count - 1);
        }
        else
        {
            if (kifuMoveTimeList.Count > 1)
            {
                // Otherwise a trailing null move (such as a resignation) is skipped: with 10 rows
                // and a null move last, offset is 2 and row 8 is selected. With only one row
                // nothing happens.
                int offset = MoveUtil.IsNullMoveLast(moveList) ? 2 : 1;
                kifuTableView.SelectRow(kifuMoveTimeList.Count - offset, false);
                kifuTableView.ScrollRowToVisible(kifuMoveTimeList.Count - offset);
            }
        }
    }

    [Action("toolLogoutButton_Click:")]
    void toolLogoutButton_Click(NSObject sender)
    {
        // Only server matches log out. In an EngineToNetwork match the engine is sent a quit too,
        // and logoutTimer_Tick runs two seconds later.
        if (IsServerMatch())
        {
            if (matchInfo.MatchType == MatchType.EngineToNetwork)
            {
                SendQuitToEngine(0);
            }

            SendToNetwork("LOGOUT");
            TimerUtil.Start(ref logoutTimer, false, 2, logoutTimer_Tick);
            toolLogoutButton.Enabled = false;

            // For Floodgate, the keep-alive and re-login timers are stopped so that no more
            // keep-alives or re-logins are attempted after logging out.
            if (matchInfo.IsFloodgate)
            {
                TimerUtil.Stop(ref keepAliveTimer);
                TimerUtil.Stop(ref reLoginTimer);
            }
        }
    }

    /// <summary>
    /// 今すぐ指すボタンの"コマンド:クリック"アクションで呼ばれるメソッド
    /// </summary>
    [Action("toolMoveNowButton_Click:")]
    void toolMoveNowButton_Click(NSObject sender)
    {
        if (processInfo[0].WhichSide == kyokumen.Turn)
        {
            toolMoveNowButton.Enabled = false;
            SendToEngine(WhichEngine: 0, "stop");
        }
    }

    /// <summary>
    /// Steps one move forward, or animates the step when AnimateMove is on in changeable mode.
    /// </summary>
    [Action("toolNextMoveButton_Click:")]
    void toolNextMoveButton_Click(NSObject sender)
    {
        if (IsKomaMovingWithMouse())
        {
            return;
        }

        if (tesu < moveList.Count)
        {
            if (viewPref.AnimateMove && IsChangeableMode())
            {
                StartReplay(true, showResultWhenFinished: true);
                return;
            }

            // Never steps onto a trailing null move: with 5 moves, the last a null move, and tesu
            // 4, no row is selected.
            if (tesu < moveList.Count - 1 || !MoveUtil.IsNullMoveLast(moveList))
            {
                int row = tesu + 1;
                kifuTableView.SelectRow(row, false);
                kifuTableView.ScrollRowToVisible(row);
            }
        }
    }

    [Action("toolOpenButton_Click:")]
    void toolOpenButton_Click(NSObject sender)
    {
        if (IsKomaMovingWithMouse())
        {
            return;
        }

        MenuOpenKifu();
    }

    [Action("toolPrevMoveButton_Click:")]
    void toolPrevMoveButton_Click(NSObject sender)
    {
        if (IsKomaMovingWithMouse())
        {
            return;
        }

        // Steps one move back unless already at the start position (tesu 0).
        if (tesu > 0)
        {
            if (viewPref.AnimateMove && IsChangeableMode())
            {
                StartReplay(false, showResultWhenFinished: true);
                return;
            }
            else
            {
                int row = tesu - 1;
                kifuTableView.SelectRow(row, false);
                kifuTableView.ScrollRowToVisible(row);
            }
        }
    }

    /// <summary>
    /// Starts problem solving. Nothing happens while a quit or logout is pending, and an unset or
    /// missing engine path stops with an alert.
    /// </summary>
    [Action("toolProblemButton_Click:")]
    void toolProblemButton_Click(NSObject sender)
    {
        if (IsKomaMovingWithMouse())
        {
            return;
        }

        if (TimerUtil.IsValid(quitTimer) || TimerUtil.IsValid(logoutTimer))
        {
            return;
        }

        if (problemPref.Engine.Path.Equals(""))
        {
            AlertUtil.ShowStop(Resources.Stop, Resources.SetEngineToSolve);
            return;
        }

        // When the engine file is missing, the matching entry (same path and suffix) is removed
        // from engineList, the setting is reset to a new Engine, and the tooltip is refreshed.
        if (!File.Exists(problemPref.Engine.Path))
        {
            string message = string.Format(Resources.EngineNotExist, problemPref.Engine.NameWithSuffix);
            AlertUtil.ShowStop(Resources.Stop, message);

            foreach (Engine engine in engineList)
            {
                if (engine.Path.Equals(problemPref.Engine.Path) &&
                    engine.Suffix.Equals(problemPref.Engine.Suffix))
                {
                    engineList.Remove(engine);
                    // The break leaves the foreach at once, so the enumerator is never moved on
                    // after the list has been changed.
                    break;
                }
            }
            problemPref.Engine = new Engine();
            toolProblemButton.ToolTip = ToolTipUtil.GetToolTipText(Resources.ProblemToolTip, problemPref);
            return;
        }

        StartSolveProblem();
    }

    /// <summary>
    /// 投了ボタンの"コマンド:クリック"アクションで呼ばれるメソッド
    /// </summary>
    [Action("toolResignButton_Click:")]
    void toolResignButton_Click(NSObject sender)
    {
        if (IsKomaMovingWithMouse())
        {
            return;
        }

        // In a match the resignation follows the same end-of-game order as the entering-king
        // declaration.
        if (boardMode == BoardMode.Match)
        {
            if (matchInfo.MatchType == MatchType.HumanToNetwork)
            {
                SendToNetwork("%TORYO");
            }

            if (IsHumanMatchWithoutServer())
            {
                SetGameEndInfo(EndReason.Resign);
                AddNullMove(NullMoveType.TORYO);

                SaveKifuIfAuto();
                AddGameResult();
                if (matchInfo.MatchType == MatchType.HumanToEngine)
                {
                    SendFinishToEngine();
                }
                else if (matchInfo.MatchType == MatchType.HumanToNetwork && matchInfo.IsP2P && !matchInfo.IsP2PServer)
                {
                    SendToNetwork("LOGOUT");
                    TimerUtil.Start(ref logoutTimer, false, 2, logoutTimer_Tick);
                }

                SetBoardMode(BoardMode.Normal);
                TimerUtil.Start(ref resultTimer, false, 0.1, resultTimer_Tick);
            }
        }
        else if (boardMode == BoardMode.MakeGame)
        {
            // In MakeGame mode with branching on, resigning before the last move creates or reuses
            // a variation that ends in the resignation.
            if (makeGamePref.MakeBranch)
            {
                if (tesu == moveList.Count)
                {
                    AddNullMove(NullMoveType.TORYO, scroll: false);
                }
                else
                {
                    Te torayoMove = new(NullMoveType.TORYO, kyokumen.Turn);
                    // The resignation is the move at tesu + 1, so ancestorNum is where the new
                    // variation splits off from the current line.
                    int ancestorNum = tesu + 1;
                    int existKifuInfoNum = KifuInfoUtil.GetSameKifuInfoNum(kifuInfoList, kifuInfoList[currKifuInfoNum],
                                                                           ancestorNum, torayoMove);
                    // If a variation with this same resignation already exists, the view switches
                    // to it instead of adding a duplicate.
                    if (existKifuInfoNum != -1)
                    {
                        SetCurrentKifuInfoList(existKifuInfoNum, doReload: true, doScroll: false, +1, calledByCmdKey: 0);
                    }
                    else
                    {
                        // The new KifuInfo is built from the ancestor at ancestorNum - 1 and
                        // inserted at the index GetNewKifuInfoNum returns, which also becomes
                        // currKifuInfoNum.
                        KifuInfo kifuInfo = new(kifuInfoList[currKifuInfoNum].FindAncestorKifuInfo(ancestorNum - 1), ancestorNum);
                        currKifuInfoNum   = KifuInfoUtil.GetNewKifuInfoNum(kifuInfoList, currKifuInfoNum, ancestorNum);
                        kifuInfoList.Insert(currKifuInfoNum, kifuInfo);

                        // The lists are loaded from the new variation, the positions from
                        // ancestorNum on are removed, and then the resignation is appended.
                        kifuInfo.ApplyTo(ref kyokumenList, ref moveList, ref timeList);
                        RemoveRangeKyokumen(ancestorNum, sendQuitIfNeed: false, doReload: false);
                        AddNullMove(NullMoveType.TORYO, scroll: false);
                        string lastMoveTime = kifuMoveTimeList[kifuMoveTimeList.Count-1];
                        // A trailing "*" marks the last row of a variation made here; the undo
                        // handler checks for this mark to remove the whole variation.
                        lastMoveTime += "*";
                        kifuMoveTimeList[kifuMoveTimeList.Count - 1] = lastMoveTime;
                    }
                    // The graph and the game-analysis result view are given the changed move list.
                    graphView.ChangeShowMoves(moveList, tesu);
                    analyzeGameResultViewController.ChangeShowMoves(moveList, tesu);
                }
            }
            else
            {
                AddNullMove(NullMoveType.TORYO, scroll: false);
                dontChangeTesuWhenReloaded = true;
                kifuTableView.ReloadData();
                kifuTableView.ScrollRowToVisible(tesu);
            }

            SetBoardMode(BoardMode.Normal);

            // In branching mode the table is reloaded after the switch to Normal, again keeping
            // tesu.
            if (makeGamePref.MakeBranch)
            {
                dontChangeTesuWhenReloaded = true;
                kifuTableView.ReloadData();
                kifuTableView.ScrollRowToVisible(tesu);
            }

            // Runs the selection-changed handling once for the final position.
            KifuSelectionDidChange();
        }
    }

    [Action("toolReverseMoveButton_Click:")]
    void toolReverseMoveButton_Click(NSObject sender)
    {
        if (IsKomaMovingWithMouse())
        {
            return;
        }

        // Replays backward to the start, the mirror of the forward-replay handler.
        if (tesu > 0)
        {
            if (viewPref.AnimateMove)
            {
                StartReplay(false);
                return;
            }

            isKifuReplayForward = false;
            animationInfo.CurrTesu = tesu;

            SetBoardMode(BoardMode.Replay);
            TimerUtil.Start(ref kifuTimer, repeats: true, kifuTimerInterval, kifuTimer_Tick);
        }
    }

    [Action("toolSaveButton_Click:")]
    void toolSaveButton_Click(NSObject sender)
    {
        if (IsKomaMovingWithMouse())
        {
            return;
        }

        MenuSaveKifu();
    }

    /// <summary>
    /// Stops a replay: an animation in progress is flagged to stop and the button disabled;
    /// otherwise the kifu replay timer is stopped and the board returned to Normal.
    /// </summary>
    [Action("toolStopMoveButton_Click:")]
    void toolStopMoveButton_Click(NSObject sender)
    {
        if (boardView.IsAnimationTimerValid())
        {
            animationInfo.IsStopPressed = true;
            toolStopMoveButton.Enabled  = false;
        }
        else if (TimerUtil.IsValid(kifuTimer))
        {
            TimerUtil.Stop(ref kifuTimer);
            SetBoardMode(BoardMode.Normal);
        }
    }

    [Action("toolUndoButton_Click:")]
    void toolUndoButton_Click(NSObject sender)
    {
        if (IsKomaMovingWithMouse())
        {
            return;
        }

        // Undo is allowed in HumanToHuman after at least one move, in HumanToEngine after at least
        // two (the engine's reply and the human's move), and always in MakeGame and Analyze,
        // subject to the tesu check below.
        if ((boardMode == BoardMode.Match &&
             ((matchInfo.MatchType == MatchType.HumanToHuman &&
               tesu > 0) ||
              (matchInfo.MatchType == MatchType.HumanToEngine &&
               tesu > 1)))
            ||
            (boardMode == BoardMode.MakeGame)
            ||
            (boardMode == BoardMode.Analyze))
        {
            if ((boardMode == BoardMode.MakeGame || boardMode == BoardMode.Analyze) && tesu == 0)
            {
                return;
            }

            if (boardMode == BoardMode.MakeGame || boardMode == BoardMode.Analyze)
            {
                if (makeGamePref.MakeBranch || boardMode == BoardMode.Analyze)
                {
                    // Before the last move, undo only selects the previous row; no branch is
                    // removed.
                    if (tesu < moveList.Count)
                    {
                        // 次の着手の一つ前の局面に戻るが、変化--にはならないので、KifuInfoの付け替えはない
                        int row = tesu - 1;
                        kifuTableView.SelectRow(row, false);
                        kifuTableView.ScrollRowToVisible(row);
                    }
                    else
                    {
                        // 次の着手の無い局面の場合
                        bool isBackwarded = false;
                        string lastMoveTime = kifuMoveTimeList[kifuMoveTimeList.Count - 1];

                        // A row ending in "+" is also just stepped back over by selecting the
                        // previous row.
                        if (lastMoveTime.EndsWith("+"))
                        {
                            kifuTableView.SelectRow(tesu - 1, false);  // 「+」あり
                        }
                        else if (lastMoveTime.EndsWith("*"))
                        {
                            // 変化--
                            int newKifuInfoNum = KifuInfoUtil.GetKifuInfoNum(kifuInfoList, kifuInfoList[currKifuInfoNum].ParentKifuInfo);
                            kifuInfoList.RemoveAt(currKifuInfoNum);
                            SetCurrentKifuInfoList(newKifuInfoNum, doReload: true, doScroll: false, 0, calledByCmdKey: -1);
                            isBackwarded = true;
                        }
                        else
                        {
                            // 本譜のみ
                            RemoveRangeKyokumen(kyokumenList.Count -1 , sendQuitIfNeed: true, doReload: true);
                            isBackwarded = true;
                        }

                        if (isBackwarded)
                        {
                            // With no moves left, the controls are re-enabled.
                            if (moveList.Count == 0) 
                            {
                                EnableControls();
                            }

                            graphView.ChangeShowMoves(moveList, tesu);
                            analyzeGameResultViewController.ChangeShowMoves(moveList, tesu);
                        }
                    }
                }
                else
                {
                    isSelectedIndexChangeable = true;
                    RemoveRangeKyokumen(kyokumenList.Count - 1, sendQuitIfNeed: true, doReload: true);
                }

                // The legal-move list is rebuilt for the position now shown.
                possibleMoves = kyokumen.MakeLegalMoves(possibleMoveArray);
            }
            else
            {
                isSelectedIndexChangeable = true;
                // RemoveRangeKyokumen is passed kyokumenList.Count minus the number of moves to
                // take back: 1 in HumanToHuman, or 2 in HumanToEngine so that the engine's reply
                // goes with the human move.
                int backAmount = (matchInfo.MatchType == MatchType.HumanToHuman) ?
                    1 : 2;
                RemoveRangeKyokumen(kyokumenList.Count - backAmount, sendQuitIfNeed: true, doReload: true);

                possibleMoves = kyokumen.MakeLegalMoves(possibleMoveArray);
                if (matchInfo.MatchType == MatchType.HumanToEngine)
                {
                    // The moves that positionCmdStr and the last graph score describe are gone, so
                    // both are cleared.
                    positionCmdStr = "";
                    graphView.UndoScore();

                    if (!processInfo[0].PonderStr.Equals(""))
                    {
                        // A pending ponder move is flagged as canceled by the undo.
                        isPonderCanceledByUndo = true;
                    }

                    infoViewControl[0].ClearCurrentInfoAndList(true);
                }

                timeInfo.PrevTime = DateTime.Now;
                // Remaining time is the time available minus the time spent. With increments it
                // also gains every increment earned so far plus one more: 600 - 100 + 30 + 10 =
                // 540 seconds.
                int senteRemainTime = matchInfo.SenteAvailableTime - timeInfo.SenteSpentTime;
                int goteRemainTime  = matchInfo.GoteAvailableTime - timeInfo.GoteSpentTime;
                if (matchInfo.AddTimeType == AddTimeType.Increment)
                {
                    TimeUtil.GetTotalIncrementedTime(moveList.Count, kyokumenList[0].IsTurnSente,
                                                     matchInfo.SenteIncrementTime,
                                                     matchInfo.GoteIncrementTime,
                                                     out int addedSenteTime, out int addedGoteTime);
                    senteRemainTime += addedSenteTime + matchInfo.SenteIncrementTime;
                    goteRemainTime += addedGoteTime + matchInfo.GoteIncrementTime;
                }
                else if (matchInfo.AddTimeType == AddTimeType.Byoyomi)
                {
                    // Under byoyomi, remaining main time never shows below zero.
                    senteRemainTime = Math.Max(senteRemainTime, 0);
                    goteRemainTime = Math.Max(goteRemainTime, 0);
                    // The side to move starts its byoyomi count from 0. The other side's label
                    // shows the byoyomi part of its last move.
                    if (kyokumen.IsTurnSente)
                    {
                        senteByoyomiLabel.StringValue = "0/" + matchInfo.SenteByoyomiTime;
                        int prevMoveSpentTime = 0;
                        // When the opponent's total spent time goes past its main time, only the
                        // part beyond it counts: available 600, spent 630 and last move 50 give
                        // 630 - 50 = 580 < 600, so 30 is shown as "30/60" with 60-second byoyomi.
                        if (timeList.Count > 0 && timeInfo.GoteSpentTime > matchInfo.GoteAvailableTime)
                        {
                            prevMoveSpentTime = timeList[^1];
                            if (timeInfo.GoteSpentTime - prevMoveSpentTime < matchInfo.GoteAvailableTime)
                            {
                                prevMoveSpentTime = timeInfo.GoteSpentTime - matchInfo.GoteAvailableTime;
                            }
                        }
                        goteByoyomiLabel.StringValue = $"{prevMoveSpentTime}/{matchInfo.GoteByoyomiTime}";
                    }
                    else
                    {
                        goteByoyomiLabel.StringValue = "0/" + matchInfo.GoteByoyomiTime;
                        int prevMoveSpentTime = 0;
                        if (timeList.Count > 0 && timeInfo.SenteSpentTime > matchInfo.SenteAvailableTime)
                        {
                            prevMoveSpentTime = timeList[^1];
                            if (timeInfo.SenteSpentTime - prevMoveSpentTime < matchInfo.SenteAvailableTime)
                            {
                                prevMoveSpentTime = timeInfo.SenteSpentTime - matchInfo.SenteAvailableTime;
                            }
                        }
                        senteByoyomiLabel.StringValue = $"{prevMoveSpentTime}/{matchInfo.SenteByoyomiTime}";
                    }
                }
                // TimeSpan formats seconds as hh:mm:ss, for example 540 becomes 00:09:00.
                senteTimeLabel.StringValue = new TimeSpan(0, 0, senteRemainTime).ToString();
                goteTimeLabel.StringValue = new TimeSpan(0, 0, goteRemainTime).ToString();

                // The byoyomi timer restarts from a count of 0 and ticks every second.
                TimerUtil.Stop(ref byoTimer);
                timeInfo.ByoCount = 0;
                TimerUtil.Start(ref byoTimer, true, 1, byoTimer_Tick);
            }
        }
    }

    [Action("updateCommentButton_Click:")]
    void updateCommentButton_Click(NSObject sender)
    {
        // Saves the text view's contents as the comment for the current move, tesu.
        UpdateComment(tesu, (commentTextView.TextStorage.MutableString as NSString).ToString());

        // If the label says the comment has not been updated, it is set back to the plain caption
        // in the normal label color.
        if (commentLabel.StringValue.Equals(Resources.CommentNotUpdated))
        {
            commentLabel.StringValue = Resources.Comment;
            commentLabel.TextColor = NSColor.Label;
        }
    }
    #endregion

    /// <summary>
    /// Disposes each designer outlet that is not null and sets it to null, so a second call skips
    /// outlets already released.
    /// </summary>
    void ReleaseDesignerOutlets()
    {
        if (boardView != null)
        {
            boardView.Dispose();
            boardView = null;
        }
        if (branchMenu != null)
        {
            branchMenu.Dispose();
            branchMenu = null;
        }
        if (byoyomiLabel != null)
        {
            byoyomiLabel.Dispose();
            byoyomiLabel = null;
        }
        if (commentBox != null)
        {
            commentBox.Dispose();
            commentBox = null;
        }
        if (commentLabel != null)
        {
            commentLabel.Dispose();
            commentLabel = null;
        }
        if (commentTextView != null)
        {
            commentTextView.Dispose();
            commentTextView = null;
        }
        if (deleteCommentButton != null)
        {
            deleteCommentButton.Dispose();
            deleteCommentButton = null;
        }
        if (goteByoyomiLabel != null)
        {
            goteByoyomiLabel.Dispose();
            goteByoyomiLabel = null;
        }
        if (goteNameLabel != null)
        {
            goteNameLabel.Dispose();
            goteNameLabel = null;
        }
        if (goteTimeLabel != null)
        {
            goteTimeLabel.Dispose();
            goteTimeLabel = null;
        }
        if (graphSplitView != null)
        {
            graphSplitView.Dispose();
            graphSplitView = null;
        }
        if (infoViewContainer1 != null)
        {
            infoViewContainer1.Dispose();
            infoViewContainer1 = null;
        }
        if (infoViewContainer2 != null)
        {
            infoViewContainer2.Dispose();
            infoViewContainer2 = null;
        }
        if (kifuTableView != null)
        {
            kifuTableView.Dispose();
            kifuTableView = null;
        }
        if (modeLabel != null)
        {
            modeLabel.Dispose();
            modeLabel = null;
        }
        if (nameTimeView != null)
        {
            nameTimeView.Dispose();
            nameTimeView = null;
        }
        if (pieceMenu != null)
        {
            pieceMenu.Dispose();
            pieceMenu = null;
        }
        if (senteByoyomiLabel != null)
        {
            senteByoyomiLabel.Dispose();
            senteByoyomiLabel = null;
        }
        if (senteNameLabel != null)
        {
            senteNameLabel.Dispose();
            senteNameLabel = null;
        }
        if (senteTimeLabel != null)
        {
            senteTimeLabel.Dispose();
            senteTimeLabel = null;
        }
        if (seriesLabel != null)
        {
            seriesLabel.Dispose();
            seriesLabel = null;
        }
        if (tebanLabel != null)
        {
            tebanLabel.Dispose();
            tebanLabel = null;
        }
        if (timeLabel != null)
        {
            timeLabel.Dispose();
            timeLabel = null;
        }
        if (toolAnalyzeButton != null)
        {
            toolAnalyzeButton.Dispose();
            toolAnalyzeButton = null;
        }
        if (toolAnalyzeGameButton != null)
        {
            toolAnalyzeGameButton.Dispose();
            toolAnalyzeGameButton = null;
        }
        if (toolEnterKingButton != null)
        {
            toolEnterKingButton.Dispose();
            toolEnterKingButton = null;
        }
        if (toolFirstMoveButton != null)
        {
            toolFirstMoveButton.Dispose();
            toolFirstMoveButton = null;
        }
        if (toolForwardMoveButton != null)
        {
            toolForwardMoveButton.Dispose();
            toolForwardMoveButton = null;
        }
        if (toolInterruptButton != null)
        {
            toolInterruptButton.Dispose();
            toolInterruptButton = null;
        }
        if (toolLastMoveButton != null)
        {
            toolLastMoveButton.Dispose();
            toolLastMoveButton = null;
        }
        if (toolLogoutButton != null)
        {
            toolLogoutButton.Dispose();
            toolLogoutButton = null;
        }
        if (toolMoveNowButton != null)
        {
            toolMoveNowButton.Dispose();
            toolMoveNowButton = null;
        }
        if (toolNextMoveButton != null)
        {
            toolNextMoveButton.Dispose();
            toolNextMoveButton = null;
        }
        if (toolOpenButton != null)
        {
            toolOpenButton.Dispose();
            toolOpenButton = null;
        }
        if (toolPrevMoveButton != null)
        {
            toolPrevMoveButton.Dispose();
            toolPrevMoveButton = null;
        }
        if (toolProblemButton != null)
        {
            toolProblemButton.Dispose();
            toolProblemButton = null;
        }
        if (toolResignButton != null)
        {
            toolResignButton.Dispose();
            toolResignButton = null;
        }
        if (toolReverseMoveButton != null)
        {
            toolReverseMoveButton.Dispose();
            toolReverseMoveButton = null;
        }
        if (toolSaveButton != null)
        {
            toolSaveButton.Dispose();
            toolSaveButton = null;
        }
        if (toolStopMoveButton != null)
        {
            toolStopMoveButton.Dispose();
            toolStopMoveButton = null;
        }
        if (toolUndoButton != null)
        {
            toolUndoButton.Dispose();
            toolUndoButton = null;
        }
        if (updateCommentButton != null)
        {
            updateCommentButton.Dispose();
            updateCommentButton = null;
        }
    }
}
