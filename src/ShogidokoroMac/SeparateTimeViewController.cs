/*
 * Edits a per-side time control: available time as hours and minutes for each side, plus an
 * optional per-move extension that is either byoyomi seconds or increment seconds. Init stores a
 * SeparateTimePref, and the first ViewWillAppear builds the up/down controls from it. It then
 * replays the checkbox and radio handlers so that visibility and enablement match the stored
 * values. IsValid and GetAvailableAndIncrementTime read the controls without touching the pref,
 * while Adopt writes them back into that same pref object. SeparateTimePref keeps the values in
 * seconds and copies them to a MatchInfo, zeroing the extension kind that is not selected.
 */
using System;
using Foundation;
using AppKit;

namespace ShogidokoroMac {
	public partial class SeparateTimeViewController : NSViewController {
		/// <summary>
		/// Set by Init and dereferenced in ViewWillAppear, so Init must run before the view first
		/// appears; Adopt writes into this same object, which the caller still holds.
		/// </summary>
		private SeparateTimePref separateTimePref = null;
		/// <summary>
		/// These stay null until the first ViewWillAppear; GetAvailableAndIncrementTime, IsValid,
		/// Adopt and the radio handler all dereference them.
		/// </summary>
		private ShogidokoroMac.Base.lproj.UpDownViewController senteHourController = null;
		private ShogidokoroMac.Base.lproj.UpDownViewController senteMinuteController = null;
		private ShogidokoroMac.Base.lproj.UpDownViewController goteHourController = null;
		private ShogidokoroMac.Base.lproj.UpDownViewController goteMinuteController = null;
		private ShogidokoroMac.Base.lproj.UpDownViewController senteByoyomiController = null;
		private ShogidokoroMac.Base.lproj.UpDownViewController goteByoyomiController = null;
		private ShogidokoroMac.Base.lproj.UpDownViewController senteIncrementController = null;
		private ShogidokoroMac.Base.lproj.UpDownViewController goteIncrementController = null;
		/// <summary>
		/// Holds the last radio button applied by radioButtons_CheckedChanged, so a repeat call for
		/// the same button returns early; it starts null, so the first call always applies.
		/// </summary>
		NSButton checkedRadioButton;

		#region コンストラクタ

		// Called when created from unmanaged code
		public SeparateTimeViewController (IntPtr handle) : base (handle) {
		}

		#endregion

		public void Init(SeparateTimePref pref) {
			this.separateTimePref = pref;
		}

