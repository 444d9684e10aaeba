/*
 * Holds starting boards as 9x9 byte tables indexed [dan - 1, 9 - suji]: the even board, handicap
 * boards derived from it, a board cleared down to a single GOU cell, and hand-count arrays indexed
 * by piece value. Each derived board is a Clone of Hirate with chosen cells overwritten by EMP in
 * Ochi. Static initialisers run in textual order, so Hirate must stay above every Ochi call and
 * every board must stay above Ban. Ban lists the boards in the same sequence as the cases in
 * KifuUtil.GetTeaiwariString.
 */
namespace Shogidokoro
{
    /// <summary>
    /// 初期配置。[段 - 1, 9 - 筋] の順（盤面図と同じく、上が一段目、左が９筋）。
    /// </summary>
    internal static class Haichi
    {
        /// <summary>
        /// Short aliases keep each row of the tables below to nine readable cells; as constants
        /// they carry no initialisation-order concern.
        /// </summary>
        private const byte EMP = Koma.EMP;
        private const byte SFU = Koma.SFU, SKY = Koma.SKY, SKE = Koma.SKE, SGI = Koma.SGI, SKI = Koma.SKI, SKA = Koma.SKA, SHI = Koma.SHI, SOU = Koma.SOU;
        private const byte GFU = Koma.GFU, GKY = Koma.GKY, GKE = Koma.GKE, GGI = Koma.GGI, GKI = Koma.GKI, GKA = Koma.GKA, GHI = Koma.GHI, GOU = Koma.GOU;

        /// <summary>
        /// Row 0 is dan 1 and column 0 is suji 9; for example suji 7, dan 7 is Hirate[6, 2].
        /// </summary>
        public static readonly byte[,] Hirate = {
            { GKY, GKE, GGI, GKI, GOU, GKI, GGI, GKE, GKY },
            { EMP, GHI, EMP, EMP, EMP, EMP, EMP, GKA, EMP },
            { GFU, GFU, GFU, GFU, GFU, GFU, GFU, GFU, GFU },
            { EMP, EMP, EMP, EMP, EMP, EMP, EMP, EMP, EMP },
            { EMP, EMP, EMP, EMP, EMP, EMP, EMP, EMP, EMP },
            { EMP, EMP, EMP, EMP, EMP, EMP, EMP, EMP, EMP },
            { SFU, SFU, SFU, SFU, SFU, SFU, SFU, SFU, SFU },
            { EMP, SKA, EMP, EMP, EMP, EMP, EMP, SHI, EMP },
            { SKY, SKE, SGI, SKI, SOU, SKI, SGI, SKE, SKY },
        };

        // 香落ち（上手の１一香）
        public static readonly byte[,] Kyoochi = Ochi(new int[] { 1 }, false, false);

        // 角落ち
        public static readonly byte[,] Kakuochi = Ochi(new int[0], false, true);

        // 飛車落ち
        public static readonly byte[,] Hishaochi = Ochi(new int[0], true, false);

        // 飛香落ち
        public static readonly byte[,] Hikyoochi = Ochi(new int[] { 1 }, true, false);

        // 二枚落ち
        public static readonly byte[,] Nimaiochi = Ochi(new int[0], true, true);

        // 四枚落ち（飛角香香）
        public static readonly byte[,] Yonmaiochi = Ochi(new int[] { 1, 9 }, true, true);

        // 六枚落ち（飛角香香桂桂）
        public static readonly byte[,] Rokumaiochi = Ochi(new int[] { 1, 9, 2, 8 }, true, true);

        // 八枚落ち（飛角香香桂桂銀銀）
        public static readonly byte[,] Hachimaiochi = Ochi(new int[] { 1, 9, 2, 8, 3, 7 }, true, true);

        // 十枚落ち（飛角香香桂桂銀銀金金）
        public static readonly byte[,] Jumaiochi = Ochi(new int[] { 1, 9, 2, 8, 3, 7, 4, 6 }, true, true);

        /// <summary>手合割（Teaiwari の順）ごとの初期配置</summary>
        public static readonly byte[][,] Ban = {
            Hirate, Kyoochi, Kakuochi, Hishaochi, Hikyoochi, Nimaiochi, Yonmaiochi, Rokumaiochi, Hachimaiochi, Jumaiochi
        };

        // 詰将棋用（後手玉のみ、残りの駒は後手の持駒）
        public static readonly byte[,] Tsume = Ochi(new int[] { 1, 2, 3, 4, 6, 7, 8, 9 }, true, true, true);

        /// <summary>持駒なし（添字は駒の値）</summary>
        public static readonly int[] NoMochigoma = new int[40];

        /// <summary>詰将棋用の持駒（玉以外の駒すべてを後手が持つ）</summary>
        public static readonly int[] TsumeMochigoma = TsumeHand();

        /// <summary>平手から上手（後手）の駒を落とした配置を作る</summary>
        private static byte[,] Ochi(int[] ichidanSuji, bool hisha, bool kaku, bool tsume = false)
        {
            // Clone gives a fresh byte array, so writing EMP into it leaves Hirate and the other
            // boards untouched.
            byte[,] board = (byte[,])Hirate.Clone();
            foreach (int suji in ichidanSuji)
            {
                // suji 1 maps to column 8 and suji 9 to column 0; only row 0 is touched, so {1, 9}
                // clears both corners of dan 1.
                board[0, 9 - suji] = EMP;
            }
            if (hisha)
            {
                // Clears cell [1, 1], where Hirate holds GHI.
                board[1, 9 - 8] = EMP;
            }
            if (kaku)
            {
                // Clears cell [1, 7], where Hirate holds GKA.
                board[1, 9 - 2] = EMP;
            }
            if (tsume)
            {
                // Rows 2 to 8 are wiped; with the Tsume call, which also clears row 0 except
                // column 4 and both row 1 pieces, only GOU at [0, 4] remains.
                for (int dan = 3; dan <= 9; dan++)
                {
                    for (int i = 0; i < 9; i++)
                    {
                        board[dan - 1, i] = EMP;
                    }
                }
            }
            return board;
        }

        private static int[] TsumeHand()
        {
            int[] hand = new int[40];
            // Indices are the byte values of the G constants, so each must be below 40 or the type
            // initialiser throws; the seven counts add up to 38.
            hand[GFU] = 18;
            hand[GKY] = 4;
            hand[GKE] = 4;
            hand[GGI] = 4;
            hand[GKI] = 4;
            hand[GKA] = 2;
            hand[GHI] = 2;
            return hand;
        }
    }
}
