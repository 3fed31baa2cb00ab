/*
 * Holds helper types and the PDO-reading part of the CANopen device description builder.
 * AdditionalLibrary reads library and function-block settings from an ini section.
 * DtmCobIDResolver reads a DTM's XML description, rewrites COBId values and writes it back.
 * ReadPDOSettings walks a DTM user-defined XML in two passes: first PDOParameterList, building
 * sorted RX and TX PDO lists, then PDOMappingList, which attaches mapping entries and matched
 * DTMProcessChannel data to those PDOs, so the first pass must run before the second. The static
 * XML helpers further down are shared with the resolver, and the DEBUG define keeps its
 * Debug.WriteLine call compiled in.
 */
#define DEBUG

using System;
using System.Collections.Generic;
using System.Xml;

using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.IniFiles;
using PELTELOR.ElreVia.EdsFiles;
using PELTELOR.ElreVia.FdtCommunicationManager;
using PELTELOR.ElreVia.FdtIntegration;

namespace PELTELOR.ElreVia.DeviceEditorCANbus
{
	#region -----------------Hilfsklassen-------------


	#region Additional Library

	/// <summary>
	/// Kapselt Daten fuer eine automatisch einzubindende Bibliothek zu einer Connection
	/// </summary>
	public class AdditionalLibrary
	{
		/// <summary>
		/// Konstruktor
		/// </summary>
		/// <param name="toolssection">IniSection mit Beschreibung der Bibliothek und FB-Instanznamen</param>
		public AdditionalLibrary(IniSection toolssection)
		{
			// A null section leaves every required field null, the optional ones empty and IsValid
			// false.
			if (toolssection != null)
			{
				// An exception while reading the five required entries is swallowed by the empty
				// catch below. Because _bValid is set only after all five, IsValid stays false,
				// while entries read before the failure keep their values.
				try
				{
					_stLibIdentifier = toolssection.GetSectionEntry("AutoLibIdentifier").GetValue();
					_stLibName = toolssection.GetSectionEntry("AutoLibName").GetValue();
					_stLibVendor = toolssection.GetSectionEntry("AutoLibVendor").GetValue();
					_stLibVersion = toolssection.GetSectionEntry("AutoLibVersion").GetValue();
					_stFbTypeName = toolssection.GetSectionEntry("AutoMapTypeName").GetValue();
					// The object is marked valid before the optional entries are read, so an
					// exception among them still leaves IsValid true; the remaining optional
					// fields then keep their empty defaults.
					_bValid = true;

					// Optional entries are null-checked, and when absent the field keeps
					// string.Empty rather than null.
					IniSectionEntry entry = toolssection.GetSectionEntry("AutoMapTypeInitMethod");
					if (entry != null)
						_stFbInitMethod = entry.GetValue();

					entry = toolssection.GetSectionEntry("AutoMapTypeInstanceName");
					if (entry != null)
						_stFbInstanceName = entry.GetValue();

					entry =  toolssection.GetSectionEntry("AutoLibPlaceholder");
					if (entry != null)
						_stLibPlaceholder = entry.GetValue();
				}
				catch
				{}
			}
		}
		internal string LibIdentifier { get { return _stLibIdentifier; } }
		internal string LibName { get { return _stLibName; } }
		internal string LibVendor { get { return _stLibVendor; } }
		internal string LibVersion { get { return _stLibVersion; } }
		internal string LibPlaceholder { get { return _stLibPlaceholder; } }
		internal string FbName { get { return _stFbTypeName; } }
		internal string FbInitMethod { get { return _stFbInitMethod; } }
		internal string FbInstanceName { get { return _stFbInstanceName; } }
		internal bool IsValid { get { return _bValid; } }

		private bool _bValid;
		private string _stLibIdentifier;
		private string _stLibName;
		private string _stLibVendor;
		private string _stLibVersion;
		private string _stLibPlaceholder = string.Empty;
		private string _stFbTypeName;
		private string _stFbInitMethod = string.Empty;
		private string _stFbInstanceName = string.Empty;
	}
	#endregion

	#region DtmCobIDResolver
	/// <summary>
	/// Pushes generic COB-IDs of PDOs back into the XML description held by a DTM, using the FDT
	/// integration's Get/SetXmlDescription commands.
	/// </summary>
	internal class DtmCobIDResolver
	{
		private IFdtIntegration2 _fdt = null;
		private List<PDO> _wrongPdoList = new List<PDO>();
		private List<PDO> _solvedPdoList = new List<PDO>();

