using System;
using System.Runtime.InteropServices;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.OnlineManager
{
	/// Low structs of the GatewayClient.Dll
	///
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	struct PARAMETER
	{
		public uint dwParamId;
		public uint dwType;
		public IntPtr pValue;

		/// <summary>
		/// pValue must come from Marshal.AllocHGlobal. Because this is a struct, Dispose clears
		/// only the copy it is called on; other copies still hold the freed pointer.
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

	/// definition of a parameter list 
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct PARAMLIST
	{
		public int nNumParams;	// number of parameters in the paramsList

		// array of parameter lengths and pointers to these requests and
		// responses
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
                public PARAMETER[] paramsList;

		public void Dispose()
		{
			if (paramsList != null)
			{
				for (int i = 0; i < nNumParams; i++)
					paramsList[i].Dispose();
			}
		}
	}

	/// A node address is the source and destination address of many
	/// functions of the GatewayClient DLL.  Generally, it can be
	/// relative or absolute.
	[StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
	struct NODEADDR : IDisposable
	{
		public IntPtr address; // pointer to the address buffer
		public ushort usLength; // length of the address section

		public void Dispose()
		{
			if (address != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(address);
				address = IntPtr.Zero;
			}
		}
	}

	/// A peer address is the source and destination address of some
	/// functions of the GatewayClient DLL.  Generally, it can be
	/// relative or absolute.
	[StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
	struct PEERADDR :IDisposable
	{
		/// <summary>
		/// Holds AddressType.Absolute or AddressType.Relative.
		/// </summary>
		public int nAddressType;	// handling the address type
		public int nAddressOffset;  // offset for get the address   
		public int nLength;         // number of address elements
		public IntPtr pAddress;	    // pointer to the target address
	
		public void Dispose()
		{
			if (pAddress != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(pAddress);
				pAddress = IntPtr.Zero;
			}
		}
	}

	/// AddressType values for targets to be represented relative to the local
	/// gateway
	class AddressType
	{
		// absolute target address as NODEADDR format
		public static readonly int Absolute = 0;

		public static readonly int Relative = 1;
	}

	/// A PDU descriptor contains pointers to the request and
	/// response data buffers, plus associated length information.
	/// There may be multiple requests or responses in the same buffer.
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	struct PDU
	{
		public IntPtr data;	// data buffer
		public uint nCount;	// number of PDU

		/// <summary>
		/// nCount is reset together with data, so a disposed PDU reads as empty.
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

} // END Namespace
