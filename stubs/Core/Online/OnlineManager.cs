// Part of the stand-in for the platform: the online manager (SystemInstances.OnlineMgr) until part 153
// joins with its own; no gateway client is loaded, so it knows no gateways, reaches no devices and
// has no applications online, and its login and state events are never raised.
using System;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.Core.Online
{
    [SystemInterface("PELTELOR.ElreVia.Core.Online.IOnlineManager")]
    [TypeGuid("{ead3f1fa-883b-4ab2-8c85-dae134632abf}")]
    public class OnlineManager : IOnlineManager2
    {
        public IOnlineApplication GetApplication(Guid guidApplication)
        {
            return null;
        }

        public IOnlineDevice GetOnlineDevice(Guid guidDevice)
        {
            return null;
        }

        public IOnlineDevice CreateOnlineDevice(Guid guidDevice)
        {
            return null;
        }

        public IGateway GetGateway(Guid guidGateway)
        {
            return null;
        }

        public event AfterApplicationLoginEventHandler AfterApplicationLogin;

        public event AfterApplicationLogoutEventHandler AfterApplicationLogout;

        public event AfterDeviceLoginEventHandler AfterDeviceLogin;

        public event AfterDeviceLogoutEventHandler AfterDeviceLogout;

        public event ApplicationStateChangedEventHandler ApplicationStateChanged;

        public event AfterApplicationDownloadEventHandler AfterApplicationDownload;

        public event BeforeApplicationDownloadEventHandler BeforeApplicationDownload;

        public IGatewayDriver GetGatewayDriver(Guid driverGuid)
        {
            return null;
        }

        public IOnlineVarRef CreateWatch(PELTELOR.ElreVia.Core.LanguageModel.IVarRef varRef)
        {
            return null;
        }

        public IMonitoringExpression[] GetMonitoringExpressions(IOnlineVarRef[] variables)
        {
            return new IMonitoringExpression[0];
        }
    }
}
