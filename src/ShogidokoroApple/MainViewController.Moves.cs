/*
 * Handles moves and kifu bookkeeping for the main view controller. Moves come from mouse input in
 * edit, analysis or match modes, and PV lines are merged into the branch tree. The code keeps the
 * parallel lists kyokumenList, moveList, timeList and kifuMoveTimeList in step with the current
 * position kyokumen and the row index tesu. kyokumenList and kifuMoveTimeList hold the start
 * position at index 0, so each has one more entry than moveList and timeList. AddMove updates them
 * in a fixed order: it grows the data lists, increments tesu, then appends the display row. The
 * file also covers time labels and match-type, engine and network checks.
 */
using System;
using System.Collections.Generic;
using System.IO;

using AppKit;
using CoreGraphics;
using Foundation;

namespace ShogidokoroApple
{
	public partial class MainViewController : NSViewController, INSSplitViewDelegate
	{
        #region MakeGame

        /// <summary>
        /// Dispatches a user move by mode. In MakeGame or Analyze it extends, follows or branches
        /// the kifu. In local matches it records the move, checks end conditions and drives the
        /// engine. In any other case it sends the move to the server. addedKoma is set from te in
        /// the first two paths, and sendMoveToServer is set true only in the server path.
        /// </summary>
        public void AddMoveWithMouse(Te te, ref byte addedKoma, ref bool sendMoveToServer)
		{
			if (boardMode == BoardMode.MakeGame || boardMode == BoardMode.Analyze) {
				bool addBranch = true;
				// Analyze always branches, but MakeGame branches only when the MakeBranch
				// preference is on; otherwise the else path below simply appends the move.
				if ((boardMode == BoardMode.MakeGame && makeGamePref.MakeBranch) || boardMode == BoardMode.Analyze) {
					bool exec = true;
					// prevTesu is the move count before this move; when it is 0 the controls are
					// enabled after the first move is added.
					int prevTesu = moveList.Count;
					// The displayed position is the last one, so the move just extends the current
					// line.
					if (tesu == moveList.Count) {
						AddMove(te, 0, false);
						// The flag is set before each ReloadData that follows a programmatic
						// change of tesu.
						dontChangeTesuWhenReloaded = true;
						kifuTableView.ReloadData();
						KifuSelectionDidChange();
						kifuTableView.ScrollRowToVisible(tesu);
						SetTebanLabel();
					} else if (te.Equals(moveList[tesu])) {
						isSelectedIndexChangeable = true;
						int nextTesu = tesu + 1;
						kifuTableView.SelectRow(nextTesu, false);
						kifuTableView.ScrollRowToVisible(nextTesu);
						addBranch = false;
						exec = false;
					} else {
						int nextTesu = tesu + 1;
						// Looks for another branch that already plays te at move nextTesu; if one
						// exists, the code switches to it instead of creating a duplicate.
						int sameKifuInfoNum = KifuInfoUtil.GetSameKifuInfoNum(kifuInfoList, kifuInfoList[currKifuInfoNum], nextTesu, te);
						if (sameKifuInfoNum != -1) {
							isSelectedIndexChangeable = true;
							SetCurrentKifuInfoList(sameKifuInfoNum, true, false, 1, 0);
							addBranch = false;
						} else if (tesu == moveList.Count - 1 && moveList[tesu].IsNullMove && moveList[tesu].NullMoveType == NullMoveType.CHUDAN){
							RemoveRangeKyokumen(nextTesu, true, false);
							AddMove(te, 0, false);
							dontChangeTesuWhenReloaded = true;
							kifuTableView.ReloadData();
							KifuSelectionDidChange();
							kifuTableView.ScrollRowToVisible(tesu);
							SetTebanLabel();
							AddBranchMark();
						} else {
							// Creates a new branch starting at nextTesu from the ancestor line,
							// inserts it at the index GetNewKifuInfoNum returns, and applies its
							// lists before the move is added.
							KifuInfo newKifuInfo = new KifuInfo(kifuInfoList[currKifuInfoNum].FindAncestorKifuInfo(nextTesu - 1), nextTesu);
							currKifuInfoNum = KifuInfoUtil.GetNewKifuInfoNum(kifuInfoList, currKifuInfoNum, nextTesu);
							kifuInfoList.Insert(currKifuInfoNum, newKifuInfo);
							newKifuInfo.ApplyTo(ref kyokumenList, ref moveList, ref timeList);
							// With deleteList false this only trims the display rows from nextTesu
							// and recomputes spent time, because the data lists were already taken
							// from the new branch.
							RemoveRangeKyokumen(nextTesu, false, false);
							AddMove(te, 0, false);
							SetTebanLabel();
							// Appends "*" to the newest display row to mark that a branch starts
							// at this move.
							string line = kifuMoveTimeList[kifuMoveTimeList.Count - 1];
							line += "*";
							kifuMoveTimeList[kifuMoveTimeList.Count - 1] = line;
							dontChangeTesuWhenReloaded = true;
							kifuTableView.ReloadData();
							KifuSelectionDidChange();
							kifuTableView.ScrollRowToVisible(tesu);
						}
					}
					if (exec) {
						if (prevTesu == 0) {
							EnableControls();
						}
						graphView.ChangeShowMoves(moveList, tesu);
						analyzeGameResultViewController.ChangeShowMoves(moveList, tesu);
					}
				} else {
					AddMove(te, 0, false);
					kifuTableView.ReloadData();
					kifuTableView.ScrollRowToVisible(tesu);
					SetTebanLabel();
				}
				// Recomputes the legal moves of the new position into possibleMoveArray; a count
				// of 0 together with check means mate.
				possibleMoves = kyokumen.MakeLegalMoves(possibleMoveArray);
				addedKoma = te.CaptureToAddedKoma();
				// In MakeGame, a mating move gets a TSUMI null move appended. With MakeBranch,
				// tesu is stepped back so the selection stays on the mating move rather than the
				// null move. Without it, the editor leaves for Normal mode and returns.
				if (boardMode == BoardMode.MakeGame & addBranch) {
					if (possibleMoves == 0 && kyokumen.IsCheck) {
						boardView.UpdateCurrentImage(te);
						boardView.NeedsDisplay = true;
						AddNullMove(NullMoveType.TSUMI, 0, false);
						if (makeGamePref.MakeBranch) {
							tesu--;
						}
						dontChangeTesuWhenReloaded = true;
						kifuTableView.ReloadData();
						kifuTableView.ScrollRowToVisible(tesu);
						if (!makeGamePref.MakeBranch) {
							isSelectedIndexChangeable = true;
							KifuSelectionDidChange();
							SetBoardMode(BoardMode.Normal);
							return;
						}
					}
				}
			} else if (IsHumanMatchWithoutServer()) {
				AddMove(te);
				AddScoreIfEngine(-1, te);
				SetTebanLabel();
				CheckSennichite();
				possibleMoves = kyokumen.MakeLegalMoves(possibleMoveArray);
				addedKoma = te.CaptureToAddedKoma();
				// Zero legal moves ends the game as mate here only in human-vs-human games.
				if (possibleMoves == 0 && matchInfo.MatchType == MatchType.Human) {
					SetGameEndInfo(EndReason.Mate);
				}
				
				// damaJishogi
				if (matchInfo.MatchType != MatchType.HumanToNetwork &&
				    !matchInfo.IsGameEnded &&
				    matchOptionPref.AdjudicateDraw &&
				    tesu >= matchOptionPref.DrawMoves) {
					SetGameEndInfo(EndReason.Jishogi);
				}
				// loseTimeout
				if (matchInfo.MatchType != MatchType.HumanToNetwork &&
				    !matchInfo.IsGameEnded &&
				    matchOptionPref.LoseTimeout && matchInfo.AddTimeType == AddTimeType.DEFAULT) {
					// leftTime is taken for the side to move in kyokumen after the move; a value
					// of zero or less ends the game as Timeup. This applies only when no byoyomi
					// or increment is configured.
					int leftTime = kyokumen.IsTurnSente ? matchInfo.SenteAvailableTime - timeInfo.SenteSpentTime : matchInfo.GoteAvailableTime - timeInfo.GoteSpentTime;
					if (leftTime <= 0) {
						SetGameEndInfo(EndReason.Timeup);
					}
				}
				
				if (!matchInfo.IsGameEnded) {
					ResetByoyomiZeroIfNeeded();
					EnableMatchControls();
				}
				if (matchInfo.MatchType == MatchType.HumanToNetwork) {
					SendMoveToNetwork(te);
				} else {
					// On game end a closing null move is appended, chosen by end reason, with an
					// end comment for Jishogi, Timeup and sennichite. Then the kifu is saved if
					// auto-save is on, the result is recorded, the engine is told to finish, the
					// mode returns to Normal and a one-shot 0.1 s result timer starts.
					if (matchInfo.IsGameEnded) {
						boardView.UpdateCurrentImage(te);
						boardView.NeedsDisplay = true;
						if (matchInfo.EndReason != EndReason.Jishogi && matchInfo.EndReason != EndReason.Timeup) {
							bool isSennichite = matchInfo.EndReason == EndReason.Sennichite || matchInfo.EndReason == EndReason.OuteSennichite;
							AddNullMove(isSennichite ? NullMoveType.SENNICHITE : NullMoveType.TSUMI);
							if (isSennichite) {
								SetCommentSennichite();
							}
						} else {
							if (matchInfo.EndReason == EndReason.Jishogi) {
								AddNullMove(NullMoveType.JISHOGI);
								SetCommentText(String.Format(Properties.Resources.EndCommentAdjudicatedDraw, matchOptionPref.DrawMoves));
								updateCommentButton_Click(null);
							} else {
								AddNullMove(NullMoveType.TIME_UP);
								SetCommentText(Properties.Resources.EndCommentTimeout);
								updateCommentButton_Click(null);
							}
						}
						SaveKifuIfAuto();
						AddGameResult();
						if (matchInfo.MatchType == MatchType.HumanToEngine) {
							SendFinishToEngine();
						}
						SetBoardMode(BoardMode.Normal);
						TimerUtil.Start(ref resultTimer, false, 0.1, resultTimer_Tick);
						return;
					}
					if (matchInfo.MatchType == MatchType.HumanToEngine) {
						// If the engine was pondering, a ponder move equal to this move in SFEN
						// gives ponderhit, unless an undo cancelled pondering. Otherwise stop is
						// sent and IgnoreNextBestmove drops the stale bestmove. When the engine
						// was not pondering, a fresh position and go is sent.
						if (processInfo[0].PonderStr != "") {
							string sfenStr = KifuUtil.MoveToSFENString(te);
							if (processInfo[0].PonderStr == sfenStr && !isPonderCanceledByUndo) {
								infoViewControl[0].ClearPonderInfo();
								SendToEngine(0, "ponderhit");
							} else {
								processInfo[0].IgnoreNextBestmove = true;
								SendToEngine(0, "stop");
							}
							isPonderCanceledByUndo = false;
							processInfo[0].PonderStr = "";
						} else {
							infoViewControl[0].ClearCurrentInfoAndList(true);
							SendPositionAndGo(0, "");
						}
					}
				}
			} else {
				// Server game: the move goes to the server, and Floodgate games start a repeating
				// 60-second keep-alive timer.
				SendMoveToNetwork(te);
				sendMoveToServer = true;
				if (matchInfo.IsFloodgate) {
					TimerUtil.Start(ref keepAliveTimer, true, 60, keepAliveTimer_Tick);
				}
			}
		}
		#endregion

