using System;
using System.Collections.Generic;

namespace Shogidokoro
{
    public class KifuInfo
    {
    }
}
