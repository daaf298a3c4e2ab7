/*
 * Combinable network kinds; All sets all four bits, equal to Wifi | Cellular | Ethernet | Tethered
 * (1|2|4|8 = 15).
 */
using System;

namespace Lantedor.Mobile.Core.Network
{
    [Flags]
    public enum NetworkTypes
    {
        None    = 0b0000,
        Wifi    = 0b0001,
        Cellular= 0b0010,   // 2G/3G/4G/LTE
        Ethernet= 0b0100,
        Tethered= 0b1000,   // i.e. MiFi
        All     = 0b1111
    }
}
