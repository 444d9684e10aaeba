/*
 * Draws table header titles in the 11-point fixed-width font named by FontUtil, centered in the
 * label color.
 */
using AppKit;
using CoreGraphics;
using Foundation;

namespace ShogidokoroMac {
	public class CustomHeaderCell: NSTableHeaderCell {
		public override void DrawInteriorWithFrame(CGRect cellFrame, NSView inView) {
			CGRect drawRect;
			// MakeString fits the text into cellFrame and returns, through drawRect, the rectangle
			// it should be drawn in.
			NSAttributedString str = StringUtil.MakeString(StringValue, FontUtil.MonoBoundFontName, 11, NSColor.Label, NSTextAlignment.Center, cellFrame, out drawRect);
			str.DrawString(drawRect);
		}
	}
}
