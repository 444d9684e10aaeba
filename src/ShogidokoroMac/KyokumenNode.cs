/*
 * Lists annotation symbols, from Nothing through Blunder and Mistake up to Good and Brilliant.
 */
namespace ShogidokoroMac
{
	public enum AnnotationSymbol
	{
		Nothing,
		Blunder,
		Mistake,
		Good,
		Brilliant
	}
}
