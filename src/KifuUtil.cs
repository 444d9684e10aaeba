/*
 * Converts between Koma bytes, Te objects and Kyokumen positions and the text of the CSA, KIF,
 * KI2, PSN, PSN2 and SFEN notations, plus number, time and comment formatting. Writers index
 * parallel name tables with KomaKind & 15; readers parse text, build a Te through MakeTe or pick
 * one from a caller-supplied generated move list, and return null when the text does not fit.
 * Squares are packed as suji * 16 + dan, so 0 stands for no square. The Pv helpers check each
 * parsed move against MakeLegalMoves and advance the given Kyokumen only on success.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Shogidokoro
{
    /// <summary>
    /// 棋譜表記ユーティリティクラス
    /// (CSA、KIF、KI2、PSN、PSN2、SFENの指し手・局面の表記と Te の相互変換)
    /// </summary>
    internal static class KifuUtil
    {
        #region 表記の定数

        /// <summary>
        /// Index equals digit value in both strings, so Substring(d, 1) writes a digit and
        /// IndexOf(c) reads one back; index 0 gives the zero character.
        /// </summary>
        private const string ZenkakuNumbers = "０１２３４５６７８９";
        private const string KanjiNumbers = "〇一二三四五六七八九";

        // 駒種(Koma.KomaKind)ごとの名前。13(成金)は存在しない。
        private static readonly string[] CSANames =
            { "", "FU", "KY", "KE", "GI", "KI", "KA", "HI", "OU", "TO", "NY", "NK", "NG", "", "UM", "RY" };

        // 盤面図・持駒用の一文字の名前
        private static readonly string[] KIFNames =
            { "", "歩", "香", "桂", "銀", "金", "角", "飛", "玉", "と", "杏", "圭", "全", "", "馬", "龍" };

        // 指し手用の名前
        private static readonly string[] KIFMoveNames =
            { "", "歩", "香", "桂", "銀", "金", "角", "飛", "玉", "と", "成香", "成桂", "成銀", "", "馬", "龍" };

        /// <summary>
        /// Promoted entries carry a leading +, so the one-character SFEN reader never matches them
        /// and the PSN reader strips + before looking up a kind.
        /// </summary>
        private static readonly string[] SFENNames =
            { "", "P", "L", "N", "S", "G", "B", "R", "K", "+P", "+L", "+N", "+S", "", "+B", "+R" };

        /// <summary>
        /// Shares index positions with the other name tables; entries 0 and 13 are empty.
        /// </summary>
        private static readonly string[] EnglishNames =
            { "", "pawn", "lance", "knight", "silver", "gold", "bishop", "rook", "king",
              "tokin", "promoted lance", "promoted knight", "promoted silver", "", "horse", "dragon" };

        // 読み込み時に受け付ける駒の名前（長いものから照合する）
        private static readonly string[] KIFReadNames =
            { "成香", "成桂", "成銀", "歩", "香", "桂", "銀", "金", "角", "飛", "玉", "王", "と", "杏", "圭", "全", "馬", "龍", "竜" };
        /// <summary>
        /// Must keep the same length and order as KIFReadNames: entry n gives the kind for name n,
        /// and aliases such as 玉/王 and 龍/竜 map to one kind each. Writers only emit the KIFNames or
        /// KIFMoveNames forms.
        /// </summary>
        private static readonly byte[] KIFReadKinds =
            { Koma.NY, Koma.NK, Koma.NG, Koma.FU, Koma.KY, Koma.KE, Koma.GI, Koma.KI, Koma.KA, Koma.HI, Koma.OU, Koma.OU,
              Koma.TO, Koma.NY, Koma.NK, Koma.NG, Koma.UM, Koma.RY, Koma.RY };

        /// <summary>
        /// Allows 0 in the first two digits for the 00 origin of drops but only 1-9 for the
        /// destination. The pattern is unanchored, so callers compare the match index with 0.
        /// </summary>
        private static readonly Regex CSAMoveRegex = new Regex(@"[+-][0-9]{2}[1-9]{2}[A-Z]{2}");
        /// <summary>
        /// Captures the minutes and seconds before the slash, so ( 0:16/00:00:16) yields 0 and 16,
        /// read as 16 seconds; the total after the slash is ignored.
        /// </summary>
        private static readonly Regex TimeRegex = new Regex(@"\(\s*([0-9]+):([0-9]+)\s*/");

        /// <summary>
        /// Widths are in DisplayWidth units and are passed to PadRight.
        /// </summary>
        private const int KIFMoveWidth = 13;   // KIF形式の指し手欄の幅（半角換算）
        private const int KI2MoveWidth = 12;   // KI2形式の指し手欄の幅（半角換算）
        private const int PSNMoveWidth = 12;   // PSN形式の指し手欄の幅

        #endregion

        #region 数字

        /// <summary>
        /// 数を漢数字にする（段、持駒の枚数）
        /// </summary>
        public static string ValueToKanjiNumberStr(int value)
        {
            // Zero and negative values give an empty string.
            if (value <= 0)
            {
                return "";
            }

            // 1 to 9 are a single character looked up by index.
            if (value < 10)
            {
                return KanjiNumbers.Substring(value, 1);
            }

            string s = "";
            // Tens and ones are written around 十: 18 gives 十八 (no digit before 十 when tens is 1),
            // 20 gives 二十 and 35 gives 三十五.
            int tens = value / 10;

            if (tens > 1)
            {
                s += KanjiNumbers.Substring(tens % 10, 1);
            }

            s += "十";

            if (value % 10 != 0)
            {
                s += KanjiNumbers.Substring(value % 10, 1);
            }

            return s;
        }

        /// <summary>
        /// 漢数字(全角・半角の数字も可)を数にする。数でなければ0
        /// </summary>
        public static int KanjiNumberStrToValue(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return 0;
            }

            int value = 0;
            int current = 0;

            // Digits build a decimal run in current, and 十 multiplies it by ten into value, with a
            // bare 十 counting as 1. Traces: 十八 gives 10 + 8 = 18, 二十 gives 20, ３５ gives 35. Any
            // other character, including an inner space, makes the whole result 0.
            foreach (char c in str.Trim())
            {
                if (c == '十')
                {
                    value += (current == 0 ? 1 : current) * 10;
                    current = 0;
                }
                else
                {
                    int d = DigitValue(c);

                    if (d < 0)
                    {
                        return 0;
                    }

                    current = current * 10 + d;
                }
            }

            return value + current;
        }

        /// <summary>
        /// 数を全角の算用数字にする
        /// </summary>
        public static string GetZenkakuArabicNumberString(int value)
        {
            string s = "";

            // Only 0-9 are widened; a minus sign from a negative value stays half-width.
            foreach (char c in value.ToString())
            {
                s += (c >= '0' && c <= '9') ? ZenkakuNumbers.Substring(c - '0', 1) : c.ToString();
            }

            return s;
        }

        /// <summary>
        /// 漢数字、全角数字、半角数字の一文字を数にする。数でなければ-1
        /// </summary>
        private static int DigitValue(char c)
        {
            // Tries kanji first, then full-width, then ASCII; 〇 and ０ both give 0.
            int d = KanjiNumbers.IndexOf(c);

            if (d == -1)
            {
                d = ZenkakuNumbers.IndexOf(c);
            }

            if (d == -1 && c >= '0' && c <= '9')
            {
                d = c - '0';
            }

            return d;
        }

        /// <summary>
        /// 秒数を時:分:秒の文字列にする
        /// </summary>
        /// <param name="seconds">秒数</param>
        /// <param name="showHour">0時間でも時を表示するか</param>
        /// <param name="padMinute">分を2桁で表示するか</param>
        public static string HourMinuteSecondString(int seconds, bool showHour, bool padMinute)
        {
            // Negative seconds are shown as zero.
            if (seconds < 0)
            {
                seconds = 0;
            }

            // Example: 3725 seconds gives hour 1, minute 2, second 5, shown as 1:02:05. 75 seconds
            // without showHour gives 01:15 with padMinute and 1:15 without.
            int hour = seconds / 3600;
            int minute = seconds / 60 % 60;
            int second = seconds % 60;

            if (showHour || hour > 0)
            {
                return string.Format("{0}:{1:00}:{2:00}", hour, minute, second);
            }

            return string.Format(padMinute ? "{0:00}:{1:00}" : "{0}:{1:00}", minute, second);
        }

        /// <summary>
        /// 棋譜の消費時間欄 "( 0:16/00:00:16)"
        /// </summary>
        private static string TimeString(int thinkTime, int spentTime)
        {
            // thinkTime is minutes:seconds with minutes right-aligned in two columns and never
            // wrapped into hours; spentTime is hours:minutes:seconds with unbounded hours. 16 and
            // 16 give ( 0:16/00:00:16).
            return string.Format("({0,2}:{1:00}/{2:00}:{3:00}:{4:00})",
                thinkTime / 60, thinkTime % 60,
                spentTime / 3600, spentTime / 60 % 60, spentTime % 60);
        }

        /// <summary>
        /// 消費時間欄 "( 0:16/00:00:16)" から一手の消費時間(秒)を取り出す
        /// </summary>
        private static void ParseThinkTime(string str, ref int thinkTime)
        {
            // When the pattern is absent, thinkTime keeps the caller's value. Digit runs too long
            // for int make int.Parse throw OverflowException.
            Match m = TimeRegex.Match(str);

            if (m.Success)
            {
                thinkTime = int.Parse(m.Groups[1].Value) * 60 + int.Parse(m.Groups[2].Value);
            }
        }

        /// <summary>
        /// 表示幅（全角は2、半角は1）
        /// </summary>
        private static int DisplayWidth(string str)
        {
            int width = 0;

            foreach (char c in str)
            {
                // ASCII and half-width katakana (U+FF61 to U+FF9F) count 1, everything else 2;
                // ７六歩(77) measures 3 × 2 + 4 = 10.
                width += (c < 0x80 || (c >= '\uff61' && c <= '\uff9f')) ? 1 : 2;
            }

            return width;
        }

        private static string PadRight(string str, int width)
        {
            // Always adds at least one space, even when str is already as wide as width or wider,
            // so columns never run together; ７六歩(77) padded to 13 gets 3 spaces.
            return str + new string(' ', Math.Max(1, width - DisplayWidth(str)));
        }

        #endregion

        #region 駒の名前

        public static string KomaToCSAName(byte koma)
        {
            // Masking with 15 keeps the index inside the 16-entry name tables whatever KomaKind
            // returns.
            return CSANames[Koma.KomaKind(koma) & 15];
        }

        /// <summary>
        /// CSA形式の盤面の駒 "+FU" "-OU"、空き升は " * "
        /// </summary>
        public static string KomaToCSANameWithWhich(byte koma)
        {
            // Both EMPTY and any koma whose Which is WALL print as an empty square.
            if (koma == Koma.EMPTY || Koma.Which(koma) == Koma.WALL)
            {
                return " * ";
            }

            return (Koma.IsSente(koma) ? "+" : "-") + KomaToCSAName(koma);
        }

        public static byte CSAKomaNameToValue(string name, byte which)
        {
            // Array.IndexOf returns the first hit, so an empty name matches entry 0 and is
            // rejected like an unknown name; entry 13 is never returned.
            int kind = Array.IndexOf(CSANames, name);

            if (kind <= 0)
            {
                return Koma.EMPTY;
            }

            return (byte)(which | kind);
        }

        public static byte CSAKomaNameWithWhichToValue(string name)
        {
            // Only the two characters after the sign are read and anything past them is ignored; a
            // first character other than + or - gives EMPTY.
            if (name == null || name.Length < 3)
            {
                return Koma.EMPTY;
            }

            if (name.StartsWith("+"))
            {
                return CSAKomaNameToValue(name.Substring(1, 2), Koma.SENTE);
            }

            if (name.StartsWith("-"))
            {
                return CSAKomaNameToValue(name.Substring(1, 2), Koma.GOTE);
            }

            return Koma.EMPTY;
        }

        public static string KomaToKIFName(byte koma)
        {
            return KIFNames[Koma.KomaKind(koma) & 15];
        }

        /// <summary>
        /// 駒の英語名（持駒のメニュー用）
        /// </summary>
        public static string KomaToEnglishName(byte koma)
        {
            return EnglishNames[Koma.KomaKind(koma) & 15];
        }

        /// <summary>
        /// KIF形式の盤面図の駒 " 歩" "v歩"、空き升は " ・"
        /// </summary>
        public static string KomaToKIFNameWithWhich(byte koma)
        {
            if (koma == Koma.EMPTY || Koma.Which(koma) == Koma.WALL)
            {
                return " ・";
            }

            return (Koma.IsSente(koma) ? " " : "v") + KomaToKIFName(koma);
        }

        public static byte KIFKomaNameToValue(string name, byte which)
        {
            // The whole name must equal an entry, unlike the prefix matching in
            // ParseDestinationAndPiece.
            int i = Array.IndexOf(KIFReadNames, name);

            if (i == -1)
            {
                return Koma.EMPTY;
            }

            return (byte)(which | KIFReadKinds[i]);
        }

        public static byte KIFKomaNameWithWhichToValue(string name)
        {
            if (name == null || name.Length < 2)
            {
                return Koma.EMPTY;
            }

            // Any first character other than v is read as SENTE, and only the single character at
            // index 1 is looked up, so two-character names such as 成香 cannot come through here.
            byte which = name[0] == 'v' ? Koma.GOTE : Koma.SENTE;
            return KIFKomaNameToValue(name.Substring(1, 1), which);
        }

        /// <summary>
        /// SFEN形式の駒 "P" "+p"、空き升は " "
        /// </summary>
        public static string KomaToSFENNameWithWhich(byte koma)
        {
            if (koma == Koma.EMPTY || Koma.Which(koma) == Koma.WALL)
            {
                return " ";
            }

            // ToLower also covers promoted names, turning +P into +p.
            string s = SFENNames[Koma.KomaKind(koma) & 15];
            return Koma.IsSente(koma) ? s : s.ToLower();
        }

        /// <summary>
        /// SFEN形式の駒一文字(成っていない駒)を駒にする。駒でなければ0
        /// </summary>
        public static byte SFENKomaNameWithWhichToValue(string name)
        {
            if (name == null || name.Length != 1)
            {
                return Koma.EMPTY;
            }

            // ToUpper makes the lookup case-insensitive; the original case then picks the side.
            int kind = Array.IndexOf(SFENNames, name.ToUpper());

            if (kind <= 0)
            {
                return Koma.EMPTY;
            }

            return (byte)((char.IsUpper(name[0]) ? Koma.SENTE : Koma.GOTE) | kind);
        }

        #endregion

        #region 手合割

        public static string GetTeaiwariString(Teaiwari teaiwari)
        {
            switch (teaiwari)
            {
                case Teaiwari.Hirate: return "平手";
                case Teaiwari.Kyoochi: return "香落ち";
                case Teaiwari.Kakuochi: return "角落ち";
                case Teaiwari.Hishaochi: return "飛車落ち";
                case Teaiwari.Hikyoochi: return "飛香落ち";
                case Teaiwari.Nimaiochi: return "二枚落ち";
                case Teaiwari.Yonmaiochi: return "四枚落ち";
                case Teaiwari.Rokumaiochi: return "六枚落ち";
                case Teaiwari.Hachimaiochi: return "八枚落ち";
                case Teaiwari.Jumaiochi: return "十枚落ち";
                // Values without a case give その他.
                default: return "その他";
            }
        }

        /// <summary>
        /// CSA形式の手合割（PI行と手番の行）
        /// </summary>
        public static string GetTeaiwariCSAString(Teaiwari teaiwari)
        {
            string s = "PI";

            // After PI come the squares and names of the removed pieces; Hirate and any unlisted
            // value leave a bare PI line.
            switch (teaiwari)
            {
                case Teaiwari.Kyoochi: s += "11KY"; break;
                case Teaiwari.Kakuochi: s += "22KA"; break;
                case Teaiwari.Hishaochi: s += "82HI"; break;
                case Teaiwari.Hikyoochi: s += "82HI11KY"; break;
                case Teaiwari.Nimaiochi: s += "82HI22KA"; break;
                case Teaiwari.Yonmaiochi: s += "82HI22KA11KY91KY"; break;
                case Teaiwari.Rokumaiochi: s += "82HI22KA11KY91KY21KE81KE"; break;
                case Teaiwari.Hachimaiochi: s += "82HI22KA11KY91KY21KE81KE31GI71GI"; break;
                case Teaiwari.Jumaiochi: s += "82HI22KA11KY91KY21KE81KE31GI71GI41KI61KI"; break;
            }

            // The second line is the side to move: + only for Hirate, - for every handicap and any
            // unlisted value.
            return s + Environment.NewLine + (teaiwari == Teaiwari.Hirate ? "+" : "-");
        }

        #endregion

        #region 棋譜の種類・コメント

        /// <summary>
        /// 文字列の内容から棋譜の形式を推定する（KIFとKI2はKIFとして読まれる）
        /// </summary>
        public static KifuType GetKifuType(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return KifuType.Unknown;
            }

            // Lines are tried in order and the first that matches any rule decides; lines matching
            // none are skipped, so text with only such lines gives Unknown.
            foreach (string s in text.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries))
            {
                string line = s.Trim();

                // Whitespace-only lines survive RemoveEmptyEntries and only become empty after
                // Trim.
                if (line.Equals(""))
                {
                    continue;
                }

                // CSA tests come first, so a line that would also fit a later rule is classed as
                // CSA; a move counts only when CSAMoveStringIndexOf finds it at index 0.
                if (line.StartsWith("V2") || line.StartsWith("N+") || line.StartsWith("N-")
                    || line.StartsWith("PI") || line.StartsWith("P1") || line.StartsWith("P+")
                    || line.StartsWith("P-") || line.StartsWith("$") || line.StartsWith("%")
                    || line.StartsWith("'") || CSAMoveStringIndexOf(line, 0) == 0
                    || line.Equals("+") || line.Equals("-"))
                {
                    return KifuType.CSA;
                }

                if (line.StartsWith("["))
                {
                    return KifuType.PSN;
                }

                if (line.StartsWith("▲") || line.StartsWith("△") || line.StartsWith("▽"))
                {
                    return KifuType.KI2;
                }

                if (line.StartsWith("#") || line.StartsWith("*") || line.StartsWith("|")
                    || line.StartsWith("手数") || line.IndexOf("：") != -1)
                {
                    return KifuType.KIF;
                }

                int tesu;
                // Splitting on space and dot isolates a leading number: 1 ７六歩(77) gives KIF, while
                // 1.P7g-7f gives PSN because the line starts with the number followed by a dot.
                string[] arr = line.Split(new[] { ' ', '.' }, StringSplitOptions.RemoveEmptyEntries);

                if (arr.Length >= 2 && int.TryParse(arr[0], out tesu))
                {
                    return line.StartsWith(arr[0] + ".") ? KifuType.PSN : KifuType.KIF;
                }
            }

            return KifuType.Unknown;
        }

        /// <summary>
        /// コメントを棋譜形式に合わせた行にする
        /// </summary>
        public static string CommentToFormattedString(string comment, KifuType kifuType)
        {
            if (string.IsNullOrEmpty(comment))
            {
                return "";
            }

            // StringSplitOptions.None keeps blank lines, so each one still becomes its own marked
            // line.
            string[] lines = comment.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None);
            string s = "";

            if (kifuType == KifuType.PSN || kifuType == KifuType.PSN2)
            {
                // PSN wraps the whole comment in braces; CSA and KIF prefix every line with ' or
                // *, so a two-line comment a, b in KIF becomes *a and *b, each followed by
                // Environment.NewLine.
                s += "{" + Environment.NewLine;

                foreach (string line in lines)
                {
                    s += line + Environment.NewLine;
                }

                s += "}" + Environment.NewLine;
                return s;
            }

            string mark = kifuType == KifuType.CSA ? "'" : "*";

            foreach (string line in lines)
            {
                s += mark + line + Environment.NewLine;
            }

            return s;
        }

        /// <summary>
        /// PSN形式のヘッダの値 [Sente "名前"] を取り出す
        /// </summary>
        public static string GetPSNInnerString(string line)
        {
            // Prefers the text between the first and last double quote, so [Sente "名前"] gives 名前;
            // without quotes it falls back to the text between the first space and the last ].
            int start = line.IndexOf('"');
            int end = line.LastIndexOf('"');

            if (start != -1 && end > start)
            {
                return line.Substring(start + 1, end - start - 1);
            }

            start = line.IndexOf(' ');
            end = line.LastIndexOf(']');

            if (start != -1 && end > start)
            {
                return line.Substring(start + 1, end - start - 1).Trim();
            }

            return "";
        }

        /// <summary>
        /// SFEN形式の局面らしい文字列か
        /// </summary>
        public static bool IsSFENProbably(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return false;
            }

            string s = str.Trim();

            // Accepts an optional position prefix, then either startpos at once or an optional
            // sfen prefix followed by a board.
            if (s.StartsWith("position "))
            {
                s = s.Substring("position ".Length).Trim();
            }

            if (s.StartsWith("startpos"))
            {
                return true;
            }

            if (s.StartsWith("sfen "))
            {
                s = s.Substring("sfen ".Length).Trim();
            }

            // Text from the first " moves" on is dropped; side, hand and move number may still
            // follow the board without changing the number of / separators.
            int movesIndex = s.IndexOf(" moves");

            if (movesIndex != -1)
            {
                s = s.Substring(0, movesIndex);
            }

            // Nine /-separated parts are required before a fresh Kyokumen is asked to parse the
            // string, and its ParseSFEN result is returned.
            if (s.Split('/').Length != 9)
            {
                return false;
            }

            return new Kyokumen().ParseSFEN(s);
        }

        #endregion

        #region 特殊な指し手

        private static string NullMoveToKIFName(NullMoveType type)
        {
            switch (type)
            {
                case NullMoveType.CHUDAN: return "中断";
                case NullMoveType.TSUMI: return "詰み";
                case NullMoveType.TORYO: return "投了";
                case NullMoveType.SENNICHITE: return "千日手";
                case NullMoveType.TIME_UP: return "切れ負け";
                case NullMoveType.ILLEGAL_MOVE: return "反則負け";
                case NullMoveType.JISHOGI: return "持将棋";
                case NullMoveType.ILLEGAL_ACTION: return "反則勝ち";
                // NotNullMove and any unlisted value are written as 中断.
                default: return "中断";
            }
        }

        private static NullMoveType KIFNameToNullMove(string name)
        {
            // StartsWith lets trailing text such as a time field follow the name; 時間切れ and 入玉勝ち
            // are accepted as aliases.
            if (name.StartsWith("中断")) return NullMoveType.CHUDAN;
            if (name.StartsWith("詰み")) return NullMoveType.TSUMI;
            if (name.StartsWith("投了")) return NullMoveType.TORYO;
            if (name.StartsWith("千日手")) return NullMoveType.SENNICHITE;
            if (name.StartsWith("切れ負け") || name.StartsWith("時間切れ")) return NullMoveType.TIME_UP;
            if (name.StartsWith("反則負け")) return NullMoveType.ILLEGAL_MOVE;
            if (name.StartsWith("反則勝ち")) return NullMoveType.ILLEGAL_ACTION;
            if (name.StartsWith("持将棋") || name.StartsWith("入玉勝ち")) return NullMoveType.JISHOGI;
            return NullMoveType.NotNullMove;
        }

        private static string NullMoveToCSAString(Te te)
        {
            switch (te.NullMoveType)
            {
                case NullMoveType.TSUMI: return "%TSUMI";
                case NullMoveType.TORYO: return "%TORYO";
                case NullMoveType.SENNICHITE: return "%SENNICHITE";
                case NullMoveType.TIME_UP: return "%TIME_UP";
                case NullMoveType.ILLEGAL_MOVE: return "%ILLEGAL_MOVE";
                case NullMoveType.JISHOGI: return "%JISHOGI";
                // The sign written is the opposite of te.IsSente.
                case NullMoveType.ILLEGAL_ACTION: return "%" + (te.IsSente ? "-" : "+") + "ILLEGAL_ACTION"; // 反則行為は手番でない側
                default: return "%CHUDAN";
            }
        }

        private static string NullMoveToPSNName(NullMoveType type)
        {
            switch (type)
            {
                case NullMoveType.TSUMI: return "Mate";
                case NullMoveType.TORYO: return "Resign";
                case NullMoveType.SENNICHITE: return "Sennichite";
                case NullMoveType.TIME_UP: return "Timeup";
                case NullMoveType.ILLEGAL_MOVE: return "IllegalMove";
                case NullMoveType.JISHOGI: return "Jishogi";
                case NullMoveType.ILLEGAL_ACTION: return "IllegalAction";
                default: return "Interrupt";
            }
        }

        private static NullMoveType PSNNameToNullMove(string name)
        {
            // Reuses NullMoveToPSNName, so reading accepts exactly the names the writer emits,
            // compared as whole strings without case.
            foreach (NullMoveType type in new[] { NullMoveType.CHUDAN, NullMoveType.TSUMI, NullMoveType.TORYO,
                NullMoveType.SENNICHITE, NullMoveType.TIME_UP, NullMoveType.ILLEGAL_MOVE,
                NullMoveType.JISHOGI, NullMoveType.ILLEGAL_ACTION })
            {
                if (name.Equals(NullMoveToPSNName(type), StringComparison.OrdinalIgnoreCase))
                {
                    return type;
                }
            }

            return NullMoveType.NotNullMove;
        }

        /// <summary>
        /// 終局の行「まで64手で先手の勝ち」
        /// </summary>
        public static string NullMoveToKI2String(Te te, int tesu, string senteStr, string goteStr)
        {
            // te.IsGote decides which name is the loser; a TORYO Te on the gote side with tesu 64
            // gives まで64手で, then senteStr, then の勝ち.
            string loser = te.IsGote ? goteStr : senteStr;
            string winner = te.IsGote ? senteStr : goteStr;
            string s = "まで" + tesu.ToString() + "手で";

            switch (te.NullMoveType)
            {
                case NullMoveType.TORYO: return s + winner + "の勝ち";
                case NullMoveType.TSUMI: return s + "詰み";
                case NullMoveType.SENNICHITE: return s + "千日手";
                case NullMoveType.JISHOGI: return s + "持将棋";
                case NullMoveType.TIME_UP: return s + "時間切れにより" + winner + "の勝ち";
                case NullMoveType.ILLEGAL_MOVE: return s + loser + "の反則負け";
                case NullMoveType.ILLEGAL_ACTION: return s + loser + "の反則勝ち"; // 手番の側の勝ち
                default: return s + "中断";
            }
        }

        /// <summary>
        /// 終局の行「まで64手で先手の勝ち」を特殊な指し手にする。終局の行でなければnull
        /// </summary>
        public static Te KI2NullMoveStringToTe(string line, byte turn)
        {
            // The Contains tests run in order: 反則勝ち before 反則, and 詰み and the bare 勝ち last,
            // because lines such as 時間切れにより先手の勝ち also contain 勝ち. A line starting with まで that
            // matches none gives null.
            if (!line.StartsWith("まで"))
            {
                return null;
            }

            NullMoveType type;

            if (line.Contains("中断")) type = NullMoveType.CHUDAN;
            else if (line.Contains("千日手")) type = NullMoveType.SENNICHITE;
            else if (line.Contains("持将棋")) type = NullMoveType.JISHOGI;
            else if (line.Contains("時間切れ") || line.Contains("切れ負け")) type = NullMoveType.TIME_UP;
            else if (line.Contains("反則勝ち")) type = NullMoveType.ILLEGAL_ACTION;
            else if (line.Contains("反則")) type = NullMoveType.ILLEGAL_MOVE;
            else if (line.Contains("詰み")) type = NullMoveType.TSUMI;
            else if (line.Contains("勝ち")) type = NullMoveType.TORYO;
            else return null;

            // The Te is built with the caller's turn, whatever side the text names.
            return new Te(type, turn);
        }

        #endregion

        #region 局面と指し手の補助

        private static int Square(int suji, int dan)
        {
            // suji 7, dan 7 gives 119; on-board squares run from 17 to 153, so 0 never names one
            // and serves as none or a drop origin.
            return suji * 16 + dan;
        }

        private static bool IsOnBoard(int suji, int dan)
        {
            return suji >= 1 && suji <= 9 && dan >= 1 && dan <= 9;
        }

        private static string SFENSquare(int pos)
        {
            // Inverse of Square for SFEN text: 119 splits into 7 and 7 and is written as 7g.
            return (pos / 16).ToString() + (char)('a' + pos % 16 - 1);
        }

        /// <summary>
        /// "7g" のようなSFEN形式の升を読む。升でなければ0
        /// </summary>
        private static int ParseSFENSquare(string str, int index)
        {
            // Needs two characters at index; anything outside suji 1-9 or dan a-i gives 0, while
            // 7g gives Square(7, 7).
            if (index + 2 > str.Length)
            {
                return 0;
            }

            int suji = str[index] - '0';
            int dan = str[index + 1] - 'a' + 1;

            return IsOnBoard(suji, dan) ? Square(suji, dan) : 0;
        }

        /// <summary>
        /// 局面の指し手を作る（盤上の駒を動かす手は移動元の駒、打つ手は手番の駒）
        /// </summary>
        private static Te MakeTe(Kyokumen kyokumen, int from, int to, byte dropKind, bool promote)
        {
            // from 0 builds a drop: the kind is ORed with the side to move and no capture is
            // recorded.
            if (from == 0)
            {
                return new Te(0, to, (byte)(kyokumen.Turn | dropKind), Koma.EMPTY, false);
            }

            // For a board move the piece comes from the origin and the captured value from the
            // destination; legality is not checked here, so callers compare KomaKind or call
            // IsLegalMove.
            byte piece = kyokumen.GetKoma(from);

            if (piece == Koma.EMPTY || Koma.Which(piece) == Koma.WALL)
            {
                return null;
            }

            return new Te(from, to, piece, kyokumen.GetKoma(to), promote);
        }

        private static bool IsLegalMove(Te te, Kyokumen kyokumen)
        {
            if (te == null || te.IsNullMove)
            {
                return false;
            }

            // MakeLegalMoves fills the 600-slot array and returns how many entries are valid; only
            // that count is checked.
            Te[] moves = new Te[600];
            int count = kyokumen.MakeLegalMoves(moves);
            return MoveUtil.IsMoveValid(te, moves, count);
        }

        #endregion

        #region CSA形式

        /// <summary>
        /// CSA形式の指し手（手番記号なし） "7776FU"
        /// </summary>
        public static string MoveToCSAString(Te te)
        {
            if (te.IsNullMove)
            {
                return NullMoveToCSAString(te);
            }

            // When promoting, the name comes from Koma.Promote of the kind, so the text shows the
            // kind after the move.
            byte kind = te.Promote ? Koma.Promote(te.KomaKind) : te.KomaKind;

            return te.FromSuji.ToString() + te.FromDan.ToString()
                + te.ToSuji.ToString() + te.ToDan.ToString() + CSANames[kind & 15];
        }

        /// <summary>
        /// CSA形式棋譜の指し手の行 "+7776FU,T16"
        /// </summary>
        public static string MoveToCSAString(Te te, int time)
        {
            // Null moves skip the side sign because their text already starts with %; a time of 16
            // appends ,T16.
            string s = te.IsNullMove ? NullMoveToCSAString(te) : te.CSATebanSign() + MoveToCSAString(te);
            return s + ",T" + time.ToString();
        }

        /// <summary>
        /// 文字列中のCSA形式の指し手 "+7776FU" の位置。なければ-1
        /// </summary>
        public static int CSAMoveStringIndexOf(string str, int startIndex)
        {
            if (str == null || startIndex < 0 || startIndex >= str.Length)
            {
                return -1;
            }

            Match m = CSAMoveRegex.Match(str, startIndex);
            return m.Success ? m.Index : -1;
        }

        public static Te CSAMoveStringToTe(string line, Kyokumen kyokumen)
        {
            int time = 0;
            return CSAMoveStringToTe(line, kyokumen, ref time);
        }

        /// <summary>
        /// CSA形式の指し手 "+7776FU,T16" を指し手にする。指し手でなければnull
        /// </summary>
        public static Te CSAMoveStringToTe(string line, Kyokumen kyokumen, ref int time)
        {
            // Fields after the first comma are time fields; the move must be at least seven
            // characters and match the CSA pattern from index 0.
            string[] items = line.Trim().Split(',');
            string move = items[0].Trim();

            if (move.Length < 7 || CSAMoveStringIndexOf(move, 0) != 0)
            {
                return null;
            }

            byte which = move[0] == '+' ? Koma.SENTE : Koma.GOTE;
            int fromSuji = move[1] - '0';
            int fromDan = move[2] - '0';
            // The pattern already limits the destination digits to 1-9, so this square is always
            // on the board.
            int to = Square(move[3] - '0', move[4] - '0');
            int kind = Array.IndexOf(CSANames, move.Substring(5, 2));

            if (kind <= 0)
            {
                return null;
            }

            Te te;

            // Origin 00 marks a drop; kinds above Koma.HI are refused for drops.
            if (fromSuji == 0 && fromDan == 0)
            {
                if (kind > Koma.HI)
                {
                    return null;
                }

                te = new Te(0, to, (byte)(which | kind), Koma.EMPTY, false);
            }
            else
            {
                if (!IsOnBoard(fromSuji, fromDan))
                {
                    return null;
                }

                int from = Square(fromSuji, fromDan);
                byte piece = kyokumen.GetKoma(from);

                // The piece on the origin must belong to the side given by the sign.
                if (Koma.Which(piece) != which)
                {
                    return null;
                }

                bool promote;

                // The written kind decides promotion: equal to the board piece's kind means none,
                // equal to Koma.Promote of an unpromoted board piece means promotion, anything
                // else is refused.
                if (Koma.KomaKind(piece) == kind)
                {
                    promote = false;
                }
                else if (!Koma.IsPromoted(piece) && Koma.Promote(Koma.KomaKind(piece)) == kind)
                {
                    promote = true;
                }
                else
                {
                    return null;
                }

                te = new Te(from, to, piece, kyokumen.GetKoma(to), promote);
            }

            // time changes only when a Te is returned.
            ParseCSATime(items, ref time);
            return te;
        }

        /// <summary>
        /// CSA形式の特殊な指し手 "%TORYO,T16" を指し手にする。特殊な指し手でなければnull
        /// </summary>
        public static Te CSAMoveStringToTe(string line, byte turn, ref int time)
        {
            string[] items = line.Trim().Split(',');
            string move = items[0].Trim();
            byte which = turn;

            if (!move.StartsWith("%"))
            {
                return null;
            }

            // A + or - after % names the side that committed the act; it is removed before
            // matching, so %+ILLEGAL_ACTION is matched as %ILLEGAL_ACTION.
            if (move.StartsWith("%+") || move.StartsWith("%-"))
            {
                which = move[1] == '+' ? Koma.SENTE : Koma.GOTE;
                move = "%" + move.Substring(2);
            }

            NullMoveType type;

            switch (move)
            {
                case "%CHUDAN": type = NullMoveType.CHUDAN; break;
                case "%TSUMI": type = NullMoveType.TSUMI; break;
                case "%TORYO": type = NullMoveType.TORYO; break;
                case "%SENNICHITE": type = NullMoveType.SENNICHITE; break;
                case "%TIME_UP": type = NullMoveType.TIME_UP; break;
                case "%ILLEGAL_MOVE": type = NullMoveType.ILLEGAL_MOVE; break;
                // %KACHI is read as the same type as %JISHOGI.
                case "%JISHOGI":
                case "%KACHI": type = NullMoveType.JISHOGI; break;
                case "%ILLEGAL_ACTION": type = which == turn ? NullMoveType.ILLEGAL_MOVE : NullMoveType.ILLEGAL_ACTION; break; // 手番の側の反則行為は反則負け
                default: return null;
            }

            ParseCSATime(items, ref time);
            // The Te carries turn, not the side parsed from the sign.
            return new Te(type, turn);
        }

        private static void ParseCSATime(string[] items, ref int time)
        {
            // Every T field is tried, so the last valid one wins; missing or non-numeric fields
            // leave time unchanged.
            for (int i = 1; i < items.Length; i++)
            {
                string item = items[i].Trim();
                int t;

                if (item.StartsWith("T") && int.TryParse(item.Substring(1), out t))
                {
                    time = t;
                }
            }
        }

        /// <summary>
        /// CSA形式の読み筋の先頭の一手をKIF形式にし、局面を進める。変換できなければ""
        /// </summary>
        /// <param name="pvStr">"+7776FU" で始まる文字列</param>
        /// <param name="kyokumen">指す前の局面（指した後の局面になる）</param>
        /// <param name="prevMove">直前のCSA形式の指し手（「同」の判定用）</param>
        public static string CSAPvToKIF(string pvStr, Kyokumen kyokumen, string prevMove)
        {
            if (pvStr == null || pvStr.Length < 7)
            {
                return "";
            }

            // Only the first seven characters are read; the rest of the reading line is left for
            // later calls.
            Te te = CSAMoveStringToTe(pvStr.Substring(0, 7), kyokumen);

            // The text must be a legal move in kyokumen; otherwise nothing changes and an empty
            // string is returned.
            if (!IsLegalMove(te, kyokumen))
            {
                return "";
            }

            int prevTo = 0;

            // The previous move's destination digits at indices 3 and 4 give prevTo, so a repeat
            // of that square is written with 同.
            if (prevMove != null && prevMove.Length >= 7 && CSAMoveStringIndexOf(prevMove, 0) == 0)
            {
                prevTo = Square(prevMove[3] - '0', prevMove[4] - '0');
            }

            string s = (te.IsSente ? "▲" : "△") + MoveToKIFString(te, prevTo, false);
            // kyokumen advances only on success, so the next move of the line can be passed
            // against the updated position.
            kyokumen.Move(te);
            return s;
        }

        /// <summary>
        /// CSA形式の読み筋の先頭の一手をPSN形式にし、局面を進める。変換できなければ""
        /// </summary>
        public static string CSAPvToPSN(string pvStr, Kyokumen kyokumen)
        {
            if (pvStr == null || pvStr.Length < 7)
            {
                return "";
            }

            Te te = CSAMoveStringToTe(pvStr.Substring(0, 7), kyokumen);

            if (!IsLegalMove(te, kyokumen))
            {
                return "";
            }

            string s = MoveToPSNString(te);
            // As in CSAPvToKIF, the position moves forward only when a string is returned.
            kyokumen.Move(te);
            return s;
        }

        #endregion

        #region KIF形式

        /// <summary>
        /// KIF形式の指し手 "７六歩(77)"
        /// </summary>
        /// <param name="te">指し手</param>
        /// <param name="prevTo">直前の指し手の移動先（「同」の判定用、なければ0）</param>
        /// <param name="spaceAfterDou">「同」の後に全角空白を入れるか</param>
        private static string MoveToKIFString(Te te, int prevTo, bool spaceAfterDou)
        {
            if (te.IsNullMove)
            {
                return NullMoveToKIFName(te.NullMoveType);
            }

            string s;

            // prevTo 0 never equals a real destination, so the first move and moves after a null
            // move never get 同.
            if (prevTo != 0 && prevTo == te.To)
            {
                s = spaceAfterDou ? "同　" : "同";
            }
            else
            {
                // Full-width suji then kanji dan: suji 7, dan 6 gives ７六.
                s = ZenkakuNumbers.Substring(te.ToSuji, 1) + KanjiNumbers.Substring(te.ToDan, 1);
            }

            s += KIFMoveNames[te.KomaKind & 15];

            // Drops end in 打; board moves add 成 when promoting and then the origin in half-width
            // digits, as in ７六歩(77).
            if (te.IsMochigoma)
            {
                s += "打";
            }
            else
            {
                if (te.Promote)
                {
                    s += "成";
                }

                s += "(" + te.FromSuji.ToString() + te.FromDan.ToString() + ")";
            }

            return s;
        }

        private static int PrevTo(Te prevTe)
        {
            // A missing or null previous Te gives 0, which never triggers 同.
            return (prevTe != null && !prevTe.IsNullMove) ? prevTe.To : 0;
        }

        /// <summary>
        /// KIF形式の指し手 "７六歩(77)"、"同　歩(23)"、"投了"
        /// </summary>
        /// <param name="width">文字列の表示幅（半角換算）</param>
        public static string MoveToString(Te te, Te prevTe, out int width)
        {
            // The table form puts a full-width space after 同 so it is as wide as a two-character
            // destination.
            string s = MoveToKIFString(te, PrevTo(prevTe), true);
            width = DisplayWidth(s);
            return s;
        }

        /// <summary>
        /// 手数と消費時間の付いた指し手の行
        /// </summary>
        /// <param name="isKIF">KIF形式棋譜の行か（falseなら棋譜一覧用で、手番の印が付く）</param>
        public static string MoveToString(int tesu, Te te, Te prevTe, int thinkTime, int spentTime, bool isKIF)
        {
            int width;
            string move = MoveToString(te, prevTe, out width);

            if (!isKIF)
            {
                move = (te.IsSente ? "▲" : "△") + move;
            }

            // The number is right-aligned in four columns; the list form pads two columns wider to
            // make room for the ▲ or △ mark. Tesu 1 gives three spaces, 1 and a space before the
            // move.
            return tesu.ToString().PadLeft(4) + " " + PadRight(move, isKIF ? KIFMoveWidth : KIFMoveWidth + 2)
                + TimeString(thinkTime, spentTime);
        }

        /// <summary>
        /// KIF形式の指し手の行 "   1 ７六歩(77)   ( 0:16/00:00:16)" を指し手にする。指し手でなければnull
        /// </summary>
        public static Te KIFMoveStringToTe(string line, Kyokumen kyokumen, Te prevTe, ref int thinkTime)
        {
            // Trace for "   1 ７六歩(77)   ( 0:16/00:00:16)": number and spaces are skipped, ７六 gives
            // the destination, 歩 the kind, the empty suffix means no 打 or 成, (77) gives the
            // origin, and the remaining text yields 16 seconds.
            string s = line.Trim();
            int i = 0;

            // 手数
            while (i < s.Length && char.IsDigit(s[i]))
            {
                i++;
            }

            // Both ASCII and ideographic (U+3000) spaces may separate the number from the move.
            while (i < s.Length && (s[i] == ' ' || s[i] == '\u3000'))
            {
                i++;
            }

            if (i >= s.Length)
            {
                return null;
            }

            // A side mark is optional and skipped; the side always comes from kyokumen.Turn, not
            // from the mark.
            if ("▲△▽☗☖".IndexOf(s[i]) != -1)
            {
                i++;
            }

            string rest = s.Substring(i);
            // Result words are matched as prefixes of the rest, so a time field after them is
            // still read.
            NullMoveType type = KIFNameToNullMove(rest);

            if (type != NullMoveType.NotNullMove)
            {
                ParseThinkTime(rest, ref thinkTime);
                return new Te(type, kyokumen.Turn);
            }

            int to;
            byte kind;

            if (!ParseDestinationAndPiece(s, ref i, prevTe, out to, out kind))
            {
                return null;
            }

            // 成、不成、打
            int suffixStart = i;

            // The suffix runs until the origin bracket or a space.
            while (i < s.Length && s[i] != '(' && s[i] != ' ')
            {
                i++;
            }

            string suffix = s.Substring(suffixStart, i - suffixStart);
            bool drop = suffix.IndexOf('打') != -1;
            // 成 counts only when 不成 is absent, so 不成 reads as no promotion.
            bool promote = suffix.IndexOf('成') != -1 && suffix.IndexOf("不成") == -1;

            int from = 0;

            // An origin is read only as (dd) right after the suffix and never with 打, so any move
            // without it is treated as a drop.
            if (!drop && i + 4 <= s.Length && s[i] == '(' && s[i + 3] == ')')
            {
                int fromSuji = s[i + 1] - '0';
                int fromDan = s[i + 2] - '0';

                if (!IsOnBoard(fromSuji, fromDan))
                {
                    return null;
                }

                from = Square(fromSuji, fromDan);
                i += 4;
            }

            // With no origin the move is a drop, and kinds above Koma.HI cannot be dropped.
            if (from == 0 && kind > Koma.HI)
            {
                return null;
            }

            Te te = MakeTe(kyokumen, from, to, kind, promote);

            // The written kind must equal the Te's KomaKind, which for board moves comes from the
            // origin square; a name that does not fit the piece there gives null. No legality
            // check follows.
            if (te == null || te.KomaKind != kind)
            {
                return null;
            }

            // Time is read only from the text after the origin.
            ParseThinkTime(s.Substring(i), ref thinkTime);
            return te;
        }

        /// <summary>
        /// 指し手の移動先（"７六"、"同　"）と駒の名前を読む
        /// </summary>
        private static bool ParseDestinationAndPiece(string s, ref int i, Te prevTe, out int to, out byte kind)
        {
            to = 0;
            kind = 0;

            if (i >= s.Length)
            {
                return false;
            }

            if (s[i] == '同')
            {
                // 同 takes the previous destination; with no usable previous Te it gives 0 and the
                // parse fails below.
                to = PrevTo(prevTe);
                i++;

                while (i < s.Length && (s[i] == '\u3000' || s[i] == ' '))
                {
                    i++;
                }
            }
            else if (i + 2 <= s.Length)
            {
                // Each character may be kanji, full-width or ASCII; i moves on by two even when
                // they are not a square, leaving to at 0.
                int suji = DigitValue(s[i]);
                int dan = DigitValue(s[i + 1]);

                if (IsOnBoard(suji, dan))
                {
                    to = Square(suji, dan);
                }

                i += 2;
            }

            if (to == 0)
            {
                return false;
            }

            for (int n = 0; n < KIFReadNames.Length; n++)
            {
                // Names are compared as prefixes at i, so modifier and suffix text after the name
                // is left for the caller.
                if (string.CompareOrdinal(s, i, KIFReadNames[n], 0, KIFReadNames[n].Length) == 0)
                {
                    kind = KIFReadKinds[n];
                    i += KIFReadNames[n].Length;
                    return true;
                }
            }

            return false;
        }

        #endregion

        #region KI2形式

        /// <summary>
        /// 文字列中のKI2形式の指し手（▲△▽）の位置。なければ-1
        /// </summary>
        public static int KI2MoveStringIndexOf(string str, int startIndex)
        {
            if (str == null || startIndex < 0 || startIndex >= str.Length)
            {
                return -1;
            }

            // Finds the first of ▲ △ ▽ ☗ ☖ from startIndex; null or an out-of-range start gives
            // -1.
            return str.IndexOfAny(new[] { '▲', '△', '▽', '☗', '☖' }, startIndex);
        }

        /// <summary>
        /// 移動先に動ける同じ駒の手（移動元ごとに一つ）
        /// </summary>
        private static List<Te> KI2Candidates(int to, byte kind, bool drop, int possibleMoves, Te[] possibleMoveArray)
        {
            List<Te> list = new List<Te>();

            for (int i = 0; i < possibleMoves; i++)
            {
                Te m = possibleMoveArray[i];

                // Entries with the same From are kept once, so a move offered both with and
                // without promotion counts as one candidate.
                if (m.To == to && m.KomaKind == kind && m.IsMochigoma == drop
                    && !list.Exists(c => c.From == m.From))
                {
                    list.Add(m);
                }
            }

            return list;
        }

        /// <summary>
        /// 右・左・直・上・引・寄で候補を絞り込む
        /// </summary>
        private static List<Te> FilterKI2Candidates(List<Te> candidates, string modifier)
        {
            List<Te> list = new List<Te>(candidates);

            // Direction words narrow the list in written order; 上 and 行 are equal, 直 needs
            // IsVertical and IsUp, and other characters such as 成 or 打 are ignored.
            foreach (char c in modifier)
            {
                if (c == '上' || c == '行') list = list.FindAll(m => m.IsUp);
                else if (c == '引') list = list.FindAll(m => m.IsDown);
                else if (c == '寄') list = list.FindAll(m => m.IsHorizontal);
                else if (c == '直') list = list.FindAll(m => m.IsVertical && m.IsUp);
            }

            // 右 keeps the candidate for which IsFromRighter holds against every other remaining
            // one, 左 the one every other is righter than; if both appear only 右 is used. These run
            // after the direction filter.
            if (modifier.IndexOf('右') != -1)
            {
                List<Te> all = list;
                list = all.FindAll(m => all.TrueForAll(o => o.From == m.From || m.IsFromRighter(o)));
            }
            else if (modifier.IndexOf('左') != -1)
            {
                List<Te> all = list;
                list = all.FindAll(m => all.TrueForAll(o => o.From == m.From || o.IsFromRighter(m)));
            }

            return list;
        }

        /// <summary>
        /// KI2形式の指し手 "▲７六歩"
        /// </summary>
        /// <param name="noPadding">表の幅に合わせる空白を付けないか</param>
        public static string MoveToKI2String(Te te, Te prevTe, Kyokumen prevKyokumen,
            int possibleMoves, Te[] possibleMoveArray, bool noPadding)
        {
            string s = te.IsSente ? "▲" : "△";

            if (te.IsNullMove)
            {
                s += NullMoveToKIFName(te.NullMoveType);
            }
            else
            {
                // Unlike the KIF writer, 同 here is always followed by a full-width space.
                s += te.To == PrevTo(prevTe)
                    ? "同　"
                    : ZenkakuNumbers.Substring(te.ToSuji, 1) + KanjiNumbers.Substring(te.ToDan, 1);
                s += KIFMoveNames[te.KomaKind & 15];

                if (te.IsMochigoma)
                {
                    // 打 is written only when a board move of the same kind could also reach the
                    // square; otherwise the plain form already reads as a drop.
                    if (KI2Candidates(te.To, te.KomaKind, false, possibleMoves, possibleMoveArray).Count > 0)
                    {
                        s += "打";
                    }
                }
                else
                {
                    // Candidates are the board moves of the same kind to the same square.
                    s += KI2Modifier(te, KI2Candidates(te.To, te.KomaKind, false, possibleMoves, possibleMoveArray));

                    if (te.Promote)
                    {
                        s += "成";
                    }
                    else
                    {
                        // 不成 is added when the generated list holds a promoting version with the
                        // same origin and destination.
                        for (int i = 0; i < possibleMoves; i++)
                        {
                            Te m = possibleMoveArray[i];

                            if (m.From == te.From && m.To == te.To && m.Promote)
                            {
                                s += "不成";
                                break;
                            }
                        }
                    }
                }
            }

            // Padded to KI2MoveWidth unless noPadding is set.
            return noPadding ? s : PadRight(s, KI2MoveWidth);
        }

        /// <summary>
        /// 同じ升に動ける駒が他にあるときの区別（上・引・寄・直・右・左）
        /// </summary>
        private static string KI2Modifier(Te te, List<Te> candidates)
        {
            // A single candidate needs no modifier.
            if (candidates.Count <= 1)
            {
                return "";
            }

            // isRight means this origin is righter than every other candidate's, isLeft the
            // reverse.
            string dir = te.IsUp ? "上" : (te.IsDown ? "引" : "寄");
            bool isRight = candidates.TrueForAll(o => o.From == te.From || te.IsFromRighter(o));
            bool isLeft = candidates.TrueForAll(o => o.From == te.From || o.IsFromRighter(te));
            string pos = isRight ? "右" : (isLeft ? "左" : "");
            // 直 is not offered when te.KomaKind is Koma.RY or Koma.UM.
            bool canStraight = te.KomaKind != Koma.RY && te.KomaKind != Koma.UM && te.IsVertical && te.IsUp;

            // Options are tried in order: direction, 直, side, then side plus direction; the first
            // that leaves exactly this Te is returned. With two candidates where only this one
            // moves up, 上 wins; if both move up, 直, 右 or 左 decides.
            List<string> options = new List<string> { dir };

            if (canStraight)
            {
                options.Add("直");
            }

            options.Add(pos);
            options.Add(pos + dir);

            foreach (string option in options)
            {
                if (option.Equals(""))
                {
                    continue;
                }

                // Options go through FilterKI2Candidates, the same code the reader uses, so a
                // written modifier reads back to the same origin.
                List<Te> list = FilterKI2Candidates(candidates, option);

                if (list.Count == 1 && list[0].From == te.From)
                {
                    return option;
                }
            }

            // 位置による区別（三枚以上で中央の駒など）
            List<Te> sameDir = FilterKI2Candidates(candidates, dir);
            isRight = sameDir.TrueForAll(o => o.From == te.From || te.IsFromRighter(o));
            return (isRight ? "右" : "左") + dir;
        }

        /// <summary>
        /// KI2形式の指し手 "▲７六歩" を指し手にする。指し手でなければnull
        /// </summary>
        public static Te KI2MoveStringToTe(string moveStr, byte turn, Te prevTe,
            int possibleMoves, Te[] possibleMoveArray)
        {
            string s = moveStr.Trim();

            // The first character must be a side mark; the side used comes from turn.
            if (s.Length < 2 || "▲△▽☗☖".IndexOf(s[0]) == -1)
            {
                return null;
            }

            int i = 1;
            NullMoveType type = KIFNameToNullMove(s.Substring(i));

            if (type != NullMoveType.NotNullMove)
            {
                return new Te(type, turn);
            }

            int to;
            byte kind;

            if (!ParseDestinationAndPiece(s, ref i, prevTe, out to, out kind))
            {
                return null;
            }

            // Everything after the piece name is treated as modifiers, including 打, 成 and 不成.
            string modifier = s.Substring(i).Trim();
            bool drop = modifier.IndexOf('打') != -1;
            bool promote = modifier.IndexOf('成') != -1 && modifier.IndexOf("不成") == -1;

            List<Te> candidates = null;

            // Board candidates are tried first; if 打 is written or the modifier leaves none, drops
            // of that kind to the square are used, so a bare ５五角 with no board piece able to reach
            // reads as a drop.
            if (!drop)
            {
                candidates = FilterKI2Candidates(
                    KI2Candidates(to, kind, false, possibleMoves, possibleMoveArray), modifier);
            }

            if (drop || candidates.Count == 0)
            {
                candidates = KI2Candidates(to, kind, true, possibleMoves, possibleMoveArray);
            }

            // Exactly one candidate is required; ambiguous or impossible text gives null.
            if (candidates.Count != 1)
            {
                return null;
            }

            // The final entry must match origin, destination, piece and the written promotion, so
            // text without 成 finds nothing when only a promoting version was generated.
            for (int n = 0; n < possibleMoves; n++)
            {
                Te m = possibleMoveArray[n];

                if (m.From == candidates[0].From && m.To == to && m.Promote == promote && m.Piece == candidates[0].Piece)
                {
                    return new Te(m);
                }
            }

            return null;
        }

        #endregion

        #region PSN形式

        private static string PSNSquare(int pos)
        {
            // PSN squares use the same digit-letter form as SFEN.
            return SFENSquare(pos);
        }

        /// <summary>
        /// PSN形式の指し手（移動元付き） "P7g-7f"、"B8hx2b+"、打つ手は "P*5e"
        /// </summary>
        public static string MoveToPSNString(Te te)
        {
            if (te.IsNullMove)
            {
                return NullMoveToPSNName(te.NullMoveType);
            }

            // The letter comes from SFENNames, so promoted kinds start with +.
            string s = SFENNames[te.KomaKind & 15];

            if (te.IsMochigoma)
            {
                return s + "*" + PSNSquare(te.To);
            }

            // x marks a capture when Captured is not EMPTY, - otherwise, as in B8hx2b+.
            s += PSNSquare(te.From) + (te.Captured != Koma.EMPTY ? "x" : "-") + PSNSquare(te.To);

            // + marks promotion; = marks a move where te.CanPromote holds but promotion was
            // declined.
            if (te.Promote)
            {
                s += "+";
            }
            else if (te.CanPromote())
            {
                s += "=";
            }

            return s;
        }

        /// <summary>
        /// 手数と消費時間の付いたPSN形式の指し手の行
        /// </summary>
        /// <param name="isPSN">PSN形式棋譜の行か（falseなら棋譜一覧用）</param>
        public static string MoveToPSNString(int tesu, Te te, int thinkTime, int spentTime, bool isPSN)
        {
            string move = MoveToPSNString(te);

            if (isPSN)
            {
                // The file form is number, dot and move padded to PSNMoveWidth + 4; the list form
                // follows the KIF list layout.
                return PadRight(tesu.ToString() + "." + move, PSNMoveWidth + 4) + TimeString(thinkTime, spentTime);
            }

            return tesu.ToString().PadLeft(4) + " " + PadRight(move, PSNMoveWidth) + TimeString(thinkTime, spentTime);
        }

        /// <summary>
        /// PSN2形式の指し手 "1.P7g-7f "
        /// </summary>
        public static string MoveToPSN2String(int tesu, Te te)
        {
            // The trailing space separates moves written one after another on a line.
            return tesu.ToString() + "." + MoveToPSNString(te) + " ";
        }

        /// <summary>
        /// PSN形式の指し手の行 "1.P7g-7f  ( 0:16/00:00:16)" を指し手にする。指し手でなければnull
        /// </summary>
        public static Te PSNMoveStringToTe(string line, Kyokumen kyokumen, ref int thinkTime)
        {
            string s = line.Trim();
            // Text up to the first dot is the move number; the rest splits into the move and at
            // most one remaining field holding the time.
            int dot = s.IndexOf('.');

            if (dot != -1)
            {
                s = s.Substring(dot + 1).Trim();
            }

            string[] items = s.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);

            if (items.Length == 0)
            {
                return null;
            }

            Te te = PSNMoveStringToTe(items[0], kyokumen);

            // thinkTime changes only when a Te was parsed and more text follows.
            if (te != null && items.Length > 1)
            {
                ParseThinkTime(items[1], ref thinkTime);
            }

            return te;
        }

        /// <summary>
        /// PSN形式の指し手 "P7g-7f" を指し手にする。指し手でなければnull
        /// </summary>
        public static Te PSNMoveStringToTe(string moveStr, Kyokumen kyokumen)
        {
            string s = moveStr.Trim();
            // Result names are compared as whole words, without case.
            NullMoveType type = PSNNameToNullMove(s);

            if (type != NullMoveType.NotNullMove)
            {
                return new Te(type, kyokumen.Turn);
            }

            int i = 0;
            bool promoted = false;

            // A leading + means the letter names a promoted kind; Koma.KI and Koma.OU with + are
            // refused and the rest go through Koma.Promote.
            if (i < s.Length && s[i] == '+')
            {
                promoted = true;
                i++;
            }

            if (i >= s.Length)
            {
                return null;
            }

            int kind = Array.IndexOf(SFENNames, s.Substring(i, 1).ToUpper());
            i++;

            if (kind <= 0)
            {
                return null;
            }

            if (promoted)
            {
                if (kind == Koma.KI || kind == Koma.OU)
                {
                    return null;
                }

                kind = Koma.Promote((byte)kind);
            }

            // * marks a drop, which may not carry a leading +.
            if (i < s.Length && s[i] == '*')
            {
                int dropTo = ParseSFENSquare(s, i + 1);

                if (dropTo == 0 || promoted)
                {
                    return null;
                }

                return MakeTe(kyokumen, 0, dropTo, (byte)kind, false);
            }

            // The origin is kept only when - or x follows it; otherwise it is reset to 0 and the
            // same two characters are read again as the destination, which accepts short forms
            // such as P7f.
            int from = ParseSFENSquare(s, i);

            if (from != 0 && i + 2 < s.Length && (s[i + 2] == '-' || s[i + 2] == 'x'))
            {
                i += 2;
            }
            else
            {
                from = 0;
            }

            if (i < s.Length && (s[i] == '-' || s[i] == 'x'))
            {
                i++;
            }

            int to = ParseSFENSquare(s, i);

            if (to == 0)
            {
                return null;
            }

            // A + right after the destination promotes; = or nothing does not.
            bool promote = s.Length > i + 2 && s[i + 2] == '+';

            // 移動元の無い表記は、動ける駒が一つのときだけ受け付ける
            if (from == 0)
            {
                Te[] moves = new Te[600];
                int count = kyokumen.MakeLegalMoves(moves);
                List<Te> candidates = KI2Candidates(to, (byte)kind, false, count, moves);

                if (candidates.Count != 1)
                {
                    return null;
                }

                from = candidates[0].From;
            }

            Te te = MakeTe(kyokumen, from, to, 0, promote);

            // The letter, with or without +, must equal the KomaKind of the piece on the origin.
            // Trace P7g-7f: 7g is kept because - follows, i moves to 7f, and no + follows, giving
            // a non-promoting Te from Square(7, 7) to Square(7, 6).
            if (te == null || te.KomaKind != kind)
            {
                return null;
            }

            return te;
        }

        #endregion

        #region SFEN(USI)形式

        /// <summary>
        /// SFEN形式の指し手 "7g7f"、"8h2b+"、"P*5e"
        /// </summary>
        public static string MoveToSFENString(Te te)
        {
            if (te == null || te.IsNullMove)
            {
                return "";
            }

            if (te.IsMochigoma)
            {
                // The drop letter is always upper case, whatever the side.
                return SFENNames[te.KomaKind & 15] + "*" + SFENSquare(te.To);
            }

            return SFENSquare(te.From) + SFENSquare(te.To) + (te.Promote ? "+" : "");
        }

        /// <summary>
        /// SFEN形式の指し手を指し手にする。指し手でなければnull
        /// </summary>
        public static Te SFENMoveStringToTe(string moveStr, Kyokumen kyokumen)
        {
            if (moveStr == null)
            {
                return null;
            }

            string s = moveStr.Trim();

            if (s.Length < 4)
            {
                return null;
            }

            int to;

            if (s[1] == '*')
            {
                byte koma = SFENKomaNameWithWhichToValue(s.Substring(0, 1));
                to = ParseSFENSquare(s, 2);

                // Only an upper-case letter is accepted and the text must be exactly four
                // characters; MakeTe takes the side from kyokumen.Turn, so a gote drop is still
                // written in upper case.
                if (koma == Koma.EMPTY || !Koma.IsSente(koma) || to == 0 || s.Length != 4)
                {
                    return null;
                }

                return MakeTe(kyokumen, 0, to, Koma.KomaKind(koma), false);
            }

            int from = ParseSFENSquare(s, 0);
            to = ParseSFENSquare(s, 2);

            // Board moves are four characters, or five when the fifth is +; length five alone sets
            // promotion.
            if (from == 0 || to == 0 || (s.Length == 5 && s[4] != '+') || s.Length > 5)
            {
                return null;
            }

            return MakeTe(kyokumen, from, to, 0, s.Length == 5);
        }

        /// <summary>
        /// "bestmove 7g7f ponder 3c3d" の指し手と予想手を取り出し、指し手を返す。指し手でなければnull
        /// </summary>
        public static Te SFENBestmoveLineToTe(string line, Kyokumen kyokumen, ref string moveStr, ref string ponderStr)
        {
            string[] items = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            if (items.Length < 2 || !items[0].Equals("bestmove"))
            {
                return null;
            }

            // moveStr is set as soon as a second field exists, even when it does not parse;
            // ponderStr changes only when a ponder field follows. For bestmove resign, moveStr
            // becomes resign and null is returned.
            moveStr = items[1];

            if (items.Length >= 4 && items[2].Equals("ponder"))
            {
                ponderStr = items[3];
            }

            return SFENMoveStringToTe(moveStr, kyokumen);
        }

        /// <summary>
        /// SFEN形式の読み筋の一手をKIF形式にし、局面を進める
        /// </summary>
        /// <param name="sfenMove">SFEN形式の指し手</param>
        /// <param name="kyokumen">指す前の局面（指した後の局面になる）</param>
        /// <param name="prevSfenMove">直前のSFEN形式の指し手（「同」の判定用）</param>
        /// <param name="isProcessed">変換できたか</param>
        public static string SFENPvToKIF(string sfenMove, Kyokumen kyokumen, string prevSfenMove, out bool isProcessed)
        {
            Te te = SFENMoveStringToTe(sfenMove, kyokumen);
            // isProcessed is the legality result, so false also covers text that did not parse.
            isProcessed = IsLegalMove(te, kyokumen);

            if (!isProcessed)
            {
                return "";
            }

            int prevTo = 0;

            // Characters 2 and 3 are the destination for both board moves and drops such as P*5e,
            // so one read gives prevTo for either.
            if (prevSfenMove != null && prevSfenMove.Length >= 4)
            {
                prevTo = ParseSFENSquare(prevSfenMove, 2);
            }

            string s = (te.IsSente ? "▲" : "△") + MoveToKIFString(te, prevTo, false);
            // kyokumen advances only on success, ready for the next move of the reading line.
            kyokumen.Move(te);
            return s;
        }

        /// <summary>
        /// SFEN形式の読み筋の一手をPSN形式にし、局面を進める
        /// </summary>
        public static string SFENPvToPSN(string sfenMove, Kyokumen kyokumen, out bool isProcessed)
        {
            Te te = SFENMoveStringToTe(sfenMove, kyokumen);
            isProcessed = IsLegalMove(te, kyokumen);

            if (!isProcessed)
            {
                return "";
            }

            string s = MoveToPSNString(te);
            // As in SFENPvToKIF, the position moves forward only when isProcessed is true.
            kyokumen.Move(te);
            return s;
        }

        #endregion
    }
}
