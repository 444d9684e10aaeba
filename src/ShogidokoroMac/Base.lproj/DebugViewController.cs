/*
 * Keeps a rolling log of text lines and mirrors it into a read-only, fixed-width text view, with a
 * command box whose text is sent to engine 0 or to the network through MainViewController.
 * AppendLogText always records into allLogList, capped at maxLineCount entries. It edits the view
 * directly only while the window is visible; otherwise it sets logTextChanged so that
 * ViewWillAppear rebuilds the whole text from the list. showAllText chooses between showing the
 * whole list and only its last playingMaxLineCount lines, and ChangeLogTextMode switches between
 * them. Init must be called before the send buttons are used, since they dereference
 * mainViewController.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Foundation;
using AppKit;


namespace ShogidokoroMac.Base.lproj
{
    [Register("DebugViewController")]
    public class DebugViewController : NSViewController
    {
        MainViewController mainViewController;
        /// <summary>
        /// Guards the one-time text view setup in ViewWillAppear.
        /// </summary>
        bool firstAppear = true;
        /// <summary>
        /// Oldest line first; each entry already ends with a newline, so joining entries gives the
        /// view text directly.
        /// </summary>
        List<string> allLogList = new List<string>();
        /// <summary>
        /// Set whenever the list or the display mode changes, so the next ViewWillAppear replaces
        /// the view text with GetCurrentLogText.
        /// </summary>
        bool logTextChanged = false;
        bool showAllText = true;
        /// <summary>
        /// Cap on the list, and on the view's line count in show-all mode.
        /// </summary>
        const int maxLineCount = 10000;
        /// <summary>
        /// Number of trailing lines shown when showAllText is false.
        /// </summary>
        const int playingMaxLineCount = 100;

        public DebugViewController(IntPtr handle) : base(handle)
        {
        }

        public void Init(MainViewController viewController)
        {
            mainViewController = viewController;
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();
            if (firstAppear)
            {
                // The text view's Superview.Superview is cast to NSScrollView, so this assumes the
                // usual text view, clip view, scroll view nesting.
                firstAppear = false;
                ((NSScrollView)debugLogTextView.Superview.Superview).HasHorizontalScroller = true;
                // With width tracking off and a very large container, long lines run on and scroll
                // horizontally instead of wrapping.
                debugLogTextView.TextContainer.WidthTracksTextView = false;
                debugLogTextView.TextContainer.Size = new CoreGraphics.CGSize(10000000, 10000000);
                debugLogTextView.Font = AppKit.NSFont.FromFontName("Courier", 12);

                // 英単語の打ち間違い検知等を解除
                debugLogTextView.AutomaticDashSubstitutionEnabled = false;
                debugLogTextView.AutomaticQuoteSubstitutionEnabled = false;
                debugLogTextView.AutomaticSpellingCorrectionEnabled = false;
                debugLogTextView.AutomaticTextCompletionEnabled = false;
                debugLogTextView.AutomaticTextReplacementEnabled = false;
            }
            if (logTextChanged)
            {
                logTextChanged = false;
                // Appends made while the window was hidden only touched the list, so the view is
                // rebuilt from it here.
                debugLogTextView.Replace(new NSRange(0, debugLogTextView.String.Length), GetCurrentLogText());
                debugLogTextView.ScrollRangeToVisible(new NSRange(debugLogTextView.String.Length, 0));
            }
        }

        public void AppendLogText(string command)
        {
            var str = command + Environment.NewLine;
            allLogList.Add(str);
            if (allLogList.Count > maxLineCount)
            {
                allLogList.RemoveAt(0);
            }
            logTextChanged = true;

            // While hidden, only the list and the flag are updated; ViewWillAppear catches the
            // view up.
            if (!View.Window.IsVisible) {
                return;
            }

            // The view is editable only while it is edited here and is set read-only again at the
            // end.
            debugLogTextView.Editable = true;

            // The view is trimmed to the mode's limit before the new line goes in. With
            // showAllText off and 101 entries, 101 > 100, so one view line is removed and 100
            // remain after the append. In show-all mode the list was already cut back to 10000, so
            // a count of 10000 means the view is full.
            if ((!showAllText && allLogList.Count > playingMaxLineCount) || (showAllText && allLogList.Count >= maxLineCount))
            {
                // 先頭行を削除
                var firstLineLength = debugLogTextView.String.IndexOf("\n");
                // Removes the first line with its "\n". If the text has no newline, IndexOf gives
                // -1 and the range has length 0, so nothing is removed.
                debugLogTextView.Replace(new NSRange(0, firstLineLength + 1), "");
            }

            debugLogTextView.InsertText((NSString)str, new NSRange(debugLogTextView.String.Length, 0));
            // Keeps the insertion point at the end of the text after the insert.
            if (debugLogTextView.SelectedRange.Location != debugLogTextView.String.Length)
            {
                debugLogTextView.SelectedRange = new NSRange(debugLogTextView.String.Length, 0);
            }

            debugLogTextView.Editable = false;
        }

        public void ClearLogText()
        {
            // Clears both the view and the list; the flag makes the next appearance rebuild from
            // the now-empty list.
            debugLogTextView.Replace(new NSRange(0, debugLogTextView.String.Length), "");
            allLogList.Clear();
            logTextChanged = true;
        }

        string GetCurrentLogText()
        {
            // The capacity assumes about 100 characters per line: 1,000,000 in show-all mode and
            // 10,000 otherwise. It is only an initial size.
            var sb = new StringBuilder(playingMaxLineCount * (showAllText ? maxLineCount : playingMaxLineCount));
            // In show-all mode the loop starts at 0; otherwise it starts at the last 100 entries.
            // With 250 entries it starts at 150; with 40 entries, Max(-60, 0) gives 0.
            for (var i = (showAllText ? 0 : Math.Max(allLogList.Count - playingMaxLineCount, 0)); i < allLogList.Count; ++i) {
                sb.Append(allLogList[i]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// ログの出力方法を変更
        /// </summary>
        /// <param name="showAll">すべて表示するか</param>
        public void ChangeLogTextMode(bool showAll)
        {
            showAllText = showAll;
            logTextChanged = true;
            // When the window is hidden, only the flag is set and ViewWillAppear does the rebuild.
            if (View.Window.IsVisible) {
                debugLogTextView.Replace(new NSRange(0, debugLogTextView.String.Length), GetCurrentLogText());
                debugLogTextView.ScrollRangeToVisible(new NSRange(debugLogTextView.String.Length, 0));
            }
        }

        #region アウトレット
        [Outlet]
        NSTextField commandTextField { get; set; }

        [Outlet]
        NSTextView debugLogTextView { get; set; }

        /// <summary>
        /// Disposes each outlet that is set and clears its reference.
        /// </summary>
        void ReleaseDesignerOutlets()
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
        #endregion

        #region イベント処理
        [Action("clearButton_Click:")]
        void clearButton_Click(NSObject sender)
        {
            ClearLogText();
        }

        [Action("sendButton1_Click:")]
        void sendButton1_Click(NSObject sender)
        {
            var command = commandTextField.StringValue;
            // An empty command is ignored, and nothing is sent unless engine 0 is valid.
            if (command.Length > 0 && mainViewController.IsEngineValid(0))
            {
                mainViewController.SendToEngine(0, command);
            }
        }

        [Action("sendButton2_Click:")]
        void sendButton2_Click(NSObject sender)
        {
            var command = commandTextField.StringValue;
            // Same rule as sendButton1, checked against the network connection instead.
            if (command.Length > 0 && mainViewController.IsNetworkValid())
            {
                mainViewController.SendToNetwork(command);
            }
        }
        #endregion
    }
}
