/*
 * Manages the engine list shown in a table and keeps it in step with engine processes. Adding or
 * configuring an engine launches its executable, sends "usi", and collects the "id name", "id
 * author" and "option" replies until "usiok" arrives. On "usiok", isConfigure picks the options
 * dialog for the selected engine; otherwise a running addTimer means a new Engine is registered.
 * The process, buffer, timer and reply fields are shared between the button handlers and the
 * notification callback. Init must run before the view first appears, because ViewWillAppear
 * builds the table from engineList.
 */
using System;
using System.IO;
using System.Collections.Generic;
using AppKit;
using Foundation;

namespace ShogidokoroMac.Base.lproj
{
	[Register("EngineManageViewController")]
	public partial class EngineManageViewController : NSViewController
	{
		// エンジンの一覧
		List<Engine> engineList;

		// 初回表示ならtrue
		bool firstAppear = true;

		// プロセス
		NSTask task;

		// プロセスからのバッファー
		TaskBuffer taskBuffer;

		// エンジン設定作業中ならtrue
		bool isConfigure;

		// 時計
		int timerCount;
		/// <summary>
		/// Ticks once a second while an engine is being registered; ReceiveFromTask also checks it
		/// is still valid to tell that an add is in progress.
		/// </summary>
		NSTimer addTimer;

		// エンジン情報
		List<string> optionStrList = new List<string>();
		/// <summary>
		/// Filled from the engine's "id name" and "id author" replies, and reset to "" before each
		/// launch.
		/// </summary>
		string usiEngineName = "";
		string usiAuthor = "";

		// 追加するエンジン
		string newEngineSuffix = "";
		/// <summary>
		/// Hold the chosen path and suffix from addButton_Click until the "usiok" reply builds the
		/// new Engine from them.
		/// </summary>
		string newEnginePath = "";

		public EngineManageViewController(IntPtr handle) : base(handle)
		{
		}

		/// <summary>
		/// The same list object is handed to the data source, so every edit made here is what the
		/// table shows after ReloadData.
		/// </summary>
		public void Init(List<Engine> list)
		{
			engineList = list;
		}

		public override void ViewWillAppear()
		{
			base.ViewWillAppear();
			// Setup runs only on the first appearance, so later appearances don't attach a second
			// DoubleClick handler.
			if (firstAppear) {
				firstAppear = false;
			} else {
				return;
			}

			// TableView を設定
			EngineTableViewDataSource dataSource = new EngineTableViewDataSource(engineList);
			engineTableView.DataSource = dataSource;
			engineTableView.Delegate = new EngineTableViewDelegate(dataSource, this);
			engineTableView.DoubleClick += engineTableView_DoubleClick;
		}

		/// <summary>
		/// Sorting can move rows, so callers find a new engine again by Path and Suffix instead of
		/// trusting the index it was added at.
		/// </summary>
		void SetupTableView()
		{
			engineList.Sort();
			engineTableView.ReloadData();
		}

		// TableViewの選択が変わったとき
		public void EngineSelectionDidChange()
		{
			// Add stays enabled; the other buttons need a selected row, and SelectedRow is -1 when
			// none is selected.
			EnableButtons(true, engineTableView.SelectedRow != -1);
			if (engineTableView.SelectedRow != -1) {
				suffixLabel.StringValue = string.Format(ShogidokoroMac.Properties.Resources.EngineSuffix, engineList[(int)engineTableView.SelectedRow].Suffix);
			} else {
				suffixLabel.StringValue = string.Format(ShogidokoroMac.Properties.Resources.EngineSuffix, "");
			}
		}

		// TableViewをダブルクリックしたとき
		void engineTableView_DoubleClick(object sender, EventArgs e)
		{
			configureButton_Click(null);
		}

		void addTimer_Tick(NSTimer timer)
		{
			timerCount++;
			TimeSpan timeSpan = new TimeSpan(0, 0, timerCount);
			// TotalMinutes is truncated to a whole number, so for example a timerCount of 75 shows
			// as 01:15.
			timerLabel.StringValue = string.Format("{0:D2}:{1:D2}", (int)timeSpan.TotalMinutes, timeSpan.Seconds);
		}

		// *** タスク管理