		#region KIF

		/// <summary>
		/// Parses a PV line to check that it can be played from the origin position without
		/// changing the kifu. An empty position list means nothing can be checked.
		/// </summary>
		public bool IsPvValid(string line, int tesuIndex, bool isCurrentBase)
		{
			if (kyokumenList.Count == 0) {
				return false;
			}

			// A PV cannot follow a terminal null move at the end of the current line.
			if (isCurrentBase && tesuIndex > 0 && tesuIndex == moveList.Count && moveList[tesuIndex - 1].IsNullMove) {
				return false;
			}
			
			Kifu kifu = new Kifu();
			// prevTe and prevKyokumen are the move and position just before the origin. When
			// isCurrentBase is false the origin moves back to kyokumenList[tesuIndex-1], so both
			// shift back one. For tesuIndex 5 the origin is kyokumenList[4], prevTe is moveList[3]
			// and prevKyokumen is kyokumenList[3].
			Te prevTe = tesuIndex > 0 ? moveList[tesuIndex - 1] : null;
			Kyokumen prevKyokumen = tesuIndex > 0 ? kyokumenList[tesuIndex - 1] : null;
			if (!isCurrentBase) {
				prevTe = tesuIndex > 1 ? moveList[tesuIndex - 2] : null;
				prevKyokumen = tesuIndex > 1 ? kyokumenList[tesuIndex - 2] : null;
			}
			Kyokumen originKyokumen = isCurrentBase ? kyokumen : kyokumenList[tesuIndex - 1];
			if (isJapanese) {
				return kifu.ReadKIFPvLine(originKyokumen, prevTe, prevKyokumen, line, true);
			} else {
				return kifu.ReadPSN2PvLine(originKyokumen, prevTe, prevKyokumen, line, true);
			}
		}

