using System;
using System.IO;
using System.Runtime.InteropServices;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.DefaultGatewayClient
{
	/// <summary>
	/// The result codes of the gateway client library.
	/// </summary>
	public enum ERROR : int
	{
		Ok = 0,
		Failed = 1,
		Timeout = 5,
		Pending = 10,

		NetFailed = 256,
		NetNotConnected = 257,
		NetMsgSize = 258,
		NetNoRoute = 259,
		NetTimeout = 260,
		NetPkgInvalid = 261,
		NetProtocolid = 262,
		CHSTimeout = 386,
		CHSNumChannels = 391,
		CHCChInvalid = 417,
		CHCTimeout = 418,
		CHCClosed = 424,
		GWInvalidConn = 456,

		// Other names of Ok that the callers use.
		OK = Ok,
		Success = Ok,
	}

	/// <summary>
	/// Called by the library when an asynchronous operation has finished.
	/// </summary>
	internal delegate void PFASYNCCALLBACK(ref ASYNCRESULT pAsyncRes);

	/// <summary>
	/// The state of an asynchronous operation of the library: the caller's data and callback, and
	/// the request id that the library gives the operation.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct ASYNCRESULT
	{
		public IntPtr pUser;
		[MarshalAs(UnmanagedType.FunctionPtr)]
		public PFASYNCCALLBACK pfCallback;
		public uint ulEvent;
		public uint ulRequestId;
	}

	/// <summary>
	/// A parameter of a communication driver: its name, id, type and default value.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	internal struct PARAMETERDEFINITION
	{
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
		public string name;
		public uint dwParamId;
		public uint dwType;
		public IntPtr pDefaultValue;
	}

	/// <summary>
	/// The parameter definitions of a driver: nNumParams PARAMETERDEFINITIONs at pParams.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct PARAMDEFLIST
	{
		public int nNumParams;
		public IntPtr pParams;
	}

	/// <summary>
	/// The quality of service asked for a channel.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	internal struct CHANNELQOS
	{
		public uint dwCommBufferSize;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
		public string stChannelName;
	}

	/// <summary>
	/// The description of a driver parameter, read from the library's definition. The default
	/// value has the type that BuildParamsList writes back for the parameter type.
	/// </summary>
	internal class GatewayParamDescription : IGatewayParamDescription2
	{
		private long _lId;
		private string _stName;
		private ParamType _type;
		private object _default;
		private bool _bReadOnly;

		internal GatewayParamDescription(ref PARAMETERDEFINITION paramDef)
		{
			_lId = paramDef.dwParamId;
			_stName = paramDef.name;
			_type = (ParamType)paramDef.dwType;
			_default = ReadValue(paramDef.pDefaultValue, _type);
		}

		private static object ReadValue(IntPtr pValue, ParamType type)
		{
			if (pValue == IntPtr.Zero)
				return null;
			switch (type)
			{
				case ParamType.ParamInteger: return Marshal.ReadInt32(pValue);
				case ParamType.ParamDWord: return (uint)Marshal.ReadInt32(pValue);
				case ParamType.ParamShort: return Marshal.ReadInt16(pValue);
				case ParamType.ParamUnsignedShort: return (ushort)Marshal.ReadInt16(pValue);
				case ParamType.ParamChar: return Marshal.ReadByte(pValue);
				case ParamType.ParamSignedChar: return (sbyte)Marshal.ReadByte(pValue);
				case ParamType.ParamBool: return Marshal.ReadInt32(pValue) != 0;
				case ParamType.ParamAnsiStringSz: return Marshal.PtrToStringAnsi(pValue);
				case ParamType.ParamUnicodeStringSz: return Marshal.PtrToStringUni(pValue);
				default: return null;
			}
		}

		public long Id
		{
			get { return _lId; }
		}

		public string Name
		{
			get { return _stName; }
		}

		public ParamType ParamType
		{
			get { return _type; }
		}

		public object Default
		{
			get { return _default; }
		}

		public bool ReadOnly
		{
			get { return _bReadOnly; }
			set { _bReadOnly = value; }
		}
	}

	/// <summary>
	/// A request written into a buffer of the native heap, which the library reads; Close frees it.
	/// </summary>
	internal unsafe class NativeHeapOutStream : UnmanagedMemoryStream
	{
		private IntPtr _buffer;

		internal NativeHeapOutStream(int nCapacity)
		{
			_buffer = Marshal.AllocHGlobal(nCapacity);
			Initialize((byte*)_buffer, 0, nCapacity, FileAccess.ReadWrite);
		}

		internal IntPtr Buffer
		{
			get { return _buffer; }
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (_buffer != IntPtr.Zero)
				Marshal.FreeHGlobal(_buffer);
			_buffer = IntPtr.Zero;
		}
	}

	/// <summary>
	/// A reply in a buffer of the native heap that the stream takes over; Close frees it.
	/// </summary>
	internal unsafe class NativeHeapInStream : UnmanagedMemoryStream
	{
		private IntPtr _buffer;

		internal NativeHeapInStream(IntPtr buffer, int nLength)
			: base((byte*)buffer, nLength)
		{
			_buffer = buffer;
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (_buffer != IntPtr.Zero)
				Marshal.FreeHGlobal(_buffer);
			_buffer = IntPtr.Zero;
		}
	}
}
