/*
 * Kifu keeps one game record as three parallel lists (kyokumenList, moveList, timeList) around a
 * working Kyokumen, and converts it to and from KIF, KI2, CSA, PSN, PSN2 and SFEN text. Readers
 * split the text into lines and hand each line to a per-format parser. The parser fills the names
 * and gameInfo, builds the start position in kyokumen, and appends entries through AddMove once
 * each Te passes a check against the legal set held in possibleMoveArray and possibleMoves.
 * Branches live as KifuInfo objects in kifuInfoList; the KIF and PSN writers pass the shared lists
 * to ApplyTo before walking each branch. InitializeBoard must run before the first AddMove so that
 * element 0 of kyokumenList is the start position.
 */
using System;
using System.Collections.Generic;

namespace ShogidokoroApple
{
    /// <summary>
    /// 棋譜クラス
    /// </summary>
    public class Kifu
    {
        /// <summary>
        /// 現在の局面
        /// </summary>
        private Kyokumen kyokumen = new Kyokumen();
        /// <summary>
        /// 平手からの登録済み棋譜分の局面のリスト
        /// 棋譜が空ならsiz=0
        /// それ以外は痕跡として現在の局面もリストに含む
        /// </summary>
        private List<Kyokumen> kyokumenList = new List<Kyokumen>();
        /// <summary>
        /// 平手からの登録済み棋譜分の指し手のリスト
        /// kyokumenList.size()=moveList.size @ if moveList.size > 0
        ///                                    = 0 @ else
        /// </summary>
        private List<Te> moveList = new List<Te>();
        /// <summary>
        /// 平手からの登録済み棋譜分の思考時間のリスト
        /// kyokumenList.size() = timeList.size @ if kyokumenList.size() > 0
        ///                                      = 0 @ else
        /// </summary>
        private List<int> timeList = new List<int>();

        /// <summary>
        /// 棋譜読み込み途中で変化追加対象の棋譜情報がある時にnon-null
        /// </summary>
        private KifuInfo varKifuInfo;

        /// <summary>
        /// 先手の名前
        /// </summary>
        private string senteName = "";
        /// <summary>
        /// 後手の名前
        /// </summary>
        private string goteName = "";

        /// <summary>
        /// 本譜があるかと変化(枝分かれ)がある場合に使用。
        /// 本譜情報のみ登録されたリストを返す場合がある。
        /// </summary>
        private List<KifuInfo> kifuInfoList = new List<KifuInfo>();

        /// <summary>
        /// 棋戦などの情報
        /// </summary>
        private GameInfo gameInfo = new GameInfo();

        /// <summary>
        /// 可能な手を格納する配列
        /// </summary>
        private Te[] possibleMoveArray = new Te[600];
        /// <summary>
        /// 可能な手の数
        /// </summary>
        private int possibleMoves = 0;
        /// <summary>
        /// 棋譜オブジェクトを生成する。
        /// </summary>
        public Kifu()
        {
            // Fills the legal-move buffer for the default-constructed kyokumen, so possibleMoves
            // matches the working position before any reader checks its first Te against it.
            possibleMoves = kyokumen.MakeLegalMoves(possibleMoveArray);

            // Starts kifuInfoList with one new KifuInfo and lets it set the three lists, so an
            // object built this way always has at least one branch for the KIF and PSN writers to
            // loop over.
            InitKifuInfoList();
        }

        /// <summary>
        /// 棋譜の勉強会などで勉強会の棋譜情報を引き継ぐ Kifu オブジェクトを生成する。
        /// </summary>
        /// <param name="kInfoList">本譜情報のリスト</param>
        /// <param name="currNum">現在の本譜情報の手数</param>
        /// <param name="sName">先手の名前</param>
        /// <param name="gName">後手の名前</param>
        /// <param name="info">対局時の情報</param>
        public Kifu(List<KifuInfo> kInfoList, int currNum, string sName, string gName, GameInfo info)
        {
            // The caller's list object itself is stored, not a new list, so branches that a later
            // read adds to kifuInfoList also appear in the caller's list.
            kifuInfoList = kInfoList;
            senteName = sName;
            goteName = gName;
            gameInfo = info;
            // currNum chooses which KifuInfo sets kyokumenList, moveList and timeList through
            // ApplyTo. It must be a valid index into kInfoList, or the indexer throws
            // ArgumentOutOfRangeException.
            kifuInfoList[currNum].ApplyTo(ref kyokumenList, ref moveList, ref timeList);
            if (kyokumenList.Count > 0)
            {
                // The working kyokumen is rebuilt from element 0, the first position of the
                // applied record, not from its last one. If ApplyTo leaves the list empty,
                // kyokumen keeps the default construction from its field initializer.
                kyokumen = new Kyokumen(kyokumenList[0]);
            }
        }

        /// <summary>
        /// 局面の勉強会でセカンドウィンドウの棋譜を生成する。
        /// </summary>
        /// <param name="k">現在の局面</param>
        /// <param name="sName">先手の名前</param>
        /// <param name="gName">後手の名前</param>
        public Kifu(Kyokumen k, string sName, string gName)
        {
            // Only the working Kyokumen and the names are set, so kyokumenList and kifuInfoList
            // stay empty. The MakeBoard* writers read kyokumen directly and still produce a
            // position, while writers that walk kyokumenList stop after their header lines.
            // HasData is then true only if a name is non-empty.
            kyokumen = new Kyokumen(k);
            senteName = sName;
            goteName = gName;
        }

        /// <summary>
        /// 本譜情報のリストを初期化する。
        /// </summary>
        private void InitKifuInfoList()
        {
            // Clearing first means repeated calls leave exactly one KifuInfo, which the KIF and
            // PSN writers treat as the first branch to print.
            kifuInfoList.Clear();
            KifuInfo main = new KifuInfo();
            kifuInfoList.Add(main);
            // The new KifuInfo is applied to the working lists, so they take whatever state an
            // empty KifuInfo gives them.
            main.ApplyTo(ref kyokumenList, ref moveList, ref timeList);
        }

        /// <summary>
        /// 平手初期局面にする。
        /// </summary>
        private void InitializeBoard()
        {
            // Only kyokumenList is cleared, and moveList and timeList keep their contents. The
            // three lists therefore stay aligned only if no Te has been added yet, which is why
            // the readers call this only when moveList is still empty or kyokumenList has no
            // element.
            kyokumenList.Clear();
            // Init runs on the working kyokumen, which a reader may already have filled from
            // header lines. The state Init leaves becomes the stored start.
            kyokumen.Init();
            // Element 0 is a new Kyokumen constructed from the working one. InvalidReason, the
            // header writers and MakeKifuSFENString all read the start position from this element.
            kyokumenList.Add(new Kyokumen(kyokumen));
            // The legal set is rebuilt for the start position, because every reader's IsMoveValid
            // check on the first Te compares against it.
            possibleMoves = kyokumen.MakeLegalMoves(possibleMoveArray);
        }

        /// <summary>
        /// 棋譜の内容を返す。
        /// 引数リストの各パラメータには格納先を渡して、出力で値を受け取る。
        /// </summary>
        public void GetKifuContent(out List<KifuInfo> kInfoList, out string sName, out string gName)
        {
            // Hands out the live list and not a new one, so any change the caller makes to
            // kInfoList also changes this object.
            kInfoList = kifuInfoList;
            sName = senteName;
            gName = goteName;
        }

        /// <summary>
        /// 指し手が登録済みならtrueを返す。
        /// </summary>
        public bool HasData()
        {
            // A record with no positions still counts as having data when either name is
            // non-empty. One example is an object from the three-argument constructor that was
            // given a name.
            return kyokumenList.Count > 0
                || !senteName.Equals("")
                || !goteName.Equals("");
        }

        /// <summary>
        /// 棋譜の対局情報を返す。
        /// </summary>
        public GameInfo GetGameInfo()
        {
            // Returns the same GameInfo instance that the readers fill and the header writers
            // read, so a caller's edits to it show up in later output.
            return gameInfo;
        }

        /// <summary>
        /// 棋譜のエラー状態を文字列で返す。
        /// エラーがなければnullを返す。
        /// </summary>
        public string InvalidReason()
        {
            // null means no problem was found. With an empty kyokumenList there is nothing to
            // check, so null is returned.
            string reason = null;
            if (kyokumenList.Count > 0)
            {
                // Only element 0, the start position, is checked. Positions reached by later
                // entries are not examined here.
                reason = kyokumenList[0].IsKomaCountValid();
                if (reason == null)
                {
                    // Position rules are checked only after the piece count passes, so the first
                    // failing check supplies the returned reason.
                    reason = kyokumenList[0].IsPositionValid(BoardMode.Normal);
                }
            }
            return reason;
        }

        /// <summary>
        /// 平手より開始している局面と指し手を含んだ棋譜を文字列に書き出す。
        /// </summary>
        public string MakeKifuKIFString(bool isUTF8)
        {
            // The header is built from the lists as they stand before any branch is applied. Each
            // KifuInfo is then written in list order starting at its StartIndex, and
            // MakeKifuKIFMoveLine adds a 変化 line for any StartIndex other than 0.
            string str = this.MakeKifuKIFHeaderString(isUTF8);
            foreach (KifuInfo kInfo in kifuInfoList)
            {
                // Each call passes the working lists to ApplyTo before walking them, so after the
                // loop the lists hold what the last KifuInfo applied.
                str += MakeKifuKIFMoveLine(kInfo, kInfo.StartIndex);
            }
            return str;
        }
        /// <summary>
        /// 棋譜の一部分をKIF形式ファイルに書き出す。
        /// </summary>
        /// <param name="kifuInfo">棋譜</param>
        /// <param name="isUTF8">UTF-8で保存する</param>
        public string MakeKifuKIFString(KifuInfo kifuInfo, bool isUTF8)
        {
            // A start index of 0 writes every position of the given KifuInfo with no 変化 line, so a
            // branch comes out as a standalone record. The header is evaluated first and reads the
            // lists as they were before this KifuInfo is applied.
            return MakeKifuKIFHeaderString(isUTF8) + MakeKifuKIFMoveLine(kifuInfo, 0);
        }
        /// <summary>
        /// Builds the optional game-info lines shared by the KIF and KI2 writers. Each line is
        /// written only when its GameInfo field is not the empty string.
        /// </summary>
        public string MakeKifuKIFGameInfoString()
        {
            string str = "";

            // The fields are compared with Equals, so a null field would throw
            // NullReferenceException instead of being skipped.
            if (!gameInfo.StartTime.Equals(""))
            {
                str = str + "開始日時：" + gameInfo.StartTime + Environment.NewLine;
            }
            if (!gameInfo.EndTime.Equals(""))
            {
                str = str + "終了日時：" + gameInfo.EndTime + Environment.NewLine;
            }
            if (!gameInfo.Event.Equals(""))
            {
                str = str + "棋戦：" + gameInfo.Event + Environment.NewLine;
            }
            if (!gameInfo.Site.Equals(""))
            {
                str = str + "場所：" + gameInfo.Site + Environment.NewLine;
            }
            if (!gameInfo.Opening.Equals(""))
            {
                str = str + "戦型：" + gameInfo.Opening + Environment.NewLine;
            }
            return str;
        }

