using System.Collections.Generic;
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.DeviceEditorCANbus
{
    /// <summary>
    /// Reads and writes CANopen parameters on a device's connectors: managers use the CAN manager
    /// connector, slaves the remote device connector. Every method except ReadNodeID and GetNodeID
    /// turns any exception into a false result instead of throwing.
    /// </summary>
    [TypeGuid("{BB721E61-A03E-47e4-9205-FD7F299972ED}")]
    public class CANConfigurationManager : ICANConfigurationManager
    {
        /// <summary>
        /// Sets the CANopen parameter nodeID for the specified  device in the project
        /// </summary>
        /// <param name="deviceguid">Device GUID</param>
        /// <param name="uiNodeID">NODE ID to be assigned</param>
        /// <returns>True if the import is successful, otherwise False</returns>
        public bool SetNodeID(System.Guid deviceguid, uint uiNodeID)
        {
            int handle = 0;
            IMetaObject metaObject = null;
            // A node ID must be in 1..MAX_NODE_ID, and the GUID must not be empty. Both are
            // checked before the project is touched.
            if(deviceguid == Guid.Empty || uiNodeID == 0 || uiNodeID > CANConstants.MAX_NODE_ID)
            {
                return false;
            }

            // With no primary project the handle stays 0 and is passed on as is.
            if (SystemInstances.Engine.Projects.PrimaryProject != null)
            {
                handle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
            }

            bool bSetError = false;
            try
            {
                metaObject = SystemInstances.ObjectMgr.GetObjectToModify(handle, deviceguid);
                IDeviceObject deviceToModify = metaObject.Object as IDeviceObject;
                // The overload below does the writing. A false result and an exception are treated
                // the same way.
                bSetError = !SetNodeID(deviceToModify, uiNodeID);
            }
            catch
            {
                bSetError = true;
            }
            finally
            {
                // Hands the object back only if it was actually opened for modification. The
                // second argument is true only when the node ID was set without error.
                if (null != metaObject && metaObject.IsToModify)
                {
                    SystemInstances.ObjectMgr.SetObject(metaObject, !bSetError, null);
                }
            }

            if(bSetError)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gets the NodeID for CanOpenDevice
        /// </summary>
        /// <param name="device">CanOpenDeviece</param>
        /// <returns>Node ID</returns>
        public static uint GetNodeID(IDeviceObject device)
        {
            // Creates an instance only to reach ReadNodeID. Each call builds a new manager with
            // its own converters.
            CANConfigurationManager cfgMgr = new CANConfigurationManager();
            return cfgMgr.ReadNodeID(device);
        }

        /// <summary>
        /// Obtain the current NodeID of the CANopen device
        /// </summary>
        /// <param name="device">the CANopen device</param>
        /// <returns>Current NodeID of the device
        /// Return 0 if no valid NodeID is assigned to the device</returns>
        public uint ReadNodeID(IDeviceObject device)
        {
            uint uiNodeID = 0;
            IConnector remoteDeviceConnector = null;
            // Remote and safe remote devices keep the node ID on the remote device connector,
            // managers on the CAN manager connector. Any other device type yields 0.
            if(device.DeviceIdentification.Type == CANConstants.REMOTE_DEVICE || device.DeviceIdentification.Type == CANConstants.SAFE_REMOTE_DEVICE)
            {
                remoteDeviceConnector = CANHelper.GetRemoteDeviceConnector(device);
                if (null != remoteDeviceConnector && remoteDeviceConnector.HostParameterSet.Contains(CANConstants.CAN_DEVICE_NODEID))
                {
                    string sNodeID = remoteDeviceConnector.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_NODEID).Value;
                    if (String.IsNullOrEmpty(sNodeID) == false)
                    {
                        // A value that does not parse leaves uiNodeID at 0, so 0 means both "not
                        // assigned" and "unreadable".
                        uint.TryParse(sNodeID, out uiNodeID);
                        return uiNodeID;
                    }
                }
            }
            else if (device.DeviceIdentification.Type == CANConstants.CANOPEN_MANAGER)
            {
                remoteDeviceConnector = CANHelper.GetCANManagerConnector(device);
                if (null != remoteDeviceConnector && remoteDeviceConnector.HostParameterSet.Contains(CANConstants.CAN_CANMANAGERNODEID))
                {
                    string sNodeID = remoteDeviceConnector.HostParameterSet.GetParameter(CANConstants.CAN_CANMANAGERNODEID).Value;
                    if(String.IsNullOrEmpty(sNodeID) == false)
                    {
                       uint.TryParse(sNodeID, out uiNodeID);
                       return uiNodeID;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Obtain the current Nodeguarding parameter of the CANopen device
        /// </summary>
        /// <param name="device">the CANopen device</param>
        /// <param name="NodeguardingParams">Nodeguarding parameter of the device</param>
        /// <returns>True if the read is successful, otherwise False</returns>
        public bool ReadNodeguardingParameter(IDeviceObject device, out NodeguardingParameter NodeguardingParams)
        {
            string sValue = string.Empty;
            IConnector remoteDeviceConnector = null;
            // The output is zeroed first, so a caller sees 0 for both fields on every false
            // return.
            NodeguardingParams = new NodeguardingParameter();
            NodeguardingParams.uiGuardTime = 0;
            NodeguardingParams.byLifeTimeFactor = 0;
            try
            {
                bool bIsCANOpenSlave = CANHelper.IsCANopenSlave(device.MetaObject);
                if(bIsCANOpenSlave == false)
                {
                    return false;
                }
                remoteDeviceConnector = CANHelper.GetRemoteDeviceConnector(device);
                IParameter NodeguardingParameter = remoteDeviceConnector.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_NODEGUARDING);

                // Guard Time
                sValue = NodeguardingParameter.SubElements[CANConstants.CAN_NODEGUARDING_GUARDTIME].Value;
                object objValue = null;
                TypeClass typeClass = default(TypeClass);
                convIEC.GetInteger(sValue, ref objValue, ref typeClass);
                NodeguardingParams.uiGuardTime = Convert.ToUInt32(objValue);

                // Life time Factor
                sValue = NodeguardingParameter.SubElements[CANConstants.CAN_NODEGUARDING_LIFETIMEFACTOR].Value;
                // objValue and typeClass from the guard time read are reused here and overwritten
                // through ref.
                convIEC.GetInteger(sValue, ref objValue, ref typeClass);
                // The factor is narrowed to a byte in an unchecked cast, which keeps only the low
                // 8 bits. Example: a stored 300 is returned as 44.
                NodeguardingParams.byLifeTimeFactor = (byte)Convert.ToUInt32(objValue);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Sets the CANopen parameter nodeguarding for the specified  CANopen device in the project
        /// </summary>
        /// <param name="deviceToModify">the CANopen device to be modified</param>
        /// <param name="NodeguardingParams">NODEGUARDING PARAMETER to be set</param>
        /// <returns>True if the import is successful, otherwise False</returns>
        public bool SetNodeguardingParameter(IDeviceObject deviceToModify, NodeguardingParameter NodeguardingParams)
        {
            string sValue = string.Empty;
            try
            {
                bool bIsCANOpenSlave = CANHelper.IsCANopenSlave(deviceToModify.MetaObject);
                if(bIsCANOpenSlave == false)
                {
                    return false;
                }
                IConnector remoteDeviceConnector = CANHelper.GetRemoteDeviceConnector(deviceToModify);
                IParameter NodeguardingParameter = remoteDeviceConnector.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_NODEGUARDING);

                // Guard Time
                NodeguardingParameter.SubElements[CANConstants.CAN_NODEGUARDING_GUARDTIME].Value = conv.GetInteger(NodeguardingParams.uiGuardTime, TypeClass.UInt);

                // Life time Factor
                NodeguardingParameter.SubElements[CANConstants.CAN_NODEGUARDING_LIFETIMEFACTOR].Value = conv.GetInteger(NodeguardingParams.byLifeTimeFactor, TypeClass.USInt);

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Obtain the current HeartbeatProducing parameter of the CANopen device
        /// </summary>
        /// <param name="device">the CANopen device</param>
        /// <param name="HeartbeatProducingParams">HeartbeatProducing parameter of the device</param>
        /// <returns>True if the read is successful, otherwise False</returns>
        public bool ReadHeartbeatProducingParameter(IDeviceObject device, out HeartbeatProducingParameter HeartbeatProducingParams)
        {
            string sValue = string.Empty;
            IConnector heartbeatConnector = null;
            long lHeartbeatParameterID = 0;
            HeartbeatProducingParams = new HeartbeatProducingParameter();
            HeartbeatProducingParams.uiNodeID = 0;
            HeartbeatProducingParams.uiProducerTime = 0;
            try
            {
                // Any device that is not a slave is handled as a manager and read from its CAN
                // manager connector.
                bool bSlave = CANHelper.IsCANopenSlave(device.MetaObject);
                if(bSlave == false)
                {
                    heartbeatConnector = CANHelper.GetCANManagerConnector(device);
                    lHeartbeatParameterID = CANConstants.CAN_HEARRTBEATTIME;
                }
                else
                {
                    heartbeatConnector = CANHelper.GetRemoteDeviceConnector(device);
                    lHeartbeatParameterID = CANConstants.CAN_DEVICE_HEARTBEATPRODUCERTIME;
                }

                // Heartbeat Producer time
                sValue = heartbeatConnector.HostParameterSet.GetParameter(lHeartbeatParameterID).Value;
                object objValue = null;
                TypeClass typeClass = default(TypeClass);
                convIEC.GetInteger(sValue, ref objValue, ref typeClass);
                HeartbeatProducingParams.uiProducerTime = Convert.ToUInt32(objValue);

                // NODE ID
                if (bSlave)
                {
                    // A slave's heartbeat node ID is its own node ID. A manager has a separate
                    // heartbeat node ID parameter.
                    HeartbeatProducingParams.uiNodeID = ReadNodeID(device);
                }
                else
                {
                    sValue = heartbeatConnector.HostParameterSet.GetParameter(CANConstants.CAN_HEARRTBEATNODEID).Value;
                    convIEC.GetInteger(sValue, ref objValue, ref typeClass);
                    HeartbeatProducingParams.uiNodeID = Convert.ToUInt32(objValue);
                    sValue = heartbeatConnector.HostParameterSet.GetParameter(CANConstants.CAN_HEARTBEATENABLE).Value;
                    bool heartbeatenable = convIEC.GetBoolean(sValue);
                    // When the manager's heartbeat is disabled, the producer time is reported as 0
                    // whatever value is stored.
                    if(heartbeatenable == false)
                    {
                        HeartbeatProducingParams.uiProducerTime = 0;
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Obtain the current HeartbeatConsuming parameter of the CANopen device
        /// </summary>
        /// <param name="device">the CANopen device</param>
        /// <param name="lHeartbeatConsuming">HeartbeatConsuming parameter of the device</param>
        /// <returns>True if the read is successful, otherwise False</returns>
        public bool ReadHeartbeatConsumingParameter(IDeviceObject device, out List<HeartbeatConsumingParameter> lHeartbeatConsuming)
        {
            string sValue = string.Empty;
            IConnector remoteDeviceConnector = null;
            lHeartbeatConsuming = new List<HeartbeatConsumingParameter>();
            try
            {
                bool bIsCANOpenSlave = CANHelper.IsCANopenSlave(device.MetaObject);
                if(bIsCANOpenSlave == false)
                {
                    return false;
                }
                remoteDeviceConnector = CANHelper.GetRemoteDeviceConnector(device);
                IParameter moduleParameter;
                int iIndex = 0;
                // Consumer entries sit at parameter IDs CAN_DEVICE_HEARTBEATCONSUMER1 + 16 * n,
                // and reading stops at the first ID that yields null, so a gap ends the list.
                // Example: the third entry (n = 2) is read from CAN_DEVICE_HEARTBEATCONSUMER1 +
                // 32.
                while((moduleParameter = remoteDeviceConnector.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_HEARTBEATCONSUMER1 + iIndex * 16)) != null)
                {
                    HeartbeatConsumingParameter heartbeatConsumingParameter = new HeartbeatConsumingParameter();
                    sValue = moduleParameter.SubElements[CANConstants.CAN_HEARTBEAT_CONSUMING_NODE_ID].Value;
                    object objValue = null;
                    TypeClass typeClass = default(TypeClass);
                    convIEC.GetInteger(sValue, ref objValue, ref typeClass);
                    heartbeatConsumingParameter.uiNodeID = Convert.ToUInt32(objValue);

                    sValue = moduleParameter.SubElements[CANConstants.CAN_HEARTBEAT_CONSUMING_HEARTBEATTIME].Value;
                    convIEC.GetInteger(sValue, ref objValue, ref typeClass);
                    heartbeatConsumingParameter.uiConsumingTime = Convert.ToUInt32(objValue);
                    lHeartbeatConsuming.Add(heartbeatConsumingParameter);

                    iIndex++;
                }
                return true;
            }
            catch
            {
                // The list is replaced so that a failed read never hands back a partial set of
                // consumers.
                lHeartbeatConsuming = new List<HeartbeatConsumingParameter>();
                return false;
            }
        }

        /// <summary>
        /// Sets the CANopen parameter HeartbeatConsuming for the specified device in the project
        /// </summary>
        /// <param name="deviceToModify">the CANopen device to be modified</param>
        /// <param name="lHeartbeatConsuming">HeartbeatConsuming Parameter to set</param>
        /// <returns>True if the import is successful, otherwise False</returns>
        public bool SetHeartbeatConsumingParameter(IDeviceObject deviceToModify, List<HeartbeatConsumingParameter> lHeartbeatConsuming)
        {
            string sValue = string.Empty;
            IParameter moduleParameter;
            IConnector remoteDeviceConnector = null;
            int iIndex = 0;
            try
            {
                bool bIsCANOpenSlave = CANHelper.IsCANopenSlave(deviceToModify.MetaObject);
                if(bIsCANOpenSlave == false)
                {
                    return false;
                }
                remoteDeviceConnector = CANHelper.GetRemoteDeviceConnector(deviceToModify);
                foreach(HeartbeatConsumingParameter heartbeatConsumingParameter in lHeartbeatConsuming)
                {
                    // Entries go into the same 16-apart slots the read loop uses, in list order.
                    // Slots beyond the list keep their old values, and an empty list writes
                    // nothing and returns true. If the list has more entries than slots, the null
                    // result throws on the next line and false is returned, with the earlier
                    // entries already written.
                    moduleParameter = remoteDeviceConnector.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_HEARTBEATCONSUMER1 + iIndex * 16);
                    moduleParameter.SubElements[CANConstants.CAN_HEARTBEAT_CONSUMING_NODE_ID].Value = conv.GetInteger(heartbeatConsumingParameter.uiNodeID, TypeClass.USInt);
                    moduleParameter.SubElements[CANConstants.CAN_HEARTBEAT_CONSUMING_HEARTBEATTIME].Value = conv.GetInteger(heartbeatConsumingParameter.uiConsumingTime, TypeClass.UInt);

                    iIndex++;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Obtain the current TIMEProducerTime parameter of the CANopen device
        /// </summary>
        /// <param name="device">the CANopen device</param>
        /// <param name="uiTIMEProducerTime">the time interval for producing TIME message in ms</param>
        /// <returns>True if the read is successful, otherwise False</returns>
        public bool ReadTIMEProducerTime(IDeviceObject device, out uint uiTIMEProducerTime)
        {
            string sValue = string.Empty;
            IConnector managerConnector = null;
            uiTIMEProducerTime = 0;
            try
            {
                bool bSlave = CANHelper.IsCANopenSlave(device.MetaObject);
                // Only managers have a TIME producer interval. Slaves get false and 0.
                if(bSlave == true)
                {
                    return false;
                }
                managerConnector = CANHelper.GetCANManagerConnector(device);
                IParameter timeProducerParameter = managerConnector.HostParameterSet.GetParameter(CANConstants.CAN_TIMEPRODUCERINTERVALL);

                // Time Producer time
                sValue = timeProducerParameter.Value;
                object objValue = null;
                TypeClass typeClass = default(TypeClass);
                convIEC.GetInteger(sValue, ref objValue, ref typeClass);
                uiTIMEProducerTime = Convert.ToUInt32(objValue);
                // A parameter not marked for download is reported as interval 0.
                if(timeProducerParameter.Download == false)
                {
                    uiTIMEProducerTime = 0;
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Sets the CANopen parameter TIMEProducerTime for the specified  CANopen device in the project
        /// </summary>
        /// <param name="deviceToModify">the CANopen device to be modified</param>
        /// <param name="uiTIMEProducerTime">the time interval for producing TIME message in ms</param>
        /// <returns>True if the import is successful, otherwise False</returns>
        public bool SetTIMEProducerTime(IDeviceObject deviceToModify, uint uiTIMEProducerTime)
        {
            string sValue = string.Empty;
            try
            {
                bool bSlave = CANHelper.IsCANopenSlave(deviceToModify.MetaObject);
                if(bSlave == true)
                {
                    return false;
                }
                IConnector managerConnector = CANHelper.GetCANManagerConnector(deviceToModify);
                IParameter timeProducerParameter = managerConnector.HostParameterSet.GetParameter(CANConstants.CAN_TIMEPRODUCERINTERVALL);
                // Stored as a WORD.
                timeProducerParameter.Value = conv.GetInteger(uiTIMEProducerTime, TypeClass.Word);

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Sets the CANopen parameter HeartbeatProducerTime for the specified  CANopen device in the project
        /// </summary>
        /// <param name="deviceToModify">the CANopen device to be modified</param>
        /// <param name="uiHeartbeatTime">HeartbeatProducerTime parameter to set</param>
        /// <returns>True if the import is successful, otherwise False</returns>
        public bool SetHeartbeatProducerTime(IDeviceObject deviceToModify, uint uiHeartbeatTime)
        {
            string sValue = string.Empty;
            try
            {
                bool bSlave = CANHelper.IsCANopenSlave(deviceToModify.MetaObject);
                long lHeartbeatParameterID = 0;
                IConnector heartbeatConnector = null;
                // Only the time is written. The manager's heartbeat enable flag is left as it is,
                // so ReadHeartbeatProducingParameter may still report 0 after this call.
                if (bSlave == true)
                {
                    heartbeatConnector = CANHelper.GetRemoteDeviceConnector(deviceToModify);
                    lHeartbeatParameterID = CANConstants.CAN_DEVICE_HEARTBEATPRODUCERTIME;
                }
                else
                {
                    heartbeatConnector = CANHelper.GetCANManagerConnector(deviceToModify);
                    lHeartbeatParameterID = CANConstants.CAN_HEARRTBEATTIME;
                }

                IParameter HeartbeatParameter = heartbeatConnector.HostParameterSet.GetParameter(lHeartbeatParameterID);
                HeartbeatParameter.Value = conv.GetInteger(uiHeartbeatTime, TypeClass.UInt);
                
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Sets the CANopen parameter HeartbeatProducerNodeID for the specified  CANopen device in the project
        /// </summary>
        /// <param name="deviceToModify">the CANopen device to be modified</param>
        /// <param name="uiNodeID">HeartbeatProducerNodeID parameter to set</param>
        /// <returns>True if the import is successful, otherwise False</returns>
        public bool SetHeartbeatProducerNodeID(IDeviceObject deviceToModify, uint uiNodeID)
        {
            string sValue = string.Empty;
            try
            {
                bool bSlave = CANHelper.IsCANopenSlave(deviceToModify.MetaObject);
                long lHeartbeatParameterID = 0;
                IConnector heartbeatConnector = null;
                if (bSlave == true)
                {
                    // Only managers have a separate heartbeat node ID. For slaves it is their own
                    // node ID, set through SetNodeID.
                    return false;
                }

                heartbeatConnector = CANHelper.GetCANManagerConnector(deviceToModify);
                lHeartbeatParameterID = CANConstants.CAN_HEARRTBEATNODEID;
                IParameter HeartbeatParameter = heartbeatConnector.HostParameterSet.GetParameter(lHeartbeatParameterID);
                HeartbeatParameter.Value = conv.GetInteger(uiNodeID, TypeClass.UInt);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sets the CANopen parameter nodeID for the specified  device in the project
        /// </summary>
        /// <param name="device">Device object</param>
        /// <param name="uiNodeID">NODE ID to be assigned</param>
        /// <returns>True if the import is successful, otherwise False</returns>
        public bool SetNodeID(IDeviceObject device, uint uiNodeID)
        {
            PELTELOR.ElreVia.Core.Objects.IMetaObjectStub metaObject = null ;
            bool bCANopenManager = false;
            bool bCANopenSlave = false;

            // Check if device is valid
            if (null == device || device.MetaObject == null || !device.MetaObject.IsToModify 
                || uiNodeID == 0 || uiNodeID > CANConstants.MAX_NODE_ID)
            {
                return false;
            }

            // Exclude software module
            IDeviceIdentification deviceID = device.DeviceIdentification as IModuleIdentification;
            if (deviceID != null)
            {
                return false;
            }

            if (SystemInstances.Engine.Projects.PrimaryProject != null)
            {
                int handle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
            }

            metaObject = device.MetaObject as IMetaObjectStub;
            // The meta object must be a stub whose object type is a device object, otherwise
            // nothing is changed.
            if (metaObject == null || !typeof(IDeviceObject).IsAssignableFrom(metaObject.ObjectType))
            {
                return false;
            }

            // Check if the device is CANopen manager or CANopen Slave
            CANHelper.CheckDeviceProperties(metaObject, ref bCANopenManager, CANConstants.CANOPEN_MANAGER) ;
           
            if(!bCANopenManager)
            {
                bCANopenSlave = CANHelper.IsCANopenSlave(metaObject);
            }
 
            if (bCANopenManager == false && bCANopenSlave == false)
            {
                return false;
            }

            bool bSetError = false;

            try
            {
                if (bCANopenManager)
                {
                    // Set NodeID parameter of CAN bus connector
                    IConnector connector = CANHelper.GetCANManagerConnector(device);
                    // If the connector has no node ID parameter, nothing is written and the method
                    // still returns true.
                    if (connector.HostParameterSet.Contains(CANConstants.CAN_CANMANAGERNODEID))
                    {
                        connector.HostParameterSet.GetParameter(CANConstants.CAN_CANMANAGERNODEID).Value = uiNodeID.ToString();
                    }
                }
                else if (bCANopenSlave)
                {
                    // Set NodeID parameter of remote device connector
                    IConnector remoteDeviceConnector = CANHelper.GetRemoteDeviceConnector(device);
                    if (remoteDeviceConnector.HostParameterSet.Contains(CANConstants.CAN_DEVICE_NODEID))
                    {
                        remoteDeviceConnector.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_NODEID).Value = uiNodeID.ToString();

                        // Check the NodeID in any default CobIDs (those based on Node ID) and fix them.
                        CobIDHelper.CheckAndChangeCobIds(uiNodeID, false, remoteDeviceConnector);                            

                        // Check the NodeID in the default SDOs and fix them.
                        IMetaObject metaObject1 = (IMetaObject)device.MetaObject;
                        SDOHelper sdoHelper = new SDOHelper(device as IDeviceObject, false, new EDSFileHelper(metaObject1));
                        sdoHelper.GenerateAndSaveSDOs();
                    }

                }
            }
            catch
            {
                bSetError = true;
            }
            finally
            {
                // The bus settings check runs whether the set succeeded or threw.
                CheckCANbusSettings checkCANSettings = new CheckCANbusSettings();
                checkCANSettings.CheckData();
            }

            if (bSetError)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Obtain the current sync parameters of any CANopen device.
        /// </summary>
        /// <param name="device">The CANopen device</param>
        /// <param name="SyncParams">The current sync parameters of the device</param>
        /// <returns>True if the read is successful, otherwise false</returns>
        public bool ReadSyncParameter(IDeviceObject device, out SyncParameter SyncParams)
        {
            string sValue = string.Empty;
            IConnector remoteDeviceConnector = null;
            IConnector managerConnector = null;
            SyncParams = new SyncParameter();

            try
            {
                // Check if Given Device is a Slave or Manager
                bool bIsCANOpenSlave = CANHelper.IsCANopenSlave(device.MetaObject);
                if(bIsCANOpenSlave == true)
                {
                   // If device is a slave fetch cANConnector from the CAN Manager
                   remoteDeviceConnector = CANHelper.GetRemoteDeviceConnector(device);
                   // A slave's window length is read from its CAN manager. managerConnector is set
                   // in both branches because the window length read below uses it for either
                   // device kind.
                   managerConnector = CANHelper.GetCANManagerConnector(CANHelper.GetCanOpenManagerDevice(device));
                   IParameter SyncParameter = remoteDeviceConnector.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_SYNC);

                   // COB-ID
                   sValue = SyncParameter.SubElements[CANConstants.CAN_SYNC_SYNCCOBID].Value;
                   object objValue = null;
                   TypeClass typeClass = default(TypeClass);
                   convIEC.GetInteger(sValue, ref objValue, ref typeClass);
                   SyncParams.uiSyncCOBID = Convert.ToUInt32(objValue);
                    
                   // For a slave, bit 30 (0x40000000) of the stored sync COB-ID carries the role:
                   // set means the slave produces SYNC, clear means it consumes it.
                   if((SyncParams.uiSyncCOBID & 0x40000000) != 0)
                   {
                        SyncParams.eSyncType = SyncType.SYNC_PRODUCING;
                   }
                   else
                   {
                        SyncParams.eSyncType = SyncType.SYNC_CONSUMING;
                   }
                    
                    // Clears bit 30 so the returned COB-ID holds only the identifier bits, since
                    // the role is already in eSyncType. Example: a stored 0x40000080 is returned
                    // as 0x00000080 with SYNC_PRODUCING.
                    SyncParams.uiSyncCOBID &= 0xBFFFFFFF;
                
                    // Cycle Time
                    sValue = SyncParameter.SubElements[CANConstants.CAN_SYNC_COMMCYCLEPERIOD].Value;
                    convIEC.GetInteger(sValue, ref objValue, ref typeClass);
                    SyncParams.uiSyncCycleTime = Convert.ToUInt32(objValue);
                }
                else
                {
                    // Get CANConnector
                    managerConnector = CANHelper.GetCANManagerConnector(device);
                    IParameter SyncParameter;

                    // Is Sync producer
                    SyncParameter = managerConnector.HostParameterSet.GetParameter(CANConstants.CAN_SYNCENABLE);
                    bool producer = convIEC.GetBoolean(SyncParameter.Value);

                    // Is Sync consumer
                    SyncParameter = managerConnector.HostParameterSet.GetParameter(CANConstants.CAN_SYNCENABLECONSUMER);
                    bool consumer = convIEC.GetBoolean(SyncParameter.Value);

                    // Producing wins if both flags are set. If neither is set, eSyncType keeps the
                    // default of a new SyncParameter.
                    if(producer)
                    {
                        SyncParams.eSyncType = SyncType.SYNC_PRODUCING;
                    }
                    else if(consumer)
                    {
                        SyncParams.eSyncType = SyncType.SYNC_CONSUMING;
                    }
                    SyncParameter = managerConnector.HostParameterSet.GetParameter(CANConstants.CAN_SYNCPERIOD);

                    // Sync period
                    sValue = SyncParameter.Value;
                    object objValue = null;
                    TypeClass typeClass = default(TypeClass);
                    convIEC.GetInteger(sValue, ref objValue, ref typeClass);
                    SyncParams.uiSyncCycleTime = Convert.ToUInt32(objValue);

                    // Sync COB-ID
                    SyncParameter = managerConnector.HostParameterSet.GetParameter(CANConstants.CAN_SYNCCOBID);
                    sValue = SyncParameter.Value;
                    convIEC.GetInteger(sValue, ref objValue, ref typeClass);
                    // A manager's COB-ID is returned as stored, without the bit-30 masking applied
                    // for slaves.
                    SyncParams.uiSyncCOBID = Convert.ToUInt32(objValue);
                }

                // Sync WindowLength
                IParameter syncParameterWindowLength = managerConnector.HostParameterSet.GetParameter(CANConstants.CAN_SYNCWINDOWLENGTH);
                sValue = syncParameterWindowLength.Value;
                object objValue1 = null;
                TypeClass typeClass1 = default(TypeClass);
                convIEC.GetInteger(sValue, ref objValue1, ref typeClass1);
                SyncParams.uiWindowLength = Convert.ToUInt32(objValue1);

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Sets the CANopen parameter sync for the specified  CANopen device in the project
        /// </summary>
        /// <param name="deviceToModify">The CANopen device to be modified</param>
        /// <param name="SyncParams">The sync parameters to be set</param>
        /// <returns>True if the import is successful, otherwise False</returns>
        public bool SetSyncParameter(IDeviceObject deviceToModify, SyncParameter SyncParams)
        {
            string sValue = string.Empty;
            try
            {
                // Check if given device is slave
                bool bIsCANOpenSlave = CANHelper.IsCANopenSlave(deviceToModify.MetaObject);
                // Only a manager's sync settings can be written. Slaves get false and nothing is
                // changed.
                if (bIsCANOpenSlave == true)
                {
                    return false;
                }

                // Get CAN Connector
                IConnector managerConnector = CANHelper.GetCANManagerConnector(deviceToModify);
                IParameter SyncParameter;

                // Set Sync Producer
                SyncParameter = managerConnector.HostParameterSet.GetParameter(CANConstants.CAN_SYNCENABLE);
                // Both flags come from one enum value, so this method never sets producer and
                // consumer together.
                SyncParameter.Value = conv.GetBoolean(SyncParams.eSyncType == SyncType.SYNC_PRODUCING);

                // Set Sync Consumer
                SyncParameter = managerConnector.HostParameterSet.GetParameter(CANConstants.CAN_SYNCENABLECONSUMER);
                SyncParameter.Value = conv.GetBoolean(SyncParams.eSyncType == SyncType.SYNC_CONSUMING);
                
                // Set Sync Period
                SyncParameter = managerConnector.HostParameterSet.GetParameter(CANConstants.CAN_SYNCPERIOD);
                // Period and COB-ID are written as DWORD, the window length as UDINT.
                SyncParameter.Value = conv.GetInteger(SyncParams.uiSyncCycleTime, TypeClass.DWord);

                // Set Sync COBID 
                SyncParameter = managerConnector.HostParameterSet.GetParameter(CANConstants.CAN_SYNCCOBID);
                SyncParameter.Value = conv.GetInteger(SyncParams.uiSyncCOBID, TypeClass.DWord);

                // Set Sync Window Length
                SyncParameter = managerConnector.HostParameterSet.GetParameter(CANConstants.CAN_SYNCWINDOWLENGTH);
                SyncParameter.Value = conv.GetInteger(SyncParams.uiWindowLength, TypeClass.UDInt);

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Both converters are fetched when the instance is created. convIEC parses stored values
        /// and conv formats values for writing, in decimal display mode.
        /// </summary>
        private PELTELOR.ElreVia.Core.LanguageModel.IConverterFromIEC convIEC = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
        private IConverterToIEC conv = SystemInstances.LanguageModelMgr.GetConverterToIEC(true, false, DisplayMode.Decimal);
    }
}
