using AppKit;
using Foundation;
using System;
using System.CodeDom.Compiler;
using System.IO;

namespace ShogidokoroMac.Base.lproj
{
    [Register ("MainViewController")]
    public partial class MainViewController : NSViewController, INSSplitViewDelegate
    {
        #region Actions for buttons
        [Action ("toolEnterKingButton_Click:")]
        partial void toolEnterKingButton_Click (Foundation.NSObject sender);
        [Action ("toolFirstMoveButton_Click:")]
        partial void toolFirstMoveButton_Click (Foundation.NSObject sender);
        [Action ("toolForwardMoveButton_Click:")]
        partial void toolForwardMoveButton_Click (Foundation.NSObject sender);
        [Action ("toolInterruptButton_Click:")]
        partial void toolInterruptButton_Click (Foundation.NSObject sender);
        [Action ("toolLastMoveButton_Click:")]
        partial void toolLastMoveButton_Click (Foundation.NSObject sender);
        [Action ("toolLogoutButton_Click:")]
        partial void toolLogoutButton_Click (Foundation.NSObject sender);
        [Action ("toolMoveNowButton_Click:")]
        partial void toolMoveNowButton_Click (Foundation.NSObject sender);
        [Action ("toolNextMoveButton_Click:")]
        partial void toolNextMoveButton_Click (Foundation.NSObject sender);
        [Action ("toolOpenButton_Click:")]
        partial void toolOpenButton_Click (Foundation.NSObject sender);
        [Action ("toolPrevMoveButton_Click:")]
        partial void toolPrevMoveButton_Click (Foundation.NSObject sender);
        [Action ("toolProblemButton_Click:")]
        partial void toolProblemButton_Click (Foundation.NSObject sender);
        [Action ("toolResignButton_Click:")]
        partial void toolResignButton_Click (Foundation.NSObject sender);
        [Action ("toolReverseMoveButton_Click:")]
        partial void toolReverseMoveButton_Click (Foundation.NSObject sender);
        [Action ("toolSaveButton_Click:")]
        partial void toolSaveButton_Click (Foundation.NSObject sender);
        [Action ("toolStopMoveButton_Click:")]
        partial void toolStopMoveButton_Click (Foundation.NSObject sender);
        [Action ("toolUndoButton_Click:")]
        partial void toolUndoButton_Click (Foundation.NSObject sender);
        [Action ("updateCommentButton_Click:")]
        partial void updateCommentButton_Click (Foundation.NSObject sender);
        #endregion

        #region Button handlers
        partial void toolEnterKingButton_Click (Foundation.NSObject sender)
        {
            if (IsKomaMovingWithMouse ())
                return;
            if (matchInfo.MatchType == MatchType.HumanToNetwork)
                SendToNetwork ("%KACHI");
            if (IsHumanMatchWithoutServer ()) {
                bool isWin = kyokumen.IsWinByNyugyoku (kyokumenList [0]);
                SetGameEndInfo (isWin ? EndReason.EnteringKing : EndReason.IllegalMove);
                AddNullMove (isWin ? NullMoveType.KACHI : NullMoveType.ILLEGAL_MOVE);
                SetCommentText (isWin ? Properties.Resources.EndCommentEnteringKing : Properties.Resources.EndCommentEnteringKingIllegal);
                updateCommentButton_Click (null);
                SaveKifuIfAuto ();
                AddGameResult ();
                if (matchInfo.MatchType == MatchType.HumanToEngine) {
                    SendFinishToEngine ();
                } else if (matchInfo.MatchType == MatchType.HumanToNetwork && matchInfo.IsP2P && !matchInfo.IsP2PServer) {
                    SendToNetwork ("LOGOUT");
                    TimerUtil.Start (ref logoutTimer, false, 2.0, logoutTimer_Tick);
                }
                SetBoardMode (ShogidokoroMac.BoardMode.Normal);
                TimerUtil.Start (ref resultTimer, false, 0.1, resultTimer_Tick);
            }
        }

        partial void toolFirstMoveButton_Click (Foundation.NSObject sender)
        {
            if (IsKomaMovingWithMouse ())
                return;
            kifuTableView.SelectRow (0, false);
            kifuTableView.ScrollRowToVisible (0);
        }

