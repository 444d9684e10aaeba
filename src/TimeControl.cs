/*
 * Edits a time control through a group box of numeric spinners: main time in hours and minutes,
 * plus either a per-move countdown (byoyomi) or a per-move increment, chosen by two radio buttons.
 * The constructor loads the given preference into the spinners, clamping each value to its
 * spinner's maximum. The shared radio handler then enables only the spinner of the checked mode.
 * Callers read the entered values with GetTime, check them with IsValid, and write them back into
 * the same preference object with Adopt.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Shogidokoro
{
    /// <summary>
    /// 持ち時間、秒読み、1手ごとの加算時間を設定するコントロール
    /// </summary>
    public partial class TimeControl : UserControl
    {
        /// <summary>
        /// This is the object passed to the constructor, not a copy, so Adopt changes the caller's
        /// preference directly.
        /// </summary>
        private TimePref timePref;

        private GroupBox groupBox;
        private NumericUpDown hourUpDown;
        private NumericUpDown minuteUpDown;
        private RadioButton byoyomiRadioButton;
        private NumericUpDown byoyomiUpDown;
        private RadioButton incrementRadioButton;
        private NumericUpDown incrementUpDown;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="pref">時間の設定</param>
        public TimeControl(TimePref pref)
        {
            InitializeComponent();

            timePref = pref;

            // AvailableTime is in seconds; for example 5400 gives TotalHours 1.5, which the cast
            // truncates to 1 hour, and Minutes 30.
            TimeSpan time = new TimeSpan(0, 0, timePref.AvailableTime);
            // The value is clamped to 99 because the hour spinner's Maximum is 99, and assigning a
            // NumericUpDown Value above Maximum throws.
            hourUpDown.Value = Math.Min((int)time.TotalHours, 99);
            minuteUpDown.Value = time.Minutes;
            // The same clamp applies to the 999-second maxima of the byoyomi and increment
            // spinners.
            byoyomiUpDown.Value = Math.Min(timePref.ByoyomiTime, 999);
            incrementUpDown.Value = Math.Min(timePref.IncrementTime, 999);
            if (timePref.IsByoyomi)
            {
                byoyomiRadioButton.Checked = true;
            }
            else
            {
                incrementRadioButton.Checked = true;
            }
            // Calling the handler directly makes the enabled spinner match the checked radio
            // button whether or not CheckedChanged fired.
            radioButton_CheckedChanged(null, null);
        }

        private void InitializeComponent()
        {
            groupBox = new GroupBox();
            hourUpDown = new NumericUpDown();
            minuteUpDown = new NumericUpDown();
            byoyomiRadioButton = new RadioButton();
            byoyomiUpDown = new NumericUpDown();
            incrementRadioButton = new RadioButton();
            incrementUpDown = new NumericUpDown();

            groupBox.Text = "持ち時間";
            groupBox.Location = new Point(0, 0);
            groupBox.Size = new Size(300, 104);

            AddLabel("持ち時間", 12, 24);
            SetUpDown(hourUpDown, 116, 21, 99);
            AddLabel("時間", 172, 24);
            SetUpDown(minuteUpDown, 206, 21, 59);
            AddLabel("分", 262, 24);

            byoyomiRadioButton.Text = "秒読み";
            byoyomiRadioButton.Location = new Point(12, 48);
            byoyomiRadioButton.Size = new Size(102, 22);
            byoyomiRadioButton.CheckedChanged += radioButton_CheckedChanged;
            groupBox.Controls.Add(byoyomiRadioButton);
            SetUpDown(byoyomiUpDown, 116, 48, 999);
            AddLabel("秒", 172, 51);

            incrementRadioButton.Text = "1手ごとの加算";
            incrementRadioButton.Location = new Point(12, 74);
            incrementRadioButton.Size = new Size(102, 22);
            incrementRadioButton.CheckedChanged += radioButton_CheckedChanged;
            groupBox.Controls.Add(incrementRadioButton);
            SetUpDown(incrementUpDown, 116, 74, 999);
            AddLabel("秒", 172, 77);

            Controls.Add(groupBox);
            Size = new Size(300, 104);
        }

        private void AddLabel(string text, int x, int y)
        {
            Label label = new Label();
            label.Text = text;
            label.AutoSize = true;
            label.Location = new Point(x, y);
            groupBox.Controls.Add(label);
        }

        /// <summary>
        /// Minimum is left at the NumericUpDown default of 0, so every spinner accepts 0 up to the
        /// given maximum.
        /// </summary>
        private void SetUpDown(NumericUpDown upDown, int x, int y, int maximum)
        {
            upDown.Location = new Point(x, y);
            upDown.Size = new Size(52, 19);
            upDown.Maximum = maximum;
            groupBox.Controls.Add(upDown);
        }

        /// <summary>
        /// Both radio buttons share this handler, and the constructor also calls it with null
        /// arguments, so it must not use sender or e.
        /// </summary>
        private void radioButton_CheckedChanged(object sender, EventArgs e)
        {
            byoyomiUpDown.Enabled = byoyomiRadioButton.Checked;
            incrementUpDown.Enabled = incrementRadioButton.Checked;
        }

        /// <summary>
        /// コントロールを有効／無効にする
        /// </summary>
        /// <param name="enable">有効にするかどうか</param>
        public void SetEnabled(bool enable)
        {
            // Disabling the group box also disables every spinner and radio button inside it.
            groupBox.Enabled = enable;
        }

        /// <summary>
        /// 入力された時間を返す(秒読みでなければ秒読みは0、加算でなければ加算は0)
        /// </summary>
        /// <param name="availableTime">持ち時間</param>
        /// <param name="byoyomiTime">秒読み</param>
        /// <param name="incrementTime">1手ごとの加算</param>
        public void GetTime(out int availableTime, out int byoyomiTime, out int incrementTime)
        {
            // Hours and minutes are converted to seconds; for example 1 h 30 min gives 5400.
            availableTime = (int)new TimeSpan((int)hourUpDown.Value, (int)minuteUpDown.Value, 0).TotalSeconds;
            // The unselected mode is reported as 0 even though its spinner still holds a number.
            byoyomiTime = byoyomiRadioButton.Checked ? (int)byoyomiUpDown.Value : 0;
            incrementTime = incrementRadioButton.Checked ? (int)incrementUpDown.Value : 0;
        }

        /// <summary>
        /// 持ち時間も秒読み(加算)も0になっていないか調べる
        /// </summary>
        /// <returns>正しいかどうか</returns>
        public bool IsValid()
        {
            // A zero per-move value is accepted whenever main time is nonzero. Only when main time
            // is also zero is a warning shown and false returned.
            if (hourUpDown.Value == 0 && minuteUpDown.Value == 0)
            {
                if (byoyomiRadioButton.Checked && byoyomiUpDown.Value == 0)
                {
                    MessageBox.Show(Properties.Resources.TimeAndByoyomiZeroNotAllowed, Properties.Resources.Warning,
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                if (incrementRadioButton.Checked && incrementUpDown.Value == 0)
                {
                    MessageBox.Show(Properties.Resources.TimeAndIncrementZeroNotAllowed, Properties.Resources.Warning,
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 入力された値を設定に取り込む
        /// </summary>
        public void Adopt()
        {
            TimeSpan time = new TimeSpan((int)hourUpDown.Value, (int)minuteUpDown.Value, 0);
            timePref.AvailableTime = (int)time.TotalSeconds;
            // Unlike GetTime, both spinner values are stored regardless of mode, so the
            // constructor reloads the unselected value next time; IsByoyomi records which mode was
            // chosen.
            timePref.ByoyomiTime = (int)byoyomiUpDown.Value;
            timePref.IncrementTime = (int)incrementUpDown.Value;
            timePref.IsByoyomi = byoyomiRadioButton.Checked;
        }
    }
}