		/// <summary>
		/// Uses the current row tesu as the base index.
		/// </summary>
		public void AddPvToBranch(string line, bool isCurrentBase)
		{
			AddPvToBranch(line, tesu, isCurrentBase);
		}

		/// <summary>
		/// Merges the PV moves into the branch tree one by one, starting at the origin position. A
		/// move that matches the existing move is skipped over. A move that differs switches to a
		/// branch already holding it or creates a new one. A move past the end of the branch is
		/// appended.
		/// </summary>
		public void AddPvToBranch(string line, int tesuIndex, bool isCurrentBase)
		{
			Kifu kifu = new Kifu();
			Te prevTe = tesuIndex > 0 ? moveList[tesuIndex - 1] : null;
			Kyokumen prevKyokumen = tesuIndex > 0 ? kyokumenList[tesuIndex - 1] : null;
			if (!isCurrentBase) {
				prevTe = tesuIndex > 1 ? moveList[tesuIndex - 2] : null;
				prevKyokumen = tesuIndex > 1 ? kyokumenList[tesuIndex - 2] : null;
			}
			Kyokumen originKyokumen = isCurrentBase ? kyokumen : kyokumenList[tesuIndex - 1];
			if (isJapanese) {
				kifu.ReadKIFPvLine(originKyokumen, prevTe, prevKyokumen, line, false);
			} else {
				kifu.ReadPSN2PvLine(originKyokumen, prevTe, prevKyokumen, line, false);
			}
			
			int newKifuInfoNum = currKifuInfoNum;
			int targetTesuIndex = -1;
			bool setIsCurrBase = false;
			kifu.GetKifuContent(out List<KifuInfo> newKifuInfoList, out string first, out string last);
			// The 1-based number of the first PV move. With tesuIndex 5 and the current base it is
			// 6, compared with MoveList[5]; otherwise it is 5, because the PV replaces move 5.
			int newTesuIndex = isCurrentBase ? tesuIndex + 1 : tesuIndex;
			Kyokumen newKyokumen = new Kyokumen(originKyokumen);
			int prevMoveListCount = moveList.Count;
			foreach (Te te in newKifuInfoList[0].MoveList) {
				newKyokumen.Move(te);
				// The PV runs past the end of this branch, so the move, a copy of the position and
				// a zero think time are appended. targetTesuIndex keeps the first move that
				// changed anything.
				if (newTesuIndex == kifuInfoList[newKifuInfoNum].MoveList.Count + 1) {
					kifuInfoList[newKifuInfoNum].MoveList.Add(te);
					kifuInfoList[newKifuInfoNum].KyokumenList.Add(new Kyokumen(newKyokumen));
					kifuInfoList[newKifuInfoNum].TimeList.Add(0);
					if (targetTesuIndex == -1) {
						targetTesuIndex = newTesuIndex;
					}
				} else if (!te.Equals(kifuInfoList[newKifuInfoNum].MoveList[newTesuIndex - 1])) {
					int sameKifuInfoNum = KifuInfoUtil.GetSameKifuInfoNum(kifuInfoList, kifuInfoList[newKifuInfoNum], newTesuIndex, te);
					if (sameKifuInfoNum != -1) {
						newKifuInfoNum = sameKifuInfoNum;
					} else {
						KifuInfo newKifuInfo = new KifuInfo(kifuInfoList[newKifuInfoNum].FindAncestorKifuInfo(newTesuIndex - 1), newTesuIndex);
						newKifuInfoNum = KifuInfoUtil.GetNewKifuInfoNum(kifuInfoList, newKifuInfoNum, newTesuIndex);
						kifuInfoList.Insert(newKifuInfoNum, newKifuInfo);
						kifuInfoList[newKifuInfoNum].MoveList.Add(te);
						kifuInfoList[newKifuInfoNum].KyokumenList.Add(new Kyokumen(newKyokumen));
						kifuInfoList[newKifuInfoNum].TimeList.Add(0);
					}
					if (targetTesuIndex == -1) {
						targetTesuIndex = newTesuIndex;
					}
					// The branch departs exactly at tesuIndex, where a PV not based on the current
					// position replaces the current move.
					if (!isCurrentBase && newTesuIndex == tesuIndex) {
						setIsCurrBase = true;
					}
				}
				newTesuIndex++;
			}
			// If every PV move already existed, targetTesuIndex stays -1 and the selection is left
			// alone.
			if (targetTesuIndex != -1) {
				if (boardMode == BoardMode.Analyze && !setIsCurrBase) {
					// In Analyze mode DontSendCommand is held during the branch switch unless the
					// switch replaces the current move, and it is cleared afterwards.
					analyzeInfo.DontSendCommand = true;
				}
				SetCurrentKifuInfoList(newKifuInfoNum, true, false, targetTesuIndex - tesuIndex, tesuIndex - targetTesuIndex, tesuIndex, false);
				graphView.ChangeShowMoves(moveList, tesuIndex);
				analyzeGameResultViewController.ChangeShowMoves(moveList, tesuIndex);
				if (boardMode == BoardMode.Analyze && analyzeInfo.DontSendCommand) {
					analyzeInfo.DontSendCommand = false;
				}
				// If the kifu had no moves before, the first merged PV enables the controls.
				if (prevMoveListCount == 0) {
					if (IsChangeableMode() || boardMode == BoardMode.Analyze || boardMode == BoardMode.MakeGame) {
						EnableControls();
					}
				}
			}
		}

