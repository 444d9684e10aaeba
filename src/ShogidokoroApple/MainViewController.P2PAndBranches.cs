/*
 * Handles peer-to-peer network games over CSA-style text messages, and manages kifu branches: a
 * right-click menu on the move table, reordering and deleting branches, and switching which branch
 * is shown. It also covers comment editing, the Space/Escape shortcuts and starting or stopping
 * analysis. Branch state lives in kifuInfoList and currKifuInfoNum. SetCurrentKifuInfoList copies
 * the chosen entry into kyokumenList, moveList and timeList, redraws the table, and uses
 * AddBranchMark to add the "+" and "*" suffixes to kifuMoveTimeList that the right-click menu
 * later reads. In Analyze mode a branch switch also stops or restarts the engine, unless
 * analyzeInfo.DontSendCommand is set.
 */
using System;
using System.Collections.Generic;
using Foundation;
using AppKit;
using System.IO;
using ObjCRuntime;
using CoreGraphics;
using AVFoundation;
using MobileCoreServices;
using System.Net.Http;
using System.Linq;

namespace ShogidokoroApple
{
	public partial class MainViewController : NSViewController, INSSplitViewDelegate
	{
		[Outlet]
		BoardView boardView { get; set; }

		[Outlet]
		NSMenu branchMenu { get; set; }

		[Outlet]
		NSTextField byoyomiLabel { get; set; }

		[Outlet]
		NSBox commentBox { get; set; }

		[Outlet]
		NSTextField commentLabel { get; set; }

		[Outlet]
		NSTextView commentTextView { get; set; }

		[Outlet]
		NSButton deleteCommentButton { get; set; }

		[Outlet]
		NSTextField goteByoyomiLabel { get; set; }

		[Outlet]
		NSTextField goteNameLabel { get; set; }

		[Outlet]
		NSTextField goteTimeLabel { get; set; }

		[Outlet]
		NSSplitView graphSplitView { get; set; }

		[Outlet]
		NSView infoViewContainer1 { get; set; }

		[Outlet]
		NSView infoViewContainer2 { get; set; }

		[Outlet]
		KifuTableView kifuTableView { get; set; }

		[Outlet]
		NSTextField modeLabel { get; set; }

		[Outlet]
		NameTimeView nameTimeView { get; set; }

		[Outlet]
		NSMenu pieceMenu { get; set; }

		[Outlet]
		NSTextField senteByoyomiLabel { get; set; }

		[Outlet]
		NSTextField senteNameLabel { get; set; }

		[Outlet]
		NSTextField senteTimeLabel { get; set; }

		[Outlet]
		NSTextField seriesLabel { get; set; }

		[Outlet]
		NSTextField tebanLabel { get; set; }

		[Outlet]
		NSTextField timeLabel { get; set; }

		[Outlet]
		ToolButton toolAnalyzeButton { get; set; }

		[Outlet]
		ToolButton toolAnalyzeGameButton { get; set; }

		[Outlet]
		ToolButton toolEnterKingButton { get; set; }

		[Outlet]
		ToolButton toolFirstMoveButton { get; set; }

		[Outlet]
		ToolButton toolForwardMoveButton { get; set; }

		[Outlet]
		ToolButton toolInterruptButton { get; set; }

		[Outlet]
		ToolButton toolLastMoveButton { get; set; }

		[Outlet]
		ToolButton toolLogoutButton { get; set; }

		[Outlet]
		ToolButton toolMoveNowButton { get; set; }

		[Outlet]
		ToolButton toolNextMoveButton { get; set; }

		[Outlet]
		ToolButton toolOpenButton { get; set; }

		[Outlet]
		ToolButton toolPrevMoveButton { get; set; }

		[Outlet]
		ToolButton toolProblemButton { get; set; }

		[Outlet]
		ToolButton toolResignButton { get; set; }

		[Outlet]
		ToolButton toolReverseMoveButton { get; set; }

		[Outlet]
		ToolButton toolSaveButton { get; set; }

		[Outlet]
		ToolButton toolStopMoveButton { get; set; }

		[Outlet]
		ToolButton toolUndoButton { get; set; }

		[Outlet]
		NSButton updateCommentButton { get; set; }

        private void SendMoveToNetwork(Te te)
        {
            // The side sign goes in front of the CSA move text so the peer can tell which side
            // moved.
            string teban = te.CSATebanSign();
            string move = KifuUtil.MoveToCSAString(te);
            SendToNetwork(teban + move);
        }

