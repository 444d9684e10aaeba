/*
 * Declares seven enums used as plain integer codes. Each enum's first member is 0, so a default or
 * zero-filled value falls on that member, and the later members take consecutive values.
 */
using System.IO;
using System.Net.Sockets;
using AppKit;
using ObjCRuntime;
using CoreGraphics;
using Foundation;

namespace ShogidokoroApple
{
    public enum EndReason
    {
        Interrupt = 0,
        Mate,
        Resign,
        Sennichite,
        OuteSennichite,
        Timeup,
        IllegalMove,
        Jishogi,
        IllegalAction,
        /// <summary>
        /// EnteringKing is 9, the highest EndReason value.
        /// </summary>
        EnteringKing
    }

    public enum EndStatus
    {
        WinSente = 0,
        WinGote,
        Draw,
        /// <summary>
        /// Interrupt is 3 here but 0 in EndReason, so converting between the two enums through
        /// their integer values would pair the wrong members.
        /// </summary>
        Interrupt
    }

    public enum SavePanelType
    {
        Game = 0,
        Position,
        Analysis,
        Image
    }

    public enum DialogType
    {
        OpenGame = 0,
        SaveGame,
        OpenGameAnalysis,
        SaveGameAnalysis,
        SaveImage
    }

    public enum KifuType
    {
        Unknown = 0,
        CSA,
        KIF,
        KI2,
        PSN,
        PSN2,
        /// <summary>
        /// SFEN is 6, and Unknown at 0 means a format that was never set reads as Unknown.
        /// </summary>
        SFEN
    }

    public enum KomaType
    {
        Kinki = 0,
        Ryoko,
        Ichimoji,
        International,
        Ichimoji2
    }

    public enum MatchType
    {
        HumanToHuman = 0,
        HumanToEngine,
        EngineToEngine,
        HumanToNetwork,
        EngineToNetwork
    }

    public enum StartingPosition
    {
        Reset = 0,
        Current,
        SelectFromFile
    }
}
