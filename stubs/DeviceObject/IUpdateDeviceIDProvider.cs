// Part of the stand-in for the platform: a provider of the identification that a device is updated to
// (e.g. a module's own description id in a newer description), or null to keep the default.
using System;
using PELTELOR.ElreVia.Core.Device;

namespace PELTELOR.ElreVia.DeviceObject
{
    public interface IUpdateDeviceIDProvider
    {
        IDeviceIdentification GetTargetDeviceID(int nProjectHandle, Guid objectGuid, IDeviceIdentification defaultID);
    }
}
