/*
 * Bus command codes, each tagged with long and short text labels through CZcomp attributes.
 */
using CZcomp;

namespace Log_DataNet2.Enums
{
    enum BusCommands
    {
        [StringValue("Button short press"), ShortStringValue("S")]
        ButtonShort = 0x1,
        [StringValue("Button long press started"), ShortStringValue("LS")]
        ButtonLongStart = 0x2,
        [StringValue("Button long press released"), ShortStringValue("LR")]
        ButtonLongRelease = 0x3,
        /// <summary>
        /// Codes 0x4 to 0x8 are unassigned here.
        /// </summary>
        [StringValue("Very long pressed"), ShortStringValue("VL")]
        ButtonVeryLong = 0x9
    }
}
