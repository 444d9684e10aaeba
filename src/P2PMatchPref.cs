/*
 * Holds the settings for a peer-to-peer network match and copies them onto a MatchInfo through
 * SetToMatchInfo. The player type of HumanEngine decides between a human-versus-network and an
 * engine-versus-network match. Only the server side writes turn order, turn alternation, least
 * time per move and the game index. The series length is copied only when IsSeries is set;
 * otherwise the match is one game.
 */
namespace Shogidokoro
{
    public class P2PMatchPref
    {
        public HumanEngine HumanEngine { get; set; }
        public bool IsServer { get; set; }
        public bool IsFirstSente { get; set; }
        public string HostName { get; set; }
        public string LoginName { get; set; }
        public string Password { get; set; }
        public bool UseEngineNameAsLoginName { get; set; }
        public bool IsSeries { get; set; }
        public int SeriesGames { get; set; }
        public bool AlternateTurn { get; set; }

        public P2PMatchPref()
        {
            HumanEngine = new HumanEngine();
            IsServer = false;
            IsFirstSente = false;
            HostName = "";
            LoginName = "";
            UseEngineNameAsLoginName = false;
            IsSeries = false;
            // This default takes effect only when IsSeries is true; SetToMatchInfo writes 1 in
            // every other case.
            SeriesGames = 2;
            AlternateTurn = true;
        }
        public void SetToMatchInfo(MatchInfo matchInfo)
        {
            if (HumanEngine.PlayerType == PlayerType.Human)
            {
                matchInfo.MatchType = MatchType.HumanToNetwork;
            }
            else
            {
                matchInfo.MatchType = MatchType.EngineToNetwork;
                // Only the engine case fills slot 0; a human player leaves HumanEngines untouched.
                matchInfo.HumanEngines[0] = HumanEngine;
            }
            matchInfo.IsP2P = true;
            matchInfo.IsP2PServer = IsServer;
            // A client leaves the turn and timing fields of matchInfo as they were.
            if (IsServer)
            {
                matchInfo.IsP2PFirstSente = IsFirstSente;
                matchInfo.AlternateTurn = AlternateTurn;
                matchInfo.LeastTimePerMove = 1;
                matchInfo.CurrGameIndex = 0;
            }
            if (IsSeries)
            {
                matchInfo.SeriesGames = SeriesGames;
            }
            else
            {
                // A non-series match is forced to exactly one game, whatever SeriesGames holds.
                matchInfo.SeriesGames = 1;
            }
        }
    }
}
