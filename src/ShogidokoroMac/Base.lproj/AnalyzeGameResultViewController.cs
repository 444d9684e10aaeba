/*
 * Shows the per-move results of a game analysis: a score graph in the upper pane of a split view,
 * and below it a table of move, symbol, score, bound and PV rows with one row per position, row 0
 * being the start position. Init(MainViewController) must run once the outlets are loaded. The
 * first ViewWillAppear then builds the graph and the table, and Init with moves fills the two row
 * lists in step. Engine results arrive by row index through AddScore and AddInfo, and SetTesu
 * pushes the board's move number into the table. Table selection goes back to the main controller
 * through InfoSelectedIndexChanged, and the divider snaps to 20-point steps.
 */
using System;
using System.Collections.Generic;
using AppKit;
using Foundation;

namespace ShogidokoroMac.Base.lproj
{
    [Register("AnalyzeGameResultViewController")]
    public class AnalyzeGameResultViewController : NSViewController, INSSplitViewDelegate
    {
		private MainViewController mainViewController;
        private GraphViewController graphViewController;
        private GraphView graphView;
		/// <summary>
		/// Last move number taken from a table selection; when a selection change is refused, the
		/// selection is put back to this row.
		/// </summary>
		private int tesu;
		/// <summary>
		/// True until the first ViewWillAppear; until then the split view has no graph, so
		/// GetGraphSplitDistance reads the preference instead.
		/// </summary>
		private bool firstAppear = true;
		/// <summary>
		/// Set just before a deselect made by code in SetTesu, so that InfoSelectedIndexChanged
		/// ignores the one notification it causes.
		/// </summary>
		private bool onlyDeselectRow;
        /// <summary>
        /// Height of the graph view as loaded, which is the lowest divider position and the base of
        /// the 20-point steps.
        /// </summary>
        private int orgGraphSplitUpperHeight;
        /// <summary>
        /// Part of the window height that lies outside the split view, measured once on first
        /// appearance.
        /// </summary>
        private int remainHeight;
        /// <summary>
        /// Smallest height the lower (table) pane should keep, derived from the window's minimum
        /// size.
        /// </summary>
        private int graphSplitLowerMinHeight;
		private string engineName = "";
		private string timeStr = "";

		/// <summary>
		/// Kept apart from the displayed list; rows are rebuilt from here in ChangeShowMoves, and
		/// it is the list returned for saving.
		/// </summary>
		private List<GameAnalysisInfo> analysisInfoList = new List<GameAnalysisInfo>();
		/// <summary>
		/// Moves the analysis belongs to, compared against the current game moves to count how many
		/// of them match.
		/// </summary>
		private List<Te> moveList = new List<Te>();
		/// <summary>
		/// The same list instance the table data source reads, so changing it and calling
		/// ReloadData is how the table updates.
		/// </summary>
		private List<GameAnalysisInfo> analysisInfoViewItemList = new List<GameAnalysisInfo>();

		[Outlet]
		private NSMenuItem addPvToBranchMenuItem { get; set; }

		[Outlet]
		private NSTextField engineLabel { get; set; }

		[Outlet]
		private NSSplitView graphSplitView { get; set; }

		[Outlet]
		private AnalysisInfoTableView infoTableView { get; set; }

		[Outlet]
		private NSMenu pvMenu { get; set; }

		[Outlet]
		private NSTextField timeLabel { get; set; }

        public AnalyzeGameResultViewController(IntPtr handle) : base(handle)
        {
        }

