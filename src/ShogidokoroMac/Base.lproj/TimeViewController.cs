/*
 * Edits a TimePref: main time in hours and minutes, plus byoyomi, increment or no added time, with
 * each number held by a child UpDownViewController placed in a container view. Init supplies the
 * preference, ViewWillAppear builds the four steppers once and selects the radio button for the
 * stored mode, IsValid rejects a zero main time with no added time, and Adopt writes the values
 * back. SetEnabled may be called before the view appears; it then only records the flag, which
 * ViewWillAppear applies after the controls exist.
 */
using System;
using Foundation;
using AppKit;

namespace ShogidokoroMac.Base.lproj
{
    [Register("TimeViewController")]
    public class TimeViewController : NSViewController
    {
        private TimePref timePref;

        private UpDownViewController hourController;
        private UpDownViewController minuteController;
        private UpDownViewController byoyomiController;
        private UpDownViewController incrementController;

        private NSButton checkedRadioButton;
        private bool firstAppear = true;
        /// <summary>
        /// Enable state requested before the controls existed; applied at the end of the first
        /// ViewWillAppear.
        /// </summary>
        private bool enableSubViews = true;

        public TimeViewController(IntPtr handle) : base(handle)
        {
        }

        public void Init(TimePref pref)
        {
            this.timePref = pref;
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

            hourController = StoryboardUtil.GetUpDownViewController();
            minuteController = StoryboardUtil.GetUpDownViewController();
            byoyomiController = StoryboardUtil.GetUpDownViewController();
            incrementController = StoryboardUtil.GetUpDownViewController();

            // Stored time is in seconds: 5400 gives TotalHours 1.5, cast to 1 hour, and Minutes
            // 30.
            TimeSpan timeSpan = new TimeSpan(0, 0, timePref.AvailableTime);
            hourController.Init(hourContainer, (long)timeSpan.TotalHours, 0L, 99L);
            minuteController.Init(minuteContainer, (long)timeSpan.Minutes, 0L, 59L);
            // Both added-time steppers start from their stored values even when their mode is not
            // active, so switching modes shows the last saved amount.
            byoyomiController.Init(byoyomiContainer, timePref.ByoyomiTime, 1L, 999L);
            incrementController.Init(incrementContainer, timePref.IncrementTime, 1L, 999L);

            // Any mode other than Byoyomi or Increment falls to the no-added-time button; the
            // radio handler then enables only the matching stepper.
            if (timePref.AddTimeType == AddTimeType.Byoyomi)
            {
                byoyomiRadioButton.State = NSCellStateValue.On;
                radioButtons_CheckedChanged(byoyomiRadioButton);
            }
            else if (timePref.AddTimeType == AddTimeType.Increment)
            {
                incrementRadioButton.State = NSCellStateValue.On;
                radioButtons_CheckedChanged(incrementRadioButton);
            }
            else
            {
                noAddTimeRadioButton.State = NSCellStateValue.On;
                radioButtons_CheckedChanged(noAddTimeRadioButton);
            }

            if (!enableSubViews)
            {
                SetEnabled(false);
            }
        }

        public void SetEnabled(bool enable)
        {
            // A null hourController means the view has not appeared yet, so only the flag is kept
            // for ViewWillAppear.
            if (hourController == null)
            {
                enableSubViews = enable;
                return;
            }

            byoyomiRadioButton.Enabled = enable;
            incrementRadioButton.Enabled = enable;
            noAddTimeRadioButton.Enabled = enable;

            hourController.SetEnable(enable);
            minuteController.SetEnable(enable);
            // The byoyomi and increment steppers also require their radio button to be on, so
            // re-enabling restores the per-mode state instead of enabling both.
            byoyomiController.SetEnable(enable && byoyomiRadioButton.State == NSCellStateValue.On);
            incrementController.SetEnable(enable && incrementRadioButton.State == NSCellStateValue.On);

            // Labels are dimmed along with the controls.
            NSColor color = (enable ? NSColor.Label : NSColor.DisabledControlText);
            boxLabel.TextColor = color;
            timeLabel.TextColor = color;
            hourLabel.TextColor = color;
            minuteLabel.TextColor = color;
            byoyomiLabel.TextColor = color;
            incrementLabel.TextColor = color;
        }