        private void SendMoveAndCommentToNetwork(Te te, int score, string pvStr)
        {
            string teban = te.CSATebanSign();
            string move = KifuUtil.MoveToCSAString(te);
            // Builds a CSA comment of the form ",'* score pv"; with score 120 and an empty pvStr
            // this is ",'* 120", with no trailing space, because the PV is only appended when
            // present.
            string comment = ",'* " + score.ToString();
            if (!pvStr.Equals(""))
            {
                comment += " " + pvStr;
            }
            SendToNetwork(teban + move + comment);
        }

        private void ReadyNextP2PMatch()
        {
            // CurrGameIndex is checked against the series length: while games remain, the next one
            // is prepared; otherwise the series ends with LOGOUT.
            if (matchInfo.CurrGameIndex <= matchInfo.SeriesGames)
            {
                ReadyNextMatch(true);
                // Only the client side logs in again for each game; the P2P server side waits.
                if (!matchInfo.IsP2PServer)
                {
                    // The login name is either the engine's name with its suffix or the configured
                    // login name; the password is sent in both cases.
                    if (p2pMatchPref.UseEngineNameAsLoginName)
                    {
                        SendToNetwork("LOGIN " + processInfo[0].Engine.NameWithSuffix + " " + p2pMatchPref.Password);
                    }
                    else
                    {
                        SendToNetwork("LOGIN " + p2pMatchPref.LoginName + " " + p2pMatchPref.Password);
                    }
                }
                SetSeriesLabel(false);
            }
            else
            {
                SetSeriesLabel(false);
                SetBoardMode(BoardMode.Normal);
                SendToNetwork("LOGOUT");
                // While logoutTimer is valid, the analyze buttons below return at once.
                TimerUtil.Start(ref logoutTimer, false, 2, logoutTimer_Tick);
            }
        }

        private void InitSeriesInfoName()
        {
            // Names are fixed from the first game's point of view; SetP2PMatchInfo swaps them on
            // alternate games.
            if (matchInfo.MatchType == MatchType.HumanToNetwork)
            {
                seriesInfo.SenteName = matchInfo.IsP2PFirstSente ? "Human" : matchInfo.ClientName;
                seriesInfo.GoteName = matchInfo.IsP2PFirstSente ? matchInfo.ClientName : "Human";
            }
            else
            {
                seriesInfo.SenteName = matchInfo.IsP2PFirstSente ? matchInfo.HumanEngines[0].Engine.NameWithSuffix : matchInfo.ClientName;
                seriesInfo.GoteName = matchInfo.IsP2PFirstSente ? matchInfo.ClientName : matchInfo.HumanEngines[0].Engine.NameWithSuffix;
            }
        }

        private void SetP2PMatchInfo(bool isThisSente)
        {
            // Odd game numbers, or series without alternating turns, keep the stored order. With
            // AlternateTurn on, game 2 shows GoteName in the sente label and SenteName in the gote
            // label.
            if (matchInfo.CurrGameIndex % 2 == 1 || !matchInfo.AlternateTurn)
            {
                senteNameLabel.StringValue = seriesInfo.SenteName;
                ToolTipUtil.SetToolTipIfNeeded(this.senteNameLabel);
                goteNameLabel.StringValue = seriesInfo.GoteName;
                ToolTipUtil.SetToolTipIfNeeded(this.goteNameLabel);
            }
            else
            {
                senteNameLabel.StringValue = seriesInfo.GoteName;
                ToolTipUtil.SetToolTipIfNeeded(this.senteNameLabel);
                goteNameLabel.StringValue = seriesInfo.SenteName;
                ToolTipUtil.SetToolTipIfNeeded(this.goteNameLabel);
            }

            // Player types depend only on isThisSente. The local side is Human or Engine, and the
            // other side is Network.
            if (matchInfo.MatchType == MatchType.HumanToNetwork)
            {
                matchInfo.SentePlayerType = isThisSente ? PlayerType.Human : PlayerType.Network;
                matchInfo.GotePlayerType = isThisSente ? PlayerType.Network : PlayerType.Human;
            }
            else if (matchInfo.MatchType == MatchType.EngineToNetwork)
            {
                matchInfo.SentePlayerType = isThisSente ? PlayerType.Engine : PlayerType.Network;
                matchInfo.GotePlayerType = isThisSente ? PlayerType.Network : PlayerType.Engine;
                // The engine's side value is stored before the info view is labelled, because
                // SetEngineName receives it.
                processInfo[0].WhichSide = isThisSente ? (byte)16 : (byte)32;
                infoViewControl[0].SetEngineName(matchInfo.HumanEngines[0].Engine.NameWithSuffix, processInfo[0].WhichSide);
            }
        }

