/*
 * Lists match pairings, player kinds, and where a match's starting position comes from.
 */
namespace ShogidokoroMac
{

	public enum MatchType
	{
		HumanToHuman,
		HumanToEngine,
		EngineToEngine,
		HumanToNetwork,
		EngineToNetwork
	}

	public enum PlayerType
	{
		Human,
		Engine,
		Network
	}

	public enum StartingPosition
	{
		Reset,
		Current,
		SelectFromFile
	}
}
