// Part of the stand-in for the platform: the device controller (a system instance where a part gives
// one): the runtime status of the modules of the devices.
using System;

namespace PELTELOR.ElreVia.DeviceObject
{
    [Flags]
    public enum ModuleStatus
    {
        OK = 0x1,
        Warning = 0x2,
        Unknown = 0x4,
        Unused = 0x8,
        ByOtherConfiguration = 0x10,
        Diagnosis = 0x20,
        NoLicense = 0x40,
        ByRedundancyPassive = 0x80
    }

    public interface IModuleRuntimeInfo
    {
        bool StatusAvailable { get; }

        ModuleStatus Status { get; }
    }

    public interface IModuleStatusEventArgs
    {
        int ProjectHandle { get; }

        Guid ObjectGuid { get; }
    }

    public delegate void ModuleStatusChangedEventHandler(object sender, IModuleStatusEventArgs e);

    public interface IDeviceController
    {
        /// <summary>The runtime info of the modules of a device or connector.</summary>
        IModuleRuntimeInfo[] GetDeviceInfo(int nProjectHandle, Guid objectGuid);

        /// <summary>The status of the module of the connector; false where the controller doesn't know it.</summary>
        bool GetModuleStatus(int nProjectHandle, Guid objectGuid, int nConnectorId, ref ModuleStatus status);

        event ModuleStatusChangedEventHandler ModuleStatusChanged;
    }
}
