// Part of the stand-in for the platform: the online state of a device editor's device (the logged-in
// application under it, Guid.Empty while none is).
using System;

namespace PELTELOR.ElreVia.DeviceEditor
{
    public class OnlineState
    {
        public Guid OnlineApplication { get; set; }
    }
}
