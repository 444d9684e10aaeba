/*
 * Lists KifuType formats: CSA, KIF, KI2, PSN, PSN2 and SFEN, with Unknown as the default.
 */
namespace ShogidokoroMac
{
	public enum KifuType
	{
		Unknown,
		CSA,
		KIF,
		KI2,
		PSN,
		PSN2,
		SFEN
	}
}
