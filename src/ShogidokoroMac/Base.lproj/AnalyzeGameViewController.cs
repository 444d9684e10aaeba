using System;
using System.Collections.Generic;
using System.IO;
using Foundation;
using AppKit;
using System.Linq;

namespace ShogidokoroMac.Base.lproj
{
	/// <summary>
	/// Analyze game view controller.
	/// </summary>
	[Register ("AnalyzeGameViewController")]
	public class AnalyzeGameViewController : NSViewController
	{
		#pragma warning disable 0169 // "field is never used" disabled
		#region UI

		/// <summary>
		/// Gets or sets the cancel button.
		/// </summary>
		/// <value>
		/// The cancel button.
		/// </value>
		[Outlet]
		NSButton cancelButton { get; set; }

		/// <summary>
		/// Gets or sets the csa check box.
		/// </summary>
		/// <value>
		/// The csa check box.
		/// </value>
		[Outlet]
		NSButton csaCheckBox { get; set; }

		/// <summary>
		/// Gets or sets the current radio button.
		/// </summary>
		/// <value>
		/// The current radio button.
		/// </value>
		[Outlet]
		NSButton currentRadioButton { get; set; }

		/// <summary>
		/// Gets or sets the dont overwrite check box.
		/// </summary>
		/// <value>
		/// The dont overwrite check box.
		/// </value>
		[Outlet]
		NSButton dontOverwriteCheckBox { get; set; }

		/// <summary>
		/// Gets or sets the engine container.
		/// </summary>
		/// <value>
		/// The engine container.
		/// </value>
		[Outlet]
		NSView engineContainer { get; set; }

		/// <summary>
		/// Gets or sets the file type box.
		/// </summary>
		/// <value>
		/// The file type box.
		/// </value>
		[Outlet]
		NSBox fileTypeBox { get; set; }

		/// <summary>
		/// Gets or sets the ki2 check box.
		/// </summary>
		/// <value>
		/// The ki2 check box.
		/// </value>
		[Outlet]
		NSButton ki2CheckBox { get; set; }

		/// <summary>
		/// Gets or sets the kif check box.
		/// </summary>
		/// <value>
		/// The kif check box.
		/// </value>
		[Outlet]
		NSButton kifCheckBox { get; set; }

		/// <summary>
		/// Gets or sets the location container.
		/// </summary>
		/// <value>
		/// The location container.
		/// </value>
		[Outlet]
		NSView locationContainer { get; set; }

		/// <summary>
		/// Gets or sets the ok button.
		/// </summary>
		/// <value>
		/// The ok button.
		/// </value>
		[Outlet]
		NSButton okButton { get; set; }

		/// <summary>
		/// Gets or sets the psn check box.
		/// </summary>
		/// <value>
		/// The psn check box.
		/// </value>
		[Outlet]
		NSButton psnCheckBox { get; set; }

		/// <summary>
		/// Gets or sets the scope box.
		/// </summary>
		/// <value>
		/// The scope box.
		/// </value>
		[Outlet]
		NSBox scopeBox { get; set; }

		/// <summary>
		/// Gets or sets the setting button.
		/// </summary>
		/// <value>
		/// The setting button.
		/// </value>
		[Outlet]
		NSButton settingButton { get; set; }

		/// <summary>
		/// Gets or sets the start radio button.
		/// </summary>
		/// <value>
		/// The start radio button.
		/// </value>
		[Outlet]
		NSButton startRadioButton { get; set; }

		/// <summary>
		/// Gets or sets the time box.
		/// </summary>
		/// <value>
		/// The time box.
		/// </value>
		[Outlet]
		NSBox timeBox { get; set; }

		/// <summary>
		/// Gets or sets the time container.
		/// </summary>
		/// <value>
		/// The time container.
		/// </value>
		[Outlet]
		NSView timeContainer { get; set; }

