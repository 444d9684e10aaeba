/*
 * Watches a text field and, whenever its text parses as a whole number, asks the USI spin
 * controller to rebuild its option string.
 */
using AppKit;
using Foundation;
using ShogidokoroMac.Base.lproj;

namespace ShogidokoroMac {
	/* 数値以外のテキストを入力させないためのデリゲート */
	public class TextFieldDelegate: NSTextFieldDelegate {
		private NSTextField textField;
		private USISpinViewController usiSpinController;
		private string str = "";

		public TextFieldDelegate(NSTextField field, USISpinViewController controller) {
			textField = field;
			usiSpinController = controller;
		}

		/* テキストが変更されたら、USIオプション文字列を生成する */
		public override void Changed(NSNotification notification) {
			str = textField.StringValue;
			long val;
			// A null controller or text that is not a number, such as "" or "-", is skipped, so
			// the option string keeps its last valid value.
			if (usiSpinController != null && long.TryParse(str, out val)) {
				usiSpinController.MakeOptionString(val);
			}
		}
	}
}
