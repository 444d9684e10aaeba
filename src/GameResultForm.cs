/*
 * Shows a dialog listing finished games, only the newest ones up to a configured limit, sortable
 * by date or by move count, where the user can open one game or delete entries. SetupForm keeps
 * the caller's list object, adds one grid row per shown result and stores the GameResult in that
 * row's Tag. Deleting removes entries from both the grid and that list. Choosing a game copies its
 * record and score strings into fields and sets DialogResult to OK, and the caller then reads them
 * through GetKifuAndScore. Header clicks write the sort column and direction back into the
 * ViewPref passed in.
 */
using Shogidokoro.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Shogidokoro
{
    /// <summary>
    /// 対局結果一覧 (日時か手数で並べ替え、選んだ棋譜を開く)
    /// </summary>
    public partial class GameResultForm : Form
    {
        /// <summary>
        /// Grid column indexes used for sorting and header clicks; they must match the order in
        /// which InitializeComponent adds the columns, date first and move count fifth.
        /// </summary>
        private const int dateColumn = 0;
        private const int movesColumn = 4;

        private ViewPref viewPref;
        private List<GameResult> gameResultList = new List<GameResult>();
        /// <summary>
        /// Record and score strings of the chosen game, set by SelectKifu; both stay empty if no
        /// game was chosen.
        /// </summary>
        private string kifuStr = "";
        private string scoreListStr = "";

        private DataGridView gameResultDataGridView;
        private DataGridViewTextBoxColumn dateColumnHeader;
        private DataGridViewTextBoxColumn senteColumnHeader;
        private DataGridViewTextBoxColumn goteColumnHeader;
        private DataGridViewTextBoxColumn resultColumnHeader;
        private DataGridViewTextBoxColumn movesColumnHeader;
        private DataGridViewTextBoxColumn commentColumnHeader;
        private Label gameCountLabel;
        private Button openButton;
        private Button clearButton;
        private Button clearAllButton;
        private Button closeButton;

        public GameResultForm(ViewPref pref)
        {
            InitializeComponent();
            viewPref = pref;

            // A manual start position lets the saved location take effect instead of the default
            // placement.
            this.StartPosition = FormStartPosition.Manual;
            this.DesktopLocation = viewPref.GameResultWindowLocation;
            this.Size = viewPref.GameResultWindowSize;
        }

        /// <summary>
        /// 対局結果のリストを表示する (新しいものから上限件数まで)
        /// </summary>
        public void SetupForm(List<GameResult> list)
        {
            // The reference is kept, not copied, so the delete buttons also remove entries from
            // the caller's list.
            gameResultList = list;
            ClearList();

            // Only the last GameResultLimitCount entries are shown; e.g. 120 results with a limit
            // of 100 give start 20 and rows for indices 20 to 119, and a limit at or above the
            // count shows all.
            int start = Math.Max(0, gameResultList.Count - viewPref.GameResultLimitCount);
            for (int i = start; i < gameResultList.Count; i++)
            {
                GameResult result = gameResultList[i];
                int index = gameResultDataGridView.Rows.Add(
                    result.Date.ToString("yyyy/MM/dd HH:mm:ss"),
                    result.Sente,
                    result.Gote,
                    GetResultString(result),
                    result.Tesu,
                    GetCommentString(result));
                // The Tag links the row back to its GameResult for opening and deleting, whatever
                // order sorting later puts the rows in.
                gameResultDataGridView.Rows[index].Tag = result;
            }
            SortList();
            // Leaves no row selected, so UpdateControls starts with the open and delete buttons
            // disabled.
            gameResultDataGridView.ClearSelection();
            UpdateControls();
        }

        /// <summary>
        /// 表示しているリストを消す
        /// </summary>
        public void ClearList()
        {
            // Only the grid rows go; gameResultList is untouched.
            gameResultDataGridView.Rows.Clear();
            UpdateControls();
        }

        /// <summary>
        /// 選ばれた対局の棋譜と評価値のリスト
        /// </summary>
        public void GetKifuAndScore(out string kifu, out string scoreList)
        {
            kifu = kifuStr;
            scoreList = scoreListStr;
        }

        private string GetResultString(GameResult result)
        {
            if (result.Status == EndStatus.WinSente)
            {
                // The winner's name goes into the text, with KomaochiUtil choosing the wording for
                // handicap games.
                return KomaochiUtil.GetGameResultWinString(result.IsKomaochi, result.Status, result.Sente);
            }
            if (result.Status == EndStatus.WinGote)
            {
                return KomaochiUtil.GetGameResultWinString(result.IsKomaochi, result.Status, result.Gote);
            }
            if (result.Status == EndStatus.Draw)
            {
                return Resources.EndStatusDraw;
            }
            if (result.Status == EndStatus.Interrupt)
            {
                return Resources.EndStatusInterrupt;
            }
            return "";
        }

        private string GetCommentString(GameResult result)
        {
            switch (result.Reason)
            {
                case EndReason.Sennichite:
                    return Resources.EndReasonSennichite;
                case EndReason.OuteSennichite:
                    return Resources.EndReasonOuteSennichite;
                case EndReason.Timeup:
                    return Resources.EndReasonTimeup;
                case EndReason.IllegalMove:
                    return Resources.EndReasonIllegalMove;
                case EndReason.Jishogi:
                    // A Jishogi ending shows the adjudicated-draw text when the game was scored a
                    // draw and the Jishogi text otherwise.
                    return (result.Status == EndStatus.Draw) ? Resources.EndReasonAdjudicatedDraw : Resources.EndReasonJishogi;
                case EndReason.IllegalAction:
                    return Resources.EndReasonIllegalAction;
                default:
                    return "";
            }
        }

        // 環境の並べ替え方で並べ、見出しに印をつける
        private void SortList()
        {
            // Any saved column other than the move count falls back to the date column.
            int column = (viewPref.SortColumn == movesColumn) ? movesColumn : dateColumn;
            gameResultDataGridView.Sort(new ResultDataComparer(viewPref.IsGameResultAscend, column));

            string mark = viewPref.IsGameResultAscend ? Resources.SortMarkAscend : Resources.SortMarkDescend;
            // Rewriting both headers also removes the mark from the previously sorted column.
            dateColumnHeader.HeaderText = Resources.ResultColumnHeaderDate + ((column == dateColumn) ? mark : "");
            movesColumnHeader.HeaderText = Resources.ResultColumnHeaderTesu + ((column == movesColumn) ? mark : "");
        }

        private void UpdateControls()
        {
            gameCountLabel.Text = gameResultDataGridView.Rows.Count.ToString() + Resources.Games;
            clearAllButton.Enabled = gameResultDataGridView.Rows.Count > 0;
            // Opening needs exactly one selected row, while deleting needs at least one.
            openButton.Enabled = gameResultDataGridView.SelectedRows.Count == 1;
            clearButton.Enabled = gameResultDataGridView.SelectedRows.Count > 0;
        }

        private void SelectKifu()
        {
            if (gameResultDataGridView.SelectedRows.Count != 1)
            {
                return;
            }

            GameResult result = (GameResult)gameResultDataGridView.SelectedRows[0].Tag;
            kifuStr = result.KifuStr;
            scoreListStr = result.ScoreListStr;

            // Setting DialogResult on a form shown as a dialog closes it with OK.
            DialogResult = DialogResult.OK;
        }

        private void gameResultDataGridView_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.ColumnIndex != dateColumn && e.ColumnIndex != movesColumn)
            {
                return;
            }
            // Clicking the current sort column flips the direction; clicking the other one
            // switches column and keeps the direction.
            if (viewPref.SortColumn == e.ColumnIndex)
            {
                viewPref.IsGameResultAscend = !viewPref.IsGameResultAscend;
            }
            else
            {
                viewPref.SortColumn = e.ColumnIndex;
            }
            SortList();
        }

        private void gameResultDataGridView_SelectionChanged(object sender, EventArgs e)
        {
            UpdateControls();
        }

        private void gameResultDataGridView_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            // A header double-click has RowIndex -1 and does not open a game.
            if (e.RowIndex >= 0)
            {
                SelectKifu();
            }
        }

        private void openButton_Click(object sender, EventArgs e)
        {
            SelectKifu();
        }

        private void clearButton_Click(object sender, EventArgs e)
        {
            // Selected rows are copied first because removing rows while iterating SelectedRows
            // would change that collection.
            List<DataGridViewRow> rows = new List<DataGridViewRow>();
            foreach (DataGridViewRow row in gameResultDataGridView.SelectedRows)
            {
                rows.Add(row);
            }
            foreach (DataGridViewRow row in rows)
            {
                gameResultList.Remove((GameResult)row.Tag);
                gameResultDataGridView.Rows.Remove(row);
            }
            gameResultDataGridView.ClearSelection();
            UpdateControls();
        }

        private void clearAllButton_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show(Resources.WantToClearAllGames, Resources.Confirm,
                MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                // Both the grid and the caller's list are emptied, and only after the user
                // confirms.
                ClearList();
                gameResultList.Clear();
                UpdateControls();
            }
        }

        /// <summary>
        /// The date and move-count columns use programmatic sorting, so header clicks sort only
        /// through the handler and SortList. The close button is also the form's CancelButton, so
        /// Escape closes the dialog with Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            this.gameResultDataGridView = new DataGridView();
            this.dateColumnHeader = new DataGridViewTextBoxColumn();
            this.senteColumnHeader = new DataGridViewTextBoxColumn();
            this.goteColumnHeader = new DataGridViewTextBoxColumn();
            this.resultColumnHeader = new DataGridViewTextBoxColumn();
            this.movesColumnHeader = new DataGridViewTextBoxColumn();
            this.commentColumnHeader = new DataGridViewTextBoxColumn();
            this.gameCountLabel = new Label();
            this.openButton = new Button();
            this.clearButton = new Button();
            this.clearAllButton = new Button();
            this.closeButton = new Button();
            ((System.ComponentModel.ISupportInitialize)(this.gameResultDataGridView)).BeginInit();
            this.SuspendLayout();
            // 
            // gameResultDataGridView
            // 
            this.gameResultDataGridView.AllowUserToAddRows = false;
            this.gameResultDataGridView.AllowUserToDeleteRows = false;
            this.gameResultDataGridView.AllowUserToResizeRows = false;
            this.gameResultDataGridView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.gameResultDataGridView.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            this.gameResultDataGridView.BackgroundColor = SystemColors.Window;
            this.gameResultDataGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.gameResultDataGridView.Columns.AddRange(new DataGridViewColumn[] {
                this.dateColumnHeader,
                this.senteColumnHeader,
                this.goteColumnHeader,
                this.resultColumnHeader,
                this.movesColumnHeader,
                this.commentColumnHeader});
            this.gameResultDataGridView.Location = new Point(8, 8);
            this.gameResultDataGridView.Name = "gameResultDataGridView";
            this.gameResultDataGridView.ReadOnly = true;
            this.gameResultDataGridView.RowHeadersVisible = false;
            this.gameResultDataGridView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.gameResultDataGridView.Size = new Size(888, 216);
            this.gameResultDataGridView.ColumnHeaderMouseClick += new DataGridViewCellMouseEventHandler(this.gameResultDataGridView_ColumnHeaderMouseClick);
            this.gameResultDataGridView.SelectionChanged += new EventHandler(this.gameResultDataGridView_SelectionChanged);
            this.gameResultDataGridView.CellDoubleClick += new DataGridViewCellEventHandler(this.gameResultDataGridView_CellDoubleClick);
            // 
            // 列
            // 
            this.dateColumnHeader.HeaderText = Resources.ResultColumnHeaderDate;
            this.dateColumnHeader.Name = "dateColumnHeader";
            this.dateColumnHeader.SortMode = DataGridViewColumnSortMode.Programmatic;
            this.dateColumnHeader.FillWeight = 130;
            this.senteColumnHeader.HeaderText = Resources.Sente;
            this.senteColumnHeader.Name = "senteColumnHeader";
            this.senteColumnHeader.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.senteColumnHeader.FillWeight = 150;
            this.goteColumnHeader.HeaderText = Resources.Gote;
            this.goteColumnHeader.Name = "goteColumnHeader";
            this.goteColumnHeader.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.goteColumnHeader.FillWeight = 150;
            this.resultColumnHeader.HeaderText = "勝敗";
            this.resultColumnHeader.Name = "resultColumnHeader";
            this.resultColumnHeader.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.resultColumnHeader.FillWeight = 150;
            this.movesColumnHeader.HeaderText = Resources.ResultColumnHeaderTesu;
            this.movesColumnHeader.Name = "movesColumnHeader";
            this.movesColumnHeader.SortMode = DataGridViewColumnSortMode.Programmatic;
            this.movesColumnHeader.FillWeight = 50;
            this.commentColumnHeader.HeaderText = "備考";
            this.commentColumnHeader.Name = "commentColumnHeader";
            this.commentColumnHeader.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.commentColumnHeader.FillWeight = 120;
            // 
            // gameCountLabel
            // 
            this.gameCountLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.gameCountLabel.AutoSize = true;
            this.gameCountLabel.Location = new Point(8, 237);
            this.gameCountLabel.Name = "gameCountLabel";
            // 
            // openButton
            // 
            this.openButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.openButton.Location = new Point(496, 232);
            this.openButton.Name = "openButton";
            this.openButton.Size = new Size(96, 23);
            this.openButton.Text = "棋譜を開く";
            this.openButton.UseVisualStyleBackColor = true;
            this.openButton.Click += new EventHandler(this.openButton_Click);
            // 
            // clearButton
            // 
            this.clearButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.clearButton.Location = new Point(600, 232);
            this.clearButton.Name = "clearButton";
            this.clearButton.Size = new Size(96, 23);
            this.clearButton.Text = "削除";
            this.clearButton.UseVisualStyleBackColor = true;
            this.clearButton.Click += new EventHandler(this.clearButton_Click);
            // 
            // clearAllButton
            // 
            this.clearAllButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.clearAllButton.Location = new Point(704, 232);
            this.clearAllButton.Name = "clearAllButton";
            this.clearAllButton.Size = new Size(96, 23);
            this.clearAllButton.Text = "すべて削除";
            this.clearAllButton.UseVisualStyleBackColor = true;
            this.clearAllButton.Click += new EventHandler(this.clearAllButton_Click);
            // 
            // closeButton
            // 
            this.closeButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.closeButton.DialogResult = DialogResult.Cancel;
            this.closeButton.Location = new Point(808, 232);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new Size(88, 23);
            this.closeButton.Text = "閉じる";
            this.closeButton.UseVisualStyleBackColor = true;
            // 
            // GameResultForm
            // 
            this.CancelButton = this.closeButton;
            this.ClientSize = new Size(904, 263);
            this.Controls.Add(this.gameResultDataGridView);
            this.Controls.Add(this.gameCountLabel);
            this.Controls.Add(this.openButton);
            this.Controls.Add(this.clearButton);
            this.Controls.Add(this.clearAllButton);
            this.Controls.Add(this.closeButton);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new Size(600, 200);
            this.Name = "GameResultForm";
            this.ShowInTaskbar = false;
            this.Text = "対局結果一覧";
            ((System.ComponentModel.ISupportInitialize)(this.gameResultDataGridView)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