        private void SendP2PMatchInfo(bool isThisSente)
        {
            SendToNetwork("BEGIN Game_Summary");
            SendToNetwork("Protocol_Version:1.1");
            SendToNetwork("Protocol_Mode:Direct");
            SendToNetwork("Format:Shogi 1.0");
            SendToNetwork("Declaration:Jishogi 1.1");
            SendToNetwork("Name+:" + senteNameLabel.StringValue);
            SendToNetwork("Name-:" + goteNameLabel.StringValue);
            // The summary is read by the peer, so Your_Turn names the peer's side: "-" when this
            // side is sente, "+" otherwise.
            SendToNetwork("Your_Turn:" + (isThisSente ? "-" : "+"));
            SendToNetwork("To_Move:+"); // 開始局面の手番の通信対局クライアントを表す。規定値は+。
            SendToNetwork("BEGIN Time");
            SendToNetwork("Time_Unit:1sec");
            // All time fields come from the sente settings, so both players get the same clock.
            SendToNetwork("Total_Time:" + matchInfo.SenteAvailableTime.ToString());
            SendToNetwork("Byoyomi:" + matchInfo.SenteByoyomiTime.ToString());
            SendToNetwork("Increment:" + matchInfo.SenteIncrementTime.ToString());
            SendToNetwork("Least_Time_Per_Move:1");
            SendToNetwork("END Time");
            // The position block always sends the standard even-game starting position with sente
            // ("+") to move.
            SendToNetwork("BEGIN Position");
            SendToNetwork("P1-KY-KE-GI-KI-OU-KI-GI-KE-KY");
            SendToNetwork("P2 * -HI *  *  *  *  * -KA * ");
            SendToNetwork("P3-FU-FU-FU-FU-FU-FU-FU-FU-FU");
            SendToNetwork("P4 *  *  *  *  *  *  *  *  * ");
            SendToNetwork("P5 *  *  *  *  *  *  *  *  * ");
            SendToNetwork("P6 *  *  *  *  *  *  *  *  * ");
            SendToNetwork("P7+FU+FU+FU+FU+FU+FU+FU+FU+FU");
            SendToNetwork("P8 * +KA *  *  *  *  * +HI * ");
            SendToNetwork("P9+KY+KE+GI+KI+OU+KI+GI+KE+KY");
            SendToNetwork("+");
            SendToNetwork("END Position");
            SendToNetwork("END Game_Summary");
        }

		public void KifuTableViewRightClick()
		{
			// The menu is cleared first so that an early return leaves it empty.
			branchMenu.RemoveAllItems();

			int row = (int)kifuTableView.ClickedRow;
			if (row == -1)
			{
				return;
			}

			// Outside changeable modes, branches can still be edited in Analyze mode, or in
			// MakeGame mode when MakeBranch is enabled.
			if (!IsChangeableMode())
			{
				if ((boardMode != BoardMode.MakeGame || !makeGamePref.MakeBranch) && boardMode != BoardMode.Analyze)
				{
					return;
				}
			}
			if (boardMode == BoardMode.MakeGame || boardMode == BoardMode.Analyze)
			{
				// In MakeGame and Analyze modes the last row can be a trailing null move, which
				// has no branch menu.
				if (row == (int)kifuTableView.RowCount - 1 && MoveUtil.IsNullMoveLast(moveList))
				{
					return;
				}
			}

			string move = kifuMoveTimeList[row];
			// Rows get "+" or "*" from AddBranchMark and AddAncestorBranchMark; any other row is
			// not a branch point.
			if (!(move.EndsWith("+") || move.EndsWith("*")))
			{
				return; // NotBranchMove
			}

			KifuInfo currKifuInfo = kifuInfoList[currKifuInfoNum];
			// The first entry is the line the current one shares at this row. Its move at row - 1
			// is the title, since row r shows moveList[r - 1].
			KifuInfo ancestorKifuInfo = KifuInfoUtil.FindAncestorKifuInfo(kifuInfoList, currKifuInfo, row);
			bool isPromotion;
			string title = MoveUtil.GetMoveString(ancestorKifuInfo.MoveList, row - 1, isJapanese, out isPromotion);
			var item = new NSMenuItem(title, branchMenuItem_Click);
			// Each menu item's Tag is an index into kifuInfoList; the handlers read it back.
			for (int i = 0; i < kifuInfoList.Count; i++)
			{
				if (kifuInfoList[i] == ancestorKifuInfo)
				{
					item.Tag = i;
					// In Analyze or MakeGame mode, promotion moves are disabled and get a " "
					// RepresentedObject. In Analyze mode every entry is also disabled when
					// IsAnalyzePositionChangeable is false.
					if ((boardMode == BoardMode.Analyze || boardMode == BoardMode.MakeGame) && (isPromotion || (boardMode == BoardMode.Analyze && !IsAnalyzePositionChangeable())))
					{
						item.Enabled = false;
						if (isPromotion)
						{
							item.RepresentedObject = (NSString)" ";
						}
					}
					break;
				}
			}
			AddBranchSubMenus(item, (int)item.Tag);
			branchMenu.AddItem(item);

			// After this loop, the Up item is removed from the first entry's submenu and the Down
			// item (index 1 of Up/Down/Delete) from the last entry's. If only one entry was added,
			// both come off the same submenu.
			bool existCheckMark = false;
			for (int i = 0; i < kifuInfoList.Count; i++)
			{
				KifuInfo kifuInfo = kifuInfoList[i];
				// Alternatives are the branches that start at this row from the same ancestor. The
				// one that the current line is, or descends from, gets the check mark.
				if (kifuInfo.StartIndex == row && kifuInfo.ParentKifuInfo == ancestorKifuInfo)
				{
					title = MoveUtil.GetMoveString(kifuInfo.MoveList, row - 1, isJapanese, out isPromotion);
					item = new NSMenuItem(title, branchMenuItem_Click);
					if (currKifuInfo.IsDescendantOf(kifuInfo))
					{
						item.State = NSCellStateValue.On;
						existCheckMark = true;
					}
					if (boardMode == BoardMode.Analyze || boardMode == BoardMode.MakeGame)
					{
						if (isPromotion || (boardMode == BoardMode.Analyze && !IsAnalyzePositionChangeable()))
						{
							item.Enabled = false;
							if (isPromotion)
							{
								item.RepresentedObject = (NSString)" ";
							}
						}
					}
					item.Tag = i;
					AddBranchSubMenus(item, i);
					branchMenu.AddItem(item);
				}
			}

			(branchMenu.Items[0].Submenu).RemoveItemAt(0);
			(branchMenu.Items[branchMenu.Count - 1].Submenu).RemoveItemAt(1);

			// With no branch checked, the current line is the ancestor's own continuation, so the
			// first entry gets the check mark.
			if (!existCheckMark)
			{
				(branchMenu.Items[0]).State = NSCellStateValue.On;
			}
		}

