using System;

namespace PELTELOR.ElreVia.DeviceEditorProfibus.OnlineStatus
{
	/// <summary>The bits of the first status byte of a DP slave's diagnosis.</summary>
	[Flags]
	internal enum Status1 : byte
	{
		Station_Non_Existent = 0x01,
		Station_Not_Ready = 0x02,
		Cfg_Fault = 0x04,
		Ext_Diag = 0x08,
		Not_Supported = 0x10,
		Invalid_Slave_Response = 0x20,
		Prm_Fault = 0x40,
		Master_Lock = 0x80
	}

	/// <summary>The bits of the second status byte of a DP slave's diagnosis.</summary>
	[Flags]
	internal enum Status2 : byte
	{
		Prm_Req = 0x01,
		Stat_Diag = 0x02,
		Data_Exchange = 0x04,
		WD_On = 0x08,
		Freeze_Mode = 0x10,
		Sync_Mode = 0x20,
		Reserved = 0x40,
		Deactivated = 0x80
	}
}
