/*
 * Handles each text line received over the network connection during a shogi match, dispatching on
 * the line's prefix to drive the whole session. A session runs through a login reply, a BEGIN/END
 * Game_Summary block (names, side, time control, starting position), AGREE or REJECT, START,
 * moves, a % or # game-end line, and finally LOGOUT. Along the way the code updates shared state
 * held by the controller: matchInfo, networkInfo, kyokumen, moveList, processInfo and the various
 * timers. In engine matches it relays the game to the engine with USI commands such as usinewgame,
 * isready, ponderhit and stop. In peer-to-peer play this instance may act as the server, reading a
 * client's LOGIN line and sending the game summary itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

using AppKit;
using Foundation;
using CoreGraphics;

using ShogidokoroApple.Properties;

namespace ShogidokoroApple
{
    public partial class MainViewController : NSViewController, INSSplitViewDelegate
    {
        /// <summary>
        /// No code follows the long if/else chain, so a branch that returns early ends the same way
        /// as one that falls through to the end of the method.
        /// </summary>
        public void ReceiveFromNetwork(string line)
        {
            // A null or empty line is dropped before it reaches the debug log.
            if (string.IsNullOrEmpty(line))
            {
                return;
            }

            // Append to Log
            debugViewController.AppendLogText("<T:" + line);

            // A "LOGIN:" reply answers our own login request. Only the exact text
            // "LOGIN:incorrect" is a failure; any other "LOGIN:" reply falls through to the
            // success handling below.
            if (line.StartsWith("LOGIN:"))
            {
                if (line.Equals("LOGIN:incorrect"))
                {
                    if (matchInfo.MatchType == MatchType.EngineToNetwork)
                    {
                        SendQuitToEngine(0);
                    }

                    // When a peer-to-peer login is refused after the first game of a series, the
                    // series simply ends. The code logs out and lets logoutTimer_Tick run later,
                    // without closing the socket or showing an error alert.
                    if (matchInfo.IsP2P && matchInfo.CurrGameIndex > 1)
                    {
                        SetSeriesLabel(true);
                        SetBoardMode(BoardMode.Normal);

                        SendToNetwork("LOGOUT");

                        TimerUtil.Start(ref logoutTimer, false, 2d, logoutTimer_Tick);

                        return;
                    }

                    // A failed first login closes the connection, returns the board to normal mode
                    // and then shows the error alert.
                    CloseTCPIfOpen();

                    SetBoardMode(BoardMode.Normal);

                    AlertUtil.ShowStop(Resources.Error, Resources.LoginFailed);

					return;
                }

                networkInfo.Status = NetworkStatus.LoginSuccess;

                // A peer-to-peer client leaves the logout button as it was; only server matches
                // enable it here.
                if (!matchInfo.IsP2P)
                {
                    toolLogoutButton.Enabled = true;
                }
				return;
			}
			else if (line.StartsWith("LOGIN "))
			{
				// A "LOGIN " line (with a space) is a peer client's login request, and only the
				// peer-to-peer server acts on it. The client name is the text between the first
				// and the last space. For example, "LOGIN alice pw" gives p1=5 and p2=11, so the
				// name is Substring(6, 5) = "alice". With a single space, as in "LOGIN alice",
				// everything after the space is taken. A bare "LOGIN " leaves ClientName
				// unchanged.
				if (matchInfo.IsP2PServer)
				{
					int p1 = line.IndexOf(" ");
					int p2 = line.LastIndexOf(" ");

					if (p1 == p2)
					{
						if (line.Length > p1 + 1)
						{
							matchInfo.ClientName = line.Substring(p1 + 1);
						}
					}
					else
					{
						matchInfo.ClientName = line.Substring(p1 + 1, p2 - (p1 + 1));
					}
					// Each accepted login starts the next game of the series, and CurrGameIndex is
					// 1-based. Once it exceeds SeriesGames, the login is refused with
					// "LOGIN:incorrect".
					matchInfo.CurrGameIndex++;

					if (matchInfo.CurrGameIndex <= matchInfo.SeriesGames)
					{
						if (matchInfo.CurrGameIndex == 1)
						{
							InitSeriesInfoName();
						}
						else
						{
							ReadyNextP2PMatch();
						}
						SendToNetwork("LOGIN:" + matchInfo.ClientName + " OK");

						// Odd-numbered games, or any game when AlternateTurn is false, use
						// IsP2PFirstSente; even-numbered games swap it. For example, with
						// IsP2PFirstSente true and alternation on, the server is sente in game 1,
						// gote in game 2 and sente in game 3.
						bool isServerSente = (matchInfo.CurrGameIndex % 2 == 1 || !matchInfo.AlternateTurn) ? matchInfo.IsP2PFirstSente : !matchInfo.IsP2PFirstSente;

						SetP2PMatchInfo(isServerSente);
						SendP2PMatchInfo(isServerSente);

						// The server builds and sends the summary itself, so it moves straight to
						// GameSummaryReceived without receiving one.
						networkInfo.Status = NetworkStatus.GameSummaryReceived;
					}
					else
					{
						SendToNetwork("LOGIN:incorrect");
					}
					return;
				}
			}
			else if (line.StartsWith("##[LOGIN]"))
			{
				// "##[LOGIN]" is the Floodgate-style login reply. It immediately sends the game
				// request and starts the repeating 60-interval keep-alive timer.
				networkInfo.Status = NetworkStatus.LoginSuccess;

				toolLogoutButton.Enabled = true;

				SendToNetwork(matchInfo.FloodgateGameCommand);

				TimerUtil.Start(ref keepAliveTimer, true, 60d, keepAliveTimer_Tick);

				return;
			}
			else if (line.Equals("BEGIN Game_Summary"))
			{
				// On Floodgate, each new summary resets the board and state through
				// ReadyNextMatch(true) before the summary fields arrive.
				if (matchInfo.IsFloodgate)
				{
					ReadyNextMatch(true);
				}
			}
			else if (line.StartsWith("Protocol_Version:"))
			{
				// Currently, not used
			}
			else if (line.StartsWith("Protocol_Mode:"))
			{
				// Only "Server" and "Direct" are recognised. The stored mode is checked later at
				// END Game_Summary to decide between REJECT and AGREE.
				string val = line.Substring("Protocol_Mode:".Length);

				if (val.Equals("Server"))
				{
					networkInfo.Mode = ProtocolMode.Server;
					return;
				}
				else if (val.Equals("Direct"))
				{
					networkInfo.Mode = ProtocolMode.Direct;
					return;
				}
			}
			else if (line.StartsWith("Format:"))
			{
				// Currently, not used
			}
			else if (line.StartsWith("Declaration:"))
			{
				// Currently, not used
			}
			else if (line.StartsWith("Game_ID:"))
			{
				networkInfo.GameID = line.Substring("Game_ID:".Length);
			}
			else if (line.StartsWith("Name+:"))
			{
				string val = line.Substring("Name+:".Length);

				senteNameLabel.StringValue = val;

                ToolTipUtil.SetToolTipIfNeeded(senteNameLabel);

                // Because No_history_time_Change is invalid when Name+ line is sent,
                // we need to override SenteName as follows.
                if (matchInfo.SeriesGames > 1 && matchInfo.CurrGameIndex == 1)
				{
					// This fills the series record only during the first game of a multi-game
					// series.
					seriesInfo.SenteName = senteNameLabel.StringValue;
				}
			}
			else if (line.StartsWith("Name-:"))
			{
				string val = line.Substring("Name-:".Length);

				goteNameLabel.StringValue = val;

                ToolTipUtil.SetToolTipIfNeeded(goteNameLabel);

                // Because No_history_time_Change is invalid when Name+ line is sent,
                // we need to override GoteName as follows.
                if (matchInfo.SeriesGames > 1 && matchInfo.CurrGameIndex == 1)
				{
					seriesInfo.GoteName = goteNameLabel.StringValue;
				}
			}
			else if (line.StartsWith("Your_Turn:"))
			{
				// "+" means this client plays sente, and "-" means gote; the other side is always
				// marked as Network. In engine matches the engine's side and its displayed name
				// follow the assigned side.
				string val = line.Substring("Your_Turn:".Length);

				if (val.Equals("+"))
				{
					if (matchInfo.MatchType == MatchType.HumanToNetwork)
					{
						matchInfo.SentePlayerType = PlayerType.Human;
					}
					else if (matchInfo.MatchType == MatchType.EngineToNetwork)
					{
						// WhichSide still holds the engine's side from game 1 at this point, so
						// this test must run before the side is reassigned below. If game 2 keeps
						// the engine on BLACK, alternation is switched off.
						if (matchInfo.IsP2P && matchInfo.CurrGameIndex == 2 && processInfo[0].WhichSide == Constants.BLACK)
						{
							matchInfo.AlternateTurn = false;
						}
						matchInfo.SentePlayerType = PlayerType.Engine;

						processInfo[0].WhichSide = Constants.BLACK;
						infoViewControl[0].SetEngineName(matchInfo.HumanEngines[0].Engine.NameWithSuffix, Constants.BLACK);
					}

					matchInfo.GotePlayerType = PlayerType.Network;
				}
				else if (val.Equals("-"))
				{
					if (matchInfo.MatchType == MatchType.HumanToNetwork)
					{
						matchInfo.GotePlayerType = PlayerType.Human;
					}
					else if (matchInfo.MatchType == MatchType.EngineToNetwork)
					{
						// This mirrors the sente case: if game 2 keeps the engine on WHITE,
						// AlternateTurn is cleared before WhichSide is overwritten.
						if (matchInfo.IsP2P && matchInfo.CurrGameIndex == 2 && processInfo[0].WhichSide == Constants.WHITE)
						{
							matchInfo.AlternateTurn = false;
						}
						matchInfo.GotePlayerType = PlayerType.Engine;

						processInfo[0].WhichSide = Constants.WHITE;
						infoViewControl[0].SetEngineName(matchInfo.HumanEngines[0].Engine.NameWithSuffix, Constants.WHITE);
					}

					matchInfo.SentePlayerType = PlayerType.Network;
				}
			}
			else if (line.StartsWith("Rematch_On_Draw:"))
			{
				// Currently, not used
			}
			else if (line.StartsWith("To_Move:"))
			{
				// Currently, not used
			}
			else if (line.StartsWith("Max_Moves:"))
			{
				// Currently, not used
			}
			else if (line.Equals("BEGIN Time"))
			{
				// Currently, not used
			}
			else if (line.StartsWith("Time_Unit:"))
			{
				// Currently, not used
			}
			else if (line.StartsWith("Total_Time:"))
			{
				string val = line.Substring("Total_Time:".Length);
				int n;

				// Both sides receive the same total time. A value that does not parse falls
				// through and changes nothing.
				if (int.TryParse(val, out n))
				{
					matchInfo.SenteAvailableTime = n;
					matchInfo.GoteAvailableTime = n;
					return;
				}
			}
			else if (line.StartsWith("Byoyomi:"))
			{
				string val = line.Substring("Byoyomi:".Length);
				int n;

				if (int.TryParse(val, out n))
				{
					matchInfo.SenteByoyomiTime = n;
					matchInfo.GoteByoyomiTime = n;

					// A byoyomi of zero still stores zero but leaves AddTimeType unchanged. If
					// both Byoyomi and Increment are positive, whichever line arrives later
					// decides AddTimeType.
					if (n > 0)
					{
						matchInfo.AddTimeType = AddTimeType.Byoyomi;
						return;
					}
				}
			}
			else if (line.StartsWith("Least_Time_Per_Move:"))
			{
				string val = line.Substring("Least_Time_Per_Move:".Length);
				int n;

				if (int.TryParse(val, out n))
				{
					matchInfo.LeastTimePerMove = n;
					return;
				}
			}
			else if (line.StartsWith("Time_Roundup:"))
			{
				string val = line.Substring("Time_Roundup:".Length);

				// Values other than exactly "YES" or "NO" leave RoundUpTime as it was.
				if (val.Equals("YES"))
				{
					matchInfo.RoundUpTime = true;
					return;
				}
				else if (val.Equals("NO"))
				{
					matchInfo.RoundUpTime = false;
					return;
				}
			}
			else if (line.StartsWith("Delay:"))
			{
				string val = line.Substring("Delay:".Length);
				int n;

				// Because there is no pref item of Delay now, we do nothing.
				if (int.TryParse(val, out n))
				{
					return;
				}
			}
			else if (line.StartsWith("Increment:"))
			{
				string val = line.Substring("Increment:".Length);
				int n;

				// A positive increment sets AddTimeType to Increment, overriding an earlier
				// positive Byoyomi.
				if (int.TryParse(val, out n))
				{
					matchInfo.SenteIncrementTime = n;
					matchInfo.GoteIncrementTime = n;

					if (n > 0)
					{
						matchInfo.AddTimeType = AddTimeType.Increment;
						return;
					}
				}
			}
			else if (line.Equals("END Time"))
			{
				// Currently, not used
			}
			else if (line.Equals("BEGIN Position"))
			{
				// Currently, not used
			}
			else if (line.StartsWith("P"))
			{
				// "Protocol_Version:" and "Protocol_Mode:" also start with "P". They are matched
				// earlier in the chain, so this branch has to stay after them. "P+" and "P-" lines
				// carry pieces in hand for black and white. Every other "P" line is parsed as a
				// board row.
				if (line.StartsWith("P+"))
				{
					kyokumen.ParseMochigomaCSA(line, Constants.BLACK);
					return;
				}
				else if (line.StartsWith("P-"))
				{
					kyokumen.ParseMochigomaCSA(line, Constants.WHITE);
					return;
				}

				kyokumen.ParseDanCSA(line);
			}
			else if (line.Equals("END Position"))
			{
				// The views are refreshed only when the received position differs from a freshly
				// constructed Kyokumen, or when moves are already recorded. The flag is set before
				// ReloadData so that reloading the table does not change tesu.
				if (!kyokumen.Equals(new Kyokumen()) || moveList.Count > 0)
				{
					dontChangeTesuWhenReloaded = true;
					kifuTableView.ReloadData();
					kifuTableView.ScrollRowToVisible(tesu);

					boardView.DrawCurrentImage();
					SetTebanLabel();

					if (moveList.Count > 0)
					{
						positionCmdStr = "";
					}
				}
			}
			else if (line.Equals("END Game_Summary"))
			{
				// A mismatched mode is rejected: a peer-to-peer game expects Direct, and a server
				// game expects Server. A non-peer-to-peer game in Direct mode also logs out and
				// alerts the user, while a peer-to-peer game in Server mode only sends REJECT.
				networkInfo.Status = NetworkStatus.GameSummaryReceived;

				if ((matchInfo.IsP2P && networkInfo.Mode == ProtocolMode.Server) ||
					(!matchInfo.IsP2P && networkInfo.Mode == ProtocolMode.Direct))
				{
					SendToNetwork("REJECT");

					if (networkInfo.Mode == ProtocolMode.Direct)
					{
						if (matchInfo.MatchType == MatchType.EngineToNetwork)
						{
							SendQuitToEngine(0);
						}

						SetBoardMode(BoardMode.Normal);

						SendToNetwork("LOGOUT");

						TimerUtil.Start(ref logoutTimer, false, 2d, logoutTimer_Tick);

						AlertUtil.ShowStop(Resources.Stop, Resources.LogoutServer);
					}
				}
				else if (matchInfo.MatchType == MatchType.HumanToNetwork)
				{
					// A human player agrees at once. An engine player is first sent its options,
					// which happens once per session through sendSetOption, and then "isready".
					SendToNetwork("AGREE");
				}
				else if (matchInfo.MatchType == MatchType.EngineToNetwork)
				{
					if (sendSetOption)
					{
						sendSetOption = false;

						List<string> strList = processInfo[0].GetOptionStrList(true);

						foreach (string str in strList)
						{
							SendToEngine(0, str);
						}
					}

					SendToEngine(0, "isready");
				}
			}
			else if (line.StartsWith("AGREE"))
			{
				// Only the peer-to-peer server handles a client's AGREE. In a human match, the
				// board is flipped when the human plays gote and the board is unrotated, or plays
				// sente and the board is rotated. The game then starts by sending START and
				// starting the clock.
				if (matchInfo.IsP2PServer)
				{
					if (matchInfo.MatchType == MatchType.HumanToNetwork)
					{
						if ((matchInfo.GotePlayerType == PlayerType.Human && !boardView.IsBoardViewRotated()) ||
							(matchInfo.SentePlayerType == PlayerType.Human && boardView.IsBoardViewRotated()))
						{
							boardView.RotateBoardView();
						}

						networkInfo.Status = NetworkStatus.Playing;

						SetBoardMode(BoardMode.Match);

						ClearNameAndTimeInfo(false);

						SendToNetwork("START");

						StartByoTimer();

						matchInfo.StartTime = DateTime.Now;
					}
					else if (matchInfo.MatchType == MatchType.EngineToNetwork)
					{
						if (sendSetOption)
						{
							sendSetOption = false;

							List<string> strList = processInfo[0].GetOptionStrList(true);

							foreach (string str in strList)
							{
								SendToEngine(0, str);
							}
						}

						SendToEngine(0, "isready");
					}
				}
			}
			else if (line.StartsWith("REJECT"))
			{
				// For a Floodgate session whose preference says not to log out when rejected, the
				// client stays logged in and requests another game. Otherwise the engine is quit,
				// and a non-server client logs out and shows an alert.
				if (!IsNetworkValid())
				{
					return;
				}

				networkInfo.Status = NetworkStatus.LoginSuccess;

				if (matchInfo.IsFloodgate && !serverMatchFloodgatePref.FloodgateLogoutWhenRejected)
				{
					TimerUtil.Start(ref keepAliveTimer, true, 60d, keepAliveTimer_Tick);

					SendToNetwork(matchInfo.FloodgateGameCommand);
				}
				else
				{
					if (matchInfo.MatchType == MatchType.EngineToNetwork)
					{
						SendQuitToEngine(0);
					}

					if (!matchInfo.IsP2PServer)
					{
						SetBoardMode(BoardMode.Normal);

						SendToNetwork("LOGOUT");

						TimerUtil.Start(ref logoutTimer, false, 2d, logoutTimer_Tick);

						if (matchInfo.IsFloodgate)
						{
							TimerUtil.Stop(ref keepAliveTimer);
						}

						AlertUtil.ShowStop(Resources.Stop, Resources.LogoutServer);
					}
				}
			}
			else if (line.StartsWith("START"))
			{
				// START begins play on either side of the connection. It sets match mode and
				// clears names and times, then sets up side-specific handling before the clock
				// starts.
				networkInfo.Status = NetworkStatus.Playing;

				SetBoardMode(BoardMode.Match);

				SetSeriesLabel(false);

				ClearNameAndTimeInfo(false);

				if (matchInfo.MatchType == MatchType.HumanToNetwork)
				{
					if ((matchInfo.GotePlayerType == PlayerType.Human && !boardView.IsBoardViewRotated()) ||
						(matchInfo.SentePlayerType == PlayerType.Human && boardView.IsBoardViewRotated()))
					{
						boardView.RotateBoardView();
					}

					// Floodgateの場合は、普通に対局開始音? が流れるようにする。
					if (!matchInfo.IsP2P)
					{
                        // isJapanese picks which voice file list is used.
                        string[] voiceTempPath = isJapanese ? jVoiceTempPath : eVoiceTempPath;

                        // The last element indicates "Sudden start match"
                        if (File.Exists(voiceTempPath[voiceTempPath.Length - 1]))
						{
                            new NSSound(voiceTempPath[voiceTempPath.Length - 1], false).Play();
						}
					}
				}
				else if (matchInfo.MatchType == MatchType.EngineToNetwork)
				{
					processInfo[0].Status = EngineStatus.Playing;

					SendToEngine(0, "usinewgame");

					// The engine gets "usinewgame" and is asked to move at once only when its side
					// is the side to move.
					if (processInfo[0].WhichSide == kyokumen.Turn)
					{
						AddMoveToPositionCmdStr();

						SendPositionAndGo(0, "");
					}
				}

				if (matchInfo.IsFloodgate)
				{
					TimerUtil.Start(ref keepAliveTimer, true, 60d, keepAliveTimer_Tick);
				}

				StartByoTimer();

				matchInfo.StartTime = DateTime.Now;
			}
			else if (line.Equals("+") || line.Equals("-"))
			{
				// A lone "+" or "-" ends the position block by naming the side to move. The turn
				// is set before the comparison below, so it is part of the position being
				// compared.
				if (line.Equals("-"))
				{
					kyokumen.Turn = Constants.WHITE;
				}

				// A position that differs from a default Kyokumen is treated as a non-standard
				// start. The board, graph and legal-move list are rebuilt, and the handicap type
				// is set to Unknown.
				if (!kyokumen.Equals(new Kyokumen()))
				{
					kyokumen.Init();
					InitializeBoard();

					graphView.Init(kyokumen.Turn);

					possibleMoves = kyokumen.MakeLegalMoves(possibleMoveArray);

					matchInfo.Teaiwari = Teaiwari.Unknown;
				}
			}
			else if (line.StartsWith("+") || line.StartsWith("-"))
			{
				// CSAMoveStringToTe parses the move line and also fills soa, which is then passed
				// on to AddMove.
				int soa = 0;
				Te cmove = KifuUtil.CSAMoveStringToTe(line, kyokumen, ref soa);

				// A move that is illegal in the current position is ignored, and so is any move
				// after a null move has been recorded.
				if (!MoveUtil.IsMoveValid(cmove, possibleMoveArray, possibleMoves))
				{
					return;
				}

				if (MoveUtil.IsNullMoveLast(moveList))
				{
					return;
				}

				// While the status is still LoginSuccess, a move is only recorded and scored. No
				// turn label, end-of-game check, clock reset or engine command follows.
				if (networkInfo.Status == NetworkStatus.LoginSuccess)
				{
					AddMove(cmove, soa, false);

					if (matchInfo.MatchType == MatchType.EngineToNetwork)
					{
						graphView.AddScore(0, cmove);
					}

					possibleMoves = kyokumen.MakeLegalMoves(possibleMoveArray);

					return;
				}

				// isNetwork is true when the move's sign matches the side played by the network
				// opponent.
				bool isNetwork =
					(line.StartsWith("+") && matchInfo.SentePlayerType == PlayerType.Network) ||
					(line.StartsWith("-") && matchInfo.GotePlayerType == PlayerType.Network);

				// A peer-to-peer move is added without soa and scored whichever side made it. A
				// server match adds soa, scores only the opponent's moves, refreshes the Floodgate
				// keep-alive on opponent moves, and attaches score and PV comments to the engine's
				// own moves.
				if (matchInfo.IsP2P)
				{
					AddMove(cmove);
					AddScoreIfEngine(-1, cmove);
				}
				else
				{
					AddMove(cmove, soa);

					if (isNetwork)
					{
						AddScoreIfEngine(-1, cmove);

						if (matchInfo.IsFloodgate)
						{
							TimerUtil.Start(ref keepAliveTimer, true, 60d, keepAliveTimer_Tick);
						}
					}
					else
					{
						if (matchInfo.MatchType == MatchType.EngineToNetwork)
						{
							AddScoreAndPvAsCommentIfNeeded(0);
						}
					}
				}

				SetTebanLabel();

				if (matchInfo.IsP2P)
				{
					CheckSennichite();
				}

				possibleMoves = kyokumen.MakeLegalMoves(possibleMoveArray);

				// With no legal replies left in a human match, the side to move is mated. If the
				// network side delivered the mate, this client resigns automatically. In
				// peer-to-peer play the game is also ended locally as a resignation.
				if (possibleMoves == 0 && matchInfo.MatchType == MatchType.HumanToNetwork)
				{
					if (isNetwork)
					{
						SendToNetwork("%TORYO");
					}

					if (matchInfo.IsP2P)
					{
						SetGameEndInfo(EndReason.Resign);
					}
				}

				// An adjudicated draw is declared once tesu reaches DrawMoves, unless the game
				// already ended.
				if (!matchInfo.IsGameEnded && matchOptionPref.AdjudicateDraw && tesu >= matchOptionPref.DrawMoves)
				{
					SetGameEndInfo(EndReason.Jishogi);
				}

				// Network(p2p)対局の場合も、時間切れを負けにする。
				// Do not set timeout loss when byoyomi + inc, as Floodgate engines may spend more fixed time after timeup.
				if (!matchInfo.IsGameEnded && matchOptionPref.LoseTimeout && matchInfo.AddTimeType == AddTimeType.None)
				{
					// The mover's remaining time is available minus spent. For example, 600
					// available and 605 spent gives -5, so the game ends on time.
					int time = kyokumen.IsTurnSente ?
						matchInfo.SenteAvailableTime - timeInfo.SenteSpentTime :
						matchInfo.GoteAvailableTime - timeInfo.GoteSpentTime;

					if (time <= 0)
					{
						SetGameEndInfo(EndReason.Timeup);
					}
				}

				if (!matchInfo.IsGameEnded)
				{
					ResetByoyomiZeroIfNeeded();
					EnableMatchControls();
				}

				// A peer-to-peer game that ended on this move is announced to the peer. Sennichite
				// sends %SENNICHITE, an adjudicated draw sends %JISHOGI and a timeout sends
				// %TIME_UP. A resignation only adds the TORYO null move here.
				if (matchInfo.IsP2P && matchInfo.IsGameEnded)
				{
					boardView.UpdateCurrentImage(cmove);
					boardView.NeedsDisplay = true;

					if (matchInfo.EndReason != EndReason.Jishogi && matchInfo.EndReason != EndReason.Timeup)
					{
						bool isSennichite = matchInfo.EndReason == EndReason.Sennichite || matchInfo.EndReason == EndReason.OuteSennichite;

						AddNullMove(isSennichite ? NullMoveType.SENNICHITE : NullMoveType.TORYO);

						if (isSennichite)
						{
							SetCommentSennichite();
							SendToNetwork("%SENNICHITE");
						}
					}
					else if (matchInfo.EndReason == EndReason.Jishogi)
					{
						AddNullMove(NullMoveType.JISHOGI);

						SetCommentText(string.Format(Resources.EndCommentAdjudicatedDraw, (tesu - 1)));
						updateCommentButton_Click(null);

						SendToNetwork("%JISHOGI");
					}
					else	// Timeup
					{
						AddNullMove(NullMoveType.TIME_UP);

						SetCommentText(Resources.EndCommentTimeout);
						updateCommentButton_Click(null);

						SendToNetwork("%TIME_UP");
					}

					// Once the end is announced, the game record is saved if auto-save is set, the
					// result is added, and each match type winds down its session.
					SaveKifuIfAuto();

					AddGameResult();

					if (matchInfo.MatchType == MatchType.HumanToNetwork)
					{
						SetBoardMode(BoardMode.Normal);

						if (!matchInfo.IsP2PServer)
						{
							SendToNetwork("LOGOUT");

							TimerUtil.Start(ref logoutTimer, false, 2d, logoutTimer_Tick);
						}

						TimerUtil.Start(ref resultTimer, false, 0.1, resultTimer_Tick);
					}
					else if (matchInfo.MatchType == MatchType.EngineToNetwork)
					{
						SendFinishToEngine();

						UpdateSeriesInfo();
					}
				}
				else if (matchInfo.MatchType == MatchType.EngineToNetwork)
				{
					// On the opponent's move, a pondering engine gets "ponderhit" if its predicted
					// move matches the SFEN of the actual move. Otherwise it gets "stop", with
					// IgnoreNextBestmove set so the bestmove answering that stop is discarded. An
					// engine that was not pondering is simply told to search the new position.
					if (isNetwork)
					{
						// Human is the opponent of the engine
						if (!processInfo[0].PonderStr.Equals(""))
						{
							string str = KifuUtil.MoveToSFENString(cmove);

							if (processInfo[0].PonderStr.Equals(str))
							{
								infoViewControl[0].ClearPonderInfo();

								SendToEngine(0, "ponderhit");
							}
							else
							{
								processInfo[0].IgnoreNextBestmove = true;

								SendToEngine(0, "stop");
							}

							processInfo[0].PonderStr = "";
						}
						else
						{
							infoViewControl[0].ClearCurrentInfoAndList(true);

							SendPositionAndGo(0, "");
						}
					}
					else
					{
						// After the engine's own move, pondering starts on its predicted reply
						// only when IsPonderValid holds; otherwise the stored ponder move is
						// cleared.
						if (processInfo[0].Ponder && !processInfo[0].PonderStr.Equals(""))
						{
							if (processInfo[0].IsPonderValid)
							{
								infoViewControl[0].ClearCurrentInfoAndList(false);

								SendPositionAndGo(0, processInfo[0].PonderStr);
							}
							else
							{
								processInfo[0].PonderStr = "";
							}
						}
					}
				}

				// The board image is updated here only when no null move has just been recorded.
				// The game-end path above has already drawn the final move.
				if (!MoveUtil.IsNullMoveLast(moveList))
				{
					boardView.UpdateCurrentImage(cmove);
					boardView.NeedsDisplay = true;
				}

				// Play sound of Komaoto
				if (matchInfo.MatchType == MatchType.HumanToNetwork && viewPref.PlayKomaoto)
				{
					PlayKomaoto();
				}
			}
			else if (line.StartsWith("%TORYO"))
			{
				// In peer-to-peer play, %TORYO means the peer resigned, and the game is closed out
				// here. On a server, the bare "%TORYO" is ignored and only a longer %TORYO line is
				// parsed. That parse exists just to obtain a nonzero soa for the TORYO null move.
				if (matchInfo.IsP2P)
				{
					SetGameEndInfo(EndReason.Resign);
					AddNullMove(NullMoveType.TORYO);
					SaveKifuIfAuto();
					AddGameResult();

					if (matchInfo.MatchType == MatchType.HumanToNetwork)
					{
						SetBoardMode(BoardMode.Normal);

						if (!matchInfo.IsP2PServer)
						{
							SendToNetwork("LOGOUT");

							TimerUtil.Start(ref logoutTimer, false, 2d, logoutTimer_Tick);
						}

						TimerUtil.Start(ref resultTimer, false, 0.1, resultTimer_Tick);
						return;
					}
					else if (matchInfo.MatchType == MatchType.EngineToNetwork)
					{
						SendFinishToEngine();

						UpdateSeriesInfo();
						return;
					}
				}
				else if (!line.Equals("%TORYO"))
				{
					int soa = 0;
					KifuUtil.CSAMoveStringToTe(line, kyokumen.Turn, ref soa);

					if (soa != 0)
					{
						AddNullMove(NullMoveType.TORYO, soa);
					}
				}
			}
			else if (line.StartsWith("%CHUDAN") || line.StartsWith("#CHUDAN"))
			{
				// A running seriesTimer means the interruption arrived between series games, so
				// the timer is stopped and no game is recorded. Otherwise an unfinished game is
				// recorded as interrupted.
				if (TimerUtil.IsValid(seriesTimer))
				{
					TimerUtil.Stop(ref seriesTimer);
				}
				else if (!matchInfo.IsGameEnded)
				{
					SetGameEndInfo(EndReason.Interrupt);
					AddNullMove(NullMoveType.CHUDAN);
					SaveKifuIfAuto();
					AddGameResult();
				}

				SetSeriesLabel(true);
				SetBoardMode(BoardMode.Normal);

				if (matchInfo.MatchType == MatchType.HumanToNetwork)
				{
					TimerUtil.Start(ref resultTimer, false, 0.1, resultTimer_Tick);
				}
				else if (matchInfo.MatchType == MatchType.EngineToNetwork)
				{
					SendQuitToEngine(0);

					TimerUtil.Start(ref quitTimer, false, 1d, quitTimer_Tick);
				}

				// Every side except the peer-to-peer server sends LOGOUT.
				if ((matchInfo.IsP2P && !matchInfo.IsP2PServer) || !matchInfo.IsP2P)
				{
					SendToNetwork("LOGOUT");

					TimerUtil.Start(ref logoutTimer, false, 2d, logoutTimer_Tick);
				}
			}
			else if (line.StartsWith("%SENNICHITE"))
			{
				// Sennichite is recorded and commented, the game is saved and the session wound
				// down. Human and engine matches each finish their own way.
				AddNullMove(NullMoveType.SENNICHITE);
				SetCommentSennichite();
				SaveKifuIfAuto();
				AddGameResult();

				if (matchInfo.MatchType == MatchType.HumanToNetwork)
				{
					SetBoardMode(BoardMode.Normal);

					if (!matchInfo.IsP2PServer)
					{
						SendToNetwork("LOGOUT");

						TimerUtil.Start(ref logoutTimer, false, 2d, logoutTimer_Tick);
					}

					TimerUtil.Start(ref resultTimer, false, 0.1, resultTimer_Tick);
				}
				else
				{
					SendFinishToEngine();

					UpdateSeriesInfo();
				}
			}
			else if (line.StartsWith("%KACHI"))
			{
				// In peer-to-peer play the peer's entering-king declaration is checked against
				// kyokumenList[0]. A valid declaration is recorded as IllegalMove and an invalid
				// one as IllegalAction, each with a matching null move and comment. On a server
				// the reason is only remembered, so the later #ILLEGAL_MOVE or #WIN line can add
				// the entering-king comment.
				if (matchInfo.IsP2P)
				{
					bool valid = kyokumen.IsWinByNyugyoku(kyokumenList[0]);

					SetGameEndInfo(valid ? EndReason.IllegalMove : EndReason.IllegalAction);
					AddNullMove(valid ? NullMoveType.ILLEGAL_MOVE : NullMoveType.ILLEGAL_ACTION);

					SetCommentText(valid ? Resources.EndCommentEnteringKing : Resources.EndCommentEnteringKingIllegal);
					updateCommentButton_Click(null);

					SaveKifuIfAuto();
					AddGameResult();

					if (matchInfo.MatchType == MatchType.HumanToNetwork)
					{
						SetBoardMode(BoardMode.Normal);

						if (!matchInfo.IsP2PServer)
						{
							SendToNetwork("LOGOUT");

							TimerUtil.Start(ref logoutTimer, false, 2d, logoutTimer_Tick);
						}

						TimerUtil.Start(ref resultTimer, false, 0.1, resultTimer_Tick);
					}
					else
					{
						SendFinishToEngine();

						UpdateSeriesInfo();
					}
				}
				else
				{
					matchInfo.EndReason = EndReason.EnteringKing;
				}
			}
			else if (line.StartsWith("%JISHOGI"))
			{
				// A %JISHOGI line ends the game as an adjudicated draw, with a comment built from
				// tesu - 1.
				SetGameEndInfo(EndReason.Jishogi);
				AddNullMove(NullMoveType.JISHOGI);

				SetCommentText(string.Format(Resources.EndCommentAdjudicatedDraw, (tesu - 1)));
				updateCommentButton_Click(null);

				SaveKifuIfAuto();
				AddGameResult();

				if (matchInfo.MatchType == MatchType.HumanToNetwork)
				{
					SetBoardMode(BoardMode.Normal);

					if (!matchInfo.IsP2PServer)
					{
						SendToNetwork("LOGOUT");

						TimerUtil.Start(ref logoutTimer, false, 2d, logoutTimer_Tick);
					}

					TimerUtil.Start(ref resultTimer, false, 0.1, resultTimer_Tick);
				}
				else if (matchInfo.MatchType == MatchType.EngineToNetwork)
				{
					SendFinishToEngine();

					UpdateSeriesInfo();
				}
			}
			else if (line.StartsWith("%TIME_UP"))
			{
				// A %TIME_UP line ends the game on time; it is recorded, saved and wound down like
				// the other end lines.
				SetGameEndInfo(EndReason.Timeup);
				AddNullMove(NullMoveType.TIME_UP);
				SaveKifuIfAuto();
				AddGameResult();

				if (matchInfo.MatchType == MatchType.HumanToNetwork)
				{
					SetBoardMode(BoardMode.Normal);

					if (!matchInfo.IsP2PServer)
					{
						SendToNetwork("LOGOUT");

						TimerUtil.Start(ref logoutTimer, false, 2d, logoutTimer_Tick);
					}

					TimerUtil.Start(ref resultTimer, false, 0.1, resultTimer_Tick);
				}
				else if (matchInfo.MatchType == MatchType.EngineToNetwork)
				{
					SendFinishToEngine();

					UpdateSeriesInfo();
				}
			}
			else if (line.StartsWith("%+ILLEGAL_ACTION") || line.StartsWith("%-ILLEGAL_ACTION"))
			{
				// When sente is Network with WHITE to move, or gote is Network with BLACK to move,
				// the game ends as IllegalAction and any piece being dragged with the mouse is
				// dropped. Every other case ends as IllegalMove.
				if ((matchInfo.SentePlayerType == PlayerType.Network && kyokumen.Turn == Constants.WHITE) ||
					(matchInfo.GotePlayerType == PlayerType.Network && kyokumen.Turn == Constants.BLACK))
				{
					if (matchInfo.MatchType == MatchType.HumanToNetwork && IsKomaMovingWithMouse())
					{
						boardView.StopMovingKomaWithMouse();
					}

					SetGameEndInfo(EndReason.IllegalAction);
					AddNullMove(NullMoveType.ILLEGAL_ACTION);
				}
				else
				{
					SetGameEndInfo(EndReason.IllegalMove);
					AddNullMove(NullMoveType.ILLEGAL_MOVE);
				}

				SaveKifuIfAuto();
				AddGameResult();

				if (matchInfo.MatchType == MatchType.HumanToNetwork)
				{
					SetBoardMode(BoardMode.Normal);

					if (!matchInfo.IsP2PServer)
					{
						SendToNetwork("LOGOUT");

						TimerUtil.Start(ref logoutTimer, false, 2d, logoutTimer_Tick);
					}

					TimerUtil.Start(ref resultTimer, false, 0.1, resultTimer_Tick);
				}
				else
				{
					SendFinishToEngine();

					UpdateSeriesInfo();
				}
			}
			else if (line.StartsWith("#RESIGN"))
			{
				// On a server the # reason lines only record EndReason and a null move. The final
				// #WIN, #LOSE, #DRAW or #CENSORED line that follows is what finishes the game.
				matchInfo.EndReason = EndReason.Resign;
				return;
			}
			else if (line.StartsWith("#SENNICHITE") || line.StartsWith("#OUTE_SENNICHITE"))
			{
				if (line.StartsWith("#SENNICHITE"))
				{
					matchInfo.EndReason = EndReason.Sennichite;
					matchInfo.ResultMessage = Resources.Sennichite;
				}
				else if (line.StartsWith("#OUTE_SENNICHITE"))
				{
					matchInfo.EndReason = EndReason.OuteSennichite;
					matchInfo.ResultMessage = Resources.CheckRepeat;
				}

				AddNullMove(NullMoveType.SENNICHITE);
			}
			else if (line.StartsWith("#TIME_UP"))
			{
				matchInfo.EndReason = EndReason.Timeup;
				AddNullMove(NullMoveType.TIME_UP);
			}
			else if (line.StartsWith("#ILLEGAL_MOVE"))
			{
				// The reason is read before it is overwritten, so an earlier %KACHI can be
				// reported as an illegal entering-king declaration.
				bool entering = matchInfo.EndReason == EndReason.EnteringKing;

				matchInfo.EndReason = EndReason.IllegalMove;
				AddNullMove(NullMoveType.ILLEGAL_MOVE);

				if (entering)
				{
					SetCommentText(Resources.EndCommentEnteringKingIllegal);
					updateCommentButton_Click(null);
				}
			}
			else if (line.StartsWith("#JISHOGI"))
			{
				matchInfo.EndReason = EndReason.EnteringKing;
				AddNullMove(NullMoveType.KACHI);
			}
			else if (line.StartsWith("#ILLEGAL_ACTION"))
			{
				if (matchInfo.MatchType == MatchType.HumanToNetwork && IsKomaMovingWithMouse())
				{
					boardView.StopMovingKomaWithMouse();
				}

				matchInfo.EndReason = EndReason.IllegalAction;
				AddNullMove(NullMoveType.ILLEGAL_ACTION);
			}
			else if (line.StartsWith("#MAX_MOVES"))
			{
				// Currently, not used
			}
			else if (line.StartsWith("#WIN") || line.StartsWith("#LOSE") || line.StartsWith("#DRAW") || line.StartsWith("#CENSORED"))
			{
				// #WIN with the network playing sente gives EndStatus.Win, and with the network
				// playing gote gives EndStatus.Lose. #LOSE gives the reverse.
				matchInfo.IsGameEnded = true;

				if (line.StartsWith("#WIN") || line.StartsWith("#LOSE"))
				{
					if (line.StartsWith("#WIN"))
					{
						matchInfo.EndStatus = (matchInfo.SentePlayerType == PlayerType.Network) ? EndStatus.Win : EndStatus.Lose;
					}
					else
					{
						matchInfo.EndStatus = (matchInfo.SentePlayerType == PlayerType.Network) ? EndStatus.Lose : EndStatus.Win;
					}

					string winStr = KomaochiUtil.GetWinString(kyokumenList[0], matchInfo.EndStatus);

					// After #OUTE_SENNICHITE, ResultMessage already holds the check-repetition
					// text, so the win string is appended instead of replacing it.
					if (matchInfo.EndReason == EndReason.OuteSennichite)
					{
						matchInfo.ResultMessage += winStr;
					}
					else
					{
						matchInfo.ResultMessage = winStr;
					}

					AddNullMove(NullMoveType.TORYO);

					if (matchInfo.EndReason == EndReason.OuteSennichite)
					{
						SetCommentSennichite();
					}
					else if (matchInfo.EndReason == EndReason.EnteringKing)
					{
						SetCommentText(Resources.EndCommentEnteringKing);
						updateCommentButton_Click(null);
					}
				}
				else if (line.StartsWith("#DRAW"))
				{
					matchInfo.EndStatus = EndStatus.Draw;
					AddNullMove(NullMoveType.SENNICHITE);
					SetCommentSennichite();
				}
				else
				{
					// #CENSORED is handled as an adjudicated draw.
					SetGameEndInfo(EndReason.Jishogi);
					AddNullMove(NullMoveType.JISHOGI);

					SetCommentText(string.Format(Resources.EndCommentAdjudicatedDraw, (tesu - 1)));
					updateCommentButton_Click(null);
				}

				SaveKifuIfAuto();
				AddGameResult();

				// Outside Floodgate the session logs out after each game. On Floodgate it stays
				// logged in, requests the next game, shows the waiting label and restarts the
				// keep-alive timer.
				if (!matchInfo.IsFloodgate)
				{
					SetBoardMode(BoardMode.Normal);

					if (matchInfo.MatchType == MatchType.EngineToNetwork)
					{
						SendFinishToEngine();
					}

					SendToNetwork("LOGOUT");

					TimerUtil.Start(ref logoutTimer, false, 2d, logoutTimer_Tick);
				}
				else
				{
					if (matchInfo.MatchType == MatchType.EngineToNetwork)
					{
						SendFinishToEngine();
					}

					SendToNetwork(matchInfo.FloodgateGameCommand);
					networkInfo.Status = NetworkStatus.LoginSuccess;

					toolLogoutButton.Enabled = true;
					modeLabel.StringValue = Resources.Waiting;

					TimerUtil.Start(ref keepAliveTimer, true, 60d, keepAliveTimer_Tick);
				}

				if (matchInfo.MatchType == MatchType.HumanToNetwork)
				{
					toolResignButton.Enabled = false;
					toolEnterKingButton.Enabled = false;

					if (!matchInfo.IsFloodgate)
					{
						TimerUtil.Start(ref resultTimer, false, 0.1, resultTimer_Tick);
					}
				}
			}
			else if (line.StartsWith("LOGOUT"))
			{
				// A bare LOGOUT is the peer asking to leave. In peer-to-peer play this side
				// confirms, closes the socket, and the server also resets its series label and
				// board.
				if (line.Equals("LOGOUT"))
				{
					if (matchInfo.IsP2P)
					{
						SendToNetwork("LOGOUT:completed");

						CloseTCPIfOpen();

						if (matchInfo.IsP2PServer)
						{
							SetSeriesLabel(true);
							SetBoardMode(BoardMode.Normal);
						}
					}
				}
				else if (line.StartsWith("LOGOUT:completed"))
				{
					// "LOGOUT:completed" confirms our own logout. In a server match the board
					// returns to normal only when the status shows no game was being played.
					CloseTCPIfOpen();

					SetSeriesLabel(true);

					if (IsServerMatch())
					{
						if (networkInfo.Status == NetworkStatus.LoginSuccess || networkInfo.Status == NetworkStatus.GameSummaryReceived)
						{
							SetBoardMode(BoardMode.Normal);
						}
					}
				}
			}
		}
	}
}
