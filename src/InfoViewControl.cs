/*
 * Shows an engine's thinking output. AddInfo passes each info line to ThinkInfo, then updates the
 * status labels; for pv or string lines it also inserts a list row, ordered by multipv number,
 * with "----" separator rows between multipv rounds. Scores and raw pv strings are kept per
 * multipv number, with index 0 holding the top row or the single-pv entry. GetScore, GetCSAPvStr
 * and GetLastInfo choose the entry whose pv starts with the move given to SetMoveString.
 * ClearAllInfo or ClearCurrentInfoAndList reset this state between searches, and the context menu
 * copies rows or hands a pv to MainForm as a branch.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace Shogidokoro
{
    public partial class InfoViewControl : UserControl
    {
        /// <summary>
        /// Bounds multipv numbers, which index the arrays below, so a multipv must stay below 600.
        /// It also sizes the move buffers filled by MakeLegalMoves.
        /// </summary>
        private const int ArraySize = 600;
        /// <summary>
        /// Side codes compared with whichSide in SetEngineName; any other value gives no side
        /// prefix.
        /// </summary>
        private const byte SenteSide = 16;
        private const byte GoteSide = 32;

        private MainForm mainForm;
        /// <summary>
        /// Move number of the last AddInfo call, and -1 after ClearAllInfo. The context menu
        /// compares it with the board's current move number.
        /// </summary>
        private int tesu = -1;
        /// <summary>
        /// Marks the multipv numbers seen in the current round. Index 0 is never set, and a
        /// repeated number resets the flags.
        /// </summary>
        private bool[] multiPvArray = new bool[ArraySize];
        /// <summary>
        /// Last score per multipv number; index 0 mirrors whichever entry is currently the top row.
        /// </summary>
        private int[] scoreArray = new int[ArraySize];
        /// <summary>
        /// Raw SFEN pv per multipv number, kept for matching against the played move and for CSA
        /// conversion.
        /// </summary>
        private string[] pvStrArray = new string[ArraySize];
        /// <summary>
        /// Latched true once a top row carries a score, until ClearCurrentInfoAndList.
        /// </summary>
        private bool scoreSet;
        /// <summary>
        /// Highest multipv number seen since ClearAllInfo; ClearCurrentInfoAndList leaves it
        /// unchanged.
        /// </summary>
        private int multiPvMax;
        private long nodes;
        /// <summary>
        /// Move actually played, matched against the first token of each stored pv.
        /// </summary>
        private string moveStr = "";

        public InfoViewControl(MainForm form)
        {
            // Must run first, because infoPanel is created here.
            this.InitializeComponent();

            mainForm = form;
            // infoPanelをMainFormの最小サイズに合わせて広げる
            infoPanel.Width = mainForm.MinimumSize.Width
                - (mainForm.Width - mainForm.ClientSize.Width);
        }

        public void AddInfo(
            int currTesu,
            string line,
            string ponderStr,
            string moveStr,
            Kyokumen kyokumen,
            bool isPvToKIF,
            byte engineTurn,
            bool reverseGoteScore,
            int digitGroup
        )
        {
            // Recorded on every call, not only for pv lines.
            tesu = currTesu;
            ThinkInfo thinkInfo = new ThinkInfo();

            thinkInfo.AddInfo(line, ponderStr, moveStr, kyokumen, isPvToKIF, engineTurn, reverseGoteScore, digitGroup);

            ListViewItem newItem = null;
            // 情報が "pv" か "string" の場合はリストに項目を追加する
            if (line.IndexOf(" pv ") != -1 || line.IndexOf(" string ") != -1)
            {
                int multiPV = thinkInfo.GetMultiPV();
                bool isMultiPvInsert = false;
                // A multipv number that was already seen starts a new round. If the round that
                // ended had two or more numbers flagged, a separator is wanted. For example, after
                // 1 and 2, a second 1 counts num up to 2. Single-pv lines (multipv 0) never set a
                // flag, so they never get separators.
                if (multiPvArray[multiPV])
                {
                    int num = 0;
                    for (int i = 1; i <= multiPvMax; i++)
                    {
                        if (multiPvArray[i])
                        {
                            num++;
                            if (num > 1)
                            {
                                isMultiPvInsert = true;
                                break;
                            }
                        }
                    }
                    multiPvArray = new bool[ArraySize];
                }
                if (multiPV > 0)
                {
                    multiPvArray[multiPV] = true;
                    if (multiPV > multiPvMax)
                    {
                        multiPvMax = multiPV;
                    }
                }

                // multipvで表示される項目が2つ以上の場合は間に線を引く
                if (isMultiPvInsert && infoListView.Items.Count > 0)
                {
                    // Separator row at the top, with six cells to match the columns, the bound
                    // cell blank and the tag -1.
                    newItem = infoListView.Items.Insert(0, "----");
                    newItem.SubItems.Add("----");
                    newItem.SubItems.Add("----");
                    newItem.SubItems.Add("----");
                    newItem.SubItems.Add("");
                    newItem.SubItems.Add("----");
                    newItem.Tag = -1;
                }

                // リスト挿入位置を決める
                int insertPos = infoListView.Items.Count;
                // The new row goes above the first row that is untagged, is a separator, or has a
                // multipv at least as large. With rows tagged 1 and -1, a new multipv 2 lands at
                // index 1, below multipv 1. A multipv 0 row always stops at index 0, so it always
                // goes on top.
                for (int i = 0; i < infoListView.Items.Count; i++)
                {
                    object tag = infoListView.Items[i].Tag;
                    if (tag == null || (int)tag == -1 || multiPV <= (int)tag)
                    {
                        insertPos = i;
                        break;
                    }
                }

                newItem = infoListView.Items.Insert(insertPos, thinkInfo.GetInfoItem(InfoItem.Time));
                newItem.SubItems.Add(thinkInfo.GetInfoItem(InfoItem.Depth));
                newItem.SubItems.Add(thinkInfo.GetInfoItem(InfoItem.Nodes));
                newItem.SubItems.Add(thinkInfo.GetInfoItem(InfoItem.Score));
                newItem.SubItems.Add(thinkInfo.GetInfoItem(InfoItem.Bound));
                newItem.SubItems.Add(thinkInfo.GetInfoItem(InfoItem.Pv));

                // Only multipv rows get a numeric tag; single-pv rows keep a null tag.
                if (multiPV > 0)
                {
                    newItem.Tag = multiPV;
                    scoreArray[multiPV] = thinkInfo.GetScore();
                    pvStrArray[multiPV] = thinkInfo.GetPvStr();
                }
                else
                {
                    scoreArray[0] = thinkInfo.GetScore();
                    string pvStr = thinkInfo.GetPvStr();
                    // A score-only line has an empty pv, and this check keeps the previous pv in
                    // slot 0.
                    if (!pvStr.Equals(""))
                    {
                        pvStrArray[0] = pvStr;
                    }
                }

                // Only a row that became the top row updates the summary values: scoreSet latches,
                // nodes changes only when nonzero, and slot 0 copies this multipv's score and pv.
                if (insertPos == 0)
                {
                    if (!scoreSet)
                    {
                        scoreSet = thinkInfo.GetScoreSet();
                    }
                    long infoNodes = thinkInfo.GetNodes();
                    if (infoNodes != 0)
                    {
                        nodes = infoNodes;
                    }
                    if (multiPV > 0)
                    {
                        scoreArray[0] = scoreArray[multiPV];
                        pvStrArray[0] = pvStrArray[multiPV];
                    }
                }
            }

            // Labels change only for fields present in this line, so values from earlier lines
            // remain until cleared.
            if (thinkInfo.ItemExists(InfoItem.Depth))
            {
                depthLabel.Text = Properties.Resources.InfoDepth + thinkInfo.GetInfoItem(InfoItem.Depth);
            }
            if (thinkInfo.ItemExists(InfoItem.Nodes))
            {
                nodesLabel.Text = Properties.Resources.InfoNodes + thinkInfo.GetInfoItem(InfoItem.Nodes);
            }
            if (thinkInfo.ItemExists(InfoItem.CurrMove))
            {
                currMoveLabel.Text = Properties.Resources.InfoCurrentMove + thinkInfo.GetInfoItem(InfoItem.CurrMove);
            }
            if (thinkInfo.ItemExists(InfoItem.Nps))
            {
                npsLabel.Text = Properties.Resources.InfoNPS + thinkInfo.GetInfoItem(InfoItem.Nps);
            }
            if (thinkInfo.ItemExists(InfoItem.HashFull))
            {
                hashFullLabel.Text = Properties.Resources.InfoHashfull + thinkInfo.GetInfoItem(InfoItem.HashFull);
            }
        }

        /// <summary>
        /// Handles a "bestmove X ponder Y" line. Both moves are checked against legal moves on a
        /// copy of the position, playing X before checking Y. If both are legal, the ponder move is
        /// shown as KIF, given X as the preceding move, or as PSN. If either is illegal, the raw
        /// ponder string is shown. Any other line resets the label to its caption.
        /// </summary>
        public void AddInfoIfPonder(string line, Kyokumen kyokumen, bool isPvToKIF)
        {
            string[] lineArray = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (lineArray.Length >= 4 && lineArray[0].Equals("bestmove") && lineArray[2].Equals("ponder"))
            {
                string moveString = lineArray[1];
                string ponderString = lineArray[3];
                Kyokumen tempKyokumen = new Kyokumen(kyokumen);
                Te[] te = new Te[ArraySize];
                int num = tempKyokumen.MakeLegalMoves(te);

                // 指し手が生成した手の中にあるか調べる
                //（通常は指し手は正当な手なので生成した手の中にある）
                Te move = KifuUtil.SFENMoveStringToTe(moveString, tempKyokumen);
                bool flag = MoveUtil.IsMoveValid(move, te, num);

                if (flag)
                {
                    tempKyokumen.Move(move);
                    num = tempKyokumen.MakeLegalMoves(te);

                    // 予想応手が生成した手の中にあるか調べる
                    // （通常は予想応手は正当な手なので生成した手の中にある）
                    flag = MoveUtil.IsMoveValid(KifuUtil.SFENMoveStringToTe(ponderString, tempKyokumen), te, num);
                }
                if (flag)
                {
                    if (isPvToKIF)
                    {
                        ponderLabel.Text = Properties.Resources.InfoPonder
                            + KifuUtil.SFENPvToKIF(ponderString, tempKyokumen, moveString, out flag);
                    }
                    else
                    {
                        ponderLabel.Text = Properties.Resources.InfoPonder
                            + KifuUtil.SFENPvToPSN(ponderString, tempKyokumen, out flag);
                    }
                    return;
                }
                else
                {
                    ponderLabel.Text = Properties.Resources.InfoPonder + ponderString;
                }
            }
            else
            {
                ponderLabel.Text = Properties.Resources.InfoPonder;
            }
        }

        /// <summary>
        /// Clears everything that ClearCurrentInfoAndList keeps: engine name, nps, hashfull, move
        /// number, played move and the multipv maximum.
        /// </summary>
        public void ClearAllInfo()
        {
            nameLabel.Text = "";
            npsLabel.Text = Properties.Resources.InfoNPS;
            hashFullLabel.Text = Properties.Resources.InfoHashfull;

            tesu = -1;
            moveStr = "";
            multiPvMax = 0;

            ClearCurrentInfoAndList(true);
        }

        /// <summary>
        /// Resets per-search state: the list, current-move, depth and node labels, and the score
        /// and pv arrays. The ponder label is cleared only when asked.
        /// </summary>
        public void ClearCurrentInfoAndList(bool clearPonder)
        {
            if (clearPonder)
            {
                ponderLabel.Text = Properties.Resources.InfoPonder;
            }
            currMoveLabel.Text = Properties.Resources.InfoCurrentMove;
            depthLabel.Text = Properties.Resources.InfoDepth;
            nodesLabel.Text = Properties.Resources.InfoNodes;
            infoListView.Items.Clear();
            multiPvArray = new bool[ArraySize];
            scoreArray = new int[ArraySize];
            scoreSet = false;
            pvStrArray = new string[ArraySize];
            nodes = 0;
        }

        public void ClearPonderInfo()
        {
            ponderLabel.Text = Properties.Resources.InfoPonder;
        }

        /// <summary>
        /// Clears everything first, so a new engine never shows the previous engine's rows.
        /// </summary>
        public void SetEngineName(string name, byte whichSide)
        {
            ClearAllInfo();
            if (whichSide == SenteSide)
            {
                nameLabel.Text = Properties.Resources.InfoSente;
            }
            else if (whichSide == GoteSide)
            {
                nameLabel.Text = Properties.Resources.InfoGote;
            }
            nameLabel.Text += name;
        }

        /// <summary>
        /// Score of the multipv line whose pv began with the played move, or slot 0 when none
        /// matches.
        /// </summary>
        public int GetScore()
        {
            return scoreArray[GetMovedMultiPV()];
        }
        public long GetNodes()
        {
            return nodes;
        }

        public bool IsScoreSet()
        {
            return scoreSet;
        }

        public void SetMoveString(string str)
        {
            moveStr = str;
        }

        /// <summary>
        /// Checks only multipv numbers flagged in the current round, from 1 to multiPvMax. It
        /// returns the first one whose pv starts with moveStr, or 0 when none does, including when
        /// there is no multipv at all.
        /// </summary>
        private int GetMovedMultiPV()
        {
            int movedMultiPV = 0;

            for (int i = 1; i <= multiPvMax; i++)
            {
                if (multiPvArray[i])
                {
                    string[] row = pvStrArray[i].Split(
                        new char[] { ' ' },
                        StringSplitOptions.RemoveEmptyEntries);
                    if (row.Length > 0 && row[0].Equals(moveStr))
                    {
                        movedMultiPV = i;
                        break;
                    }
                }
            }

            return movedMultiPV;
        }

        // 指した手以降の読み筋をCSA形式の文字列で返す
        public string GetCSAPvStr(Kyokumen kyokumen, Te firstTe)
        {
            // Uses the pv of the multipv line that matches the played move, falling back to slot
            // 0.
            string pvStr = pvStrArray[GetMovedMultiPV()];

            if (string.IsNullOrEmpty(pvStr))
            {
                return "";
            }

            string csaPvStr = "";

            // The moves are replayed on a copy, so the caller's position is left unchanged.
            Kyokumen tempKyokumen = new Kyokumen(kyokumen);
            Te[] te = new Te[ArraySize];
            int pvTesu = 0;
            string[] row = pvStr.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < row.Length; i++)
            {
                // Conversion stops at the first move that cannot be parsed or is illegal in the
                // replayed position, and keeps the moves before it.
                Te move = KifuUtil.SFENMoveStringToTe(row[i], tempKyokumen);
                if (move == null)
                {
                    break;
                }

                int num = tempKyokumen.MakeLegalMoves(te);
                if (!MoveUtil.IsMoveValid(move, te, num))
                {
                    break;
                }

                // The first pv move must equal the move played, and it is left out of the result.
                // For example, if the pv is "7g7f 3c3d 2g2f" and firstTe is 7g7f, the result holds
                // the two later moves, each with its side sign.
                if (pvTesu == 0)
                {
                    // 読み筋の最初の手が指した手と異なる場合は読み筋を使わない
                    if (!firstTe.Equals(move))
                    {
                        break;
                    }
                }
                else
                {
                    if (!csaPvStr.Equals(""))
                    {
                        csaPvStr += " ";
                    }
                    string sideMark = move.CSATebanSign();
                    csaPvStr = csaPvStr + sideMark + KifuUtil.MoveToCSAString(move);
                }
                pvTesu++;

                tempKyokumen.Move(move);
            }

            return csaPvStr;
        }

        /// <summary>
        /// Walks the rows from the top and skips separators. A row tagged with the played move's
        /// multipv overwrites all three values and ends the search. Otherwise it fills only values
        /// the caller left empty: score, bound and pv from the first row with a score, or just the
        /// pv from a scoreless row. Without a matching multipv it stops once a score is found.
        /// </summary>
        public void GetLastInfo(ref string scoreStr, ref string boundStr, ref string pvStr)
        {
            int movedMultiPV = GetMovedMultiPV();
            foreach (ListViewItem item in infoListView.Items)
            {
                if (item.Tag != null && (int)item.Tag == -1)
                {
                    continue;
                }

                // overwrite
                if (movedMultiPV > 0 && item.Tag != null && (int)item.Tag == movedMultiPV)
                {
                    scoreStr = item.SubItems[3].Text;
                    boundStr = item.SubItems[4].Text;
                    pvStr = item.SubItems[5].Text;
                    return;
                }
                // append
                if (scoreStr.Equals("") && !item.SubItems[3].Text.Equals(""))
                {
                    scoreStr = item.SubItems[3].Text;
                    boundStr = item.SubItems[4].Text;
                    pvStr = item.SubItems[5].Text;
                }
                else if (pvStr.Equals(""))
                {
                    pvStr = item.SubItems[5].Text;
                }
                // multipvがない場合は最初の項目のみを対象とする
                if (movedMultiPV == 0 && !scoreStr.Equals(""))
                {
                    break;
                }
            }
        }

        private void infoListView_SizeChanged(object sender, EventArgs e)
        {
            // infoListViewの横幅に合わせてpvHeaderの幅も変更する
            int headerWidthTotal = 0;
            // Sums the widths of the first five columns: time, depth, nodes, score and bound.
            for (int i = 0; i < 5; i++)
            {
                headerWidthTotal += infoListView.Columns[i].Width;
            }
            // The pv column takes the remaining width, less the scroll bar width and a 4-pixel
            // margin.
            infoListView.Columns[5].Width = infoListView.Width
                - (headerWidthTotal + SystemInformation.VerticalScrollBarWidth + 4);
        }

        private void infoPanel_Paint(object sender, PaintEventArgs e)
        {
            // Draws a vertical divider 4 pixels left of each status label except the name.
            e.Graphics.DrawLine(
                Pens.Black,
                new Point(ponderLabel.Left - 4, 0),
                new Point(ponderLabel.Left - 4, infoPanel.Height));

            e.Graphics.DrawLine(
                Pens.Black,
                new Point(currMoveLabel.Left - 4, 0),
                new Point(currMoveLabel.Left - 4, infoPanel.Height));

            e.Graphics.DrawLine(
                Pens.Black,
                new Point(depthLabel.Left - 4, 0),
                new Point(depthLabel.Left - 4, infoPanel.Height));

            e.Graphics.DrawLine(
                Pens.Black,
                new Point(nodesLabel.Left - 4, 0),
                new Point(nodesLabel.Left - 4, infoPanel.Height));

            e.Graphics.DrawLine(
                Pens.Black,
                new Point(npsLabel.Left - 4, 0),
                new Point(npsLabel.Left - 4, infoPanel.Height));

            e.Graphics.DrawLine(
                Pens.Black,
                new Point(hashFullLabel.Left - 4, 0),
                new Point(hashFullLabel.Left - 4, infoPanel.Height));
        }

        private void infoListView_MouseDown(object sender, MouseEventArgs e)
        {
            // The menu is detached first, so a click on empty space, a non-right click or an
            // unsuitable board mode shows no menu.
            infoListView.ContextMenuStrip = null;
            ListViewItem item = infoListView.GetItemAt(e.X, e.Y);
            if (e.Button == MouseButtons.Right
                && item != null
                && (mainForm.IsChangeableMode() || mainForm.BoardMode == BoardMode.Analyze))
            {
                // Separator rows (tag -1) cannot be copied singly.
                copyToolStripMenuItem.Enabled = item.Tag == null || (item.Tag != null && (int)item.Tag != -1);
                // Adding a branch needs the info's move number to equal the board's current one,
                // and a pv that MainForm accepts for that move number.
                addPvToBranchToolStripMenuItem.Enabled = tesu == mainForm.GetTesu()
                    && mainForm.IsPvValid(item.SubItems[5].Text, tesu, true);
                infoListView.ContextMenuStrip = pvContextMenuStrip;
            }
        }

        private void copyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (infoListView.SelectedItems.Count == 0)
            {
                return;
            }

            Clipboard.SetText(GetLine(infoListView.SelectedItems[0]));
        }

        private void copyAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string text = "";
            foreach (ListViewItem item in infoListView.Items)
            {
                // Separator rows come out as "----" lines.
                text += GetLine(item) + Environment.NewLine;
            }
            Clipboard.SetText(text);
        }

        private void addPvToBranchToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (infoListView.SelectedItems.Count == 0)
            {
                return;
            }

            // Column 5 holds the pv text as displayed.
            mainForm.AddPvToBranch(infoListView.SelectedItems[0].SubItems[5].Text, true);
        }

        private string GetLine(ListViewItem item)
        {
            string line;

            if (item.Tag != null && (int)item.Tag == -1)
            {
                line = "----";
            }
            else
            {
                // Builds "[score bound] pv"; for example, score "120", bound "++" and pv "P" give
                // "[120++] P".
                line = string.Format("[{0}{1}] {2}",
                    item.SubItems[3].Text,
                    item.SubItems[4].Text,
                    item.SubItems[5].Text);
            }

            return line;
        }
    }
}