        #endregion

        #region ClearInfo

        /// <summary>
        /// Resets the position list and display rows to one entry, the current position, as row 0.
        /// The row gets the comment marker if that position has a comment. moveList is not touched
        /// here.
        /// </summary>
        private void InitializeBoard()
		{
			kyokumenList.Clear();
			kifuMoveTimeList.Clear();
			kyokumenList.Add(new Kyokumen(kyokumen));
			kifuMoveTimeList.Add(Properties.Resources.StartPositionOneTotal);
			SetTebanLabelString(false);
			if (!String.IsNullOrEmpty(kyokumenList[0].Comment)) {
				kifuMoveTimeList[0] = MakeNewKifuLine(kifuMoveTimeList[0], true, 0);
			}
			kifuTableView.ReloadData();
		}

		/// <summary>
		/// Rebuilds display rows from index to the end of kyokumenList. Row idx is built from
		/// moveList[idx-1] and timeList[idx-1], with moveList[idx-2] as the previous move. Rows are
		/// appended, so kifuMoveTimeList must already hold exactly index rows, and timeInfo must
		/// hold the spent time of the earlier moves.
		/// </summary>
		private void UpdateKifuTableView(int index)
		{
			for (int idx = index; idx < kyokumenList.Count; idx++) {
				if (idx == 0) {
					kifuMoveTimeList.Add(Properties.Resources.StartPositionOneTotal);
					SetTebanLabelString(false);
				} else {
					Te prevTe = null;
					if (idx > 1) {
						prevTe = moveList[idx - 2];
					}
					Te te = moveList[idx - 1];
					int thinkTime = timeList[idx - 1];
					UpdateKifuMoveTimeList(te, prevTe, thinkTime, false);
				}
				
				if (!String.IsNullOrEmpty(kyokumenList[idx].Comment)) {
					string line = kifuMoveTimeList[idx];
					kifuMoveTimeList[idx] = MakeNewKifuLine(line, true, idx);
				}
			}
		}

