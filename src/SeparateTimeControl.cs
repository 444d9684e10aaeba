/*
 * A settings panel that edits one SeparateTimePref in place, letting sente and gote have separate
 * available time, byoyomi seconds and increment seconds. The constructor copies the pref's values
 * into the spinners, check boxes and radio buttons. Setting them fires the CheckedChanged
 * handlers, which enable only the inputs for the chosen add-time mode and hide the gote inputs
 * whenever a "same for both" box is checked. Each reader (GetAvailableAndIncrementTime, IsValid,
 * Adopt) then uses the sente value in place of a hidden gote value. Adopt itself does no zero-time
 * check; IsValid makes that check and shows the warning, and only Adopt writes back to the pref.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Shogidokoro
{
	/// <summary>
	/// 先手と後手で持ち時間を別々にできるようにするコントロールクラス
	/// </summary>
	public class SeparateTimeControl : UserControl
	{
		/// <summary>
		/// 時間設定情報
		/// </summary>
		private SeparateTimePref separateTimePref;

		/// <summary>
		/// 持ち時間ラベル（先手）
		/// </summary>
		private Label senteTimeLabel;

		/// <summary>
		/// グループボックス
		/// </summary>
		private GroupBox groupBox;
		
		/// <summary>
		/// ラベル
		/// </summary>
		private Label label1;

		/// <summary>
		/// 両者が同じ持ち時間か否かを選択するチェックボックス
		/// </summary>
		private CheckBox bothTimeCheckBox;

		/// <summary>
		/// 持ち時間ラベル（後手）
		/// </summary>
		private Label goteTimeLabel;

		/// <summary>
		/// 先手持ち時間（時間）ラベル
		/// </summary>
		private Label label2;

		/// <summary>
		/// 先手持ち時間（分）ラベル
		/// </summary>
		private Label label3;

		/// <summary>
		/// 後手持ち時間（分）ラベル
		/// </summary>
		private Label goteMinuteLabel;

		/// <summary>
		/// 後手持ち時間（時間）ラベル
		/// </summary>
		private Label goteHourLabel;

		/// <summary>
		/// 秒読み秒数（先手）ラベル
		/// </summary>
		private Label senteByoyomiLabel;

		/// <summary>
		/// 両者が秒読み秒数を同じか否かを選択するチェックボックス
		/// </summary>
		private CheckBox bothByoyomiCheckBox;

		/// <summary>
		/// 秒読みラジオボタン
		/// </summary>
		private RadioButton byoyomiRadioButton;

		/// <summary>
		/// 先手持ち時間（分）を入力するテキストボックス
		/// </summary>
		private NumericUpDown senteMinuteUpDown;

		/// <summary>
		/// 先手持ち時間（時間）を入力するテキストボックス
		/// </summary>
		private NumericUpDown senteHourUpDown;

		/// <summary>
		/// 先手秒読み秒数を入力するテキストボックス
		/// </summary>
		private NumericUpDown senteByoyomiUpDown;

		/// <summary>
		/// 後手秒読み秒数（秒）ラベル
		/// </summary>
		private Label goteByoyomiSecondLabel;

		/// <summary>
		/// 後手持ち時間（分）を入力するテキストボックス
		/// </summary>
		private NumericUpDown goteMinuteUpDown;

		/// <summary>
		/// 後手持ち時間（時間）を入力するテキストボックス
		/// </summary>
		private NumericUpDown goteHourUpDown;

		/// <summary>
		/// 後手秒読み秒数を入力するテキストボックス
		/// </summary>
		private NumericUpDown goteByoyomiUpDown;

		/// <summary>
		/// 後手秒読み秒数ラベル
		/// </summary>
		private Label goteByoyomiLabel;

		/// <summary>
		/// 先手秒読み秒数（秒）ラベル
		/// </summary>
		private Label senteByoyomiSecondLabel;

		/// <summary>
		/// 両者が増加時間を同じか否かを選択するチェックボックス
		/// </summary>
		private System.Windows.Forms.CheckBox bothIncrementCheckBox;

		/// <summary>
		/// フィッシャールールラジオボタン
		/// </summary>
		private System.Windows.Forms.RadioButton incrementRadioButton;

		/// <summary>
		/// 増加時間（先手）ラベル
		/// </summary>
		private System.Windows.Forms.Label senteIncrementLabel;

		/// <summary>
		/// 後手増加時間（秒）ラベル
		/// </summary>
		private System.Windows.Forms.Label goteIncrementSecondLabel;

		/// <summary>
		/// 後手増加時間を入力するテキストボックス
		/// </summary>
		private NumericUpDown goteIncrementUpDown;

		/// <summary>
		/// 後手増加時間ラベル
		/// </summary>
		private Label goteIncrementLabel;

		/// <summary>
		/// 先手増加時間（秒）ラベル
		/// </summary>
		private Label senteIncrementSecondLabel;

		/// <summary>
		/// 先手増加時間を入力するテキストボックス
		/// </summary>
		private NumericUpDown senteIncrementUpDown;
		/// <summary>
		/// Radio button for the mode with no added time; the constructor checks it for any
		/// AddTimeType other than Byoyomi or Increment.
		/// </summary>
		private RadioButton noAddTimeRadioButton;

		/// <summary>
		/// 必須のデザイナー変数です。
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="pref">時間設定情報</param>
		public SeparateTimeControl(SeparateTimePref pref)
		{
			// Must run first: it creates every control used below and attaches the CheckedChanged
			// handlers, so the Checked assignments that follow already drive the enabled and
			// visible states.
			InitializeComponent();

			// The same pref object is kept, so Adopt later changes the caller's instance rather
			// than a copy.
			this.separateTimePref = pref;

			// Stored times are whole seconds split into hours and minutes, e.g. 5400 seconds gives
			// TotalHours 1.5, cast to 1, and Minutes 30; leftover seconds are dropped. The hour
			// spinner's maximum is 99 and NumericUpDown rejects a Value outside its range, so
			// stored times must stay below 100 hours.
			var time = new TimeSpan(0, 0, this.separateTimePref.SenteAvailableTime);
			this.senteHourUpDown.Value = (int)time.TotalHours;
			this.senteMinuteUpDown.Value = time.Minutes;
			time = new TimeSpan(0, 0, this.separateTimePref.GoteAvailableTime);
			this.goteHourUpDown.Value = (int)time.TotalHours;
			this.goteMinuteUpDown.Value = time.Minutes;
			// The handler runs only if this changes the box from its designer state, and it then
			// hides the gote time inputs.
			this.bothTimeCheckBox.Checked = this.separateTimePref.BothTimeSame;

			// These spinners accept 1 to 999, so stored byoyomi and increment seconds must lie in
			// that range; the pref defaults of 1 satisfy it.
			this.senteByoyomiUpDown.Value = this.separateTimePref.SenteByoyomiTime;
			this.goteByoyomiUpDown.Value = this.separateTimePref.GoteByoyomiTime;
			this.bothByoyomiCheckBox.Checked = this.separateTimePref.BothByoyomiSame;

			this.senteIncrementUpDown.Value = this.separateTimePref.SenteIncrementTime;
			this.goteIncrementUpDown.Value = this.separateTimePref.GoteIncrementTime;
			this.bothIncrementCheckBox.Checked = this.separateTimePref.BothIncrementSame;

			// Checking one button raises its CheckedChanged handler, which sets which of the
			// byoyomi and increment inputs are enabled.
			if (separateTimePref.AddTimeType == AddTimeType.Byoyomi)
			{
				this.byoyomiRadioButton.Checked = true;
			}
			else if (separateTimePref.AddTimeType == AddTimeType.Increment)
			{
				this.incrementRadioButton.Checked = true;
			}
			else
			{
				this.noAddTimeRadioButton.Checked = true;
			}
		}

		/// <summary>
		/// 秒読みラジオボタンが選択された時に呼ばれる関数。
		/// </summary>
		/// <remarks>
		/// 秒読み時間についての設定部分のコントロールを有効にし、
		/// 増加時間についての設定部分のコントロールを無効にする。
		/// </remarks>
		private void byoyomiRadioButton_CheckedChanged(object sender, EventArgs e)
		{
			// CheckedChanged also fires on the button that is being unchecked, so this guard lets
			// only the newly selected button's handler change the enabled states.
			if (this.byoyomiRadioButton.Checked == true)
			{
				this.bothByoyomiCheckBox.Enabled = true;
				this.senteByoyomiLabel.Enabled = true;
				this.senteByoyomiUpDown.Enabled = true;
				this.senteByoyomiSecondLabel.Enabled = true;
				this.goteByoyomiLabel.Enabled = true;
				this.goteByoyomiUpDown.Enabled = true;
				this.goteByoyomiSecondLabel.Enabled = true;

				this.bothIncrementCheckBox.Enabled = false;
				this.senteIncrementLabel.Enabled = false;
				this.senteIncrementUpDown.Enabled = false;
				this.senteIncrementSecondLabel.Enabled = false;
				this.goteIncrementLabel.Enabled = false;
				this.goteIncrementUpDown.Enabled = false;
				this.goteIncrementSecondLabel.Enabled = false;
			}
		}

		/// <summary>
		/// 増加時間ラジオボタンが選択された時に呼ばれる関数。
		/// </summary>
		/// <remarks>
		/// 増加時間についての設定部分のコントロールを有効にし、
		/// 秒読みについての設定部分のコントロールを無効にする。
		/// </remarks>
		private void incrementRadioButton_CheckedChanged(object sender, EventArgs e)
		{
			// Mirror of the byoyomi handler: increment inputs on, byoyomi inputs off.
			if (this.incrementRadioButton.Checked == true)
			{
				this.bothByoyomiCheckBox.Enabled = false;
				this.senteByoyomiLabel.Enabled = false;
				this.senteByoyomiUpDown.Enabled = false;
				this.senteByoyomiSecondLabel.Enabled = false;
				this.goteByoyomiLabel.Enabled = false;
				this.goteByoyomiUpDown.Enabled = false;
				this.goteByoyomiSecondLabel.Enabled = false;

				this.bothIncrementCheckBox.Enabled = true;
				this.senteIncrementLabel.Enabled = true;
				this.senteIncrementUpDown.Enabled = true;
				this.senteIncrementSecondLabel.Enabled = true;
				this.goteIncrementLabel.Enabled = true;
				this.goteIncrementUpDown.Enabled = true;
				this.goteIncrementSecondLabel.Enabled = true;
			}
		}

		/// <summary>
		/// 加算時間なしラジオボタンが選択された時に呼ばれる関数。
		/// </summary>
		/// <remarks>
		/// 秒読み、増加時間についての設定部分のコントロールを無効にする。
		/// </remarks>
		private void noAddTimeRadioButton_CheckedChanged(object sender, EventArgs e)
		{
			// Both groups are disabled; the available time inputs stay enabled in all three modes.
			if (this.noAddTimeRadioButton.Checked == true)
			{
				this.bothByoyomiCheckBox.Enabled = false;
				this.senteByoyomiLabel.Enabled = false;
				this.senteByoyomiUpDown.Enabled = false;
				this.senteByoyomiSecondLabel.Enabled = false;
				this.goteByoyomiLabel.Enabled = false;
				this.goteByoyomiUpDown.Enabled = false;
				this.goteByoyomiSecondLabel.Enabled = false;

				this.bothIncrementCheckBox.Enabled = false;
				this.senteIncrementLabel.Enabled = false;
				this.senteIncrementUpDown.Enabled = false;
				this.senteIncrementSecondLabel.Enabled = false;
				this.goteIncrementLabel.Enabled = false;
				this.goteIncrementUpDown.Enabled = false;
				this.goteIncrementSecondLabel.Enabled = false;
			}
		}

		/// <summary>
		/// 両者が持ち時間を同じか否かのチェックボックスの状態が変更された時に呼ばれる関数。
		/// </summary>
		private void bothTimeCheckBox_CheckedChanged(object sender, EventArgs e)
	{
			// When checked, only the sente hour and minute spinners remain, and they serve as the
			// shared value. The sente and gote headings are hidden too, since a per-side label no
			// longer fits.
			this.senteTimeLabel.Visible = !this.bothTimeCheckBox.Checked;
			this.goteTimeLabel.Visible = !this.bothTimeCheckBox.Checked;
			this.goteHourUpDown.Visible = !this.bothTimeCheckBox.Checked;
			this.goteHourLabel.Visible = !this.bothTimeCheckBox.Checked;
			this.goteMinuteUpDown.Visible = !this.bothTimeCheckBox.Checked;
			this.goteMinuteLabel.Visible = !this.bothTimeCheckBox.Checked;
		}

		/// <summary>
		/// 両者が秒読み秒数を同じか否かのチェックボックスの状態が変更された時に呼ばれる関数。
		/// </summary>
		private void bothByoyomiCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			// Visibility here is separate from the Enabled state set by the radio handlers, so a
			// hidden input can also be disabled, and the reverse.
			this.senteByoyomiLabel.Visible = !this.bothByoyomiCheckBox.Checked;
			this.goteByoyomiLabel.Visible = !this.bothByoyomiCheckBox.Checked;
			this.goteByoyomiUpDown.Visible = !this.bothByoyomiCheckBox.Checked;
			this.goteByoyomiSecondLabel.Visible = !this.bothByoyomiCheckBox.Checked;
		}

		/// <summary>
		/// 両者が増加時間を同じか否かのチェックボックスの状態が変更された時に呼ばれる関数。
		/// </summary>
		private void bothIncrementCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			// Same pattern as the byoyomi box: only the sente increment spinner and its unit label
			// remain visible.
			this.senteIncrementLabel.Visible = !this.bothIncrementCheckBox.Checked;
			this.goteIncrementLabel.Visible = !this.bothIncrementCheckBox.Checked;
			this.goteIncrementUpDown.Visible = !this.bothIncrementCheckBox.Checked;
			this.goteIncrementSecondLabel.Visible = !this.bothIncrementCheckBox.Checked;
		}

		/// <summary>
		/// 持ち時間と増加時間/加算時間を返す関数
		/// </summary>
		/// <param name="senteAvailableTime">先手の持ち時間</param>
		/// <param name="goteAvailableTime">後手の持ち時間</param>
		/// <param name="senteIncrementTime">先手の増加時間/加算時間</param>
		/// <param name="goteIncrementTime">後手の増加時間/加算時間</param>
		public void GetAvailableAndIncrementTime(out int senteAvailableTime, out int goteAvailableTime, out int senteIncrementTime, out int goteIncrementTime)
		{
			// Hours and minutes become seconds, e.g. 1 h 30 min gives 5400. When the shared box is
			// checked, the hidden gote spinners are ignored and gote gets the sente value.
			var senteAvailable = new TimeSpan((int)this.senteHourUpDown.Value, (int)this.senteMinuteUpDown.Value, 0);
			senteAvailableTime = (int)senteAvailable.TotalSeconds;
			if (this.bothTimeCheckBox.Checked == true)
			{
				goteAvailableTime = senteAvailableTime;
			}
			else
			{
				var goteAvailable = new TimeSpan((int)this.goteHourUpDown.Value, (int)this.goteMinuteUpDown.Value, 0);
				goteAvailableTime = (int)goteAvailable.TotalSeconds;
			}
			// Increment values are returned only in increment mode; in byoyomi or no-added-time
			// mode both come back as 0, and the caller uses IsByoyomi to tell the two apart.
			if (this.incrementRadioButton.Checked == true)
			{
				senteIncrementTime = (int)this.senteIncrementUpDown.Value;
				if (this.bothIncrementCheckBox.Checked == true)
				{
					goteIncrementTime = senteIncrementTime;
				}
				else
				{
					goteIncrementTime = (int)this.goteIncrementUpDown.Value;
				}
			}
			else
			{
				senteIncrementTime = 0;
				goteIncrementTime = 0;
			}
		}

		/// <summary>
		/// 秒読みラジオボタンが選択されているかどうかを調べる
		/// </summary>
		public bool IsByoyomi()
		{
			// Reads only the radio state; byoyomi seconds are not returned by any method here and
			// reach the pref only through Adopt.
			if (this.byoyomiRadioButton.Checked == true)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// 入力された値が正しいかどうかを判定する関数。
		/// </summary>
		/// <remarks>
		/// 加算時間を設定しない（加算時間なしラジオボタンが選択されている）場合に、
		/// 時間を0に設定しようとしている場合には、警告画面を出して、
		/// 入力された値が正しくないと判定する。
		/// </remarks>
		public bool IsValid()
		{
			// Zero available time is refused only when nothing is added per move; with byoyomi or
			// increment a 0 h 0 min time is accepted.
			if (this.noAddTimeRadioButton.Checked == true)
			{
				bool b1 = (int)this.senteHourUpDown.Value == 0 && (int)this.senteMinuteUpDown.Value == 0;
				// When both sides share the time, the hidden gote spinners are not checked, e.g.
				// sente 1 h with gote 0 h 0 min passes because match is true.
				bool match = this.bothTimeCheckBox.Checked;
				bool b2 = (int)this.goteHourUpDown.Value == 0 && (int)this.goteMinuteUpDown.Value == 0;
				if (b1 || (!match && b2))
				{
					// Warning text and caption come from the project's resources; the caller
					// receives false and the pref is left unchanged.
					MessageBox.Show(Properties.Resources.TimeCannotBeSetZero, Properties.Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// 利用者がOKボタンを押した際の持ち時間、秒読み関係、増加時間関係の設定内容を取り込む関数。
		/// </summary>
		public void Adopt()
		{
			// The shared flag is stored first because the branch below reads it back from the pref
			// to decide whether gote copies sente.
			this.separateTimePref.BothTimeSame = this.bothTimeCheckBox.Checked;
			var senteAvailable = new TimeSpan((int)this.senteHourUpDown.Value, (int)this.senteMinuteUpDown.Value, 0);
			this.separateTimePref.SenteAvailableTime = (int)senteAvailable.TotalSeconds;
			if (this.separateTimePref.BothTimeSame == true)
			{
				this.separateTimePref.GoteAvailableTime = this.separateTimePref.SenteAvailableTime;
			}
			else
			{
				var time = new TimeSpan((int)this.goteHourUpDown.Value, (int)this.goteMinuteUpDown.Value, 0);
				this.separateTimePref.GoteAvailableTime = (int)time.TotalSeconds;
			}
			// Only the selected mode's values and shared flag are written; the other mode's stored
			// values stay as they were. They reappear the next time a control is built from this
			// pref.
			if (this.byoyomiRadioButton.Checked == true)
			{
				this.separateTimePref.BothByoyomiSame = this.bothByoyomiCheckBox.Checked;
				this.separateTimePref.SenteByoyomiTime = (int)this.senteByoyomiUpDown.Value;
				if (this.separateTimePref.BothByoyomiSame == true)
				{
					this.separateTimePref.GoteByoyomiTime = this.separateTimePref.SenteByoyomiTime;
				}
				else
				{
					this.separateTimePref.GoteByoyomiTime = (int)this.goteByoyomiUpDown.Value;
				}
				this.separateTimePref.AddTimeType = AddTimeType.Byoyomi;
			}
			else if (this.incrementRadioButton.Checked == true)
			{
				this.separateTimePref.BothIncrementSame = this.bothIncrementCheckBox.Checked;
				this.separateTimePref.SenteIncrementTime = (int)this.senteIncrementUpDown.Value;
				if (this.separateTimePref.BothIncrementSame == true)
				{
					this.separateTimePref.GoteIncrementTime = this.separateTimePref.SenteIncrementTime;
				}
				else
				{
					this.separateTimePref.GoteIncrementTime = (int)this.goteIncrementUpDown.Value;
				}
				this.separateTimePref.AddTimeType = AddTimeType.Increment;
			}
			else
			{
				// Byoyomi and increment fields are left untouched; SetToMatchInfo zeroes them
				// anyway for this mode.
				this.separateTimePref.AddTimeType = AddTimeType.None;
			}
		}

		/// <summary>
		/// 使用中のリソースをすべてクリーンアップします。
		/// </summary>
		/// <param name="disposing">マネージ リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
		protected override void Dispose(bool disposing)
		{
			// components stays null unless the designer creates it, so the check avoids disposing
			// nothing; child controls are released by base.Dispose.
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			var resources = new ComponentResourceManager(typeof(SeparateTimeControl));
			this.groupBox = new GroupBox();
			this.noAddTimeRadioButton = new RadioButton();
			this.goteIncrementSecondLabel = new Label();
			this.goteIncrementUpDown = new NumericUpDown();
			this.goteIncrementLabel = new Label();
			this.senteIncrementSecondLabel = new Label();
			this.senteIncrementUpDown = new NumericUpDown();
			this.senteIncrementLabel = new Label();
			this.bothIncrementCheckBox = new CheckBox();
			this.incrementRadioButton = new RadioButton();
			this.goteByoyomiSecondLabel = new Label();
			this.goteByoyomiUpDown = new NumericUpDown();
			this.goteByoyomiLabel = new Label();
			this.senteByoyomiSecondLabel = new Label();
			this.senteByoyomiUpDown = new NumericUpDown();
			this.senteByoyomiLabel = new Label();
			this.bothByoyomiCheckBox = new CheckBox();
			this.byoyomiRadioButton = new RadioButton();
			this.goteMinuteLabel = new Label();
			this.goteMinuteUpDown = new NumericUpDown();
			this.goteHourLabel = new Label();
			this.goteHourUpDown = new NumericUpDown();
			this.goteTimeLabel = new Label();
			this.label3 = new Label();
			this.senteMinuteUpDown = new NumericUpDown();
			this.label2 = new Label();
			this.senteHourUpDown = new NumericUpDown();
			this.senteTimeLabel = new Label();
			this.bothTimeCheckBox = new CheckBox();
			this.label1 = new Label();
			this.groupBox.SuspendLayout();
			((ISupportInitialize)(this.goteIncrementUpDown)).BeginInit();
			((ISupportInitialize)(this.senteIncrementUpDown)).BeginInit();
			((ISupportInitialize)(this.goteByoyomiUpDown)).BeginInit();
			((ISupportInitialize)(this.senteByoyomiUpDown)).BeginInit();
			((ISupportInitialize)(this.goteMinuteUpDown)).BeginInit();
			((ISupportInitialize)(this.goteHourUpDown)).BeginInit();
			((ISupportInitialize)(this.senteMinuteUpDown)).BeginInit();
			((ISupportInitialize)(this.senteHourUpDown)).BeginInit();
			this.SuspendLayout();
			// 
			// groupBox
			// 
			resources.ApplyResources(this.groupBox, "groupBox");
			this.groupBox.Controls.Add(this.noAddTimeRadioButton);
			this.groupBox.Controls.Add(this.goteIncrementSecondLabel);
			this.groupBox.Controls.Add(this.goteIncrementUpDown);
			this.groupBox.Controls.Add(this.goteIncrementLabel);
			this.groupBox.Controls.Add(this.senteIncrementSecondLabel);
			this.groupBox.Controls.Add(this.senteIncrementUpDown);
			this.groupBox.Controls.Add(this.senteIncrementLabel);
			this.groupBox.Controls.Add(this.bothIncrementCheckBox);
			this.groupBox.Controls.Add(this.incrementRadioButton);
			this.groupBox.Controls.Add(this.goteByoyomiSecondLabel);
			this.groupBox.Controls.Add(this.goteByoyomiUpDown);
			this.groupBox.Controls.Add(this.goteByoyomiLabel);
			this.groupBox.Controls.Add(this.senteByoyomiSecondLabel);
			this.groupBox.Controls.Add(this.senteByoyomiUpDown);
			this.groupBox.Controls.Add(this.senteByoyomiLabel);
			this.groupBox.Controls.Add(this.bothByoyomiCheckBox);
			this.groupBox.Controls.Add(this.byoyomiRadioButton);
			this.groupBox.Controls.Add(this.goteMinuteLabel);
			this.groupBox.Controls.Add(this.goteMinuteUpDown);
			this.groupBox.Controls.Add(this.goteHourLabel);
			this.groupBox.Controls.Add(this.goteHourUpDown);
			this.groupBox.Controls.Add(this.goteTimeLabel);
			this.groupBox.Controls.Add(this.label3);
			this.groupBox.Controls.Add(this.senteMinuteUpDown);
			this.groupBox.Controls.Add(this.label2);
			this.groupBox.Controls.Add(this.senteHourUpDown);
			this.groupBox.Controls.Add(this.senteTimeLabel);
			this.groupBox.Controls.Add(this.bothTimeCheckBox);
			this.groupBox.Controls.Add(this.label1);
			this.groupBox.Name = "groupBox";
			this.groupBox.TabStop = false;
			// 
			// noAddTimeRadioButton
			// 
			resources.ApplyResources(this.noAddTimeRadioButton, "noAddTimeRadioButton");
			this.noAddTimeRadioButton.Name = "noAddTimeRadioButton";
			this.noAddTimeRadioButton.TabStop = true;
			this.noAddTimeRadioButton.UseVisualStyleBackColor = true;
			this.noAddTimeRadioButton.CheckedChanged += new EventHandler(this.noAddTimeRadioButton_CheckedChanged);
			// 
			// goteIncrementSecondLabel
			// 
			resources.ApplyResources(this.goteIncrementSecondLabel, "goteIncrementSecondLabel");
			this.goteIncrementSecondLabel.Name = "goteIncrementSecondLabel";
			// 
			// goteIncrementUpDown
			// 
			resources.ApplyResources(this.goteIncrementUpDown, "goteIncrementUpDown");
			this.goteIncrementUpDown.Maximum = new decimal(new int[] {
            999,
            0,
            0,
            0});
			this.goteIncrementUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.goteIncrementUpDown.Name = "goteIncrementUpDown";
			this.goteIncrementUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			// 
			// goteIncrementLabel
			// 
			resources.ApplyResources(this.goteIncrementLabel, "goteIncrementLabel");
			this.goteIncrementLabel.Name = "goteIncrementLabel";
			// 
			// senteIncrementSecondLabel
			// 
			resources.ApplyResources(this.senteIncrementSecondLabel, "senteIncrementSecondLabel");
			this.senteIncrementSecondLabel.Name = "senteIncrementSecondLabel";
			// 
			// senteIncrementUpDown
			// 
			resources.ApplyResources(this.senteIncrementUpDown, "senteIncrementUpDown");
			this.senteIncrementUpDown.Maximum = new decimal(new int[] {
            999,
            0,
            0,
            0});
			this.senteIncrementUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.senteIncrementUpDown.Name = "senteIncrementUpDown";
			this.senteIncrementUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			// 
			// senteIncrementLabel
			// 
			resources.ApplyResources(this.senteIncrementLabel, "senteIncrementLabel");
			this.senteIncrementLabel.Name = "senteIncrementLabel";
			// 
			// bothIncrementCheckBox
			// 
			resources.ApplyResources(this.bothIncrementCheckBox, "bothIncrementCheckBox");
			this.bothIncrementCheckBox.Name = "bothIncrementCheckBox";
			this.bothIncrementCheckBox.UseVisualStyleBackColor = true;
			this.bothIncrementCheckBox.CheckedChanged += new EventHandler(this.bothIncrementCheckBox_CheckedChanged);
			// 
			// incrementRadioButton
			// 
			resources.ApplyResources(this.incrementRadioButton, "incrementRadioButton");
			this.incrementRadioButton.Name = "incrementRadioButton";
			this.incrementRadioButton.TabStop = true;
			this.incrementRadioButton.UseVisualStyleBackColor = true;
			this.incrementRadioButton.CheckedChanged += new EventHandler(this.incrementRadioButton_CheckedChanged);
			// 
			// goteByoyomiSecondLabel
			// 
			resources.ApplyResources(this.goteByoyomiSecondLabel, "goteByoyomiSecondLabel");
			this.goteByoyomiSecondLabel.Name = "goteByoyomiSecondLabel";
			// 
			// goteByoyomiUpDown
			// 
			resources.ApplyResources(this.goteByoyomiUpDown, "goteByoyomiUpDown");
			this.goteByoyomiUpDown.Maximum = new decimal(new int[] {
            999,
            0,
            0,
            0});
			this.goteByoyomiUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.goteByoyomiUpDown.Name = "goteByoyomiUpDown";
			this.goteByoyomiUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			// 
			// goteByoyomiLabel
			// 
			resources.ApplyResources(this.goteByoyomiLabel, "goteByoyomiLabel");
			this.goteByoyomiLabel.Name = "goteByoyomiLabel";
			// 
			// senteByoyomiSecondLabel
			// 
			resources.ApplyResources(this.senteByoyomiSecondLabel, "senteByoyomiSecondLabel");
			this.senteByoyomiSecondLabel.Name = "senteByoyomiSecondLabel";
			// 
			// senteByoyomiUpDown
			// 
			resources.ApplyResources(this.senteByoyomiUpDown, "senteByoyomiUpDown");
			this.senteByoyomiUpDown.Maximum = new decimal(new int[] {
            999,
            0,
            0,
            0});
			this.senteByoyomiUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.senteByoyomiUpDown.Name = "senteByoyomiUpDown";
			this.senteByoyomiUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			// 
			// senteByoyomiLabel
			// 
			resources.ApplyResources(this.senteByoyomiLabel, "senteByoyomiLabel");
			this.senteByoyomiLabel.Name = "senteByoyomiLabel";
			// 
			// bothByoyomiCheckBox
			// 
			resources.ApplyResources(this.bothByoyomiCheckBox, "bothByoyomiCheckBox");
			this.bothByoyomiCheckBox.Name = "bothByoyomiCheckBox";
			this.bothByoyomiCheckBox.UseVisualStyleBackColor = true;
			this.bothByoyomiCheckBox.CheckedChanged += new EventHandler(this.bothByoyomiCheckBox_CheckedChanged);
			// 
			// byoyomiRadioButton
			// 
			resources.ApplyResources(this.byoyomiRadioButton, "byoyomiRadioButton");
			this.byoyomiRadioButton.Name = "byoyomiRadioButton";
			this.byoyomiRadioButton.TabStop = true;
			this.byoyomiRadioButton.UseVisualStyleBackColor = true;
			this.byoyomiRadioButton.CheckedChanged += new EventHandler(this.byoyomiRadioButton_CheckedChanged);
			// 
			// goteMinuteLabel
			// 
			resources.ApplyResources(this.goteMinuteLabel, "goteMinuteLabel");
			this.goteMinuteLabel.Name = "goteMinuteLabel";
			// 
			// goteMinuteUpDown
			// 
			resources.ApplyResources(this.goteMinuteUpDown, "goteMinuteUpDown");
			this.goteMinuteUpDown.Maximum = new decimal(new int[] {
            59,
            0,
            0,
            0});
			this.goteMinuteUpDown.Name = "goteMinuteUpDown";
			// 
			// goteHourLabel
			// 
			resources.ApplyResources(this.goteHourLabel, "goteHourLabel");
			this.goteHourLabel.Name = "goteHourLabel";
			// 
			// goteHourUpDown
			// 
			resources.ApplyResources(this.goteHourUpDown, "goteHourUpDown");
			this.goteHourUpDown.Maximum = new decimal(new int[] {
            99,
            0,
            0,
            0});
			this.goteHourUpDown.Name = "goteHourUpDown";
			// 
			// goteTimeLabel
			// 
			resources.ApplyResources(this.goteTimeLabel, "goteTimeLabel");
			this.goteTimeLabel.Name = "goteTimeLabel";
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// senteMinuteUpDown
			// 
			resources.ApplyResources(this.senteMinuteUpDown, "senteMinuteUpDown");
			this.senteMinuteUpDown.Maximum = new decimal(new int[] {
            59,
            0,
            0,
            0});
			this.senteMinuteUpDown.Name = "senteMinuteUpDown";
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// senteHourUpDown
			// 
			resources.ApplyResources(this.senteHourUpDown, "senteHourUpDown");
			this.senteHourUpDown.Maximum = new decimal(new int[] {
            99,
            0,
            0,
            0});
			this.senteHourUpDown.Name = "senteHourUpDown";
			// 
			// senteTimeLabel
			// 
			resources.ApplyResources(this.senteTimeLabel, "senteTimeLabel");
			this.senteTimeLabel.Name = "senteTimeLabel";
			// 
			// bothTimeCheckBox
			// 
			resources.ApplyResources(this.bothTimeCheckBox, "bothTimeCheckBox");
			this.bothTimeCheckBox.Name = "bothTimeCheckBox";
			this.bothTimeCheckBox.UseVisualStyleBackColor = true;
			this.bothTimeCheckBox.CheckedChanged += new EventHandler(this.bothTimeCheckBox_CheckedChanged);
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// SeparateTimeControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.groupBox);
			this.Name = "SeparateTimeControl";
			this.groupBox.ResumeLayout(false);
			this.groupBox.PerformLayout();
			((ISupportInitialize)(this.goteIncrementUpDown)).EndInit();
			((ISupportInitialize)(this.senteIncrementUpDown)).EndInit();
			((ISupportInitialize)(this.goteByoyomiUpDown)).EndInit();
			((ISupportInitialize)(this.senteByoyomiUpDown)).EndInit();
			((ISupportInitialize)(this.goteMinuteUpDown)).EndInit();
			((ISupportInitialize)(this.goteHourUpDown)).EndInit();
			((ISupportInitialize)(this.senteMinuteUpDown)).EndInit();
			((ISupportInitialize)(this.senteHourUpDown)).EndInit();
			this.ResumeLayout(false);
		}
	}
}
