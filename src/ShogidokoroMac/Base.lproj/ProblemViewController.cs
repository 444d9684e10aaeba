/*
 * Runs a modal dialog that sets up engine problem solving, either for one position or, in
 * consecutive mode, for a batch of record files found on disk. Consecutive mode is on when Init
 * receives a non-null path list; the analyze flag only changes the title. The first ViewWillAppear
 * embeds the engine view, then either adds the location and file-type controls or hides them and
 * shrinks the window, and builds the time-limit up/down controls. OK runs IsValid and then Adopt,
 * which writes the choices into ProblemPref and, in consecutive mode, appends matching files to
 * the caller's list. The modal codes are 1 for OK, 2 for cancel and 3 for settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AppKit;
using CoreGraphics;
using Foundation;
using ShogidokoroMac.Properties;

namespace ShogidokoroMac.Base.lproj
{
	[Register ("ProblemViewController")]
	public class ProblemViewController : NSViewController
	{
		ProblemPref problemPref;
		List<Engine> engineList;
		/// <summary>
		/// Held by reference from the caller. Adopt appends the found files to it, so it must be
		/// non-null in consecutive mode; otherwise it is not used.
		/// </summary>
		List<string> filePathList;
		bool isConsecutive;
		bool isAnalyze;
		/// <summary>
		/// Set by Adopt or by EngineDeleted and reported through IsAdopted; nothing here clears it.
		/// </summary>
		bool isAdopted;
		EngineViewController engineControl;
		LocationViewController locationControl;
		UpDownViewController hourController;
		UpDownViewController minuteController;
		UpDownViewController secondController;
		/// <summary>
		/// The radio button last handled by timeLimitRadioButtons_CheckedChanged; it starts as
		/// null, so the first call always applies.
		/// </summary>
		NSButton checkedTimeLimitRadioButton;
		/// <summary>
		/// Limits the setup in ViewWillAppear to the first appearance.
		/// </summary>
		bool firstAppear = true;

		#region Constructors

		// Called when created from unmanaged code
		public ProblemViewController (IntPtr handle) : base (handle)
		{
		}

		#endregion

		[Outlet]
		NSButton bodCheckBox { get; set; }

		[Outlet]
		NSButton cancelButton { get; set; }

		[Outlet]
		NSButton csaCheckBox { get; set; }

		[Outlet]
		NSButton dontOverwriteCheckBox { get; set; }

		[Outlet]
		NSView engineContainer { get; set; }

		[Outlet]
		NSBox fileTypeBox { get; set; }

		[Outlet]
		NSPopUpButton fileTypePopUpButton { get; set; }

		[Outlet]
		NSView hourContainer { get; set; }

		[Outlet]
		NSButton infiniteRadioButton { get; set; }

		[Outlet]
		NSButton ki2CheckBox { get; set; }

		[Outlet]
		NSButton kifCheckBox { get; set; }

		[Outlet]
		NSButton limitRadioButton { get; set; }

		[Outlet]
		NSView locationContainer { get; set; }

		[Outlet]
		NSView minuteContainer { get; set; }

		[Outlet]
		NSButton okButton { get; set; }

		[Outlet]
		NSButton psnCheckBox { get; set; }

		[Outlet]
		NSView secondContainer { get; set; }

		[Outlet]
		NSButton settingButton { get; set; }

		[Outlet]
		NSTextField timeLimitLabel { get; set; }

		public void Init (ProblemPref pref, List<Engine> list, List<string> pathList, bool analyze)
		{
			problemPref = pref;
			engineList = list;
			filePathList = pathList;
			// A null list means a single problem; any list, even an empty one, means consecutive
			// mode.
			isConsecutive = (filePathList != null);
			isAnalyze = analyze;
		}

		public override void ViewWillAppear ()
		{
			base.ViewWillAppear ();

			if (firstAppear)
				firstAppear = false;
			else
				return;

			// エンジン
			engineControl = StoryboardUtil.GetViewController ("Engine") as EngineViewController;
			// The engine view reports deletions back through EngineDeleted.
			engineControl.Init (engineList, problemPref.Engine.Path, problemPref.Engine.Suffix, EngineDeleted);
			engineContainer.AddSubview (engineControl.View);

			// 連続解図用
			if (isConsecutive) {
				View.Window.Title = Resources.ConsecutiveProblem;
				// Reuses the time-limit text, minus its last character, for this label.
				timeLimitLabel.StringValue = Resources.ProblemTimeLimit.Substring (0, Resources.ProblemTimeLimit.Length - 1);

				locationControl = StoryboardUtil.GetViewController ("Location") as LocationViewController;
				locationControl.Init (problemPref.SearchPath, problemPref.SearchSubfolders, true);
				locationContainer.AddSubview (locationControl.View);

				csaCheckBox.State = problemPref.IsCSA ? NSCellStateValue.On : NSCellStateValue.Off;
				kifCheckBox.State = problemPref.IsKIF ? NSCellStateValue.On : NSCellStateValue.Off;
				ki2CheckBox.State = problemPref.IsKI2 ? NSCellStateValue.On : NSCellStateValue.Off;
				bodCheckBox.State = problemPref.IsBOD ? NSCellStateValue.On : NSCellStateValue.Off;
				psnCheckBox.State = problemPref.IsPSN ? NSCellStateValue.On : NSCellStateValue.Off;

				// Pop-up index 0 is CSA, 1 is KIF and anything else is PSN. The change handler and
				// Adopt use the same mapping, so all three must change together.
				if (problemPref.SavedType == KifuType.CSA) {
					fileTypePopUpButton.SelectItem (0);
				} else if (problemPref.SavedType == KifuType.KIF) {
					fileTypePopUpButton.SelectItem (1);
				} else {
					fileTypePopUpButton.SelectItem (2);
				}

				// Called directly with null to set the checkbox title for the initial choice
				// before the action is wired, so the title matches even if the user never touches
				// the pop-up.
				fileTypePopUpButton_SelectedIndexChanged (null);

				fileTypePopUpButton.Action = new ObjCRuntime.Selector ("fileTypePopUpButton_SelectedIndexChanged:");
				fileTypePopUpButton.Target = this;

				dontOverwriteCheckBox.State = problemPref.DontOverwrite ? NSCellStateValue.On : NSCellStateValue.Off;

				// ボタン配置変更
				settingButton.Hidden = true;
				// The settings button is hidden and its slot reused. OK shrinks to Cancel's width
				// while keeping its right edge, because its left edge moves by widthDif; Cancel
				// then shifts so that its right edge lands at the settings button's right edge
				// plus widthDif. For example, OK 100 wide and Cancel 80 wide gives a widthDif of
				// 20.
				var okButtonFrame = okButton.Frame;
				var widthDif = (int)okButtonFrame.Width - (int)cancelButton.Frame.Width;

				okButton.SetFrameSize (cancelButton.Frame.Size);
				okButton.SetFrameOrigin (new CGPoint (okButtonFrame.Left + widthDif, okButtonFrame.Top));

				okButton.Title = "OK";

				cancelButton.SetFrameOrigin (
					new CGPoint (
						cancelButton.Frame.Left + (settingButton.Frame.Right - cancelButton.Frame.Right) + widthDif,
						cancelButton.Frame.Top));
			} else {
				var newFrame = View.Window.Frame;
				// Without the location and file-type controls, the window loses the height between
				// the location container's bottom and the OK button's bottom.
				var distance = locationContainer.Frame.Bottom - okButton.Frame.Bottom;
				newFrame.Height -= distance;

				View.Window.SetFrame (newFrame, true);
				locationContainer.Hidden = true;
				fileTypeBox.Hidden = true;
				fileTypePopUpButton.Hidden = true;
				dontOverwriteCheckBox.Hidden = true;

				if (isAnalyze) {
					View.Window.Title = Resources.Analyze;
				}
			}

			// 探索条件
			var limitTime = new TimeSpan (0, 0, problemPref.LimitTime);

			// The time limit is stored in seconds and split across the controls: 3725 gives 1
			// hour, 2 minutes and 5 seconds. TotalHours is truncated, and the hours are bounded 0
			// to 99 by the arguments.
			hourController = StoryboardUtil.GetUpDownViewController ();
			minuteController = StoryboardUtil.GetUpDownViewController ();
			secondController = StoryboardUtil.GetUpDownViewController ();
			hourController.Init (hourContainer, (long)limitTime.TotalHours, 0, 99);
			minuteController.Init (minuteContainer, (long)limitTime.Minutes, 0, 59);
			secondController.Init (secondContainer, (long)limitTime.Seconds, 0, 59);

			// Calling the handler directly sets the enabled state of the time controls, because
			// setting State in code does not send the button's action.
			if (problemPref.IsInfinite) {
				infiniteRadioButton.State = NSCellStateValue.On;
				timeLimitRadioButtons_CheckedChanged (infiniteRadioButton);
			} else {
				limitRadioButton.State = NSCellStateValue.On;
				timeLimitRadioButtons_CheckedChanged (limitRadioButton);
			}

			View.Window.Center ();
		}

		[Export ("fileTypePopUpButton_SelectedIndexChanged:")]
		void fileTypePopUpButton_SelectedIndexChanged (NSNotification notification)
		{
			// Only writes the file type into the overwrite checkbox title; the notification
			// argument is never read, so null is accepted.
			if (fileTypePopUpButton.IndexOfSelectedItem == 0) {
				dontOverwriteCheckBox.Title = string.Format (Resources.DontOverwriteProblem, "CSA");
			} else if (fileTypePopUpButton.IndexOfSelectedItem == 1) {
				dontOverwriteCheckBox.Title = string.Format (Resources.DontOverwriteProblem, "KIF");
			} else {
				dontOverwriteCheckBox.Title = string.Format (Resources.DontOverwriteProblem, "PSN");
			}
		}

		/// <summary>
		/// Callback from the engine view. It resets the engine preference to a new Engine and marks
		/// the dialog as adopted, so IsAdopted returns true even if Cancel follows. OK and settings
		/// are disabled only when the view asks for it.
		/// </summary>
		void EngineDeleted (bool dimOKButton)
		{
			if (dimOKButton) {
				okButton.Enabled = false;
				settingButton.Enabled = false;
			}

			problemPref.Engine = new Engine ();
			isAdopted = true;
		}

		/// <summary>
		/// Checks the time limit, then the engine, then in consecutive mode the location and file
		/// types, stopping at the first failure. A limit of 0:00:00 is refused only when the limit
		/// radio button is on.
		/// </summary>
		bool IsValid ()
		{
			// 探索条件
			if ((limitRadioButton.State == NSCellStateValue.On) &&
				(hourController.GetValue () == 0) &&
				(minuteController.GetValue () == 0) &&
				(secondController.GetValue () == 0)) {
				AlertUtil.ShowWarning (Resources.Warning, Resources.TimeLimitCannotBeSetZero);
				return false;
			}

			// エンジン
			if (!engineControl.IsValid ()) {
				return false;
			}

			if (isConsecutive) {
				// 対局場所
				if (!locationControl.IsValid ()) {
					return false;
				}

				// 棋譜の種類
				if ((csaCheckBox.State == NSCellStateValue.Off) &&
					(kifCheckBox.State == NSCellStateValue.Off) &&
					(ki2CheckBox.State == NSCellStateValue.Off) &&
					(bodCheckBox.State == NSCellStateValue.Off) &&
					(psnCheckBox.State == NSCellStateValue.Off)) {
					AlertUtil.ShowWarning (Resources.Warning, Resources.ChooseTargetType);
					return false;
				}
			}

			return true;
		}

		void Adopt ()
		{
			// Indexes engineList with the engine view's selected index, so the two must refer to
			// the same list order.
			problemPref.Engine = engineList [engineControl.GetSelectedIndex ()];

			problemPref.IsInfinite = (infiniteRadioButton.State == NSCellStateValue.On);

			// In infinite mode LimitTime keeps its old value; otherwise 1 h 2 min 5 s becomes 3725
			// seconds.
			if (limitRadioButton.State == NSCellStateValue.On) {
				var newTime = new TimeSpan ((int)hourController.GetValue (), (int)minuteController.GetValue (), (int)secondController.GetValue ());
				problemPref.LimitTime = (int)newTime.TotalSeconds;
			}

			if (isConsecutive) {
				problemPref.SearchPath = locationControl.GetSearchPath ();
				problemPref.SearchSubfolders = locationControl.IsSubfolderChecked ();
				problemPref.IsCSA = (csaCheckBox.State == NSCellStateValue.On);
				problemPref.IsKIF = (kifCheckBox.State == NSCellStateValue.On);
				problemPref.IsKI2 = (ki2CheckBox.State == NSCellStateValue.On);
				problemPref.IsBOD = (bodCheckBox.State == NSCellStateValue.On);
				problemPref.IsPSN = (psnCheckBox.State == NSCellStateValue.On);

				if (fileTypePopUpButton.IndexOfSelectedItem == 0) {
					problemPref.SavedType = KifuType.CSA;
				} else if (fileTypePopUpButton.IndexOfSelectedItem == 1) {
					problemPref.SavedType = KifuType.KIF;
				} else {
					problemPref.SavedType = KifuType.PSN;
				}

				problemPref.DontOverwrite = (dontOverwriteCheckBox.State == NSCellStateValue.On);

				// Extensions are matched case-insensitively, so A.KIF counts as .kif. Results are
				// ordered by directory, then by full path.
				SearchOption searchOption = problemPref.SearchSubfolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;

				var extensions = new HashSet<string> (StringComparer.OrdinalIgnoreCase);
				if (problemPref.IsCSA) extensions.Add (".csa");
				if (problemPref.IsKIF) extensions.Add (".kif");
				if (problemPref.IsKI2) extensions.Add (".ki2");
				if (problemPref.IsBOD) extensions.Add (".bod");
				if (problemPref.IsPSN) extensions.Add (".psn");

				IEnumerable<string> query =
					Directory.EnumerateFiles (problemPref.SearchPath, "*.*", searchOption)
                         .Where (s => extensions.Contains (Path.GetExtension (s)))
                         .OrderBy (s => Path.GetDirectoryName (s))
                         .ThenBy (s => s);
				
				// The files are appended rather than replacing the contents, so any entries
				// already in the list stay in front.
				filePathList.AddRange (query);

				var newExtension = PathUtil.KifuTypeToExtension (problemPref.SavedType);
				string prev = "";
				// Drops a file when its output path (the same name with the saved type's
				// extension) already exists and DontOverwrite is on, or when it equals the
				// previous kept file's output path. For example, dir/a.csa and dir/a.kif sort next
				// to each other and share one output, so dir/a.kif is dropped. i advances only
				// when a file is kept, because RemoveAt moves the next item into slot i.
				for (int i = 0; i < filePathList.Count; ) {
					var cur = filePathList [i];
					var newFilePath = Path.Combine (Path.GetDirectoryName (cur), Path.GetFileNameWithoutExtension (cur)) + newExtension;

					if (((problemPref.DontOverwrite) && File.Exists (newFilePath)) || (newFilePath.Equals (prev))) {
						filePathList.RemoveAt (i);
					} else {
						prev = newFilePath;
						i++;
					}
				}
			}

			isAdopted = true;
		}

		public bool IsAdopted ()
		{
			return isAdopted;
		}

		public override void ViewDidDisappear ()
		{
			base.ViewDidDisappear ();

			// The engine process is killed only when no modal window is active at this point.
			if (NSApplication.SharedApplication.ModalWindow != null) {
				return;
			}

			engineControl.KillProcessIfAlive ();
		}

		[Action ("cancelButton_Click:")]
		void cancelButton_Click (NSObject sender)
		{
			NSApplication.SharedApplication.StopModalWithCode (2);
		}

		[Action ("okButton_Click:")]
		void okButton_Click (NSObject sender)
		{
			if (!IsValid ()) {
				return;
			}

			// The file search in Adopt can throw these. The warning is shown and the dialog stays
			// open, but preference fields set before the failure keep their new values.
			try {
				Adopt ();
			} catch (UnauthorizedAccessException ex) {
				AlertUtil.ShowWarning (Resources.Warning, ex.Message);
				return;
			} catch (IOException ex) {
				AlertUtil.ShowWarning (Resources.Warning, ex.Message);
				return;
			}
			NSApplication.SharedApplication.StopModalWithCode (1);
		}

		[Action ("settingButton_Click:")]
		void settingButton_Click (NSObject sender)
		{
			if (!IsValid ()) {
				return;
			}

			// There is no exception handling here; the settings button is hidden in consecutive
			// mode, which is where Adopt does its file search.
			Adopt ();
			NSApplication.SharedApplication.StopModalWithCode (3);
		}

		[Action ("timeLimitRadioButtons_CheckedChanged:")]
		void timeLimitRadioButtons_CheckedChanged (NSButton sender)
		{
			// A repeat click on the button already handled changes nothing.
			if (sender == checkedTimeLimitRadioButton) {
				return;
			}

			// Only the limit button enables the hour, minute and second controls.
			bool enable = sender == limitRadioButton;
			hourController.SetEnable (enable);
			minuteController.SetEnable (enable);
			secondController.SetEnable (enable);

			checkedTimeLimitRadioButton = sender;
		}

		/// <summary>
		/// Disposes each outlet and sets it to null; the null checks make a second call do nothing.
		/// </summary>
		void ReleaseDesignerOutlets ()
		{
			if (bodCheckBox != null) {
				bodCheckBox.Dispose ();
				bodCheckBox = null;
			}

			if (cancelButton != null) {
				cancelButton.Dispose ();
				cancelButton = null;
			}

			if (csaCheckBox != null) {
				csaCheckBox.Dispose ();
				csaCheckBox = null;
			}

			if (dontOverwriteCheckBox != null) {
				dontOverwriteCheckBox.Dispose ();
				dontOverwriteCheckBox = null;
			}

			if (engineContainer != null) {
				engineContainer.Dispose ();
				engineContainer = null;
			}

			if (fileTypeBox != null) {
				fileTypeBox.Dispose ();
				fileTypeBox = null;
			}

			if (fileTypePopUpButton != null) {
                fileTypePopUpButton.Dispose ();
                fileTypePopUpButton = null;
			}

			if (hourContainer != null) {
				hourContainer.Dispose ();
				hourContainer = null;
			}

			if (infiniteRadioButton != null) {
				infiniteRadioButton.Dispose ();
				infiniteRadioButton = null;
			}

			if (ki2CheckBox != null) {
				ki2CheckBox.Dispose ();
				ki2CheckBox = null;
			}

			if (kifCheckBox != null) {
				kifCheckBox.Dispose ();
				kifCheckBox = null;
			}

			if (limitRadioButton != null) {
				limitRadioButton.Dispose ();
				limitRadioButton = null;
			}

			if (locationContainer != null) {
				locationContainer.Dispose ();
				locationContainer = null;
			}

			if (minuteContainer != null) {
				minuteContainer.Dispose ();
				minuteContainer = null;
			}

			if (okButton != null) {
				okButton.Dispose ();
				okButton = null;
			}

			if (psnCheckBox != null) {
				psnCheckBox.Dispose ();
				psnCheckBox = null;
			}

			if (secondContainer != null) {
				secondContainer.Dispose ();
				secondContainer = null;
			}

			if (settingButton != null) {
				settingButton.Dispose ();
				settingButton = null;
			}

			if (timeLimitLabel != null) {
				timeLimitLabel.Dispose ();
				timeLimitLabel = null;
			}
		}
	}
}
