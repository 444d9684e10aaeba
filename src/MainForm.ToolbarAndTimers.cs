/*
 * Drives the main form's toolbar commands and its timers. Most toolbar handlers return at once
 * while a piece is being dragged with the mouse, then branch on boardMode and, in matches, on
 * matchInfo.MatchType. Shutting down an engine or network peer takes two steps: quit or LOGOUT is
 * sent now, and quitTimer or logoutTimer later kills the leftover process or closes the TCP
 * connection, which is why the start handlers refuse to run while either timer is enabled.
 * byoTimer counts ticks of the current turn in timeInfo.ByoCount and rebuilds the clocks from it,
 * ending the game on timeout; the other one-shot timers defer follow-up work out of the current
 * handler.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Media;
using System.Net.Sockets;
using System.Windows.Forms;

namespace Shogidokoro
{
	public partial class MainForm : Form
	{
		/// <summary>
		/// Undo in a match drops one position for human vs human and two for human vs engine, so a
		/// whole move pair is taken back; that is why the engine case needs tesu &gt; 1. The clocks
		/// are then rebuilt for the restored position. In MakeGame or Analyze mode it either moves
		/// the kifu selection back or trims the current line, depending on branching.
		/// </summary>
		private void toolUndoButton_Click(object sender, EventArgs e)
		{
			// マウスでドラッグ操作中の時は戻しません（操作が競合して不具合の原因になるためです）
			if(IsKomaMovingWithMouse())
			{
				return;
			}

			if(boardMode == BoardMode.Match)
			{
				if((matchInfo.MatchType == MatchType.HumanToHuman && tesu > 0) ||
					(matchInfo.MatchType == MatchType.HumanToEngine && tesu > 1))
				{
					isSelectedIndexChangeable = true;
					int kyokumenCount = (matchInfo.MatchType == MatchType.HumanToHuman) ? 1 : 2;
					RemoveRangeKyokumen((kyokumenList.Count - kyokumenCount), true, true);
					possibleMoves = kyokumen.MakeLegalMoves(possibleMoveArray);

					if(matchInfo.MatchType == MatchType.HumanToEngine)
					{
						positionCmdStr = "";
						graphControl.UndoScore();
						if(!processInfo[0].PonderStr.Equals(""))
						{
							isPonderCanceledByUndo = true;
						}
						infoViewControl[0].ClearCurrentInfoAndList(true);
					}
					// Clocks restart from now; remaining main time is AvailableTime minus spent
					// time, which goes negative once a side is in byoyomi.
					timeInfo.PrevTime = DateTime.Now;
					int senteTime = matchInfo.AvailableTime - timeInfo.SenteSpentTime;
					int goteTime = matchInfo.AvailableTime - timeInfo.GoteSpentTime;
					// With an increment, each side gets back the increments earned for the moves
					// already played, as TimeUtil derives them from the move count and who moved
					// first.
					if(matchInfo.IncrementTime > 0)
					{
						TimeUtil.GetIncrementedTime(moveList.Count, kyokumenList[0].IsTurnSente, matchInfo.IncrementTime, out int senteIncr, out int goteIncr);
						senteTime += senteIncr;
						goteTime += goteIncr;
						senteByoyomiLabel.Text = "0/" + matchInfo.IncrementTime;
						goteByoyomiLabel.Text = "0/" + matchInfo.IncrementTime;
					}
					// With byoyomi the main-time display is clamped at zero, and the waiting
					// side's label shows how many byoyomi seconds its last move used.
					if(matchInfo.ByoyomiTime > 0)
					{
						senteTime = Math.Max(senteTime, 0);
						goteTime = Math.Max(goteTime, 0);

						if(kyokumen.IsTurnSente)
						{
							senteByoyomiLabel.Text = "0/" + matchInfo.ByoyomiTime;
							int senteByo = 0;
							// The opponent was in byoyomi only if its total spent time exceeds
							// AvailableTime; its last move time counts, minus any part that fell
							// in main time. Example: AvailableTime 600, GoteSpentTime 620, last
							// move 50: 620 - 50 = 570 < 600, so 20 is used and, with a 30-second
							// byoyomi, the label reads 20/30.
							if(timeList.Count > 0 && timeInfo.GoteSpentTime > matchInfo.AvailableTime)
							{
								senteByo = timeList[timeList.Count - 1]; // 当然、前の相手の手で読みに入ったか否かが逆転するので注意
								if(timeInfo.GoteSpentTime - senteByo < matchInfo.AvailableTime)
								{
									senteByo = timeInfo.GoteSpentTime - matchInfo.AvailableTime;
								}
							}
							goteByoyomiLabel.Text = senteByo + "/" + matchInfo.ByoyomiTime;
						}
						else
						{
							goteByoyomiLabel.Text = "0/" + matchInfo.ByoyomiTime;
							int goteByo = 0;
							if(timeList.Count > 0 && timeInfo.SenteSpentTime > matchInfo.AvailableTime)
							{
								goteByo = timeList[timeList.Count - 1];
								if(timeInfo.SenteSpentTime - goteByo < matchInfo.AvailableTime)
								{
									goteByo = timeInfo.SenteSpentTime - matchInfo.AvailableTime;
								}
							}
							senteByoyomiLabel.Text = goteByo + "/" + matchInfo.ByoyomiTime;
						}
					}
					senteTimeLabel.Text = (new TimeSpan(0, 0, senteTime)).ToString();
					goteTimeLabel.Text = (new TimeSpan(0, 0, goteTime)).ToString();
					// ByoCount is reset along with the timer restart so the side to move counts
					// its turn from zero.
					byoTimer.Stop();
					timeInfo.ByoCount = 0;
					byoTimer.Start();
				}
			}
			else if(boardMode == BoardMode.MakeGame || boardMode == BoardMode.Analyze)
			{
				if(tesu > 0)
				{
					// With branching, undo inside the line only moves the selection back, and at
					// the end of the line the tag on the last list item decides what to do;
					// without branching, the last position is simply removed.
					if((boardMode == BoardMode.MakeGame && makeGamePref.MakeBranch) || boardMode == BoardMode.Analyze)
					{
						// 分岐
						if(tesu < moveList.Count)
						{
							// 分岐した途中の棋譜の場合
							kifuListBox.SelectedIndex -= 1;
						}
						else
						{
							// Stays true only for the '+' tag, where moving the selection is
							// enough; the other two cases shorten the line and need the graph and
							// result views refreshed.
							bool onTailOfKifuInfo = true;
							string lastTag = (string)kifuListBox.Items[kifuListBox.Items.Count - 1];

							if(lastTag.EndsWith("+"))
							{
								// 分岐中を示すタグが最後２文字となっている場合
								kifuListBox.SelectedIndex -= 1;
							}
							else if(lastTag.EndsWith("*"))
							{
								// 分岐先の最新の着手を示すタグが最後２文字となっている場合
								int currKifuInfoNum = KifuInfoUtil.GetKifuInfoNum(kifuInfoList, kifuInfoList[this.currKifuInfoNum].ParentKifuInfo);

								// The parent's index was looked up before this RemoveAt, and that
								// parent line then becomes current; the local currKifuInfoNum
								// shadows the field of the same name.
								kifuInfoList.RemoveAt(this.currKifuInfoNum);
								SetCurrentKifuInfoList(currKifuInfoNum, true, false, 0, -1);

								onTailOfKifuInfo = false;
							}
							else
							{
								// 現在表示している局面に続く最後の局面が指定されている場合
								RemoveRangeKyokumen((kyokumenList.Count - 1), true, true);
								onTailOfKifuInfo = false;
							}

							if(!onTailOfKifuInfo)
							{
								// 分岐して末端の場合
								if(moveList.Count == 0)
								{
									EnableControls();
								}
								graphControl.ChangeShowMoves(moveList, tesu);
								analyzeGameResultForm.ChangeShowMoves(moveList, tesu);
							}
						}
					}
					else
					{
						isSelectedIndexChangeable = true;
						RemoveRangeKyokumen((kyokumenList.Count - 1), true, true);
					}
					possibleMoves = kyokumen.MakeLegalMoves(possibleMoveArray);
				}
			}
		}

		private void toolMoveNowButton_Click(object sender, EventArgs e)
		{
			// Acts only when engine 0 is the side to move: "stop" asks it to end its search and
			// move now, and the button is disabled so it cannot be clicked again.
			if(processInfo[0].WhichSide == kyokumen.Turn)
			{
				toolMoveNowButton.Enabled = false;
				SendToEngine(0, "stop");
			}
		}

		private void toolEnterKingButton_Click(object sender, EventArgs e)
		{
			if(IsKomaMovingWithMouse())
			{
				return;
			}

			// %KACHI sends the declaration in any HumanToNetwork game; where no server judges it,
			// the local check below decides the result.
			if(matchInfo.MatchType == MatchType.HumanToNetwork)
			{
				SendToNetwork("%KACHI");
			}

			if(IsHumanMatchWithoutServer())
			{
				// Success ends the game as jishogi and failure as an illegal move. The end info,
				// closing null move, comment, automatic save and result record are applied in that
				// order, before the engine is told the game is over or a P2P client logs out.
				bool declSuccess = kyokumen.IsWinByNyugyoku(); // 宣言が成功しているか
				SetGameEndInfo(declSuccess ? EndReason.Jishogi : EndReason.IllegalMove);
				AddNullMove(declSuccess ? NullMoveType.JISHOGI : NullMoveType.ILLEGAL_MOVE);
				commentRichTextBox.Text = declSuccess ? Properties.Resources.EndCommentEnteringKing : Properties.Resources.EndCommentEnteringKingIllegal;
				updateCommentButton_Click(null, null);
				SaveKifuIfAuto();
				AddGameResult();

				if(matchInfo.MatchType == MatchType.HumanToEngine)
				{
					SendFinishToEngine();
				}
				else if(matchInfo.MatchType == MatchType.HumanToNetwork && matchInfo.IsP2P && !matchInfo.IsP2PServer)
				{
					SendToNetwork("LOGOUT");
					logoutTimer.Start();
				}

				SetBoardMode(BoardMode.Normal);
				resultTimer.Start(); // フォーカスをコメントエリアにあてても効かないため、タイマーを使用
			}
		}

		private void toolInterruptButton_Click(object sender, EventArgs e)
		{
			// マウスでドラッグ操作中の時は何もしません
			if(IsKomaMovingWithMouse())
			{
				return;
			}

			// In a match, gameEnded marks whether the game can be recorded as interrupted right
			// away. While a move animation runs, quit is still sent, but IsInterruptPressed is set
			// and the button disabled instead of ending here.
			if(boardMode == BoardMode.Match)
			{
				bool gameEnded = false;
				if(matchInfo.MatchType == MatchType.HumanToHuman)
				{
					gameEnded = true;
				}
				else if(matchInfo.MatchType == MatchType.HumanToEngine)
				{
					SendToEngine(0, "quit");
					quitTimer.Start();

					if(animationInfo.AnimatingNow)
					{
						animationInfo.IsInterruptPressed = true;
						toolInterruptButton.Enabled = false;
					}
					else
					{
						gameEnded = true;
					}
				}
				else if(matchInfo.MatchType == MatchType.EngineToEngine)
				{
					// While tournamentTimer is pending, no quit is sent here; that timer is
					// stopped below instead.
					if(!tournamentTimer.Enabled)
					{
						SendToEngine(0, "quit");
						SendToEngine(1, "quit");
						quitTimer.Start();

						if(animationInfo.AnimatingNow)
						{
							animationInfo.IsInterruptPressed = true;
							toolInterruptButton.Enabled = false;
						}
						else
						{
							gameEnded = true;
						}
					}
				}
				else if(matchInfo.IsP2P)
				{
					// P2P games send %CHUDAN; a client also sends LOGOUT, and logoutTimer later
					// closes the connection. Other network matches leave gameEnded false and send
					// nothing.
					if(matchInfo.MatchType == MatchType.EngineToNetwork)
					{
						SendToEngine(0, "quit");
						quitTimer.Start();
					}
					SendToNetwork("%CHUDAN");
					if(!matchInfo.IsP2PServer)
					{
						SendToNetwork("LOGOUT");
					}
					logoutTimer.Start();
					gameEnded = true;
				}

				// Between games of a series or tournament the pending start timer is stopped and
				// the board returns to Normal without adding a result.
				if(seriesTimer.Enabled) // シリーズ戦中
				{
					seriesTimer.Stop();
					SetSeriesLabel(true);
					SetBoardMode(BoardMode.Normal);
				}
				else if(tournamentTimer.Enabled)
				{
					tournamentTimer.Stop();
					SetSeriesLabel(true);
					SetBoardMode(BoardMode.Normal);
				}
				else
				{
					// IsGameEnded prevents recording a second result for a game that has already
					// finished.
					if(gameEnded && !matchInfo.IsGameEnded)
					{
						SetGameEndInfo(EndReason.Interrupt);
						AddNullMove(NullMoveType.CHUDAN);
						SaveKifuIfAuto();
						AddGameResult();
						SetSeriesLabel(true);
						SetBoardMode(BoardMode.Normal);
						if(matchInfo.IsTournament)
						{
							tournamentResultForm.UpdatePairListView();
						}
					}
				}
			}
			else if(boardMode == BoardMode.Problem)
			{
				byoTimer.Stop();
				// In a consecutive run the engine may not have been launched yet, so quit is sent
				// only once it has started; quitTimer runs either way to kill any leftover
				// process.
				if(!problemInfo.IsConsecutive() || problemInfo.EngineStarted)
				{
					SendToEngine(0, "quit");
				}
				quitTimer.Start();
				SetSeriesLabel(true);
				SetBoardMode(BoardMode.Normal);

				problemInfo.ShowMessage = false; // 強制的に中断している時はポップアップメッセージボックスを表示しません
				problemResultTimer.Start(); // ここから次の問題へ推移する可能性があるので非同期に実行してデッドロックを防止

				if(problemInfo.IsConsecutive())
				{
					problemInfo.AddFinishDate(true);
					// The accumulated summary is written to SearchPath under a name built from the
					// current date and time, then opened with the shell.
					string consecutivePath = Path.Combine(problemPref.SearchPath, (DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".txt"));
					File.WriteAllText(consecutivePath, problemInfo.ConsecutiveMessage, viewPref.SavedFileEncoding);
					try { Process.Start(consecutivePath); } catch(System.ComponentModel.Win32Exception) { } // 開くアプリがない環境では開かない
				}
			}
			else if(boardMode == BoardMode.Analyze)
			{
				// Analyze toggles here: while thinking it sends stop and waits for bestmove, with
				// undo and interrupt disabled until then; when idle it sends the position and go
				// again and restarts the elapsed-time display.
				if(analyzeInfo.Status == AnalyzeEngineStatus.Thinking)
				{
					analyzeInfo.Status = AnalyzeEngineStatus.SentStopAndWaitingBestmove;
					analyzeInfo.ReadyToNextAnalyze = false;

					toolUndoButton.Enabled = false; // 現在「思考中」でなくなるのでUndoできない
					toolInterruptButton.Enabled = false; // ここから「思考を中断」ボタン不能
					SendToEngine(0, "stop");
				}
				else if(analyzeInfo.Status == AnalyzeEngineStatus.Idling)
				{
					SendPositionAndGoForAnalyze();

					// 消費時間テキストを更新
					SetCurrentTebanTime(0);
					// byoyomiタイマー動作開始
					StartByoTimer();
				}
			}
			else if(boardMode == BoardMode.AnalyzeGame)
			{
				// Same shutdown as Problem mode: quit is skipped only in a consecutive run whose
				// engine never started.
				byoTimer.Stop();
				if(!analyzeGameInfo.IsConsecutive() || analyzeGameInfo.EngineStarted)
				{
					SendToEngine(0, "quit");
				}
				quitTimer.Start();
				SetSeriesLabel(true);
				SetBoardMode(BoardMode.Normal);
				ShowCurrentSpentTime();
			}
			else if(boardMode == BoardMode.MakeGame)
			{
				bool gameOnEnd = false;
				// A CHUDAN null move is appended only at the end of the line, or always without
				// branching, and then the last list item is selected; without branching the
				// selection is set before leaving MakeGame, with branching after.
				if(!makeGamePref.MakeBranch || tesu == moveList.Count)
				{
					AddNullMove(NullMoveType.CHUDAN, 0, false);
					if(!makeGamePref.MakeBranch)
					{
						isSelectedIndexChangeable = true;
						kifuListBox.SelectedIndex = kifuListBox.Items.Count - 1;
					}
					gameOnEnd = true;
				}
				SetBoardMode(BoardMode.Normal);

				if((makeGamePref.MakeBranch && gameOnEnd)) // 分岐して末端の場合
				{
					kifuListBox.SelectedIndex = kifuListBox.Items.Count - 1;
				}
			}
		}

		private void toolAnalyzeButton_Click(object sender, EventArgs e)
		{
			if(IsKomaMovingWithMouse())
			{
				return;
			}

			// Starting is refused while a previous engine or network connection is still being
			// shut down.
			if(quitTimer.Enabled || logoutTimer.Enabled) // たとえば一手ごと局面編集、の時にエンジン再生を始める可能性があり。
			{
				return;
			}

			if(analyzePref.Engine.Path.Equals(""))
			{
				MessageBox.Show(Properties.Resources.SetEngineToAnalyze, Properties.Resources.Stop, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			if(!File.Exists(analyzePref.Engine.Path))
			{
				MessageBox.Show(string.Format(Properties.Resources.EngineNotExist, analyzePref.Engine.NameWithSuffix), Properties.Resources.Stop, MessageBoxButtons.OK, MessageBoxIcon.Error);
				// A missing engine file is removed from engineList and the preference reset. The
				// break right after Remove is required, because continuing a foreach over a List
				// after changing it throws InvalidOperationException.
				foreach(var engine in engineList)
				{
					if(engine.Path.Equals(analyzePref.Engine.Path))
					{
						engineList.Remove(engine);
						break;
					}
				}
				analyzePref.Engine = new Engine();
				toolAnalyzeButton.ToolTipText = ToolTipUtil.GetToolTipText(Properties.Resources.AnalyzeToolTip, analyzePref);
				return;
			}

			// The button toggles: unchecked starts analysis; checked stops it, sends quit unless
			// the engine was never launched, and stays disabled until quitTimer_Tick re-enables
			// it.
			if(!toolAnalyzeButton.Checked)
			{
				StartAnalyze();
			}
			else
			{
				toolInterruptButton.Image = interruptButtonImage;
				toolInterruptButton.ToolTipText = Properties.Resources.Interrupt;

				toolAnalyzeButton.Checked = false;
				toolAnalyzeButton.Image = analyzeButtonImage;
				toolAnalyzeButton.ToolTipText = ToolTipUtil.GetToolTipText(Properties.Resources.AnalyzeToolTip, analyzePref);
				toolAnalyzeButton.Visible = false;
				toolAnalyzeButton.Visible = true;

				byoTimer.Stop();
				if(analyzeInfo.Status != AnalyzeEngineStatus.BeforeLaunch)
				{
					SendToEngine(0, "quit");
				}
				quitTimer.Start();
				SetBoardMode(BoardMode.Normal);
				ShowCurrentSpentTime();

				// quitTimer_Tickでenabledを戻します
				toolAnalyzeButton.Enabled = false;
			}
		}

		private void toolAnalyzeGameButton_Click(object sender, EventArgs e)
		{
			if(IsKomaMovingWithMouse())
			{
				return;
			}

			if(quitTimer.Enabled || logoutTimer.Enabled) // たとえば一手ごと局面編集、の時にエンジン再生を始める可能性があり。
			{
				return;
			}

			if(analyzeGamePref.Engine.Path.Equals(""))
			{
				MessageBox.Show(Properties.Resources.SetEngineToAnalyzeGame, Properties.Resources.Stop, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			if(!File.Exists(analyzeGamePref.Engine.Path))
			{
				MessageBox.Show(string.Format(Properties.Resources.EngineNotExist, analyzeGamePref.Engine.NameWithSuffix), Properties.Resources.Stop, MessageBoxButtons.OK, MessageBoxIcon.Error);
				foreach(var engine in engineList)
				{
					if(engine.Path.Equals(analyzeGamePref.Engine.Path))
					{
						engineList.Remove(engine);
						break;
					}
				}
				analyzeGamePref.Engine = new Engine();
				toolAnalyzeGameButton.ToolTipText = ToolTipUtil.GetToolTipText(Properties.Resources.AnalyzeGameToolTip, analyzeGamePref);
				return;
			}

			StartAnalyzeGame();
		}

		private void toolProblemButton_Click(object sender, EventArgs e)
		{
			if(IsKomaMovingWithMouse())
			{
				return;
			}

			if(quitTimer.Enabled || logoutTimer.Enabled) // たとえば一手ごと局面編集、の時にエンジン再生を始める可能性があり。
			{
				return;
			}

			if(problemPref.Engine.Path.Equals(""))
			{
				MessageBox.Show(Properties.Resources.SetEngineToSolve, Properties.Resources.Stop, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			if(!File.Exists(problemPref.Engine.Path))
			{
				MessageBox.Show(string.Format(Properties.Resources.EngineNotExist, problemPref.Engine.NameWithSuffix), Properties.Resources.Stop, MessageBoxButtons.OK, MessageBoxIcon.Error);
				foreach(var engine in engineList)
				{
					if(engine.Path.Equals(problemPref.Engine.Path))
					{
						engineList.Remove(engine);
						break;
					}
				}
				problemPref.Engine = new Engine();
				toolProblemButton.ToolTipText = ToolTipUtil.GetToolTipText(Properties.Resources.ProblemToolTip, problemPref);
				return;
			}

			StartSolveProblem();
		}

		private void toolFirstMoveButton_Click(object sender, EventArgs e)
		{
			if(IsKomaMovingWithMouse())
			{
				return;
			}

			kifuListBox.SelectedIndex = 0;
		}

		private void toolReverseMoveButton_Click(object sender, EventArgs e)
		{
			if(IsKomaMovingWithMouse())
			{
				return;
			}

			// Continuous replay back to the start: with animation StartReplay handles it,
			// otherwise kifuTimer steps the selection once per tick in Replay mode.
			if(tesu > 0)
			{
				if(viewPref.AnimateMove)
				{
					StartReplay(false, false);
				}
				else
				{
					isKifuReplayForward = false;
					animationInfo.CurrTesu = tesu;
					SetBoardMode(BoardMode.Replay);
					kifuTimer.Start();
				}
			}
		}

		private void toolPrevMoveButton_Click(object sender, EventArgs e)
		{
			if(IsKomaMovingWithMouse())
			{
				return;
			}

			if(tesu > 0)
			{
				// Animated single steps need a mode where the position may be changed; otherwise
				// the list selection moves directly.
				if(viewPref.AnimateMove && IsChangeableMode())
				{
					StartReplay(false, true);
				}
				else
				{
					kifuListBox.SelectedIndex -= 1;
				}
			}
		}

		private void toolStopMoveButton_Click(object sender, EventArgs e)
		{
			// A running animation is only flagged to stop, while a plain kifu replay stops at
			// once.
			if(animationTimer.Enabled)
			{
				animationInfo.IsStopPressed = true;
				toolStopMoveButton.Enabled = false; // 連打で複数回起こらないように
			}
			else if(kifuTimer.Enabled)
			{
				kifuTimer.Stop();
				SetBoardMode(BoardMode.Normal);
			}
		}

		private void toolNextMoveButton_Click(object sender, EventArgs e)
		{
			if(IsKomaMovingWithMouse())
			{
				return;
			}

			if(tesu < moveList.Count)
			{
				if(viewPref.AnimateMove && IsChangeableMode())
				{
					StartReplay(true, true);
				}
				else
				{
					// Does not step onto a trailing null move: at tesu == Count - 1 with a null
					// move last, the selection stays where it is.
					if(tesu < moveList.Count - 1 || !MoveUtil.IsNullMoveLast(moveList)) // moveListの最後に中断(MOVE_INTERRUPT)があっても中断できないように
					{
						kifuListBox.SelectedIndex += 1;
					}
				}
			}
		}

		private void toolForwardMoveButton_Click(object sender, EventArgs e)
		{
			if(IsKomaMovingWithMouse())
			{
				return;
			}

			if(tesu < moveList.Count)
			{
				if(viewPref.AnimateMove)
				{
					StartReplay(true, false);
				}
				else
				{
					isKifuReplayForward = true;
					animationInfo.CurrTesu = tesu;
					SetBoardMode(BoardMode.Replay);
					kifuTimer.Start();
				}
			}
		}

		private void toolLastMoveButton_Click(object sender, EventArgs e)
		{
			if(IsKomaMovingWithMouse())
			{
				return;
			}

			if(IsChangeableMode())
			{
				kifuListBox.SelectedIndex = kifuListBox.Items.Count - 1;
			}
			else
			{
				if(kifuListBox.Items.Count > 1)
				{
					// Outside changeable modes a trailing null move is skipped: with 10 items and
					// a null move last, index 8 is selected instead of 9.
					int i = MoveUtil.IsNullMoveLast(moveList) ? 2 : 1;
					kifuListBox.SelectedIndex = kifuListBox.Items.Count - i;
				}
			}
		}

		private void updateCommentButton_Click(object sender, EventArgs e)
		{
			UpdateComment(tesu, commentRichTextBox.Text);

			// コメントエリアを更新した際にModifiedのままだと、次にテキスト更新された際にModifiedのままだったのでコメントが更新できませんでした。
			if(!OSUtil.IsWindows())
			{
				commentRichTextBox.Modified = false;
			}
		}

		private void deleteCommentButton_Click(object sender, EventArgs e)
		{
			UpdateComment(tesu, "");

			if(!OSUtil.IsWindows())
			{
				commentRichTextBox.Text = "";
				commentRichTextBox.Modified = false;
			}
		}

		private void kifuTimer_Tick(object sender, EventArgs e)
		{
			// Steps one move per tick in the replay direction and stops at the last list index or
			// at 0. Example: 5 items, going forward from tesu 2, the ticks select 3 and then 4,
			// and the tick at 4 stops the timer.
			animationInfo.CurrTesu += isKifuReplayForward ? 1 : -1;
			kifuListBox.SelectedIndex = animationInfo.CurrTesu;

			if((isKifuReplayForward && animationInfo.CurrTesu == kifuListBox.Items.Count - 1) ||
				(!isKifuReplayForward && animationInfo.CurrTesu == 0))
			{
				kifuTimer.Stop();
				SetBoardMode(BoardMode.Normal);
			}
		}

		private void byoTimer_Tick(object sender, EventArgs e)
		{
			// ByoCount counts ticks on the current turn, shown as seconds; remaining time is
			// recomputed from it on every tick rather than decremented.
			timeInfo.ByoCount += 1;

			if(boardMode == BoardMode.Match)
			{
				int byoyomi = 0;
				int time = 0;
				if(kyokumen.IsTurnSente)
				{
					// Remaining main time = AvailableTime - spent - ByoCount, plus IncrementTime
					// for each completed pair of moves (moveList.Count / 2, integer division).
					time = matchInfo.AvailableTime - timeInfo.SenteSpentTime - timeInfo.ByoCount;
					if(matchInfo.IncrementTime > 0)
					{
						time += matchInfo.IncrementTime * (moveList.Count / 2);
					}

					if(time < 0)
					{
						if(matchInfo.ByoyomiTime > 0 || matchInfo.IncrementTime > 0)
						{
							// Once time is negative, its magnitude is the byoyomi used, capped at
							// ByoCount so seconds overspent on earlier moves are not counted.
							// Example: AvailableTime 600, spent 590, ByoCount 15: time is -5 and
							// byoyomi 5, so with a 30-second byoyomi the clock shows 0 and the
							// label 5/30.
							byoyomi = -time;
							if(byoyomi > timeInfo.ByoCount)
							{
								byoyomi = timeInfo.ByoCount;
							}

							if(matchInfo.ByoyomiTime > 0)
							{
								time = 0;
							}
							else
							{
								// Increment only: time + ByoCount is the balance before this turn,
								// clamped to at most 0. Example: AvailableTime 60, spent 50,
								// increment 10, moveList.Count 2, ByoCount 25: time is -5, byoyomi
								// 5, and -5 + 25 = 20 is clamped to 0, so the label reads 5/10.
								time = time + timeInfo.ByoCount;
								if(time > 0)
								{
									time = 0;
								}
							}
						}
					}
					senteTimeLabel.Text = (new TimeSpan(0, 0, time)).ToString();

					if(byoyomi > 0)
					{
						senteByoyomiLabel.Text = string.Format("{0}/{1}", byoyomi, matchInfo.ByoyomiTime > 0 ? matchInfo.ByoyomiTime : matchInfo.IncrementTime);
					}
				}
				else
				{
					time = matchInfo.AvailableTime - timeInfo.GoteSpentTime - timeInfo.ByoCount;
					if(matchInfo.IncrementTime > 0)
					{
						time += matchInfo.IncrementTime * (moveList.Count / 2);
					}

					if(time < 0)
					{
						if(matchInfo.ByoyomiTime > 0 || matchInfo.IncrementTime > 0)
						{
							byoyomi = -time;
							if(byoyomi > timeInfo.ByoCount)
							{
								byoyomi = timeInfo.ByoCount;
							}

							if(matchInfo.ByoyomiTime > 0)
							{
								time = 0;
							}
							else
							{
								time = time + timeInfo.ByoCount;
								if(time > 0)
								{
									time = 0;
								}
							}
						}
					}
					goteTimeLabel.Text = (new TimeSpan(0, 0, time)).ToString();

					if(byoyomi > 0)
					{
						goteByoyomiLabel.Text = string.Format("{0}/{1}", byoyomi, matchInfo.ByoyomiTime > 0 ? matchInfo.ByoyomiTime : matchInfo.IncrementTime);
					}
				}

				// Voices play only when a human is to move and only when the larger of byoyomi and
				// increment is a multiple of boardGap no greater than 60; the file index is
				// computed from byoyomi and boardGap, and a missing file is skipped.
				int maxByo = Math.Max(matchInfo.ByoyomiTime, matchInfo.IncrementTime);
				if(viewPref.PlayByoyomiVoice)
				{
					if(((matchInfo.SentePlayerType == PlayerType.Human) && kyokumen.IsTurnSente) ||
						((matchInfo.GotePlayerType == PlayerType.Human) && kyokumen.IsTurnGote))
					{
						if((maxByo >= boardGap) && (maxByo <= 60) && (maxByo % boardGap == 0))
						{
							string[] voiceTempPath = isJapanese ? jVoiceTempPath : eVoiceTempPath;
							string voicePath = null;
							if(((maxByo - byoyomi) < boardGap) && ((maxByo - byoyomi) >= 0))
							{
								voicePath = voiceTempPath[(byoyomi + 9) % boardGap];
							}
							else if(byoyomi >= boardGap && ((maxByo - byoyomi == boardGap) || (maxByo - byoyomi == 20)) ||
								((byoyomi == 30) && (maxByo == 60)))
							{
								voicePath = voiceTempPath[byoyomi / boardGap + 9];
							}
							if(voicePath != null && File.Exists(voicePath))
							{
								SoundPlayer sndply = new SoundPlayer(voicePath);
								sndply.Play();
							}
						}
					}
				}

				// Timeout applies only with LoseTimeout, never in server matches, and in network
				// matches only while the local side is to move. It fires when main time is gone
				// with neither byoyomi nor increment, or when byoyomi reaches the byoyomi or
				// increment limit.
				if(matchOptionPref.LoseTimeout && !IsServerMatch() &&
					(!IsNetworkMatch() ||
						(matchInfo.SentePlayerType != PlayerType.Network && kyokumen.IsTurnSente || matchInfo.GotePlayerType != PlayerType.Network && kyokumen.IsTurnGote)) &&
					((matchInfo.ByoyomiTime == 0 && matchInfo.IncrementTime == 0 && time <= 0) ||
						((matchInfo.ByoyomiTime > 0 && byoyomi >= matchInfo.ByoyomiTime) || (matchInfo.IncrementTime > 0 && byoyomi >= matchInfo.IncrementTime)))) // 時間切れ
				{
					if(IsHumanMatchWithoutServer())
					{
						if(((matchInfo.SentePlayerType == PlayerType.Human) && kyokumen.IsTurnSente) ||
							((matchInfo.GotePlayerType == PlayerType.Human) && kyokumen.IsTurnGote))
						{
							// A human's drag in progress is cancelled before the game ends.
							if(IsKomaMovingWithMouse())
							{
								StopMovingKomaWithMouse();
							}
						}
					}

					// Same end sequence as a declaration: engine matches send the finish, human
					// games without a server return to Normal and show the result later, others
					// update series info, and network games report %TIME_UP.
					SetGameEndInfo(EndReason.Timeup);
					AddNullMove(NullMoveType.TIME_UP);
					commentRichTextBox.Text = Properties.Resources.EndCommentTimeout;
					updateCommentButton_Click(null, null);
					SaveKifuIfAuto();
					AddGameResult();

					if(IsEngineMatch())
					{
						SendFinishToEngine();
					}

					if(IsHumanMatchWithoutServer())
					{
						SetBoardMode(BoardMode.Normal);
						resultTimer.Start(); // フォーカスをコメントエリアにあてても効かないため、タイマーを使用
					}
					else
					{
						UpdateSeriesInfo();
					}

					if(IsNetworkMatch())
					{
						SendToNetwork("%TIME_UP");
						if(IsHumanMatchWithoutServer() && !matchInfo.IsP2PServer)
						{
							SendToNetwork("LOGOUT");
							logoutTimer.Start();
						}
					}
				}
			}
			else if(boardMode == BoardMode.Problem || boardMode == BoardMode.Analyze || boardMode == BoardMode.AnalyzeGame)
			{
				SetCurrentTebanTime(timeInfo.ByoCount);
			}
		}

		private void resultTimer_Tick(object sender, EventArgs e)
		{
			// Stopped first so the timer cannot tick again while the modal message box runs its
			// message loop.
			resultTimer.Stop();
			MessageBox.Show(matchInfo.ResultMessage, Properties.Resources.GameFinished, MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		private void problemResultTimer_Tick(object sender, EventArgs e)
		{
			problemResultTimer.Stop();
			if(problemInfo.ShowMessage)
			{
				MessageBox.Show(problemInfo.ResultMessage, Properties.Resources.MateProblem, MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			ShowCurrentSpentTime();
		}

		private void quitTimer_Tick(object sender, EventArgs e)
		{
			quitTimer.Stop();
			// Runs after the quit grace period: any engine process still alive is killed, and the
			// analyze button that was disabled on stop is re-enabled.
			KillProcessIfAlive();
			if(!toolAnalyzeButton.Enabled)
			{
				toolAnalyzeButton.Enabled = true;
			}
		}

		private void logoutTimer_Tick(object sender, EventArgs e)
		{
			logoutTimer.Stop();
			// Runs after LOGOUT was sent: closes the TCP connection if it is open and returns to
			// Normal mode if needed.
			CloseTCPIfOpen();
			if(boardMode != BoardMode.Normal)
			{
				SetBoardMode(BoardMode.Normal);
			}
		}

		private void keepAliveTimer_Tick(object sender, EventArgs e)
		{
			SendToNetwork(" "); // 空白行を送ることはプロトコルで許可されていて、サーバは何もしない
		}

		private void seriesTimer_Tick(object sender, EventArgs e)
		{
			// One-shot delay between games: advances CurrGameIndex and starts the next engine
			// game, P2P client game, analysis or problem; in any other mode or match type it only
			// stops.
			seriesTimer.Stop();
			if(boardMode == BoardMode.Match)
			{
				if(matchInfo.MatchType == MatchType.EngineToEngine)
				{
					matchInfo.CurrGameIndex += 1;
					DoNextEngineToEngineMatch();
				}
				else if(matchInfo.MatchType == MatchType.EngineToNetwork)
				{
					if(matchInfo.IsP2P && !matchInfo.IsP2PServer)
					{
						matchInfo.CurrGameIndex += 1;
						ReadyNextP2PMatch();
					}
				}
			}
			else if(boardMode == BoardMode.AnalyzeGame)
			{
				analyzeGameInfo.CurrGameIndex += 1;
				AnalyzeNextGame();
			}
			else if(boardMode == BoardMode.Problem)
			{
				problemInfo.CurrGameIndex += 1;
				SolveNextProblem();
			}
		}

		private void tournamentTimer_Tick(object sender, EventArgs e)
		{
			tournamentTimer.Stop();
			// Takes the next Ready pairing, if there is one, puts its two engines into
			// HumanEngines slots 0 and 1, marks it Playing, starts it and refreshes that row.
			TournamentPair pair = tournamentResultForm.FindTournamentPair(TournamentPairMode.Ready);
			if(pair != null)
			{
				HumanEngine he1 = new HumanEngine()
				{
					PlayerType = PlayerType.Engine,
					Engine = pair.Engine1
				};
				HumanEngine he2 = new HumanEngine()
				{
					PlayerType = PlayerType.Engine,
					Engine = pair.Engine2
				};
				matchInfo.HumanEngines[0] = he1;
				matchInfo.HumanEngines[1] = he2;

				pair.Mode = TournamentPairMode.Playing;
				StartTournamentPair();
				tournamentResultForm.UpdatePairListView(pair.Round, pair.Index);
			}
		}

		private void RefreshBoardIfKomaMovingWithMouse()
		{
			// 予め駒を掴んだ状態でモード変更すると駒台の駒が表示されたままになってしまう件と
			// 盤面を編集する際に描画が汚くなり、対局開始する際にも元に戻らない件の対策
			// （対局中にモードを変更することは基本的にありません）
			if(IsKomaMovingWithMouse())
			{
				StopMovingKomaWithMouse();
				// In Edit mode with more than one held piece, the held count is reset and the
				// board bitmap is redrawn for the current move.
				if(boardMode == BoardMode.Edit && moveKomaInfo.MovingKomaCount > 1)
				{
					moveKomaInfo.MovingKomaCount = 0;
					DrawCurrentBitmap(tesu, false);
				}

				boardPictureBox.Refresh();
			}
		}

		private void StopMovingKomaWithMouse()
		{
			moveKomaInfo.MovingNow = false;
			moveKomaInfo.DraggingNow = false;
			moveKomaInfo.IsPositionValid = false;
		}

		/// <summary>
		/// 指定されたファイルを削除します。
		/// </summary>
		private void DeleteTempFiles(string[] path)
		{
			// File.Delete ignores a file that does not exist, but any other failure throws and the
			// remaining paths are not deleted.
			foreach(string p in path)
			{
				File.Delete(p);
			}
		}
	}
}
