// Part of the stand-in for the platform: the flags of a data area that an application's memory settings create.
using System;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    [Flags]
    public enum DataSegmentFlags
    {
        None = 0,
        /// <summary>The area is not initialized at a download.</summary>
        NoInit = 0x01,
        /// <summary>The area is not freed at a reset.</summary>
        NoDelete = 0x02,
        /// <summary>The area holds inputs, outputs and retain data.</summary>
        IN_OUT_RETAIN = 0x04
    }
}