		private bool firstAppear = true;
		public override void ViewWillAppear() {
			base.ViewWillAppear();

			// Controls are built only once, so later appearances keep the current edits instead of
			// reloading the pref.
			if(firstAppear) firstAppear = false;
			else return;

			// ----------
			// ControlとUpDownViewControllerをinitWithCoderで結びつけると
			// 描画が崩れるため、initWithCoderでは結びつけずにこのタイミングでフレームの位置を調整する

			// 先手持ち時間
			this.senteHourController = StoryboardUtil.GetUpDownViewController();
			this.senteMinuteController = StoryboardUtil.GetUpDownViewController();

			// 後手持ち時間
			this.goteHourController = StoryboardUtil.GetUpDownViewController();
			this.goteMinuteController = StoryboardUtil.GetUpDownViewController();

			// 先手秒読み
			this.senteByoyomiController = StoryboardUtil.GetUpDownViewController();
			
			// 後手秒読み
			this.goteByoyomiController = StoryboardUtil.GetUpDownViewController();
			
			// 先手増加
			this.senteIncrementController = StoryboardUtil.GetUpDownViewController();
			
			// 後手増加
			this.goteIncrementController = StoryboardUtil.GetUpDownViewController();

			// 先手持ち時間
			TimeSpan ts = new TimeSpan(0, 0, this.separateTimePref.SenteAvailableTime);
			// Hours come from TotalHours rather than Hours, so values of a day or more are not
			// wrapped (90000 s gives 25 h, not 1 h); leftover seconds are dropped, e.g. 5430 s
			// gives 1 h 30 min.
			this.senteHourController.Init(this.senteHourContainer, (int)ts.TotalHours, 0, 99);
			this.senteMinuteController.Init(this.senteMinuteContainer, ts.Minutes, 0, 59);

			// 後手持ち時間
			ts = new TimeSpan(0, 0, this.separateTimePref.GoteAvailableTime);
			this.goteHourController.Init(this.goteHourContainer, (int)ts.TotalHours, 0, 99);
			this.goteMinuteController.Init(this.goteMinuteContainer, ts.Minutes, 0, 59);
			
			// Setting State in code does not fire the button's action, so the handler is called
			// directly; when the box is off, the gote row keeps its storyboard visibility.
			this.bothTimeCheckBox.State = this.separateTimePref.BothTimeSame ? NSCellStateValue.On : NSCellStateValue.Off;
			if(this.separateTimePref.BothTimeSame) {
				this.bothTimeCheckBox_CheckedChanged(this.bothTimeCheckBox);
			}
			
			// 先手秒読み
			this.senteByoyomiController.Init(this.senteByoyomiContainer, this.separateTimePref.SenteByoyomiTime, 1, 999);
			
			// 後手秒読み
			this.goteByoyomiController.Init(this.goteByoyomiContainer, this.separateTimePref.GoteByoyomiTime, 1, 999);
			
			// The byoyomi and increment controls above take 1 to 999 seconds, which matches the
			// pref defaults of 1.
			this.bothByoyomiCheckBox.State = this.separateTimePref.BothByoyomiSame ? NSCellStateValue.On : NSCellStateValue.Off;
			if(this.separateTimePref.BothByoyomiSame) {
				this.bothByoyomiCheckBox_CheckedChanged(this.bothByoyomiCheckBox);
			}
			
			// 先手増加
			this.senteIncrementController.Init(this.senteIncrementContainer, this.separateTimePref.SenteIncrementTime, 1, 999);
			
			// 後手増加
			this.goteIncrementController.Init(this.goteIncrementContainer, this.separateTimePref.GoteIncrementTime, 1, 999);
			
			this.bothIncrementCheckBox.State = this.separateTimePref.BothIncrementSame ? NSCellStateValue.On : NSCellStateValue.Off;
			if(this.separateTimePref.BothIncrementSame) {
				this.bothIncrementCheckBox_CheckedChanged(this.bothIncrementCheckBox);
			}

			// 対局時計追加
			if(this.separateTimePref.AddTimeType == AddTimeType.Byoyomi) {
				// Each branch sets the state and then applies the enablement for that mode;
				// because checkedRadioButton is still null, this call is never skipped, and any
				// AddTimeType other than Byoyomi or Increment is shown as no extra time.
				this.byoyomiRadioButton.State = NSCellStateValue.On;
				this.radioButtons_CheckedChanged(this.byoyomiRadioButton);
			} else if(this.separateTimePref.AddTimeType == AddTimeType.Increment) {
				this.incrementRadioButton.State = NSCellStateValue.On;
				this.radioButtons_CheckedChanged(this.incrementRadioButton);
			} else {
				this.noAddTimeRadioButton.State = NSCellStateValue.On;
				this.radioButtons_CheckedChanged(this.noAddTimeRadioButton);
			}
		}

