// Part of the stand-in for the platform: the driver settings of a device (IDeviceObject2.DriverInfo),
// the family of their versions as far as the parts use them.
using System;

namespace PELTELOR.ElreVia.DeviceObject
{
    public interface IDriverInfo
    {
    }

    public interface IDriverInfo2 : IDriverInfo
    {
    }

    public interface IDriverInfo3 : IDriverInfo2
    {
    }

    public interface IDriverInfo4 : IDriverInfo3
    {
        /// <summary>The application whose task updates the I/Os of the device.</summary>
        Guid IoApplication { get; }

        bool UpdateIOsInStop { get; }
    }
}
