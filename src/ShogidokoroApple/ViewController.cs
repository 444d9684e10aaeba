/*
 * Two status enums counted from 0, so BeforeLaunch and Normal are their defaults. Idling is 3 and
 * FullScreen is 2.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using System.Net.Sockets;

namespace ShogidokoroApple
{
    public enum AnalyzeEngineStatus
    {
        BeforeLaunch = 0,
        Thinking,
        SentStopAndWaitingBestmove,
        Idling
    }

    public enum WindowStatus
    {
        Normal = 0,
        Zoom,
        FullScreen,
    }
}