        public void Init(MainViewController viewController)
        {
            mainViewController = viewController;

            // pvMenu is an outlet, so this Init must run after the storyboard has loaded it.
            pvMenu.Delegate = new PvMenuDelegate(null, this);
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

			// All of the setup below runs only on the first appearance; later appearances return
			// here.
			if (firstAppear)
			{
				firstAppear = false;
			}
			else
			{
				return;
			}

			graphSplitView.Delegate = this;
            // The view two levels above the table is moved to the origin and sized to fill the
            // lower pane.
            var clipView = infoTableView.Superview.Superview;
            clipView.SetFrameOrigin(CoreGraphics.CGPoint.Empty);
            clipView.SetFrameSize(graphSplitView.Subviews[1].Frame.Size);

            graphViewController = StoryboardUtil.GetViewController("Graph") as GraphViewController;
            graphViewController.Init(mainViewController);
            graphView = graphViewController.View as GraphView;
            orgGraphSplitUpperHeight = (int)graphView.Frame.Height;
            remainHeight = (int)(View.Window.Frame.Height - graphSplitView.Frame.Height);
            // Hypothetical trace: minimum height 600, GraphMinHeight 100, PanelGap 5, remainHeight
            // 50 gives 600 - (100 + 80 + 5 + 1 + 50) = 364.
            graphSplitLowerMinHeight = (int)(View.Window.MinSize.Height - (Const.GraphMinHeight + 80 + Const.PanelGap + 1 + remainHeight));
            graphView.SetFrameSize(graphSplitView.Subviews[0].Frame.Size);
            graphSplitView.Subviews[0].AddSubview(graphView);
            // Restores the divider position saved in the preferences.
            graphSplitView.SetPositionOfDivider(mainViewController.viewPref.AnalyzeGraphSplitDistance, 0);
            graphView.SetViewController(mainViewController, this, false);
            graphView.SetScoreRange(mainViewController.viewPref.ScoreRange);

			var dataSource = new AnalysisInfoTableViewDataSource(analysisInfoViewItemList);
			infoTableView.DataSource = dataSource;
			infoTableView.Delegate = new AnalysisInfoTableViewDelegate(dataSource, this);
			infoTableView.Init(this);

			// 棋譜検討欄ヘッダを行別の折り返しを複数行へ折り返して表示
			var headerCell = new CustomHeaderCell();
            // Column 3 gets a header cell that wraps; the old attributed title is copied over so
            // the text stays the same.
            var column = infoTableView.TableColumns()[3];
            headerCell.AttributedStringValue = column.HeaderCell.AttributedStringValue;
            column.HeaderCell = headerCell;
        }

		public override void ViewDidLayout()
		{
			base.ViewDidLayout();

            // When the window shrinks so far that the lower pane would drop below its minimum, the
            // divider is moved up. With a window of 700, a lower minimum of 364, a gap of 5, a
            // remainHeight of 50 and a GraphMinHeight of 100, the result is (700 - 420 - 100) / 20
            // = 9 lines, so the divider goes to 100 + 180 = 280.
            if ((int)(View.Window.Frame.Height - (graphSplitView.Subviews[0].Frame.Height + Const.PanelGap + 1 + remainHeight)) < graphSplitLowerMinHeight)
            {
                var nLine = (int)((View.Window.Frame.Height - (graphSplitLowerMinHeight + Const.PanelGap + 1 + remainHeight)) - Const.GraphMinHeight) / 20;
                graphSplitView.SetPositionOfDivider(Const.GraphMinHeight + 20 * nLine, 0);
            }
		}

		[Export("splitView:shouldAdjustSizeOfSubview:")]
        public bool ShouldAdjustSize(NSSplitView splitView, NSView view)
        {
            // Only the lower (table) pane takes up split view resizes; the graph keeps its height.
            return view == graphSplitView.Subviews[1];
        }

