// Part of the stand-in for the platform: marks a class of which the component manager creates one
// system instance at start, handed out under the name of the interface it serves.
using System;

namespace PELTELOR.ElreVia.Core.Components
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class SystemInterfaceAttribute : Attribute
    {
        public SystemInterfaceAttribute(string stInterface)
        {
            Interface = stInterface;
        }

        public string Interface { get; private set; }
    }
}
