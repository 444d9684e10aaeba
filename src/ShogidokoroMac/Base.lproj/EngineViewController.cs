using System;
using System.Collections.Generic;
using Foundation;
using AppKit;

namespace ShogidokoroMac.Base.lproj
{
	/// <summary>
	/// Engine view controller.
	/// </summary>
	[Register ("EngineViewController")]
	public class EngineViewController : NSViewController
	{
		#pragma warning disable 0169 // "field is never used" disabled
		#region UI

		/// <summary>
		/// Gets or sets the configure button.
		/// </summary>
		/// <value>
		/// The configure button.
		/// </value>
		[Outlet]
		NSButton configureButton { get; set; }

		/// <summary>
		/// Gets or sets the engine pop up button.
		/// </summary>
		/// <value>
		/// The engine pop up button.
		/// </value>
		[Outlet]
		NSPopUpButton enginePopUpButton { get; set; }

		/// <summary>
		/// Configures the button click.
		/// </summary>
		/// <param name='sender'>
		/// Sender.
		/// </param>
		[Action ("configureButton_Click:")]
		void configureButton_Click (NSObject sender)
		{
			// The popup items and engineList share order, so the selected popup index is also the
			// index of the engine in the list.
			int nIndex = (int) enginePopUpButton.IndexOfSelectedItem;
			Engine engine = engineList[nIndex];
			// ファイル有無チェック
			if (!System.IO.File.Exists (engine.Path)) {
				string message = string.Format (Properties.Resources.EngineNotExist, engine.NameWithSuffix);
				AlertUtil.ShowStop (Properties.Resources.Stop, message);
				// Remove the entry from both the list and the popup at the same index so the two
				// stay aligned.
				engineList.RemoveAt (nIndex);
				enginePopUpButton.RemoveItem (nIndex);
				bool dimOKButton = false;
				if (enginePopUpButton.ItemCount == 0) {
					enginePopUpButton.Enabled = false;
					configureButton.Enabled = false;
					dimOKButton = true;
				}
				// The argument is true only when no engines remain, which tells the caller to dim
				// its OK button.
				deletedDelegate (dimOKButton);
				return;
			}
			// Clear what the previous USI handshake collected so values from another engine don't
			// carry over.
			usiEngineName = "";
			usiAuthor = "";
			optionStrList.Clear ();
			// Stays disabled until "usiok" is handled or the launch fails, so only one engine
			// process is started at a time.
			configureButton.Enabled = false;
			// Engine output arrives through the "GetDataFromTask:" selector; the handshake starts
			// by sending "usi".
			if (TaskUtil.StartTask (ref task, engine.Path, this, "GetDataFromTask:")) {
				taskBuffer = new TaskBuffer (task);
				TaskUtil.SendToEngine (task, "usi");
			} else {
				configureButton.Enabled = true;
			}
		}
		#endregion
		#region Properties
		private List<Engine> engineList;
		private string enginePath, engineSuffix;
		private NSTask task;
		private TaskBuffer taskBuffer;
		private string usiEngineName = "", usiAuthor = "";
		private List<string> optionStrList = new List<string> ();
		private EngineDeletedDelegate2 deletedDelegate;
		#endregion
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="EngineViewController"/> class.
		/// </summary>
		/// <param name='handle'>
		/// Handle.
		/// </param>
		public EngineViewController (IntPtr handle) : base (handle)
		{
		}

		/// <summary>
		/// Init the specified list, path and suffix.
		/// </summary>
		/// <param name='list'>
		/// List.
		/// エンジンリスト
		/// </param>
		/// <param name='path'>
		/// Path.
		/// </param>
		/// <param name='suffix'>
		/// Suffix.
		/// </param>
		public void Init (List<Engine> list, string path, string suffix, EngineDeletedDelegate2 deleted)
		{
			engineList = list;
			enginePath = path;
			engineSuffix = suffix;
			this.deletedDelegate = deleted;
		}
		#endregion

		bool firstAppear = true;

		public override void ViewWillAppear ()
		{
			base.ViewWillAppear ();
			// Set up only on the first appearance so a reappearing view keeps the current
			// selection.
			if (firstAppear) {
				firstAppear = false;
			} else {
				return;
			}
			// With no engines, disable both controls and report the list as empty.
			if (engineList.Count > 0) {
				PopUpButtonUtil.SetupEnginePopUpButton (enginePopUpButton, engineList, enginePath, engineSuffix);
			} else {
				enginePopUpButton.Enabled = false;
				configureButton.Enabled = false;
				deletedDelegate (true);
			}
		}

