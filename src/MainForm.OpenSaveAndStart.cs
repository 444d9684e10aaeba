/*
 * Loads records into the form from files, strings and game-analysis files, turns the current
 * record or position back into text, saves board and graph images, and starts the engine and
 * network modes. On load, text is parsed by a Kifu object, and only a result that passes its
 * checks replaces the form's shared state: ClearAllInfo runs, kifuInfoList is filled, and its
 * entry 0 is applied into kyokumenList, moveList and timeList. The open methods then select the
 * first row of kifuListBox, or redraw directly when it is empty. Each Start method validates the
 * position, switches the board mode, kills any running engine through KillProcessIfAlive and
 * launches a new process. That process is stored in processInfo, and "usi" is sent to it only
 * after the launch succeeded.
 */
using Shogidokoro.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Media;
using System.Text;
using System.Windows.Forms;

namespace Shogidokoro
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Detects the file's encoding, falling back to utf-8, and reads the whole file before
        /// choosing a format. Unlike OpenKifuString, this method clears the board on failure, and
        /// it still records the path. Comment post-processing runs only after a successful read
        /// that produced positions.
        /// </summary>
        private void OpenKifuFile(string path)
        {
            //入力ファイルの文字コードの取得
            Encoding encoding = EncodingUtil.GetEncoding(path, "utf-8");

            string text = File.ReadAllText(path, encoding);
            KifuType kifuType = KifuType.Unknown;

            // EndsWith with ignoreCase true matches ".KIF" or ".Bod" as well; ".kif" and ".bod"
            // are both parsed as KIF.
            if (path.EndsWith(".kif", true, null) ||
                path.EndsWith(".bod", true, null))
            {
                kifuType = KifuType.KIF;
            }
            else if (path.EndsWith(".ki2", true, null))
            {
                kifuType = KifuType.KI2;
            }
            else if (path.EndsWith(".csa", true, null))
            {
                kifuType = KifuType.CSA;
            }
            else if (path.EndsWith(".psn", true, null))
            {
                kifuType = KifuType.PSN;
            }
            else
            {
                // Content decides the format only when the extension is not one of the five
                // listed.
                kifuType = KifuUtil.GetKifuType(text);
            }

            bool result = false;
            if (kifuType != KifuType.Unknown)
            {
                bool isKI2;
                // ignoreNoData is false here, so text that parses to no data still returns true
                // and can leave kyokumenList empty; that case is handled below.
                result = ReadKifuString(kifuType, text, false, out isKI2);

                // ReadKIFString reports KI2 notation even inside a .kif file, so the remembered
                // type follows the content; a .kif file holding KI2 moves sets currKifuType to
                // KI2.
                if (isKI2)
                {
                    kifuType = KifuType.KI2;
                }
            }

            // Both the type and the path are set even when reading failed, so the title shows the
            // file name either way.
            currKifuType = kifuType;
            SetCurrFilePath(path);

            //盤面だけだった時
            if (result)
            {
                if (kyokumenList.Count == 0)
                {
                    kyokumen = new Kyokumen();
                    SetTebanLabelString(true);
                    SetTebanLabel();
                }
            }
            else
            {
                // ReadKifuString returns false before its own ClearAllInfo call, so the previous
                // record would remain on screen without this reset.
                ClearAllInfo();
                kyokumen = new Kyokumen();
                SetTebanLabelString(true);
                SetTebanLabel();
                // A concrete fallback type keeps later saves from seeing Unknown.
                if (currKifuType == KifuType.Unknown)
                {
                    currKifuType = KifuType.CSA;
                }
                // The beep marks an unrecognised format. An invalid position has already been
                // reported inside ReadKifuString, so it gets no beep.
                if (kifuType == KifuType.Unknown)
                {
                    System.Media.SystemSounds.Beep.Play();
                }
            }

            // Index 0 matches the entry that ReadKifuString applied into kyokumenList.
            SetCurrentKifuInfoList(0, false, false, 0, 0);

            // Skipped on failure and for position-only files, because both steps read positions 1
            // and later.
            if (result && kyokumenList.Count > 0)
            {
                //コメントから評価値を抜き出して、グラフを再作成する。
                if (viewPref.MakeGraphFromComment)
                {
                    string scoreListStr = GetScoreListStrInComment();
                    if (!string.IsNullOrEmpty(scoreListStr))
                    {
                        // The graph's turn comes from the initial position, kyokumenList[0].
                        graphControl.ShowGraph(kyokumenList[0].Turn, moveList, scoreListStr, true);
                    }
                }
                if (viewPref.ConvertPvFormatInComment)
                {
                    // Rewrites comments in every entry of kifuInfoList, not just the displayed
                    // one.
                    ConvertCSAPvInComment();
                }
            }

            // With no rows in kifuListBox there is nothing to select, so the board is drawn
            // directly.
            if (kifuListBox.Items.Count > 0)
            {
                kifuListBox.SelectedIndex = 0;
            }
            else
            {
                DrawCurrentBitmap();
            }
            EnableControls();
        }

        /// <summary>
        /// Always sniffs the format from the text. Any failure returns early and leaves the current
        /// record, file path and title untouched. Empty data is rejected here because ignoreNoData
        /// is true.
        /// </summary>
        public void OpenKifuString(string kifuStr)
        {
            KifuType kifuType = KifuUtil.GetKifuType(kifuStr);

            bool result = false;
            if (kifuType != KifuType.Unknown)
            {
                const bool ignoreNoData = true;
                result = ReadKifuString(kifuType, kifuStr, ignoreNoData);
            }

            //盤面だけだった時
            if (result)
            {
                if (kyokumenList.Count == 0)
                {
                    kyokumen = new Kyokumen();
                    SetTebanLabelString(true);
                    SetTebanLabel();
                }
            }
            else
            {
                // Unknown format beeps here; empty data already beeped inside ReadKifuString, so
                // each failure beeps at most once.
                if (kifuType == KifuType.Unknown)
                {
                    SystemSounds.Beep.Play();
                }
                return;
            }

            SetCurrentKifuInfoList(0, false, false, 0, 0);

            if (kifuListBox.Items.Count > 0)
            {
                kifuListBox.SelectedIndex = 0;
            }
            else
            {
                DrawCurrentBitmap();
            }
            EnableControls();
        }

        /// <summary>
        /// Overload for callers that do not need to know whether KIF text was really KI2.
        /// </summary>
        private bool ReadKifuString(KifuType kifuType, string kifuStr, bool ignoreNoData)
        {
            bool isKI2;
            return ReadKifuString(kifuType, kifuStr, ignoreNoData, out isKI2);
        }

        /// <summary>
        /// Parses into a fresh Kifu and runs every rejection check before ClearAllInfo, so a false
        /// result leaves the form's record intact. It returns false for any type other than CSA,
        /// KIF, KI2 or PSN, for example PSN2. On success it replaces kifuInfoList, kyokumenList,
        /// moveList, timeList, the player names and the list box, and empties the file path.
        /// </summary>
        private bool ReadKifuString(KifuType kifuType, string kifuStr, bool ignoreNoData, out bool isKI2)
        {
            isKI2 = false;

            //文字列の読み込み
            Kifu kifu = new Kifu();
            if (kifuType == KifuType.CSA)
            {
                kifu.ReadCSAString(kifuStr);
            }
            else if (kifuType == KifuType.KIF || kifuType == KifuType.KI2)
            {
                // Only the KIF/KI2 reader reports KI2 content; the other formats leave isKI2
                // false.
                isKI2 = kifu.ReadKIFString(kifuStr);
            }
            else if (kifuType == KifuType.PSN)
            {
                kifu.ReadPSNString(kifuStr);
            }
            else
            {
                return false;
            }

            // Rejecting empty data here beeps and keeps the current record.
            if (ignoreNoData && !kifu.HasData())
            {
                SystemSounds.Beep.Play();
                return false;
            }

            // 局面のチェック
            string reason = kifu.InvalidReason();
            // A non-null reason rejects the input. It is shown in a message box in changeable
            // modes and stored as the result message in Problem mode; any other mode gets no
            // message.
            if (reason != null)
            {
                if (IsChangeableMode())
                {
                    MessageBox.Show(reason, Resources.Stop, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else if (boardMode == BoardMode.Problem)
                {
                    problemInfo.ResultMessage = reason;
                }
                return false;
            }

            ClearAllInfo();

            // OpenKifuFile sets the real path again after this returns; string loads stay
            // untitled.
            SetCurrFilePath("");
            //棋譜情報のリストにセット
            string senteName;
            string goteName;
            kifu.GetKifuContent(out kifuInfoList, out senteName, out goteName);

            // Entry 0's lists are applied into the form's own lists through the ref parameters.
            kifuInfoList[0].ApplyTo(ref kyokumenList, ref moveList, ref timeList);

            //対局者名
            senteNameLabel.Text = senteName;
            goteNameLabel.Text = goteName;

            UpdateKifuListBox(0);

            // In Problem mode an empty record is reported but still counts as success.
            if (boardMode == BoardMode.Problem && kyokumenList.Count == 0)
            {
                problemInfo.ResultMessage = Resources.FileHasNoContent;
            }

            return true;
        }

        //棋譜と評価値グラフを表示する
        public void OpenKifuAndScore(string kifuStr, string scoreListStr)
        {
            // The score graph is drawn only when the load left positions and a score string was
            // given.
            OpenKifuString(kifuStr);
            if (kyokumenList.Count > 0 && !string.IsNullOrEmpty(scoreListStr))
            {
                graphControl.ShowGraph(kyokumenList[0].Turn, moveList, scoreListStr, true);
            }
        }

        //棋譜中の評価値(*100 +1 -10 -1.5)をグラフ用に変換する
        public string GetScoreListStrInComment()
        {
            // Builds a comma-separated score list with one entry per real move from the comments
            // of kyokumenList[1] to kyokumenList[moveNum]. A comment starting with "* " or "** "
            // whose second space-separated token is an integer gives that score, negated when the
            // position's IsTurnSente is true. Any other comment gives "0". Only integers parse, so
            // "* -1.5" also gives "0". For example, "* 120" where IsTurnSente is false, then an
            // empty comment, then "** 30" where IsTurnSente is true yields "120, 0, -30".
            string result = "";
            bool found = false;
            // The loop indexes kyokumenList up to moveNum, so kyokumenList must hold at least
            // moveNum + 1 entries; index 0 is never read.
            int moveNum = MoveUtil.CountRealMoves(kifuInfoList[0].MoveList);

            for (int i = 1; i <= moveNum; i++)
            {
                Kyokumen kyoku = kyokumenList[i];
                string comment = kyoku.Comment;

                //棋譜ファイルで'で元々コメント記号があった場合はそのままへ
                if (comment.StartsWith("** ") || comment.StartsWith("* "))
                {
                    string[] strs = comment.Split(new[] { ' ' },
                                                    StringSplitOptions.RemoveEmptyEntries);
                    int score;
                    // strs[0] is the star marker and strs[1] the candidate number;
                    // RemoveEmptyEntries lets "*  50" with two spaces still parse.
                    if (strs.Length >= 2 && int.TryParse(strs[1], out score))
                    {
                        if (kyoku.IsTurnSente)
                        {
                            score = -score;
                        }

                        // A separator precedes every entry except the first; a leading "0" also
                        // counts as content, so later entries are still separated.
                        if (!result.Equals(""))
                        {
                            result += ", ";
                        }
                        result += score;
                        found = true;
                    }
                    else
                    {
                        if (!result.Equals(""))
                        {
                            result += ", ";
                        }
                        result += "0";
                    }
                }
                else
                {
                    if (!result.Equals(""))
                    {
                        result += ", ";
                    }
                    result += "0";
                }
            }

            // A list made only of "0" placeholders means no score was present, and the caller then
            // skips drawing the graph.
            if (!found)
            {
                return "";
            }

            return result;
        }

        //comment内のCSAPv形式の文字列を現在の棋譜タイプの形式に変換する
        public void ConvertCSAPvInComment()
        {
            for (int i = 0; i < kifuInfoList.Count; i++)
            {
                int moveNum = MoveUtil.CountRealMoves(kifuInfoList[i].MoveList);

                for (int j = 1; j <= moveNum; j++)
                {
                    Kyokumen kyoku = kifuInfoList[i].KyokumenList[j];
                    string comment = kyoku.Comment;

                    //変換した文字列
                    string newComment = "";
                    //1つでも新しい表記に変換できたか
                    bool convertedSomething = false;

                    string prevMove = "";
                    // prevMove is MoveList[j - 1], the move played from KyokumenList[j - 1], in
                    // CSA form with its side sign; for j == 1 it stays empty.
                    if (j > 1)
                    {
                        Te move = kifuInfoList[i].MoveList[j - 1];
                        prevMove = move.CSATebanSign() + KifuUtil.MoveToCSAString(move); ;
                    }

                    // initKyoku is the position every segment's side sign is checked against; only
                    // the reverse branch below swaps it for the previous position.
                    Kyokumen initKyoku = new Kyokumen(kyoku);
                    int searchIndex = 0;
                    string pvStr = "";
                    //残りの文字列を後で付け足すか
                    bool appendRest = false;
                    while (true)
                    {
                        //部分文字列の開始位置
                        int pvStart = KifuUtil.CSAMoveStringIndexOf(comment, searchIndex + pvStr.Length);
                        // The search starts just past the previous segment; on the first pass
                        // pvStr is empty, so it starts at searchIndex 0.
                        if (pvStart == -1)
                        {
                            break;
                        }
                        searchIndex = pvStart;

                        if (newComment.Equals(""))
                        {
                            // Copies the text before the first match once, as long as nothing has
                            // been written to newComment yet.
                            newComment = comment.Substring(0, searchIndex);
                        }

                        // Searching from searchIndex + 1 avoids finding the same match again, so
                        // the segment ends where the next match begins.
                        int pvEnd = KifuUtil.CSAMoveStringIndexOf(comment, searchIndex + 1);
                        if (pvEnd != -1)
                        {
                            pvStr = comment.Substring(searchIndex, pvEnd - searchIndex);
                        }
                        else
                        {
                            pvStr = comment.Substring(searchIndex);
                        }

                        //指し手としてありえる文字数7あったら
                        if (pvStr.Length >= 7)
                        {
                            //ターンが一致してたら
                            if ((initKyoku.IsTurnSente && pvStr.StartsWith("+")) ||
                                (initKyoku.IsTurnGote && pvStr.StartsWith("-")))
                            {
                                string newPvStr;
                                // KIF conversion also takes prevMove, which CSAPvToKIF receives
                                // alongside the position; PSN conversion takes only the position.
                                if (isJapanese)
                                {
                                    newPvStr = KifuUtil.CSAPvToKIF(pvStr, initKyoku, prevMove);
                                }
                                else
                                {
                                    newPvStr = KifuUtil.CSAPvToPSN(pvStr, initKyoku);
                                }
                                // An empty result means the segment could not be converted, so the
                                // raw segment is kept in the else branch instead.
                                if (!newPvStr.Equals(""))
                                {
                                    // PSN text is separated from the preceding text by a space;
                                    // KIF text is appended directly.
                                    if (!isJapanese && !newComment.Equals("") && !newComment.EndsWith(" "))
                                    {
                                        newComment += " ";
                                    }
                                    newComment += newPvStr;
                                    // prevMove becomes the raw segment just converted, and later
                                    // segments pass it to CSAPvToKIF.
                                    prevMove = pvStr;
                                    convertedSomething = true;

                                    if (pvStr.Length > 7)
                                    {
                                        // Any non-blank text after the first seven characters is
                                        // appended after the converted text. For example, "+7776FU
                                        // (50)" appends " (50)".
                                        string subPvStr = pvStr.Substring(7);
                                        if (!string.IsNullOrWhiteSpace(subPvStr))
                                        {
                                            newComment += subPvStr;
                                        }
                                    }
                                }
                                else
                                {
                                    // After an earlier conversion, a failed one copies the rest of
                                    // the comment unchanged and stops scanning.
                                    newComment += pvStr;
                                    if (convertedSomething)
                                    {
                                        //文字列がまだ後に続いていたら
                                        if (pvStart + pvStr.Length < comment.Length)
                                        {
                                            newComment += comment.Substring(pvStart + pvStr.Length);
                                            break;
                                        }
                                    }
                                }
                                // continue skips the raw append at the end of the loop body,
                                // because this segment has already been written.
                                continue;
                            }
                        }

                        //評価値の上の行に先後逆の指し手があるかも知れないので、
                        //あったら変換したい
                        if (!convertedSomething && pvStr.Length >= 7)
                        {
                            if ((initKyoku.IsTurnSente && pvStr.StartsWith("-")) ||
                                (initKyoku.IsTurnGote && pvStr.StartsWith("+")))
                            {
                                Te prevTe = kifuInfoList[i].MoveList[j - 1];
                                //一つ手前の指し手と一緒か
                                Te te = KifuUtil.CSAMoveStringToTe(pvStr, kifuInfoList[i].KyokumenList[j - 1]);
                                if (te != null && te.Equals(prevTe))
                                {
                                    // From here on initKyoku is the previous position, so later
                                    // segments are checked against the other side to move.
                                    initKyoku = new Kyokumen(kifuInfoList[i].KyokumenList[j - 1]);
                                    string newPvStr;
                                    if (isJapanese)
                                    {
                                        // For KIF, prevMove is reset to MoveList[j - 2] when j >
                                        // 2, one move earlier than before.
                                        if (j > 2)
                                        {
                                            prevTe = kifuInfoList[i].MoveList[j - 2];
                                            prevMove = prevTe.CSATebanSign() + KifuUtil.MoveToCSAString(prevTe);
                                        }
                                        newPvStr = KifuUtil.CSAPvToKIF(pvStr, initKyoku, prevMove);
                                    }
                                    else
                                    {
                                        newPvStr = KifuUtil.CSAPvToPSN(pvStr, initKyoku);
                                    }
                                    if (!isJapanese && !newComment.Equals("") && !newComment.EndsWith(" "))
                                    {
                                        newComment += " ";
                                    }
                                    newComment += newPvStr;
                                    prevMove = pvStr;
                                    convertedSomething = true;

                                    if (pvStr.Length > 7)
                                    {
                                        string subPvStr = pvStr.Substring(7);
                                        if (!string.IsNullOrWhiteSpace(subPvStr))
                                        {
                                            newComment += subPvStr;
                                        }
                                    }
                                    continue;
                                }
                                else
                                {
                                    // A reverse-signed segment that is not the previous move is
                                    // kept as written, and scanning continues.
                                    newComment += pvStr;
                                    continue;
                                }
                            }
                        }

                        // Default path: the raw segment is kept, and once something was converted,
                        // any remaining text is copied after the loop and the scan ends.
                        newComment += pvStr;
                        if (convertedSomething)
                        {
                            //文字列がまだ後に続いていたら
                            if (pvStart + pvStr.Length < comment.Length)
                            {
                                appendRest = true;
                                break;
                            }
                        }
                    }
                    if (appendRest)
                    {
                        // searchIndex + pvStr.Length is the end of the current segment, so
                        // everything after it is copied unchanged.
                        newComment += comment.Substring(searchIndex + pvStr.Length);
                    }

                    if (convertedSomething)
                    {
                        // Comments with no converted segment keep their original text exactly.
                        kyoku.Comment = newComment;
                    }
                }
            }
        }

        /// <summary>
        /// Overload with no game result, the whole record and no file-save encoding choice.
        /// </summary>
        private string MakeKifuString(KifuType kifuType)
        {
            return MakeKifuString(kifuType, false, false, false);
        }

        //ファイル保存用
        private string MakeKifuString(KifuType kifuType, bool willSaveFile)
        {
            return MakeKifuString(kifuType, false, false, willSaveFile);
        }

        /// <summary>
        /// Serializes all of kifuInfoList with currKifuInfoNum and the player names from the
        /// labels. isGameResult reaches only the CSA writer, and currVariationOnly is honoured only
        /// for KIF and PSN. KI2 and PSN2 always write the whole record, and an unhandled type
        /// returns "".
        /// </summary>
        private string MakeKifuString(KifuType kifuType, bool isGameResult,
            bool currVariationOnly, bool willSaveFile)
        {
            string result = "";
            //作成クラス
            Kifu kifu = new Kifu(kifuInfoList, currKifuInfoNum, senteNameLabel.Text, goteNameLabel.Text);

            //どのタイプのデータにするか
            bool isUTF8 = (willSaveFile && viewPref.SavedFileEncoding == Encoding.UTF8);
            if (kifuType == KifuType.CSA)
            {
                result = kifu.MakeKifuCSAString(isGameResult);
            }
            else if (kifuType == KifuType.KIF)
            {
                if (currVariationOnly)
                {
                    result = kifu.MakeKifuKIFString(kifuInfoList[currKifuInfoNum], isUTF8);
                }
                else
                {
                    result = kifu.MakeKifuKIFString(isUTF8);
                }
            }
            else if (kifuType == KifuType.KI2)
            {
                result = kifu.MakeKifuKI2String(isUTF8);
            }
            else if (kifuType == KifuType.PSN)
            {
                if (currVariationOnly)
                {
                    result = kifu.MakeKifuPSNString(kifuInfoList[currKifuInfoNum]);
                }
                else
                {
                    result = kifu.MakeKifuPSNString();
                }
            }
            else if (kifuType == KifuType.PSN2)
            {
                result = kifu.MakeKifuPSN2String();
            }

            return result;
        }

        /// <summary>
        /// Overload for output that is not a file, so the UTF-8 flag stays false.
        /// </summary>
        private string MakeBoardString(KifuType kifuType)
        {
            return MakeBoardString(kifuType, false);
        }

        /// <summary>
        /// Serializes only the displayed position kyokumen with the player names; types other than
        /// CSA, KIF and PSN return "".
        /// </summary>
        private string MakeBoardString(KifuType kifuType, bool willSaveFile)
        {
            string result = "";
            Kifu kifu = new Kifu(kyokumen, senteNameLabel.Text, goteNameLabel.Text);

            if (kifuType == KifuType.CSA)
            {
                result = kifu.MakeBoardCSAString();
            }
            else if (kifuType == KifuType.KIF)
            {
                // KIF output also needs the handicap state of the initial position and the context
                // of the current move number tesu.
                bool isKomaochi = KomaochiUtil.IsKomaochi(kyokumenList[0]);
                // Missing context is passed as null: at tesu 1, prevTe is moveList[0], prevTe2 is
                // null and prevKyokumen is kyokumenList[0]; at tesu 0 all three are null.
                Te prevTe = (tesu > 0) ? moveList[tesu - 1] : null;
                Te prevTe2 = (tesu > 1) ? moveList[tesu - 2] : null;
                Kyokumen prevKyokumen = (tesu > 0) ? kyokumenList[tesu - 1] : null;
                bool isUTF8 = (willSaveFile && viewPref.SavedFileEncoding == Encoding.UTF8);
                result = kifu.MakeBoardKIFString(isKomaochi, prevTe, prevTe2, prevKyokumen, tesu, isUTF8);
            }
            else if (kifuType == KifuType.PSN)
            {
                result = kifu.MakeBoardPSNString();
            }
            return result;
        }


        /// <summary>
        /// Loads an XML analysis file and rejects it when it holds no data, or when its record is
        /// not CSA, KIF or PSN text, for example KI2 or PSN2. It also rejects a record without
        /// positions, and one whose moves differ from the moves rebuilt from the analysis lines.
        /// Only after all checks pass does it open the record and scores and hand the analysis to
        /// analyzeGameResultForm.
        /// </summary>
        private void OpenGameAnalysis(string path)
        {
            GameAnalysis analysis = new GameAnalysis();
            XMLUtil.LoadGameAnalysisFile(path, analysis);

            if (!analysis.HasData())
            {
                MessageBox.Show(Resources.NoAnalysisDataInFile, Resources.Stop, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            KifuType kifuType = KifuUtil.GetKifuType(analysis.KifuStr);
            Kifu kifu = new Kifu();
            if (kifuType == KifuType.CSA)
            {
                kifu.ReadCSAString(analysis.KifuStr);
            }
            else if (kifuType == KifuType.KIF)
            {
                kifu.ReadKIFString(analysis.KifuStr);
            }
            else if (kifuType == KifuType.PSN)
            {
                kifu.ReadPSNString(analysis.KifuStr);
            }
            else
            {
                MessageBox.Show(Resources.InvalidAnalysisData, Resources.Stop, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // This local list shadows the field kifuInfoList, so the validation parse does not
            // disturb the form's record.
            List<KifuInfo> kifuInfoList = new List<KifuInfo>();
            string senteName;
            string goteName;
            kifu.GetKifuContent(out kifuInfoList, out senteName, out goteName);

            if (kifuInfoList[0].KyokumenList.Count == 0)
            {
                MessageBox.Show(Resources.InvalidAnalysisData, Resources.Stop, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            Kifu kifu2 = new Kifu();
            List<Te> analyzeMoveList;

            // Analysis lines are read as KIF when isJapanese is set and as PSN2 otherwise,
            // starting from the record's initial position.
            if (isJapanese)
            {
                analyzeMoveList = kifu2.GetMoveListFromKIFGameAnalysis(kifuInfoList[0].KyokumenList[0], analysis.InfoList);
            }
            else
            {
                analyzeMoveList = kifu2.GetMoveListFromPSN2GameAnalysis(kifuInfoList[0].KyokumenList[0], analysis.InfoList);
            }

            // The rebuilt move list must match the record's moves, so an analysis cannot be
            // attached to a different game.
            if (!MoveUtil.IsMoveListSame(kifuInfoList[0].MoveList, analyzeMoveList))
            {
                MessageBox.Show(Resources.InvalidAnalysisData, Resources.Stop, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // OpenKifuAndScore parses the record again into the form's own fields and draws the
            // saved score graph.
            OpenKifuAndScore(analysis.KifuStr, analysis.ScoreListStr);

            // Uses the freshly loaded initial turn and moveList, so this has to run after the
            // record is opened.
            analyzeGameResultForm.SetAnalysis(analysis, kyokumenList[0].Turn, moveList);

            // The title shows the analysis file's name while currFilePath is emptied right after.
            SetCurrFilePath(path);
            currFilePath = "";

            // When the form is not already shown, the menu handler is called with null arguments
            // to show it.
            if (!analyzeGameResultToolStripMenuItem.Checked)
            {
                analyzeGameResultToolStripMenuItem_Click(null, null);
            }
            // A minimized form is restored; otherwise it is only brought forward with Select.
            if (analyzeGameResultForm.WindowState == FormWindowState.Minimized)
            {
                analyzeGameResultForm.WindowState = FormWindowState.Normal;
            }
            else
            {
                analyzeGameResultForm.Select();
            }
        }

        /// <summary>
        /// Gathers the record text, the graph's score list, the engine name and time, and the
        /// analysis form's score and info lists into one GameAnalysis written as XML. The record is
        /// written as CSA when there is a single kifuInfoList entry, and as KIF or PSN2, depending
        /// on isJapanese, when there are more. isGameResult is true and the whole record is
        /// written.
        /// </summary>
        private void SaveGameAnalysis(string path)
        {
            KifuType kifuType = KifuType.CSA;
            if (kifuInfoList.Count > 1)
            {
                kifuType = isJapanese ? KifuType.KIF : KifuType.PSN2;
            }
            string kifuStr = MakeKifuString(kifuType, true, false, false);
            string scoreListStr = graphControl.GetScoreListStr();
            string engineName = "";
            string time = "";
            analyzeGameResultForm.GetEngineNameAndTime(ref engineName, ref time);
            string infoListStr = analyzeGameResultForm.GetScoreListStr();
            var analyzeInfoList = analyzeGameResultForm.GetAnalysisInfoList();
            GameAnalysis analysis = new GameAnalysis(kifuStr, scoreListStr,
                                                        engineName, time, infoListStr, analyzeInfoList);

            XMLUtil.SaveGameAnalysisFile(path, analysis);
        }


        //盤面または評価値グラフの画像保存
        private void SaveBoardOrGraphImage(bool isBoard)
        {
            openSavePref.SetInitialDirectory(saveFileDialog, DialogType.SaveImage);
            saveFileDialog.Filter = Resources.SaveImageFileFilter;
            saveFileDialog.FilterIndex = saveImageFilterIndex;
            saveFileDialog.Tag = "";
            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                saveImageFilterIndex = saveFileDialog.FilterIndex;
                // FilterIndex is 1-based: index 1 gives PNG and any other index gives JPEG.
                ImageFormat format = (saveImageFilterIndex == 1) ? ImageFormat.Png : ImageFormat.Jpeg;

                if (isBoard)
                {
                    SaveOrCopyBoardImage(saveFileDialog.FileName, format);
                }
                else
                {
                    SaveOrCopyGraphImage(saveFileDialog.FileName, format);
                }
                openSavePref.SaveInitialDirectory(saveFileDialog, DialogType.SaveImage);
            }
            saveFileDialog.Tag = null;
        }

        /// <summary>
        /// Renders the board picture box into a bitmap of its size, then draws the turn label over
        /// it at the label's offset from the board. A null path copies the result to the clipboard
        /// instead of saving it, and the bitmap is disposed in every case.
        /// </summary>
        private void SaveOrCopyBoardImage(string path, ImageFormat format)
        {
            Bitmap image = new Bitmap(boardPictureBox.Size.Width, boardPictureBox.Size.Height);
            try
            {
                boardPictureBox.DrawToBitmap(image,
                                             new Rectangle(Point.Empty, boardPictureBox.Size));

                // The offset is the label location minus the board's top-left corner; a label at
                // (500, 20) with the board at (10, 30) gives (490, -10).
                Point point = tebanLabel.Location - new Size(boardPictureBox.Left, boardPictureBox.Top);
                tebanLabel.DrawToBitmap(image, new Rectangle(point, boardPictureBox.Size));

                if (path != null)
                {
                    image.Save(path, format);
                }
                else
                {
                    // The clipboard receives a separate bitmap, so disposing image in finally does
                    // not affect it.
                    Clipboard.SetImage(new Bitmap(image)); // Mono は貼り付け時に画像を読むので、破棄しない複製を渡す
                }
            }
            finally
            {
                if (image != null)
                {
                    image.Dispose();
                }
            }
        }

        /// <summary>
        /// Renders the graph control into a bitmap of its size and either saves it to path or, when
        /// path is null, copies a separate bitmap to the clipboard before disposing the original.
        /// </summary>
        private void SaveOrCopyGraphImage(string path, ImageFormat format)
        {
            Bitmap image = new Bitmap(graphControl.Size.Width, graphControl.Size.Height);
            try
            {
                graphControl.DrawToBitmap(image,
                                            new Rectangle(Point.Empty, graphControl.Size));
                if (path != null)
                {
                    image.Save(path, format);
                }
                else
                {
                    Clipboard.SetImage(new Bitmap(image)); // Mono は貼り付け時に画像を読むので、破棄しない複製を渡す
                }
            }
            finally
            {
                if (image != null)
                {
                    image.Dispose();
                }
            }
        }

        /// <summary>
        /// Stores the path and sets the window title to the file name without directories, or to
        /// the untitled text when the path is "". For example, "dir/game.kif" gives "game.kif - "
        /// followed by the application name.
        /// </summary>
        private void SetCurrFilePath(string path)
        {
            currFilePath = path;
            if (currFilePath.Equals(""))
            {
                Text = Resources.Untitled + " - " + Resources.Shogidokoro;
            }
            else
            {
                Text = Path.GetFileName(currFilePath) + " - " + Resources.Shogidokoro;
            }
        }

        /// <summary>
        /// Asks only when kyokumenList has more than one entry; with zero or one entry, or when the
        /// user answers Yes, it returns true.
        /// </summary>
        private bool ConfirmClearKifuList()
        {
            if (kyokumenList.Count > 1)
            {
                DialogResult dr = MessageBox.Show(Resources.WantToClearKifu,
                                                    Resources.Confirm, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                if (dr == DialogResult.No)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Replaces the record with a single new position built from board, mochigoma and which,
        /// but only after ConfirmClearKifuList agrees. The path is cleared and the position is
        /// redrawn before the controls are enabled.
        /// </summary>
        private void InitBoardAndInfo(byte[,] board, int[] mochigoma, byte which)
        {
            if (!ConfirmClearKifuList())
            {
                return;
            }

            ClearAllInfo();

            SetCurrFilePath("");
            kyokumen = new Kyokumen(board, mochigoma, which);
            SetTebanLabelString(true);
            SetTebanLabel();
            DrawCurrentBitmap();

            EnableControls();
        }

        /// <summary>
        /// Prepares a network game as server: the mode switches to WaitNetwork first, and network
        /// and series state are reset. For EngineToNetwork, an engine is started in slot 0 and sent
        /// "usi"; a failed launch returns to Normal mode. Only HumanToNetwork connects to a server
        /// here, using the plain, Floodgate or Denou preferences in that order of checks.
        /// </summary>
        private void StartServerMatch()
        {
            SetBoardMode(BoardMode.WaitNetwork);
            networkInfo = new NetworkInfo(ProtocolMode.Server);
            seriesInfo = new SeriesInfo();
            seriesLabel.Text = "";
            SetCurrFilePath("");

            // An engine-to-network game shows one engine, so the second info panel is hidden and
            // the layout resized.
            if (matchInfo.MatchType == MatchType.EngineToNetwork &&
                infoViewPanel2.Visible)
            {
                infoViewPanel2.Hide();
                ChangeInfoViewSize();
            }

            ReadyNextMatch(false);
            analyzeGameResultForm.ClearAllInfo();
            // The flag is set before the engine starts, so it is already true when the new process
            // answers.
            sendSetOption = true;

            KillProcessIfAlive();
            if (matchInfo.MatchType == MatchType.EngineToNetwork)
            {
                if (isBoardViewRotated)
                {
                    // The board is returned to its unrotated view by calling the menu handler
                    // once.
                    rotateBoardViewToolStripMenuItem_Click(null, null);
                }

                Engine engine = matchInfo.HumanEngines[0].Engine;
                Process process = ProcessUtil.StartProcess(engine.Path, DataReceivedHandler1);
                if (process == null)
                {
                    SetBoardMode(BoardMode.Normal);
                    return;
                }

                processInfo[0] = new ProcessInfo(engine, process);
                SendToEngine(0, "usi");
            }
            else
            {
                processInfo[0] = null;
            }
            // Slot 1 is always emptied, since this mode uses at most one engine.
            processInfo[1] = null;

            //人間と対局する場合はサーバに接続
            if (matchInfo.MatchType == MatchType.HumanToNetwork)
            {
                if (!matchInfo.IsFloodgate)
                {
                    ConnectToServer(serverMatchPref.HostName, serverMatchPref.LoginName, serverMatchPref.Password);
                }
                else if (!matchInfo.IsDenou)
                {
                    ConnectToServer(serverMatchFloodgatePref.HostName, serverMatchFloodgatePref.LoginName, serverMatchFloodgatePref.Password);
                }
                else
                {
                    ConnectToServer(serverMatchDenouPref.HostName, serverMatchDenouPref.LoginName, serverMatchDenouPref.Password);
                }
            }
        }

        /// <summary>
        /// Puts the form into Match mode showing a waiting label, with the board unrotated and both
        /// info panels visible. Open socket connections are closed before the tournament timer
        /// starts ticking every 100 ms.
        /// </summary>
        private void StartTournament()
        {
            SetCurrFilePath("");

            SetBoardMode(BoardMode.Match);
            modeLabel.Text = Resources.Waiting;

            if (isBoardViewRotated)
            {
                rotateBoardViewToolStripMenuItem_Click(null, null);
            }
            if (!infoViewPanel2.Visible)
            {
                infoViewPanel2.Show();
                ChangeInfoViewSize();
            }

            analyzeGameResultForm.ClearAllInfo();

            //対局前にソケット接続を閉じる
            CloseTCPIfOpen();

            tournamentTimer.Interval = 100;
            tournamentTimer.Start();
        }

        /// <summary>
        /// Starts one engine-versus-engine pairing from game 1. Engine 0 takes sente and engine 1
        /// gote, in names, info views and ProcessInfo tags 16 and 32. If the second launch fails,
        /// the first engine is sent "quit" and the display is cleared back to Normal mode. "usi"
        /// goes to both engines only after both processes have started.
        /// </summary>
        private void StartTournamentPair()
        {
            matchInfo.CurrGameIndex = 1;
            matchInfo.IsGameEnded = false;

            ReadyNextMatch(false);

            senteNameLabel.Text = matchInfo.HumanEngines[0].Engine.NameWithSuffix;
            goteNameLabel.Text = matchInfo.HumanEngines[1].Engine.NameWithSuffix;
            seriesInfo = new SeriesInfo(senteNameLabel.Text, goteNameLabel.Text);
            SetSeriesLabel(false);

            infoViewControl[0].SetEngineName(seriesInfo.SenteName, 16);
            infoViewControl[1].SetEngineName(seriesInfo.GoteName, 32);

            KillProcessIfAlive();

            Engine engine1 = matchInfo.HumanEngines[0].Engine;
            Process process1 = ProcessUtil.StartProcess(engine1.Path, DataReceivedHandler1);
            if (process1 == null)
            {
                SetBoardMode(BoardMode.Normal);
                ClearNameAndTimeInfo();
                ClearThinkAndSeriesInfo();
                return;
            }

            // The same value 16 is given to infoViewControl[0] above, pairing slot 0 with that
            // view; 32 likewise pairs slot 1.
            processInfo[0] = new ProcessInfo(16, engine1, process1);
            Engine engine2 = matchInfo.HumanEngines[1].Engine;
            Process process2 = ProcessUtil.StartProcess(engine2.Path, DataReceivedHandler2);
            if (process2 == null)
            {
                SendToEngine(0, "quit");
                SetBoardMode(BoardMode.Normal);
                ClearNameAndTimeInfo();
                ClearThinkAndSeriesInfo();
                return;
            }

            processInfo[1] = new ProcessInfo(32, engine2, process2);
            SetInfoViewLocation();
            SendToEngine(0, "usi");
            SendToEngine(1, "usi");
            // Records the current time in timeInfo.PrevTime after both engines were sent "usi".
            timeInfo.PrevTime = DateTime.Now;
        }

        /// <summary>
        /// Starts single-position analysis with analyzePref.Engine. The position must be valid for
        /// Match mode, and a position with no record is first initialised with its comment text. If
        /// the last move shown is a null move, the list steps back one row. Legal moves are
        /// computed before the mode changes, and the toolbar switches to its quit-analysis state. A
        /// failed launch calls the analyze button handler to undo all of this.
        /// </summary>
        private void StartAnalyze()
        {
            //局面のチェック
            string reason = kyokumen.IsPositionValid(BoardMode.Match);
            if (reason != null)
            {
                MessageBox.Show(reason, Resources.Stop, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            if (kyokumenList.Count == 0)
            {
                kyokumen.Comment = commentRichTextBox.Text;
                InitializeBoard();
            }

            //現在の局面が手待ち局面だったら手戻し
            if (tesu > 0 && moveList[tesu - 1].IsNullMove)
            {
                // Decrementing SelectedIndex moves the list back one row, before the legal moves
                // and AnalyzeInfo use the position and tesu.
                kifuListBox.SelectedIndex--;
            }

            //現局面の指し手一覧をあらかじめ求める
            possibleMoves = kyokumen.MakeLegalMoves(possibleMoveArray);

            analyzeInfo = new AnalyzeInfo(tesu);

            SetBoardMode(BoardMode.Analyze);

            if (infoViewPanel2.Visible)
            {
                infoViewPanel2.Hide();
                ChangeInfoViewSize();
            }
            infoViewControl[0].SetEngineName(analyzePref.Engine.NameWithSuffix, 0);
            infoViewControl[1].ClearAllInfo();

            KillProcessIfAlive();

            toolInterruptButton.ToolTipText = Resources.AnalyzingInterrupt;
            toolAnalyzeButton.Checked = true;
            toolAnalyzeButton.Image = quitAnalyzeButtonImage;
            toolAnalyzeButton.ToolTipText = Resources.AnalyzingQuit;
            //画像差し替えを有効にするため一回隠す
            toolAnalyzeButton.Visible = false;
            toolAnalyzeButton.Visible = true;

            Process process = ProcessUtil.StartProcess(analyzePref.Engine.Path, DataReceivedHandler1);
            if (process == null)
            {
                toolAnalyzeButton_Click(null, null);
                return;
            }

            // The engine process is tagged with the current side to move.
            processInfo[0] = new ProcessInfo(kyokumen.Turn, analyzePref.Engine, process);
            SendToEngine(0, "usi");
        }

        /// <summary>
        /// Starts analysis of the whole game with analyzeGamePref.Engine. It needs at least one
        /// move, and when not starting from the initial position, real moves must remain after
        /// tesu; with 10 real moves and tesu at 10, it stops with an error. The initial position
        /// must be valid for Match mode.
        /// </summary>
        private void StartAnalyzeGame()
        {
            if (moveList.Count == 0)
            {
                MessageBox.Show(Resources.NoMove, Resources.Stop, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            if (analyzeGamePref.FromStartingPosition == false)
            {
                int realMoveNum = MoveUtil.CountRealMoves(moveList);
                if (tesu >= realMoveNum)
                {
                    MessageBox.Show(Resources.NoMovesAfterCurrentPosition, Resources.Stop, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }

            //局面のチェック
            string reason = kyokumenList[0].IsPositionValid(BoardMode.Match);
            if (reason != null)
            {
                MessageBox.Show(reason, Resources.Stop, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            SetBoardMode(BoardMode.AnalyzeGame);
            //現在の手を0でセット
            if (analyzeGamePref.FromStartingPosition)
            {
                // Starting from the initial position also selects row 0, so the display matches
                // the starting index 0.
                analyzeGameInfo = new AnalyzeGameInfo(null, 0);
                kifuListBox.SelectedIndex = 0;
            }
            else
            {
                analyzeGameInfo = new AnalyzeGameInfo(null, tesu);
            }
            seriesLabel.Text = "";

            if (infoViewPanel2.Visible)
            {
                infoViewPanel2.Hide();
                ChangeInfoViewSize();
            }
            infoViewControl[0].ClearAllInfo();
            infoViewControl[1].ClearAllInfo();

            // Row 0 of kifuListBox is skipped; every later row is normalised by MakeNewKifuLine
            // and cut at the first space found from index 6 on, dropping anything after the move
            // text.
            List<string> kifuMoveList = new List<string>();
            //棋譜リストの各行から指し手の文字列を取ってくる
            for (int i = 1; i < kifuListBox.Items.Count; i++)
            {
                string moveString = (string)kifuListBox.Items[i];
                moveString = MakeNewKifuLine(moveString, false, i);

                int commentIndex = moveString.IndexOf(" ", 6);
                if (commentIndex != -1)
                {
                    moveString = moveString.Substring(0, commentIndex);
                }
                kifuMoveList.Add(moveString);
            }

            // The result form receives the initial turn, the move strings, moveList and tesu
            // before it is shown.
            analyzeGameResultForm.Init(kyokumenList[0].Turn, kifuMoveList, moveList, tesu);
            if (!analyzeGameResultToolStripMenuItem.Checked)
            {
                analyzeGameResultToolStripMenuItem_Click(null, null);
            }
            if (analyzeGameResultForm.WindowState == FormWindowState.Minimized)
            {
                analyzeGameResultForm.WindowState = FormWindowState.Normal;
            }
            else
            {
                analyzeGameResultForm.Select();
            }

            KillProcessIfAlive();

            Process process = ProcessUtil.StartProcess(analyzeGamePref.Engine.Path, DataReceivedHandler1);
            if (process == null)
            {
                SetBoardMode(BoardMode.Normal);
                return;
            }

            processInfo[0] = new ProcessInfo(kyokumen.Turn, analyzeGamePref.Engine, process);
            SendToEngine(0, "usi");
        }

        /// <summary>
        /// Starts problem solving with problemPref.Engine. The position must be valid for Problem
        /// mode, and a position with no record is first initialised with its comment text.
        /// problemInfo is replaced before the mode switches. A failed launch also clears the
        /// thinking and series display on the way back to Normal mode.
        /// </summary>
        private void StartSolveProblem()
        {
            //局面のチェック
            string reason = kyokumen.IsPositionValid(BoardMode.Problem);
            if (reason != null)
            {
                MessageBox.Show(reason, Resources.Stop, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            if (kyokumenList.Count == 0)
            {
                kyokumen.Comment = commentRichTextBox.Text;
                InitializeBoard();
            }

            problemInfo = new ProblemInfo(true, null);
            SetBoardMode(BoardMode.Problem);

            if (infoViewPanel2.Visible)
            {
                infoViewPanel2.Hide();
                ChangeInfoViewSize();
            }
            infoViewControl[0].SetEngineName(problemPref.Engine.NameWithSuffix, kyokumen.Turn);
            infoViewControl[1].ClearAllInfo();

            KillProcessIfAlive();

            Process process = ProcessUtil.StartProcess(problemPref.Engine.Path, DataReceivedHandler1);
            if (process == null)
            {
                SetBoardMode(BoardMode.Normal);
                ClearThinkAndSeriesInfo();
                return;
            }

            processInfo[0] = new ProcessInfo(kyokumen.Turn, problemPref.Engine, process);
            SendToEngine(0, "usi");
        }
    }
}
