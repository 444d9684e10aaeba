/*
 * Turns a text field's whole text into a blue, clickable link to the given address, and keeps its
 * current font.
 */
using AppKit;
using Foundation;

namespace ShogidokoroMac {
	static class TextFieldExtensions {
		public static void SetHyperLink(this NSTextField textField, string url) {
			// The field must be selectable and allow attributed editing, otherwise AppKit does not
			// follow the link when it is clicked.
			textField.Selectable = true;
			textField.AllowsEditingTextAttributes = true;
			NSMutableAttributedString attributedStr = new NSMutableAttributedString(textField.StringValue);
			NSRange range = new NSRange(0, textField.StringValue.Length);
			// Every attribute covers the full text, so the whole text is one link.
			attributedStr.AddAttribute(NSStringAttributeKey.Font, textField.Font, range);
			attributedStr.AddAttribute(NSStringAttributeKey.ForegroundColor, NSColor.Blue, range);
			attributedStr.AddAttribute(NSStringAttributeKey.Link, NSUrl.FromString(url), range);
			textField.AttributedStringValue = attributedStr;
		}
	}
}
