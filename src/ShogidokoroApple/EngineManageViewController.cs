/*
 * Edits the shared Engine list: it can add an executable, open a registered engine's USI option
 * window, duplicate an entry under a new suffix, change a suffix and delete an entry. Add and
 * configure both start the engine through TaskUtil, send "usi" and parse the reply line by line in
 * ReceiveFromTask. The "usiok" line ends the exchange: isConfigure decides whether the USIOption
 * window opens or a new Engine is appended, and the engine is then sent "quit". During add, a
 * repeating timer updates an elapsed-time label, and the timer also marks the add as still wanted.
 * The table reads the same list through EngineTableViewDataSource and EngineTableViewDelegate, so
 * Init must supply it before the view first appears.
 */
using Foundation;
using AppKit;
using ShogidokoroApple.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ShogidokoroApple
{
	[Register("EngineManageViewController")]
	public class EngineManageViewController : NSViewController
	{
		[Outlet]
		private NSButton addButton { get; set; }

		[Outlet]
		private NSButton cancelButton { get; set; }

		[Outlet]
		private NSButton configureButton { get; set; }

		[Outlet]
		private NSButton deleteButton { get; set; }

		[Outlet]
		private NSButton duplicateButton { get; set; }

		[Outlet]
		private NSTableView engineTableView { get; set; }

		[Outlet]
		private NSTextField registerLabel { get; set; }

		[Outlet]
		private NSButton suffixButton { get; set; }

		[Outlet]
		private NSTextField suffixLabel { get; set; }

		[Outlet]
		private NSTextField timerLabel { get; set; }

		// エンジンリストのデータ
		private List<Engine> engineList;

		// エンジン登録用のタスクと、開いて読み込んでいる途中の文字列
		private NSTask? task;
		/// <summary>
		/// A new TaskBuffer is created each time a task is started successfully, and
		/// GetDataFromTask reads the engine's output through it.
		/// </summary>
		private TaskBuffer taskBuffer;

		// 「追加」か「設定」か（コマンド送信が違う）
		private bool isConfigure;

		// 登録中のタイマーのカウント
		private int timerCount;

		// 登録中のタイマー（初期値なし）
		private NSTimer? addTimer;

		// オプションのリスト
		private List<string> optionStrList = new List<string>();

		// エンジンのUSIの名前と作者
		private string usiEngineName = "";
		/// <summary>
		/// The name and author are reset to "" before each start. If the engine never sends id
		/// lines, a newly added Engine gets empty values.
		/// </summary>
		private string usiAuthor = "";

		// エンジンの名前の末尾
		private string newEngineSuffix = "";

		// 新規エンジンの起動パス
		private string newEnginePath = "";

		// 最初に表示したか
		private bool firstAppear = true;

		public EngineManageViewController(IntPtr handle) : base(handle)
		{
		}

		// 初期設定
		public void Init(List<Engine> list)
		{
			engineList = list;
		}

		public override void ViewWillAppear()
		{
			base.ViewWillAppear();

			// The table is wired only on the first appearance, so later appearances return early
			// and the DoubleClick handler is never attached twice.
			if (firstAppear)
			{
				firstAppear = false;
			}
			else
			{
				return;
			}

			// The data source and the delegate hold the same engineList object as this controller,
			// so ReloadData reflects direct changes to the list.
			EngineTableViewDataSource dataSource = new EngineTableViewDataSource(engineList);
			engineTableView.DataSource = dataSource;
			engineTableView.Delegate = new EngineTableViewDelegate(dataSource, this);
			engineTableView.DoubleClick += engineTableView_DoubleClick!;
		}

		private void SetupTableView()
		{
			// Sorting can move entries, so callers find a new entry again by path and suffix
			// rather than by its insertion index.
			engineList.Sort();
			engineTableView.ReloadData();
		}

		// エンジン登録用のタイマーが刻んだ
		private void addTimer_Tick(NSTimer timer)
		{
			timerCount++;
			// The count is treated as seconds. For example, 75 gives "01:15", and 3700 gives
			// "61:40" because the minutes come from TotalMinutes.
			TimeSpan ts = new TimeSpan(0, 0, timerCount);
			timerLabel.StringValue = $"{(int)ts.TotalMinutes:D2}:{ts.Seconds:D2}";
		}

		public void EngineSelectionDidChange()
		{
			// Add stays enabled, and the other buttons are enabled only when a row is selected; -1
			// means no selection.
			EnableButtons(true, (engineTableView.SelectedRow != -1));
			if (engineTableView.SelectedRow != -1)
			{
				suffixLabel.StringValue = string.Format(Resources.EngineSuffix, engineList[(int)engineTableView.SelectedRow].Suffix);
			}
			else
			{
				suffixLabel.StringValue = string.Format(Resources.EngineSuffix, "");
			}
		}

		private void engineTableView_DoubleClick(object sender, EventArgs e)
		{
			// A double-click runs the same path as the configure button, with a null sender.
			configureButton_Click(null!);
		}

		// Addボタン以外のボタンを有効・無効にする
		private void EnableButtons(bool enableAdd, bool enableOthers)
		{
			addButton.Enabled = enableAdd;
			deleteButton.Enabled = enableOthers;
			configureButton.Enabled = enableOthers;
			suffixButton.Enabled = enableOthers;
			duplicateButton.Enabled = enableOthers;
		}

		// タスクからデータを受け取る
		[Export("GetDataFromTask:")]
		private void GetDataFromTask(NSNotification notification)
		{
			if (task == null)
			{
				return;
			}

			// If the engine process has ended, the task is detached from this controller through
			// TaskUtil.RemoveTask and nothing is parsed.
			if (!task.IsRunning)
			{
				TaskUtil.RemoveTask(task, this);
				return;
			}

			// 1行ずつに分解して処理する
			string commandLine;
			// Only when GetString yields text is it split on "\n", with empty pieces dropped, and
			// each line is handled in order.
			if (taskBuffer.GetString(notification, out commandLine))
			{
				string[] commandArray = commandLine.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
				foreach (string command in commandArray)
				{
					ReceiveFromTask(command);
				}
			}
		}

		// タスクからのデータ受信
		private void ReceiveFromTask(string line)
		{
			// Every received line is written to the debug log with the "<C:" prefix.
			DebugUtil.AppendLogText("<C:" + line);
			if (line.StartsWith("id name "))
			{
				// The slice keeps the text after the prefix, so "id name Foo 1.0" stores "Foo
				// 1.0".
				usiEngineName = line["id name ".Length..];
			}
			else if (line.StartsWith("id author "))
			{
				usiAuthor = line["id author ".Length..];
			}
			else if (line.StartsWith("option "))
			{
				// Option lines are only collected here and are parsed when "usiok" arrives.
				optionStrList.Add(line);    // 一旦記録しておく
			}
			else if (line.Equals("usiok"))
			{
				// 「設定」か「追加」か
				if (isConfigure)
				{
					// The configure branch uses the row that was selected when configuration
					// started. While the engine runs, the table is disabled, so the selection
					// cannot change.
					Engine engine = engineList[(int)engineTableView.SelectedRow];
					List<USIOption> optionList = engine.MakeOptionList(optionStrList);

					// オプションの設定画面を開く
					using (NSWindowController windowController = StoryboardUtil.GetWindowController("USIOption")!)
					{
						// The option window receives the running task and the engine.
						// RunModalForWindow blocks until that window stops the modal session, and
						// only then is the window closed here.
						NSWindow uSIOptionWindow = windowController.Window!;
						(uSIOptionWindow.ContentViewController as USIOptionViewController)!.Init(optionList, task!, engine);

						// モーダル表示
						NSApplication.SharedApplication.RunModalForWindow(uSIOptionWindow);

						// 確定処理も柔軟に行いたいのでOKボタン等の処理は行わせないでこっちで処理する
						uSIOptionWindow.Close();
					}

					// 名前、作者を更新（設定の場合は基本的に同じだが、やり直しなどで変わる場合がある）
					if (!usiEngineName.Equals(engine.Name))
					{
						engine.Name = usiEngineName;
					}
					if (!usiAuthor.Equals(engine.Author))
					{
						engine.Author = usiAuthor;
					}
				}
				else if (TimerUtil.IsValid(addTimer))
				{
					// タイマー停止
					TimerUtil.Stop(ref addTimer);

					// リストに最後に追加
					Engine newEngine = new Engine(usiEngineName, newEngineSuffix, usiAuthor, newEnginePath);
					engineList.Add(newEngine);

					// TableViewにリストを再セットする
					SetupTableView();

					// 追加したリストのインデックスを選択し表示する
					for (int i = 0; i < engineList.Count; i++)
					{
						// After SetupTableView has sorted the list, the new entry is found again
						// by matching both its path and its suffix, then selected and scrolled
						// into view.
						if (engineList[i].Path!.Equals(newEngine.Path) && engineList[i].Suffix!.Equals(newEngine.Suffix))
						{
							engineTableView.SelectRow(i, false);
							engineTableView.ScrollRowToVisible(i);
							break;
						}
					}

					// 正常登録メッセージを表示
					AlertUtil.Show(Resources.Confirm, string.Format(Resources.EngineRegistered, newEngine.NameWithSuffix));

					// ラベル・ボタン類を非表示にする
					registerLabel.Hidden = true;
					timerLabel.Hidden = true;
					cancelButton.Hidden = true;
				}

				// In either branch, the engine is told to quit if it is still running.
				if ((task != null) && task.IsRunning)
				{
					TaskUtil.SendToEngine(task, "quit");
				}

				// This re-enables the table and the buttons that were disabled when the task was
				// started.
				engineTableView.Enabled = true;
				EnableButtons(true, engineTableView.SelectedRow != -1);
			}
		}

		// ウインドウが閉じた
		public override void ViewDidDisappear()
		{
			base.ViewDidDisappear();
			// When a modal window is open, the whole cleanup below is skipped, so the timer, the
			// task and the list order are left as they are.
			if (NSApplication.SharedApplication.ModalWindow != null)
			{
				// modalの別ウインドウが出ているときは何もしない
				return;
			}

			// タイマー停止
			if (TimerUtil.IsValid(addTimer))
			{
				TimerUtil.Stop(ref addTimer);
			}

			// A running engine is detached, terminated and waited for. Any exception raised on the
			// way is ignored so that closing can continue.
			try
			{
				if ((task != null) && task.IsRunning)
				{
					TaskUtil.RemoveTask(task, this);
					task.Terminate();
					task.WaitUntilExit();
				}
			}
			catch (Exception)
			{
			}

			// リストのソートを戻しておく
			engineList.Sort();
		}

		[Action("addButton_Click:")]
		private void addButton_Click(NSObject sender)
		{
			// ファイルを開くダイアログを出す
			using (NSOpenPanel openPanel = PanelUtil.GetOpenPanel(true, Resources.ChooseEngine, null, null)!)
			{
				if (openPanel.RunModal() == 0)
				{
					// キャンセルのときは何もしない
					return;
				}

				// 接尾辞のリセット
				newEngineSuffix = "";

				// 登録しようとしているエンジンが登録済みかどうか
				foreach (Engine engine in engineList)
				{
					// Only the first entry whose path matches the chosen file is considered,
					// because of the break below. Answering no, or cancelling the suffix dialog,
					// abandons the add before any task starts.
					if (engine.Path!.Equals(openPanel.Url!.Path))
					{
						if (AlertUtil.ShowQuestion(
						Resources.Confirm,
						Resources.EngineAlreadyRegistered,
						Resources.Yes,
						Resources.No) == ((nint)(long)NSAlertButtonReturn.First))
						{
							// 接尾辞を求める
							using (NSWindowController windowController = StoryboardUtil.GetWindowController("EngineSuffix")!)
							{
								NSWindow uSIOptionWindow = windowController.Window!;
								EngineSuffixViewController osc = uSIOptionWindow.ContentViewController as EngineSuffixViewController;
								osc.Init(engineList, -1, true, openPanel.Url.Path);
								int result = (int)NSApplication.SharedApplication.RunModalForWindow(uSIOptionWindow);
								uSIOptionWindow.Close();

								if (result == 2)
								{
									// キャンセルした場合
									return;
								}
								// The suffix entered in the dialog becomes the suffix of the
								// Engine created on "usiok".
								newEngineSuffix = osc.newSuffix;
							}
						}
						else
						{
							return;
						}
						break;
					}
				}

				// 起動パスを決める
				newEnginePath = openPanel.Url.Path;
			}

			// コマンド送信を初期設定にする
			isConfigure = false;

			// 起動するエンジンのUSIの名前をなしにしておき、USIの応答がなければ初期登録をしないように
			usiEngineName = "";
			usiAuthor = "";

			// コマンドを送信して情報を受信する
			EnableButtons(false, false);
			engineTableView.Enabled = false;
			// When StartTask succeeds, the progress label, the timer label and the cancel button
			// are shown, the count is reset, the timer is started and "usi" is sent. When it
			// fails, the table and buttons are restored.
			if (TaskUtil.StartTask(ref task, newEnginePath, this, "GetDataFromTask:"))
			{
				taskBuffer = new TaskBuffer(task!);
				registerLabel.Hidden = false;
				timerLabel.StringValue = "00:00";
				timerLabel.Hidden = false;
				cancelButton.Hidden = false;
				timerCount = 0;
				// addTimer_Tick counts each tick as one second in the label, and its validity is
				// what allows "usiok" to add the engine.
				TimerUtil.Start(ref addTimer!, true, 1, addTimer_Tick);
				TaskUtil.SendToEngine(task!, "usi");
			}
			else
			{
				// 起動に失敗した場合
				engineTableView.Enabled = true;
				EnableButtons(true, (engineTableView.SelectedRow != -1));
			}
		}

		[Action("cancelButton_Click:")]
		private void cancelButton_Click(NSObject sender)
		{
			// 「usiok」が返ってこなかった場合
			TimerUtil.Stop(ref addTimer);

			try
			{
				if ((task != null) && task.IsRunning)
				{
					TaskUtil.RemoveTask(task, this);
					task.Terminate();
					task.WaitUntilExit();
				}
			}
			catch (Exception)
			{
			}

			registerLabel.Hidden = true;
			timerLabel.Hidden = true;
			cancelButton.Hidden = true;
			engineTableView.Enabled = true;
			EnableButtons(true, engineTableView.SelectedRow != -1);
		}

		[Action("closeButton_Click:")]
		private void closeButton_Click(NSObject sender)
		{
			NSApplication.SharedApplication.StopModal();
		}

		[Action("configureButton_Click:")]
		private void configureButton_Click(NSObject sender)
		{
			if (engineTableView.SelectedRow == -1)
			{
				return;
			}

			// コマンド送信を設定にする
			isConfigure = true;

			// コマンドを送信して情報を受信する
			Engine engine = engineList[(int)engineTableView.SelectedRow];
			// A missing executable is reported, and its entry is removed from the list at once.
			if (!System.IO.File.Exists(engine.Path))
			{
				// 起動パスが存在しない場合
				string messageStr = string.Format(Resources.EngineNotExist, engine.NameWithSuffix);
				AlertUtil.ShowStop(Resources.Stop, messageStr);
				engineList.RemoveAt((int)engineTableView.SelectedRow);
				engineTableView.ReloadData();
				return;
			}

			// 設定に必要な情報を初期化しておく
			usiEngineName = "";
			usiAuthor = "";
			// The option lines are cleared so that lines from an earlier session are not passed to
			// MakeOptionList.
			optionStrList.Clear();

			EnableButtons(false, false);
			engineTableView.Enabled = false;
			// Unlike add, configure shows no timer or cancel button; the table stays disabled
			// until "usiok" arrives.
			if (TaskUtil.StartTask(ref task, engine.Path!, this, "GetDataFromTask:"))
			{
				taskBuffer = new TaskBuffer(task!);
				TaskUtil.SendToEngine(task!, "usi");
			}
			else
			{
				// 起動に失敗した場合
				engineTableView.Enabled = true;
				EnableButtons(true, (engineTableView.SelectedRow != -1));
			}
		}

		[Action("deleteButton_Click:")]
		private void deleteButton_Click(NSObject sender)
		{
			// EnableButtons disables this button when no row is selected. The entry is removed
			// without confirmation and the selection is cleared.
			engineList.RemoveAt((int)engineTableView.SelectedRow);
			engineTableView.DeselectAll(sender);
			engineTableView.ReloadData();
		}

		[Action("duplicateButton_Click:")]
		private void duplicateButton_Click(NSObject sender)
		{
			// 状況チェック
			if (engineTableView.SelectedRow == -1)
			{
				return;
			}

			Engine engine = engineList[(int)engineTableView.SelectedRow];
			if (!File.Exists((engine.Path!)))
			{
				string messageStr = string.Format(Resources.EngineNotExist, engine.NameWithSuffix);
				AlertUtil.ShowStop(Resources.Stop, messageStr);
				engineList.RemoveAt((int)engineTableView.SelectedRow);
				engineTableView.ReloadData();
				return;
			}

			// 接尾辞を付けて同じエンジンをリストに登録する
			using (NSWindowController windowController = StoryboardUtil.GetWindowController("EngineSuffix")!)
			{
				NSWindow uSIOptionWindow = windowController.Window!;
				EngineSuffixViewController osc = uSIOptionWindow.ContentViewController as EngineSuffixViewController;
				osc.Init(engineList, -1, false, engine.Path);
				int result = (int)NSApplication.SharedApplication.RunModalForWindow(uSIOptionWindow);
				uSIOptionWindow.Close();

				// On OK, a copy of the engine with the new suffix is appended, the list is sorted,
				// and the copy is selected by matching path and suffix.
				if (result == (int)NSModalResponse.OK)
				{
					Engine newEngine = new Engine(engine, osc.newSuffix);
					engineList.Add(newEngine);

					// TableViewにリストを再セットする
					SetupTableView();

					// 追加したリストのインデックスを選択し表示する
					for (int i = 0; i < engineList.Count; i++)
					{
						if (engineList[i].Path!.Equals(newEngine.Path) && engineList[i].Suffix!.Equals(newEngine.Suffix))
						{
							engineTableView.SelectRow(i, false);
							break;
						}
					}
				}
			}
		}

		[Action("suffixButton_Click:")]
		private void suffixButton_Click(NSObject sender)
		{
			Engine engine = engineList[(int)engineTableView.SelectedRow];
			using (NSWindowController windowController = StoryboardUtil.GetWindowController("EngineSuffix")!)
			{
				NSWindow uSIOptionWindow = windowController.Window!;
				EngineSuffixViewController osc = uSIOptionWindow.ContentViewController as EngineSuffixViewController;
				// The selected index is passed to the dialog. On OK, the table is reloaded and the
				// same index is reselected; the list is not re-sorted here.
				osc.Init(engineList, (int)engineTableView.SelectedRow, false, engine.Path);
				int result = (int)NSApplication.SharedApplication.RunModalForWindow(uSIOptionWindow);
				uSIOptionWindow.Close();

				if (result == (int)NSModalResponse.OK)
				{
					int index = (int)engineTableView.SelectedRow;
					engineTableView.ReloadData();
					engineTableView.SelectRow(index, false);
				}
			}
		}

		private void ReleaseDesignerOutlets()
		{
			if (addButton != null)
			{
				addButton.Dispose();
				addButton = null;
			}

			if (cancelButton != null)
			{
				cancelButton.Dispose();
				cancelButton = null;
			}

			if (configureButton != null)
			{
				configureButton.Dispose();
				configureButton = null;
			}

			if (deleteButton != null)
			{
				deleteButton.Dispose();
				deleteButton = null;
			}

			if (engineTableView != null)
			{
				engineTableView.Dispose();
				engineTableView = null;
			}

			if (registerLabel != null)
			{
				registerLabel.Dispose();
				registerLabel = null;
			}

			if (suffixButton != null)
			{
				suffixButton.Dispose();
				suffixButton = null;
			}

			if (suffixLabel != null)
			{
				suffixLabel.Dispose();
				suffixLabel = null;
			}

			if (timerLabel != null)
			{
				timerLabel.Dispose();
				timerLabel = null;
			}

			if (duplicateButton != null)
			{
				duplicateButton.Dispose();
				duplicateButton = null;
			}
		}
	}

	// EngineManageViewControllerのリストのデータ
	public class EngineTableViewDataSource : NSTableViewDataSource
	{
		/// <summary>
		/// The field is public because EngineTableViewDelegate reads rows from it.
		/// </summary>
		public List<Engine> engineList;

		public EngineTableViewDataSource(List<Engine> list)
		{
			engineList = list;
		}

		public override nint GetRowCount(NSTableView tableView)
		{
			return engineList.Count;
		}
	}

	// EngineManageViewControllerのリストのデリゲート
	public class EngineTableViewDelegate : NSTableViewDelegate
	{
		private EngineTableViewDataSource dataSource;
		private EngineManageViewController engineManageViewController;

		public EngineTableViewDelegate(EngineTableViewDataSource source, EngineManageViewController controller)
		{
			dataSource = source;
			engineManageViewController = controller;
		}

		public override NSView? GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
		{
			// Cell views are reused by column identifier. Only the "EngineName" column is filled,
			// with the name plus suffix and the path as tooltip; other columns get null.
			NSTableCellView? cell = (NSTableCellView)tableView.MakeView(tableColumn.Identifier, this);
			if (tableColumn.Identifier == "EngineName")
			{
				cell.TextField!.StringValue = dataSource.engineList[(int)row].NameWithSuffix;
				cell.ToolTip = dataSource.engineList[(int)row].Path;
				return cell;
			}
			return null;
		}

		public override void SelectionDidChange(NSNotification notification)
		{
			// Each selection change is forwarded to the controller, which updates the buttons and
			// the suffix label.
			engineManageViewController.EngineSelectionDidChange();
		}
	}
}
