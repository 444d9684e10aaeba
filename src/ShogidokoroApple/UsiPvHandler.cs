/*
 * Holds one shared static NSWindow field, which stays null until some code assigns it.
 */
using AppKit;
using CoreGraphics;

namespace ShogidokoroApple
{
	internal static class WindowUtil{
		public static NSWindow MainWindow;
	}
}
