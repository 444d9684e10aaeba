/*
 * Part of the main window controller that handles network (P2P) game messages, the kifu branch
 * right-click menu and its branch tree edits, comment-pane helpers, and the analyze tool buttons.
 * Network methods build CSA-style text lines and hand each one to SendToNetwork in turn. Branch
 * methods read the table's ClickedRow, reorder or remove entries in kifuInfoList, then call
 * SetCurrentKifuInfoList to load the chosen KifuInfo into kyokumenList, moveList and timeList and
 * redraw. Branch marks are kept as a trailing "+" or "*" on the strings in kifuMoveTimeList, and
 * the right-click handler reads those marks to decide whether a row gets a menu. State shared
 * across these methods includes currKifuInfoNum, tesu, boardMode and analyzeInfo.
 */
using System;
using System.IO;
using Foundation;
using AppKit;
using CoreGraphics;

namespace ShogidokoroMac.Base.lproj
{
	/// <summary>
	/// メインウィンドウの製作
	/// </summary>
	public partial class MainViewController : NSViewController, INSSplitViewDelegate
	{
        #region ネットワーク対戦
        // 指し手を送る (自分が着手を決定した場合)
		private void SendMoveToNetwork(Te te)
		{
			// The sent line is the turn sign followed directly by the CSA move text, with no
			// separator.
			string banSign = te.CSATebanSign();
			string moveStr = KifuUtil.MoveToCSAString(te);
			SendToNetwork(banSign + moveStr);
        }

        // 指し手とコメントを送る（おおよそマッドハウス形式）
        private void SendMoveAndCommentToNetwork(Te te, int score, string pvStr)
        {
            string banSign = te.CSATebanSign();
            string moveStr = KifuUtil.MoveToCSAString(te);
            // The score goes into a comment after ",'* ". For example, score -35 with an empty
            // pvStr yields ",'* -35" after the move.
            string scoreComment = ",'* " + score.ToString();

            // pvStr must not be null, because Equals is called on it. When it is empty, only the
            // score is sent.
            if (!pvStr.Equals(""))
            {
                scoreComment += " " + pvStr;
            }

            SendToNetwork(banSign + moveStr + scoreComment);
        }

