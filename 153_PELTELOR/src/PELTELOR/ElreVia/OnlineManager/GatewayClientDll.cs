/*
 * Declares stdcall entry points of the native GWClient.Dll for enumerating communication drivers,
 * connecting to a gateway, resolving nodes and opening, using and closing channels. Most
 * operations come as Begin and End calls that both take an ASYNCRESULT by reference. Handles are
 * plain uint values: a driver handle leads to a gateway handle, which with a node address leads to
 * a channel handle used for requests.
 */
using System.Runtime.InteropServices;

namespace PELTELOR.ElreVia.OnlineManager
{
	// GatewayClient-API
	/// <summary>
	/// receives information about the communication drivers available to the
	/// application for use in connecting to gateways.
	/// </summary>
	/// <remarks>
	/// The EnumCommDrivers function is a blocking call that
	/// synchronously delivers a set of information structures to the
	/// application. An asynchronous variant is presently not offered. The
	/// information about installed communication drivers, however, changes
	/// only rarely, usually only when an application is started.
	/// </remarks>
	internal abstract class GatewayClientDll
	{

		/// <summary>
		/// bLast arrives as a raw byte, not a marshalled bool. A delegate handed to native code
		/// must stay referenced while that code may call it, or the garbage collector can reclaim
		/// it.
		/// </summary>
		public delegate void EnumCommDriversCallback(uint hDriver, [In]ref PELTELOR.ElreVia.PInvoke.GUID pGuid,
			[In, MarshalAs(UnmanagedType.LPWStr)]string pstName, [In]ref PARAMDEFLIST pParams, byte bLast);

		/// <summary>
		/// Node addresses arrive by value as structs and names as UTF-16 strings; the same lifetime
		/// rule holds for delegates passed to the resolve calls.
		/// </summary>
		public delegate void NodeInfoCallback(uint dwUser, [In, MarshalAs(UnmanagedType.Struct)] NODEADDR addrTo,
			[In, MarshalAs(UnmanagedType.Struct)] NODEADDR addrParent, int nMaxChannels, uint dwTargetId,
			[In, MarshalAs(UnmanagedType.LPWStr)] string pstNodeName, [In, MarshalAs(UnmanagedType.LPWStr)] string pstTargetName);

