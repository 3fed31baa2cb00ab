using System;

namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
	/// <summary>
	/// The constants of the FDT communication through which the part reaches DP slaves online.
	/// </summary>
	public abstract class ProfibusFDTConstants
	{
		protected ProfibusFDTConstants()
		{
		}

		/// <summary>The FDT communication manager's asynchronous service channel.</summary>
		public static readonly Guid FTD_GUID = new Guid("{3D8C8972-DE43-4457-9EBD-4BA59F2AC6B0}");
	}

	/// <summary>
	/// The service types of a DP-V1 read or write (the request type, its response one more).
	/// </summary>
	internal enum ProfibusServices : byte
	{
		READREQUEST = 0,
		READRESPONSE = 1,
		WRITEREQUEST = 2,
		WRITERESPONSE = 3
	}

	/// <summary>
	/// A DP-V1 service to a slave (a record by slot and index, or its diagnosis): the request's
	/// fields and, after the reply, its data and error code. Records longer than one packet go in
	/// packets of byPacketSize bytes at uiPacketOffset.
	/// </summary>
	internal class ProfibusService
	{
		internal byte byServiceType;
		internal byte byBusAddress;
		internal byte byApi;
		internal byte bySlot;
		internal byte byIndex;
		internal ushort uiCompleteDataSize;
		internal ushort uiPacketOffset;
		internal byte byPacketSize;
		internal byte[] abyData;
		internal byte[] abyErrorCode;
	}

	/// <summary>The state request of a DP master (DP-V0): its reply is the master's state.</summary>
	internal class ProfibusMasterServiceDPV0
	{
		internal byte byServiceType;
		internal byte ProfibusMasterState;
	}

	/// <summary>A DP-V1 master service to a slave by bus address, answered with an error code.</summary>
	internal class ProfibusMasterServiceDPV1
	{
		internal byte byServiceType;
		internal byte byBusAddress;
		internal byte byApi;
		internal byte[] abyErrorCode;
	}
}