		private void AddBranchSubMenus(NSMenuItem item, int subItemNum)
		{
			// Every entry gets its own Up/Down/Delete submenu. Each command carries the same
			// kifuInfoList index as its parent item.
			item.Submenu = new NSMenu();
			var subItem = new NSMenuItem(Properties.Resources.BranchMenuUp, upBranchMenuItem_Click);
			subItem.Tag = subItemNum;
			(item.Submenu).AddItem(subItem);
			subItem = new NSMenuItem(Properties.Resources.BranchMenuDown, downBranchMenuItem_Click);
			subItem.Tag = subItemNum;
			(item.Submenu).AddItem(subItem);
			subItem = new NSMenuItem(Properties.Resources.BranchMenuDelete, deleteBranchMenuItem_Click);
			subItem.Tag = subItemNum;
			(item.Submenu).AddItem(subItem);
		}

		private void upBranchMenuItem_Click(object sender, EventArgs e)
		{
			var item = (NSMenuItem)sender;
			var moveInfoNum = (int)item.Tag;
			UpDownBranchMenuItem(moveInfoNum, true);
		}

		private void downBranchMenuItem_Click(object sender, EventArgs e)
		{
			var item = (NSMenuItem)sender;
			var moveInfoNum = (int)item.Tag;
			UpDownBranchMenuItem(moveInfoNum, false);
		}

		private void UpDownBranchMenuItem(int moveInfoNum, bool up)
		{
			// ClickedRow is still the row that was right-clicked when the menu opened, so it names
			// the branch point being reordered.
			int selectedRow = (int)kifuTableView.ClickedRow;
			KifuInfo kifuInfo = kifuInfoList[moveInfoNum];
			// Swap returns the new index of the current entry after reordering, or -1 when nothing
			// was swapped.
			int newNum = KifuInfoUtil.Swap(kifuInfoList, kifuInfo, currKifuInfoNum, selectedRow, up);
			if (newNum != -1)
			{
				// DontSendCommand is set around the redraw so SetCurrentKifuInfoList skips
				// stopping or restarting the analysis engine. Reordering does not change the
				// position.
				if (boardMode == BoardMode.Analyze)
				{
					analyzeInfo.DontSendCommand = true;
				}
				// isUpDown = true skips KifuSelectionDidChange, so the selection handler is not
				// run again for a pure reorder.
				SetCurrentKifuInfoList(newNum, true, false, 0, 0, selectedRow, true);
				if (boardMode == BoardMode.Analyze)
				{
					if (analyzeInfo.DontSendCommand)
					{
						analyzeInfo.DontSendCommand = false;
					}
				}
			}
		}

