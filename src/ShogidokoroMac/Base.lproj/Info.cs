/*
 * Shows an engine's search output in a panel. AddInfo gets each raw engine line and wraps it in a
 * ThinkInfo, which splits the line into display strings. Lines that carry a pv or a string go into
 * thinkInfoList, and InfoTableViewDataSource and InfoTableViewDelegate read that same list to fill
 * the table. Arrays indexed by multipv number hold the raw SFEN pv and numeric score of the
 * current round. GetScore, GetCSAPvStr and GetLastInfo use them to find the line whose first move
 * matches the string given to SetMoveString. While the pv context menu is open, PvMenuDelegate
 * routes open and close to SetPvMenu and PvMenuClosed, and table reloads wait until it closes.
 */
using AppKit;
using Foundation;
using System;
using System.Collections.Generic;
using CoreGraphics;

namespace ShogidokoroMac.Base.lproj
{
    public partial class InfoViewController : NSViewController
    {
        /// <summary>
        /// Set once, on first appearance, from the resource language. It picks KIF notation (true)
        /// or PSN notation (false) for pv, currmove and ponder text.
        /// </summary>
        private bool isJapanese;
        private MainViewController mainViewController;
        /// <summary>
        /// Becomes true once a line that lands in the top row carries a cp or mate score. Only
        /// ClearCurrentInfoAndList resets it.
        /// </summary>
        private bool scoreSet;
        private bool firstAppear = true;

        public InfoViewController (IntPtr handle) : base (handle)
        {
        }

        /// <summary>
        /// Must run before the pv menu is used, since the menu handlers call mainViewController.
        /// The delegate gets null for the analyze controller, so only this controller's SetPvMenu
        /// and PvMenuClosed are called.
        /// </summary>
        public void Init(MainViewController viewController)
        {
            mainViewController = viewController;
            pvMenu.Delegate = new PvMenuDelegate(this, null);
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            // ViewWillAppear can run many times. Data source, delegate, fonts and header cell are
            // set up only on the first call, and later calls return here.
            if (firstAppear)
            {
                firstAppear = false;
            }
            else
            {
                return;
            }

            isJapanese = Properties.Resources.Language.Equals("Japanese");

            // The data source keeps the same list instance that AddInfo inserts into, so
            // ReloadData is enough to show new rows.
            InfoTableViewDataSource dataSource = new InfoTableViewDataSource(thinkInfoList);
            infoTableView.DataSource = dataSource;
            infoTableView.Delegate = new InfoTableViewDelegate(dataSource);

            depthLabel.Font = FontUtil.MonoNumberSmallFont;
            nodesLabel.Font = FontUtil.MonoNumberSmallFont;
            npsLabel.Font = FontUtil.MonoNumberSmallFont;
            hashFullLabel.Font = FontUtil.MonoNumberSmallFont;

            // The fifth column gets a CustomHeaderCell. It carries over the existing header's
            // attributed title so the visible caption stays the same.
            NSTableColumn boundColumn = infoTableView.TableColumns()[4];

            CustomHeaderCell cell = new CustomHeaderCell();
            cell.AttributedStringValue = boundColumn.HeaderCell.AttributedStringValue;

            boundColumn.HeaderCell = cell;
        }

        /// <summary>
        /// Slots are indexed by multipv number. Slot 0 holds values from lines without multipv and
        /// a mirror of whatever line is in the top row. multiPvArray marks which numbers have
        /// arrived in the current round.
        /// </summary>
        private bool[] multiPvArray = new bool[600];
        private int[] scoreArray = new int[600];
        private string[] pvStrArray = new string[600];
        /// <summary>
        /// The highest multipv number seen since ClearAllInfo. ClearCurrentInfoAndList does not
        /// reset it, so GetMovedMultiPV can scan past numbers that no longer arrive.
        /// </summary>
        private int multiPvMax;

        /// <summary>
        /// Move number of the position the rows belong to; -1 after ClearAllInfo. SetPvMenu
        /// compares it with the board's move number before it allows adding a pv to a branch.
        /// </summary>
        private int tesu = -1;
        private List<ThinkInfo> thinkInfoList = new List<ThinkInfo>();
        /// <summary>
        /// While the menu is open, AddInfo sets pvUpdated instead of reloading, and PvMenuClosed
        /// does the pending reload.
        /// </summary>
        private bool pvMenuOpened;
        private bool pvUpdated;

