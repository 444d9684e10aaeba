/*
 * Two enums whose None member is 0, so an unset or default value of either type is None.
 */
using AppKit;
using Foundation;

namespace ShogidokoroApple
{
    public enum DialogResult
    {
        None = 0,
        OK,
        Cancel,
        Other
    }

    public enum AddTimeType
    {
        None = 0,
        Byoyomi,
        Increment
    }
}
