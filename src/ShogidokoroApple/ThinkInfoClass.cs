/*
 * Turns one line of shogi engine thinking output into display strings for the thinking table, plus
 * the numeric score, multi-pv number and move list that callers read back through the getters. The
 * parsing constructor walks the space-separated tokens: a keyword sets currentTag, the next token
 * is stored under the matching InfoItem and usually clears the tag, while pv keeps collecting
 * moves to the end of the line. Moves are converted to KIF or PSN text on copies of the given
 * position, and once a conversion fails the remaining moves are shown as raw tokens. The other two
 * constructors build placeholder rows or rows from ready-made strings.
 */
using System;
using AppKit;
using Foundation;

namespace ShogidokoroApple
{
    public class ThinkInfo
    {
        //form information
        private string[] infoItems = new string[Enum.GetNames(typeof(InfoItem)).Length];
        //multi-pv value
        private int multiPV;
        //score value
        private int score;
        //flag indicating score has been set
        private bool scoreSet;
        //principle variation as shogi engine format string
        private string pvStr = "";
        //tag value
        public int Tag
        {
            get;
            set;
        }
        public bool IsTagSet
        {
            get;
            set;
        }

        //default constructor
        public ThinkInfo()
        {
            // Placeholder row: every item shows "----" except Bound, which stays empty so no bound
            // mark appears.
            for (int i = 0; i < infoItems.Length; i++)
            {
                if (i != (int)InfoItem.Bound)
                {
                    infoItems[i] = "----";
                }
                else
                {
                    infoItems[i] = "";
                }
            }

            // A placeholder counts as tagged with -1, while a parsed row starts at 0 and untagged.
            Tag = -1;
            IsTagSet = true;
        }

        // constructor that takes form information
        public ThinkInfo(string t, string d, string n, string s, string b, string p)
        {
            infoItems[(int)InfoItem.Time] = t;
            infoItems[(int)InfoItem.Depth] = d;
            infoItems[(int)InfoItem.Nodes] = n;
            infoItems[(int)InfoItem.Score] = s;
            infoItems[(int)InfoItem.Bound] = b;
            infoItems[(int)InfoItem.Pv] = p;
        }