		/// <summary>
		/// Cancels the button click.
		/// </summary>
		/// <param name='sender'>
		/// Sender.
		/// </param>
		[Action ("cancelButton_Click:")]
		void cancelButton_Click (NSObject sender)
		{
			// The modal session ends with code 2 for Cancel; OK returns 1 and the setting button
			// returns 3, so the caller can tell the three exits apart.
			NSApplication.SharedApplication.StopModalWithCode (2);
		}

		/// <summary>
		/// Oks the button click.
		/// </summary>
		/// <param name='sender'>
		/// Sender.
		/// </param>
		[Action ("okButton_Click:")]
		void okButton_Click (NSObject sender)
		{
			// Validation runs before Adopt so that a missing engine, folder or file type keeps the
			// dialog open.
			if (!IsValid ()) {
				return;
			}
			// Adopt enumerates files in batch mode, so access and I/O errors land here and keep
			// the dialog open instead of ending the modal session.
			try {
				Adopt ();
			} catch (UnauthorizedAccessException ex) {
				AlertUtil.ShowWarning (Properties.Resources.Warning, ex.Message);
				return;
			} catch (IOException ex) {
				AlertUtil.ShowWarning (Properties.Resources.Warning, ex.Message);
				return;
			}
			// Code 1 is reached only after Adopt succeeded, so the preferences and path list are
			// already filled in.
			NSApplication.SharedApplication.StopModalWithCode (1);
		}

		/// <summary>
		/// Scopes the radio buttons_ checked changed.
		/// </summary>
		/// <param name='sender'>
		/// Sender.
		/// </param>
		[Action ("scopeRadioButtons_CheckedChanged:")]
		void scopeRadioButtons_CheckedChanged (NSButton sender)
		{
		}

		/// <summary>
		/// Settings the button click.
		/// </summary>
		/// <param name='sender'>
		/// Sender.
		/// </param>
		[Action ("settingButton_Click:")]
		void settingButton_Click (NSObject sender)
		{
			if (!IsValid ()) {
				return;
			}
			try {
				Adopt ();
			} catch (UnauthorizedAccessException ex) {
				AlertUtil.ShowWarning (Properties.Resources.Warning, ex.Message);
				return;
			} catch (IOException ex) {
				AlertUtil.ShowWarning (Properties.Resources.Warning, ex.Message);
				return;
			}
			// Same steps as OK, but ends with code 3. This button is hidden in batch mode, so only
			// single-game analysis returns 3.
			NSApplication.SharedApplication.StopModalWithCode (3);
		}
		#endregion
		#region Properties
		/// <summary>
		/// The caller's preferences object; Adopt and EngineDeleted write into it directly.
		/// </summary>
		private AnalyzeGamePref analyzeGamePref;
		private List<Engine> engineList;
		private List<string> filePathList;
		private bool isConsecutive, isAdopted;
		private EngineViewController engineControl;
		private LocationViewController locationControl;
		private UpDownViewController timeController;
		#endregion
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="AnalyzeGameViewController"/> class.
		/// </summary>
		/// <param name='handle'>
		/// Handle.
		/// </param>
		public AnalyzeGameViewController (IntPtr handle) : base (handle)
		{
		}

		/// <summary>
		/// Initializes a new instance of the AnalyseGameWindow class
		/// For Consecutive use
		/// </summary>
		/// <param name='pref'>
		/// Pref.
		/// </param>
		/// <param name='list'>
		/// List.
		/// </param>
		/// <param name='pathList'>
		/// Path list.
		/// </param>
		public void Init (AnalyzeGamePref pref, List<Engine> list, List<string> pathList)
		{
			analyzeGamePref = pref;
			engineList = list;
			filePathList = pathList;
			// A non-null path list switches the dialog to batch mode, and Adopt appends the
			// matching files to this same list, so the caller reads the results from the list it
			// passed in.
			isConsecutive = (pathList != null);
		}
		#endregion

