/*
 * Shows an engine's thinking: AddInfo turns each info line into a ThinkInfo and inserts it, newest
 * first and ordered by MultiPV, into thinkInfoList, which backs the table, and it refreshes the
 * depth, nodes, NPS and hashfull labels. Per-MultiPV score and PV strings go into arrays indexed
 * by MultiPV number, with slot 0 for the best or only line. GetMovedMultiPV matches moveStr
 * against each line's first move, so GetScore, GetCSAPvStr and GetLastInfo report the line of the
 * move actually played. SetPvMenu captures the clicked row when the context menu opens, and table
 * reloads are held back until PvMenuClosed. ClearAllInfo and ClearCurrentInfoAndList reset this
 * state.
 */
using System;
using Foundation;
using AppKit;
using System.Collections.Generic;

namespace ShogidokoroApple {
    public partial class InfoViewController : NSViewController {
        /// <summary>
        /// Lets ViewWillAppear set up the table and fonts only once.
        /// </summary>
        private bool firstAppear = true;
        private bool isJapanese;
        private List<ThinkInfo> thinkInfoList = new List<ThinkInfo>();
        private MainViewController mainViewController;
        /// <summary>
        /// The move number of the last AddInfo, or -1 after a clear; SetPvMenu compares it with the
        /// main view's move number.
        /// </summary>
        private int tesu = -1;
        private bool scoreSet;
        /// <summary>
        /// Marks which MultiPV numbers have arrived since the last reset; the loops read from index
        /// 1, since index 0 is never set.
        /// </summary>
        private bool[] multiPvArray = new bool[600];
        private int multiPvMax;
        /// <summary>
        /// Score per MultiPV number; slot 0 copies the top line, or takes the score directly when
        /// MultiPV is 0.
        /// </summary>
        private int[] scoreArray = new int[600];
        private string[] pvStrArray = new string[600];
        private string moveStr = "";
        private bool pvMenuOpened;
        /// <summary>
        /// Set when data arrived while the context menu was open, so PvMenuClosed knows a reload is
        /// still owed.
        /// </summary>
        private bool pvUpdated;
        private ThinkInfo copiedInfo;
        private string copiedAllLines = "";

        public InfoViewController(IntPtr handle) : base(handle) {
        }

        /// <summary>
        /// The menu delegate is attached here rather than in ViewWillAppear, so Init must be called
        /// for the context menu to work.
        /// </summary>
        public void Init(MainViewController viewController) {
            mainViewController = viewController;

            pvMenu.Delegate = new PvMenuDelegate(this);
        }

        public override void ViewWillAppear() {
            base.ViewWillAppear();

            if (firstAppear) {
                firstAppear = false;
            } else {
                return;
            }

            isJapanese = Properties.Resources.Language.Equals("Japanese");

            // The data source keeps a reference to thinkInfoList, so the inserts and clears below
            // show up after ReloadData.
            InfoTableViewDataSource dataSource = new InfoTableViewDataSource(thinkInfoList);
            infoTableView.DataSource = dataSource;
            infoTableView.Delegate = new InfoTableViewDelegate(dataSource);

            depthLabel.Font = FontUtil.MonoNumberSmallFont;
            nodesLabel.Font = FontUtil.MonoNumberSmallFont;
            npsLabel.Font = FontUtil.MonoNumberSmallFont;
            hashFullLabel.Font = FontUtil.MonoNumberSmallFont;

            // TableViewのヘッダのセルは左寄せなので，PVだけ右寄せにする．
            NSTableColumn pvColumn = infoTableView.TableColumns()[4];
            CustomHeaderCell headerCell = new CustomHeaderCell();
            headerCell.AttributedStringValue = pvColumn.HeaderCell.AttributedStringValue;
            pvColumn.HeaderCell = headerCell;
        }

