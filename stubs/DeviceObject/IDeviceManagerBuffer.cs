// Part of the stand-in for the platform: the device manager's view of a project object (whether it is a
// device) and its buffers of the primary project's devices that a predicate picks.
using System;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.DeviceObject
{
    public interface IDeviceManagerInfo
    {
        /// <summary>Whether the object is a device.</summary>
        bool IsDevice { get; }

        /// <summary>The object (read), null where it doesn't exist.</summary>
        IObject Object { get; }

        /// <summary>The device's connectors of the module type and role (none where the object is no device).</summary>
        System.Collections.Generic.IList<IConnector> FindConnectors(int nModuleType, ConnectorRole role);

        /// <summary>The device's connectors of the module type, of any role where role is null.</summary>
        System.Collections.Generic.IList<IConnector> FindConnectors(int nModuleType, ConnectorRole? role);

        int ProjectHandle { get; }

        Guid ObjectGuid { get; }
    }

    public interface IDeviceManagerBuffer
    {
        /// <summary>The devices of the primary project that the buffer's predicate picks.</summary>
        Guid[] DeviceGuids { get; }
    }
}
