using System.Drawing;
using System.Windows.Forms;

using Shogidokoro.Properties;

namespace Shogidokoro
{
  partial class MainForm : Form
  {
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
      this.boardPictureBox = new System.Windows.Forms.PictureBox();
      this.menuStrip = new System.Windows.Forms.MenuStrip();
      this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.openToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.saveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.saveAsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.saveBoardToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripMenuItem5 = new System.Windows.Forms.ToolStripSeparator();
      this.openGameAnalysisToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.saveGameAnalysisToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripMenuItem9 = new System.Windows.Forms.ToolStripSeparator();
      this.saveBoardImageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.saveGraphImageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripMenuItem14 = new System.Windows.Forms.ToolStripSeparator();
      this.quitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.editToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.copyKifuToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.copyKifuEachToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.copyKifuCSAToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.copyKifuKIFToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.copyKifuKIFCurrentToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.copyKifuKI2ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.copyKifuPSNToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.copyKifuPSNCurrentToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.copyKifuPSN2ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.copyBoardToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.copyBoardEachToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.copyBoardCSAToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.copyBoardKIFToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.copyBoardPSNToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
      this.pasteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripMenuItem6 = new System.Windows.Forms.ToolStripSeparator();
      this.copyBoardImageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.copyGraphImageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripMenuItem15 = new System.Windows.Forms.ToolStripSeparator();
      this.changePlayerNameToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.positionEditToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.startPositionEditToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.changeTebanToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.rotatePositionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
      this.initHirateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.initKomaochiToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.initKyoochiToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.initKakuochiToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.initHishaochiToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.initHikyoochiToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.initNimaiochiToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.initYonmaiochiToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.initRokumaiochiToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.initHachimaiochiToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.initJumaiochiToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.initTsumeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.matchToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.normalMatchToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.p2PMatchToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.serverMatchToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.serverMatchFloodgateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.serverMatchDenouToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.tournamentToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripMenuItem4 = new System.Windows.Forms.ToolStripSeparator();
      this.makeGameToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripMenuItem8 = new System.Windows.Forms.ToolStripSeparator();
      this.analyzeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.analyzeGameToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.consecutiveAnalyzeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripMenuItem10 = new System.Windows.Forms.ToolStripSeparator();
      this.problemToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.consecutiveProblemToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripMenuItem7 = new System.Windows.Forms.ToolStripSeparator();
      this.manageEngineToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.viewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.rotateBoardViewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.gameResultToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.viewPrefFormToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.tournamentResultToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.analyzeGameResultToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripSeparator();
      this.debugFormToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.versionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.kifuListBox = new System.Windows.Forms.ListBox();
      this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
      this.modeLabel = new System.Windows.Forms.Label();
      this.tebanLabel = new System.Windows.Forms.Label();
      this.toolStrip = new System.Windows.Forms.ToolStrip();
      this.toolOpenButton = new System.Windows.Forms.ToolStripButton();
      this.toolSaveButton = new System.Windows.Forms.ToolStripButton();
      this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
      this.toolLogoutButton = new System.Windows.Forms.ToolStripButton();
      this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
      this.toolResignButton = new System.Windows.Forms.ToolStripButton();
      this.toolUndoButton = new System.Windows.Forms.ToolStripButton();
      this.toolMoveNowButton = new System.Windows.Forms.ToolStripButton();
      this.toolEnterKingButton = new System.Windows.Forms.ToolStripButton();
      this.toolInterruptButton = new System.Windows.Forms.ToolStripButton();
      this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
      this.toolAnalyzeButton = new System.Windows.Forms.ToolStripButton();
      this.toolAnalyzeGameButton = new System.Windows.Forms.ToolStripButton();
      this.toolProblemButton = new System.Windows.Forms.ToolStripButton();
      this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
      this.toolFirstMoveButton = new System.Windows.Forms.ToolStripButton();
      this.toolReverseMoveButton = new System.Windows.Forms.ToolStripButton();
      this.toolPrevMoveButton = new System.Windows.Forms.ToolStripButton();
      this.toolStopMoveButton = new System.Windows.Forms.ToolStripButton();
      this.toolNextMoveButton = new System.Windows.Forms.ToolStripButton();
      this.toolForwardMoveButton = new System.Windows.Forms.ToolStripButton();
      this.toolLastMoveButton = new System.Windows.Forms.ToolStripButton();
      this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
      this.seriesLabel = new System.Windows.Forms.ToolStripLabel();
      this.label1 = new System.Windows.Forms.Label();
      this.label2 = new System.Windows.Forms.Label();
      this.timeLabel = new System.Windows.Forms.Label();
      this.byoyomiLabel = new System.Windows.Forms.Label();
      this.senteNameLabel = new System.Windows.Forms.Label();
      this.goteNameLabel = new System.Windows.Forms.Label();
      this.senteTimeLabel = new System.Windows.Forms.Label();
      this.goteTimeLabel = new System.Windows.Forms.Label();
      this.senteByoyomiLabel = new System.Windows.Forms.Label();
      this.goteByoyomiLabel = new System.Windows.Forms.Label();
      this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
      this.kifuTimer = new System.Windows.Forms.Timer(this.components);
      this.commentGroupBox = new System.Windows.Forms.GroupBox();
      this.commentRichTextBox = new System.Windows.Forms.RichTextBox();
      this.deleteCommentButton = new System.Windows.Forms.Button();
      this.updateCommentButton = new System.Windows.Forms.Button();
      this.nameTimePanel = new System.Windows.Forms.Panel();
      this.resultTimer = new System.Windows.Forms.Timer(this.components);
      this.graphPanel = new System.Windows.Forms.Panel();
      this.infoViewPanel1 = new System.Windows.Forms.Panel();
      this.infoViewPanel2 = new System.Windows.Forms.Panel();
      this.seriesTimer = new System.Windows.Forms.Timer(this.components);
      this.byoTimer = new System.Windows.Forms.Timer(this.components);
      this.logoutTimer = new System.Windows.Forms.Timer(this.components);
      this.problemResultTimer = new System.Windows.Forms.Timer(this.components);
      this.animationTimer = new System.Windows.Forms.Timer(this.components);
      this.keepAliveTimer = new System.Windows.Forms.Timer(this.components);
      this.quitTimer = new System.Windows.Forms.Timer(this.components);
      this.tournamentTimer = new System.Windows.Forms.Timer(this.components);
      this.branchContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
      this.commentContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
      this.undoCommentToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.redoCommentToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripMenuItem11 = new System.Windows.Forms.ToolStripSeparator();
      this.cutCommentToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.copyCommentToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.pasteCommentToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.deleteCommentToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripMenuItem12 = new System.Windows.Forms.ToolStripSeparator();
      this.selectAllCommentToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripMenuItem13 = new System.Windows.Forms.ToolStripSeparator();
      this.addPvToBranchToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.pieceContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
      this.goteKingLabel = new System.Windows.Forms.Label();
      this.senteKingLabel = new System.Windows.Forms.Label();
      ((System.ComponentModel.ISupportInitialize)(this.boardPictureBox)).BeginInit();
      this.menuStrip.SuspendLayout();
      this.toolStrip.SuspendLayout();
      this.commentGroupBox.SuspendLayout();
      this.nameTimePanel.SuspendLayout();
      this.commentContextMenuStrip.SuspendLayout();
      this.SuspendLayout();
      // 
      // boardPictureBox
      // 
      this.boardPictureBox.BackColor = System.Drawing.SystemColors.Info;
      this.boardPictureBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      resources.ApplyResources(this.boardPictureBox, "boardPictureBox");
      this.boardPictureBox.Name = "boardPictureBox";
      this.boardPictureBox.TabStop = false;
      this.boardPictureBox.Click += new System.EventHandler(this.boardPictureBox_Click);
      this.boardPictureBox.Paint += new System.Windows.Forms.PaintEventHandler(this.boardPictureBox_Paint);
      this.boardPictureBox.MouseDown += new System.Windows.Forms.MouseEventHandler(this.boardPictureBox_MouseDown);
      this.boardPictureBox.MouseMove += new System.Windows.Forms.MouseEventHandler(this.boardPictureBox_MouseMove);
      this.boardPictureBox.MouseUp += new System.Windows.Forms.MouseEventHandler(this.boardPictureBox_MouseUp);
      // 
      // menuStrip
      // 
      resources.ApplyResources(this.menuStrip, "menuStrip");
      this.menuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.editToolStripMenuItem,
            this.positionEditToolStripMenuItem,
            this.matchToolStripMenuItem,
            this.viewToolStripMenuItem,
            this.helpToolStripMenuItem});
      this.menuStrip.Name = "menuStrip";
      // 
      // fileToolStripMenuItem
      // 
      this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.openToolStripMenuItem,
            this.saveToolStripMenuItem,
            this.saveAsToolStripMenuItem,
            this.saveBoardToolStripMenuItem,
            this.toolStripMenuItem5,
            this.openGameAnalysisToolStripMenuItem,
            this.saveGameAnalysisToolStripMenuItem,
            this.toolStripMenuItem9,
            this.saveBoardImageToolStripMenuItem,
            this.saveGraphImageToolStripMenuItem,
            this.toolStripMenuItem14,
            this.quitToolStripMenuItem});
      this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
      resources.ApplyResources(this.fileToolStripMenuItem, "fileToolStripMenuItem");
      this.fileToolStripMenuItem.Click += new System.EventHandler(this.fileToolStripMenuItem_Click);
      // 
      // openToolStripMenuItem
      // 
      this.openToolStripMenuItem.Name = "openToolStripMenuItem";
      resources.ApplyResources(this.openToolStripMenuItem, "openToolStripMenuItem");
      this.openToolStripMenuItem.Click += new System.EventHandler(this.openToolStripMenuItem_Click);
      // 
      // saveToolStripMenuItem
      // 
      this.saveToolStripMenuItem.Name = "saveToolStripMenuItem";
      resources.ApplyResources(this.saveToolStripMenuItem, "saveToolStripMenuItem");
      this.saveToolStripMenuItem.Click += new System.EventHandler(this.saveToolStripMenuItem_Click);
      // 
      // saveAsToolStripMenuItem
      // 
      this.saveAsToolStripMenuItem.Name = "saveAsToolStripMenuItem";
      resources.ApplyResources(this.saveAsToolStripMenuItem, "saveAsToolStripMenuItem");
      this.saveAsToolStripMenuItem.Click += new System.EventHandler(this.saveAsToolStripMenuItem_Click);
      // 
      // saveBoardToolStripMenuItem
      // 
      this.saveBoardToolStripMenuItem.Name = "saveBoardToolStripMenuItem";
      resources.ApplyResources(this.saveBoardToolStripMenuItem, "saveBoardToolStripMenuItem");
      this.saveBoardToolStripMenuItem.Click += new System.EventHandler(this.saveBoardToolStripMenuItem_Click);
      // 
      // toolStripMenuItem5
      // 
      this.toolStripMenuItem5.Name = "toolStripMenuItem5";
      resources.ApplyResources(this.toolStripMenuItem5, "toolStripMenuItem5");
      // 
      // openGameAnalysisToolStripMenuItem
      // 
      this.openGameAnalysisToolStripMenuItem.Name = "openGameAnalysisToolStripMenuItem";
      resources.ApplyResources(this.openGameAnalysisToolStripMenuItem, "openGameAnalysisToolStripMenuItem");
      this.openGameAnalysisToolStripMenuItem.Click += new System.EventHandler(this.openGameAnalysisToolStripMenuItem_Click);
      // 
      // saveGameAnalysisToolStripMenuItem
      // 
      this.saveGameAnalysisToolStripMenuItem.Name = "saveGameAnalysisToolStripMenuItem";
      resources.ApplyResources(this.saveGameAnalysisToolStripMenuItem, "saveGameAnalysisToolStripMenuItem");
      this.saveGameAnalysisToolStripMenuItem.Click += new System.EventHandler(this.saveGameAnalysisToolStripMenuItem_Click);
      // 
      // toolStripMenuItem9
      // 
      this.toolStripMenuItem9.Name = "toolStripMenuItem9";
      resources.ApplyResources(this.toolStripMenuItem9, "toolStripMenuItem9");
      // 
      // saveBoardImageToolStripMenuItem
      // 
      this.saveBoardImageToolStripMenuItem.Name = "saveBoardImageToolStripMenuItem";
      resources.ApplyResources(this.saveBoardImageToolStripMenuItem, "saveBoardImageToolStripMenuItem");
      this.saveBoardImageToolStripMenuItem.Click += new System.EventHandler(this.saveBoardImageToolStripMenuItem_Click);
      // 
      // saveGraphImageToolStripMenuItem
      // 
      this.saveGraphImageToolStripMenuItem.Name = "saveGraphImageToolStripMenuItem";
      resources.ApplyResources(this.saveGraphImageToolStripMenuItem, "saveGraphImageToolStripMenuItem");
      this.saveGraphImageToolStripMenuItem.Click += new System.EventHandler(this.saveGraphImageToolStripMenuItem_Click);
      // 
      // toolStripMenuItem14
      // 
      this.toolStripMenuItem14.Name = "toolStripMenuItem14";
      resources.ApplyResources(this.toolStripMenuItem14, "toolStripMenuItem14");
      // 
      // quitToolStripMenuItem
      // 
      this.quitToolStripMenuItem.Name = "quitToolStripMenuItem";
      resources.ApplyResources(this.quitToolStripMenuItem, "quitToolStripMenuItem");
      this.quitToolStripMenuItem.Click += new System.EventHandler(this.quitToolStripMenuItem_Click);
      // 
      // editToolStripMenuItem
      // 
      this.editToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.copyKifuToolStripMenuItem,
            this.copyKifuEachToolStripMenuItem,
            this.copyBoardToolStripMenuItem,
            this.copyBoardEachToolStripMenuItem,
            this.toolStripMenuItem2,
            this.pasteToolStripMenuItem,
            this.toolStripMenuItem6,
            this.copyBoardImageToolStripMenuItem,
            this.copyGraphImageToolStripMenuItem,
            this.toolStripMenuItem15,
            this.changePlayerNameToolStripMenuItem});
      this.editToolStripMenuItem.Name = "editToolStripMenuItem";
      resources.ApplyResources(this.editToolStripMenuItem, "editToolStripMenuItem");
      this.editToolStripMenuItem.Click += new System.EventHandler(this.editToolStripMenuItem_Click);
      // 
      // copyKifuToolStripMenuItem
      // 
      this.copyKifuToolStripMenuItem.Name = "copyKifuToolStripMenuItem";
      resources.ApplyResources(this.copyKifuToolStripMenuItem, "copyKifuToolStripMenuItem");
      this.copyKifuToolStripMenuItem.Click += new System.EventHandler(this.copyKifuToolStripMenuItem_Click);
      // 
      // copyKifuEachToolStripMenuItem
      // 
      this.copyKifuEachToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.copyKifuCSAToolStripMenuItem,
            this.copyKifuKIFToolStripMenuItem,
            this.copyKifuKIFCurrentToolStripMenuItem,
            this.copyKifuKI2ToolStripMenuItem,
            this.copyKifuPSNToolStripMenuItem,
            this.copyKifuPSNCurrentToolStripMenuItem,
            this.copyKifuPSN2ToolStripMenuItem});
      this.copyKifuEachToolStripMenuItem.Name = "copyKifuEachToolStripMenuItem";
      resources.ApplyResources(this.copyKifuEachToolStripMenuItem, "copyKifuEachToolStripMenuItem");
      // 
      // copyKifuCSAToolStripMenuItem
      // 
      this.copyKifuCSAToolStripMenuItem.Name = "copyKifuCSAToolStripMenuItem";
      resources.ApplyResources(this.copyKifuCSAToolStripMenuItem, "copyKifuCSAToolStripMenuItem");
      this.copyKifuCSAToolStripMenuItem.Click += new System.EventHandler(this.copyKifuCSAToolStripMenuItem_Click);
      // 
      // copyKifuKIFToolStripMenuItem
      // 
      this.copyKifuKIFToolStripMenuItem.Name = "copyKifuKIFToolStripMenuItem";
      resources.ApplyResources(this.copyKifuKIFToolStripMenuItem, "copyKifuKIFToolStripMenuItem");
      this.copyKifuKIFToolStripMenuItem.Click += new System.EventHandler(this.copyKifuKIFToolStripMenuItem_Click);
      // 
      // copyKifuKIFCurrentToolStripMenuItem
      // 
      this.copyKifuKIFCurrentToolStripMenuItem.Name = "copyKifuKIFCurrentToolStripMenuItem";
      resources.ApplyResources(this.copyKifuKIFCurrentToolStripMenuItem, "copyKifuKIFCurrentToolStripMenuItem");
      this.copyKifuKIFCurrentToolStripMenuItem.Click += new System.EventHandler(this.copyKifuKIFCurrentToolStripMenuItem_Click);
      // 
      // copyKifuKI2ToolStripMenuItem
      // 
      this.copyKifuKI2ToolStripMenuItem.Name = "copyKifuKI2ToolStripMenuItem";
      resources.ApplyResources(this.copyKifuKI2ToolStripMenuItem, "copyKifuKI2ToolStripMenuItem");
      this.copyKifuKI2ToolStripMenuItem.Click += new System.EventHandler(this.copyKifuKI2ToolStripMenuItem_Click);
      // 
      // copyKifuPSNToolStripMenuItem
      // 
      this.copyKifuPSNToolStripMenuItem.Name = "copyKifuPSNToolStripMenuItem";
      resources.ApplyResources(this.copyKifuPSNToolStripMenuItem, "copyKifuPSNToolStripMenuItem");
      this.copyKifuPSNToolStripMenuItem.Click += new System.EventHandler(this.copyKifuPSNToolStripMenuItem_Click);
      // 
      // copyKifuPSNCurrentToolStripMenuItem
      // 
      this.copyKifuPSNCurrentToolStripMenuItem.Name = "copyKifuPSNCurrentToolStripMenuItem";
      resources.ApplyResources(this.copyKifuPSNCurrentToolStripMenuItem, "copyKifuPSNCurrentToolStripMenuItem");
      this.copyKifuPSNCurrentToolStripMenuItem.Click += new System.EventHandler(this.copyKifuPSNCurrentToolStripMenuItem_Click);
      // 
      // copyKifuPSN2ToolStripMenuItem
      // 
      this.copyKifuPSN2ToolStripMenuItem.Name = "copyKifuPSN2ToolStripMenuItem";
      resources.ApplyResources(this.copyKifuPSN2ToolStripMenuItem, "copyKifuPSN2ToolStripMenuItem");
      this.copyKifuPSN2ToolStripMenuItem.Click += new System.EventHandler(this.copyKifuPSN2ToolStripMenuItem_Click);
      // 
      // copyBoardToolStripMenuItem
      // 
      this.copyBoardToolStripMenuItem.Name = "copyBoardToolStripMenuItem";
      resources.ApplyResources(this.copyBoardToolStripMenuItem, "copyBoardToolStripMenuItem");
      this.copyBoardToolStripMenuItem.Click += new System.EventHandler(this.copyBoardToolStripMenuItem_Click);
      // 
      // copyBoardEachToolStripMenuItem
      // 
      this.copyBoardEachToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.copyBoardCSAToolStripMenuItem,
            this.copyBoardKIFToolStripMenuItem,
            this.copyBoardPSNToolStripMenuItem});
      this.copyBoardEachToolStripMenuItem.Name = "copyBoardEachToolStripMenuItem";
      resources.ApplyResources(this.copyBoardEachToolStripMenuItem, "copyBoardEachToolStripMenuItem");
      // 
      // copyBoardCSAToolStripMenuItem
      // 
      this.copyBoardCSAToolStripMenuItem.Name = "copyBoardCSAToolStripMenuItem";
      resources.ApplyResources(this.copyBoardCSAToolStripMenuItem, "copyBoardCSAToolStripMenuItem");
      this.copyBoardCSAToolStripMenuItem.Click += new System.EventHandler(this.copyBoardCSAToolStripMenuItem_Click);
      // 
      // copyBoardKIFToolStripMenuItem
      // 
      this.copyBoardKIFToolStripMenuItem.Name = "copyBoardKIFToolStripMenuItem";
      resources.ApplyResources(this.copyBoardKIFToolStripMenuItem, "copyBoardKIFToolStripMenuItem");
      this.copyBoardKIFToolStripMenuItem.Click += new System.EventHandler(this.copyBoardKIFToolStripMenuItem_Click);
      // 
      // copyBoardPSNToolStripMenuItem
      // 
      this.copyBoardPSNToolStripMenuItem.Name = "copyBoardPSNToolStripMenuItem";
      resources.ApplyResources(this.copyBoardPSNToolStripMenuItem, "copyBoardPSNToolStripMenuItem");
      this.copyBoardPSNToolStripMenuItem.Click += new System.EventHandler(this.copyBoardPSNToolStripMenuItem_Click);
      // 
      // toolStripMenuItem2
      // 
      this.toolStripMenuItem2.Name = "toolStripMenuItem2";
      resources.ApplyResources(this.toolStripMenuItem2, "toolStripMenuItem2");
      // 
      // pasteToolStripMenuItem
      // 
      this.pasteToolStripMenuItem.Name = "pasteToolStripMenuItem";
      resources.ApplyResources(this.pasteToolStripMenuItem, "pasteToolStripMenuItem");
      this.pasteToolStripMenuItem.Click += new System.EventHandler(this.pasteToolStripMenuItem_Click);
      // 
      // toolStripMenuItem6
      // 
      this.toolStripMenuItem6.Name = "toolStripMenuItem6";
      resources.ApplyResources(this.toolStripMenuItem6, "toolStripMenuItem6");
      // 
      // copyBoardImageToolStripMenuItem
      // 
      this.copyBoardImageToolStripMenuItem.Name = "copyBoardImageToolStripMenuItem";
      resources.ApplyResources(this.copyBoardImageToolStripMenuItem, "copyBoardImageToolStripMenuItem");
      this.copyBoardImageToolStripMenuItem.Click += new System.EventHandler(this.copyBoardImageToolStripMenuItem_Click);
      // 
      // copyGraphImageToolStripMenuItem
      // 
      this.copyGraphImageToolStripMenuItem.Name = "copyGraphImageToolStripMenuItem";
      resources.ApplyResources(this.copyGraphImageToolStripMenuItem, "copyGraphImageToolStripMenuItem");
      this.copyGraphImageToolStripMenuItem.Click += new System.EventHandler(this.copyGraphImageToolStripMenuItem_Click);
      // 
      // toolStripMenuItem15
      // 
      this.toolStripMenuItem15.Name = "toolStripMenuItem15";
      resources.ApplyResources(this.toolStripMenuItem15, "toolStripMenuItem15");
      // 
      // changePlayerNameToolStripMenuItem
      // 
      this.changePlayerNameToolStripMenuItem.Name = "changePlayerNameToolStripMenuItem";
      resources.ApplyResources(this.changePlayerNameToolStripMenuItem, "changePlayerNameToolStripMenuItem");
      this.changePlayerNameToolStripMenuItem.Click += new System.EventHandler(this.changePlayerNameToolStripMenuItem_Click);
      // 
      // positionEditToolStripMenuItem
      // 
      this.positionEditToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.startPositionEditToolStripMenuItem,
            this.changeTebanToolStripMenuItem,
            this.rotatePositionToolStripMenuItem,
            this.toolStripMenuItem1,
            this.initHirateToolStripMenuItem,
            this.initKomaochiToolStripMenuItem,
            this.initTsumeToolStripMenuItem});
      this.positionEditToolStripMenuItem.Name = "positionEditToolStripMenuItem";
      resources.ApplyResources(this.positionEditToolStripMenuItem, "positionEditToolStripMenuItem");
      this.positionEditToolStripMenuItem.Click += new System.EventHandler(this.positionEditToolStripMenuItem_Click);
      // 
      // startPositionEditToolStripMenuItem
      // 
      this.startPositionEditToolStripMenuItem.Name = "startPositionEditToolStripMenuItem";
      resources.ApplyResources(this.startPositionEditToolStripMenuItem, "startPositionEditToolStripMenuItem");
      this.startPositionEditToolStripMenuItem.Click += new System.EventHandler(this.startPositionEditToolStripMenuItem_Click);
      // 
      // changeTebanToolStripMenuItem
      // 
      this.changeTebanToolStripMenuItem.Name = "changeTebanToolStripMenuItem";
      resources.ApplyResources(this.changeTebanToolStripMenuItem, "changeTebanToolStripMenuItem");
      this.changeTebanToolStripMenuItem.Click += new System.EventHandler(this.changeTebanToolStripMenuItem_Click);
      // 
      // rotatePositionToolStripMenuItem
      // 
      this.rotatePositionToolStripMenuItem.Name = "rotatePositionToolStripMenuItem";
      resources.ApplyResources(this.rotatePositionToolStripMenuItem, "rotatePositionToolStripMenuItem");
      this.rotatePositionToolStripMenuItem.Click += new System.EventHandler(this.rotatePositionToolStripMenuItem_Click);
      // 
      // toolStripMenuItem1
      // 
      this.toolStripMenuItem1.Name = "toolStripMenuItem1";
      resources.ApplyResources(this.toolStripMenuItem1, "toolStripMenuItem1");
      // 
      // initHirateToolStripMenuItem
      // 
      this.initHirateToolStripMenuItem.Name = "initHirateToolStripMenuItem";
      resources.ApplyResources(this.initHirateToolStripMenuItem, "initHirateToolStripMenuItem");
      this.initHirateToolStripMenuItem.Click += new System.EventHandler(this.initHirateToolStripMenuItem_Click);
      // 
      // initKomaochiToolStripMenuItem
      // 
      this.initKomaochiToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.initKyoochiToolStripMenuItem,
            this.initKakuochiToolStripMenuItem,
            this.initHishaochiToolStripMenuItem,
            this.initHikyoochiToolStripMenuItem,
            this.initNimaiochiToolStripMenuItem,
            this.initYonmaiochiToolStripMenuItem,
            this.initRokumaiochiToolStripMenuItem,
            this.initHachimaiochiToolStripMenuItem,
            this.initJumaiochiToolStripMenuItem});
      this.initKomaochiToolStripMenuItem.Name = "initKomaochiToolStripMenuItem";
      resources.ApplyResources(this.initKomaochiToolStripMenuItem, "initKomaochiToolStripMenuItem");
      // 
      // initKyoochiToolStripMenuItem
      // 
      this.initKyoochiToolStripMenuItem.Name = "initKyoochiToolStripMenuItem";
      resources.ApplyResources(this.initKyoochiToolStripMenuItem, "initKyoochiToolStripMenuItem");
      this.initKyoochiToolStripMenuItem.Click += new System.EventHandler(this.initKyoochiToolStripMenuItem_Click);
      // 
      // initKakuochiToolStripMenuItem
      // 
      this.initKakuochiToolStripMenuItem.Name = "initKakuochiToolStripMenuItem";
      resources.ApplyResources(this.initKakuochiToolStripMenuItem, "initKakuochiToolStripMenuItem");
      this.initKakuochiToolStripMenuItem.Click += new System.EventHandler(this.initKakuochiToolStripMenuItem_Click);
      // 
      // initHishaochiToolStripMenuItem
      // 
      this.initHishaochiToolStripMenuItem.Name = "initHishaochiToolStripMenuItem";
      resources.ApplyResources(this.initHishaochiToolStripMenuItem, "initHishaochiToolStripMenuItem");
      this.initHishaochiToolStripMenuItem.Click += new System.EventHandler(this.initHishaochiToolStripMenuItem_Click);
      // 
      // initHikyoochiToolStripMenuItem
      // 
      this.initHikyoochiToolStripMenuItem.Name = "initHikyoochiToolStripMenuItem";
      resources.ApplyResources(this.initHikyoochiToolStripMenuItem, "initHikyoochiToolStripMenuItem");
      this.initHikyoochiToolStripMenuItem.Click += new System.EventHandler(this.initHikyoochiToolStripMenuItem_Click);
      // 
      // initNimaiochiToolStripMenuItem
      // 
      this.initNimaiochiToolStripMenuItem.Name = "initNimaiochiToolStripMenuItem";
      resources.ApplyResources(this.initNimaiochiToolStripMenuItem, "initNimaiochiToolStripMenuItem");
      this.initNimaiochiToolStripMenuItem.Click += new System.EventHandler(this.initNimaiochiToolStripMenuItem_Click);
      // 
      // initYonmaiochiToolStripMenuItem
      // 
      this.initYonmaiochiToolStripMenuItem.Name = "initYonmaiochiToolStripMenuItem";
      resources.ApplyResources(this.initYonmaiochiToolStripMenuItem, "initYonmaiochiToolStripMenuItem");
      this.initYonmaiochiToolStripMenuItem.Click += new System.EventHandler(this.initYonmaiochiToolStripMenuItem_Click);
      // 
      // initRokumaiochiToolStripMenuItem
      // 
      this.initRokumaiochiToolStripMenuItem.Name = "initRokumaiochiToolStripMenuItem";
      resources.ApplyResources(this.initRokumaiochiToolStripMenuItem, "initRokumaiochiToolStripMenuItem");
      this.initRokumaiochiToolStripMenuItem.Click += new System.EventHandler(this.initRokumaiochiToolStripMenuItem_Click);
      // 
      // initHachimaiochiToolStripMenuItem
      // 
      this.initHachimaiochiToolStripMenuItem.Name = "initHachimaiochiToolStripMenuItem";
      resources.ApplyResources(this.initHachimaiochiToolStripMenuItem, "initHachimaiochiToolStripMenuItem");
      this.initHachimaiochiToolStripMenuItem.Click += new System.EventHandler(this.initHachimaiochiToolStripMenuItem_Click);
      // 
      // initJumaiochiToolStripMenuItem
      // 
      this.initJumaiochiToolStripMenuItem.Name = "initJumaiochiToolStripMenuItem";
      resources.ApplyResources(this.initJumaiochiToolStripMenuItem, "initJumaiochiToolStripMenuItem");
      this.initJumaiochiToolStripMenuItem.Click += new System.EventHandler(this.initJumaiochiToolStripMenuItem_Click);
      // 
      // initTsumeToolStripMenuItem
      // 
      this.initTsumeToolStripMenuItem.Name = "initTsumeToolStripMenuItem";
      resources.ApplyResources(this.initTsumeToolStripMenuItem, "initTsumeToolStripMenuItem");
      this.initTsumeToolStripMenuItem.Click += new System.EventHandler(this.initTsumeToolStripMenuItem_Click);
      // 
      // matchToolStripMenuItem
      // 
      this.matchToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.normalMatchToolStripMenuItem,
            this.p2PMatchToolStripMenuItem,
            this.serverMatchToolStripMenuItem,
            this.serverMatchFloodgateToolStripMenuItem,
            this.serverMatchDenouToolStripMenuItem,
            this.tournamentToolStripMenuItem,
            this.toolStripMenuItem4,
            this.makeGameToolStripMenuItem,
            this.toolStripMenuItem8,
            this.analyzeToolStripMenuItem,
            this.analyzeGameToolStripMenuItem,
            this.consecutiveAnalyzeToolStripMenuItem,
            this.toolStripMenuItem10,
            this.problemToolStripMenuItem,
            this.consecutiveProblemToolStripMenuItem,
            this.toolStripMenuItem7,
            this.manageEngineToolStripMenuItem});
      this.matchToolStripMenuItem.Name = "matchToolStripMenuItem";
      resources.ApplyResources(this.matchToolStripMenuItem, "matchToolStripMenuItem");
      this.matchToolStripMenuItem.Click += new System.EventHandler(this.matchToolStripMenuItem_Click);
      // 
      // normalMatchToolStripMenuItem
      // 
      this.normalMatchToolStripMenuItem.Name = "normalMatchToolStripMenuItem";
      resources.ApplyResources(this.normalMatchToolStripMenuItem, "normalMatchToolStripMenuItem");
      this.normalMatchToolStripMenuItem.Click += new System.EventHandler(this.normalMatchToolStripMenuItem_Click);
      // 
      // p2PMatchToolStripMenuItem
      // 
      this.p2PMatchToolStripMenuItem.Name = "p2PMatchToolStripMenuItem";
      resources.ApplyResources(this.p2PMatchToolStripMenuItem, "p2PMatchToolStripMenuItem");
      this.p2PMatchToolStripMenuItem.Click += new System.EventHandler(this.p2PMatchToolStripMenuItem_Click);
      // 
      // serverMatchToolStripMenuItem
      // 
      this.serverMatchToolStripMenuItem.Name = "serverMatchToolStripMenuItem";
      resources.ApplyResources(this.serverMatchToolStripMenuItem, "serverMatchToolStripMenuItem");
      this.serverMatchToolStripMenuItem.Click += new System.EventHandler(this.serverMatchToolStripMenuItem_Click);
      // 
      // serverMatchFloodgateToolStripMenuItem
      // 
      this.serverMatchFloodgateToolStripMenuItem.Name = "serverMatchFloodgateToolStripMenuItem";
      resources.ApplyResources(this.serverMatchFloodgateToolStripMenuItem, "serverMatchFloodgateToolStripMenuItem");
      this.serverMatchFloodgateToolStripMenuItem.Click += new System.EventHandler(this.serverMatchFloodgateToolStripMenuItem_Click);
      // 
      // serverMatchDenouToolStripMenuItem
      // 
      this.serverMatchDenouToolStripMenuItem.Name = "serverMatchDenouToolStripMenuItem";
      resources.ApplyResources(this.serverMatchDenouToolStripMenuItem, "serverMatchDenouToolStripMenuItem");
      this.serverMatchDenouToolStripMenuItem.Click += new System.EventHandler(this.serverMatchDenouToolStripMenuItem_Click);
      // 
      // tournamentToolStripMenuItem
      // 
      this.tournamentToolStripMenuItem.Name = "tournamentToolStripMenuItem";
      resources.ApplyResources(this.tournamentToolStripMenuItem, "tournamentToolStripMenuItem");
      this.tournamentToolStripMenuItem.Click += new System.EventHandler(this.tournamentToolStripMenuItem_Click);
      // 
      // toolStripMenuItem4
      // 
      this.toolStripMenuItem4.Name = "toolStripMenuItem4";
      resources.ApplyResources(this.toolStripMenuItem4, "toolStripMenuItem4");
      // 
      // makeGameToolStripMenuItem
      // 
      this.makeGameToolStripMenuItem.Name = "makeGameToolStripMenuItem";
      resources.ApplyResources(this.makeGameToolStripMenuItem, "makeGameToolStripMenuItem");
      this.makeGameToolStripMenuItem.Click += new System.EventHandler(this.makeGameToolStripMenuItem_Click);
      // 
      // toolStripMenuItem8
      // 
      this.toolStripMenuItem8.Name = "toolStripMenuItem8";
      resources.ApplyResources(this.toolStripMenuItem8, "toolStripMenuItem8");
      // 
      // analyzeToolStripMenuItem
      // 
      this.analyzeToolStripMenuItem.Name = "analyzeToolStripMenuItem";
      resources.ApplyResources(this.analyzeToolStripMenuItem, "analyzeToolStripMenuItem");
      this.analyzeToolStripMenuItem.Click += new System.EventHandler(this.analyzeToolStripMenuItem_Click);
      // 
      // analyzeGameToolStripMenuItem
      // 
      this.analyzeGameToolStripMenuItem.Name = "analyzeGameToolStripMenuItem";
      resources.ApplyResources(this.analyzeGameToolStripMenuItem, "analyzeGameToolStripMenuItem");
      this.analyzeGameToolStripMenuItem.Click += new System.EventHandler(this.analyzeGameToolStripMenuItem_Click);
      // 
      // consecutiveAnalyzeToolStripMenuItem
      // 
      this.consecutiveAnalyzeToolStripMenuItem.Name = "consecutiveAnalyzeToolStripMenuItem";
      resources.ApplyResources(this.consecutiveAnalyzeToolStripMenuItem, "consecutiveAnalyzeToolStripMenuItem");
      this.consecutiveAnalyzeToolStripMenuItem.Click += new System.EventHandler(this.consecutiveAnalyzeToolStripMenuItem_Click);
      // 
      // toolStripMenuItem10
      // 
      this.toolStripMenuItem10.Name = "toolStripMenuItem10";
      resources.ApplyResources(this.toolStripMenuItem10, "toolStripMenuItem10");
      // 
      // problemToolStripMenuItem
      // 
      this.problemToolStripMenuItem.Name = "problemToolStripMenuItem";
      resources.ApplyResources(this.problemToolStripMenuItem, "problemToolStripMenuItem");
      this.problemToolStripMenuItem.Click += new System.EventHandler(this.problemToolStripMenuItem_Click);
      // 
      // consecutiveProblemToolStripMenuItem
      // 
      this.consecutiveProblemToolStripMenuItem.Name = "consecutiveProblemToolStripMenuItem";
      resources.ApplyResources(this.consecutiveProblemToolStripMenuItem, "consecutiveProblemToolStripMenuItem");
      this.consecutiveProblemToolStripMenuItem.Click += new System.EventHandler(this.consecutiveProblemToolStripMenuItem_Click);
      // 
      // toolStripMenuItem7
      // 
      this.toolStripMenuItem7.Name = "toolStripMenuItem7";
      resources.ApplyResources(this.toolStripMenuItem7, "toolStripMenuItem7");
      // 
      // manageEngineToolStripMenuItem
      // 
      this.manageEngineToolStripMenuItem.Name = "manageEngineToolStripMenuItem";
      resources.ApplyResources(this.manageEngineToolStripMenuItem, "manageEngineToolStripMenuItem");
      this.manageEngineToolStripMenuItem.Click += new System.EventHandler(this.manageEngineToolStripMenuItem_Click);
      // 
      // viewToolStripMenuItem
      // 
      this.viewToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.rotateBoardViewToolStripMenuItem,
            this.gameResultToolStripMenuItem,
            this.viewPrefFormToolStripMenuItem,
            this.tournamentResultToolStripMenuItem,
            this.analyzeGameResultToolStripMenuItem,
            this.toolStripMenuItem3,
            this.debugFormToolStripMenuItem});
      this.viewToolStripMenuItem.Name = "viewToolStripMenuItem";
      resources.ApplyResources(this.viewToolStripMenuItem, "viewToolStripMenuItem");
      this.viewToolStripMenuItem.Click += new System.EventHandler(this.viewToolStripMenuItem_Click);
      // 
      // rotateBoardViewToolStripMenuItem
      // 
      this.rotateBoardViewToolStripMenuItem.Name = "rotateBoardViewToolStripMenuItem";
      resources.ApplyResources(this.rotateBoardViewToolStripMenuItem, "rotateBoardViewToolStripMenuItem");
      this.rotateBoardViewToolStripMenuItem.Click += new System.EventHandler(this.rotateBoardViewToolStripMenuItem_Click);
      // 
      // gameResultToolStripMenuItem
      // 
      this.gameResultToolStripMenuItem.Name = "gameResultToolStripMenuItem";
      resources.ApplyResources(this.gameResultToolStripMenuItem, "gameResultToolStripMenuItem");
      this.gameResultToolStripMenuItem.Click += new System.EventHandler(this.gameResultToolStripMenuItem_Click);
      // 
      // viewPrefFormToolStripMenuItem
      // 
      this.viewPrefFormToolStripMenuItem.Name = "viewPrefFormToolStripMenuItem";
      resources.ApplyResources(this.viewPrefFormToolStripMenuItem, "viewPrefFormToolStripMenuItem");
      this.viewPrefFormToolStripMenuItem.Click += new System.EventHandler(this.viewPrefFormToolStripMenuItem_Click);
      // 
      // tournamentResultToolStripMenuItem
      // 
      this.tournamentResultToolStripMenuItem.Name = "tournamentResultToolStripMenuItem";
      resources.ApplyResources(this.tournamentResultToolStripMenuItem, "tournamentResultToolStripMenuItem");
      this.tournamentResultToolStripMenuItem.Click += new System.EventHandler(this.tournamentResultToolStripMenuItem_Click);
      // 
      // analyzeGameResultToolStripMenuItem
      // 
      this.analyzeGameResultToolStripMenuItem.Name = "analyzeGameResultToolStripMenuItem";
      resources.ApplyResources(this.analyzeGameResultToolStripMenuItem, "analyzeGameResultToolStripMenuItem");
      this.analyzeGameResultToolStripMenuItem.Click += new System.EventHandler(this.analyzeGameResultToolStripMenuItem_Click);
      // 
      // toolStripMenuItem3
      // 
      this.toolStripMenuItem3.Name = "toolStripMenuItem3";
      resources.ApplyResources(this.toolStripMenuItem3, "toolStripMenuItem3");
      // 
      // debugFormToolStripMenuItem
      // 
      this.debugFormToolStripMenuItem.Name = "debugFormToolStripMenuItem";
      resources.ApplyResources(this.debugFormToolStripMenuItem, "debugFormToolStripMenuItem");
      this.debugFormToolStripMenuItem.Click += new System.EventHandler(this.debugFormToolStripMenuItem_Click);
      // 
      // helpToolStripMenuItem
      // 
      this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.versionToolStripMenuItem});
      this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
      resources.ApplyResources(this.helpToolStripMenuItem, "helpToolStripMenuItem");
      this.helpToolStripMenuItem.Click += new System.EventHandler(this.helpToolStripMenuItem_Click);
      // 
      // versionToolStripMenuItem
      // 
      this.versionToolStripMenuItem.Name = "versionToolStripMenuItem";
      resources.ApplyResources(this.versionToolStripMenuItem, "versionToolStripMenuItem");
      this.versionToolStripMenuItem.Click += new System.EventHandler(this.versionToolStripMenuItem_Click);
      // 
      // kifuListBox
      // 
      resources.ApplyResources(this.kifuListBox, "kifuListBox");
      this.kifuListBox.FormattingEnabled = true;
      this.kifuListBox.Name = "kifuListBox";
      this.kifuListBox.SelectedIndexChanged += new System.EventHandler(this.kifuListBox_SelectedIndexChanged);
      this.kifuListBox.MouseDown += new System.Windows.Forms.MouseEventHandler(this.kifuListBox_MouseDown);
      // 
      // saveFileDialog
      // 
      this.saveFileDialog.OverwritePrompt = false;
      resources.ApplyResources(this.saveFileDialog, "saveFileDialog");
      this.saveFileDialog.FileOk += new System.ComponentModel.CancelEventHandler(this.saveFileDialog_FileOk);
      // 
      // modeLabel
      // 
      this.modeLabel.BackColor = System.Drawing.SystemColors.Info;
      resources.ApplyResources(this.modeLabel, "modeLabel");
      this.modeLabel.Name = "modeLabel";
      // 
      // tebanLabel
      // 
      resources.ApplyResources(this.tebanLabel, "tebanLabel");
      this.tebanLabel.BackColor = System.Drawing.SystemColors.Info;
      this.tebanLabel.Name = "tebanLabel";
      // 
      // toolStrip
      // 
      resources.ApplyResources(this.toolStrip, "toolStrip");
      this.toolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
      this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolOpenButton,
            this.toolSaveButton,
            this.toolStripSeparator1,
            this.toolLogoutButton,
            this.toolStripSeparator2,
            this.toolResignButton,
            this.toolUndoButton,
            this.toolMoveNowButton,
            this.toolEnterKingButton,
            this.toolInterruptButton,
            this.toolStripSeparator3,
            this.toolAnalyzeButton,
            this.toolAnalyzeGameButton,
            this.toolProblemButton,
            this.toolStripSeparator4,
            this.toolFirstMoveButton,
            this.toolReverseMoveButton,
            this.toolPrevMoveButton,
            this.toolStopMoveButton,
            this.toolNextMoveButton,
            this.toolForwardMoveButton,
            this.toolLastMoveButton,
            this.toolStripSeparator5,
            this.seriesLabel});
      this.toolStrip.Name = "toolStrip";
      // 
      // toolOpenButton
      // 
      this.toolOpenButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.toolOpenButton.Image = global::Shogidokoro.Properties.Resources.openFile;
      resources.ApplyResources(this.toolOpenButton, "toolOpenButton");
      this.toolOpenButton.Name = "toolOpenButton";
      this.toolOpenButton.Click += new System.EventHandler(this.toolOpenButton_Click);
      // 
      // toolSaveButton
      // 
      this.toolSaveButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.toolSaveButton.Image = global::Shogidokoro.Properties.Resources.saveFile;
      resources.ApplyResources(this.toolSaveButton, "toolSaveButton");
      this.toolSaveButton.Name = "toolSaveButton";
      this.toolSaveButton.Click += new System.EventHandler(this.toolSaveButton_Click);
      // 
      // toolStripSeparator1
      // 
      this.toolStripSeparator1.Name = "toolStripSeparator1";
      resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
      // 
      // toolLogoutButton
      // 
      this.toolLogoutButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.toolLogoutButton.Image = global::Shogidokoro.Properties.Resources.logoutE;
      resources.ApplyResources(this.toolLogoutButton, "toolLogoutButton");
      this.toolLogoutButton.Name = "toolLogoutButton";
      this.toolLogoutButton.Click += new System.EventHandler(this.toolLogoutButton_Click);
      // 
      // toolStripSeparator2
      // 
      this.toolStripSeparator2.Name = "toolStripSeparator2";
      resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
      // 
      // toolResignButton
      // 
      this.toolResignButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.toolResignButton.Image = global::Shogidokoro.Properties.Resources.resignE;
      resources.ApplyResources(this.toolResignButton, "toolResignButton");
      this.toolResignButton.Name = "toolResignButton";
      this.toolResignButton.Click += new System.EventHandler(this.toolResignButton_Click);
      // 
      // toolUndoButton
      // 
      this.toolUndoButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.toolUndoButton.Image = global::Shogidokoro.Properties.Resources.undoE;
      resources.ApplyResources(this.toolUndoButton, "toolUndoButton");
      this.toolUndoButton.Name = "toolUndoButton";
      this.toolUndoButton.Click += new System.EventHandler(this.toolUndoButton_Click);
      // 
      // toolMoveNowButton
      // 
      this.toolMoveNowButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.toolMoveNowButton.Image = global::Shogidokoro.Properties.Resources.moveNowE;
      resources.ApplyResources(this.toolMoveNowButton, "toolMoveNowButton");
      this.toolMoveNowButton.Name = "toolMoveNowButton";
      this.toolMoveNowButton.Click += new System.EventHandler(this.toolMoveNowButton_Click);
      // 
      // toolEnterKingButton
      // 
      this.toolEnterKingButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.toolEnterKingButton.Image = global::Shogidokoro.Properties.Resources.enterKingE;
      resources.ApplyResources(this.toolEnterKingButton, "toolEnterKingButton");
      this.toolEnterKingButton.Name = "toolEnterKingButton";
      this.toolEnterKingButton.Click += new System.EventHandler(this.toolEnterKingButton_Click);
      // 
      // toolInterruptButton
      // 
      this.toolInterruptButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.toolInterruptButton.Image = global::Shogidokoro.Properties.Resources.interruptE;
      resources.ApplyResources(this.toolInterruptButton, "toolInterruptButton");
      this.toolInterruptButton.Name = "toolInterruptButton";
      this.toolInterruptButton.Click += new System.EventHandler(this.toolInterruptButton_Click);
      // 
      // toolStripSeparator3
      // 
      this.toolStripSeparator3.Name = "toolStripSeparator3";
      resources.ApplyResources(this.toolStripSeparator3, "toolStripSeparator3");
      // 
      // toolAnalyzeButton
      // 
      this.toolAnalyzeButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.toolAnalyzeButton.Image = global::Shogidokoro.Properties.Resources.analyzeE;
      resources.ApplyResources(this.toolAnalyzeButton, "toolAnalyzeButton");
      this.toolAnalyzeButton.Name = "toolAnalyzeButton";
      this.toolAnalyzeButton.Click += new System.EventHandler(this.toolAnalyzeButton_Click);
      // 
      // toolAnalyzeGameButton
      // 
      this.toolAnalyzeGameButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.toolAnalyzeGameButton.Image = global::Shogidokoro.Properties.Resources.analyzeGameE;
      resources.ApplyResources(this.toolAnalyzeGameButton, "toolAnalyzeGameButton");
      this.toolAnalyzeGameButton.Name = "toolAnalyzeGameButton";
      this.toolAnalyzeGameButton.Click += new System.EventHandler(this.toolAnalyzeGameButton_Click);
      // 
      // toolProblemButton
      // 
      this.toolProblemButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.toolProblemButton.Image = global::Shogidokoro.Properties.Resources.problemE;
      resources.ApplyResources(this.toolProblemButton, "toolProblemButton");
      this.toolProblemButton.Name = "toolProblemButton";
      this.toolProblemButton.Click += new System.EventHandler(this.toolProblemButton_Click);
      // 
      // toolStripSeparator4
      // 
      this.toolStripSeparator4.Name = "toolStripSeparator4";
      resources.ApplyResources(this.toolStripSeparator4, "toolStripSeparator4");
      // 
      // toolFirstMoveButton
      // 
      this.toolFirstMoveButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.toolFirstMoveButton.Image = global::Shogidokoro.Properties.Resources.firstMove;
      resources.ApplyResources(this.toolFirstMoveButton, "toolFirstMoveButton");
      this.toolFirstMoveButton.Name = "toolFirstMoveButton";
      this.toolFirstMoveButton.Click += new System.EventHandler(this.toolFirstMoveButton_Click);
      // 
      // toolReverseMoveButton
      // 
      this.toolReverseMoveButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.toolReverseMoveButton.Image = global::Shogidokoro.Properties.Resources.reverseMove;
      resources.ApplyResources(this.toolReverseMoveButton, "toolReverseMoveButton");
      this.toolReverseMoveButton.Name = "toolReverseMoveButton";
      this.toolReverseMoveButton.Click += new System.EventHandler(this.toolReverseMoveButton_Click);
      // 
      // toolPrevMoveButton
      // 
      this.toolPrevMoveButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.toolPrevMoveButton.Image = global::Shogidokoro.Properties.Resources.prevMove;
      resources.ApplyResources(this.toolPrevMoveButton, "toolPrevMoveButton");
      this.toolPrevMoveButton.Name = "toolPrevMoveButton";
      this.toolPrevMoveButton.Click += new System.EventHandler(this.toolPrevMoveButton_Click);
      // 
      // toolStopMoveButton
      // 
      this.toolStopMoveButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.toolStopMoveButton.Image = global::Shogidokoro.Properties.Resources.stopMove;
      resources.ApplyResources(this.toolStopMoveButton, "toolStopMoveButton");
      this.toolStopMoveButton.Name = "toolStopMoveButton";
      this.toolStopMoveButton.Click += new System.EventHandler(this.toolStopMoveButton_Click);
      // 
      // toolNextMoveButton
      // 
      this.toolNextMoveButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.toolNextMoveButton.Image = global::Shogidokoro.Properties.Resources.nextMove;
      resources.ApplyResources(this.toolNextMoveButton, "toolNextMoveButton");
      this.toolNextMoveButton.Name = "toolNextMoveButton";
      this.toolNextMoveButton.Click += new System.EventHandler(this.toolNextMoveButton_Click);
      // 
      // toolForwardMoveButton
      // 
      this.toolForwardMoveButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.toolForwardMoveButton.Image = global::Shogidokoro.Properties.Resources.forwardMove;
      resources.ApplyResources(this.toolForwardMoveButton, "toolForwardMoveButton");
      this.toolForwardMoveButton.Name = "toolForwardMoveButton";
      this.toolForwardMoveButton.Click += new System.EventHandler(this.toolForwardMoveButton_Click);
      // 
      // toolLastMoveButton
      // 
      this.toolLastMoveButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.toolLastMoveButton.Image = global::Shogidokoro.Properties.Resources.lastMove;
      resources.ApplyResources(this.toolLastMoveButton, "toolLastMoveButton");
      this.toolLastMoveButton.Name = "toolLastMoveButton";
      this.toolLastMoveButton.Click += new System.EventHandler(this.toolLastMoveButton_Click);
      // 
      // toolStripSeparator5
      // 
      this.toolStripSeparator5.Name = "toolStripSeparator5";
      resources.ApplyResources(this.toolStripSeparator5, "toolStripSeparator5");
      // 
      // seriesLabel
      // 
      resources.ApplyResources(this.seriesLabel, "seriesLabel");
      this.seriesLabel.Name = "seriesLabel";
      // 
      // label1
      // 
      resources.ApplyResources(this.label1, "label1");
      this.label1.Name = "label1";
      // 
      // label2
      // 
      resources.ApplyResources(this.label2, "label2");
      this.label2.Name = "label2";
      // 
      // timeLabel
      // 
      resources.ApplyResources(this.timeLabel, "timeLabel");
      this.timeLabel.Name = "timeLabel";
      // 
      // byoyomiLabel
      // 
      resources.ApplyResources(this.byoyomiLabel, "byoyomiLabel");
      this.byoyomiLabel.Name = "byoyomiLabel";
      // 
      // senteNameLabel
      // 
      resources.ApplyResources(this.senteNameLabel, "senteNameLabel");
      this.senteNameLabel.AutoEllipsis = true;
      this.senteNameLabel.Name = "senteNameLabel";
      // 
      // goteNameLabel
      // 
      resources.ApplyResources(this.goteNameLabel, "goteNameLabel");
      this.goteNameLabel.AutoEllipsis = true;
      this.goteNameLabel.Name = "goteNameLabel";
      // 
      // senteTimeLabel
      // 
      resources.ApplyResources(this.senteTimeLabel, "senteTimeLabel");
      this.senteTimeLabel.Name = "senteTimeLabel";
      // 
      // goteTimeLabel
      // 
      resources.ApplyResources(this.goteTimeLabel, "goteTimeLabel");
      this.goteTimeLabel.Name = "goteTimeLabel";
      // 
      // senteByoyomiLabel
      // 
      resources.ApplyResources(this.senteByoyomiLabel, "senteByoyomiLabel");
      this.senteByoyomiLabel.Name = "senteByoyomiLabel";
      // 
      // goteByoyomiLabel
      // 
      resources.ApplyResources(this.goteByoyomiLabel, "goteByoyomiLabel");
      this.goteByoyomiLabel.Name = "goteByoyomiLabel";
      // 
      // openFileDialog
      // 
      resources.ApplyResources(this.openFileDialog, "openFileDialog");
      // 
      // kifuTimer
      // 
      this.kifuTimer.Interval = 500;
      this.kifuTimer.Tick += new System.EventHandler(this.kifuTimer_Tick);
      // 
      // commentGroupBox
      // 
      resources.ApplyResources(this.commentGroupBox, "commentGroupBox");
      this.commentGroupBox.Controls.Add(this.commentRichTextBox);
      this.commentGroupBox.Controls.Add(this.deleteCommentButton);
      this.commentGroupBox.Controls.Add(this.updateCommentButton);
      this.commentGroupBox.Name = "commentGroupBox";
      this.commentGroupBox.TabStop = false;
      // 
      // commentRichTextBox
      // 
      resources.ApplyResources(this.commentRichTextBox, "commentRichTextBox");
      this.commentRichTextBox.Name = "commentRichTextBox";
      this.commentRichTextBox.LinkClicked += new System.Windows.Forms.LinkClickedEventHandler(this.commentRichTextBox_LinkClicked);
      this.commentRichTextBox.ModifiedChanged += new System.EventHandler(this.commentRichTextBox_ModifiedChanged);
      this.commentRichTextBox.MouseDown += new System.Windows.Forms.MouseEventHandler(this.commentRichTextBox_MouseDown);
      // 
      // deleteCommentButton
      // 
      resources.ApplyResources(this.deleteCommentButton, "deleteCommentButton");
      this.deleteCommentButton.Name = "deleteCommentButton";
      this.deleteCommentButton.UseVisualStyleBackColor = true;
      this.deleteCommentButton.Click += new System.EventHandler(this.deleteCommentButton_Click);
      // 
      // updateCommentButton
      // 
      resources.ApplyResources(this.updateCommentButton, "updateCommentButton");
      this.updateCommentButton.Name = "updateCommentButton";
      this.updateCommentButton.UseVisualStyleBackColor = true;
      this.updateCommentButton.Click += new System.EventHandler(this.updateCommentButton_Click);
      // 
      // nameTimePanel
      // 
      this.nameTimePanel.BackColor = System.Drawing.SystemColors.Window;
      this.nameTimePanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.nameTimePanel.Controls.Add(this.label1);
      this.nameTimePanel.Controls.Add(this.senteNameLabel);
      this.nameTimePanel.Controls.Add(this.timeLabel);
      this.nameTimePanel.Controls.Add(this.senteTimeLabel);
      this.nameTimePanel.Controls.Add(this.goteByoyomiLabel);
      this.nameTimePanel.Controls.Add(this.byoyomiLabel);
      this.nameTimePanel.Controls.Add(this.goteTimeLabel);
      this.nameTimePanel.Controls.Add(this.senteByoyomiLabel);
      this.nameTimePanel.Controls.Add(this.goteNameLabel);
      this.nameTimePanel.Controls.Add(this.label2);
      resources.ApplyResources(this.nameTimePanel, "nameTimePanel");
      this.nameTimePanel.Name = "nameTimePanel";
      this.nameTimePanel.Paint += new System.Windows.Forms.PaintEventHandler(this.nameTimePanel_Paint);
      this.nameTimePanel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.nameTimePanel_MouseDown);
      this.nameTimePanel.MouseLeave += new System.EventHandler(this.nameTimePanel_MouseLeave);
      this.nameTimePanel.MouseMove += new System.Windows.Forms.MouseEventHandler(this.nameTimePanel_MouseMove);
      this.nameTimePanel.MouseUp += new System.Windows.Forms.MouseEventHandler(this.nameTimePanel_MouseUp);
      // 
      // resultTimer
      // 
      this.resultTimer.Tick += new System.EventHandler(this.resultTimer_Tick);
      // 
      // graphPanel
      // 
      resources.ApplyResources(this.graphPanel, "graphPanel");
      this.graphPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.graphPanel.Name = "graphPanel";
      // 
      // infoViewPanel1
      // 
      resources.ApplyResources(this.infoViewPanel1, "infoViewPanel1");
      this.infoViewPanel1.Name = "infoViewPanel1";
      // 
      // infoViewPanel2
      // 
      resources.ApplyResources(this.infoViewPanel2, "infoViewPanel2");
      this.infoViewPanel2.Name = "infoViewPanel2";
      // 
      // seriesTimer
      // 
      this.seriesTimer.Interval = 5000;
      this.seriesTimer.Tick += new System.EventHandler(this.seriesTimer_Tick);
      // 
      // byoTimer
      // 
      this.byoTimer.Interval = 1000;
      this.byoTimer.Tick += new System.EventHandler(this.byoTimer_Tick);
      // 
      // logoutTimer
      // 
      this.logoutTimer.Interval = 2000;
      this.logoutTimer.Tick += new System.EventHandler(this.logoutTimer_Tick);
      // 
      // problemResultTimer
      // 
      this.problemResultTimer.Tick += new System.EventHandler(this.problemResultTimer_Tick);
      // 
      // animationTimer
      // 
      this.animationTimer.Interval = 25;
      this.animationTimer.Tick += new System.EventHandler(this.animationTimer_Tick);
      // 
      // keepAliveTimer
      // 
      this.keepAliveTimer.Interval = 60000;
      this.keepAliveTimer.Tick += new System.EventHandler(this.keepAliveTimer_Tick);
      // 
      // quitTimer
      // 
      this.quitTimer.Interval = 1000;
      this.quitTimer.Tick += new System.EventHandler(this.quitTimer_Tick);
      // 
      // tournamentTimer
      // 
      this.tournamentTimer.Tick += new System.EventHandler(this.tournamentTimer_Tick);
      // 
      // branchContextMenuStrip
      // 
      this.branchContextMenuStrip.Name = "branchContextMenuStrip";
      resources.ApplyResources(this.branchContextMenuStrip, "branchContextMenuStrip");
      this.branchContextMenuStrip.Click += new System.EventHandler(this.branchContextMenuStrip_Click);
      // 
      // commentContextMenuStrip
      // 
      this.commentContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.undoCommentToolStripMenuItem,
            this.redoCommentToolStripMenuItem,
            this.toolStripMenuItem11,
            this.cutCommentToolStripMenuItem,
            this.copyCommentToolStripMenuItem,
            this.pasteCommentToolStripMenuItem,
            this.deleteCommentToolStripMenuItem,
            this.toolStripMenuItem12,
            this.selectAllCommentToolStripMenuItem,
            this.toolStripMenuItem13,
            this.addPvToBranchToolStripMenuItem});
      this.commentContextMenuStrip.Name = "commentContextMenuStrip";
      resources.ApplyResources(this.commentContextMenuStrip, "commentContextMenuStrip");
      // 
      // undoCommentToolStripMenuItem
      // 
      this.undoCommentToolStripMenuItem.Name = "undoCommentToolStripMenuItem";
      resources.ApplyResources(this.undoCommentToolStripMenuItem, "undoCommentToolStripMenuItem");
      this.undoCommentToolStripMenuItem.Click += new System.EventHandler(this.undoCommentToolStripMenuItem_Click);
      // 
      // redoCommentToolStripMenuItem
      // 
      this.redoCommentToolStripMenuItem.Name = "redoCommentToolStripMenuItem";
      resources.ApplyResources(this.redoCommentToolStripMenuItem, "redoCommentToolStripMenuItem");
      this.redoCommentToolStripMenuItem.Click += new System.EventHandler(this.redoCommentToolStripMenuItem_Click);
      // 
      // toolStripMenuItem11
      // 
      this.toolStripMenuItem11.Name = "toolStripMenuItem11";
      resources.ApplyResources(this.toolStripMenuItem11, "toolStripMenuItem11");
      // 
      // cutCommentToolStripMenuItem
      // 
      this.cutCommentToolStripMenuItem.Name = "cutCommentToolStripMenuItem";
      resources.ApplyResources(this.cutCommentToolStripMenuItem, "cutCommentToolStripMenuItem");
      this.cutCommentToolStripMenuItem.Click += new System.EventHandler(this.cutCommentToolStripMenuItem_Click);
      // 
      // copyCommentToolStripMenuItem
      // 
      this.copyCommentToolStripMenuItem.Name = "copyCommentToolStripMenuItem";
      resources.ApplyResources(this.copyCommentToolStripMenuItem, "copyCommentToolStripMenuItem");
      this.copyCommentToolStripMenuItem.Click += new System.EventHandler(this.copyCommentToolStripMenuItem_Click);
      // 
      // pasteCommentToolStripMenuItem
      // 
      this.pasteCommentToolStripMenuItem.Name = "pasteCommentToolStripMenuItem";
      resources.ApplyResources(this.pasteCommentToolStripMenuItem, "pasteCommentToolStripMenuItem");
      this.pasteCommentToolStripMenuItem.Click += new System.EventHandler(this.pasteCommentToolStripMenuItem_Click);
      // 
      // deleteCommentToolStripMenuItem
      // 
      this.deleteCommentToolStripMenuItem.Name = "deleteCommentToolStripMenuItem";
      resources.ApplyResources(this.deleteCommentToolStripMenuItem, "deleteCommentToolStripMenuItem");
      this.deleteCommentToolStripMenuItem.Click += new System.EventHandler(this.deleteCommentToolStripMenuItem_Click);
      // 
      // toolStripMenuItem12
      // 
      this.toolStripMenuItem12.Name = "toolStripMenuItem12";
      resources.ApplyResources(this.toolStripMenuItem12, "toolStripMenuItem12");
      // 
      // selectAllCommentToolStripMenuItem
      // 
      this.selectAllCommentToolStripMenuItem.Name = "selectAllCommentToolStripMenuItem";
      resources.ApplyResources(this.selectAllCommentToolStripMenuItem, "selectAllCommentToolStripMenuItem");
      this.selectAllCommentToolStripMenuItem.Click += new System.EventHandler(this.selectAllCommentToolStripMenuItem_Click);
      // 
      // toolStripMenuItem13
      // 
      this.toolStripMenuItem13.Name = "toolStripMenuItem13";
      resources.ApplyResources(this.toolStripMenuItem13, "toolStripMenuItem13");
      // 
      // addPvToBranchToolStripMenuItem
      // 
      this.addPvToBranchToolStripMenuItem.Name = "addPvToBranchToolStripMenuItem";
      resources.ApplyResources(this.addPvToBranchToolStripMenuItem, "addPvToBranchToolStripMenuItem");
      this.addPvToBranchToolStripMenuItem.Click += new System.EventHandler(this.addPvToBranchToolStripMenuItem_Click);
      // 
      // pieceContextMenuStrip
      // 
      this.pieceContextMenuStrip.Name = "pieceContextMenuStrip";
      resources.ApplyResources(this.pieceContextMenuStrip, "pieceContextMenuStrip");
      this.pieceContextMenuStrip.Click += new System.EventHandler(this.pieceContextMenuStrip_Click);
      // 
      // goteKingLabel
      // 
      resources.ApplyResources(this.goteKingLabel, "goteKingLabel");
      this.goteKingLabel.BackColor = System.Drawing.SystemColors.Info;
      this.goteKingLabel.Name = "goteKingLabel";
      // 
      // senteKingLabel
      // 
      resources.ApplyResources(this.senteKingLabel, "senteKingLabel");
      this.senteKingLabel.BackColor = System.Drawing.SystemColors.Info;
      this.senteKingLabel.Name = "senteKingLabel";
      // 
      // MainForm
      // 
      this.AllowDrop = true;
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
      resources.ApplyResources(this, "$this");
      this.Controls.Add(this.senteKingLabel);
      this.Controls.Add(this.goteKingLabel);
      this.Controls.Add(this.infoViewPanel2);
      this.Controls.Add(this.infoViewPanel1);
      this.Controls.Add(this.graphPanel);
      this.Controls.Add(this.nameTimePanel);
      this.Controls.Add(this.commentGroupBox);
      this.Controls.Add(this.toolStrip);
      this.Controls.Add(this.tebanLabel);
      this.Controls.Add(this.modeLabel);
      this.Controls.Add(this.kifuListBox);
      this.Controls.Add(this.boardPictureBox);
      this.Controls.Add(this.menuStrip);
      this.KeyPreview = true;
      this.MainMenuStrip = this.menuStrip;
      this.Name = "MainForm";
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
      this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainForm_FormClosed);
      this.Load += new System.EventHandler(this.MainForm_Load);
      this.SizeChanged += new System.EventHandler(this.MainForm_SizeChanged);
      this.DragDrop += new System.Windows.Forms.DragEventHandler(this.MainForm_DragDrop);
      this.DragEnter += new System.Windows.Forms.DragEventHandler(this.MainForm_DragEnter);
      this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MainForm_KeyDown);
      this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.MainForm_KeyUp);
      this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.MainForm_MouseDown);
      this.MouseLeave += new System.EventHandler(this.MainForm_MouseLeave);
      this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.MainForm_MouseMove);
      this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.MainForm_MouseUp);
      ((System.ComponentModel.ISupportInitialize)(this.boardPictureBox)).EndInit();
      this.menuStrip.ResumeLayout(false);
      this.menuStrip.PerformLayout();
      this.toolStrip.ResumeLayout(false);
      this.toolStrip.PerformLayout();
      this.commentGroupBox.ResumeLayout(false);
      this.nameTimePanel.ResumeLayout(false);
      this.nameTimePanel.PerformLayout();
      this.commentContextMenuStrip.ResumeLayout(false);
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