        public void AddInfo(int currTesu, string line, string ponderStr, string moveStr,
          Kyokumen kyokumen, byte engineTurn, bool reverseGoteScore, int digitGroup) {
            tesu = currTesu;

            ThinkInfo info = new ThinkInfo(line, ponderStr, moveStr, kyokumen,
              isJapanese, engineTurn, reverseGoteScore, digitGroup);

            // Only lines carrying " pv " or " string " become table rows; other lines only update
            // the labels further down.
            if ((line.IndexOf(" pv ") != -1) || (line.IndexOf(" string ") != -1)) {
                // MultiPVか?
                int multiPV = info.GetMultiPV();

                // 今までのmultiPVと今回のmultiPVの並びが違っていたら，
                // 最善手が切り替わったものとみなして空行を挿入して表現する．
                bool newLine = false;
                if (multiPvArray[multiPV]) {
                    int numInUse = 0;
                    for (int i = 1; i <= multiPvMax; ++i) {
                        if (multiPvArray[i]) {
                            ++numInUse;
                            if (numInUse > 1) {
                                newLine = true;
                                break;
                            }
                        }
                    }
                    multiPvArray = new bool[600];
                }
                if (multiPV > 0) {  // MultiPV ON
                    multiPvArray[multiPV] = true;
                    if (multiPV > multiPvMax) {
                        multiPvMax = multiPV;
                    }
                }

                if (newLine) {
                    // The separator is an empty ThinkInfo at the top and is added only when the
                    // table already has rows.
                    if (infoTableView.RowCount > 0) {
                        ThinkInfo dummyInfo = new ThinkInfo();
                        thinkInfoList.Insert(0, dummyInfo);
                    }
                }

                // MultiPVが若いものから並ぶようにする．
                int insertPos = thinkInfoList.Count;
                for (int i = 0; i < thinkInfoList.Count; ++i) {
                    int tag = thinkInfoList[i].Tag;
                    if ((thinkInfoList[i].IsTagSet == false) || (tag == -1) || (multiPV <= tag)){
                        insertPos = i;
                        break;
                    }
                }
                thinkInfoList.Insert(insertPos, info);

                // While the menu is open the reload is deferred and only flagged, then done by
                // PvMenuClosed.
                if (pvMenuOpened == false) {
                    infoTableView.ReloadData();
                } else if (pvUpdated == false) {
                    pvUpdated = true;
                }

                // When multiPV is 0, a line without a score or with an empty PV leaves the stored
                // values as they were.
                if (multiPV > 0) {
                    scoreArray[multiPV] = info.GetScore();
                    pvStrArray[multiPV] = info.GetPvStr();
                } else {
                    // なぜかMultiPVをOFFにしても，srringはMultiPV付きで来ることがあるので対処．
                    if (info.GetScoreSet()) {
                        scoreArray[0] = info.GetScore();
                    }
                    string pvStrFromString = info.GetPvStr();
                    if (pvStrFromString.Equals("") == false) {
                        pvStrArray[0] = pvStrFromString;
                    }
                }

                // A line inserted at the top is the current best, so slot 0 mirrors it; scoreSet,
                // once true, stays true until ClearCurrentInfoAndList.
                if (insertPos == 0) {
                    if (scoreSet == false) {
                        scoreSet = info.GetScoreSet();
                    }
                    if (multiPV > 0) {
                        scoreArray[0] = scoreArray[multiPV];
                        pvStrArray[0] = pvStrArray[multiPV];
                    }
                }
            }

            if (info.ItemExists(InfoItem.Depth)) {
                depthLabel.StringValue = Properties.Resources.InfoDepth + info.GetInfoItem(InfoItem.Depth);
            }
            if (info.ItemExists(InfoItem.Nodes)) {
                nodesLabel.StringValue = Properties.Resources.InfoNodes + info.GetInfoItem(InfoItem.Nodes);
            }
            if (info.ItemExists(InfoItem.CurrMove)) {
                currMoveLabel.StringValue =
                  Properties.Resources.InfoCurrentMove + info.GetInfoItem(InfoItem.CurrMove);
            }
            if (info.ItemExists(InfoItem.Nps)) {
                npsLabel.StringValue = Properties.Resources.InfoNPS + info.GetInfoItem(InfoItem.Nps);
            }
            if (info.ItemExists(InfoItem.HashFull)) {
              hashFullLabel.StringValue = Properties.Resources.InfoHashfull + info.GetInfoItem(InfoItem.HashFull);
            }
        }

        /// <summary>
        /// 読み筋の1手目を表示するとき，agreeが有効な手であればtrue，そうでなければfalseを返す．
        /// </summary>
        public bool SetPonderInfo(Kyokumen kyokumen, Te te, string bestmoveStr, string ponderStr,
                                  bool animateMove, ref string shownPonderStr) {
            // An empty ponder string resets the label and returns false. Otherwise the ponder is
            // read in a copy of the position after te, and its first move is checked against the
            // legal moves. A valid ponder is turned into KIF (Japanese) or PSN text, and that
            // conversion's result replaces ret; an invalid one is shown raw. The label changes
            // only when animateMove is false, but shownPonderStr is always set.
            if (ponderStr.Equals("")) {
                ponderLabel.StringValue = Properties.Resources.InfoPonder;
                return false;
            }

            Kyokumen kyokumen2 = new Kyokumen(kyokumen);
            kyokumen2.Move(te);
            Te firstTe = KifuUtil.SFENMoveStringToTe(ponderStr, kyokumen2);
            Te[] movesTe = new Te[600];
            int num = kyokumen2.MakeLegalMoves(movesTe);
            bool ret = MoveUtil.IsMoveValid(firstTe, movesTe, num);
            if (ret) {
                if (isJapanese) {
                    shownPonderStr = KifuUtil.SFENPvToKIF(ponderStr, kyokumen2, bestmoveStr, out ret);
                } else {
                    shownPonderStr = KifuUtil.SFENPvToPSN(ponderStr, kyokumen2, out ret);
                }
            } else {
                shownPonderStr = ponderStr;
            }
            if (animateMove == false) {
                ponderLabel.StringValue = Properties.Resources.InfoPonder + shownPonderStr;
            }
            return ret;
        }

