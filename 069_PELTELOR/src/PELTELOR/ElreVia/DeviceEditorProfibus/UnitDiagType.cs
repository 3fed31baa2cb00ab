/*
 * Groups a type byte with its diagnosis areas and its diagnosis bits, which are keyed by a 16-bit
 * value.
 */
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
    public class UnitDiagType
    {
        internal byte type;
        internal List<DiagArea> diagAreas = new List<DiagArea>();
        internal Dictionary<UInt16, DiagBit> diagBits = new Dictionary<ushort, DiagBit>();
    }
}