        partial void toolForwardMoveButton_Click (Foundation.NSObject sender)
        {
            if (IsKomaMovingWithMouse ())
                return;
            if (tesu < moveList.Count) {
                if (viewPref.AnimateMove) {
                    StartReplay (true, false);
                    return;
                }
                isKifuReplayForward = true;
                animationInfo.CurrTesu = tesu;
                SetBoardMode (ShogidokoroMac.BoardMode.Replay);
                TimerUtil.Start (ref kifuTimer, true, kifuTimerInterval, kifuTimer_Tick);
            }
        }

        partial void toolInterruptButton_Click (Foundation.NSObject sender)
        {
            if (IsKomaMovingWithMouse ())
                return;
            if (boardMode == ShogidokoroMac.BoardMode.Match) {
                bool isInterrupted = false;
                if (matchInfo.MatchType == MatchType.HumanToHuman) {
                    isInterrupted = true;
                } else if (matchInfo.MatchType == MatchType.HumanToEngine) {
                    SendQuitToEngine (0);
                    TimerUtil.Start (ref quitTimer, false, 1.0, quitTimer_Tick);
                    if (animationInfo.AnimatingNow) {
                        animationInfo.IsInterruptPressed = true;
                        toolInterruptButton.Enabled = false;
                    } else {
                        isInterrupted = true;
                    }
                } else if (matchInfo.MatchType == MatchType.EngineToEngine) {
                    if (!TimerUtil.IsValid (tournamentTimer)) {
                        SendQuitToEngine (0);
                        SendQuitToEngine (1);
                        TimerUtil.Start (ref quitTimer, false, 1.0, quitTimer_Tick);
                        if (animationInfo.AnimatingNow) {
                            animationInfo.IsInterruptPressed = true;
                            toolInterruptButton.Enabled = false;
                        } else {
                            isInterrupted = true;
                        }
                    }
                } else if (matchInfo.IsP2P) {
                    if (matchInfo.MatchType == MatchType.EngineToNetwork) {
                        SendQuitToEngine (0);
                        TimerUtil.Start (ref quitTimer, false, 1.0, quitTimer_Tick);
                    }
                    SendToNetwork ("%CHUDAN");
                    if (!matchInfo.IsP2PServer)
                        SendToNetwork ("LOGOUT");
                    TimerUtil.Start (ref logoutTimer, false, 2.0, logoutTimer_Tick);
                    isInterrupted = true;
                }
                if (TimerUtil.IsValid (seriesTimer)) {
                    TimerUtil.Stop (ref seriesTimer);
                    SetSeriesLabel (true);
                    SetBoardMode (ShogidokoroMac.BoardMode.Normal);
                    return;
                }
                if (TimerUtil.IsValid (tournamentTimer)) {
                    TimerUtil.Stop (ref tournamentTimer);
                    SetSeriesLabel (true);
                    SetBoardMode (ShogidokoroMac.BoardMode.Normal);
                    return;
                }
                if (isInterrupted && !matchInfo.IsGameEnded) {
                    SetGameEndInfo (EndReason.Interrupt);
                    AddNullMove (NullMoveType.CHUDAN);
                    SaveKifuIfAuto ();
                    AddGameResult ();
                    SetSeriesLabel (true);
                    SetBoardMode (ShogidokoroMac.BoardMode.Normal);
                    if (matchInfo.IsTournament)
                        tournamentResultViewController.UpdatePairListView ();
                }
            } else if (boardMode == ShogidokoroMac.BoardMode.Problem) {
                TimerUtil.Stop (ref byoTimer);
                if (!problemInfo.IsConsecutive () || problemInfo.EngineStarted)
                    SendQuitToEngine (0);
                if (TimerUtil.IsValid (seriesTimer))
                    TimerUtil.Stop (ref seriesTimer);
                TimerUtil.Start (ref quitTimer, false, 1.0, quitTimer_Tick);
                SetSeriesLabel (true);
                SetBoardMode (ShogidokoroMac.BoardMode.Normal);
                problemInfo.ShowMessage = false;
                TimerUtil.Start (ref problemResultTimer, false, 0.1, problemResultTimer_Tick);
                if (problemInfo.IsConsecutive ()) {
                    problemInfo.AddFinishDate (true);
                    string resultPath = Path.Combine (problemPref.SearchPath, DateTime.Now.ToString ("yyyyMMdd_HHmmss")) + ".txt";
                    File.WriteAllText (resultPath, problemInfo.ConsecutiveMessage, viewPref.SavedFileEncoding);
                    NSWorkspace.SharedWorkspace.OpenUrl (NSUrl.CreateFileUrl (resultPath, (NSUrl) null));
                }
            } else if (boardMode == ShogidokoroMac.BoardMode.Analyze) {
                if (analyzeInfo.Status == AnalyzeEngineStatus.Thinking) {
                    analyzeInfo.Status = AnalyzeEngineStatus.SentStopAndWaitingBestmove;
                    analyzeInfo.ReadyToNextAnalyze = false;
                    toolUndoButton.Enabled = false;
                    toolInterruptButton.Enabled = false;
                    SendToEngine (0, "stop");
                } else if (analyzeInfo.Status == AnalyzeEngineStatus.Idling) {
                    SendPositionAndGoForAnalyze ();
                    SetCurrentTebanTime (0);
                    StartByoTimer ();
                }
            } else if (boardMode == ShogidokoroMac.BoardMode.AnalyzeGame) {
                TimerUtil.Stop (ref byoTimer);
                if (!analyzeGameInfo.IsConsecutive () || analyzeGameInfo.EngineStarted)
                    SendQuitToEngine (0);
                if (TimerUtil.IsValid (seriesTimer))
                    TimerUtil.Stop (ref seriesTimer);
                TimerUtil.Start (ref quitTimer, false, 1.0, quitTimer_Tick);
                SetSeriesLabel (true);
                SetBoardMode (ShogidokoroMac.BoardMode.Normal);
                ShowCurrentSpentTime ();
            } else if (boardMode == ShogidokoroMac.BoardMode.MakeGame) {
                bool added = false;
                if (!makeGamePref.MakeBranch || tesu == moveList.Count) {
                    AddNullMove (NullMoveType.CHUDAN, 0, false);
                    dontChangeTesuWhenReloaded = true;
                    kifuTableView.ReloadData ();
                    if (!makeGamePref.MakeBranch) {
                        isSelectedIndexChangeable = true;
                        kifuTableView.ScrollRowToVisible (tesu);
                    }
                    added = true;
                }
                SetBoardMode (ShogidokoroMac.BoardMode.Normal);
                if (makeGamePref.MakeBranch && added)
                    kifuTableView.ScrollRowToVisible (tesu);
            }
        }