		bool firstAppear = true;
		public override void ViewWillAppear ()
		{
			base.ViewWillAppear ();
			// ViewWillAppear can run more than once; the setup below adds subviews and shrinks the
			// window, so it must run only on the first call.
			if (firstAppear) {
				firstAppear = false;
			} else {
				return;
			}
			// 読み込んだエンジンリストファイルから
			engineControl = StoryboardUtil.GetViewController ("Engine") as EngineViewController;
			engineControl.Init (engineList, analyzeGamePref.Engine.Path, analyzeGamePref.Engine.Suffix, EngineDeleted);
			engineContainer.AddSubview (engineControl.View);
			if (isConsecutive) {
				// 棋譜を一括解析のとき
				View.Window.Title = Properties.Resources.ConsecutiveAnalyze;
				// 読み込んだ棋譜ファイルが収められている場所を指定する確認画面に
				locationControl = StoryboardUtil.GetViewController ("Location") as LocationViewController;
				locationControl.Init (analyzeGamePref.SearchPath, analyzeGamePref.SearchSubfolders, false);
				locationContainer.AddSubview (locationControl.View);
				// 対象ファイルの形式
				(csaCheckBox as NSButton).State = analyzeGamePref.IsCSA ? NSCellStateValue.On : NSCellStateValue.Off;
				(kifCheckBox as NSButton).State = analyzeGamePref.IsKIF ? NSCellStateValue.On : NSCellStateValue.Off;
				(ki2CheckBox as NSButton).State = analyzeGamePref.IsKI2 ? NSCellStateValue.On : NSCellStateValue.Off;
				(psnCheckBox as NSButton).State = analyzeGamePref.IsPSN ? NSCellStateValue.On : NSCellStateValue.Off;
				// 上書き設定
				(dontOverwriteCheckBox as NSButton).State = analyzeGamePref.DontOverwrite ? NSCellStateValue.On : NSCellStateValue.Off;
				CoreGraphics.CGRect windowRect = View.Window.Frame;
				// The scope box is hidden in batch mode. The window shrinks by the gap between the
				// engine container and the scope box, and the time box moves by the same amount
				// into the freed space.
				int nDisplacement = (int)engineContainer.Frame.Top - (int)scopeBox.Frame.Top;
				windowRect.Height -= nDisplacement;
				View.Window.SetFrame (windowRect, true);
				CoreGraphics.CGRect timeRect = timeBox.Frame;
				timeRect.Offset (0, nDisplacement);
				timeBox.Frame = timeRect;
				scopeBox.Hidden = true;
				settingButton.Hidden = true;
				// ok,cancel ボタン
				CoreGraphics.CGRect okRect = okButton.Frame;
				// The OK button takes the cancel button's size and shifts by the width difference
				// so its right edge stays put. For example, widths 100 and 80 give 20, so OK moves
				// 20 to the right.
				int nWidthDisplacement = (int)okRect.Width - (int)cancelButton.Frame.Width;
				okButton.SetFrameSize (cancelButton.Frame.Size);
				okButton.SetFrameOrigin (new CoreGraphics.CGPoint(okRect.Left + nWidthDisplacement, okRect.Top));
				okButton.Title = "OK";
				// Cancel slides right into the place of the hidden setting button, plus the same
				// width shift.
				cancelButton.SetFrameOrigin (new CoreGraphics.CGPoint(cancelButton.Frame.Left + (settingButton.Frame.Right -
				                                       cancelButton.Frame.Right) + nWidthDisplacement,
				                                       cancelButton.Frame.Top));
			} else {
				if (analyzeGamePref.FromStartingPosition) {
					startRadioButton.State = NSCellStateValue.On;
					// Setting State in code does not send the button's action, so the handler is
					// called explicitly.
					scopeRadioButtons_CheckedChanged (startRadioButton);
				} else {
					currentRadioButton.State = NSCellStateValue.On;
					scopeRadioButtons_CheckedChanged (currentRadioButton);
				}

				CoreGraphics.CGRect windowRect = View.Window.Frame;
				// In single-game mode the location, file-type and overwrite controls are hidden,
				// and the window shrinks by the gap between the location container and the OK
				// button.
				int nDisplacement = (int)locationContainer.Frame.Bottom - (int)okButton.Frame.Bottom;
				windowRect.Height -= nDisplacement;
				View.Window.SetFrame (windowRect, true);
				locationContainer.Hidden = true;
				fileTypeBox.Hidden = true;
				dontOverwriteCheckBox.Hidden = true;
			}
			timeController = StoryboardUtil.GetUpDownViewController ();
			// Time per move is limited to 1 through 999.
			timeController.Init (timeContainer,analyzeGamePref.TimePerMove, 1, 999);
			// Centering comes after every resize so it uses the final frame.
			View.Window.Center ();
		}

