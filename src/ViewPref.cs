/*
 * Holds view preferences as plain settable properties: window positions and sizes, splitter
 * distances, and options such as notation type, score range, digit grouping, sounds, piece and
 * board choice, replay speed and save encoding. The constructor supplies every default except
 * WindowMaximizedGraphSplitDistance, which stays 0. No property checks or clamps its value, so
 * whatever a caller assigns is kept as is.
 */
using System;
using System.Drawing;

namespace Shogidokoro
{
    public class ViewPref
    {
        #region 構築・破棄

        public ViewPref()
        {
            NameTimePanelWidth = 436;
            GraphSplitDistance = 271;
            // Point and Size are System.Drawing structs, so each property holds its own copy of
            // the value.
            DebugWindowLocation = new Point(50, 50);
            DebugWindowSize = new Size(600, 200);
            TournamentWindowLocation = new Point(560, 300);
            TournamentWindowSize = new Size(480, 400);
            TournamentWindowRounds = 1;
            AnalyzeGameWindowLocation = new Point(520, 340);
            AnalyzeGameWindowSize = new Size(500, 400);
            AnalyzeGraphSplitDistance = 121;
            GameResultWindowLocation = new Point(100, 100);
            GameResultWindowSize = new Size(920, 300);
            IsGameResultAscend = false;
            SortColumn = 0;

            KifuType = KifuType.KIF;
            // Default limit on kept game results.
            GameResultLimitCount = 1000;
            HighlightLastMove = true;
            AnimateMove = true;
            HideEngineInfo = false;
            SaveScoreAndPvAsComment = true;
            ReverseGoteScore = false;
            // Default score range, one of the values 1000, 2000, 3000, 5000 or 10000 used
            // elsewhere in the program.
            ScoreRange = 3000;
            InfoViewLocation = InfoViewLocation.Engine1Above;
            // 0 means no digit grouping; the other values used in the program are 3 and 4.
            DigitGroup = 0;
            MakeGraphFromComment = true;
            ConvertPvFormatInComment = true;
            FloodgateNormalTime = 5;
            FloodgateNormalIncrement = 10;
            PlayKomaoto = true;
            PlayByoyomiVoice = true;
            // KomaotoNum and BoardNum are zero-based choices, so 0 selects the first sound and the
            // first board.
            KomaotoNum = 0;
            KomaType = KomaType.Kinki;
            BoardNum = 0;
            ReplaySpeed = 2;
            // UTF-8 is the default save encoding.
            SavedFileEncoding = System.Text.Encoding.UTF8;
            // Copied once from the resource setting, so later changes to that setting do not reach
            // an existing instance.
            Language = Properties.Resources.Language;
            ClearLog = false;
        }

        #endregion

        #region プロパティ

        public int NameTimePanelWidth { get; set; }

        public int GraphSplitDistance { get; set; }

        /// <summary>
        /// Not set by the constructor, so it starts at 0.
        /// </summary>
        public int WindowMaximizedGraphSplitDistance { get; set; }

        public Point DebugWindowLocation { get; set; }

        public Size DebugWindowSize { get; set; }

        public Point TournamentWindowLocation { get; set; }

        public Size TournamentWindowSize { get; set; }

        public int TournamentWindowRounds { get; set; }

        public Point AnalyzeGameWindowLocation { get; set; }

        public Size AnalyzeGameWindowSize { get; set; }

        public int AnalyzeGraphSplitDistance { get; set; }

        public Point GameResultWindowLocation { get; set; }

        public Size GameResultWindowSize { get; set; }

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

        public string Language { get; set; }

        public bool ClearLog { get; set; }

        #endregion
    }
}
