// Part of the stand-in for the platform: a device description converter that takes custom
// parameters (key=value pairs given on the command line of an import).
using System.Collections.Generic;

namespace PELTELOR.ElreVia.DeviceObject.DeviceDescriptionBuilder
{
    public interface ICustomParametersReceiver
    {
        /// <summary>False where the converter doesn't accept the parameters.</summary>
        bool ApplyCustomParameters(Dictionary<string, string> parameters);
    }
}
