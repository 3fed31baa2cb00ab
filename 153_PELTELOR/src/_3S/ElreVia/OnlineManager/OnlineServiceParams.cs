using System;
using System.Runtime.InteropServices;

namespace PELTELOR.ElreVia.OnlineManager
{
	#region enum definitions

	/// <summary>
	/// Serves as a size constant. Buffers sized from it hold MaxLength + 1 = 20 characters, one of
	/// them the terminating null.
	/// </summary>
	internal enum CHANNELNAME : int
	{
		MaxLength = 19,
	};

	internal enum EMonitoringServiceCmd : int
	{
		ERead,
		EWrite,
		EForce,
	};

	internal enum EByteProgMode : int
	{
		ModeAddr,
		ModeWrite,
		ModeRead,	
	};

	internal enum EExpressionType : int
	{
		LValue,
		LValueBit,
		PropertyCall,
		IoParameter,
	};

	internal enum GlobalReplyTags : int
	{
		/// <summary>
		/// 65407 is 0xFF7F. The same number appears as an error tag in several command tag enums.
		/// </summary>
		TAG_ERROR = 65407,
		TAG_EXTERROR_INFO = 65406,
		TAG_USER_NOTIFY = 65405,
		TAG_SERVICE_RESULT = 1,
	};


	/// <summary>
	/// Codes come in ranges: general 0 to 33, network from 256, service 288, client 320, channel
	/// server 385 to 400, channel client 417 to 426, gateway 448 to 456, layer 7 768 to 770,
	/// application from 1280.
	/// </summary>
	public enum ERROR : int
	{
		Ok				= 0,
		Failed			= 1,
		Parameter		= 2,
		NotInitialized	= 3,
		Version			= 4,
		Timeout			= 5,
		NoBuffer		= 6,

		Pending			= 10,
		NumPending		= 11,
		NotImplemented	= 12,
		InvalidId		= 13,
		Overflow		= 14,
		BufferSize = 15,
		NoObject = 16,
		NoMemory = 17,
		Duplicate = 18,
		MemoryOverwrite = 19,
		InvalidHandle = 20,
		EndOfObject = 21,
		NoChange = 22,
		InvalidInterface = 23,
		NotSupported = 24,
		NoAccessRights = 25,
		OutOfLimits = 26,
		EntriesRemaining = 27,
		InvalidSessionId = 28,
		Exception				= 29,
		SignatireMismatch		= 30,
		VersionMismatch			= 31,
		TypeMismatch			= 32,
		IdMismatch				= 33,

		NetFailed				= 256,
		NetNotConnected			= 257,
		NetMsgSize				= 258,
		NetNoRoute				= 259,
		NetTimeout				= 260,
		NetPkgInvalid			= 261,
		NetProtocolid			= 262,
		SvcPkgInvalid			= 288,
		ClntPkgInvalid			= 320,
		CHSChInvalid			= 385,
		CHSTimeout				= 386,
		CHSProtocol				= 387,
		CHSChecksum				= 388,
		CHSModeHost				= 389,
		CHSModePeer				= 390,
		CHSNumChannels			= 391,
		CHSClosed				= 392,
		CHSMessageSize			= 393,
		CHSNotServer			= 400,
		CHCChInvalid			= 417,
		CHCTimeout				= 418,
		CHCProtocol				= 419,
		CHCChecksum				= 420,
		CHCModeHost				= 421,
		CHCModePeer				= 422,
		CHCNumChannels			= 423,
		CHCClosed				= 424,
		CHCMessagesize			= 425,
		CHCNoChBuffer			= 426,
		GWInvalidPkg			= 448,
		GWProtocol				= 449,
		GWVersion				= 450,
		GWNoAuthmodule			= 451,
		GWUnknownCmd			= 452,
		GWReqCanceled			= 453,
		GWReqUnknown			= 454,
		GWCancelFailed			= 455,
		GWInvalidConn			= 456,

		L7TagMissing			= 768,
		L7UnknownCmdGrp			= 769,
		L7UnknownCmd			= 770,
  
		AppExists = 1280,
		AppNotCreated = 1281,
		AppInvalidSessionid = 1282,
		AppInvalidDataId = 1283,
		AppNotLoaded = 1284,
		AppNoSessionId = 1285,
		AppUnresolvedReference = 1286,
		AppSignatureMismatch = 1287,
		AppLoadRetainDataFailed = 1288,
		/// <summary>
		/// 1289 to 1291 have no member. Such codes still cast to ERROR but have no name.
		/// </summary>
		AppCreateBootprojectFailed = 1292,
		AppBPConditionTooComplex = 1293,
		AppBPBreakpointNotSet = 1294,
		// Other names of Ok that the callers use.
		OK = Ok,
		SUCCESS = Ok,
		Success = Ok,
		NoError = Ok,
	};

