/*
 * Rescales a bitmap to an exact target size with bicubic interpolation and returns a new bitmap
 * that the caller owns.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Shogidokoro {
	/// <summary>
	/// グラフィックスに関するメソッドを格納するクラス
	/// </summary>
	internal static class GraphicsUtil {
		#region 拡大縮小

		/// <summary>
		/// 与えたサイズに拡大縮小
		/// </summary>
		public static Bitmap MakeSizedBitmap(Bitmap bitmap, Size size) {
			// The aspect ratio is not kept: the source is stretched to fill the whole width and
			// height.
			Bitmap ret = new Bitmap(size.Width, size.Height);
			Graphics g = Graphics.FromImage(ret);
			g.InterpolationMode = InterpolationMode.Bicubic;
			g.DrawImage(bitmap, 0, 0, ret.Width, ret.Height);
			g.Dispose();
			return ret;
		}
		#endregion
	}
}
