// Part of the stand-in for the platform: the communication settings of a device (the gateway that
// reaches it and its address behind that gateway).
using System;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.DeviceObject
{
    public interface ICommunicationSettings
    {
        /// <summary>The gateway's guid, Guid.Empty for none.</summary>
        Guid Gateway { get; set; }

        /// <summary>The device's address, null for none.</summary>
        IDeviceAddress Address { get; set; }
    }
}
