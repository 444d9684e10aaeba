/*
 * Shows one USI spin option as a label and an embedded up/down control. RepresentedObject holds a
 * "setoption name X value N" command, which the options dialog collects on OK. MakeOptionString is
 * public and takes the value as an argument, and this controller passes itself to the up/down
 * control it creates. Init must be called before the view appears.
 */
using System;
using System.Collections.Generic;
using Foundation;
using AppKit;

namespace ShogidokoroMac.Base.lproj {
    [Register("USISpinViewController")]
    public class USISpinViewController : NSViewController {

        private string orgOptionName;
        private long minValue;
        private long maxValue;
        /// <summary>
        /// The default, minimum and maximum are longs to match the parsed spin values on USIOption.
        /// </summary>
        private long defaultValue;
        private Dictionary<string, string> dictionary;
        private UpDownViewController upDownViewController;
        private bool firstAppear = true;

        public USISpinViewController (IntPtr handle) : base (handle) {

        }

        public void Init(string optionName, long defaultVal, long min, long max, Dictionary<string, string> dict) {
            orgOptionName = optionName;
            defaultValue = defaultVal;
            minValue = min;
            maxValue = max;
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

            upDownViewController = StoryboardUtil.GetUpDownViewController();
            // The up/down control is built inside upDownContainer, starting at the default and
            // limited to the option's minimum and maximum.
            upDownViewController.Init(upDownContainer, defaultValue, minValue, maxValue, this);

            // The initial command is built from the default so a value exists even if the control
            // is never touched.
            MakeOptionString(defaultValue);
        }

        public void MakeOptionString(long value) {
            // The value is written in plain decimal form. For example, option Threads with value 4
            // gives "setoption name Threads value 4".
            RepresentedObject = (NSString) string.Format("setoption name {0} value {1}", orgOptionName, value);
        }

        [Outlet]
        private NSTextField label { get; set; }

        [Outlet]
        private NSView upDownContainer { get; set; }

        private void ReleaseDesignerOutlets() {
            if (label != null) {
                label.Dispose();
                label = null;
            }
            if (upDownContainer != null) {
                upDownContainer.Dispose();
                upDownContainer = null;
            }
        }
    }
}
