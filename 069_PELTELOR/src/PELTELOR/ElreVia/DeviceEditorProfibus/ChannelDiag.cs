/*
 * Holds two tables keyed by a 32-bit value, one of display texts and one of help strings, both
 * empty at start and reachable within this assembly.
 */
using System;
using System.Collections.Generic;


namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
    public class ChannelDiag
    {
        internal Dictionary<UInt32, string> _htValueText = new Dictionary<uint, string>();
        internal Dictionary<UInt32, string> _htValueHelp = new Dictionary<uint, string>();
    }
}