		private void deleteBranchMenuItem_Click(object sender, EventArgs e)
		{
			// The current entry is kept by reference because indexes shift once an entry is
			// removed; it is found again by reference afterwards.
			KifuInfo originalKifuInfo = kifuInfoList[currKifuInfoNum];
			int moveInfoNum = (int)(((NSMenuItem)sender).Tag);
			bool isCurrKifuInfo = moveInfoNum == currKifuInfoNum;
			int changeIndex = 0;

			int removedNum = (int)kifuTableView.ClickedRow;

			KifuInfoUtil.RemoveBranchKifuInfo(kifuInfoList, moveInfoNum, removedNum);
			// A StartIndex other than the clicked row means the clicked entry is the ancestor
			// line. That line is replaced by its child branch starting at this row: the child's
			// moves are copied into it, the child's index is the one removed, and its children are
			// re-parented.
			if (kifuInfoList[moveInfoNum].StartIndex != removedNum)
			{
				KifuInfo newParentKifuInfo = KifuInfoUtil.FindChildKifuInfo(kifuInfoList, kifuInfoList[moveInfoNum], removedNum);
				kifuInfoList[moveInfoNum].GetListFrom(newParentKifuInfo);
				changeIndex = moveInfoNum;
				moveInfoNum = KifuInfoUtil.GetKifuInfoNum(kifuInfoList, newParentKifuInfo);
				KifuInfoUtil.ChangeParent(kifuInfoList, newParentKifuInfo);
			}
			else
			{
				// Deleting a branch itself falls back to showing its parent if the current entry
				// is gone.
				changeIndex = KifuInfoUtil.GetKifuInfoNum(kifuInfoList, kifuInfoList[moveInfoNum].ParentKifuInfo);
			}
			kifuInfoList.RemoveAt(moveInfoNum);

			int currNum = KifuInfoUtil.GetKifuInfoNum(kifuInfoList, originalKifuInfo);
			// currNum is -1 when the current entry was the one removed. The view then moves to
			// changeIndex, which is either the surviving ancestor slot or the removed branch's
			// parent.
			if (currNum == -1)
			{
				currNum = changeIndex;
			}

			SetCurrentKifuInfoList(currNum, true, false, 0, 0, removedNum, false);
			if (isCurrKifuInfo)
			{
				if ((boardMode == BoardMode.MakeGame && makeGamePref.MakeBranch) || boardMode == BoardMode.Analyze)
				{
					// If the shown line now ends in a null move, the row before it is selected,
					// matching the editing modes where null moves are allowed.
					if (tesu > 0 && moveList[tesu - 1].IsNullMove)
					{
						int row = tesu - 1;
						kifuTableView.SelectRow(row, false);
						kifuTableView.ScrollRowToVisible(row);
					}
				}
				graphView.ChangeShowMoves(moveList, tesu);
				analyzeGameResultViewController.ChangeShowMoves(moveList, tesu);
			}
		}

		private void branchMenuItem_Click(object sender, EventArgs e)
		{
			var item = (NSMenuItem)sender;
			int moveInfoNum = (int)item.Tag;
			// Choosing the branch already shown does nothing. Otherwise the table is redrawn from
			// the clicked row and the graph and game analysis views follow the new line.
			if (moveInfoNum != currKifuInfoNum)
			{
				SetCurrentKifuInfoList(moveInfoNum, true, false, 0, 0, (int)kifuTableView.ClickedRow, false);
				graphView.ChangeShowMoves(moveList, tesu);
				analyzeGameResultViewController.ChangeShowMoves(moveList, tesu);
			}
		}

		private void SetCurrentKifuInfoList(int newNum, bool redrawKifuTableView, bool selectPrevIfNullMoveIsLast, int deleteOffset, int selectOffset)
		{
			// Uses the current tesu as the start index and treats the call as a normal switch, not
			// a reorder.
			SetCurrentKifuInfoList(newNum, redrawKifuTableView, selectPrevIfNullMoveIsLast, deleteOffset, selectOffset, tesu, false);
		}

