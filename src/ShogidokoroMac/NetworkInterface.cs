/*
 * Lists network connection stages in their declared order, and the Server and Direct protocol
 * modes.
 */
namespace ShogidokoroMac
{
	public enum NetworkStatus
	{
		BeforeConnect,
		ConnectSuccess,
		LoginSuccess,
		GameSummaryReceived,
		Playing
	}

	public enum ProtocolMode
	{
		Server,
		Direct
	}
}