        /// <summary>
        /// Only lines containing " pv " or " string " become table rows. Every line, table row or
        /// not, can still update the depth, nodes, currmove, nps and hashfull labels below.
        /// </summary>
        public void AddInfo(int currTesu, string line, string ponderStr,
                            string moveStr, Kyokumen kyokumen, byte engineTurn, bool reverseGoteScore, int digitGroup)
        {
            tesu = currTesu;

            ThinkInfo info = new ThinkInfo(line, ponderStr, moveStr, kyokumen, isJapanese, engineTurn, reverseGoteScore, digitGroup);
            if (line.IndexOf(" pv ") != -1 || line.IndexOf(" string ") != -1)
            {
                int multiPV = info.GetMultiPV();

                bool moveLast = false;
                // A multipv number that arrives again starts a new round. If the old round had two
                // or more distinct numbers, a separator row goes in. Example: 1,2,3 then 1 again
                // makes i reach 2, so moveLast is true. With a single pv, only 1 repeats, i stays
                // 1, and no separator is added.
                if (multiPvArray[multiPV])
                {
                    int i = 0;
                    for (int j = 1; j <= multiPvMax; ++j)
                    {
                        if (multiPvArray[j])
                        {
                            ++i;
                            if (i > 1)
                            {
                                moveLast = true;
                                break;
                            }
                        }
                    }
                    multiPvArray = new bool[600];
                }

                // Lines without multipv (0) never set a slot flag, so they never start a new
                // round.
                if (multiPV > 0)
                {
                    multiPvArray[multiPV] = true;
                    if (multiPV > multiPvMax)
                    {
                        multiPvMax = multiPV;
                    }
                }

                // The separator is a ThinkInfo with Tag -1 put at the top. The RowCount check
                // keeps an empty table from starting with a separator.
                if (moveLast && infoTableView.RowCount > 0)
                {
                    ThinkInfo emptyLine = new ThinkInfo();
                    thinkInfoList.Insert(0, emptyLine);
                }

                // The new row goes before the first row that is a separator, untagged, or tagged
                // with a multipv not below its own. Newest rows stay on top, in multipv order.
                // Example: with [1, sep, 1, 2], a new multipv 2 skips tag 1 and goes at index 1,
                // giving [1, 2, sep, 1, 2].
                int insertPosition = thinkInfoList.Count;
                for (int i = 0; i < thinkInfoList.Count; ++i)
                {
                    int tag = thinkInfoList[i].Tag;
                    if (!thinkInfoList[i].IsTagSet ||
                        tag == -1 || multiPV <= tag)
                    {
                        insertPosition = i;
                        break;
                    }
                }
                thinkInfoList.Insert(insertPosition, info);

                // Reloading while the menu is open would shift rows under the clicked row, so the
                // reload waits for PvMenuClosed.
                if (!pvMenuOpened)
                {
                    infoTableView.ReloadData();
                }
                else if (!pvUpdated)
                {
                    pvUpdated = true;
                }

                // An untagged line writes slot 0 only when it actually had a score or a non-empty
                // pv, so lines with only some fields don't wipe earlier values.
                if (multiPV > 0)
                {
                    scoreArray[multiPV] = info.GetScore();
                    pvStrArray[multiPV] = info.GetPvStr();
                }
                else
                {
                    if (info.GetScoreSet())
                    {
                        scoreArray[0] = info.GetScore();
                    }

                    string pvStr = info.GetPvStr();
                    if (!pvStr.Equals(""))
                    {
                        pvStrArray[0] = pvStr;
                    }
                }

                // A line that became the top row is mirrored into slot 0. GetScore and GetCSAPvStr
                // fall back to slot 0 when no multipv line starts with moveStr.
                if (insertPosition == 0)
                {
                    if (!scoreSet)
                    {
                        scoreSet = info.GetScoreSet();
                    }

                    if (multiPV > 0)
                    {
                        scoreArray[0] = scoreArray[multiPV];
                        pvStrArray[0] = pvStrArray[multiPV];
                    }
                }
            }

            // Labels keep their previous value when the line lacks that item.
            if (info.ItemExists(InfoItem.Depth))
            {
                depthLabel.StringValue = Properties.Resources.InfoDepth + info.GetInfoItem(InfoItem.Depth);
            }
            if (info.ItemExists(InfoItem.Nodes))
            {
                nodesLabel.StringValue = Properties.Resources.InfoNodes + info.GetInfoItem(InfoItem.Nodes);
            }
            if (info.ItemExists(InfoItem.CurrMove))
            {
                currMoveLabel.StringValue = Properties.Resources.InfoCurrentMove + info.GetInfoItem(InfoItem.CurrMove);
            }
            if (info.ItemExists(InfoItem.Nps))
            {
                npsLabel.StringValue = Properties.Resources.InfoNPS + info.GetInfoItem(InfoItem.Nps);
            }
            if (info.ItemExists(InfoItem.HashFull))
            {
                hashFullLabel.StringValue = Properties.Resources.InfoHashfull + info.GetInfoItem(InfoItem.HashFull);
            }
        }