	#endregion

	#region Struct definitions

	#region service structs

	/// <summary>
	/// Strings are stored inline as UTF-16. 20 characters take 40 bytes, so the struct is 4 + 40 =
	/// 44 bytes, and longer names are cut to 19 characters.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	internal struct CHANNELQOS
	{
		public uint dwCommBufferSize;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = (int)CHANNELNAME.MaxLength + 1)]
		public string stChannelName;
	}

	/// <summary>
	/// Field order is the byte order on the wire. Four ushorts and two UInt32s give 16 bytes with
	/// no padding.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct SERVICEHEADER
    {
        /// <summary>
        /// Set to 0x0001 (PROTOCOLID_CSTREAM1V3)
        /// </summary>
        public ushort usProtocolId;
        /// <summary>
        /// Length of this header in bytes
        /// </summary>
        public ushort usHeaderLength;
        /// <summary>
        /// Identifies a command
        /// </summary>
        public ushort usCmdGroup;
        /// <summary>
        /// Identifies the service inside a command group
        /// </summary>
        public ushort usSubCmd;
        /// <summary>
        /// Session handle
        /// </summary>
        public UInt32 uiSessionId;
        /// <summary>
        /// Size of payload data after the header
        /// </summary>
        public UInt32 uiContentLength;
	}

	#endregion

	/// <summary>
	/// Callback for the asynchronous service functions.
	/// </summary>
	/// <param name="pAsyncRes">Asynchronous result.</param>
	internal delegate void PFASYNCCALLBACK(ref ASYNCRESULT pAsyncRes);

	/// <summary>
	/// Asynchoronous result structs for the service functions.
	/// </summary>
	/// <param name="pUser">Independent user data.</param>
	/// <param name="pfCallback">Callback procedure.</param>
	/// <param name="ulEvent">Event.</param>
	/// <param name="ulRequestId">Request id.</param>
	internal struct ASYNCRESULT
	{
		/// <summary>
		/// There is no StructLayout attribute, but C# structs default to sequential layout.
		/// </summary>
		public IntPtr pUser;
		/// <summary>
		/// The delegate is passed to native code as a function pointer. It must stay reachable
		/// while native code may still call it, or the garbage collector can free it.
		/// </summary>
		[MarshalAs(UnmanagedType.FunctionPtr)] 
		public PFASYNCCALLBACK pfCallback;
		public uint ulEvent;
		public uint ulRequestId;
	}

	/// <summary>
	/// Device parameter definition struct.
	/// </summary>
	/// <param name="name">Name of parameter.</param>
	/// <param name="dwParamId">Id of the parameter.</param>
	/// <param name="dwType">Parameter type.</param>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct PARAMETERDEFINITION
	{
		/// <summary>
		/// Same 20-character inline buffer as CHANNELQOS: 40 bytes plus two uints, 48 bytes in all.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = (int)CHANNELNAME.MaxLength + 1)]
		public string name;
		public uint dwParamId;
		public uint dwType;
	}

	/// <summary>
	/// Device parameter list struct.
	/// </summary>
	/// <param name="nNumParams">Number of params.</param>
	/// <param name="pParams">Parameter list.</param>
	public struct PARAMDEFLIST
	{
		public int nNumParams;
		/// <summary>
		/// A raw pointer, so the marshaller does not convert the list. nNumParams gives its length.
		/// </summary>
		public IntPtr pParams;
	}

	/// <summary>
	/// Device driver information structure.
	/// </summary>
	/// <param name="hDriver">Refers to driver.</param>
	/// <param name="guid">Global unique identifier </param>
	/// <param name="stName">Device driver name.</param>
	/// <param name="paramDefs">List of parameter definitions (GetTargetIdent Params)</param>
	public struct COMMDRVINFO
	{
		public uint				hDriver;
		public PInvoke.GUID		guid;
		/// <summary>
		/// Marshaled as a pointer to a null-terminated UTF-16 string, not as an inline buffer.
		/// </summary>
		[MarshalAs(UnmanagedType.LPWStr)]
		public string			stName;
		public PARAMDEFLIST		paramDefs;
	}

	#endregion
}
