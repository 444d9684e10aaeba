/*
 * Shows a tournament's progress: a list of rounds, the pairs of the selected round with their
 * win-draw-loss counts, the games of the selected pair, and a standings table, plus an extra
 * one-row list for a gauntlet engine. SetTournament installs the round structure. AddGameResult
 * and UpdateSeriesInfo then feed the pair whose mode is Playing, and UpdateSeriesInfo rebuilds
 * standings counting only pairs up to that one. Selecting a round fills the pair list, selecting a
 * pair fills the game list, and the open button loads a game into the main form. A user close only
 * hides the form.
 */
using Shogidokoro.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Shogidokoro
{
    /// <summary>
    /// 連続対局 (リーグ戦、ガントレット) の結果: 回戦、組み合わせ、対局結果、順位表
    /// </summary>
    public partial class TournamentResultForm : Form
    {
        private MainForm mainForm;

        /// <summary>
        /// These are the engines that get a standings row; SetTournament replaces the list.
        /// </summary>
        private List<Engine> participantEngineList = new List<Engine>();
        /// <summary>
        /// Rounds are held in order, each with its pairs. Indices match roundListBox items and, for
        /// the selected round, pairListView rows.
        /// </summary>
        private List<List<TournamentPair>> roundList = new List<List<TournamentPair>>();

        /// <summary>
        /// This is null unless the tournament is a gauntlet; it controls whether gauntletListView
        /// is shown.
        /// </summary>
        private Engine gauntletEngine;
        private TournamentResult gauntletResult;
        /// <summary>
        /// The list is rebuilt from zero on every UpdateStandingView, so repeated calls never
        /// double-count.
        /// </summary>
        private List<TournamentResult> resultList = new List<TournamentResult>();

        private SplitContainer roundSplitContainer;
        private SplitContainer pairResultSplitContainer;
        private ListBox roundListBox;
        private ListView pairListView;
        private ColumnHeader engine1Header;
        private ColumnHeader scoreHeader;
        private ColumnHeader engine2Header;
        private ListView resultListView;
        private ColumnHeader dateHeader;
        private ColumnHeader resultHeader;
        private ColumnHeader movesHeader;
        private Panel buttonPanel;
        private Button openButton;
        private ListView standingListView;
        private ListView gauntletListView;

        public TournamentResultForm(MainForm form)
        {
            InitializeComponent();
            mainForm = form;

            this.StartPosition = FormStartPosition.Manual;
            this.DesktopLocation = mainForm.viewPref.TournamentWindowLocation;
            this.Size = mainForm.viewPref.TournamentWindowSize;
            // 回戦の欄は指定の行数を表示する
            int rounds = Math.Max(mainForm.viewPref.TournamentWindowRounds, 1);
            // The height is the requested rows plus the list box border (outer height minus client
            // height); for example 3 rounds of 13-pixel items with a 4-pixel border give 43.
            int distance = roundListBox.ItemHeight * rounds + (roundListBox.Height - roundListBox.ClientSize.Height);
            // The new distance is applied only if the lower panel keeps at least its minimum
            // height; otherwise the designer's distance stays.
            if (distance < roundSplitContainer.Height - roundSplitContainer.Panel2MinSize)
            {
                roundSplitContainer.SplitterDistance = distance;
            }
        }

        /// <summary>
        /// 回戦の欄に表示している行数
        /// </summary>
        public int GetVisibleRounds()
        {
            // Integer division drops a partly visible row, and the result is at least 1.
            return Math.Max(roundListBox.ClientSize.Height / roundListBox.ItemHeight, 1);
        }

        public void SetTournament(List<Engine> pList, List<List<TournamentPair>> rList, Engine gEngine)
        {
            participantEngineList = pList;
            roundList = rList;
            gauntletEngine = gEngine;
            // A null gEngine means no gauntlet and hides the extra row.
            gauntletListView.Visible = (gauntletEngine != null);

            roundListBox.Items.Clear();
            for (int i = 0; i < roundList.Count; i++)
            {
                roundListBox.Items.Add(string.Format(Resources.Round, i + 1));
            }

            // At start the standings count only the first pair of round 0, and the view selects
            // it.
            UpdateStandingView(0, 0);
            UpdatePairListView(0, 0);
        }

        /// <summary>
        /// The search runs in round order and returns the first match, or null if no pair has the
        /// mode.
        /// </summary>
        public TournamentPair FindTournamentPair(TournamentPairMode mode)
        {
            foreach (List<TournamentPair> pairList in roundList)
            {
                foreach (TournamentPair pair in pairList)
                {
                    if (pair.Mode == mode)
                    {
                        return pair;
                    }
                }
            }
            return null;
        }

        public void AddGameResult(GameResult gameResult)
        {
            // A pair in the Playing mode must exist when this is called.
            FindTournamentPair(TournamentPairMode.Playing).AddGameResult(gameResult);
        }

        public void UpdateSeriesInfo(SeriesInfo seriesInfo)
        {
            TournamentPair pair = FindTournamentPair(TournamentPairMode.Playing);
            pair.SetSeriesInfo(seriesInfo);

            // Standings are recomputed up to this pair, so later pairs in the schedule do not
            // count yet; the view then jumps to the pair.
            UpdateStandingView(pair.Round, pair.Index);
            UpdatePairListView(pair.Round, pair.Index);
        }

        public void UpdatePairListView()
        {
            TournamentPair pair = FindTournamentPair(TournamentPairMode.Playing);
            UpdatePairListView(pair.Round, pair.Index);
        }

        public void UpdatePairListView(int round, int index)
        {
            // A round index beyond the list is ignored.
            if (round >= roundListBox.Items.Count)
            {
                return;
            }
            // Setting SelectedIndex to its current value raises no event, so the handler is called
            // directly to rebuild the pair rows with fresh counts.
            if (roundListBox.SelectedIndex == round)
            {
                roundListBox_SelectedIndexChanged(null, null);
            }
            else
            {
                roundListBox.SelectedIndex = round;
            }
            // The handler has just rebuilt pairListView, so index is checked against the new rows
            // before selecting and scrolling.
            if (index < pairListView.Items.Count)
            {
                pairListView.Items[index].Selected = true;
                pairListView.EnsureVisible(index);
            }
        }

        public void EnableOpenButton(bool enable)
        {
            // Even when the caller enables it, the button also needs exactly one selected game.
            openButton.Enabled = enable && resultListView.SelectedItems.Count == 1;
        }

        // 指定した組み合わせまでの結果で順位表を作る
        private void UpdateStandingView(int round, int index)
        {
            resultList.Clear();

            gauntletResult = null;
            if (gauntletEngine != null)
            {
                gauntletResult = new TournamentResult(gauntletEngine);
            }

            foreach (Engine engine in participantEngineList)
            {
                resultList.Add(new TournamentResult(engine));
            }

            // Rounds before round count in full; in round itself only pairs 0 through index count.
            // For example, round 1 and index 2 count all of round 0 and the first three pairs of
            // round 1. An empty round gives -1, so its inner loop does nothing.
            for (int round1 = 0; round1 <= round && round1 < roundList.Count; round1++)
            {
                List<TournamentPair> pairList = roundList[round1];
                int index1 = (round1 < round) ? pairList.Count - 1 : Math.Min(index, pairList.Count - 1);
                for (int index2 = 0; index2 <= index1; index2++)
                {
                    TournamentPair pair = pairList[index2];
                    AddResultToEngine(pair.Engine1, pair.SeriesInfo, true);
                    AddResultToEngine(pair.Engine2, pair.SeriesInfo, false);

                    if (gauntletEngine != null)
                    {
                        // The gauntlet engine counts as sente when it matches Engine1 by path and
                        // suffix; otherwise the gote counts are used.
                        bool isSente = gauntletEngine.Path.Equals(pair.Engine1.Path) &&
                                       gauntletEngine.Suffix.Equals(pair.Engine1.Suffix);
                        AddResultToEngine(gauntletResult, pair.SeriesInfo, isSente);
                    }
                }
            }
            // Sorting uses TournamentResult.CompareTo, so the list is in standings order.
            resultList.Sort();

            standingListView.BeginUpdate();
            standingListView.Items.Clear();
            TournamentResult prevResult = null;
            int rank = 1;
            for (int i = 0; i < resultList.Count; i++)
            {
                TournamentResult result = resultList[i];
                // Rows with equal points and games share a rank, and the next rank skips ahead;
                // for example points 6, 6, 4 with equal games give ranks 1, 1, 3.
                if (prevResult == null || result.Points != prevResult.Points || result.Games != prevResult.Games)
                {
                    rank = i + 1;
                }
                // Engines with no games get a blank rank.
                standingListView.Items.Add(MakeStandingItem((result.Games != 0) ? rank.ToString() : "", result));
                prevResult = result;
            }
            standingListView.EndUpdate();

            gauntletListView.Items.Clear();
            if (gauntletResult != null)
            {
                gauntletListView.Items.Add(MakeStandingItem("", gauntletResult));
            }
        }

        /// <summary>
        /// The standings row is matched by path and suffix; an engine with no row is skipped.
        /// </summary>
        private void AddResultToEngine(Engine engine, SeriesInfo seriesInfo, bool isSente)
        {
            foreach (TournamentResult result in resultList)
            {
                if (result.Engine.Path.Equals(engine.Path) &&
                    result.Engine.Suffix.Equals(engine.Suffix))
                {
                    AddResultToEngine(result, seriesInfo, isSente);
                    return;
                }
            }
        }

        private void AddResultToEngine(TournamentResult result, SeriesInfo seriesInfo, bool isSente)
        {
            if (isSente)
            {
                // A win is worth 2 and a draw 1, so Points counts half-points; for example 2 sente
                // wins and 1 draw add 5. Games counts every game in the series whichever side won.
                result.Points += seriesInfo.SenteWinCount * 2 + seriesInfo.DrawCount;
            }
            else
            {
                result.Points += seriesInfo.GoteWinCount * 2 + seriesInfo.DrawCount;
            }
            result.Games += seriesInfo.SenteWinCount + seriesInfo.DrawCount + seriesInfo.GoteWinCount;
        }

        // 順位、エンジン、勝ち点 (引き分けは0.5)、対局数、勝率(パーセント)
        private ListViewItem MakeStandingItem(string number, TournamentResult result)
        {
            ListViewItem item = new ListViewItem(number);
            item.SubItems.Add(result.Engine.NameWithSuffix);
            // Points are half-point units, so 5 shows as 2.5.
            string point = (result.Points / 2).ToString();
            if (result.Points % 2 == 1)
            {
                point += ".5";
            }
            item.SubItems.Add(point);
            item.SubItems.Add(result.Games.ToString());
            string percent = "";
            if (result.Games > 0)
            {
                // The win rate is points over the maximum of 2 per game, truncated; for example 5
                // points in 3 games gives 5/6 = 0.833, shown as 83.
                percent = ((int)(((double)result.Points / (double)(result.Games * 2)) * 100)).ToString();
            }
            item.SubItems.Add(percent);
            return item;
        }

        private TournamentPair GetCurrentPair()
        {
            int round = roundListBox.SelectedIndex;
            // A pair is returned only for a valid selected round with exactly one selected row
            // that exists in that round; otherwise the result is null.
            if (round >= 0 && round < roundList.Count && pairListView.SelectedIndices.Count == 1 &&
                pairListView.SelectedIndices[0] < roundList[round].Count)
            {
                return roundList[round][pairListView.SelectedIndices[0]];
            }
            return null;
        }

        private void roundListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            int round = roundListBox.SelectedIndex;
            if (round == -1)
            {
                return;
            }

            pairListView.BeginUpdate();
            pairListView.Items.Clear();
            foreach (TournamentPair pair in roundList[round])
            {
                SeriesInfo info = pair.SeriesInfo;
                ListViewItem item = new ListViewItem(pair.Engine1.NameWithSuffix);
                // The score shows sente wins, draws and gote wins, matching the pair's engine
                // order.
                item.SubItems.Add($"{info.SenteWinCount}-{info.DrawCount}-{info.GoteWinCount}");
                item.SubItems.Add(pair.Engine2.NameWithSuffix);
                pairListView.Items.Add(item);
            }
            pairListView.EndUpdate();
            // The rebuilt pair list has no selection, so the game list and open button are reset.
            resultListView.Items.Clear();
            openButton.Enabled = false;
        }

        private void pairListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            openButton.Enabled = false;
            resultListView.BeginUpdate();
            resultListView.Items.Clear();
            TournamentPair pair = GetCurrentPair();
            if (pair != null)
            {
                foreach (GameResult info in pair.GameResultList)
                {
                    string resultString = "";
                    // Wins are described with the winning side's name; Draw and Interrupt use
                    // fixed texts, and any other status leaves the cell blank.
                    if (info.Status == EndStatus.WinSente)
                    {
                        resultString = KomaochiUtil.GetGameResultWinString(false, info.Status, info.Sente);
                    }
                    else if (info.Status == EndStatus.WinGote)
                    {
                        resultString = KomaochiUtil.GetGameResultWinString(false, info.Status, info.Gote);
                    }
                    else if (info.Status == EndStatus.Draw)
                    {
                        resultString = Resources.EndStatusDraw;
                    }
                    else if (info.Status == EndStatus.Interrupt)
                    {
                        resultString = Resources.EndStatusInterrupt;
                    }
                    ListViewItem item = new ListViewItem(info.Date.ToString("yyyy/MM/dd HH:mm:ss"));
                    item.SubItems.Add(resultString);
                    item.SubItems.Add(info.Tesu.ToString());
                    resultListView.Items.Add(item);
                }
            }
            resultListView.EndUpdate();
        }

        private void resultListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Opening a game also requires the main form to be in a changeable mode.
            openButton.Enabled = resultListView.SelectedItems.Count == 1 && mainForm.IsChangeableMode();
        }

        private void resultListView_DoubleClick(object sender, EventArgs e)
        {
            if (openButton.Enabled)
            {
                openButton_Click(null, null);
            }
        }

        private void openButton_Click(object sender, EventArgs e)
        {
            // The click is ignored while a piece is being moved with the mouse on the main form.
            if (mainForm.IsKomaMovingWithMouse())
            {
                return;
            }
            TournamentPair pair = GetCurrentPair();
            if (pair == null || resultListView.SelectedIndices.Count != 1)
            {
                return;
            }
            // Rows were added in GameResultList order, so the selected row index is the list
            // index.
            GameResult result = pair.GameResultList[resultListView.SelectedIndices[0]];
            mainForm.OpenKifuAndScore(result.KifuStr, result.ScoreListStr);
            mainForm.Activate();
        }

        private void TournamentResultForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // 閉じるボタンでは隠すだけにする
            if (e.CloseReason == CloseReason.UserClosing)
            {
                // Cancelling keeps the form and its data for later display; closes for other
                // reasons, such as application exit, proceed.
                e.Cancel = true;
                Hide();
                mainForm.TournamentResultFormClosing();
            }
        }

        private ListView MakeStandingListView(string name, bool headerVisible)
        {
            // Both standings lists use these same columns, so the gauntlet row lines up under the
            // table; the gauntlet list hides its header.
            ListView listView = new ListView();
            listView.Columns.Add("順位", 40);
            listView.Columns.Add("エンジン", 220);
            listView.Columns.Add("勝点", 50, HorizontalAlignment.Right);
            listView.Columns.Add("局数", 50, HorizontalAlignment.Right);
            listView.Columns.Add("勝率(%)", 60, HorizontalAlignment.Right);
            listView.FullRowSelect = true;
            listView.HeaderStyle = headerVisible ? ColumnHeaderStyle.Nonclickable : ColumnHeaderStyle.None;
            listView.MultiSelect = false;
            listView.Name = name;
            listView.UseCompatibleStateImageBehavior = false;
            listView.View = View.Details;
            return listView;
        }

        /// <summary>
        /// Panel2 controls dock in reverse order of addition: resultListView goes on top,
        /// buttonPanel under it, gauntletListView at the bottom, and standingListView fills the
        /// rest, so changing the Add order changes the layout.
        /// </summary>
        private void InitializeComponent()
        {
            this.roundSplitContainer = new SplitContainer();
            this.pairResultSplitContainer = new SplitContainer();
            this.roundListBox = new ListBox();
            this.pairListView = new ListView();
            this.engine1Header = new ColumnHeader();
            this.scoreHeader = new ColumnHeader();
            this.engine2Header = new ColumnHeader();
            this.resultListView = new ListView();
            this.dateHeader = new ColumnHeader();
            this.resultHeader = new ColumnHeader();
            this.movesHeader = new ColumnHeader();
            this.buttonPanel = new Panel();
            this.openButton = new Button();
            this.standingListView = MakeStandingListView("standingListView", true);
            this.gauntletListView = MakeStandingListView("gauntletListView", false);
            this.roundSplitContainer.Panel1.SuspendLayout();
            this.roundSplitContainer.Panel2.SuspendLayout();
            this.roundSplitContainer.SuspendLayout();
            this.pairResultSplitContainer.Panel1.SuspendLayout();
            this.pairResultSplitContainer.Panel2.SuspendLayout();
            this.pairResultSplitContainer.SuspendLayout();
            this.buttonPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // roundSplitContainer (上: 回戦、下: 組み合わせと結果)
            // 
            this.roundSplitContainer.Dock = DockStyle.Fill;
            this.roundSplitContainer.FixedPanel = FixedPanel.Panel1;
            this.roundSplitContainer.Name = "roundSplitContainer";
            this.roundSplitContainer.Orientation = Orientation.Horizontal;
            this.roundSplitContainer.Panel1MinSize = 10;
            this.roundSplitContainer.Panel1.Controls.Add(this.roundListBox);
            this.roundSplitContainer.Panel2.Controls.Add(this.pairResultSplitContainer);
            this.roundSplitContainer.Size = new Size(464, 361);
            this.roundSplitContainer.SplitterDistance = 40;
            // 
            // roundListBox
            // 
            this.roundListBox.ColumnWidth = 80;
            this.roundListBox.Dock = DockStyle.Fill;
            this.roundListBox.IntegralHeight = false;
            this.roundListBox.MultiColumn = true;
            this.roundListBox.Name = "roundListBox";
            this.roundListBox.SelectedIndexChanged += new EventHandler(this.roundListBox_SelectedIndexChanged);
            // 
            // pairResultSplitContainer (上: 組み合わせ、下: 対局結果と順位表)
            // 
            this.pairResultSplitContainer.Dock = DockStyle.Fill;
            this.pairResultSplitContainer.FixedPanel = FixedPanel.Panel1;
            this.pairResultSplitContainer.Name = "pairResultSplitContainer";
            this.pairResultSplitContainer.Orientation = Orientation.Horizontal;
            this.pairResultSplitContainer.Panel1.Controls.Add(this.pairListView);
            this.pairResultSplitContainer.Panel2.Controls.Add(this.standingListView);
            this.pairResultSplitContainer.Panel2.Controls.Add(this.gauntletListView);
            this.pairResultSplitContainer.Panel2.Controls.Add(this.buttonPanel);
            this.pairResultSplitContainer.Panel2.Controls.Add(this.resultListView);
            this.pairResultSplitContainer.Size = new Size(464, 317);
            this.pairResultSplitContainer.SplitterDistance = 90;
            // 
            // pairListView
            // 
            this.pairListView.Columns.AddRange(new ColumnHeader[] {
                this.engine1Header,
                this.scoreHeader,
                this.engine2Header});
            this.pairListView.Dock = DockStyle.Fill;
            this.pairListView.FullRowSelect = true;
            this.pairListView.HideSelection = false;
            this.pairListView.MultiSelect = false;
            this.pairListView.Name = "pairListView";
            this.pairListView.UseCompatibleStateImageBehavior = false;
            this.pairListView.View = View.Details;
            this.pairListView.SelectedIndexChanged += new EventHandler(this.pairListView_SelectedIndexChanged);
            this.engine1Header.Text = Resources.Sente;
            this.engine1Header.Width = 180;
            this.scoreHeader.Text = "勝-分-敗";
            this.scoreHeader.TextAlign = HorizontalAlignment.Center;
            this.scoreHeader.Width = 70;
            this.engine2Header.Text = Resources.Gote;
            this.engine2Header.Width = 180;
            // 
            // resultListView
            // 
            this.resultListView.Columns.AddRange(new ColumnHeader[] {
                this.dateHeader,
                this.resultHeader,
                this.movesHeader});
            this.resultListView.Dock = DockStyle.Top;
            this.resultListView.FullRowSelect = true;
            this.resultListView.HideSelection = false;
            this.resultListView.MultiSelect = false;
            this.resultListView.Name = "resultListView";
            this.resultListView.Size = new Size(464, 90);
            this.resultListView.UseCompatibleStateImageBehavior = false;
            this.resultListView.View = View.Details;
            this.resultListView.SelectedIndexChanged += new EventHandler(this.resultListView_SelectedIndexChanged);
            this.resultListView.DoubleClick += new EventHandler(this.resultListView_DoubleClick);
            this.dateHeader.Text = Resources.ResultColumnHeaderDate;
            this.dateHeader.Width = 140;
            this.resultHeader.Text = "勝敗";
            this.resultHeader.Width = 230;
            this.movesHeader.Text = Resources.ResultColumnHeaderTesu;
            this.movesHeader.TextAlign = HorizontalAlignment.Right;
            this.movesHeader.Width = 60;
            // 
            // buttonPanel
            // 
            this.buttonPanel.Controls.Add(this.openButton);
            this.buttonPanel.Dock = DockStyle.Top;
            this.buttonPanel.Name = "buttonPanel";
            this.buttonPanel.Size = new Size(464, 30);
            // 
            // openButton
            // 
            this.openButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.openButton.Enabled = false;
            this.openButton.Location = new Point(360, 3);
            this.openButton.Name = "openButton";
            this.openButton.Size = new Size(100, 23);
            this.openButton.Text = "棋譜を開く";
            this.openButton.UseVisualStyleBackColor = true;
            this.openButton.Click += new EventHandler(this.openButton_Click);
            // 
            // gauntletListView (ガントレットのエンジンの成績)
            // 
            this.gauntletListView.Dock = DockStyle.Bottom;
            this.gauntletListView.Size = new Size(464, 24);
            this.gauntletListView.Visible = false;
            // 
            // standingListView
            // 
            this.standingListView.Dock = DockStyle.Fill;
            // 
            // TournamentResultForm
            // 
            this.ClientSize = new Size(464, 361);
            this.Controls.Add(this.roundSplitContainer);
            this.MinimumSize = new Size(360, 300);
            this.Name = "TournamentResultForm";
            this.ShowInTaskbar = false;
            this.Text = "連続対局の結果";
            this.FormClosing += new FormClosingEventHandler(this.TournamentResultForm_FormClosing);
            this.roundSplitContainer.Panel1.ResumeLayout(false);
            this.roundSplitContainer.Panel2.ResumeLayout(false);
            this.roundSplitContainer.ResumeLayout(false);
            this.pairResultSplitContainer.Panel1.ResumeLayout(false);
            this.pairResultSplitContainer.Panel2.ResumeLayout(false);
            this.pairResultSplitContainer.ResumeLayout(false);
            this.buttonPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
