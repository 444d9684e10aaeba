/*
 * Writes plain text or an image to the general pasteboard, and checks whether it holds text that
 * can be pasted.
 */
using AppKit;
using CoreGraphics;

namespace ShogidokoroMac {
	static class PasteboardUtil {
		public static void SetText(string str) {
			// The pasteboard must be cleared before new contents are written, and clearing also
			// removes whatever another app put there.
			NSPasteboard.GeneralPasteboard.ClearContents();
			NSPasteboard.GeneralPasteboard.SetStringForType(str, NSPasteboard.NSPasteboardTypeString);
		}

		public static bool CanPasteText() {
			string[] types = new string[] { NSPasteboard.NSPasteboardTypeString };
			// GetAvailableTypeFromArray gives null when no plain-text type is present, so the
			// check is false.
			return (!string.IsNullOrEmpty(NSPasteboard.GeneralPasteboard.GetAvailableTypeFromArray(types)));
		}

		public static void SetImage(NSImage image) {
			NSPasteboard.GeneralPasteboard.ClearContents();
			NSPasteboard.GeneralPasteboard.WriteObjects(new NSImage[] { image });
		}
	}
}
