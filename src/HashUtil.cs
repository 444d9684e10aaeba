/*
 * Holds two tables of random 64-bit seeds for board and hand hashing, filled by the static
 * constructor before the class is first used. Random is created without a seed, so the seeds are
 * not fixed from run to run.
 */
using System;

namespace Shogidokoro {
    /// <summary>
    /// 将棋盤・持ち駒ハッシュ値に関するユーティリティ
    /// </summary>
    static class HashUtil {

        /// <summary>
        /// 将棋盤ハッシュ値の種
        /// </summary>
        public static ulong[,] HashSeed;

        /// <summary>
        /// 持ち駒ハッシュ値の種
        /// </summary>
        public static ulong[,] HandHashSeed;

        /// <summary>
        /// 種を作る
        /// </summary>
        static HashUtil() {
            HashSeed = new ulong[48, 153 + 1];
            HandHashSeed = new ulong[39+ 1, 18+ 1];

            Random random = new Random();

            for (int i = 0; i <= 47; i++) {
                // Only columns 17 to 153 are filled; entries with a smaller second index stay 0.
                for (int j = 17; j <= 153; j++) {
                    // random.Next()の値は31bitなので、ずらして重ねて64bitを埋める
                    HashSeed[i, j] =
                        (ulong)random.Next() << 49 |
                        (ulong)random.Next() << 34 |
                        (ulong)random.Next() << 19 |
                        (ulong)random.Next() << 4 |
                        (ulong)random.Next() & 0x07;
                }
            }

            //持ち駒用
            for (int i = 17; i <= 39; i++) {
                for (int j = 0; j <= 18; j++) {
                    // Only rows 17 to 39 are filled. Because & binds tighter than |, only the last
                    // Next() is masked to its low 3 bits. The other four values are shifted and
                    // ORed together, and bits shifted past 64 are dropped.
                    HandHashSeed[i, j] =
                        (ulong)random.Next() << 49 |
                        (ulong)random.Next() << 34 |
                        (ulong)random.Next() << 19 |
                        (ulong)random.Next() << 4 |
                        (ulong)random.Next() & 0x07;
                }
            }
        }
    }
}
