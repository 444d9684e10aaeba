/*
 * Shows one USI check option as a checkbox titled with the translated option name. The controller
 * keeps a "setoption name X value true|false" command in RepresentedObject, which it rebuilds on
 * every toggle. The options dialog reads that command when OK is pressed, so the stored command
 * must always match the box state. Init must be called before the view appears.
 */
using System;
using System.Collections.Generic;
using Foundation;
using AppKit;

namespace ShogidokoroMac.Base.lproj {
    [Register("USICheckViewController")]
    public class USICheckViewController : NSViewController {

        private string orgOptionName;
        /// <summary>
        /// This is only the initial state from the engine; after the first appearance the checkbox
        /// itself is the source of truth.
        /// </summary>
        private bool isOn;
        private Dictionary<string, string> dictionary;
        private bool firstAppear = true;

        public USICheckViewController (IntPtr handle) : base (handle) {}

        public void Init(string optionName, bool on, Dictionary<string, string> dict) {
            orgOptionName = optionName;
            isOn = on;
            dictionary = dict;
        }

        public override void ViewWillAppear() {
            base.ViewWillAppear();
            
            if (firstAppear) {
                firstAppear = false;
            } else {
                return;
            }
            
            checkBox.Title = DictionaryUtil.GetJapaneseString(orgOptionName, dictionary);
            checkBox.State = isOn ? NSCellStateValue.On : NSCellStateValue.Off;

            // The command is built at once so RepresentedObject holds the default even if the user
            // never toggles the box.
            MakeOptionString();
        }

        private void MakeOptionString() {
            // The command is stored as an NSString because the parent casts RepresentedObject back
            // to NSString to collect it.
            RepresentedObject = (NSString)string.Format("setoption name {0} value {1}",
                orgOptionName, (checkBox.State == NSCellStateValue.On) ? "true" : "false");
        }

        [Outlet]
        private NSButton checkBox { get; set; }

        #region -Action Events

        [Action("checkBox_CheckedChanged:")]
        private void checkBox_CheckedChanged(NSObject sender) {
            MakeOptionString();
        }
        
        #endregion

        private void ReleaseDesignerOutlets() {
            if (checkBox != null) {
                checkBox.Dispose();
                checkBox = null;
            }
        }
    }
}