        //constructor that takes the information on the engine output line
        public ThinkInfo(string line, string ponderStr, string moveStr, Kyokumen kyokumen, bool isJapanese, byte engineTurn, bool reverseGoteScore, int digitGroup)
        {
            //fill empty string if no values
            for (int i = 0; i < infoItems.Length; i++) infoItems[i] = "";
            // Tag and IsTagSet change only when a positive multipv value is read.
            Tag = 0;
            IsTagSet = false;

            //set kyokumen two sets
            Kyokumen kyokumen1 = new Kyokumen(kyokumen);
            // pv tokens are converted on kyokumen1 and the currmove token on kyokumen2, so each
            // conversion has its own copy of the position.
            Kyokumen kyokumen2 = new Kyokumen(kyokumen);
            bool ok = true;

            string firstPonderStr = "";
            // With a ponder move, both copies are advanced by it first; only the second call's
            // result sets ok, and if it is false every move token is shown raw. firstPonderStr
            // holds the move played just before the first converted move, or moveStr when there is
            // no ponder move.
            if (!ponderStr.Equals(""))
            {
                KifuUtil.SetKyokumenByPonder(ponderStr, kyokumen1);
                ok = KifuUtil.SetKyokumenByPonder(ponderStr, kyokumen2);
                firstPonderStr = ponderStr;
            }
            else
            {
                firstPonderStr = moveStr;
            }

            //split the input line
            string[] values = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string currentTag = "";
            string scoreType = "";

            // Score and bound signs are flipped only when reverseGoteScore is set and engineTurn
            // equals 0x20.
            bool oneBackInvert = (reverseGoteScore && engineTurn == 0x20);

            foreach (string str in values)
            {
                // A keyword only records which value comes next; pv also clears any moves
                // collected from an earlier pv keyword on the same line.
                if (str.Equals("time") || str.Equals("depth") || str.Equals("seldepth")
                    || str.Equals("nodes") || str.Equals("score") || str.Equals("pv")
                    || str.Equals("currmove") || str.Equals("nps") || str.Equals("hashfull")
                    || str.Equals("multipv") || str.Equals("string"))
                {
                    currentTag = str;
                    if (str.Equals("pv")) pvStr = "";
                    continue;
                }

                if (currentTag.Equals(""))
                {
                    // Bound words are read only when no tag is pending, that is after the score
                    // value has cleared it, and are skipped while Score is still empty. Example:
                    // "score cp 50 lowerbound" gives Bound "++", or "--" when signs are flipped.
                    if (str.Equals("lowerbound") || str.Equals("upperbound"))
                    {
                        if (infoItems[(int)InfoItem.Score].Equals("")) continue;
                        if (str.Equals("lowerbound"))
                        {
                            infoItems[(int)InfoItem.Bound] = (!oneBackInvert ? "++" : "--");
                        }
                        else
                        {
                            infoItems[(int)InfoItem.Bound] = (!oneBackInvert ? "--" : "++");
                        }
                        continue;
                    }
                }
                if (currentTag.Equals("time"))
                {
                    int time;
                    // Time arrives in milliseconds and is shown in whole seconds: 65400 becomes 65
                    // before formatting. An unparsable value leaves Time empty.
                    if (Int32.TryParse(str, out time))
                    {
                        infoItems[(int)InfoItem.Time] = KifuUtil.HourMinuteSecondString(time / 1000, false, true);
                    }
                    currentTag = "";
                }
                else if (currentTag.Equals("depth"))
                {
                    infoItems[(int)InfoItem.Depth] = str;
                    currentTag = "";
                }
                else if (currentTag.Equals("seldepth"))
                {
                    // seldepth is appended to the depth already read: "depth 10 seldepth 15" shows
                    // "10/15".
                    infoItems[(int)InfoItem.Depth] += "/" + str;
                    currentTag = "";
                }
                else if (currentTag.Equals("nodes"))
                {
                    infoItems[(int)InfoItem.Nodes] = DigitGroupUtil.SeparateNumberString(str, digitGroup);
                    currentTag = "";
                }
                else if (currentTag.Equals("score"))
                {
                    // The token after score names the kind and the one after it carries the value;
                    // only the value clears the tag.
                    if (str.Equals("cp") || str.Equals("mate"))
                    {
                        scoreType = str;
                    }
                    else
                    {
                        if (scoreType.Equals("cp"))
                        {
                            Int32.TryParse(str, out score);
                            scoreSet = true;

                            string s = str;
                            // With flipped signs, "cp 120" shows "-120" and "cp -45" drops its
                            // leading sign to show "45"; the score field keeps the engine's own
                            // sign.
                            if (oneBackInvert && score != 0)
                            {
                                if (score > 0)
                                {
                                    s = "-" + score.ToString();
                                }
                                else
                                {
                                    s = s.Substring(1);
                                }
                            }

                            infoItems[(int)InfoItem.Score] = s;
                        }
                        else if (scoreType.Equals("mate"))
                        {
                            int v = 0;
                            Int32.TryParse(str, out v);
                            // Mate sets a score of plus or minus 100000 and a sign: "mate 5" gives
                            // "+Mate:5", "mate -3" gives "-Mate:3", and a bare "+" gives "+Mate".
                            // "mate 0" gives just "Mate" and leaves scoreSet as it was.
                            if (v > 0 || str.StartsWith("+"))
                            {
                                score = 100000;
                                scoreSet = true;
                                infoItems[(int)InfoItem.Score] = (!oneBackInvert ? "+" : "-");
                            }
                            else if (str.StartsWith("-"))
                            {
                                score = -100000;
                                scoreSet = true;
                                infoItems[(int)InfoItem.Score] = (!oneBackInvert ? "-" : "+");
                            }
                            infoItems[(int)InfoItem.Score] += "Mate";

                            if (v != 0)
                            {
                                if (v < 0) v *= -1;
                                infoItems[(int)InfoItem.Score] += ":" + v.ToString();
                            }
                        }
                        currentTag = "";
                    }
                }
                else if (currentTag.Equals("pv"))
                {
                    // pv never clears currentTag, so every later token on the line is taken as a
                    // move.
                    if (ok)
                    {
                        // KIF text is joined with no separator, and each call receives the move
                        // before it through firstPonderStr; PSN moves are separated by spaces.
                        if (isJapanese)
                        {
                            infoItems[(int)InfoItem.Pv] += KifuUtil.SFENPvToKIF(str, kyokumen1, firstPonderStr, out ok);
                            firstPonderStr = str;
                        }
                        else
                        {
                            if (!infoItems[(int)InfoItem.Pv].Equals("")) infoItems[(int)InfoItem.Pv] += " ";
                            infoItems[(int)InfoItem.Pv] += KifuUtil.SFENPvToPSN(str, kyokumen1, out ok);
                        }

                        if (ok)
                        {
                            // pvStr keeps only the tokens that converted, as one space-separated
                            // string of engine moves.
                            if (!pvStr.Equals(""))
                            {
                                pvStr += " ";
                            }
                            pvStr += str;
                        }
                    }
                    else
                    {
                        // Once ok is false, the remaining tokens are appended raw, each preceded
                        // by a space.
                        infoItems[(int)InfoItem.Pv] += " " + str;
                    }
                }
                else if (currentTag.Equals("currmove"))
                {
                    // currmove converts on kyokumen2 with firstPonderStr, which by then holds the
                    // last converted pv move if pv came earlier on the line.
                    if (ok)
                    {
                        if (isJapanese)
                        {
                            infoItems[(int)InfoItem.CurrentMove] = KifuUtil.SFENPvToKIF(str, kyokumen2, firstPonderStr, out ok);
                        }
                        else
                        {
                            infoItems[(int)InfoItem.CurrentMove] = KifuUtil.SFENPvToPSN(str, kyokumen2, out ok);
                        }
                    }
                    else
                    {
                        infoItems[(int)InfoItem.CurrentMove] = str;
                    }
                    currentTag = "";
                }
                else if (currentTag.Equals("nps"))
                {
                    infoItems[(int)InfoItem.Nps] = DigitGroupUtil.SeparateNumberString(str, digitGroup);
                    currentTag = "";
                }
                else if (currentTag.Equals("hashfull"))
                {
                    // The last character is dropped, so "523" shows "52%" and a single-digit value
                    // shows "0%".
                    string hashfull = str.Substring(0, str.Length - 1);
                    if (hashfull.Equals("")) hashfull = "0";
                    infoItems[(int)InfoItem.Hashfull] = hashfull + "%";
                    currentTag = "";
                }
                else if (currentTag.Equals("multipv"))
                {
                    int v;
                    // Only a positive multipv number is kept, and it also becomes Tag.
                    if (Int32.TryParse(str, out v) && v > 0)
                    {
                        multiPV = v;
                        Tag = multiPV;
                        IsTagSet = true;
                    }
                    currentTag = "";
                }
                else if (currentTag.Equals("string"))
                {
                    // Everything after " string " in the original line becomes the Pv text with
                    // its spacing intact, and parsing stops there.
                    int n = line.IndexOf(" string ") + " string ".Length;
                    infoItems[(int)InfoItem.Pv] = line.Substring(n);
                    return;
                }
            }
        }

        //return the value of the form
        public string GetInfoItem(InfoItem item)
        {
            return infoItems[(int)item];
        }

        //if the form item exists
        public bool ItemExists(InfoItem item)
        {
            // Placeholder "----" values count as present; only empty strings do not.
            return !infoItems[(int)item].Equals("");
        }

        //return multi-pv value
        public int GetMultiPV()
        {
            return multiPV;
        }

        //return score value
        public int GetScore()
        {
            // Centipawns for cp scores, plus or minus 100000 for mate, and 0 until a score is
            // read; check GetScoreSet before relying on it.
            return score;
        }

        //is the score value set?
        public bool GetScoreSet()
        {
            return scoreSet;
        }

        //return the principle variation string
        public string GetPvStr()
        {
            // Space-separated engine moves of the last pv that converted, or empty.
            return pvStr;
        }
    }
}