		private void UpdateKifuMoveTimeList(Te te, Te prevTe, int thinkTime, bool redrawTimeInfo)
		{
			// AddToSpentTime returns the mover's cumulative time, which the row shows beside this
			// move's think time.
			int spentTime = timeInfo.AddToSpentTime(thinkTime, te.IsSente);
			AddToKifuMoveTimeList(te, prevTe, thinkTime, spentTime);
			
			if (redrawTimeInfo) {
				if (IsServerMatch()) {
					timeInfo.PrevTime = DateTime.Now;
				}
				if (!te.IsNullMove) {
					if (te.IsSente) {
						int senteLeftTime = matchInfo.SenteAvailableTime - timeInfo.SenteSpentTime;
						if (matchInfo.AddTimeType == AddTimeType.Increment) {
							// Shown remaining time includes past increments, for example
							// moveList.Count 3 gives (3+1)/2 = 2, plus one more for the current
							// move.
							int len = (moveList.Count + 1) / 2;
							senteLeftTime += matchInfo.SenteIncrementTime * len;
							senteLeftTime += matchInfo.SenteIncrementTime; // to add the current increment time
						} else if (senteLeftTime < 0 && matchInfo.AddTimeType == AddTimeType.Byoyomi) {
							senteLeftTime = 0;
						}
						senteTimeLabel.StringValue = new TimeSpan(0, 0, senteLeftTime).ToString();
					} else {
						int goteLeftTime = matchInfo.GoteAvailableTime - timeInfo.GoteSpentTime;
						if (matchInfo.AddTimeType == AddTimeType.Increment) {
							int len = (moveList.Count + 1) / 2;
							goteLeftTime += matchInfo.GoteIncrementTime * len;
							goteLeftTime += matchInfo.GoteIncrementTime; // to add the current increment time
						} else if (goteLeftTime < 0 && matchInfo.AddTimeType == AddTimeType.Byoyomi) {
							goteLeftTime = 0;
						}
						goteTimeLabel.StringValue = new TimeSpan(0, 0, goteLeftTime).ToString();
					}
					// Each real move restarts the one-second byoyomi timer from count 0. A null
					// move stops it and switches the labels to used time.
					TimerUtil.Stop(ref byoTimer);
					timeInfo.ByoCount = 0;
					TimerUtil.Start(ref byoTimer, true, 1, byoTimer_Tick);
				} else {
					TimerUtil.Stop(ref byoTimer);
					timeLabel.StringValue = Properties.Resources.TimeUsed;
					senteTimeLabel.StringValue = new TimeSpan(0, 0, timeInfo.SenteSpentTime).ToString();
					goteTimeLabel.StringValue = new TimeSpan(0, 0, timeInfo.GoteSpentTime).ToString();
					byoyomiLabel.StringValue = "";
					senteByoyomiLabel.StringValue = "";
					goteByoyomiLabel.StringValue = "";
				}
				kifuTableView.ReloadData();
				kifuTableView.ScrollRowToVisible(tesu);
			}
		}

		private void AddToKifuMoveTimeList(Te te, Te prevTe, int thinkTime, int spentTime)
		{
			// Row 0 is the start position, so the current row count is the move number of the new
			// line.
			int tesuNum = kifuMoveTimeList.Count;
			string line;
			if (isJapanese) {
				line = KifuUtil.MoveToString(tesuNum, te, prevTe, thinkTime, spentTime, false);
			} else {
				line = KifuUtil.MoveToPSNString(tesuNum, te, thinkTime, spentTime, false);
			}
			kifuMoveTimeList.Add(line);
		}

		private void AddMove(Te te)
		{
			int thinkTime = CalcThinkTime();
			AddMove(te, thinkTime, true);
		}

		private void AddMove(Te te, int thinkTime)
		{
			AddMove(te, thinkTime, true);
		}
		
		/// <summary>
		/// A real move changes kyokumen and stores a copy of it. A null move leaves kyokumen
		/// unchanged and stores a copy with an empty comment. In both cases moveList, kyokumenList
		/// and timeList each grow by one, then tesu increments before the display row is added.
		/// prevTe is read before the list grows.
		/// </summary>
		private void AddMove(Te te, int thinkTime, bool redrawTimeInfo)
		{
			Te prevTe = MoveUtil.GetLastMove(moveList);
			if (!te.IsNullMove) {
				kyokumen.Move(te);
				moveList.Add(te);
				kyokumenList.Add(new Kyokumen(kyokumen));
				// Engine matches also extend the stored position command string for the engine.
				if (boardMode == BoardMode.Match && IsEngineMatch()) {
					AddMoveToPositionCmdStr();
				}
			} else {
				moveList.Add(te);
				Kyokumen nullMoveKyokumen = new Kyokumen(kyokumen);
				nullMoveKyokumen.Comment = "";
				kyokumenList.Add(nullMoveKyokumen);
			}
			timeList.Add(thinkTime);
			tesu++;
			UpdateKifuMoveTimeList(te, prevTe, thinkTime, redrawTimeInfo);
			SetCommentText("");
		}

