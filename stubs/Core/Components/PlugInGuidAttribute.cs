// Part of the stand-in for the platform: the assembly attribute that names the GUID of a plug-in.
using System;

namespace PELTELOR.ElreVia.Core.Components
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false)]
    public class PlugInGuidAttribute : Attribute
    {
        public PlugInGuidAttribute(string stGuid)
        {
            Guid = new Guid(stGuid);
        }

        public Guid Guid { get; private set; }
    }
}
