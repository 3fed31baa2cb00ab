using System;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditor.Util;

namespace PELTELOR.ElreVia.ProfinetIO.Data
{
	/// <summary>
	/// Reads and writes the identification of a PROFINET IO station in its connector's host parameters
	/// (SlaveParams: station name, IP address, subnet mask), as the identification page shows them.
	/// </summary>
	internal static class SlaveData
	{
		/// <summary>The identification of the connector; null where it has no station name parameter.</summary>
		internal static SlaveIdentification LoadSlaveIdentification(IConnector connector)
		{
			IParameterSet2 paramSet = connector == null ? null : connector.HostParameterSet as IParameterSet2;
			if (paramSet == null)
				return null;
			ParameterSetAdapter parameters = new ParameterSetAdapter(paramSet);
			StringParameter stationName = parameters.readString(SlaveParams.StationName.Id);
			if (!stationName.Exists)
				return null;
			SlaveIdentification ident = new SlaveIdentification();
			ident.StationName = stationName.Value.Trim('\'');
			ident.IPAddress = ReadIP(parameters, SlaveParams.IPAddress.Id);
			ident.SubnetMask = ReadIP(parameters, SlaveParams.SubnetMask.Id);
			return ident;
		}

		private static byte[] ReadIP(ParameterSetAdapter parameters, long lParamId)
		{
			IPAddressParameter address = parameters.readIP(lParamId);
			return address.Exists ? address.AddressBytes : null;
		}

		/// <summary>Writes the station name and the addresses that are set into the connector's parameters.</summary>
		internal static void UpdateSlaveIdentification(IConnector connector, SlaveIdentification ident)
		{
			IParameterSet2 paramSet = connector.HostParameterSet as IParameterSet2;
			if (paramSet == null)
				return;
			ParameterSetAdapter parameters = new ParameterSetAdapter(paramSet);
			if (ident.StationName != null)
				parameters.write(SlaveParams.StationName.Id, ident.StationName);
			if (ident.IPAddress != null)
				parameters.write(SlaveParams.IPAddress.Id, ident.IPAddress);
			if (ident.SubnetMask != null)
				parameters.write(SlaveParams.SubnetMask.Id, ident.SubnetMask);
		}

		/// <summary>The instance of the station's object UUID (ObjectUUID_LocalIndex of its parameters), 0 where not given.</summary>
		internal static ushort GetUUIDInstance(IConnector connector)
		{
			IParameterSet2 paramSet = connector.HostParameterSet as IParameterSet2;
			if (paramSet == null)
				return 0;
			DeviceEditorProfibus.Util.StructParameter slave = new DeviceEditorProfibus.Util.ParameterSetAdapter(paramSet).ReadStruct(Parameters.SlaveParameters.Id);
			if (!slave.Exists)
				return 0;
			DeviceEditorProfibus.Util.NumberParameter<ushort> instance = slave.ReadNumber<ushort>("ObjectUUID_LocalIndex");
			return instance.Exists ? instance.NumericValue : (ushort)0;
		}
	}

	/// <summary>The rules of a PROFINET station name (IEC 61158-6-10, DNS-compatible).</summary>
	internal static class IdentificationModel
	{
		/// <summary>
		/// True for a name of at most 240 characters made of labels separated by '.', each of 1 to 63
		/// lower case letters, digits and '-', not starting or ending with '-'; the first label is not
		/// "port-xyz" or "port-xyz-abcde" (digits), and the name is not an IP address.
		/// </summary>
		internal static bool CheckStationName(string name)
		{
			if (string.IsNullOrEmpty(name) || name.Length > 240)
				return false;
			string[] labels = name.Split('.');
			foreach (string label in labels)
			{
				if (label.Length == 0 || label.Length > 63 || label[0] == '-' || label[label.Length - 1] == '-')
					return false;
				foreach (char c in label)
				{
					if (!((c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == '-'))
						return false;
				}
			}
			if (System.Text.RegularExpressions.Regex.IsMatch(labels[0], "^port-[0-9]{3}(-[0-9]{5})?$"))
				return false;
			System.Net.IPAddress address;
			if (labels.Length == 4 && System.Net.IPAddress.TryParse(name, out address))
				return false;
			return true;
		}
	}
}