        /// <summary>
        /// KIFファイルのヘッダ行を生成する。
        /// </summary>
        /// <param name="isUTF8"> UTF-8で保存する際にtrue</param>
        /// <returns></returns>
        public string MakeKifuKIFHeaderString(bool isUTF8)
        {
            string str = "";
            // The encoding marker comes before the two comment lines, so it is the first line of
            // the output.
            if (isUTF8)
            {
                //	UTF-8(BOMなし)で保存する場合に、予めUTF-8である情報を追記しておくことで、
                //	他の将棋ソフトでもUTF-8(BOMなし)で読み込むことが出来る。
                str = str + "#KIF version=2.0 encoding=UTF-8" + Environment.NewLine;
            }
            // These two lines are written in every case, even for an empty record.
            str = str + "# KIF形式棋譜ファイル" + Environment.NewLine;
            str = str + "# Generated by Shogidokoro" + Environment.NewLine;

            // With no positions the header ends after the comment lines, with no game info, names
            // or column heading, because the code below reads element 0.
            if (kyokumenList.Count == 0)
            {
                return str;
            }
            str += MakeKifuKIFGameInfoString();
            // The handicap type is read from the start position. A known type writes a 手合割 line
            // instead of a board, and any known type other than Hirate switches the side labels to
            // 下手 and 上手.
            Teaiwari th = kyokumenList[0].GetTeaiwari();
            string senteStr = "先手";
            string goteStr = "後手";
            if (th != Teaiwari.Unknown)
            {
                str = str + "手合割：" + KifuUtil.GetTeaiwariString(th) + Environment.NewLine;
                if (th != Teaiwari.Hirate)
                {
                    senteStr = "下手";
                    goteStr = "上手";
                }
            }
            else
            {
                // For an unrecognised start, the board is drawn from the working kyokumen and not
                // from element 0. It therefore shows whatever position kyokumen holds when the
                // method is called.
                str += kyokumen.GetKIFString(false);
            }
            // Both name lines are written even when the names are empty, so once a position exists
            // the KIF header always has both side lines.
            str = str + senteStr + "：" + senteName + Environment.NewLine;
            str = str + goteStr + "：" + goteName + Environment.NewLine;
            // The column heading closes the header. Entry lines from MakeKifuKIFMoveLine follow it
            // directly.
            str = str + "手数----指手---------消費時間--" + Environment.NewLine;
            return str;
        }
        //---------------------------------------------------------------
        public string MakeKifuKIFMoveLine(KifuInfo kifuInfo, int startIndex)
        {
            // Writes the entry lines of one KifuInfo, starting at startIndex, with comments and a
            // final ending line when the last entry is a null Te.
            string str = "";
            // A non-zero startIndex marks a branch. A blank line and a 変化 line naming the index
            // come before its entries, which the KIF reader later uses to find the parent.
            if (startIndex != 0)
            {
                str += Environment.NewLine;
                //棋譜に改行を入れることで分岐の開始を分かり易くする
                str = str + "変化：" + startIndex.ToString() + "手" + Environment.NewLine;
            }

            // The working lists are set from the given KifuInfo first. Positions before startIndex
            // are still walked so that the running times and prevTe are correct when output
            // begins.
            kifuInfo.ApplyTo(ref kyokumenList, ref moveList, ref timeList);
            Te prevTe = null;
            // Running totals per side. Each entry's time is added to the total of its own side,
            // and that side's total is printed with the entry. E.g. times 10 (sente), 5 (gote) and
            // 7 (sente) give a total of 17 on the third entry.
            int senteTime = 0, goteTime = 0;
            for (int i = 0; i < kyokumenList.Count; i++)
            {
                // Position i is reached by moveList[i-1] with time timeList[i-1]. Position 0 has
                // no entry before it, so only its comment can be written.
                if (i > 0)
                {
                    Te te = moveList[i - 1];
                    int time = timeList[i - 1];
                    senteTime += te.IsSente ? time : 0;
                    goteTime += te.IsGote ? time : 0;

                    //	続けて出力した場合の差分を米印付きの対局単位で出力する。
                    if (i >= startIndex)
                    {
                        // Entries before startIndex are not printed but still update prevTe and
                        // the totals. E.g. with startIndex 5, printing starts at i = 5, the entry
                        // that produced position 5.
                        str = str + KifuUtil.MoveToString(i, te, prevTe, time, te.IsSente ? senteTime : goteTime, true)
                            + Environment.NewLine;
                    }
                    // prevTe is passed to MoveToString with the next entry, so it must follow
                    // every entry walked, printed or not.
                    prevTe = te;
                }
                // A comment is written after the entry that produced its position. Comments on
                // skipped positions are left out together with their entries.
                if (i >= startIndex)
                {
                    str += KifuUtil.CommentToFormattedString(kyokumenList[i].Comment, KifuType.KIF);
                }
                // The ending line is added only at the last position, and only when
                // MoveUtil.IsNullMoveLast reports a null Te at the end of moveList.
                if (i == kyokumenList.Count - 1
                    && MoveUtil.IsNullMoveLast(moveList))
                {
                    //  最後の指し手が投了か中断の場合
                    int tesu = MoveUtil.CountRealMoves(moveList);
                    // The side labels for the ending line are chosen from the start position's
                    // handicap type, independent of the header.
                    Teaiwari th = kyokumenList[0].GetTeaiwari();
                    string senteStr = "先手";
                    string goteStr = "後手";
                    // Unlike the header, Unknown keeps 先手 and 後手 here because it falls through
                    // together with Hirate.
                    switch (th)
                    {
                        case Teaiwari.Hirate:
                        case Teaiwari.Unknown:
                            break;
                        default:
                            senteStr = "下手";
                            goteStr = "上手";
                            break;
                    }
                    // The count passed is CountRealMoves over the whole moveList, not the loop
                    // index.
                    string line = KifuUtil.NullMoveToKI2String(moveList[moveList.Count - 1],
                        tesu, senteStr, goteStr);
                    str = str + line + Environment.NewLine;
                }
            }
            return str;
        }
        /// <summary>
        /// 指定局面から開始する盤面を含んだ棋譜を文字列に書き出す。
        /// </summary>
        public string MakeBoardKIFString(bool isKomaochi, Te te, Te prevTe, Kyokumen prevKyokumen, int tesu, bool isUTF8)
        {
            // Writes a single position with names, an optional line about the entry that reached
            // it, and its comment.
            string str = "";
            // The same UTF-8 marker as the KIF header, so readers can tell the encoding.
            if (isUTF8)
            {
                str = str + "#KIF version=2.0 encoding=UTF-8" + Environment.NewLine;
            }
            // The board comes from the working kyokumen. isKomaochi is not derived from the
            // position; it only picks the side labels and the argument to GetKIFString.
            str += kyokumen.GetKIFString(isKomaochi);
            str = str + (isKomaochi ? "下手：" : "先手：") + senteName + Environment.NewLine;
            str = str + (isKomaochi ? "上手：" : "後手：") + goteName + Environment.NewLine;
            // The 手数 line is written only for tesu > 0. ReadKIFLine skips lines that start with
            // 手数＝, so reading this output back does not stumble on it.
            if (tesu > 0)
            {
                string kifStr;
                if (!te.IsNullMove)
                {
                    // A new buffer is allocated and filled with the legal set of prevKyokumen, the
                    // position before te, which MoveToKI2String receives. This replaces the
                    // field's buffer, so afterwards possibleMoves and the buffer describe
                    // prevKyokumen and not kyokumen.
                    possibleMoveArray = new Te[600];
                    possibleMoves = prevKyokumen.MakeLegalMoves(possibleMoveArray);
                    kifStr = KifuUtil.MoveToKI2String(te, prevTe, prevKyokumen, possibleMoves, possibleMoveArray,
                        true);
                }
                else
                {
                    // For a null Te, the mark is chosen from the Te's side and the text comes from
                    // MoveToString. The time it reports through moveTime is not used.
                    kifStr = te.IsSente ? "▲" : "△";
                    int moveTime;
                    kifStr += KifuUtil.MoveToString(te, null, out moveTime);
                }
                // The line has the form 手数＝n  text  まで, with n taken from tesu as given, not
                // counted from any list.
                str = str + String.Format("手数＝{0}  {1}  まで", tesu, kifStr) + Environment.NewLine;
            }
            // Only the working position's comment is written; comments in kyokumenList are not
            // read.
            str += KifuUtil.CommentToFormattedString(kyokumen.Comment, KifuType.KIF);
            return str;
        }

