/*
 * Tracks a tsume-shogi run, either a single problem or a consecutive series listed in PathList. It
 * holds the current 1-based problem index, a result message and a report text that grows in
 * ConsecutiveMessage. For a series, the report is built only by appending: a header from
 * MakeConsecutiveMessageHeader, one entry per problem from AddConsecutiveMessage using
 * ResultMessage and CurrGameIndex, and a closing line from AddFinishDate.
 */
using System;
using System.Collections.Generic;

namespace Shogidokoro {
    /// <summary>
    /// 詰め将棋の情報を持つクラス
    /// </summary>
    public class ProblemInfo {
        /// <summary>
        /// 結果を表すメッセージ
        /// </summary>
        public string ResultMessage { get; set; }

        /// <summary>
        /// 情報メッセージを表示するかどうか
        /// </summary>
        public bool ShowMessage { get; set; }

        /// <summary>連続詰め将棋の時に使用する問題ファイルのパスリスト</summary>
        public List<string> PathList { get; set; }

        /// <summary>連続詰め将棋の問題数</summary>
        public int SeriesGames { get; set; }

        /// <summary>
        /// 現在の問題数
        /// 1≤CurrGameIndex≤SeriesGames
        /// </summary>
        public int CurrGameIndex { get; set; }

        /// <summary>
        /// 思考開始中かどうか
        /// </summary>
        public bool EngineStarted { get; set; }

        /// <summary>
        /// Report text for a consecutive run. The three message methods only append to it, and it
        /// is emptied only in the constructor.
        /// </summary>
        public string ConsecutiveMessage { get; set; }
        /// <summary>
        /// 問題ファイルの相対パスを求める基準となる絶対パス
        /// </summary>
        public string SearchPath { get; set; }

        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="show">情報メッセージを表示するかどうか</param>
        /// <param name="pathList">問題のパスリスト</param>
        public ProblemInfo(bool show, List<string> pathList) {
            ResultMessage = "";
            ShowMessage = show;
            PathList = pathList;
            // Without a path list, the run counts as one problem.
            SeriesGames = null != pathList ? pathList.Count : 1;
            CurrGameIndex = 1;
            EngineStarted = false;
            ConsecutiveMessage = "";
            SearchPath = "";
        }
        #endregion

        #region 関数
        /// <summary>
        /// 連続の詰め将棋かどうか
        /// </summary>
        /// <returns>連続の詰将棋ならtrue</returns>
        public bool IsConsecutive() {
            return PathList != null;
        }

        /// <summary>
        /// 連続詰将棋開始時点でのデータを出力する
        /// </summary>
        /// <param name="engineName">使用エンジン名</param>
        /// <param name="limitTime">制限時間(秒)</param>
        /// <param name="savedType">棋譜出力形式</param>
        public void MakeConsecutiveMessageHeader(string engineName, int limitTime, KifuType savedType) {
            //0秒なら制限なし
            string timeStr = (0 == limitTime) ? Shogidokoro.Properties.Resources.ProblemNoLimit : new TimeSpan(0, 0, limitTime).ToString();
            // A limitTime of 0 is shown as the no-limit text; any other value is formatted through
            // TimeSpan, so 90 gives 00:01:30. The start time is read from the clock at this call.
            ConsecutiveMessage += Shogidokoro.Properties.Resources.ProblemStartDate + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + Environment.NewLine;
            ConsecutiveMessage += Shogidokoro.Properties.Resources.ProblemSolvingEngine + engineName + Environment.NewLine;
            ConsecutiveMessage += Shogidokoro.Properties.Resources.ProblemTimeLimit + timeStr + Environment.NewLine;
            string typeStr;
            switch (savedType) {
                case KifuType.KIF:
                    typeStr = "KIF";
                    break;
                case KifuType.CSA:
                    typeStr = "CSA";
                    break;
                // Any type other than KIF or CSA, including PSN, is reported as PSN.
                default:
                case KifuType.PSN:
                    typeStr = "PSN";
                    break;
            }
            ConsecutiveMessage += Shogidokoro.Properties.Resources.ProblemSavedType + typeStr + Environment.NewLine;
        }
        /// <summary>
        /// 連続詰将棋で1問ごとの情報を追加する
        /// </summary>
        public void AddConsecutiveMessage() {
            ConsecutiveMessage += "----" + Environment.NewLine;
            // Requires a path list and 1 ≤ CurrGameIndex ≤ SeriesGames, because the index is made
            // 0-based here. The path is written relative to SearchPath.
            string relatedPath = PathUtil.GetRelativePath(SearchPath, PathList[CurrGameIndex - 1]);
            ConsecutiveMessage += relatedPath + Environment.NewLine;
            ConsecutiveMessage += ResultMessage + Environment.NewLine;
        }

        /// <summary>
        /// 連続詰将棋の最終出力
        /// </summary>
        /// <param name="isInterrupted">中断かどうか</param>
        public void AddFinishDate(bool isInterrupted) {
            ConsecutiveMessage += "----" + Environment.NewLine;
            // isInterrupted only chooses the label before the time. Both cases close the report
            // with a separator and the current time.
            ConsecutiveMessage += (isInterrupted ? Shogidokoro.Properties.Resources.ProblemInterruptDate : Shogidokoro.Properties.Resources.ProblemFinishDate) + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + Environment.NewLine;
        }
        #endregion
    }
}
