/*
 * Adapts a PlugInName to the component manager's IPlugInName, passing Guid, Version and ToString
 * straight through to the wrapped name.
 */
using System;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.PackageManagement
{
    /// <summary>A plug-in name as the component manager's IPlugInName.</summary>
    internal class PlugInNameImpl : IPlugInName
    {
        private readonly PlugInName _name;

        internal PlugInNameImpl(PlugInName name)
        {
            // Rejecting null here lets every member use the wrapped name without its own check.
            if (name == null)
                throw new ArgumentNullException("name");
            _name = name;
        }

        public Guid Guid
        {
            get { return _name.Guid; }
        }

        public Version Version
        {
            get { return _name.Version; }
        }

        public override string ToString()
        {
            return _name.ToString();
        }
    }
}
