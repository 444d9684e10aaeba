using System.Collections.Generic;

namespace Shogidokoro {
    /// <summary>
    /// 棋譜解析の情報を持つクラス
    /// </summary>
    public class AnalyzeInfo {
        /// <summary>
        /// 何手目か
        /// </summary>
        public int Tesu { get; set; }

        /// <summary>
        /// 棋譜解析使用中のエンジンの状態
        /// </summary>
        public AnalyzeEngineStatus Status { get; set; }

        /// <summary>
        /// 次の解析の準備ができているか
        /// </summary>
        public bool ReadyToNextAnalyze { get; set; }

        /// <summary>
        /// エンジンへコマンドを送らないかどうか
        /// </summary>
        public bool DontSendCommand { get; set; }
        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="currTesu">現在の棋譜の解析開始位置</param>
        public AnalyzeInfo(int currTesu) {
            // Analysis starts at the given move number, with the engine not launched, not ready
            // for the next analysis, and commands not suppressed.
            Tesu = currTesu;
            Status = AnalyzeEngineStatus.BeforeLaunch;
            ReadyToNextAnalyze = false;
            DontSendCommand = false;
        }
        #endregion
    }

    /// <summary>
    /// 棋譜解析情報を持つクラス
    /// </summary>
    public class AnalyzeGameInfo {
        /// <summary>連続棋譜解析の時に使用する棋譜ファイルのパスリスト</summary>
        public List<string> PathList { get; set; }

        /// <summary>連続棋譜解析の局数</summary>
        public int SeriesGames { get; set; }

        /// <summary>
        /// 現在の局数
        /// 1≤CurrGameIndex≤SeriesGames
        /// </summary>
        public int CurrGameIndex { get; set; }

        /// <summary>
        /// 現在の棋譜の解析開始位置
        /// </summary>
        public int CurrTesu { get; set; }

        /// <summary>
        /// 思考開始中かどうか
        /// </summary>
        public bool EngineStarted { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="pathList">連続棋譜解析の時に使用する棋譜ファイルのパスリスト</param>
        /// <param name="startTesu">棋譜の開始手数</param>
        public AnalyzeGameInfo(List<string> pathList, int startTesu) {
            PathList = pathList;
            // A null list means a single game, so the count is 1. Otherwise it is the list length,
            // which is 0 for an empty list.
            SeriesGames = null != pathList ? pathList.Count : 1;
            // The index is 1-based, matching the documented range 1 to SeriesGames.
            CurrGameIndex = 1;
            CurrTesu = startTesu;
            EngineStarted = false; //思考開始中かどうか
        }
        /// <summary>
        /// 連続の棋譜解析かどうか
        /// </summary>
        /// <returns>連続の棋譜解析ならtrue</returns>
        public bool IsConsecutive() {
            // Only null decides this, so an empty list still counts as consecutive.
            return PathList != null;
        }
    }
}