        // ドラッグ時の移動幅
        [Export("splitView:constrainSplitPosition:ofSubviewAt:")]
        public nfloat ConstrainSplitPosition(NSSplitView splitView, nfloat proposedPosition, nint subviewDividerIndex)
        {
            // maxPos is the highest divider position that still leaves the lower pane its minimum
            // height.
            var maxPos = (int)(View.Window.Frame.Height - (graphSplitLowerMinHeight + Const.PanelGap + 1 + remainHeight));
            var range = maxPos - orgGraphSplitUpperHeight;
            // Offset of the proposed divider from the graph's original height. Below zero it is
            // clamped, above the range it is cut down to whole 20-point lines, and otherwise it is
            // rounded to the nearest multiple of 20.
            var currPos = (int)(proposedPosition - orgGraphSplitUpperHeight);
            if (currPos < 0)
            {
                proposedPosition = orgGraphSplitUpperHeight;
            }
            else if (currPos > range) {
                var nLine = range / 20;
                // Example: orgGraphSplitUpperHeight 150 and maxPos 400 give a range of 250; a
                // proposal of 500 gives 250 / 20 = 12 lines, so 150 + 240 = 390.
                proposedPosition = orgGraphSplitUpperHeight + 20 * nLine;
            }
            else {
                // Example: a proposal of 187 gives currPos 37, and (37 + 10) / 20 * 20 = 40, so
                // the divider goes to 190.
                proposedPosition = orgGraphSplitUpperHeight + (((currPos) + 10) / 20 * 20);
                // 上ペインが瞬間的に graphSplitLowerMinHeight より上の高さになる時がある。
                if (proposedPosition > maxPos)
                {
                    // Rounding up can pass maxPos: with a range of 255 and currPos 250, the result
                    // rounds to 260, so one 20-point line is taken back and the offset becomes
                    // 240.
                    proposedPosition -= 20f;
                }
            }

            return proposedPosition;
        }

		// Windowが開いて最初にKIFファイルを読み込んだ時
		public void Init(byte which, List<string> moveStrList, List<Te> mList, int currTesu)
		{
			// Rows are the start position plus one per move string, so there are moveStrList.Count
			// + 1 of them; each row is put into both lists as two separate objects.
			graphView.Init(which, mList, currTesu);
			analysisInfoViewItemList.Clear();
			analysisInfoList.Clear();
			moveList.Clear();
			foreach (var m in mList)
			{
				moveList.Add(new Te(m));
			}
			engineLabel.StringValue = Properties.Resources.AnalysisEngine;
			ToolTipUtil.SetToolTipIfNeeded(engineLabel);
			timeLabel.StringValue = Properties.Resources.TimePerMove;
			var startPosition = new GameAnalysisInfo(Properties.Resources.StartPosition);
			analysisInfoViewItemList.Add(startPosition);
			var info = new GameAnalysisInfo(startPosition);
			analysisInfoList.Add(info);
			foreach (var m in moveStrList)
			{
				info = new GameAnalysisInfo(m);
				analysisInfoViewItemList.Add(info);
				info = new GameAnalysisInfo(info);
				analysisInfoList.Add(info);
			}

			infoTableView.ReloadData();
			// With a null move list, SetTesu compares against the full moveList count.
			SetTesu(currTesu, null);
		}

		public void SetScoreRange(int range)
		{
            // graphView exists only after the first ViewWillAppear, so before that this call does
            // nothing.
            graphView?.SetScoreRange(range);
		}

		// 棋譜が更新された時。
		public void ClearAllInfo()
		{
			// A table with no rows means nothing has been loaded, so there is nothing to clear.
			if (infoTableView.RowCount == 0)
            {
                return;
            }

			engineLabel.StringValue = Properties.Resources.AnalysisEngine;
			ToolTipUtil.SetToolTipIfNeeded(engineLabel);
			timeLabel.StringValue = Properties.Resources.TimePerMove;
			graphView.Init(16);
			analysisInfoViewItemList.Clear();
			analysisInfoList.Clear();
			moveList.Clear();
			infoTableView.ReloadData();
			// Reset so that a later refused selection restores row 0.
			tesu = 0;
		}

