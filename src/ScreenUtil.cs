/*
 * Keeps a saved window location only if the rectangle it describes overlaps at least one screen,
 * even partly; otherwise it returns the given default.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Shogidokoro {
    /// <summary>
    /// Screenクラスのユーティリティ
    /// </summary>
    static class ScreenUtil {
        /// <summary>
        /// 指定のLocation(Size)が画面外ならデフォルトのLocationを返す
        /// </summary>
        /// <param name="location">場所</param>
        /// <param name="size">サイズ</param>
        /// <param name="defaultLocation">デフォルトの場所</param>
        /// <returns>場所</returns>
        public static Point ResetWindowLocationIfOutOfScreen(Point location, Size size, Point defaultLocation) {
            Rectangle formRect = new Rectangle(location, size);
            foreach (Screen screen in Screen.AllScreens) {
                // Rectangle.Intersect gives Rectangle.Empty when the two rectangles do not
                // overlap.
                if (Rectangle.Intersect(formRect, screen.Bounds) != Rectangle.Empty) {
                    return location;
                }
            }
            return defaultLocation;
        }
    }
}
