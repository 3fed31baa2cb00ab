// Part of the stand-in for the platform: the legacy online manager (login and logout of devices
// without an application), a system interface that no part of the source supplies.
using System;

namespace PELTELOR.ElreVia.LegacyOnlineManager
{
    public delegate void AfterLoginEventHandler(object sender, LegacyOnlineEventArgs e);

    public delegate void AfterLogoutEventHandler(object sender, LegacyOnlineEventArgs e);

    public class LegacyOnlineEventArgs : EventArgs
    {
        public LegacyOnlineEventArgs(Guid objectGuid)
        {
            ObjectGuid = objectGuid;
        }

        /// <summary>The device logged in or out.</summary>
        public Guid ObjectGuid { get; private set; }
    }

    public interface ILegacyOnlineManager
    {
        event AfterLoginEventHandler AfterDeviceLogin;

        event AfterLogoutEventHandler AfterDeviceLogout;

        bool IsOnline(Guid deviceGuid);
    }
}