        /// <summary>
        /// Webサーバ対局用．文字列そのままで表示させたい場合．
        /// 対局者名を表示する際に，先後いずれが指しているかの表示も省いている．
        /// </summary>
        public void SetPonderInfo(string str) {
            ponderLabel.StringValue = Properties.Resources.InfoPonder + str;
        }

        public void ClearAllInfo() {
            nameLabel.StringValue = "";
            ToolTipUtil.SetToolTipIfNeeded(nameLabel);
            npsLabel.StringValue = Properties.Resources.InfoNPS;
            hashFullLabel.StringValue = Properties.Resources.InfoHashfull;
            tesu = -1;
            moveStr = "";

            multiPvMax = 0;

            // multiPvMax is reset only here, not in ClearCurrentInfoAndList.
            ClearCurrentInfoAndList(true);
        }

        public void ClearCurrentInfoAndList(bool clearPonder) {
            if (clearPonder) {
                ponderLabel.StringValue = Properties.Resources.InfoPonder;
            }
            currMoveLabel.StringValue = Properties.Resources.InfoCurrentMove;
            depthLabel.StringValue = Properties.Resources.InfoDepth;
            nodesLabel.StringValue = Properties.Resources.InfoNodes;

            thinkInfoList.Clear();
            infoTableView.ReloadData();

            // New arrays drop every flag, score and PV from the previous search.
            multiPvArray = new bool[600];
            scoreArray = new int[600];  // scoreArrayは0クリアしないとバグる．
            scoreSet = false;
            pvStrArray = new string[600];
        }

        public void ClearPonderInfo() {
            ponderLabel.StringValue = Properties.Resources.InfoPonder;
        }

        public void SetEngineName(string name, byte whichSide) {
            ClearAllInfo();
            // Only 16 and 32 add a side prefix; any other value shows the bare name.
            if (whichSide == 16) {
                nameLabel.StringValue = Properties.Resources.InfoSente;
            } else if (whichSide == 32) {
                nameLabel.StringValue = Properties.Resources.InfoGote;
            }
            nameLabel.StringValue += name;
            ToolTipUtil.SetToolTipIfNeeded(nameLabel);
        }

        /// <summary>
        /// 今の局面に対する評価値を返す．
        /// </summary>
        public int GetScore() {
            // Returns the score of the line whose first move equals moveStr, or slot 0 when none
            // matches.
            return scoreArray[GetMovedMultiPV()];
        }

        public bool IsScoreSet() {
            return scoreSet;
        }

        public void SetMoveString(string str) {
            moveStr = str;
        }

        /// <summary>
        /// moveStrに一致する手を指していたPVを返す．なければ最善手(MultiPVはOFFの状態)．
        /// </summary>
        private int GetMovedMultiPV() {
            // For example, with moveStr "7g7f" and pvStrArray[2] "7g7f 3c3d", this returns 2; it
            // returns 0 when nothing matches or MultiPV is off.
            int multiPv = 0;
            for (int i = 1; i <= multiPvMax; ++i) {
                if (multiPvArray[i]) {
                    string[] pvArray = pvStrArray[i].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if ((pvArray.Length > 0) && pvArray[0].Equals(moveStr)) {
                        multiPv = i;
                        break;
                    }
                }
            }
            return multiPv;
        }

        /// <summary>
        /// 現在のMultiPvにおける先頭の読み筋を，起こりうる手順に限定して返す．
        /// </summary>
        public string GetCSAPvStr(Kyokumen kyokumen, Te firstTe) {
            // The first PV move must equal firstTe and is not written out; the moves after it are
            // added as CSA moves with turn signs, separated by spaces. The walk stops at the first
            // move that cannot be parsed, is illegal or differs from firstTe. For example, "7g7f
            // 3c3d 2g2f" with firstTe 7g7f gives two CSA moves.
            string pvStr = pvStrArray[GetMovedMultiPV()];
            if (string.IsNullOrEmpty(pvStr)) {
                return "";
            }
            string strCSA = "";
            Kyokumen kyokumen2 = new Kyokumen(kyokumen);
            Te[] movesTe = new Te[600];
            int index = 0;
            foreach (string str in pvStr.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)) {
                Te te = KifuUtil.SFENMoveStringToTe(str, kyokumen2);
                if (te == null) {
                    break;
                }
                int num = kyokumen2.MakeLegalMoves(movesTe);
                bool ret = MoveUtil.IsMoveValid(te, movesTe, num);
                if (ret == false) {
                    break;
                }
                if (index == 0) {
                    if (firstTe.Equals(te) == false) {
                        break;
                    }
                } else {
                    if (strCSA.Equals("") == false) {
                        strCSA += " ";
                    }
                    string teban = te.CSATebanSign();
                    strCSA += teban + KifuUtil.MoveToCSAString(te);
                }
                ++index;
                // Each move is played on the copy so the next one is parsed and checked in the
                // resulting position.
                kyokumen2.Move(te);
            }
            return strCSA;
        }

