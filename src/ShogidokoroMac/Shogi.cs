/*
 * Lists why a game ended and its end status: WinSente, WinGote, Draw or Interrupt.
 */
namespace ShogidokoroMac
{
	public enum EndReason
	{
		Interrupt,
		Mate,
		Resign,
		Sennichite,
		OuteSennichite,
		Timeup,
		IllegalMove,
		Jishogi,
		IllegalAction,
		EnteringKing
	}

	public enum EndStatus
	{
		WinSente,
		WinGote,
		Draw,
		Interrupt
	}
}
