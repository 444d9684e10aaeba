namespace Shogidokoro {
    /// <summary>
    /// 対局結果の情報を持つクラス
    /// </summary>
    public class SeriesInfo {
        /// <summary>
        /// 先手名
        /// </summary>
        public string SenteName { get; set; }

        /// <summary>
        /// 後手名
        /// </summary>
        public string GoteName { get; set; }

        /// <summary>
        /// 先手側の勝ち数
        /// </summary>
        public int SenteWinCount { get; set; }

        /// <summary>
        /// 後手側の勝ち数
        /// </summary>
        public int GoteWinCount { get; set; }

        /// <summary>
        /// 引き分け数
        /// </summary>
        public int DrawCount { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SeriesInfo()
            : this("", "") {
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="sName">先手名</param>
        /// <param name="gName">後手名</param>
        public SeriesInfo(string sName, string gName) {
            // Win and draw counts start at zero. Names are stored as given, and the parameterless
            // constructor passes empty ones.
            this.SenteName = sName;
            this.GoteName = gName;
            this.SenteWinCount = 0;
            this.GoteWinCount = 0;
            this.DrawCount = 0;
        }
    }
}
