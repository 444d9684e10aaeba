using System;
using CoreGraphics;
using AppKit;

namespace ShogidokoroMac
{
    public class ViewPref
    {
        #region 構築・破棄

        public ViewPref()
        {
            var screenHeight = (int)NSScreen.MainScreen.Frame.Height;
            var topMargin = (int)NSApplication.SharedApplication.MainMenu.MenuBarHeight;
            var appHeight = screenHeight - topMargin;

            MainWindowFrame = new CGRect(20, appHeight - 720, 1024, 700);
            NameTimePanelWidth = 436;
            GraphSplitDistance = 271;
            DebugWindowFrame = new CGRect(20, 100, 600, 200);
            TournamentWindowFrame = new CGRect(500, 100, 480, 400);
            AnalyzeGameWindowFrame = new CGRect(400, 100, 500, 400);
            AnalyzeGraphSplitDistance = 121;
            GameResultWindowFrame = new CGRect(100, appHeight - 350, 920, 300);
            IsGameResultAscend = false;
            SortColumn = 0;

            KifuType = Properties.Resources.Language.Equals("Japanese") ? KifuType.KIF3 : KifuType.UTF8Bom;
            GameResultLimitCount = 1000;
            HighlightLastMove = true;
            AnimateMove = true;
            HideEngineInfo = false;
            SaveScoreAndPvAsComment = true;
            ReverseGoteScore = false;
            ScoreRange = 3000;
            InfoViewLocation = InfoViewLocation.Engine1Above;
            DigitGroup = 0;
            MakeGraphFromComment = true;
            ConvertPvFormatInComment = true;
            FloodgateNormalTime = 5;
            FloodgateNormalIncrement = 10;
            PlayKomaoto = true;
            PlayByoyomiVoice = true;
            KomaotoNum = 0;
            KomaType = KomaType.Kinki;
            BoardNum = 0;
            ReplaySpeed = 2;
            SavedFileEncoding = Portable.Text.Encoding.UTF8;
        }

        #endregion

        #region プロパティ

        public CGRect MainWindowFrame { get; set; }

        public WindowStatus MainWindowStatus { get; set; }

        public int NameTimePanelWidth { get; set; }

        public int GraphSplitDistance { get; set; }

        public int WindowMaximizedGraphSplitDistance { get; set; }

        public CGRect DebugWindowFrame { get; set; }

        public CGRect TournamentWindowFrame { get; set; }

        public CGRect AnalyzeGameWindowFrame { get; set; }

        public int AnalyzeGraphSplitDistance { get; set; }

        public CGRect GameResultWindowFrame { get; set; }

        public bool IsGameResultAscend { get; set; }

        public int SortColumn { get; set; }

        public KifuType KifuType { get; set; }

        public int GameResultLimitCount { get; set; }

        public bool HighlightLastMove { get; set; }

        public bool AnimateMove { get; set; }

        public bool HideEngineInfo { get; set; }

        public bool SaveScoreAndPvAsComment { get; set; }

        public bool ReverseGoteScore { get; set; }

        public int ScoreRange { get; set; }

        public InfoViewLocation InfoViewLocation { get; set; }

        public int DigitGroup { get; set; }

        public bool MakeGraphFromComment { get; set; }

        public bool ConvertPvFormatInComment { get; set; }

        public int FloodgateNormalTime { get; set; }

        public int FloodgateNormalIncrement { get; set; }

        public bool PlayKomaoto { get; set; }

        public bool PlayByoyomiVoice { get; set; }

        public int KomaotoNum { get; set; }

        public KomaType KomaType { get; set; }

        public int BoardNum { get; set; }

        public int ReplaySpeed { get; set; }

        public System.Text.Encoding SavedFileEncoding { get; set; }

        #endregion
    }
}
