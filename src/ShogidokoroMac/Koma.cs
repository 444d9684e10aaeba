/*
 * Lists the five KomaType values: Kinki, Ryoko, Ichimoji, International and Ichimoji2.
 */
namespace ShogidokoroMac
{

	public enum KomaType
	{
		Kinki,
		Ryoko,
		Ichimoji,
		International,
		Ichimoji2
	}
}