		private void AddNullMove(NullMoveType type)
		{
			int thinkTime = CalcThinkTime();
			AddNullMove(type, thinkTime, true);
		}

        private void AddNullMove(NullMoveType type, int thinkTime)
        {
			AddNullMove(type, thinkTime, true);
		}

		private void AddNullMove(NullMoveType type, int thinkTime, bool redrawTimeInfo)
		{
			// At most one null move can end the list; a second call is a no-op.
			if (MoveUtil.IsNullMoveLast(moveList)) {
				return;
			}
			Te te = new Te(type, kyokumen.Turn);
			AddMove(te, thinkTime, redrawTimeInfo);
		}

		/// <summary>
		/// Truncates to index positions: with index 4, kyokumenList and the display rows keep
		/// entries 0 to 3, and moveList and timeList keep 3 moves. When deleteList is false only
		/// the display rows are trimmed. Spent time is then recounted from the first index-1 moves.
		/// </summary>
		private void RemoveRangeKyokumen(int index, bool deleteList, bool selectLast)
		{
			if (deleteList) {
				kyokumenList.RemoveRange(index, kyokumenList.Count - index);
				if (index > 0) {
					moveList.RemoveRange(index - 1, moveList.Count - (index - 1));
					timeList.RemoveRange(index - 1, timeList.Count - (index - 1));
				}
			}
			kifuMoveTimeList.RemoveRange(index, kifuMoveTimeList.Count - index);

			timeInfo.ClearSpentTime();
			for (int idx = 0; idx < index - 1; idx++) {
				if (moveList[idx].IsSente) {
					timeInfo.SenteSpentTime += timeList[idx];
				} else {
					timeInfo.GoteSpentTime += timeList[idx];
				}
			}
			// selectLast makes the last stored position current and selects its row.
			if (selectLast) {
				kyokumen = new Kyokumen(kyokumenList[kyokumenList.Count - 1]);
				tesu = kifuMoveTimeList.Count - 1;
				dontChangeTesuWhenReloaded = true;
				kifuTableView.ReloadData();
				KifuSelectionDidChange();
			}
			// After a real deletion the current branch may be removed. If RemoveBranchKifuInfo
			// returns a different index, GetListFrom is called for the branch now current.
			if (deleteList && selectLast) {
				int temp = currKifuInfoNum;
				currKifuInfoNum = KifuInfoUtil.RemoveBranchKifuInfo(kifuInfoList, currKifuInfoNum, tesu);
				if (currKifuInfoNum != temp) {
					kifuInfoList[currKifuInfoNum].GetListFrom(kyokumenList, moveList, timeList);
				}
			}
				
		}

		/// <summary>
		/// Leaves one empty branch at index 0 and applies it to the data lists.
		/// </summary>
		private void InitKifuInfoList()
		{
			kifuInfoList.Clear();
			KifuInfo newKifuInfo = new KifuInfo();
			kifuInfoList.Add(newKifuInfo);
			newKifuInfo.ApplyTo(ref kyokumenList, ref moveList, ref timeList);
			currKifuInfoNum = 0;
		}

		private void ClearKifuInfo()
		{
			tesu = 0;
			timeInfo.ClearSpentTime();
			kifuMoveTimeList.Clear();
			InitKifuInfoList();
			kifuTableView.ReloadData();
		}

		private void ClearNameAndTimeInfo()
		{
			ClearNameAndTimeInfo(true);
		}