        // 盤面を編集した時
        public void ChangeShowMoves(List<Te> mList, int currTesu)
        {
			if (infoTableView.RowCount == 0)
            {
                return;
            }

            graphView.ChangeShowMoves(mList, currTesu);
			// Number of move rows, not counting the start-position row.
			var nMoves = (int)infoTableView.RowCount - 1;
			var moveCount = MoveUtil.CountSameMoves(moveList, mList);
			// Fewer matching moves: the trailing displayed rows are removed. For example, 10 rows
			// (9 moves) with moveCount 5 removes 4 rows starting at index 6, which leaves rows 0
			// to 5. analysisInfoList is left alone so those rows can be rebuilt later.
			if (moveCount < nMoves)
            {
				analysisInfoViewItemList.RemoveRange(moveCount + 1, nMoves - moveCount);
				infoTableView.ReloadData();
                if (infoTableView.SelectedRows.Count == 0)
                {
                    tesu = 0;
                }
			}
			else if (moveCount > nMoves)
            {
				var count = graphView.GetShowGraphCount();
				for (int i = nMoves+1; i <= moveCount; i++)
                {
					var info2 = new GameAnalysisInfo(analysisInfoList[i]);
					analysisInfoViewItemList.Add(info2);
					if (i <= count)
					{
						AddAnnotationIfNeeded(i);
					}
				}

				infoTableView.ReloadData();
				if (currTesu < infoTableView.RowCount)
				{
					tesu = currTesu;
					infoTableView.SelectRow(tesu, false);
                    infoTableView.ScrollRowToVisible(tesu);
                }
			}
		}

		// 棋譜解析連続ペインで解析対象を変えた時
		public void SetEngineAndTime(string name, string time)
		{
			engineName = name;
			timeStr = time;
			engineLabel.StringValue = Properties.Resources.AnalysisEngine + engineName;
			ToolTipUtil.SetToolTipIfNeeded(engineLabel);
			timeLabel.StringValue = Properties.Resources.TimePerMove + timeStr + Properties.Resources.Seconds;
		}

		// 棋譜解析の解析結果から
		public void AddScore(int score, bool scoreSet, Te te)
		{
			graphView.AddScore(score, scoreSet, te);
		}

        // 棋譜解析の解析結果から
		public void AddInfo(string scoreStr, string boundStr, string pvStr, int index)
		{
			// index is a row index, with 0 being the start position, into both the displayed list
			// and the kept list.
			var item = analysisInfoViewItemList[index];
			item.ScoreStr = scoreStr;
            item.BoundStr = boundStr;
			item.PvStr = pvStr;
			infoTableView.ReloadData();

			// なぜか GameAnalysisInfo が ViewItemList と一致しない場合が稀にあるため
			analysisInfoList[index].ScoreStr = scoreStr;
            analysisInfoList[index].BoundStr = boundStr;
            analysisInfoList[index].PvStr = pvStr;
        }

		public void AddAnnotationIfNeeded(int index)
		{
			// Rows 0 and 1 never get a symbol.
			if (index < 2)
			{
				return;
			}
			var item = analysisInfoViewItemList[index];
			var kifu = item.MoveStr;
			var dotIndex = KifuUtil.KI2MoveStringIndexOf(kifu, 0);
			// For a KI2-style move the text is taken from the index KifuUtil returns, and a
			// full-width space at position 2 is removed; for other text, the part after the last
			// space is taken.
			if (dotIndex >= 0)
			{
				kifu = kifu.Substring(dotIndex);
				if (kifu.Length > 3)
				{
					if (kifu[2].Equals('\u3000'))
					{
						kifu = kifu.Substring(0, 2) + kifu.Substring(3);
					}
				}
			}
			else
			{
				dotIndex = kifu.LastIndexOf(" ");
				if (dotIndex > 0)
				{
					kifu = kifu.Substring(dotIndex + 1);
				}
			}
			// If the engine's PV begins with the move actually played, the row gets no symbol.
			if (item.PvStr.StartsWith(kifu))
            {
				return;
			}
			var type = graphView.GetAnnotationSymbol(index);
			if (type == AnnotationSymbol.Blunder)
			{
				item.SymbolStr = Properties.Resources.AnnotationBlunder;
				return;
			}
			if (type == AnnotationSymbol.Mistake)
            {
				item.SymbolStr = Properties.Resources.AnnotationMistake;
				return;
			}
			// For any other graph symbol, SymbolStr is left as it is.
			if (type == AnnotationSymbol.Good || type == AnnotationSymbol.Brilliant)
            {
				item.SymbolStr = Properties.Resources.AnnotationGood;
			}
		}

