/*
 * Declares the state that the other parts of CommunicationPage share. This includes the editor
 * that owns the page, the network model shown in the tree, the identification used to filter scan
 * results, the pending resolve request, the address reported by a synchronous gateway resolve, and
 * a flag that blocks standard commands while the context menu is open.
 */
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.Online;

using PELTELOR.ElreVia.Core.Online.GwClient;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	#region Partial DeviceCommunicationEditor Class

	public partial class CommunicationPage
	{
		#region Fields

        private PELTELOR.ElreVia.Core.Online.IOnlineDevice _onldev;  //this is only used, to check the LoggedIn Status of the project

        private DeviceCommunicationEditor _comEditor;

        // information about devices in network
        private NetworkModel _networkModel;

        private DeviceIdentification _deviceIdentToMatch;
        private NodeResolverInfo _nodeResolverInfo;
        private PELTELOR.ElreVia.Core.Online.IDeviceAddress _deviceAddressToUse;

        private bool _bSuppressStandardCommands;
		private IDeviceManager6 _devman;

        private GatewayConfig.LocalIPCheck _localIpCheck = new PELTELOR.ElreVia.DeviceCommunicationEditor.GatewayConfig.LocalIPCheck();
		#endregion
	}

	#endregion
}
