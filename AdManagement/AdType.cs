/*
 * Bit flags for ad formats; All also covers Banner and Interstitial.
 */
using System;

namespace AdManagement
{
    [Flags()]
    public enum AdType : short
    {
        None = 0,
        Banner = 1,
        Interstitial = 1 << 1,
        All = 0xff
    }
}
