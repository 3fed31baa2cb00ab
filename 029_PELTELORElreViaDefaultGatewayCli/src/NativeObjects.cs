using System;
using System.Text;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.IO;
using PELTELOR.ElreVia.PInvoke;
using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.DefaultGatewayClient
{
	#region Structs

	/// <summary>
	/// Represents the <see cref="PARAMETER"/> structure in the CT_CONNECT_PARAM union
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct PARAMETER
	{
		public uint dwParamId;
		public uint dwType;
		public IntPtr pValue;

		/// <summary>
		/// pValue must come from Marshal.AllocHGlobal for FreeHGlobal to be valid. Being a struct,
		/// only the instance this is called on is reset, while copies made earlier keep the
		/// pointer. So exactly one copy may be disposed.
		/// </summary>
		public void Dispose()
		{
			if (pValue != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(pValue);
				pValue = IntPtr.Zero;
			}
		}
	}

	/// <summary>
	/// Represents the <see cref="PARAMLIST"/> structure in the CT_CONNECT_PARAM union
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct PARAMLIST
	{
		public int nNumParams;

		/// <summary>
		/// With SizeConst 1 the marshalled layout carries exactly one inline PARAMETER, whatever
		/// nNumParams says.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst=1)]
		public PARAMETER[] paramsList;

		public void Dispose()
		{
			if (paramsList != null)
			{
				// Dispose walks nNumParams entries, so nNumParams must not exceed
				// paramsList.Length. Indexing the array calls Dispose on the element in place, so
				// each reset pointer is stored back in the array rather than in a copy.
				for (int i = 0; i < nNumParams; i++)
					paramsList[i].Dispose();
			}
		}
	}

	/// <summary>
	/// Represents the <see cref="NODEADDR"/> structure
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
	internal struct NODEADDR : IDisposable
	{
		/// <summary>
		/// Points to usLength two-byte components, high byte first.
		/// </summary>
		public IntPtr address;
		public ushort usLength;

		/// <summary>
		/// address must come from Marshal.AllocHGlobal. Resetting it makes a second Dispose on this
		/// same instance do nothing, but a copy taken before the call still holds the old address.
		/// </summary>
		public void Dispose()
		{
			if (address != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(address);
				address = IntPtr.Zero;
			}
		}

		/// <summary>
		/// Formats usLength 16-bit components as four hex digits each, high byte first, joined by
		/// dots. For example a length of 2 over the bytes 00 12 0A 34 gives "0012.0A34". usLength
		/// counts components, not bytes, so address must point to at least usLength * 2 bytes. A
		/// length of 0 gives an empty string.
		/// </summary>
		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();
			for (int i = 0; i < usLength; i++)
			{
				if (i > 0)
					builder.Append(".");
				builder.Append(Marshal.ReadByte(address, i * 2).ToString("X2"));
				builder.Append(Marshal.ReadByte(address, i * 2 + 1).ToString("X2"));
			}
			return builder.ToString();
		}
	}

	/// <summary>
	/// Represents the <see cref="PEERADDR"/> structure
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
	internal struct PEERADDR : IDisposable
	{
		public int nAddressType;
		public int nAddressOffset;
		public int nLength;
		public IntPtr pAddress;

		/// <summary>
		/// Builds an absolute peer address from the dot-separated hex text of addr, the same form
		/// NODEADDR.ToString produces. Each component becomes two bytes, high byte first. For
		/// example "0012.0A34" gives nLength 2 and the bytes 00 12 0A 34. The caller owns the
		/// allocated buffer and must call Dispose.
		/// </summary>
		public PEERADDR(IDeviceAddress addr)
		{
			string s = addr.ToString();			
			string[] valueStrings = s.Split('.');
			// Assigned before the try because the catch block reads pAddress, and C# requires it
			// to be definitely assigned there. Starting at zero also tells the catch whether
			// AllocHGlobal has run yet.
			pAddress = IntPtr.Zero;
			try 
			{
				// Peer addresses built here are always absolute with offset 0; the whole path is
				// in pAddress.
				nAddressType = AddressType.Absolute;
				nAddressOffset = 0;
				// nLength counts 16-bit components, not bytes; the buffer below holds twice that
				// many bytes.
				nLength = valueStrings.Length;
				// Two bytes per component, written high byte first.
				pAddress = Marshal.AllocHGlobal(valueStrings.Length*2);
				int j=0;
				foreach(string valueStr in valueStrings)
				{
					// Every component must parse as hex and fit in 16 bits. A non-hex part throws,
					// and so does an empty part, as from an empty string or two adjacent dots. A
					// value above FFFF throws an OverflowException. In each case the catch below
					// frees the buffer before rethrowing.
					ushort value = ushort.Parse(valueStr, System.Globalization.NumberStyles.HexNumber);
					Marshal.WriteByte(pAddress, j, (byte)((value >> 8) & 0xFF)); // High-Byte
					Marshal.WriteByte(pAddress, j + 1, (byte)(value & 0xFF)); // Low-Byte
					j += 2;
				}
			}
			catch (Exception)
			{
				// Without this the AllocHGlobal block would be lost, because a constructor that
				// throws hands back no struct on which Dispose could be called.
				if (pAddress != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(pAddress);
					pAddress = IntPtr.Zero;
				}
				throw;
			}
		}

		public void Dispose()
		{
			if (pAddress != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(pAddress);
				pAddress = IntPtr.Zero;
			}
		}
	}



	/// <summary>
	/// These values are written into PEERADDR.nAddressType and passed to native code, so they must
	/// stay 0 and 1.
	/// </summary>
	internal class AddressType
	{
		public static readonly int Absolute = 0;
		public static readonly int Relative = 1;
	}

	/// <summary>
	/// Represents the <see cref="PDU"/> structure
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct PDU
	{
		public IntPtr data;
		public uint nCount;

		/// <summary>
		/// Frees only when data is set, and clears nCount together with it. A PDU whose data is
		/// already zero keeps its count unchanged. data must come from Marshal.AllocHGlobal.
		/// </summary>
		public void Dispose()
		{
			if (data != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(data);
				data = IntPtr.Zero;
				nCount = 0;
			}
		}
	}
	#endregion





	/// <summary>
	/// Imports the API by the Gateway Client .NET Wrapper |.
	/// </summary>
	internal abstract class GatewayClientDll
	{
		#region Callbacks

		/// <summary>
		/// Represents a method that handles the EnumCommDrivers event.
		/// </summary>
		/// <param name="hDriver">Handle to driver that can be used to create a Gateway. </param>
		/// <param name="pGuid">
		/// GUID that uniquely identifies the created type of driver:
		/// GUID_DRIVERTCPIP, GUID_DRIVEREFA, GUID_DRIVERCOMMAPI, GUID_DRIVERPIPES,
		/// GUID_DRIVERSIMCOMAPI or any new (yet unknown) guid derived from the base GUID.
		/// The base GUID contains the hexadecimal number (CB55CD0A01D91122000040B5062C5600) (string representation: CB55CD0A-01D9-1122-0000-40B5062C5600).
		/// In the base GUID the first 4 bytes (big endian) must be replaced by the first 4 byte of the process id of the Gateway process.
		/// </param>
		/// <param name="pstName">Name of the driver (tcpip / tcpip0 / commapi / isdn / pipes / eafv2).</param>
		/// <param name="pParams">Driver connection parameters that are necessary to create a Gateway of this type, 
		/// for example a connection string for IP-based drivers or a COM-Port name for serial drivers.</param> 
		/// <param name="bLast">TRUE: This is the last driver in the list. All previous driver handles are invalid, 
		/// FALSE: still some drivers in the list.</param>
		/// <param name="nMinPingInterval">For driver with PROTO_PING protocol: Minimal ping interval in milliseconds. </param>
		public delegate void EnumCommDriversCallback(
			uint hDriver,
			[In] ref GUID pGuid,
			[In, MarshalAs(UnmanagedType.LPWStr)] string pstName,
			[In] ref PARAMDEFLIST pParams,
			byte bLast,
			int nMinPingInterval);

		/// <summary>
		/// Represents a method that handles the node responses of a search for communication nodes.
		/// </summary>
		/// <param name="dwUser">Asynchronous user data given to the search operation. </param>
		/// <param name="addrTo">Address of this communication node that was returned by the Gateway</param>
		/// <param name="addrParent">Address of the parent node of this communication node, 
		/// or NULL if this node has no parent because it is the root node of this (sub)tree.</param> 
		/// <param name="nMaxChannels">Maximum number of concurrently opened connections for this communication node.</param>
		/// <param name="dwTargetId">Type id of target device</param>
		/// <param name="pstNodeName">(Fieldbus) name of this communication node in this communication subtree</param>
		/// <param name="pstTargetName">Name of the target device.</param>
		public delegate void NodeInfoCallback(
			uint dwUser,
			[In, MarshalAs(UnmanagedType.Struct)] NODEADDR addrTo,
			[In, MarshalAs(UnmanagedType.Struct)] NODEADDR addrParent,
			int nMaxChannels,
			uint dwTargetId,
			[In, MarshalAs(UnmanagedType.LPWStr)] string pstNodeName,
			[In, MarshalAs(UnmanagedType.LPWStr)] string pstTargetName);

		/// <summary>
		/// Represents a method that handles the CT_ResolveAllNodes event of the incremental .
		/// </summary>
		/// <param name="dwUser">Asynchronous user data given to CT_BeginIncrementalResolveAllNodes. </param>
		/// <param name="addrTo">Address of this communication node that was returned by the Gateway</param>
		/// <param name="addrParent">Address of the parent node of this communication node, 
		/// or NULL if this node has no parent because it is the root node of this (sub)tree.</param> 
		/// <param name="nMaxChannels">Maximum number of concurrently opened connections for this communication node, 
		/// as defined in the device configuration. 
		/// This value may also be used for invocations of CT_BeginResolveAllNodes.</param>
		/// <param name="dwTargetType">Now not used!</param> 
		/// <param name="dwTargetId">Type id of target device</param>
		/// <param name="dwTargetVersion">Now not used!</param>
		/// <param name="pstNodeName">(Fieldbus) name of this communication node in this communication subtree</param>
		/// <param name="pstDeviceName">name of the device represents from DDAF(*.xml)-File.</param>
		/// <param name="pstVendorName">vendor name.</param>
		public delegate void  NodeInfoCallback2(
			uint dwUser,
			[In, MarshalAs(UnmanagedType.Struct)] NODEADDR addrTo,
			[In, MarshalAs(UnmanagedType.Struct)] NODEADDR addrParent,
			int nMaxChannels,
			uint dwTargetType,
			uint dwTargetId,
			uint dwTargetVersion,
			[In, MarshalAs(UnmanagedType.LPWStr)] string pstNodeName,
			[In, MarshalAs(UnmanagedType.LPWStr)] string pstDeviceName,
			[In, MarshalAs(UnmanagedType.LPWStr)] string pstVendorName);
		#endregion

		#region Methods Imported from GWClient.dll

		/// <summary>
		/// Gets the current 1.4-GWClientDLL version
		/// </summary>
		[DllImport("GWClient.dll", CharSet=CharSet.Auto, CallingConvention=CallingConvention.StdCall)] 
		public static extern void GetInterfaceVersion(out ushort wMajor, out ushort wMinor);


		//========================= EnumCommDrivers =========================

		/// <summary>
		/// Returns the available and enabled communication drivers. 
		/// </summary>
		/// <param name="pfCallback"> Address of a function that is called for each of the drivers. </param>
		[DllImport("GWClient.dll",  CharSet=CharSet.Auto, CallingConvention=CallingConvention.StdCall)] 
		public static extern void EnumCommDrivers(EnumCommDriversCallback pfCallback);

		/// <summary>
		///  	Initializes the Gateway Client DLL. Must be called before any other functions that start a gateway connection.
		/// </summary>
		/// <returns><b>0</b> for success, &lt;0 for error, <b>6178</b> for erro ALRDY_INITIALIZED.</returns>
		[DllImport("GWClient.dll",   CharSet=CharSet.Auto, CallingConvention=CallingConvention.StdCall)] 
		public static extern int MainClientInit();

		/// <summary>
		/// Cleans up the Gateway Client DLL after gateway connections have been closed.
		/// </summary>
		/// <returns><b>0</b> for success, &lt;0 for error.</returns>
		[DllImport("GWClient.dll",   CharSet=CharSet.Auto, CallingConvention=CallingConvention.StdCall)] 
		public static extern int MainClientExit();

		//==================== begin/EndConnectGateway  ======================

		/// <summary>
		/// Starts the process of establishing a new connection between the communication DLL and the communication Gateway.
		/// </summary>
		/// <param name="hDriver">Handle of a communication driver (as returned by <see cref="GatewayClientDll.EnumCommDriversCallback"/>).</param>
		/// <param name="nNumParams">Numer of connection parameters in the array <paramref name="pParams"/>. Must correspond to the parameters of the <paramref name="hDriver"/>.</param>
		/// <param name="pParams">Array of connection parameters that are required for the selected driver.</param>
		/// <param name="phGateway">Returns the Gateway handle if this method returns success (the result of the async operation is ERROR_SUCCESS).</param>
		/// <param name="pAsyncRes">Address of a user-allocated ASYNCRESULT structure. This function initializes this structure before returning the function. The pIAsyncResult element must point to an interface with IUnknown methods. From this interface the pending operation can be tested and its result can be accessed.</param>
		/// <returns>ERROR_SUCCESS if an operation has been started, <br/>negative value of type ERROR if an error occurred, in this case the pAsyncResult structure is invalid.</returns>
		/// <remarks>If a connection to a gateway could not be setup. As a first step, the communication DLL must know the connection parameters of the Gateway. For this task, the NetworkService on Windows CE and the Gateway.exe and Gateway.conf on other platforms have fixed locations for searching this information. If the serach failes, the driver can have a built-in location to search for the Gateway (that makes a combined connection, e.g. Serial+IP).</remarks>
		[DllImport("GWClient.dll", CallingConvention=CallingConvention.StdCall)]
		public static extern int BeginConnectToGateway(
			uint hDriver,
			int nNumParams,
			[In, MarshalAs(UnmanagedType.LPArray)] PARAMETER[] pParams,
			out uint phGateway,
			ref ASYNCRESULT pAsyncRes);

		/// <summary>
		/// Returns the result of a connect operation started with <see cref="GatewayClientDll.BeginConnectToGateway"/>.
		/// </summary>
		/// <param name="pAsyncResult">Pointer to a structure that was obtained from the <see cref="GatewayClientDll.BeginConnectToGateway"/> function.</param>
		/// <param name="phGateway">Returns the handle that represents the gateway connection.</param>
		/// <returns><b>0</b> for success, or a negative value of ERROR for error.</returns>
		[DllImport("GWClient.dll",  CallingConvention=CallingConvention.StdCall)]
		public static extern int EndConnectToGateway(
			ref ASYNCRESULT pAsyncResult,
			ref uint phGateway);


		/// <summary>
		/// Closes the gateway connection.
		/// </summary>
		/// <param name="hGateway">Handle that represents the gateway connection, as returned by <see cref="GatewayClientDll.EndConnectToGateway"/>.</param>
		/// <returns><b>0</b> for success and &lt;0 for error.</returns>
		[DllImport("GWClient.dll",  CallingConvention=CallingConvention.StdCall)]
		public static extern int DisconnectFromGateway(uint hGateway);

		//========================= BeginIncrementalResolveAllNodes =========================
		/// <summary>
		/// Starts an incremental (all online devices) search of all communication nodes, starting with the addressed communication node. 
		/// </summary>
		/// <param name="hGateway">Gateway connection that should be used to search the communication node.</param>
		/// <param name="dwUser">Asynchronous user data that is given to the callback for later identification of the associated response.</param>
		/// <param name="pfCallback">Callback function pointer that is invoked for every response that is received from a communication node.</param>
		/// <param name="pAsyncRes">Pointer to a user-allocated structure where this function stores the result.</param>
		/// <returns></returns>
		[DllImport("GWClient.dll", CallingConvention=CallingConvention.StdCall)]
		public static extern int BeginIncrementalResolveAllNodes(
			uint hGateway,
			uint dwUser,
			NodeInfoCallback pfCallback,
			ref ASYNCRESULT pAsyncRes);

		/// <summary>
		/// Starts an incremental search of all communication nodes, starting with the addressed communication node. 
		/// </summary>
		/// <param name="hGateway">Gateway connection that should be used to search the communication node.</param>
		/// <param name="dwUser">Asynchronous user data that is given to the callback for later identification of the associated response.</param>
		/// <param name="pfCallback2">Callback function pointer that is invoked for every response that is received from a communication node.</param>
		/// <param name="pAsyncRes">Pointer to a user-allocated structure where this function stores the result.</param>
		/// <returns></returns>
		[DllImport("GWClient.dll", CallingConvention=CallingConvention.StdCall)]
		public static extern int BeginIncrementalResolveAllNodes2(
			uint hGateway,
			uint dwUser,
			NodeInfoCallback2 pfCallback2,
			ref ASYNCRESULT pAsyncRes);

		/// <summary>
		/// Gets the result of a previously started CT_BeginIncrementalResolveAllNodes operation
		/// </summary>
		/// <param name="pAsyncResult">Pointer to a user-allocated structure where this function stores the result.</param>
		/// <returns>ERROR_SUCCESS for success, or a negative value of type ERROR a for error.</returns>
		[DllImport("GWClient.dll", CallingConvention=CallingConvention.StdCall)]
		public static extern int EndIncrementalResolveAllNodes(ref ASYNCRESULT pAsyncResult);

		//========================= BeginIncrementalResolveName =========================
		/// <summary>
		/// Starts a search for a communication node by its logical name. The search is limited to the subnet of the gateway. 
		/// </summary>
		/// <param name="stNodeName"> Pointer to a null-terminated string that contains the expected network node name.</param>
		/// <param name="hGateway">Gateway connection that should be used to search the communication node.</param>
		/// <param name="dwUser">Asynchronous user data that is given to the callback for later identification of the associated response.</param>
		/// <param name="pfCallback">Callback function pointer that is invoked for every response that is received from a communication node.</param>
		/// <param name="pAsyncRes">Pointer to a user-allocated structure where this function stores the result.</param>
		/// <returns>ERROR_SUCCESS for success, or a negative value of type ERROR a for error.</returns>
		[DllImport("GWClient.dll", CallingConvention=CallingConvention.StdCall)]
		public static extern int BeginIncrementalResolveName(
			[MarshalAs(UnmanagedType.LPWStr)] string stNodeName,
			uint hGateway,
			uint dwUser,
			NodeInfoCallback pfCallback,
			ref ASYNCRESULT pAsyncRes);

		/// <summary>
		/// Gets the result of a search for a communication node by its logical name (started by incremental CT_BeginIncrementalResolveName).
		/// </summary>
		/// <param name="pAsyncResult">Pointer to a user-allocated structure where this function stores the result.</param>
		/// <returns>ERROR_SUCCESS for success, or a negative value of type ERROR for error.</returns>
		[DllImport("GWClient.dll", CallingConvention=CallingConvention.StdCall)]
		public static extern int EndIncrementalResolveName(ref ASYNCRESULT pAsyncResult);

		//========================= BeginOpenChannel =========================

		/// <summary>
		/// Starts the process of establishing a new logical connection between the communication DLL and the communication Gateway. 
		/// </summary>
		/// <param name="hGateway">Handle that represents a gateway connection, as returned by <see cref="GatewayClientDll.BeginConnectToGateway"/>.</param>
		/// <param name="addrTo"> Address of the communication node where the channel should be opened. May contain only one component. 
		/// The Gateway will add more components to NODE_ADDR before passing it along the route.</param>
		/// <param name="qosChannel">Desired quality of service parameters for the channel.</param>
		/// <param name="phChannel">Returns the channel handle if this method returns success (the result of the async operation is ERROR_SUCCESS).</param>
		/// <param name="pdwCommBufferSize">Receives the maximum size of the buffers that can be exchanged with <see cref="GatewayClientDll.BeginSendRequest"/> through this channel.</param>
		/// <param name="pbyTargetByteOrder">
		/// Returns the target device’s internal data format: 
		/// <list type="bullet">
		/// <item>01 the exchanged data is in high-byte-first order (like IP). </item>
		/// <item>02 the exchanged data is in low-byte-first order (as used by INTEL processors). </item>
		/// </list>
		/// You usually do not need to convert any contents of requests and responses, but the byte order can be helpful 
		/// if the application protocol exchanges memory addresses, or register mask contents. 
		/// Currently the ElreVia Gateway only supports big-endian communication. </param>
		/// <param name="pAsyncRes">Pointer to a user-allocated structure where this function stores the result.</param>
		/// <returns>ERROR_SUCCESS if an operation has been started, <br/>negative value of type ERROR if an error occurred, in this case the pAsyncResult structure is invalid.</returns>
		[DllImport("GWClient.dll", CallingConvention=CallingConvention.StdCall)]
		public static extern int BeginOpenChannel(
			uint hGateway,
			[In, MarshalAs(UnmanagedType.Struct)] NODEADDR addrTo,
			[In, MarshalAs(UnmanagedType.Struct)] CHANNELQOS qosChannel,
			out uint phChannel,
			out uint pdwCommBufferSize,
			out byte pbyTargetByteOrder, 
			ref ASYNCRESULT pAsyncRes);

		/// <summary>
		/// Variant of BeginOpenChannel that addresses the node with a PEERADDR instead of a
		/// NODEADDR. The buffer behind addrTo.pAddress belongs to the caller's PEERADDR and must
		/// stay allocated at least until this call returns.
		/// </summary>
		[DllImport("GWClient.dll", CallingConvention=CallingConvention.StdCall)]
		public static extern int BeginOpenChannel2(
			uint hGateway,
			[In, MarshalAs(UnmanagedType.Struct)] PEERADDR addrTo,
			[In, MarshalAs(UnmanagedType.Struct)] CHANNELQOS qosChannel,
			out uint phChannel,
			out uint pdwCommBufferSize,
			out byte pbyTargetByteOrder, 
			ref ASYNCRESULT pAsyncRes);
		/// <summary>
		/// Returns the result of a communication node lookup operation started with BeginOpenChannel.
		/// </summary>
		/// <param name="pAsyncRes"> Pointer to a structure that was obtained from the BeginOpenChannel function.</param>
		/// <param name="phChannel">Returns the handle that represents the opened communication channel.</param>
		/// <param name="pdwCommBufferSize"> Receives the maximum size of the buffers that can be exchanged with BeginSendRequest through this channel.</param>
		/// <param name="pbyTargetByteOrder"> 
		/// Returns the target device’s internal data format:
		/// <list type="bullet">
		/// <item> 01 the exchanged data is in high-byte-first order (like IP). </item>
		/// <item> 02 the exchanged data is in low-byte-first order (as used by INTEL processors). </item>
		/// </list>
		/// You usually do not need to convert any contents of requests and responses, but 
		/// the byte order can be helpful if the application protocol exchanges memory addresses, 
		/// or register mask contents. 
		/// Currently the ElreVia Gateway only supports big-endian communication.
		/// </param>
		/// <returns></returns>
		[DllImport("GWClient.dll",  CallingConvention=CallingConvention.StdCall)]
		public static extern int EndOpenChannel(
			ref ASYNCRESULT pAsyncRes, 
			out uint phChannel,
			out uint pdwCommBufferSize, 
			out byte pbyTargetByteOrder);



		//================================ BeginSendRequest  ================================

		/// <summary>
		/// Starts the process of sending a request to and receiving the result from the target over the given channel. 
		/// This operation is performed asynchronously and EndSendRequest should always be called to free resources 
		/// even though this method may return an error code (other than ERROR_PENDING). 
		/// </summary>
		/// <param name="hGateway">Handle that represents a gateway connection, as returned by <see cref="GatewayClientDll.BeginConnectToGateway"/>.</param>
		/// <param name="hChannel">Handle that represents a communication channel, as returned by <see cref="GatewayClientDll.EndOpenChannel"/>.</param>
		/// <param name="pduRequest">Buffer containing the request data. The length of the buffer must not be greater than <see cref="PDU.nCount"/>.</param>
		/// <param name="ppduResponse">Callers can provide a buffer or leave it up to the DLL to allocate memory.<ul>
		/// <li>If <see cref="PDU.data"/> is 0, then the DLL will create a buffer to contain the response and set <see cref="PDU.data"/> to the buffer address.</li>
		/// <li>Otherwise <see cref="PDU.data"/> must contain a pointer to a buffer of at least nCount bytes where the response data can be saved.</li>
		/// </ul></param>
		/// <param name="pAsyncRes">Pointer to a user-allocated structure where this function stores the result.</param>
		/// <returns>ERROR_PENDING if an operation has been started or one of the ERROR codes if no operation has been started.</returns>
		[DllImport("GWClient.dll",  CallingConvention=CallingConvention.StdCall)]
		public static extern int BeginSendRequest(
			uint hGateway,
			uint hChannel,
			PDU pduRequest, 
			ref PDU ppduResponse,
			ref ASYNCRESULT pAsyncRes);

		/// <summary>
		/// Returns the result of a request operation started with <see cref="GatewayClientDll.BeginSendRequest"/>.
		/// </summary>
		/// <param name="pAsyncRes">Pointer to a structure that was obtained from the BeginSendRequest function.</param>
		/// <param name="ppduResp"> 
		/// Pointer to a user-allocated PDU structure that contains the response data or NULL. If no structure is available or the response data is 
		/// longer than nCount then the structure is initialized to contain a pointer to the response data which must be freed by the caller with GWMemFree. 
		/// </param>
		/// <returns></returns>
		[DllImport("GWClient.dll",  CallingConvention=CallingConvention.StdCall)]
		public static extern int EndSendRequest(
			ref ASYNCRESULT pAsyncRes,
			ref PDU ppduResp);


		//================================ GetRequestStatus  ================================

		/// <summary>
		/// Gets the current state of a pending PDU request. 
		/// </summary>
		/// <param name="pAsyncRes">Pointer to a structure that was obtained from the BeginSendRequest function.</param>
		/// <param name="pwStatus">Pointer to a status value that gives information how a request is currently handled.</param>
		/// <param name="pbyScalingFactor">
		/// Pointer to a progress bar scaling factor, the predefined progress bar could adjust the real length by nItemsComplete*<paramref name="pbyScalingFactor"/>.
		/// Returns 0 in case of an Ethernet service, it is not used in this case.
		/// </param>
		/// <param name="pnItemsComplete">Pointer to the number of transferred data units (0..nTotalItems). </param>
		/// <param name="pnTotalItems">Pointer to the total number of data units to be transferred. </param>
		/// <returns>ERROR.SUCCESS on success. In case the request could not be found, an error code is returned.</returns>
		[DllImport("GWClient.dll",  CallingConvention=CallingConvention.StdCall)]
		public static extern int GetRequestStatus(
			ref ASYNCRESULT pAsyncRes, 
			out ushort pwStatus, 
			out byte pbyScalingFactor, 
			out int pnItemsComplete, 
			out int pnTotalItems);

		//================================ BeginCloseChannel  ================================

		/// <summary>
		/// Starts the process of closing a logical communication channel between the communication DLL
		/// and the communication Gateway.
		/// </summary>
		/// <param name="hGateway">Handle that represents a channel connection, as returned by <see cref="GatewayClientDll.BeginConnectToGateway"/></param>
		/// <param name="hChannel">Handle that represents the channel to close, as returned by <see cref="GatewayClientDll.EndOpenChannel"/>.</param>
		/// <param name="pAsyncRes">Pointer to a user-allocated structure where this function stores the result.</param>
		/// <returns></returns>
		[DllImport("GWClient.dll", CallingConvention=CallingConvention.StdCall)]
		public static extern int BeginCloseChannel(
			uint hGateway,
			uint hChannel,
			ref ASYNCRESULT pAsyncRes);

		/// <summary>
		/// Gets the result of a channel close operation that was started by <see cref="GatewayClientDll.BeginCloseChannel"/>.
		/// </summary>
		/// <param name="pAsyncRes">Pointer to a structure that was obtained from the BeginCloseChannel function.</param>
		/// <returns>ERROR.SUCCESS if the function was successful.</returns>
		[DllImport("GWClient.dll", CallingConvention=CallingConvention.StdCall)]
		public static extern int EndCloseChannel(
			ref ASYNCRESULT pAsyncRes);


		//===================================== BeginResolveBlockDriverAddress===================================== 
		/// <summary>
		///  Starts a search for all communication nodes that can be reached with the addressed block driver. 
		/// </summary>
		/// <param name="byBlkDrvType">Expected block driver types</param>
		/// <param name="byBlkDrvFlags">Block driver special settings</param>
		/// <param name="byAddrBitLength">Bit length for which the search should be done for (0=all length allowed)</param>
		/// <param name="byAddress">Pointer to the array containing the searched address. </param>
		/// <param name="hGateway">Gateway connection that should be used to search the communication node.</param>
		/// <param name="dwUser">Asynchronous user data that is given to the callback for later identification of the associated response.</param>
		/// <param name="pfCallback">Callback function pointer that is invoked for every response that is received from a communication node.</param>
		/// <param name="pAsyncRes">Pointer to a user-allocated structure where this function stores the result. If this operation is not successful, the content of this structure is undefined.</param>
		/// <returns>ERROR_SUCCESS if an operation has been started, negative values of type ERROR if an error occurred, in this case the paAsyncResult structure is invalid.</returns>
		[DllImport("GWClient.dll", CallingConvention=CallingConvention.StdCall)]
		public static extern int BeginResolveBlockDriverAddress(
			byte byBlkDrvType,
			byte byBlkDrvFlags,
			byte byAddrBitLength,
			[MarshalAs(UnmanagedType.LPArray)] byte[] byAddress,
			uint hGateway,
			uint dwUser,
			NodeInfoCallback2 pfCallback,
			ref ASYNCRESULT pAsyncRes);

		/// <summary>
		/// Gets the result of a search for all communication nodes that can be reached with the addressed block driver
		/// </summary>
		/// <param name="pAsyncResult">Pointer to a structure that was obtained from the BeginResolveBlockDriverAddress's pAsyncRes parameter.</param>
		/// <returns>ERROR_SUCCESS for success, or a negative value of type ERROR a for error.</returns>
		[DllImport("GWClient.dll", CallingConvention=CallingConvention.StdCall)]
		public static extern int EndResolveBlockDriverAddress(
			ref ASYNCRESULT pAsyncResult);
		//===================================== BeginResolveAddress =====================================
		/// <summary>
		/// Starts a search for a communication node by its address. This call is for example used to perform a ping of a communication node.
		/// </summary>
		/// <param name="byAddrComponentLength">
		/// Number of bytes to which the 'address' parameter points to (address component can consist of 2*'n' 4bit-nibbles).
		/// </param>
		/// <param name="byAddress">Pointer to the array containing the searched communication address</param>
		/// <param name="hGateway">Gateway connection that should be used to search the communication node.</param>
		/// <param name="dwUser">Asynchronous user data that is given to the callback for later identification of the associated response.</param>
		/// <param name="pfCallback">Callback function pointer that is invoked for every response that is received from a communication node.</param>
		/// <param name="pAsyncRes">Pointer to a user-allocated structure where this function stores the result.</param>
		/// <returns>ERROR_SUCCESS for success, or a negative value of type ERROR a for error.</returns>
		[DllImport("GWClient.dll", CallingConvention=CallingConvention.StdCall)]
		public static extern int BeginResolveAddress(
			byte byAddrComponentLength,
			[MarshalAs(UnmanagedType.LPArray)] byte[] byAddress,
			uint hGateway,
			uint dwUser,
			NodeInfoCallback2 pfCallback,
			ref ASYNCRESULT pAsyncRes);

		/// <summary>
		/// Gets the result of a search for a communication node by its address
		/// </summary> 
		/// <param name="pAsyncResult">Pointer to a structure that was obtained from the BeginResolveAddress's pAsyncRes parameter.</param>
		/// <returns>ERROR_SUCCESS for success, or a negative value of type ERROR a for error.</returns>
		[DllImport("GWClient.dll", CallingConvention=CallingConvention.StdCall)]
		public static extern int EndResolveAddress(
			ref ASYNCRESULT pAsyncResult);

		#endregion
	}


}