		/// <summary>
		/// 正当性を調べます。
		/// </summary>
		/// <returns><c>true</c>, if valid was ised, <c>false</c> otherwise.</returns>
		public bool IsValid ()
		{
			// ファイル有無チェック
			int nIndex = (int) enginePopUpButton.IndexOfSelectedItem;
			Engine engine = engineList[nIndex];
			if (!System.IO.File.Exists (engine.Path)) {
				string message = string.Format (Properties.Resources.EngineNotExist, engine.NameWithSuffix);
				AlertUtil.ShowStop (Properties.Resources.Stop, message);
				enginePopUpButton.RemoveItem (nIndex);
				engineList.RemoveAt (nIndex);
				bool dimOKButton = false;
				// Select the first remaining item so the selected index is still valid for
				// engineList.
				if (enginePopUpButton.ItemCount > 0) {
					enginePopUpButton.SelectItem (0);
				} else {
					enginePopUpButton.Enabled = false;
					configureButton.Enabled = false;
					dimOKButton = true;
				}
				deletedDelegate (dimOKButton);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Gets the index of the selected.
		/// </summary>
		/// <returns>
		/// The selected index.
		/// </returns>
		public int GetSelectedIndex ()
		{
			return (int) enginePopUpButton.IndexOfSelectedItem;
		}

		#region Methods

		/// <summary>
		/// Gets the data from task.
		/// </summary>
		/// <param name='notification'>
		/// Notification.
		/// </param>
		[Export ("GetDataFromTask:")]
		void GetDataFromTask (Foundation.NSNotification notification)
		{
			if (task == null) {
				return;
			}
			// The process has ended, so stop receiving its output notifications.
			if (!task.IsRunning) {
				TaskUtil.RemoveTask (task, this);
				return;
			}
			string receive;
			if (taskBuffer.GetString (notification, out receive)) {
				// A chunk may hold several lines, and each is handled on its own; empty lines are
				// dropped.
				foreach (var line in receive.Split(new String[] { "\n" },
				                                   StringSplitOptions.RemoveEmptyEntries)) {
					ReceiveFromTask(line); 
				}
			}
		}

		/// <summary>
		/// Receives from task.
		/// </summary>
		/// <param name='line'>
		/// Line.
		/// </param>
		private void ReceiveFromTask (string line)
		{
			DebugUtil.AppendLogText ("<C:" + line);
			if (line.StartsWith ("id name ")) {
				usiEngineName = line.Substring ("id name ".Length);
				return;
			}
			if (line.StartsWith ("id author ")) {
				usiAuthor = line.Substring ("id author ".Length);
				return;
			}
			if (line.StartsWith ("option ")) {
				optionStrList.Add (line);
				return;
			}
			// "usiok" ends the option list, so the collected options are shown in a modal dialog
			// before the engine is told to quit.
			if (line.Equals ("usiok")) {
				Engine engine = engineList [(int)enginePopUpButton.IndexOfSelectedItem];
				List<USIOption> optionList = engine.MakeOptionList (optionStrList);
				using (var windowController = StoryboardUtil.GetWindowController ("USIOption")) {
					NSWindow window = windowController.Window;
					var controller = window.ContentViewController as USIOptionViewController;
					controller.Init (optionList, task, engine);
					NSApplication.SharedApplication.RunModalForWindow (window);
					window.Close ();
				}
				// The name reported by the engine replaces the stored one, and the popup title is
				// refreshed to match.
				if (!usiEngineName.Equals (engine.Name)){
					engine.Name = usiEngineName;
					enginePopUpButton.ItemAtIndex (enginePopUpButton.IndexOfSelectedItem).Title = engine.NameWithSuffix;
				}
				if (!usiAuthor.Equals (engine.Author)){
					engine.Author = usiAuthor;
				}
				if (task != null && task.IsRunning) {
					TaskUtil.SendToEngine (task, "quit");
				}
				configureButton.Enabled = true;
			}
		}
		#endregion
		#region Public Method

		/// <summary>
		/// Kills the process if alive.
		/// </summary>
		public void KillProcessIfAlive ()
		{
			try {
				if (task != null && task.IsRunning) {
					// Stop observing the task before terminating it so no output notifications
					// arrive for a dead process.
					TaskUtil.RemoveTask (task, this);
					task.Terminate ();
					task.WaitUntilExit ();
				}
			} catch (Exception) {
			}
		}
		#endregion
		private void ReleaseDesignerOutlets ()
		{
			if (enginePopUpButton != null) {
				enginePopUpButton.Dispose ();
				enginePopUpButton = null;
			}
			if (configureButton != null) {
				configureButton.Dispose ();
				configureButton = null;
			}
		}
	}
}
