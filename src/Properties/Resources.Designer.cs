namespace Shogidokoro.Properties {
    /// <summary>
    ///   厳密に型指定されたリソース クラスなどを検索するためのメソッドを持つ、
    ///   "リソースのルックアップ" クラスからツールを使用して生成されたクラスです。   /// </summary>
    // このクラスは StronglyTypedResourceBuilder クラスが
    // ResGen または Visual Studio のようなツールを使用して自動生成されました。
    // メンバーを追加または削除するには、.ResX ファイルを編集して、/str オプションと共に
    // ResGen を実行し直すか、または VS プロジェクトをビルドし直します。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   このクラスで使用されているキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Shogidokoro.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   厳密に型指定されたこのリソース クラスを使用して、すべての検索リソースに対し、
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
        
        internal static System.Drawing.Bitmap analyzeE {
            get {
                object obj = ResourceManager.GetObject("analyzeE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap analyzeGameE {
            get {
                object obj = ResourceManager.GetObject("analyzeGameE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap analyzeGameJ {
            get {
                object obj = ResourceManager.GetObject("analyzeGameJ", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string AnalyzeGameToolTip {
            get {
                return ResourceManager.GetString("AnalyzeGameToolTip", resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap analyzeJ {
            get {
                object obj = ResourceManager.GetObject("analyzeJ", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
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
        
        internal static string AnalyzingInterrupt {
            get {
                return ResourceManager.GetString("AnalyzingInterrupt", resourceCulture);
            }
        }
        
        internal static string AnalyzingQuit {
            get {
                return ResourceManager.GetString("AnalyzingQuit", resourceCulture);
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
        
        internal static string DenouTournament {
            get {
                return ResourceManager.GetString("DenouTournament", resourceCulture);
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
        
        internal static System.Drawing.Bitmap downArrow {
            get {
                object obj = ResourceManager.GetObject("downArrow", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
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
        
        internal static string EndReasonJishogi {
            get {
                return ResourceManager.GetString("EndReasonJishogi", resourceCulture);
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
        
        internal static string EnterHostName {
            get {
                return ResourceManager.GetString("EnterHostName", resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap enterKingE {
            get {
                object obj = ResourceManager.GetObject("enterKingE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap enterKingJ {
            get {
                object obj = ResourceManager.GetObject("enterKingJ", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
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
        
        internal static string FinishPositionEdit {
            get {
                return ResourceManager.GetString("FinishPositionEdit", resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap firstMove {
            get {
                object obj = ResourceManager.GetObject("firstMove", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string FloodgateNormalTime {
            get {
                return ResourceManager.GetString("FloodgateNormalTime", resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap forwardMove {
            get {
                object obj = ResourceManager.GetObject("forwardMove", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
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
        
        internal static System.Drawing.Bitmap interruptE {
            get {
                object obj = ResourceManager.GetObject("interruptE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap interruptJ {
            get {
                object obj = ResourceManager.GetObject("interruptJ", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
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
        
        internal static System.Drawing.Bitmap lastMove {
            get {
                object obj = ResourceManager.GetObject("lastMove", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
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
        
        internal static System.Drawing.Bitmap logoutE {
            get {
                object obj = ResourceManager.GetObject("logoutE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap logoutJ {
            get {
                object obj = ResourceManager.GetObject("logoutJ", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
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
        
        internal static System.Drawing.Bitmap moveNowE {
            get {
                object obj = ResourceManager.GetObject("moveNowE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap moveNowJ {
            get {
                object obj = ResourceManager.GetObject("moveNowJ", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string MovePiecesToOpposite {
            get {
                return ResourceManager.GetString("MovePiecesToOpposite", resourceCulture);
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
        
        internal static System.Drawing.Bitmap nextMove {
            get {
                object obj = ResourceManager.GetObject("nextMove", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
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
        
        internal static string NoTargetFile {
            get {
                return ResourceManager.GetString("NoTargetFile", resourceCulture);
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
        
        internal static System.Drawing.Bitmap openFile {
            get {
                object obj = ResourceManager.GetObject("openFile", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string OpenKifuFileFilter {
            get {
                return ResourceManager.GetString("OpenKifuFileFilter", resourceCulture);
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
        
        internal static System.Drawing.Bitmap prevMove {
            get {
                object obj = ResourceManager.GetObject("prevMove", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap problemE {
            get {
                object obj = ResourceManager.GetObject("problemE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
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
        
        internal static System.Drawing.Bitmap problemJ {
            get {
                object obj = ResourceManager.GetObject("problemJ", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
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
        
        internal static System.Drawing.Bitmap resignE {
            get {
                object obj = ResourceManager.GetObject("resignE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap resignJ {
            get {
                object obj = ResourceManager.GetObject("resignJ", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string ResultColumnHeaderDate {
            get {
                return ResourceManager.GetString("ResultColumnHeaderDate", resourceCulture);
            }
        }
        
        internal static string ResultColumnHeaderTesu {
            get {
                return ResourceManager.GetString("ResultColumnHeaderTesu", resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap reverseMove {
            get {
                object obj = ResourceManager.GetObject("reverseMove", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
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
        
        internal static System.Drawing.Bitmap saveFile {
            get {
                object obj = ResourceManager.GetObject("saveFile", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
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
        
        internal static string Shogidokoro {
            get {
                return ResourceManager.GetString("Shogidokoro", resourceCulture);
            }
        }
        
        internal static string SolvingProblem {
            get {
                return ResourceManager.GetString("SolvingProblem", resourceCulture);
            }
        }
        
        internal static string SortMarkAscend {
            get {
                return ResourceManager.GetString("SortMarkAscend", resourceCulture);
            }
        }
        
        internal static string SortMarkDescend {
            get {
                return ResourceManager.GetString("SortMarkDescend", resourceCulture);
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
        
        internal static System.Drawing.Bitmap stopMove {
            get {
                object obj = ResourceManager.GetObject("stopMove", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string ThisSidePlayer {
            get {
                return ResourceManager.GetString("ThisSidePlayer", resourceCulture);
            }
        }
        
        internal static string TimeAndByoyomiZeroNotAllowed {
            get {
                return ResourceManager.GetString("TimeAndByoyomiZeroNotAllowed", resourceCulture);
            }
        }
        
        internal static string TimeAndIncrementZeroNotAllowed {
            get {
                return ResourceManager.GetString("TimeAndIncrementZeroNotAllowed", resourceCulture);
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
        
        internal static string TimeZeroNotAllowedProblem {
            get {
                return ResourceManager.GetString("TimeZeroNotAllowedProblem", resourceCulture);
            }
        }
        
        internal static string TooManyPieces {
            get {
                return ResourceManager.GetString("TooManyPieces", resourceCulture);
            }
        }
        
        internal static string UnableToSolveInTimeLimit {
            get {
                return ResourceManager.GetString("UnableToSolveInTimeLimit", resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap undoE {
            get {
                object obj = ResourceManager.GetObject("undoE", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap undoJ {
            get {
                object obj = ResourceManager.GetObject("undoJ", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string Untitled {
            get {
                return ResourceManager.GetString("Untitled", resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap upArrow {
            get {
                object obj = ResourceManager.GetObject("upArrow", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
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
        
        internal static string Warning {
            get {
                return ResourceManager.GetString("Warning", resourceCulture);
            }
        }
    }
}
