/*
 * Finds the top-level object, returned as the PLC, that holds a given object by following parent
 * guids up through the object manager, and finds the in-use Device child connector of a device.
 * These lookups are static and need no instance. An instance only keeps the device manager passed
 * to it.
 */
using PELTELOR.ElreVia.DeviceObject;

using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.DeviceEditorProfibusSlave
{
    /// <summary>
    /// Access class for device system
    /// </summary>
    internal partial class ConfigManager
    {
        private IDeviceManager _deviceManager;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="deviceManager">device manager</param>
        internal ConfigManager(IDeviceManager deviceManager)  
        {
            _deviceManager = deviceManager;
        }

        /// <summary>
        /// Get the plc whos contains device
        /// </summary>
        /// <param name="masterInfo">device info</param>
        /// <returns>plc guid</returns>
        internal static Guid GetPLCGuid(IDeviceManagerInfo masterInfo)
        {
            return GetPLCGuid(masterInfo.ProjectHandle, masterInfo.ObjectGuid);
        }

        internal static Guid GetPLCGuid(int projectHandle, Guid objectGuid)
        {
            // Returns Guid.Empty when no host is found, so two unresolved objects compare as
            // having the same PLC.
            IMetaObjectStub host = GetHostStub(projectHandle, objectGuid);
            if (host != null)
                return host.ObjectGuid;

            return Guid.Empty;
        }

        /// <summary>
        /// Get the plc whos contains device
        /// </summary>
        /// <param name="nProjectHandle">project handle</param>
        /// <param name="ObjectGuid">device guid</param>
        /// <returns>plc stub</returns>
        internal static IMetaObjectStub GetHostStub(int nProjectHandle, Guid ObjectGuid)
        {
            // An empty guid or an object unknown to the project yields null instead of a stub.
            if (ObjectGuid != Guid.Empty && SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, ObjectGuid))
            {
                IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, ObjectGuid);
                // Follows ParentObjectGuid until a stub with an empty parent is reached, and that
                // root is the result. Example: device D under bus B under PLC P resolves to P. A
                // stub with no parent returns itself.
                while (stub.ParentObjectGuid != Guid.Empty)
                    stub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, stub.ParentObjectGuid);
                return stub;
            }
            return null;
        }

        internal static IConnector FindPBDeviceChildConnector(IDeviceManagerInfo deviceInfo) 
        {
            // Returns the first connector of the Device type with the Child role that
            // CheckChildConnectorUsed accepts. Returns null when none qualifies, including when
            // FindConnectors gives an empty list.
            IList<IConnector> cons = deviceInfo.FindConnectors(ModuleTypeID.Device, ConnectorRole.Child);
            foreach (IConnector con in cons) 
            {
                if (CheckChildConnectorUsed(con)) 
                {
                    return con;
                }
            }
            return null;
        }
    }
}
