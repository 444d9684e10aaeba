namespace Shogidokoro {
    /// <summary>
    /// 盤サイズ変更の情報を持つクラス
    /// </summary>
    public class PanelResizeInfo {
        /// <summary>
        /// 境界線上にマウスがあるかどうか
        /// </summary>
        public bool IsMouseOnEdge { get; set; }

        /// <summary>
        /// パネルをドラッグ中かどうか
        /// </summary>
        public bool DraggingNow { get; set; }

        /// <summary>
        /// 境界線を描画するかどうか
        /// </summary>
        public bool DrawEdgeLine { get; set; }

        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public PanelResizeInfo() {
            // The pointer starts off the edge, with no drag in progress and no edge line drawn.
            IsMouseOnEdge = false;
            DraggingNow = false;
            DrawEdgeLine = false;
        }
        #endregion
    }
}