        // P2P対戦の次の対局を準備する
        private void ReadyNextP2PMatch()
		{
            // While CurrGameIndex has not passed SeriesGames, another game is prepared. Otherwise
            // the series is closed, the board returns to Normal mode, and LOGOUT is sent.
            if (matchInfo.CurrGameIndex <= matchInfo.SeriesGames)
			{
                ReadyNextMatch(true);

                // Only the client side sends LOGIN here. The server side just readies the match
                // and updates the series label.
                if (!matchInfo.IsP2PServer)
				{
                    // 次の対局のログイン ＝＝＞　自分がクライアントの場合はログインして待つ
                    // サーバーがログインを許可したら本当のログインする
                    if (p2pMatchPref.UseEngineNameAsLoginName)
					{
						// The login name is either the first engine's suffixed name or the
						// configured LoginName. The password follows after a single space.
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

                // クライアント側からログアウトしたときは
                // サーバー側からのログアウトメッセージを受けたとき
                // クライアント側にはログアウトメッセージが来ないので
                // タイマを起動してネットワークを切る
                TimerUtil.Start(ref logoutTimer, false, 2, logoutTimer_Tick);
            }
		}

        /// <summary>
        /// 対局情報テーブルビューに表示する先手名、後手名を設定する（設定の初期化）
        /// </summary>
        private void InitSeriesInfoName()
        {
			//Engines 1P 2P
            if (matchInfo.MatchType == MatchType.HumanToNetwork)
			{
                // In human-versus-network play the local side is shown as "Human". IsP2PFirstSente
                // decides which of the two names is listed as sente in the series info.
                seriesInfo.SenteName = matchInfo.IsP2PFirstSente ? "Human" : matchInfo.ClientName;
                seriesInfo.GoteName = matchInfo.IsP2PFirstSente ? matchInfo.ClientName : "Human";
            }
            else
			{
                // SeriesInfoはView用であり、Engineへの指示は、ProcessInfoとMatchInfoを使用する
                // SeriesInfoの先手後手によって、ProcessInfoの先手後手と指示を判定はしていない
                seriesInfo.SenteName = matchInfo.IsP2PFirstSente ? matchInfo.HumanEngines[0].Engine.NameWithSuffix : matchInfo.ClientName;
                seriesInfo.GoteName = matchInfo.IsP2PFirstSente ? matchInfo.ClientName : matchInfo.HumanEngines[0].Engine.NameWithSuffix;
            }
        }

        /// <summary>
        /// 対局情報テーブルビューに先手名、後手名を設定する
        /// </summary>
        /// <param name="isThisSente">自分が先手ならtrue</param>
        private void SetP2PMatchInfo(bool isThisSente)
        {
			//Engines 1P 2P
            if (matchInfo.CurrGameIndex % 2 == 1 || !matchInfo.AlternateTurn)
			{
                // 奇数局目である ＝＝＞　先手対後手
                // もしくは、先後交代しない
					senteNameLabel.StringValue = seriesInfo.SenteName;
					// Game index parity decides the label order. Game 3 gives 3 % 2 == 1 and keeps
					// seriesInfo order, while game 2 swaps it. When AlternateTurn is off, every
					// game keeps seriesInfo order. Each label is filled before its tooltip helper
					// runs, so the helper sees the new text.
					ToolTipUtil.SetToolTipIfNeeded(senteNameLabel);
					goteNameLabel.StringValue = seriesInfo.GoteName;
					ToolTipUtil.SetToolTipIfNeeded(goteNameLabel);
			}
			else
			{
                // 偶数局目＝＝＞　先手と後手を交代して対局
                // 1R P1 P2
                // 2R P2 P1
					senteNameLabel.StringValue = seriesInfo.GoteName;
					// On swapped games the gote name from seriesInfo appears on the sente label,
					// and the reverse.
					ToolTipUtil.SetToolTipIfNeeded(senteNameLabel);
					goteNameLabel.StringValue = seriesInfo.SenteName;
					ToolTipUtil.SetToolTipIfNeeded(goteNameLabel);
			}

			//MatchInfo
            if (matchInfo.MatchType == MatchType.HumanToNetwork)
            {
                // 人間対ネットワーク対戦
                matchInfo.SentePlayerType = (isThisSente) ? PlayerType.Human : PlayerType.Network;
                // Only HumanToNetwork and EngineToNetwork set player types. Any other match type
                // leaves SentePlayerType and GotePlayerType unchanged.
                matchInfo.GotePlayerType = (isThisSente) ? PlayerType.Network : PlayerType.Human;
            }
            else if (matchInfo.MatchType == MatchType.EngineToNetwork)
			{
                // エンジン対ネットワーク対戦
                // ＝＝＞　〔対局時進行〕でエンジンを選択した形でエンジンを登場
                matchInfo.SentePlayerType = (isThisSente) ? PlayerType.Engine : PlayerType.Network;
                matchInfo.GotePlayerType = (isThisSente) ? PlayerType.Network : PlayerType.Engine;

				// The first engine process gets WhichSide 16 when this side is sente and 32
				// otherwise. The same value is then passed with the engine name to the first info
				// view.
				processInfo[0].WhichSide = (isThisSente) ? (byte)16 : (byte)32;
				infoViewControl[0].SetEngineName(matchInfo.HumanEngines[0].Engine.NameWithSuffix, processInfo[0].WhichSide);
            }
        }

        /// <summary>
        /// 対局開始前のネットワーク情報送信
        /// </summary>
        /// <param name="isThisSente">自分が先手かどうか</param>
        private void SendP2PMatchInfo(bool isThisSente)
        {
            // アプリ間対局の情報を送信する
            SendToNetwork("BEGIN Game_Summary");
            // Lines go out in block order: the summary header fields, then a nested Time block,
            // then a nested Position block, each closed by its matching END line, and finally END
            // Game_Summary.
            SendToNetwork("Protocol_Version:1.1");
            SendToNetwork("Protocol_Mode:Direct");
            SendToNetwork("Format:Shogi 1.0");
            SendToNetwork("Declaration:Jishogi 1.1");
            // The names come from the labels already set by SetP2PMatchInfo, so that method must
            // run first for the names to match the current game's sides.
            SendToNetwork("Name+:" + senteNameLabel.StringValue);
            SendToNetwork("Name-:" + goteNameLabel.StringValue);
            // Your_Turn describes the receiving peer, so it is "-" when this side is sente and "+"
            // otherwise.
            SendToNetwork("Your_Turn:" + (isThisSente ? "-" : "+"));
            SendToNetwork("To_Move:+");
            SendToNetwork("BEGIN Time");
            SendToNetwork("Time_Unit:1sec");
            // All three time values are taken from the sente settings alone, in whole seconds as
            // the Time_Unit line states.
            SendToNetwork("Total_Time:" + matchInfo.SenteAvailableTime.ToString());
            SendToNetwork("Byoyomi:" + matchInfo.SenteByoyomiTime.ToString());
            SendToNetwork("Increment:" + matchInfo.SenteIncrementTime.ToString());
            SendToNetwork("Least_Time_Per_Move:1");
            SendToNetwork("END Time");
            SendToNetwork("BEGIN Position");
            // The position is always the fixed starting arrangement, and the "+" line that follows
            // puts sente to move.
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
        #endregion

        #region ブランチ関連
        /// <summary>
        /// 棋譜の右クリック
        /// </summary>
		public void KifuTableViewRightClick()
		{
			// The menu is emptied first, so items from an earlier click never remain, even when
			// one of the checks below returns early with an empty menu.
			branchMenu.RemoveAllItems();

            int clickedRow = (int)kifuTableView.ClickedRow;

			// ClickedRow is -1 when the click was not on a row.
			if (clickedRow == -1)
			{
				return;
			}

			// When the mode is not changeable, the menu is still allowed in MakeGame with
			// MakeBranch on, or in Analyze. Every other mode returns here.
			if (!IsChangeableMode())
			{
				if (boardMode != BoardMode.MakeGame || !makeGamePref.MakeBranch)
				{
					if (boardMode != BoardMode.Analyze)
					{
						return;
					}
				}
			}

			//棋譜解析用MakeGameモードは、隠れNull最後は分岐を作れない
			if (boardMode == BoardMode.MakeGame || boardMode == BoardMode.Analyze)
			{
				// In these modes the last row cannot start a branch when the move list ends with a
				// hidden null move.
				if ((long)clickedRow == kifuTableView.RowCount - 1 && MoveUtil.IsNullMoveLast(moveList))
				{
					return;
				}
			}

			// Only rows whose stored string ends in "+" (other branches start here) or "*" (the
			// current branch starts here) get a menu. The marks are written by AddBranchMark and
			// AddAncestorBranchMark.
			string str = kifuMoveTimeList[clickedRow];

			if (!str.EndsWith("+") && !str.EndsWith("*"))
			{
				return;
			}

			//親のなかに、現在の局面で指した場合の棋譜情報か調べる
			KifuInfo currKifuInfo = kifuInfoList[currKifuInfoNum];
			// The ancestor is the entry that holds the line continuing through this row. Its move
			// at clickedRow - 1 becomes the first menu item.
			var ancestorKifuInfo = KifuInfoUtil.FindAncestorKifuInfo(kifuInfoList, currKifuInfo, clickedRow);

			bool isJapaneseNotation;
			NSMenuItem item = new NSMenuItem(MoveUtil.GetMoveString(ancestorKifuInfo.MoveList, clickedRow - 1, isJapanese, out isJapaneseNotation), branchMenuItem_Click);

			// The first item's Tag becomes the ancestor's index in kifuInfoList. If no entry
			// matches, the Tag stays 0.
			for (int i = 0; i < kifuInfoList.Count; i++)
			{
				if (kifuInfoList[i] == ancestorKifuInfo)
				{
					item.Tag = i;

                    // 対局の場合はブランチの選択は無効
                    // 棋譜解析の場合は局面が変わるうちは有効にしない
                    if ((!(boardMode != BoardMode.Analyze && boardMode != BoardMode.MakeGame)) && (isJapaneseNotation || (boardMode == BoardMode.Analyze && !IsAnalyzePositionChangeable())))
                    {
                        // The double negation in the condition means the mode is Analyze or
                        // MakeGame. Items are disabled when the move string reports Japanese
                        // notation, or when Analyze cannot change position right now. A " "
                        // RepresentedObject is attached only to the Japanese-notation case.
                        item.Enabled = false;
                        if (isJapaneseNotation)
                        {
							item.RepresentedObject = (Foundation.NSString)" ";
                        }
                    }

					break;
				}
			}

			// Every item, the ancestor's included, gets an Up, Down and Delete submenu tagged with
			// that item's kifuInfoList index.
			AddBranchSubMenus(item, (int)item.Tag);
			branchMenu.AddItem(item);

			bool isChoseBranch = false;

			// One more item is added per branch that starts at this row and hangs off the same
			// ancestor, in kifuInfoList order.
			for (int i = 0; i < kifuInfoList.Count; i++)
			{
				var newKifuInfo = kifuInfoList[i];

				if (newKifuInfo.StartIndex == clickedRow && newKifuInfo.ParentKifuInfo == ancestorKifuInfo)
				{
					item = new NSMenuItem(MoveUtil.GetMoveString(newKifuInfo.MoveList, clickedRow - 1, isJapanese, out isJapaneseNotation), branchMenuItem_Click);

					// The item whose line contains the current KifuInfo is checked, so the user
					// sees which branch is shown.
					if (currKifuInfo.IsDescendantOf(newKifuInfo))
					{
						item.State = NSCellStateValue.On;
						isChoseBranch = true;
					}

					if (boardMode == BoardMode.Analyze || boardMode == BoardMode.MakeGame)
					{
						if (isJapaneseNotation || (boardMode == BoardMode.Analyze && !IsAnalyzePositionChangeable()))
						{
							item.Enabled = false;
							if (isJapaneseNotation)
							{
								item.RepresentedObject = (Foundation.NSString)" ";
							}
						}
					}

					// The Tag is the kifuInfoList index that branchMenuItem_Click and the submenu
					// handlers read back.
					item.Tag = i;
					AddBranchSubMenus(item, i);
					branchMenu.AddItem(item);
				}
			}

			//先頭の項目の「上へ」、最後の項目の「下へ」のサブメニュー項目削除
			branchMenu.Items[0].Submenu.RemoveItemAt(0);
			// The first item loses its Up entry and the last item loses its Down entry. When the
			// two items differ, index 1 on the last item is still Down.
			branchMenu.Items[(long)branchMenu.Count - 1].Submenu.RemoveItemAt(1);

			// If no branch contained the current line, the ancestor's item is checked instead.
			if (!isChoseBranch)
			{
				branchMenu.Items[0].State = NSCellStateValue.On;
			}
		}

        private void AddBranchSubMenus(NSMenuItem item, int subItemNum)
        {
            // All three sub-items carry the same Tag, so each handler knows which kifuInfoList
            // entry it acts on.
            item.Submenu = new NSMenu();

            NSMenuItem menuItem = new NSMenuItem(Properties.Resources.BranchMenuUp, upBranchMenuItem_Click);
            menuItem.Tag = subItemNum;
            item.Submenu.AddItem(menuItem);

            menuItem = new NSMenuItem(Properties.Resources.BranchMenuDown, downBranchMenuItem_Click);
            menuItem.Tag = subItemNum;
            item.Submenu.AddItem(menuItem);

            menuItem = new NSMenuItem(Properties.Resources.BranchMenuDelete, deleteBranchMenuItem_Click);
            menuItem.Tag = subItemNum;
            item.Submenu.AddItem(menuItem);
        }

        private void upBranchMenuItem_Click(object sender, EventArgs e)
        {
            // The Tag is the kifuInfoList index set in AddBranchSubMenus.
            int moveInfoNum = (int)((NSMenuItem)sender).Tag;
            UpDownBranchMenuItem(moveInfoNum, true);
        }

        private void downBranchMenuItem_Click(object sender, EventArgs e)
        {
            int moveInfoNum = (int)((NSMenuItem)sender).Tag;
            UpDownBranchMenuItem(moveInfoNum, false);
        }

        private void UpDownBranchMenuItem(int moveInfoNum, bool up)
        {
            // The table's ClickedRow is used as the branch row passed to Swap and to the reload.
            int clickedRow = (int)kifuTableView.ClickedRow;

            var keepKifuInfo = kifuInfoList[moveInfoNum];
            // A result of -1 from Swap skips the reload entirely.
            int newNum = KifuInfoUtil.Swap(kifuInfoList, keepKifuInfo, currKifuInfoNum, clickedRow, up);

            if (newNum != -1)
            {
                if (boardMode == BoardMode.Analyze)
                {
                    // DontSendCommand makes SetCurrentKifuInfoList return before sending anything
                    // to the engine, and it is cleared straight after. Passing isUpDown as true
                    // also skips KifuSelectionDidChange.
                    analyzeInfo.DontSendCommand = true;
                }

                SetCurrentKifuInfoList(newNum, true, false, 0, 0, clickedRow, true);

                if (boardMode == BoardMode.Analyze)
                {
                    analyzeInfo.DontSendCommand = false;
                }
            }
        }

        private void deleteBranchMenuItem_Click(object sender, EventArgs e)
        {
            // 選んであった枝の棋譜情報以下を一時退避
            var keepCurrrKifuInfo = kifuInfoList[currKifuInfoNum];

            int needUpKifuInfoNum = (int)((NSMenuItem)sender).Tag;
            bool hasCurrKifuInfo = needUpKifuInfoNum == currKifuInfoNum;
            int needUpParentNum = 0;

            int clickedRow = (int)kifuTableView.ClickedRow;
            KifuInfoUtil.RemoveBranchKifuInfo(kifuInfoList, needUpKifuInfoNum, clickedRow);

            // If the tagged entry starts before the clicked row, it is the ancestor line. Its
            // moves from that row are then replaced with a child's through GetListFrom, the child
            // is re-parented, and the child's entry is the one removed. Otherwise the tagged
            // branch itself is removed, and its parent index becomes the fallback.
            if (kifuInfoList[needUpKifuInfoNum].StartIndex != clickedRow)
            {
                var newKifuInfo = KifuInfoUtil.FindChildKifuInfo(kifuInfoList, kifuInfoList[needUpKifuInfoNum], clickedRow);
                kifuInfoList[needUpKifuInfoNum].GetListFrom(newKifuInfo);
                needUpParentNum = needUpKifuInfoNum;
                needUpKifuInfoNum = KifuInfoUtil.GetKifuInfoNum(kifuInfoList, newKifuInfo);
                KifuInfoUtil.ChangeParent(kifuInfoList, newKifuInfo);
            }
            else
            {
                needUpParentNum = KifuInfoUtil.GetKifuInfoNum(kifuInfoList, kifuInfoList[needUpKifuInfoNum].ParentKifuInfo);
            }

            kifuInfoList.RemoveAt(needUpKifuInfoNum);

            // The kept entry is gone when it was the one removed. GetKifuInfoNum then returns -1,
            // and the fallback index is used instead.
            int newKifuInfoNum = KifuInfoUtil.GetKifuInfoNum(kifuInfoList, keepCurrrKifuInfo);

            if (newKifuInfoNum == -1)
            {
                newKifuInfoNum = needUpParentNum;
            }

            SetCurrentKifuInfoList(newKifuInfoNum, true, false, 0, 0, clickedRow, false);

            if (hasCurrKifuInfo)
            {
                //Analyzeの場合は、通常あの局面でのBranchは隠れNull手をもっていない
                //現局面に移動しておかないと後の処理で困る
                if ((boardMode == BoardMode.MakeGame && makeGamePref.MakeBranch) || boardMode == BoardMode.Analyze)
                {
                    // When the deleted branch was the current one in branch-making MakeGame or
                    // Analyze, a hidden null move just before tesu makes the previous row the
                    // selected one.
                    if (tesu > 0 && moveList[tesu - 1].IsNullMove)
                    {
                        var needUpRow = tesu - 1;
                        kifuTableView.SelectRow(needUpRow, false);
                        kifuTableView.ScrollRowToVisible(needUpRow);
                    }
                }

                // The graph and game-analysis views are refreshed only when the current line was
                // affected.
                graphView.ChangeShowMoves(moveList, tesu);
                analyzeGameResultViewController.ChangeShowMoves(moveList, tesu);
            }
        }

        private void branchMenuItem_Click(object sender, EventArgs e)
        {
            int kifuInfoNum = (int)((NSMenuItem)sender).Tag;

            // Clicking the branch that is already current does nothing.
            if (kifuInfoNum != currKifuInfoNum)
            {
                int clickedRow = (int)kifuTableView.ClickedRow;
                SetCurrentKifuInfoList(kifuInfoNum, true, false, 0, 0, clickedRow, false);
                graphView.ChangeShowMoves(moveList, tesu);
                analyzeGameResultViewController.ChangeShowMoves(moveList, tesu);
            }
        }

        private void SetCurrentKifuInfoList(int newNum, bool redrawKifuTableView, bool selectPrevIfNullMoveIsLast, int deleteOffset, int selectOffset)
        {
            // This overload uses tesu as the row index and isUpDown false, so
            // KifuSelectionDidChange runs after a redraw.
            SetCurrentKifuInfoList(newNum, redrawKifuTableView, selectPrevIfNullMoveIsLast, deleteOffset, selectOffset, tesu, false);
        }

        private void SetCurrentKifuInfoList(int newNum, bool redrawKifuTableView, bool selectPrevIfNullMoveIsLast, int deleteOffset, int selectOffset, int index, bool isUpDown)
        {
            currKifuInfoNum = newNum;
            // The null-move test reads moveList before ApplyTo replaces it, so it describes the
            // previously shown line.
            bool isPreLastNullMove = index > 0 && moveList[index - 1].IsNullMove;

            // ApplyTo writes the selected entry's lists into the three fields by ref. This is why
            // currKifuInfoNum must be set on the line above first.
            kifuInfoList[currKifuInfoNum].ApplyTo(ref kyokumenList, ref moveList, ref timeList);

            if (redrawKifuTableView)
            {
                // Reloadするので最終Nullは削除する
                int keepTesu = index + deleteOffset;

                // For example, with index 10, deleteOffset 0, a null move at 9 and
                // selectPrevIfNullMoveIsLast set, keepTesu becomes 9. A selectOffset of 1 then
                // makes tesu 10.
                if (selectPrevIfNullMoveIsLast && isPreLastNullMove)
                {
                    keepTesu -= 1;
                }

                RemoveRangeKyokumen(keepTesu, false, false);

                UpdateKifuTableView(keepTesu);

                tesu = keepTesu + selectOffset;

                // This flag is set before each ReloadData call here and in AddBranchMark.
                dontChangeTesuWhenReloaded = true;
                kifuTableView.ReloadData();

                if (!isUpDown)
                {
                    KifuSelectionDidChange();
                }
            }

			// Marks are added on every call, including when no redraw was requested.
			AddBranchMark();

            if (boardMode == BoardMode.Analyze)
            {
                // This is where the DontSendCommand flag set by UpDownBranchMenuItem takes effect.
                if (analyzeInfo.DontSendCommand)
                {
                    return;
                }

                //Analyzの場合は、通常あの局面でのBranchは隠れNull手をもっていない
                //エンジンに送る際は隠れNull手を削除する必要がある
                isPreLastNullMove = tesu > 0 && moveList[tesu - 1].IsNullMove;
                // In Analyze a trailing hidden null move moves the table selection up one row
                // before the engine is told anything.
                if (isPreLastNullMove)
                {
                    kifuTableView.SelectRow(kifuTableView.SelectedRow - 1, false);
                }

                // 現在の局面の指し手を生成する
                possibleMoves = kyokumen.MakeLegalMoves(possibleMoveArray);

                // A thinking engine is sent stop, with ReadyToNextAnalyze set and the undo and
                // interrupt buttons disabled, and the method returns. An idling engine gets the
                // position and a go command, with the timer reset and restarted. Any other status
                // sends nothing.
                if (analyzeInfo.Status == AnalyzeEngineStatus.Thinking)
                {
                    // Analyzeエンジンが考えているならいったんストップをかける
                    analyzeInfo.Status = AnalyzeEngineStatus.SentStopAndWaitingBestmove;
                    analyzeInfo.ReadyToNextAnalyze = true;
                    toolUndoButton.Enabled = false;
                    toolInterruptButton.Enabled = false;
					infoViewControl[0].SetEngineName(analyzePref.Engine.NameWithSuffix, 0);
                    SendToEngine(0, "stop");
                    return;
                }
                else if (analyzeInfo.Status == AnalyzeEngineStatus.Idling)
                {
                    SendPositionAndGoForAnalyze();
                    SetCurrentTebanTime(0);
                    StartByoTimer();
                }
            }
        }

        /// <summary>
        /// ブランチマークを表示
        /// </summary>
        private void AddBranchMark()
        {
            // ブランチマークを付ける
            var currKifuInfo = kifuInfoList[currKifuInfoNum];
            // Ancestors are marked first. Then each entry after the current index whose parent is
            // the current entry gets "+" on its start row, so only children listed after their
            // parent are found.
            AddAncestorBranchMark(currKifuInfo);

            for (int i = currKifuInfoNum + 1; i < kifuInfoList.Count; i++)
            {
                if (kifuInfoList[i].ParentKifuInfo == currKifuInfo)
                {
                    string moveTimeAndBranch = kifuMoveTimeList[kifuInfoList[i].StartIndex];

                    if (!moveTimeAndBranch.EndsWith("+"))
                    {
                        moveTimeAndBranch += "+";
                        kifuMoveTimeList[kifuInfoList[i].StartIndex] = moveTimeAndBranch;
                    }
                }
            }

            // The table is reloaded only when it has rows.
            if (kifuMoveTimeList.Count > 0)
            {
                dontChangeTesuWhenReloaded = true;
                kifuTableView.ReloadData();
            }
        }

        /// <summary>
        /// ブランチマークを表示
        /// </summary>
        /// <param name="currKifuInfo"></param>
        private void AddAncestorBranchMark(KifuInfo currKifuInfo)
        {
            // The root entry has no start row of its own to mark.
            if (currKifuInfo.ParentKifuInfo == null)
            {
                return;
            }

            if (currKifuInfo.ParentKifuInfo.ParentKifuInfo != null)
            {
                // Recursion climbs until the parent is the root, so marks are applied from the top
                // of the tree down.
                AddAncestorBranchMark(currKifuInfo.ParentKifuInfo);
            }

            for (int i = 0; i < kifuInfoList.Count; i++)
            {
                var kifuInfo = kifuInfoList[i];

                if (kifuInfo.ParentKifuInfo == currKifuInfo.ParentKifuInfo)
                {
                    // Siblings that start earlier than this entry get "+" on their start row. The
                    // entry itself is excluded because its StartIndex is not less than its own.
                    if (kifuInfo.StartIndex < currKifuInfo.StartIndex)
                    {
                        string moveTimeAndBranch = kifuMoveTimeList[kifuInfo.StartIndex];

                        if (!moveTimeAndBranch.EndsWith("+"))
                        {
                            moveTimeAndBranch += "+";
                            kifuMoveTimeList[kifuInfo.StartIndex] = moveTimeAndBranch;
                        }
                    }
                }
            }

            // This entry's start row gets "*" unless it starts at row 0.
            if (currKifuInfo.StartIndex > 0)
            {
                string moveTimeAndBranch = kifuMoveTimeList[currKifuInfo.StartIndex];

                if (!moveTimeAndBranch.EndsWith("*"))
                {
                    moveTimeAndBranch += "*";
                    kifuMoveTimeList[currKifuInfo.StartIndex] = moveTimeAndBranch;
                }
            }
        }

        public void ShowKifuInfoTree()
        {
            // Writes a debug dump of the tree. For each entry it logs its index, its parent's
            // index (or "null") and StartIndex, then a bar of StartIndex spaces followed by one
            // star per position after it. For example, StartIndex 3 with 8 positions gives "
            // *****".
            debugViewController.AppendLogText("");
            debugViewController.AppendLogText("currKifuInfoNum = " + currKifuInfoNum.ToString());

            for (int i = 0; i < kifuInfoList.Count; i++)
            {
                var kifuInfo = kifuInfoList[i];
                string parentNum;

                if (kifuInfo.ParentKifuInfo != null)
                {
                    int tmpNum = KifuInfoUtil.GetKifuInfoNum(kifuInfoList, kifuInfo.ParentKifuInfo);
                    parentNum = tmpNum.ToString();
                }
                else
                {
                    parentNum = "null";
                }

                debugViewController.AppendLogText("KifuInfoNum = " + i.ToString() + ", ParentNum = " + parentNum + ", StartIndex = " + kifuInfo.StartIndex.ToString());
                string blank = new string(' ', kifuInfo.StartIndex);
                string star = new string('*', kifuInfo.KyokumenList.Count - kifuInfo.StartIndex);
                debugViewController.AppendLogText(blank + star);
                debugViewController.AppendLogText("");
            }
        }

        #endregion

        #region コメント欄関連（メニューからも）
		public bool IsCommentPvValid()
		{
			// Validity is checked on the full comment text at the current move number.
			return IsPvValid(commentTextView.String, tesu, true);
		}

		public bool CanCopyComment()
		{
			return commentTextView.SelectedRange.Length > 0;
        }

        public bool CanCutComment()
        {
            // Cutting also needs the view to be editable, unlike copying.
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
            AddPvToBranch(commentTextView.String, true);
        }

        public void CommentChanged()
        {
            // Edits are ignored while the kifu table has no rows.
            if (kifuMoveTimeList.Count == 0)
            {
                return;
            }

            if (isCheckTextInDocumentCalled)
            {
                return;   //CheckTextInDocumentを無限に呼ばないようにする
            }

            // The flag is cleared after the call, so later edits are checked again.
            isCheckTextInDocumentCalled = true;
            commentTextView.CheckTextInDocument(this);
            isCheckTextInDocumentCalled = false;

            // The label switches to the red not-updated warning only from its normal text.
            // deleteCommentButton_Click switches it back.
            if (commentLabel.StringValue.Equals(Properties.Resources.Comment))
            {
                commentLabel.StringValue = Properties.Resources.CommentNotUpdated;
                commentLabel.TextColor = NSColor.Red;
            }
        }

        public void PlayKomaoto()
        {
            // ファイルが消えた場合は鳴らさない
            if (File.Exists(komaotoTempPath[viewPref.KomaotoNum]))
            {
                // A new NSSound is created on each call from the temp path chosen by KomaotoNum.
                var sound = new NSSound(komaotoTempPath[viewPref.KomaotoNum], false);
                sound.Play();
            }
        }

        // スペースキー、エスケープキーが押されたときの処理
        private void SpaceOrEscapeKeyDown(ushort keyCode)
		{
			// Keys are ignored while a modal window or sheet is up, while the window is hidden, or
			// while the comment view has focus, so typing in comments never triggers these
			// actions.
			if (NSApplication.SharedApplication.ModalWindow != null || View.Window.AttachedSheet != null ||
				!View.Window.IsVisible || View.Window.FirstResponder == commentTextView)
			{
				return;
			}

			// Key code 49 starts analysis from Normal or Edit through the analyze button handler,
			// or interrupts in Analyze when the interrupt button is enabled. Key code 53 only
			// toggles analysis off from Analyze.
			if (keyCode == 49)
			{
				if (boardMode == BoardMode.Normal || boardMode ==BoardMode.Edit)
				{
					toolAnalyzeButton_Click(null);
				}
				else if (boardMode == BoardMode.Analyze && toolInterruptButton.Enabled)
				{
					toolInterruptButton_Click(null);
				}
			}
			else if (keyCode == 53)
			{
				if (boardMode == BoardMode.Analyze)
				{
					toolAnalyzeButton_Click(null);
				}
			}
		}

        #endregion

        /// <summary>
        /// コメント欄に文字列を追加する
        /// </summary>
        /// <param name="str"></param>
        public void AppendComment(string str)
		{
			string newStr = str + System.Environment.NewLine;
			// The text plus a newline is inserted at the current end of the comment view.
			commentTextView.InsertText(new NSString(newStr), new NSRange(commentTextView.String.Length, 0));
		}

		#region 定義
		/// <summary>
		/// These properties are bound from the window's interface file through the Outlet
		/// attribute.
		/// </summary>
		[Outlet]
		private BoardView boardView { get; set; }

		[Outlet]
		private NSMenu branchMenu { get; set; }

		[Outlet]
		private NSTextField byoyomiLabel { get; set; }

		[Outlet]
		private NSBox commentBox { get; set; }

		[Outlet]
		private NSTextField commentLabel { get; set; }

		[Outlet]
		private NSTextView commentTextView { get; set; }

		[Outlet]
		private NSButton deleteCommentButton { get; set; }

		[Outlet]
		private NSTextField goteByoyomiLabel { get; set; }

		[Outlet]
		private NSTextField goteNameLabel { get; set; }

		[Outlet]
		private NSTextField goteTimeLabel { get; set; }

		[Outlet]
		private NSSplitView graphSplitView { get; set; }

		[Outlet]
		private NSView infoViewContainer1 { get; set; }

		[Outlet]
		private NSView infoViewContainer2 { get; set; }

		[Outlet]
		private KifuTableView kifuTableView { get; set; }

		[Outlet]
		private NSTextField modeLabel { get; set; }

		[Outlet]
		private NameTimeView nameTimeView { get; set; }

		[Outlet]
		private NSMenu pieceMenu { get; set; }

		[Outlet]
		private NSTextField senteByoyomiLabel { get; set; }

		[Outlet]
		private NSTextField senteNameLabel { get; set; }

		[Outlet]
		private NSTextField senteTimeLabel { get; set; }

		[Outlet]
		private NSTextField seriesLabel { get; set; }

		[Outlet]
		private NSTextField tebanLabel { get; set; }

		[Outlet]
		private NSTextField timeLabel { get; set; }

		[Outlet]
		private ToolButton toolAnalyzeButton { get; set; }

		[Outlet]
		private ToolButton toolAnalyzeGameButton { get; set; }

		[Outlet]
		private ToolButton toolEnterKingButton { get; set; }

		[Outlet]
		private ToolButton toolFirstMoveButton { get; set; }

		[Outlet]
		private ToolButton toolForwardMoveButton { get; set; }

		[Outlet]
		private ToolButton toolInterruptButton { get; set; }

		[Outlet]
		private ToolButton toolLastMoveButton { get; set; }

		[Outlet]
		private ToolButton toolLogoutButton { get; set; }

		[Outlet]
		private ToolButton toolMoveNowButton { get; set; }

		[Outlet]
		private ToolButton toolNextMoveButton { get; set; }

		[Outlet]
		private ToolButton toolOpenButton { get; set; }

		[Outlet]
		private ToolButton toolPrevMoveButton { get; set; }

		[Outlet]
		private ToolButton toolProblemButton { get; set; }

		[Outlet]
		private ToolButton toolResignButton { get; set; }

		[Outlet]
		private ToolButton toolReverseMoveButton { get; set; }

		[Outlet]
		private ToolButton toolSaveButton { get; set; }

		[Outlet]
		private ToolButton toolStopMoveButton { get; set; }

		[Outlet]
		private ToolButton toolUndoButton { get; set; }

		[Outlet]
		private NSButton updateCommentButton { get; set; }

		[Action("deleteCommentButton_Click:")]
		private void deleteCommentButton_Click(NSObject sender)
		{
			// Clears both the stored comment for the current move and the visible text.
			UpdateComment(tesu, "");
			SetCommentText("");

			// 変更を保存しないと警告を消す
			if (commentLabel.StringValue.Equals(Properties.Resources.CommentNotUpdated))
			{
				commentLabel.StringValue = Properties.Resources.Comment;
				commentLabel.TextColor = NSColor.Label;
			}
		}

		[Action("toolAnalyzeButton_Click:")]
		private void toolAnalyzeButton_Click(NSObject sender)
		{
			// マウス経由で「駒が動いていたら」は止める
			if (IsKomaMovingWithMouse())
			{
				return;
			}

			// Ignored while the quit or logout timer runs, because an engine or connection is
			// still shutting down.
			if (TimerUtil.IsValid(quitTimer) || TimerUtil.IsValid(logoutTimer))
			{
				return;
			}

			// An empty engine path means no analysis engine is configured.
			if (analyzePref.Engine.Path.Equals(""))
			{
				AlertUtil.ShowStop(Properties.Resources.Stop, Properties.Resources.SetEngineToAnalyze);
				return;
			}

			// 存在確認
			if (!File.Exists(analyzePref.Engine.Path))
			{
				// A missing engine file is reported, the matching entry (same path and suffix) is
				// removed from engineList, and the preference is reset to a blank Engine. The
				// break right after Remove stops the enumeration from continuing over the changed
				// list.
				string message = String.Format(Properties.Resources.EngineNotExist, analyzePref.Engine.NameWithSuffix);
				AlertUtil.ShowStop(Properties.Resources.Stop, message);

				// リストから削除する
				foreach (var engine in engineList)
				{
					if (engine.Path.Equals(analyzePref.Engine.Path) && engine.Suffix.Equals(analyzePref.Engine.Suffix))
					{
						engineList.Remove(engine);
						break;
					}
				}
				
				analyzePref.Engine = new Engine();
				toolAnalyzeButton.ToolTip = ToolTipUtil.GetToolTipText(Properties.Resources.AnalyzeToolTip, analyzePref);
				return;
			}


			// A Tag of 0 means analysis is not running, so the click starts it. Any other value
			// stops it and restores both buttons.
			if ((long)toolAnalyzeButton.Tag == 0)
			{
				StartAnalyze();
			}
			else
			{
				// 中断ボタンを元に戻す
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

				// The byo timer stops, a running engine is sent quit, and the quit timer starts.
				// That timer also blocks the checks above until it ends.
				TimerUtil.Stop(ref byoTimer);

				if (analyzeInfo.Status != AnalyzeEngineStatus.None)
				{
					SendQuitToEngine(0);
				}

				TimerUtil.Start(ref quitTimer, false, 1, quitTimer_Tick);

				// 検討モード解除
				SetBoardMode(BoardMode.Normal);

				// 時間表示
				ShowCurrentSpentTime();

				// エンジンがquitするまでは、途中で状態が変わると困るので、エンジンがquitするまで検討ボタン押せなくしておく
				toolAnalyzeButton.Enabled = false;
			}
		}

		[Action("toolAnalyzeGameButton_Click:")]
		private void toolAnalyzeGameButton_Click(NSObject sender)
		{
			// マウス経由で「駒が動いていたら」は止める
			if (IsKomaMovingWithMouse())
			{
				return;
			}

			if (TimerUtil.IsValid(quitTimer) || TimerUtil.IsValid(logoutTimer))
			{
				return;
			}

			// Analyze-game runs the same engine checks against analyzeGamePref, then starts
			// directly, because this button has no stop state.
			if (analyzeGamePref.Engine.Path.Equals(""))
			{
				AlertUtil.ShowStop(Properties.Resources.Stop, Properties.Resources.SetEngineToAnalyzeGame);
				return;
			}

			// 存在確認
			if (!File.Exists(analyzeGamePref.Engine.Path))
			{
				string message = String.Format(Properties.Resources.EngineNotExist, analyzeGamePref.Engine.NameWithSuffix);
				AlertUtil.ShowStop(Properties.Resources.Stop, message);

				// リストから削除する
				foreach (var engine in engineList)
				{
					// Uses the same path-and-suffix match and break-after-Remove pattern as the
					// analyze button.
					if (engine.Path.Equals(analyzeGamePref.Engine.Path) && engine.Suffix.Equals(analyzeGamePref.Engine.Suffix))
					{
						engineList.Remove(engine);
						break;
					}
				}
				
				analyzeGamePref.Engine = new Engine();
				toolAnalyzeGameButton.ToolTip = ToolTipUtil.GetToolTipText(Properties.Resources.AnalyzeGameToolTip, analyzeGamePref);
				return;
			}

			StartAnalyzeGame();
		}
        #endregion
    }
}