		// deleteOffset: the position where the last move is deleted when current kifu branch has a null move
		// selectOffset: the position where the selected row is moved after redrawing
		// index: the start of index in moveList (basically the same as tesu or kifuTableView.SelectedRow)
		private void SetCurrentKifuInfoList(int newNum, bool redrawKifuTableView, bool selectPrevIfNullMoveIsLast, int deleteOffset, int selectOffset, int index, bool isUpDown)
		{
			currKifuInfoNum = newNum;

            // This is read from the old moveList before ApplyTo replaces the lists, so it
            // describes the line being left.
            bool isLastMoveNullMove = index > 0 && moveList[index - 1].IsNullMove;
			kifuInfoList[currKifuInfoNum].ApplyTo(ref kyokumenList, ref moveList, ref timeList);
			if (redrawKifuTableView)
			{
				// Example: index 10, deleteOffset 0, a null move at moveList[9] and
				// selectPrevIfNullMoveIsLast true give lastIndex 9. tesu then becomes 9 +
				// selectOffset.
				int lastIndex = index + deleteOffset;
				if (selectPrevIfNullMoveIsLast & isLastMoveNullMove)
				{
					--lastIndex;
				}

                RemoveRangeKyokumen(lastIndex, false, false);
				UpdateKifuTableView(lastIndex);
				tesu = lastIndex + selectOffset;
				// The flag is set before ReloadData so reloading the table keeps the tesu just
				// computed.
				dontChangeTesuWhenReloaded = true;
				kifuTableView.ReloadData();
                if (!isUpDown)
                {
                    KifuSelectionDidChange();
                }
			}

			// The branch suffixes are added after the table rows are rebuilt, so they apply to the
			// new line's rows.
			AddBranchMark();

			if (boardMode == BoardMode.Analyze)
			{
                if (!analyzeInfo.DontSendCommand)
                {
                    // Re-checked against the new tesu, because the value above described the old
                    // line.
                    isLastMoveNullMove = tesu > 0 && moveList[tesu - 1].IsNullMove;
                    if (isLastMoveNullMove)
                    {
                        kifuTableView.SelectRow(kifuTableView.SelectedRow - 1, false); // avoid loop from KifuSelectionDidChange
                    }
			        possibleMoves = kyokumen.MakeLegalMoves(possibleMoveArray);
                    // A thinking engine is told to stop, and ReadyToNextAnalyze marks that
                    // analysis should resume after its bestmove. An idle engine gets the new
                    // position at once.
                    if (analyzeInfo.Status == AnalyzeEngineStatus.Thinking)
				    {
					    analyzeInfo.Status = AnalyzeEngineStatus.SentStopAndWaitingBestmove;
					    analyzeInfo.ReadyToNextAnalyze = true;
					    toolUndoButton.Enabled = false;
					    toolInterruptButton.Enabled = false;
					    infoViewControl[0].SetEngineName(analyzePref.Engine.NameWithSuffix, 0); 
					    SendToEngine(0, "stop");
				    }
				    else if (analyzeInfo.Status == AnalyzeEngineStatus.Idling)
				    {
					    SendPositionAndGoForAnalyze();
					    SetCurrentTebanTime(0);
					    StartByoTimer();
				    }
                }
			}
		}

		private void AddBranchMark()
		{
			// Ancestor rows are marked first, then the start row of every child of the current
			// line gets "+".
			KifuInfo kifuInfo = kifuInfoList[currKifuInfoNum];
			AddAncestorBranchMark(kifuInfo);
			// Only entries after the current index are scanned for children.
			for (int i = currKifuInfoNum + 1; i < kifuInfoList.Count; i++)
			{
				if (kifuInfoList[i].ParentKifuInfo == kifuInfo)
				{
					string sstr = kifuMoveTimeList[kifuInfoList[i].StartIndex];
					if (!sstr.EndsWith("+"))
					{
						sstr += "+";
						kifuMoveTimeList[kifuInfoList[i].StartIndex] = sstr;
					}
				}
			}
			// With no rows, there is nothing to reload.
			if (kifuMoveTimeList.Count > 0)
			{
				dontChangeTesuWhenReloaded = true;
				kifuTableView.ReloadData();
			}
		}

		private void AddAncestorBranchMark(KifuInfo currKifuInfo)
		{
			if (currKifuInfo.ParentKifuInfo == null)
			{
				return;
			}
			// Recursion reaches the root first, so marks are added from the top ancestor down.
			if (currKifuInfo.ParentKifuInfo.ParentKifuInfo != null)
			{
				AddAncestorBranchMark(currKifuInfo.ParentKifuInfo);
			}

			for (int i = 0; i < kifuInfoList.Count; i++)
			{
				KifuInfo kifuInfo = kifuInfoList[i];
				// Siblings that diverge from the shared parent before this line does appear in the
				// shown moves, so their start rows get "+".
				if (kifuInfo.ParentKifuInfo == currKifuInfo.ParentKifuInfo && kifuInfo.StartIndex < currKifuInfo.StartIndex)
				{
					string sstr = kifuMoveTimeList[kifuInfo.StartIndex];
					if (!sstr.EndsWith("+"))
					{
						sstr += "+";
						kifuMoveTimeList[kifuInfo.StartIndex] = sstr;
					}
				}
			}
			// "*" marks the row where the current line leaves its parent; a line starting at 0
			// gets no mark.
			if (currKifuInfo.StartIndex > 0)
			{
				string sstr = kifuMoveTimeList[currKifuInfo.StartIndex];
				if (!sstr.EndsWith("*"))
				{
					sstr += "*";
					kifuMoveTimeList[currKifuInfo.StartIndex] = sstr;
				}
			}
		}

