/*
 * Wraps a text field and a stepper that edit one bounded integer, placed inside a container view
 * given by the host. Init must come before the view appears, since ViewWillAppear applies the
 * stored value and range once. ValueStr is an exported property whose changes are announced with
 * WillChangeValue and DidChangeValue. GetValue parses ValueStr and falls back to the last value
 * set when parsing fails. An optional USISpinViewController is given text-field delegate events
 * and stepper values.
 */
using System;

using Foundation;
using AppKit;

namespace ShogidokoroMac.Base.lproj
{
    [Register("UpDownViewController")]
    public class UpDownViewController : NSViewController
    {
        [Outlet]
        public NSString ValueStr { get; set; }

        private long defaultValue;
        private long minValue;
        private long maxValue;
        private USISpinViewController usiSpinViewController;

        private bool firstAppear = true;

        public UpDownViewController(IntPtr handle) : base(handle)
        {	
        }	

        public void Init(NSView containerView, long value, long min, long max, USISpinViewController controller)
        {
            defaultValue = value;
            minValue = min;
            maxValue = max;

            // The child view is sized to the container's bounds before being added, so it fills
            // the placeholder.
            View.Frame = containerView.Bounds;
            containerView.AddSubview(View);

            usiSpinViewController = controller;
        }

        public void Init(NSView containerView, long value, long min, long max)
        {
            Init(containerView, value, min, max, null);
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            if (firstAppear)
            {
                firstAppear = false;
            }
            else
            {
                return;
            }

            if (usiSpinViewController != null)
            {
                textField.Delegate = new TextFieldDelegate(textField, usiSpinViewController);
            }

            SetValue(defaultValue, minValue, maxValue);
        }

        public void SetEnable(bool enable)
        {
            // When disabling, the text field is reset to ValueStr, so text shown in a disabled
            // control matches the value GetValue reads.
            if (!enable && !String.IsNullOrEmpty(ValueStr))
            {
                textField.StringValue = ValueStr;
            }

            textField.Enabled = enable;
            stepper.Enabled = enable;
        }

        public void SetValue(long value, long min, long max)
        {
            defaultValue = value;
            minValue = min;
            maxValue = max;

            // The formatter and the stepper get the same range, so typing and stepping are limited
            // alike.
            textField.Formatter = new IntegerFormatter(textField, minValue, maxValue);
            stepper.MinValue = minValue;
            stepper.MaxValue = maxValue;

            NSString valueString = new NSString(defaultValue.ToString());
            textField.StringValue = valueString;
            this.WillChangeValue("ValueStr");
            ValueStr = valueString;
            this.DidChangeValue("ValueStr");

            // A disabled text field also keeps the stepper off; this never enables the stepper.
            if (!textField.Enabled)
            {
                stepper.Enabled = false;
            }
        }

        public long GetValue()
        {
            long value;
            // "12" returns 12; null or "abc" returns the last value given to Init or SetValue.
            if (Int64.TryParse(ValueStr, out value))
            {
                return value;
            }
            else
            {
                return defaultValue;
            }
        }

        [Outlet]
        private NSStepper stepper { get; set; }

        [Outlet]
        private NSTextField textField { get; set; }

        [Action("stepper_Click:")]
        private void stepper_Click(NSObject sender)
        {
            long value;
            // Forwards the stepped value only when a USI spin controller exists and the field
            // parses as a number.
            if (usiSpinViewController != null && Int64.TryParse(textField.StringValue, out value))
            {
                usiSpinViewController.MakeOptionString(value);
            }
        }

        private void ReleaseDesignerOutlets()
        {
            if (stepper != null)
            {
                stepper.Dispose();
                stepper = null;
            }

            if (textField != null)
            {
                textField.Dispose();
                textField = null;
            }
        }
    }
}