		// プロセスからのデータを受け取る
		[Export("GetDataFromTask:")]
		void GetDataFromTask(NSNotification notification)
		{
			// Notifications can still arrive after the task was cleared or has exited; once it
			// exits, the observer is removed.
			if (task == null) {
				return;
			}
			if (!task.IsRunning) {
				TaskUtil.RemoveTask(task, this); // セレクタを戻す
				return;
			}
			string data;
			// Nothing is processed until GetString reports usable data; blank lines are then
			// dropped and each line is handled in order.
			if (!taskBuffer.GetString(notification, out data)) {
				return;
			}
			string[] lines = data.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
			foreach (string line in lines) {
				ReceiveFromTask(line);
			}
		}

		// プロセスから受け取った文字列
		void ReceiveFromTask(string line)
		{
			DebugUtil.AppendLogText("<C:" + line);
			// Prefix matching with the prefix cut off, so "id name Foo 1.0" gives "Foo 1.0".
			if (line.StartsWith("id name ")) {
				usiEngineName = line.Substring("id name ".Length);
			} else if (line.StartsWith("id author ")) {
				usiAuthor = line.Substring("id author ".Length);
			} else if (line.StartsWith("option ")) {
				optionStrList.Add(line);
			} else if (line.Equals("usiok")) {
				// "usiok" ends the handshake; configuring takes priority over a pending add.
				if (isConfigure) {
					// エンジン設定画面を開く
					Engine engine = engineList[(int)engineTableView.SelectedRow];
					// The dialog gets the still-running process and runs modally, so "quit" is
					// sent only after it closes.
					List<USIOption> list = engine.MakeOptionList(optionStrList);
					using (NSWindowController wc = StoryboardUtil.GetWindowController("USIOption")) {
						NSWindow w = wc.Window;
						(w.ContentViewController as USIOptionViewController).Init(list, task, engine);
						NSApplication.SharedApplication.RunModalForWindow(w);
						w.Close();
					}
					// The stored name and author are replaced with whatever this run of the engine
					// reported.
					if (!usiEngineName.Equals(engine.Name)) {
						engine.Name = usiEngineName;
					}
					if (!usiAuthor.Equals(engine.Author)) {
						engine.Author = usiAuthor;
					}
				} else if (TimerUtil.IsValid(addTimer)) {
					// エンジンを登録
					TimerUtil.Stop(ref addTimer);
					Engine engine = new Engine(usiEngineName, newEngineSuffix, usiAuthor, newEnginePath);
					engineList.Add(engine);
					SetupTableView();
					// The list was sorted, so the new engine's row is found by matching both Path
					// and Suffix.
					for (int i = 0; i < engineList.Count; i++) {
						if (engineList[i].Path.Equals(engine.Path) && engineList[i].Suffix.Equals(engine.Suffix)) {
							engineTableView.SelectRow(i, false);
							engineTableView.ScrollRowToVisible(i);
							break;
						}
					}
					AlertUtil.Show(ShogidokoroMac.Properties.Resources.Confirm, string.Format(ShogidokoroMac.Properties.Resources.EngineRegistered, engine.NameWithSuffix));
					registerLabel.Hidden = true;
					timerLabel.Hidden = true;
					cancelButton.Hidden = true;
				}
				// "quit" is sent after either branch, and also when neither applied.
				if (task != null && task.IsRunning) {
					TaskUtil.SendToEngine(task, "quit");
				}
				engineTableView.Enabled = true;
				EnableButtons(true, engineTableView.SelectedRow != -1);
			}
		}

		// 画面が閉じたとき
		public override void ViewDidDisappear()
		{
			base.ViewDidDisappear();
			// While any modal window is running, the process and timer cleanup below is skipped.
			if (NSApplication.SharedApplication.ModalWindow != null) {
				// この画面自体が開いた画面のとき
				return;
			}
			if (TimerUtil.IsValid(addTimer)) {
				TimerUtil.Stop(ref addTimer);
			}
			// Exceptions from stopping the process are ignored so that the sort below still runs.
			try {
				if (task != null && task.IsRunning) {
					TaskUtil.RemoveTask(task, this); // セレクタを戻す
					task.Terminate();
					task.WaitUntilExit();
				}
			} catch (Exception) {
			}
			engineList.Sort();
		}

