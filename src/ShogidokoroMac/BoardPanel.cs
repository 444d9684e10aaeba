/*
 * Lists the Teaiwari starting layouts, with Unknown last, and the board's operating modes.
 */
namespace ShogidokoroMac
{
	public enum Teaiwari
	{
		Hirate,
		Kyoochi,
		Kakuochi,
		Hishaochi,
		Hikyoochi,
		Nimaiochi,
		Yonmaiochi,
		Rokumaiochi,
		Hachimaiochi,
		Jumaiochi,
		Unknown
	}

	public enum BoardMode
	{
		Normal,
		Edit,
		Match,
		Problem,
		Analyze,
		AnalyzeGame,
		MakeGame,
		Replay,
		WaitNetwork
	}
}
