/*
 * Runs three parts of the main form: direct network play, the branch menu of the move list, and
 * the comment box menu. For network play, SetP2PMatchInfo fills the name labels and player types
 * for each game, and SendP2PMatchInfo then sends those labels to the peer in a CSA-style
 * Game_Summary. Moves go out as CSA lines, and ReadyNextP2PMatch logs in for the next game of a
 * series or logs out when the series is over. The branch code works on shared state: kifuInfoList,
 * currKifuInfoNum, tesu, moveList and the "+"/"*" marks at the end of kifuListBox rows.
 * SetCurrentKifuInfoList is the single point where a chosen branch is applied, the list is redrawn
 * and analysis is restarted.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net.Sockets;
using System.Windows.Forms;

namespace Shogidokoro
{
	public partial class MainForm : System.Windows.Forms.Form
	{
		#region ネットワーク対局
		/// <summary>
		/// The line sent is the turn sign from the move followed by its CSA move text, with nothing
		/// after it; SendMoveAndCommentToNetwork is the variant that adds an evaluation.
		/// </summary>
		private void SendMoveToNetwork(Te te)
		{
			string moveSign = te.CSATebanSign();
			string moveStr = KifuUtil.MoveToCSAString(te);
			SendToNetwork(moveSign + moveStr);
		}

		/// <summary>
		/// Builds the same move line and appends a ",'* " comment holding the score, then the PV if
		/// one is given. In Denou matches it also appends " #" and the node count. For example,
		/// score 120 with an empty PV outside Denou gives the suffix ",'* 120".
		/// </summary>
		private void SendMoveAndCommentToNetwork(Te te, int score, string pvStr)
		{
			string moveSign = te.CSATebanSign();
			string moveStr = KifuUtil.MoveToCSAString(te);

			string comment = ",'* " + score.ToString();
			if(!pvStr.Equals("")) {
				comment += " " + pvStr;
			}

			if(matchInfo.IsDenou) {
				// The node count is read from info view 0, the view used for the local engine in
				// slot 0.
				long nodes = this.infoViewControl[0].GetNodes();
				comment += " #" + nodes.ToString();
			}

			SendToNetwork(moveSign + moveStr + comment);
		}

		/// <summary>
		/// Games remain while CurrGameIndex is at most SeriesGames. For example, with SeriesGames
		/// 3, index 3 readies game 3, while index 4 sends LOGOUT and returns the board to normal
		/// mode.
		/// </summary>
		private void ReadyNextP2PMatch()
		{
			if(matchInfo.CurrGameIndex <= matchInfo.SeriesGames) {
				ReadyNextMatch(true);

				// ログイン
				if(!matchInfo.IsP2PServer) {
					if(p2pMatchPref.UseEngineNameAsLoginName) {
						SendToNetwork("LOGIN " + processInfo[0].Engine.NameWithSuffix + " " + p2pMatchPref.Password);
					}
					else {
						SendToNetwork("LOGIN " + p2pMatchPref.LoginName + " " + p2pMatchPref.Password);
					}
				}

				SetSeriesLabel(false);
			}
			else {
				SetSeriesLabel(false);
				SetBoardMode(BoardMode.Normal);

				// ログアウト
				SendToNetwork("LOGOUT");

				// 一定時間経過したら自動で対局サーバとの接続を切る
				logoutTimer.Start();
			}
		}

		/// <summary>
		/// Fixes the series player names from IsP2PFirstSente, so later turn swaps do not change
		/// them. The remote side is always ClientName, and the local side is the literal "Human" or
		/// the name of engine 0.
		/// </summary>
		private void InitSeriesInfoName()
		{
			// 対局開始時の対局者名は、手番入れ替えにかかわらず固定(これはきっちりした方がいいのでハードコードする)
			if(matchInfo.MatchType == MatchType.HumanToNetwork) {
				seriesInfo.SenteName = (matchInfo.IsP2PFirstSente) ? "Human" : matchInfo.ClientName;
				seriesInfo.GoteName = (matchInfo.IsP2PFirstSente) ? matchInfo.ClientName : "Human";
			}
			else {
				seriesInfo.SenteName = (matchInfo.IsP2PFirstSente) ? matchInfo.HumanEngines[0].Engine.NameWithSuffix : matchInfo.ClientName;
				seriesInfo.GoteName = (matchInfo.IsP2PFirstSente) ? matchInfo.ClientName : matchInfo.HumanEngines[0].Engine.NameWithSuffix;
			}
		}

		/// <summary>
		/// Label order follows the game number when AlternateTurn is on: odd games (1, 3, …) show
		/// the series order and even games swap it. For example, game 2 puts the series gote name
		/// on the sente label. Player types give the local side to sente when isThisSente is true.
		/// For engine play, processInfo[0].WhichSide is set by side and passed with the engine name
		/// to info view 0. Other match types leave the player types unchanged.
		/// </summary>
		private void SetP2PMatchInfo(bool isThisSente)
		{
			// ネットワーク
			if(matchInfo.CurrGameIndex % 2 == 1 || !matchInfo.AlternateTurn) {
				this.senteNameLabel.Text = seriesInfo.SenteName;
				this.goteNameLabel.Text = seriesInfo.GoteName;
			}
			else {
				this.senteNameLabel.Text = seriesInfo.GoteName;
				this.goteNameLabel.Text = seriesInfo.SenteName;
			}

			if(matchInfo.MatchType == MatchType.HumanToNetwork) {
				matchInfo.SentePlayerType = (isThisSente ? PlayerType.Human : PlayerType.Network);
				matchInfo.GotePlayerType = (isThisSente ? PlayerType.Network : PlayerType.Human);
			}
			else
			if(matchInfo.MatchType == MatchType.EngineToNetwork) {
				matchInfo.SentePlayerType = (isThisSente ? PlayerType.Engine : PlayerType.Network);
				matchInfo.GotePlayerType = (isThisSente ? PlayerType.Network : PlayerType.Engine);

				processInfo[0].WhichSide = (isThisSente ? (byte) 16 : (byte) 32);
				this.infoViewControl[0].SetEngineName(matchInfo.HumanEngines[0].Engine.NameWithSuffix, processInfo[0].WhichSide);
			}
		}

		/// <summary>
		/// Reads the name labels, so SetP2PMatchInfo must run first for the current game. Your_Turn
		/// tells the peer which side it plays, which is the opposite of this side: isThisSente true
		/// sends "-".
		/// </summary>
		private void SendP2PMatchInfo(bool isThisSente)
		{
			SendToNetwork("BEGIN Game_Summary");
			SendToNetwork("Protocol_Version:1.1");
			SendToNetwork("Protocol_Mode:Direct");
			SendToNetwork("Format:Shogi 1.0");
			SendToNetwork("Declaration:Jishogi 1.1");
			SendToNetwork("Name+:" + this.senteNameLabel.Text);
			SendToNetwork("Name-:" + this.goteNameLabel.Text);
			SendToNetwork("Your_Turn:" + (isThisSente ? "-" : "+"));
			SendToNetwork("To_Move:+");
			SendToNetwork("BEGIN Time");
			SendToNetwork("Time_Unit:1sec");
			// The time values are sent as they are stored in matchInfo, with the unit declared as
			// one second.
			SendToNetwork("Total_Time:" + matchInfo.AvailableTime.ToString());
			SendToNetwork("Byoyomi:" + matchInfo.ByoyomiTime.ToString());
			SendToNetwork("Increment:" + matchInfo.IncrementTime.ToString());
			SendToNetwork("Least_Time_Per_Move:1");
			SendToNetwork("END Time");
			// The position block is always the standard starting position with sente ("+") to
			// move, whatever the board currently shows.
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
		#endregion

		#region 局面一覧リストボックス
		/// <summary>
		/// The context menu is cleared first, so a right-click that fails any check shows no branch
		/// menu. The menu is allowed in a changeable mode, in MakeGame with MakeBranch on, or in
		/// Analyze.
		/// </summary>
		private void kifuListBox_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// 右クリックで分岐メニューを出す
			this.kifuListBox.ContextMenuStrip = null;
			if(e.Button != System.Windows.Forms.MouseButtons.Right) {
				return;
			}

			if(!IsChangeableMode()) {
				if(boardMode != BoardMode.MakeGame || !makeGamePref.MakeBranch) {
					if(boardMode != BoardMode.Analyze) {
						return;
					}
				}
			}

			int index = kifuListBox.IndexFromPoint(e.Location);
			if(index < 0) {
				return;
			}

			if(boardMode == BoardMode.MakeGame || boardMode == BoardMode.Analyze) {
				// In MakeGame and Analyze, the last row is skipped when the line ends in a null
				// move.
				if(index == this.kifuListBox.Items.Count - 1 && MoveUtil.IsNullMoveLast(this.moveList)) {
					return;
				}
			}

			kifuListBox.SelectedIndex = index;
			// If setting the selection did not take effect, the menu is not built, because tesu
			// would not match the clicked row.
			if(this.kifuListBox.SelectedIndex != index) { // 重い一覧の場合対策
				return;
			}

			string str = (string) this.kifuListBox.Items[index];
			// Only rows that AddBranchMark or AddAncestorBranchMark marked with "+" or "*" have
			// branches.
			if(!str.EndsWith("+") && !str.EndsWith("*")) { // 分岐のある手のみ
				return;
			}

			this.branchContextMenuStrip.Items.Clear();

			// The first menu item is the move at tesu - 1 in the ancestor line, the line that
			// continues through this point. Each item's Tag is its index in kifuInfoList, which
			// the click and submenu handlers read back.
			KifuInfo currKifuInfo = this.kifuInfoList[currKifuInfoNum];
			KifuInfo ancestorKifuInfo = KifuInfoUtil.FindAncestorKifuInfo(this.kifuInfoList, currKifuInfo, tesu);
			bool isSpecialMove;
			ToolStripMenuItem item = new ToolStripMenuItem(MoveUtil.GetMoveString(ancestorKifuInfo.MoveList, tesu - 1, isJapanese, out isSpecialMove));
			for(int i=0; i<kifuInfoList.Count; i++) {
				if(kifuInfoList[i] == ancestorKifuInfo) {
					item.Tag = i;
					if(boardMode == BoardMode.Analyze || boardMode == BoardMode.MakeGame) {
						// Special moves are always disabled. In Analyze they are also disabled
						// while the position cannot be changed.
						if(isSpecialMove || (boardMode == BoardMode.Analyze && !IsAnalyzePositionChangeable())) {
							item.Enabled = false;
							if(isSpecialMove) {
								item.Name = " ";
							}
						}
					}
					break;
				}
			}
			AddBranchSubMenus(item, (int) item.Tag);
			this.branchContextMenuStrip.Items.Add(item);

			bool foundInList = false;
			for(int i=0; i<kifuInfoList.Count; i++) {
				KifuInfo kifuInfo = kifuInfoList[i];
				// Siblings are the entries that start at tesu under the same ancestor. The one
				// containing the current line gets a check mark.
				if(kifuInfo.StartIndex == tesu && kifuInfo.ParentKifuInfo == ancestorKifuInfo) {
					item = new ToolStripMenuItem(MoveUtil.GetMoveString(kifuInfo.MoveList, tesu - 1, this.isJapanese, out isSpecialMove));
					if(currKifuInfo.IsDescendantOf(kifuInfo)) {
						item.Checked = true;
						foundInList = true;
					}
					if(boardMode == BoardMode.Analyze || boardMode == BoardMode.MakeGame) {
						if(isSpecialMove || (boardMode == BoardMode.Analyze && !IsAnalyzePositionChangeable())) {
							item.Enabled = false;
							if(isSpecialMove) {
								item.Name = " ";
							}
						}
					}
					item.Tag = i;
					AddBranchSubMenus(item, i);
					this.branchContextMenuStrip.Items.Add(item);
				}
			}

			((ToolStripMenuItem) this.branchContextMenuStrip.Items[0]).DropDownItems.RemoveAt(0); // 先頭：移動対象ではない部分は上に行けない
			((ToolStripMenuItem) this.branchContextMenuStrip.Items[branchContextMenuStrip.Items.Count - 1]).DropDownItems.RemoveAt(1); // 末尾：下に行けない
			// If no sibling contains the current line, the current line is the ancestor's, so the
			// first item is checked.
			if(!foundInList) {
				((ToolStripMenuItem) this.branchContextMenuStrip.Items[0]).Checked = true;
			}

			this.kifuListBox.ContextMenuStrip = this.branchContextMenuStrip;
		}

		/// <summary>
		/// Adds Up, Down and Delete in that order. The removals in kifuListBox_MouseDown depend on
		/// Up being at index 0 and Down at index 1. All three share the kifuInfoList index as their
		/// Tag.
		/// </summary>
		private void AddBranchSubMenus(ToolStripMenuItem item, int subItemNum)
		{
			ToolStripMenuItem subItem = new ToolStripMenuItem(Properties.Resources.BranchMenuUp);
			subItem.Click += new System.EventHandler(this.upBranchToolStripMenuItem_Click);
			subItem.Tag = subItemNum;
			item.DropDownItems.Add(subItem);

			subItem = new ToolStripMenuItem(Properties.Resources.BranchMenuDown);
			subItem.Click += new System.EventHandler(this.downBranchToolStripMenuItem_Click);
			subItem.Tag = subItemNum;
			item.DropDownItems.Add(subItem);

			subItem = new ToolStripMenuItem(Properties.Resources.BranchMenuDelete);
			subItem.Click += new System.EventHandler(this.deleteBranchToolStripMenuItem_Click);
			subItem.Tag = subItemNum;
			item.DropDownItems.Add(subItem);
		}

		private void upBranchToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			int moveInfoNum = (int) ((ToolStripMenuItem) sender).Tag;
			UpDownBranchMenuItem(moveInfoNum, true);
		}

		private void downBranchToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			int moveInfoNum = (int) ((ToolStripMenuItem) sender).Tag;
			UpDownBranchMenuItem(moveInfoNum, false);
		}

		/// <summary>
		/// Swap returns the new index of the current branch, or -1 when nothing moved. In that case
		/// nothing is redrawn.
		/// </summary>
		private void UpDownBranchMenuItem(int moveInfoNum, bool up)
		{
			KifuInfo changedKifuInfo = kifuInfoList[moveInfoNum];
			int currSelect = KifuInfoUtil.Swap(this.kifuInfoList, changedKifuInfo, this.currKifuInfoNum, this.tesu, up);
			if(currSelect != -1) {
				if(boardMode == BoardMode.Analyze) {
					// DontSendCommand stays set only for the SetCurrentKifuInfoList call, so
					// reordering does not send stop or go to the engine.
					analyzeInfo.DontSendCommand = true; // 入れ替えでは解析コマンドを送らない
				}

				SetCurrentKifuInfoList(currSelect, true, false, 0, 0);

				if(boardMode == BoardMode.Analyze && analyzeInfo.DontSendCommand) {
					analyzeInfo.DontSendCommand = false; // 解除
				}
			}
		}

		/// <summary>
		/// The current KifuInfo object is kept so its new index can be found after the list
		/// shrinks. The graph and the analysis results are refreshed only when the deleted branch
		/// was the one shown.
		/// </summary>
		private void deleteBranchToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			KifuInfo deletedKifuInfo = kifuInfoList[this.currKifuInfoNum];
			int moveInfoNum = (int) ((ToolStripMenuItem) sender).Tag;
			bool changeShowMoves = (moveInfoNum == this.currKifuInfoNum);

			int startNewMoveInfoNum = 0;
			KifuInfoUtil.RemoveBranchKifuInfo(this.kifuInfoList, moveInfoNum, tesu);
			// An entry that does not start at tesu is the ancestor line. Its child that branches
			// at tesu is merged into it with GetListFrom and takes its place through ChangeParent.
			// That child's index is then the one removed, and the ancestor's index is the
			// fallback.
			if(kifuInfoList[moveInfoNum].StartIndex != tesu) {
				KifuInfo newKifuInfo = KifuInfoUtil.FindChildKifuInfo(this.kifuInfoList, kifuInfoList[moveInfoNum], tesu);
				kifuInfoList[moveInfoNum].GetListFrom(newKifuInfo);
				startNewMoveInfoNum = moveInfoNum;
				moveInfoNum = KifuInfoUtil.GetKifuInfoNum(this.kifuInfoList, newKifuInfo);
				KifuInfoUtil.ChangeParent(this.kifuInfoList, newKifuInfo);
			}
			else {
				// Deleting a real branch falls back to its parent when the current line was inside
				// it.
				startNewMoveInfoNum = KifuInfoUtil.GetKifuInfoNum(this.kifuInfoList, kifuInfoList[moveInfoNum].ParentKifuInfo);
			}
			this.kifuInfoList.RemoveAt(moveInfoNum); // 子の手を削除

			int newKifuInfoNum = KifuInfoUtil.GetKifuInfoNum(this.kifuInfoList, deletedKifuInfo);
			// -1 means the current line was removed, so the fallback index chosen above is shown.
			if(newKifuInfoNum == -1) {
				newKifuInfoNum = startNewMoveInfoNum;
			}

			SetCurrentKifuInfoList(newKifuInfoNum, true, true, 0, 0);

			if(changeShowMoves) {
				graphControl.ChangeShowMoves(this.moveList, tesu);
				this.analyzeGameResultForm.ChangeShowMoves(this.moveList, tesu);
			}
		}

		/// <summary>
		/// Applies the top-level item under the mouse, if it is enabled and is not already current,
		/// and refreshes the graph and the analysis results. All items and submenus are then
		/// cleared, so each right-click builds the menu afresh.
		/// </summary>
		private void branchContextMenuStrip_Click(object sender, System.EventArgs e)
		{
			for(int i=0; i<this.branchContextMenuStrip.Items.Count; i++) {
				ToolStripMenuItem item = (ToolStripMenuItem) this.branchContextMenuStrip.Items[i];
				if(item.Selected && item.Enabled) {
					int index = (int) item.Tag;
					if(index == this.currKifuInfoNum) {
						break;
					}

					SetCurrentKifuInfoList(index, true, false, 0, 0);

					graphControl.ChangeShowMoves(this.moveList, tesu);
					this.analyzeGameResultForm.ChangeShowMoves(this.moveList, tesu);
					break;
				}
			}

			foreach(ToolStripMenuItem item in this.branchContextMenuStrip.Items) {
				item.DropDownItems.Clear();
			}
			this.branchContextMenuStrip.Items.Clear();
		}

		#region 棋譜情報リスト
		/// <summary>
		/// isNullMove is measured on the old moveList before ApplyTo swaps in the chosen branch's
		/// position, move and time lists by ref. The redraw starts at row c = tesu + deleteOffset,
		/// one less if requested and the old last move was a null move. For example, tesu 10 with a
		/// trailing null move and selectOffset 0 selects row 9.
		/// </summary>
		private void SetCurrentKifuInfoList(int newNum, bool redrawKifuListBox, bool selectPrevIfNullMoveIsLast, int deleteOffset, int selectOffset)
		{
			this.currKifuInfoNum = newNum;

			bool isNullMove = (this.tesu > 0 && this.moveList[tesu - 1].IsNullMove);

			this.kifuInfoList[this.currKifuInfoNum].ApplyTo(ref this.kyokumenList, ref this.moveList, ref this.timeList);

			if(redrawKifuListBox) {
				int c = this.tesu + deleteOffset;
				if(selectPrevIfNullMoveIsLast && isNullMove) {
					c--;
				}

				RemoveRangeKyokumen(c, false, selectPrevIfNullMoveIsLast);
				UpdateKifuListBox(c);
				kifuListBox.SelectedIndex = c + selectOffset;
			}

			// The marks must be added after the redraw, because the rows were rebuilt without
			// them.
			AddBranchMark();

			if(boardMode == BoardMode.Analyze && !analyzeInfo.DontSendCommand) { // 解析モードだったら局面を作って思考を再開する
				// Checked again on the new moveList, so the selection steps back one row off a
				// null move before analysis.
				isNullMove = (tesu > 0 && moveList[tesu - 1].IsNullMove);
				if(isNullMove) {
					this.kifuListBox.SelectedIndex--;
				}

				this.possibleMoves = this.kyokumen.MakeLegalMoves(this.possibleMoveArray);

				// A thinking engine gets stop, and ReadyToNextAnalyze starts the new analysis once
				// its bestmove arrives. Undo and interrupt stay disabled until then. An idling
				// engine is sent the position at once. Any other status sends nothing.
				if(this.analyzeInfo.Status == AnalyzeEngineStatus.Thinking) {
					this.analyzeInfo.Status = AnalyzeEngineStatus.SentStopAndWaitingBestmove;
					this.analyzeInfo.ReadyToNextAnalyze = true;
					toolUndoButton.Enabled = false;
					toolInterruptButton.Enabled = false;

					infoViewControl[0].SetEngineName(this.analyzePref.Engine.NameWithSuffix, 0);
					SendToEngine(0, "stop");
				}
				else
				if(this.analyzeInfo.Status == AnalyzeEngineStatus.Idling) {
					SendPositionAndGoForAnalyze();

					SetCurrentTebanTime(0);
					StartByoTimer();
				}
			}
		}

		/// <summary>
		/// Marks with "+" every row where a branch leaves the shown line: first the ancestors'
		/// rows, then the StartIndex row of each later entry whose parent is the current one. Only
		/// entries after currKifuInfoNum are checked. The EndsWith test keeps a mark from doubling.
		/// </summary>
		private void AddBranchMark()
		{
			KifuInfo currKifuInfo = this.kifuInfoList[this.currKifuInfoNum];
			AddAncestorBranchMark(currKifuInfo);

			for(int i=this.currKifuInfoNum+1; i<this.kifuInfoList.Count; i++) {
				if(this.kifuInfoList[i].ParentKifuInfo == currKifuInfo) {
					string str = (string) this.kifuListBox.Items[this.kifuInfoList[i].StartIndex];
					if(!str.EndsWith("+")) {
						str += '+';
						this.kifuListBox.Items[this.kifuInfoList[i].StartIndex] = str;
					}
				}
			}
		}

		/// <summary>
		/// Recurses up first, so marks go on from the root line downwards. At each level, sibling
		/// branches that start earlier than this line get "+". This line's own start row gets "*",
		/// except at StartIndex 0. For example, a line starting at 12 marks row 12 with "*".
		/// </summary>
		private void AddAncestorBranchMark(KifuInfo currKifuInfo)
		{
			if(currKifuInfo.ParentKifuInfo == null) {
				return;
			}
			if(currKifuInfo.ParentKifuInfo.ParentKifuInfo != null) {
				AddAncestorBranchMark(currKifuInfo.ParentKifuInfo);
			}
			for(int i=0; i<this.kifuInfoList.Count; i++) {
				KifuInfo kifuInfo = this.kifuInfoList[i];
				if(kifuInfo.ParentKifuInfo == currKifuInfo.ParentKifuInfo && kifuInfo.StartIndex < currKifuInfo.StartIndex) {
					string str = (string) this.kifuListBox.Items[kifuInfo.StartIndex];
					if(!str.EndsWith("+")) {
						str += '+';
						this.kifuListBox.Items[kifuInfo.StartIndex] = str;
					}
				}
			}

			if(currKifuInfo.StartIndex > 0) {
				string str = (string) this.kifuListBox.Items[currKifuInfo.StartIndex];
				if(!str.EndsWith("*")) {
					str += '*';
					this.kifuListBox.Items[currKifuInfo.StartIndex] = str;
				}
			}
		}

		/// <summary>
		/// Writes a debug dump of the branch tree: each entry's index, its parent's index or
		/// "null", and its StartIndex. A bar follows with spaces up to StartIndex and '*' for the
		/// rest; StartIndex 3 with 8 positions prints "   *****".
		/// </summary>
		public void ShowKifuInfoTree()
		{
			debugForm.AppendLogText("");
			debugForm.AppendLogText("currKifuInfoNum = " + this.currKifuInfoNum.ToString());
			for(int i=0; i<this.kifuInfoList.Count; i++) {
				KifuInfo kifuInfo = this.kifuInfoList[i];
				string parentStr;
				if(kifuInfo.ParentKifuInfo != null) {
					int num = KifuInfoUtil.GetKifuInfoNum(this.kifuInfoList, kifuInfo.ParentKifuInfo);
					parentStr = num.ToString();
				}
				else {
					parentStr = "null";
				}
				debugForm.AppendLogText("KifuInfoNum = " + i.ToString() + ", ParentNum = " + parentStr + ", StartIndex = " + kifuInfo.StartIndex.ToString());
				string nullStr = new string(' ', kifuInfo.StartIndex);
				string asteriskStr = new string('*', kifuInfo.KyokumenList.Count - kifuInfo.StartIndex);
				debugForm.AppendLogText(nullStr + asteriskStr);
				debugForm.AppendLogText("");
			}
		}
		#endregion
		#endregion

		#region コメント欄
		private void commentRichTextBox_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// 右クリックでコメントメニューを出す
			this.commentRichTextBox.ContextMenuStrip = null;
			if(e.Button != System.Windows.Forms.MouseButtons.Right) {
				return;
			}

			// The gate is the same as for the branch menu. Editing items also need a changeable
			// mode, while copy and select-all work in any allowed mode.
			if(!IsChangeableMode() && boardMode != BoardMode.Analyze) {
				if(boardMode != BoardMode.MakeGame || !makeGamePref.MakeBranch) {
					return;
				}
			}

			bool isChangeableMode = IsChangeableMode();

			this.undoCommentToolStripMenuItem.Enabled = (isChangeableMode && this.commentRichTextBox.CanUndo);
			this.redoCommentToolStripMenuItem.Enabled = (isChangeableMode && this.commentRichTextBox.CanRedo);
			this.cutCommentToolStripMenuItem.Enabled = (isChangeableMode && this.commentRichTextBox.SelectionLength > 0);
			this.copyCommentToolStripMenuItem.Enabled = (this.commentRichTextBox.SelectionLength > 0);
			this.pasteCommentToolStripMenuItem.Enabled = (isChangeableMode && System.Windows.Forms.Clipboard.ContainsText());
			this.deleteCommentToolStripMenuItem.Enabled = (isChangeableMode && this.commentRichTextBox.SelectionLength > 0);
			this.selectAllCommentToolStripMenuItem.Enabled = (this.commentRichTextBox.TextLength > 0);
			// Adding the PV as a branch is offered only when the comment text holds a PV that is
			// valid from the current move.
			this.addPvToBranchToolStripMenuItem.Enabled = IsPvValid(this.commentRichTextBox.Text, tesu, true);

			this.commentRichTextBox.ContextMenuStrip = this.commentContextMenuStrip;
		}

		private void undoCommentToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			this.commentRichTextBox.Undo();
		}

		private void redoCommentToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			this.commentRichTextBox.Redo();
		}

		private void cutCommentToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			this.commentRichTextBox.Cut();
		}

		private void copyCommentToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			this.commentRichTextBox.Copy();
		}

		private void pasteCommentToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			// テキストでペーストしないと色や書式がコピーされてしまう
			DataFormats.Format format = DataFormats.GetFormat(DataFormats.Text);
			this.commentRichTextBox.Paste(format);
		}

		private void deleteCommentToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			// Replacing the selection with empty text deletes it without touching the clipboard.
			this.commentRichTextBox.SelectedText = "";
		}

		private void selectAllCommentToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			this.commentRichTextBox.SelectAll();
			// Focus is needed for the selection to show.
			this.commentRichTextBox.Focus();
		}

		private void addPvToBranchToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			AddPvToBranch(this.commentRichTextBox.Text, true);
		}

		/// <summary>
		/// Turns the group title red with a "not updated" label while the text has unsaved edits,
		/// and restores it once Modified is cleared. With an empty move list the indicator is not
		/// shown.
		/// </summary>
		private void commentRichTextBox_ModifiedChanged(object sender, System.EventArgs e)
		{
			if(this.commentRichTextBox.Modified) {
				if(kifuListBox.Items.Count == 0) {
					return;
				}
				this.commentGroupBox.Text = Properties.Resources.CommentNotUpdated;
				this.commentGroupBox.ForeColor = Color.Red;
				this.updateCommentButton.ForeColor = System.Drawing.SystemColors.ControlText;
				this.deleteCommentButton.ForeColor = System.Drawing.SystemColors.ControlText;
			}
			else {
				this.commentGroupBox.ForeColor = System.Drawing.SystemColors.ControlText;
				this.commentGroupBox.Text = Properties.Resources.Comment;
			}
		}

		private void commentRichTextBox_LinkClicked(object sender, System.Windows.Forms.LinkClickedEventArgs e)
		{
			Uri uri;
			// Only absolute http and https links are opened, through the shell. Other schemes are
			// ignored.
			if(Uri.TryCreate(e.LinkText, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)) {
				System.Diagnostics.Process.Start(uri.AbsoluteUri);
			}
		}
		#endregion

		#region 破棄
		/// <summary>
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// The designer components are released only on explicit disposal. base.Dispose runs in
			// every case.
			if(disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion
	}
}