		// エンジンの追加ボタンのIBAction
		partial void addButton_Click(NSObject sender)
		{
			// エンジンファイルを開く
			string path;
			using (NSOpenPanel op = PanelUtil.GetOpenPanel(true, ShogidokoroMac.Properties.Resources.ChooseEngine, null, null)) {
				// A result of 0 is AppKit's cancel response, so nothing changes.
				if (op.RunModal() == 0) {
					// 戻る
					return;
				}
				path = op.Url.Path;
			}
			// Cleared so that an engine not yet in the list is added with an empty suffix.
			newEngineSuffix = "";

			// エンジンが登録済みでないか
			foreach (Engine engine in engineList) {
				// A path that is already registered needs confirmation and then a suffix; the loop
				// stops at the first match only after a suffix is chosen.
				if (engine.Path.Equals(path)) {
					nint response = AlertUtil.ShowQuestion(ShogidokoroMac.Properties.Resources.Confirm, ShogidokoroMac.Properties.Resources.EngineAlreadyRegistered, ShogidokoroMac.Properties.Resources.Yes, ShogidokoroMac.Properties.Resources.No);
					// 1000 is AppKit's return value for the first alert button; any other answer
					// cancels the add.
					if (response == 1000) {
						// 警告に対して「はい」
						using (NSWindowController wc = StoryboardUtil.GetWindowController("EngineSuffix")) {
							NSWindow w = wc.Window;
							EngineSuffixViewController vc = w.ContentViewController as EngineSuffixViewController;
							vc.Init(engineList, -1, true, path);
							int result = (int)NSApplication.SharedApplication.RunModalForWindow(w);
							w.Close();
							// A result of 2 abandons the add; any other result takes the suffix
							// typed in the dialog.
							if (result == 2) {
								return;
							}
							newEngineSuffix = vc.newSuffix;
							break;
						}
					} else {
						// 警告に対して「いいえ」
						return;
					}
				}
			}
			newEnginePath = path;

			// With isConfigure false, the "usiok" reply takes the registration branch, as long as
			// addTimer is still valid.
			isConfigure = false;
			usiEngineName = "";
			usiAuthor = "";
			// The table and buttons stay disabled while the engine runs, so the selection cannot
			// change under the pending reply.
			EnableButtons(false, false);
			engineTableView.Enabled = false;

			// 別プロセスを起動
			if (TaskUtil.StartTask(ref task, newEnginePath, this, "GetDataFromTask:")) {
				taskBuffer = new TaskBuffer(task);

				// 登録中の表示と「00:00」を表示
				registerLabel.Hidden = false;
				timerLabel.StringValue = "00:00";
				timerLabel.Hidden = false;
				cancelButton.Hidden = false;

				// 時計をスタート
				timerCount = 0;
				TimerUtil.Start(ref addTimer, true, 1, addTimer_Tick);

				// usiを送信
				TaskUtil.SendToEngine(task, "usi");
			} else {
				// ボタンを活性化
				engineTableView.Enabled = true;
				EnableButtons(true, engineTableView.SelectedRow != -1);
			}
		}

		/// <summary>
		/// ボタンを活性化あるいは非活性化する
		/// </summary>
		/// <param name="enableAdd">Enable add.</param>
		/// <param name="enableOthers">Enable others.</param>
		void EnableButtons(bool enableAdd, bool enableOthers)
		{
			addButton.Enabled = enableAdd;
			deleteButton.Enabled = enableOthers;
			configureButton.Enabled = enableOthers;
			suffixButton.Enabled = enableOthers;
			duplicateButton.Enabled = enableOthers;
		}

		// 登録をキャンセルボタンのIBAction
		partial void cancelButton_Click(NSObject sender)
		{
			TimerUtil.Stop(ref addTimer);
			try {
				if (task != null && task.IsRunning) {
					TaskUtil.RemoveTask(task, this); // セレクタを戻す
					task.Terminate();
					task.WaitUntilExit();
				}
			} catch (Exception) {
			}
			registerLabel.Hidden = true;
			timerLabel.Hidden = true;
			cancelButton.Hidden = true;
			engineTableView.Enabled = true;
			EnableButtons(true, engineTableView.SelectedRow != -1);
		}

