using System;

namespace Shogidokoro
{
    public class TimeInfo
    {
    }
}
