/*
 * Lists analysis engine states: before launch, thinking, waiting for bestmove after stop, and
 * idling.
 */
namespace ShogidokoroMac
{
	public enum AnalyzeEngineStatus
	{
		BeforeLaunch,
		Thinking,
		SentStopAndWaitingBestmove,
		Idling
	}
}
