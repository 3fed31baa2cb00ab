/*
 * Plain data holder for one heartbeat setting: an enabled flag, a node ID and a heartbeat time.
 */
using System;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.DeviceEditorCANbus
{
    public class HeartbeatProperties
    {
        public bool bEnabled = false;

        public UInt16 usNodeID = 0x0;

        public UInt16 usHeartbeatTime = 0x0;
    }
}
