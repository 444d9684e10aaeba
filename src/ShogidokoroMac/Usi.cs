/*
 * Lists engine lifecycle stages, from BeforeLaunch through Playing to SendQuit.
 */
namespace ShogidokoroMac
{
	public enum EngineStatus
	{
		BeforeLaunch,
		LaunchSuccess,
		USIOK,
		ReadyOK,
		Playing,
		SendQuit
	}
}
