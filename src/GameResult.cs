using System;

namespace Shogidokoro {
    /// <summary>
    /// 連続対局の対局結果
    /// </summary>
    public class GameResult : IComparable<GameResult> {
        /// <summary>
        /// 対局の日時
        /// </summary>
        public DateTime Date { get; set; }

        /// <summary>
        /// 先手のエンジン名
        /// </summary>
        public string Sente { get; set; }

        /// <summary>
        /// 後手のエンジン名
        /// </summary>
        public string Gote { get; set; }

        /// <summary>
        /// 終局した状態
        /// </summary>
        public EndStatus Status { get; set; }

        /// <summary>
        /// 手数
        /// </summary>
        public int Tesu { get; set; }

        /// <summary>
        /// 終局の理由
        /// </summary>
        public EndReason Reason { get; set; }

        /// <summary>
        /// 駒落ちかどうか
        /// </summary>
        public bool IsKomaochi { get; set; }

        /// <summary>
        /// 棋譜
        /// </summary>
        public string KifuStr { get; set; }

        /// <summary>
        /// 評価値リスト
        /// </summary>
        public string ScoreListStr { get; set; }

        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public GameResult() {
            // Date, Status and Reason stay at their type defaults here.
            Sente = "";
            Gote = "";
            Tesu = 0;
            IsKomaochi = false;
            KifuStr = "";
            ScoreListStr = "";
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="matchInfo">終局理由と対局開始日時を取得するための対局情報</param>
        /// <param name="senteName">先手エンジンの名称</param>
        /// <param name="goteName">後手エンジンの名称</param>
        /// <param name="moves">手数</param>
        /// <param name="isKomaochi">駒落ちかどうか</param>
        /// <param name="kifuStr">棋譜</param>
        /// <param name="scoreListStr">評価値リスト</param>
        public GameResult(
            MatchInfo matchInfo,
            string senteName,
            string goteName,
            int moves,
            bool isKomaochi,
            string kifuStr,
            string scoreListStr) {
            // matchInfo must not be null; the start time, end status and end reason are read from
            // it.
            Date = matchInfo.StartTime;
            Status = matchInfo.EndStatus;
            Reason = matchInfo.EndReason;
            Sente = senteName;
            Gote = goteName;
            Tesu = moves;
            IsKomaochi = isKomaochi;
            KifuStr = kifuStr;
            ScoreListStr = scoreListStr;
        }
        #endregion

        #region 関数
        /// <summary>
        /// GameResultコンペア用メソッド
        /// </summary>
        /// <param name="gameResult">比較対象対局結果</param>
        /// <returns>日時基準の大小比較結果</returns>
        public int CompareTo(GameResult gameResult) {
            // Orders by start time only, so sorting puts the earliest game first. Two results with
            // the same Ticks compare equal whatever their other fields, and DateTimeKind is not
            // considered.
            return Date.Ticks.CompareTo(gameResult.Date.Ticks);
        }
        #endregion
    }
}
