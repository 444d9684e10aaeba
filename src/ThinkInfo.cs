/*
 * Parses one USI engine info line into display strings plus the multipv number, score, node count
 * and raw pv. AddInfo walks the space-separated tokens, with elem holding the last keyword seen.
 * The next token becomes that keyword's value, after which elem is cleared; pv stays active, so
 * all later tokens join the pv, and "string" takes the rest of the line. Pv and currmove moves are
 * converted to KIF or PSN on copies of the position, which start after the ponder move if there is
 * one; after a failed conversion, the remaining moves are shown raw. A new instance is used for
 * each line.
 */
using System;

namespace Shogidokoro
{
    /// <summary>
    /// The values index infoItems. The first six also match the column order of the info list,
    /// where score, bound and pv are SubItems 3, 4 and 5.
    /// </summary>
    public enum InfoItem
    {
        Time = 0,
        Depth = 1,
        Nodes = 2,
        Score = 3,
        Bound = 4,
        Pv = 5,
        CurrMove = 6,
        Nps = 7,
        HashFull = 8,
    };

    // エンジンのthinking情報保存用クラス
    internal class ThinkInfo
    {
        /// <summary>
        /// The same side code InfoViewControl uses for the second player.
        /// </summary>
        private const byte GoteSide = 32;
        /// <summary>
        /// Stored score for a mate, with the sign showing which side mates.
        /// </summary>
        private const int MateScore = 100000;

        /// <summary>
        /// Stays 0 when the line has no multipv token.
        /// </summary>
        private int multiPV;
        private int score;
        /// <summary>
        /// Set by a cp score or a signed mate; a plain "mate 0" does not set it.
        /// </summary>
        private bool scoreSet;
        private long nodes;
        /// <summary>
        /// Raw SFEN moves that converted successfully, separated by spaces.
        /// </summary>
        private string pvStr = "";
        // 0: time, 1: depth, 2: nodes, 3: score, 4: bound, 5: pv, 6: currmove, 7: nps, 8: hashfull
        private string[] infoItems = new string[Enum.GetNames(typeof(InfoItem)).Length];

        #region コンストラクタ
        #region public ThinkInfo():デフォルトコンストラクタ
        /// <summary>
        /// Every item starts empty, so ItemExists reports false and the += appends below start from
        /// "".
        /// </summary>
        public ThinkInfo()
        {
            for (int i = 0; i < infoItems.Length; i++)
            {
                infoItems[i] = "";
            }
        }
        #endregion
        #endregion

        #region getter

        #region public string GetInfoItem(InfoItem item)
        public string GetInfoItem(InfoItem item)
        {
            return infoItems[(int)item];
        }
        #endregion

        #region public bool ItemExists(InfoItem item)
        public bool ItemExists(InfoItem item)
        {
            return !infoItems[(int)item].Equals("");
        }
        #endregion

        #region public int GetMultiPV()
        public int GetMultiPV()
        {
            return multiPV;
        }
        #endregion

        #region public int GetScore()
        public int GetScore()
        {
            return score;
        }
        #endregion

        #region public bool GetScoreSet()
        public bool GetScoreSet()
        {
            return scoreSet;
        }
        #endregion

        #region public string GetPvStr()
        public string GetPvStr()
        {
            return pvStr;
        }
        #endregion

        #region public long GetNodes()
        public long GetNodes()
        {
            return nodes;
        }
        #endregion

        #endregion

