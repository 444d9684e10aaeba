/*
 * Three pair states with no explicit values, so Ready is 0 and the default.
 */
using Foundation;
using AppKit;
using ObjCRuntime;

namespace ShogidokoroApple
{
    public enum TournamentPairMode
    {
        Ready,
        Playing,
        Done
    }
}