		public void GetAvailableAndIncrementTime(out int senteAvailableTime, out int goteAvailableTime, out int senteIncrementTime, out int goteIncrementTime) {
			// Builds seconds from the two controls, e.g. 2 h 15 min gives 8100.
			TimeSpan ts = new TimeSpan((int)this.senteHourController.GetValue(), (int)this.senteMinuteController.GetValue(), 0);
			senteAvailableTime = (int)ts.TotalSeconds;
			
			// While the checkbox is on, the gote controls are hidden and their values are ignored.
			if(this.bothTimeCheckBox.State == NSCellStateValue.On) {
				goteAvailableTime = senteAvailableTime;
			} else {
				ts = new TimeSpan((int)this.goteHourController.GetValue(), (int)this.goteMinuteController.GetValue(), 0);
				goteAvailableTime = (int)ts.TotalSeconds;
			}
			
			// Increment values are reported only in increment mode; byoyomi and no-extra modes
			// both yield 0 for each side, and IsByoyomi is the separate way to tell byoyomi mode
			// apart.
			if(this.incrementRadioButton.State == NSCellStateValue.On) {
				senteIncrementTime = (int)this.senteIncrementController.GetValue();
				if(this.bothIncrementCheckBox.State == NSCellStateValue.On) {
					goteIncrementTime = senteIncrementTime;
				} else {
					goteIncrementTime = (int)this.goteIncrementController.GetValue();
				}
			} else {
				senteIncrementTime = 0;
				goteIncrementTime = 0;
			}
		}

		public bool IsByoyomi() {
			return this.byoyomiRadioButton.State == NSCellStateValue.On;
		}

		public bool IsValid() {
			// Zero time is rejected only when there is no extra time, since byoyomi or an
			// increment still gives a side time to move; with the same-time box on, only the sente
			// value counts. On failure it shows a warning and returns false.
			if(this.noAddTimeRadioButton.State == NSCellStateValue.On) {
				bool senteIsZero = (int)this.senteHourController.GetValue() == 0 && (int)this.senteMinuteController.GetValue() == 0;
				bool goteIsZero = (int)this.goteHourController.GetValue() == 0 && (int)this.goteMinuteController.GetValue() == 0;
				if(senteIsZero || (this.bothTimeCheckBox.State == NSCellStateValue.Off && goteIsZero)) {
					AlertUtil.ShowWarning(Properties.Resources.Warning, Properties.Resources.TimeCannotBeSetZero);
					return false;
				}
			}
			return true;
		}
		
		public void Adopt() {
			// Stored first because the branch below reads it back to decide whether gote copies
			// sente.
			this.separateTimePref.BothTimeSame = this.bothTimeCheckBox.State == NSCellStateValue.On;
			TimeSpan ts = new TimeSpan((int)this.senteHourController.GetValue(), (int)this.senteMinuteController.GetValue(), 0);
			this.separateTimePref.SenteAvailableTime = (int)ts.TotalSeconds;
			if(this.separateTimePref.BothTimeSame) {
				this.separateTimePref.GoteAvailableTime = this.separateTimePref.SenteAvailableTime;
			} else {
				ts = new TimeSpan((int)this.goteHourController.GetValue(), (int)this.goteMinuteController.GetValue(), 0);
				this.separateTimePref.GoteAvailableTime = (int)ts.TotalSeconds;
			}
			
			// Only the selected extension's fields are written, and the other kind's values stay
			// in the pref unchanged.
			if(this.byoyomiRadioButton.State == NSCellStateValue.On) {
				this.separateTimePref.BothByoyomiSame = this.bothByoyomiCheckBox.State == NSCellStateValue.On;
				this.separateTimePref.SenteByoyomiTime = (int)this.senteByoyomiController.GetValue();
				if(this.separateTimePref.BothByoyomiSame) {
					this.separateTimePref.GoteByoyomiTime = this.separateTimePref.SenteByoyomiTime;
				} else {
					this.separateTimePref.GoteByoyomiTime = (int)this.goteByoyomiController.GetValue();
				}
				this.separateTimePref.AddTimeType = AddTimeType.Byoyomi;
			} else if(this.incrementRadioButton.State == NSCellStateValue.On) {
				this.separateTimePref.BothIncrementSame = this.bothIncrementCheckBox.State == NSCellStateValue.On;
				this.separateTimePref.SenteIncrementTime = (int)this.senteIncrementController.GetValue();
				if(this.separateTimePref.BothIncrementSame) {
					this.separateTimePref.GoteIncrementTime = this.separateTimePref.SenteIncrementTime;
				} else {
					this.separateTimePref.GoteIncrementTime = (int)this.goteIncrementController.GetValue();
				}
				this.separateTimePref.AddTimeType = AddTimeType.Increment;
			} else {
				this.separateTimePref.AddTimeType = AddTimeType.None;
			}
		}