        /// <summary>
        /// The ref strings are read as they come in, and empty means not yet found. Rows are
        /// scanned newest first, skipping separators. A row whose tag matches the played MultiPV
        /// wins outright; otherwise the first row with a score fills all three strings, and an
        /// earlier row may supply pvStr alone. With MultiPV 0 the scan stops at the first score.
        /// </summary>
        public void GetLastInfo(ref string scoreStr, ref string boundStr, ref string pvStr) {
            int movedMultiPV = GetMovedMultiPV();

            foreach (ThinkInfo info in thinkInfoList) {
                if (info.Tag == -1) {
                    continue;
                }
                if ((movedMultiPV > 0) && (info.Tag == movedMultiPV)) {
                    scoreStr = info.GetInfoItem(InfoItem.Score);
                    boundStr = info.GetInfoItem(InfoItem.Bound);
                    pvStr = info.GetInfoItem(InfoItem.Pv);
                    break;
                }
                if (scoreStr.Equals("") && (info.GetInfoItem(InfoItem.Score).Equals("") == false)) {
                    scoreStr = info.GetInfoItem(InfoItem.Score);
                    boundStr = info.GetInfoItem(InfoItem.Bound);
                    pvStr = info.GetInfoItem(InfoItem.Pv);
                } else if (pvStr.Equals("")) {
                    pvStr = info.GetInfoItem(InfoItem.Pv);
                }
                if ((movedMultiPV == 0) && (scoreStr.Equals("") == false)) {
                    break;
                }
            }
        }

        partial void addPvToBranchMenuItem_Click(NSObject sender) {
            // ClickedRow is -1 when the menu opened outside a row; otherwise copiedInfo holds the
            // row captured by SetPvMenu.
            if (infoTableView.ClickedRow == -1) {
                return;
            }
            mainViewController.AddPvToBranch(copiedInfo.GetInfoItem(InfoItem.Pv), true);
        }

        partial void pvCopyAllMenuItem_Click(NSObject sender) {
            // Copies the text of every row built when the menu opened, not the current rows.
            PasteboardUtil.SetText(copiedAllLines);
        }

        partial void pvCopyMenuItem_Click(NSObject sender) {
            if (infoTableView.ClickedRow == -1) {
                return;
            }
            PasteboardUtil.SetText(GetLine(copiedInfo));
        }

        public void SetPvMenu() {
            // The menu is cancelled when no row was clicked, or when the main view is neither
            // changeable nor in analyze mode.
            int row = (int)infoTableView.ClickedRow;
            if (row == -1) {
                pvMenu.CancelTracking();
                return;
            }
            if (mainViewController.IsChangeableMode() == false &&
                    mainViewController.BoardMode != BoardMode.Analyze) {
                pvMenu.CancelTracking();
                return;
            }

            ThinkInfo info = thinkInfoList[row];
            // Copy is disabled on separators. Adding to the branch needs the info's move number to
            // equal the main view's current one and the PV to be valid there.
            pvCopyMenuItem.Enabled = (info.Tag != -1);
            addPvToBranchMenuItem.Enabled = ((tesu == mainViewController.GetTesu()) &&
                mainViewController.IsPvValid(info.GetInfoItem(InfoItem.Pv), tesu, true));
            pvMenuOpened = true;
            copiedInfo = thinkInfoList[row];
            copiedAllLines = "";
            foreach (ThinkInfo item in thinkInfoList) {
                copiedAllLines += GetLine(item) + Environment.NewLine;
            }
        }

        /// <summary>
        /// For example, score "123", an empty bound and PV "7g7f" give "[123] 7g7f"; a separator
        /// gives "----".
        /// </summary>
        private string GetLine(ThinkInfo item) {
            string str;
            if (item.Tag == -1) {
                str = "----";
            } else {
                str = string.Format("[{0}{1}] {2}",
                    item.GetInfoItem(InfoItem.Score), item.GetInfoItem(InfoItem.Bound),
                    item.GetInfoItem(InfoItem.Pv));
            }
            return str;
        }

        public void PvMenuClosed() {
            pvMenuOpened = false;
            // Performs the reload that AddInfo held back while the menu was open.
            if (pvUpdated) {
                infoTableView.ReloadData();
                pvUpdated = false;
            }
        }
    }
}