        partial void toolLastMoveButton_Click (Foundation.NSObject sender)
        {
            if (IsKomaMovingWithMouse ())
                return;
            if (IsChangeableMode ()) {
                kifuTableView.SelectRow (kifuMoveTimeList.Count - 1, false);
                kifuTableView.ScrollRowToVisible (kifuMoveTimeList.Count - 1);
                return;
            }
            if (kifuMoveTimeList.Count > 1) {
                int offset = MoveUtil.IsNullMoveLast (moveList) ? 2 : 1;
                kifuTableView.SelectRow (kifuMoveTimeList.Count - offset, false);
                kifuTableView.ScrollRowToVisible (kifuMoveTimeList.Count - offset);
            }
        }

        partial void toolLogoutButton_Click (Foundation.NSObject sender)
        {
            if (IsServerMatch ()) {
                if (matchInfo.MatchType == MatchType.EngineToNetwork)
                    SendQuitToEngine (0);
                SendToNetwork ("LOGOUT");
                TimerUtil.Start (ref logoutTimer, false, 2.0, logoutTimer_Tick);
                toolLogoutButton.Enabled = false;
                if (matchInfo.IsFloodgate) {
                    TimerUtil.Stop (ref keepAliveTimer);
                    TimerUtil.Stop (ref reLoginTimer);
                }
            }
        }

        partial void toolMoveNowButton_Click (Foundation.NSObject sender)
        {
            if (processInfo [0].WhichSide == kyokumen.Turn) {
                toolMoveNowButton.Enabled = false;
                SendToEngine (0, "stop");
            }
        }

        partial void toolNextMoveButton_Click (Foundation.NSObject sender)
        {
            if (IsKomaMovingWithMouse ())
                return;
            if (tesu < moveList.Count) {
                if (viewPref.AnimateMove && IsChangeableMode ()) {
                    StartReplay (true, true);
                    return;
                }
                if (tesu < moveList.Count - 1 || !MoveUtil.IsNullMoveLast (moveList)) {
                    int nextRow = tesu + 1;
                    kifuTableView.SelectRow (nextRow, false);
                    kifuTableView.ScrollRowToVisible (nextRow);
                }
            }
        }