        /// <summary>
        /// Plays te on a copy of the position, checks that the ponder move is legal there, and
        /// converts it to KIF or PSN. An illegal ponder move is shown raw and returns false. An
        /// empty ponder string clears the label and returns false without touching shownPonderStr.
        /// </summary>
        public bool SetPonderInfo(Kyokumen kyokumen, Te te, string bestmoveStr,
                                  string ponderStr, bool animateMove, ref string shownPonderStr)
        {
            if (ponderStr.Equals(""))
            {
                ponderLabel.StringValue = Properties.Resources.InfoPonder;
                return false;
            }

            Kyokumen moveKyokumen = new Kyokumen(kyokumen);
            moveKyokumen.Move(te);

            Te tempTe = KifuUtil.SFENMoveStringToTe(ponderStr, moveKyokumen);
            Te[] tes = new Te[600];
            int teCount = moveKyokumen.MakeLegalMoves(tes);
            bool success = MoveUtil.IsMoveValid(tempTe, tes, teCount);

            if (success)
            {
                if (isJapanese)
                {
                    // The conversion can set success to false itself, and its returned text is
                    // still used.
                    shownPonderStr = KifuUtil.SFENPvToKIF(ponderStr, moveKyokumen, bestmoveStr, out success);
                }
                else
                {
                    shownPonderStr = KifuUtil.SFENPvToPSN(ponderStr, moveKyokumen, out success);
                }
            }
            else
            {
                shownPonderStr = ponderStr;
            }

            // When a move is being animated, the label is left alone. The caller can show
            // shownPonderStr later through SetPonderInfo(string).
            if (!animateMove)
            {
                ponderLabel.StringValue = Properties.Resources.InfoPonder + shownPonderStr;
            }

            return success;
        }

        public void SetPonderInfo(string str)
        {
            ponderLabel.StringValue = Properties.Resources.InfoPonder + str;
        }

        /// <summary>
        /// Clears engine-wide state (name, nps, hash, move number, moveStr, multiPvMax), then the
        /// per-search rows and slots through ClearCurrentInfoAndList.
        /// </summary>
        public void ClearAllInfo()
        {
            nameLabel.StringValue = "";
            ToolTipUtil.SetToolTipIfNeeded(nameLabel);
            npsLabel.StringValue = Properties.Resources.InfoNPS;
            hashFullLabel.StringValue = Properties.Resources.InfoHashfull;

            tesu = -1;
            moveStr = "";
            multiPvMax = 0;

            ClearCurrentInfoAndList(true);
        }

        /// <summary>
        /// New arrays replace the slot arrays, and scoreSet goes back to false. multiPvMax and tesu
        /// stay as they are. With clearPonder false the ponder label keeps its text.
        /// </summary>
        public void ClearCurrentInfoAndList(bool clearPonder)
        {
            if (clearPonder)
            {
                ponderLabel.StringValue = Properties.Resources.InfoPonder;
            }
            currMoveLabel.StringValue = Properties.Resources.InfoCurrentMove;
            depthLabel.StringValue = Properties.Resources.InfoDepth;
            nodesLabel.StringValue = Properties.Resources.InfoNodes;

            thinkInfoList.Clear();
            infoTableView.ReloadData();

            multiPvArray = new bool[600];
            scoreArray = new int[600];
            scoreSet = false;
            pvStrArray = new string[600];
        }

        public void ClearPonderInfo()
        {
            ponderLabel.StringValue = Properties.Resources.InfoPonder;
        }

        /// <summary>
        /// Clears everything first. whichSide 16 prefixes the name with InfoSente and 32 with
        /// InfoGote; any other value shows the name alone.
        /// </summary>
        public void SetEngineName(string name, byte whichSide)
        {
            ClearAllInfo();

            if (whichSide == 16)
            {
                nameLabel.StringValue = Properties.Resources.InfoSente;
            }
            else if (whichSide == 32)
            {
                nameLabel.StringValue = Properties.Resources.InfoGote;
            }
            nameLabel.StringValue += name;

            ToolTipUtil.SetToolTipIfNeeded(nameLabel);
        }

