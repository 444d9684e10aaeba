/*
 * Collects output read from a child process until a chunk ends with a newline, then returns
 * everything gathered.
 */
using System;
using Foundation;

namespace ShogidokoroMac
{
	public class TaskBuffer {
		private NSTask task;
		private string bufferStr;

		public TaskBuffer(NSTask t) {
			task = t;
			bufferStr = "";
		}

		/* 文字列が改行で終了している場合、文字列を返す */
		public bool GetString(NSNotification notification, out string receivedStr) {
			/* バッファに追加する */
			bufferStr += TaskUtil.GetString(task, notification);

			/* 改行で終了しているかどうか */
			if (bufferStr.EndsWith("\n")) {
				// May hold several lines at once. For example, "abc" followed by "def\n" is
				// returned as "abcdef\n", and the buffer starts empty again.
				receivedStr = bufferStr;
				bufferStr = "";
				return true;
			} else {
				receivedStr = null;
				return false;
			}
		}

		/// <summary>
		/// Drops any partial line, so later reads do not attach it to the front of unrelated
		/// output.
		/// </summary>
		public void ClearBuffer() {
			bufferStr = "";
		}
	}
}
