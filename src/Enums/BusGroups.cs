/*
 * Bus group codes, each with one text label; after 0x8 the codes step by 0xA.
 */
using CZcomp;

namespace Log_DataNet2.Enums
{
    enum BusGroups
    {
        [StringValue("Op knop geduwd")]
        ButtonPress = 0x0,
        [StringValue("Met afstandsbediening")]
        RemoteControl = 0x8,
        [StringValue("Remote control master")]
        RemoteControlMaster = 0x12,
        [StringValue("Audio")]
        Audio = 0x1C,
        [StringValue("RGB")]
        RGB = 0x26
    }
}
