/*
 * Reports Windows when Environment.NewLine is a carriage return followed by a line feed.
 */
using System;

namespace Shogidokoro {
    /// <summary>
    /// OSに関するユーティリティ
    /// </summary>
    static class OSUtil {
        public static bool IsWindows() {
            return Environment.NewLine.Equals("\r\n");
        }
    }
}
