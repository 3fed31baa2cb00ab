using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.ResourceEditor
{
	/// <summary>
	/// Callback that receives a device description and a gateway node.
	/// </summary>
	public delegate void DeviceCallbackHandler(ITargetDescription deviceDescription, GatewayNetworkNode gatewayNode);
}
