/*
 * Reads a logical device element from an XmlReader and keeps the identification of each
 * MatchingLogicalDevice child whose parsed identification is not null. Any other child is skipped.
 */
using System.Xml;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Device;


namespace PELTELOR.ElreVia.DeviceRepository
{
	/// <summary>
	/// Logical device entry that holds the matching devices for a logical plc device.
	/// </summary>
	public class LogicalDevice
	{
		private MatchingLogicalDeviceList _alMatchingDevices = new MatchingLogicalDeviceList();

		/// <summary>
		/// Expects the reader on the element's start tag. It leaves the reader after the end tag,
		/// or after the element itself when the element is empty.
		/// </summary>
		public LogicalDevice(XmlReader reader)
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
							case ("MatchingLogicalDevice"):
								// The child reader consumes its whole element, including the end
								// tag, so the loop continues at the next sibling.
								DeviceIdentification devId = new MatchingLogicalDevice(reader).DeviceIdentification;
								if (devId != null)
								{
									_alMatchingDevices.Add(devId);
								}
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
				
			reader.Read();
		}
		
		public MatchingLogicalDeviceList MatchingDevices
		{
			get { return _alMatchingDevices; }
		}

	}
	
}