        /// <summary>
        /// KIF形式棋譜文字列を読み込む。
        /// KI2形式と判別した場合に true を返す。
        /// </summary>
        public bool ReadKIFString(string kifuStr)
        {
            // prevTe carries the last accepted Te across lines, because both line parsers read the
            // next Te together with the previous one.
            Te prevTe = null;
            bool stopLoad = false;
            bool isKI2 = false;
            // Lines are split on CRLF, LF or CR, and empty lines are dropped, so blank lines never
            // reach the line parsers.
            string[] lines = kifuStr.Split(new string[] { "\r\n", "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string str in lines)
            {
                string line = str.Trim();

                // The switch to KI2 is one-way. The first trimmed line that starts with ▲, △ or ▽
                // and every later line go to ReadKI2Line.
                if (!isKI2)
                {
                    if (line.StartsWith("▲") || line.StartsWith("△") || line.StartsWith("▽"))
                    {
                        isKI2 = true;
                    }
                }

                if (!isKI2)
                {
                    stopLoad = ReadKIFLine(line, ref prevTe);
                }
                else
                {
                    stopLoad = ReadKI2Line(line, ref prevTe);
                }
                // A true result from either parser ends reading, and whatever was read up to that
                // line stays in the lists.
                if (stopLoad)
                {
                    break;
                }
            }
            // The result only tells which parser handled the last lines, not whether anything was
            // read.
            return isKI2;
        }
        /// <summary>
        /// 行単位のKIF形式棋譜文字列を読み込む。
        /// ロード終了したらtrueを返す。
        /// </summary>
        private bool ReadKIFLine(string line, ref Te prevTe)
        {
            // Lines starting with # are skipped wherever they appear, including between entries.
            if (line.StartsWith("#"))
            {
                //	開始コメントは無視する
                return false;
            }
            // These lines come from MakeBoardKIFString and carry nothing to restore.
            if (line.StartsWith("手数＝"))
            {
                //	現在の手が何手目であるか示す行(局面の勉強会向けの出力として追加した行で、KIFのフォーマットには無い)
                return false;
            }
            // Every header-type case below returns true once moveList is non-empty. A header line
            // after entries is taken as the start of another record and ends loading.
            if (line.StartsWith("|"))
            {
                //	9x9の盤面表示行
                if (moveList.Count > 0)
                {
                    return true;
                }
                // Each board row is parsed into the working kyokumen. kyokumenList is untouched
                // until a holdings line, turn line, comment or first entry calls InitializeBoard.
                kyokumen.ParseDanKIF(line);
            }
            else if (line.StartsWith("開始日時："))
            {
                if (moveList.Count > 0)
                {
                    return true;
                }
                gameInfo.StartTime = line.Substring("開始日時：".Length);
            }
            else if (line.StartsWith("終了日時："))
            {
                if (moveList.Count > 0)
                {
                    return true;
                }
                gameInfo.EndTime = line.Substring("終了日時：".Length);
            }
            else if (line.StartsWith("棋戦："))
            {
                if (moveList.Count > 0)
                {
                    return true;
                }
                gameInfo.Event = line.Substring("棋戦：".Length);
            }
            else if (line.StartsWith("場所："))
            {
                if (moveList.Count > 0)
                {
                    return true;
                }
                gameInfo.Site = line.Substring("場所：".Length);
            }
            else if (line.StartsWith("戦型："))
            {
                if (moveList.Count > 0)
                {
                    return true;
                }
                gameInfo.Opening = line.Substring("戦型：".Length);
            }
            else if (line.StartsWith("先手の持駒：") || line.StartsWith("下手の持駒："))
            {
                if (moveList.Count > 0)
                {
                    return true;
                }
                // The sente/下手 holdings line stores the start through InitializeBoard just below.
                // The gote/上手 line does not, so if only that line appears, a later turn line,
                // comment or first entry stores the start.
                kyokumen.ParseMochigomaKIF(line, Shogidokoro.SENTE_TURN);
                //先手の持駒と後手の持駒は同時に表示されることはないので、
                //どちらか一方で初期局面にする
                InitializeBoard();
            }
            else if (line.StartsWith("後手の持駒：") || line.StartsWith("上手の持駒："))
            {
                if (moveList.Count > 0)
                {
                    return true;
                }
                // Parses into kyokumen only. If element 0 already exists, these holdings reach it
                // only when a later line calls InitializeBoard again.
                kyokumen.ParseMochigomaKIF(line, Shogidokoro.GOTE_TURN);
            }
            else if (line.StartsWith("手合割："))
            {
                //	手合割を解析し盤面を更新する。
                if (moveList.Count > 0)
                {
                    return true;
                }
                //	指し手がまだない場合に限り、手合割を反映する。

                Kyokumen kInit = null;
                // Names not listed below leave kInit null and change nothing, so an unknown
                // handicap name keeps any board already read from rows.
                string thName = line.Substring("手合割：".Length);
                if (thName.Equals("平手"))
                {
                    // Hirate uses the default constructor. Every other listed handicap is built
                    // with a Haichi value and GOTE_TURN as the side to move.
                    kInit = new Kyokumen();
                }
                else if (thName.Equals("香落ち"))
                {
                    kInit = new Kyokumen(Haichi.Kyoochi, Shogidokoro.GOTE_TURN);
                }
                else if (thName.Equals("角落ち"))
                {
                    kInit = new Kyokumen(Haichi.Kakuochi, Shogidokoro.GOTE_TURN);
                }
                else if (thName.Equals("飛車落ち"))
                {
                    kInit = new Kyokumen(Haichi.Hishaochi, Shogidokoro.GOTE_TURN);
                }
                else if (thName.Equals("飛香落ち"))
                {
                    kInit = new Kyokumen(Haichi.Hikyoochi, Shogidokoro.GOTE_TURN);
                }
                else if (thName.Equals("二枚落ち"))
                {
                    kInit = new Kyokumen(Haichi.Nimaiochi, Shogidokoro.GOTE_TURN);
                }
                else if (thName.Equals("四枚落ち"))
                {
                    kInit = new Kyokumen(Haichi.Yonmaiochi, Shogidokoro.GOTE_TURN);
                }
                else if (thName.Equals("六枚落ち"))
                {
                    kInit = new Kyokumen(Haichi.Rokumaiochi, Shogidokoro.GOTE_TURN);
                }
                else if (thName.Equals("八枚落ち"))
                {
                    kInit = new Kyokumen(Haichi.Hachimaiochi, Shogidokoro.GOTE_TURN);
                }
                else if (thName.Equals("十枚落ち"))
                {
                    kInit = new Kyokumen(Haichi.Jumaiochi, Shogidokoro.GOTE_TURN);
                }
                // The working kyokumen is replaced and InitializeBoard stores it as element 0.
                // This also discards any board rows or holdings read before this line.
                if (kInit != null)
                {
                    kyokumen = kInit;
                    InitializeBoard();
                }
            }
            else if (line.StartsWith("先手：") || line.StartsWith("下手："))
            {
                // The name is taken with Substring(3), which drops a three-character prefix; all
                // four accepted prefixes (先手：, 下手：, 後手：, 上手：) are three characters long.
                if (moveList.Count > 0)
                {
                    return true;
                }
                //	手合割を反映した上で先手の名前の情報を反映する。
                senteName = line.Substring(3);
            }
            else if (line.StartsWith("後手：") || line.StartsWith("上手："))
            {
                // Same three-character cut as the sente name above, applied to the gote or 上手
                // name.
                if (moveList.Count > 0)
                {
                    return true;
                }
                //	手合割を反映した上で後手の名前の情報を反映する。
                goteName = line.Substring(3);
            }
            else if (line.Equals("後手番") || line.Equals("上手番")
                || line.Equals("先手番") || line.Equals("下手番"))
            {
                //	読み込んだ棋譜の手番を反映する。
                if (moveList.Count > 0)
                {
                    return true;
                }
                // 後手番 and 上手番 set GOTE_TURN, and the other two accepted lines set SENTE_TURN.
                if (line.Equals("後手番") || line.Equals("上手番"))
                {
                    kyokumen.Turn = Shogidokoro.GOTE_TURN;
                }
                else
                {
                    kyokumen.Turn = Shogidokoro.SENTE_TURN;
                }
                //  指し手がない場合に、手番認識後に盤面データを更新する。
                string comment = null;
                // InitializeBoard rebuilds element 0 from scratch, so a comment already stored on
                // a single existing element 0 is saved here and put back after. With any other
                // list length, no comment is carried over.
                if (kyokumenList.Count == 1)
                {
                    comment = kyokumenList[0].Comment;
                }
                InitializeBoard();
                // An empty or null saved comment is not written back, so element 0 keeps whatever
                // Init and construction gave it.
                if (!string.IsNullOrEmpty(comment))
                {
                    kyokumenList[0].Comment = comment;
                }
            }
            else if (line.StartsWith("まで"))
            {
                // A まで line is parsed only when the last entry is not yet a null Te. An ending
                // already read from a numbered line is therefore not added a second time.
                if (!MoveUtil.IsNullMoveLast(moveList))
                {
                    //	投了が時間切れロスでなく通常の投了である場合の解析処理
                    Te te = KifuUtil.KI2NullMoveStringToTe(line, kyokumen.Turn);
                    // A まで line that KI2NullMoveStringToTe cannot turn into a Te is ignored and
                    // reading goes on.
                    if (te != null)
                    {
                        // If no header created a start, the working kyokumen becomes element 0
                        // first, so the new entry lines up with position 1.
                        if (kyokumenList.Count == 0)
                        {
                            InitializeBoard();
                        }
                        // Added with zero time, because a まで line carries no time.
                        this.AddMove(te, 0);
                    }
                }
            }
            else if (line.StartsWith("変化："))
            {
                string str = line.Substring(3);	// 3 = "変化："の文字数
                if (str.EndsWith("手"))
                {
                    // A trailing 手 is optional. E.g. 変化：12手 and 変化：12 both give 12; anything that
                    // is not an integer after that skips the line.
                    str = str.Substring(0, str.Length - 1);
                }
                int num;
                if (int.TryParse(str, out num))
                {
                    //	変化数字を直前の指し手の数(今読み込もうとしている指し手の前までの数)と比較し、
                    //	本譜としてありえない変化が指定されていたら読み込みを終了する。
                    KifuInfo parent = null;
                    // kifuInfoList is searched from the newest KifuInfo back, and the first one
                    // with StartIndex below num decides. If num is also below its KyokumenList
                    // count it becomes the parent; otherwise loading ends. E.g. with (StartIndex
                    // 0, count 40) then (20, 31): num 25 picks the second, 35 ends loading, and 15
                    // skips the second and picks the first.
                    for (int i = kifuInfoList.Count - 1; i >= 0; i--)
                    {
                        if (num > kifuInfoList[i].StartIndex)
                        {
                            if (num < kifuInfoList[i].KyokumenList.Count)
                            {
                                parent = kifuInfoList[i];
                                break;
                            }
                            else
                            {
                                return true;
                            }
                        }
                    }
                    // If no KifuInfo has StartIndex below num, e.g. num 0, parent stays null and
                    // the branch is built with a null parent.
                    varKifuInfo = new KifuInfo(parent, num);
                    // The new branch is applied to the working lists. It is not added to
                    // kifuInfoList until an entry has been read for it.
                    varKifuInfo.ApplyTo(ref kyokumenList, ref moveList, ref timeList);
                    // Entries of the branch are added from the last position of the applied lists,
                    // so kyokumen and the legal set are rebuilt from that position.
                    kyokumen = new Kyokumen(kyokumenList[kyokumenList.Count - 1]);
                    possibleMoves = kyokumen.MakeLegalMoves(possibleMoveArray);
                    // prevTe becomes the parent's Te at index num-2, the one that led to position
                    // num-1, where the branch starts. E.g. for num 25 it is MoveList[23]; for num
                    // 1 there is no such Te, so prevTe is null.
                    if (num > 1 && parent != null && parent.MoveList.Count > 1)
                    {
                        prevTe = parent.MoveList[num - 2];
                    }
                    else
                    {
                        prevTe = null;
                    }
                }
            }
            else if (line.StartsWith("*"))
            {
                //	コメントを指す
                if (kyokumenList.Count == 0)
                {
                    // A comment before any start creates the start, so the comment has a position
                    // to attach to.
                    InitializeBoard();
                }
                // Text after the asterisk is appended to the comment of the newest position, so a
                // comment belongs to the entry written just above it.
                string str = line.Substring(1);	// 1 = "*"の文字数
                kyokumenList[kyokumenList.Count - 1].AppendComment(str);
            }
            else if (line.Length >= 4)
            {
                //	KIF行を解析して指し手としてfilesize + ranksize以上の文字数で、「n 指し手」という係り受けなので、空白でsplit
                string[] items = line.Split(new char[] { ' ' },
                        StringSplitOptions.RemoveEmptyEntries);
                // Lines of four or more characters are split on spaces and must start with an
                // integer item; anything else returns false and is skipped.
                int n;
                if (items.Length < 2 || !int.TryParse(items[0], out n))
                {
                    //	空の行(棋譜の終端)か▲や△から始まらない行(先手の名前などの行)は、ここに来る
                    return false;
                }
                //	KIF行から指し手が存在すれば読み込む
                int thinkTime = 0;
                // The whole line, number included, goes to KIFMoveStringToTe with prevTe, and the
                // time comes back through thinkTime. A null result skips the line without ending
                // loading.
                Te te = KifuUtil.KIFMoveStringToTe(line, kyokumen, prevTe, ref thinkTime);
                if (te != null)
                {
                    // Once the last entry is a null Te, any further entry ends loading.
                    if (MoveUtil.IsNullMoveLast(moveList))
                    {
                        //	時間切れ負け等でない投了の処理中の時はここには来ない
                        //	時間切れなどの2行の投了解析中の時はここに来る
                        return true;
                    }
                    //	不正な指し手を弾く
                    if (kyokumenList.Count == 0)
                    {
                        // If no header stored a start, the working kyokumen becomes element 0
                        // before the first entry.
                        InitializeBoard();
                    }
                    if (!te.IsNullMove)
                    {
                        // A non-null Te must be in the legal set of the current position. An
                        // illegal one ends loading and keeps everything before it.
                        if (!MoveUtil.IsMoveValid(te, possibleMoveArray, possibleMoves))
                        {
                            return true;
                        }
                        // After adding, prevTe and the legal set move on to the new position,
                        // ready for the next line.
                        this.AddMove(te, thinkTime);

                        prevTe = te;

                        possibleMoves = kyokumen.MakeLegalMoves(possibleMoveArray);
                    }
                    else
                    {
                        // A null Te is added without a legality check, and the legal set is not
                        // refreshed because the position does not change.
                        this.AddMove(te, thinkTime);
                    }

                    // A pending branch is added to kifuInfoList only after an entry for it has
                    // been added. A 変化 line with no readable entry after it leaves no branch in
                    // the list, though the working lists already hold that branch.
                    if (varKifuInfo != null)
                    {
                        //  変化追加対象の棋譜情報がある時は、本譜リストに今まで作成した分岐棋譜情報を登録する。
                        kifuInfoList.Add(varKifuInfo);
                        varKifuInfo = null;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 局面とKIF文字列から駒送りの指し手を取得する。
        /// </summary>
        public bool ReadKIFPvLine(Kyokumen k, Te prevTe, Kyokumen prevK, string line, bool findMove)
        {
            // The working kyokumen is rebuilt from k and stored as element 0. Te values from line
            // are then applied from there.
            this.kyokumen = new Kyokumen(k);
            InitializeBoard();

            // isVarLost is set while the scan is on prevK, the position before k, looking for the
            // Te that led from prevK to k.
            bool isVarLost = false;
            int startIndex = -1;
            string moveStr = "";
            for (; ; )
            {
                // Each search starts one past the previous start. The text between two starts, or
                // from the last start to the end of line, is one Te string.
                startIndex = KifuUtil.KI2MoveStringIndexOf(line, startIndex + 1);
                if (startIndex == -1)
                {
                    break;
                }
                int endIndex = KifuUtil.KI2MoveStringIndexOf(line, startIndex + 1);
                if (endIndex != -1)
                {
                    moveStr = line.Substring(startIndex, endIndex - startIndex);
                }
                else
                {
                    moveStr = line.Substring(startIndex);
                }
                //  駒送りの手順の手番が局面の手番と合わない場合
                if (kyokumen.Turn == Shogidokoro.SENTE_TURN && moveStr.StartsWith("△")
                    || kyokumen.Turn == Shogidokoro.GOTE_TURN && moveStr.StartsWith("▲"))
                {
                    //  検討開始局面のコンピュータの指し手の取り消し待ち
                    if (moveList.Count > 0 || prevK == null)
                    {
                        // A side mark that does not match the side to move is accepted only before
                        // anything is added and only when prevK is given; otherwise the scan ends.
                        // The first Te is then read from prevK.
                        break;
                    }
                    // The scan restarts from prevK, so the next Te string is read against the
                    // position before k.
                    kyokumen = new Kyokumen(prevK);
                    InitializeBoard();
                    isVarLost = true;
                }

                // The mark character is dropped and '1 ' is put in front, so the text has the
                // numbered form KIFMoveStringToTe reads. E.g. ▲７六歩 becomes 1 ７六歩.
                moveStr = "1 " + moveStr.Trim().Substring(1);
                int tt = 0;
                Te te = KifuUtil.KIFMoveStringToTe(moveStr, kyokumen, prevTe, ref tt);
                // A string that does not parse, a null Te, or an illegal Te ends the scan with
                // what has been added so far.
                if (te == null || te.IsNullMove
                    || !MoveUtil.IsMoveValid(te, possibleMoveArray, possibleMoves))
                {
                    break;
                }
                // On prevK, the Te found is not added. It must equal prevTe, the step from prevK
                // to k; if it does, the scan resumes from k with the rest of the line, and if not
                // the scan ends.
                if (isVarLost)
                {
                    //  指し手取り消し対象の指し手と一致しなければ指し手は取り消されない
                    if (!te.Equals(prevTe))
                    {
                        break;
                    }
                    //  指し手取り消し対象の指し手と一致したので元の局面に戻す
                    kyokumen = new Kyokumen(k);
                    InitializeBoard();
                    isVarLost = false;
                }
                else
                {
                    this.AddMove(te, 0);
                    // With findMove set, only the first added Te is kept and the scan ends.
                    if (findMove)
                    {
                        break;
                    }
                    // prevTe and the legal set follow each added Te, because both are needed to
                    // read the next Te string.
                    prevTe = te;
                    possibleMoves = kyokumen.MakeLegalMoves(possibleMoveArray);
                }
            }

            // True when at least one Te was added.
            return moveList.Count > 0;
        }

        /// <summary>
        /// 局面と解析結果棋譜から指し手リストを取得する。
        /// </summary>
        public List<Te> GetMoveListFromKIFGameAnalysis(Kyokumen k, List<GameAnalysisInfo> InfoList)
        {
            // The working kyokumen is rebuilt from k and stored as element 0; each InfoList entry
            // from index 1 on adds at most one Te.
            kyokumen = new Kyokumen(k);
            InitializeBoard();

            Te prevTe = null;
            // Index 0 of InfoList is skipped. Reading stops at the first entry whose text cannot
            // be turned into a legal Te.
            for (int i = 1; i < InfoList.Count; i++)
            {
                // The text after the mark found by KI2MoveStringIndexOf gets '1 ' in front, the
                // numbered form KIFMoveStringToTe reads. An entry with no mark ends the loop.
                int startIndex = KifuUtil.KI2MoveStringIndexOf(InfoList[i].MoveStr, 0);
                if (startIndex == -1)
                {
                    break;
                }
                string moveStr = "1 " + InfoList[i].MoveStr.Substring(startIndex + 1);
                int tt = 0;
                Te te = KifuUtil.KIFMoveStringToTe(moveStr, kyokumen, prevTe, ref tt);
                if (te == null)
                {
                    break;
                }
                if (!te.IsNullMove)
                {
                    if (!MoveUtil.IsMoveValid(te, possibleMoveArray, possibleMoves))
                    {
                        break;
                    }
                    this.AddMove(te, 0);
                    prevTe = te;
                    possibleMoves = kyokumen.MakeLegalMoves(possibleMoveArray);
                }
                else
                {
                    // A null Te is added and ends the list, since nothing can follow it.
                    this.AddMove(te, 0);
                    break;
                }
            }
            // Returns the live moveList, which later calls on this object will change.
            return moveList;
        }

        /// <summary>
        /// 平手より開始している局面と指し手を含んだ棋譜を文字列に書き出す。
        /// </summary>
        public string MakeKifuKI2String(bool isUTF8)
        {
            string str = "";

            // Unlike the KIF header, an empty record gives an empty string, without even the UTF-8
            // marker.
            if (kyokumenList.Count == 0)
            {
                return str;
            }
            if (isUTF8)
            {
                str = str + "#KIF version=2.0 encoding=UTF-8" + Environment.NewLine;
            }
            str += MakeKifuKIFGameInfoString();
            //	平手でない場合

            Teaiwari th = kyokumenList[0].GetTeaiwari();
            // Hirate writes no 手合割 line because its labels stay 先手 and 後手. Other known types write
            // the line and switch labels, and Unknown writes the board from the working kyokumen.
            string senteStr = "先手";
            string goteStr = "後手";
            if (th != Teaiwari.Unknown)
            {
                if (th != Teaiwari.Hirate)
                {
                    //	平手は先手後手なので変更不要
                    str = str + "手合割：" + KifuUtil.GetTeaiwariString(th) + Environment.NewLine;
                    senteStr = "下手";
                    goteStr = "上手";
                }
            }
            else
            {
                str += kyokumen.GetKIFString(false);
            }
            // Name lines are written only if at least one name is non-empty, and then both are
            // written.
            if (!this.senteName.Equals("") || !this.goteName.Equals(""))
            {
                str = str + senteStr + "：" + this.senteName + Environment.NewLine;
                str = str + goteStr + "：" + this.goteName + Environment.NewLine;
            }
            //	指し手

            Te prevTe = null;
            int moveCount = 0;
            for (int i = 0; i < kyokumenList.Count; i++)
            {
                if (i == 0)
                {
                    // At position 0, a blank line is added after any header text, separating it
                    // from the rows of Te.
                    if (!str.Equals(""))
                    {
                        str += Environment.NewLine;
                    }
                }
                else
                {
                    Te te = moveList[i - 1];
                    if (!te.IsNullMove)
                    {
                        // The legal set of the position before each real Te is rebuilt and given
                        // to MoveToKI2String. This also leaves the shared buffer holding the legal
                        // set of the last position before a real Te.
                        possibleMoves = kyokumenList[i - 1].MakeLegalMoves(possibleMoveArray);
                        string moveStr = KifuUtil.MoveToKI2String(te, prevTe, kyokumenList[i - 1],
                            possibleMoves, possibleMoveArray, false);
                        moveCount++;
                        // moveCount counts real Te since the last break, and every sixth is
                        // trimmed and ends a row. E.g. with no comments, the 6th, 12th and 18th Te
                        // each end a row.
                        if (moveCount % 6 == 0)
                        {
                            //	6手ごとに改行
                            moveStr = moveStr.Trim();
                            str = str + moveStr + Environment.NewLine;
                        }
                        else
                        {
                            str += moveStr;
                        }
                        prevTe = te;
                    }
                    else
                    {
                        // Before a null Te's line, an open row is trimmed and ended so the ending
                        // line stands alone. str.Trim() applies to the whole output built so far.
                        if (!str.Equals("") && !str.EndsWith(Environment.NewLine))
                        {
                            str = str.Trim();
                            str += Environment.NewLine;
                        }

                        // The count passed is CountRealMoves over all of moveList, as in the KIF
                        // writer.
                        int tesu = MoveUtil.CountRealMoves(moveList);
                        string line = KifuUtil.NullMoveToKI2String(te,
                            tesu, senteStr, goteStr);
                        str = str + line + Environment.NewLine;
                    }
                }

                // A commented position forces a line break before the comment and resets
                // moveCount, so the next row starts a fresh group of six after the comment.
                if (!string.IsNullOrEmpty(kyokumenList[i].Comment))
                {
                    if (!str.EndsWith(Environment.NewLine))
                    {
                        str += Environment.NewLine;
                    }
                    str += KifuUtil.CommentToFormattedString(kyokumenList[i].Comment, KifuType.KI2);

                    moveCount = 0;
                }
            }
            return str;
        }
        //---------------------------------------------------------------
        /// <summary>
        /// 行単位のKI2形式棋譜文字列を読み込む。
        /// ロード終了したらtrueを返す。
        /// </summary>
        private bool ReadKI2Line(string line, ref Te prevTe)
        {
            // A comment is appended to the newest position in kyokumenList, as in the KIF path.
            if (line.StartsWith("*"))
            {
                //	コメントを指す
                string str = line.Substring(1);
                kyokumenList[kyokumenList.Count - 1].AppendComment(str);
                return false;
            }
            // After any Te has been read, these header lines are taken as the start of another
            // record and end loading. Other header lines are not tested here.
            if (moveList.Count > 0)
            {
                if (line.StartsWith("開始日時：")
                    || line.StartsWith("手合割：")
                    || line.StartsWith("後手の持駒：")
                    || line.StartsWith("上手の持駒：")
                    || line.StartsWith("先手：")
                    || line.StartsWith("下手："))
                {
                    //	指し手を読み込んだ後に次の棋譜の情報を読み込んだ場合は終了する
                    return true;
                }
            }
            // A まで line after entries is turned into a null Te for the side to move. If the last
            // entry is already a null Te, loading ends; otherwise the Te is added with zero time.
            if (moveList.Count > 0 && line.StartsWith("まで"))
            {
                //	投了が時間切れロスでない通常の場合の解析
                Te te = KifuUtil.KI2NullMoveStringToTe(line, kyokumen.Turn);
                if (te != null)
                {
                    if (MoveUtil.IsNullMoveLast(moveList))
                    {
                        return true;
                    }
                    this.AddMove(te, 0);
                    return false;
                }
            }

            // A line may hold several Te strings, which are cut at each start found by
            // KI2MoveStringIndexOf. E.g. a row of six gives six passes.
            int startIndex = -1;
            string moveStr = "";
            for (; ; )
            {
                startIndex = KifuUtil.KI2MoveStringIndexOf(line, startIndex + 1);
                if (startIndex == -1)
                {
                    // A line with no further start returns false and reading goes on. This is the
                    // only way out of the loop that keeps loading.
                    return false;
                }
                int endIndex = KifuUtil.KI2MoveStringIndexOf(line, startIndex + 1);
                if (endIndex != -1)
                {
                    moveStr = line.Substring(startIndex, endIndex - startIndex);
                }
                else
                {
                    moveStr = line.Substring(startIndex);
                }
                moveStr = moveStr.Trim();
                // The Te string is resolved from the side to move, prevTe and the legal set of the
                // current position, so that set must be current.
                Te te = KifuUtil.KI2MoveStringToTe(moveStr, kyokumen.Turn, prevTe,
                    possibleMoves, possibleMoveArray);
                // A string that does not resolve breaks the loop, and the final return true then
                // ends loading.
                if (te == null)
                {
                    break;
                }
                // Once the last entry is a null Te, any further Te string ends loading.
                if (MoveUtil.IsNullMoveLast(moveList))
                {
                    //	時間切れ負け等でない投了の処理中の時はここには来ない
                    //	時間切れなどの2行の投了解析中の時はここに来る
                    return true;
                }
                // If no start exists yet, the working kyokumen becomes element 0 before the first
                // entry.
                if (kyokumenList.Count == 0)
                {
                    InitializeBoard();
                }
                //	不正な指し手を弾く
                if (!te.IsNullMove)
                {
                    // An illegal Te ends loading. A legal one is added, then prevTe and the legal
                    // set move on to the new position.
                    if (!MoveUtil.IsMoveValid(te, possibleMoveArray, possibleMoves))
                    {
                        return true;
                    }
                    this.AddMove(te, 0);

                    prevTe = te;

                    possibleMoves = kyokumen.MakeLegalMoves(possibleMoveArray);
                }
                else
                {
                    // A null Te is added without a check and without refreshing the legal set.
                    this.AddMove(te, 0);
                }
            }
            return true;
        }

        /// <summary>
        /// CSA形式で棋譜を文字列に書き出す。
        /// </summary>
        public string MakeKifuCSAString(bool isGameResult)
        {
            string str = "";

            // The version line is written only when isGameResult is false.
            if (!isGameResult)
            {
                str = str + "V2.2" + Environment.NewLine;
            }
            // Each $ field is written only when it is non-empty, using the same test as the KIF
            // game-info lines.
            if (!gameInfo.StartTime.Equals(""))
            {
                str = str + "$START_TIME:" + gameInfo.StartTime + Environment.NewLine;
            }
            if (!gameInfo.EndTime.Equals(""))
            {
                str = str + "$END_TIME:" + gameInfo.EndTime + Environment.NewLine;
            }
            if (!gameInfo.Event.Equals(""))
            {
                str = str + "$EVENT:" + gameInfo.Event + Environment.NewLine;
            }
            if (!gameInfo.Site.Equals(""))
            {
                str = str + "$SITE:" + gameInfo.Site + Environment.NewLine;
            }
            if (!gameInfo.Opening.Equals(""))
            {
                str = str + "$OPENING:" + gameInfo.Opening + Environment.NewLine;
            }
            // Name lines are always written, even when empty, and they come before the position.
            str = str + "N+" + senteName + Environment.NewLine;
            str = str + "N-" + goteName + Environment.NewLine;
            // With no positions, the output ends after the names.
            if (kyokumenList.Count == 0)
            {
                return str;
            }
            else
            {
                Teaiwari th = kyokumenList[0].GetTeaiwari();
                // A known handicap is written as a single handicap line only when isGameResult is
                // set. Otherwise, and always for Unknown, the full position comes from
                // GetCSAString of the working kyokumen, not from element 0.
                if (isGameResult && th != Teaiwari.Unknown)
                {
                    str = str + KifuUtil.GetTeaiwariCSAString(th) + Environment.NewLine;
                }
                else
                {
                    str += kyokumen.GetCSAString();
                }
            }
            // Position 0 adds only its comment. Each later position adds the Te and time that
            // reached it and then its own comment.
            for (int i = 0; i < kyokumenList.Count; i++)
            {
                if (i > 0)
                {
                    Te te = moveList[i - 1];
                    int time = timeList[i - 1];
                    str = str + KifuUtil.MoveToCSAString(te, time) + Environment.NewLine;
                }
                str += KifuUtil.CommentToFormattedString(kyokumenList[i].Comment, KifuType.CSA);
            }
            return str;
        }

        /// <summary>
        /// 指定局面から開始する盤面を含んだ棋譜を文字列に書き出す。
        /// </summary>
        public string MakeBoardCSAString()
        {
            // Built from kyokumen and the names alone; the lists and gameInfo are not read.
            string str = "";
            str = str + "N+" + senteName + Environment.NewLine;
            str = str + "N-" + goteName + Environment.NewLine;
            str += kyokumen.GetCSAString();
            str += KifuUtil.CommentToFormattedString(kyokumen.Comment, KifuType.CSA);
            return str;
        }

        /// <summary>
        /// CSA形式棋譜を文字列から読み込む。
        /// </summary>
        public void ReadCSAString(string kifuStr)
        {
            // Empty lines are dropped before parsing, as in the KIF reader.
            string[] lines = kifuStr.Split(new string[] { "\r\n", "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string str2 in lines)
            {
                string str = str2.Trim();

                //	盤面行は先頭の空白を除去せずに元の行の「P」から取り出す
                if (str.StartsWith("P") && !str.StartsWith("PI")
                    && !str.StartsWith("P+") && !str.StartsWith("P-"))
                {
                    // For a board row, str is taken from the raw line starting at its first P.
                    // Trailing spaces that Trim removed are kept for ParseDanCSA.
                    int i = str2.IndexOf("P");
                    str = str2.Substring(i);
                }

                if (str.StartsWith("N+"))
                {
                    // Every header case returns to the caller by leaving the loop once a Te has
                    // been read, so a later record in the same text is not merged in.
                    if (moveList.Count > 0)
                    {
                        break;
                    }
                    senteName = str.Substring(2);
                }
                else if (str.StartsWith("N-"))
                {
                    if (moveList.Count > 0)
                    {
                        break;
                    }
                    goteName = str.Substring(2);
                }
                else if (str.StartsWith("$START_TIME:"))
                {
                    if (moveList.Count > 0)
                    {
                        break;
                    }
                    gameInfo.StartTime = str.Substring("$START_TIME:".Length);
                }

                else if (str.StartsWith("$END_TIME:"))
                {
                    if (moveList.Count > 0)
                    {
                        break;
                    }
                    gameInfo.EndTime = str.Substring("$END_TIME:".Length);
                }
                else if (str.StartsWith("$EVENT:"))
                {
                    if (moveList.Count > 0)
                    {
                        break;
                    }
                    gameInfo.Event = str.Substring("$EVENT:".Length);
                }
                else if (str.StartsWith("$SITE:"))
                {
                    if (moveList.Count > 0)
                    {
                        break;
                    }
                    gameInfo.Site = str.Substring("$SITE:".Length);
                }
                else if (str.StartsWith("$OPENING:"))
                {
                    if (moveList.Count > 0)
                    {
                        break;
                    }
                    gameInfo.Opening = str.Substring("$OPENING:".Length);
                }
                else if (str.StartsWith("PI"))
                {
                    if (moveList.Count > 0)
                    {
                        break;
                    }
                    // A PI line that parses becomes element 0. If parsing fails, kyokumenList is
                    // cleared and the working kyokumen is reset to a default one with a new legal
                    // set, so later lines start over from there.
                    if (kyokumen.ParseInitialKyokumenCSA(str))
                    {
                        InitializeBoard();
                    }
                    else
                    {
                        kyokumenList.Clear();
                        kyokumen = new Kyokumen();
                        possibleMoves = kyokumen.MakeLegalMoves(possibleMoveArray);
                    }
                }
                else if (str.StartsWith("P"))
                {
                    if (moveList.Count > 0)
                    {
                        break;
                    }
                    // P+ and P- lines give holdings per side, and the other P lines are board rows
                    // parsed into kyokumen. None of them call InitializeBoard, so a later turn
                    // line or Te stores the result.
                    if (str.StartsWith("P+"))
                    {
                        kyokumen.ParseMochigomaCSA(str, Shogidokoro.SENTE_TURN);
                    }
                    else if (str.StartsWith("P-"))
                    {
                        kyokumen.ParseMochigomaCSA(str, Shogidokoro.GOTE_TURN);
                    }
                    else
                    {
                        kyokumen.ParseDanCSA(str);
                    }
                }
                else if (str.StartsWith("'"))
                {
                    //	コメントを指す
                    int i = kyokumenList.Count - 1;
                    // A comment before any position exists is dropped, unlike the KIF reader,
                    // which creates the start first.
                    if (i >= 0)
                    {
                        str = str.Substring(1);	// 1 = "'"の文字数
                        kyokumenList[i].AppendComment(str);
                    }
                }
                else if (str.Equals("+") || str.Equals("-"))
                {
                    //	読み込んだ棋譜の手番を反映する。
                    if (moveList.Count == 0)
                    {
                        // A lone + or - sets the side to move and stores the start. After any Te
                        // it is ignored.
                        kyokumen.Turn = str.Equals("+") ? Shogidokoro.SENTE_TURN : Shogidokoro.GOTE_TURN;
                        //	指し手がない場合に、手番認識後に盤面データを更新する。
                        InitializeBoard();
                    }
                }
                else if (str.StartsWith("+") || str.StartsWith("-"))
                {
                    // A Te line after a null final entry ends reading.
                    if (MoveUtil.IsNullMoveLast(moveList))
                    {
                        break;
                    }
                    if (kyokumenList.Count == 0)
                    {
                        // If no start exists yet, the side to move is taken from the sign of the
                        // Te itself, so a record without a turn line still starts with the side of
                        // its first Te.
                        kyokumen.Turn = str.StartsWith("+") ? Shogidokoro.SENTE_TURN : Shogidokoro.GOTE_TURN;
                        //  指し手がない場合に、手番認識後に盤面データを更新する。
                        InitializeBoard();
                    }
                    int thinkTime = 0;
                    Te te = KifuUtil.CSAMoveStringToTe(str, kyokumen, ref thinkTime);
                    // A Te that cannot be parsed or is not legal ends reading. An accepted one is
                    // added with its time and the legal set is refreshed.
                    if (te == null || !MoveUtil.IsMoveValid(te, possibleMoveArray, possibleMoves))
                    {
                        break;
                    }
                    this.AddMove(te, thinkTime);
                    possibleMoves = kyokumen.MakeLegalMoves(possibleMoveArray);
                }
                else if (str.StartsWith("%"))
                {
                    // A second % line after a null final entry ends reading.
                    if (MoveUtil.IsNullMoveLast(moveList))
                    {
                        break;
                    }
                    int t = 0;
                    // % lines use the overload that takes the side to move. Its Te is added
                    // without a legality check, and the legal set is not refreshed.
                    Te te = KifuUtil.CSAMoveStringToTe(str, kyokumen.Turn, ref t);
                    if (te == null)
                    {
                        break;
                    }
                    if (kyokumenList.Count == 0)
                    {
                        InitializeBoard();
                    }
                    this.AddMove(te, t);
                }
                else if (str.StartsWith("T"))
                {
                    //	直前の手の消費時間を更新する
                    int time;
                    // A T line replaces the time of the newest entry, e.g. T12 sets it to 12.
                    // Before any entry, or with a non-integer after T, it is ignored.
                    if (int.TryParse(str.Substring(1), out time)
                        && timeList.Count > 0)
                    {
                        timeList[timeList.Count - 1] = time;
                    }
                }
            }
        }

        /// <summary>
        /// PSN形式で棋譜を文字列に書き出す。
        /// </summary>
        public string MakeKifuPSNString()
        {
            // Header first, from the lists before any branch is applied, then each KifuInfo in
            // list order from its StartIndex.
            string str = this.MakeKifuPSNHeaderString();
            foreach (KifuInfo kInfo in kifuInfoList)
            {
                // Each call applies its KifuInfo to the working lists, so after the loop they hold
                // what the last one applied.
                str += this.MakeKifuPSNMoveLine(kInfo, kInfo.StartIndex);
            }
            return str;
        }
        /// <summary>
        /// 棋譜の一部分をPSN形式ファイルに書き出す。
        /// </summary>
        public string MakeKifuPSNString(KifuInfo kifuInfo)
        {
            // Start index 0 writes the whole KifuInfo with no Variation line. The header reads the
            // lists before this KifuInfo is applied.
            return MakeKifuPSNHeaderString() + MakeKifuPSNMoveLine(kifuInfo, 0);
        }
        public string MakeKifuPSNHeaderString()
        {
            string str = "";
            str = str + "[Sente \"" + senteName + "\"]" + Environment.NewLine;
            str = str + "[Gote \"" + goteName + "\"]" + Environment.NewLine;
            // The SFEN tag needs a start, so an empty record stops after the names.
            if (kyokumenList.Count == 0)
            {
                return str;
            }
            // The SFEN tag is built from the working kyokumen with ' 1' added after it.
            str = str + "[SFEN \"" + kyokumen.GetSFENString() + " 1\"]" + Environment.NewLine;
            return str;
        }
        //---------------------------------------------------------------
        public string MakeKifuPSNMoveLine(KifuInfo kifuInfo, int startIndex)
        {
            string str = "";
            // A non-zero startIndex writes a blank line and a Variation line, which ReadPSNLine
            // uses to find the parent branch.
            if (startIndex != 0)
            {
                str += Environment.NewLine;
                str = str + "Variation:" + startIndex.ToString() + Environment.NewLine;
            }

            // The working lists are set from the given KifuInfo before walking them.
            kifuInfo.ApplyTo(ref kyokumenList, ref moveList, ref timeList);

            // Per-side running totals, kept as in the KIF writer. Entries before startIndex are
            // walked but not printed, and no ending line is added here.
            int senteTime = 0, goteTime = 0;
            for (int i = 0; i < kyokumenList.Count; i++)
            {
                if (i > 0)
                {
                    Te te = moveList[i - 1];
                    int time = timeList[i - 1];
                    senteTime += te.IsSente ? time : 0;
                    goteTime += te.IsGote ? time : 0;
                    if (i >= startIndex)
                    {
                        str = str + KifuUtil.MoveToPSNString(i, te, time, te.IsSente ? senteTime : goteTime, true)
                            + Environment.NewLine;
                    }
                }
                // A comment is written only for positions at or after startIndex.
                if (i >= startIndex)
                {
                    str += KifuUtil.CommentToFormattedString(kyokumenList[i].Comment, KifuType.PSN);
                }
            }
            return str;
        }
        /// <summary>
        /// 指定局面から開始する盤面を含んだ棋譜を文字列に書き出す。
        /// </summary>
        public string MakeBoardPSNString()
        {
            // Built from kyokumen and the names alone, with ' 1' after the SFEN as in the PSN
            // header.
            string str = "";
            str = str + "[Sente \"" + senteName + "\"]" + Environment.NewLine;
            str = str + "[Gote \"" + goteName + "\"]" + Environment.NewLine;
            str = str + "[SFEN \"" + kyokumen.GetSFENString() + " 1\"]" + Environment.NewLine;
            str += KifuUtil.CommentToFormattedString(kyokumen.Comment, KifuType.PSN);
            return str;
        }

        /// <summary>
        /// PSN形式棋譜を文字列から読み込む。
        /// </summary>
        public void ReadPSNString(string kifuStr)
        {
            Te prevTe = null;
            bool isCommentLine = false;
            bool stopLoad = false;
            bool isPSN2 = false;
            // Empty lines are kept here and reach the parsers as empty strings. This matters
            // inside a { } comment block, where they are appended.
            string[] lines = kifuStr.Split(new string[] { "\r\n", "\n", "\r" }, StringSplitOptions.None);
            foreach (string str2 in lines)
            {
                string str = str2.Trim();

                //	「1.」で始まり「:」を含まない行があればPSN2形式とみなす
                if (!isPSN2 && str.StartsWith("1.") && str.IndexOf(":") == -1)
                {
                    // The switch to PSN2 happens once, on the first trimmed line that starts with
                    // 1. and has no colon. That line and all later ones go to ReadPSN2Line.
                    isPSN2 = true;
                }

                if (!isPSN2)
                {
                    stopLoad = ReadPSNLine(str, ref prevTe, ref isCommentLine);
                }
                else
                {
                    stopLoad = ReadPSN2Line(str, ref prevTe, ref isCommentLine);
                }
                // A true result ends reading, and the data read so far stays in the lists.
                if (stopLoad)
                {
                    break;
                }
            }
        }
        /// <summary>
        /// ロード終了したらtrueを返す。
        /// </summary>
        private bool ReadPSNLine(string line, ref Te prevTe, ref bool isCommentLine)
        {
            // Inside a { } block, each line, empty ones included, is appended to the newest
            // position's comment until a line starts with }. A start is created first if none
            // exists.
            if (isCommentLine)
            {
                if (line.StartsWith("}"))
                {
                    //	コメント終了
                    isCommentLine = false;
                    return false;
                }
                if (kyokumenList.Count == 0)
                {
                    InitializeBoard();
                }
                kyokumenList[kyokumenList.Count - 1].AppendComment(line);
                return false;
            }
            if (line.StartsWith("[Black") || line.StartsWith("[Sente"))
            {
                // A name tag after any Te ends loading, as with the KIF headers.
                if (moveList.Count > 0)
                {
                    return true;
                }
                senteName = KifuUtil.GetPSNInnerString(line);
            }
            else if (line.StartsWith("[White") || line.StartsWith("[Gote"))
            {
                if (moveList.Count > 0)
                {
                    return true;
                }
                goteName = KifuUtil.GetPSNInnerString(line);
            }
            else if (line.StartsWith("[SFEN") && kyokumenList.Count == 0)
            {
                //	対局の途中の局面から開始する棋譜を記録する場合に使用する。

                if (moveList.Count > 0)
                {
                    // An SFEN tag is handled only while kyokumenList is empty; a later one is not
                    // handled by this branch. An SFEN that fails to parse ends loading.
                    return true;
                }
                string innerString = KifuUtil.GetPSNInnerString(line);
                if (!kyokumen.ParseSFEN(innerString))
                {
                    return true;
                }
                // The parsed position becomes element 0 and the legal set is built for it.
                InitializeBoard();
            }
            else if (line.StartsWith("{"))
            {
                //	この行からコメント開始
                isCommentLine = true;
            }
            else if (line.StartsWith("Variation:"))
            {
                int num;
                // The same parent search, prevTe choice and pending-branch handling as the 変化 line
                // in ReadKIFLine. A number that does not parse skips the line.
                if (int.TryParse(line.Substring("Variation:".Length), out num))
                {
                    //	変化数字を直前の指し手の数(今読み込もうとしている指し手の前までの数)と比較し、
                    //	本譜としてありえない変化が指定されていたら読み込みを終了する。
                    KifuInfo parent = null;
                    for (int i = kifuInfoList.Count - 1; i >= 0; i--)
                    {
                        if (num > kifuInfoList[i].StartIndex)
                        {
                            if (num < kifuInfoList[i].KyokumenList.Count)
                            {
                                parent = kifuInfoList[i];
                                break;
                            }
                            else
                            {
                                return true;
                            }
                        }
                    }
                    varKifuInfo = new KifuInfo(parent, num);
                    varKifuInfo.ApplyTo(ref kyokumenList, ref moveList, ref timeList);
                    kyokumen = new Kyokumen(kyokumenList[kyokumenList.Count - 1]);
                    possibleMoves = kyokumen.MakeLegalMoves(possibleMoveArray);
                    if (num > 1 && parent != null && parent.MoveList.Count > 1)
                    {
                        prevTe = parent.MoveList[num - 2];
                    }
                    else
                    {
                        prevTe = null;
                    }
                }
            }
            else if (line.IndexOf(".") != -1)
            {
                //	行頭が手数の数字でなければ読み飛ばす
                int t;
                // A line with a dot must start with an integer before its first dot, e.g. 12.;
                // otherwise the line is skipped.
                if (!int.TryParse(line.Split('.')[0].Trim(), out t))
                {
                    return false;
                }
                int thinkTime = 0;
                // The full line is parsed. Unlike the KIF path, a numbered line that yields no Te
                // ends loading.
                Te te = KifuUtil.PSNMoveStringToTe(line, kyokumen, ref thinkTime);
                if (te != null)
                {
                    // Once the last entry is a null Te, any further entry ends loading.
                    if (MoveUtil.IsNullMoveLast(moveList))
                    {
                        return true;
                    }
                    //	不正な指し手を弾く
                    if (kyokumenList.Count == 0)
                    {
                        InitializeBoard();
                    }
                    if (!te.IsNullMove)
                    {
                        // An illegal Te ends loading. A legal one is added, then prevTe and the
                        // legal set move on.
                        if (!MoveUtil.IsMoveValid(te, possibleMoveArray, possibleMoves))
                        {
                            return true;
                        }
                        this.AddMove(te, thinkTime);

                        prevTe = te;

                        possibleMoves = kyokumen.MakeLegalMoves(possibleMoveArray);
                    }
                    else
                    {
                        this.AddMove(te, thinkTime);
                    }

                    // A pending branch is added to kifuInfoList only after an entry for it has
                    // been added.
                    if (varKifuInfo != null)
                    {
                        //  変化追加対象の棋譜情報がある時は、本譜リストに今まで作成した分岐棋譜情報を登録する。
                        kifuInfoList.Add(varKifuInfo);
                        varKifuInfo = null;
                    }
                }
                else
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// PSN2形式で棋譜を文字列に書き出す。
        /// </summary>
        public string MakeKifuPSN2String()
        {
            string str = "";
            str = str + "[Sente \"" + senteName + "\"]" + Environment.NewLine;
            str = str + "[Gote \"" + goteName + "\"]" + Environment.NewLine;
            // An empty record gives only the two name tags.
            if (kyokumenList.Count == 0)
            {
                return str;
            }
            str = str + "[SFEN \"" + kyokumen.GetSFENString() + " 1\"]" + Environment.NewLine;

            //	指し手

            int moveCount = 0;
            // Position 0 adds only its comment. Each later position adds the Te that reached it,
            // via MoveToPSN2String with the position index.
            for (int i = 0; i < kyokumenList.Count; i++)
            {
                if (i > 0)
                {
                    Te te = moveList[i - 1];
                    string moveStr = KifuUtil.MoveToPSN2String(i, te);
                    // moveCount counts every entry, null ones included, and every sixth ends a
                    // row. A comment forces a break before it and restarts the count, as in the
                    // KI2 writer.
                    moveCount++;
                    if (moveCount % 6 == 0)
                    {
                        //	6手ごとに改行
                        moveStr = moveStr.Trim();
                        str = str + moveStr + Environment.NewLine;
                    }
                    else
                    {
                        str += moveStr;
                    }
                }

                if (!string.IsNullOrEmpty(kyokumenList[i].Comment))
                {
                    if (!str.EndsWith(Environment.NewLine))
                    {
                        str += Environment.NewLine;
                    }
                    str += KifuUtil.CommentToFormattedString(kyokumenList[i].Comment, KifuType.PSN2);

                    moveCount = 0;
                }
            }
            return str;
        }
        //---------------------------------------------------------------
        private bool ReadPSN2Line(string line, ref Te prevTe, ref bool isCommentLine)
        {
            // Comment blocks are handled as in ReadPSNLine, including creating a start when none
            // exists.
            if (isCommentLine)
            {
                if (line.StartsWith("}"))
                {
                    //	コメント終了
                    isCommentLine = false;
                    return false;
                }
                if (kyokumenList.Count == 0)
                {
                    InitializeBoard();
                }
                kyokumenList[kyokumenList.Count - 1].AppendComment(line);
                return false;
            }
            // After any Te, a line starting with [ ends loading. Before that, tag lines are split
            // into items like any other line.
            if (line.StartsWith("[") && moveList.Count > 0)
            {
                return true;
            }

            // Each space-separated item is handled on its own. Only items with a dot are read, and
            // the part between the first dot and any second dot is parsed; e.g. 3.abc passes abc.
            string[] items = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string str in items)
            {
                // The { test looks at the whole line, so on a line that starts with { every item
                // sets isCommentLine and none is parsed.
                if (line.StartsWith("{"))
                {
                    //	この行からコメント開始
                    isCommentLine = true;
                }
                else if (str.IndexOf(".") != -1)
                {
                    //	手数の数字を除いた部分を解析する
                    Te te = KifuUtil.PSNMoveStringToTe(str.Split('.')[1], kyokumen);
                    // An item with a dot that yields no Te ends loading.
                    if (te != null)
                    {
                        // Once the last entry is a null Te, any further Te ends loading.
                        if (MoveUtil.IsNullMoveLast(moveList))
                        {
                            return true;
                        }
                        //	不正な指し手を弾く
                        if (kyokumenList.Count == 0)
                        {
                            InitializeBoard();
                        }
                        if (!te.IsNullMove)
                        {
                            // An illegal Te stops this line with break, after which the method
                            // returns false, so reading goes on with the next line.
                            if (!MoveUtil.IsMoveValid(te, possibleMoveArray, possibleMoves))
                            {
                                break;
                            }
                            this.AddMove(te, 0);

                            prevTe = te;

                            possibleMoves = kyokumen.MakeLegalMoves(possibleMoveArray);
                        }
                        else
                        {
                            // A null Te is added without a check and without refreshing the legal
                            // set.
                            this.AddMove(te, 0);
                        }
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 局面とPSN2文字列から駒送りの指し手を取得する。
        /// </summary>
        public bool ReadPSN2PvLine(Kyokumen k, Te prevTe, Kyokumen prevK, string line, bool findMove)
        {
            // The working kyokumen is rebuilt from k and stored as element 0, and each item of
            // line is tried as one Te.
            this.kyokumen = new Kyokumen(k);
            InitializeBoard();

            bool isVarLost = false;
            string[] items = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string itemStr in items)
            {
                Te te = KifuUtil.PSNMoveStringToTe(itemStr, kyokumen);
                // Items that give no Te, or a null Te, are skipped until something has been added;
                // after that they end the scan.
                if (te == null || te.IsNullMove)
                {
                    if (moveList.Count > 0)
                    {
                        break;
                    }
                    continue;
                }
                if (!MoveUtil.IsMoveValid(te, possibleMoveArray, possibleMoves))
                {
                    // An illegal item is retried on prevK only once, before anything is added, and
                    // only when prevK is given.
                    if (isVarLost || moveList.Count > 0 || prevK == null)
                    {
                        break;
                    }
                    //  指せない指し手が出てきたので直前の局面で指し手取り消し対象の指し手か確かめる
                    kyokumen = new Kyokumen(prevK);
                    InitializeBoard();
                    // The item is parsed again on prevK and must equal prevTe. If it does not, the
                    // scan ends.
                    te = KifuUtil.PSNMoveStringToTe(itemStr, kyokumen);
                    if (te == null || !te.Equals(prevTe))
                    {
                        break;
                    }
                    //  指し手取り消し対象の指し手と一致したので指し手取り消し確定
                    kyokumen = new Kyokumen(k);
                    // The item matched prevTe, so it is not added. The position resets to k, and
                    // isVarLost makes a second illegal item end the scan.
                    InitializeBoard();
                    isVarLost = true;
                }
                else
                {
                    this.AddMove(te, 0);
                    // With findMove set, only the first added Te is kept. Otherwise the legal set
                    // moves on to the new position.
                    if (findMove)
                    {
                        break;
                    }
                    possibleMoves = kyokumen.MakeLegalMoves(possibleMoveArray);
                }
            }

            // True when at least one Te was added.
            return moveList.Count > 0;
        }

        /// <summary>
        /// 局面とPSN2解析結果から指し手リストを取得する。
        /// </summary>
        public List<Te> GetMoveListFromPSN2GameAnalysis(Kyokumen k, List<GameAnalysisInfo> InfoList)
        {
            // The working kyokumen is rebuilt from k and stored as element 0; InfoList is read
            // from index 1.
            kyokumen = new Kyokumen(k);
            InitializeBoard();

            for (int i = 1; i < InfoList.Count; i++)
            {
                // The Te text is taken after the last space of MoveStr and given a 1. prefix so
                // PSNMoveStringToTe sees a numbered item. A MoveStr with no space ends the list.
                int startIndex = InfoList[i].MoveStr.LastIndexOf(" ");
                if (startIndex == -1)
                {
                    break;
                }
                string moveStr = "1." + InfoList[i].MoveStr.Substring(startIndex + 1);
                int tt = 0;
                Te te = KifuUtil.PSNMoveStringToTe(moveStr, kyokumen, ref tt);
                if (te == null)
                {
                    break;
                }
                // An illegal Te ends the list. A null Te is added and ends it, since nothing can
                // follow it.
                if (!te.IsNullMove)
                {
                    if (!MoveUtil.IsMoveValid(te, possibleMoveArray, possibleMoves))
                    {
                        break;
                    }
                    this.AddMove(te, 0);
                    possibleMoves = kyokumen.MakeLegalMoves(possibleMoveArray);
                }
                else
                {
                    this.AddMove(te, 0);
                    break;
                }
            }
            // Returns the live moveList, which later calls on this object will change.
            return moveList;
        }

        /// <summary>
        /// SFEN形式で棋譜を文字列に書き出す。
        /// </summary>
        public string MakeKifuSFENString()
        {
            string str = "";
            // An empty record gives an empty string, with no position command.
            if (kyokumenList.Count == 0)
            {
                return str;
            }
            // If element 0 equals a default-constructed Kyokumen by Kyokumen.Equals, startpos is
            // used. Otherwise the position is written as sfen with move number 1.
            if (kyokumenList[0].Equals((new Kyokumen())))
            {
                str = "position startpos";
            }
            else
            {
                str = "position sfen " + kyokumenList[0].GetSFENString() + " 1";
            }
            // Only the first n entries are written, where n is CountRealMoves(moveList). No moves
            // part appears when n is 0.
            int i = MoveUtil.CountRealMoves(moveList);
            if (i > 0)
            {
                str += " moves";
                for (int j = 0; j < i; j++)
                {
                    str = str + " " + KifuUtil.MoveToSFENString(moveList[j]);
                }
            }
            return str;
        }

        /// <summary>
        /// 指定局面から開始する盤面を含んだ棋譜を文字列に書き出す。
        /// </summary>
        public string MakeBoardSFENString()
        {
            // Built from the working kyokumen only, with move number 1 added.
            return kyokumen.GetSFENString() + " 1";
        }

        /// <summary>
        /// SFEN形式棋譜を文字列から読み込む。
        /// </summary>
        public void ReadSFENString(string kifuStr)
        {
            // Without startpos, the position text starts after the last space before the first
            // '/'. E.g. for 'position sfen A/B b - 1', ParseSFEN gets 'A/B b - 1'.
            int i = kifuStr.IndexOf("startpos");
            if (i == -1)
            {
                //	SFEN文字列の局面読み込み
                int j = kifuStr.IndexOf("/");
                // No '/' at all, or a failed parse, returns without touching the lists.
                if (j == -1)
                {
                    return;
                }
                int k = kifuStr.LastIndexOf(" ", j);
                string parseStr =
                    k == -1
                    ? kifuStr
                    : kifuStr.Substring(k + 1);
                if (!kyokumen.ParseSFEN(parseStr))
                {
                    return;
                }
            }
            // Both paths store the start here and build its legal set before any Te is read.
            InitializeBoard();
            string movesStr = null;
            // After startpos, the Te part is taken only when 'startpos moves ' begins where the
            // first startpos does. E.g. 'position startpos moves 7g7f 3c3d' gives '7g7f 3c3d'.
            int startIndex = kifuStr.IndexOf("startpos moves ");
            if (startIndex != -1 && startIndex == i)
            {
                movesStr = kifuStr.Substring(startIndex + "startpos moves ".Length);
            }
            else
            {
                if (i == -1)
                {
                    // For an sfen string, the Te part follows the first ' moves ' only if it comes
                    // after the first '/'. An earlier or missing one leaves movesStr null.
                    startIndex = kifuStr.IndexOf(" moves ");
                    if (startIndex > kifuStr.IndexOf("/"))
                    {
                        movesStr = kifuStr.Substring(startIndex + " moves ".Length);
                    }
                }
            }
            // With no Te part, only the start position is stored.
            if (movesStr == null)
            {
                return;
            }
            // The Te part is split on line breaks and spaces, with empty items dropped.
            string[] items = movesStr.Split(new string[] { "\r\n", "\n", "\r", " " },
                StringSplitOptions.RemoveEmptyEntries);
            foreach (string str in items)
            {
                Te te = KifuUtil.SFENMoveStringToTe(str, kyokumen);
                // Each item is resolved on the working kyokumen and must be legal. The first
                // failing item stops reading and keeps the earlier ones.
                if (te == null || !MoveUtil.IsMoveValid(te, possibleMoveArray, possibleMoves))
                {
                    break;
                }
                this.AddMove(te, 0);
                possibleMoves = kyokumen.MakeLegalMoves(possibleMoveArray);
            }
        }

        /// <summary>
        /// Appends one entry to all three lists together. Once element 0 exists, this keeps
        /// kyokumenList exactly one longer than moveList and timeList. It does not refresh the
        /// legal set; callers do that after a real Te.
        /// </summary>
        private void AddMove(Te te, int thinkTime)
        {
            // A null Te leaves the working position unchanged, so its entry is built from the same
            // position as the one before it.
            if (!te.IsNullMove)
            {
                //	指し手を加えた後の局面になる
                kyokumen.Move(te);
            }
            //	指し手を加えた局面とそこに至る指し手と消費時間を登録する
            kyokumenList.Add(new Kyokumen(kyokumen));
            // moveList[i] and timeList[i] are the Te and time that reached kyokumenList[i+1], the
            // position just added.
            moveList.Add(te);
            timeList.Add(thinkTime);
        }
    }
}