		// 棋譜解析の結果をファイルから
		public void SetAnalysis(GameAnalysis analysis, byte which, List<Te> mList)
		{
			graphView.Init(which);
			analysisInfoViewItemList.Clear();
			moveList.Clear();
			SetEngineAndTime(analysis.EngineName, analysis.TimePerMoveStr);
			// The graph is drawn from the score string stored with the analysis instead of from
			// AddScore calls.
			graphView.ShowGraph(which, mList, analysis.AnalysisScoreListStr, false);
			foreach (var m in mList)
			{
				moveList.Add(new Te(m));
			}
            var num = 0;
            foreach (var info1 in analysis.InfoList)
            {
				var info2 = new GameAnalysisInfo(info1);
				analysisInfoViewItemList.Add(info2);
				// Called right after each Add, so the row at that index already exists in the
				// displayed list.
				AddAnnotationIfNeeded(num++);
			}
			// The analysis's own list is taken by reference, so later AddInfo writes also change
			// analysis.InfoList.
			analysisInfoList = analysis.InfoList;
			infoTableView.ReloadData();
			SetTesu(0, null);
		}

		public void SetTesu(int currTesu, List<Te> mList)
		{
            if (analysisInfoViewItemList.Count == 0)
            {
                return;
            }
            var mode = mainViewController.BoardMode;
            // In any other board mode, neither the graph nor the table follows the move number.
            if (mode == BoardMode.Normal || mode == BoardMode.Edit || mode == BoardMode.Replay || mode == BoardMode.Analyze || mode == BoardMode.AnalyzeGame || mode == BoardMode.MakeGame)
            {
				graphView.SetTesu(currTesu);
				var count = moveList.Count;
				if (mList != null)
                {
					count = MoveUtil.CountSameMoves(moveList, mList);
				}
                // Example: 30 analyzed moves, of which the current game shares 20; moving to move
                // 25 clears the table selection, and onlyDeselectRow stops that change from
                // reaching the board.
                if (currTesu > count)
                {
                    if (infoTableView.SelectedRows.Count > 0)
                    {
                        onlyDeselectRow = true;
                        infoTableView.DeselectRow(infoTableView.SelectedRow);
                    }
                    return;
                }
                if (currTesu > infoTableView.RowCount - 1)
                {
                    return;
                }
                infoTableView.SelectRow(currTesu, false);
                infoTableView.ScrollRowToVisible(currTesu);
            }
		}

        public string GetScoreListStr()
        {
            return graphView.GetScoreListStr();
        }

        // 棋譜検討連続ペインで解析対象を変えた時
        public void GetEngineNameAndTime(ref string name, ref string time)
		{
			name = engineName;
			time = timeStr;
		}

		public List<GameAnalysisInfo> GetAnalysisInfoList()
		{
			return analysisInfoList;
		}

		// 棋譜検討で保存しようとした時
		public bool HasData()
		{
			// True only when there is at least one move row besides the start position.
			return infoTableView.RowCount > 1;
		}

		public bool HasScore()
		{
			return graphView.HasScore();
		}

		public List<Te> GetMoveList()
		{
			return moveList;
		}

		public int GetGraphSplitDistance()
		{
			// Before the first appearance the split view has not been laid out, so the stored
			// preference is returned unchanged.
			if (firstAppear)
			{
				return mainViewController.viewPref.AnalyzeGraphSplitDistance;
			}
			else
			{
				return (int)graphSplitView.Subviews[0].Frame.Height;
			}
		}

		// MainViewControllerから
		public void RefreshGraph()
		{
            graphView.NeedsDisplay = true;
		}

		public void InfoScrollWheel(bool up)
		{
			// 局面が未初期化の時はスクロールしない
			if (infoTableView.RowCount < 2 || infoTableView.SelectedRows.Count == 0 || !mainViewController.IsChangeableMode() || mainViewController.IsKomaMovingWithMouse())
            {
                return;
			}
			int newIndex = -1;
			// A wheel turn moves the selection one row up or down and stops at the first and last
			// rows.
			if (up && infoTableView.SelectedRow > 0)
			{
				newIndex = (int)infoTableView.SelectedRow - 1;
			}
			else if (!up && infoTableView.SelectedRow < infoTableView.RowCount - 1)
			{
				newIndex = (int)infoTableView.SelectedRow + 1;
			}
			if (newIndex != -1)
			{
				infoTableView.SelectRow(newIndex, false);
                infoTableView.ScrollRowToVisible(newIndex);
			}
		}

