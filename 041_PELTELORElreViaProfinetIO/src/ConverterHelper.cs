using System;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Engine;

namespace PELTELOR.ElreVia.ProfinetIO
{
	#region ConverterHelper
	public abstract class ConverterHelper
	{
		public static byte[] ConvertStringToArray(string stValue, int iNumber)
		{
			byte[] bStationNr = null;
			string[] arValue;
			IConverterFromIEC convertIEC = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
			if (stValue == null)
				return null;

			arValue = stValue.Split('.');

			TypeClass theType;
			object theValue = null;
			if (arValue.Length == iNumber)
			{
				bStationNr = new byte[iNumber];

				int i = 0;
				try
				{
					foreach (string ss in arValue)
					{
						convertIEC.GetInteger(ss, out theValue, out theType);
						// A part above 255 makes Convert.ToByte throw, and the catch turns that
						// into an empty array.
						bStationNr[i] = Convert.ToByte(theValue);
						i++;
					}
				}
				catch
				{
					return new byte[0];
				}
				return bStationNr;
			}
			else
			{
				// Reached when the dot split gives the wrong count. The brackets are dropped so
				// that "[1,2,3,4]" splits into four parts.
				stValue = stValue.Replace("[", "");
				stValue = stValue.Replace("]", "");
				arValue = stValue.Split(',');
				if (arValue.Length == iNumber)
				{
					bStationNr = new byte[iNumber];

					int i = 0;
					try
					{
						foreach (string ss in arValue)
						{
							convertIEC.GetInteger(ss, out theValue, out theType);
							bStationNr[i] = Convert.ToByte(theValue);
							i++;
						}
					}
					catch
					{
						return new byte[0];
					}
				}
			}
			if (bStationNr == null)
				return new byte[0];
			else
				return bStationNr;
		}
	}
	#endregion
}
