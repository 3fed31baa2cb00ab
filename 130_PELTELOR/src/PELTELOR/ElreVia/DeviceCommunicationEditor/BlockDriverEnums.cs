using System;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	[Flags]
	public enum BlockDriverFlags : byte
	{
		/// <summary>
		/// This member is zero, so it is set exactly when neither other flag is, and HasFlag on it
		/// is always true.
		/// </summary>
		ResolveBlkDrvAddressForPlc = 0x00,
		ResolveBlkDrvAddressForGateway = 0x01,
		ResolveBlkDrvAddressDirectly = 0x02,
		// The names under which the gateway configuration and the network model pass no flags
		// (the default network).
		None = ResolveBlkDrvAddressForPlc,
		NONE = ResolveBlkDrvAddressForPlc,
		DefaultNetwork = ResolveBlkDrvAddressForPlc
	}

	internal enum GatewayInteraction : byte
	{
		None = 0,
		ScanNetwork = 1,
		ResolveBlkDrvAddress = 2,
		ResolveAddress = 3
	}
}
