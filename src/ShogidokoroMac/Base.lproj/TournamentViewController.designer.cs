namespace ShogidokoroMac.Base.lproj {
	[Foundation.Register ("TournamentViewController")]
	public class TournamentViewController : AppKit.NSViewController {
		public MatchInfo matchInfo;
		private TournamentPref tournamentPref;
		private SeparateTimePref separateTimePref;
		private MatchOptionPref matchOptionPref;
		private AutoSavePref autoSavePref;

		private UpDownViewController seriesController;
		private SeparateTimeViewController separateTimeControl;
		private MatchOptionViewController matchOptionControl;
		private AutoSaveViewController autoSaveControl;

		private System.Collections.Generic.List<Engine> engineList;
		private System.Collections.Generic.List<Engine> participantEngineList;
		private System.Collections.Generic.List<System.Collections.Generic.List<TournamentPair>> roundList;
		private Engine gauntletEngine;

		private Foundation.NSTask task;
		private TaskBuffer taskBuffer;
		private bool configureGauntlet;
		private bool gauntletEngineDeleted;
		private AppKit.NSButton checkedTournamentRadioButton;

		private System.Collections.Generic.List<Engine> availableEngineList = new System.Collections.Generic.List<Engine> ();
		private System.Collections.Generic.List<string> roundNumberList = new System.Collections.Generic.List<string> ();
		private System.Collections.Generic.List<string> optionStrList = new System.Collections.Generic.List<string> ();

		private string usiEngineName = "";
		private string usiAuthor = "";

		private bool firstAppear = true;

		// コンストラクタ
		public TournamentViewController (System.IntPtr handle) : base (handle)
		{
		}

		// 初期化
		// 変数のセットアップはココで行い、コントローラのセットアップは
		// ViewWillAppear() で行う。
		public void Init (TournamentPref pref, SeparateTimePref tPref, MatchOptionPref oPref, AutoSavePref savePref,
			System.Collections.Generic.List<Engine> eList, System.Collections.Generic.List<Engine> pList,
			System.Collections.Generic.List<System.Collections.Generic.List<TournamentPair>> rList)
		{
			matchInfo = new MatchInfo ();

			tournamentPref = pref;
			separateTimePref = tPref;
			matchOptionPref = oPref;
			autoSavePref = savePref;

			engineList = eList;
			participantEngineList = pList;
			roundList = rList;
		}

		public override void ViewWillAppear ()
		{
			base.ViewWillAppear ();

			// なぜか ViewWillAppear() が複数回よばれてしまう。
			// この対策をしないと、ドラッグ＆ドロップできるのは
			// １回だけになってしまう。
			if (firstAppear) {
				firstAppear = false;
			} else {
				return;
			}

			// 画像のセットアップ
			var mainBundle = Foundation.NSBundle.MainBundle;
			addEngineButton.Image = new AppKit.NSImage (mainBundle.PathForResource ("icons/downArrow", "png"));
			removeEngineButton.Image = new AppKit.NSImage (mainBundle.PathForResource ("icons/upArrow", "png"));
			upButton.Image = new AppKit.NSImage (mainBundle.PathForResource ("icons/upArrow", "png"));
			downButton.Image = new AppKit.NSImage (mainBundle.PathForResource ("icons/downArrow", "png"));

			// 各コントローラのセットアップ
			enginePopUpButton.Action = new ObjCRuntime.Selector ("enginePopUpButton_SelectedIndexChanged:");
			enginePopUpButton.Target = this;

			var s = typeof(Engine).FullName;
			availableEngineTableView.RegisterForDraggedTypes (new string[] { s });
			participantEngineTableView.RegisterForDraggedTypes (new string[] { s });
			var availableDataSource
			= new TournamentEngineTableViewDataSource (availableEngineList, this, true, s);
			availableEngineTableView.DataSource = availableDataSource;
			availableEngineTableView.Delegate = new TournamentEngineTableViewDelegate (availableDataSource, this);
			var participantDataSource
			= new TournamentEngineTableViewDataSource (participantEngineList, this, false, s);
			participantEngineTableView.DataSource = participantDataSource;
			participantEngineTableView.Delegate = new TournamentEngineTableViewDelegate (participantDataSource, this);
			availableDataSource.SetAnotherDataSource (participantDataSource);
			participantDataSource.SetAnotherDataSource (availableDataSource);

			var roundDataSource = new RoundTableViewDataSource (roundNumberList);
			roundTableView.DataSource = roundDataSource;
			roundTableView.Delegate = new RoundTableViewDelegate (roundDataSource, this, null);

			pairTableView.DataSource = new PairTableViewDataSource (roundList, this, null);
			pairTableView.Delegate = new PairTableViewDelegate (this, null);

			// Round-Robin or Gauntlet
			if (tournamentPref.IsRoundRobin) {
				roundRobinRadioButton.State = AppKit.NSCellStateValue.On;
			} else {
				gauntletRadioButton.State = AppKit.NSCellStateValue.On;
				tournamentRadioButtons_CheckedChanged (gauntletRadioButton);
			}

			// 登録エンジンにより各コントローラのロック状態を変更
			if (engineList.Count > 0) {
				var selectedIndex = PopUpButtonUtil.SetupEnginePopUpButton (enginePopUpButton,
				                    engineList, tournamentPref.GauntletEngine.Path, tournamentPref.GauntletEngine.Suffix);
				if (gauntletRadioButton.State == AppKit.NSCellStateValue.On) {
					gauntletEngine = engineList [selectedIndex];
					enginePopUpButton.Enabled = true;
					configureButton.Enabled = true;
				}
			} else {
				roundRobinRadioButton.Enabled = false;
				gauntletRadioButton.Enabled = false;
				enginePopUpButton.Enabled = false;
				configureButton.Enabled = false;
			}

			// Engineの設定状態により各コントローラのロック状態を変更
			SetupBothTableView ();

			seriesController = StoryboardUtil.GetUpDownViewController ();
			seriesController.Init (seriesContainer, tournamentPref.SeriesGames, 1, 9999);
			separateTimeControl = StoryboardUtil.GetViewController ("SeparateTime") as SeparateTimeViewController;
			separateTimeControl.Init (separateTimePref);
			timeContainer.AddSubview (separateTimeControl.View);
			matchOptionControl = StoryboardUtil.GetViewController ("MatchOption") as MatchOptionViewController;
			matchOptionControl.Init (matchOptionPref);
			matchOptionContainer.AddSubview (matchOptionControl.View);
			autoSaveControl = StoryboardUtil.GetViewController ("AutoSave") as AutoSaveViewController;
			autoSaveControl.Init (autoSavePref);
			autoSaveContainer.AddSubview (autoSaveControl.View);
			// Window をセンタリング
			View.Window.Center ();
		}

		private void SetupBothTableView ()
		{
			var tmpEngineList = new System.Collections.Generic.List<Engine> ();
			foreach (var engine in engineList) {
				// engineList から gauntletEngine を除外
				if (gauntletEngine == null || !gauntletEngine.Path.Equals (engine.Path)
				    || !gauntletEngine.Suffix.Equals (engine.Suffix)) {
					bool rejected = false;
					foreach (var rArg in tournamentPref.ParticipantEngineList) {
						// engineList から ParticipantEngine を除外
						if (rArg.Path.Equals (engine.Path) && rArg.Suffix.Equals (engine.Suffix)) {
							rejected = true;
							break;
						}
					}
					if (rejected) {
						// ParticipantEngine であれば tmpEngineList に格納
						tmpEngineList.Add (engine);
					} else {
						// ParticipantEngine でなければ availableEngineList に格納
						availableEngineList.Add (engine);
					}
				}
			}
			// participantEngineList を保存されていた順序で復元
			foreach (var rArg in tournamentPref.ParticipantEngineList) {
				foreach (var rEngine in tmpEngineList) {
					if (rEngine.Path.Equals (rArg.Path) && rEngine.Suffix.Equals (rArg.Suffix)) {
						participantEngineList.Add (rEngine);
						break;
					}
				}
			}

			availableEngineTableView.ReloadData ();
			participantEngineTableView.ReloadData ();

			// 対局単位のデータのセットアップ
			SetupTournament ();
		}

		public void EngineSelectionDidChange (bool isAvailable)
		{
			if (isAvailable) {
				var selected = availableEngineTableView.SelectedRow != -1;
				addEngineButton.Enabled = selected;
			} else {
				var selected = participantEngineTableView.SelectedRow != -1;
				removeEngineButton.Enabled = selected;
				configureButton2.Enabled = selected;
				upButton.Enabled = participantEngineTableView.SelectedRow > 0;
				downButton.Enabled = selected && participantEngineTableView.SelectedRow
				                     < participantEngineTableView.RowCount - 1;
			}
		}

		public void RoundSelectionDidChange ()
		{
			pairTableView.ReloadData ();
		}

		[Foundation.Export ("enginePopUpButton_SelectedIndexChanged:")]
		private void enginePopUpButton_SelectedIndexChanged (Foundation.NSNotification notification)
		{
			if (!enginePopUpButton.Enabled) {
				return;
			}
			var tmpEngine = gauntletEngine;
			gauntletEngine = engineList [(int)enginePopUpButton.IndexOfSelectedItem];
			DeleteEngineFromList (availableEngineList, gauntletEngine);
			DeleteEngineFromList (participantEngineList, gauntletEngine);
			if (!gauntletEngineDeleted) {
				if (!gauntletEngine.Path.Equals (tmpEngine.Path) || !gauntletEngine.Suffix.Equals (tmpEngine.Suffix)) {
					availableEngineList.Add (tmpEngine);
					availableEngineList.Sort ();
				}
			}
			availableEngineTableView.ReloadData ();
			participantEngineTableView.ReloadData ();

			// 対局単位のデータのセットアップ
			SetupTournament ();
		}

		private int DeleteEngineFromList (System.Collections.Generic.List<Engine> list, Engine deleteEngine)
		{
			var deletedIndex = -1;
			for (int i = 0; i < list.Count; i++) {
				Engine engine = list [i];
				if (engine.Path.Equals (deleteEngine.Path) && engine.Suffix.Equals (deleteEngine.Suffix)) {
					list.RemoveAt (i);
					deletedIndex = i;
					break;
				}
			}
			return deletedIndex;
		}

		private void DeleteEngine (Engine engine)
		{
			var listCount = participantEngineList.Count;
			DeleteEngineFromList (participantEngineList, engine);
			if (participantEngineList.Count != listCount) {
				participantEngineTableView.ReloadData ();
			}
			var deletedIndex = DeleteEngineFromList (engineList, engine);
			enginePopUpButton.RemoveItem (deletedIndex);
			if (enginePopUpButton.ItemCount > 0) {
				gauntletEngineDeleted = true;
				enginePopUpButton.SelectItem (0);
				enginePopUpButton_SelectedIndexChanged (null);
				gauntletEngineDeleted = false;
				if (gauntletRadioButton.State == AppKit.NSCellStateValue.On) {
					gauntletEngine = engineList [(int)enginePopUpButton.IndexOfSelectedItem];
				}
			} else {
				roundRobinRadioButton.Enabled = false;
				gauntletRadioButton.Enabled = false;
				enginePopUpButton.Enabled = false;
				configureButton.Enabled = false;
			}

			// 対局単位のデータのセットアップ
			SetupTournament ();
		}

		public System.Collections.Generic.List<TournamentPair> GetCurrentPairList ()
		{
			if (roundTableView.SelectedRow >= 0 && roundTableView.SelectedRow < roundList.Count) {
				return roundList [(int)roundTableView.SelectedRow];
			}
			return null;
		}

		// 対局単位のデータのセットアップ
		public void SetupTournament ()
		{
			roundList.Clear ();
			roundNumberList.Clear ();
			if (roundRobinRadioButton.State == AppKit.NSCellStateValue.On) {
				MakeRoundRobinPair ();
			} else {
				MakeGauntletPair ();
			}
		}

		private void MakeRoundRobinPair ()
		{
			// 選択エンジンが２つ未満の場合は何もしない
			if (participantEngineList.Count < 2) {
				roundTableView.ReloadData ();
				pairTableView.ReloadData ();
				return ;
			}

			// エンジンリストの作成。
			// 参加者が奇数の場合は None エンジンを追加し、偶数にする。
			// この処理は round-robin のアルゴリズムを単純にするため。
			var engineList = new System.Collections.Generic.List<Engine> ();
			if ((participantEngineList.Count % 2) == 1) {
				engineList.Add (new Engine ());
			}
			foreach (var engine in participantEngineList) {
				engineList.Add (engine);
			}

			// round-robin pairing の部分
			var deltaNum = (engineList.Count - 2) / 2;
			var rouRobNum = engineList.Count - 1;
			for (var rouRobCnt = 0; rouRobCnt < rouRobNum; rouRobCnt++) {
				var roundStr = string.Format (ShogidokoroMac.Properties.Resources.Round, rouRobCnt + 1);
				roundNumberList.Add (roundStr);
				var lPairList = new System.Collections.Generic.List<TournamentPair> ();
				var indexList = new System.Collections.Generic.List<int> ();
				for (var i = 0; i < engineList.Count; i++) {
					var n = i;
					if (n > 0) {
						n -= (deltaNum * rouRobCnt) % rouRobNum;
						if (n <= 0) {
							n += rouRobNum;
						}
					}
					indexList.Add (n);
				}
				var gameCnt = 0;
				for (var i = 0; i < (engineList.Count / 2); i++) {
					// 参加者が奇数の場合は、ラウンド毎１回ダミー対局が含まれている。
					// ダミー対局は先手も後手も [None] なので、１つだけ判定すれば良い。
					if (i != 0 || participantEngineList.Count % 2 != 1) {
						var sentePos = 0;
						var gotePos = 0;
						if (i == 0) {
							sentePos = (rouRobCnt % 2 == 0) ? indexList [i] : indexList [engineList.Count - 1 - i];
							gotePos = (rouRobCnt % 2 == 0) ? indexList [engineList.Count - 1 - i] : indexList [i];
						} else {
							sentePos = indexList [i];
							gotePos = indexList [engineList.Count - 1 - i];
						}
						var sengine = engineList [sentePos];
						var gengine = engineList [gotePos];
						var pair = new TournamentPair (sengine, gengine, rouRobCnt, gameCnt);
						lPairList.Add (pair);
						gameCnt++;
					}
				}
				roundList.Add (lPairList);
			}
			roundTableView.ReloadData ();
			pairTableView.ReloadData ();

		}

		private void MakeGauntletPair ()
		{
			// 選択エンジンが０個の場合は何もしない
			if (participantEngineList.Count < 1) {
				roundTableView.ReloadData ();
				pairTableView.ReloadData ();
				return ;
			}

			var engineList = new System.Collections.Generic.List<Engine> ();
			foreach (var engine in participantEngineList) {
				engineList.Add (engine);
			}

			// Gauntletの部分
			for (var i = 0; i < engineList.Count; i++) {
				var roundStr = string.Format (ShogidokoroMac.Properties.Resources.Round, i + 1);
				roundNumberList.Add (roundStr);
				var pList = new System.Collections.Generic.List<TournamentPair> ();
				var sengine = (i % 2 == 0) ? gauntletEngine : engineList [i];
				var gengine = (i % 2 == 0) ? engineList [i] : gauntletEngine;
				var pair = new TournamentPair (sengine, gengine, i, 0);
				pList.Add (pair);
				roundList.Add (pList);
			}
			roundTableView.ReloadData ();
			pairTableView.ReloadData ();
		}

		public Engine GetGauntletEngine ()
		{
			return gauntletEngine;
		}

		private bool IsValid ()
		{
			// Engineが存在しない場合
			if (participantEngineTableView.RowCount == 0) {
				AlertUtil.ShowWarning (ShogidokoroMac.Properties.Resources.Warning
				                       , ShogidokoroMac.Properties.Resources.NoParticipant);
				return false;
			}
			// participant エンジンが１つの場合
			if (roundRobinRadioButton.State == AppKit.NSCellStateValue.On && participantEngineTableView.RowCount == 1) {
				AlertUtil.ShowWarning (ShogidokoroMac.Properties.Resources.Warning
				                       , ShogidokoroMac.Properties.Resources.OneParticipant);
				return false;
			}
			// Engineが実在しない場合
			if (gauntletRadioButton.State == AppKit.NSCellStateValue.On && !System.IO.File.Exists (gauntletEngine.Path)) {
				var errStr = string.Format (ShogidokoroMac.Properties.Resources.EngineNotExist
				                            , gauntletEngine.NameWithSuffix);
				AlertUtil.ShowStop (ShogidokoroMac.Properties.Resources.Stop, errStr);
				DeleteEngine (gauntletEngine);
				return false;
			}
			foreach (var engine in participantEngineList) {
				if (!System.IO.File.Exists (engine.Path)) {
					var errStr = string.Format (ShogidokoroMac.Properties.Resources.EngineNotExist
					                            , engine.NameWithSuffix);
					AlertUtil.ShowStop (ShogidokoroMac.Properties.Resources.Stop, errStr);
					DeleteEngine (engine);
					return false;
				}
			}
			if (!separateTimeControl.IsValid ()) {
				return false;
			}
			if (!autoSaveControl.IsValid ()) {
				return false;
			}
			return true;
		}

		private void Adopt ()
		{
			// コントロールから参照セットアップ
			tournamentPref.IsRoundRobin = roundRobinRadioButton.State == AppKit.NSCellStateValue.On;
			if (gauntletRadioButton.State == AppKit.NSCellStateValue.On) {
				tournamentPref.GauntletEngine = gauntletEngine;
			}
			tournamentPref.ParticipantEngineList.Clear ();
			foreach (var engine in participantEngineList) {
				tournamentPref.ParticipantEngineList.Add (new Engine (engine.Path, engine.Suffix));
			}
			tournamentPref.SeriesGames = (int)seriesController.GetValue ();
			separateTimeControl.Adopt ();
			separateTimePref.SetToMatchInfo (matchInfo);
			matchOptionControl.Adopt ();
			autoSaveControl.Adopt ();

			// MatchInfoのセットアップ
			tournamentPref.SetToMatchInfo (matchInfo);
			matchInfo.MatchType = MatchType.EngineToEngine;
			matchInfo.SentePlayerType = PlayerType.Engine;
			matchInfo.GotePlayerType = PlayerType.Engine;
			matchInfo.IsTournament = true;
			matchInfo.LeastTimePerMove = 1;
			matchInfo.StartTime = System.DateTime.Now;
		}

		// バックグラウンドプロセスからの通知を受けてメッセージを取得
		[Foundation.Export ("GetDataFromTask:")]
		private void GetDataFromTask (Foundation.NSNotification notification)
		{
			if (task == null) {
				return;
			}
			if (!task.IsRunning) {
				TaskUtil.RemoveTask (task, this);
				return;
			}
			string s;
			if (taskBuffer.GetString (notification, out s)) {
				foreach (var s2 in s.Split (new string[] { "\n" }, System.StringSplitOptions.RemoveEmptyEntries)) {
					ReceiveFromTask (s2);
				}
			}
		}

		void ReceiveFromTask (string line)
		{
			DebugUtil.AppendLogText ("<C:" + line);
			if (line.StartsWith ("id name ")) {
				usiEngineName = line.Substring ("id name ".Length);
			} else if (line.StartsWith ("id author ")) {
				usiAuthor = line.Substring ("id author ".Length);
			} else if (line.StartsWith ("option ")) {
				optionStrList.Add (line);
			} else if (line.Equals ("usiok")) {
				Engine engine = null;
				if (configureGauntlet) {
					engine = engineList [(int)enginePopUpButton.IndexOfSelectedItem];
				} else {
					engine = participantEngineList [(int)participantEngineTableView.SelectedRow];
				}
				// List<USIOption> にセット
				var optionList = engine.MakeOptionList (optionStrList);

				var childController = StoryboardUtil.GetWindowController ("USIOption");
				using (childController) {
					var childWin = childController.Window;
					var usiController = childWin.ContentViewController as USIOptionViewController;
					usiController.Init (optionList, task, engine);
					// ChildWindow の表示
					AppKit.NSApplication.SharedApplication.RunModalForWindow (childWin);
					childWin.Close ();
				}

				// エンジン名のセットアップ
				if (!usiEngineName.Equals (engine.Name)) {
					engine.Name = usiEngineName;
					if (configureGauntlet) {
						enginePopUpButton.ItemAtIndex (enginePopUpButton.IndexOfSelectedItem)
							.Title = engine.NameWithSuffix;
					} else {
						participantEngineTableView.ReloadData ();
						var gmEngine = engineList [(int)enginePopUpButton.IndexOfSelectedItem];
						if (gmEngine.Path.Equals (engine.Path) && gmEngine.Suffix.Equals (engine.Suffix)) {
							enginePopUpButton.ItemAtIndex (enginePopUpButton.IndexOfSelectedItem)
								.Title = engine.NameWithSuffix;
						}
					}
				}
				// エンジン作者のセットアップ
				if (!usiAuthor.Equals (engine.Author)) {
					engine.Author = usiAuthor;
				}
				// エンジン終了
				if (task != null && task.IsRunning) {
					TaskUtil.SendToEngine (task, "quit");
				}
				// "Configure" ボタンが押せるようになる
				configureButton.Enabled = gauntletRadioButton.State == AppKit.NSCellStateValue.On
				                          && enginePopUpButton.ItemCount > 0;
				configureButton2.Enabled = participantEngineTableView.SelectedRow != -1;
			}
		}

		public override void ViewDidDisappear ()
		{
			base.ViewDidDisappear ();
			// ウィンドウが Hide ではなくてほんとに Close されるのをまってプロセスを終了する
			// ことをしないとクラッシュする。
			if (AppKit.NSApplication.SharedApplication.ModalWindow != null) {
				return;
			}
			try {
				if (task != null && task.IsRunning) {
					TaskUtil.RemoveTask (task, this);
					task.Terminate ();
					task.WaitUntilExit ();
				}
			} catch (System.Exception) {
			}
		}

		// リソースの開放
		private void ReleaseDesignerOutlets ()
		{
			if (addEngineButton != null) {
				addEngineButton.Dispose ();
				addEngineButton = null;
			}
			if (autoSaveContainer != null) {
				autoSaveContainer.Dispose ();
				autoSaveContainer = null;
			}
			if (availableEngineTableView != null) {
				availableEngineTableView.Dispose ();
				availableEngineTableView = null;
			}
			if (configureButton != null) {
				configureButton.Dispose ();
				configureButton = null;
			}
			if (configureButton2 != null) {
				configureButton2.Dispose ();
				configureButton2 = null;
			}
			if (downButton != null) {
				downButton.Dispose ();
				downButton = null;
			}
			if (enginePopUpButton != null) {
				enginePopUpButton.Dispose ();
				enginePopUpButton = null;
			}
			if (gauntletRadioButton != null) {
				gauntletRadioButton.Dispose ();
				gauntletRadioButton = null;
			}
			if (matchOptionContainer != null) {
				matchOptionContainer.Dispose ();
				matchOptionContainer = null;
			}
			if (pairTableView != null) {
				pairTableView.Dispose ();
				pairTableView = null;
			}
			if (participantEngineTableView != null) {
				participantEngineTableView.Dispose ();
				participantEngineTableView = null;
			}
			if (removeEngineButton != null) {
				removeEngineButton.Dispose ();
				removeEngineButton = null;
			}
			if (roundRobinRadioButton != null) {
				roundRobinRadioButton.Dispose ();
				roundRobinRadioButton = null;
			}
			if (roundTableView != null) {
				roundTableView.Dispose ();
				roundTableView = null;
			}
			if (seriesContainer != null) {
				seriesContainer.Dispose ();
				seriesContainer = null;
			}
			if (timeContainer != null) {
				timeContainer.Dispose ();
				timeContainer = null;
			}
			if (upButton != null) {
				upButton.Dispose ();
				upButton = null;
			}
		}

		//--- Designer fields
		[Foundation.Outlet] AppKit.NSButton addEngineButton { get; set; }

		[Foundation.Outlet] AppKit.NSView autoSaveContainer { get; set; }
		[Foundation.Outlet] AppKit.NSTableView availableEngineTableView { get; set; }

		[Foundation.Outlet] AppKit.NSButton configureButton { get; set; }
		[Foundation.Outlet] AppKit.NSButton configureButton2 { get; set; }
		[Foundation.Outlet] AppKit.NSButton downButton { get; set; }
		[Foundation.Outlet] AppKit.NSPopUpButton enginePopUpButton { get; set; }
		[Foundation.Outlet] AppKit.NSButton gauntletRadioButton { get; set; }
		[Foundation.Outlet] AppKit.NSView matchOptionContainer { get; set; }
		[Foundation.Outlet] AppKit.NSTableView pairTableView { get; set; }
		[Foundation.Outlet] AppKit.NSTableView participantEngineTableView { get; set; }
		[Foundation.Outlet] AppKit.NSButton removeEngineButton { get; set; }
		[Foundation.Outlet] AppKit.NSButton roundRobinRadioButton { get; set; }
		[Foundation.Outlet] AppKit.NSTableView roundTableView { get; set; }
		[Foundation.Outlet] AppKit.NSView seriesContainer { get; set; }
		[Foundation.Outlet] AppKit.NSView timeContainer { get; set; }
		[Foundation.Outlet] AppKit.NSButton upButton { get; set; }

		[Foundation.Action ("addEngineButton_Click:")]
		private void addEngineButton_Click (Foundation.NSObject sender)
		{
			var selectedRow = (int)availableEngineTableView.SelectedRow;
			participantEngineList.Add (availableEngineList [selectedRow]);
			availableEngineList.RemoveAt (selectedRow);
			availableEngineTableView.ReloadData ();
			participantEngineTableView.ReloadData ();
			EngineSelectionDidChange (true);
			EngineSelectionDidChange (false);

			// 対局単位のデータのセットアップ
			SetupTournament ();
		}

		[Foundation.Action ("cancelButton_Click:")]
		private void cancelButton_Click (Foundation.NSObject sender)
		{
			AppKit.NSApplication.SharedApplication.StopModalWithCode (2);
		}

		[Foundation.Action ("configureButton_Click:")]
		private void configureButton_Click (Foundation.NSObject sender)
		{
			var selectedIndex = (int)enginePopUpButton.IndexOfSelectedItem;
			var engine = engineList [selectedIndex];
			// Engineが実在しない場合
			if (!System.IO.File.Exists (engine.Path)) {
				var errStr = string.Format (ShogidokoroMac.Properties.Resources.EngineNotExist
				                            , engine.NameWithSuffix);
				AlertUtil.ShowStop (ShogidokoroMac.Properties.Resources.Stop, errStr);
				DeleteEngine (engine);
				return;
			}
			usiEngineName = "";
			usiAuthor = "";
			optionStrList.Clear ();
			// エンジン起動中は "Configure" ボタンを押せなくする
			configureButton.Enabled = false;
			configureButton2.Enabled = false;
			configureGauntlet = true;
			if (TaskUtil.StartTask (ref task, engine.Path, this, "GetDataFromTask:")) {
				taskBuffer = new TaskBuffer (task);
				TaskUtil.SendToEngine (task, "usi");
				return;
			}
			// 起動に失敗した場合はボタンの状態を元に戻す
			configureButton.Enabled = gauntletRadioButton.State == AppKit.NSCellStateValue.On
			                          && enginePopUpButton.ItemCount > 0;
			configureButton2.Enabled = participantEngineTableView.SelectedRow != -1;
		}

		[Foundation.Action ("configureButton2_Click:")]
		private void configureButton2_Click (Foundation.NSObject sender)
		{
			var selectedRow = (int)participantEngineTableView.SelectedRow;
			var engine = participantEngineList [selectedRow];
			// Engineが実在しない場合
			if (!System.IO.File.Exists (engine.Path)) {
				var errStr = string.Format (ShogidokoroMac.Properties.Resources.EngineNotExist
				                            , engine.NameWithSuffix);
				AlertUtil.ShowStop (ShogidokoroMac.Properties.Resources.Stop, errStr);
				DeleteEngine (engine);
				return;
			}
			usiEngineName = "";
			usiAuthor = "";
			optionStrList.Clear ();
			// エンジン起動中は "Configure" ボタンを押せなくする
			configureButton.Enabled = false;
			configureButton2.Enabled = false;
			configureGauntlet = false;
			if (TaskUtil.StartTask (ref task, engine.Path, this, "GetDataFromTask:")) {
				taskBuffer = new TaskBuffer (task);
				TaskUtil.SendToEngine (task, "usi");
				return;
			}
			// 起動に失敗した場合はボタンの状態を元に戻す
			configureButton.Enabled = gauntletRadioButton.State == AppKit.NSCellStateValue.On
			                          && enginePopUpButton.ItemCount > 0;
			configureButton2.Enabled = participantEngineTableView.SelectedRow != -1;
		}

		[Foundation.Action ("downButton_Click:")]
		private void downButton_Click (Foundation.NSObject sender)
		{
			var selectedRow = (int)participantEngineTableView.SelectedRow;
			var engine = participantEngineList [selectedRow];
			participantEngineList.RemoveAt (selectedRow);
			participantEngineList.Insert (selectedRow + 1, engine);
			participantEngineTableView.ReloadData ();
			participantEngineTableView.SelectRow (selectedRow + 1, false);
			participantEngineTableView.ScrollRowToVisible (selectedRow + 1);

			// 対局単位のデータのセットアップ
			SetupTournament ();
		}

		[Foundation.Action ("okButton_Click:")]
		private void okButton_Click (Foundation.NSObject sender)
		{
			if (!IsValid ()) {
				return;
			}
			Adopt ();
			AppKit.NSApplication.SharedApplication.StopModalWithCode (1);
		}

		[Foundation.Action ("removeEngineButton_Click:")]
		private void removeEngineButton_Click (Foundation.NSObject sender)
		{
			var selectedRow = (int)participantEngineTableView.SelectedRow;
			availableEngineList.Add (participantEngineList [selectedRow]);
			availableEngineList.Sort ();
			participantEngineList.RemoveAt (selectedRow);
			availableEngineTableView.ReloadData ();
			participantEngineTableView.ReloadData ();
			EngineSelectionDidChange (true);
			EngineSelectionDidChange (false);

			// 対局単位のデータのセットアップ
			SetupTournament ();
		}

		[Foundation.Action ("tournamentRadioButtons_CheckedChanged:")]
		private void tournamentRadioButtons_CheckedChanged (AppKit.NSButton sender)
		{
			if (sender == checkedTournamentRadioButton) {
				return;
			}
			if (sender == roundRobinRadioButton) {
				// gauntletEngine を availableEngineList に戻す
				if (gauntletEngine != null) {
					availableEngineList.Add (gauntletEngine);
					availableEngineList.Sort ();
				}
				gauntletEngine = null;
				availableEngineTableView.ReloadData ();
				SetupTournament ();
				enginePopUpButton.Enabled = false;
				configureButton.Enabled = false;
			} else if (sender == gauntletRadioButton && enginePopUpButton.ItemCount > 0) {
				// 選択中のエンジンを gauntletEngine にして各リストから除外
				gauntletEngine = engineList [(int)enginePopUpButton.IndexOfSelectedItem];
				DeleteEngineFromList (availableEngineList, gauntletEngine);
				DeleteEngineFromList (participantEngineList, gauntletEngine);
				availableEngineTableView.ReloadData ();
				participantEngineTableView.ReloadData ();
				SetupTournament ();
				enginePopUpButton.Enabled = enginePopUpButton.ItemCount > 0;
				configureButton.Enabled = enginePopUpButton.ItemCount > 0;
			}
			checkedTournamentRadioButton = sender;
		}

		[Foundation.Action ("upButton_Click:")]
		private void upButton_Click (Foundation.NSObject sender)
		{
			var selectedRow = (int)participantEngineTableView.SelectedRow;
			var engine = participantEngineList [selectedRow];
			participantEngineList.RemoveAt (selectedRow);
			participantEngineList.Insert (selectedRow - 1, engine);
			participantEngineTableView.ReloadData ();
			participantEngineTableView.SelectRow (selectedRow - 1, false);
			participantEngineTableView.ScrollRowToVisible (selectedRow - 1);

			// 対局単位のデータのセットアップ
			SetupTournament ();
		}
	}
}
