/*
 * Shows the results of a game analysis as a score graph above a list with one row per position:
 * row 0 is the starting position and row i is move i. Each row has columns for the move, an
 * annotation symbol, the score, a bound and the reading line. analysisInfoList holds the data of
 * every analysed move, while the list view shows rows only for moves the displayed game shares
 * with the analysed one. The main form drives the window: Init or SetAnalysis start it, AddScore,
 * AddInfo and AddAnnotationIfNeeded feed results, and ChangeShowMoves follows game changes.
 * Selecting a row moves the main board to that move, and closing only hides the window.
 */
using Shogidokoro.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Shogidokoro
{
    /// <summary>
    /// 棋譜解析の結果 (1手ごとの評価値、読み筋、悪手などの記号と評価値のグラフ)
    /// </summary>
    public partial class AnalyzeGameResultForm : Form
    {
        /// <summary>
        /// These indexes must match the column order given to Columns.AddRange in
        /// InitializeComponent.
        /// </summary>
        private const int moveColumn = 0;
        private const int symbolColumn = 1;
        private const int scoreColumn = 2;
        private const int boundColumn = 3;
        private const int pvColumn = 4;

        private MainForm mainForm;
        private GraphControl graphControl;
        /// <summary>
        /// Row last selected, used to put the selection back when a change of position is refused.
        /// </summary>
        private int tesu;
        // プログラムから行を選んでいる間は局面を変えない
        private bool changingSelection;
        private string engineName = "";
        private string timeStr = "";

        private List<GameAnalysisInfo> analysisInfoList = new List<GameAnalysisInfo>();
        /// <summary>
        /// Moves of the analysed game. ChangeShowMoves compares them with the displayed game to
        /// decide how many rows to show.
        /// </summary>
        private List<Te> moveList = new List<Te>();

        private Label engineLabel;
        private Label timeLabel;
        private SplitContainer graphSplitContainer;
        private ListView infoListView;
        private ColumnHeader moveHeader;
        private ColumnHeader symbolHeader;
        private ColumnHeader scoreHeader;
        private ColumnHeader boundHeader;
        private ColumnHeader pvHeader;
        private ContextMenuStrip pvContextMenuStrip;
        private ToolStripMenuItem copyToolStripMenuItem;
        private ToolStripMenuItem copyAllToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem1;
        private ToolStripMenuItem addPvToBranchToolStripMenuItem;

        public AnalyzeGameResultForm(MainForm form)
        {
            InitializeComponent();
            mainForm = form;

            // Wheel events on the graph are used to step through the list rows.
            graphControl = new GraphControl(mainForm, false);
            graphControl.MouseWheel += new MouseEventHandler(graphControl_MouseWheel);
            graphSplitContainer.Panel1.Controls.Add(graphControl);

            this.StartPosition = FormStartPosition.Manual;
            this.DesktopLocation = mainForm.viewPref.AnalyzeGameWindowLocation;
            this.Size = mainForm.viewPref.AnalyzeGameWindowSize;
            // The saved splitter distance is used only if it lies strictly between 0 and the
            // container height minus Panel2MinSize. With the designer height 334 and minimum 60,
            // that means 1 to 273; otherwise the designer value 121 stays.
            if (mainForm.viewPref.AnalyzeGraphSplitDistance > 0 &&
                mainForm.viewPref.AnalyzeGraphSplitDistance < graphSplitContainer.Height - graphSplitContainer.Panel2MinSize)
            {
                graphSplitContainer.SplitterDistance = mainForm.viewPref.AnalyzeGraphSplitDistance;
            }

            SetEngineAndTimeLabels();
        }

        /// <summary>
        /// 棋譜解析を始める時 (指し手の文字列を並べる)
        /// </summary>
        public void Init(byte which, List<string> moveStrList, List<Te> mList, int currTesu)
        {
            graphControl.Init(which, mList, currTesu);
            infoListView.Items.Clear();
            analysisInfoList.Clear();
            moveList.Clear();
            foreach (Te m in mList)
            {
                // New Te objects are stored rather than the caller's list object, so later changes
                // to that list do not alter moveList.
                moveList.Add(new Te(m));
            }
            engineName = "";
            timeStr = "";
            SetEngineAndTimeLabels();

            // The starting-position entry comes first so that row index equals move number; the
            // list ends with moveStrList.Count + 1 entries.
            analysisInfoList.Add(new GameAnalysisInfo(Resources.StartPosition, "", "", ""));
            foreach (string m in moveStrList)
            {
                analysisInfoList.Add(new GameAnalysisInfo(m, "", "", ""));
            }
            infoListView.BeginUpdate();
            foreach (GameAnalysisInfo info in analysisInfoList)
            {
                infoListView.Items.Add(MakeItem(info));
            }
            infoListView.EndUpdate();

            // If the current move number is beyond the analysed moves, no row is selected.
            SelectRow(currTesu, moveList.Count);
        }

        /// <summary>
        /// 棋譜が更新された時
        /// </summary>
        public void ClearAllInfo()
        {
            // No rows means there was never an Init or SetAnalysis, or the data was already
            // cleared, because ChangeShowMoves never removes row 0.
            if (infoListView.Items.Count == 0)
            {
                return;
            }

            engineName = "";
            timeStr = "";
            SetEngineAndTimeLabels();
            graphControl.Init(16);
            infoListView.Items.Clear();
            analysisInfoList.Clear();
            moveList.Clear();
            tesu = 0;
        }

        /// <summary>
        /// 表示中の棋譜に合わせて、表示する手と選ぶ行を変える
        /// </summary>
        public void ChangeShowMoves(List<Te> mList, int currTesu)
        {
            if (infoListView.Items.Count == 0)
            {
                return;
            }

            graphControl.ChangeShowMoves(mList, currTesu);
            // Move rows currently shown, not counting the starting-position row.
            int nMoves = infoListView.Items.Count - 1;
            // Number of moves the displayed game shares with the analysed one, as counted by
            // MoveUtil.CountSameMoves.
            int moveCount = MoveUtil.CountSameMoves(moveList, mList);
            if (moveCount < nMoves)
            {
                // Example: 10 rows (nMoves 9) with moveCount 6 removes rows 9, 8 and 7, leaving
                // rows 0 to 6.
                for (int i = nMoves; i > moveCount; i--)
                {
                    infoListView.Items.RemoveAt(i);
                }
            }
            else if (moveCount > nMoves)
            {
                int count = graphControl.GetShowGraphCount();
                // Rows come back from the stored data, bounded by its size. Symbols are added only
                // for moves the graph reports as shown.
                for (int i = nMoves + 1; i <= moveCount && i < analysisInfoList.Count; i++)
                {
                    infoListView.Items.Add(MakeItem(analysisInfoList[i]));
                    if (i <= count)
                    {
                        AddAnnotationIfNeeded(i);
                    }
                }
            }

            BoardMode mode = mainForm.BoardMode;
            // The selection follows the board only in these modes.
            if (mode == BoardMode.Normal || mode == BoardMode.Edit || mode == BoardMode.Replay ||
                mode == BoardMode.Analyze || mode == BoardMode.AnalyzeGame || mode == BoardMode.MakeGame)
            {
                SelectRow(currTesu, moveCount);
            }
        }

        /// <summary>
        /// 棋譜解析のエンジンと1手の思考時間
        /// </summary>
        public void SetEngineAndTime(string name, string time)
        {
            engineName = name;
            timeStr = time;
            SetEngineAndTimeLabels();
        }

        public void AddScore(int score, bool scoreSet, Te te)
        {
            graphControl.AddScore(score, scoreSet, te);
        }

        public void AddInfo(string scoreStr, string boundStr, string pvStr, int index)
        {
            // index is the move number. The stored entry is always updated, so a row that is
            // hidden now shows the new values when ChangeShowMoves rebuilds it with MakeItem.
            GameAnalysisInfo info = analysisInfoList[index];
            info.ScoreStr = scoreStr;
            info.BoundStr = boundStr;
            info.PvStr = pvStr;

            // Only rows currently shown are updated on screen.
            if (index < infoListView.Items.Count)
            {
                ListViewItem item = infoListView.Items[index];
                item.SubItems[scoreColumn].Text = scoreStr;
                item.SubItems[boundColumn].Text = boundStr;
                item.SubItems[pvColumn].Text = pvStr;
            }
        }

        /// <summary>
        /// 評価値の変化が大きい手に悪手、疑問手、好手の記号をつける
        /// </summary>
        public void AddAnnotationIfNeeded(int index)
        {
            // Rows 0 and 1 never get a symbol, and neither do rows that are not shown.
            if (index < 2 || index >= infoListView.Items.Count)
            {
                return;
            }
            GameAnalysisInfo info = analysisInfoList[index];
            string kifu = info.MoveStr;
            int dotIndex = KifuUtil.KI2MoveStringIndexOf(kifu, 0);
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
                // Without a match, the text after the last space is used; for example "5 abc"
                // gives "abc".
                dotIndex = kifu.LastIndexOf(" ");
                if (dotIndex > 0)
                {
                    kifu = kifu.Substring(dotIndex + 1);
                }
            }
            // 指した手が読み筋の最善手と同じなら記号はつけない
            if (info.PvStr.StartsWith(kifu))
            {
                return;
            }

            ListViewItem item = infoListView.Items[index];
            // The kind of symbol comes from the graph. Good and Brilliant share one label, and any
            // other value leaves the column untouched.
            AnnotationSymbol type = graphControl.GetAnnotationSymbol(index);
            if (type == AnnotationSymbol.Blunder)
            {
                item.SubItems[symbolColumn].Text = Resources.AnnotationBlunder;
            }
            else if (type == AnnotationSymbol.Mistake)
            {
                item.SubItems[symbolColumn].Text = Resources.AnnotationMistake;
            }
            else if (type == AnnotationSymbol.Good || type == AnnotationSymbol.Brilliant)
            {
                item.SubItems[symbolColumn].Text = Resources.AnnotationGood;
            }
        }

        /// <summary>
        /// ファイルから読んだ棋譜解析の結果を表示する
        /// </summary>
        public void SetAnalysis(GameAnalysis analysis, byte which, List<Te> mList)
        {
            // Clears the rows before loading, unlike Init; analysisInfoList below becomes the same
            // list object as analysis.InfoList.
            graphControl.Init(which);
            infoListView.Items.Clear();
            moveList.Clear();
            SetEngineAndTime(analysis.EngineName, analysis.TimePerMoveStr);
            graphControl.ShowGraph(which, mList, analysis.AnalysisScoreListStr, false);
            foreach (Te m in mList)
            {
                moveList.Add(new Te(m));
            }
            analysisInfoList = analysis.InfoList;
            infoListView.BeginUpdate();
            for (int i = 0; i < analysisInfoList.Count; i++)
            {
                infoListView.Items.Add(MakeItem(analysisInfoList[i]));
                // Safe to call for every row, since rows 0 and 1 are skipped by the guard in
                // AddAnnotationIfNeeded.
                AddAnnotationIfNeeded(i);
            }
            infoListView.EndUpdate();
            // A loaded analysis always starts with the starting-position row selected.
            SelectRow(0, moveList.Count);
        }

        public string GetScoreListStr()
        {
            return graphControl.GetScoreListStr();
        }

        public void GetEngineNameAndTime(ref string name, ref string time)
        {
            name = engineName;
            time = timeStr;
        }

        public List<GameAnalysisInfo> GetAnalysisInfoList()
        {
            return analysisInfoList;
        }

        /// <summary>
        /// 保存するデータがあるか
        /// </summary>
        public bool HasData()
        {
            // Saving needs at least one move row besides the starting position.
            return infoListView.Items.Count > 1;
        }

        public bool HasScore()
        {
            return graphControl.HasScore();
        }

        public List<Te> GetMoveList()
        {
            return moveList;
        }

        private ListViewItem MakeItem(GameAnalysisInfo info)
        {
            ListViewItem item = new ListViewItem(info.MoveStr);
            item.SubItems.Add("");
            item.SubItems.Add(info.ScoreStr);
            item.SubItems.Add(info.BoundStr);
            item.SubItems.Add(info.PvStr);
            return item;
        }

        private void SetEngineAndTimeLabels()
        {
            engineLabel.Text = Resources.AnalysisEngine + engineName;
            // The seconds suffix is added only when a time is known, so before analysis the label
            // shows only its caption.
            timeLabel.Text = Resources.TimePerMove + (timeStr.Equals("") ? "" : timeStr + Resources.Seconds);
        }

        // 現在の手数の行を選ぶ (解析した手の範囲外なら選択を外す)
        private void SelectRow(int currTesu, int count)
        {
            changingSelection = true;
            // Selection is cleared when the board is past the analysed moves. A negative number or
            // one beyond the shown rows leaves it as it was.
            if (currTesu > count)
            {
                infoListView.SelectedItems.Clear();
            }
            else if (currTesu >= 0 && currTesu < infoListView.Items.Count)
            {
                tesu = currTesu;
                infoListView.Items[currTesu].Selected = true;
                infoListView.Items[currTesu].Focused = true;
                infoListView.EnsureVisible(currTesu);
            }
            changingSelection = false;
        }

        private void infoListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (changingSelection || infoListView.Items.Count == 0 || infoListView.SelectedIndices.Count == 0)
            {
                return;
            }
            int selected = infoListView.SelectedIndices[0];
            BoardMode mode = mainForm.BoardMode;
            // Changing position is refused in other modes, and in Edit mode while a piece is being
            // dragged. During game analysis only the row of the board's current move is accepted,
            // so the user cannot move the board away.
            if (!(mode == BoardMode.Normal || (mode == BoardMode.Edit && !mainForm.IsKomaMovingWithMouse()) ||
                mode == BoardMode.Replay || mode == BoardMode.Analyze || mode == BoardMode.AnalyzeGame ||
                mode == BoardMode.MakeGame) || (mode == BoardMode.AnalyzeGame && mainForm.GetTesu() != selected))
            {
                // 局面を変えられないので元の行に戻す
                SelectRow(tesu, infoListView.Items.Count - 1);
                return;
            }
            tesu = selected;
            // Moves the main board to the selected move number.
            mainForm.SetTesu(tesu);
        }

        // グラフ上のマウスホイールで選ぶ行を変える
        private void graphControl_MouseWheel(object sender, MouseEventArgs e)
        {
            if (infoListView.Items.Count < 2 || infoListView.SelectedIndices.Count == 0 ||
                !mainForm.IsChangeableMode() || mainForm.IsKomaMovingWithMouse())
            {
                return;
            }
            int selected = infoListView.SelectedIndices[0];
            int newIndex = -1;
            // Wheel up selects the previous row and wheel down the next one. Setting Selected
            // raises SelectedIndexChanged, which moves the board, because changingSelection is
            // false here.
            if (e.Delta > 0 && selected > 0)
            {
                newIndex = selected - 1;
            }
            else if (e.Delta < 0 && selected < infoListView.Items.Count - 1)
            {
                newIndex = selected + 1;
            }
            if (newIndex != -1)
            {
                infoListView.Items[newIndex].Selected = true;
                infoListView.EnsureVisible(newIndex);
            }
        }

        private void infoListView_MouseDown(object sender, MouseEventArgs e)
        {
            // The menu is detached on every press, so it only opens on a right click over a row in
            // a mode that allows it.
            infoListView.ContextMenuStrip = null;
            ListViewItem item = infoListView.GetItemAt(e.X, e.Y);
            if (e.Button == MouseButtons.Right && item != null &&
                (mainForm.IsChangeableMode() || mainForm.BoardMode == BoardMode.Analyze))
            {
                // 開始局面へ分岐を追加する行は設けない
                addPvToBranchToolStripMenuItem.Enabled = item.Index != 0 && item.Index == mainForm.GetTesu() &&
                    mainForm.IsPvValid(item.SubItems[pvColumn].Text, item.Index, false);
                // Adding the line to a branch is enabled only on a move row that equals the
                // board's current move and whose reading line the main form accepts; the copy
                // items stay available.
                infoListView.ContextMenuStrip = pvContextMenuStrip;
            }
        }

        private void copyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (infoListView.SelectedItems.Count == 0)
            {
                return;
            }
            // Copies the selected row in the format built by GetLine.
            Clipboard.SetText(GetLine(infoListView.SelectedItems[0]));
        }

        private void copyAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string text = "";
            foreach (ListViewItem item in infoListView.Items)
            {
                // Each row becomes one line, ending with a newline.
                text += GetLine(item) + Environment.NewLine;
            }
            Clipboard.SetText(text);
        }

        private void addPvToBranchToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Checked again at click time because the starting-position row has no line to add.
            if (infoListView.SelectedItems.Count == 0 || infoListView.SelectedIndices[0] == 0)
            {
                return;
            }
            mainForm.AddPvToBranch(infoListView.SelectedItems[0].SubItems[pvColumn].Text, false);
        }

        private string GetLine(ListViewItem item)
        {
            // Example: move "M", score "120", empty bound and line "P" give "[M] [120] P".
            return "[" + item.SubItems[moveColumn].Text + "] [" + item.SubItems[scoreColumn].Text +
                item.SubItems[boundColumn].Text + "] " + item.SubItems[pvColumn].Text;
        }

        private void AnalyzeGameResultForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // 閉じるボタンでは隠すだけにする
            if (e.CloseReason == CloseReason.UserClosing)
            {
                // A user close is cancelled and the window only hidden, so its data survives and
                // it can be shown again. Closes for other reasons go ahead.
                e.Cancel = true;
                Hide();
                mainForm.AnalyzeGameResultFormClosing();
            }
        }

        /// <summary>
        /// Panel1 of the split container is left empty here; the constructor puts the graph control
        /// into it.
        /// </summary>
        private void InitializeComponent()
        {
            this.engineLabel = new Label();
            this.timeLabel = new Label();
            this.graphSplitContainer = new SplitContainer();
            this.infoListView = new ListView();
            this.moveHeader = new ColumnHeader();
            this.symbolHeader = new ColumnHeader();
            this.scoreHeader = new ColumnHeader();
            this.boundHeader = new ColumnHeader();
            this.pvHeader = new ColumnHeader();
            this.pvContextMenuStrip = new ContextMenuStrip();
            this.copyToolStripMenuItem = new ToolStripMenuItem();
            this.copyAllToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripMenuItem1 = new ToolStripSeparator();
            this.addPvToBranchToolStripMenuItem = new ToolStripMenuItem();
            this.graphSplitContainer.Panel2.SuspendLayout();
            this.graphSplitContainer.SuspendLayout();
            this.pvContextMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // engineLabel
            // 
            this.engineLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.engineLabel.AutoEllipsis = true;
            this.engineLabel.Location = new Point(8, 6);
            this.engineLabel.Name = "engineLabel";
            this.engineLabel.Size = new Size(300, 20);
            // 
            // timeLabel
            // 
            this.timeLabel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.timeLabel.Location = new Point(316, 6);
            this.timeLabel.Name = "timeLabel";
            this.timeLabel.Size = new Size(160, 20);
            // 
            // graphSplitContainer
            // 
            this.graphSplitContainer.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.graphSplitContainer.Location = new Point(0, 28);
            this.graphSplitContainer.Name = "graphSplitContainer";
            this.graphSplitContainer.Orientation = Orientation.Horizontal;
            this.graphSplitContainer.Panel1MinSize = 61;
            this.graphSplitContainer.Panel2MinSize = 60;
            this.graphSplitContainer.Panel2.Controls.Add(this.infoListView);
            this.graphSplitContainer.Size = new Size(484, 334);
            this.graphSplitContainer.SplitterDistance = 121;
            // 
            // infoListView
            // 
            this.infoListView.Columns.AddRange(new ColumnHeader[] {
                this.moveHeader,
                this.symbolHeader,
                this.scoreHeader,
                this.boundHeader,
                this.pvHeader});
            this.infoListView.Dock = DockStyle.Fill;
            this.infoListView.FullRowSelect = true;
            this.infoListView.HideSelection = false;
            this.infoListView.MultiSelect = false;
            this.infoListView.Name = "infoListView";
            this.infoListView.UseCompatibleStateImageBehavior = false;
            this.infoListView.View = View.Details;
            this.infoListView.SelectedIndexChanged += new EventHandler(this.infoListView_SelectedIndexChanged);
            this.infoListView.MouseDown += new MouseEventHandler(this.infoListView_MouseDown);
            // 
            // 列
            // 
            this.moveHeader.Text = "指し手";
            this.moveHeader.Width = 110;
            this.symbolHeader.Text = "";
            this.symbolHeader.Width = 30;
            this.scoreHeader.Text = "評価値";
            this.scoreHeader.TextAlign = HorizontalAlignment.Right;
            this.scoreHeader.Width = 60;
            this.boundHeader.Text = "";
            this.boundHeader.Width = 30;
            this.pvHeader.Text = "読み筋";
            this.pvHeader.Width = 400;
            // 
            // pvContextMenuStrip
            // 
            this.pvContextMenuStrip.Items.AddRange(new ToolStripItem[] {
                this.copyToolStripMenuItem,
                this.copyAllToolStripMenuItem,
                this.toolStripMenuItem1,
                this.addPvToBranchToolStripMenuItem});
            this.pvContextMenuStrip.Name = "pvContextMenuStrip";
            this.copyToolStripMenuItem.Name = "copyToolStripMenuItem";
            this.copyToolStripMenuItem.Text = "コピー";
            this.copyToolStripMenuItem.Click += new EventHandler(this.copyToolStripMenuItem_Click);
            this.copyAllToolStripMenuItem.Name = "copyAllToolStripMenuItem";
            this.copyAllToolStripMenuItem.Text = "すべてコピー";
            this.copyAllToolStripMenuItem.Click += new EventHandler(this.copyAllToolStripMenuItem_Click);
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.addPvToBranchToolStripMenuItem.Name = "addPvToBranchToolStripMenuItem";
            this.addPvToBranchToolStripMenuItem.Text = "読み筋を分岐に追加";
            this.addPvToBranchToolStripMenuItem.Click += new EventHandler(this.addPvToBranchToolStripMenuItem_Click);
            // 
            // AnalyzeGameResultForm
            // 
            this.ClientSize = new Size(484, 362);
            this.Controls.Add(this.engineLabel);
            this.Controls.Add(this.timeLabel);
            this.Controls.Add(this.graphSplitContainer);
            this.MinimumSize = new Size(360, 280);
            this.Name = "AnalyzeGameResultForm";
            this.ShowInTaskbar = false;
            this.Text = "棋譜解析の結果";
            this.FormClosing += new FormClosingEventHandler(this.AnalyzeGameResultForm_FormClosing);
            this.graphSplitContainer.Panel2.ResumeLayout(false);
            this.graphSplitContainer.ResumeLayout(false);
            this.pvContextMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
