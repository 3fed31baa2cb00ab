/*
 * Turns a device's process-channel XML into a list of channel objects and reports how well a list
 * of required protocols matches this factory's bus category. CheckRequiredProtocols works alone:
 * it compares each required protocol ID with _busCategory. GetProcessChannels reads each
 * FDTChannel element's attributes into a DTMProcessChannel, fills in an IEC data type when none is
 * given, and takes PDO and SDO addressing from child elements. It skips channels whose PDO COB-ID
 * has its top bit set.
 */
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.EdsFiles;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.FdtCommunicationManager;
using System.Xml;
using OEMFDTContainer.Runtime.DTMCatalogData;
using System.Collections.Generic;
using System;
using PELTELOR.ElreVia.Core;


namespace PELTELOR.ElreVia.DeviceEditorCANbus
{
	public partial class CANopenCreateDevDescFactory : IFdtCreateDevDescFactory3
	{
		/// <summary>
		/// Returns on the first matching ID, ignoring case. The result is FULL only when that match
		/// is the sole entry in the array, and PARTIAL when other protocols are also required. A
		/// null or non-array argument, or no match, gives NO_SUPPORT.
		/// </summary>
		public FdtProtocolSupport CheckRequiredProtocols(object info)
		{
			ProtocolInfo[] requiredProtocols = info as ProtocolInfo[];
			if ((requiredProtocols != null))
			{
				foreach (ProtocolInfo protocolInfo in requiredProtocols)
				{
					if ((protocolInfo.ProtocolID.ToLowerInvariant() == _busCategory.ToString().ToLowerInvariant()))
					{
						return 
                            ((requiredProtocols.Length == 1) 
                               ? FdtProtocolSupport.FULL 
                               : FdtProtocolSupport.PARTIAL);
					}
				}
			}
			return FdtProtocolSupport.NO_SUPPORT;
		}
		/// <summary>
		/// Searches every document for FDTChannel elements at any depth. Attributes that are absent
		/// leave the field as constructed, and text that fails to parse sets the field to zero.
		/// </summary>
		private List<DTMProcessChannel> GetProcessChannels(List<XmlDocument> xmlProcessChannels)
		{
			List<DTMProcessChannel> listChannels = new List<DTMProcessChannel>();
			foreach (XmlDocument doc in xmlProcessChannels)
			{
				XmlNodeList chanNodes = doc.GetElementsByTagName("FDTChannel");
				foreach (XmlNode channelNode in chanNodes)
				{
					bool addToProcessChannelList = true;
					DTMProcessChannel dtmProcCh = new DTMProcessChannel();
					XmlAttribute attr = channelNode.Attributes["bitLength"];
					if (attr != null)
					{
						int.TryParse(attr.Value, out dtmProcCh.iBitLength);
					}
					attr = channelNode.Attributes["fdt:signalType"];
					if (attr != null)
					{
						// A signal type other than input or output leaves both direction flags
						// unset.
						if (attr.Value.ToLowerInvariant() == "input")
						{
							dtmProcCh.bIsInput = true;
						}
						if (attr.Value.ToLowerInvariant() == "output")
						{
							dtmProcCh.bIsOutput = true;
						}
					}
					attr = channelNode.Attributes["fdt:dataType"];
					if (attr != null)
					{
						dtmProcCh.stDataType = attr.Value;
					}
					attr = channelNode.Attributes["fdt:Unit"];
					if (attr != null)
					{
						dtmProcCh.stUnit = attr.Value;
					}
					attr = channelNode.Attributes["frameApplicationTag"];
					if (attr != null)
					{
						dtmProcCh.stFrameApplicationTag = attr.Value;
					}
					attr = channelNode.Attributes["iecDataType"];
					if (attr != null)
					{
						dtmProcCh.stIecDataType = attr.Value;
					}
					attr = channelNode.Attributes["fdt:tag"];
					if (attr != null)
					{
						dtmProcCh.stParamName = attr.Value;
					}
					attr = channelNode.Attributes["fdt:id"];
					if (attr != null)
					{
						dtmProcCh.stParamId = attr.Value;
					}
					attr = channelNode.Attributes["fdt:descriptor"];
					if (attr != null)
					{
						dtmProcCh.stDescription = attr.Value;
					}
					// Derives the IEC type from dataType and bitLength only when iecDataType has
					// supplied none. For example, "unsigned" with 16 bits gives UINT. Lengths not
					// listed fall back to REAL, INT or UINT, and data types not listed leave the
					// field empty.
					if (dtmProcCh.stIecDataType == string.Empty)
					{
						switch (dtmProcCh.stDataType.ToLowerInvariant())
						{
							case "float":
							case "double":
								switch (dtmProcCh.iBitLength)
								{
									case 32:
										dtmProcCh.stIecDataType = "REAL";
										break;
									case 64:
										dtmProcCh.stIecDataType = "LREAL";
										break;
									default:
										dtmProcCh.stIecDataType = "REAL";
										break;
								}
								break;
							case "int":
							case "hexstring":
							case "byte":
								switch (dtmProcCh.iBitLength)
								{
									case 1: dtmProcCh.stIecDataType = "BIT"; break;
									case 8: dtmProcCh.stIecDataType = "SINT"; break;
									case 16: dtmProcCh.stIecDataType = "INT"; break;
									case 32: dtmProcCh.stIecDataType = "DINT"; break;
									case 64: dtmProcCh.stIecDataType = "LINT"; break;
									default: dtmProcCh.stIecDataType = "INT"; break;
								}
								break;
							case "unsigned":
								switch (dtmProcCh.iBitLength)
								{
									case 1: dtmProcCh.stIecDataType = "BIT"; break;
									case 8: dtmProcCh.stIecDataType = "USINT"; break;
									case 16: dtmProcCh.stIecDataType = "UINT"; break;
									case 32: dtmProcCh.stIecDataType = "UDINT"; break;
									case 64: dtmProcCh.stIecDataType = "ULINT"; break;
									default: dtmProcCh.stIecDataType = "UINT"; break;
								}
								break;
						}
					}
					// If a channel has several PDOAddress children, the last one parsed sets the
					// COB-ID and bit offset.
					XmlNodeList pdoaddrList = ((XmlElement)channelNode).GetElementsByTagName("PDOAddress");
					foreach (XmlNode pdoaddr in pdoaddrList)
					{
						attr = pdoaddr.Attributes["cobId"];
						if (attr != null)
						{
							uint uiCobId;
							uint.TryParse(attr.Value, out uiCobId);
							// When the top bit is set, the channel is left out. For example,
							// 2147484032 (0x80000180) excludes it. The continue also skips this
							// entry's bitOffset, and a later address cannot re-include the
							// channel. Text that fails to parse becomes zero and keeps the
							// channel.
							if ((uiCobId & 0x80000000) != 0x0)
							{
								addToProcessChannelList = false;
								continue;
							}
							// Values above 65535 fail this narrower parse and store zero.
							ushort.TryParse(attr.Value, out dtmProcCh.uiCobId);
						}
						attr = pdoaddr.Attributes["bitOffset"];
						if (attr != null)
						{
							uint.TryParse(attr.Value, out dtmProcCh.uiBitOffset);
						}
					}
					XmlNodeList sdoaddrList = ((XmlElement)channelNode).GetElementsByTagName("SDOAddress");
					foreach (XmlNode sdoaddr in sdoaddrList)
					{
						// As with PDO addresses, a later SDOAddress overwrites an earlier one's
						// index and subindex.
						attr = sdoaddr.Attributes["index"];
						if (attr != null)
						{
							ushort.TryParse(attr.Value, out dtmProcCh.uiIndex);
						}
						attr = sdoaddr.Attributes["subIndex"];
						if (attr != null)
						{
							byte.TryParse(attr.Value, out dtmProcCh.bySubIndex);
						}
					}

					if (addToProcessChannelList)
					{
						listChannels.Add(dtmProcCh);
					}
				}
			}
			return listChannels;
		}
	}
}