        partial void toolOpenButton_Click (Foundation.NSObject sender)
        {
            if (IsKomaMovingWithMouse ())
                return;
            MenuOpenKifu ();
        }

        partial void toolPrevMoveButton_Click (Foundation.NSObject sender)
        {
            if (IsKomaMovingWithMouse ())
                return;
            if (tesu > 0) {
                if (viewPref.AnimateMove && IsChangeableMode ()) {
                    StartReplay (false, true);
                    return;
                }
                int prevRow = tesu - 1;
                kifuTableView.SelectRow (prevRow, false);
                kifuTableView.ScrollRowToVisible (prevRow);
            }
        }

        partial void toolProblemButton_Click (Foundation.NSObject sender)
        {
            if (IsKomaMovingWithMouse ())
                return;
            if (TimerUtil.IsValid (quitTimer) || TimerUtil.IsValid (logoutTimer))
                return;
            if (problemPref.Engine.Path.Equals ("")) {
                AlertUtil.ShowStop (Properties.Resources.Stop, Properties.Resources.SetEngineToSolve);
                return;
            }
            if (!File.Exists (problemPref.Engine.Path)) {
                string message = string.Format (Properties.Resources.EngineNotExist, problemPref.Engine.NameWithSuffix);
                AlertUtil.ShowStop (Properties.Resources.Stop, message);
                foreach (Engine engine in engineList) {
                    if (engine.Path.Equals (problemPref.Engine.Path) && engine.Suffix.Equals (problemPref.Engine.Suffix)) {
                        engineList.Remove (engine);
                        break;
                    }
                }
                problemPref.Engine = new Engine ();
                toolProblemButton.ToolTip = ToolTipUtil.GetToolTipText (Properties.Resources.ProblemToolTip, problemPref);
                return;
            }
            StartSolveProblem ();
        }

        partial void toolResignButton_Click (Foundation.NSObject sender)
        {
            if (IsKomaMovingWithMouse ())
                return;
            if (boardMode == ShogidokoroMac.BoardMode.Match) {
                if (matchInfo.MatchType == MatchType.HumanToNetwork)
                    SendToNetwork ("%TORYO");
                if (IsHumanMatchWithoutServer ()) {
                    SetGameEndInfo (EndReason.Resign);
                    AddNullMove (NullMoveType.TORYO);
                    SaveKifuIfAuto ();
                    AddGameResult ();
                    if (matchInfo.MatchType == MatchType.HumanToEngine) {
                        SendFinishToEngine ();
                    } else if (matchInfo.MatchType == MatchType.HumanToNetwork && matchInfo.IsP2P && !matchInfo.IsP2PServer) {
                        SendToNetwork ("LOGOUT");
                        TimerUtil.Start (ref logoutTimer, false, 2.0, logoutTimer_Tick);
                    }
                    SetBoardMode (ShogidokoroMac.BoardMode.Normal);
                    TimerUtil.Start (ref resultTimer, false, 0.1, resultTimer_Tick);
                }
            } else if (boardMode == ShogidokoroMac.BoardMode.MakeGame) {
                if (makeGamePref.MakeBranch) {
                    if (tesu == moveList.Count) {
                        AddNullMove (NullMoveType.TORYO, 0, false);
                    } else {
                        Te resignMove = new Te (NullMoveType.TORYO, kyokumen.Turn);
                        int nextTesu = tesu + 1;
                        int sameNum = KifuInfoUtil.GetSameKifuInfoNum (kifuInfoList, kifuInfoList [currKifuInfoNum], nextTesu, resignMove);
                        if (sameNum != -1) {
                            SetCurrentKifuInfoList (sameNum, true, false, 1, 0);
                        } else {
                            KifuInfo newKifuInfo = new KifuInfo (kifuInfoList [currKifuInfoNum].FindAncestorKifuInfo (nextTesu - 1), nextTesu);
                            currKifuInfoNum = KifuInfoUtil.GetNewKifuInfoNum (kifuInfoList, currKifuInfoNum, nextTesu);
                            kifuInfoList.Insert (currKifuInfoNum, newKifuInfo);
                            newKifuInfo.ApplyTo (ref kyokumenList, ref moveList, ref timeList);
                            RemoveRangeKyokumen (nextTesu, false, false);
                            AddNullMove (NullMoveType.TORYO, 0, false);
                            string lastLine = kifuMoveTimeList [kifuMoveTimeList.Count - 1];
                            lastLine += "*";
                            kifuMoveTimeList [kifuMoveTimeList.Count - 1] = lastLine;
                        }
                        graphView.ChangeShowMoves (moveList, tesu);
                        analyzeGameResultViewController.ChangeShowMoves (moveList, tesu);
                    }
                } else {
                    AddNullMove (NullMoveType.TORYO, 0, false);
                    dontChangeTesuWhenReloaded = true;
                    kifuTableView.ReloadData ();
                    kifuTableView.ScrollRowToVisible (tesu);
                }
                SetBoardMode (ShogidokoroMac.BoardMode.Normal);
                if (makeGamePref.MakeBranch) {
                    dontChangeTesuWhenReloaded = true;
                    kifuTableView.ReloadData ();
                    kifuTableView.ScrollRowToVisible (tesu);
                }
                KifuSelectionDidChange ();
            }
        }