		/// <summary>
		/// _fdt stays null when no FDT integration instance is registered or when it does not
		/// implement IFdtIntegration2, and UpdateDtmCobIDs then does nothing.
		/// </summary>
		internal DtmCobIDResolver()
		{
			if (ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IFdtIntegration).FullName))
				_fdt = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IFdtIntegration).FullName) as IFdtIntegration2;
		}

		/// <summary>
		/// Reads the device's node ID and its DTM XML once, applies every matching PDO to the same
		/// in-memory document, and writes it back at most once. Any exception is turned into a
		/// CANbus error message for the device.
		/// </summary>
		internal void UpdateDtmCobIDs(IDeviceObject device, List<PDO> pdoList)
		{
			if (_fdt != null && device != null)
			{
				XmlDocument xml = new XmlDocument();
				IParameter devNodeIDParameter = null;
				ushort pldDevNodeID = 0;

				try
				{
					// Only the first child connector of remote-device type supplies the node ID.
					// When none exists, the parameter stays null and the following access ends in
					// the catch block.
					foreach (IConnector parentConnector in device.Connectors) //get DeviceNodeID
					{
						if (parentConnector.ConnectorRole == ConnectorRole.ChildConnector && parentConnector.ModuleType == CANConstants.REMOTE_DEVICE)
						{
							devNodeIDParameter = parentConnector.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_NODEID);
							break;
						}
					}
					// A value that does not parse as ushort leaves the node ID at 0, so only PDOs
					// whose usNodeId is 0 are applied.
					ushort.TryParse(devNodeIDParameter.Value, out pldDevNodeID);
					xml.LoadXml(_fdt.ExecuteStandardDtmCommand(device.MetaObject.ProjectHandle, device.MetaObject.ObjectGuid, StandardDtmCommands.GetXmlDescription, null));

					bool bChanged = false;
					bool bDtmChanged = false;

					// PDOs of other nodes are ignored. Each call may return the same document
					// modified in place, so the changes of earlier PDOs accumulate.
					foreach (PDO pdo in pdoList)
					{
						if (pdo.usNodeId == pldDevNodeID)
						{
							xml = UpdateCobIdXml(xml, pdo, out bChanged);
							if (bChanged)
								bDtmChanged = true;
						}
					}
					// The description is written back only when at least one COBId was replaced,
					// so an unchanged DTM receives no SetXmlDescription call.
					if (bDtmChanged)
						_fdt.ExecuteStandardDtmCommand(device.MetaObject.ProjectHandle, device.MetaObject.ObjectGuid, StandardDtmCommands.SetXmlDescription, xml.OuterXml);
				}
				catch (Exception ex)
				{
					string stMessage = "[" + device.MetaObject.Name + "] " + Strings.Error_UpdatingCobIdInDtm;
					CANbusMessage message = new CANbusMessage(stMessage, Severity.Error);
					Core.SystemInstances.MessageStorage.AddMessage(CANbusMessageCategory.Instance, message);
					System.Diagnostics.Debug.WriteLine(ex.Message);
				}
			}

		}
		/// <summary>
		/// Looks for UserDefinedBus elements whose inner XML contains canNodeID and, in their
		/// DeviceList child, for the PDOParameter whose index attribute equals the PDO's index. It
		/// then replaces the value under that parameter's COBId. It stops at the first hit, so any
		/// later duplicates stay untouched.
		/// </summary>
		private XmlDocument UpdateCobIdXml(XmlDocument xml, PDO pdo, out bool bChanged)
		{
			bChanged = false;
			XmlNodeList deviceNodeList = xml.GetElementsByTagName("UserDefinedBus");
			string stnamespace = String.Empty;
			uint uiPdoIndex = pdo.uiPDOIndex;
			// Takes the eight characters after the first four of the generic COB-ID string and
			// parses them as hex; for example, '16#00000181' gives 0x181, which is 385. A shorter
			// string makes Substring throw, and the exception reaches the catch in
			// UpdateDtmCobIDs.
			uint uiNewCobId = Convert.ToUInt32("0x" + pdo.stGenericCobID.Substring(4, 8), 16);

			if (deviceNodeList != null && deviceNodeList.Count >= 1)
			{
				foreach (XmlNode node in deviceNodeList)
				{
					if (node.InnerXml.Contains("canNodeID"))
					{
						XmlNodeList childNodes = node.ChildNodes;
						foreach (XmlNode device in childNodes)
						{
							if (device.Name.Contains("DeviceList"))
							{
								// The DeviceList element's namespace prefix plus a colon is used
								// to build qualified names such as prefix:PDOParameterList and
								// prefix:COBId.
								stnamespace = device.GetPrefixOfNamespace(device.NamespaceURI) + ":";
								XmlNode parameterListNode = CANopenCreateDevDescFactory.FindXmlNodeRecursive(device, stnamespace + "PDOParameterList");
								foreach (XmlNode pdoNode in parameterListNode.ChildNodes)
								{
									uint uiPdoNodePdoIndex = 0;
									// The index attribute is parsed as a decimal number. A failed
									// parse gives 0, which matches no real PDO index.
									uint.TryParse(pdoNode.Attributes["index"].Value, out uiPdoNodePdoIndex);
									if (uiPdoNodePdoIndex == uiPdoIndex)
									{
										foreach (XmlNode pdoNodeData in pdoNode.ChildNodes)
										{
											if (pdoNodeData.Name == stnamespace + "COBId")
											{
												// All attributes of the COBId element are removed.
												// The new value is then written in decimal into the
												// value attribute of its first child, the DataObject
												// that GetDataObjectValue reads.
												pdoNodeData.Attributes.RemoveAll();
												pdoNodeData.FirstChild.Attributes["value"].Value = Convert.ToString(uiNewCobId);
												bChanged = true;
												return xml;
											}
										}
									}
								}
							}
						}
					}
				}
			}
			return xml;
		}
	}
	#endregion

	#region DTM Prozessdaten-Channel
	/// <summary>
	/// Holds one DTM process data channel with its object dictionary index, subindex and bit
	/// offset. ReadPDOSettings matches channels to mapping entries by uiIndex, bySubIndex and
	/// stParamId.
	/// </summary>
	internal class DTMProcessChannel
	{
		/// <summary>stDataType ist der Datentyp im ESAE-String</summary>
		internal String stDataType = String.Empty;
		/// <summary>Anzahl Bits in den Nutzdaten</summary>
		internal int iBitLength;
		/// <summary>Physikalische Einheit</summary>
		internal String stUnit = String.Empty;
		/// <summary>zugeordneter IEC-Datentyp</summary>
		internal String stIecDataType = String.Empty;
		/// <summary>ist der Parametername im ESAE-String</summary>
		internal String stParamName = String.Empty;
		/// <summary>ist der Parameterommer im ESAE-String</summary>
		internal String stParamId = String.Empty;
		/// <summary>ist der Beschreibungstext</summary>
		internal String stDescription = String.Empty;
		/// <summary>ist die Variable, die auf dem Bus verwendet wird</summary>
		internal String stFrameApplicationTag = String.Empty;
		/// <summary>Wenn Datenrichtung Eingabe</summary>
		internal bool bIsInput = false;
		/// <summary>Wenn Datenrichtung Ausgabe</summary>
		internal bool bIsOutput = false;
		/// <summary>Index des TPDO</summary>
		internal ushort uiIndex;
		/// <summary>SubIndex des TPDO</summary>
		internal byte bySubIndex = 0;
		/// <summary>TPDO-identifier COB-ID</summary>
		internal ushort uiCobId;
		/// <summary>Bit-Position de Feldbusobjekts im Prozess-Abbild</summary>
		internal uint uiBitOffset;
	}
	#endregion

	#region Transaction for delayed answering
	/// <summary>
	/// Holds an invoke ID together with a fieldbus frame; both are set only through the
	/// constructor.
	/// </summary>
	class TempTransactionRequest
	{
		public string InvokeID { get { return _stInvokeID; } }
		public string FieldbusFrame { get { return _stFieldbusFrame; } }

		private string _stInvokeID = String.Empty;
		private string _stFieldbusFrame = String.Empty;

		internal TempTransactionRequest(string stInvokeID, string stFieldbusFrame)
		{
			_stInvokeID = stInvokeID;
			_stFieldbusFrame = stFieldbusFrame;
		}
	}
	#endregion

	#endregion

	/// <summary>
	/// Device-Description-Objekt-Builder fuer CANopen
	/// </summary>
	public partial class CANopenCreateDevDescFactory : IFdtCreateDevDescFactory3
	{
		/// <summary>
		/// First pass: creates one PDO per PDOParameter with its COB-ID, transmission type, inhibit
		/// and event times, and sorts it into the RX or TX list. Second pass: finds, for each
		/// PDOMapping, the PDO with the matching communication index and adds its mapping entries
		/// along with the channel names, types and bit sub-elements matched from channels.
		/// </summary>
		private void ReadPDOSettings(XmlNode xmluserdefined, List<DTMProcessChannel> channels, string stNamespace, out List<PDO> lRxPDOs, out List<PDO> lTxPDOs)
		{
			lRxPDOs = new List<PDO>();
			lTxPDOs = new List<PDO>();

			// read the settings
			XmlNode pdoparameterlistnode = FindXmlNodeRecursive(xmluserdefined, stNamespace + "PDOParameterList");
			if (pdoparameterlistnode != null)
			{
				foreach (XmlNode node in pdoparameterlistnode)
				{
					if (node.Name == stNamespace + "PDOParameter")
					{
						PDO pdo = new PDO();
						pdo.pdodata = new PDOData();
						pdo.pdomapping = new List<PDOMapping>();

						string stPdoName = string.Empty;
						XmlAttribute att = node.Attributes["index"];
						bool bCobIDdependsonNodeID = false;
						uint uiPdoCobIdOffset = 0;
						string stDataRead = string.Empty;
						string stSyncCounterValue = string.Empty;
						bool bWriteAccess = false;
						bool bRxPdo = false;

						if (att != null)
						{
							uint.TryParse(att.Value, out pdo.uiPDOIndex);
						}
						// Communication indices 0x1400 to 0x15FF are receive PDOs. Everything else
						// goes to the TX list, including a PDO with a missing or unparsable index,
						// which stays 0.
						if (pdo.uiPDOIndex >= 0x1400 && pdo.uiPDOIndex <= 0x15FF)
						{
							bRxPdo = true;
						}
						att = node.Attributes["name"];
						if (att != null)
						{
							stPdoName = att.Value;
						}
						foreach (XmlNode pdoChilds in node)
						{
							// Child names are compared with the namespace prefix cut off, so
							// prefix:COBId becomes COBId; unknown children fall through to
							// default.
							switch (pdoChilds.Name.Substring(stNamespace.Length))
							{
								case "COBId":
									GetCobId(pdoChilds, stNamespace, out pdo.pdodata.uiCobID, out bCobIDdependsonNodeID, out uiPdoCobIdOffset, out bWriteAccess);
									break;
								case "TransmissionType":
									GetDataObjectValue(pdoChilds, out stDataRead, stNamespace);
									UInt16.TryParse(stDataRead, out pdo.pdodata.usTransmissionType);
									break;
								case "InhibitTime":
									GetDataObjectValue(pdoChilds, out stDataRead, stNamespace);
									// Inhibit time and event time are kept only for transmit PDOs.
									// For RX PDOs and empty values the availability flags stay
									// false.
									if (String.IsNullOrWhiteSpace(stDataRead) ||  bRxPdo == true)
										break;
									UInt32.TryParse(stDataRead, out pdo.pdodata.uiInhibitTime);
									pdo.pdodata.bPDOInhibitTimeAvailable = true;
									break;
								case "EventTime":
									GetDataObjectValue(pdoChilds, out stDataRead, stNamespace);
									if (String.IsNullOrWhiteSpace(stDataRead) || bRxPdo == true)
										break;
									UInt32.TryParse(stDataRead, out pdo.pdodata.uiEventTimer);
									pdo.pdodata.bPDOEventTimerAvailable = true;
									break;
								case "SyncStartValue":
									GetDataObjectValue(pdoChilds, out stSyncCounterValue, stNamespace);
									break;
								default:
									break;
							}
						}
						// A node-dependent COB-ID is stored as an offset expression, for example
						// offset 0x180 gives '$NODEID+16#180'. Otherwise the absolute value is
						// used, for example 0x201 gives '16#201'. Hex digits are uppercased.
						if (bCobIDdependsonNodeID)
							pdo.stGenericCobID = "'$NODEID+16#" + Convert.ToString((long)uiPdoCobIdOffset, 16).ToUpperInvariant() + "'";
						else
							pdo.stGenericCobID = "'16#" + Convert.ToString((long)pdo.pdodata.uiCobID, 16).ToUpperInvariant() + "'";
						if (bRxPdo == true)
							lRxPDOs.Add(pdo);
						else
							lTxPDOs.Add(pdo);


					}
				}
			}

			// Sorting by PDO index gives callers both lists in index order whatever the order in
			// the XML. The mapping lookup below is a linear search and does not depend on it.
			lTxPDOs.Sort(PDO.CompareByPDOIndex);
			lRxPDOs.Sort(PDO.CompareByPDOIndex);

			// Serves, per mapping entry, as a set of the channel ids still to be found. It is
			// cleared for each entry and shrinks as channels are matched.
			Dictionary<string, object> dictRequiredChannels = new Dictionary<string, object>();

			// read mapping list and map to device parameters
			XmlNode pdomappinglistnode = FindXmlNodeRecursive(xmluserdefined, stNamespace + "PDOMappingList");
			if (pdomappinglistnode != null)
			{
				foreach (XmlNode node in pdomappinglistnode)
				{
					if (node.Name == stNamespace + "PDOMapping")
					{
						PDO pdo = null;
						int iPdoIndex = 0;
						XmlAttribute att = node.Attributes["index"];
						// find the corresponding pdo for this mapping
						if (att != null)
						{
							Int32.TryParse(att.Value, out iPdoIndex);
							try
							{
								// Mapping indices from 0x1A00 up are TX, lower ones RX. The
								// communication index is the mapping index minus 0x200, so 0x1A00
								// looks for 0x1800 and 0x1600 looks for 0x1400. A mapping without
								// a matching PDO is skipped whole.
								if (iPdoIndex >= 0x1A00)
								{
									foreach (PDO item in lTxPDOs)
									{
										if (item.uiPDOIndex == iPdoIndex - 0x200)
										{
											pdo = item;
											break;
										}
									}
								}
								else
								{
									foreach (PDO item in lRxPDOs)
									{
										if (item.uiPDOIndex == iPdoIndex - 0x200)
										{
											pdo = item;
											break;
										}
									}
								}
							}
							catch
							{
							}
							if (pdo != null)
							{
								// pdo found
								uint uiSkippedBits = 0;
								foreach (XmlNode pdonode in node)
								{
									if (pdonode.Name == stNamespace + "MappingEntry")
									{
										uint uimappingvalue = 0;
										string stmappedobjectname = String.Empty;
										att = pdonode.Attributes["applicationObject"];
										if (att != null)
										{
											// applicationObject is parsed as decimal and packs
											// index, subindex and length. For example, 1610613000
											// is 0x60000108, giving index 0x6000, subindex 1 and
											// length 8 bits.
											uint.TryParse(att.Value, out uimappingvalue);
										}
										att = pdonode.Attributes["name"];
										if (att != null)
										{
											stmappedobjectname = att.Value;
										}
										// get the mappped channels
										dictRequiredChannels.Clear();
										// Channel references are matched by the literal fdt:
										// prefix, not by stNamespace. A duplicate idref within one
										// entry makes Dictionary.Add throw, and nothing in this
										// method catches it.
										foreach (XmlNode mappchnode in pdonode)
										{
											if (mappchnode.Name == "fdt:ChannelReferences")
											{
												foreach (XmlNode chnode in mappchnode)
												{
													if (chnode.Name == "fdt:ChannelReference")
													{
														att = chnode.Attributes["idref"];
														if (att != null)
															dictRequiredChannels.Add(att.Value, null);
													}
												}
											}
										}

										// An entry that references more than one channel is
										// treated as a bit array whose channels become
										// sub-elements instead of a single channel description.
										bool bIsArray = (dictRequiredChannels.Count > 1);

										uint uiIndex = uimappingvalue >> 16;
										byte bySubIndex = (byte)((uimappingvalue >> 8) & 0xFF);
										bool bFound = false;

										PDOMapping mapping = new PDOMapping();
										mapping.IoChannel = new IOChannelDescription();
										mapping.IoChannel.bContainsChannelVariables = true;
										mapping.IoChannel.stUserComment = string.Empty;
										mapping.stName = stmappedobjectname;
										mapping.uiIndex = uiIndex;
										mapping.usSubIndex = bySubIndex;
										mapping.uiLength = (uimappingvalue & 0xFF);

										// find channels
										List<DTMProcessChannel> lstChannels = new List<DTMProcessChannel>();
										// A channel counts only if index, subindex and a
										// referenced parameter id all match. Matched ids are
										// removed, and the search stops once every referenced
										// channel has been found.
										foreach (DTMProcessChannel channel in channels)
										{
											if (channel.uiIndex == uiIndex)
												if (channel.bySubIndex == bySubIndex)
														if (dictRequiredChannels.ContainsKey(channel.stParamId))
														{
															bFound = true;
															// For a single channel the mapping takes that
															// channel's name, description, unit and IEC type
															// with a std: prefix. A variable name built from the
															// frame tag is set only when the tag is not blank.
															if (!bIsArray)
															{
																mapping.IoChannel.stName = channel.stParamName;
																mapping.IoChannel.stDescription = channel.stDescription;
																mapping.IoChannel.stUnit = channel.stUnit;
																if (!string.IsNullOrWhiteSpace(channel.stFrameApplicationTag))
																	mapping.IoChannel.stVariableName = "$(DeviceName)_" + CANHelper.BuildIecIdentifier(channel.stFrameApplicationTag);
																mapping.IoChannel.stDataType = "std:" + channel.stIecDataType;
																mapping.IoChannel.stUserComment = channel.stParamId;
															}
															else
															{
																// In a bit array only 1-bit channels become
																// sub-elements. Wider channels still mark the entry
																// as found but add nothing.
																if (channel.iBitLength == 1)
																	lstChannels.Add(channel);
															}
															dictRequiredChannels.Remove(channel.stParamId);
															if (dictRequiredChannels.Count == 0)
																break;
														}
										}
										if (bFound)
										{		// channels found
											if (bIsArray)
											{   // create subelements for bitwise mappings
												uint uiCurrentBitpos = uiSkippedBits;
												#region -- if it's a bit array
												if (lstChannels.Count > 0)
												{
													mapping.IoChannel.SubElements = new SubElementsList();
													// The mapping's start bit in the PDO is the sum of
													// the lengths of the mappings before it, added or not,
													// so mappings must be appended in XML order. E.g.
													// earlier mappings of 8 and 16 bits and a channel
													// offset of 27 put that channel at bit 3.
													foreach (PDOMapping pdomapping in pdo.pdomapping)
													{
														uiCurrentBitpos += pdomapping.uiLength;
													}

													foreach (DTMProcessChannel process in lstChannels)
													{
														SubElementsDescription subel = new SubElementsDescription();
														// The sub-element slot is the channel's absolute bit
														// offset minus the mapping's start bit computed
														// above.
														uint uiBitposition = process.uiBitOffset - uiCurrentBitpos;
														if (!string.IsNullOrWhiteSpace(process.stFrameApplicationTag))
															subel.stVariableName = "$(DeviceName)_" + CANHelper.BuildIecIdentifier(process.stFrameApplicationTag);
														subel.stName = process.stParamName;
														subel.stDescription = process.stDescription;
														mapping.IoChannel.SubElements.SetSubElement((int)uiBitposition, subel);
														// The parameter ids of all bit channels are appended
														// one after another to the user comment, with no
														// separator.
														mapping.IoChannel.stUserComment += process.stParamId;
													}
												}
												#endregion
											}
											// When no channel supplied a name, as in the bit-array
											// case, the mapping entry's own name is used as the
											// channel name.
											if (String.IsNullOrWhiteSpace(mapping.IoChannel.stName))
												mapping.IoChannel.stName = mapping.stName;
											pdo.pdomapping.Add(mapping);
										}
										else
											uiSkippedBits += mapping.uiLength;
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Reads a COBId element. When dependsOnNodeId is 1, the offset attribute supplies the node
		/// offset, defaulting to 0x80 if the attribute is absent and becoming 0 if it does not
		/// parse; otherwise the offset is 0. Returns true whenever the DataObject value is
		/// non-empty, even if it does not parse, in which case uiCobId is 0.
		/// </summary>
		internal static bool GetCobId(XmlNode pdonode, string stNamespace, out uint uiCobId, out bool bCobIDdependsonNodeID, out uint uiCobIdOffset, out bool bWriteAccess)
		{
			bWriteAccess = false;
			bCobIDdependsonNodeID = false;
			uiCobIdOffset = 0x80;
			XmlAttribute att = pdonode.Attributes["dependsOnNodeId"];
			if (att != null && att.Value == "1")
			{
				bCobIDdependsonNodeID = true;
				att = pdonode.Attributes["offset"];
				if (att != null)
				{
					UInt32.TryParse(att.Value, out uiCobIdOffset);
				}
			}
			else
				uiCobIdOffset = 0;
			string stData;
			GetDataObjectValue(pdonode, stNamespace, out stData, out bWriteAccess);
			if (!string.IsNullOrEmpty(stData))
			{
				UInt32.TryParse(stData, out uiCobId);
				return true;
			}
			uiCobId = 0;
			return false;
		}

		/// <summary>
		/// Retrieves read access DataObject value from node
		/// </summary>
		/// <param name="node">XmlNode containing DataObject node</param>
		/// <param name="stValue">string where value is returned</param>
		/// <param name="stNamespace">Namespace id for DataObject node</param>
		/// <returns>true if DataObject is found, false otherwise</returns>
		internal static bool GetDataObjectValue(XmlNode node, out string stValue, string stNamespace)
		{
			// The write access flag is read but discarded, so callers get only the value.
			bool bWriteAccess;
			return GetDataObjectValue(node, stNamespace, out stValue, out bWriteAccess);
		}

		/// <summary>
		/// Retrieves DataObject value and write access flag from node
		/// </summary>
		/// <param name="node">XmlNode containing DataObject node</param>
		/// <param name="stNamespace">Namespace id for DataObject node</param>
		/// <param name="stValue">string where value is returned</param>
		/// <param name="bWriteAccess">bool where write access flag is returned</param>
		/// <returns>true if DataObject is found, false otherwise</returns>
		internal static bool GetDataObjectValue(XmlNode node, string stNamespace, out string stValue, out bool bWriteAccess)
		{

			// Returns the value of the first DataObject child that has a value attribute; a
			// DataObject without one is skipped. bWriteAccess can still come from such a skipped
			// DataObject, because the fdt:writeAccess attribute is read before the value check.
			bWriteAccess = false;
			foreach (XmlNode childnode in node)
			{
				if (childnode.Name == stNamespace + "DataObject")
				{
					XmlAttribute att = childnode.Attributes["fdt:writeAccess"];
					if (att != null)
					{
						bWriteAccess = (att.Value == "1" ? true : false);
					}
					att = childnode.Attributes["value"];
					if (att != null)
					{
						stValue = att.Value;
						return true;
					}
				}
			}
			stValue = string.Empty;
			return false;
		}

		/// <summary>
		/// Searches for a node named "DataObject" inside the given node and sets the attribute "value" to the given value.
		/// </summary>
		/// <param name="node">XmlNode containing DataObject node</param>
		/// <param name="stNamespace">Namespace id of DataObject node</param>
		/// <param name="stValue">Value to set</param>
		/// <returns>The node on which the value was set, or null if no "DataObject" node was found.</returns>
		internal static XmlNode SetDataObjectValue(XmlNode node, string stNamespace, string stValue)
		{

			// Changes only an existing value attribute of the first DataObject that has one and
			// never creates the attribute. The node returned is the container passed in, not the
			// DataObject child.
			foreach (XmlNode childnode in node)
			{
				if (childnode.Name == stNamespace + "DataObject")
				{
					XmlAttribute att = childnode.Attributes["value"];
					if (att != null)
					{
						att.Value = stValue;
						return node;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Searches depth-first and checks children before the node itself, so the deepest match in
		/// the first matching branch wins. The start node is returned only when no descendant has
		/// the name. Recursion depth follows the tree depth.
		/// </summary>
		internal static XmlNode FindXmlNodeRecursive(XmlNode xmlnode, string stElementName)
		{
			foreach (XmlNode node in xmlnode.ChildNodes)
			{
				XmlNode foundnode = FindXmlNodeRecursive(node, stElementName);
				if (foundnode != null)
					return foundnode;
			}
			if (xmlnode.Name == stElementName)
				return xmlnode;			
			return null;
		}

		private Guid _busCategory = new Guid("5ACF9421-8950-4d76-845D-0DBA019A4944");

		private static readonly Guid GUID_DEVICEDESCRIPTIONBUILDER = new Guid("{7BAC9D1C-3D8C-4ce4-B614-108CF39EEEF3}");
		private static readonly string PREFIX_LOCAL = "local";
		private static readonly string PREFIX_LOCAL_TYPES = "localTypes";
		public static readonly string LANG_EN = "en-en";
		public static readonly int DTM_PARENT_CONNECTOR_ID = 4055;
	}
}