		public void ShowKifuInfoTree()
		{
			debugViewController.AppendLogText("");
			debugViewController.AppendLogText("currKifuInfoNum = " + currKifuInfoNum.ToString());
			for (int i = 0; i < kifuInfoList.Count; i++)
			{
				KifuInfo kifuInfo = kifuInfoList[i];
				string parentString;
				if (kifuInfo.ParentKifuInfo != null)
				{
					int num = KifuInfoUtil.GetKifuInfoNum(kifuInfoList, kifuInfo.ParentKifuInfo);
					parentString = num.ToString();
				}
				else
				{
					parentString = "null";
				}
				debugViewController.AppendLogText("KifuInfoNum = " + i.ToString() + ", ParentNum = " + parentString + ", StartIndex = " + kifuInfo.StartIndex.ToString());
				// Each entry is drawn as spaces up to StartIndex, then one "*" per remaining
				// position. StartIndex 3 with 8 positions prints "   *****".
				string left = new string(' ', kifuInfo.StartIndex);
				string right = new string('*', kifuInfo.KyokumenList.Count - kifuInfo.StartIndex);
				debugViewController.AppendLogText(left + right);
				debugViewController.AppendLogText("");
			}
		}

		public bool IsCommentPvValid()
		{
            return IsPvValid(commentTextView.TextStorage.MutableString, tesu, true);
		}

		public bool CanCopyComment()
		{
			return commentTextView.SelectedRange.Length > 0;
		}

		public bool CanCutComment()
		{
			// Cutting needs both a selection and an editable view; copying needs only a selection.
			return commentTextView.Editable && commentTextView.SelectedRange.Length > 0;
		}

		public bool CanPasteComment()
		{
			if (!commentTextView.Editable)
			{
				return false;
			}
			return PasteboardUtil.CanPasteText();
		}

        public void AddCommentPvToBranch()
        {
            AddPvToBranch(commentTextView.TextStorage.MutableString, true);
        }

		public void CommentChanged()
		{
			if (kifuMoveTimeList.Count == 0)
			{
				return;
			}
			// freezes if constantly called
			if (isCheckTextInDocumentCalled)
			{
				return;
			}
			isCheckTextInDocumentCalled = true;
			commentTextView.CheckTextInDocument(this);
			isCheckTextInDocumentCalled = false;
			// The label turns red with the "not updated" text only when it showed the plain
			// caption; deleteCommentButton_Click changes it back.
			if (commentLabel.StringValue.Equals(Properties.Resources.Comment))
			{
				commentLabel.StringValue = Properties.Resources.CommentNotUpdated;
				commentLabel.TextColor = NSColor.Red;
			}
		}

		public void PlayKomaoto()
		{
			// If the sound file for the selected index is missing, nothing is played.
			if (File.Exists(komaotoTempPath[viewPref.KomaotoNum]))
			{
				var sound = new NSSound(komaotoTempPath[viewPref.KomaotoNum], false);
				sound.Play();
			}
		}

		private void SpaceOrEscapeKeyDown(ushort keyCode)
		{
			// Shortcuts are ignored under a modal window or sheet, when the window is hidden, or
			// while typing in the comment view, so a space can still be typed there.
			if (NSApplication.SharedApplication.ModalWindow != null || View.Window.AttachedSheet != null || !View.Window.IsVisible || View.Window.FirstResponder == commentTextView)
			{
				return;
			}
			if (keyCode == 49) // SpaceKey
			{
				// Space starts analysis from Normal or Edit mode, or interrupts a running analysis
				// if the interrupt button is enabled.
				if (boardMode == BoardMode.Normal || boardMode == BoardMode.Edit)
				{
					toolAnalyzeButton_Click(null);
				}
				else if (boardMode == BoardMode.Analyze && toolInterruptButton.Enabled)
				{
					toolInterruptButton_Click(null);
				}
			}
			else if (keyCode == 53 && boardMode == BoardMode.Analyze) // EscapeKey
			{
				toolAnalyzeButton_Click(null);
			}
		} 

		public void AppendComment(string str)
		{
            string strToAppend = str + Environment.NewLine;
			// The insertion range is a zero-length range at the end of the current text, so the
			// string is appended.
			commentTextView.InsertText((NSString)strToAppend, new NSRange(((NSString)commentTextView.TextStorage.MutableString).Length, 0));
		}

		[Action("deleteCommentButton_Click:")]
		void deleteCommentButton_Click(NSObject sender)
		{
			// The stored comment for the current move is cleared along with the text view.
			UpdateComment(tesu, "");
			SetCommentText("");
			if (commentLabel.StringValue.Equals(Properties.Resources.CommentNotUpdated))
			{
				commentLabel.StringValue = Properties.Resources.Comment;
				commentLabel.TextColor = NSColor.Label;
			}
		}

