/*
 * Shows one USI button option as a push button captioned with the option's translated name, and
 * widens the button to fit that caption. Clicking the button sends "setoption name X" to the
 * engine task straight away, so this option is never gathered when the options dialog's OK is
 * pressed. Init must be called before the view first appears.
 */
using System;
using System.Collections.Generic;
using Foundation;
using AppKit;
using CoreGraphics;

namespace ShogidokoroMac.Base.lproj {
    [Register("USIButtonViewController")]
    public class USIButtonViewController : NSViewController {

        private NSTask task;
        private string orgOptionName;
        private Dictionary<string, string> dictionary;
        /// <summary>
        /// Makes the caption and width work in ViewWillAppear run only on the first appearance, so
        /// a reshown view is not resized again.
        /// </summary>
        private bool firstAppear = true;

        public USIButtonViewController (IntPtr handle) : base (handle) {}

        /// <param name="t">NSTask</param>
        public void Init(string optionName, NSTask t, Dictionary<string, string> dict) {
            orgOptionName = optionName;
            task = t;
            dictionary = dict;
        }

        public override void ViewWillAppear() {
            base.ViewWillAppear();
            
            if (firstAppear) {
                firstAppear = false;
            } else {
                return;
            }
            
            // ある程度表示がきいるように変える
            double oldWidth = button.AttributedTitle.Size.Width;
            // extWidth is the padding around the caption text, and it is kept when resizing. For
            // example, a frame of 120 with a caption of 80 gives 40; a new caption of 130 gives
            // diff 50 and a width of 170. The width never shrinks below the current frame and is
            // capped at the parent view width minus 28.
            double extWidth = button.Frame.Width - oldWidth;
            var title = DictionaryUtil.GetJapaneseString(orgOptionName, dictionary);
            
            button.Title = title;
            double diffWidth = button.AttributedTitle.Size.Width - oldWidth;

            var width = Math.Min(Math.Max(oldWidth + extWidth + diffWidth, button.Frame.Width),
                                 View.Frame.Width - 28);
            
            button.SetFrameSize(new CGSize(width, button.Frame.Height));
        }

        [Outlet]
        private NSButton button { get; set; }

        #region -Action Events

        [Action("button_Click:")]
        private void  button_Click(NSObject sender) {
            // The option name is sent at click time with no value, and nothing is stored in
            // RepresentedObject.
            TaskUtil.SendToEngine(task, string.Format("setoption name {0}", orgOptionName));
        }

        #endregion

        private void ReleaseDesignerOutlets() {
            if (button != null) {
                button.Dispose();
                button = null;
            }
        }
    }
}
