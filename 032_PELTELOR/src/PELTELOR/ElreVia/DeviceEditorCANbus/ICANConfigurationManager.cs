/*
 * Declares device-level access to CANopen parameters: read methods hand their values out through
 * out parameters beside a bool result. Set methods take the device to change plus the new value
 * and also return bool. Node guarding, heartbeat consuming and SYNC settings move as whole
 * parameter objects or lists. The node ID, heartbeat producer time, heartbeat producer node ID and
 * TIME producer time move as single uint values.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorCANbus
{
    /// <summary>Reads and writes the CANopen parameters of devices (node ID, node guarding, heartbeat, TIME, SYNC).</summary>
    public interface ICANConfigurationManager
    {
        /// <summary>
        /// The node ID can be set either by the device's Guid here or through its device object
        /// further down. ReadNodeID returns the value directly, with no bool result.
        /// </summary>
        bool SetNodeID(Guid deviceguid, uint uiNodeID);
        uint ReadNodeID(IDeviceObject device);
        bool ReadNodeguardingParameter(IDeviceObject device, out NodeguardingParameter NodeguardingParams);
        bool SetNodeguardingParameter(IDeviceObject deviceToModify, NodeguardingParameter NodeguardingParams);
        bool ReadHeartbeatProducingParameter(IDeviceObject device, out HeartbeatProducingParameter HeartbeatProducingParams);
        bool ReadHeartbeatConsumingParameter(IDeviceObject device, out List<HeartbeatConsumingParameter> lHeartbeatConsuming);
        bool SetHeartbeatConsumingParameter(IDeviceObject deviceToModify, List<HeartbeatConsumingParameter> lHeartbeatConsuming);
        bool ReadTIMEProducerTime(IDeviceObject device, out uint uiTIMEProducerTime);
        bool SetTIMEProducerTime(IDeviceObject deviceToModify, uint uiTIMEProducerTime);
        bool SetHeartbeatProducerTime(IDeviceObject deviceToModify, uint uiHeartbeatTime);
        bool SetHeartbeatProducerNodeID(IDeviceObject deviceToModify, uint uiNodeID);
        bool SetNodeID(IDeviceObject device, uint uiNodeID);
        bool ReadSyncParameter(IDeviceObject device, out SyncParameter SyncParams);
        bool SetSyncParameter(IDeviceObject deviceToModify, SyncParameter SyncParams);
    }

    /// <summary>The CANopen configuration service (a system instance); the language model of the CANopen configuration is its own.</summary>
    public interface ICANNotification
    {
    }
}