        partial void toolReverseMoveButton_Click (Foundation.NSObject sender)
        {
            if (IsKomaMovingWithMouse ())
                return;
            if (tesu > 0) {
                if (viewPref.AnimateMove) {
                    StartReplay (false, false);
                    return;
                }
                isKifuReplayForward = false;
                animationInfo.CurrTesu = tesu;
                SetBoardMode (ShogidokoroMac.BoardMode.Replay);
                TimerUtil.Start (ref kifuTimer, true, kifuTimerInterval, kifuTimer_Tick);
            }
        }

        partial void toolSaveButton_Click (Foundation.NSObject sender)
        {
            if (IsKomaMovingWithMouse ())
                return;
            MenuSaveKifu ();
        }

        partial void toolStopMoveButton_Click (Foundation.NSObject sender)
        {
            if (boardView.IsAnimationTimerValid ()) {
                animationInfo.IsStopPressed = true;
                toolStopMoveButton.Enabled = false;
                return;
            }
            if (TimerUtil.IsValid (kifuTimer)) {
                TimerUtil.Stop (ref kifuTimer);
                SetBoardMode (ShogidokoroMac.BoardMode.Normal);
            }
        }

        partial void toolUndoButton_Click (Foundation.NSObject sender)
        {
            if (IsKomaMovingWithMouse ())
                return;
            if (boardMode == ShogidokoroMac.BoardMode.Match) {
                if ((matchInfo.MatchType == MatchType.HumanToHuman && tesu > 0) || (matchInfo.MatchType == MatchType.HumanToEngine && tesu > 1)) {
                    isSelectedIndexChangeable = true;
                    int undoCount = matchInfo.MatchType == MatchType.HumanToHuman ? 1 : 2;
                    RemoveRangeKyokumen (kyokumenList.Count - undoCount, true, true);
                    possibleMoves = kyokumen.MakeLegalMoves (possibleMoveArray);
                    if (matchInfo.MatchType == MatchType.HumanToEngine) {
                        positionCmdStr = "";
                        graphView.UndoScore ();
                        if (!processInfo [0].PonderStr.Equals (""))
                            isPonderCanceledByUndo = true;
                        infoViewControl [0].ClearCurrentInfoAndList (true);
                    }
                    timeInfo.PrevTime = DateTime.Now;
                    int senteTime = matchInfo.SenteAvailableTime - timeInfo.SenteSpentTime;
                    int goteTime = matchInfo.GoteAvailableTime - timeInfo.GoteSpentTime;
                    if (matchInfo.AddTimeType == AddTimeType.Increment) {
                        int senteIncrement, goteIncrement;
                        TimeUtil.GetTotalIncrementedTime (moveList.Count, kyokumenList [0].IsTurnSente, matchInfo.SenteIncrementTime, matchInfo.GoteIncrementTime, out senteIncrement, out goteIncrement);
                        senteTime += senteIncrement + matchInfo.SenteIncrementTime;
                        goteTime += goteIncrement + matchInfo.GoteIncrementTime;
                    } else if (matchInfo.AddTimeType == AddTimeType.Byoyomi) {
                        senteTime = Math.Max (senteTime, 0);
                        goteTime = Math.Max (goteTime, 0);
                        if (kyokumen.IsTurnSente) {
                            senteByoyomiLabel.StringValue = "0/" + matchInfo.SenteByoyomiTime.ToString ();
                            int goteByoCount = 0;
                            if (timeList.Count > 0 && timeInfo.GoteSpentTime > matchInfo.GoteAvailableTime) {
                                goteByoCount = timeList [timeList.Count - 1];
                                if (timeInfo.GoteSpentTime - goteByoCount < matchInfo.GoteAvailableTime)
                                    goteByoCount = timeInfo.GoteSpentTime - matchInfo.GoteAvailableTime;
                            }
                            goteByoyomiLabel.StringValue = string.Format ("{0}/{1}", goteByoCount, matchInfo.GoteByoyomiTime);
                        } else {
                            goteByoyomiLabel.StringValue = "0/" + matchInfo.GoteByoyomiTime.ToString ();
                            int senteByoCount = 0;
                            if (timeList.Count > 0 && timeInfo.SenteSpentTime > matchInfo.SenteAvailableTime) {
                                senteByoCount = timeList [timeList.Count - 1];
                                if (timeInfo.SenteSpentTime - senteByoCount < matchInfo.SenteAvailableTime)
                                    senteByoCount = timeInfo.SenteSpentTime - matchInfo.SenteAvailableTime;
                            }
                            senteByoyomiLabel.StringValue = string.Format ("{0}/{1}", senteByoCount, matchInfo.SenteByoyomiTime);
                        }
                    }
                    senteTimeLabel.StringValue = new TimeSpan (0, 0, senteTime).ToString ();
                    goteTimeLabel.StringValue = new TimeSpan (0, 0, goteTime).ToString ();
                    TimerUtil.Stop (ref byoTimer);
                    timeInfo.ByoCount = 0;
                    TimerUtil.Start (ref byoTimer, true, 1.0, byoTimer_Tick);
                    return;
                }
            }
            if (boardMode == ShogidokoroMac.BoardMode.MakeGame || boardMode == ShogidokoroMac.BoardMode.Analyze) {
                if (tesu > 0) {
                    if ((boardMode == ShogidokoroMac.BoardMode.MakeGame && makeGamePref.MakeBranch) || boardMode == ShogidokoroMac.BoardMode.Analyze) {
                        if (tesu < moveList.Count) {
                            int prevRow = tesu - 1;
                            kifuTableView.SelectRow (prevRow, false);
                            kifuTableView.ScrollRowToVisible (prevRow);
                        } else {
                            bool removed = false;
                            string lastLine = kifuMoveTimeList [kifuMoveTimeList.Count - 1];
                            if (lastLine.EndsWith ("+")) {
                                kifuTableView.SelectRow (tesu - 1, false);
                            } else if (lastLine.EndsWith ("*")) {
                                int parentNum = KifuInfoUtil.GetKifuInfoNum (kifuInfoList, kifuInfoList [currKifuInfoNum].ParentKifuInfo);
                                kifuInfoList.RemoveAt (currKifuInfoNum);
                                SetCurrentKifuInfoList (parentNum, true, false, 0, -1);
                                removed = true;
                            } else {
                                RemoveRangeKyokumen (kyokumenList.Count - 1, true, true);
                                removed = true;
                            }
                            if (removed) {
                                if (moveList.Count == 0)
                                    EnableControls ();
                                graphView.ChangeShowMoves (moveList, tesu);
                                analyzeGameResultViewController.ChangeShowMoves (moveList, tesu);
                            }
                        }
                    } else {
                        isSelectedIndexChangeable = true;
                        RemoveRangeKyokumen (kyokumenList.Count - 1, true, true);
                    }
                    possibleMoves = kyokumen.MakeLegalMoves (possibleMoveArray);
                }
            }
        }

