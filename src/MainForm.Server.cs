/*
 * Handles each text line received over the match connection and turns it into changes to match
 * state, the board, the UI and the local USI engine. The connection may be a CSA-style game server
 * or a peer-to-peer opponent. The line is compared against its prefixes in a fixed if/else order
 * and only the first match runs, so the order of the branches carries meaning: the Protocol_*
 * branches must come before the catch-all "P" position branch, and the bare "+"/"-" branch must
 * come before move parsing. A game normally moves through login, the Game_Summary fields that fill
 * matchInfo and kyokumen, agreement and START, move lines, and then the %/# ending lines and
 * LOGOUT. The branches share matchInfo, networkInfo.Status, kyokumen, moveList, possibleMoves and
 * processInfo[0], and several branches behave differently depending on values that earlier lines
 * have already stored.
 */
using System;
using System.Windows.Forms;
using Shogidokoro.Properties;

namespace Shogidokoro {

    partial class MainForm {

        /// <summary>
        /// Runs once per received line. Returns nothing and acts only through side effects. Several
        /// branches depend on state set by earlier lines, for example EndReason set by a '#' reason
        /// line before the #WIN/#LOSE line, or Turn set by a bare "-".
        /// </summary>
        void ReceiveFromNetwork(string line) {
            // Null or empty lines are dropped before logging, so they never reach the debug log or
            // any branch.
            if(String.IsNullOrEmpty(line) == true) {
                return;
            }
            // Received lines are logged with a "<T:" prefix, which separates them from other
            // traffic in the debug form.
            debugForm.AppendLogText("<T:" + line);

            // "LOGIN:" with a colon is the reply to our own login. "LOGIN " with a space (handled
            // below) is a login request that reaches us only when we act as the P2P server.
            if (line.StartsWith("LOGIN:")) {
                // Only the exact text "LOGIN:incorrect" counts as failure. Any other "LOGIN:"
                // reply falls through to the success branch.
                if (line.Equals("LOGIN:incorrect")) {
                    // ログイン失敗

                    if (matchInfo.MatchType == MatchType.EngineToNetwork) {
                        // ログインできなかったのでengineにquitを送る
                        SendToEngine(0, "quit");
                    }

                    // For a P2P client that has already played at least one game of the series,
                    // the connection is logged out and the logout timer is started, instead of
                    // closing the TCP link and showing an error.
                    if (matchInfo.IsP2P && matchInfo.CurrGameIndex > 1) {
                        // P2Pクライアントの２局目以降でログイン失敗した場合、
                        // 待機を継続する

                        SetSeriesLabel(true);
                        SetBoardMode(BoardMode.Normal);
                        SendToNetwork("LOGOUT");
                        logoutTimer.Start();
                    } else {

                        // First-game or non-P2P failure: the socket is closed before the blocking
                        // error box is shown, so no further lines are processed while the box is
                        // open.
                        CloseTCPIfOpen();
                        SetBoardMode(BoardMode.Normal);
                        MessageBox.Show(Resources.LoginFailed, Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                } else {
                    // A successful login moves the status to LoginSuccess. Later, a move line
                    // arriving while the status is still LoginSuccess is recorded without any
                    // game-play handling.
                    networkInfo.Status = NetworkStatus.LoginSuccess;
                    // The logout toolbar button is enabled only for server connections, not for
                    // P2P.
                    if (matchInfo.IsP2P == false) {
                        toolLogoutButton.Enabled = true;
                    }
                }
            } else if (line.StartsWith("LOGIN ")) {
                // P2Pサーバ
                if (matchInfo.IsP2PServer) {
                    // Takes the client name from the request. With one space ("LOGIN alice"), the
                    // name is everything after it. With more than one space ("LOGIN alice secret":
                    // index 5, lastIndex 11), it is Substring(6, 5) = "alice". For a bare "LOGIN
                    // ", ClientName is left unchanged.
                    int index = line.IndexOf(" ");
                    int lastIndex = line.LastIndexOf(" ");
                    if (index == lastIndex) {
                        if (line.Length > index + 1) {
                            matchInfo.ClientName = line.Substring(index + 1);
                        }
                    } else {
                        matchInfo.ClientName = line.Substring(index + 1, lastIndex - (index + 1));
                    }
                    // The counter is incremented for every request, including ones rejected below.
                    // Once it passes SeriesGames, every further login is refused.
                    matchInfo.CurrGameIndex++;
                    if (matchInfo.CurrGameIndex <= matchInfo.SeriesGames) {
                        // The first game initializes the series names. Later games go through
                        // ReadyNextP2PMatch to prepare the next game of the series.
                        if (matchInfo.CurrGameIndex == 1) {
                            InitSeriesInfoName();
                        } else {
                            ReadyNextP2PMatch();
                        }
                        // The server confirms the login before sending the match information, so
                        // the client receives "LOGIN:<name> OK" first.
                        SendToNetwork("LOGIN:" + matchInfo.ClientName + " OK");
                        // Decides the server's side. Odd-numbered games, or any game when
                        // AlternateTurn is off, use IsP2PFirstSente. Even-numbered games use the
                        // opposite. Example: with IsP2PFirstSente true and alternation on, games
                        // 1, 2, 3, 4 give sente, gote, sente, gote.
                        bool isP2PServerSente = (matchInfo.CurrGameIndex % 2 == 1 || !matchInfo.AlternateTurn) ?
                            matchInfo.IsP2PFirstSente : !matchInfo.IsP2PFirstSente;
                        SetP2PMatchInfo(isP2PServerSente);
                        SendP2PMatchInfo(isP2PServerSente);
                        // The server writes its own game summary, so it moves straight to
                        // GameSummaryReceived without waiting for END Game_Summary.
                        networkInfo.Status = NetworkStatus.GameSummaryReceived;
                    } else {
                        SendToNetwork("LOGIN:incorrect");
                    }
                }
            } else if (line.StartsWith("##[LOGIN]")) {
                // A login reply in this form marks success and immediately sends
                // FloodgateGameCommand. keepAliveTimer then runs while waiting for a game; it is
                // stopped again on START or on a logout after REJECT.
                networkInfo.Status = NetworkStatus.LoginSuccess;
                toolLogoutButton.Enabled = true;
                SendToNetwork(matchInfo.FloodgateGameCommand);
                keepAliveTimer.Start();
            } else if (line.Equals("BEGIN Game_Summary")) {
                // Only Floodgate connections reset for a new game here. Other server connections
                // rely on the state set up before login.
                if (matchInfo.IsFloodgate) {
                    ReadyNextMatch(true);
                }
            } else if (line.StartsWith("Protocol_Version:")) {
                // Do nothing.
            } else if (line.StartsWith("Protocol_Mode:")) {
                // Only "Server" and "Direct" are recognized. Any other value leaves
                // networkInfo.Mode as it was, and END Game_Summary checks that value.
                string mode = line.Substring("Protocol_Mode:".Length);
                if (mode.Equals("Server")) {
                    networkInfo.Mode = ProtocolMode.Server;
                } else if (mode.Equals("Direct")) {
                    networkInfo.Mode = ProtocolMode.Direct;
                }
            } else if (line.StartsWith("Format:")) {
                // Do nothing.
            } else if (line.StartsWith("Declaration:")) {
                // Do nothing.
            } else if (line.StartsWith("Game_ID:")) {
                // The text after the prefix is stored unchanged as the game ID.
                networkInfo.GameID = line.Substring("Game_ID:".Length);
            } else if (line.StartsWith("Name+:")) {
                // The name labels are updated for every game. The series record keeps only the
                // names from game 1 of a multi-game series.
                senteNameLabel.Text = line.Substring("Name+:".Length);
                if (matchInfo.SeriesGames > 1 && matchInfo.CurrGameIndex == 1) {
                    seriesInfo.SenteName = senteNameLabel.Text;
                }
            } else if (line.StartsWith("Name-:")) {
                // Same rule as Name+: the series GoteName is captured only during game 1 of a
                // series.
                goteNameLabel.Text = line.Substring("Name-:".Length);
                if (matchInfo.SeriesGames > 1 && matchInfo.CurrGameIndex == 1) {
                    seriesInfo.GoteName = goteNameLabel.Text;
                }
            } else if (line.StartsWith("Your_Turn:")) {
                // "+" means the local side plays sente and "-" means it plays gote. The opposite
                // side is always assigned PlayerType.Network. Any other value changes nothing.
                string your_turn =  line.Substring("Your_Turn:".Length);
                if (your_turn.Equals("+")) {
                    if (matchInfo.MatchType == MatchType.HumanToNetwork) {
                        matchInfo.SentePlayerType = PlayerType.Human;
                    } else if (matchInfo.MatchType == MatchType.EngineToNetwork) {
                        // WhichSide still holds game 1's side at this point, because it is
                        // overwritten just below. If game 2 puts the engine on the same side
                        // again, the sides did not alternate, so AlternateTurn is turned off for
                        // the rest of the series.
                        if (matchInfo.IsP2P && matchInfo.CurrGameIndex == 2) {
                            if (processInfo[0].WhichSide == Koma.SENTE) {
                                // P2Pクライアントは先手番からスタートし（先後交替）、変化している。
                                matchInfo.AlternateTurn = false;
                            }
                        }
                        matchInfo.SentePlayerType = PlayerType.Engine;
                        processInfo[0].WhichSide = Koma.SENTE;
                        // The engine's display name is attached to the side it now plays, so the
                        // info view labels sente correctly.
                        infoViewControl[0].SetEngineName(matchInfo.HumanEngines[0].Engine.NameWithSuffix, Koma.SENTE);
                    }
                    // Marking the other side as Network is what later lets move lines be
                    // classified as opponent moves.
                    matchInfo.GotePlayerType = PlayerType.Network;
                } else if (your_turn.Equals("-")) {
                    if (matchInfo.MatchType == MatchType.HumanToNetwork) {
                        matchInfo.GotePlayerType = PlayerType.Human;
                    } else if (matchInfo.MatchType == MatchType.EngineToNetwork) {
                        if (matchInfo.IsP2P && matchInfo.CurrGameIndex == 2) {
                            // Same check as in the "+" case: the engine stayed gote in game 2, so
                            // alternation is turned off.
                            if (processInfo[0].WhichSide == Koma.GOTE) {
                                matchInfo.AlternateTurn = false;
                            }
                        }
                        matchInfo.GotePlayerType = PlayerType.Engine;
                        processInfo[0].WhichSide = Koma.GOTE;
                        infoViewControl[0].SetEngineName(matchInfo.HumanEngines[0].Engine.NameWithSuffix, Koma.GOTE);
                    }
                    // The opponent plays sente whenever the local side was told "-".
                    matchInfo.SentePlayerType = PlayerType.Network;
                }
            } else if (line.StartsWith("Rematch_On_Draw:")) {
                // Do nothing.
            } else if (line.StartsWith("To_Move:")) {
                // Do nothing.
            } else if (line.StartsWith("Max_Moves:")) {
                // Do nothing.
            } else if (line.Equals("BEGIN Time")) {
                // Do nothing.
            } else if (line.StartsWith("Time_Unit:")) {
                // Do nothing.
            } else if (line.StartsWith("Total_Time:")) {
                // Total_Time, Byoyomi, Least_Time_Per_Move and Increment are parsed with TryParse.
                // A malformed number keeps the previous value instead of throwing, and the values
                // are stored without unit conversion.
                int totalTime;
                if(int.TryParse(line.Substring("Total_Time:".Length), out totalTime) == true) {
                    matchInfo.AvailableTime = totalTime;
                }
            } else if (line.StartsWith("Byoyomi:")) {
                int byoyomiTime;
                if (int.TryParse(line.Substring("Byoyomi:".Length), out byoyomiTime) == true) {
                    matchInfo.ByoyomiTime = byoyomiTime;
                }
            } else if (line.StartsWith("Least_Time_Per_Move:")) {
                int leastTimePerMove;
                if (int.TryParse(line.Substring("Least_Time_Per_Move:".Length), out leastTimePerMove) == true) {
                    matchInfo.LeastTimePerMove = leastTimePerMove;
                }
            } else if (line.StartsWith("Time_Roundup:")) {
                // Only the exact values "YES" and "NO" change RoundUpTime. Any other text keeps
                // the current setting.
                string timeRoundUp = line.Substring("Time_Roundup:".Length);
                if (timeRoundUp.Equals("YES")) {
                    matchInfo.RoundUpTime = true;
                } else if (timeRoundUp.Equals("NO")) {
                    matchInfo.RoundUpTime = false;
                }
            } else if (line.StartsWith("Delay:")) {
                // Do nothing.
            } else if (line.StartsWith("Increment:")) {
                int increment;
                if (int.TryParse(line.Substring("Increment:".Length), out increment) == true) {
                    matchInfo.IncrementTime = increment;
                }
            } else if (line.Equals("END Time")) {
                // Do nothing.
            } else if (line.Equals("BEGIN Position")) {
                // Do nothing.
            } else if (line.StartsWith("P") == true) {
                // Catches every remaining line that begins with "P". "P+" and "P-" lines are
                // handed to ParseMochigomaCSA for the matching side, and every other P line goes
                // to ParseDanCSA. Because this branch is so broad, it works only because the
                // Protocol_* branches above run first.
                if (line.StartsWith("P+") == true) {
                    kyokumen.ParseMochigomaCSA(line, Koma.SENTE);
                } else if (line.StartsWith("P-") == true) {
                    kyokumen.ParseMochigomaCSA(line, Koma.GOTE);
                } else {
                    kyokumen.ParseDanCSA(line);
                }
            } else if (line.Equals("END Position")) {
                // The display is refreshed only when the received position differs from a freshly
                // constructed Kyokumen, or when moves are already recorded. The kifu list
                // selection jumps to the last entry.
                if (!kyokumen.Equals(new Kyokumen()) || moveList.Count > 0) {
                    kifuListBox.SelectedIndex = kifuListBox.Items.Count - 1;
                    DrawCurrentBitmap();
                    SetTebanLabel();

                    // When moves already exist, positionCmdStr is cleared, so the next engine
                    // position command can be built from the recorded moves.
                    if (moveList.Count > 0) {
                        positionCmdStr = "";
                    }
                }
            } else if (line.Equals("END Game_Summary")) {
                // The summary is complete here, so the status is GameSummaryReceived even if the
                // game is then rejected.
                networkInfo.Status = NetworkStatus.GameSummaryReceived;

                // A P2P game expects Direct mode and a server game expects Server mode. Any other
                // combination is answered with REJECT.
                if ((matchInfo.IsP2P && networkInfo.Mode == ProtocolMode.Server) ||
                    (!matchInfo.IsP2P && networkInfo.Mode == ProtocolMode.Direct)) {
                    // 受信対局条件が合っていないので、拒否する
                    SendToNetwork("REJECT");
                    // When a server connection receives Direct mode, it also quits the engine,
                    // logs out and informs the user. A P2P connection that receives Server mode
                    // only sends REJECT and stays connected.
                    if (networkInfo.Mode == ProtocolMode.Direct) {
                        if (matchInfo.MatchType == MatchType.EngineToNetwork) {
                            SendToEngine(0, "quit");
                        }
                        // この場合はログアウトまでしておく。
                        SetBoardMode(BoardMode.Normal);
                        SendToNetwork("LOGOUT");
                        logoutTimer.Start();
                        MessageBox.Show(Resources.LogoutServer, Resources.Stop, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    // Returning here skips the AGREE/isready step below.
                    return;
                } else {
                    // A human player agrees at once. For an engine, the one-time options are sent
                    // (sendSetOption is cleared so they go out only once) and then isready. No
                    // AGREE is sent in this engine path.
                    if (matchInfo.MatchType == MatchType.HumanToNetwork) {
                        SendToNetwork("AGREE");
                    } else if (matchInfo.MatchType == MatchType.EngineToNetwork) {
                        if (sendSetOption == true) {
                            sendSetOption = false;
                            foreach(string str in processInfo[0].GetOptionStrList(true)) {
                                SendToEngine(0, str);
                            }
                        }
                        SendToEngine(0, "isready");
                    }
                }
            } else  if (line.StartsWith("AGREE")) {
                // Only the P2P server reacts to AGREE. A client receives START instead.
                if (matchInfo.IsP2PServer) {
                    if (matchInfo.MatchType == MatchType.HumanToNetwork) {
                        // 相手がAGREEしたら"START"を返送して対局準備
                        if (matchInfo.GotePlayerType == PlayerType.Human && isBoardViewRotated == false ||
                            matchInfo.SentePlayerType == PlayerType.Human && isBoardViewRotated == true) {
                            // 盤面反転
                            rotateBoardViewToolStripMenuItem_Click(null, null);
                        }
                        // The status is set to Playing before START is sent, so move lines
                        // received afterwards take the in-game path rather than the LoginSuccess
                        // path.
                        networkInfo.Status = NetworkStatus.Playing;
                        SetBoardMode(BoardMode.Match);
                        ClearNameAndTimeInfo(false);
                        SendToNetwork("START");
                        StartByoTimer();
                        matchInfo.StartTime = DateTime.Now;
                    } else if (matchInfo.MatchType == MatchType.EngineToNetwork) {
                        // 相手がAGREEしたらengineにisreadyを送る
                        if (sendSetOption == true) {
                            sendSetOption = false;
                            foreach (string str in processInfo[0].GetOptionStrList(true)) {
                                SendToEngine(0, str);
                            }
                        }
                        SendToEngine(0, "isready");
                    }
                }
            } else if (line.StartsWith("REJECT")) {
                // A rejected game puts the connection back to logged-in-but-not-playing.
                networkInfo.Status = NetworkStatus.LoginSuccess;

                // On Floodgate, unless it is a Denou match or the preference asks to log out, the
                // game request is sent again to wait for another pairing.
                if (matchInfo.IsFloodgate && matchInfo.IsDenou == false && serverMatchFloodgatePref.FloodgateLogoutWhenRejected == false) {
                    SendToNetwork(matchInfo.FloodgateGameCommand);
                } else {
                    if (matchInfo.MatchType == MatchType.EngineToNetwork) {
                        SendToEngine(0, "quit");
                    }
                    // A P2P server stays connected after REJECT so that another login can follow.
                    // Every other connection logs out and stops the keep-alive.
                    if (matchInfo.IsP2PServer) {
                        // P2Pサーバは対局中にREJECTを受信してもLOGOUTしない
                    } else {
                        SetBoardMode(BoardMode.Normal);
                        SendToNetwork("LOGOUT");
                        logoutTimer.Start();
                        if (matchInfo.IsFloodgate) {
                            keepAliveTimer.Stop();
                        }
                        MessageBox.Show(Resources.LogoutServer, Resources.Stop, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            } else if (line.StartsWith("START")) {
                // START marks the game as Playing and switches the board to match mode.
                // SetSeriesLabel(false) is the counterpart of the SetSeriesLabel(true) calls made
                // when a game ends or waiting resumes.
                networkInfo.Status = NetworkStatus.Playing;
                SetBoardMode(BoardMode.Match);
                SetSeriesLabel(false);
                ClearNameAndTimeInfo(false);
                if (matchInfo.MatchType == MatchType.HumanToNetwork) {
                    if (matchInfo.GotePlayerType == PlayerType.Human && isBoardViewRotated == false ||
                        matchInfo.SentePlayerType == PlayerType.Human && isBoardViewRotated == true) {
                        // 盤面反転
                        rotateBoardViewToolStripMenuItem_Click(null, null);
                    }
                } else if (matchInfo.MatchType == MatchType.EngineToNetwork) {
                    // The engine receives usinewgame first. It is asked to search only if its side
                    // is to move in the starting position; otherwise it waits for the opponent's
                    // first move.
                    SendToEngine(0, "usinewgame");
                    if (processInfo[0].WhichSide == kyokumen.Turn) {
                        AddMoveToPositionCmdStr();
                        SendPositionAndGo(0, "");
                    }
                }
                // Keep-alives are stopped once a Floodgate game begins. The #WIN/#LOSE branch
                // starts them again.
                if (matchInfo.IsFloodgate) {
                    keepAliveTimer.Stop();
                }
                // The byoyomi timer and StartTime are set last, after all setup, so that time runs
                // from the actual start.
                StartByoTimer();
                matchInfo.StartTime = DateTime.Now;
            } else if (line.Equals("+") || line.Equals("-")) {
                // A bare "+" or "-" gives the side to move. Turn is set before the comparison
                // below, so a position that is otherwise initial but has gote to move also counts
                // as non-default. "+" leaves Turn unchanged.
                if (line.Equals("-")) {
                    kyokumen.Turn = Koma.GOTE;
                }
                // For a non-default position, the board, the graph and the legal-move list are
                // rebuilt from kyokumen, and the handicap type is set to Unknown because the
                // position came from the server.
                if (kyokumen.Equals(new Kyokumen()) == false) {
                    kyokumen.Init();
                    InitializeBoard();
                    graphControl.Init(kyokumen.Turn);
                    possibleMoves = kyokumen.MakeLegalMoves(possibleMoveArray);
                    matchInfo.Teaiwari = Teaiwari.Unknown;
                }
            } else if (line.StartsWith("+") || line.StartsWith("-")){

                // sec receives the time spent that is parsed from the move line, and stays 0 if
                // none is given.
                int sec = 0;
                Te t = KifuUtil.CSAMoveStringToTe(line, kyokumen, ref sec);
                // A move that is not in the current legal-move list is dropped silently, so
                // possibleMoves must always match kyokumen before the next move arrives.
                if (!MoveUtil.IsMoveValid(t, possibleMoveArray, possibleMoves)) {
                    // 着手は正しくないので受理しない
                    return;
                }

                // Once a null move ends the record, any further move lines are ignored.
                if (MoveUtil.IsNullMoveLast(moveList) == true) {
                    // 終局したので受理しない
                    return;
                }

                // While the status is still LoginSuccess, moves are recorded with their times (the
                // third argument is false) and the legal moves are refreshed. No end checks,
                // sounds or engine commands happen in this case.
                if (networkInfo.Status == NetworkStatus.LoginSuccess) {
                    // サーバから開始日時、消費時間の情報が送られる場合
                    AddMove(t, sec, false);
                    if (matchInfo.MatchType == MatchType.EngineToNetwork) {
                        graphControl.AddScore(0, t);
                    }
                    possibleMoves = kyokumen.MakeLegalMoves(possibleMoveArray);
                } else {
                    // The sign of the move is compared with the side assigned PlayerType.Network.
                    // For example, "+7776FU" is an opponent move only when the opponent plays
                    // sente.
                    bool isOpponentMove = (line.StartsWith("+") && (matchInfo.SentePlayerType == PlayerType.Network)) ||
                                 (line.StartsWith("-") && (matchInfo.GotePlayerType == PlayerType.Network));

                    // In P2P play, the time spent is not taken from the line, and a score entry is
                    // added for every move. On a server connection, the parsed seconds are
                    // recorded, and the engine's own echoed move gets its score and PV comment
                    // instead.
                    if (matchInfo.IsP2P) {
                        AddMove(t);
                        AddScoreIfEngine(-1, t);
                    } else {
                        AddMove(t, sec);
                        if (isOpponentMove) {
                            AddScoreIfEngine(-1, t);
                        } else if (matchInfo.MatchType == MatchType.EngineToNetwork) {
                            AddScoreAndPvAsCommentIfNeeded(0);
                        }
                    }

                    // Sennichite is checked locally only in P2P play. On a server connection, the
                    // server reports it with #SENNICHITE.
                    SetTebanLabel();
                    if (matchInfo.IsP2P) {
                        CheckSennichite();
                    }
                    possibleMoves = kyokumen.MakeLegalMoves(possibleMoveArray);

                    // Zero legal moves after the move means the side to move is checkmated. For
                    // example, if the opponent just moved and we have no replies, we resign with
                    // %TORYO. P2P play also records the result locally.
                    if (possibleMoves == 0 && matchInfo.MatchType == MatchType.HumanToNetwork) {
                        // 詰んだので投了
                        if (isOpponentMove) {
                            SendToNetwork("%TORYO");
                        }
                        if (matchInfo.IsP2P) {
                            SetGameEndInfo(EndReason.Resign);
                        }
                    }

                    // When draw adjudication is on and the move count (tesu) has reached DrawMoves
                    // (for example tesu 256 with DrawMoves 256), the game ends as jishogi. The
                    // second argument of SetGameEndInfo is true only on this path and on the
                    // %JISHOGI and #CENSORED paths.
                    if (matchInfo.IsGameEnded == false && matchOptionPref.AdjudicateDraw && tesu >= matchOptionPref.DrawMoves) {
                        // 指定手数以上になった場合は持将棋終了
                        SetGameEndInfo(EndReason.Jishogi, true);
                    }

                    // 時間切れ判定
                    if (matchInfo.IsGameEnded == false &&
                        matchOptionPref.LoseTimeout && matchInfo.ByoyomiTime == 0 && matchInfo.IncrementTime == 0) {
                        // This check applies only to sudden-death time control. It takes the spent
                        // time of the side to move in kyokumen after the move was added. For
                        // example, AvailableTime 600 and spent 600 give 0, which ends the game as
                        // Timeup.
                        int spentTime = kyokumen.IsTurnSente ? timeInfo.SenteSpentTime : timeInfo.GoteSpentTime;
                        if (matchInfo.AvailableTime - spentTime <= 0) {
                            SetGameEndInfo(EndReason.Timeup);
                        }
                    }

                    // Byoyomi reset and control re-enabling happen only while the game is still
                    // running.
                    if (matchInfo.IsGameEnded == false) {
                        ResetByoyomiZeroIfNeeded();
                        EnableMatchControls();
                    }

                    // When a P2P game ends on this move, the local side writes the closing null
                    // move and tells the peer. Resign and sennichite endings share the first
                    // branch, with sennichite treated as a draw.
                    if (matchInfo.IsP2P && matchInfo.IsGameEnded) {
                        UpdateCurrentBitmap(t);
                        boardPictureBox.Refresh();

                        if (matchInfo.EndReason != EndReason.Jishogi && matchInfo.EndReason != EndReason.Timeup) {
                            bool isDraw = matchInfo.EndReason == EndReason.Sennichite || matchInfo.EndReason == EndReason.OuteSennichite;
                            AddNullMove(isDraw ? NullMoveType.SENNICHITE : NullMoveType.TORYO);
                            if (isDraw) {
                                SetCommentSennichite();
                                SendToNetwork("%SENNICHITE");
                            }
                        } else if (matchInfo.EndReason == EndReason.Jishogi) {
                            AddNullMove(NullMoveType.JISHOGI);
                            // The comment reports tesu - 1 as the move count and is then committed
                            // through the comment button handler, the same way as in the other
                            // jishogi endings.
                            commentRichTextBox.Text = string.Format(Resources.EndCommentAdjudicatedDraw, tesu - 1);
                            updateCommentButton_Click(null, null);
                            SendToNetwork("%JISHOGI");
                        } else {
                            AddNullMove(NullMoveType.TIME_UP);
                            commentRichTextBox.Text = Resources.EndCommentTimeout;
                            updateCommentButton_Click(null, null);
                            SendToNetwork("%TIME_UP");
                        }
                        // Every ending first saves the kifu (if auto-save is on) and records the
                        // result, and only then resets the UI or finishes the engine.
                        SaveKifuIfAuto();
                        AddGameResult();
                        if (matchInfo.MatchType == MatchType.HumanToNetwork) {
                            SetBoardMode(BoardMode.Normal);
                            // The P2P server never logs out by itself here, so it can keep serving
                            // the remaining games of the series.
                            if (!matchInfo.IsP2PServer) {
                                SendToNetwork("LOGOUT");
                                logoutTimer.Start();
                            }
                            resultTimer.Start();
                        } else if (matchInfo.MatchType == MatchType.EngineToNetwork) {
                            SendFinishToEngine();
                            UpdateSeriesInfo();
                        }
                    } else {
                        if (matchInfo.MatchType == MatchType.EngineToNetwork) {
                            if (isOpponentMove) {
                                // The engine was pondering. If the opponent played the predicted
                                // move, ponderhit continues the search. Otherwise stop is sent and
                                // IgnoreNextBestmove is set, so the bestmove from the aborted
                                // search is not played. PonderStr is cleared in both cases.
                                if (!processInfo[0].PonderStr.Equals("")) {
                                    string str = KifuUtil.MoveToSFENString(t);
                                    if (processInfo[0].PonderStr.Equals(str)) {
                                        // ponderし直し
                                        infoViewControl[0].ClearPonderInfo();
                                        SendToEngine(0, "ponderhit");
                                    } else {
                                        // 予想手と実着手が違うので、stopを送る。
                                        processInfo[0].IgnoreNextBestmove = true;
                                        SendToEngine(0, "stop");
                                    }
                                    processInfo[0].PonderStr = "";
                                } else {
                                    // Without a pending ponder move, the current info is cleared
                                    // and a normal search is started on the new position.
                                    infoViewControl[0].ClearCurrentInfoAndList(true);
                                    SendPositionAndGo(0, "");
                                }
                            } else {
                                // engineが着手した場合
                                if (processInfo[0].Ponder && !processInfo[0].PonderStr.Equals("")) {
                                    if (MoveUtil.IsMoveValid(KifuUtil.SFENMoveStringToTe(processInfo[0].PonderStr, kyokumen),
                                        this.possibleMoveArray, this.possibleMoves) == true) {
                                        // ponder所望可能
                                        infoViewControl[0].ClearCurrentInfoAndList(false);
                                        SendPositionAndGo(0, processInfo[0].PonderStr);
                                    } else {
                                        // 予想手不適合なのでponderしない
                                        processInfo[0].PonderStr = "";
                                    }
                                }
                            }
                        }
                    }
                    // The board is redrawn only while the game continues. The P2P ending branch
                    // above has already drawn the final move.
                    if (MoveUtil.IsNullMoveLast(moveList) == false) {
                        // 対局終了時以外盤面を更新
                        UpdateCurrentBitmap(t);
                        boardPictureBox.Refresh();
                    }
                    // The piece sound plays only in human-vs-network games, with the option
                    // enabled, and only if the selected sound file exists on disk.
                    if (matchInfo.MatchType == MatchType.HumanToNetwork &&
                        viewPref.PlayKomaoto && System.IO.File.Exists(komaotoTempPath[viewPref.KomaotoNum])) {
                        System.Media.SoundPlayer player = new System.Media.SoundPlayer(komaotoTempPath[viewPref.KomaotoNum]);
                        player.Play();
                    }
                }
            } else if (line.StartsWith("%TORYO")) {
                // In P2P play, %TORYO means the peer resigned, and the full ending is recorded
                // here. On a server connection, only a %TORYO line carrying a time suffix adds a
                // TORYO null move, and only when the parsed seconds are non-zero. The result
                // itself is taken from the later #WIN/#LOSE line.
                if (matchInfo.IsP2P) {
                    SetGameEndInfo(EndReason.Resign);
                    AddNullMove(NullMoveType.TORYO);
                    SaveKifuIfAuto();
                    AddGameResult();
                    if (matchInfo.MatchType == MatchType.HumanToNetwork) {
                        SetBoardMode(BoardMode.Normal);
                        if (!matchInfo.IsP2PServer) {
                            SendToNetwork("LOGOUT");
                            logoutTimer.Start();
                        }
                        resultTimer.Start();
                    } else if (matchInfo.MatchType == MatchType.EngineToNetwork) {
                        SendFinishToEngine();
                        UpdateSeriesInfo();
                    }
                } else {
                    if (!line.Equals("%TORYO")) {
                        int sec = 0;
                        // This overload receives kyokumen.Turn instead of the position and is used
                        // here only to extract sec. The returned move is ignored.
                        KifuUtil.CSAMoveStringToTe(line, kyokumen.Turn, ref sec);
                        if (sec != 0) {
                            AddNullMove(NullMoveType.TORYO, sec);
                        }
                    }
                }
            } else if (line.StartsWith("%CHUDAN") || line.StartsWith("#CHUDAN")) {
                // If the series timer is running, the interruption falls between games, so the
                // timer is simply stopped. Otherwise a game that has not ended is recorded as
                // interrupted.
                if (seriesTimer.Enabled) {
                    seriesTimer.Stop();
                } else if (!matchInfo.IsGameEnded) {
                    SetGameEndInfo(EndReason.Interrupt);
                    AddNullMove(NullMoveType.CHUDAN);
                    SaveKifuIfAuto();
                    AddGameResult();
                }
                SetSeriesLabel(true);
                SetBoardMode(BoardMode.Normal);
                // An interruption always stops the engine (quitTimer is started after quit) and
                // logs out, unless this side is the P2P server.
                if (matchInfo.MatchType == MatchType.HumanToNetwork) {
                    resultTimer.Start();
                } else if (matchInfo.MatchType == MatchType.EngineToNetwork) {
                    // 中断した時はいずれにしても終了
                    SendToEngine(0, "quit");
                    quitTimer.Start();
                }
                if ((matchInfo.IsP2P && !matchInfo.IsP2PServer) || !matchInfo.IsP2P) {
                    SendToNetwork("LOGOUT");
                    logoutTimer.Start();
                }
            } else if (line.StartsWith("%SENNICHITE")) {
                // The peer's %SENNICHITE is accepted without a local repetition check and is
                // recorded as a draw ending.
                AddNullMove(NullMoveType.SENNICHITE);
                SetCommentSennichite();
                SaveKifuIfAuto();
                AddGameResult();
                if (matchInfo.MatchType == MatchType.HumanToNetwork) {
                    SetBoardMode(BoardMode.Normal);
                    if (!matchInfo.IsP2PServer) {
                        SendToNetwork("LOGOUT");
                        logoutTimer.Start();
                    }
                    resultTimer.Start();
                } else {
                    SendFinishToEngine();
                    UpdateSeriesInfo();
                }
            } else if (line.StartsWith("%KACHI")) {
                // In P2P play, the peer's entering-king declaration is verified with
                // IsWinByNyugyoku. A valid declaration ends the game as jishogi, and an invalid
                // one as an illegal move.
                if (matchInfo.IsP2P) {
                    bool isWinner = kyokumen.IsWinByNyugyoku();
                    SetGameEndInfo(isWinner ? EndReason.Jishogi : EndReason.IllegalMove);
                    AddNullMove(isWinner ? NullMoveType.JISHOGI : NullMoveType.ILLEGAL_MOVE);
                    commentRichTextBox.Text = isWinner ? 
                        Resources.EndCommentEnteringKing : Resources.EndCommentEnteringKingIllegal;
                    updateCommentButton_Click(null, null);
                    SaveKifuIfAuto();
                    AddGameResult();
                    if (matchInfo.MatchType == MatchType.HumanToNetwork) {
                        SetBoardMode(BoardMode.Normal);
                        if (!matchInfo.IsP2PServer) {
                            SendToNetwork("LOGOUT");
                            logoutTimer.Start();
                        }
                        resultTimer.Start();
                    } else {
                        SendFinishToEngine();
                        UpdateSeriesInfo();
                    }
                } else {
                    // 入玉判定可能な場合は持将棋と入玉結果を区別する。
                    matchInfo.EndReason = EndReason.Jishogi;
                }
            } else if (line.StartsWith("%JISHOGI")) {
                // 勝敗に関係なく持将棋終了
                SetGameEndInfo(EndReason.Jishogi, true);
                // %JISHOGI ends the game like the local adjudication path, with the same tesu - 1
                // comment.
                AddNullMove(NullMoveType.JISHOGI);
                commentRichTextBox.Text = string.Format(Resources.EndCommentAdjudicatedDraw, tesu - 1);
                updateCommentButton_Click(null, null);
                SaveKifuIfAuto();
                AddGameResult();
                if (matchInfo.MatchType == MatchType.HumanToNetwork) {
                    SetBoardMode(BoardMode.Normal);
                    if (!matchInfo.IsP2PServer) {
                        SendToNetwork("LOGOUT");
                        logoutTimer.Start();
                    }
                    resultTimer.Start();
                } else if (matchInfo.MatchType == MatchType.EngineToNetwork) {
                    SendFinishToEngine();
                    UpdateSeriesInfo();
                }
            } else if (line.StartsWith("%TIME_UP")) {
                // A time-up from the peer is recorded, and the game is closed the same way as the
                // other P2P endings.
                SetGameEndInfo(EndReason.Timeup);
                AddNullMove(NullMoveType.TIME_UP);
                SaveKifuIfAuto();
                AddGameResult();
                if (matchInfo.MatchType == MatchType.HumanToNetwork) {
                    SetBoardMode(BoardMode.Normal);
                    if (!matchInfo.IsP2PServer) {
                        SendToNetwork("LOGOUT");
                        logoutTimer.Start();
                    }
                    resultTimer.Start();
                } else if (matchInfo.MatchType == MatchType.EngineToNetwork) {
                    SendFinishToEngine();
                    UpdateSeriesInfo();
                }
            } else if (line.StartsWith("%+ILLEGAL_ACTION") || line.StartsWith("%-ILLEGAL_ACTION")) {
                // 反則
                if ((matchInfo.SentePlayerType == PlayerType.Network && kyokumen.Turn == Koma.GOTE) ||
                    (matchInfo.GotePlayerType == PlayerType.Network && kyokumen.Turn == Koma.SENTE)) {
                    // 自分が負け
                    if (matchInfo.MatchType == MatchType.HumanToNetwork && IsKomaMovingWithMouse()) {
                        // A piece that the human is still dragging is dropped first, so the board
                        // leaves its drag state before the game ends.
                        StopMovingKomaWithMouse();
                    }
                    SetGameEndInfo(EndReason.IllegalAction);
                    AddNullMove(NullMoveType.ILLEGAL_ACTION);
                } else {
                    // 自分が勝ち
                    SetGameEndInfo(EndReason.IllegalMove);
                    AddNullMove(NullMoveType.ILLEGAL_MOVE);
                }
                SaveKifuIfAuto();
                AddGameResult();
                if (matchInfo.MatchType == MatchType.HumanToNetwork) {
                    SetBoardMode(BoardMode.Normal);
                    if (!matchInfo.IsP2PServer) {
                        SendToNetwork("LOGOUT");
                        logoutTimer.Start();
                    }
                    resultTimer.Start();
                } else {
                    SendFinishToEngine();
                    UpdateSeriesInfo();
                }
            } else if (line.StartsWith("#RESIGN")) {
                // Server '#' reason lines such as this one only note the reason and add a null
                // move. The following #WIN/#LOSE/#DRAW line completes the result.
                matchInfo.EndReason = EndReason.Resign;
            } else if (line.StartsWith("#SENNICHITE") || line.StartsWith("#OUTE_SENNICHITE")) {
                // The repetition text is stored in ResultMessage here. For check-repetition,
                // #WIN/#LOSE later appends the winner text to it instead of replacing it.
                if (line.StartsWith("#SENNICHITE")) {
                    matchInfo.EndReason = EndReason.Sennichite;
                    matchInfo.ResultMessage = Resources.Sennichite;
                } else {
                    matchInfo.EndReason = EndReason.OuteSennichite;
                    matchInfo.ResultMessage = Resources.CheckRepeat;
                }
                AddNullMove(NullMoveType.SENNICHITE);
            } else if (line.StartsWith("#TIME_UP")) {
                matchInfo.EndReason = EndReason.Timeup;
                AddNullMove(NullMoveType.TIME_UP);
            } else if (line.StartsWith("#ILLEGAL_MOVE")) {
                // If %KACHI set EndReason to Jishogi earlier, this illegal-move result means the
                // declaration failed, so the failed entering-king comment is written.
                bool skipUpdate = matchInfo.EndReason == EndReason.Jishogi;
                matchInfo.EndReason = EndReason.IllegalMove;
                AddNullMove(NullMoveType.ILLEGAL_MOVE);
                if (skipUpdate) {
                    commentRichTextBox.Text = Resources.EndCommentEnteringKingIllegal;
                    updateCommentButton_Click(null, null);
                }
            } else if (line.StartsWith("#JISHOGI")) {
                matchInfo.EndReason = EndReason.Jishogi;
                AddNullMove(NullMoveType.JISHOGI);
            } else if (line.StartsWith("#ILLEGAL_ACTION")) {
                if (matchInfo.MatchType == MatchType.HumanToNetwork && IsKomaMovingWithMouse()) {
                    StopMovingKomaWithMouse();
                }
                matchInfo.EndReason = EndReason.IllegalAction;
                AddNullMove(NullMoveType.ILLEGAL_ACTION);
            } else if (line.StartsWith("#MAX_MOVES")) {
                // Do nothing.
            } else if (line.StartsWith("#WIN") || line.StartsWith("#LOSE") ||
                line.StartsWith("#DRAW") || line.StartsWith("#CENSORED")) {

                // The server's result line is taken as final: IsGameEnded is set directly, without
                // SetGameEndInfo, for #WIN/#LOSE/#DRAW.
                matchInfo.IsGameEnded = true;
                if (line.StartsWith("#WIN") || line.StartsWith("#LOSE")) {
                    if (line.StartsWith("#WIN")) {
                        // The winner is derived from the local side. #WIN while the network plays
                        // sente gives WinGote, and #LOSE in the same case gives WinSente.
                        matchInfo.EndStatus = matchInfo.SentePlayerType == PlayerType.Network ?
                            EndStatus.WinGote : EndStatus.WinSente;
                    } else {
                        matchInfo.EndStatus = matchInfo.SentePlayerType == PlayerType.Network ?
                            EndStatus.WinSente : EndStatus.WinGote;
                    }
                    // The win text is built from the first recorded position (kyokumenList[0])
                    // together with EndStatus.
                    string winString = KomaochiUtil.GetWinString(kyokumenList[0], matchInfo.EndStatus);
                    if (matchInfo.EndReason == EndReason.OuteSennichite) {
                        matchInfo.ResultMessage += winString;
                    } else {
                        matchInfo.ResultMessage = winString;
                    }
                    // Every win or loss adds a TORYO null move. The comment then depends on the
                    // earlier reason line: check-repetition or entering king.
                    AddNullMove(NullMoveType.TORYO);
                    if (matchInfo.EndReason == EndReason.OuteSennichite) {
                        SetCommentSennichite();
                    } else if (matchInfo.EndReason == EndReason.Jishogi) {
                        commentRichTextBox.Text = Resources.EndCommentEnteringKing;
                        updateCommentButton_Click(null, null);
                    }
                } else if (line.StartsWith("#DRAW")) {
                    matchInfo.EndStatus = EndStatus.Draw;
                    AddNullMove(NullMoveType.SENNICHITE);
                    SetCommentSennichite();
                } else {
                    // #CENSORED
                    SetGameEndInfo(EndReason.Jishogi, true);
                    AddNullMove(NullMoveType.JISHOGI);
                    commentRichTextBox.Text = string.Format(Resources.EndCommentAdjudicatedDraw, tesu - 1);
                    updateCommentButton_Click(null, null);
                }
                SaveKifuIfAuto();
                AddGameResult();
                // Outside Floodgate, the connection logs out after each game. On Floodgate, the
                // next game is requested at once, and the status, logout button, label and
                // keep-alive timer are restored to the waiting state.
                if (!matchInfo.IsFloodgate) {
                    SetBoardMode(BoardMode.Normal);
                    if (matchInfo.MatchType == MatchType.EngineToNetwork) {
                        SendFinishToEngine();
                    }
                    SendToNetwork("LOGOUT");
                    logoutTimer.Start();
                } else {
                    if (matchInfo.MatchType == MatchType.EngineToNetwork) {
                        SendFinishToEngine();
                    }
                    SendToNetwork(matchInfo.FloodgateGameCommand);
                    networkInfo.Status = NetworkStatus.LoginSuccess;
                    toolLogoutButton.Enabled = true;
                    modeLabel.Text = Resources.Waiting;
                    keepAliveTimer.Start();
                }
                // The resign and enter-king buttons are disabled for every human ending. The
                // result timer runs only for non-Floodgate games, because Floodgate goes straight
                // back to waiting.
                if (matchInfo.MatchType == MatchType.HumanToNetwork) {
                    toolResignButton.Enabled = false;
                    toolEnterKingButton.Enabled = false;
                    if (!matchInfo.IsFloodgate) {
                        resultTimer.Start();
                    }
                }
            } else if (line.StartsWith("LOGOUT")) {
                // An exact "LOGOUT" is the peer asking to disconnect. Only P2P answers it with
                // "LOGOUT:completed" and closes; the server side also resets for the next client.
                // On other connections it is ignored.
                if (line.Equals("LOGOUT")) {
                    // 通信切断前にメッセージを受信した場合
                    if (matchInfo.IsP2P) {
                        SendToNetwork("LOGOUT:completed");
                        CloseTCPIfOpen();
                        if (matchInfo.IsP2PServer) {
                            SetSeriesLabel(true);
                            SetBoardMode(BoardMode.Normal);
                        }
                    }
                } else if (line.StartsWith("LOGOUT:completed")) {
                    // Acknowledgement of our own LOGOUT. The board is returned to normal only if
                    // no game reached Playing, because finished games already reset it in their
                    // ending branches.
                    CloseTCPIfOpen();
                    SetSeriesLabel(true);
                    if (networkInfo.Status == NetworkStatus.LoginSuccess || networkInfo.Status == NetworkStatus.GameSummaryReceived) {
                        SetBoardMode(BoardMode.Normal);
                    }
                }
            } else if (line.StartsWith("WaitingIsCanceledBySelf")) {
                // This message quits the engine, closes the TCP link and returns the board to
                // normal mode without any protocol exchange.
                if (matchInfo.MatchType == MatchType.EngineToNetwork) {
                    SendToEngine(0, "quit");
                }
                CloseTCPIfOpen();
                SetBoardMode(BoardMode.Normal);
            }
        }
    }
}