		[Action("toolAnalyzeButton_Click:")]
		void toolAnalyzeButton_Click(NSObject sender)
		{
			if (IsKomaMovingWithMouse())
			{
				return;
			}

			// Clicks are ignored while a previous quit or logout timer is still running.
			if (TimerUtil.IsValid(quitTimer) || TimerUtil.IsValid(logoutTimer))
			{
				return;
			}

			if (analyzePref.Engine.Path.Equals(""))
			{
				AlertUtil.ShowStop(Properties.Resources.Stop, Properties.Resources.SetEngineToAnalyze);
				return;
			}
			// If the engine file is gone, the engine with the same path and suffix is removed from
			// engineList. analyzePref then gets an empty Engine, so the next click reports that no
			// engine is set.
			if (!File.Exists(analyzePref.Engine.Path))
			{
				string messageText = String.Format(Properties.Resources.EngineNotExist, analyzePref.Engine.NameWithSuffix);
				AlertUtil.ShowStop(Properties.Resources.Stop, messageText);
				foreach (Engine eng in engineList)
				{
					if (eng.Path.Equals(analyzePref.Engine.Path) && eng.Suffix.Equals(analyzePref.Engine.Suffix))
					{
						engineList.Remove(eng);
						break;
					}
				}
				analyzePref.Engine = new Engine();
				toolAnalyzeButton.ToolTip = ToolTipUtil.GetToolTipText(Properties.Resources.AnalyzeToolTip, analyzePref);
				return;
			}

			// Tag 0 means analysis is not running, so the click starts it; any other value makes
			// the click stop it.
			if (toolAnalyzeButton.Tag == 0)
			{
				StartAnalyze();
				return;
			}

			toolInterruptButton.ShowAlternateImage(false);
			toolInterruptButton.ToolTip = Properties.Resources.Interrupt;
			toolInterruptButton.Hidden = true;
			toolInterruptButton.Hidden = false;

			toolAnalyzeButton.SetBorderBlue(false);
			toolAnalyzeButton.Tag = 0;
			toolAnalyzeButton.ShowAlternateImage(false);
			toolAnalyzeButton.ToolTip = ToolTipUtil.GetToolTipText(Properties.Resources.AnalyzeToolTip, analyzePref);
			toolAnalyzeButton.Hidden = true;
			toolAnalyzeButton.Hidden = false;
			TimerUtil.Stop(ref byoTimer);
            // Quit is sent only to an engine that was launched; quitTimer then blocks further
            // clicks until it ends.
            if (analyzeInfo.Status != AnalyzeEngineStatus.NotLaunched)
            {
                SendQuitToEngine(0);
            }
            TimerUtil.Start(ref quitTimer, false, 1, quitTimer_Tick);
			SetBoardMode(BoardMode.Normal);
			ShowCurrentSpentTime();
			// The button stays disabled after stopping; this method does not enable it again.
			toolAnalyzeButton.Enabled = false;
		}

        [Action("toolAnalyzeGameButton_Click:")]
        void toolAnalyzeGameButton_Click(NSObject sender)
        {
            if (IsKomaMovingWithMouse())
            {
                return;
            }

            if (TimerUtil.IsValid(quitTimer) || TimerUtil.IsValid(logoutTimer))
            {
                return;
            }

            // Uses the same checks as toolAnalyzeButton_Click, but with analyzeGamePref and its
            // own tooltip. It has no stop branch, because StartAnalyzeGame is always called when
            // the checks pass.
            if (analyzeGamePref.Engine.Path.Equals(""))
            {
                AlertUtil.ShowStop(Properties.Resources.Stop, Properties.Resources.SetEngineToAnalyzeGame);
                return;
            }

            if (!File.Exists(analyzeGamePref.Engine.Path))
            {
                string messageText = String.Format(Properties.Resources.EngineNotExist, analyzeGamePref.Engine.NameWithSuffix);
                AlertUtil.ShowStop(Properties.Resources.Stop, messageText);
                foreach (Engine eng in engineList)
                {
                    if (eng.Path.Equals(analyzeGamePref.Engine.Path) && eng.Suffix.Equals(analyzeGamePref.Engine.Suffix))
                    {
                        engineList.Remove(eng);
                        break;
                    }
                }
                analyzeGamePref.Engine = new Engine();
                toolAnalyzeGameButton.ToolTip = ToolTipUtil.GetToolTipText(Properties.Resources.AnalyzeGameToolTip, analyzeGamePref);
                return;
            }

            StartAnalyzeGame();
        }
	}
}
