/*
 * Declares a parameterless void delegate and an option type enum that runs from None at 0 to
 * Filename at 6.
 */
using System;
using Foundation;
using AppKit;

namespace ShogidokoroApple
{
    public delegate void HumanEngineChangedDelegate();

    public enum USIOptionType
    {
        None = 0,
        Button,
        Check,
        Combo,
        Spin,
        String,
        Filename
    }
}
