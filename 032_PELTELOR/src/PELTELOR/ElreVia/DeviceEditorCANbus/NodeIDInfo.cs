using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.DeviceEditorCANbus
{
    /// <summary>
    /// What the bus check knows of one node ID: the kind and object of the device that holds it,
    /// and the SDO channels of that device that take further node IDs (node ID to channel index).
    /// </summary>
    public class NodeIDInfo
    {
        public CANopenDeviceType eDeviceType;
        public uint uiNodeID;
        public IMetaObject metadevice;
        public Dictionary<uint, uint> dtSDOChannelsByNodeID = new Dictionary<uint, uint>();

        /// <summary>Who holds the node ID: the device's name, and the SDO channel where the device takes it by a channel.</summary>
        public string GetNodeIDIdentifier(uint uiNodeID)
        {
            uint uiChannel;
            if (dtSDOChannelsByNodeID.TryGetValue(uiNodeID, out uiChannel))
                return metadevice.Name + " (" + Strings.SDOChannel_Channel + " " + uiChannel + ")";
            return metadevice.Name;
        }
    }
}
