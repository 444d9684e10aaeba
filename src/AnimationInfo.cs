/*
 * Carries the state of one animated piece move on the board: the move, the engine reply and
 * reading line that came with it, the start and end squares, the number of frames and the pause
 * between them, and flags for stop, interrupt, design redraw and illegal actions. Init clears
 * everything, SetMoveInfo prepares a move made during play, and SetReplayInfo prepares one shown
 * while replaying a record, possibly backwards; both set AnimatingNow. A suji of 0 or 10 at one
 * end marks a piece in hand, and the dan slot then holds the piece kind.
 */
using System;

namespace Shogidokoro {
    /// <summary>
    /// 駒アニメーションの情報を持つクラス
    /// </summary>
    public class AnimationInfo {
        /// <summary>
        /// 駒を動かす指し手
        /// </summary>
        public Te Te { get; set; }

        /// <summary>
        /// プロセス番号
        /// </summary>
        public int ProcessNum { get; set; }

        /// <summary>
        /// エンジンの答え
        /// </summary>
        public string BestmoveStr { get; set; }

        /// <summary>
        /// エンジンの読み筋
        /// </summary>
        public string LineStr { get; set; }

        /// <summary>
        /// 何手目か
        /// </summary>
        public int CurrTesu { get; set; }

        /// <summary>
        /// 駒の移動元の筋
        /// </summary>
        public int FromSuji { get; set; }

        /// <summary>
        /// 駒の移動元の段
        /// </summary>
        public int FromDan { get; set; }

        /// <summary>
        /// 駒の移動先の筋
        /// </summary>
        public int ToSuji { get; set; }

        /// <summary>
        /// 駒の移動先の段
        /// </summary>
        public int ToDan { get; set; }

        /// <summary>
        /// 何回目の描画か
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// 何回描画を行うか
        /// </summary>
        public int DivAllCount { get; set; }

        /// <summary>
        /// 描画間隔
        /// </summary>
        public int SleepTime { get; set; }

        /// <summary>
        /// 指し手が表示された時間
        /// </summary>
        public DateTime MovedTime { get; set; }

        /// <summary>
        /// アニメーション中かどうか
        /// </summary>
        public bool AnimatingNow { get; set; }

        /// <summary>
        /// 中止ボタンが押されたか
        /// </summary>
        public bool IsStopPressed { get; set; }

        /// <summary>
        /// 中断ボタンが押されたか
        /// </summary>
        public bool IsInterruptPressed { get; set; }

        /// <summary>
        /// 駒デザインの再描画フラグ
        /// </summary>
        public bool IsKomaTypeChanged { get; set; }

        /// <summary>
        /// 盤・持ち駒デザインの再描画フラグ
        /// </summary>
        public bool IsBoardTypeChanged { get; set; }

        /// <summary>
        /// ルール違反の指し手かどうか
        /// </summary>
        public bool IsActionIllegal { get; set; }

        /// <summary>
        /// 違反行為をしたプロセス番号
        /// </summary>
        public int IllegalActionProcessNum { get; set; }

        /// <summary>
        /// 違反行為をしたプロセスが答えた文字列
        /// </summary>
        public string IllegalActionStr { get; set; }

        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public AnimationInfo() {
            // Starts at move number 0 with every flag cleared, so a fresh instance is not
            // animating.
            this.Init(0);
        }
        #endregion

        #region 関数
        /// <summary>
        /// 内部情報をリセットする
        /// </summary>
        /// <param name="tesu">初期化後の手数</param>
        public void Init(int tesu) {
            // The four coordinates and MovedTime are not reset here; they keep their last values
            // until SetMoveInfo or SetReplayInfo overwrites them.
            this.Te = new Te();
            this.ProcessNum = 0;
            this.BestmoveStr = "";
            this.LineStr = "";
            this.CurrTesu = tesu;
            this.Count = 0;
            this.DivAllCount = 0;
            this.SleepTime = 0;
            this.AnimatingNow = false;
            this.IsStopPressed = false;
            this.IsInterruptPressed = false;
            this.IsKomaTypeChanged = false;
            this.IsBoardTypeChanged = false;
            this.IsActionIllegal = false;
            this.IllegalActionProcessNum = -1;
            this.IllegalActionStr = "";
        }

