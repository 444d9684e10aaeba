/*
 * Holds data for a series of engine games. TournamentPair is one pairing of two engines at a fixed
 * place in a round, with a mode, running sente-win/draw/gote-win counts and the finished game
 * records. TournamentPref holds the tournament settings: round robin or gauntlet, the gauntlet
 * engine, participant paths and games per series.
 */
using System;
using System.Collections.Generic;

namespace Shogidokoro
{
    // TournamentPair

    public class TournamentPair
    {
        // Properties

        public Engine Engine1 { get; set; }
        public Engine Engine2 { get; set; }
        public int Round { get; set; }
        /// <summary>
        /// Round and Index locate the pair in the round list and within its round; the results form
        /// uses them to select rows.
        /// </summary>
        public int Index { get; set; }
        public TournamentPairMode Mode { get; set; }

        public SeriesInfo SeriesInfo { get; set; }
        public List<GameResult> GameResultList { get; set; }

        // Constructor

        public TournamentPair(Engine eng1, Engine eng2, int r, int i)
        {
            Engine1 = eng1;
            Engine2 = eng2;
            Round = r;
            Index = i;
            // Every new pair starts as Ready; the results form finds the current pair by searching
            // for the Playing mode.
            Mode = TournamentPairMode.Ready;

            SeriesInfo = new SeriesInfo();
            GameResultList = new List<GameResult>();
        }

        // Public Methods

        public void SetSeriesInfo(SeriesInfo info)
        {
            // The counts are copied field by field into the pair's own SeriesInfo rather than
            // storing the argument's reference.
            SeriesInfo.SenteWinCount = info.SenteWinCount;
            SeriesInfo.GoteWinCount = info.GoteWinCount;
            SeriesInfo.DrawCount = info.DrawCount;
        }

        public void AddGameResult(GameResult gameResult)
        {
            GameResultList.Add(gameResult);
        }
    }

    // TournamentPref

    public class TournamentPref
    {
        // Properties

        public bool IsRoundRobin { get; set; }
        public Engine GauntletEngine { get; set; }
        public List<string> ParticipantPathList { get; set; }

        public int SeriesGames { get; set; }

        // Constructor

        public TournamentPref()
        {
            IsRoundRobin = true;
            GauntletEngine = new Engine();
            ParticipantPathList = new List<string>();

            // The defaults are round robin with two games per series.
            SeriesGames = 2;
        }

        // Public Methods

        public void SetToMatchInfo(MatchInfo matchInfo)
        {
            // Only the games-per-series count is written into the match settings.
            matchInfo.SeriesGames = SeriesGames;
        }
    }
}
