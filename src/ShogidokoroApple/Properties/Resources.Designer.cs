namespace ShogidokoroApple.Properties {
    // この強く型指定されたリソース クラスは、文字列を検索したりするためのメソッドと、
    // プロパティを持っています。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Build.Tasks.StronglyTypedResourceBuilder", "15.1.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   このクラスで使用されてるキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ShogidokoroApple.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   厳密に型付けされたこのリソース クラスを使用して、すべての検索リソースに対する
        ///   現在のスレッドの CurrentUICulture プロパティをオーバーライドします。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string AddPvToBranch {
            get {
                return ResourceManager.GetString("AddPvToBranch", resourceCulture);
            }
        }
        
        internal static string AdjudicatedDraw {
            get {
                return ResourceManager.GetString("AdjudicatedDraw", resourceCulture);
            }
        }
        
        internal static string AlreadyLaunched {
            get {
                return ResourceManager.GetString("AlreadyLaunched", resourceCulture);
            }
        }
        
        internal static string AnalysisEngine {
            get {
                return ResourceManager.GetString("AnalysisEngine", resourceCulture);
            }
        }
        
        internal static string Analyze {
            get {
                return ResourceManager.GetString("Analyze", resourceCulture);
            }
        }
        
        internal static string AnalyzeGameToolTip {
            get {
                return ResourceManager.GetString("AnalyzeGameToolTip", resourceCulture);
            }
        }
        
        internal static string AnalyzeToolTip {
            get {
                return ResourceManager.GetString("AnalyzeToolTip", resourceCulture);
            }
        }
        
        internal static string Analyzing {
            get {
                return ResourceManager.GetString("Analyzing", resourceCulture);
            }
        }
        
        internal static string AnalyzingGame {
            get {
                return ResourceManager.GetString("AnalyzingGame", resourceCulture);
            }
        }
        
        internal static string AnalyzingInterruptToolTip {
            get {
                return ResourceManager.GetString("AnalyzingInterruptToolTip", resourceCulture);
            }
        }
        
        internal static string AnalyzingKeyUsage {
            get {
                return ResourceManager.GetString("AnalyzingKeyUsage", resourceCulture);
            }
        }
        
        internal static string AnalyzingPause {
            get {
                return ResourceManager.GetString("AnalyzingPause", resourceCulture);
            }
        }
        
        internal static string AnalyzingQuitToolTip {
            get {
                return ResourceManager.GetString("AnalyzingQuitToolTip", resourceCulture);
            }
        }
        
        internal static string AnalyzingStart {
            get {
                return ResourceManager.GetString("AnalyzingStart", resourceCulture);
            }
        }
        
        internal static string AnnotationBlunder {
            get {
                return ResourceManager.GetString("AnnotationBlunder", resourceCulture);
            }
        }
        
        internal static string AnnotationBrilliant {
            get {
                return ResourceManager.GetString("AnnotationBrilliant", resourceCulture);
            }
        }
        
        internal static string AnnotationGood {
            get {
                return ResourceManager.GetString("AnnotationGood", resourceCulture);
            }
        }
        
        internal static string AnnotationMistake {
            get {
                return ResourceManager.GetString("AnnotationMistake", resourceCulture);
            }
        }
        
        internal static string Author {
            get {
                return ResourceManager.GetString("Author", resourceCulture);
            }
        }
        
        internal static string BeginAtThisPosition {
            get {
                return ResourceManager.GetString("BeginAtThisPosition", resourceCulture);
            }
        }
        
        internal static string BranchMenuDelete {
            get {
                return ResourceManager.GetString("BranchMenuDelete", resourceCulture);
            }
        }
        
        internal static string BranchMenuDown {
            get {
                return ResourceManager.GetString("BranchMenuDown", resourceCulture);
            }
        }
        
        internal static string BranchMenuUp {
            get {
                return ResourceManager.GetString("BranchMenuUp", resourceCulture);
            }
        }
        
        internal static string Byoyomi {
            get {
                return ResourceManager.GetString("Byoyomi", resourceCulture);
            }
        }
        
        internal static string ByoyomiNone {
            get {
                return ResourceManager.GetString("ByoyomiNone", resourceCulture);
            }
        }
        
        internal static string CannotShowLargeBoard {
            get {
                return ResourceManager.GetString("CannotShowLargeBoard", resourceCulture);
            }
        }
        
        internal static string CannotStartBecauseOfAdjudication {
            get {
                return ResourceManager.GetString("CannotStartBecauseOfAdjudication", resourceCulture);
            }
        }
        
        internal static string CannotStartBecauseOfTime {
            get {
                return ResourceManager.GetString("CannotStartBecauseOfTime", resourceCulture);
            }
        }
        
        internal static string Caution {
            get {
                return ResourceManager.GetString("Caution", resourceCulture);
            }
        }
        
        internal static string CheckRepeat {
            get {
                return ResourceManager.GetString("CheckRepeat", resourceCulture);
            }
        }
        
        internal static string ChooseEngine {
            get {
                return ResourceManager.GetString("ChooseEngine", resourceCulture);
            }
        }
        
        internal static string ChooseFile {
            get {
                return ResourceManager.GetString("ChooseFile", resourceCulture);
            }
        }
        
        internal static string ChooseSaveLocation {
            get {
                return ResourceManager.GetString("ChooseSaveLocation", resourceCulture);
            }
        }
        
        internal static string ChooseSearchLocation {
            get {
                return ResourceManager.GetString("ChooseSearchLocation", resourceCulture);
            }
        }
        
        internal static string ChooseTargetType {
            get {
                return ResourceManager.GetString("ChooseTargetType", resourceCulture);
            }
        }
        
        internal static string ClickToDownload {
            get {
                return ResourceManager.GetString("ClickToDownload", resourceCulture);
            }
        }
        
        internal static string Comment {
            get {
                return ResourceManager.GetString("Comment", resourceCulture);
            }
        }
        
        internal static string CommentNotUpdated {
            get {
                return ResourceManager.GetString("CommentNotUpdated", resourceCulture);
            }
        }
        
        internal static string Confirm {
            get {
                return ResourceManager.GetString("Confirm", resourceCulture);
            }
        }
        
        internal static string ConfirmSave {
            get {
                return ResourceManager.GetString("ConfirmSave", resourceCulture);
            }
        }
        
        internal static string ConnectionLost {
            get {
                return ResourceManager.GetString("ConnectionLost", resourceCulture);
            }
        }
        
        internal static string ConsecutiveAnalysisFinished {
            get {
                return ResourceManager.GetString("ConsecutiveAnalysisFinished", resourceCulture);
            }
        }
        
        internal static string ConsecutiveAnalysisInterrupted {
            get {
                return ResourceManager.GetString("ConsecutiveAnalysisInterrupted", resourceCulture);
            }
        }
        
        internal static string ConsecutiveAnalysisMode {
            get {
                return ResourceManager.GetString("ConsecutiveAnalysisMode", resourceCulture);
            }
        }
        
        internal static string ConsecutiveAnalyze {
            get {
                return ResourceManager.GetString("ConsecutiveAnalyze", resourceCulture);
            }
        }
        
        internal static string ConsecutiveFinished {
            get {
                return ResourceManager.GetString("ConsecutiveFinished", resourceCulture);
            }
        }
        
        internal static string ConsecutiveInterrupted {
            get {
                return ResourceManager.GetString("ConsecutiveInterrupted", resourceCulture);
            }
        }
        
        internal static string ConsecutiveMode {
            get {
                return ResourceManager.GetString("ConsecutiveMode", resourceCulture);
            }
        }
        
        internal static string ConsecutiveProblem {
            get {
                return ResourceManager.GetString("ConsecutiveProblem", resourceCulture);
            }
        }
        
        internal static string ConsecutiveProblemFinished {
            get {
                return ResourceManager.GetString("ConsecutiveProblemFinished", resourceCulture);
            }
        }
        
        internal static string ConsecutiveProblemInterrupted {
            get {
                return ResourceManager.GetString("ConsecutiveProblemInterrupted", resourceCulture);
            }
        }
        
        internal static string ConsecutiveProblemMode {
            get {
                return ResourceManager.GetString("ConsecutiveProblemMode", resourceCulture);
            }
        }
        
        internal static string CopyGameAsCSA {
            get {
                return ResourceManager.GetString("CopyGameAsCSA", resourceCulture);
            }
        }
        
        internal static string CopyGameAsKI2 {
            get {
                return ResourceManager.GetString("CopyGameAsKI2", resourceCulture);
            }
        }
        
        internal static string CopyGameAsKIF {
            get {
                return ResourceManager.GetString("CopyGameAsKIF", resourceCulture);
            }
        }
        
        internal static string CopyGameAsPSN {
            get {
                return ResourceManager.GetString("CopyGameAsPSN", resourceCulture);
            }
        }
        
        internal static string CopyGameAsPSN2 {
            get {
                return ResourceManager.GetString("CopyGameAsPSN2", resourceCulture);
            }
        }
        
        internal static string CopyGameAsSFEN {
            get {
                return ResourceManager.GetString("CopyGameAsSFEN", resourceCulture);
            }
        }
        
        internal static string CopyPositionAsCSA {
            get {
                return ResourceManager.GetString("CopyPositionAsCSA", resourceCulture);
            }
        }
        
        internal static string CopyPositionAsKIF {
            get {
                return ResourceManager.GetString("CopyPositionAsKIF", resourceCulture);
            }
        }
        
        internal static string CopyPositionAsPSN {
            get {
                return ResourceManager.GetString("CopyPositionAsPSN", resourceCulture);
            }
        }
        
        internal static string CopyPositionAsSFEN {
            get {
                return ResourceManager.GetString("CopyPositionAsSFEN", resourceCulture);
            }
        }
        
        internal static string Denryusen {
            get {
                return ResourceManager.GetString("Denryusen", resourceCulture);
            }
        }
        
        internal static string DontOverwriteProblem {
            get {
                return ResourceManager.GetString("DontOverwriteProblem", resourceCulture);
            }
        }
        
        internal static string DoublePawn {
            get {
                return ResourceManager.GetString("DoublePawn", resourceCulture);
            }
        }
        
        internal static string Editing {
            get {
                return ResourceManager.GetString("Editing", resourceCulture);
            }
        }
        
        internal static string EndCommentAdjudicatedDraw {
            get {
                return ResourceManager.GetString("EndCommentAdjudicatedDraw", resourceCulture);
            }
        }
        
        internal static string EndCommentCheckRepeat {
            get {
                return ResourceManager.GetString("EndCommentCheckRepeat", resourceCulture);
            }
        }
        
        internal static string EndCommentEnteringKing {
            get {
                return ResourceManager.GetString("EndCommentEnteringKing", resourceCulture);
            }
        }
        
        internal static string EndCommentEnteringKingIllegal {
            get {
                return ResourceManager.GetString("EndCommentEnteringKingIllegal", resourceCulture);
            }
        }
        
        internal static string EndCommentTimeout {
            get {
                return ResourceManager.GetString("EndCommentTimeout", resourceCulture);
            }
        }
        
        internal static string EndReasonAdjudicatedDraw {
            get {
                return ResourceManager.GetString("EndReasonAdjudicatedDraw", resourceCulture);
            }
        }
        
        internal static string EndReasonEnteringKing {
            get {
                return ResourceManager.GetString("EndReasonEnteringKing", resourceCulture);
            }
        }
        
        internal static string EndReasonIllegalAction {
            get {
                return ResourceManager.GetString("EndReasonIllegalAction", resourceCulture);
            }
        }
        
        internal static string EndReasonIllegalMove {
            get {
                return ResourceManager.GetString("EndReasonIllegalMove", resourceCulture);
            }
        }
        
        internal static string EndReasonOuteSennichite {
            get {
                return ResourceManager.GetString("EndReasonOuteSennichite", resourceCulture);
            }
        }
        
        internal static string EndReasonSennichite {
            get {
                return ResourceManager.GetString("EndReasonSennichite", resourceCulture);
            }
        }
        
        internal static string EndReasonTimeup {
            get {
                return ResourceManager.GetString("EndReasonTimeup", resourceCulture);
            }
        }
        
        internal static string EndStatusDraw {
            get {
                return ResourceManager.GetString("EndStatusDraw", resourceCulture);
            }
        }
        
        internal static string EndStatusInterrupt {
            get {
                return ResourceManager.GetString("EndStatusInterrupt", resourceCulture);
            }
        }
        
        internal static string EndStatusWinSenteGote {
            get {
                return ResourceManager.GetString("EndStatusWinSenteGote", resourceCulture);
            }
        }
        
        internal static string EngineAlreadyRegistered {
            get {
                return ResourceManager.GetString("EngineAlreadyRegistered", resourceCulture);
            }
        }
        
        internal static string EngineNotExist {
            get {
                return ResourceManager.GetString("EngineNotExist", resourceCulture);
            }
        }
        
        internal static string EngineRegistered {
            get {
                return ResourceManager.GetString("EngineRegistered", resourceCulture);
            }
        }
        
        internal static string EngineSuffix {
            get {
                return ResourceManager.GetString("EngineSuffix", resourceCulture);
            }
        }
        
        internal static string EngineTerminated {
            get {
                return ResourceManager.GetString("EngineTerminated", resourceCulture);
            }
        }
        
        internal static string EnterHostName {
            get {
                return ResourceManager.GetString("EnterHostName", resourceCulture);
            }
        }
        
        internal static string EnterLoginName {
            get {
                return ResourceManager.GetString("EnterLoginName", resourceCulture);
            }
        }
        
        internal static string EnterPassword {
            get {
                return ResourceManager.GetString("EnterPassword", resourceCulture);
            }
        }
        
        internal static string Error {
            get {
                return ResourceManager.GetString("Error", resourceCulture);
            }
        }
        
        internal static string ExeNameChanged {
            get {
                return ResourceManager.GetString("ExeNameChanged", resourceCulture);
            }
        }
        
        internal static string FailedToDownload {
            get {
                return ResourceManager.GetString("FailedToDownload", resourceCulture);
            }
        }
        
        internal static string FailedToUpdate {
            get {
                return ResourceManager.GetString("FailedToUpdate", resourceCulture);
            }
        }
        
        internal static string FileHasNoContent {
            get {
                return ResourceManager.GetString("FileHasNoContent", resourceCulture);
            }
        }
        
        internal static string FileNotExist {
            get {
                return ResourceManager.GetString("FileNotExist", resourceCulture);
            }
        }
        
        internal static string FileUsedBlank {
            get {
                return ResourceManager.GetString("FileUsedBlank", resourceCulture);
            }
        }
        
        internal static string FinishPositionEdit {
            get {
                return ResourceManager.GetString("FinishPositionEdit", resourceCulture);
            }
        }
        
        internal static string FloodgateNormalTime {
            get {
                return ResourceManager.GetString("FloodgateNormalTime", resourceCulture);
            }
        }
        
        internal static string FromCurrentPosition {
            get {
                return ResourceManager.GetString("FromCurrentPosition", resourceCulture);
            }
        }
        
        internal static string FromStartingPosition {
            get {
                return ResourceManager.GetString("FromStartingPosition", resourceCulture);
            }
        }
        
        internal static string GameFinished {
            get {
                return ResourceManager.GetString("GameFinished", resourceCulture);
            }
        }
        
        internal static string GameInterrupted {
            get {
                return ResourceManager.GetString("GameInterrupted", resourceCulture);
            }
        }
        
        internal static string Games {
            get {
                return ResourceManager.GetString("Games", resourceCulture);
            }
        }
        
        internal static string Gote {
            get {
                return ResourceManager.GetString("Gote", resourceCulture);
            }
        }
        
        internal static string GoteKing {
            get {
                return ResourceManager.GetString("GoteKing", resourceCulture);
            }
        }
        
        internal static string GoteKingInCheck {
            get {
                return ResourceManager.GetString("GoteKingInCheck", resourceCulture);
            }
        }
        
        internal static string GoteTurn {
            get {
                return ResourceManager.GetString("GoteTurn", resourceCulture);
            }
        }
        
        internal static string GoteTurnThoughNoSenteKing {
            get {
                return ResourceManager.GetString("GoteTurnThoughNoSenteKing", resourceCulture);
            }
        }
        
        internal static string GoteUwate {
            get {
                return ResourceManager.GetString("GoteUwate", resourceCulture);
            }
        }
        
        internal static string HideDebugWindow {
            get {
                return ResourceManager.GetString("HideDebugWindow", resourceCulture);
            }
        }
        
        internal static string HideGameAnalysis {
            get {
                return ResourceManager.GetString("HideGameAnalysis", resourceCulture);
            }
        }
        
        internal static string HideTournamentResult {
            get {
                return ResourceManager.GetString("HideTournamentResult", resourceCulture);
            }
        }
        
        internal static string Human {
            get {
                return ResourceManager.GetString("Human", resourceCulture);
            }
        }
        
        internal static string IllegalMoveInSequence {
            get {
                return ResourceManager.GetString("IllegalMoveInSequence", resourceCulture);
            }
        }
        
        internal static string Increment {
            get {
                return ResourceManager.GetString("Increment", resourceCulture);
            }
        }
        
        internal static string InfoCurrentMove {
            get {
                return ResourceManager.GetString("InfoCurrentMove", resourceCulture);
            }
        }
        
        internal static string InfoDepth {
            get {
                return ResourceManager.GetString("InfoDepth", resourceCulture);
            }
        }
        
        internal static string InfoGote {
            get {
                return ResourceManager.GetString("InfoGote", resourceCulture);
            }
        }
        
        internal static string InfoHashfull {
            get {
                return ResourceManager.GetString("InfoHashfull", resourceCulture);
            }
        }
        
        internal static string InfoNodes {
            get {
                return ResourceManager.GetString("InfoNodes", resourceCulture);
            }
        }
        
        internal static string InfoNPS {
            get {
                return ResourceManager.GetString("InfoNPS", resourceCulture);
            }
        }
        
        internal static string InfoPonder {
            get {
                return ResourceManager.GetString("InfoPonder", resourceCulture);
            }
        }
        
        internal static string InfoPV {
            get {
                return ResourceManager.GetString("InfoPV", resourceCulture);
            }
        }
        
        internal static string InfoScore {
            get {
                return ResourceManager.GetString("InfoScore", resourceCulture);
            }
        }
        
        internal static string InfoSente {
            get {
                return ResourceManager.GetString("InfoSente", resourceCulture);
            }
        }
        
        internal static string InfoTime {
            get {
                return ResourceManager.GetString("InfoTime", resourceCulture);
            }
        }
        
        internal static string Interrupt {
            get {
                return ResourceManager.GetString("Interrupt", resourceCulture);
            }
        }
        
        internal static string InvalidAnalysisData {
            get {
                return ResourceManager.GetString("InvalidAnalysisData", resourceCulture);
            }
        }
        
        internal static string Language {
            get {
                return ResourceManager.GetString("Language", resourceCulture);
            }
        }
        
        internal static string LinesNotCorrespond {
            get {
                return ResourceManager.GetString("LinesNotCorrespond", resourceCulture);
            }
        }
        
        internal static string LoadGame {
            get {
                return ResourceManager.GetString("LoadGame", resourceCulture);
            }
        }
        
        internal static string LoadGameAnalysis {
            get {
                return ResourceManager.GetString("LoadGameAnalysis", resourceCulture);
            }
        }
        
        internal static string Location {
            get {
                return ResourceManager.GetString("Location", resourceCulture);
            }
        }
        
        internal static string LoginFailed {
            get {
                return ResourceManager.GetString("LoginFailed", resourceCulture);
            }
        }
        
        internal static string LogoutServer {
            get {
                return ResourceManager.GetString("LogoutServer", resourceCulture);
            }
        }
        
        internal static string MakingGame {
            get {
                return ResourceManager.GetString("MakingGame", resourceCulture);
            }
        }
        
        internal static string MatedProblemInXMoves {
            get {
                return ResourceManager.GetString("MatedProblemInXMoves", resourceCulture);
            }
        }
        
        internal static string MateProblem {
            get {
                return ResourceManager.GetString("MateProblem", resourceCulture);
            }
        }
        
        internal static string MoveAllPiecesToOpposite {
            get {
                return ResourceManager.GetString("MoveAllPiecesToOpposite", resourceCulture);
            }
        }
        
        internal static string MoveApp {
            get {
                return ResourceManager.GetString("MoveApp", resourceCulture);
            }
        }
        
        internal static string MovePiecesToOpposite {
            get {
                return ResourceManager.GetString("MovePiecesToOpposite", resourceCulture);
            }
        }
        
        internal static string MultipleShogidokorosRunning {
            get {
                return ResourceManager.GetString("MultipleShogidokorosRunning", resourceCulture);
            }
        }
        
        internal static string MustCheckAlternateTurn {
            get {
                return ResourceManager.GetString("MustCheckAlternateTurn", resourceCulture);
            }
        }
        
        internal static string MustInitialPosition {
            get {
                return ResourceManager.GetString("MustInitialPosition", resourceCulture);
            }
        }
        
        internal static string MutualEngineSettings {
            get {
                return ResourceManager.GetString("MutualEngineSettings", resourceCulture);
            }
        }
        
        internal static string No {
            get {
                return ResourceManager.GetString("No", resourceCulture);
            }
        }
        
        internal static string NoAnalysisData {
            get {
                return ResourceManager.GetString("NoAnalysisData", resourceCulture);
            }
        }
        
        internal static string NoAnalysisDataInFile {
            get {
                return ResourceManager.GetString("NoAnalysisDataInFile", resourceCulture);
            }
        }
        
        internal static string NoKing {
            get {
                return ResourceManager.GetString("NoKing", resourceCulture);
            }
        }
        
        internal static string NoLegalMove {
            get {
                return ResourceManager.GetString("NoLegalMove", resourceCulture);
            }
        }
        
        internal static string NoMateProblem {
            get {
                return ResourceManager.GetString("NoMateProblem", resourceCulture);
            }
        }
        
        internal static string NoMove {
            get {
                return ResourceManager.GetString("NoMove", resourceCulture);
            }
        }
        
        internal static string NoMovesAfterCurrentPosition {
            get {
                return ResourceManager.GetString("NoMovesAfterCurrentPosition", resourceCulture);
            }
        }
        
        internal static string NoParticipant {
            get {
                return ResourceManager.GetString("NoParticipant", resourceCulture);
            }
        }
        
        internal static string NoSaveLocation {
            get {
                return ResourceManager.GetString("NoSaveLocation", resourceCulture);
            }
        }
        
        internal static string NoSearchLocation {
            get {
                return ResourceManager.GetString("NoSearchLocation", resourceCulture);
            }
        }
        
        internal static string NoShebangIsSet {
            get {
                return ResourceManager.GetString("NoShebangIsSet", resourceCulture);
            }
        }
        
        internal static string NoTargetFile {
            get {
                return ResourceManager.GetString("NoTargetFile", resourceCulture);
            }
        }
        
        internal static string NotExecutable {
            get {
                return ResourceManager.GetString("NotExecutable", resourceCulture);
            }
        }
        
        internal static string NotImplementedSolveProblem {
            get {
                return ResourceManager.GetString("NotImplementedSolveProblem", resourceCulture);
            }
        }
        
        internal static string NotUseForSuffix {
            get {
                return ResourceManager.GetString("NotUseForSuffix", resourceCulture);
            }
        }
        
        internal static string NoValidPosition {
            get {
                return ResourceManager.GetString("NoValidPosition", resourceCulture);
            }
        }
        
        internal static string OneParticipant {
            get {
                return ResourceManager.GetString("OneParticipant", resourceCulture);
            }
        }
        
        internal static string OnlySingleKing {
            get {
                return ResourceManager.GetString("OnlySingleKing", resourceCulture);
            }
        }
        
        internal static string OpenAnalysisFileFilter {
            get {
                return ResourceManager.GetString("OpenAnalysisFileFilter", resourceCulture);
            }
        }
        
        internal static string OpenKifuFileFilter {
            get {
                return ResourceManager.GetString("OpenKifuFileFilter", resourceCulture);
            }
        }
        
        internal static string OpenPositionsFileFilter {
            get {
                return ResourceManager.GetString("OpenPositionsFileFilter", resourceCulture);
            }
        }
        
        internal static string PieceBishop {
            get {
                return ResourceManager.GetString("PieceBishop", resourceCulture);
            }
        }
        
        internal static string PieceGold {
            get {
                return ResourceManager.GetString("PieceGold", resourceCulture);
            }
        }
        
        internal static string PieceKing {
            get {
                return ResourceManager.GetString("PieceKing", resourceCulture);
            }
        }
        
        internal static string PieceKnight {
            get {
                return ResourceManager.GetString("PieceKnight", resourceCulture);
            }
        }
        
        internal static string PieceLance {
            get {
                return ResourceManager.GetString("PieceLance", resourceCulture);
            }
        }
        
        internal static string PiecePawn {
            get {
                return ResourceManager.GetString("PiecePawn", resourceCulture);
            }
        }
        
        internal static string PieceRook {
            get {
                return ResourceManager.GetString("PieceRook", resourceCulture);
            }
        }
        
        internal static string PieceSilver {
            get {
                return ResourceManager.GetString("PieceSilver", resourceCulture);
            }
        }
        
        internal static string Playing {
            get {
                return ResourceManager.GetString("Playing", resourceCulture);
            }
        }
        
        internal static string ProblemFileLocation {
            get {
                return ResourceManager.GetString("ProblemFileLocation", resourceCulture);
            }
        }
        
        internal static string ProblemFinishDate {
            get {
                return ResourceManager.GetString("ProblemFinishDate", resourceCulture);
            }
        }
        
        internal static string ProblemInterruptDate {
            get {
                return ResourceManager.GetString("ProblemInterruptDate", resourceCulture);
            }
        }
        
        internal static string ProblemNoLimit {
            get {
                return ResourceManager.GetString("ProblemNoLimit", resourceCulture);
            }
        }
        
        internal static string ProblemSavedType {
            get {
                return ResourceManager.GetString("ProblemSavedType", resourceCulture);
            }
        }
        
        internal static string ProblemSolvingEngine {
            get {
                return ResourceManager.GetString("ProblemSolvingEngine", resourceCulture);
            }
        }
        
        internal static string ProblemStartDate {
            get {
                return ResourceManager.GetString("ProblemStartDate", resourceCulture);
            }
        }
        
        internal static string ProblemTimeLimit {
            get {
                return ResourceManager.GetString("ProblemTimeLimit", resourceCulture);
            }
        }
        
        internal static string ProblemToolTip {
            get {
                return ResourceManager.GetString("ProblemToolTip", resourceCulture);
            }
        }
        
        internal static string PromotePiece {
            get {
                return ResourceManager.GetString("PromotePiece", resourceCulture);
            }
        }
        
        internal static string Restart {
            get {
                return ResourceManager.GetString("Restart", resourceCulture);
            }
        }
        
        internal static string RestartShogidokoro {
            get {
                return ResourceManager.GetString("RestartShogidokoro", resourceCulture);
            }
        }
        
        internal static string Round {
            get {
                return ResourceManager.GetString("Round", resourceCulture);
            }
        }
        
        internal static string SaveAnalysisFileFilter {
            get {
                return ResourceManager.GetString("SaveAnalysisFileFilter", resourceCulture);
            }
        }
        
        internal static string SaveBoardImage {
            get {
                return ResourceManager.GetString("SaveBoardImage", resourceCulture);
            }
        }
        
        internal static string SaveGame {
            get {
                return ResourceManager.GetString("SaveGame", resourceCulture);
            }
        }
        
        internal static string SaveGameAnalysis {
            get {
                return ResourceManager.GetString("SaveGameAnalysis", resourceCulture);
            }
        }
        
        internal static string SaveGraphImage {
            get {
                return ResourceManager.GetString("SaveGraphImage", resourceCulture);
            }
        }
        
        internal static string SaveImageFileFilter {
            get {
                return ResourceManager.GetString("SaveImageFileFilter", resourceCulture);
            }
        }
        
        internal static string SaveKifuFileFilter {
            get {
                return ResourceManager.GetString("SaveKifuFileFilter", resourceCulture);
            }
        }
        
        internal static string SavePosition {
            get {
                return ResourceManager.GetString("SavePosition", resourceCulture);
            }
        }
        
        internal static string SavePositionFileFilter {
            get {
                return ResourceManager.GetString("SavePositionFileFilter", resourceCulture);
            }
        }
        
        internal static string Seconds {
            get {
                return ResourceManager.GetString("Seconds", resourceCulture);
            }
        }
        
        internal static string SecondsShort {
            get {
                return ResourceManager.GetString("SecondsShort", resourceCulture);
            }
        }
        
        internal static string Sennichite {
            get {
                return ResourceManager.GetString("Sennichite", resourceCulture);
            }
        }
        
        internal static string Sente {
            get {
                return ResourceManager.GetString("Sente", resourceCulture);
            }
        }
        
        internal static string SenteGoteWins {
            get {
                return ResourceManager.GetString("SenteGoteWins", resourceCulture);
            }
        }
        
        internal static string SenteKing {
            get {
                return ResourceManager.GetString("SenteKing", resourceCulture);
            }
        }
        
        internal static string SenteKingInCheck {
            get {
                return ResourceManager.GetString("SenteKingInCheck", resourceCulture);
            }
        }
        
        internal static string SenteShitate {
            get {
                return ResourceManager.GetString("SenteShitate", resourceCulture);
            }
        }
        
        internal static string SenteTurn {
            get {
                return ResourceManager.GetString("SenteTurn", resourceCulture);
            }
        }
        
        internal static string SenteTurnThoughNoGoteKing {
            get {
                return ResourceManager.GetString("SenteTurnThoughNoGoteKing", resourceCulture);
            }
        }
        
        internal static string SetAndLogin {
            get {
                return ResourceManager.GetString("SetAndLogin", resourceCulture);
            }
        }
        
        internal static string SetEngineToAnalyze {
            get {
                return ResourceManager.GetString("SetEngineToAnalyze", resourceCulture);
            }
        }
        
        internal static string SetEngineToAnalyzeGame {
            get {
                return ResourceManager.GetString("SetEngineToAnalyzeGame", resourceCulture);
            }
        }
        
        internal static string SetEngineToSolve {
            get {
                return ResourceManager.GetString("SetEngineToSolve", resourceCulture);
            }
        }
        
        internal static string SetSuffixOfEngineToBeAdded {
            get {
                return ResourceManager.GetString("SetSuffixOfEngineToBeAdded", resourceCulture);
            }
        }
        
        internal static string Shogidokoro {
            get {
                return ResourceManager.GetString("Shogidokoro", resourceCulture);
            }
        }
        
        internal static string ShowDebugWindow {
            get {
                return ResourceManager.GetString("ShowDebugWindow", resourceCulture);
            }
        }
        
        internal static string ShowGameAnalysis {
            get {
                return ResourceManager.GetString("ShowGameAnalysis", resourceCulture);
            }
        }
        
        internal static string ShowTournamentResult {
            get {
                return ResourceManager.GetString("ShowTournamentResult", resourceCulture);
            }
        }
        
        internal static string SolvingProblem {
            get {
                return ResourceManager.GetString("SolvingProblem", resourceCulture);
            }
        }
        
        internal static string StartPosition {
            get {
                return ResourceManager.GetString("StartPosition", resourceCulture);
            }
        }
        
        internal static string StartPositionEdit {
            get {
                return ResourceManager.GetString("StartPositionEdit", resourceCulture);
            }
        }
        
        internal static string StartPositionOneTotal {
            get {
                return ResourceManager.GetString("StartPositionOneTotal", resourceCulture);
            }
        }
        
        internal static string Stop {
            get {
                return ResourceManager.GetString("Stop", resourceCulture);
            }
        }
        
        internal static string SuffixAlreadyUsed {
            get {
                return ResourceManager.GetString("SuffixAlreadyUsed", resourceCulture);
            }
        }
        
        internal static string SuffixLastCharCannotBeSpace {
            get {
                return ResourceManager.GetString("SuffixLastCharCannotBeSpace", resourceCulture);
            }
        }
        
        internal static string ThisSidePlayer {
            get {
                return ResourceManager.GetString("ThisSidePlayer", resourceCulture);
            }
        }
        
        internal static string TimeCannotBeSetZero {
            get {
                return ResourceManager.GetString("TimeCannotBeSetZero", resourceCulture);
            }
        }
        
        internal static string TimeLeft {
            get {
                return ResourceManager.GetString("TimeLeft", resourceCulture);
            }
        }
        
        internal static string TimeLimitCannotBeSetZero {
            get {
                return ResourceManager.GetString("TimeLimitCannotBeSetZero", resourceCulture);
            }
        }
        
        internal static string TimePerMove {
            get {
                return ResourceManager.GetString("TimePerMove", resourceCulture);
            }
        }
        
        internal static string TimeUsed {
            get {
                return ResourceManager.GetString("TimeUsed", resourceCulture);
            }
        }
        
        internal static string TooManyPieces {
            get {
                return ResourceManager.GetString("TooManyPieces", resourceCulture);
            }
        }
        
        internal static string TransferPreference {
            get {
                return ResourceManager.GetString("TransferPreference", resourceCulture);
            }
        }
        
        internal static string UnableToGetVersion {
            get {
                return ResourceManager.GetString("UnableToGetVersion", resourceCulture);
            }
        }
        
        internal static string UnableToSolveInTimeLimit {
            get {
                return ResourceManager.GetString("UnableToSolveInTimeLimit", resourceCulture);
            }
        }
        
        internal static string Untitled {
            get {
                return ResourceManager.GetString("Untitled", resourceCulture);
            }
        }
        
        internal static string UpdateAvailable {
            get {
                return ResourceManager.GetString("UpdateAvailable", resourceCulture);
            }
        }
        
        internal static string Waiting {
            get {
                return ResourceManager.GetString("Waiting", resourceCulture);
            }
        }
        
        internal static string WantToClearAllGames {
            get {
                return ResourceManager.GetString("WantToClearAllGames", resourceCulture);
            }
        }
        
        internal static string WantToClearKifu {
            get {
                return ResourceManager.GetString("WantToClearKifu", resourceCulture);
            }
        }
        
        internal static string WantToQuit {
            get {
                return ResourceManager.GetString("WantToQuit", resourceCulture);
            }
        }

        internal static string WantToReplace {
            get {
                return ResourceManager.GetString("WantToReplace", resourceCulture);
            }
        }

        internal static string WantToUpdate {
            get {
                return ResourceManager.GetString("WantToUpdate", resourceCulture);
            }
        }

        internal static string Warning {
            get {
                return ResourceManager.GetString("Warning", resourceCulture);
            }
        }

        internal static string Yes {
            get {
                return ResourceManager.GetString("Yes", resourceCulture);
            }
        }
    }
}
