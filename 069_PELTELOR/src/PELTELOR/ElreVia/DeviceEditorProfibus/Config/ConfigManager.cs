using System;
using System.Collections.Generic;

using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorProfibus.Config
{
    /// <summary>
    /// Common methods, that are not in the DeviceEditor core
    /// </summary>
    partial class ConfigManager
    {
        private PELTELOR.ElreVia.DeviceObject.IDeviceManager _deviceManager;

        internal ConfigManager( PELTELOR.ElreVia.DeviceObject.IDeviceManager deviceManager )
        {
            _deviceManager = deviceManager;
        }

        /// <summary>
        /// Returns the GUID of a the plcprog/applicatio of the device configuration
        /// </summary>
        /// <param name="masterInfo"></param>
        /// <returns></returns>
        internal static Guid GetPLCGuid( IDeviceManagerInfo masterInfo )
        {
            return GetPLCGuid( masterInfo.ProjectHandle, masterInfo.ObjectGuid );
        }


        /// <summary>
        /// Returns the GUID of a the plcprog/applicatio of the device configuration
        /// </summary>
        /// <param name="projectHandle"></param>
        /// <param name="objectGuid"></param>
        /// <returns></returns>
        internal static Guid GetPLCGuid( Int32 projectHandle, Guid objectGuid )
        {
            // Resolves to the top-level object above the given one. Guid.Empty means the GUID was
            // empty or the object is not in the project.
            Core.Objects.IMetaObjectStub host = ConfigManager.GetHostStub( projectHandle, objectGuid );
            if ( host != null )
                return host.ObjectGuid;

            return Guid.Empty;
        }


        /// <summary>
        /// Returns the host stub object
        /// </summary>
        /// <param name="nProjectHandle"></param>
        /// <param name="ObjectGuid"></param>
        /// <returns></returns>
        internal static Core.Objects.IMetaObjectStub GetHostStub( Int32 nProjectHandle, Guid ObjectGuid )
        {
            // An empty GUID or an object missing from the project returns null without any further
            // lookup.
            if ( ObjectGuid != Guid.Empty && Core.SystemInstances.ObjectMgr.ExistsObject( nProjectHandle, ObjectGuid ) )
            {
                Core.Objects.IMetaObjectStub tMOSub = Core.SystemInstances.ObjectMgr.GetMetaObjectStub( nProjectHandle, ObjectGuid );

                // Walks up the parents until one has no parent, so the result is the root of the
                // object's tree. An object without a parent is returned as it is.
                while ( tMOSub.ParentObjectGuid != Guid.Empty )
                    tMOSub = Core.SystemInstances.ObjectMgr.GetMetaObjectStub( nProjectHandle, tMOSub.ParentObjectGuid );

                return tMOSub;
            }

            return null;
        }


        /// <summary>
        /// Find the child connector of a module
        /// </summary>
        /// <param name="moduleInfo"></param>
        /// <returns></returns>
        internal IConnector GetModuleChildConnector( IDeviceManagerInfo moduleInfo )
        {
            // Only child connectors of the DP module slave type are considered. The first one for
            // which CheckChildConnectorUsed holds is returned, and null is returned when none
            // qualifies or the list is empty.
            IList<IConnector> connectors = moduleInfo.FindConnectors( ModuleTypeIds.DpModuleSlave, ConnectorRole.Child );
            foreach (IConnector con in connectors)
            {
                if (CheckChildConnectorUsed(con))
                {
                    return (con as IConnector);
                }
            }
            return null;
        }
    }
}
