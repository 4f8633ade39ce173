/*
 * Bit flags naming ad providers, combined with bitwise OR to select several.
 */
using System;

namespace AdManagement
{
    [Flags()]
	public enum AdService : Int64
    {
        None = 0,
        AdMob = 1,
        Applifier = 1 << 1,
        All = 0xffff
    }
}
