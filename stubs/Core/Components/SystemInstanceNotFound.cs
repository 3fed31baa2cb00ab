// Part of the stand-in for the platform: the exception of the component manager when no system instance of an
// interface is loaded (part 122 catches it).
using System;

namespace PELTELOR.ElreVia.Core.Components
{
    public class SystemInstanceNotFound : Exception
    {
        public SystemInstanceNotFound() { }

        public SystemInstanceNotFound(string stInterface) : base("No system instance of " + stInterface + " is loaded.") { }
    }
}