        #region public void AddInfo(string line, string ponderStr, string moveStr, Kyokumen kyokumen, bool isPvToKIF, byte engineTurn, bool reverseGoteScore, int digitGroup)
        public void AddInfo(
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
            // Separate copies for pv and currmove, so converting one does not advance the other.
            Kyokumen pvKyokumen = new Kyokumen(kyokumen);
            Kyokumen currMoveKyokumen = new Kyokumen(kyokumen);
            bool isProcessed = true;

            // 予想応手がある場合は予想応手を指した局面から読み筋を表示する
            // 予想応手がない場合は指した手を直前の手として読み筋を表示する
            string ponder;
            // With a ponder move, both copies are advanced by converting it and the text is
            // discarded. isProcessed records whether that worked; if it failed, every pv and
            // currmove move is shown raw. ponder is then passed as the preceding move to each KIF
            // conversion.
            if (!ponderStr.Equals(""))
            {
                KifuUtil.SFENPvToKIF(ponderStr, pvKyokumen, "", out isProcessed);
                KifuUtil.SFENPvToKIF(ponderStr, currMoveKyokumen, "", out isProcessed);
                ponder = ponderStr;
            }
            else
            {
                ponder = moveStr;
            }

            string[] lineArray = line.Split(
                new char[] { ' ' },
                StringSplitOptions.RemoveEmptyEntries);

            string elem = "";
            string scoreStr = "";

            // 先手はスコアの反転を行わない
            bool isReverseGoteScore = reverseGoteScore && engineTurn == GoteSide;

            foreach (string str in lineArray)
            {
                // Keywords only select the target for the following tokens. A new "pv" keyword
                // restarts the raw pv.
                if (str.Equals("time") ||
                    str.Equals("depth") ||
                    str.Equals("seldepth") ||
                    str.Equals("nodes") ||
                    str.Equals("score") ||
                    str.Equals("pv") ||
                    str.Equals("currmove") ||
                    str.Equals("nps") ||
                    str.Equals("hashfull") ||
                    str.Equals("multipv") ||
                    str.Equals("string"))
                {
                    elem = str;

                    if (str.Equals("pv"))
                    {
                        pvStr = "";
                    }
                    continue;
                }

                // Bound words are taken only after a score value has been read, so elem is empty,
                // and only if score text exists. lowerbound shows "++", or "--" when inverted.
                if (elem.Equals(""))
                {
                    if (str.Equals("lowerbound") || str.Equals("upperbound"))
                    {
                        if (infoItems[(int)InfoItem.Score].Equals(""))
                        {
                            continue;
                        }
                        if (str.Equals("lowerbound"))
                        {
                            infoItems[(int)InfoItem.Bound] = !isReverseGoteScore ? "++" : "--";
                        }
                        else
                        {
                            infoItems[(int)InfoItem.Bound] = !isReverseGoteScore ? "--" : "++";
                        }
                    }
                }

                if (elem.Equals("time"))
                {
                    int millisec;
                    if (int.TryParse(str, out millisec))
                    {
                        // Milliseconds become whole seconds by integer division, so 1999 becomes
                        // 1. A non-numeric value leaves the time empty.
                        infoItems[(int)InfoItem.Time] = KifuUtil.HourMinuteSecondString(millisec / 1000, false, true);
                    }
                    elem = "";
                }
                else if (elem.Equals("depth"))
                {
                    infoItems[(int)InfoItem.Depth] = str;
                    elem = "";
                }
                else if (elem.Equals("seldepth"))
                {
                    // Appends to depth, giving for example "12/20". If seldepth comes before
                    // depth, the later depth assignment replaces it.
                    infoItems[(int)InfoItem.Depth] += "/" + str;
                    elem = "";
                }
                else if (elem.Equals("nodes"))
                {
                    // The display keeps the engine's text with digit grouping. The stored count
                    // becomes 0 when the text is not a number.
                    infoItems[(int)InfoItem.Nodes] = DigitGroupUtil.SeparateNumberString(str, digitGroup);
                    long.TryParse(str, out nodes);
                    elem = "";
                }
                else if (elem.Equals("score"))
                {
                    // The unit token (cp or mate) is remembered, and elem stays "score" until the
                    // value token arrives.
                    if (str.Equals("cp") || str.Equals("mate"))
                    {
                        scoreStr = str;
                    }
                    else
                    {
                        if (scoreStr.Equals("cp"))
                        {
                            int.TryParse(str, out score);
                            scoreSet = true;
                            string scoreText = str;
                            // Only the displayed text is inverted; score keeps the engine's sign.
                            // For example, 150 shows as "-150" and -150 shows as "150", with the
                            // leading minus removed.
                            if (isReverseGoteScore && score != 0)
                            {
                                if (score > 0)
                                {
                                    scoreText = "-" + score.ToString();
                                }
                                else
                                {
                                    scoreText = scoreText.Substring(1);
                                }
                            }
                            infoItems[(int)InfoItem.Score] = scoreText;
                        }
                        else if (scoreStr.Equals("mate"))
                        {
                            int mateNum = 0;
                            int.TryParse(str, out mateNum);
                            // "mate 5" gives "+Mate:5", "mate -3" gives "-Mate:3", and a bare "+"
                            // or "-" gives "+Mate" or "-Mate". An unsigned 0 shows "Mate" and
                            // leaves score unchanged.
                            if (mateNum > 0 || str.StartsWith("+"))
                            {
                                score = MateScore;
                                scoreSet = true;
                                infoItems[(int)InfoItem.Score] = !isReverseGoteScore ? "+" : "-";
                            }
                            else if (str.StartsWith("-"))
                            {
                                score = -MateScore;
                                scoreSet = true;
                                infoItems[(int)InfoItem.Score] = !isReverseGoteScore ? "-" : "+";
                            }
                            infoItems[(int)InfoItem.Score] += "Mate";
                            if (mateNum != 0)
                            {
                                if (mateNum < 0)
                                {
                                    mateNum *= -1;
                                }
                                infoItems[(int)InfoItem.Score] += ":" + mateNum;
                            }
                        }
                        elem = "";
                    }
                }
                else if (elem.Equals("pv"))
                {
                    // Each move is converted on pvKyokumen, which advances it. KIF output gets the
                    // previous move through ponder, while PSN output is joined with spaces. Only
                    // moves that converted go into pvStr. After a failure, later tokens are
                    // appended raw.
                    if (isProcessed)
                    {
                        if (isPvToKIF)
                        {
                            infoItems[(int)InfoItem.Pv] += KifuUtil.SFENPvToKIF(str, pvKyokumen, ponder, out isProcessed);
                            ponder = str;
                        }
                        else
                        {
                            if (!infoItems[(int)InfoItem.Pv].Equals(""))
                            {
                                infoItems[(int)InfoItem.Pv] += " ";
                            }
                            infoItems[(int)InfoItem.Pv] += KifuUtil.SFENPvToPSN(str, pvKyokumen, out isProcessed);
                        }
                        if (isProcessed)
                        {
                            if (!pvStr.Equals(""))
                            {
                                pvStr += " ";
                            }
                            pvStr += str;
                        }
                    }
                    else
                    {
                        infoItems[(int)InfoItem.Pv] += " " + str;
                    }
                }
                else if (elem.Equals("currmove"))
                {
                    // A failed currmove conversion also clears isProcessed, so pv tokens later in
                    // the same line are shown raw.
                    if (isProcessed)
                    {
                        if (isPvToKIF)
                        {
                            infoItems[(int)InfoItem.CurrMove]
                                = KifuUtil.SFENPvToKIF(str, currMoveKyokumen, ponder, out isProcessed);
                        }
                        else
                        {
                            infoItems[(int)InfoItem.CurrMove]
                                = KifuUtil.SFENPvToPSN(str, currMoveKyokumen, out isProcessed);
                        }
                    }
                    else
                    {
                        infoItems[(int)InfoItem.CurrMove] = str;
                    }
                    elem = "";
                }
                else if (elem.Equals("nps"))
                {
                    infoItems[(int)InfoItem.Nps] = DigitGroupUtil.SeparateNumberString(str, digitGroup);
                    elem = "";
                }
                else if (elem.Equals("hashfull"))
                {
                    // Dropping the last digit turns the per-mille value into whole percent: "523"
                    // becomes "52%", "1000" becomes "100%", and a single digit such as "5" becomes
                    // "0%".
                    string hashfull = str.Substring(0, str.Length - 1);
                    if (hashfull.Equals(""))
                    {
                        hashfull = "0";
                    }
                    infoItems[(int)InfoItem.HashFull] = hashfull + "%";
                    elem = "";
                }
                else if (elem.Equals("multipv"))
                {
                    int.TryParse(str, out multiPV);
                    elem = "";
                }
                else if (elem.Equals("string"))
                {
                    // The text after the first " string " in the whole line becomes the pv column,
                    // and parsing ends.
                    int pos = line.IndexOf(" string ") + " string ".Length;
                    infoItems[(int)InfoItem.Pv] = line.Substring(pos);
                    break;
                }
            }
        }
        #endregion
    }
}
