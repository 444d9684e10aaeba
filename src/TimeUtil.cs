/*
 * Splits the increment time earned over a number of moves between the two players.
 */
namespace Shogidokoro {
    /// <summary>
    /// 時間に関するユーティリティ
    /// </summary>
    static class TimeUtil {

        /// <summary>
        /// 加算を考慮した時間を返す
        /// </summary>
        /// <param name="moves">手数</param>
        /// <param name="isSenteFirst">先手番がfalse、後手番がtrue</param>
        /// <param name="incrementTime">加算時間(ms)</param>
        /// <param name="senteIncrementTime">先手の加算を考慮した時間(ms)</param>
        /// <param name="goteIncrementTime">後手の加算を考慮した時間(ms)</param>
        public static void GetIncrementedTime(int moves, bool isSenteFirst, int incrementTime, out int senteIncrementTime, out int goteIncrementTime) {
            // With isSenteFirst true, an odd move count gives the extra increment to sente: 5
            // moves at 1000 ms give sente 3000 and gote 2000. With false, they give 2000 and 3000.
            int sente = (moves + (isSenteFirst ? 1 : 0)) / 2;
            senteIncrementTime = incrementTime * sente;

            int gote = (moves + (isSenteFirst ? 0 : 1)) / 2;
            goteIncrementTime = incrementTime * gote;
        }
    }
}
