/*
 * One enum with three placements: Engine1Above is 0 and the default, SenteAbove is 1 and GoteAbove
 * is 2.
 */
using System.Net.Sockets;
using AppKit;
using ObjCRuntime;
using CoreGraphics;
using Foundation;

namespace ShogidokoroApple
{
    public enum InfoViewLocation
    {
        Engine1Above = 0,
        SenteAbove,
        GoteAbove,
    }
}
