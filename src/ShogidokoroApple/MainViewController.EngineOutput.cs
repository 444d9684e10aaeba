/*
 * Handles each line an engine process writes over the USI protocol and moves that engine's status
 * in processInfo[num] from None through LaunchSuccess, USIOK and ReadyOK to Playing. During launch
 * it records the name, author and option lines. On usiok it sends options and isready, or for a
 * network match starts the server or logs in. On readyok it starts the game, analysis or problem
 * solving, chosen by boardMode and matchInfo. While Playing, bestmove, info and checkmate lines
 * become board moves, game endings, network messages, ponder commands and info-view updates, all
 * through fields shared with the rest of the controller.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Foundation;
using AppKit;
using UniformTypeIdentifiers;
using ObjCRuntime;

namespace ShogidokoroApple
{
    public partial class MainViewController : NSViewController, INSSplitViewDelegate
    {

        /// <summary>
        /// num is the engine slot, 0 or 1, and indexes both processInfo and infoViewControl; the
        /// log shows it one-based, so output of slot 0 appears as "&lt;1:" followed by the line.
        /// </summary>
        private void ReceiveFromTask(string line, int num) {
            // Every line is logged before any state check, including lines that the branches below
            // later ignore.
            debugViewController.AppendLogText("<" + (num + 1) + ":" + line);

            // The first line of any kind from a newly started engine marks the launch as
            // successful, and that same line is then handled by the LaunchSuccess branch just
            // below.
            if (processInfo[num].Status == EngineStatus.None) {
                processInfo[num].Status = EngineStatus.LaunchSuccess;
            }

            if (processInfo[num].Status == EngineStatus.LaunchSuccess) {
                // Only a name that differs from the stored one is processed; it is pushed to the
                // name label, tooltip, series info and info view of whichever side this engine
                // plays.
                if (line.StartsWith("id name ")) {
                    string name = line.Substring("id name ".Length);
                    if (!name.Equals(processInfo[num].Engine.Name)) {
                        processInfo[num].Engine.Name = name;
                        if (boardMode == BoardMode.Match) {
                            if (matchInfo.MatchType == MatchType.HumanToEngine ||
                                matchInfo.MatchType == MatchType.EngineToEngine) {
                                if (processInfo[num].WhichSide == KomaDef.SENTE) {
                                    senteNameLabel.StringValue = processInfo[num].Engine.NameWithSuffix;
                                    ToolTipUtil.SetToolTipIfNeeded(senteNameLabel);
                                    seriesInfo.SenteName = processInfo[num].Engine.NameWithSuffix;
                                    infoViewControl[num].SetEngineName(processInfo[num].Engine.NameWithSuffix, KomaDef.SENTE);
                                    // When an engine plays itself in an engine-versus-engine match
                                    // (same path and same suffix), this single id name line also
                                    // updates the other slot's label, series name and info view.
                                    if (matchInfo.MatchType == MatchType.EngineToEngine &&
                                        processInfo[num].Engine.Path.Equals(processInfo[1 - num].Engine.Path) &&
                                        processInfo[num].Engine.Suffix.Equals(processInfo[1 - num].Engine.Suffix)) {
                                        goteNameLabel.StringValue = processInfo[num].Engine.NameWithSuffix;
                                        ToolTipUtil.SetToolTipIfNeeded(goteNameLabel);
                                        seriesInfo.GoteName = processInfo[num].Engine.NameWithSuffix;
                                        infoViewControl[1 - num].SetEngineName(processInfo[num].Engine.NameWithSuffix, KomaDef.GOTE);
                                    }
                                }
                                else {
                                    goteNameLabel.StringValue = processInfo[num].Engine.NameWithSuffix;
                                    ToolTipUtil.SetToolTipIfNeeded(goteNameLabel);
                                    seriesInfo.GoteName = processInfo[num].Engine.NameWithSuffix;
                                    infoViewControl[num].SetEngineName(processInfo[num].Engine.NameWithSuffix, KomaDef.GOTE);
                                    if (matchInfo.MatchType == MatchType.EngineToEngine &&
                                        processInfo[num].Engine.Path.Equals(processInfo[1 - num].Engine.Path) &&
                                        processInfo[num].Engine.Suffix.Equals(processInfo[1 - num].Engine.Suffix)) {
                                        senteNameLabel.StringValue = processInfo[num].Engine.NameWithSuffix;
                                        ToolTipUtil.SetToolTipIfNeeded(senteNameLabel);
                                        seriesInfo.SenteName = processInfo[num].Engine.NameWithSuffix;
                                        infoViewControl[1 - num].SetEngineName(processInfo[num].Engine.NameWithSuffix, KomaDef.SENTE);
                                    }
                                }
                                // After a rename the series label is redrawn, and in a tournament
                                // the pair list too, so both show the new name.
                                SetSeriesLabel(false);

                                if (matchInfo.IsTournament) {
                                    tournamentResultViewController.UpdatePairListView();
                                }
                            }
                        }
                        else if (boardMode == BoardMode.Problem ||
                                 boardMode == BoardMode.Analyze ||
                                 boardMode == BoardMode.AnalyzeGame) {
                            // Problem and Analyze name slot 0's info view; Problem and AnalyzeGame
                            // rebuild their toolbar tooltip from their preference.
                            if (boardMode == BoardMode.Problem ||
                                boardMode == BoardMode.Analyze) {
                                infoViewControl[0].SetEngineName(name, processInfo[0].WhichSide);
                                if (boardMode == BoardMode.Problem) {
                                    toolProblemButton.ToolTip = ToolTipUtil.GetToolTipText(Properties.Resources.ProblemToolTip
                                                                                           , problemPref);
                                }
                            }
                            else if (boardMode == BoardMode.AnalyzeGame) {
                                toolAnalyzeGameButton.ToolTip = ToolTipUtil.GetToolTipText(Properties.Resources.AnalyzeGameToolTip
                                                                                           , analyzeGamePref);
                            }
                        }
                    }
                }
                else if (line.StartsWith("id author ")) {
                    // The author is stored only when it changed; nothing on screen is updated for
                    // it.
                    string author = line.Substring("id author ".Length);
                    if (!author.Equals(processInfo[num].Engine.Author)) {
                        processInfo[num].Engine.Author = author;
                    }
                }
                else if (line.StartsWith("option ")) {
                    // Option lines are collected in arrival order until usiok arrives.
                    processInfo[num].OptionStrList.Add(line);
                }
                else if (line.Equals("usiok")) {
                    // usiok closes the option list; the next step depends on the board mode and
                    // match type.
                    processInfo[num].Status = EngineStatus.USIOK;
                    if (boardMode == BoardMode.WaitNetwork || boardMode == BoardMode.Match) {

                        // Local matches send this engine's setoption commands followed by isready,
                        // whose readyok answer is handled in the USIOK branch.
                        if (matchInfo.MatchType == MatchType.HumanToEngine ||
                            matchInfo.MatchType == MatchType.EngineToEngine) {
                            sendSetOption = false;
                            List<string> cmdList = processInfo[num].GetOptionStrList(true);
                            foreach (string cmd in cmdList) {
                                SendToEngine(num, cmd);
                            }
                            SendToEngine(num, "isready");
                        }
                        else if (matchInfo.MatchType == MatchType.EngineToNetwork) {
                            if (matchInfo.IsP2P) {
                                if (matchInfo.IsP2PServer) {
                                    StartServerThread();
                                }
                                else if (p2pMatchPref.UseEngineNameAsLoginName) {
                                    ConnectToServer(p2pMatchPref.HostName, processInfo[num].Engine.NameWithSuffix,
                                                    p2pMatchPref.Password);
                                }
                                else {
                                    ConnectToServer(p2pMatchPref.HostName, p2pMatchPref.LoginName,
                                                    p2pMatchPref.Password);
                                }
                            }
                            else if (!matchInfo.IsFloodgate) {
                                if (!matchInfo.IsDenryu) {
                                    ConnectToServer(serverMatchPref.HostName, serverMatchPref.LoginName,
                                                    serverMatchPref.Password);
                                }
                                else {
                                    ConnectToServer(serverMatchDenryuPref.HostName, serverMatchDenryuPref.LoginName,
                                                    serverMatchDenryuPref.Password);
                                }
                            }
                            else {
                                ConnectToServer(serverMatchFloodgatePref.HostName, serverMatchFloodgatePref.LoginName,
                                                serverMatchFloodgatePref.Password);
                            }
                        }
                    }
                    else if (boardMode == BoardMode.Problem ||
                        boardMode == BoardMode.Analyze ||
                        boardMode == BoardMode.AnalyzeGame) {
                        // Problem, Analyze and AnalyzeGame always drive slot 0, whatever num is.
                        List<string> cmdList = processInfo[0].GetOptionStrList(false);
                        foreach (string cmd in cmdList) {
                            SendToEngine(0, cmd);
                        }
                        SendToEngine(0, "isready");
                    }
                }
            }
            else if (processInfo[num].Status == EngineStatus.USIOK) {
                // While seriesTimer runs, lines at this stage are dropped, except on a P2P server,
                // whose readyok handling below stops that timer and starts the game.
                if (TimerUtil.IsValid(seriesTimer) &&
                    !matchInfo.IsP2PServer) {
                    return;
                }
                if (line.Equals("readyok")) {
                    processInfo[num].Status = EngineStatus.ReadyOK;
                    if (boardMode == BoardMode.WaitNetwork || boardMode == BoardMode.Match) {
                        // Against a human the game starts on the single engine's readyok:
                        // usinewgame is sent, and position and go follow only if the engine is on
                        // move; otherwise it waits for the human.
                        if (boardMode == BoardMode.Match &&
                            matchInfo.MatchType == MatchType.HumanToEngine) {
                            modeLabel.StringValue = Properties.Resources.Playing;
                            EnableMatchControls();
                            processInfo[0].Status = EngineStatus.Playing;
                            SendToEngine(0, "usinewgame");
                            if (processInfo[0] != null && processInfo[0].WhichSide == kyokumen.Turn) {
                                AddMoveToPositionCmdStr();
                                SendPositionAndGo(0, "");
                            }
                            StartByoTimer();
                            // StartTime is taken after the clock starts, in each branch that
                            // begins a game.
                            matchInfo.StartTime = DateTime.Now;
                        }
                        else if (boardMode == BoardMode.Match &&
                                 matchInfo.MatchType == MatchType.EngineToEngine) {
                            // Each engine's readyok marks only itself; whichever of the two
                            // arrives second starts the game for both.
                            if (processInfo[0].Status == EngineStatus.ReadyOK &&
                                processInfo[1].Status == EngineStatus.ReadyOK) {
                                modeLabel.StringValue = Properties.Resources.Playing;
                                processInfo[0].Status = EngineStatus.Playing;
                                processInfo[1].Status = EngineStatus.Playing;
                                SendToEngine(0, "usinewgame");
                                SendToEngine(1, "usinewgame");
                                // The engine whose side is to move gets the first position and go;
                                // the other just receives usinewgame.
                                int engineNum = (processInfo[0].WhichSide == kyokumen.Turn) ? 0 : 1;
                                AddMoveToPositionCmdStr();
                                SendPositionAndGo(engineNum, "");
                                StartByoTimer();
                                matchInfo.StartTime = DateTime.Now;
                            }
                        }
                        else if (matchInfo.MatchType == MatchType.EngineToNetwork) {
                            // A readyok while the network status is still LoginSuccess only
                            // records the engine's readiness here.
                            if (networkInfo.Status == NetworkStatus.LoginSuccess) {
                                return;
                            }
                            else if (!matchInfo.IsP2P || !matchInfo.IsP2PServer) {
                                // A server match or a P2P client answers with AGREE; only a P2P
                                // server begins the game itself, in the else branch.
                                SendToNetwork("AGREE");
                            }
                            else { // P2P server
                                // The P2P server stops the series timer, switches to Match mode,
                                // sends START to the peer, and gives the engine usinewgame and, if
                                // on move, its first go.
                                if (TimerUtil.IsValid(seriesTimer)) {
                                    TimerUtil.Stop(ref seriesTimer);
                                }
                                networkInfo.Status = NetworkStatus.Playing;
                                SetBoardMode(BoardMode.Match);
                                SetSeriesLabel(false);
                                ClearNameAndTimeInfo(false);
                                SendToNetwork("START");
                                processInfo[0].Status = EngineStatus.Playing;
                                SendToEngine(0, "usinewgame");
                                if (processInfo[0].WhichSide == kyokumen.Turn) {
                                    AddMoveToPositionCmdStr();
                                    SendPositionAndGo(0, "");
                                }
                                StartByoTimer();
                                matchInfo.StartTime = DateTime.Now;
                            }
                        }
                    }
                    else if (boardMode == BoardMode.Problem || boardMode == BoardMode.Analyze) {
                        // Problem mode starts a mate search and Analyze an open search, both on
                        // slot 0 with the turn clock reset and the byoyomi timer running.
                        processInfo[0].Status = EngineStatus.Playing;
                        SendToEngine(0, "usinewgame");
                        if (boardMode == BoardMode.Problem) {
                            SendPositionAndGoMate();
                        }
                        else {
                            SendPositionAndGoForAnalyze();
                        }
                        SetCurrentTebanTime(0);
                        StartByoTimer();
                    }
                    else if (boardMode == BoardMode.AnalyzeGame) {
                        infoViewControl[0].SetEngineName(analyzeGamePref.Engine.NameWithSuffix, 0);
                        analyzeGameResultViewController.SetEngineAndTime(analyzeGamePref.Engine.NameWithSuffix,
                                                                         analyzeGamePref.TimePerMove.ToString());
                        processInfo[0].Status = EngineStatus.Playing;
                        SendToEngine(0, "usinewgame");
                        // positionCmdStr is cleared here and later grows by one move per bestmove
                        // in the AnalyzeGame branch below.
                        positionCmdStr = "";
                        SendPositionAndGoForAnalyzeGame();
                        // The turn clock is reset only when the analysis starts after the initial
                        // position.
                        if (tesu > 0) {
                            SetCurrentTebanTime(0);
                        }
                        StartByoTimer();
                    }
                }
            }
            else if (processInfo[num].Status == EngineStatus.ReadyOK) {
                // Do nothing.
            }
            else if (processInfo[num].Status == EngineStatus.Playing) {
                // Between games of a series every line from a playing engine is ignored.
                if (TimerUtil.IsValid(seriesTimer)) {
                    return;
                }
                if (boardMode == BoardMode.Match) {
                    // A bestmove that is out of turn, arrives during a move animation, or follows
                    // a game-ending null move is not played as a move.
                    if (line.StartsWith("bestmove") &&
                        (processInfo[num].WhichSide != kyokumen.Turn ||
                         animationInfo.AnimatingNow ||
                         MoveUtil.IsNullMoveLast(moveList))) {
                        // After a null move the game is already over, so a late bestmove is
                        // dropped without effect.
                        if (!MoveUtil.IsNullMoveLast(moveList)) {
                            if (IsEngineMatchWithoutServer()) {
                                // During an animation the verdict is not given here: the line and
                                // slot are stored in animationInfo instead.
                                if (animationInfo.AnimatingNow) {
                                    animationInfo.IsActionIllegal = true;
                                    animationInfo.IllegalActionProcessNum = num;
                                    animationInfo.IllegalActionStr = line;
                                }
                                else {
                                    // Otherwise an out-of-turn bestmove loses as an illegal
                                    // action; a piece the human is dragging is released first.
                                    if (matchInfo.MatchType == MatchType.HumanToEngine &&
                                        IsKomaMovingWithMouse()) {
                                        boardView.StopMovingKomaWithMouse();
                                    }
                                    SetGameEndInfo(EndReason.IllegalAction);
                                    AddNullMove(NullMoveType.ILLEGAL_ACTION);
                                    // For example, a gote engine sending "bestmove 7g7f" out of
                                    // turn gives the comment Gote's illegal action "bestmove
                                    // 7g7f".
                                    string side = (processInfo[num].WhichSide == KomaDef.SENTE) ? "Sente"
                                                                                                 : "Gote";
                                    SetCommentText(string.Format(illegalActionStr, side, line));
                                    updateCommentButton_Click(null);
                                    SaveKifuIfAuto();
                                    AddGameResult();
                                    SendFinishToEngine();
                                    // Against a human the board returns to Normal and resultTimer
                                    // shows the result after 0.1 s; other match types update the
                                    // series instead.
                                    if (matchInfo.MatchType == MatchType.HumanToEngine) {
                                        SetBoardMode(BoardMode.Normal);
                                        TimerUtil.Start(ref resultTimer, false, 0.1, resultTimer_Tick);
                                    }
                                    else {
                                        if (matchInfo.MatchType == MatchType.EngineToNetwork) {
                                            // An engine made an illegal action.
                                            if (processInfo[num].WhichSide == KomaDef.SENTE) {
                                                SendToNetwork("%+ILLEGAL_ACTION");
                                            }
                                            else {
                                                SendToNetwork("%-ILLEGAL_ACTION");
                                            }
                                        }
                                        UpdateSeriesInfo();
                                    }
                                }
                            }
                            else {
                                // With a server in charge, the bestmove is still parsed and
                                // forwarded; a line that cannot be turned into a move is sent as
                                // resignation.
                                string sideStr = "";
                                string moveStr = "";
                                Te te = KifuUtil.SFENBestmoveLineToTe(line, kyokumen, ref sideStr, ref moveStr);
                                if (te == null) {
                                    SendToNetwork("%TORYO");
                                }
                                else {
                                    SendMoveToNetwork(te);
                                }
                            }
                        }
                    }
                    else if (line.StartsWith("bestmove") &&
                             (processInfo[num].IgnoreNextBestmove ||
                              (line.IndexOf("resign") == -1 && line.IndexOf("win") == -1))) {
                        // This bestmove answers the stop sent after a missed ponder: it is
                        // discarded, the info list cleared, and a normal search on the real
                        // position starts.
                        if (processInfo[num].IgnoreNextBestmove) {
                            processInfo[num].IgnoreNextBestmove = false;
                            infoViewControl[num].ClearCurrentInfoAndList(true);
                            SendPositionAndGo(num, "");
                        }
                        else {
                            // Animation is never used for engine moves over the network, so those
                            // moves are applied without delay.
                            bool showAnimation = viewPref.AnimateMove &&
                                                 matchInfo.MatchType != MatchType.EngineToNetwork;
                            string moveStr = "";
                            string PVStr = "";
                            string cmd = "";
                            // The move is checked against possibleMoveArray, the legal moves
                            // generated for the current position; PVStr is kept as PonderStr when
                            // pondering is on.
                            Te move = KifuUtil.SFENBestmoveLineToTe(line, kyokumen, ref moveStr, ref PVStr);
                            bool moveValid = MoveUtil.IsMoveValid(move, possibleMoveArray, possibleMoves);
                            if (moveValid) {
                                // With pondering on, SetPonderInfo reports whether the ponder move
                                // is usable and fills cmd, which is later handed to the animation.
                                if (processInfo[num].Ponder) {
                                    processInfo[num].IsPonderValid = infoViewControl[num].SetPonderInfo(kyokumen, move, moveStr, PVStr, showAnimation, ref cmd);
                                    processInfo[num].PonderStr = PVStr;
                                }
                                infoViewControl[num].SetMoveString(moveStr);
                            }
                            if (IsEngineMatchWithoutServer()) {
                                // Without animation the move is applied at once and the end checks
                                // run in order: repetition, no legal reply, draw by move count,
                                // then time.
                                if (moveValid && !showAnimation) {
                                    AddMove(move);
                                    AddScoreIfEngine(num, move);
                                    AddScoreAndPvAsCommentIfNeeded(num);
                                    SetTebanLabel();
                                    CheckSennichite();
                                    possibleMoves = kyokumen.MakeLegalMoves(possibleMoveArray);
                                    // No legal reply ends the game as mate only in a
                                    // human-versus-engine match.
                                    if (possibleMoves == 0 && matchInfo.MatchType == MatchType.HumanToEngine) {
                                        SetGameEndInfo(EndReason.Mate);
                                    }
                                    // Draw adjudication: with DrawMoves 256, the bestmove that
                                    // makes tesu reach 256 ends the game as Jishogi.
                                    if (matchInfo.MatchType != MatchType.EngineToNetwork &&
                                        !matchInfo.IsGameEnded &&
                                        matchOptionPref.AdjudicateDraw &&
                                        tesu >= matchOptionPref.DrawMoves) {
                                        SetGameEndInfo(EndReason.Jishogi);
                                    }
                                    // Losing on time is judged only when no time is added per
                                    // move; remain is available minus spent time for the side
                                    // kyokumen reports on turn, e.g. 600 minus 600 gives 0 and a
                                    // timeout.
                                    if (matchInfo.MatchType != MatchType.EngineToNetwork &&
                                        !matchInfo.IsGameEnded &&
                                        matchOptionPref.LoseTimeout &&
                                        matchInfo.AddTimeType == AddTimeType.NO_ADD) {
                                        int remain = kyokumen.IsTurnSente
                                                     ? matchInfo.SenteAvailableTime - timeInfo.SenteSpentTime
                                                     : matchInfo.GoteAvailableTime - timeInfo.GoteSpentTime;
                                        if (remain <= 0) {
                                            SetGameEndInfo(EndReason.Timeup);
                                        }
                                    }

                                    if (!matchInfo.IsGameEnded) {
                                        // A pondering engine with a valid ponder move is sent
                                        // position and go with PonderStr to think on the expected
                                        // reply; an invalid one has its ponder string cleared.
                                        if (processInfo[num].Ponder && !processInfo[num].PonderStr.Equals("")) {
                                            if (processInfo[num].IsPonderValid) {
                                                infoViewControl[num].ClearCurrentInfoAndList(false);
                                                SendPositionAndGo(num, processInfo[num].PonderStr);
                                            }
                                            else {
                                                processInfo[num].PonderStr = "";
                                            }
                                        }
                                        ResetByoyomiZeroIfNeeded();
                                        EnableMatchControls();
                                    }

                                    if (matchInfo.MatchType == MatchType.EngineToNetwork) {
                                        SendMoveToNetwork(move);
                                    }
                                    else if (matchInfo.IsGameEnded) {
                                        boardView.UpdateCurrentImage(move);
                                        boardView.NeedsDisplay = true;
                                        if (matchInfo.EndReason != EndReason.Jishogi &&
                                            matchInfo.EndReason != EndReason.Timeup) {
                                            bool isSennichite = matchInfo.EndReason == EndReason.Sennichite ||
                                                                matchInfo.EndReason == EndReason.OuteSennichite;
                                            AddNullMove(isSennichite ? NullMoveType.SENNICHITE
                                                                     : NullMoveType.MATE);
                                            if (isSennichite) {
                                                SetCommentSennichite();
                                            }
                                        }
                                        else if (matchInfo.EndReason == EndReason.Jishogi) {
                                            AddNullMove(NullMoveType.JISHOGI);
                                            SetCommentText(string.Format(Properties.Resources.EndCommentAdjudicatedDraw,
                                                                         matchOptionPref.DrawMoves));
                                            updateCommentButton_Click(null);
                                        }
                                        else {
                                            AddNullMove(NullMoveType.TIME_UP);
                                            SetCommentText(Properties.Resources.EndCommentTimeout);
                                            updateCommentButton_Click(null);
                                        }
                                        // After the null move the record is auto-saved, the result
                                        // added and the engines told the game is finished.
                                        SaveKifuIfAuto();
                                        AddGameResult();
                                        SendFinishToEngine();
                                        if (matchInfo.MatchType == MatchType.HumanToEngine) {
                                            SetBoardMode(BoardMode.Normal);
                                            TimerUtil.Start(ref resultTimer, false, 0.1, resultTimer_Tick);
                                        }
                                        else if (matchInfo.MatchType == MatchType.EngineToEngine) {
                                            UpdateSeriesInfo();
                                        }
                                    }
                                    else if (matchInfo.MatchType == MatchType.EngineToEngine) {
                                        // The opponent moves next. If it pondered on exactly this
                                        // move it gets ponderhit; if it pondered on another move
                                        // it is stopped and its next bestmove ignored, which
                                        // restarts it through the IgnoreNextBestmove branch;
                                        // without pondering it gets position and go.
                                        int nextNum = 1 - num;
                                        string ponderStr = processInfo[nextNum].PonderStr;
                                        if (!ponderStr.Equals("")) {
                                            if (moveStr.Equals(ponderStr)) {
                                                infoViewControl[nextNum].ClearPonderInfo();
                                                SendToEngine(nextNum, "ponderhit");
                                            }
                                            else {
                                                processInfo[nextNum].IgnoreNextBestmove = true;
                                                SendToEngine(nextNum, "stop");
                                            }
                                            processInfo[nextNum].PonderStr = "";
                                        }
                                        else {
                                            infoViewControl[nextNum].ClearCurrentInfoAndList(true);
                                            SendPositionAndGo(nextNum, "");
                                        }
                                    }
                                }
                                else if (moveValid && showAnimation) {
                                    // With animation the move is not applied here: the byoyomi
                                    // timer stops, board menus are disabled, and the move, slot,
                                    // move text and ponder command go to the board view's
                                    // animation timer.
                                    EnableMatchControls();
                                    MenuUtil.SetBoardViewMenuEnable(false);
                                    TimerUtil.Stop(ref byoTimer);
                                    animationInfo.SetMoveInfo(move, num, moveStr, cmd);
                                    boardView.SetAnimationInfo(animationInfo);
                                    boardView.StartAnimationTimer();
                                }
                                else if (!moveValid) {
                                    // An illegal move loses at once; the second token of the line
                                    // is quoted, e.g. "bestmove 9a9b" gives Illegal move 9a9b, and
                                    // a bare "bestmove" gives an empty move.
                                    SetGameEndInfo(EndReason.IllegalMove);
                                    AddNullMove(NullMoveType.ILLEGAL_MOVE);
                                    string[] tokens = line.Split(new char[] { ' ' },
                                                                      StringSplitOptions.RemoveEmptyEntries);
                                    string PVStr2 = "";
                                    if (tokens.Length > 1) {
                                        PVStr2 = tokens[1];
                                    }
                                    SetCommentText(string.Format(illegalMoveStr, PVStr2));
                                    updateCommentButton_Click(null);
                                    SaveKifuIfAuto();
                                    AddGameResult();
                                    SendFinishToEngine();
                                    if (matchInfo.MatchType == MatchType.HumanToEngine) {
                                        SetBoardMode(BoardMode.Normal);
                                        TimerUtil.Start(ref resultTimer, false, 0.1, resultTimer_Tick);
                                    }
                                    else {
                                        // Besides updating the series, an engine playing over the
                                        // network resigns to the server with %TORYO.
                                        if (matchInfo.MatchType == MatchType.EngineToNetwork) {
                                            SendToNetwork("%TORYO");
                                        }
                                        UpdateSeriesInfo();
                                    }
                                }

                                // Without animation the board image shows the move unless the game
                                // closed with a null move, and the piece sound plays only for a
                                // valid move against a human.
                                if (showAnimation) {
                                    // Do nothing.
                                }
                                else {
                                    if (!MoveUtil.IsNullMoveLast(moveList)) {
                                        boardView.UpdateCurrentImage(move);
                                        boardView.NeedsDisplay = true;
                                    }
                                    if (moveValid &&
                                        matchInfo.MatchType == MatchType.HumanToEngine &&
                                        viewPref.PlayKomaoto) {
                                        PlayKomaoto();
                                    }
                                }
                            }
                            else {
                                // When the server keeps the game, the move is only reported:
                                // Floodgate and Denryu moves carry the score and PV as a comment,
                                // others are sent bare.
                                if (matchInfo.MatchType == MatchType.EngineToNetwork) {
                                    if (moveValid) {
                                        if (!matchInfo.IsFloodgate && !matchInfo.IsDenryu) {
                                            SendMoveToNetwork(move);
                                        }
                                        else {
                                            int score = infoViewControl[0].GetScore();
                                            string PVStrWithSameMove = infoViewControl[0].GetCSAPvStr(kyokumen, move);
                                            // The score is turned to sente's view, so +300 from a
                                            // gote engine is sent as -300.
                                            if (processInfo[0].WhichSide == KomaDef.GOTE) {
                                                score *= -1;
                                            }
                                            SendMoveAndCommentToNetwork(move, score, PVStrWithSameMove);
                                            if (matchInfo.IsFloodgate) {
                                                // Floodgate matches restart a repeating 60-second
                                                // keep-alive timer after each move.
                                                TimerUtil.Start(ref keepAliveTimer, true, 60, keepAliveTimer_Tick);
                                            }
                                        }
                                        AddScoreIfEngine(num, move);
                                    }
                                    else {
                                        // An invalid move is still forwarded unless it could not
                                        // be parsed, in which case resignation is sent.
                                        if (move == null) {
                                            SendToNetwork("%TORYO");
                                        }
                                        else {
                                            SendMoveToNetwork(move);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else if (line.StartsWith("bestmove") && line.IndexOf("resign") != -1) {
                        // A resignation is forwarded as %TORYO to a server; a local game ends as
                        // Resign with a TORYO null move and the usual save, result and finish
                        // steps.
                        if (matchInfo.MatchType == MatchType.EngineToNetwork) {
                            SendToNetwork("%TORYO");
                        }
                        if (IsEngineMatchWithoutServer()) {
                            SetGameEndInfo(EndReason.Resign);
                            AddNullMove(NullMoveType.TORYO);
                            SaveKifuIfAuto();
                            AddGameResult();
                            SendFinishToEngine();
                            if (matchInfo.MatchType == MatchType.HumanToEngine) {
                                SetBoardMode(BoardMode.Normal);
                                TimerUtil.Start(ref resultTimer, false, 0.1, resultTimer_Tick);
                            }
                            else {
                                UpdateSeriesInfo();
                            }
                        }
                    }
                    else if (line.StartsWith("bestmove") && line.IndexOf("win") != -1) {
                        // A win declaration is forwarded as %KACHI to a server.
                        if (matchInfo.MatchType == MatchType.EngineToNetwork) {
                            SendToNetwork("%KACHI");
                        }
                        if (IsEngineMatchWithoutServer()) {
                            // The declaration is judged against the starting position
                            // kyokumenList[0]: a valid entering-king win ends as Nyugyoku,
                            // otherwise as Kachi with the illegal-declaration comment.
                            bool winByNyugyoku = kyokumen.IsWinByNyugyoku(kyokumenList[0]);
                            SetGameEndInfo(winByNyugyoku ? EndReason.Nyugyoku : EndReason.Kachi);
                            AddNullMove(winByNyugyoku ? NullMoveType.NYUGYOKU : NullMoveType.KACHI);
                            SetCommentText(winByNyugyoku
                                           ? Properties.Resources.EndCommentEnteringKing
                                           : Properties.Resources.EndCommentEnteringKingIllegal);
                            updateCommentButton_Click(null);
                            SaveKifuIfAuto();
                            AddGameResult();
                            SendFinishToEngine();
                            if (matchInfo.MatchType == MatchType.HumanToEngine) {
                                SetBoardMode(BoardMode.Normal);
                                TimerUtil.Start(ref resultTimer, false, 0.1, resultTimer_Tick);
                            }
                            else {
                                UpdateSeriesInfo();
                            }
                        }
                    }
                    else if (line.StartsWith("info ")) {
                        // Info lines are dropped while a ponder has been cancelled by undo.
                        if (isPonderCanceledByUndo) {
                            /* Do nothing. */
                        }
                        else {
                            string token456 = "";
                            // token456 carries the SFEN of the current move only when not
                            // pondering; while pondering PonderStr is passed instead.
                            if (processInfo[num].PonderStr.Equals("")) {
                                token456 = MoveUtil.GetSFENMoveString(moveList, tesu);
                            }
                            infoViewControl[num].AddInfo(tesu, line, processInfo[num].PonderStr, token456,
                                                         kyokumen, processInfo[num].WhichSide,
                                                         viewPref.ReverseGoteScore, viewPref.DigitGroup);
                        }
                    }
                }
                else if (boardMode == BoardMode.Problem) {
                    // In Problem mode the engine answers with a checkmate line; the markers are
                    // checked in the order notimplemented, timeout, nomate, and anything else is
                    // read as a mate sequence.
                    if (line.StartsWith("checkmate")) {
                        TimerUtil.Stop(ref byoTimer);
                        bool notImplemented = false;
                        TimeSpan elapsed = timeInfo.GetTimeSpan();
                        // TimeSpan's default format yields text like "(00:00:12.3450000)",
                        // appended to each result message except the not-implemented one.
                        string spentTimeStr = "(" + elapsed + ")";
                        if (line.IndexOf("notimplemented") != -1) {
                            notImplemented = true;
                            problemInfo.ResultMessage = string.Format(Properties.Resources.NotImplementedSolveProblem,
                                                                      processInfo[0].Engine.NameWithSuffix);
                        }
                        else if (line.IndexOf("timeout") != -1) {
                            problemInfo.ResultMessage = Properties.Resources.UnableToSolveInTimeLimit + spentTimeStr;
                        }
                        else if (line.IndexOf("nomate") != -1) {
                            problemInfo.ResultMessage = Properties.Resources.NoMateProblem + spentTimeStr;
                        }
                        else {
                            int moves;
                            // ReadCheckmateString yields the mate length, or false when the
                            // sequence contains an illegal move.
                            if (ReadCheckmateString(line, elapsed, out moves)) {
                                problemInfo.ResultMessage = string.Format(Properties.Resources.MatedProblemInXMoves, moves) + spentTimeStr;
                            }
                            else {
                                problemInfo.ResultMessage = Properties.Resources.IllegalMoveInSequence + spentTimeStr;
                            }
                        }
                        // A consecutive problem run moves on to the next problem unless the engine
                        // cannot solve problems; otherwise the engine quits and problemResultTimer
                        // shows the message after 0.1 s.
                        if (problemInfo.IsConsecutive() && !notImplemented) {
                            ShowCurrentSpentTime();
                            UpdateProblemInfo();
                        }
                        else {
                            SendQuitToEngine(0);
                            SetSeriesLabel(true);
                            SetBoardMode(BoardMode.Normal);
                            problemInfo.ShowMessage = true;
                            TimerUtil.Start(ref problemResultTimer, false, 0.1, problemResultTimer_Tick);
                        }
                    }
                    else if (line.StartsWith("info ")) {
                        // Problem info lines are always shown, for the side to move and with the
                        // current move's SFEN.
                        string token456 = MoveUtil.GetSFENMoveString(moveList, tesu);
                        infoViewControl[0].AddInfo(tesu, line, "", token456,
                                                   kyokumen, kyokumen.Turn, viewPref.ReverseGoteScore, viewPref.DigitGroup);
                    }
                    else if (line.StartsWith("bestmove")) {
                        // A bestmove where checkmate was expected means the engine has no mate
                        // search, so solving stops with the not-implemented message.
                        TimerUtil.Stop(ref byoTimer);
                        SendQuitToEngine(0);
                        SetSeriesLabel(true);
                        SetBoardMode(BoardMode.Normal);
                        problemInfo.ResultMessage = string.Format(Properties.Resources.NotImplementedSolveProblem,
                                                                  processInfo[0].Engine.NameWithSuffix);
                        problemInfo.ShowMessage = true;
                        TimerUtil.Start(ref problemResultTimer, false, 0.1, problemResultTimer_Tick);
                    }
                }
                else if (boardMode == BoardMode.Analyze) {
                    if (line.StartsWith("bestmove")) {
                        TimerUtil.Stop(ref byoTimer);
                        // A bestmove in Analyze answers a stop. If the next analysis is ready it
                        // starts at once and branch menu items without a RepresentedObject are
                        // re-enabled; otherwise analysis pauses with the interrupt button showing
                        // its start image and tooltip.
                        if (analyzeInfo.ReadyToNextAnalyze) {
                            SendPositionAndGoForAnalyze();
                            SetCurrentTebanTime(0);
                            StartByoTimer();

                            if (branchMenu.Items.Length > 0) {
                                foreach (NSMenuItem subitem in branchMenu.Items) {
                                    if (subitem.RepresentedObject == null) {
                                        subitem.Enabled = true;
                                    }
                                }
                            }
                        }
                        else {
                            analyzeInfo.Status = AnalyzeEngineStatus.Idling;
                            toolUndoButton.Enabled = true;
                            toolInterruptButton.Enabled = true;
                            toolInterruptButton.ShowAlternateImage(true);
                            toolInterruptButton.ToolTip = Properties.Resources.AnalyzingStart;
                            toolInterruptButton.Hidden = true;
                            toolInterruptButton.Hidden = false;

                            ShowCurrentSpentTime();
                            modeLabel.StringValue = Properties.Resources.AnalyzingPause;
                        }
                    }
                    else if (line.StartsWith("info ")) {
                        // Info is shown while thinking, or after a stop that is not followed by
                        // another analysis; other lines are dropped.
                        if (analyzeInfo.Status == AnalyzeEngineStatus.Thinking ||
                            (analyzeInfo.Status == AnalyzeEngineStatus.SentStopAndWaitingBestmove &&
                             !analyzeInfo.ReadyToNextAnalyze)) {
                            string token456 = MoveUtil.GetSFENMoveString(moveList, tesu);
                            infoViewControl[0].AddInfo(tesu, line, "", token456,
                                                       kyokumen, kyokumen.Turn, viewPref.ReverseGoteScore,
                                                       viewPref.DigitGroup);
                        }
                    }
                }
                else if (boardMode == BoardMode.AnalyzeGame) {
                    if (line.StartsWith("bestmove")) {
                        // Each bestmove in game analysis scores the record move at CurrTesu, adds
                        // its annotation and last info to the result view, then selects and
                        // scrolls to the next record row.
                        TimerUtil.Stop(ref byoTimer);
                        string moveStr = "";
                        string[] tokens = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        if (tokens.Length >= 2) {
                            moveStr = tokens[1];
                        }
                        infoViewControl[0].SetMoveString(moveStr);
                        var score = infoViewControl[0].GetScore();
                        var isScoreSet = infoViewControl[0].IsScoreSet();
                        analyzeGameResultViewController.AddScore(score, isScoreSet, moveList[analyzeGameInfo.CurrTesu]);
                        analyzeGameResultViewController.AddAnnotationIfNeeded(analyzeGameInfo.CurrTesu);
                        string moveStr2 = "", PVStr2 = "", bestMoveStr2 = "";
                        infoViewControl[0].GetLastInfo(ref moveStr2, ref PVStr2, ref bestMoveStr2);
                        // The info is attributed to tesu + 1, one past the current position.
                        analyzeGameResultViewController.AddInfo(moveStr2, PVStr2, bestMoveStr2, tesu + 1);
                        analyzeGameInfo.CurrTesu++;
                        kifuTableView.SelectRow(analyzeGameInfo.CurrTesu, false);
                        kifuTableView.ScrollRowToVisible(analyzeGameInfo.CurrTesu);
                        // While rows remain, the move at tesu - 1 is appended in SFEN, adding "
                        // moves" only once, e.g. a command without it gains " moves 7g7f", and the
                        // next search starts.
                        if (tesu < kifuTableView.RowCount - 1) {
                            infoViewControl[0].ClearCurrentInfoAndList(true);
                            Te move = moveList[tesu - 1];
                            if (positionCmdStr.IndexOf(" moves ") == -1) {
                                positionCmdStr += " moves";
                            }
                            positionCmdStr += " " + KifuUtil.MoveToSFENString(move);
                            SendPositionAndGoForAnalyzeGame();
                            SetCurrentTebanTime(0);
                            StartByoTimer();
                        }
                        else if (analyzeGameInfo.IsConsecutive()) {
                            UpdateAnalyzeGameInfo();
                        }
                        else {
                            SendQuitToEngine(0);
                            SetBoardMode(BoardMode.Normal);
                        }
                    }
                    else if (line.StartsWith("info ")) {
                        // Game analysis always reverses gote scores, whatever
                        // viewPref.ReverseGoteScore says.
                        string token456 = MoveUtil.GetSFENMoveString(moveList, tesu);
                        infoViewControl[0].AddInfo(tesu, line, "", token456,
                                                   kyokumen, kyokumen.Turn, true, viewPref.DigitGroup);
                    }
                }
            }
            // info string lines from an engine not yet Playing, such as during startup, are shown
            // in that slot's info view; Playing engines' lines go through the mode branches above
            // instead.
            if (processInfo[num].Status != EngineStatus.Playing && line.StartsWith("info string ")) {
                infoViewControl[num].AddInfo(tesu, line, "", "", kyokumen, kyokumen.Turn, false, viewPref.DigitGroup);
            }
        }

    }

}
