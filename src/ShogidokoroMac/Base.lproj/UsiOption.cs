/*
 * Lists USI option value kinds and declares a parameterless notification delegate.
 */
namespace ShogidokoroMac.Base.lproj {
	public enum USIOptionType
	{
		None,
		Button,
		Check,
		Combo,
		Spin,
		String,
		Filename
	}

	public delegate void HumanEngineChangedDelegate();
}
