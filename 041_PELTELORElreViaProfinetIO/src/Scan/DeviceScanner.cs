using System;
using System.Text;
using PELTELOR.ElreVia.DeviceScan;
using PELTELOR.ElreVia.ProfinetIO.Data;
using PELTELOR.ElreVia.ProfinetIO.Online;

namespace PELTELOR.ElreVia.ProfinetIO.Scan
{
	/// <summary>
	/// Reads a station from the scan reply of the controller: one connector a station, its parameters by
	/// their ids (SlaveModelInfo.ParamId): vendor, device and revision (numbers, low byte first), type of
	/// station and station name (text), MAC, IP address and subnet mask (bytes as sent), ident number.
	/// </summary>
	internal static class DeviceScanner
	{
		internal static PNScanInfo GetScanInfo(IScanConnector connector)
		{
			PNScanInfo info = new PNScanInfo();
			info.deviceType = connector.DeviceType;
			info.iVendorId = (int)ReadNumber(connector, SlaveModelInfo.ParamId.VendorId);
			info.iProductID = (int)ReadNumber(connector, SlaveModelInfo.ParamId.DeviceId);
			info.iRevision = (int)ReadNumber(connector, SlaveModelInfo.ParamId.Revision);
			info.StationType = ReadText(connector, SlaveModelInfo.ParamId.TypeOfStation);
			info.StationName = ReadText(connector, SlaveModelInfo.ParamId.StationName);
			info.Mac = ReadBytes(connector, SlaveModelInfo.ParamId.Mac);
			info.IPAddress = ReadBytes(connector, SlaveModelInfo.ParamId.IP);
			info.SubnetMask = ReadBytes(connector, SlaveModelInfo.ParamId.SubnetMask);
			info.hasIdentNr = connector.GetParameter((int)SlaveModelInfo.ParamId.IdentNr) != null;
			info.IdentNr = (uint)ReadNumber(connector, SlaveModelInfo.ParamId.IdentNr);
			return info;
		}

		private static byte[] ReadBytes(IScanConnector connector, SlaveModelInfo.ParamId id)
		{
			IScanParameter parameter = connector.GetParameter((int)id);
			return parameter == null || parameter.Data == null ? null : parameter.Data.Bytes;
		}

		private static long ReadNumber(IScanConnector connector, SlaveModelInfo.ParamId id)
		{
			byte[] bytes = ReadBytes(connector, id);
			long value = 0;
			for (int i = bytes == null ? -1 : Math.Min(bytes.Length, 8) - 1; i >= 0; i--)
				value = value << 8 | bytes[i];
			return value;
		}

		private static string ReadText(IScanConnector connector, SlaveModelInfo.ParamId id)
		{
			byte[] bytes = ReadBytes(connector, id);
			if (bytes == null)
				return string.Empty;
			int n = Array.IndexOf(bytes, (byte)0);
			return Encoding.ASCII.GetString(bytes, 0, n < 0 ? bytes.Length : n);
		}
	}
}
