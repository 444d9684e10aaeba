/*
 * Builds, once through a static constructor, the lookup tables that say in which directions each
 * piece kind steps one square, slides any distance, and whether it can promote. Only the sente
 * movements are written out; Set mirrors each direction through Opposite to fill the gote entries.
 * CanMove and CanJump are indexed by direction number and by the piece code Koma.SENTE | kind or
 * Koma.GOTE | kind.
 */
namespace Shogidokoro
{
    /// <summary>
    /// 駒の動きの表。盤上の位置は 筋 * 16 + 段 で、先手の前は -1（段が減る方向）。
    /// </summary>
    internal static class KomaMoves
    {
        /// <summary>
        /// 方向。0～7は八方向（Direction[7 - i] が Direction[i] の逆向き）、8～11は桂馬の跳び（8,9が先手、10,11が後手）。
        /// </summary>
        public static readonly int[] Direction = { 17, 1, -15, 16, -16, 15, -1, -17, 14, -18, 18, -14 };

        /// <summary>[方向, 駒] 駒がその方向へ一マス動ける</summary>
        public static readonly bool[,] CanMove = new bool[12, Koma.WALL + 1];

        /// <summary>[方向, 駒] 駒がその方向へ何マスでも動ける（飛び利き）</summary>
        public static readonly bool[,] CanJump = new bool[12, Koma.WALL + 1];

        /// <summary>[駒] 成ることができる駒</summary>
        public static readonly bool[] CanPromote = new bool[Koma.WALL + 1];

        static KomaMoves()
        {
            // Gold general steps: forward (6), the two forward diagonals (5 and 7), straight back
            // (1) and the two sideways squares (3 and 4); the promoted minor pieces reuse the same
            // set.
            int[] kin = { 6, 5, 7, 1, 3, 4 };
            int[] naname = { 0, 2, 5, 7 };
            int[] tateyoko = { 1, 3, 4, 6 };

            // 先手の駒の動きを書き、後手の駒は向きを反転させて設定する
            Set(Koma.FU, new int[] { 6 }, null);
            Set(Koma.KY, null, new int[] { 6 });
            Set(Koma.KE, new int[] { 8, 9 }, null);
            Set(Koma.GI, new int[] { 6, 5, 7, 0, 2 }, null);
            Set(Koma.KI, kin, null);
            Set(Koma.KA, null, naname);
            Set(Koma.HI, null, tateyoko);
            Set(Koma.OU, new int[] { 0, 1, 2, 3, 4, 5, 6, 7 }, null);
            Set(Koma.TO, kin, null);
            Set(Koma.NY, kin, null);
            Set(Koma.NK, kin, null);
            Set(Koma.NG, kin, null);
            Set(Koma.UM, tateyoko, naname);
            Set(Koma.RY, naname, tateyoko);

            foreach (byte kind in new byte[] { Koma.FU, Koma.KY, Koma.KE, Koma.GI, Koma.KA, Koma.HI })
            {
                CanPromote[Koma.SENTE | kind] = true;
                CanPromote[Koma.GOTE | kind] = true;
            }
        }

        /// <summary>
        /// A null moves or jumps array means the piece has no entries of that kind, so sliders pass
        /// null moves and steppers pass null jumps.
        /// </summary>
        private static void Set(byte kind, int[] moves, int[] jumps)
        {
            foreach (int dir in moves ?? new int[0])
            {
                CanMove[dir, Koma.SENTE | kind] = true;
                // Example: FU steps in direction 6 (offset -1) for sente and in Opposite(6) = 1
                // (offset +1) for gote; the knight's 8 and 9 become 11 and 10.
                CanMove[Opposite(dir), Koma.GOTE | kind] = true;
            }
            foreach (int dir in jumps ?? new int[0])
            {
                CanJump[dir, Koma.SENTE | kind] = true;
                CanJump[Opposite(dir), Koma.GOTE | kind] = true;
            }
        }

        /// <summary>後手から見た同じ向き（8↔11、9↔10は桂馬）</summary>
        private static int Opposite(int dir) => dir < 8 ? 7 - dir : 19 - dir;
    }
}
