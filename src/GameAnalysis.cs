using System.Collections.Generic;

namespace Shogidokoro {
    /// <summary>
    /// 棋譜解析の1手分の情報
    /// </summary>
    public class GameAnalysisInfo {
        /// <summary>
        /// 指し手
        /// </summary>
        public string MoveStr { get; set; }

        /// <summary>
        /// 評価値
        /// </summary>
        public string ScoreStr { get; set; }
        /// <summary>
        /// 評価値の制約
        /// </summary>
        public string BoundStr { get; set; }

        /// <summary>
        /// 読み筋
        /// </summary>
        public string PvStr { get; set; }

        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public GameAnalysisInfo() {
            // Every field starts as an empty string rather than null.
            MoveStr = "";
            ScoreStr = "";
            BoundStr = "";
            PvStr = "";
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="move">指し手</param>
        /// <param name="score">評価値</param>
        /// <param name="bound">評価値の制約</param>
        /// <param name="pv">読み筋</param>
        public GameAnalysisInfo(string move, string score, string bound, string pv) {
            // Arguments are stored as given; null values are not replaced.
            MoveStr = move;
            ScoreStr = score;
            BoundStr = bound;
            PvStr = pv;
        }
        #endregion
    }

    /// <summary>
    /// 棋譜解析の結果をまとめるクラス
    /// </summary>
    public class GameAnalysis {
        /// <summary>
        /// 棋譜の文字列
        /// </summary>
        public string KifuStr { get; set; }

        /// <summary>
        /// 評価値リストの文字列
        /// </summary>
        public string ScoreListStr { get; set; }

        /// <summary>
        /// エンジン名
        /// </summary>
        public string EngineName { get; set; }

        /// <summary>
        /// 1手の思考時間
        /// </summary>
        public string TimePerMoveStr { get; set; }

        /// <summary>
        /// 解析の評価値リストの文字列
        /// </summary>
        public string AnalysisScoreListStr { get; set; }

        /// <summary>
        /// 1手ごとの解析情報のリスト
        /// </summary>
        public List<GameAnalysisInfo> InfoList { get; set; }
        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public GameAnalysis() {
            KifuStr = "";
            ScoreListStr = "";
            EngineName = "";
            TimePerMoveStr = "";
            AnalysisScoreListStr = "";
            // Starts with an empty list, so HasData is false until per-move info is added.
            InfoList = new List<GameAnalysisInfo>();
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="kifuStr">棋譜の文字列</param>
        /// <param name="scoreListStr">評価値リストの文字列</param>
        /// <param name="engine">エンジン名</param>
        /// <param name="time">1手の思考時間</param>
        /// <param name="analysisScoreListStr">解析の評価値リストの文字列</param>
        /// <param name="list">1手ごとの解析情報のリスト</param>
        public GameAnalysis(
            string kifuStr,
            string scoreListStr,
            string engine,
            string time,
            string analysisScoreListStr,
            List<GameAnalysisInfo> list) {
            KifuStr = kifuStr;
            ScoreListStr = scoreListStr;
            EngineName = engine;
            TimePerMoveStr = time;
            AnalysisScoreListStr = analysisScoreListStr;
            // The list is kept by reference, not copied. It must not be null, since HasData reads
            // its Count.
            InfoList = list;
        }
        #endregion

        /// <summary>
        /// 保存データを保持しているかを判定する
        /// </summary>
        public bool HasData() {
            // Needs both a non-empty kifu and at least one per-move entry; either one alone counts
            // as no data.
            return !string.IsNullOrEmpty(KifuStr)
                && 0 < InfoList.Count;
        }
    }
}
