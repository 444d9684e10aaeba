/*
 * Converts subview positions between a top-origin layout and AppKit's bottom-origin coordinates
 * relative to a parent view.
 */
using CoreGraphics;
using AppKit;

namespace ShogidokoroMac {
	static class LayoutUtil {
		public static void FlipSubviewsCoordinate(NSView parentView) {
			foreach (NSView subView in parentView.Subviews) {
				// Mirrors the vertical position. With a parent 300 high, a subview at y 20 and 50
				// high ends at 70, so its new y is 230.
				CGPoint origin = new CGPoint(subView.Frame.Left, parentView.Frame.Height - subView.Frame.Bottom);
				subView.SetFrameOrigin(origin);
				// Clears the flexible bottom margin and sets a flexible top margin. When the
				// parent resizes, the space above the subview stretches and its distance from the
				// bottom edge stays the same.
				subView.AutoresizingMask = (subView.AutoresizingMask & ~NSViewResizingMask.MinYMargin) | NSViewResizingMask.MaxYMargin;
			}
		}

		public static CGPoint ConvertPointToView(CGPoint point, NSView subView, NSView parentView) {
			// With the same example, the offset is 300 - 70 = 230, so the point (5, 10) becomes
			// (5, 240). The offset is truncated to a whole number.
			int parentViewHeight = (int)(parentView.Frame.Height - subView.Frame.Bottom);
			return new CGPoint(point.X, point.Y + parentViewHeight);
		}
	}
}