		public void InfoSelectedIndexChanged()
		{
            // 初期化前は変更しない
            if (infoTableView.RowCount == 0)
            {
                return;
            }
            var mode = mainViewController.BoardMode;
            // Outside the listed modes, or while a piece is being dragged in Edit mode, the user's
            // selection is put back to tesu.
            if (!(mode == BoardMode.Normal || (mode == BoardMode.Edit && !mainViewController.IsKomaMovingWithMouse()) || mode == BoardMode.Replay || mode == BoardMode.Analyze || mode == BoardMode.AnalyzeGame || mode == BoardMode.MakeGame))
			{
                infoTableView.SelectRow(tesu, false);
                return;
            }
            if (onlyDeselectRow)
			{
				onlyDeselectRow = false;
				return;
			}
            // In AnalyzeGame mode a selection is accepted only if it matches the board's current
            // move; otherwise it is put back.
            if (mode == BoardMode.AnalyzeGame && mainViewController.GetTesu() != infoTableView.SelectedRow)
            {
                infoTableView.SelectRow(tesu, false);
                return;
            }
            tesu = (int)infoTableView.SelectedRow;
            // An accepted selection becomes the board's move number.
            mainViewController.SetTesu(tesu);
		}

        public void SetPvMenu()
        {
			var clickRow = (int)infoTableView.ClickedRow;
            // 解析行がクリックされていなければ何もしない
            if (clickRow == -1 || (!mainViewController.IsChangeableMode() && mainViewController.BoardMode != BoardMode.Analyze))
            {
                pvMenu.CancelTracking();
                return;
            }

			var item = analysisInfoViewItemList[clickRow];
			// 開始局面へ分岐を追加する行は設けない
			addPvToBranchMenuItem.Enabled = clickRow != 0 && mainViewController.IsPvValid(item.PvStr, clickRow, false);
        }

		[Action("addPvToBranchMenuItem_Click:")]
		private void addPvToBranchMenuItem_Click(NSObject sender)
		{
			var clickRow = (int)infoTableView.ClickedRow;
			// Row 0 is the start position and -1 means no row, so neither can add a branch.
			if (clickRow <= 0)
			{
				return;
			}

			var item = analysisInfoViewItemList[clickRow];
			mainViewController.AddPvToBranch(item.PvStr, clickRow, false);
            // Focus is moved to the graph view after the branch is added.
            View.Window.MakeFirstResponder(graphView);
		}

		[Action("pvCopyMenuItem_Click:")]
		private void pvCopyMenuItem_Click(NSObject sender)
		{
			var clickRow = (int)infoTableView.ClickedRow;
			if (clickRow == -1)
			{
				return;
			}

			PasteboardUtil.SetText(GetLine(analysisInfoViewItemList[clickRow]));
		}

		[Action("pvCopyAllMenuItem_Click:")]
		private void pvCopyAllMenuItem_Click(NSObject sender)
		{
			var result = "";
			foreach (var item in analysisInfoViewItemList)
			{
				// Every line, the last one included, ends with Environment.NewLine.
				result += GetLine(item) + Environment.NewLine;
			}
			PasteboardUtil.SetText(result);
		}

		private string GetLine(GameAnalysisInfo item)
		{
			// Example: MoveStr "A", ScoreStr "+120", BoundStr "" and PvStr "B" give "[A] [+120]
			// B".
			return "[" + item.MoveStr + "] [" + item.ScoreStr + item.BoundStr + "] " + item.PvStr;
		}

