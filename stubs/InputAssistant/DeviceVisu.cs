// Part of the stand-in for the platform: an entry of the input assistant's visualization categories
// (a visualization of the project or a library, or a library's device package of visualizations).
using System;

namespace PELTELOR.ElreVia.InputAssistant
{
    /// <summary>Where the entry is registered: a visualization itself or a device package.</summary>
    public enum IataRegisterInfo
    {
        Visualization,
        DevicePackage
    }

    public abstract class DeviceVisu
    {
        /// <summary>The object (or the category) the entry stands for.</summary>
        public abstract Guid Guid { get; }
        /// <summary>What gives the entry: the library manager's item, or the redirect of the project it is in.</summary>
        public abstract object ObjectProvider { get; }
        public abstract IataRegisterInfo IataRegisterInfo { get; }
    }
}
