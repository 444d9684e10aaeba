/*
 * Shows one USI combo option as a label and a popup filled with the translated choices. The
 * default choice is preselected, and RepresentedObject holds a "setoption name X value Y" command
 * that is rebuilt whenever the selection changes. Y is always the engine's original token, not the
 * translated title the user sees. Popup positions map one to one onto orgComboStrList, and the
 * command building depends on that.
 */
using System;
using System.Collections.Generic;
using Foundation;
using AppKit;

namespace ShogidokoroMac.Base.lproj {
    [Register("USIComboViewController")]
    public class USIComboViewController : NSViewController {

        private string orgOptionName;
        /// <summary>
        /// Untranslated choice tokens in engine order; popup index i refers to element i.
        /// </summary>
        private List<string> orgComboStrList;
        private string defaultStr;
        private Dictionary<string, string> dictionary;
        private bool firstAppear = true;

        public USIComboViewController (IntPtr handle) : base (handle) {}

        public void Init(string optionName, List<string> comboStrList, string defStr, Dictionary<string, string> dict) {
            orgOptionName = optionName;
            orgComboStrList = comboStrList;
            defaultStr = defStr;
            dictionary = dict;
        }

        public override void ViewWillAppear() {
            base.ViewWillAppear();
            
            if (firstAppear) {
                firstAppear = false;
            } else {
                return;
            }
            
            label.StringValue = DictionaryUtil.GetJapaneseString(orgOptionName, dictionary);
            // The action is wired in code so that a selection change reaches
            // popupButton_SelectedIndexChanged.
            popupButton.Action = new ObjCRuntime.Selector("popupButton_SelectedIndexChanged:");
            popupButton.Target = this;
            
            // If defaultStr is not in the list, the index stays 0 and the first choice is shown.
            // If the default appears twice, the later match wins.
            int defIndex = 0;
            for (int i = 0; i < orgComboStrList.Count; i++) {
                string comboStr = orgComboStrList[i];
                string str = DictionaryUtil.GetJapaneseString(comboStr, dictionary);
                // Items are added in list order, which keeps popup indices aligned with
                // orgComboStrList.
                popupButton.AddItem(str);
                if (comboStr.Equals(defaultStr)) {
                    defIndex = i;
                }
            }

            popupButton.SelectItem(defIndex);
            
            MakeOptionString();
        }

        private void MakeOptionString() {
            // The selected index is looked up in the original list so the engine receives its own
            // token rather than the translated title.
            var comboStr = orgComboStrList[(int) popupButton.IndexOfSelectedItem];
            RepresentedObject = (NSString) string.Format("setoption name {0} value {1}", orgOptionName, comboStr);
        }

        #region -Action Events

        [Export("popupButton_SelectedIndexChanged:")]
        private void popupButton_SelectedIndexChanged(NSNotification notification) {
            MakeOptionString();
        }
        
        #endregion

        [Outlet]
        private NSTextField label { get; set; }

        [Outlet]
        private NSPopUpButton popupButton { get; set; }

        private void ReleaseDesignerOutlets() {
            if (label != null) {
                label.Dispose();
                label = null;
            }
            if (popupButton != null) {
                popupButton.Dispose();
                popupButton = null;
            }
        }
    }
}
