/*
 * Lists null move kinds; NotNullMove is zero, so a default value means no null move.
 */
namespace ShogidokoroMac
{
	public enum NullMoveType
	{
		NotNullMove = 0,
		CHUDAN,
		TSUMI,
		TORYO,
		SENNICHITE,
		TIME_UP,
		ILLEGAL_MOVE,
		JISHOGI,
		ILLEGAL_ACTION,
		KACHI
	}
}