		// 閉じるボタンのIBAction
		partial void closeButton_Click(NSObject sender)
		{
			// Ends the modal run loop this window was shown in.
			NSApplication.SharedApplication.StopModal();
		}

		// 設定変更ボタンのIBAction
		partial void configureButton_Click(NSObject sender)
		{
			// エンジンを取り出す
			if (engineTableView.SelectedRow == -1) {
				return;
			}
			// Set before the existence check; a missing file removes the entry and starts no
			// process.
			isConfigure = true;
			Engine engine = engineList[(int)engineTableView.SelectedRow];
			if (!File.Exists(engine.Path)) {
				string message = string.Format(ShogidokoroMac.Properties.Resources.EngineNotExist, engine.NameWithSuffix);
				AlertUtil.ShowStop(ShogidokoroMac.Properties.Resources.Stop, message);
				engineList.RemoveAt((int)engineTableView.SelectedRow);
				engineTableView.ReloadData();
				return;
			}
			usiEngineName = "";
			usiAuthor = "";
			// Clearing the option lines keeps lines from an earlier run out of the list given to
			// MakeOptionList.
			optionStrList.Clear();

			EnableButtons(false, false);
			engineTableView.Enabled = false;

			// 別プロセスを起動
			if (TaskUtil.StartTask(ref task, engine.Path, this, "GetDataFromTask:")) {
				taskBuffer = new TaskBuffer(task);

				// usiを送信
				TaskUtil.SendToEngine(task, "usi");
			} else {
				// ボタンを活性化
				engineTableView.Enabled = true;
				EnableButtons(true, engineTableView.SelectedRow != -1);
			}
		}

		// 削除ボタンのIBAction
		partial void deleteButton_Click(NSObject sender)
		{
			// The removed index is no longer valid, so the selection is cleared before reloading.
			engineList.RemoveAt((int)engineTableView.SelectedRow);
			engineTableView.DeselectAll(sender);
			engineTableView.ReloadData();
		}

		// 複製ボタンのIBAction
		partial void duplicateButton_Click(NSObject sender)
		{
			if (engineTableView.SelectedRow == -1) {
				return;
			}
			Engine engine = engineList[(int)engineTableView.SelectedRow];
			if (!File.Exists(engine.Path)) {
				string message = string.Format(ShogidokoroMac.Properties.Resources.EngineNotExist, engine.NameWithSuffix);
				AlertUtil.ShowStop(ShogidokoroMac.Properties.Resources.Stop, message);
				engineList.RemoveAt((int)engineTableView.SelectedRow);
				engineTableView.ReloadData();
				return;
			}
			using (NSWindowController wc = StoryboardUtil.GetWindowController("EngineSuffix")) {
				NSWindow w = wc.Window;
				EngineSuffixViewController vc = w.ContentViewController as EngineSuffixViewController;
				// Only a response of 1 adds a copy of the selected engine with the new suffix.
				vc.Init(engineList, -1, false, engine.Path);
				int response = (int)NSApplication.SharedApplication.RunModalForWindow(w);
				w.Close();
				if (response == 1) {
					Engine engine2 = new Engine(engine, vc.newSuffix);
					engineList.Add(engine2);
					SetupTableView();
					// Returns once the copy's row is selected after sorting.
					for (int i = 0; i < engineList.Count; i++) {
						if (engineList [i].Path.Equals(engine2.Path) && engineList [i].Suffix.Equals(engine2.Suffix)) {
							engineTableView.SelectRow(i, false);
							return;
						}
					}
				}
			}
		}

		// 追記ボタンのIBAction
		partial void suffixButton_Click(NSObject sender)
		{
			Engine engine = engineList[(int)engineTableView.SelectedRow];
			using (NSWindowController wc = StoryboardUtil.GetWindowController("EngineSuffix")) {
				NSWindow w = wc.Window;
				(w.ContentViewController as EngineSuffixViewController).Init(engineList, (int)engineTableView.SelectedRow, false, engine.Path);
				int response = (int)NSApplication.SharedApplication.RunModalForWindow(w);
				w.Close();
				if (response == 1) {
					// The row index is read before ReloadData and selected again afterwards, so
					// the same row stays selected.
					int row = (int)engineTableView.SelectedRow;
					engineTableView.ReloadData();
					engineTableView.SelectRow(row, false);
				}
			}
		}
	}
}