		private void ReleaseDesignerOutlets()
		{
			// Each outlet is disposed and set to null; outlets that are already null are skipped.
			if (addPvToBranchMenuItem != null)
			{
				addPvToBranchMenuItem.Dispose();
				addPvToBranchMenuItem = null;
			}

			if (engineLabel != null)
			{
				engineLabel.Dispose();
				engineLabel = null;
			}

			if (graphSplitView != null)
			{
				graphSplitView.Dispose();
				graphSplitView = null;
			}

			if (infoTableView != null)
			{
				infoTableView.Dispose();
				infoTableView = null;
			}

			if (pvMenu != null)
			{
				pvMenu.Dispose();
				pvMenu = null;
			}

			if (timeLabel != null)
			{
				timeLabel.Dispose();
				timeLabel = null;
			}
		}
	}

	[Register("AnalysisInfoTableView")]
    public class AnalysisInfoTableView : NSTableView
    {
		private AnalyzeGameResultViewController analyzeGameResultViewController;

		public AnalysisInfoTableView(IntPtr handle) : base(handle)
		{
		}

        public void Init(AnalyzeGameResultViewController viewController)
        {
            analyzeGameResultViewController = viewController;
        }

		/// <summary>
		/// The wheel changes the selected row instead of scrolling. Positive DeltaY means up, and
		/// events with no vertical delta are ignored. Init must run before any wheel event, since
		/// the call goes through the stored controller.
		/// </summary>
		public override void ScrollWheel(NSEvent theEvent)
		{
			if (theEvent.DeltaY != 0)
			{
				analyzeGameResultViewController.InfoScrollWheel(theEvent.DeltaY > 0);
			}
		}

		private void ReleaseDesignerOutlets()
		{
		}
	}

    public class AnalysisInfoTableViewDataSource : NSTableViewDataSource
    {
        /// <summary>
        /// The controller's row list held by reference, so the row count follows that list at each
        /// reload.
        /// </summary>
        public List<GameAnalysisInfo> analysisInfoList;

        public AnalysisInfoTableViewDataSource(List<GameAnalysisInfo> list)
        {
            analysisInfoList = list;
        }

        public override nint GetRowCount(NSTableView tableView)
        {
            return analysisInfoList.Count;
        }
    }

    public class AnalysisInfoTableViewDelegate : NSTableViewDelegate
    {
		private AnalysisInfoTableViewDataSource dataSource;
		private AnalyzeGameResultViewController analyzeGameResultViewController;

		public AnalysisInfoTableViewDelegate(AnalysisInfoTableViewDataSource source, AnalyzeGameResultViewController controller)
        {
            dataSource = source;
            analyzeGameResultViewController = controller;
        }

        public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            // Cells are reused through MakeView by column identifier. Only the Move, Score and
            // Bound columns get a font set here; Symbol and Pv keep the cell's own font.
            var cell = (NSTableCellView)tableView.MakeView(tableColumn.Identifier, this);
    
            if (tableColumn.Identifier.Equals("Move"))
			{
				cell.TextField.Font = FontUtil.KifuMoveTimeFont;
			}
			else if (tableColumn.Identifier.Equals("Score"))
			{
				cell.TextField.Font = FontUtil.MonoNumberFont;
			}
            else if (tableColumn.Identifier.Equals("Bound"))
            {
                cell.TextField.Font = FontUtil.MonoBoundFont;
            }
            switch (tableColumn.Identifier)
            {
                case "Move":
					cell.TextField.StringValue = dataSource.analysisInfoList[(int)row].MoveStr;
					break;
				case "Symbol":
					cell.TextField.StringValue = dataSource.analysisInfoList[(int)row].SymbolStr;
					break;
				case "Score":
					cell.TextField.StringValue = dataSource.analysisInfoList[(int)row].ScoreStr;
					break;
                case "Bound":
                    cell.TextField.StringValue = dataSource.analysisInfoList[(int)row].BoundStr;
                    break;
                case "Pv":
					cell.TextField.StringValue = dataSource.analysisInfoList[(int)row].PvStr;
					break;
                default:
                    // A column with any other identifier gets no view.
                    return null;
            }

            return cell;
        }

        public override void SelectionDidChange(NSNotification notification)
        {
			// Every selection change, including one made from code, is passed to the controller,
			// which decides whether to keep it.
			analyzeGameResultViewController.InfoSelectedIndexChanged();
        }
    }
}
