using System.Drawing;

namespace Shogidokoro {
    /// <summary>
    /// 駒移動・盤操作の情報を保持するクラス
    /// </summary>
    public class MoveKomaInfo {
        /// <summary>
        /// 駒の移動中かどうか
        /// </summary>
        public bool MovingNow { get; set; }

        /// <summary>
        /// 駒、持ち駒をドラッグしているならtrue
        /// </summary>
        public bool DraggingNow { get; set; }

        /// <summary>
        /// 左マウスが押されていたらtrue
        /// </summary>
        public bool IsMouseDown { get; set; }

        /// <summary>
        /// 局面が正当かどうか
        /// </summary>
        public bool IsPositionValid { get; set; }

        /// <summary>
        /// 盤・持駒の再描画フラグ
        /// </summary>
        public bool RedrawInvalidRect { get; set; }

        /// <summary>
        /// 駒をクリックした座標
        /// </summary>
        public Point MouseDownPt { get; set; }

        /// <summary>
        /// 配置対象駒の移動元筋
        /// </summary>
        public int FromSuji { get; set; }

        /// <summary>
        /// 配置対象駒の移動元段
        /// </summary>
        public int FromDan { get; set; }

        /// <summary>
        /// 駒を動かしている場合はその種類
        /// </summary>
        public byte MovingKoma { get; set; }

        /// <summary>
        /// マウスを動かして駒を移動した回数
        /// </summary>
        public int MovingKomaCount { get; set; }

        /// <summary>
        /// 駒移動時に持駒が減っていたらtrue
        /// </summary>
        public bool MochigomaErased { get; set; }

        /// <summary>
        /// 移動中の駒の前回の描画領域
        /// </summary>
        public Rectangle MovingKomaPrevRect { get; set; }

        /// <summary>
        /// 移動中の駒の描画領域
        /// </summary>
        public Rectangle MovingKomaRect { get; set; }

        /// <summary>
        /// 再描画領域
        /// </summary>
        public Rectangle InvalidRect { get; set; }

        /// <summary>
        /// Shiftキーが押されているか
        /// </summary>
        public bool IsShiftDown { get; set; }

        /// <summary>
        /// Controlキーが押されているか
        /// </summary>
        public bool IsControlDown { get; set; }

        /// <summary>
        /// Altキーが押されているか
        /// </summary>
        public bool IsAltDown { get; set; }

        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MoveKomaInfo() {
            // Only the flags and the counter are reset. MouseDownPt, the rectangles, FromSuji,
            // FromDan and MovingKoma start at their type defaults: Point.Empty, Rectangle.Empty
            // and 0.
            MovingNow = false;
            DraggingNow = false;
            IsMouseDown = false;
            // A position counts as invalid until something sets this to true.
            IsPositionValid = false;
            RedrawInvalidRect = false;
            // 0 means the mouse has not yet moved a piece in the current drag.
            MovingKomaCount = 0;
            MochigomaErased = false;
            IsShiftDown = false;
            IsControlDown = false;
            IsAltDown = false;
        }
        #endregion
    }
}
