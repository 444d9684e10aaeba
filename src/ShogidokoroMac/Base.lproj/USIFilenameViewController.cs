/*
 * Shows one USI filename option as a label, a text field and a browse button. RepresentedObject
 * holds a "setoption name X value PATH" command, which is rebuilt on each edit in the field and
 * after a file is picked in the open panel. The options dialog collects that command on OK. Init
 * must be called before the view appears.
 */
using System;
using System.Collections.Generic;
using Foundation;
using AppKit;

namespace ShogidokoroMac.Base.lproj {
    [Register("USIFilenameViewController")]
    public class USIFilenameViewController : NSViewController {

        private string orgOptionName;
        private string textFieldStr;
        private Dictionary<string, string> dictionary;
        private bool firstAppear = true;

        public USIFilenameViewController (IntPtr handle) : base (handle) { }

        public void Init(string optionName, string fieldStr, Dictionary<string, string> dict) {
            orgOptionName = optionName;
            textFieldStr = fieldStr;
            dictionary = dict;
        }

        public override void ViewWillAppear() {
            base.ViewWillAppear();
            
            if (firstAppear) {
                firstAppear = false;
            } else {
                return;
            }
            
            // Subscribing inside the first-appearance guard attaches the handler only once.
            textField.Changed += TextField_Changed;
            
            label.StringValue = DictionaryUtil.GetJapaneseString(orgOptionName, dictionary);
            // The field is filled from code, so the explicit MakeOptionString call below builds
            // the initial command.
            textField.StringValue = textFieldStr;

            MakeOptionString();
        }

        private void MakeOptionString() {
            // The field text is inserted verbatim, so a path containing spaces goes through
            // unchanged, and an empty field yields a command ending in "value ".
            RepresentedObject = (NSString) string.Format("setoption name {0} value {1}",
                orgOptionName, textField.StringValue);
        }

        private void TextField_Changed(object sender, EventArgs e) {
            MakeOptionString();
        }

        [Outlet]
        private NSTextField label { get; set; }

        [Outlet]
        private NSTextField textField { get; set; }

        #region -Action Events

        [Action("button_Click:")]
        private void button_Click(NSObject sender) {
            // The panel is disposed when the using block ends. A RunModal result of 1 means the
            // user confirmed; on cancel the field and the command stay as they were.
            using (var openPanel = PanelUtil.GetOpenPanel(true, Properties.Resources.ChooseFile, null, null)) {
                // Run it modal mode
                if (openPanel.RunModal () == 1) {
                    // 設定するとき
                    textField.StringValue = openPanel.Url.Path;
                    // The field was set from code rather than by typing, so the command is rebuilt
                    // here explicitly.
                    MakeOptionString();
                }
            }
        }

        #endregion

        private void ReleaseDesignerOutlets() {
            if (label != null) {
                label.Dispose();
                label = null;
            }
            if (textField != null) {
                textField.Dispose();
                textField = null;
            }
        }
    }
}
