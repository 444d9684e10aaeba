/*
 * Processes each line of text that an external engine process writes back over the USI protocol,
 * for engine slot num. First it moves the slot through the handshake states BeforeLaunch,
 * LaunchSuccess, USIOK and ReadyOK. Name, author and option lines are recorded during this phase.
 * The usiok and readyok replies then trigger the next setup step: sending options and isready,
 * opening a network connection, or starting a game, mate search or analysis. A second, mode-keyed
 * section then handles bestmove, info and checkmate lines. In Match mode it checks and applies
 * moves, coordinates pondering between two engines, ends games and relays moves to a server. In
 * Problem, Analyze and AnalyzeGame modes it reports results or starts the next search. Both
 * sections read and write shared form state such as processInfo, kyokumen, moveList, tesu,
 * possibleMoves, matchInfo and infoViewControl.
 */
using Microsoft.Win32;
using Shogidokoro.Properties;
using System;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Media;
using System.Windows.Forms;

namespace Shogidokoro
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Runs once per received line. num indexes both processInfo and infoViewControl, and in
        /// two-engine matches 1 - num is the opponent slot. The handshake chain and the mode chain
        /// run one after the other for every line, but handshake replies such as usiok or readyok
        /// match none of the prefixes in the mode chain, so they only act in the first part.
        /// </summary>
        private void ReceiveFromProcess(string line, int num)       // line:受信文字列, num:0:本体1:analyze
        {
            // The slot is logged one-based, so a line from slot 0 appears as "<1:" in the debug
            // log.
            debugForm.AppendLogText("<" + (num + 1) + ":" + line);

            // Any first line of output, whatever its content, counts as proof that the process
            // started, so a later id line is accepted even if it is not the first thing printed.
            if (processInfo[num].Status == EngineStatus.BeforeLaunch)
            {
                processInfo[num].Status = EngineStatus.LaunchSuccess;
            }

            if (line.StartsWith("id name "))
            {
                // id lines that arrive after usiok are dropped, because by then the status is no
                // longer LaunchSuccess.
                if (processInfo[num].Status != EngineStatus.LaunchSuccess)
                {
                    return;
                }
                string name = line.Substring("id name ".Length);

                // Labels are only rewritten when the reported name differs from the stored one, so
                // repeating the same id name causes no UI work.
                if (!name.Equals(processInfo[num].Engine.Name))
                {
                    processInfo[num].Engine.Name = name;
                    if (boardMode == BoardMode.Match)
                    {
                        if (matchInfo.MatchType == MatchType.HumanToEngine || matchInfo.MatchType == MatchType.EngineToEngine)
                        {
                            // Side value 16 is the side this code labels Sente (see the
                            // illegal-action message further down), so the name goes to the sente
                            // label, the series info and this slot's info view.
                            if (processInfo[num].WhichSide == 16)
                            {
                                senteNameLabel.Text = processInfo[num].Engine.NameWithSuffix;
                                seriesInfo.SenteName = processInfo[num].Engine.NameWithSuffix;
                                infoViewControl[num].SetEngineName(processInfo[num].Engine.NameWithSuffix, 16);
                                // When both slots run the same executable path with the same
                                // suffix, the opponent slot's label and info view also receive
                                // this name, so both sides show the same text.
                                if (matchInfo.MatchType == MatchType.EngineToEngine && processInfo[num].Engine.Path.Equals(processInfo[1 - num].Engine.Path) && processInfo[num].Engine.Suffix.Equals(processInfo[1 - num].Engine.Suffix))
                                {
                                    goteNameLabel.Text = processInfo[num].Engine.NameWithSuffix;
                                    seriesInfo.GoteName = processInfo[num].Engine.NameWithSuffix;
                                    infoViewControl[1 - num].SetEngineName(processInfo[num].Engine.NameWithSuffix, 32);
                                }
                            }
                            else
                            {
                                goteNameLabel.Text = processInfo[num].Engine.NameWithSuffix;
                                seriesInfo.GoteName = processInfo[num].Engine.NameWithSuffix;
                                infoViewControl[num].SetEngineName(processInfo[num].Engine.NameWithSuffix, 32);
                                if (matchInfo.MatchType == MatchType.EngineToEngine && processInfo[num].Engine.Path.Equals(processInfo[1 - num].Engine.Path) && processInfo[num].Engine.Suffix.Equals(processInfo[1 - num].Engine.Suffix))
                                {
                                    senteNameLabel.Text = processInfo[num].Engine.NameWithSuffix;
                                    seriesInfo.SenteName = processInfo[num].Engine.NameWithSuffix;
                                    infoViewControl[1 - num].SetEngineName(processInfo[num].Engine.NameWithSuffix, 16);
                                }
                            }
                            // The series label and, in tournaments, the pair list are refreshed so
                            // they pick up the new name.
                            SetSeriesLabel(false);
                            if (matchInfo.IsTournament)
                            {
                                tournamentResultForm.UpdatePairListView();
                            }
                        }
                    }
                    else if (boardMode == BoardMode.Problem || boardMode == BoardMode.Analyze || boardMode == BoardMode.AnalyzeGame)
                    {
                        // Problem and Analyze use only slot 0; the name is shown with that slot's
                        // side value. Problem and AnalyzeGame rebuild their toolbar tooltip from
                        // the prefs, which include the engine.
                        if (boardMode == BoardMode.Problem || boardMode == BoardMode.Analyze)
                        {
                            infoViewControl[0].SetEngineName(name, processInfo[0].WhichSide);
                            if (boardMode == BoardMode.Problem)
                            {
                                toolProblemButton.ToolTipText = ToolTipUtil.GetToolTipText(Resources.ProblemToolTip, problemPref);
                            }
                        }
                        else if (boardMode == BoardMode.AnalyzeGame)
                        {
                            toolAnalyzeGameButton.ToolTipText = ToolTipUtil.GetToolTipText(Resources.AnalyzeGameToolTip, analyzeGamePref);
                        }
                    }
                }
            }
            else if (line.StartsWith("id author "))
            {
                if (processInfo[num].Status != EngineStatus.LaunchSuccess)
                {
                    return;
                }
                var author = line.Substring("id author ".Length);
                if (!author.Equals(processInfo[num].Engine.Author))
                {
                    processInfo[num].Engine.Author = author;
                }
            }
            else if (line.StartsWith("option "))
            {
                if (processInfo[num].Status != EngineStatus.LaunchSuccess)
                {
                    return;
                }
                // Option lines are stored verbatim while launching; GetOptionStrList later turns
                // them into the setoption commands that are sent after usiok.
                processInfo[num].OptionStrList.Add(line);
            }
            else if (line.Equals("usiok"))
            {
                if (processInfo[num].Status != EngineStatus.LaunchSuccess)
                {
                    return;
                }
                // Reaching USIOK is the precondition the readyok branch checks, so a readyok that
                // comes before usiok is ignored.
                processInfo[num].Status = EngineStatus.USIOK;

                if (boardMode == BoardMode.WaitNetwork || boardMode == BoardMode.Match)
                {
                    if (matchInfo.MatchType == MatchType.HumanToEngine || matchInfo.MatchType == MatchType.EngineToEngine)
                    {
                        // sendSetOption is cleared before the option commands for this match are
                        // sent.
                        sendSetOption = false;
                        // The match path asks GetOptionStrList for its list with true, while the
                        // Problem, Analyze and AnalyzeGame paths below pass false.
                        foreach (string str in processInfo[num].GetOptionStrList(true))
                        {
                            SendToEngine(num, str);
                        }
                        // isready must follow the option commands; the engine answers readyok,
                        // which the branch below handles.
                        SendToEngine(num, "isready");
                    }
                    else if (matchInfo.MatchType == MatchType.EngineToNetwork)
                    {
                        if (matchInfo.IsP2P)
                        {
                            if (matchInfo.IsP2PServer)
                            {
                                StartServerThread();
                            }
                            else
                            {
                                // With UseEngineNameAsLoginName set, the login name is the engine
                                // name including its suffix, as reported in id name.
                                if (p2pMatchPref.UseEngineNameAsLoginName)
                                {
                                    ConnectToServer(p2pMatchPref.HostName, processInfo[num].Engine.NameWithSuffix, p2pMatchPref.Password);
                                }
                                else
                                {
                                    ConnectToServer(p2pMatchPref.HostName, p2pMatchPref.LoginName, p2pMatchPref.Password);
                                }
                            }
                        }
                        else
                        {
                            if (!matchInfo.IsFloodgate)
                            {
                                ConnectToServer(serverMatchPref.HostName, serverMatchPref.LoginName, serverMatchPref.Password);
                            }
                            else
                            {
                                if (!matchInfo.IsDenou)
                                {
                                    ConnectToServer(serverMatchFloodgatePref.HostName, serverMatchFloodgatePref.LoginName, serverMatchFloodgatePref.Password);
                                }
                                else
                                {
                                    ConnectToServer(serverMatchDenouPref.HostName, serverMatchDenouPref.LoginName, serverMatchDenouPref.Password);
                                }
                            }
                        }
                    }
                }
                else if (boardMode == BoardMode.Problem)
                {
                    foreach (string str in processInfo[0].GetOptionStrList(false))
                    {
                        SendToEngine(0, str);
                    }
                    SendToEngine(0, "isready");
                }
                else if (boardMode == BoardMode.Analyze)
                {
                    foreach (string str in processInfo[0].GetOptionStrList(false))
                    {
                        SendToEngine(0, str);
                    }
                    SendToEngine(0, "isready");
                }
                else if (boardMode == BoardMode.AnalyzeGame)
                {
                    foreach (string str in processInfo[0].GetOptionStrList(false))
                    {
                        SendToEngine(0, str);
                    }
                    SendToEngine(0, "isready");
                }
            }
            else if (line.Equals("readyok"))
            {
                // readyok is only accepted in USIOK. Because the status moves on to ReadyOK, a
                // duplicate readyok is ignored.
                if (processInfo[num].Status != EngineStatus.USIOK)
                {
                    return;
                }
                processInfo[num].Status = EngineStatus.ReadyOK;

                // WaitNetwork
                if (boardMode == BoardMode.WaitNetwork || boardMode == BoardMode.Match)
                {
                    // Human versus engine: the game starts as soon as this single engine is ready.
                    // The engine gets a first position and go only when its side equals
                    // kyokumen.Turn; otherwise it waits for the human's move.
                    if (boardMode == BoardMode.Match && matchInfo.MatchType == MatchType.HumanToEngine)
                    {
                        modeLabel.Text = Resources.Playing;
                        EnableMatchControls();
                        SendToEngine(num, "usinewgame");
                        if (processInfo[num] != null && processInfo[num].WhichSide == kyokumen.Turn)
                        {
                            AddMoveToPositionCmdStr();
                            SendPositionAndGo(0, "");
                        }
                        StartByoTimer();
                        matchInfo.StartTime = DateTime.Now;
                    }
                    else if (boardMode == BoardMode.Match && matchInfo.MatchType == MatchType.EngineToEngine)
                    {
                        // Both engines must be ready before play starts. For example, if slot 1
                        // answers first it only records ReadyOK; when slot 0 answers, both checks
                        // pass and both get usinewgame. firstProcessNum is then the slot whose
                        // side is kyokumen.Turn, and only that slot is sent go.
                        if (processInfo[0].Status == EngineStatus.ReadyOK && processInfo[1].Status == EngineStatus.ReadyOK)
                        {
                            modeLabel.Text = Resources.Playing;
                            processInfo[0].Status = EngineStatus.Playing;
                            processInfo[1].Status = EngineStatus.Playing;
                            SendToEngine(0, "usinewgame");
                            SendToEngine(1, "usinewgame");
                            int firstProcessNum = ((processInfo[0].WhichSide == kyokumen.Turn) ? 0 : 1);
                            AddMoveToPositionCmdStr();
                            SendPositionAndGo(firstProcessNum, "");
                            StartByoTimer();
                            matchInfo.StartTime = DateTime.Now;
                        }
                    }
                    else if (matchInfo.MatchType == MatchType.EngineToNetwork)
                    {
                        // If the network status is already LoginSuccess, this readyok sends
                        // nothing to the network.
                        if (networkInfo.Status == NetworkStatus.LoginSuccess)
                        {
                            return;
                        }
                        // As a P2P server this side starts the game itself. It stops the series
                        // timer, switches to Match mode, sends START and lets the engine move if
                        // slot 0's side is to move.
                        if (matchInfo.IsP2P && matchInfo.IsP2PServer)
                        {
                            if (seriesTimer.Enabled)
                            {
                                seriesTimer.Stop();
                            }
                            networkInfo.Status = NetworkStatus.Playing;
                            SetBoardMode(BoardMode.Match);
                            SetSeriesLabel(false);
                            ClearNameAndTimeInfo(false);
                            SendToNetwork("START");
                            SendToEngine(num, "usinewgame");
                            if (processInfo[0].WhichSide == kyokumen.Turn)
                            {
                                AddMoveToPositionCmdStr();
                                SendPositionAndGo(num, "");
                            }
                            StartByoTimer();
                            matchInfo.StartTime = DateTime.Now;
                            return;
                        }
                        // In every other network case the engine's readiness is answered with
                        // AGREE, and the game starts later from the network side.
                        SendToNetwork("AGREE");
                    }
                }
                else if (boardMode == BoardMode.Problem || boardMode == BoardMode.Analyze)
                {
                    // For a mate problem the position is sent with a mate search; for analysis it
                    // is sent with an analysis search. The turn timer is reset to 0 before the
                    // byoyomi timer restarts.
                    SendToEngine(0, "usinewgame");
                    if (boardMode == BoardMode.Problem)
                    {
                        SendPositionAndGoMate();
                    }
                    else
                    {
                        SendPositionAndGoForAnalyze();
                    }
                    SetCurrentTebanTime(0);
                    StartByoTimer();
                }
                else if (boardMode == BoardMode.AnalyzeGame)
                {
                    // Kifu analysis begins from an empty positionCmdStr. Moves are appended to it
                    // one at a time in the AnalyzeGame bestmove branch below, as each position is
                    // finished.
                    infoViewControl[0].SetEngineName(analyzeGamePref.Engine.NameWithSuffix, 0);
                    analyzeGameResultForm.SetEngineAndTime(analyzeGamePref.Engine.NameWithSuffix, analyzeGamePref.TimePerMove.ToString());
                    SendToEngine(0, "usinewgame");
                    positionCmdStr = "";
                    SendPositionAndGoForAnalyzeGame();
                    // The turn timer is reset only when the current move number is above zero.
                    if (tesu > 0)
                    {
                        SetCurrentTebanTime(0);
                    }
                    StartByoTimer();
                }
            }

            // This second chain handles search output. It runs regardless of which handshake
            // branch matched above.
            if (boardMode == BoardMode.Match)
            {
                // While the series timer is running, every match line is dropped, including
                // bestmove and info.
                if (seriesTimer.Enabled)
                {
                    return;
                }

                // bestmove(対局中)
                if (line.StartsWith("bestmove"))
                {
                    // This block catches a bestmove that cannot be applied: the sending engine is
                    // not on move, an animation is still running, or the move list already ends in
                    // a null move, meaning the game has ended.
                    if (processInfo[num].WhichSide != kyokumen.Turn || animationInfo.AnimatingNow || MoveUtil.IsNullMoveLast(moveList))
                    {
                        // After the game has ended, late bestmove lines are silently discarded.
                        if (MoveUtil.IsNullMoveLast(moveList))
                        {
                            return;
                        }
                        else if (IsEngineMatchWithoutServer())
                        {
                            // During an animation the out-of-turn bestmove is not judged yet. The
                            // slot and raw line are stored in animationInfo, marked illegal, and
                            // the method returns.
                            if (animationInfo.AnimatingNow)
                            {
                                animationInfo.IsActionIllegal = true;
                                animationInfo.IllegalActionProcessNum = num;
                                animationInfo.IllegalActionStr = line;
                                return;
                            }
                            // Any piece the human is dragging is released before the game is ended
                            // for the engine's illegal action.
                            if (matchInfo.MatchType == MatchType.HumanToEngine && IsKomaMovingWithMouse())
                            {
                                StopMovingKomaWithMouse();
                            }
                            // The end sequence below is also used by the other endings: set the
                            // end reason, append a null move, write the comment, auto-save the
                            // kifu, record the result and send finish to the engines.
                            SetGameEndInfo(EndReason.IllegalAction);
                            AddNullMove(NullMoveType.ILLEGAL_ACTION);
                            // The comment names the offending side ("Sente" for side 16, otherwise
                            // "Gote") together with the raw bestmove line.
                            string senteOrGote = (processInfo[num].WhichSide == 16) ? "Sente" : "Gote";
                            commentRichTextBox.Text = string.Format(illegalActionStr, senteOrGote, line);
                            updateCommentButton_Click(null, null);
                            SaveKifuIfAuto();
                            AddGameResult();
                            SendFinishToEngine();
                            // Human versus engine returns to Normal mode and shows the result
                            // through resultTimer. The other types report the illegal action by
                            // side when the type is EngineToNetwork, then update the series.
                            if (matchInfo.MatchType == MatchType.HumanToEngine)
                            {
                                SetBoardMode(BoardMode.Normal);
                                resultTimer.Start();
                                return;
                            }
                            else if (matchInfo.MatchType == MatchType.EngineToNetwork)
                            {
                                if (processInfo[num].WhichSide == 16)
                                {
                                    SendToNetwork("%+ILLEGAL_ACTION");
                                }
                                else
                                {
                                    SendToNetwork("%-ILLEGAL_ACTION");
                                }
                            }
                            UpdateSeriesInfo();
                            return;
                        }
                        else
                        {
                            // ネットワーク対局
                            string str2 = ""; 
                            string str3 = "";
                            Te te = KifuUtil.SFENBestmoveLineToTe(line, kyokumen, ref str2, ref str3);
                            if (te == null)
                            {
                                SendToNetwork("%TORYO");
                                return;
                            }
                            SendMoveToNetwork(te);
                            return;
                        }
                    }
                }

                // bestmove(対局中)
                if (line.StartsWith("bestmove") && (processInfo[num].IgnoreNextBestmove || (line.IndexOf("resign") == -1 && line.IndexOf("win") == -1)))
                {
                    if (!processInfo[num].IgnoreNextBestmove)
                    {
                        // Move animation is never used in engine-versus-network matches.
                        bool animateMove = viewPref.AnimateMove && !(matchInfo.MatchType == MatchType.EngineToNetwork);
                        // Without animation, a pondering engine's ponder line is added to its info
                        // view now; with animation that step is left to the animation path.
                        if (processInfo[num].Ponder && !animateMove)
                        {
                            infoViewControl[num].AddInfoIfPonder(line, kyokumen, isJapanese);
                        }

                        string operationStr = ""; 
                        string ponderStr  = "";
                        // moveとponderを抜き出す
                        Te te2 = KifuUtil.SFENBestmoveLineToTe(line, kyokumen, ref operationStr, ref ponderStr);
                        infoViewControl[num].SetMoveString(operationStr);

                        if (processInfo[num].Ponder)
                        {
                            // The predicted reply is kept only when pondering is enabled. It is
                            // used below to start pondering and is compared by the opponent slot
                            // against its own next move.
                            processInfo[num].PonderStr = ponderStr;
                        }

                        // Validity is checked against the legal-move array generated for the
                        // position before this move.
                        bool isMoveValid = MoveUtil.IsMoveValid(te2, possibleMoveArray, possibleMoves);
                        if (IsEngineMatchWithoutServer())
                        {
                            if (isMoveValid && !animateMove)
                            {
                                // The order matters: the move is added first, then score, comment,
                                // turn label and sennichite check. Only after that are legal moves
                                // regenerated for the new side to move. Zero legal moves ends a
                                // human-versus-engine game as Mate.
                                AddMove(te2);
                                AddScoreIfEngine(num, te2);
                                AddScoreAndPvAsCommentIfNeeded(num);
                                SetTebanLabel();
                                CheckSennichite();
                                possibleMoves = kyokumen.MakeLegalMoves(possibleMoveArray);
                                if (possibleMoves == 0 && matchInfo.MatchType == MatchType.HumanToEngine)
                                {
                                    SetGameEndInfo(EndReason.Mate);
                                }
                                // Draw adjudication fires when tesu reaches DrawMoves. For
                                // example, with DrawMoves 256, the move that makes tesu 256 ends
                                // the game as Jishogi, unless an earlier check has already ended
                                // it.
                                if (matchInfo.MatchType != MatchType.EngineToNetwork && !matchInfo.IsGameEnded && matchOptionPref.AdjudicateDraw && tesu >= matchOptionPref.DrawMoves)
                                {
                                    SetGameEndInfo(EndReason.Jishogi, true);
                                }
                                // A timeout is only judged without byoyomi or increment. It uses
                                // AvailableTime minus the spent time of the side kyokumen now
                                // reports as to move. For example, with AvailableTime 600 and 600
                                // spent, the result is 0 and the game ends as Timeup.
                                if (matchInfo.MatchType != MatchType.EngineToNetwork && !matchInfo.IsGameEnded && matchOptionPref.LoseTimeout && matchInfo.ByoyomiTime == 0 && matchInfo.IncrementTime == 0 && matchInfo.AvailableTime - (kyokumen.IsTurnSente ? timeInfo.SenteSpentTime : timeInfo.GoteSpentTime) <= 0)
                                {
                                    SetGameEndInfo(EndReason.Timeup);
                                }
                                if (!matchInfo.IsGameEnded)
                                {
                                    // If the game continues, the engine starts pondering on its
                                    // predicted reply when that reply is legal in the new
                                    // position. Otherwise PonderStr is cleared, so the opponent's
                                    // move is not compared with a stale prediction.
                                    if (processInfo[num].Ponder && !processInfo[num].PonderStr.Equals(""))
                                    {
                                        if (MoveUtil.IsMoveValid(KifuUtil.SFENMoveStringToTe(processInfo[num].PonderStr, kyokumen), possibleMoveArray, possibleMoves))
                                        {
                                            infoViewControl[num].ClearCurrentInfoAndList(false);
                                            SendPositionAndGo(num, processInfo[num].PonderStr);
                                        }
                                        else
                                        {
                                            processInfo[num].PonderStr = "";
                                        }
                                    }
                                    ResetByoyomiZeroIfNeeded();
                                    EnableMatchControls();
                                }
                                // In engine-versus-network games the move is relayed to the server
                                // here.
                                if (matchInfo.MatchType == MatchType.EngineToNetwork)
                                {
                                    SendMoveToNetwork(te2);
                                }
                                else if (matchInfo.IsGameEnded)
                                {
                                    UpdateCurrentBitmap(te2);
                                    boardPictureBox.Refresh();

                                    //持将棋、時間切れ以外の場合
                                    if (matchInfo.EndReason != EndReason.Jishogi && matchInfo.EndReason != EndReason.Timeup)
                                    {
                                        //千日手の場合
                                        bool isSennichite = (matchInfo.EndReason == EndReason.Sennichite || matchInfo.EndReason == EndReason.OuteSennichite);
                                        AddNullMove(isSennichite ? NullMoveType.SENNICHITE : NullMoveType.TSUMI);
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
                                    SaveKifuIfAuto();
                                    AddGameResult();
                                    SendFinishToEngine();

                                    // Human versus engine goes back to Normal mode and shows the
                                    // result by timer; engine versus engine moves on in the
                                    // series.
                                    if (matchInfo.MatchType == MatchType.HumanToEngine)
                                    {
                                        SetBoardMode(BoardMode.Normal);
                                        resultTimer.Start();
                                    }
                                    else if (matchInfo.MatchType == MatchType.EngineToEngine)
                                    {
                                        UpdateSeriesInfo();
                                    }
                                }
                                else if (matchInfo.MatchType == MatchType.EngineToEngine)
                                {
                                    // The game continues, so the opponent engine now needs to
                                    // search. If it was pondering and guessed this exact move,
                                    // ponderhit turns its ponder search into the real one.
                                    int anotherProcessNum = 1 - num;
                                    string anotherProcessPonderStr = processInfo[anotherProcessNum].PonderStr;
                                    if (!anotherProcessPonderStr.Equals(""))
                                    {
                                        if (operationStr.Equals(anotherProcessPonderStr))
                                        {
                                            infoViewControl[anotherProcessNum].ClearPonderInfo();
                                            SendToEngine(anotherProcessNum, "ponderhit");
                                        }
                                        else
                                        {
                                            // On a wrong guess the ponder search is stopped, and
                                            // its coming bestmove is flagged to be ignored. For
                                            // example, opponent pondered 3c3d, the actual move was
                                            // 8c8d, so it gets stop, and its reply takes the else
                                            // branch below, which sends the real position and go.
                                            processInfo[anotherProcessNum].IgnoreNextBestmove = true;
                                            SendToEngine(anotherProcessNum, "stop");
                                        }
                                        // PonderStr is cleared in both cases so the next move
                                        // starts without a prediction.
                                        processInfo[anotherProcessNum].PonderStr = "";
                                    }
                                    else
                                    {
                                        // An opponent that was not pondering simply gets the new
                                        // position and go.
                                        infoViewControl[anotherProcessNum].ClearCurrentInfoAndList(true);
                                        SendPositionAndGo(anotherProcessNum, "");
                                    }
                                }
                            }
                            else if (isMoveValid && animateMove)
                            {
                                // With animation on, applying the move is deferred. The byoyomi
                                // timer and board rotation are stopped, and animationInfo keeps
                                // the move, slot, move text and raw line for when the animation
                                // ends.
                                EnableMatchControls();
                                rotateBoardViewToolStripMenuItem.Enabled = false;
                                byoTimer.Stop();
                                // アニメーション開始
                                animationInfo.SetMoveInfo(te2, num, operationStr, line);
                                animationTimer.Start();
                            }
                            else if (!isMoveValid)
                            {
                                // 不正な指し手
                                SetGameEndInfo(EndReason.IllegalMove);
                                AddNullMove(NullMoveType.ILLEGAL_MOVE);
                                string[] splitLine = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                                var illegalMove = "";
                                if (splitLine.Length > 1)
                                {
                                    illegalMove = splitLine[1];
                                }
                                commentRichTextBox.Text = string.Format(illegalMoveStr, illegalMove);
                                updateCommentButton_Click(null, null);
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
                                    // Apart from human-versus-engine games, a network match also
                                    // resigns to the server, and the series is updated either way.
                                    if (matchInfo.MatchType == MatchType.EngineToNetwork)
                                    {
                                        SendToNetwork("%TORYO");
                                    }
                                    UpdateSeriesInfo();
                                }
                            }
                            // When animating, the redraw and piece sound below are left out here.
                            if (animateMove)
                            {
                                return;
                            }
                            // アニメーションの場合はアニメーションが終わってから更新する
                            if (!MoveUtil.IsNullMoveLast(moveList))
                            {
                                UpdateCurrentBitmap(te2);
                                boardPictureBox.Refresh();
                            }
                            // The piece sound is played only for a valid move in a
                            // human-versus-engine game, and only if the chosen sound file exists.
                            if (isMoveValid && matchInfo.MatchType == MatchType.HumanToEngine && viewPref.PlayKomaoto && File.Exists(komaotoTempPath[viewPref.KomaotoNum]))
                            {
                                SoundPlayer soundPlayer = new SoundPlayer(komaotoTempPath[viewPref.KomaotoNum]);
                                soundPlayer.Play();
                            }
                            return;
                        }
                        // This point is reached only when IsEngineMatchWithoutServer is false.
                        // Every type except EngineToNetwork stops here.
                        if (matchInfo.MatchType != MatchType.EngineToNetwork)
                        {
                            return;
                        }
                        if (isMoveValid)
                        {
                            // On Floodgate the move is sent with the score and a CSA-format PV
                            // comment from slot 0's info view. The score's sign is flipped when
                            // slot 0 plays side 32, so a reported 300 is sent as -300.
                            if (!matchInfo.IsFloodgate)
                            {
                                SendMoveToNetwork(te2);
                            }
                            else
                            {
                                int score = infoViewControl[0].GetScore();
                                string comment = infoViewControl[0].GetCSAPvStr(kyokumen, te2);
                                if (processInfo[0].WhichSide == 32)
                                {
                                    score *= -1;
                                }
                                SendMoveAndCommentToNetwork(te2, score, comment);
                            }
                            AddScoreIfEngine(num, te2);
                            return;
                        }
                        // An invalid move that could not be parsed makes the engine resign to the
                        // server; a parsed but invalid move is still relayed as is.
                        if (te2 == null)
                        {
                            SendToNetwork("%TORYO");
                            return;
                        }
                        SendMoveToNetwork(te2);
                        return;
                    }
                    else
                    {
                        // This bestmove answers an earlier stop. The flag is cleared so the next
                        // bestmove counts again, and a fresh search on the current position is
                        // started.
                        processInfo[num].IgnoreNextBestmove = false;
                        infoViewControl[num].ClearCurrentInfoAndList(true);
                        SendPositionAndGo(num, "");
                        return;
                    }
                }

                // bestmove(対局中)投了
                if (line.StartsWith("bestmove") && line.IndexOf("resign") != -1)
                {
                    // A resigning engine sends %TORYO in network games; without a server the game
                    // is also ended, saved and recorded locally.
                    if (matchInfo.MatchType == MatchType.EngineToNetwork)
                    {
                        SendToNetwork("%TORYO");
                    }
                    if (IsEngineMatchWithoutServer())
                    {
                        SetGameEndInfo(EndReason.Resign);
                        AddNullMove(NullMoveType.TORYO);
                        SaveKifuIfAuto();
                        AddGameResult();
                        SendFinishToEngine();
                        if (matchInfo.MatchType == MatchType.HumanToEngine)
                        {
                            SetBoardMode(BoardMode.Normal);
                            resultTimer.Start();
                            return;
                        }
                        UpdateSeriesInfo();
                        return;
                    }
                }
                else if (line.StartsWith("bestmove") && line.IndexOf("win") != -1)
                {
                    // bestmove(対局中)勝ち宣言
                    if (matchInfo.MatchType == MatchType.EngineToNetwork)
                    {
                        // For a win declaration, the network only receives %KACHI. Locally,
                        // kyokumen.IsWinByNyugyoku decides whether the claim holds: a valid claim
                        // ends the game as Jishogi, an invalid one as IllegalMove, each with its
                        // own comment.
                        SendToNetwork("%KACHI");
                    }
                    if (IsEngineMatchWithoutServer())
                    {
                        bool isEnteringKingWin = kyokumen.IsWinByNyugyoku();
                        SetGameEndInfo(isEnteringKingWin ? EndReason.Jishogi : EndReason.IllegalMove);
                        AddNullMove(isEnteringKingWin ? NullMoveType.JISHOGI : NullMoveType.ILLEGAL_MOVE);
                        commentRichTextBox.Text = isEnteringKingWin ? Resources.EndCommentEnteringKing : Resources.EndCommentEnteringKingIllegal;
                        updateCommentButton_Click(null, null);
                        SaveKifuIfAuto();
                        AddGameResult();
                        SendFinishToEngine();
                        if (matchInfo.MatchType == MatchType.HumanToEngine)
                        {
                            SetBoardMode(BoardMode.Normal);
                            resultTimer.Start();
                            return;
                        }
                        UpdateSeriesInfo();
                        return;
                    }
                }
                else if (line.StartsWith("info "))
                {
                    // Info lines are dropped while isPonderCanceledByUndo is set.
                    if (isPonderCanceledByUndo)
                    {
                        return;
                    }
                    // A move string built from moveList up to tesu is passed only when the slot is
                    // not pondering; while pondering, the stored PonderStr is passed instead.
                    string ponderStr = "";
                    if (processInfo[num].PonderStr.Equals(""))
                    {
                        ponderStr = MoveUtil.GetSFENMoveString(moveList, tesu);
                    }
                    infoViewControl[num].AddInfo(tesu, line, processInfo[num].PonderStr, ponderStr, kyokumen, isJapanese, processInfo[num].WhichSide, viewPref.ReverseGoteScore, viewPref.DigitGroup);
                    return;
                }
            }
            else if (boardMode == BoardMode.Problem)
            {
                if (seriesTimer.Enabled)
                {
                    return;
                }

                // bestmove(詰将棋解図) 詰み
                if (line.StartsWith("checkmate"))
                {
                    // checkmate replies are checked in order: notimplemented, timeout, nomate,
                    // then a solution. The elapsed time is appended in parentheses, for example
                    // "(00:01:05)" after 65 seconds.
                    byoTimer.Stop();
                    bool isNotimplemented = false;
                    TimeSpan timeSpan = timeInfo.GetTimeSpan();
                    string timeStr = string.Format("({0})", timeSpan);
                    if (line.IndexOf("notimplemented") != -1)
                    {
                        isNotimplemented = true;
                        problemInfo.ResultMessage = string.Format(Resources.NotImplementedSolveProblem, processInfo[0].Engine.NameWithSuffix);
                    }
                    else if (line.IndexOf("timeout") != -1)
                    {
                        problemInfo.ResultMessage = Resources.UnableToSolveInTimeLimit + timeStr;
                    }
                    else if (line.IndexOf("nomate") != -1)
                    {
                        problemInfo.ResultMessage = Resources.NoMateProblem + timeStr;
                    }
                    else
                    {
                        // ReadCheckmateString gives the number of moves in the mate through
                        // mateMoves. When it returns false, the sequence is reported as containing
                        // an illegal move.
                        if (ReadCheckmateString(line, timeSpan, out var mateMoves))
                        {
                            problemInfo.ResultMessage = string.Format(Resources.MatedProblemInXMoves, mateMoves) + timeStr;
                        }
                        else
                        {
                            problemInfo.ResultMessage = Resources.IllegalMoveInSequence + timeStr;
                        }
                    }
                    // In consecutive solving the engine stays running and the next problem is
                    // loaded, unless the engine said it does not implement mate search.
                    if (problemInfo.IsConsecutive() && !isNotimplemented)
                    {
                        ShowCurrentSpentTime();
                        UpdateProblemInfo();
                        return;
                    }
                    // Otherwise the engine is told to quit, the board returns to Normal mode, and
                    // the result message is shown through problemResultTimer.
                    SendToEngine(0, "quit");
                    SetSeriesLabel(true);
                    SetBoardMode(BoardMode.Normal);
                    problemInfo.ShowMessage = true;
                    problemResultTimer.Start();
                    return;
                }
                if (line.StartsWith("info "))
                {
                    string ponderStr = MoveUtil.GetSFENMoveString(moveList, tesu);
                    infoViewControl[0].AddInfo(tesu, line, "", ponderStr, kyokumen, isJapanese, kyokumen.Turn, viewPref.ReverseGoteScore, viewPref.DigitGroup);
                }
                else if (line.StartsWith("bestmove"))
                {
                    // A plain bestmove during a mate problem means the engine answered with a
                    // normal search, so it is treated the same as notimplemented and solving
                    // stops.
                    byoTimer.Stop();
                    SendToEngine(0, "quit");
                    SetSeriesLabel(true);
                    SetBoardMode(BoardMode.Normal);
                    problemInfo.ResultMessage = string.Format(Resources.NotImplementedSolveProblem, processInfo[0].Engine.NameWithSuffix);
                    problemInfo.ShowMessage = true;
                    problemResultTimer.Start();
                }
            }
            else if (boardMode == BoardMode.Analyze)
            {
                if (line.StartsWith("bestmove"))
                {
                    // In analysis a bestmove ends one search. If a next analysis is already
                    // queued, it starts at once and the branch menu items are re-enabled, except
                    // those named with a single space.
                    byoTimer.Stop();
                    // bestmove(解析中)
                    if (analyzeInfo.ReadyToNextAnalyze)
                    {
                        SendPositionAndGoForAnalyze();
                        SetCurrentTebanTime(0);
                        StartByoTimer();
                        if (kifuListBox.ContextMenuStrip != null)
                        {
                            foreach (ToolStripMenuItem toolStripMenuItem in branchContextMenuStrip.Items)
                            {
                                if (!toolStripMenuItem.Name.Equals(" "))
                                {
                                    toolStripMenuItem.Enabled = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        // With nothing queued, the analyzer goes idle, and the interrupt button
                        // turns into a start button with the matching image and tooltip.
                        analyzeInfo.Status = AnalyzeEngineStatus.Idling;
                        toolUndoButton.Enabled = true;
                        toolInterruptButton.Enabled = true;
                        toolInterruptButton.Image = startAnalyzeButtonImage;
                        toolInterruptButton.ToolTipText = Resources.AnalyzingStart;
                        toolInterruptButton.Visible = false;
                        toolInterruptButton.Visible = true;
                        ShowCurrentSpentTime();
                    }
                }
                else if (line.StartsWith("info ") && (analyzeInfo.Status == AnalyzeEngineStatus.Thinking || (analyzeInfo.Status == AnalyzeEngineStatus.SentStopAndWaitingBestmove && !analyzeInfo.ReadyToNextAnalyze)))
                {
                    // info(解析中)
                    string ponderStr = MoveUtil.GetSFENMoveString(moveList, tesu);
                    infoViewControl[0].AddInfo(tesu, line, "", ponderStr, kyokumen, isJapanese, kyokumen.Turn, viewPref.ReverseGoteScore, viewPref.DigitGroup);
                }
            }
            else if (boardMode == BoardMode.AnalyzeGame && !seriesTimer.Enabled)
            {
                // bestmove(棋譜解析中)
                if (line.StartsWith("bestmove"))
                {
                    byoTimer.Stop();
                    // moveとponderを抜き出す
                    string moveStr = "";
                    // The move token is the second field of the bestmove line, or empty if there
                    // is none.
                    var splitLine = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (splitLine.Length >= 2)
                    {
                        moveStr = splitLine[1];
                    }

                    infoViewControl[0].SetMoveString(moveStr);
                    int score = infoViewControl[0].GetScore();
                    bool isScoreSet = infoViewControl[0].IsScoreSet();
                    // The final score of this search is recorded against moveList[CurrTesu],
                    // together with the last score, depth and PV, labelled tesu + 1. CurrTesu then
                    // advances, and the list selection is moved to it.
                    analyzeGameResultForm.AddScore(score, isScoreSet, moveList[analyzeGameInfo.CurrTesu]);
                    analyzeGameResultForm.AddAnnotationIfNeeded(analyzeGameInfo.CurrTesu);
                    string scoreStr = "";
                    string depthStr = "";
                    string pvStr = "";
                    infoViewControl[0].GetLastInfo(ref scoreStr, ref depthStr, ref pvStr);
                    analyzeGameResultForm.AddInfo(scoreStr, depthStr, pvStr, tesu + 1);
                    analyzeGameInfo.CurrTesu++;
                    kifuListBox.SelectedIndex = analyzeGameInfo.CurrTesu;
                    // tesu is read after the selection change. While moves remain, the previous
                    // move is appended to positionCmdStr, with " moves" inserted once. For
                    // example, the first step adds " moves 7g7f", and later steps add only "
                    // 3c3d".
                    if (tesu < kifuListBox.Items.Count - 1)
                    {
                        infoViewControl[0].ClearCurrentInfoAndList(true);
                        Te te = moveList[tesu - 1];
                        if (positionCmdStr.IndexOf(" moves ") == -1)
                        {
                            positionCmdStr += " moves";
                        }
                        positionCmdStr = positionCmdStr + " " + KifuUtil.MoveToSFENString(te);
                        SendPositionAndGoForAnalyzeGame();
                        SetCurrentTebanTime(0);
                        StartByoTimer();
                    }
                    else if (!analyzeGameInfo.IsConsecutive())
                    {
                        //連続解析ではないときは終了する
                        SendToEngine(0, "quit");
                        SetBoardMode(BoardMode.Normal);
                        if (viewPref.ClearLog)
                        {
                            debugForm.ClearLogText();
                        }
                    }
                    else
                    {
                        UpdateAnalyzeGameInfo();
                    }
                }
                else if (line.StartsWith("info "))
                {
                    string ponderStr = MoveUtil.GetSFENMoveString(moveList, tesu);
                    // Unlike the other info displays, kifu analysis always passes true where the
                    // others pass viewPref.ReverseGoteScore.
                    infoViewControl[0].AddInfo(tesu, line, "", ponderStr, kyokumen, isJapanese, kyokumen.Turn, true, viewPref.DigitGroup);
                }
            }
        }
    }
}
