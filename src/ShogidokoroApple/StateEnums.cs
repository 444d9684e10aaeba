/*
 * Four enums whose values count up from their first member at 0, which is also each enum's
 * default.
 */
using System.Net.Sockets;
using System.Text.RegularExpressions;
using AppKit;
using ObjCRuntime;
using CoreGraphics;
using Foundation;

namespace ShogidokoroApple
{
    public enum InfoItem
    {
        Time = 0,
        Depth,
        Nodes,
        Score,
        Bound,
        Pv,
        CurrMove,
        Nps,
        /// <summary>
        /// HashFull is 8, the last of the nine items.
        /// </summary>
        HashFull,
    }

    public enum BoardMode
    {
        Normal = 0,
        Edit,
        Match,
        Problem,
        Analyze,
        AnalyzeGame,
        MakeGame,
        Replay,
        /// <summary>
        /// WaitNetwork is 8, the highest BoardMode value.
        /// </summary>
        WaitNetwork
    }

    public enum NetworkStatus
    {
        BeforeConnect = 0,
        ConnectSuccess,
        LoginSuccess,
        GameSummaryReceived,
        Playing,
    }

    public enum AnnotationSymbol
    {
        /// <summary>
        /// Nothing is 0 even without an explicit value, so an unset symbol reads as Nothing.
        /// </summary>
        Nothing,
        Blunder,
        Mistake,
        Good,
        Brilliant,
    }
}
