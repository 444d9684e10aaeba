/*
 * Limits a numeric text field to whole numbers within a fixed range while the user types. It also
 * turns the final text into an NSNumber.
 */
using AppKit;
using Foundation;

namespace ShogidokoroMac {
	/* 数値専用フィールド formatter */
	public class IntegerFormatter: NSNumberFormatter {
		NSTextField textField;

		public IntegerFormatter(NSTextField field, long min, long max) {
			textField = field;
			Minimum = min;
			Maximum = max;
		}

		public override bool IsPartialStringValid(string partialString, out string newString, out NSString error) {
			error = null;
			// An empty field, and a lone minus sign when negatives are allowed, are accepted as
			// unfinished input so the user can clear the field or start a negative number.
			if (partialString.Equals("") || ((long)Minimum < 0 && partialString.Equals("-"))) {
				newString = partialString;
				return true;
			}
			long newValue;
			if (long.TryParse(partialString, out newValue)) {
				long maxLimit = (long)Maximum;
				long minLimit = (long)Minimum;
				// Out-of-range input is rejected and replaced with the nearest bound. For example,
				// with a maximum of 100, typing "150" leaves "100" in the field.
				if (newValue > maxLimit) {
					newString = maxLimit.ToString();
					return false;
				}
				if (newValue < minLimit) {
					newString = minLimit.ToString();
					return false;
				}
				newString = partialString;
				return true;
			}
			// Text that is not a number, such as "12a", is rejected and the field keeps its
			// current text.
			newString = textField.StringValue;
			return false;
		}

		public override bool GetObjectValue(out NSObject obj, string str, out NSString error) {
			error = null;
			long result;
			// Only parses the text; it does not check the range, since IsPartialStringValid has
			// already done that while typing.
			if (long.TryParse(str, out result)) {
				obj = new NSNumber(result);
				return true;
			}
			obj = null;
			return false;
		}
	}
}
