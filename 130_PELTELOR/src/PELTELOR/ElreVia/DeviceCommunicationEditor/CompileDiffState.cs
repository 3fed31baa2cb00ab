/*
 * Bit flags for how a compiled item differs; AnythingDifferent is 0x04|0x08|0x10|0x20, leaving out
 * Added and Deleted.
 */
using System;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
    [Flags]
    public enum CompileDiffState : byte
    {
        Equal = 0x00,
        Added = 0x01,
        Deleted = 0x02,
        CodeDifferent = 0x04,
        InterfaceDifferent = 0x08,
        LocationDifferent = 0x010,
        VFTableDifferent = 0x20,
        AnythingDifferent = 0x3C
    }
}
