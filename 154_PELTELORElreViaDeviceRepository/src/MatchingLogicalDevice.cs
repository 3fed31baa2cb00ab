/*
 * Reads one matching-device element and builds a DeviceIdentification from the deviceType,
 * deviceId and version attributes of its DeviceIdentification child.
 */
using System;
using System.Xml;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Device;


namespace PELTELOR.ElreVia.DeviceRepository
{
	/// <summary>
	/// Matching device entry that holds the device identification of a matching device.
	/// </summary>
	public class MatchingLogicalDevice
	{
		private DeviceIdentification devId;
		
		public MatchingLogicalDevice(XmlReader reader)
		{
			if (!reader.IsEmptyElement)
			{
				reader.Read();
				while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
				{
					if (reader.NodeType == XmlNodeType.Element)
					{
						switch(reader.Name)
						{
							case ("DeviceIdentification"):
								string sDevType = reader.GetAttribute("deviceType");
								string sDevId = reader.GetAttribute("deviceId");
								string sDevVers = reader.GetAttribute("version");
								// Without a deviceType attribute the identification stays null,
								// and a non-numeric type parses as 0. If several such children
								// appear, the last one wins.
								if (!string.IsNullOrEmpty(sDevType))
								{
									int nDevType = 0;
									Int32.TryParse(sDevType, out nDevType);

									devId = new DeviceIdentification(nDevType, sDevId, sDevVers);
								}

								reader.Skip();
								break;

							default: reader.Skip(); break;
						}
					}
					else
					{
						reader.Skip();
					}
				}
			}
				
			// Moves past the end tag so that the caller's loop continues with the next sibling.
			reader.Read();
		}
		
		public DeviceIdentification DeviceIdentification
		{
			get { return devId; }
		}

	}
	
}
