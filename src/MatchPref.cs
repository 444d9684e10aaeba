/*
 * Holds the match settings the user picked and copies them into a MatchInfo. The match type comes
 * from the two players' kinds. The handicap is replaced by Unknown when the start position is not
 * reset. The series fields are used only when a series is on.
 */
namespace Shogidokoro{
	public class MatchPref{
		public HumanEngine SenteHumanEngine{get; set;}
		public HumanEngine GoteHumanEngine{get; set;}

		public bool ResetPosition{get; set;}
		public Teaiwari Teaiwari{get; set;}

		public bool IsSeries{get; set;}
		public int SeriesGames{get; set;}
		public bool AlternateTurn{get; set;}

		/// <summary>
		/// Defaults are a reset position with the Teaiwari.Hirate handicap, a single game, and a
		/// two-game series with alternating turns ready if a series is switched on.
		/// </summary>
		public MatchPref(){
			SenteHumanEngine = new HumanEngine();
			GoteHumanEngine = new HumanEngine();

			ResetPosition = true;
			Teaiwari = Teaiwari.Hirate;

			IsSeries = false;
			SeriesGames = 2;
			AlternateTurn = true;
		}

		/// <summary>
		/// matchInfo.HumanEngines must already have at least two slots: index 0 is sente and index
		/// 1 is gote.
		/// </summary>
		public void SetToMatchInfo(MatchInfo matchInfo){
			matchInfo.SentePlayerType = SenteHumanEngine.PlayerType;
			matchInfo.GotePlayerType = GoteHumanEngine.PlayerType;
			if(matchInfo.SentePlayerType == PlayerType.Human &&
			   matchInfo.GotePlayerType == PlayerType.Human){
				matchInfo.MatchType = MatchType.HumanToHuman;
			}
			else if(matchInfo.SentePlayerType == PlayerType.Engine &&
			        matchInfo.GotePlayerType == PlayerType.Engine){
				matchInfo.MatchType = MatchType.EngineToEngine;
			}
			else{
				matchInfo.MatchType = MatchType.HumanToEngine;
			}

			matchInfo.HumanEngines[0] = SenteHumanEngine;
			matchInfo.HumanEngines[1] = GoteHumanEngine;

			matchInfo.ResetPosition = ResetPosition;
			if(ResetPosition){
				matchInfo.Teaiwari = Teaiwari;
			}
			else{
				matchInfo.Teaiwari = Teaiwari.Unknown;
			}

			if(IsSeries){
				matchInfo.SeriesGames = SeriesGames;
				matchInfo.AlternateTurn = AlternateTurn;
			}
			else{
				// When no series is chosen, only the game count is forced to 1 and
				// matchInfo.AlternateTurn is left as it was.
				matchInfo.SeriesGames = 1;
			}
		}
	}
}
