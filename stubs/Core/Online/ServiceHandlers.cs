// Part of the stand-in for the platform: the PLC shell of a device and its runtime notifications.
using System;

namespace PELTELOR.ElreVia.Core.Online
{
    public interface IPLCShellServiceHandler { }

    public interface IRuntimeNotificationHandler { }
}
