/*
 * Delegate signatures for callbacks: engine list changes, engine deletion, text lines received
 * from a process or the network, and closing a wait form.
 */
namespace Shogidokoro
{
	public delegate void HumanEngineChangedDelegate();

	public delegate void EngineDeletedDelegate(HumanEngineControl from, int index);

	public delegate void EngineDeletedDelegate2(bool dimOKButton);

	public delegate void ReceiveFromProcessDelegate(string line, int num);

	public delegate void ReceiveFromNetworkDelegate(string line);

	public delegate void CloseWaitFormDelegate();
}
