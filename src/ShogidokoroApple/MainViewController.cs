/*
 * Holds the main window's game state and panels: the current position kyokumen with its history in
 * kyokumenList, moveList and tesu, the legal moves of the position, two engine slots, timers,
 * network objects and every preference object. On the first ViewWillAppear it wires the storyboard
 * views, loads preferences, builds tool icons and sound paths, creates the auxiliary windows,
 * resets the board and restores window frames and scale. It also acts as split-view delegate for
 * the kifu and graph area, accepts dropped record files, and on close stops engines and
 * connections and saves preferences, engines and results.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using AppKit;
using CoreFoundation;
using CoreGraphics;
using Foundation;
using ObjCRuntime;
using static ShogidokoroApple.Const;
using static ShogidokoroApple.LayoutUtil;

namespace ShogidokoroApple
{
	[Register ("MainViewController")]
	public partial class MainViewController : NSViewController, INSSplitViewDelegate
	{
		/// <summary>
		/// Lets the setup in ViewWillAppear run only once.
		/// </summary>
		private bool firstAppear = true;
		private bool isJapanese;
		/// <summary>
		/// Five board scale presets; boardScaleNum indexes them and SetCurrentBoardScaleInfo passes
		/// the chosen one to the board view.
		/// </summary>
		private BoardScaleInfo[] boardScaleInfos = new BoardScaleInfo[5];
		public int boardScaleNum;
		private BoardScaleInfo currBoardScaleInfo;
		public int normalWindowBoardScaleNum;
		/// <summary>
		/// Starts at -1, outside the valid indices 0 to 4.
		/// </summary>
		public int windowMaximizedBoardScaleNum = -1;

		private string senteTurnStr;
		private string goteTurnStr;
		/// <summary>
		/// Shared with the kifu table's data source, which is built from this same list instance.
		/// </summary>
		private List<string> kifuMoveTimeList = new List<string>();
		private int currKifuInfoNum;
		private List<KifuInfo> kifuInfoList = new List<KifuInfo>();
		/// <summary>
		/// kyokumenList, moveList and tesu go together: per the accessors below, moveList[tesu - 1]
		/// is the current move and kyokumenList[tesu - 1] the position returned as the previous
		/// one.
		/// </summary>
		private List<Kyokumen> kyokumenList = new List<Kyokumen>();
		private Kyokumen kyokumen;
		private List<Te> moveList = new List<Te>();
		private List<int> timeList = new List<int>();
		private int tesu;
		/// <summary>
		/// Buffer filled by kyokumen.MakeLegalMoves; possibleMoves counts the valid leading
		/// entries.
		/// </summary>
		private Te[] possibleMoveArray = new Te[600];
		private int possibleMoves;
		private BoardMode boardMode;
		/// <summary>
		/// Sound paths built by MakeSoundPath: two piece sounds, and English and Japanese voice
		/// files whose last entry is the start-of-game voice.
		/// </summary>
		private string[] komaotoTempPath = new string[2];
		private string[] eVoiceTempPath = new string[17];
		private string[] jVoiceTempPath = new string[19];
		private AnimationInfo animationInfo = new AnimationInfo();
		private TimeInfo timeInfo = new TimeInfo();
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
		private NetworkInfo networkInfo;
		private SeriesInfo seriesInfo;
		private MatchInfo matchInfo;
		private ProblemInfo problemInfo;
		private AnalyzeInfo analyzeInfo;
		private AnalyzeGameInfo analyzeGameInfo;
		/// <summary>
		/// Two engine slots, matching infoViewControl; engine output is delivered with the slot
		/// number.
		/// </summary>
		private ProcessInfo[] processInfo = new ProcessInfo[2];
		private GameInfo gameInfo = new GameInfo();
		private bool sendSetOption;
		/// <summary>
		/// Format strings: {0} is the move or side, {1} the offending engine line.
		/// </summary>
		private const string illegalMoveStr = "Illegal move {0}";
		private const string illegalTsumeMoveStr = "Next move {0} is illegal";
		private const string illegalActionStr = "{0}'s illegal action \"{1}\"";
		/// <summary>
		/// Position command built up move by move during game analysis.
		/// </summary>
		private string positionCmdStr = "";

		private KifuType currKifuType;
		private string currFilePath = "";
		private bool autoSuffix = true;
		/// <summary>
		/// Save dialog filter indices; non-Japanese sessions start kifu and board at 3.
		/// </summary>
		private int saveKifuFilterIndex;
		private int saveBoardFilterIndex;
		private int saveImageFilterIndex;

		public List<Engine> engineList = new List<Engine>();
		public List<GameResult> gameResultList = new List<GameResult>();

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
		public ProblemPref analyzePref = new ProblemPref();
		public AnalyzeGamePref analyzeGamePref = new AnalyzeGamePref();
		public MakeGamePref makeGamePref = new MakeGamePref();

		public NSWindowController debugWindowController;
		private DebugViewController debugViewController;
		public NSWindowController tournamentResultWindowController;
		private TournamentResultViewController tournamentResultViewController;
		public NSWindowController analyzeGameResultWindowController;
		public AnalyzeGameResultViewController analyzeGameResultViewController;
		public NSWindowController gameResultWindowController;
		private GameResultViewController gameResultViewController;

		private bool isGameResultListModified = true;

		private GraphViewController graphViewController;
		private GraphView graphView;
		private WaitConnectViewController waitViewController;
		private StreamWriter clientWriter;
		private StreamReader clientReader;
		private TcpListener tcpListener;
		private InfoViewController[] infoViewControl = new InfoViewController[2];
		private int orgGraphSplitUpperHeight;
		private bool isKifuReplayForward = true;
		private bool isSelectedIndexChangeable;
		private bool dontChangeTesuWhenReloaded;
		/// <summary>
		/// While set, info lines from a playing engine in a match are ignored.
		/// </summary>
		private bool isPonderCanceledByUndo;
		private bool isCheckTextInDocumentCalled;
		/// <summary>
		/// If set and the file exists when the window closes, this script is launched.
		/// </summary>
		private string shellScriptPath;
		/// <summary>
		/// Set once termination starts, so a repeated close request returns at once without asking.
		/// </summary>
		private bool terminateCalled;

		public BoardMode BoardMode { get => boardMode; }
		public MatchInfo MatchInfo { get => matchInfo; }

		public MainViewController(IntPtr handle) : base(handle)
		{
			// Runs before the view loads, so any data copied from an older version exists before
			// preferences are loaded in ViewWillAppear.
			CheckPreference();
		}

		public override void ViewDidLoad()
		{
			base.ViewDidLoad();
			FlipSubviewsCoordinate(View);
			// Space and Escape key-downs are forwarded to SpaceOrEscapeKeyDown; returning the
			// event lets normal key handling continue.
			NSEvent.AddLocalMonitorForEventsMatchingMask(NSEventMask.KeyDown, theEvent => {
				if(theEvent.KeyCode == (ushort)NSKey.Space || theEvent.KeyCode == (ushort)NSKey.Escape) {
					SpaceOrEscapeKeyDown(theEvent.KeyCode);
				}
				return theEvent;
			});
		}

		public override void ViewWillAppear()
		{
			base.ViewWillAppear();
			if(firstAppear) {
				firstAppear = false;
			} else {
				return;
			}
			WindowUtil.MainWindow = View.Window;
			// Makes legacy code-page encodings available to Encoding lookups in this process.
			Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
			isJapanese = Properties.Resources.Language.Equals("Japanese");
			((MainView)View).SetViewController(this);
			graphSplitView.Delegate = this;
			NSView roomView = kifuTableView.Superview.Superview;
			// Height of the kifu table area plus 3, used by ConstrainSplitPosition to find the
			// highest divider position.
			orgGraphSplitUpperHeight = (int)roomView.Frame.Height + 3;
			graphViewController = StoryboardUtil.GetViewController("Graph") as GraphViewController;
			graphViewController.Init(this);
			graphView = graphViewController.View as GraphView;
			graphView.SetFrameSize(graphSplitView.Subviews[1].Frame.Size);
			graphSplitView.Subviews[1].AddSubview(graphView);
			graphView.SetViewController(this);
			// Two info panels from the same storyboard scene, one per engine slot.
			infoViewControl[0] = StoryboardUtil.GetViewController("Info") as InfoViewController;
			infoViewControl[0].Init(this);
			infoViewContainer1.AddSubview(infoViewControl[0].View);
			infoViewControl[1] = StoryboardUtil.GetViewController("Info") as InfoViewController;
			infoViewControl[1].Init(this);
			infoViewContainer2.AddSubview(infoViewControl[1].View);
			KifuTableViewDataSource dataSource = new KifuTableViewDataSource(kifuMoveTimeList);
			kifuTableView.DataSource = dataSource;
			kifuTableView.Delegate = new KifuTableViewDelegate(dataSource, this);
			kifuTableView.Init(this);
			branchMenu.Delegate = new BranchMenuDelegate(this);
			pieceMenu.Delegate = new PieceMenuDelegate(boardView);
			commentTextView.Delegate = new CommentDelegate(this);
			commentTextView.AutomaticDashSubstitutionEnabled = false;
			commentTextView.AutomaticQuoteSubstitutionEnabled = false;
			commentTextView.AutomaticSpellingCorrectionEnabled = false;
			commentTextView.AutomaticTextCompletionEnabled = false;
			commentTextView.AutomaticTextReplacementEnabled = false;
			commentTextView.UsesAdaptiveColorMappingForDarkAppearance = true;
			modeLabel.TextColor = NSColor.Black;
			tebanLabel.TextColor = NSColor.Black;
			ClearNameAndTimeInfo();
			SetCurrFilePath("");
			seriesLabel.StringValue = "";
			NSFont font = NSFont.MonospacedDigitSystemFontOfSize(18, NSFontWeight.Bold);
			senteTimeLabel.Font = font;
			senteByoyomiLabel.Font = font;
			goteTimeLabel.Font = font;
			goteByoyomiLabel.Font = font;
			MenuUtil.CustomizeTextMenuItems(View.Window.FieldEditor(true, null));
			if(!isJapanese) {
				saveKifuFilterIndex = 3;
				saveBoardFilterIndex = 3;
			}
			// Preferences load here, before the steps below that read preference fields such as
			// tooltips, split distance, score range and window frames.
			XMLUtil.LoadPreference(this);
			GetResourcesFromBundle();
			MakeSoundPath();
			boardView.Init(this, pieceMenu);
			// Engine references from preferences are matched against engineList before any tooltip
			// that names an engine is built.
			AdoptPrefEngines();
			toolAnalyzeButton.ToolTip = ToolTipUtil.GetToolTipText(Properties.Resources.AnalyzeToolTip, analyzePref);
			toolAnalyzeGameButton.ToolTip = ToolTipUtil.GetToolTipText(Properties.Resources.AnalyzeGameToolTip, analyzeGamePref);
			toolProblemButton.ToolTip = ToolTipUtil.GetToolTipText(Properties.Resources.ProblemToolTip, problemPref);
			roomView.SetFrameOrigin(new CGPoint(0, 3));
			graphSplitView.SetPositionOfDivider(viewPref.GraphSplitDistance, 0);
			graphView.SetScoreRange(viewPref.ScoreRange);
			debugWindowController = StoryboardUtil.GetWindowController("Debug");
			debugViewController = debugWindowController.Window.ContentViewController as DebugViewController;
			debugViewController.Init(this);
			DebugUtil.SetDebugViewController(debugViewController);
			tournamentResultWindowController = StoryboardUtil.GetWindowController("TournamentResult");
			tournamentResultViewController = tournamentResultWindowController.Window.ContentViewController as TournamentResultViewController;
			tournamentResultViewController.Init(this);
			analyzeGameResultWindowController = StoryboardUtil.GetWindowController("AnalyzeGameResult");
			analyzeGameResultViewController = analyzeGameResultWindowController.Window.ContentViewController as AnalyzeGameResultViewController;
			analyzeGameResultViewController.Init(this);
			gameResultWindowController = StoryboardUtil.GetWindowController("GameResult");
			gameResultViewController = gameResultWindowController.Window.ContentViewController as GameResultViewController;
			gameResultViewController.Init(viewPref, gameResultList);
			// The record list and the board are reset before the board mode is set to Normal.
			InitKifuInfoList();
			kyokumen = new Kyokumen();
			InitializeBoard();
			SetBoardMode(BoardMode.Normal);
			ReplaySpeedToInterval();
			View.Window.SetFrame(viewPref.MainWindowFrame, true);
			// fullScreen is set for both the zoomed and the full-screen state and passed to
			// ChangeBoardScale.
			bool fullScreen = false;
			if(viewPref.MainWindowStatus == WindowStatus.Zoom) {
				View.Window.IsZoomed = true;
				fullScreen = true;
			} else if(viewPref.MainWindowStatus == WindowStatus.FullScreen) {
				View.Window.ToggleFullScreen(null);
				fullScreen = true;
			}
			// The name and time panel only grows to the saved width; a smaller saved width leaves
			// the storyboard width.
			if(viewPref.NameTimePanelWidth > nameTimeView.Frame.Width) {
				nameTimeView.SetFrameSize(new CGSize(viewPref.NameTimePanelWidth, nameTimeView.Frame.Height));
			}
			nameTimeView.SetLabel(senteNameLabel, goteNameLabel);
			nameTimeView.ChangeDragRect();
			debugWindowController.Window.SetFrame(viewPref.DebugWindowFrame, true);
			tournamentResultWindowController.Window.SetFrame(viewPref.TournamentWindowFrame, true);
			analyzeGameResultWindowController.Window.SetFrame(viewPref.AnalyzeGameWindowFrame, true);
			gameResultWindowController.Window.SetFrame(viewPref.GameResultWindowFrame, true);
			ChangeBoardScale(fullScreen);
			CheckUpdateAsync();
		}

		private void GetResourcesFromBundle()
		{
			toolOpenButton.Init ("icons/openFile", null, false);
			toolSaveButton.Init ("icons/saveFile", null, false);
			if (isJapanese) {
				toolLogoutButton.Init ("icons/logoutJ");
				toolResignButton.Init ("icons/resignJ");
				toolUndoButton.Init ("icons/undoJ");
				toolMoveNowButton.Init ("icons/moveNowJ");
				toolEnterKingButton.Init ("icons/enterKingJ");
				toolInterruptButton.Init ("icons/interruptJ", "icons/startAnalyzeJ");
				toolAnalyzeButton.Init ("icons/analyzeJ", "icons/quitAnalyzeJ");
				toolAnalyzeGameButton.Init ("icons/analyzeGameJ");
				toolProblemButton.Init ("icons/problemJ");
			} else {
				toolLogoutButton.Init ("icons/logoutE");
				toolResignButton.Init ("icons/resignE");
				toolUndoButton.Init ("icons/undoE");
				toolMoveNowButton.Init ("icons/moveNowE");
				toolEnterKingButton.Init ("icons/enterKingE");
				toolInterruptButton.Init ("icons/interruptE", "icons/startAnalyzeE");
				toolAnalyzeButton.Init ("icons/analyzeE", "icons/quitAnalyzeE");
				toolAnalyzeGameButton.Init ("icons/analyzeGameE");
				toolProblemButton.Init ("icons/problemE");
			}
			toolFirstMoveButton.Init ("icons/firstMove");
			toolReverseMoveButton.Init ("icons/reverseMove");
			toolPrevMoveButton.Init ("icons/prevMove");
			toolStopMoveButton.Init ("icons/stopMove");
			toolNextMoveButton.Init ("icons/nextMove");
			toolForwardMoveButton.Init ("icons/forwardMove");
			toolLastMoveButton.Init ("icons/lastMove");
		}

		private void MakeSoundPath()
		{
			NSBundle bundle = NSBundle.MainBundle;
			komaotoTempPath[0] = Path.Combine(bundle.ResourcePath, "sounds/komaoto1.wav");
			komaotoTempPath[1] = Path.Combine(bundle.ResourcePath, "sounds/komaoto2.wav");
			for(int i = 0; i < 2; i++) {
				string ch = (i == 0 ? "e" : "j");
				string[] voiceTempPath = (i == 0 ? eVoiceTempPath : jVoiceTempPath);
				// Every voice slot but the last: j 0 to 10 give e.g. "e03", j 11 to 15 give tens
				// with "s", e.g. j 12 gives "e20s", and only the longer Japanese array reaches j
				// 16 and 17 for its two extra files.
				for(int j = 0; j < (voiceTempPath.Length - 1); j++) {
					string seNum = "";
					if(j <= 10) {
						seNum = ch + (j).ToString("00");
					} else if(j <= 15) {
						seNum = ch + ((j - 10) * 10) + "s";
					} else if(j == 16) {
						seNum = "j04_2";
					} else if(j == 17) {
						seNum = "j07_2";
					}
					voiceTempPath[j] = Path.Combine(bundle.ResourcePath, "sounds/" + seNum + ".wav");
				}
				// The last slot of each array is always the start-of-game voice.
				voiceTempPath[voiceTempPath.Length - 1] = Path.Combine(bundle.ResourcePath, "sounds/" + ch + "StartGame.wav");
			}
		}

		private void CheckPreference()
		{
			string assemblyFolder = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
			// Running from under /private/var/folders shows a stop alert asking to move the app
			// and terminates.
			if(assemblyFolder.StartsWith("/private/var/folders")) {
				AlertUtil.ShowStop(Properties.Resources.Stop, Properties.Resources.MoveApp);
				NSApplication.SharedApplication.Terminate(this);
			}
			string preferencePath = Path.Combine(assemblyFolder, "Shogidokoro.xml");
			string enginePath = Path.Combine(assemblyFolder, "Engine.xml");
			string gameResultPath = Path.Combine(assemblyFolder, "GameResult.xml");
			// Only when none of the three data files exists is an older version's data offered;
			// 1000 is the first button, Yes, and copy failures are ignored, keeping any files
			// already copied.
			if(!File.Exists(preferencePath) && !File.Exists(enginePath) && !File.Exists(gameResultPath)) {
				string oldFolder;
				string oldVersion;
				int includeOldData = VersionUtil.GetOldVersion(out oldFolder, out oldVersion);
				if(includeOldData > 0) {
					string oldPreferencePath = Path.Combine(oldFolder, "Shogidokoro.xml");
					string oldEnginePath = Path.Combine(oldFolder, "Engine.xml");
					string oldGameResultPath = Path.Combine(oldFolder, "GameResult.xml");
					string message = string.Format(Properties.Resources.TransferPreference, oldVersion);
					if(AlertUtil.ShowQuestion(Properties.Resources.Confirm, message, Properties.Resources.Yes, Properties.Resources.No) == 1000) {
						try {
							File.Copy(oldPreferencePath, preferencePath);
							File.Copy(oldEnginePath, enginePath);
							File.Copy(oldGameResultPath, gameResultPath);
						} catch(Exception) {
							// do nothing
						}
					}
				}
			}
		}

		/// <summary>
		/// Each engine stored in a preference is replaced by what PathUtil.GetEngineFromList
		/// returns for it from engineList.
		/// </summary>
		private void AdoptPrefEngines()
		{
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

		public BoardScaleInfo[] GetBoardScaleInfos()
		{
			return boardScaleInfos;
		}

		public void SetCurrentBoardScaleInfo()
		{
			currBoardScaleInfo = boardScaleInfos[boardScaleNum];
			boardView.SetCurrentBoardScaleInfo(currBoardScaleInfo);
		}

		public BoardScaleInfo GetCurrentBoardScaleInfo()
		{
			return currBoardScaleInfo;
		}

		public NSTextField GetModeLabel()
		{
			return modeLabel;
		}

		public NSTextField GetTebanLabel()
		{
			return tebanLabel;
		}

		public GraphView GetGraphView()
		{
			return graphView;
		}

		public Kyokumen GetKyokumen()
		{
			return kyokumen;
		}

		/// <summary>
		/// Returns kyokumenList[tesu - 1], e.g. index 0 at tesu 1, or null at tesu 0 or beyond the
		/// list.
		/// </summary>
		public Kyokumen GetPrevKyokumen()
		{
			if(tesu > 0 && tesu <= kyokumenList.Count) {
				return kyokumenList[tesu-1];
			}
			return null;
		}

		public int GetKyokumenListCount()
		{
			return kyokumenList.Count;
		}

		public List<Te> GetMoveList()
		{
			return moveList;
		}

		public int GetPossibleMoves()
		{
			return possibleMoves;
		}

		public Te[] GetPossibleMoveArray()
		{
			return possibleMoveArray;
		}

		public bool IsKifuReplayForward()
		{
			return isKifuReplayForward;
		}

		/// <summary>
		/// Null before the first move, when tesu is 0 or the list is empty.
		/// </summary>
		public Te GetCurrentTe()
		{
			if(moveList.Count > 0 && tesu > 0) {
				return moveList[tesu-1];
			}
			return null;
		}

		/// <summary>
		/// Needs tesu of at least 2, e.g. tesu 2 returns moveList[0].
		/// </summary>
		public Te GetPrevTe()
		{
			if(tesu > 1 && tesu <= moveList.Count) {
				return moveList[tesu-2];
			}
			return null;
		}

		/// <summary>
		/// The move that follows the current position, or null at the end of the record.
		/// </summary>
		public Te GetNextTe()
		{
			if(moveList.Count > 0 && tesu < moveList.Count) {
				return moveList[tesu];
			}
			return null;
		}

		public ViewPref GetViewPref()
		{
			return viewPref;
		}

		public MakeGamePref GetMakeGamePref()
		{
			return makeGamePref;
		}

		/// <summary>
		/// The waiting state is read from the mode label text, not from a flag.
		/// </summary>
		public bool IsWaiting()
		{
			return modeLabel.StringValue.Equals(Properties.Resources.Waiting);
		}

		public NetworkStatus GetNetworkStatus()
		{
			return networkInfo.Status;
		}

		public bool ResignButtonEnabled()
		{
			return toolResignButton.Enabled;
		}

		public int GetOrgGraphSplitUpperHeight()
		{
			return orgGraphSplitUpperHeight;
		}

		public override void ViewDidLayout()
		{
			base.ViewDidLayout();
			MainWindowDelegate windowDelegate = (MainWindowDelegate)View.Window.Delegate;
			// Layout is skipped while the window delegate is zooming.
			if(windowDelegate != null && windowDelegate.ZoomingWindowNow()) {
				return;
			}
			// A window smaller than the current scale's minimum size is set back to that size and
			// this pass ends.
			if(View.Window.Frame.Height < currBoardScaleInfo.WindowMinSize.Height || View.Window.Frame.Width < currBoardScaleInfo.WindowMinSize.Width) {
				View.Window.SetFrame(new CGRect(View.Window.Frame.Location, currBoardScaleInfo.WindowMinSize), true);
				return;
			}
			// When the window is wider than the view, the view, graph split view and comment box
			// widen to fill it; otherwise the name and time panel narrows to the visible width,
			// never below its original width, and the info views resize.
			if(View.Frame.Width < View.Window.Frame.Width) {
				View.SetFrameSize(new CGSize(View.Window.Frame.Width, View.Window.Frame.Height - TitleBarHeight));
				CGSize graphSplitViewSize = new CGSize(View.Window.Frame.Width - (boardView.Frame.Width + PanelGap), graphSplitView.Frame.Height);
				graphSplitView.SetFrameSize(graphSplitViewSize);
				CGRect commentBoxRect = commentBox.Frame;
				commentBoxRect.Width = graphSplitView.Frame.Width - commentBox.Frame.Left;
				commentBox.SetFrameSize(commentBoxRect.Size);
			} else {
				int nameTimePanelWidth = (int)(View.Frame.Width - nameTimeView.Frame.Left);
				int orgWidth = (int)nameTimeView.GetOrgFrame().Width;
				if(nameTimePanelWidth < nameTimeView.Frame.Width && nameTimePanelWidth >= orgWidth) {
					CGSize nameTimeSize = nameTimeView.Frame.Size;
					nameTimeSize.Width = nameTimePanelWidth;
					nameTimeView.SetFrameSize(nameTimeSize);
					nameTimeView.ChangeDragRect();
				}
				ChangeInfoViewSize();
				ToolTipUtil.SetToolTipIfNeeded(seriesLabel);
			}
		}

		[Export ("splitView:constrainSplitPosition:ofSubviewAt:")]
		public NFloat ConstrainSplitPosition(NSSplitView splitView, NFloat proposedPosition, nint subviewDividerIndex)
		{
			// The divider snaps to 20-point steps from minPos, clamped between minPos and maxPos,
			// which keeps GraphMinHeight for the graph; e.g. minPos 100 and a proposal of 133 give
			// 100 + (33 + 10) / 20 * 20 = 140.
			int lineCount = ((int)graphSplitView.Frame.Height - (orgGraphSplitUpperHeight - 80 + 1) - Const.GraphMinHeight) / 20;
			int graphSplitUpperHeight = Const.GraphMinHeight + 20 * lineCount;
			int minPos = (int)graphSplitView.Frame.Height - (graphSplitUpperHeight + 1);
			int maxPos = (int)graphSplitView.Frame.Height - (Const.GraphMinHeight + 1);
			int splitUpperHeight = (int)proposedPosition - minPos;
			if(proposedPosition > maxPos) {
				proposedPosition = maxPos;
			} else if(proposedPosition < minPos) {
				proposedPosition = minPos;
			} else {
				proposedPosition = minPos + (splitUpperHeight + 10) / 20 * 20;
			}
			return proposedPosition;
		}

		[Export ("splitViewDidResizeSubviews:")]
		public void DidResizeSubviews(NSNotification notification)
		{
			// The kifu table area is cut to a whole number of rows and pinned to the bottom of the
			// upper pane, e.g. a 302-point pane with 20-point rows gives (300 - 2) / 20 = 14 rows
			// and a 282-point area.
			int scrollViewHeight = (int)graphSplitView.Subviews[0].Frame.Height - 2;
			int rowHeight = (int)kifuTableView.RowHeight + (int)kifuTableView.IntercellSpacing.Height;
			int rowCount = (scrollViewHeight - 2) / rowHeight;
			NSView kifuTableRoom = kifuTableView.Superview.Superview;
			CGSize roomSize = kifuTableRoom.Frame.Size;
			roomSize.Height = rowHeight * rowCount + 2;
			kifuTableRoom.SetFrameSize(roomSize);
			kifuTableRoom.SetFrameOrigin(new CGPoint(0, graphSplitView.Subviews[0].Frame.Height - roomSize.Height));
		}

		public NSDragOperation DraggingEntered(INSDraggingInfo info, string[] types)
		{
			// Drops are refused while opening is disabled, a modal window is up or a piece is
			// being dragged; only one existing file with a listed extension, matched ignoring
			// case, is accepted as a copy.
			if(!toolOpenButton.Enabled || NSApplication.SharedApplication.ModalWindow != null || IsKomaMovingWithMouse()) {
				return NSDragOperation.None;
			}
			NSPasteboard board = info.DraggingPasteboard;
			string type = board.GetAvailableTypeFromArray(types);
			if(type.Equals((string)NSPasteboard.NSPasteboardTypeFileUrl)) {
				NSObject obj = board.GetPropertyListForType("NSFilenamesPboardType");
				if(obj is NSArray) {
					NSArray array = (NSArray)obj;
					if(array.Count == 1) {
						string filePath = (string)array.GetItem<NSString>(0);
						if(!File.Exists(filePath)) {
							return NSDragOperation.None;
						}
						if(filePath.EndsWith(".csa", true, null) || filePath.EndsWith(".kif", true, null) || filePath.EndsWith(".ki2", true, null) || filePath.EndsWith(".bod", true, null) || filePath.EndsWith(".psn", true, null) || filePath.EndsWith(".kfk", true, null)) {
							return NSDragOperation.Copy;
						}
					}
				}
			}
			return NSDragOperation.None;
		}

		public bool PerformDragOperation(INSDraggingInfo info)
		{
			if(!toolOpenButton.Enabled) {
				return false;
			}
			NSArray array = (NSArray)info.DraggingPasteboard.GetPropertyListForType("NSFilenamesPboardType");
			string filePath = (string)array.GetItem<NSString>(0);
			// .kfk files open as a game analysis; every other file opens as a kifu file.
			if(filePath.EndsWith(".kfk", true, null)) {
				OpenGameAnalysis(filePath);
			} else {
				OpenKifuFile(filePath);
			}
			return true;
		}

		public void DragAndDropFileIcon(string filePath)
		{
			// Same routing as a drop, for a file passed by path rather than through the
			// pasteboard.
			if(!toolOpenButton.Enabled || IsKomaMovingWithMouse()) {
				return;
			}
			if(filePath.EndsWith(".kfk", true, null)) {
				OpenGameAnalysis(filePath);
			} else {
				OpenKifuFile(filePath);
			}
		}

		public bool ShouldClose()
		{
			if(terminateCalled) {
				return true;
			}
			bool returnValue = true;
			// The user is asked only outside a changeable mode; the first button (1000) is No,
			// which keeps the app running.
			if(!IsChangeableMode()) {
				if(AlertUtil.ShowQuestion(Properties.Resources.Confirm, Properties.Resources.WantToQuit, Properties.Resources.No, Properties.Resources.Yes) == 1000) { // 終了しない
					returnValue = false;
				}
			}
			if(returnValue) {
				// Termination is requested from here, with terminateCalled set first.
				terminateCalled = true;
				NSApplication.SharedApplication.Terminate(this);
			}
			return returnValue;
		}

		public void WillClose()
		{
			// Engines and the TCP connection are shut down before preferences, engines and game
			// results are written; the optional shell script runs last.
			KillProcessIfAlive();
			CloseTCPIfOpen();
			XMLUtil.SavePreference(this);
			XMLUtil.SaveEnginePreference(engineList);
			XMLUtil.SaveGameResultPreference(gameResultList);
			if(shellScriptPath != null && File.Exists(shellScriptPath)) {
				TaskUtil.MakeScriptTask(shellScriptPath).Launch(out _);
			}
		}
	}
}