        // スコア取得
        public int GetScore()
        {
            // Returns the score of the multipv line whose first move matches moveStr, or slot 0
            // when none matches.
            return scoreArray[GetMovedMultiPV()];
        }

        public bool IsScoreSet()
        {
            return scoreSet;
        }

        /// <summary>
        /// SFEN move compared with the first token of each stored pv. Set by SetMoveString;
        /// ClearAllInfo resets it to "".
        /// </summary>
        private string moveStr = "";

        public void SetMoveString(string str)
        {
            moveStr = str;
        }

        // 指し手と一致した読み筋番号を取得
        private int GetMovedMultiPV()
        {
            // Scans slots flagged in the current round from 1 up to multiPvMax and returns the
            // first whose first SFEN token equals moveStr, else 0. Example: moveStr "7g7f" and
            // slot 2 holding "7g7f 3c3d" gives 2.
            int multiPVNum = 0;
            for (int i = 1; i <= multiPvMax; ++i)
            {
                if (multiPvArray[i])
                {
                    string[] splitStr = pvStrArray[i].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (splitStr.Length != 0 && splitStr[0].Equals(moveStr))
                    {
                        multiPVNum = i;
                        break;
                    }
                }
            }

            return multiPVNum;
        }

        /// <summary>
        /// Replays the chosen SFEN pv on a copy of the position and builds CSA text. It stops at
        /// the first token that doesn't parse or isn't legal. The first move must equal firstTe and
        /// is not written, so only the moves after it appear, joined by spaces. It returns "" when
        /// the slot is empty or the first move differs.
        /// </summary>
        public string GetCSAPvStr(Kyokumen kyokumen, Te firstTe)
        {
            string pvStr = pvStrArray[GetMovedMultiPV()];
            if (String.IsNullOrEmpty(pvStr))
            {
                return "";
            }

            string csaPv = "";

            Kyokumen tempKyokumen = new Kyokumen(kyokumen);

            Te[] tesBuf = new Te[600];

            int currTesu = 0;
            foreach (string str in pvStr.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                Te te = KifuUtil.SFENMoveStringToTe(str, tempKyokumen);
                if (te == null) // 局面探索用の指し手でないと思われる
                {
                    break;
                }

                int tesCount = tempKyokumen.MakeLegalMoves(tesBuf);
                bool success = MoveUtil.IsMoveValid(te, tesBuf, tesCount);
                if (!success) // 反則手と思われる
                {
                    break;
                }

                // 定跡などで何を指すか分からない場合を考慮して、先頭チェック
                if (currTesu == 0)
                {
                    if (!firstTe.Equals(te))
                    {
                        break;
                    }
                }
                else
                {
                    if (!csaPv.Equals(""))
                    {
                        csaPv += " ";
                    }
                    string moveStr = te.CSATebanSign();
                    csaPv += moveStr + KifuUtil.MoveToCSAString(te);
                }

                ++currTesu;
                // The position moves forward only after a move passes the checks, so the next
                // token is parsed in the right position.
                tempKyokumen.Move(te);
            }

            return csaPv;
        }