		partial void bothByoyomiCheckBox_CheckedChanged(NSObject sender) {
			// When the box is on, both per-side labels and the whole gote input are hidden,
			// leaving the sente control as the single input.
			this.senteByoyomiLabel.Hidden = this.bothByoyomiCheckBox.State == NSCellStateValue.On;
			this.goteByoyomiLabel.Hidden = this.bothByoyomiCheckBox.State == NSCellStateValue.On;
			this.goteByoyomiContainer.Hidden = this.bothByoyomiCheckBox.State == NSCellStateValue.On;
			this.goteByoyomiSecondLabel.Hidden = this.bothByoyomiCheckBox.State == NSCellStateValue.On;
		}

		/// <summary>
		/// Same hiding rule as for byoyomi, applied to the increment row.
		/// </summary>
		partial void bothIncrementCheckBox_CheckedChanged(NSObject sender) {
			this.senteIncrementLabel.Hidden = this.bothIncrementCheckBox.State == NSCellStateValue.On;
			this.goteIncrementLabel.Hidden = this.bothIncrementCheckBox.State == NSCellStateValue.On;
			this.goteIncrementContainer.Hidden = this.bothIncrementCheckBox.State == NSCellStateValue.On;
			this.goteIncrementSecondLabel.Hidden = this.bothIncrementCheckBox.State == NSCellStateValue.On;
		}

		/// <summary>
		/// Hides the per-side labels and the gote hour and minute inputs together, so that with the
		/// box on only sente's hours and minutes stay visible.
		/// </summary>
		partial void bothTimeCheckBox_CheckedChanged(NSObject sender) {
			this.senteTimeLabel.Hidden = this.bothTimeCheckBox.State == NSCellStateValue.On;
			this.goteTimeLabel.Hidden = this.bothTimeCheckBox.State == NSCellStateValue.On;
			this.goteHourContainer.Hidden = this.bothTimeCheckBox.State == NSCellStateValue.On;
			this.goteHourLabel.Hidden = this.bothTimeCheckBox.State == NSCellStateValue.On;
			this.goteMinuteContainer.Hidden = this.bothTimeCheckBox.State == NSCellStateValue.On;
			this.goteMinuteLabel.Hidden = this.bothTimeCheckBox.State == NSCellStateValue.On;
		}

