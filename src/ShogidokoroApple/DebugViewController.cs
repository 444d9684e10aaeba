/*
 * Keeps a rolling log of up to 10000 lines in allLogList and mirrors it into a text view that
 * shows either every stored line or only the last 100. AppendLogText always records the line and
 * sets logTextChanged, but edits the text view in place only while the window is visible;
 * otherwise ViewWillAppear later rebuilds the whole text from GetCurrentLogText. ChangeLogTextMode
 * switches between the two views the same way. The two send buttons pass the command field text to
 * engine 0 or to the network through MainViewController, so Init must run before they are used.
 */
using Foundation;
using AppKit;
using CoreGraphics;
using System;
using System.Collections.Generic;
using System.Text;

namespace ShogidokoroApple
{
	[Register("DebugViewController")]
	public class DebugViewController : NSViewController
	{
		private MainViewController mainViewController;

		[Outlet]
		private NSTextField commandTextField { get; set; }

		[Outlet]
		private NSTextView debugLogTextView { get; set; }

		// ログを変更したか
		private bool logTextChanged;

		/// <summary>
		/// maxLineCount caps allLogList; playingMaxLineCount is how many trailing lines are shown
		/// when showAllText is false.
		/// </summary>
		private const int maxLineCount = 10000;
		private const int playingMaxLineCount = 100;

		// 最初に表示したか
		private bool firstAppear = true;

		// 全ログのデータ
		private List<string> allLogList = new List<string>();

		// 全てのログを表示するか
		private bool showAllText = true;

		public DebugViewController(IntPtr handle) : base(handle)
		{
		}

		// 初期設定
		public void Init(MainViewController viewController)
		{
			mainViewController = viewController;
		}

		public override void ViewWillAppear()
		{
			base.ViewWillAppear();

			if (firstAppear)
			{
				firstAppear = false;
				(debugLogTextView.Superview.Superview as NSScrollView).HasHorizontalScroller = true;
				// Without width tracking and with a very large container, long lines do not wrap,
				// so the horizontal scroller set just above can be used.
				debugLogTextView.TextContainer.WidthTracksTextView = false;
				debugLogTextView.TextContainer.Size = new CGSize(10000000, 10000000);
				debugLogTextView.Font = NSFont.FromFontName("Courier", 12);

				// 自動で入力する設定は無効
				debugLogTextView.AutomaticDashSubstitutionEnabled = false;
				debugLogTextView.AutomaticQuoteSubstitutionEnabled = false;
				debugLogTextView.AutomaticSpellingCorrectionEnabled = false;
				debugLogTextView.AutomaticTextCompletionEnabled = false;
				debugLogTextView.AutomaticTextReplacementEnabled = false;
			}

			if (logTextChanged)
			{
				logTextChanged = false;

				// The whole text is replaced in one step and then scrolled to its end, so the
				// newest line is visible.
				debugLogTextView.Replace(new NSRange(0, debugLogTextView.TextStorage.MutableString.Length), GetCurrentLogText());
				debugLogTextView.ScrollRangeToVisible(new NSRange(debugLogTextView.TextStorage.MutableString.Length, 0));
			}
		}

		// ログを追加する
		public void AppendLogText(string command)
		{
			// 受信した文字列を追加する
			string appendText = command + System.Environment.NewLine;
			allLogList.Add(appendText);
			if (allLogList.Count > maxLineCount)
			{
				allLogList.RemoveAt(0);
			}
			logTextChanged = true;

			// ウインドウが表示されていなければReturn
			if (!View!.Window!.IsVisible)
			{
				return;
			}

			// 編集可能にする
			debugLogTextView.Editable = true;

			// 行数が指定行を超えていたら消していく
			if ((!showAllText && (allLogList.Count > playingMaxLineCount)) || (showAllText && (allLogList.Count >= maxLineCount)))
			{
				// Removes everything up to and including the first "\n", that is, the oldest
				// displayed line.
				int pos = debugLogTextView.TextStorage.MutableString.ToString().IndexOf("\n");
				debugLogTextView.Replace(new NSRange(0, pos + 1), "");
			}

			// ログの末尾に追加
			debugLogTextView.InsertText(new NSString(appendText), new NSRange(debugLogTextView.TextStorage.MutableString.Length, 0));

			// 選択範囲を途中にしたまま動かなくなることがあるので、どうもここで動かしておくとOK
			if (debugLogTextView.SelectedRange.Location != debugLogTextView.TextStorage.MutableString.Length)
			{
				debugLogTextView.SelectedRange = new NSRange(debugLogTextView.TextStorage.MutableString.Length, 0);
			}

			// 編集不可に戻す
			debugLogTextView.Editable = false;
		}

		// ログを消去する
		public void ClearLogText()
		{
			// ログを消す
			debugLogTextView.Replace(new NSRange(0, debugLogTextView.TextStorage.MutableString.Length), "");

			// The view is cleared at once, even when hidden, and the flag makes the next
			// ViewWillAppear rebuild from the now empty list.
			allLogList.Clear();
			logTextChanged = true;
		}

		// 現在表示中のログ文字列を作成する
		private string GetCurrentLogText()
		{
			// The capacity assumes about 100 characters per line: 100 * 10000 in all-lines mode
			// and 100 * 100 otherwise.
			StringBuilder sb = new StringBuilder(playingMaxLineCount * (showAllText ? maxLineCount : playingMaxLineCount));
			// The start index is 0 in all-lines mode. Otherwise, with 250 stored lines it starts
			// at 150, and with 40 lines Math.Max keeps it at 0.
			for (int i = showAllText ? 0 : Math.Max(allLogList.Count - playingMaxLineCount, 0); i < allLogList.Count; i++)
			{
				sb.Append(allLogList[i]);
			}
			return sb.ToString();
		}

		// 表示するログを切り替える
		public void ChangeLogTextMode(bool showAll)
		{
			showAllText = showAll;
			logTextChanged = true;
			// While hidden, only the mode and flag change; the text is rebuilt on the next
			// ViewWillAppear.
			if (!View!.Window!.IsVisible)
			{
				return;
			}

			// ログを消す
			debugLogTextView.Replace(new NSRange(0, debugLogTextView.TextStorage.MutableString.Length), GetCurrentLogText());
			debugLogTextView.ScrollRangeToVisible(new NSRange(debugLogTextView.TextStorage.MutableString.Length, 0));
		}

		[Action("clearButton_Click:")]
		private void clearButton_Click(NSObject sender)
		{
			// ログを消す
			ClearLogText();
		}

		[Action("sendButton1_Click:")]
		private void sendButton1_Click(NSObject sender)
		{
			string command = commandTextField.StringValue;
			// The command is sent only when it is non-empty and MainViewController reports engine
			// 0 as valid.
			if ((command.Length > 0) && mainViewController!.IsEngineValid(0))
			{
				mainViewController!.SendToEngine(0, command);
			}
		}

		[Action("sendButton2_Click:")]
		private void sendButton2_Click(NSObject sender)
		{
			string command = commandTextField.StringValue;
			if ((command.Length > 0) && mainViewController!.IsNetworkValid())
			{
				mainViewController!.SendToNetwork(command);
			}
		}

		private void ReleaseDesignerOutlets()
		{
			if (commandTextField != null)
			{
				commandTextField.Dispose();
				commandTextField = null;
			}

			if (debugLogTextView != null)
			{
				debugLogTextView.Dispose();
				debugLogTextView = null;
			}
		}
	}
}