        public bool IsValid()
        {
            // Zero hours and zero minutes are rejected only with no added time; 0h 0m with byoyomi
            // or increment passes.
            if (noAddTimeRadioButton.State == NSCellStateValue.On &&
                (int)hourController.GetValue() == 0 && (int)minuteController.GetValue() == 0)
            {
                AlertUtil.ShowWarning(Properties.Resources.Warning, Properties.Resources.TimeCannotBeSetZero);
                return false;
            }

            return true;
        }

        public void Adopt()
        {
            int hour = (int)hourController.GetValue();
            int minute = (int)minuteController.GetValue();
            // For example, 1 hour 30 minutes is stored as 5400 seconds.
            TimeSpan timeSpan = new TimeSpan(hour, minute, 0);
            timePref.AvailableTime = (int)timeSpan.TotalSeconds;

            // Only the selected mode's amount is written; the other mode's stored amount is kept.
            if (byoyomiRadioButton.State == NSCellStateValue.On)
            {
                timePref.ByoyomiTime = (int)byoyomiController.GetValue();
                timePref.AddTimeType = AddTimeType.Byoyomi;
            }
            else if (incrementRadioButton.State == NSCellStateValue.On)
            {
                timePref.IncrementTime = (int)incrementController.GetValue();
                timePref.AddTimeType = AddTimeType.Increment;
            }
            else
            {
                timePref.AddTimeType = AddTimeType.None;
            }
        }

        [Outlet]
        private NSTextField boxLabel { get; set; }

        [Outlet]
        private NSView byoyomiContainer { get; set; }

        [Outlet]
        private NSTextField byoyomiLabel { get; set; }

        [Outlet]
        private NSButton byoyomiRadioButton { get; set; }

        [Outlet]
        private NSView hourContainer { get; set; }

        [Outlet]
        private NSTextField hourLabel { get; set; }

        [Outlet]
        private NSView incrementContainer { get; set; }

        [Outlet]
        private NSTextField incrementLabel { get; set; }

        [Outlet]
        private NSButton incrementRadioButton { get; set; }

        [Outlet]
        private NSView minuteContainer { get; set; }

        [Outlet]
        private NSTextField minuteLabel { get; set; }

        [Outlet]
        private NSButton noAddTimeRadioButton { get; set; }

        [Outlet]
        private NSTextField timeLabel { get; set; }

        [Action("radioButtons_CheckedChanged:")]
        private void radioButtons_CheckedChanged(NSButton sender)
        {
            // Ignores a repeated selection; checkedRadioButton starts null, so the first call from
            // ViewWillAppear always applies.
            if (sender == checkedRadioButton)
            {
                return;
            }

            if (sender == byoyomiRadioButton)
            {
                byoyomiController.SetEnable(true);
                incrementController.SetEnable(false);
            }
            else if (sender == incrementRadioButton)
            {
                incrementController.SetEnable(true);
                byoyomiController.SetEnable(false);
            }
            else if (sender == noAddTimeRadioButton)
            {
                incrementController.SetEnable(false);
                byoyomiController.SetEnable(false);
            }

            checkedRadioButton = sender;
        }

        private void ReleaseDesignerOutlets()
        {
            if (boxLabel != null)
            {
                boxLabel.Dispose();
                boxLabel = null;
            }

            if (byoyomiContainer != null)
            {
                byoyomiContainer.Dispose();
                byoyomiContainer = null;
            }

            if (byoyomiLabel != null)
            {
                byoyomiLabel.Dispose();
                byoyomiLabel = null;
            }

            if (byoyomiRadioButton != null)
            {
                byoyomiRadioButton.Dispose();
                byoyomiRadioButton = null;
            }

            if (hourContainer != null)
            {
                hourContainer.Dispose();
                hourContainer = null;
            }

            if (hourLabel != null)
            {
                hourLabel.Dispose();
                hourLabel = null;
            }

            if (incrementContainer != null)
            {
                incrementContainer.Dispose();
                incrementContainer = null;
            }

            if (incrementLabel != null)
            {
                incrementLabel.Dispose();
                incrementLabel = null;
            }

            if (incrementRadioButton != null)
            {
                incrementRadioButton.Dispose();
                incrementRadioButton = null;
            }

            if (minuteContainer != null)
            {
                minuteContainer.Dispose();
                minuteContainer = null;
            }

            if (minuteLabel != null)
            {
                minuteLabel.Dispose();
                minuteLabel = null;
            }

            if (timeLabel != null)
            {
                timeLabel.Dispose();
                timeLabel = null;
            }

            if (noAddTimeRadioButton != null)
            {
                noAddTimeRadioButton.Dispose();
                noAddTimeRadioButton = null;
            }
        }
    }
}
