/*
 * Inserts digit-group separators into strings that parse as a long, every three or every four
 * digits.
 */
using System.Globalization;

namespace Shogidokoro {
    /// <summary>
    /// 数値の桁区切りに関するユーティリティ
    /// </summary>
    static class DigitGroupUtil {
        /// <summary>
        /// 指定桁数ごとに数字を区切る
        /// </summary>
        /// <param name="str">文字列</param>
        /// <param name="digit">区切る桁数</param>
        /// <returns>結果の文字列</returns>
        public static string SeparateNumberString(string str, int digit) {
            long l;
            if (!long.TryParse(str, out l)) {
                return str;
            }

            // A digit value other than 3 or 4 returns str as given. Example for 4: 123456789
            // becomes 1,2345,6789, using the default separator of a fresh NumberFormatInfo.
            if (digit == 3) {
                str = l.ToString("#,0");
            }
            else if (digit == 4) {
                // 4桁ごとに区切る
                NumberFormatInfo format = new NumberFormatInfo();
                format.NumberGroupSizes = new int[] { 4 };
                str = l.ToString("N0", format);
            }

            return str;
        }
    }
}
