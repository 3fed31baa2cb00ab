using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
    /// <summary>
    /// List of Command groups used to address the command handlers
    /// </summary>
    internal abstract class CommandGroup
    {
        /// <summary>
        /// Settings
        /// </summary>
        public const UInt16 SETTINGS = 6;
        /// <summary>
        /// Each reply group is its request group plus 128: 6 + 128 = 134 and 29 + 128 = 157.
        /// </summary>
        public const UInt16 SETTINGSREPLAY = 134;
        public const UInt16 CMPCODEMETER = 29;
        public const UInt16 CMPCODEMETERREPLAY = 157;
    }
}
