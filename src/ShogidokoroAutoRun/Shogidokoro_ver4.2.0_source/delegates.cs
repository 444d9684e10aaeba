namespace Shogidokoro
{
	public delegate void HumanEngineChangedDelegate();

	public delegate void EngineDeletedDelegate(HumanEngineControl from, int index);

	public delegate void EngineDeletedDelegate2(bool dimOKButton);
}