        partial void updateCommentButton_Click (Foundation.NSObject sender)
        {
            UpdateComment (tesu, commentTextView.String);
            if (commentLabel.StringValue.Equals (Properties.Resources.CommentNotUpdated)) {
                commentLabel.StringValue = Properties.Resources.Comment;
                commentLabel.TextColor = NSColor.Label;
            }
        }
        #endregion

        void ReleaseDesignerOutlets ()
        {
            if (boardView != null) {
                boardView.Dispose ();
                boardView = null;
            }
            if (branchMenu != null) {
                branchMenu.Dispose ();
                branchMenu = null;
            }
            if (byoyomiLabel != null) {
                byoyomiLabel.Dispose ();
                byoyomiLabel = null;
            }
            if (commentBox != null) {
                commentBox.Dispose ();
                commentBox = null;
            }
            if (commentLabel != null) {
                commentLabel.Dispose ();
                commentLabel = null;
            }
            if (commentTextView != null) {
                commentTextView.Dispose ();
                commentTextView = null;
            }
            if (deleteCommentButton != null) {
                deleteCommentButton.Dispose ();
                deleteCommentButton = null;
            }
            if (goteByoyomiLabel != null) {
                goteByoyomiLabel.Dispose ();
                goteByoyomiLabel = null;
            }
            if (goteNameLabel != null) {
                goteNameLabel.Dispose ();
                goteNameLabel = null;
            }
            if (goteTimeLabel != null) {
                goteTimeLabel.Dispose ();
                goteTimeLabel = null;
            }
            if (graphSplitView != null) {
                graphSplitView.Dispose ();
                graphSplitView = null;
            }
            if (infoViewContainer1 != null) {
                infoViewContainer1.Dispose ();
                infoViewContainer1 = null;
            }
            if (infoViewContainer2 != null) {
                infoViewContainer2.Dispose ();
                infoViewContainer2 = null;
            }
            if (kifuTableView != null) {
                kifuTableView.Dispose ();
                kifuTableView = null;
            }
            if (modeLabel != null) {
                modeLabel.Dispose ();
                modeLabel = null;
            }
            if (nameTimeView != null) {
                nameTimeView.Dispose ();
                nameTimeView = null;
            }
            if (pieceMenu != null) {
                pieceMenu.Dispose ();
                pieceMenu = null;
            }
            if (senteByoyomiLabel != null) {
                senteByoyomiLabel.Dispose ();
                senteByoyomiLabel = null;
            }
            if (senteNameLabel != null) {
                senteNameLabel.Dispose ();
                senteNameLabel = null;
            }
            if (senteTimeLabel != null) {
                senteTimeLabel.Dispose ();
                senteTimeLabel = null;
            }
            if (seriesLabel != null) {
                seriesLabel.Dispose ();
                seriesLabel = null;
            }
            if (tebanLabel != null) {
                tebanLabel.Dispose ();
                tebanLabel = null;
            }
            if (timeLabel != null) {
                timeLabel.Dispose ();
                timeLabel = null;
            }
            if (toolAnalyzeButton != null) {
                toolAnalyzeButton.Dispose ();
                toolAnalyzeButton = null;
            }
            if (toolAnalyzeGameButton != null) {
                toolAnalyzeGameButton.Dispose ();
                toolAnalyzeGameButton = null;
            }
            if (toolEnterKingButton != null) {
                toolEnterKingButton.Dispose ();
                toolEnterKingButton = null;
            }
            if (toolFirstMoveButton != null) {
                toolFirstMoveButton.Dispose ();
                toolFirstMoveButton = null;
            }
            if (toolForwardMoveButton != null) {
                toolForwardMoveButton.Dispose ();
                toolForwardMoveButton = null;
            }
            if (toolInterruptButton != null) {
                toolInterruptButton.Dispose ();
                toolInterruptButton = null;
            }
            if (toolLastMoveButton != null) {
                toolLastMoveButton.Dispose ();
                toolLastMoveButton = null;
            }
            if (toolLogoutButton != null) {
                toolLogoutButton.Dispose ();
                toolLogoutButton = null;
            }
            if (toolMoveNowButton != null) {
                toolMoveNowButton.Dispose ();
                toolMoveNowButton = null;
            }
            if (toolNextMoveButton != null) {
                toolNextMoveButton.Dispose ();
                toolNextMoveButton = null;
            }
            if (toolOpenButton != null) {
                toolOpenButton.Dispose ();
                toolOpenButton = null;
            }
            if (toolPrevMoveButton != null) {
                toolPrevMoveButton.Dispose ();
                toolPrevMoveButton = null;
            }
            if (toolProblemButton != null) {
                toolProblemButton.Dispose ();
                toolProblemButton = null;
            }
            if (toolResignButton != null) {
                toolResignButton.Dispose ();
                toolResignButton = null;
            }
            if (toolReverseMoveButton != null) {
                toolReverseMoveButton.Dispose ();
                toolReverseMoveButton = null;
            }
            if (toolSaveButton != null) {
                toolSaveButton.Dispose ();
                toolSaveButton = null;
            }
            if (toolStopMoveButton != null) {
                toolStopMoveButton.Dispose ();
                toolStopMoveButton = null;
            }
            if (toolUndoButton != null) {
                toolUndoButton.Dispose ();
                toolUndoButton = null;
            }
            if (updateCommentButton != null) {
                updateCommentButton.Dispose ();
                updateCommentButton = null;
            }
        }
    }
}
