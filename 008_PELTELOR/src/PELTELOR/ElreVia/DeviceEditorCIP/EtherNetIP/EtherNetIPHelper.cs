using System;
using PELTELOR.ElreVia.Core.Objects;
using static PELTELOR.ElreVia.Core.SystemInstances;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorCIP.EtherNetIP
{
    /// <summary>
    /// Impemetnation of Helper
    /// </summary>
    public static partial class EtherNetIPHelper
    {
        /// <summary>
        /// Checks if a device object DeviceType is equal the refered DeviceType
        /// </summary>
        /// <param name="mosdevice"></param>
        /// <param name="DeviceType"></param>
        /// <returns></returns>
        public static bool IsDeviceTypeOf(IMetaObjectStub mosdevice, int DeviceType)
        {
            //go through the Properties
            Boolean rc = false;
            // The first property that is either a device property with an identification or an
            // explicit connection property decides the result, and later properties are never
            // checked. With no such property the result is false.
            foreach (object item in mosdevice.Properties)
            {
                // is the property the DeviceProperty?                
                if (item is IDeviceProperty && ((item as IDeviceProperty).DeviceIdentification != null))
                {
                    // check the Device Type
                    rc = (item as IDeviceProperty).DeviceIdentification.Type == DeviceType;
                    break;
                }
                // is the property the ExplicitConnectionProperty?
                if (item is IExplicitConProperty)
                {
                    // check the module type of the explicit connection
                    rc = (item as IExplicitConProperty).ModuleType == DeviceType;
                    break;
                }
            }
            
            return rc;
        }

        /// <summary>
        /// Check whether the Scanner has instance as parameter at the Host connector
        /// </summary>
        /// <param name="scanner">IConnector</param>
        /// <returns>true: needs adapterInstance, false: doesn't need Adapter instance</returns>
        public static bool ScannerNeedsAdapterInstance(IConnector scanner)
        {
            Boolean rc = false;
            // Only the presence of host parameter 2007 counts, not its value. A null scanner
            // yields false.
            if (scanner != null && scanner.HostParameterSet.Contains(2007L))
            {
                rc = true;
            }
            return rc;
        }

        /// <summary>
        /// Fetches the Scanner connector, to which the remote adapter is assigned
        /// </summary>
        /// <param name="remoteAdapter">Remote adapter (Input)</param>
        /// <returns>returns the ParentConnector. If not found, returns null</returns>
        public static IConnector9 GetAssignedScanner(IDeviceObject remoteAdapter)
        {
            IConnector9 connector = null;
            if (remoteAdapter != null)
            {
                // There is no break, so every used connector overwrites the result and the last
                // one wins, even if its parent lookup returns null.
                foreach (IConnector item in remoteAdapter.Connectors)
                {
                    if (CheckChildConnectorUsed(item))
                    {
                        connector = (IConnector9)GetParentConnector(item);
                    }
                }
            }
            return connector;
        }

        /// <summary>
        /// Fetches the adapter connector to the plotted adapter object
        /// </summary>
        /// <param name="remoteAdapter">Remote adapter (Input)</param>
        /// <returns>returns the adapter connector object. If not found, returns null</returns>
        public static IConnector10 GetAdapterConnector(IDeviceObject remoteAdapter)
        {
            IConnector10 connector = null;
            // remoteAdapter must not be null here. The first connector whose module type is
            // RemoteAdapter is returned, and the cast throws if it is not an IConnector10.
            foreach (IConnector item in remoteAdapter.Connectors)
            {
                if (item.ModuleType == (int)EtherNetIPCommon.ModuleTypes.RemoteAdapter)
                {
                    connector = (IConnector10)item;
                    break;
                }
            }
            return connector;
        }

        /// <summary>
        /// Internal supporting method
        /// </summary>
        /// <param name="connector">IConnector (Input)</param>
        /// <returns></returns>
        internal static IConnector GetParentConnector(IConnector connector)
        {
            // The connector must be an IConnector9, otherwise con9 is null and the next line
            // throws. The iterator and the editor helper are both disposed by their using blocks,
            // also on the early return.
            IConnector9 con9 = connector as IConnector9;
            using (IIoModuleIterator iterator = con9.CreateModuleIterator())
            {
                // A parent that is not itself a connector gives null, as does having no parent.
                if (iterator.MoveToParent() && iterator.Current.IsConnector)
                {
                    using (IIoModuleEditorHelper helper = iterator.Current.CreateEditorHelper())
                    {
                        return helper.GetConnector(false);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Get the RPI value of a connection parameter of the adapter
        /// </summary>
        /// <param name="adapter">Connector (Input)</param>
        /// <param name="lConnectionParameterID">Id of the connection parameter</param>
        /// <returns>returns the RPI value from the connecotr</returns>
        public static uint GetRPI(IConnector adapter, long lConnectionParameterID)
        {
            IParameter Parameter = null;
            uint lrpi = 0;
            // Returns 0 when the parameter is missing or has no RPI sub-element. A non-numeric or
            // negative RPI text throws instead of giving 0.
            if (adapter.HostParameterSet.Contains(lConnectionParameterID))
            {
                Parameter = adapter.HostParameterSet.GetParameter(lConnectionParameterID);
                if (Parameter != null && Parameter.HasSubElements && Parameter.SubElements.Contains("RPI"))
                {
                    lrpi = Convert.ToUInt32(Parameter.SubElements["RPI"].Value);
                }
            }
            return lrpi;
        }

        /// <summary>
        /// Get the IP address of the adapter
        /// </summary>
        /// <param name="adapter">IConnector (Input)</param>
        /// <returns>returns the IP address</returns>
        public static string GetIP(IConnector adapter)
        {
            IParameter Parameter = null;
            string sIPAddress = "";
            // Host parameter 256 holds the address text, the same parameter the address panel
            // reads and writes. Returns an empty string when it is absent.
            if (adapter.HostParameterSet.Contains(256L))
            {
                Parameter = adapter.HostParameterSet.GetParameter(256L);
                if (Parameter != null)
                {
                    sIPAddress = Parameter.Value;
                    // remove any white spaces
                    sIPAddress = sIPAddress.Replace(" ","");
                }
            }
            return sIPAddress;
        }


        /// <summary>
        /// Get the PLC device from the project by device or metaobjectstub
        /// </summary>
        /// <param name="guiddevice">The guid of the device</param>
        /// <returns>PLC device</returns>
        public static IDeviceObject GetPLCDevice(Guid guiddevice)
        {
            IDeviceObject PLC = null;
            // get the PLC MOS
            IMetaObjectStub mosPlc = GetPLCMetaObjStub(guiddevice);

            // if there is a PLC, get the IObjectState
            if (mosPlc != null)
            {
                IMetaObject targetIObj = null;
                // Null is returned if the root object cannot be read or is not a device object.
                targetIObj = ObjectMgr.GetObjectToRead(mosPlc.ProjectHandle, mosPlc.ObjectGuid);
                if (targetIObj != null)
                {
                    if (((targetIObj.Object != null)) && (targetIObj.Object is IDeviceObject))
                    {
                        PLC = targetIObj.Object as IDeviceObject;
                    }
                }
            }
            return PLC;
        }

        /// <summary>
        /// Get the PLC device from the project by device or metaobjectstub
        /// </summary>
        /// <param name="devicestub">The mos device stub</param>
        /// <returns>PLC device</returns>
        public static IDeviceObject GetPLCDevice(IMetaObjectStub devicestub)
        {
            IDeviceObject PLC = null;
            // devicestub must not be null. This overload resolves the PLC the same way as the Guid
            // overload.
            IMetaObjectStub mosPlc = GetPLCMetaObjStub(devicestub.ObjectGuid);

            // if there is a PLC, get the IObjectState
            if (mosPlc != null)
            {
                IMetaObject targetIObj = null;
                targetIObj = ObjectMgr.GetObjectToRead(mosPlc.ProjectHandle, mosPlc.ObjectGuid);
                if (targetIObj != null)
                {
                    if (((targetIObj.Object != null)) && (targetIObj.Object is IDeviceObject))
                    {
                        PLC = targetIObj.Object as IDeviceObject;
                    }
                }
            }
            return PLC;
        }

        /// <summary>
        /// Get the PLC device from the project by device or metaobjectstub
        /// </summary>
        /// <param name="device">IDeviceObject</param>
        /// <returns>PLC device</returns>
        public static IDeviceObject GetPLCDevice(IDeviceObject device)
        {
            // Get the IObject State of the PLC
            IDeviceObject PLC = null;
            if (device != null && device.MetaObject != null)
            {
                PLC = EtherNetIPHelper.GetPLCDevice(device.MetaObject as IMetaObjectStub);
            }
            return PLC;
        }


        /// <summary>
        /// Get the PLC meta object stub belonging to the device GUID
        /// </summary>
        /// <param name="guiddevice">Guid of the device</param>
        /// <returns>PLC device</returns>
        public static IMetaObjectStub GetPLCMetaObjStub(Guid guiddevice)
        {
            // get the IMetaObjectStub to the selected device GUID
            // idea of looping: the scanner, remote adapter and or slaves are
            // devices or subdevices to one IEC application, which is the 
            // container of the scanner, or the scanner is located inside
            // the PLC itself (older approach). It is possible to get the
            // PLC MOS by running the ParentObectGuid up to find the
            // Guid.Empty which is the PLC device, eg root device.
            IMetaObjectStub mosPlc = null;
            int nProjectHandle = 0;
            // Guid.Empty marks the root in the parent chain, so it cannot name a device and yields
            // null.
            if (guiddevice == Guid.Empty)
            {
                return null;
            }
            // Without a primary project the handle stays 0. It is used only for the first lookup,
            // and later steps use each stub's own project handle.
            if (Engine.Projects.PrimaryProject != null)
            {
                nProjectHandle = Engine.Projects.PrimaryProject.Handle;
            }
            mosPlc = ObjectMgr.GetMetaObjectStub(nProjectHandle, guiddevice);
            // Stops at the first stub without a parent. If any stub on the way cannot be found,
            // the result is null rather than a partial ancestor.
            while (mosPlc != null && (mosPlc.ParentObjectGuid != Guid.Empty))
            {
                mosPlc = ObjectMgr.GetMetaObjectStub(mosPlc.ProjectHandle, mosPlc.ParentObjectGuid);
            }
            return mosPlc;
        }

        /// <summary>
        /// Get the Guid of the io application of the connector of the device.
        /// This Guid is used for the connection between connector and io application
        /// in the case, that there is an ether net IP
        /// </summary>
        /// <param name="PLC"></param>
        public static Guid GetIoApplicationGuid(IDeviceObject PLC)
        {
            // set the application guid to empt
            Guid guidIOApp = System.Guid.Empty;  
            // Guid.Empty comes back for a null PLC, a PLC that is not IDeviceObject2, missing
            // driver info, or driver info that is not IDriverInfo2.
            IDeviceObject2 PLCDevObj2 = PLC as IDeviceObject2;
            if (PLCDevObj2 != null) {
                if (PLCDevObj2.DriverInfo != null)
                {
                    if (PLCDevObj2.DriverInfo is IDriverInfo2)
                    {
                        guidIOApp = (PLCDevObj2.DriverInfo as IDriverInfo2).IoApplication;
                    }
                }
            }
            return guidIOApp;
        }
    }
}