        /// <summary>
        /// 1手指した時の指し手や読み筋などの情報をセットする
        /// </summary>
        /// <param name="orgTe">指し手</param>
        /// <param name="num">プロセス番号</param>
        /// <param name="moveStr">エンジンの答え</param>
        /// <param name="line">エンジンの読み筋</param>
        public void SetMoveInfo(Te orgTe, int num, string moveStr, string line) {
            // Stores the given move object itself, so later changes to orgTe show through Te.
            this.Te = orgTe;
            this.ProcessNum = num;
            this.BestmoveStr = moveStr;
            this.LineStr = line;

            this.FromSuji = this.Te.FromSuji;
            this.FromDan = this.Te.FromDan;
            this.ToSuji = this.Te.ToSuji;
            this.ToDan = this.Te.ToDan;
            // A FromSuji of 0 marks a piece taken from hand: for gote it becomes 10, for sente it
            // stays 0, and in both cases FromDan is replaced by the piece kind.
            if (this.FromSuji == 0) {
                if (this.Te.IsGote) {
                    this.FromSuji = 10;
                }

                // 段はKomaKind
                this.FromDan = this.Te.KomaKind;
            }

            this.Count = 0;
            // Sr1 and Sr2 are the suji and dan distances. For a sente drop, where FromSuji is
            // still 0, the kind is mirrored as 10 - kind before subtracting, while a gote drop at
            // suji 10 uses the kind directly. Example: a board move from (7,7) to (7,6) gives Sr1
            // = 0 and Sr2 = -1.
            int Sr1 = this.ToSuji - this.FromSuji;
            int Sr2;
            if (this.FromSuji != 0) {
                Sr2 = this.ToDan - this.FromDan;
            } else {
                Sr2 = this.ToDan - (10 - this.FromDan);
            }

            // 移動座標のベクトルの大きさ
            double i = Math.Sqrt(Math.Pow(Sr1, 2) + Math.Pow(Sr2, 2));

            // The frame count grows with the straight-line distance i as (2i + 9) * k / 11,
            // truncated. With k = 10, a one-square move gives 11 * 10 / 11 = 10 frames, and (1,1)
            // to (9,9) gives i ≈ 11.31 and (22.63 + 9) * 10 / 11 ≈ 28.75, so 28 frames. SleepTime
            // is not set here and keeps its previous value.
            int k;
            k = 10;
            this.DivAllCount = (int)(((2.0 * i) + 9) * k / 11.0);

            this.MovedTime = DateTime.Now;

            this.AnimatingNow = true;
        }

        /// <summary>
        /// 棋譜再生時の指し手をセットする
        /// </summary>
        /// <param name="orgTe">指し手</param>
        /// <param name="isForward">順方向の再生かどうか</param>
        /// <param name="replaySpeed">再生スピード(0～4)</param>
        public void SetReplayInfo(Te orgTe, bool isForward, int replaySpeed) {
            this.Te = orgTe;

            // Backwards replay swaps start and end, so the piece travels from its destination back
            // to where it came from, and a drop goes back into the hand.
            if (isForward) {
                this.FromSuji = this.Te.FromSuji;
                this.FromDan = this.Te.FromDan;
                this.ToSuji = this.Te.ToSuji;
                this.ToDan = this.Te.ToDan;
            } else {
                this.FromSuji = this.Te.ToSuji;
                this.FromDan = this.Te.ToDan;
                this.ToSuji = this.Te.FromSuji;
                this.ToDan = this.Te.FromDan;
            }
            // The hand fix-up applies to whichever end is the hand: the From fields when going
            // forward, the To fields when going backward. It uses 10 for gote and puts the piece
            // kind in the dan slot, as SetMoveInfo does.
            if (isForward) {
                if (this.FromSuji == 0) {
                    if (this.Te.IsGote) {
                        this.FromSuji = 10;
                    }

                    // 段はKomaKind
                    this.FromDan = this.Te.KomaKind;
                }
            } else {
                if (this.ToSuji == 0) {
                    if (this.Te.IsGote) {
                        this.ToSuji = 10;
                    }
                    // 段はKomaKind
                    this.ToDan = this.Te.KomaKind;
                }
            }

            // A null move (resignation, interruption and similar) has no squares to travel, so it
            // skips the distance calculation.
            if (!this.Te.IsNullMove) {
                int Sr1 = this.ToSuji - this.FromSuji;
                int Sr2;
                // The mirrored 10 - dan form is used only when the hand end still has suji 0,
                // which is sente's hand. Gote's hand at suji 10 takes the plain difference.
                if ((isForward && this.FromSuji != 0)
                    || (!isForward && this.ToSuji != 0)) {
                    Sr2 = this.ToDan - this.FromDan;
                } else {
                    Sr2 = this.ToDan - (10 - this.FromDan);
                }

                // 移動座標のベクトルの大きさ
                double i = Math.Sqrt(Math.Pow(Sr1, 2) + Math.Pow(Sr2, 2));

                int k = 10;
                // A larger replaySpeed raises both the frame factor k and SleepTime, so the
                // animation takes longer overall. For any value outside 0 to 4, k stays 10 and
                // SleepTime keeps its previous value.
                switch (replaySpeed) {
                    case 0:
                        k = 6;
                        this.SleepTime = 100;
                        break;
                    case 1:
                        k = 8;
                        this.SleepTime = 170;
                        break;
                    case 2:
                        k = 10;
                        this.SleepTime = 250;
                        break;
                    case 3:
                        k = 12;
                        this.SleepTime = 350;
                        break;
                    case 4:
                        k = 15;
                        this.SleepTime = 500;
                        break;
                }
                // For a one-square move, speed 0 gives 11 * 6 / 11 = 6 frames of 100, and speed 4
                // gives 11 * 15 / 11 = 15 frames of 500.
                this.DivAllCount = (int)(((2.0 * i) + 9) * k / 11.0);
            } else {
                // Null moves get a fixed 10 frames at 250 whatever replaySpeed is, the same as
                // speed 2 for a one-square move.
                this.SleepTime = 250;
                this.DivAllCount = 10;
            }
            this.AnimatingNow = true;
        }
        #endregion
    }
}