		private void ClearNameAndTimeInfo(bool clearName)
		{
			if (clearName) {
				senteNameLabel.StringValue = "";
				ToolTipUtil.SetToolTipIfNeeded(senteNameLabel);
				goteNameLabel.StringValue = "";
				ToolTipUtil.SetToolTipIfNeeded(goteNameLabel);
			}
			// In a match the labels show time left. Increment mode adds the increments for moves
			// played so far plus the current one, and byoyomi clamps at zero and shows count 0 out
			// of the byoyomi seconds.
			if (boardMode == BoardMode.Match) {
				timeLabel.StringValue = Properties.Resources.TimeLeft;
				int senteAvailableTime = matchInfo.SenteAvailableTime - timeInfo.SenteSpentTime;
				int goteAvailableTime = matchInfo.GoteAvailableTime - timeInfo.GoteSpentTime;
				if (matchInfo.AddTimeType == AddTimeType.Increment) {
					TimeUtil.GetTotalIncrementedTime(moveList.Count, kyokumenList[0].IsTurnSente, matchInfo.SenteIncrementTime, matchInfo.GoteIncrementTime, out int senteAdded, out int goteAdded);
					senteAvailableTime += senteAdded + matchInfo.SenteIncrementTime;
					goteAvailableTime += goteAdded + matchInfo.GoteIncrementTime;
				} else if (matchInfo.AddTimeType == AddTimeType.Byoyomi) {
					senteAvailableTime = Math.Max(senteAvailableTime, 0);
					goteAvailableTime = Math.Max(goteAvailableTime, 0);
				}
				senteTimeLabel.StringValue = new TimeSpan(0, 0, senteAvailableTime).ToString();
				goteTimeLabel.StringValue = new TimeSpan(0, 0, goteAvailableTime).ToString();
				if (matchInfo.AddTimeType == AddTimeType.Byoyomi) {
					if (!isJapanese) {
						byoyomiLabel.Font = NSFont.FromFontName(byoyomiLabel.Font.FontName, 18f);
					}
					byoyomiLabel.StringValue = Properties.Resources.Byoyomi;
					senteByoyomiLabel.StringValue = "0/" + matchInfo.SenteByoyomiTime;
					goteByoyomiLabel.StringValue= "0/" + matchInfo.GoteByoyomiTime;
				} else {
					if (matchInfo.AddTimeType == AddTimeType.Increment) {
						if (!isJapanese) {
							byoyomiLabel.Font = NSFont.FromFontName(byoyomiLabel.Font.FontName, 16f);
						}
						byoyomiLabel.StringValue = Properties.Resources.Increment;
						senteByoyomiLabel.StringValue = matchInfo.SenteIncrementTime + Properties.Resources.SecondsShort;
						goteByoyomiLabel.StringValue = matchInfo.GoteIncrementTime + Properties.Resources.SecondsShort;
					} else {
						if (!isJapanese) {
							byoyomiLabel.Font = NSFont.FromFontName(byoyomiLabel.Font.FontName, 18f);
						}
						byoyomiLabel.StringValue = Properties.Resources.Byoyomi;
						senteByoyomiLabel.StringValue = Properties.Resources.ByoyomiNone;
						goteByoyomiLabel.StringValue = Properties.Resources.ByoyomiNone;
					}
				}
			} else {
				timeLabel.StringValue = Properties.Resources.TimeUsed;
				TimeSpan spentTime = new TimeSpan(0, 0, 0);
				senteTimeLabel.StringValue = spentTime.ToString();
				goteTimeLabel.StringValue = spentTime.ToString();
				byoyomiLabel.StringValue = "";
				senteByoyomiLabel.StringValue = "";
				goteByoyomiLabel.StringValue = "";				
			}
		}

		private void ClearThinkAndSeriesInfo()
		{
			graphView.Init(16);
			infoViewControl[0].ClearAllInfo();
			infoViewControl[1].ClearAllInfo();
			seriesLabel.StringValue = "";
			ToolTipUtil.SetToolTipIfNeeded(seriesLabel);
			analyzeGameResultViewController.ClearAllInfo();
		}

		private void ClearGameInfo()
		{
			gameInfo = new GameInfo();
		}

		private void ClearAllInfo()
		{
			ClearAllInfo(true);
		}

		/// <summary>
		/// Resets kifu, names, times, engine info, graph and game info; the comment is cleared only
		/// when clearComment is true.
		/// </summary>
		public void ClearAllInfo(bool clearComment)
		{
			ClearKifuInfo();
			ClearNameAndTimeInfo();
			ClearThinkAndSeriesInfo();
			ClearGameInfo();
			if (clearComment) {
				SetCommentText("");
			}
		}

		#endregion

		#region Time

		/// <summary>
		/// Shows spent time up to the selected row, so it follows navigation through the kifu.
		/// </summary>
		private void ShowCurrentSpentTime()
		{
			CalcSpentTime(tesu, out int senteSpentTime, out int goteSpentTime);
			senteTimeLabel.StringValue = new TimeSpan(0, 0, senteSpentTime).ToString();
			goteTimeLabel.StringValue = new TimeSpan(0, 0, goteSpentTime).ToString();
		}

		/// <summary>
		/// Sums think times of the first index moves per side: sente 10 s, gote 5 s, sente 7 s with
		/// index 3 gives sente 17 and gote 5.
		/// </summary>
		private void CalcSpentTime(int index, out int senteSpentTime, out int goteSpentTime)
		{
			senteSpentTime = 0;
			goteSpentTime = 0;
			for (int idx = 0; idx < index; idx++) {
				if (moveList[idx].IsSente) {
					senteSpentTime += timeList[idx];
				} else {
					goteSpentTime += timeList[idx];
				}
			}
		}

		/// <summary>
		/// Measures from timeInfo.PrevTime, ending at the animation's MovedTime while a move
		/// animates, otherwise now. Seconds are truncated: RoundUpTime adds one, so 2.3 s becomes
		/// 3. A zero result becomes LeastTimePerMove when that is set. PrevTime is then set to now
		/// for the next move.
		/// </summary>
		private int CalcThinkTime()
		{
			DateTime now = DateTime.Now;
			TimeSpan diff;
			if (animationInfo.AnimatingNow) {
				diff = animationInfo.MovedTime - timeInfo.PrevTime;
			} else {
				diff = now - timeInfo.PrevTime;
			}
			int thinkTime = (int)diff.TotalSeconds;
			if (matchInfo.RoundUpTime) {
				thinkTime++;
			}
			if (thinkTime == 0 && matchInfo.LeastTimePerMove != 0) {
				thinkTime = matchInfo.LeastTimePerMove;
			}
			timeInfo.PrevTime = now;
			return thinkTime;
		}

