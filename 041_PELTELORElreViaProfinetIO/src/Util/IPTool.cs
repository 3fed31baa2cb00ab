using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.ProfinetIO.Util
{
	/// <summary>IP addresses as 4 bytes, most significant first.</summary>
	internal static class IPTool
	{
		/// <summary>The address as a number; 0 for null or an array of another length.</summary>
		internal static uint ConvertIPBytes(byte[] ip)
		{
			if (ip == null || ip.Length != Consts.IPAddressLength)
				return 0;
			return (uint)(ip[0] << 24 | ip[1] << 16 | ip[2] << 8 | ip[3]);
		}

		internal static byte[] ConvertIPNumber(uint ip)
		{
			return new byte[] { (byte)(ip >> 24), (byte)(ip >> 16), (byte)(ip >> 8), (byte)ip };
		}

		/// <summary>A unicast address a station can have: not 0.x.x.x, not loopback, not multicast or above.</summary>
		internal static bool CheckValid(byte[] ip)
		{
			uint address = ConvertIPBytes(ip);
			return address != 0 && ip[0] != 0 && ip[0] != 127 && ip[0] < 224;
		}

		/// <summary>The first address from first to last that is none of the used ones.</summary>
		internal static bool TryGetUnusedIP(byte[] first, byte[] last, List<byte[]> used, out byte[] ip)
		{
			uint to = ConvertIPBytes(last);
			HashSet<uint> taken = new HashSet<uint>();
			foreach (byte[] address in used)
				taken.Add(ConvertIPBytes(address));
			for (uint candidate = ConvertIPBytes(first); candidate != 0 && candidate <= to; candidate++)
			{
				if (!taken.Contains(candidate))
				{
					ip = ConvertIPNumber(candidate);
					return true;
				}
				if (candidate == uint.MaxValue)
					break;
			}
			ip = null;
			return false;
		}
	}

	/// <summary>The texts of the scan's values.</summary>
	internal static class FormatUtil
	{
		/// <summary>"192.168.0.2"; empty for null.</summary>
		internal static string CreateIP(byte[] ip)
		{
			if (ip == null)
				return string.Empty;
			return string.Join(".", Array.ConvertAll(ip, b => b.ToString()));
		}

		/// <summary>"00-0E-CF-00-00-41"; empty for null.</summary>
		internal static string CreateMac(byte[] mac)
		{
			if (mac == null)
				return string.Empty;
			return BitConverter.ToString(mac);
		}

		/// <summary>The ident number as an IEC literal, "16#00000041".</summary>
		internal static string CreateIdentNr(uint identNr)
		{
			return string.Format("16#{0:X8}", identNr);
		}

		/// <summary>The bytes of a MAC address written with '-' or ':' between them; throws where the text is no such address.</summary>
		internal static byte[] ConvertMACAddressToArray(string stMac, int nLength)
		{
			string[] parts = stMac.Split('-', ':');
			if (parts.Length != nLength)
				throw new FormatException(stMac);
			byte[] mac = new byte[nLength];
			for (int i = 0; i < nLength; i++)
				mac[i] = Convert.ToByte(parts[i], 16);
			return mac;
		}
	}

	internal static class Consts
	{
		internal const int MacAddressLength = 6;
		internal const int IPAddressLength = 4;
		/// <summary>Shown for a station that reports no ident number.</summary>
		internal const string DefaultIdentNrString = "-";
	}
}
