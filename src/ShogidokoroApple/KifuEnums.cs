/*
 * Two enums counted up from 0, so default(Teaiwari) is Hirate and default(NullMoveType) is
 * NotNullMove. Unknown sits last in Teaiwari at 10.
 */
using System.Net.Sockets;
using AppKit;
using ObjCRuntime;
using CoreGraphics;
using Foundation;

namespace ShogidokoroApple
{
    public enum Teaiwari
    {
        Hirate = 0,
        Kyoochi,
        Kakuochi,
        Hishaochi,
        Hikyoochi,
        Nimaiochi,
        Yonmaiochi,
        Rokumaiochi,
        Hachimaiochi,
        Jumaiochi,
        Unknown,
    }

    public enum NullMoveType
    {
        /// <summary>
        /// Every other member is nonzero, so comparing with 0 tells NotNullMove from the rest.
        /// </summary>
        NotNullMove = 0,
        CHUDAN,
        TSUMI,
        TORYO,
        SENNICHITE,
        TIME_UP,
        ILLEGAL_MOVE,
        JISHOGI,
        ILLEGAL_ACTION,
        KACHI,
    }
}
