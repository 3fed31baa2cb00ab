using System;
using OEMFDTContainer.Runtime.Interface;

namespace PELTELOR.ElreVia.FdtIntegration
{
    /// <summary>A record of the DTM table of an FDT project: the DTM id and the device object it belongs to.</summary>
    class DTMRecord : IDTMRecord
    {
        internal DTMRecord(string stDtmId, int nProjectHandle, Guid objectGuid)
        {
            DTMID = stDtmId;
            ProjectHandle = nProjectHandle;
            ObjectGuid = objectGuid;
        }

        public string DTMID { get; private set; }

        internal int ProjectHandle { get; private set; }

        internal Guid ObjectGuid { get; private set; }
    }

    /// <summary>A record of the topology table of an FDT project: the node id and the device object it belongs to.</summary>
    class ProjectTopologyRecord : ITopologyRecord
    {
        internal ProjectTopologyRecord(string stNodeId, int nProjectHandle, Guid objectGuid)
        {
            NodeID = stNodeId;
            ProjectHandle = nProjectHandle;
            ObjectGuid = objectGuid;
        }

        public string NodeID { get; private set; }

        internal int ProjectHandle { get; private set; }

        internal Guid ObjectGuid { get; private set; }
    }
}
