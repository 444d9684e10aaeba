/*
 * Declares two delegate signatures and an engine status enum that counts up from BeforeLaunch at
 * 0, so default(EngineStatus) is BeforeLaunch and SendQuit is 5.
 */
using System.Linq;
using System.Net.Sockets;
using AppKit;
using ObjCRuntime;
using CoreGraphics;
using Foundation;

namespace ShogidokoroApple
{
    public delegate void EngineDeletedDelegate(HumanEngineViewController from, int index);
    public delegate void EngineDeletedDelegate2(bool dimOKButton);

    public enum EngineStatus
    {
        BeforeLaunch = 0,
        LaunchSuccess,
        USIOK,
        ReadyOK,
        Playing,
        SendQuit
    }
}
