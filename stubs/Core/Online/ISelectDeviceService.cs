// Part of the stand-in for the platform: the service that lets the user pick a device on the network
// (its gateway, address and identity).
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Device;

namespace PELTELOR.ElreVia.Core.Online
{
    public interface ISelectDeviceService
    {
        /// <summary>On cancel every output is null.</summary>
        void Invoke(IWin32Window window, out string stGateway, out IDeviceAddress address, out IDeviceIdentification deviceIdent);
    }

    public interface ISelectDeviceService2 : ISelectDeviceService
    {
        void Invoke(IWin32Window window, out string stGateway, out ITargetDescription2 targetDesc, out IDeviceIdentification deviceIdent);
    }
}
