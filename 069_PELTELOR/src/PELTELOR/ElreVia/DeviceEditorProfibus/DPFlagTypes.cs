using System;

namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
	/// <summary>
	/// The data type bytes of the special identifier format (DP-V1 data types).
	/// </summary>
	internal enum DPDataTypes : byte
	{
		Boolean = 1,
		Int8 = 2,
		Int16 = 3,
		Int32 = 4,
		UInt8 = 5,
		UInt16 = 6,
		UInt32 = 7,
		Float32 = 8,
		VisibleString = 9,
		OctetString = 10,
		F_MessageTrailer4Byte = 64,
		Float32UInt8 = 65,
		UInt8UInt8 = 66
	}

	/// <summary>
	/// The master's bus parameter flags (Bp_Flag).
	/// </summary>
	[Flags]
	internal enum BpFlagType : byte
	{
		/// <summary>Error_Action_Flag: the master goes to Clear when a slave fails (auto clear).</summary>
		ErrorAction = 0x80
	}

	/// <summary>
	/// The slave flags of the slave parameter set (Sl_Flag).
	/// </summary>
	[Flags]
	internal enum SlFlagType : byte
	{
		/// <summary>DPV1_Data_Types: the slave uses the DP-V1 data types.</summary>
		DataTypesSupported = 0x04,
		Dpv1 = DataTypesSupported,
		/// <summary>DPV1_Supported: the slave is a DP-V1 device.</summary>
		DpV1Device = 0x08,
		Fail = DpV1Device,
		/// <summary>Fail_Safe: the slave accepts data telegrams without data in Clear.</summary>
		FailSafe = 0x20,
		Fsafe = FailSafe,
		/// <summary>Active: the master polls the slave.</summary>
		Active = 0x80
	}
}