		/// <summary>
		/// エンジンを削除処理
		/// </summary>
		/// <param name="dimOKButton"></param>
		private void EngineDeleted (bool dimOKButton)
		{
			if (dimOKButton) {
                okButton.Enabled = false;
                settingButton.Enabled = false;
            }

			// 値も初期化しておく
			analyzeGamePref.Engine = new Engine();
			isAdopted = true;
		}

		#region Private Methods

		/// <summary>
		/// Determines whether this instance is valid.
		/// </summary>
		/// <returns>
		/// <c>true</c> if this instance is valid; otherwise, <c>false</c>.
		/// </returns>
		private bool IsValid ()
		{
			// エンジンの有無をチェックする
			if (!engineControl.IsValid ()) {
				return false;
			}
			// 棋譜一括解析の場合
			if (isConsecutive) {
				// フォルダが存在するかどうか
				if (!locationControl.IsValid ()) {
					return false;
				}
				// ファイル形式が一つ以上チェックされているかどうか
				if (csaCheckBox.State == NSCellStateValue.Off
					&& kifCheckBox.State == NSCellStateValue.Off
						&& ki2CheckBox.State == NSCellStateValue.Off
						&& psnCheckBox.State == NSCellStateValue.Off) {
					AlertUtil.ShowWarning (Properties.Resources.Warning, 
					                       Properties.Resources.ChooseTargetType);
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Adopt setting.
		/// </summary>
		private void Adopt ()
		{
			// The selected index is used directly on engineList, so the engine view must list
			// engines in the same order as the list given to Init.
			analyzeGamePref.Engine = engineList [engineControl.GetSelectedIndex ()];
			// 思考時間
			analyzeGamePref.TimePerMove = (int)timeController.GetValue ();
			if (isConsecutive) {
				analyzeGamePref.SearchPath = locationControl.GetSearchPath ();
				analyzeGamePref.SearchSubfolders = locationControl.IsSubfolderChecked ();
				analyzeGamePref.IsCSA = (csaCheckBox.State == NSCellStateValue.On);
				analyzeGamePref.IsKIF = (kifCheckBox.State == NSCellStateValue.On);
				analyzeGamePref.IsKI2 = (ki2CheckBox.State == NSCellStateValue.On);
				analyzeGamePref.IsPSN = (psnCheckBox.State == NSCellStateValue.On);
				analyzeGamePref.DontOverwrite = (dontOverwriteCheckBox.State == NSCellStateValue.On);
				// ファイル一覧取得
				// ディレクトリ検索オプション
				SearchOption searchOption = analyzeGamePref.SearchSubfolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
				// 検索パターンの設定
				var extensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
				// The set ignores case, so ".KIF" matches as well. Path.GetExtension returns the
				// dot, which is why the entries include it.
				if (analyzeGamePref.IsCSA)
					extensions.Add(".csa");
				if (analyzeGamePref.IsKIF)
					extensions.Add(".kif");
				if (analyzeGamePref.IsKI2)
					extensions.Add(".ki2");
				if (analyzeGamePref.IsPSN)
					extensions.Add(".psn");

				// ディレクトリ内の対象ファイル
				IEnumerable<string> paths = Directory.EnumerateFiles(analyzeGamePref.SearchPath, "*.*", searchOption)
				                                     .Where(s => extensions.Contains(Path.GetExtension(s)))
				                                     .OrderBy(s => Path.GetDirectoryName(s))
				                                     .ThenBy(s => s);
				// Sorting by folder and then by path groups files from one folder together, which
				// the duplicate check below depends on.
				filePathList.AddRange (paths);
				// ファイルリストのフルパスを .kfk に変換したリストを作成
				string ngPath = "";
				// i moves forward only when an entry is kept, because RemoveAt shifts the next
				// entry into slot i.
				for (int i = 0 ; i < filePathList.Count ; ) {
					string targetPath = filePathList[i];

					// For example, "dir/game.csa" becomes "dir/game.kfk"; "game.csa" and
					// "game.kif" would share one output.
					string kfkPath = Path.Combine (Path.GetDirectoryName (targetPath), Path.GetFileNameWithoutExtension (targetPath)) + ".kfk";
				
					// An entry is dropped when its output already exists and overwriting is off.
					// It is also dropped when its output equals that of the last kept entry. Only
					// that last entry is compared, so a duplicate is caught only when the sort
					// places it next to its twin.
					if ((analyzeGamePref.DontOverwrite && File.Exists (kfkPath)) || kfkPath.Equals (ngPath)) {
						// 該当ファイルを削除する
						filePathList.RemoveAt (i);
					} else {
						ngPath = kfkPath;
						i++;
					}
				}
			} else {
				// In single-game mode only the starting-position choice is stored.
				analyzeGamePref.FromStartingPosition = (startRadioButton.State == NSCellStateValue.On);
			}
			isAdopted = true;
		}

		/// <summary>
		/// Determines whether this instance is adopted.
		/// </summary>
		/// <returns>
		/// <c>true</c> if this instance is adopted; otherwise, <c>false</c>.
		/// </returns>
		public bool IsAdopted ()
		{
			return isAdopted;
		}
		#endregion
		#region Public Method

		public override void ViewDidDisappear ()
		{
			base.ViewDidDisappear ();
			// jump が何度も発生する
			// 同時に２つ起動した時、片方がダイアログ表示中で、もう片方のウィンドウが閉じると
			// ダイアログはクローズしないように変更
			if (NSApplication.SharedApplication.ModalWindow != null) {
				return;
			}
			engineControl.KillProcessIfAlive ();
		}
		#endregion
		private void ReleaseDesignerOutlets ()
		{
			if (timeContainer != null) {
				timeContainer.Dispose ();
				timeContainer = null;
			}
			if (fileTypeBox != null) {
				fileTypeBox.Dispose ();
				fileTypeBox = null;
			}
			if (timeBox != null) {
				timeBox.Dispose ();
				timeBox = null;
			}
			if (cancelButton != null) {
				cancelButton.Dispose ();
				cancelButton = null;
			}
			if (csaCheckBox != null) {
				csaCheckBox.Dispose ();
				csaCheckBox = null;
			}
			if (currentRadioButton != null) {
				currentRadioButton.Dispose ();
				currentRadioButton = null;
			}
			if (dontOverwriteCheckBox != null) {
				dontOverwriteCheckBox.Dispose ();
				dontOverwriteCheckBox = null;
			}
			if (engineContainer != null) {
				engineContainer.Dispose ();
				engineContainer = null;
			}
			if (ki2CheckBox != null) {
				ki2CheckBox.Dispose ();
				ki2CheckBox = null;
			}
			if (kifCheckBox != null) {
				kifCheckBox.Dispose ();
				kifCheckBox = null;
			}
			if (locationContainer != null) {
				locationContainer.Dispose ();
				locationContainer = null;
			}
			if (okButton != null) {
				okButton.Dispose ();
				okButton = null;
			}
			if (psnCheckBox != null) {
				psnCheckBox.Dispose ();
				psnCheckBox = null;
			}
			if (scopeBox != null) {
				scopeBox.Dispose ();
				scopeBox = null;
			}
			if (settingButton != null) {
				settingButton.Dispose ();
				settingButton = null;
			}
			if (startRadioButton != null) {
				startRadioButton.Dispose ();
				startRadioButton = null;
			}
		}
	}
}
