/*
 * Two protocol modes: Server is 0 and the default, and Direct is 1.
 */
using AppKit;
using Foundation;
using ObjCRuntime;
using System.Net.Sockets;

namespace ShogidokoroApple
{
    public enum ProtocolMode
    {
        Server = 0,
        Direct
    }
}
