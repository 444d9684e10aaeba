/*
 * Main controller of the shogi window. ViewWillAppear runs its setup once: it loads preferences,
 * builds the graph and info sub-views, wires the kifu table, menus and comment view, creates the
 * auxiliary result and debug windows, resets the board and restores window frames and board scale.
 * Game state lives in kyokumen, kyokumenList, moveList and tesu, and the Get*Te and
 * GetPrevKyokumen accessors index those lists by tesu. The split-view delegate methods snap the
 * graph divider to a 20-pixel grid and fit the kifu table to whole rows. Drag-and-drop and close
 * handling gate file opening and application exit. WillClose saves preferences to XML.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using CoreGraphics;
using Foundation;
using AppKit;
using ShogidokoroMac.Properties;

namespace ShogidokoroMac.Base.lproj
{
	#region MainViewController
	[Register ("MainViewController")]
	public partial class MainViewController : NSViewController, INSSplitViewDelegate
	{
		#region 変数宣言
		/// <summary>
		/// Outlet views and buttons of the main window. ViewWillAppear and the layout handlers read
		/// them, so they must already be connected when the view appears.
		/// </summary>
		private BoardView boardView {get; set;}
		private NSMenu branchMenu {get; set;}
		private NSBox commentBox {get; set;}
		private NSTextView commentTextView {get; set;}
		private NSTextField goteByoyomiLabel {get; set;}
		private NSTextField goteNameLabel {get; set;}
		private NSTextField goteTimeLabel {get; set;}
		private NSSplitView graphSplitView {get; set;}
		private NSView infoViewContainer1 {get; set;}
		private NSView infoViewContainer2 {get; set;}
		private KifuTableView kifuTableView {get; set;}
		private NSTextField modeLabel {get; set;}
		private NameTimeView nameTimeView {get; set;}
		private NSMenu pieceMenu {get; set;}
		private NSTextField senteByoyomiLabel {get; set;}
		private NSTextField senteNameLabel {get; set;}
		private NSTextField senteTimeLabel {get; set;}
		private NSTextField seriesLabel {get; set;}
		private NSTextField tebanLabel {get; set;}
		private ToolButton toolAnalyzeButton {get; set;}
		private ToolButton toolAnalyzeGameButton {get; set;}
		private ToolButton toolEnterKingButton {get; set;}
		private ToolButton toolFirstMoveButton {get; set;}
		private ToolButton toolForwardMoveButton {get; set;}
		private ToolButton toolInterruptButton {get; set;}
		private ToolButton toolLastMoveButton {get; set;}
		private ToolButton toolLogoutButton {get; set;}
		private ToolButton toolMoveNowButton {get; set;}
		private ToolButton toolNextMoveButton {get; set;}
		private ToolButton toolOpenButton {get; set;}
		private ToolButton toolPrevMoveButton {get; set;}
		private ToolButton toolProblemButton {get; set;}
		private ToolButton toolResignButton {get; set;}
		private ToolButton toolReverseMoveButton {get; set;}
		private ToolButton toolSaveButton {get; set;}
		private ToolButton toolStopMoveButton {get; set;}
		private ToolButton toolUndoButton {get; set;}
		/// <summary>
		/// Stays true only until the first ViewWillAppear, so the one-time setup there is not
		/// repeated when the view appears again.
		/// </summary>
		private bool firstAppear = true;
		/// <summary>
		/// Set from Resources.Language in ViewWillAppear. It chooses the J or E toolbar icons and
		/// whether the save filters default to index 3.
		/// </summary>
		private bool isJapanese;
		/// <summary>
		/// Index into boardScaleInfos read by SetCurrentBoardScaleInfo. It starts at -1, so it must
		/// be set to 0–4 before that method runs.
		/// </summary>
		public int boardScaleNum = -1;
		/// <summary>
		/// Five scale entries. GetBoardScaleInfos hands out this same array, so entries written by
		/// callers are what SetCurrentBoardScaleInfo later reads.
		/// </summary>
		private BoardScaleInfo[] boardScaleInfos = new BoardScaleInfo[5];
		private BoardScaleInfo currBoardScaleInfo;
		public int normalWindowBoardScaleNum;
		public int windowMaximizedBoardScaleNum = -1;
		/// <summary>
		/// This list instance is given to KifuTableViewDataSource in ViewWillAppear. Changes must
		/// be made to this object, not to a replacement list, for the table to see them.
		/// </summary>
		private List<string> kifuMoveTimeList = new List<string>();
		private string senteTurnStr;
		private string goteTurnStr;
		/// <summary>
		/// Sound file paths filled by MakeSoundPath: two piece sounds, then English and Japanese
		/// voice clips whose last slot holds the start-game sound.
		/// </summary>
		private string[] komaotoTempPath = new string[2];
		private string[] eVoiceTempPath = new string[17];
		private string[] jVoiceTempPath = new string[19];
		private List<KifuInfo> kifuInfoList = new List<KifuInfo>();
		private int currKifuInfoNum;
		/// <summary>
		/// Current position. kyokumenList and moveList are indexed by tesu in the accessors below:
		/// moveList[tesu - 1] is the current move, and GetPrevKyokumen reads kyokumenList[tesu -
		/// 1].
		/// </summary>
		private Kyokumen kyokumen;
		private List<Kyokumen> kyokumenList = new List<Kyokumen>();
		private List<Te> moveList = new List<Te>();
		private int tesu;
		private int possibleMoves;
		/// <summary>
		/// Fixed buffer of 600 moves, returned as-is by GetPossibleMoveArray. possibleMoves is
		/// returned alongside it by GetPossibleMoves.
		/// </summary>
		private Te[] possibleMoveArray = new Te[600];
		private BoardMode boardMode;
		private NSTimer byoTimer;
		private NSTimer seriesTimer;
		private NSTimer resultTimer;
		private NSTimer problemResultTimer;
		private NSTimer tournamentTimer;
		private NSTimer quitTimer;
		private NSTimer kifuTimer;
		private NSTimer logoutTimer;
		private NSTimer keepAliveTimer;
		private NSTimer reLoginTimer;
		private double kifuTimerInterval;
		private List<int> timeList = new List<int>();
		private AnimationInfo animationInfo = new AnimationInfo();
		private TimeInfo timeInfo = new TimeInfo();
		private NetworkInfo networkInfo;
		private ProcessInfo[] processInfo = new ProcessInfo[2];
		SeriesInfo seriesInfo;
		MatchInfo matchInfo = null;
		ProblemInfo problemInfo = null;
		AnalyzeInfo analyzeInfo = null;
		AnalyzeGameInfo analyzeGameInfo = null;
		GameInfo gameInfo = new GameInfo();
		string positionCmdStr = "";
		private bool sendSetOption = false;
		/// <summary>
		/// Format strings for error messages. The placeholders take the move text and, for
		/// illegalActionStr, the player and the action.
		/// </summary>
		const string illegalMoveStr = "Illegal move {0}";
		const string illegalTsumeMoveStr = "Next move {0} is illegal";
		const string illegalActionStr = "{0}'s illegal action \"{1}\"";
		private string currFilePath = "";
		KifuType currKifuType = KifuType.CSA;
		/// <summary>
		/// Selected file-type filter indexes for the save dialogs. ViewWillAppear sets the kifu and
		/// board ones to 3 for non-Japanese UI.
		/// </summary>
		int saveKifuFilterIndex = 0;
		int saveBoardFilterIndex = 0;
		int saveImageFilterIndex = 0;
		private bool autoSuffix = true;
		public List<Engine> engineList = new List<Engine>();
		public List<GameResult> gameResultList = new List<GameResult>();
		private bool isGameResultListModified = true;
		public NSWindowController debugWindowController = null;
		DebugViewController debugViewController = null;
		public NSWindowController tournamentResultWindowController = null;
		TournamentResultViewController tournamentResultViewController = null;
		public NSWindowController analyzeGameResultWindowController = null;
		public AnalyzeGameResultViewController analyzeGameResultViewController = null;
		public NSWindowController gameResultWindowController = null;
		GameResultViewController gameResultViewController = null;
		private InfoViewController[] infoViewControl = new InfoViewController[2];
		private GraphViewController graphViewController;
		private GraphView graphView;
		private WaitConnectViewController waitViewController;
		private StreamWriter clientWriter = null;
		private StreamReader clientReader = null;
		private bool isKifuReplayForward = true;
		private TcpListener tcpListener = null;
		/// <summary>
		/// Height of the panel holding the kifu table plus 3, measured at first appearance before
		/// the panel is moved. ConstrainSplitPosition uses it to compute how far the graph divider
		/// may rise.
		/// </summary>
		private int orgGraphSplitUpperHeight;
		/// <summary>
		/// Preference objects start with defaults. ViewWillAppear calls
		/// XMLUtil.LoadPreference(this) before any of them are read, and WillClose calls
		/// XMLUtil.SavePreference(this).
		/// </summary>
		public ViewPref viewPref = new ViewPref();
		public OpenSavePref openSavePref = new OpenSavePref();
		public MatchPref matchPref = new MatchPref();
		public ServerMatchPref serverMatchPref = new ServerMatchPref();
		public ServerMatchPref serverMatchFloodgatePref = new ServerMatchPref();
		public ServerMatchPref serverMatchDenryuPref = new ServerMatchPref();
		public P2PMatchPref p2pMatchPref = new P2PMatchPref();
		public TournamentPref tournamentPref = new TournamentPref();
		public TimePref timePref = new TimePref();
		public SeparateTimePref separateTimePref = new SeparateTimePref();
		public MatchOptionPref matchOptionPref = new MatchOptionPref();
		public AutoSavePref autoSavePref = new AutoSavePref();
		public ProblemPref problemPref = new ProblemPref();
		/// <summary>
		/// Analysis settings use the ProblemPref type, the same as problemPref, and feed the
		/// analyze button's tooltip.
		/// </summary>
		public ProblemPref analyzePref = new ProblemPref();
		public AnalyzeGamePref analyzeGamePref = new AnalyzeGamePref();
		public MakeGamePref makeGamePref = new MakeGamePref();
		private bool isSelectedIndexChangeable;
		private bool dontChangeTesuWhenReloaded;
		private bool isPonderCanceledByUndo;
		private bool isCheckTextInDocumentCalled;
		/// <summary>
		/// When this is non-null and the file exists at WillClose, the script is launched after the
		/// settings are saved.
		/// </summary>
		private string shellScriptPath;
		#endregion

		#region プロパティ
		public BoardMode BoardMode { get { return boardMode; } }
		public MatchInfo MatchInfo { get { return matchInfo; } }
		#endregion

		#region MainViewController(handle)
		/// <summary>
		/// CheckPreference runs here, before the view loads, so any copied settings files are
		/// already present when ViewWillAppear loads the preferences.
		/// </summary>
		public MainViewController (IntPtr handle) : base (handle)
		{
			// 設定ファイルがなければコピーする
			CheckPreference();
		}
		#endregion

		#region ViewDidLoad()
		// -------------------
		// ビューが読み込まれた
		// -------------------
		public override void ViewDidLoad ()
		{
			base.ViewDidLoad();
			LayoutUtil.FlipSubviewsCoordinate(View);

			// Local key-down monitor for the whole application. Space and Escape are forwarded to
			// SpaceOrEscapeKeyDown, and returning theEvent lets every key keep its normal
			// dispatch; returning null would swallow it.
			NSEvent.AddLocalMonitorForEventsMatchingMask(NSEventMask.KeyDown, delegate(NSEvent theEvent)
			{
				if (theEvent.KeyCode == (ushort)Keys.SpaceKey || theEvent.KeyCode == (ushort)Keys.EscapeKey)
				{
					SpaceOrEscapeKeyDown(theEvent.KeyCode);
				}
				return theEvent;
			});
		}
		#endregion

		#region ViewWillAppear()
		// -----------------------
		// ビューが表示される時の処理
		// -----------------------
		public override void ViewWillAppear ()
		{
			base.ViewWillAppear();
			// The rest of this method builds sub-views and windows and adds subviews, so a second
			// run would duplicate them; later appearances return early.
			if (firstAppear)
			{
				firstAppear = false;
			}
			else
			{
				return;
			}
			isJapanese = Resources.Language.Equals("Japanese");

			// View の各要素のインスタンス化
			(View as MainView).SetViewController(this);
			graphSplitView.Delegate = this;
			// The panel two levels above the kifu table. Its height is captured here, and its
			// origin is moved to (0, 3) further down.
			NSView upperPanelView = ((NSView)kifuTableView).Superview.Superview;
			orgGraphSplitUpperHeight = (int)upperPanelView.Frame.Height + 3;
			graphViewController = StoryboardUtil.GetViewController("Graph") as GraphViewController;
			graphViewController.Init(this);
			graphView = graphViewController.View as GraphView;
			// The graph view is sized to the split view's second pane and added inside it. This
			// needs the outlet layout to be final.
			graphView.SetFrameSize(graphSplitView.Subviews[1].Frame.Size);
			graphSplitView.Subviews[1].AddSubview(graphView);
			graphView.SetViewController(this, null, true);
			// Two separate InfoViewController instances, one per container, each initialised with
			// this controller.
			infoViewControl[0] = StoryboardUtil.GetViewController("Info") as InfoViewController;
			infoViewControl[0].Init(this);
			infoViewContainer1.AddSubview(infoViewControl[0].View);
			infoViewControl[1] = StoryboardUtil.GetViewController("Info") as InfoViewController;
			infoViewControl[1].Init(this);
			infoViewContainer2.AddSubview(infoViewControl[1].View);
			// The delegate receives the same data source object, so both see the same
			// kifuMoveTimeList.
			KifuTableViewDataSource kifuTableViewDataSource = new KifuTableViewDataSource(kifuMoveTimeList);
			kifuTableView.DataSource = kifuTableViewDataSource;
			kifuTableView.Delegate = new KifuTableViewDelegate(kifuTableViewDataSource, this);
			kifuTableView.Init(this);
			branchMenu.Delegate = new BranchMenuDelegate(this);
			pieceMenu.Delegate = new PieceMenuDelegate(boardView);
			commentTextView.Delegate = new CommentDelegate(this);
			// Automatic dashes, quotes, spelling fixes, completion and replacement are turned off
			// so comment text is stored exactly as typed.
			commentTextView.AutomaticDashSubstitutionEnabled = false;
			commentTextView.AutomaticQuoteSubstitutionEnabled = false;
			commentTextView.AutomaticSpellingCorrectionEnabled = false;
			commentTextView.AutomaticTextCompletionEnabled = false;
			commentTextView.AutomaticTextReplacementEnabled = false;
			if (OSUtil.GetOSVersion() >= OSMinVersion.Mojave)
			{
				// ダークモードの場合にコントラストを下げないようにする
				commentTextView.UsesAdaptiveColorMappingForDarkAppearance = true;
			}
			modeLabel.TextColor = NSColor.Black;
			tebanLabel.TextColor = NSColor.Black;
			ClearNameAndTimeInfo();
			SetCurrFilePath("");
			seriesLabel.StringValue = "";
			// Monospaced digits keep the clock labels from changing width as the seconds tick.
			NSFont f = NSFont.MonospacedDigitSystemFontOfSize(18, NSFontWeight.Bold);
			senteTimeLabel.Font = f;
			senteByoyomiLabel.Font = f;
			goteTimeLabel.Font = f;
			goteByoyomiLabel.Font = f;
			// FieldEditor(true, null) creates the window's shared field editor if it does not
			// exist yet, so its text menu can be customised.
			MenuUtil.CustomizeTextMenuItems(View.Window.FieldEditor(true, null));

			if (!isJapanese)
			{
				// 初期表示で「すべての対応ファイル」にする
				saveKifuFilterIndex = 3;
				saveBoardFilterIndex = 3;
			}

			// Preferences must load before the steps below. Board init, engine adoption, tooltips,
			// divider position, score range and window frames all read pref values.
			XMLUtil.LoadPreference(this);
			GetResourcesFromBundle();
			MakeSoundPath();
			boardView.Init(this, pieceMenu);
			// Replaces each preference's engine reference with the result of looking it up in
			// engineList.
			AdoptPrefEngines();
			// Tooltips are built from the loaded analyze, game-analysis and problem preferences,
			// so they must come after LoadPreference.
			toolAnalyzeButton.ToolTip = ToolTipUtil.GetToolTipText(Resources.AnalyzeToolTip, analyzePref);
			toolAnalyzeGameButton.ToolTip = ToolTipUtil.GetToolTipText(Resources.AnalyzeGameToolTip, analyzeGamePref);
			toolProblemButton.ToolTip = ToolTipUtil.GetToolTipText(Resources.ProblemToolTip, problemPref);
			upperPanelView.SetFrameOrigin(new CGPoint(0, 3));
			graphSplitView.SetPositionOfDivider(viewPref.GraphSplitDistance, 0);
			graphView.SetScoreRange(viewPref.ScoreRange);
			// Auxiliary windows are created once here and kept for the controller's lifetime.
			// DebugUtil receives the debug view controller so that other code can log to it.
			debugWindowController = StoryboardUtil.GetWindowController("Debug");
			debugViewController = (debugWindowController.Window.ContentViewController as DebugViewController);
			debugViewController.Init(this);
			DebugUtil.SetDebugViewController(debugViewController);
			tournamentResultWindowController = StoryboardUtil.GetWindowController("TournamentResult");
			tournamentResultViewController = (tournamentResultWindowController.Window.ContentViewController as TournamentResultViewController);
			tournamentResultViewController.Init(this);
			analyzeGameResultWindowController = StoryboardUtil.GetWindowController("AnalyzeGameResult");
			analyzeGameResultViewController = (analyzeGameResultWindowController.Window.ContentViewController as AnalyzeGameResultViewController);
			analyzeGameResultViewController.Init(this);
			gameResultWindowController = StoryboardUtil.GetWindowController("GameResult");
			gameResultViewController = (gameResultWindowController.Window.ContentViewController as GameResultViewController);
			gameResultViewController.Init(viewPref, gameResultList);
			
			// The kifu list, position and board are reset only after the board view has been
			// initialised with this controller.
			InitKifuInfoList();
			kyokumen = new Kyokumen();
			InitializeBoard();
			SetBoardMode(BoardMode.Normal);
			ReplaySpeedToInterval();

			// メインウィンドウのサイズと位置を元に戻す
			View.Window.SetFrame(viewPref.MainWindowFrame, true);
			// Zoom and full screen are applied after the saved frame. Either one moves the window,
			// which ChangeBoardScale is told through hasChangedOrigin.
			bool hasChangedOrigin = false;
			if (viewPref.MainWindowStatus == WindowStatus.Zoom)
			{
				View.Window.IsZoomed = true;
				hasChangedOrigin = true;
			}
			else if (viewPref.MainWindowStatus == WindowStatus.FullScreen)
			{
				View.Window.ToggleFullScreen(null);
				hasChangedOrigin = true;
			}
			
			// The saved name/time panel width is applied only when it is wider than the current
			// panel; a narrower saved value is ignored.
			if (viewPref.NameTimePanelWidth > nameTimeView.Frame.Width)
			{
				nameTimeView.SetFrameSize(new CGSize(viewPref.NameTimePanelWidth, nameTimeView.Frame.Height));
			}
			nameTimeView.SetLabel(senteNameLabel, goteNameLabel);
			nameTimeView.ChangeDragRect();
			
			// Each auxiliary window gets its saved frame, whether or not it is currently shown.
			debugWindowController.Window.SetFrame(viewPref.DebugWindowFrame, true);
			tournamentResultWindowController.Window.SetFrame(viewPref.TournamentWindowFrame, true);
			analyzeGameResultWindowController.Window.SetFrame(viewPref.AnalyzeGameWindowFrame, true);
			gameResultWindowController.Window.SetFrame(viewPref.GameResultWindowFrame, true);
			
			// Board scaling runs last, after every window frame is final. The update check is
			// started after that.
			ChangeBoardScale(hasChangedOrigin);
			CheckUpdateAsync();
		}
		#endregion
		
		#region GetResourcesFromBundle()
		// -------------
		// リソースの取得
		// -------------
		private void GetResourcesFromBundle()
		{
			// ツールボタンの画像と説明用テキストの取得
			toolOpenButton.Init("icons/openFile", null, false);
			// The second argument is the alternate image of a toggling button (interrupt/start
			// analyze, analyze/quit analyze). Icons carrying text come in J and E variants.
			toolSaveButton.Init("icons/saveFile", null, false);
			if (isJapanese)
			{
				toolLogoutButton.Init("icons/logoutJ", null, true);
				toolResignButton.Init("icons/resignJ", null, true);
				toolUndoButton.Init("icons/undoJ", null, true);
				toolMoveNowButton.Init("icons/moveNowJ", null, true);
				toolEnterKingButton.Init("icons/enterKingJ", null, true);
				toolInterruptButton.Init("icons/interruptJ", "icons/startAnalyzeJ", true);
				toolAnalyzeButton.Init( "icons/analyzeJ", "icons/quitAnalyzeJ", true);
				toolAnalyzeGameButton.Init("icons/analyzeGameJ", null, true);
				toolProblemButton.Init( "icons/problemJ", null, true);
			}
			else
			{
				toolLogoutButton.Init("icons/logoutE", null, true);
				toolResignButton.Init("icons/resignE", null, true);
				toolUndoButton.Init("icons/undoE", null, true);
				toolMoveNowButton.Init("icons/moveNowE", null, true);
				toolEnterKingButton.Init("icons/enterKingE", null, true);
				toolInterruptButton.Init("icons/interruptE", "icons/startAnalyzeE", true);
				toolAnalyzeButton.Init( "icons/analyzeE", "icons/quitAnalyzeE", true);
				toolAnalyzeGameButton.Init("icons/analyzeGameE", null, true);
				toolProblemButton.Init( "icons/problemE", null, true);
			}
			toolFirstMoveButton.Init("icons/firstMove", null, true);
			toolReverseMoveButton.Init("icons/reverseMove", null, true);
			toolPrevMoveButton.Init("icons/prevMove", null, true);
			toolStopMoveButton.Init("icons/stopMove", null, true);
			toolNextMoveButton.Init("icons/nextMove", null, true);
			toolForwardMoveButton.Init("icons/forwardMove", null, true);
			toolLastMoveButton.Init("icons/lastMove", null, true);
		}
		#endregion
		
		#region MakeSoundPath()
		// ------------
		// 音声のパス作成
		// ------------
		private void MakeSoundPath()
		{
			// Worked paths: English (17 slots) gets e00–e10 for i 0–10, e10s–e50s for i 11–15,
			// then eStartGame. Japanese (19 slots) adds j04_2 and j07_2 at i 16 and 17, then
			// jStartGame. The i == 16 and i == 17 branches are reached only for the Japanese
			// array.
			NSBundle bundle = NSBundle.MainBundle;
			komaotoTempPath[0] = Path.Combine(bundle.ResourcePath, @"sounds/komaoto1.wav");
			komaotoTempPath[1] = Path.Combine(bundle.ResourcePath, @"sounds/komaoto2.wav");
			for (int j = 0; j < 2; j++)
			{
				string language = (j == 0) ? "e" : "j";
				string[] soundPath = (j == 0) ? eVoiceTempPath : jVoiceTempPath;
				for (int i = 0; i < soundPath.Length - 1; i++)
				{
					string str = "";
					if (i <= 10)
					{
						str = string.Format(@"{0}{1}", language, i.ToString("00"));
					}
					else if (i <= 15)
					{
						// Slots 11–15 hold the tens clips: (i - 10) * 10 gives 10, 20, 30, 40, 50,
						// each with an "s" suffix.
						str = string.Format(@"{0}{1}s", language, (i - 10) * 10);
					}
					else if (i == 16)
					{
						str = "j04_2";
					}
					else if (i == 17)
					{
						str = "j07_2";
					}
					soundPath[i] = Path.Combine(bundle.ResourcePath, string.Format(@"sounds/{0}.wav", str));
				}
				// The loop stops one short of the end so that the last slot always holds the
				// start-game sound.
				soundPath[soundPath.Length - 1] = Path.Combine(bundle.ResourcePath, string.Format(@"sounds/{0}.wav", language + "StartGame"));
			}
		}
		#endregion

		#region CheckPreference()
		// ------------------
		// 設定ファイルのチェック
		// ------------------
		private void CheckPreference()
		{
			// Settings files are looked up next to the entry assembly, not in a user library
			// folder.
			string currDir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
			if (currDir.StartsWith("/private/var/folders"))
			{
				// ダウンロードしたまま実行され「アプリ移動」機能によるアプリケーションの移動が行われていないと思われる場合は、警告を表示して終了する。
				AlertUtil.ShowStop(Resources.Stop, Resources.MoveApp);
				// Terminate ends the application. Control does not reach the copy logic when the
				// app is running from that temporary location.
				NSApplication.SharedApplication.Terminate(this);
			}
			string pref = Path.Combine(currDir, "Shogidokoro.xml");
			string engine = Path.Combine(currDir, "Engine.xml");
			string gameResult = Path.Combine(currDir, "GameResult.xml");
			// Migration is offered only when all three files are absent. If even one exists,
			// nothing is copied, and existing files are never overwritten.
			if (!File.Exists(pref) && !File.Exists(engine) && !File.Exists(gameResult))
			{
				string oldDir;
				string oldVer;
				if (VersionUtil.GetOldVersion(out oldDir, out oldVer) > 0)
				{
					string oldPref = Path.Combine(oldDir, "Shogidokoro.xml");
					string oldEngine = Path.Combine(oldDir, "Engine.xml");
					string oldGameResult = Path.Combine(oldDir, "GameResult.xml");
					string msg = string.Format(Resources.TransferPreference, oldVer);
					// 1000 is the first-button return code, which here is Yes.
					if (AlertUtil.ShowQuestion(Resources.Confirm, msg, Resources.Yes, Resources.No) == 1000)
					{
						// 以前のファイルを将棋所のフォルダにコピーする
						try
						{
							// The copies run in order inside one try. A failure stops the
							// remaining copies, keeps files already copied, and is ignored without
							// a message.
							File.Copy(oldPref, pref);
							File.Copy(oldEngine, engine);
							File.Copy(oldGameResult, gameResult);
						}
						catch (Exception)
						{
						}
					}
				}
			}
		}
		#endregion
		
		#region AdoptPrefEngines()
		// ---------------------
		// 設定のエンジンを採用する
		// ---------------------
		private void AdoptPrefEngines()
		{
			// Runs after LoadPreference. Each engine held by a preference is passed through
			// PathUtil.GetEngineFromList with engineList and replaced by the result.
			matchPref.SenteHumanEngine.Engine = PathUtil.GetEngineFromList(matchPref.SenteHumanEngine.Engine, engineList);
			matchPref.GoteHumanEngine.Engine = PathUtil.GetEngineFromList(matchPref.GoteHumanEngine.Engine, engineList);
			serverMatchPref.HumanEngine.Engine = PathUtil.GetEngineFromList(serverMatchPref.HumanEngine.Engine, engineList);
			serverMatchFloodgatePref.HumanEngine.Engine = PathUtil.GetEngineFromList(serverMatchFloodgatePref.HumanEngine.Engine, engineList);
			serverMatchDenryuPref.HumanEngine.Engine = PathUtil.GetEngineFromList(serverMatchDenryuPref.HumanEngine.Engine, engineList);
			p2pMatchPref.HumanEngine.Engine = PathUtil.GetEngineFromList(p2pMatchPref.HumanEngine.Engine, engineList);
			tournamentPref.GauntletEngine = PathUtil.GetEngineFromList(tournamentPref.GauntletEngine, engineList);
			problemPref.Engine = PathUtil.GetEngineFromList(problemPref.Engine, engineList);
			analyzePref.Engine = PathUtil.GetEngineFromList(analyzePref.Engine, engineList);
			analyzeGamePref.Engine = PathUtil.GetEngineFromList(analyzeGamePref.Engine, engineList);
		}
		#endregion
		
		#region GetBoardScaleInfos()
		// -------------------------
		// 盤面倍率情報の参照を返す
		// -------------------------
		public BoardScaleInfo[] GetBoardScaleInfos()
		{
			// Returns the array itself, not a copy.
			return boardScaleInfos;
		}
		#endregion

		#region SetCurrentBoardScaleInfo()
		// -----------------------
		// 現在の盤面倍率情報の設定
		// -----------------------
		public void SetCurrentBoardScaleInfo()
		{
			// Throws if boardScaleNum is still -1 or above 4. The chosen info is also pushed to
			// boardView so both use the same scale.
			currBoardScaleInfo = boardScaleInfos[boardScaleNum];
			boardView.SetCurrentBoardScaleInfo(currBoardScaleInfo);
		}
		#endregion

		#region GetCurrentBoardScaleInfo()
		// -----------------------
		// 現在の盤面倍率情報の取得
		// -----------------------
		public BoardScaleInfo GetCurrentBoardScaleInfo()
		{
			return currBoardScaleInfo;
		}
		#endregion

		#region GetModeLabel()
		// ------------------
		// モードラベルの取得
		// ------------------
		public NSTextField GetModeLabel()
		{
			return modeLabel;
		}
		#endregion
		
		#region GetTebanLabel()
		// ----------------------
		// 手番ラベルの取得
		// ----------------------
		public NSTextField GetTebanLabel()
		{
			return tebanLabel;
		}
		#endregion

		#region GetGraphView()
		// ------------------
		// グラフビューの取得
		// ------------------
		public GraphView GetGraphView()
		{
			return graphView;
		}
		#endregion

		#region GetKyokumen()
		public Kyokumen GetKyokumen()
		{
			return kyokumen;
		}
		#endregion

		#region GetPrevKyokumen()
		public Kyokumen GetPrevKyokumen()
		{
			// Example: tesu 3 with 5 stored positions returns kyokumenList[2]. tesu 0, or a tesu
			// above the list count, returns null.
			if (tesu > 0 && tesu <= kyokumenList.Count)
			{
				return kyokumenList[tesu - 1];
			}
			// 局面リストの要素数がtesu等でなければ、nullを返す
			return null;
		}
		#endregion

		#region GetKyokumenListCount()
		public int GetKyokumenListCount()
		{
			return kyokumenList.Count;
		}
		#endregion
		
		#region GetMoveList()
		public List<Te> GetMoveList()
		{
			return moveList;
		}
		#endregion

		#region GetPossibleMoves()
		public int GetPossibleMoves()
		{
			return possibleMoves;
		}
		#endregion
		
		#region GetPossibleMoveArray()
		public Te[] GetPossibleMoveArray()
		{
			return possibleMoveArray;
		}
		#endregion

		#region IsKifuReplayForward()
		public bool IsKifuReplayForward()
		{
			return isKifuReplayForward;
		}
		#endregion

		#region GetCurrentTe()
		public Te GetCurrentTe()
		{
			// Returns null before the first move (tesu 0) or when no moves exist.
			if (moveList.Count > 0 && tesu > 0)
			{
				return moveList[tesu - 1];
			}
			return null;
		}
		#endregion
		
		#region GetPrevTe()
		public Te GetPrevTe()
		{
			// Needs at least two moves played. At tesu 1 there is no earlier move, so the result
			// is null.
			if (tesu > 1 && tesu <= moveList.Count)
			{
				return moveList[tesu - 2];
			}
			return null;
		}
		#endregion
		
		#region GetNextTe()
		public Te GetNextTe()
		{
			// moveList[tesu] is the move after the current position. At the end of the list (tesu
			// == Count) the result is null.
			if (moveList.Count > 0 && tesu < moveList.Count)
			{
				return moveList[tesu];
			}
			return null;
		}
		#endregion
		
		#region GetViewPref()
		// ------------------
		// 画面設定情報の取得
		// ------------------
		public ViewPref GetViewPref()
		{
			return viewPref;
		}
		#endregion
		
		#region GetMakeGamePref()
		public MakeGamePref GetMakeGamePref()
		{
			return makeGamePref;
		}
		#endregion
		
		#region IsWaiting()
		// ----------------
		// 待ったか判定する関数
		// ----------------
		public bool IsWaiting()
		{
			// The waiting state is read from the mode label's text. Any change to how that label
			// is set changes this result.
			return modeLabel.StringValue.Equals(Resources.Waiting);
		}
		#endregion

		#region GetNetworkStatus()
		// -----------------------
		// ネットワークステータスの取得
		// -----------------------
		public NetworkStatus GetNetworkStatus()
		{
			return networkInfo.Status;
		}
		#endregion
		
		#region ResignButtonEnabled()
		// -----------------------
		// 投了ボタン有効判定
		// -----------------------
		public bool ResignButtonEnabled()
		{
			// Reports the toolbar resign button's current enabled state rather than separate game
			// state.
			return toolResignButton.Enabled;
		}
		#endregion
		
		#region GetOrgGraphSplitUpperHeight()
		public int GetOrgGraphSplitUpperHeight()
		{
			return orgGraphSplitUpperHeight;
		}
		#endregion
		
		#region ViewDidLayout()
		// ------------------
		// ビューがレイアウトされた
		// ------------------
		public override void ViewDidLayout ()
		{
			base.ViewDidLayout();
			// While the window delegate reports a zoom in progress, layout adjustments are skipped
			// so they do not fight the zoom animation.
			MainWindowDelegate d = (MainWindowDelegate)View.Window.Delegate;
			if (d != null && d.ZoomingWindowNow())
			{
				return;
			}
			// The minimum size comes from the current board scale. A smaller window is resized to
			// that minimum, and this pass ends, leaving the next layout to continue.
			if (View.Window.Frame.Height < currBoardScaleInfo.WindowMinSize.Height || View.Window.Frame.Width < currBoardScaleInfo.WindowMinSize.Width)
			{
				// ウィンドウサイズが最小サイズを下回れば、最小サイズにする
				View.Window.SetFrame(new CGRect(View.Window.Frame.Location, currBoardScaleInfo.WindowMinSize), true);
				return;
			}
			// The window grew wider than the content view. The view is widened to the window, and
			// the graph/kifu split view takes all width right of the board plus the panel gap.
			if (View.Frame.Width < View.Window.Frame.Width)
			{
				// 拡張メインウィンドウ幅
				View.SetFrameSize(new CGSize(View.Window.Frame.Width, View.Window.Frame.Height - Const.TitleBarHeight));
				CGSize s = new CGSize(View.Window.Frame.Width - (boardView.Frame.Width + Const.PanelGap), graphSplitView.Frame.Height);
				graphSplitView.SetFrameSize(s);
				// The comment box is stretched from its left edge to the split view's new width.
				// The early return skips the tooltip update in this branch.
				CGRect f = commentBox.Frame;
				f.Width = graphSplitView.Frame.Width - commentBox.Frame.Left;
				commentBox.SetFrameSize(f.Size);
				return;
			}
			else
			{
				// ウィンドウ幅に応じてNameTimeViewの横幅を変える
				int viewWidth = (int)(View.Frame.Width - nameTimeView.Frame.Left);
				// The name/time panel only shrinks, and never below its original width. Example:
				// view width 900, panel left 600, so viewWidth is 300; a panel of width 350 with
				// an original width of 250 becomes 300.
				int minWidth = (int)nameTimeView.GetOrgFrame().Width;
				if (viewWidth < nameTimeView.Frame.Width && viewWidth >= minWidth)
				{
					CGSize s = nameTimeView.Frame.Size;
					s.Width = (float)viewWidth;
					nameTimeView.SetFrameSize(s);
					nameTimeView.ChangeDragRect();
				}
				// InfoViewContainerの縦幅を変える
				ChangeInfoViewSize();
			}
			// The series label gets a tooltip when one is needed, presumably when its text is cut
			// off.
			ToolTipUtil.SetToolTipIfNeeded(seriesLabel);
		}
		#endregion
		
		#region ConstrainSplitPosition(splitView, proposedPosition, subviewDividerIndex)
		// ---------------------------
		// グラフビューの分割位置を調整する
		// ---------------------------
		[Export("splitView:constrainSplitPosition:ofSubviewAt:")]
		public nfloat ConstrainSplitPosition(NSSplitView splitView, nfloat proposedPosition, nint subviewDividerIndex)
		{
			// The number of 20-pixel steps that fit above the minimum graph height.
			// upperAreaHeight is the tallest graph area allowed, so upperCutoff is the highest
			// divider position.
			int upperUnitCount = ((int)(graphSplitView.Frame.Height) - (orgGraphSplitUpperHeight - 80 + 1) - Const.GraphMinHeight) / 20;
			int upperAreaHeight = Const.GraphMinHeight + 20 * upperUnitCount;
			int upperCutoff = ((int)graphSplitView.Frame.Height - (upperAreaHeight + 1));
			int lowerCutoff = ((int)graphSplitView.Frame.Height - (Const.GraphMinHeight + 1));
			// distance is only used in the snapping branch. There the proposal lies between the
			// cutoffs, so it is never negative.
			int distance = (int)proposedPosition - upperCutoff;
			// lowerCutoff keeps at least GraphMinHeight + 1 pixels for the graph. Because
			// lowerCutoff - upperCutoff equals 20 * upperUnitCount, every snapped position stays
			// on the grid and inside the range.
			if (proposedPosition > lowerCutoff)
			{
				// グラフ表示の下限位置
				proposedPosition = lowerCutoff;
			}
			else if (proposedPosition < upperCutoff)
			{
				// グラフ表示の上限位置
				proposedPosition = upperCutoff;
			}
			else
			{
				// Rounds to the nearest 20-pixel step: 37 pixels below upperCutoff gives (37 + 10)
				// / 20 = 2, so +40; 29 gives 39 / 20 = 1, so +20.
				proposedPosition = upperCutoff + ((distance + 10) / 20) * 20;
			}
			return proposedPosition;
		}
		#endregion

		#region DidResizeSubviews(notification)
		// ----------------------
		// 分割ビューのリサイズ後処理
		// ----------------------
		[Export("splitViewDidResizeSubviews:")]
		public void DidResizeSubviews(NSNotification notification)
		{
			// Example: a top pane of 304 with rows of 20 gives kifuHeight 302 and (302 - 2) / 20 =
			// 15 rows. The panel height becomes 15 * 20 + 2 = 302, and its y origin is 304 - 302 =
			// 2.
			int kifuHeight = (int)graphSplitView.Subviews[0].Frame.Height - 2;
			int rowHeight = (int)kifuTableView.RowHeight + (int)kifuTableView.IntercellSpacing.Height;
			int kifuRow = (kifuHeight - 2) / rowHeight;  // 両端の線を含むので、-2してから、割る

			// 棋譜テーブルにちょうど収まる高さに調整する
			NSView kifuView = ((NSView)kifuTableView).Superview.Superview;
			CGSize s = kifuView.Frame.Size;
			s.Height = rowHeight * kifuRow + 2;  // 両端の線を含むので、2を足しておく
			kifuView.SetFrameSize(s);
			// The panel is placed at pane height minus its own height, so the leftover pixels that
			// do not form a whole row sit at the other edge.
			kifuView.SetFrameOrigin(new CGPoint(0, graphSplitView.Subviews[0].Frame.Height - s.Height));
		}
		#endregion

		#region DraggingEntered(info, types)
		// -----------------------------
		// ドラッグ進入時のドロップ可否判定
		// -----------------------------
		public NSDragOperation DraggingEntered(NSDraggingInfo info, string[] types)
		{
			// No drop is accepted while opening is disabled, a modal window is open, or a piece is
			// being dragged with the mouse.
			if (!toolOpenButton.Enabled || NSApplication.SharedApplication.ModalWindow != null || IsKomaMovingWithMouse())
			{
				return NSDragOperation.None;
			}
			NSPasteboard pasteboard = info.DraggingPasteboard;
			string matchType = pasteboard.GetAvailableTypeFromArray(types);
			if (matchType.Equals((string)NSPasteboard.NSPasteboardTypeFileUrl))
			{
				NSObject property = pasteboard.GetPropertyListForType("NSFilenamesPboardType");
				if (property is NSArray)
				{
					NSArray filePathArray = property as NSArray;
					// Only a single file is accepted. A multi-item drag is refused as a whole.
					if (filePathArray.Count == 1)
					{
						string filePath = (NSString)filePathArray.GetItem<NSString>(0);
						// Directories fail File.Exists, so a folder with a matching name is
						// refused.
						if (!File.Exists(filePath))
						{
							// ファイルでない（フォルダ等）
							return NSDragOperation.None;
						}
						// The extension test ignores case (EndsWith with ignoreCase true), so .KIF
						// and .kif both qualify.
						if (filePath.EndsWith(".csa", true, null)
						    ||  filePath.EndsWith(".kif", true, null)
						    ||  filePath.EndsWith(".ki2", true, null)
						    ||  filePath.EndsWith(".bod", true, null)
						    ||  filePath.EndsWith(".psn", true, null)
						    ||  filePath.EndsWith(".kfk", true, null))
						{
							return NSDragOperation.Copy;
						}
					}
				}
			}
			return NSDragOperation.None;
		}
		#endregion
		
		#region PerformDragOperation(info)
		// ------------------------
		// ドラッグ開放時の読み込みファイルの設定
		// ------------------------
		public bool PerformDragOperation(NSDraggingInfo info)
		{
			// The Open button is checked again because it may have been disabled since the drag
			// entered.
			if (!toolOpenButton.Enabled)
			{
				return false;
			}
			// DraggingEnteredで棋譜ファイル以外の場合は、戻ってこないので、ここでは判定しない。
			NSPasteboard pasteboard = info.DraggingPasteboard;
			// Only the first path is read. DraggingEntered has already limited the drag to one
			// file with an accepted extension.
			NSArray filePathArray = pasteboard.GetPropertyListForType("NSFilenamesPboardType") as NSArray;
			string filePath = (NSString)filePathArray.GetItem<NSString>(0);
			// .kfk files open as a game analysis. Every other accepted extension goes to the kifu
			// loader.
			if (filePath.EndsWith(".kfk", true, null))
			{
				OpenGameAnalysis(filePath);
			}
			else
			{
				OpenKifuFile(filePath);
			}
			return true;
		}
		#endregion
		
		#region DragAndDropFileIcon(filePath)
		// -------------------------------
		// ファイルアイコンのドラッグ&ドロップ
		// -------------------------------
		public void DragAndDropFileIcon(string filePath)
		{
			// Unlike a window drop, no extension list is checked here beyond .kfk. Any other path
			// goes to OpenKifuFile.
			if (!toolOpenButton.Enabled || IsKomaMovingWithMouse())
			{
				return;
			}
			if (filePath.EndsWith(".kfk", true, null))
			{
				OpenGameAnalysis(filePath);
			}
			else
			{
				OpenKifuFile(filePath);
			}
		}
		#endregion

		#region ShouldClose()
		// --------------------
		// メインウィンドウを閉じるか
		// --------------------
		public bool ShouldClose()
		{
			bool ret = true;
			// Confirmation is asked only when IsChangeableMode is false.
			if (!IsChangeableMode())
			{
				// The buttons are ordered No then Yes, so 1000 (the first button) means No and
				// keeps the window open.
				if (AlertUtil.ShowQuestion(Resources.Confirm, Resources.WantToQuit, Resources.No, Resources.Yes) == 1000)
				{
					ret = false;
				}
			}
			if (ret)
			{
				// Closing the main window terminates the whole application rather than just hiding
				// the window.
				NSApplication.SharedApplication.Terminate(this);
			}
			return ret;
		}
		#endregion
		
		#region WillClose()
		// --------------------
		// メインウィンドウが閉じられる
		// --------------------
		public void WillClose()
		{
			// Child processes and the TCP connection are shut down before settings, engines and
			// game results are written out.
			KillProcessIfAlive();
			CloseTCPIfOpen();
			XMLUtil.SavePreference(this);
			XMLUtil.SaveEnginePreference(engineList);
			XMLUtil.SaveGameResultPreference(gameResultList);
			if (shellScriptPath != null && File.Exists(shellScriptPath))
			{
				NSTask processScript = TaskUtil.MakeScriptTask(shellScriptPath);
				// Launch does not wait, so the script runs on its own while the application exits.
				processScript.Launch();  // 終了後なので非同期でよい
			}
		}
		#endregion
	}
	#endregion
}