		/// <summary>
		/// Under byoyomi, when the side to move has used up main time, resets its label to count 0
		/// out of its byoyomi seconds.
		/// </summary>
		private void ResetByoyomiZeroIfNeeded()
		{
			if (matchInfo.AddTimeType != AddTimeType.Byoyomi) {
				return;
			}

			if (kyokumen.IsTurnSente && matchInfo.SenteAvailableTime - timeInfo.SenteSpentTime < 0) {
				senteByoyomiLabel.StringValue = "0/" + matchInfo.SenteByoyomiTime;
			} else if (kyokumen.IsTurnGote && matchInfo.GoteAvailableTime - timeInfo.GoteSpentTime < 0) {
				goteByoyomiLabel.StringValue = "0/" + matchInfo.GoteByoyomiTime;
			}
		}

		/// <summary>
		/// Clears the byoyomi count and reference time before starting the repeating one-second
		/// tick.
		/// </summary>
		private void StartByoTimer()
		{
			timeInfo.ClearByoCountAndSetPrevTime();
			TimerUtil.Start(ref byoTimer, true, 1, byoTimer_Tick);
		}

		private void SetCurrentTebanTime(int seconds)
		{
			TimeSpan leftTime = new TimeSpan(0, 0, seconds);
			if (kyokumen.IsTurnSente) {
				senteTimeLabel.StringValue = leftTime.ToString();
			} else {
				goteTimeLabel.StringValue = leftTime.ToString();
			}
		}

		#endregion

		#region Engine/Network

		/// <summary>
		/// EngineToNetwork counts as an engine match whether or not it is P2P.
		/// </summary>
		public bool IsEngineMatch()
		{
			return (matchInfo.MatchType == MatchType.HumanToEngine
			        || matchInfo.MatchType == MatchType.EngineToEngine
			        || (matchInfo.MatchType == MatchType.EngineToNetwork));
		}

		/// <summary>
		/// Network types count only when P2P, unlike IsEngineMatch.
		/// </summary>
		private bool IsEngineMatchWithoutServer()
		{
			return (matchInfo.MatchType == MatchType.HumanToEngine
			        || matchInfo.MatchType == MatchType.EngineToEngine
			        || ((matchInfo.MatchType == MatchType.EngineToNetwork)
			            && matchInfo.IsP2P));
		}

		/// <summary>
		/// Local human games, including P2P network games, take the local path in AddMoveWithMouse.
		/// </summary>
		private bool IsHumanMatchWithoutServer()
		{
			return ((matchInfo.MatchType == MatchType.Human)
			        || (matchInfo.MatchType == MatchType.HumanToEngine)
			        || ((matchInfo.MatchType == MatchType.HumanToNetwork)
			            && matchInfo.IsP2P));
		}

		private bool IsNetworkMatch()
		{
			return (matchInfo.MatchType == MatchType.HumanToNetwork
			        || matchInfo.MatchType == MatchType.EngineToNetwork);
		}

		/// <summary>
		/// A network game that is not P2P goes through a server.
		/// </summary>
		private bool IsServerMatch()
		{
			return (IsNetworkMatch() && !matchInfo.IsP2P);
		}

		/// <summary>
		/// Any exception while checking the process counts as not running.
		/// </summary>
		public bool IsEngineValid(int num)
		{
			bool alive = false;
			try {
				if (processInfo[num] != null && processInfo[num].Process != null && processInfo[num].Process.IsRunning) {
					alive = true;
				}
			} catch (Exception) { }
			return alive;
		}

		/// <summary>
		/// Covers engine slots 0 and 1. The task registration is removed before the process is
		/// terminated and waited for, and errors are ignored.
		/// </summary>
		private void KillProcessIfAlive()
		{
			for (int i = 0; i < 2; i++) {
				if (IsEngineValid(i)) {
					try {
						TaskUtil.RemoveTask(processInfo[i].Process, this);
						processInfo[i].Process.Terminate();
						processInfo[i].Process.WaitUntilExit();
					} catch (Exception) { }
				}
			}
		}

		/// <summary>
		/// Only the writer is checked; CloseTCPIfOpen clears both reader and writer.
		/// </summary>
		public bool IsNetworkValid()
		{
			return (clientWriter != null);
		}

		private void CloseTCPIfOpen()
		{
			clientReader?.Close();
			clientWriter?.Close();
			clientReader = null;
			clientWriter = null;
		}

		#endregion

		/// <summary>
		/// Notification selectors route engine output to slot 0 here and slot 1 below.
		/// </summary>
		[Export("GetDataFromTask1:")]
		private void GetDataFromTask1(NSNotification notification)
		{
			GetDataFromTask(notification, 0);
		}
		[Export("GetDataFromTask2:")]
		private void GetDataFromTask2(NSNotification notification)
		{
			GetDataFromTask(notification, 1);
		}
	}
}
