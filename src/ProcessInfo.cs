/*
 * Describes one running engine process: its Engine, the Process, the side it plays, its status,
 * the options to send and the ponder bookkeeping. GetOptionStrList turns OptionStrList into
 * commands and sets Ponder from the USI_Ponder option. ReadyNextMatch clears per-game state while
 * keeping the process and its settings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Shogidokoro {
    /// <summary>
    /// 起動しているエンジンのプロセスの情報を持つクラス
    /// </summary>
    public class ProcessInfo {
        /// <summary>
        /// プロセスの状態
        /// </summary>
        public EngineStatus Status { get; set; }

        /// <summary>
        /// プロセスを起動しているエンジン
        /// </summary>
        public Engine Engine { get; set; }

        /// <summary>
        /// プロセス
        /// </summary>
        public Process Process { get; set; }

        /// <summary>
        /// このプロセスの先後
        /// </summary>
        public byte WhichSide { get; set; }

        /// <summary>
        /// エンジンへ送るオプションのリスト
        /// </summary>
        public List<string> OptionStrList { get; set; }

        /// <summary>
        /// OptionStrListをエンジンに送信できるコマンドのリストに変換し、USI_Ponderの設定を内部のponderオプションに反映する
        /// </summary>
        /// <param name="usePonder">ponderを使用するかどうか</param>
        /// <returns>エンジンへ送信するコマンドリスト</returns>
        public List<string> GetOptionStrList(bool usePonder) {
            // The list returned by Engine.MakeOptionString is the one edited and returned below.
            List<string> optionStrList = this.Engine.MakeOptionString(this.OptionStrList);

            for (int i = 0; i < optionStrList.Count; i++) {
                // Only the first USI_Ponder line is considered. With usePonder, Ponder follows
                // that line's value. Without it, Ponder is forced to false and a true value is
                // rewritten so the engine is told false as well. With no such line, Ponder keeps
                // its current value, which is true after construction.
                if (optionStrList[i].StartsWith("setoption name USI_Ponder ")) {
                    if (usePonder) {
                        this.Ponder = optionStrList[i].EndsWith("true");
                    }
                    //ponderを使用しない場合はfalseにする
                    else {
                        this.Ponder = false;
                        if (optionStrList[i].EndsWith("true")) {
                            optionStrList[i] = "setoption name USI_Ponder value false";
                        }
                    }
                    break;
                }
            }
            return optionStrList;
        }

        /// <summary>
        /// 次のbestmoveを無視するかどうか
        /// </summary>
        public bool IgnoreNextBestmove { get; set; }

        /// <summary>
        /// 内部のponderオプション
        /// </summary>
        public bool Ponder { get; set; }

        /// <summary>
        /// ponder用の文字列
        /// </summary>
        public string PonderStr { get; set; }

        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="which">プロセスの先後</param>
        /// <param name="eng">エンジン</param>
        /// <param name="proc">プロセス</param>
        public ProcessInfo(byte which, Engine eng, Process proc) {
            Status = EngineStatus.BeforeLaunch;
            WhichSide = which;
            Engine = eng;
            Process = proc;
            OptionStrList = new List<string>();
            // Ponder starts true until GetOptionStrList reads the USI_Ponder option.
            Ponder = true;
            PonderStr = "";
            IgnoreNextBestmove = false;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="eng">エンジン</param>
        /// <param name="proc">プロセス</param>
        public ProcessInfo(Engine eng, Process proc)
            : this((byte)16, eng, proc) {
        }
        #endregion

        #region 関数
        /// <summary>
        /// 次の対局の準備をする
        /// </summary>
        public void ReadyNextMatch() {
            // Moves the status to USIOK without touching the process, and drops the pending ponder
            // text and the skip-next-bestmove flag so neither carries into the next game. Ponder
            // and the option list are left as they are.
            this.Status = EngineStatus.USIOK;
            this.PonderStr = "";
            this.IgnoreNextBestmove = false;
        }
        #endregion
    }
}
