/*
 * MainForm is the main window. Its constructor loads embedded board, piece and button images and
 * sound files, then works out the board and piece-stand rectangles from the loaded bitmap sizes.
 * It then attaches the graph and info-view controls, loads the saved preferences and sets up the
 * record and the board. The order of calls matters. isJapanese must be set before resource
 * loading, because it picks the image variants. Resource loading must come before layout, because
 * komaSize comes from highlightBitmap and boardRect from boardBitmaps[0]. The preference load
 * comes before the tooltips that read analyzePref, analyzeGamePref and problemPref.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.IO.Pipes;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using System.Reflection;
using System.Media;

namespace Shogidokoro
{
    public partial class MainForm : Form
    {
        #region 定数
        /// <summary>
        /// Composite format strings whose {0} placeholder is filled in by the caller with the move
        /// text.
        /// </summary>
        const string illegalMoveStr = "Illegal move {0}";
        const string illegalTsumeMoveStr = "Next move {0} is illegal";
        /// <summary>
        /// Takes two arguments: {0} is the actor and {1} is the action text, which is shown inside
        /// double quotes.
        /// </summary>
        const string illegalActionStr = "{0}'s illegal action \"{1}\"";
        #endregion

        #region インスタンス変数

        // アイコン、背景
        private bool isJapanese; // 日本語バージョン
        /// <summary>
        /// Four board images, one per zoom step, loaded as ban.png, ban1.png, ban2.png and
        /// ban3.png; index 0 also sets the size of boardRect.
        /// </summary>
        private Bitmap[] boardBitmaps = new Bitmap[4];
        /// <summary>
        /// Laid out as four blocks of 32, one per zoom step, indexed by step*32 + pieceCode - 16.
        /// Pieces of the first player use codes 17-31 (slots 1-15) and the second player's use
        /// 33-47 (slots 17-31), so slots 0 and 16 of each block get no bitmap in the loader. The
        /// highest slot, 3*32+31 = 127, fits the 128-element array. The codes in mochigomaKindArray
        /// (23 down to 17, then 33 up to 39) index into this same scheme.
        /// </summary>
        private Bitmap[] komaBitmaps = new Bitmap[128]; // 必要な分確保する
        /// <summary>
        /// Japanese or English square-label image, chosen in GetResourcesFromExecutingAssembly from
        /// isJapanese; rotatedMasuBitmap is its counterpart for the rotated view.
        /// </summary>
        private Bitmap masuBitmap;
        private Bitmap rotatedMasuBitmap;
        /// <summary>
        /// Its width and height become komaSize, so every piece cell and stand rectangle is
        /// measured from this image.
        /// </summary>
        private Bitmap highlightBitmap;
        private Bitmap baseBitmap; // 背景+升
        private Bitmap currentBitmap; // 背景+升+現在の局面
        /// <summary>
        /// The three moving* bitmaps are working images for a piece being moved: movingBackBitmap
        /// is the full picture-box size and movingKomaCountBitmap is one piece cell.
        /// </summary>
        private Bitmap movingKomaBitmap;
        private Bitmap movingKomaCountBitmap;
        private Bitmap movingBackBitmap;
        // 盤面位置
        private const int boardMarginV = 11;
        /// <summary>
        /// Pixel spacing used by the constructor's layout: edgeGap is the outer margin, boardGap is
        /// the space between board and stands, mochigomaMargin widens a stand past one piece, and
        /// boardMarginV pads a stand's height past seven pieces.
        /// </summary>
        private const int boardMarginH = 12;
        private const int mochigomaMargin = 28;
        private const int edgeGap = 3;
        private const int boardGap = 10;
        /// <summary>
        /// Set once in the constructor from highlightBitmap; the stand rectangles below are derived
        /// from it.
        /// </summary>
        private Size komaSize;
        private Rectangle boardRect;
        private Rectangle goteKomadaiRect;
        private Rectangle senteKomadaiRect;
        /// <summary>
        /// One-cell boxes stacked under the second player's stand; both the first and second
        /// player's boxes share that stand's left edge.
        /// </summary>
        private Rectangle goteKingKomadaiRect;
        private Rectangle senteKingKomadaiRect;
        // 一時ファイル管理
        private string[] komaotoTempPath = new string[2];
        /// <summary>
        /// Fifteen voice temp-file paths per language, filled at indexes 0-14 by the j - 1 loop in
        /// the resource loader.
        /// </summary>
        private string[] eVoiceTempPath = new string[15];
        private string[] jVoiceTempPath = new string[15];
        // ボタン
        private Image interruptButtonImage;
        private Image analyzeButtonImage;
        private Image startAnalyzeButtonImage;
        private Image quitAnalyzeButtonImage;
        // 手番ラベル
        private string senteTurnStr;
        private string goteTurnStr;
        // 持ち駒
        private byte[] mochigomaKindArray = new byte[14] { 23, 22, 21, 20, 19, 18, 17, // 先手
                                                           33, 34, 35, 36, 37, 38, 39 }; // 後手


        private bool isBoardViewRotated;
        private List<KifuInfo> kifuInfoList = new List<KifuInfo>();
        private int currKifuInfoNum;
        private List<Kyokumen> kyokumenList = new List<Kyokumen>();
        private List<Te> moveList = new List<Te>();
        private List<int> timeList = new List<int>();
        private Kyokumen kyokumen;
        private int tesu;
        /// <summary>
        /// Fixed-size buffer of 600 moves, with possibleMoves alongside it.
        /// </summary>
        private Te[] possibleMoveArray = new Te[600];
        private int possibleMoves;
        private MoveKomaInfo moveKomaInfo = new MoveKomaInfo();
        private AnimationInfo animationInfo = new AnimationInfo();
        private PanelResizeInfo panelResizeInfo = new PanelResizeInfo();
        private TimeInfo timeInfo = new TimeInfo();
        private BoardMode boardMode;
        private NetworkInfo networkInfo;
        private SeriesInfo seriesInfo;
        private MatchInfo matchInfo;
        private ProblemInfo problemInfo;
        private AnalyzeInfo analyzeInfo;
        private AnalyzeGameInfo analyzeGameInfo;
        private bool sendSetOption;
        // ファイル関連
        private string currFilePath = "";
        private KifuType currKifuType;
        private int openKifuFilterIndex = 1;
        private int saveKifuFilterIndex = 1;
        private int saveBoardFilterIndex = 1;
        private int openAnalysisFilterIndex = 1;
        private int saveImageFilterIndex = 1;
        // 各ウインドウ、リソース管理
        public DebugForm debugForm;
        public TournamentResultForm tournamentResultForm;
        public AnalyzeGameResultForm analyzeGameResultForm;
        public GameResultForm gameResultForm;
        private WaitConnectForm waitForm;
        private GraphControl graphControl;
        /// <summary>
        /// Two info views, attached to infoViewPanel1 and infoViewPanel2 in the constructor.
        /// </summary>
        private InfoViewControl[] infoViewControl = new InfoViewControl[2];
        public List<Engine> engineList = new List<Engine>();
        public List<GameResult> gameResultList = new List<GameResult>();
        private bool isGameResultListModified = true;
        // 各エンジンとのインターフェイス
        private ProcessInfo[] processInfo = new ProcessInfo[2];
        // ネットワーク通信
        private StreamWriter clientWriter;
        private StreamReader clientReader;
        private TcpListener tcpListener;
        private bool isSelectedIndexChangeable;
        private bool isPonderCanceledByUndo;
        private bool mainFormClosed;
        // リプレイで前進か後退か
        private bool isKifuReplayForward = true;
        private string positionCmdStr = "";

        // 読み込んだ各種環境
        public ViewPref viewPref = new ViewPref();
        public OpenSavePref openSavePref = new OpenSavePref();
        public MatchPref matchPref = new MatchPref();
        public ServerMatchPref serverMatchPref = new ServerMatchPref();
        /// <summary>
        /// Three separate ServerMatchPref instances, so the general server settings and the two
        /// variants are stored apart even though they share one type.
        /// </summary>
        public ServerMatchPref serverMatchFloodgatePref = new ServerMatchPref();
        public ServerMatchPref serverMatchDenouPref = new ServerMatchPref();
        public P2PMatchPref p2pMatchPref = new P2PMatchPref();
        public TournamentPref tournamentPref = new TournamentPref();
        public TimePref timePref = new TimePref();
        public MatchOptionPref matchOptionPref = new MatchOptionPref();
        public AutoSavePref autoSavePref = new AutoSavePref();
        public ProblemPref problemPref = new ProblemPref();
        /// <summary>
        /// Analysis settings reuse the ProblemPref type; the constructor builds the analyze button
        /// tooltip from this instance, not from problemPref.
        /// </summary>
        public ProblemPref analyzePref = new ProblemPref();
        public AnalyzeGamePref analyzeGamePref = new AnalyzeGamePref();
        public MakeGamePref makeGamePref = new MakeGamePref();
        #endregion
        #region コントロール
        private IContainer components;
        private PictureBox boardPictureBox;
        private MenuStrip menuStrip;
        private ToolStripMenuItem fileToolStripMenuItem;
        private ToolStripMenuItem quitToolStripMenuItem;
        private ToolStripMenuItem editToolStripMenuItem;
        private ToolStripMenuItem matchToolStripMenuItem;
        private ToolStripMenuItem normalMatchToolStripMenuItem;
        private ListBox kifuListBox;
        private ToolStripMenuItem openToolStripMenuItem;
        private ToolStripMenuItem saveToolStripMenuItem;
        private ToolStripMenuItem saveAsToolStripMenuItem;
        private SaveFileDialog saveFileDialog;
        private Label modeLabel;
        private Label tebanLabel;
        private ToolStripMenuItem positionEditToolStripMenuItem;
        private ToolStripMenuItem startPositionEditToolStripMenuItem;
        private ToolStripMenuItem changeTebanToolStripMenuItem;
        private ToolStripMenuItem viewToolStripMenuItem;
        private ToolStripMenuItem debugFormToolStripMenuItem;
        private ToolStrip toolStrip;
        private ToolStripButton toolFirstMoveButton;
        private ToolStripButton toolStopMoveButton;
        private ToolStripButton toolLastMoveButton;
        private ToolStripButton toolReverseMoveButton;
        private ToolStripButton toolPrevMoveButton;
        private ToolStripButton toolNextMoveButton;
        private ToolStripButton toolForwardMoveButton;
        private Label label1;
        private Label label2;
        private Label timeLabel;
        private Label byoyomiLabel;
        private Label senteNameLabel;
        private Label goteNameLabel;
        private Label senteTimeLabel;
        private Label goteTimeLabel;
        private Label senteByoyomiLabel;
        private Label goteByoyomiLabel;
        private ToolStripMenuItem p2PMatchToolStripMenuItem;
        private ToolStripMenuItem serverMatchToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem1;
        private ToolStripMenuItem initHirateToolStripMenuItem;
        private ToolStripMenuItem initKomaochiToolStripMenuItem;
        private ToolStripMenuItem initKyoochiToolStripMenuItem;
        private ToolStripMenuItem initKakuochiToolStripMenuItem;
        private ToolStripMenuItem initHishaochiToolStripMenuItem;
        private ToolStripMenuItem initHikyoochiToolStripMenuItem;
        private ToolStripMenuItem initNimaiochiToolStripMenuItem;
        private ToolStripMenuItem initYonmaiochiToolStripMenuItem;
        private ToolStripMenuItem initRokumaiochiToolStripMenuItem;
        private ToolStripMenuItem initHachimaiochiToolStripMenuItem;
        private ToolStripMenuItem initJumaiochiToolStripMenuItem;
        private OpenFileDialog openFileDialog;
        private ToolStripMenuItem copyKifuToolStripMenuItem;
        private ToolStripMenuItem copyKifuEachToolStripMenuItem;
        private ToolStripMenuItem copyKifuCSAToolStripMenuItem;
        private ToolStripMenuItem copyKifuKIFToolStripMenuItem;
        private ToolStripMenuItem copyBoardToolStripMenuItem;
        private ToolStripMenuItem copyBoardEachToolStripMenuItem;
        private ToolStripMenuItem copyBoardCSAToolStripMenuItem;
        private ToolStripMenuItem copyBoardKIFToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem2;
        private ToolStripMenuItem pasteToolStripMenuItem;
        private ToolStripButton toolInterruptButton;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripButton toolResignButton;
        private ToolStripButton toolUndoButton;
        private ToolStripMenuItem initTsumeToolStripMenuItem;
        private System.Windows.Forms.Timer kifuTimer;
        private ToolStripMenuItem rotateBoardViewToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem3;
        private ToolStripMenuItem viewPrefFormToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem4;
        private ToolStripMenuItem manageEngineToolStripMenuItem;
        private ToolStripButton toolMoveNowButton;
        private GroupBox commentGroupBox;
        private Button deleteCommentButton;
        private Button updateCommentButton;
        private Panel nameTimePanel;
        private ToolStripLabel seriesLabel;
        private ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.Timer resultTimer;
        private ToolStripSeparator toolStripMenuItem5;
        private Panel graphPanel;
        private Panel infoViewPanel1;
        private Panel infoViewPanel2;
        private ToolStripButton toolLogoutButton;
        private ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.Timer seriesTimer;
        private System.Windows.Forms.Timer byoTimer;
        private ToolStripMenuItem helpToolStripMenuItem;
        private ToolStripMenuItem versionToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem6;
        private ToolStripMenuItem changePlayerNameToolStripMenuItem;
        private System.Windows.Forms.Timer logoutTimer;
        private ToolStripMenuItem copyKifuPSNToolStripMenuItem;
        private ToolStripMenuItem copyBoardPSNToolStripMenuItem;
        private ToolStripMenuItem copyKifuKI2ToolStripMenuItem;
        private ToolStripMenuItem problemToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem7;
        private System.Windows.Forms.Timer problemResultTimer;
        private ToolStripButton toolProblemButton;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripButton toolAnalyzeButton;
        private ToolStripMenuItem analyzeToolStripMenuItem;
        private ToolStripMenuItem rotatePositionToolStripMenuItem;
        private System.Windows.Forms.Timer animationTimer;
        private ToolStripMenuItem serverMatchFloodgateToolStripMenuItem;
        private System.Windows.Forms.Timer keepAliveTimer;
        private ToolStripMenuItem gameResultToolStripMenuItem;
        private ToolStripMenuItem copyKifuPSN2ToolStripMenuItem;
        private System.Windows.Forms.Timer quitTimer;
        private ToolStripMenuItem tournamentToolStripMenuItem;
        private System.Windows.Forms.Timer tournamentTimer;
        private ToolStripMenuItem tournamentResultToolStripMenuItem;
        private ContextMenuStrip branchContextMenuStrip;
        private ToolStripMenuItem copyKifuKIFCurrentToolStripMenuItem;
        private ToolStripMenuItem makeGameToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem8;
        private ToolStripMenuItem copyKifuPSNCurrentToolStripMenuItem;
        private ToolStripMenuItem analyzeGameToolStripMenuItem;
        private ToolStripMenuItem analyzeGameResultToolStripMenuItem;
        private ToolStripMenuItem openGameAnalysisToolStripMenuItem;
        private ToolStripMenuItem saveGameAnalysisToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem9;
        private ToolStripMenuItem consecutiveAnalyzeToolStripMenuItem;
        private ToolStripMenuItem saveBoardToolStripMenuItem;
        private ToolStripMenuItem consecutiveProblemToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem10;
        private RichTextBox commentRichTextBox;
        private ContextMenuStrip commentContextMenuStrip;
        private ToolStripMenuItem undoCommentToolStripMenuItem;
        private ToolStripMenuItem redoCommentToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem11;
        private ToolStripMenuItem cutCommentToolStripMenuItem;
        private ToolStripMenuItem copyCommentToolStripMenuItem;
        private ToolStripMenuItem pasteCommentToolStripMenuItem;
        private ToolStripMenuItem deleteCommentToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem12;
        private ToolStripMenuItem selectAllCommentToolStripMenuItem;
        private ToolStripButton toolOpenButton;
        private ToolStripButton toolSaveButton;
        private ToolStripButton toolAnalyzeGameButton;
        private ToolStripSeparator toolStripSeparator5;
        private ToolStripSeparator toolStripMenuItem13;
        private ToolStripMenuItem addPvToBranchToolStripMenuItem;
        private ToolStripButton toolEnterKingButton;
        private ContextMenuStrip pieceContextMenuStrip;
        private ToolStripMenuItem saveBoardImageToolStripMenuItem;
        private ToolStripMenuItem saveGraphImageToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem14;
        private ToolStripMenuItem copyBoardImageToolStripMenuItem;
        private ToolStripMenuItem copyGraphImageToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem15;
        private ToolStripMenuItem serverMatchDenouToolStripMenuItem;
        private Label goteKingLabel;
        private Label senteKingLabel;
        #endregion
        #region プロパティ
        /// <summary>
        /// Read-only; the mode is changed only through SetBoardMode, which the constructor calls
        /// with BoardMode.Normal.
        /// </summary>
        public BoardMode BoardMode
        {
            get { return boardMode; }
        }
        #endregion
        #region コンストラクタ
        public MainForm()
        {
            // Must run first: every menu item, button and the picture box used below is created
            // here, including the toolbar buttons whose images the resource loader replaces.
            InitializeComponent();
            // Takes this item out of the Match dropdown at startup, so it is not shown even though
            // its field and serverMatchDenouPref still exist.
            matchToolStripMenuItem.DropDownItems.Remove(serverMatchDenouToolStripMenuItem);

            // 日本語の場合に色々対応する
            isJapanese = Properties.Resources.Language.Equals("Japanese");

            // リソースのロード
            GetResourcesFromExecutingAssembly();
            // 盤面位置を初期化
            komaSize = new Size(highlightBitmap.Width, highlightBitmap.Height);
            // komaSize was just taken from the highlight image. A stand is one piece wide plus
            // mochigomaMargin, and seven pieces tall plus boardMarginV. For example, a 40x44 cell
            // gives a stand of 68x319.
            Size komadaiSize = new Size(komaSize.Width + mochigomaMargin, komaSize.Height * 7 + boardMarginV);
            // The second player's stand sits at the top-left corner, inset by edgeGap on both
            // axes: (3,3) in the example.
            goteKomadaiRect = new Rectangle(edgeGap, edgeGap,
                komadaiSize.Width, komadaiSize.Height);
            // The board starts boardGap right of that stand: x = 3 + 68 + 10 = 81 in the example.
            // It takes its size from the first zoom board image.
            boardRect = new Rectangle(goteKomadaiRect.Right + boardGap, edgeGap,
                boardBitmaps[0].Width, boardBitmaps[0].Height);
            // The first player's stand sits boardGap right of the board and is bottom-aligned with
            // it, so its top is boardRect.Bottom minus the stand height.
            senteKomadaiRect = new Rectangle(
                boardRect.Right + boardGap, boardRect.Bottom - komadaiSize.Height,
                komadaiSize.Width, komadaiSize.Height);
            // The two king boxes are stacked below the second player's stand with 1-pixel gaps:
            // the second player's at stand bottom + 1, the first player's one cell and 1 pixel
            // lower.
            goteKingKomadaiRect = new Rectangle(goteKomadaiRect.Left, goteKomadaiRect.Bottom + 1,
                komaSize.Width, komaSize.Height);
            senteKingKomadaiRect = new Rectangle(goteKomadaiRect.Left, goteKingKomadaiRect.Bottom + 1,
                komaSize.Width, komaSize.Height);
            // These buffers match the picture box's size at construction time;
            // movingKomaCountBitmap is the size of one piece cell.
            currentBitmap = new Bitmap(boardPictureBox.Width, boardPictureBox.Height);
            movingBackBitmap = new Bitmap(boardPictureBox.Width, boardPictureBox.Height);
            movingKomaCountBitmap = new Bitmap(komaSize.Width, komaSize.Height);

            // グラフコントロールの作成
            graphControl = new GraphControl(this, true);
            // The graph control must exist before the mouse-wheel hook added to it further down.
            graphPanel.Controls.Add(graphControl);

            // Each info view is given this form and put into its own panel; index 0 goes to panel
            // 1.
            infoViewControl[0] = new InfoViewControl(this);
            infoViewPanel1.Controls.Add(infoViewControl[0]);
            // InfoViewPanels
            infoViewControl[1] = new InfoViewControl(this);
            infoViewPanel2.Controls.Add(infoViewControl[1]);

            // 対局者名などのパネルのサイズをMainFormの最小サイズに連動させる
            nameTimePanel.MinimumSize = new Size(MinimumSize.Width - (nameTimePanel.Left + (Width - ClientSize.Width)), nameTimePanel.Height);            
            // The panel minimum set above is the form's minimum width minus the panel's left
            // offset and the window frame width (Width - ClientSize.Width), so the panel fills the
            // rest of the client area. The form then opens at that minimum width.
            this.Width = this.MinimumSize.Width;

            // ログの着手変更のためにマウスホイール(棋譜欄内とグラフ内)のイベントハンドラを設定する
            kifuListBox.MouseWheel += new MouseEventHandler(kifuListBox_MouseWheel);
            // Wheel events on the record list and the graph get their own handlers, so the wheel
            // can change the shown move from either control.
            graphControl.MouseWheel += new MouseEventHandler(graphControl_MouseWheel);

            // リッチテキストのプロパティ変更
            commentRichTextBox.LanguageOption = RichTextBoxLanguageOptions.UIFonts;

            // Unix環境で日本語を表示するためのフォント設定
            if (Environment.OSVersion.Platform == PlatformID.Unix && isJapanese)
            {
                // On Unix with the Japanese resources, the record list gets an explicit font so
                // Japanese text can be shown.
                kifuListBox.Font = new Font("TakaoGothic", 9.75F);
            }

            // 名前と時間の情報をクリアする
            ClearNameAndTimeInfo();
            // ファイル名を初期化する
            SetCurrFilePath("");
            // 棋戦情報
            seriesLabel.Text = "";

            // 環境ファイルを設定のためにロードする
            XMLUtil.LoadPreference(this);
            // Runs after XMLUtil.LoadPreference has filled the public *Pref fields from the saved
            // environment, then the base board image is built and the preferred engines are
            // applied.
            MakeBaseBitmap();
            AdoptPrefEngines();
           
            // Each tooltip is built from its resource text plus the matching preference object, so
            // the preferences must already be loaded here.
            toolAnalyzeButton.ToolTipText = (ToolTipUtil.GetToolTipText(Properties.Resources.AnalyzeToolTip, analyzePref));
            toolAnalyzeGameButton.ToolTipText = (ToolTipUtil.GetToolTipText(Properties.Resources.AnalyzeGameToolTip, analyzeGamePref));
            toolProblemButton.ToolTipText = (ToolTipUtil.GetToolTipText(Properties.Resources.ProblemToolTip, problemPref));


            // 開発ツール(エンジンへの入出力表示)、各結果ウインドウを作る
            debugForm = new DebugForm(this);
            // Registers the new debug window with DebugFormUtil, so code that goes through that
            // utility writes to this instance.
            DebugFormUtil.SetDebugForm(debugForm);
            tournamentResultForm = new TournamentResultForm(this);
            analyzeGameResultForm = new AnalyzeGameResultForm(this);
            // Unlike the other result windows, this one gets only viewPref, not the main form.
            gameResultForm = new GameResultForm(viewPref);

            // 棋譜記録を初期化する
            InitKifuInfoList();

            // 将棋盤を初期化する
            kyokumen = new Kyokumen();
            // Runs after a fresh Kyokumen has been created and after InitKifuInfoList, so board
            // setup works on a new position and an empty record.
            InitializeBoard();
            // Starts in normal mode; the BoardMode property reports this value until SetBoardMode
            // is called again.
            SetBoardMode(BoardMode.Normal);

            // 編集メニューに追加する
            SetupEditMenu();

            // リプレイの再生速度
            ReplaySpeedToInterval();
        }

        #endregion

        /// <summary>
        /// リソースのロード
        /// </summary>
        void GetResourcesFromExecutingAssembly()
        {
            // Every image and sound below is read as an embedded manifest resource of this
            // assembly by its full dotted name.
            Assembly myAssembly = Assembly.GetExecutingAssembly();
            // 盤
            string ichimaZoomStr = "";
            // The suffix stays empty for i = 0 and becomes "1", "2" or "3" after that, so the
            // names run ban.png, ban1.png, ban2.png and ban3.png.
            for (int i = 0; i < 4; i++)
            {
                if (i > 0) { ichimaZoomStr = i.ToString(); }
                boardBitmaps[i] = new Bitmap(myAssembly.GetManifestResourceStream("Shogidokoro.images.ban" + ichimaZoomStr + ".png"));                
            }
            // 升目
            if (isJapanese)
            { 
                // In the Japanese branch the square labels and analyze images get J variants, and
                // most toolbar buttons have their images replaced.
                masuBitmap = new Bitmap(myAssembly.GetManifestResourceStream("Shogidokoro.images.masu.png"));
                rotatedMasuBitmap = new Bitmap(myAssembly.GetManifestResourceStream("Shogidokoro.images.rotatedMasu.png"));
                startAnalyzeButtonImage = new Bitmap(myAssembly.GetManifestResourceStream("Shogidokoro.icons.startAnalyzeJ.png"));
                quitAnalyzeButtonImage = new Bitmap(myAssembly.GetManifestResourceStream("Shogidokoro.icons.quitAnalyzeJ.png"));
                toolLogoutButton.Image = new Bitmap(myAssembly.GetManifestResourceStream("Shogidokoro.icons.logoutJ.png"));
                toolResignButton.Image = new Bitmap(myAssembly.GetManifestResourceStream("Shogidokoro.icons.resignJ.png"));
                toolUndoButton.Image = new Bitmap(myAssembly.GetManifestResourceStream("Shogidokoro.icons.undoJ.png"));
                toolMoveNowButton.Image = new Bitmap(myAssembly.GetManifestResourceStream("Shogidokoro.icons.moveNowJ.png"));
                toolEnterKingButton.Image = new Bitmap(myAssembly.GetManifestResourceStream("Shogidokoro.icons.enterKingJ.png"));
                toolInterruptButton.Image = new Bitmap(myAssembly.GetManifestResourceStream("Shogidokoro.icons.interruptJ.png"));
                toolAnalyzeButton.Image = new Bitmap(myAssembly.GetManifestResourceStream("Shogidokoro.icons.analyzeJ.png"));
                toolAnalyzeGameButton.Image = new Bitmap(myAssembly.GetManifestResourceStream("Shogidokoro.icons.analyzeGameJ.png"));
                toolProblemButton.Image = new Bitmap(myAssembly.GetManifestResourceStream("Shogidokoro.icons.problemJ.png"));
            }
            else
            {
                // The English branch loads only the E square labels and analyze start/quit images,
                // so the other toolbar buttons keep the images set by InitializeComponent.
                masuBitmap = new Bitmap(myAssembly.GetManifestResourceStream("Shogidokoro.images.masuE.png"));
                rotatedMasuBitmap = new Bitmap(myAssembly.GetManifestResourceStream("Shogidokoro.images.rotatedMasuE.png"));
                startAnalyzeButtonImage = new Bitmap(myAssembly.GetManifestResourceStream("Shogidokoro.icons.startAnalyzeE.png"));
                quitAnalyzeButtonImage = new Bitmap(myAssembly.GetManifestResourceStream("Shogidokoro.icons.quitAnalyzeE.png")); 
            }
            // The highlight image is the same for both languages; its size later becomes komaSize.
            highlightBitmap = new Bitmap(myAssembly.GetManifestResourceStream("Shogidokoro.images.highlightRed.png"));
            // 中断ボタンは移動や使用可能状態によって画像が変わるので、インスタンス変数に保存する
            // 検討ボタンも同様
            interruptButtonImage = toolInterruptButton.Image;
            // Read after the language branch, so the saved images are whichever ones the buttons
            // hold now: the J images in Japanese, the designer images otherwise.
            analyzeButtonImage = toolAnalyzeButton.Image;
            // 駒
            string hanScaleStr = "";
            // Same suffix scheme as the boards: the first step loads senteFu.png, the next
            // senteFu1.png, and so on. Each step fills its own 32-slot block.
            for (int i = 0; i < 4; i++)
            {
                if (i > 0) { hanScaleStr = i.ToString(); }
                // Slot = step*32 + code - 16. For example, code 17 (senteFu) goes to slot 1 at the
                // first step and to slot 33 at the second step.
                komaBitmaps[(i * 32) + 17 - 16] = new Bitmap(myAssembly.GetManifestResourceStream("Shogidokoro.images.senteFu" + hanScaleStr + ".png"));
                komaBitmaps[(i * 32) + 18 - 16] = new Bitmap(myAssembly.GetManifestResourceStream("Shogidokoro.images.senteKyo" + hanScaleStr + ".png"));
                komaBitmaps[(i * 32) + 19 - 16] = new Bitmap(myAssembly.GetManifestResourceStream("Shogidokoro.images.senteKei" + hanScaleStr + ".png"));
                komaBitmaps[(i * 32) + 20 - 16] = new Bitmap(myAssembly.GetManifestResourceStream("Shogidokoro.images.senteGin" + hanScaleStr + ".png"));
                komaBitmaps[(i * 32) + 21 - 16] = new Bitmap(myAssembly.GetManifestResourceStream("Shogidokoro.images.senteKin" + hanScaleStr + ".png"));
                komaBitmaps[(i * 32) + 22 - 16] = new Bitmap(myAssembly.GetManifestResourceStream("Shogidokoro.images.senteKaku" + hanScaleStr + ".png"));
                komaBitmaps[(i * 32) + 23 - 16] = new Bitmap(myAssembly.GetManifestResourceStream("Shogidokoro.images.senteHisha" + hanScaleStr + ".png"));
                komaBitmaps[(i * 32) + 25 - 16] = new Bitmap(myAssembly.GetManifestResourceStream("Shogidokoro.images.senteTo" + hanScaleStr + ".png"));
                komaBitmaps[(i * 32) + 26 - 16] = new Bitmap(myAssembly.GetManifestResourceStream("Shogidokoro.images.senteNKyo" + hanScaleStr + ".png"));
                komaBitmaps[(i * 32) + 27 - 16] = new Bitmap(myAssembly.GetManifestResourceStream("Shogidokoro.images.senteNKei" + hanScaleStr + ".png"));
                komaBitmaps[(i * 32) + 28 - 16] = new Bitmap(myAssembly.GetManifestResourceStream("Shogidokoro.images.senteNGin" + hanScaleStr + ".png"));
                komaBitmaps[(i * 32) + 29 - 16] = new Bitmap(myAssembly.GetManifestResourceStream("Shogidokoro.images.senteOu" + hanScaleStr + ".png"));
                komaBitmaps[(i * 32) + 30 - 16] = new Bitmap(myAssembly.GetManifestResourceStream("Shogidokoro.images.senteUma" + hanScaleStr + ".png"));
                komaBitmaps[(i * 32) + 31 - 16] = new Bitmap(myAssembly.GetManifestResourceStream("Shogidokoro.images.senteRyu" + hanScaleStr + ".png"));
                // Code 24 gets the senteGyoku image (slot 8) and code 29 gets senteOu (slot 13),
                // so the first player has two king images.
                komaBitmaps[(i * 32) + 24 - 16] = new Bitmap(myAssembly.GetManifestResourceStream("Shogidokoro.images.senteGyoku" + hanScaleStr + ".png"));
                komaBitmaps[(i * 32) + 33 - 16] = new Bitmap(myAssembly.GetManifestResourceStream("Shogidokoro.images.goteFu" + hanScaleStr + ".png"));
                komaBitmaps[(i * 32) + 34 - 16] = new Bitmap(myAssembly.GetManifestResourceStream("Shogidokoro.images.goteKyo" + hanScaleStr + ".png"));
                komaBitmaps[(i * 32) + 35 - 16] = new Bitmap(myAssembly.GetManifestResourceStream("Shogidokoro.images.goteKei" + hanScaleStr + ".png"));
                komaBitmaps[(i * 32) + 36 - 16] = new Bitmap(myAssembly.GetManifestResourceStream("Shogidokoro.images.goteGin" + hanScaleStr + ".png"));
                komaBitmaps[(i * 32) + 37 - 16] = new Bitmap(myAssembly.GetManifestResourceStream("Shogidokoro.images.goteKin" + hanScaleStr + ".png"));
                komaBitmaps[(i * 32) + 38 - 16] = new Bitmap(myAssembly.GetManifestResourceStream("Shogidokoro.images.goteKaku" + hanScaleStr + ".png"));
                komaBitmaps[(i * 32) + 39 - 16] = new Bitmap(myAssembly.GetManifestResourceStream("Shogidokoro.images.goteHisha" + hanScaleStr + ".png"));
                komaBitmaps[(i * 32) + 41 - 16] = new Bitmap(myAssembly.GetManifestResourceStream("Shogidokoro.images.goteTo" + hanScaleStr + ".png"));
                komaBitmaps[(i * 32) + 42 - 16] = new Bitmap(myAssembly.GetManifestResourceStream("Shogidokoro.images.goteNKyo" + hanScaleStr + ".png"));
                komaBitmaps[(i * 32) + 43 - 16] = new Bitmap(myAssembly.GetManifestResourceStream("Shogidokoro.images.goteNKei" + hanScaleStr + ".png"));
                komaBitmaps[(i * 32) + 44 - 16] = new Bitmap(myAssembly.GetManifestResourceStream("Shogidokoro.images.goteNGin" + hanScaleStr + ".png"));
                komaBitmaps[(i * 32) + 45 - 16] = new Bitmap(myAssembly.GetManifestResourceStream("Shogidokoro.images.goteGyoku" + hanScaleStr + ".png"));
                komaBitmaps[(i * 32) + 46 - 16] = new Bitmap(myAssembly.GetManifestResourceStream("Shogidokoro.images.goteUma" + hanScaleStr + ".png"));
                komaBitmaps[(i * 32) + 47 - 16] = new Bitmap(myAssembly.GetManifestResourceStream("Shogidokoro.images.goteRyu" + hanScaleStr + ".png"));
                // For the second player the names are swapped: code 40 gets goteOu (slot 24) and
                // code 45 gets goteGyoku (slot 29).
                komaBitmaps[(i * 32) + 40 - 16] = new Bitmap(myAssembly.GetManifestResourceStream("Shogidokoro.images.goteOu" + hanScaleStr + ".png"));
            }
            // 効果音用の一時ファイル
            MakeSoundTempFile(myAssembly, "komaoto1", 0, komaotoTempPath);
            // Each call is given the array and an index, so komaoto1 maps to index 0 and komaoto2
            // to index 1 of komaotoTempPath.
            MakeSoundTempFile(myAssembly, "komaoto2", 1, komaotoTempPath);

            // Voices for both languages are prepared no matter what isJapanese is. Pass 0 fills
            // eVoiceTempPath with "e" names and pass 1 fills jVoiceTempPath with "j" names.
            for (int i = 0; i < 2; ++i)
            {
                string locale = (i == 0) ? "e" : "j";
                string[] voiceTempPath = (i == 0) ? eVoiceTempPath : jVoiceTempPath;
                // j runs from 1 to 15, and j - 1 gives storage indexes 0-14, which exactly fill
                // the 15-element arrays.
                for (int j = 1; j <= 15; ++j)
                {
                    string resouceName = "";
                    if (j <= 10)
                    {
                        // The first ten use two-digit numbers: j = 1 gives "e01" and j = 10 gives
                        // "e10".
                        resouceName = locale + j.ToString("00");
                    }
                    else
                    {
                        // The last five are multiples of ten with an "s" suffix: j = 11 gives
                        // "e10s" and j = 15 gives (15 - 10) * 10, which is "e50s".
                        resouceName = locale + ((j - 10) * 10).ToString() + "s";
                    }
                    // Stores the temp path for this resource at slot j - 1 of the language's
                    // array.
                    MakeSoundTempFile(myAssembly, resouceName, j - 1, voiceTempPath);
                }
            }
        }
    }
}
