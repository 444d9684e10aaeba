/*
 * A small dialog chooses whether a piece promotes. Its client area is two cells the size of the
 * highlight bitmap, showing the promoted piece on the left and the unpromoted piece on the right,
 * over the board background. isPromoted holds the choice, drawn as the highlight behind the chosen
 * cell. The arrow keys move the choice, while Enter or a click closes the form, and the caller
 * reads isPromoted afterwards.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Shogidokoro
{
    /// <summary>
    /// 成るか成らないかを選ぶ画面。左に成った駒、右に成らない駒を表示する。
    /// </summary>
    public partial class PromoteForm : Form
    {
        /// <summary>
        /// 成るかどうか
        /// </summary>
        public bool isPromoted = true;

        private Bitmap boardBitmap;
        private Bitmap promotedBitmap;
        private Bitmap normalBitmap;
        private Bitmap highlightBitmap;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="board">背景にする盤の画像</param>
        /// <param name="promoted">成った駒の画像</param>
        /// <param name="normal">成らない駒の画像</param>
        /// <param name="highlight">選んでいる駒に重ねる画像</param>
        /// <param name="location">画面の左上の位置</param>
        /// <param name="upper">升の上側に表示するかどうか</param>
        public PromoteForm(Bitmap board, Bitmap promoted, Bitmap normal, Bitmap highlight, Point location, bool upper)
        {
            boardBitmap = board;
            promotedBitmap = promoted;
            normalBitmap = normal;
            highlightBitmap = highlight;

            Text = Properties.Resources.PromotePiece;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            // KeyPreview is needed so the form's OnKeyDown sees the arrow keys and Enter.
            KeyPreview = true;
            StartPosition = FormStartPosition.Manual;
            Location = location;
            // Two highlight-sized cells side by side; the piece images are scaled into those cells
            // when drawn.
            ClientSize = new Size(highlight.Width * 2, highlight.Height);
            // Double buffering avoids flicker on each Invalidate from the arrow keys.
            DoubleBuffered = true;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            Rectangle rect = ClientRectangle;
            // The source rectangle equals the client rectangle, so this draws the board region at
            // the same pixel coordinates as the dialog's area.
            g.DrawImage(boardBitmap, rect, rect, GraphicsUnit.Pixel);
            Rectangle promotedRect = new Rectangle(0, 0, highlightBitmap.Width, highlightBitmap.Height);
            Rectangle normalRect = new Rectangle(highlightBitmap.Width, 0, highlightBitmap.Width, highlightBitmap.Height);
            // The highlight is drawn before the pieces so it shows behind them.
            g.DrawImage(highlightBitmap, isPromoted ? promotedRect : normalRect);
            g.DrawImage(promotedBitmap, promotedRect);
            g.DrawImage(normalBitmap, normalRect);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // 左の駒なら成る、右の駒なら成らない
            isPromoted = e.X < highlightBitmap.Width;
            Close();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // Enter keeps the current choice, which starts as promote.
            if (e.KeyCode == Keys.Enter)
            {
                Close();
            }
            else if (e.KeyCode == Keys.Left && !isPromoted)
            {
                isPromoted = true;
                Invalidate();
            }
            else if (e.KeyCode == Keys.Right && isPromoted)
            {
                isPromoted = false;
                Invalidate();
            }
        }
    }
}