        /// <summary>
        /// Walks the rows from the top and skips separators. If a multipv line matches moveStr, the
        /// first row with that tag sets all three values and ends the walk. Otherwise the first row
        /// with a score sets score, bound and pv, and a row without a score only fills pv while it
        /// is still empty. Values the caller passes in non-empty are kept, because the checks test
        /// the ref strings themselves.
        /// </summary>
        public void GetLastInfo(ref string scoreStr, ref string boundStr, ref string pvStr)
        {
            int moveMultiPv = GetMovedMultiPV();

            foreach (ThinkInfo info in thinkInfoList)
            {
                if (info.Tag == -1)
                {
                    continue;
                }

                if (moveMultiPv > 0 && info.Tag == moveMultiPv)
                {
                    scoreStr = info.GetInfoItem(InfoItem.Score);
                    boundStr = info.GetInfoItem(InfoItem.Bound);
                    pvStr = info.GetInfoItem(InfoItem.Pv);
                    break;
                }

                if (scoreStr.Equals("") && !info.GetInfoItem(InfoItem.Score).Equals(""))
                {
                    scoreStr = info.GetInfoItem(InfoItem.Score);
                    boundStr = info.GetInfoItem(InfoItem.Bound);
                    pvStr = info.GetInfoItem(InfoItem.Pv);
                }
                else if (pvStr.Equals(""))
                {
                    pvStr = info.GetInfoItem(InfoItem.Pv);
                }

                // With no matching multipv, the walk stops at the first scored row. With a match
                // it keeps going until the tagged row turns up.
                if (moveMultiPv == 0 && !scoreStr.Equals(""))
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Uses the row copied when the menu opened, not the row under the cursor now. A menu
        /// opened outside any row does nothing.
        /// </summary>
        partial void addPvToBranchMenuItem_Click(NSObject sender)
        {
            if (infoTableView.ClickedRow == -1)
            {
                return;
            }

            mainViewController.AddPvToBranch(copiedInfo.GetInfoItem(InfoItem.Pv), true);
        }

        /// <summary>
        /// Snapshot taken by SetPvMenu when the menu opens. The copy handlers use it, so rows added
        /// later don't change what gets copied.
        /// </summary>
        private ThinkInfo copiedInfo;
        private String copiedAllLines = "";

        /// <summary>
        /// Called from MenuWillOpen. The menu is cancelled when no row was clicked, or when the
        /// board is neither changeable nor in analyze mode. Copy is disabled on separator rows.
        /// Add-to-branch needs the rows to belong to the current move number and the pv to be valid
        /// there.
        /// </summary>
        public void SetPvMenu()
        {
            int row = (int)infoTableView.ClickedRow;
            if (row == -1 || (!mainViewController.IsChangeableMode() && mainViewController.BoardMode != BoardMode.Analyze))
            {
                pvMenu.CancelTracking();
                return;
            }

            ThinkInfo info = thinkInfoList[row];
            pvCopyMenuItem.Enabled = !(info.Tag == -1);
            addPvToBranchMenuItem.Enabled = (tesu == mainViewController.GetTesu())
                                              && (mainViewController.IsPvValid(info.GetInfoItem(InfoItem.Pv), tesu, true));

            pvMenuOpened = true;

            copiedInfo = thinkInfoList[row];

            copiedAllLines = "";
            foreach (ThinkInfo curr in thinkInfoList)
            {
                copiedAllLines += GetLine(curr) + Environment.NewLine;
            }
        }

        /// <summary>
        /// Formats a row for the pasteboard. Example: score "123", bound "++" and pv "P-7f" give
        /// "[123++] P-7f"; a separator gives "----".
        /// </summary>
        private string GetLine(ThinkInfo item)
        {
            string lineStr;
            if (item.Tag == -1)
            {
                lineStr = "----";
            }
            else
            {
                lineStr = String.Format("[{0}{1}] {2}", item.GetInfoItem(InfoItem.Score),
                                        item.GetInfoItem(InfoItem.Bound), item.GetInfoItem(InfoItem.Pv));
            }

            return lineStr;
        }

        partial void pvCopyMenuItem_Click(NSObject sender)
        {
            if (infoTableView.ClickedRow == -1)
            {
                return;
            }

            PasteboardUtil.SetText(GetLine(copiedInfo));
        }

        partial void pvCopyAllMenuItem_Click(NSObject sender)
        {
            PasteboardUtil.SetText(copiedAllLines);
        }

        /// <summary>
        /// Does the reload that AddInfo deferred while the menu was open, then clears the flag.
        /// </summary>
        public void PvMenuClosed()
        {
            pvMenuOpened = false;
            if (pvUpdated)
            {
                infoTableView.ReloadData();
                pvUpdated = false;
            }
        }
    }


    /// <summary>
    /// One table row: display strings by item index, plus the numeric score, the multipv number and
    /// the raw SFEN pv that passed conversion. The constructors write fixed indices 0 to 8, which
    /// must match the InfoItem order for GetInfoItem to return the right field.
    /// </summary>
    public class ThinkInfo
    {
        private string[] infoItems = new string[Enum.GetNames(typeof(InfoItem)).Length];
        private int multiPV;
        private string pvStr = "";
        private int score;
        private bool scoreSet;

        /// <summary>
        /// The multipv number for tagged lines, -1 for separators, and 0 with IsTagSet false for
        /// lines without a positive multipv.
        /// </summary>
        public int Tag { get; set; }
        public bool IsTagSet { get; set; }

        /// <summary>
        /// Separator row: every field shows "----" except index 4, which stays empty. Tag -1 makes
        /// AddInfo, GetLastInfo and GetLine treat it as a separator.
        /// </summary>
        public ThinkInfo()
        {
            for (int i = 0; i < infoItems.Length; ++i)
            {
                if (i != 4) // Boundだけ
                {
                    infoItems[i] = "----";
                }
                else
                {
                    infoItems[i] = "";
                }
            }

            Tag = -1;
            IsTagSet = true;
        }

        /// <summary>
        /// Fills only the first six entries. The rest stay null, and Tag stays 0 with IsTagSet
        /// false.
        /// </summary>
        public ThinkInfo(string t, string d, string n, string s, string b, string p)
        {
            infoItems[0] = t;
            infoItems[1] = d;
            infoItems[2] = n;
            infoItems[3] = s;
            infoItems[4] = b;
            infoItems[5] = p;
        }

        /// <summary>
        /// Parses the line token by token. A keyword sets headerStr, and the following token (or
        /// all following tokens, for pv) becomes its value. Most headers reset headerStr after one
        /// value.
        /// </summary>
        public ThinkInfo(string line, string ponderStr, string moveStr, Kyokumen kyokumen, bool isJapanese,
                         byte engineTurn, bool reverseGoteScore, int digitGroup)
        {
            infoItems = new string[Enum.GetNames(typeof(InfoItem)).Length];
            pvStr = "";

            for (int i = 0; i < infoItems.Length; ++i)
            {
                infoItems[i] = "";
            }

            Tag = 0;
            IsTagSet = false;

            // Two separate copies let the pv and currmove conversions each advance their own
            // position.
            Kyokumen moveKyokumen = new Kyokumen(kyokumen);
            Kyokumen currMoveKyokumen = new Kyokumen(kyokumen);
            bool success = true;
            string prevPvStr = "";

            if (!ponderStr.Equals("")) // Ponderの時は、Sfen Moveのまま比較
            {
                // During pondering both positions are moved on by the ponder moves first. Only the
                // result for currMoveKyokumen sets success, which gates all later conversions.
                // prevPvStr is passed to SFENPvToKIF as the previous move.
                KifuUtil.SetKyokumenByPonder(ponderStr, moveKyokumen);
                success = KifuUtil.SetKyokumenByPonder(ponderStr, currMoveKyokumen);
                prevPvStr = ponderStr;
            }
            else
            {
                prevPvStr = moveStr;
            }
            string[] items = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            String headerStr = "";
            String cpOrMateStr = "";
            // Flips displayed score signs and bound marks only when reverseGoteScore is set and
            // engineTurn is 32. The numeric score keeps the engine's sign.
            bool reversed = reverseGoteScore && (engineTurn == 32);
            foreach (string item in items)
            {
                if (item.Equals("time") || item.Equals("depth") || item.Equals("seldepth") ||
                    item.Equals("nodes") || item.Equals("score") || item.Equals("pv") || item.Equals("currmove") ||
                    item.Equals("nps") || item.Equals("hashfull") || item.Equals("multipv") || item.Equals("string"))
                {
                    headerStr = item;
                    if (item.Equals("pv"))
                    {
                        pvStr = ""; // pvリストの初期化
                    }
                    continue;
                }
                // A bound keyword counts only when no header is pending and a score is already
                // there. Example: "score cp 50 lowerbound" gives "++" (or "--" when reversed); a
                // bound before any score is ignored.
                if (headerStr.Equals(""))
                {
                    if (item.Equals("lowerbound") || item.Equals("upperbound"))
                    {
                        if (infoItems[3].Equals(""))
                        {
                            continue;
                        }

                        if (item.Equals("lowerbound"))
                        {
                            infoItems[4] = (!reversed) ? "++" : "--";
                        }
                        else
                        {
                            infoItems[4] = (!reversed) ? "--" : "++";
                        }
                        continue;
                    }
                }

                if (headerStr.Equals("time"))
                {
                    int time;
                    if (int.TryParse(item, out time))
                    {
                        // Milliseconds go to whole seconds by integer division, so 1999 ms shows
                        // as 1 second. An unparsable value leaves the field empty.
                        infoItems[0] = KifuUtil.HourMinuteSecondString(time / 1000, false, true);
                    }
                    headerStr = "";
                }
                else if (headerStr.Equals("depth"))
                {
                    infoItems[1] = item;
                    headerStr = "";
                }
                else if (headerStr.Equals("seldepth"))
                {
                    // seldepth is appended to depth. Example: "depth 12 seldepth 20" shows
                    // "12/20".
                    infoItems[1] += "/" + item;
                    headerStr = "";
                }
                else if (headerStr.Equals("nodes"))
                {
                    infoItems[2] = DigitGroupUtil.SeparateNumberString(item, digitGroup);
                    headerStr = "";
                }
                else if (headerStr.Equals("score"))
                {
                    if (item.Equals("cp") || item.Equals("mate"))
                    {
                        cpOrMateStr = item;
                    }
                    else
                    {
                        // The cp value is parsed into score, which keeps the engine's sign. When
                        // reversed, only the text is negated: "120" becomes "-120", "-80" becomes
                        // "80", and "0" stays as it is.
                        if (cpOrMateStr.Equals("cp"))
                        {
                            int.TryParse(item, out score);
                            scoreSet = true;

                            String tempItem = item;
                            if (reversed)
                            {
                                if (score != 0)
                                {
                                    if (score > 0)
                                    {
                                        tempItem = "-" + score; // C#では+を付加しない
                                    }
                                    else
                                    {
                                        tempItem = tempItem.Substring(1);
                                    }
                                }
                            }
                            infoItems[3] = tempItem;
                        }
                        else if (cpOrMateStr.Equals("mate"))
                        {
                            // A positive or "+" value sets score to 100000 and "-" sets -100000.
                            // Example: "mate 5" shows "+Mate:5" and "mate -3" shows "-Mate:3".
                            // "mate 0" shows just "Mate" and leaves score and scoreSet unchanged.
                            // Reversal swaps the sign character.
                            int mateNum = 0;
                            int.TryParse(item, out mateNum);

                            if (mateNum > 0 || item.StartsWith("+"))
                            {
                                score = 100000;
                                scoreSet = true;
                                infoItems[3] = (!reversed) ? "+" : "-";
                            }
                            else if (item.StartsWith("-"))
                            {
                                score = -100000;
                                scoreSet = true;
                                infoItems[3] = (!reversed) ? "-" : "+";
                            }

                            infoItems[3] += "Mate";
                            if (mateNum != 0)
                            {
                                if (mateNum < 0)
                                {
                                    mateNum *= -1;
                                }
                                infoItems[3] += ":" + mateNum;
                            }
                        }

                        headerStr = "";
                    }
                }
                else if (headerStr.Equals("pv"))
                {
                    // Each move is converted against moveKyokumen, which advances with it. KIF
                    // text is joined with no separator, PSN with spaces. After the first failed
                    // conversion, the remaining tokens are appended raw and pvStr stops growing,
                    // so pvStr holds only the prefix that converted.
                    if (success)
                    {
                        if (isJapanese)
                        {
                            infoItems[5] += KifuUtil.SFENPvToKIF(item, moveKyokumen, prevPvStr, out success);
                            prevPvStr = item;
                        }
                        else
                        {
                            if (!infoItems[5].Equals(""))
                            {
                                infoItems[5] += " ";
                            }
                            infoItems[5] += KifuUtil.SFENPvToPSN(item, moveKyokumen, out success);
                        }

                        if (success)
                        {
                            if (!pvStr.Equals(""))
                            {
                                pvStr += " ";
                            }
                            pvStr += item;
                        }
                    }
                    else
                    {
                        infoItems[5] += " " + item;
                    }
                }
                else if (headerStr.Equals("currmove"))
                {
                    if (success)
                    {
                        if (isJapanese)
                        {
                            // currmove is converted from the position before the pv moves and does
                            // not update prevPvStr.
                            infoItems[6] = KifuUtil.SFENPvToKIF(item, currMoveKyokumen, prevPvStr, out success);
                        }
                        else
                        {
                            infoItems[6] = KifuUtil.SFENPvToPSN(item, currMoveKyokumen, out success);
                        }
                    }
                    else
                    {
                        infoItems[6] = item;
                    }
                    headerStr = "";
                }
                else if (headerStr.Equals("nps"))
                {
                    infoItems[7] = DigitGroupUtil.SeparateNumberString(item, digitGroup);
                    headerStr = "";
                }
                else if (headerStr.Equals("hashfull"))
                {
                    // Drops the last character of the value and adds "%". Example: "523" shows
                    // "52%", and a single digit such as "7" shows "0%".
                    string tempStr = item.Substring(0, item.Length - 1);
                    if (tempStr.Equals(""))
                    {
                        tempStr = "0";
                    }
                    infoItems[8] = tempStr + "%";
                    headerStr = "";
                }
                else if (headerStr.Equals("multipv"))
                {
                    int num;
                    // Only a positive parsed number tags the line. Otherwise Tag stays 0 and
                    // IsTagSet stays false.
                    if (int.TryParse(item, out num) && (num > 0))
                    {
                        multiPV = num;
                        Tag = multiPV;
                        IsTagSet = true;
                    }
                    headerStr = "";
                }
                else if (headerStr.Equals("string"))
                {
                    // Everything after the first " string " in the raw line becomes the pv text
                    // with its spacing kept, and parsing stops there.
                    int pos = line.IndexOf(" string ") + " string ".Length;
                    infoItems[5] = line.Substring(pos);
                    return;
                }
            }
        }

        public string GetInfoItem(InfoItem item)
        {
            return infoItems[(int)item];
        }

        public bool ItemExists(InfoItem item)
        {
            // An empty string counts as absent. The parsing constructor fills every entry with ""
            // first, so a missing item never reads as null.
            return !infoItems[(int)item].Equals("");
        }

        public int GetMultiPV()
        {
            return multiPV;
        }

        public int GetScore()
        {
            return score;
        }

        public bool GetScoreSet()
        {
            return scoreSet;
        }

        public string GetPvStr()
        {
            return pvStr;
        }
    }

    /// <summary>
    /// Holds the controller's own list reference, so the row count always reflects the current
    /// list.
    /// </summary>
    public class InfoTableViewDataSource : NSTableViewDataSource
    {
        public List<ThinkInfo> thinkInfoList;

        public InfoTableViewDataSource(List<ThinkInfo> list)
        {
            thinkInfoList = list;
        }

        public override nint GetRowCount(NSTableView tableView)
        {
            return thinkInfoList.Count;
        }
    }

    public class InfoTableViewDelegate : NSTableViewDelegate
    {
        private InfoTableViewDataSource dataSource;

        public InfoTableViewDelegate(InfoTableViewDataSource source)
        {
            dataSource = source;
        }

        /// <summary>
        /// Cells are reused through MakeView by column identifier. Time, depth, nodes and score use
        /// a monospaced number font, and bound uses its own font. An unknown identifier returns
        /// null.
        /// </summary>
        public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            NSTableCellView view = (NSTableCellView)tableView.MakeView(tableColumn.Identifier, this);

            if (tableColumn.Identifier.Equals("Time") || tableColumn.Identifier.Equals("Depth") ||
                tableColumn.Identifier.Equals("Nodes") || tableColumn.Identifier.Equals("Score"))
            {
                view.TextField.Font = FontUtil.MonoNumberFont;
            }
            else if (tableColumn.Identifier.Equals("Bound"))
            {
                view.TextField.Font = FontUtil.MonoBoundFont;
            }

            switch (tableColumn.Identifier)
            {
                case "Time":
                    view.TextField.StringValue = dataSource.thinkInfoList[(int)row].GetInfoItem(InfoItem.Time);
                    return view;
                case "Depth":
                    view.TextField.StringValue = dataSource.thinkInfoList[(int)row].GetInfoItem(InfoItem.Depth);
                    return view;
                case "Nodes":
                    view.TextField.StringValue = dataSource.thinkInfoList[(int)row].GetInfoItem(InfoItem.Nodes);
                    return view;
                case "Score":
                    view.TextField.StringValue = dataSource.thinkInfoList[(int)row].GetInfoItem(InfoItem.Score);
                    return view;
                case "Bound":
                    view.TextField.StringValue = dataSource.thinkInfoList[(int)row].GetInfoItem(InfoItem.Bound);
                    return view;
                case "Pv":
                    view.TextField.StringValue = dataSource.thinkInfoList[(int)row].GetInfoItem(InfoItem.Pv);
                    return view;
                default:
                    return null;
            }
        }
    }

    /// <summary>
    /// Shared by this controller and the analyze result controller, either of which may be null. On
    /// close, only the info controller is notified.
    /// </summary>
    public class PvMenuDelegate : NSMenuDelegate
    {
        private InfoViewController infoViewController;
        private AnalyzeGameResultViewController analyzeGameResultViewController;

        public PvMenuDelegate(InfoViewController info, AnalyzeGameResultViewController analyze)
        {
            infoViewController = info;
            analyzeGameResultViewController = analyze;
        }

        public override void MenuWillOpen(NSMenu menu)
        {
            if (infoViewController != null)
            {
                infoViewController.SetPvMenu();
            }
            if (analyzeGameResultViewController != null)
            {
                analyzeGameResultViewController.SetPvMenu();
            }
        }

        public override void MenuDidClose(NSMenu menu)
        {
            if (infoViewController != null)
            {
                infoViewController.PvMenuClosed();
            }
        }

        public override void MenuWillHighlightItem(NSMenu menu, NSMenuItem item)
        {
        }
    }

}
