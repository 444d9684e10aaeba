/*
 * One enum of player kinds: Human is 0, Engine 1 and Network 2.
 */
using AppKit;
using Foundation;
using ObjCRuntime;

namespace ShogidokoroApple
{
    public enum PlayerType {
		Human = 0,
		Engine,
		Network
	}
}
