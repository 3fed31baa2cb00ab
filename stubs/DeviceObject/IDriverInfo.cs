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
        /// <summary>The application whose task updates the I/Os of the device.</summary>
        Guid IoApplication { get; set; }

        /// <summary>The description lets the user choose that application.</summary>
        bool CanSetIoApplication { get; }
    }

    public interface IDriverInfo3 : IDriverInfo2
    {
        /// <summary>The description allows scanning the bus below the device (Scan for Devices).</summary>
        bool DeviceScanSupported { get; }

        /// <summary>A scanned device can be made to identify itself (blink).</summary>
        bool DeviceIdentifySupported { get; }

        /// <summary>A scanned device can be given its address (nominate).</summary>
        bool DeviceNominateSupported { get; }

        /// <summary>A scanned device's description can be uploaded from it.</summary>
        bool DeviceUploadDescriptionSupported { get; }
    }

    public interface IDriverInfo4 : IDriverInfo3
    {
        /// <summary>The application whose task updates the I/Os of the device.</summary>
        Guid IoApplication { get; }

        bool UpdateIOsInStop { get; }
    }
}