		partial void radioButtons_CheckedChanged(NSButton sender) {
			// Skips work when the same button is reported again.
			if(sender == this.checkedRadioButton) {
				return;
			}
			// Byoyomi mode enables only the byoyomi group and disables the increment group; this
			// changes Enabled only, while the same-value checkboxes control visibility separately.
			if(sender == this.byoyomiRadioButton) {
				this.bothByoyomiCheckBox.Enabled = true;
				this.senteByoyomiLabel.Enabled = true;
				this.senteByoyomiController.SetEnable(true);
				this.senteByoyomiSecondLabel.Enabled = true;
				this.goteByoyomiLabel.Enabled = true;
				this.goteByoyomiController.SetEnable(true);
				this.goteByoyomiSecondLabel.Enabled = true;
				this.bothIncrementCheckBox.Enabled = false;
				this.senteIncrementLabel.Enabled = false;
				this.senteIncrementController.SetEnable(false);
				this.senteIncrementSecondLabel.Enabled = false;
				this.goteIncrementLabel.Enabled = false;
				this.goteIncrementController.SetEnable(false);
				this.goteIncrementSecondLabel.Enabled = false;
			} else if(sender == this.incrementRadioButton) {
				this.bothByoyomiCheckBox.Enabled = false;
				this.senteByoyomiLabel.Enabled = false;
				this.senteByoyomiController.SetEnable(false);
				this.senteByoyomiSecondLabel.Enabled = false;
				this.goteByoyomiLabel.Enabled = false;
				this.goteByoyomiController.SetEnable(false);
				this.goteByoyomiSecondLabel.Enabled = false;
				this.bothIncrementCheckBox.Enabled = true;
				this.senteIncrementLabel.Enabled = true;
				this.senteIncrementController.SetEnable(true);
				this.senteIncrementSecondLabel.Enabled = true;
				this.goteIncrementLabel.Enabled = true;
				this.goteIncrementController.SetEnable(true);
				this.goteIncrementSecondLabel.Enabled = true;
			} else if(sender == this.noAddTimeRadioButton) {
				this.bothByoyomiCheckBox.Enabled = false;
				this.senteByoyomiLabel.Enabled = false;
				this.senteByoyomiController.SetEnable(false);
				this.senteByoyomiSecondLabel.Enabled = false;
				this.goteByoyomiLabel.Enabled = false;
				this.goteByoyomiController.SetEnable(false);
				this.goteByoyomiSecondLabel.Enabled = false;
				this.bothIncrementCheckBox.Enabled = false;
				this.senteIncrementLabel.Enabled = false;
				this.senteIncrementController.SetEnable(false);
				this.senteIncrementSecondLabel.Enabled = false;
				this.goteIncrementLabel.Enabled = false;
				this.goteIncrementController.SetEnable(false);
				this.goteIncrementSecondLabel.Enabled = false;
			}
			this.checkedRadioButton = sender;
		}
	}

	/// <summary>
	/// Times are stored in whole seconds.
	/// </summary>
	public class SeparateTimePref {
		public int SenteAvailableTime { get; set; }
		public int GoteAvailableTime { get; set; }
		public bool BothTimeSame { get; set; }
		public int SenteByoyomiTime { get; set; }
		public int GoteByoyomiTime { get; set; }
		public bool BothByoyomiSame { get; set; }
		public int SenteIncrementTime { get; set; }
		public int GoteIncrementTime { get; set; }
		public bool BothIncrementSame { get; set; }
		public AddTimeType AddTimeType { get; set; }

		/// <summary>
		/// Defaults give zero available time and no extension, and set every extension to 1 second
		/// to match the 1 to 999 control range.
		/// </summary>
		public SeparateTimePref() {
			this.SenteAvailableTime = 0;
			this.GoteAvailableTime = 0;
			this.BothTimeSame = true;
			this.SenteByoyomiTime = 1;
			this.GoteByoyomiTime = 1;
			this.BothByoyomiSame = true;
			this.SenteIncrementTime = 1;
			this.GoteIncrementTime = 1;
			this.BothIncrementSame = true;
			this.AddTimeType = AddTimeType.None;
		}

		public void SetToMatchInfo(MatchInfo matchInfo) {
			matchInfo.SenteAvailableTime = this.SenteAvailableTime;
			matchInfo.GoteAvailableTime = this.GoteAvailableTime;
			// Only the selected extension reaches MatchInfo; for example, with Increment selected
			// and a stored byoyomi of 30, both byoyomi fields are written as 0.
			matchInfo.SenteByoyomiTime = this.AddTimeType == AddTimeType.Byoyomi ? this.SenteByoyomiTime : 0;
			matchInfo.GoteByoyomiTime = this.AddTimeType == AddTimeType.Byoyomi ? this.GoteByoyomiTime : 0;
			matchInfo.SenteIncrementTime = this.AddTimeType == AddTimeType.Increment ? this.SenteIncrementTime : 0;
			matchInfo.GoteIncrementTime = this.AddTimeType == AddTimeType.Increment ? this.GoteIncrementTime : 0;
			matchInfo.AddTimeType = this.AddTimeType;
		}
	}
}
