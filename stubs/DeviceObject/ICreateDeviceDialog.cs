// Part of the stand-in for the platform: the create-device dialog of the device catalogue (a Form), which
// tells when it has added a device.
using System;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.DeviceObject
{
    public interface ICreateDeviceDialog
    {
        /// <summary>After the dialog added a device (CreatedDevice).</summary>
        event EventHandler DeviceCreated;

        /// <summary>The object guid of the device the dialog added last.</summary>
        Guid CreatedDevice { get; }

        /// <summary>The object below which the dialog adds devices from now on.</summary>
        void ChangeTarget(IMetaObject target);
    }
}
