using System;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorASInterface
{
	/// <summary>
	/// The AS-i data of one slave: its address and its profile codes (IO code, ID code, ID1 and ID2), as the
	/// bus scan reports them or as a slave device of the project holds them (parameters of its child
	/// connector, module type ASiModuleType.SLAVE).
	/// </summary>
	internal class SlaveConfig
	{
		internal const long PARAM_ADDRESS = 1;
		internal const long PARAM_IOCODE = 2;
		internal const long PARAM_IDCODE = 3;
		internal const long PARAM_IDCODE1 = 4;
		internal const long PARAM_IDCODE2 = 5;

		public byte Address { get; set; }
		public byte IoCode { get; set; }
		public byte IdCode0 { get; set; }
		public byte IdCode1 { get; set; }
		public byte IdCode2 { get; set; }

		/// <summary>The slave device of the project (Guid.Empty for a scanned slave).</summary>
		public Guid ObjectGuid { get; set; }

		/// <summary>
		/// Takes the values of a scanned slave: the name plate holds the IO code (high nibble) and the ID code
		/// (low nibble), the id the ID1 code (high byte) and the ID2 code (low byte).
		/// </summary>
		internal void ApplyValues(byte address, byte nameplate, ushort id)
		{
			Address = address;
			IoCode = (byte)(nameplate >> 4);
			IdCode0 = (byte)(nameplate & 0x0F);
			IdCode1 = (byte)(id >> 8);
			IdCode2 = (byte)(id & 0xFF);
		}

		/// <summary>Equal IO, ID and ID2 codes (ID1 may be set by the user).</summary>
		internal bool IsProfileEqual(SlaveConfig other)
		{
			return other != null && IoCode == other.IoCode && IdCode0 == other.IdCode0 && IdCode2 == other.IdCode2;
		}

		/// <summary>Equal address, profile and ID1 code.</summary>
		internal bool IsAsiConfigEqual(SlaveConfig other)
		{
			return IsProfileEqual(other) && Address == other.Address && IdCode1 == other.IdCode1;
		}

		/// <summary>Reads the AS-i data of a slave connector's parameters (a missing or unreadable one stays 0).</summary>
		internal void LoadAsiData(IConnector connector)
		{
			IParameterSet parameters = connector.HostParameterSet;
			Address = Read(parameters, PARAM_ADDRESS);
			IoCode = Read(parameters, PARAM_IOCODE);
			IdCode0 = Read(parameters, PARAM_IDCODE);
			IdCode1 = Read(parameters, PARAM_IDCODE1);
			IdCode2 = Read(parameters, PARAM_IDCODE2);
		}

		/// <summary>Writes the AS-i data into the slave connector's parameters that it has.</summary>
		internal void SaveAsiData(IConnector connector)
		{
			IParameterSet parameters = connector.HostParameterSet;
			Write(parameters, PARAM_ADDRESS, Address);
			Write(parameters, PARAM_IOCODE, IoCode);
			Write(parameters, PARAM_IDCODE, IdCode0);
			Write(parameters, PARAM_IDCODE1, IdCode1);
			Write(parameters, PARAM_IDCODE2, IdCode2);
		}

		private static byte Read(IParameterSet parameters, long lId)
		{
			byte value = 0;
			if (parameters != null && parameters.Contains(lId))
			{
				Util.ConvertIEC.TryParseNumeric<byte>(parameters.GetParameter(lId).Value, out value);
			}
			return value;
		}

		private static void Write(IParameterSet parameters, long lId, byte value)
		{
			if (parameters != null && parameters.Contains(lId))
			{
				parameters.GetParameter(lId).Value = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
			}
		}
	}
}