		/// <summary>
		/// Both version numbers come back through out parameters; the function itself returns
		/// nothing.
		/// </summary>
		[DllImport("GWClient.Dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
		public static extern void GetInterfaceVersion(out ushort wMajor, out ushort wMinor);

		[DllImport("GWClient.Dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
		public static extern void EnumCommDrivers( EnumCommDriversCallback pfCallback );


		[DllImport("GWClient.Dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
		public static extern int MainClientInit();

		///  compare GetUserAppln
		[DllImport("GWClient.Dll", CallingConvention = CallingConvention.StdCall)]
		public static extern int BeginConnectToGateway(uint hDriver, int nNumParams, [In, MarshalAs(UnmanagedType.LPArray)]PARAMETER[] pParams, out uint phGateway, ref ASYNCRESULT pAsyncRes);

		/// <summary>
		/// The gateway handle is passed by ref here but as out in BeginConnectToGateway, so either
		/// call can yield it.
		/// </summary>
		[DllImport("GWClient.Dll", CallingConvention = CallingConvention.StdCall)]
		public static extern int EndConnectToGateway(ref ASYNCRESULT pAsyncResult, ref uint phGateway);

		/// <summary>
		/// Takes only the gateway handle and no ASYNCRESULT, so it has no Begin and End pair.
		/// </summary>
		[DllImport("GWClient.Dll", CallingConvention = CallingConvention.StdCall)]
		public static extern int DisconnectFromGateway(uint hGateway);


		/// <summary>
		/// dwUser goes to native code together with the callback and matches the callback's first
		/// parameter.
		/// </summary>
		[DllImport("GWClient.Dll", CallingConvention = CallingConvention.StdCall)]
		public static extern int BeginIncrementalResolveAllNodes(uint hGateway, uint dwUser, NodeInfoCallback pfCallback, ref ASYNCRESULT pAsyncRes);

		[DllImport("GWClient.Dll", CallingConvention = CallingConvention.StdCall)]
		public static extern int EndIncrementalResolveAllNodes(ref ASYNCRESULT pAsyncResult);

		/// <summary>
		/// Same callback shape as the resolve-all call, with a UTF-16 node name added.
		/// </summary>
		[DllImport("GWClient.Dll", CallingConvention = CallingConvention.StdCall)]
		public static extern int BeginIncrementalResolveName([MarshalAs(UnmanagedType.LPWStr)] string stNodeName, uint hGateway, uint dwUser, NodeInfoCallback pfCallback, ref ASYNCRESULT pAsyncRes);

		[DllImport("GWClient.Dll", CallingConvention = CallingConvention.StdCall)]
		public static extern int EndIncrementalResolveName(ref ASYNCRESULT pAsyncResult);


		/// compare GetUserSrv,GetUserAppln
		[DllImport("GWClient.Dll", CallingConvention = CallingConvention.StdCall)]
		public static extern int BeginOpenChannel(uint hGateway, [MarshalAs(UnmanagedType.Struct)] NODEADDR addrTo, [MarshalAs(UnmanagedType.Struct)] CHANNELQOS qosChannel, out uint phChannel, out uint pdwCommBufferSize, out byte pbyTargetByteOrder, ref ASYNCRESULT pAsyncRes);

		/// <summary>
		/// Differs from BeginOpenChannel only in taking the target as a PEERADDR instead of a
		/// NODEADDR.
		/// </summary>
		[DllImport("GWClient.Dll", CallingConvention = CallingConvention.StdCall)]
		public static extern int BeginOpenChannel2(uint hGateway, [MarshalAs(UnmanagedType.Struct)] PEERADDR addrTo, [MarshalAs(UnmanagedType.Struct)] CHANNELQOS qosChannel, out uint phChannel, out uint pdwCommBufferSize, out byte pbyTargetByteOrder, ref ASYNCRESULT pAsyncRes);

		/// <summary>
		/// Returns the same three values as the Begin call: channel handle, communication buffer
		/// size and the target's byte order as one byte.
		/// </summary>
		[DllImport("GWClient.Dll", CallingConvention = CallingConvention.StdCall)]
		public static extern int EndOpenChannel(ref ASYNCRESULT pAsyncRes, out uint phChannel, out uint pdwCommBufferSize, out byte pbyTargetByteOrder);

		/// compare CommClient
		[DllImport("GWClient.Dll", CallingConvention = CallingConvention.StdCall)]
		public static extern int BeginSendRequest(uint hGateway, uint hChannel, PDU pduRequest, ref PDU ppduResponse, ref ASYNCRESULT pAsyncRes);

		/// <summary>
		/// The request PDU is passed by value and the response by reference, in both the Begin and
		/// the End call.
		/// </summary>
		[DllImport("GWClient.Dll", CallingConvention = CallingConvention.StdCall)]
		public static extern int EndSendRequest(ref ASYNCRESULT pAsyncRes, ref PDU ppduResp);

		/// compare CloseUserSrv,CloseUserAppln
		[DllImport("GWClient.Dll", CallingConvention = CallingConvention.StdCall)]
		public static extern int BeginCloseChannel(uint hGateway, uint hChannel, ref ASYNCRESULT pAsyncRes);

		/// <summary>
		/// Begin needs both the gateway and the channel handle; End takes only the ASYNCRESULT.
		/// </summary>
		[DllImport("GWClient.Dll", CallingConvention = CallingConvention.StdCall)]
		public static extern int EndCloseChannel(ref ASYNCRESULT pAsyncRes);
	}
}
