/*
 * Orders device nodes by address string, read as dot-separated groups of four hex digits compared
 * numerically from left to right.
 */
using System;
using System.Collections;
using PELTELOR.ElreVia.ApplicationObject;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	internal class SystemAddressComparer:IComparer
	{
		#region IComparer Members
		
		public int Compare(object x, object y)
		{
			DeviceNetworkNode nodeX = x as DeviceNetworkNode;
			DeviceNetworkNode nodeY = y as DeviceNetworkNode;
			if((nodeX == null) || (nodeY == null))
				return 0;
			if((nodeX.DeviceAddress == null) || (nodeY.DeviceAddress == null))
				return 0;
			string sAddressX = nodeX.DeviceAddress.ToString();
			string sAddressY = nodeY.DeviceAddress.ToString();

			try
			{
				uint nValueX = 0;
				uint nValueY = 0;
				if(sAddressX == sAddressY)
					return 0;
				while(true)
				{
					// For example, 0000.00A1 against 0000.001F: the first groups tie, then 0xA1 is
					// greater than 0x1F, giving 1.
					nValueX = Convert.ToUInt16(sAddressX.Substring(0,4),16);
					nValueY = Convert.ToUInt16(sAddressY.Substring(0,4),16);
					if(nValueX < nValueY)
						return -1;
					if(nValueX > nValueY)
						return 1;
					if((sAddressX.Length <= 4) || (sAddressY.Length <= 4))
						break;
					sAddressX = sAddressX.Substring(5);
					sAddressY = sAddressY.Substring(5);
				}
				// When all shared groups are equal, the address with fewer groups sorts first.
				if(sAddressX.Length < sAddressY.Length)
					return -1;
				return 1;
			}
			catch
			{
				// Strings that are too short or not hex make Substring or Convert throw, and the
				// pair then counts as equal.
				return 0;
			}
		}
		
		#endregion
	}
}
