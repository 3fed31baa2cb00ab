/*
 * Reads the CANopen settings that a DTM supplies as XML and writes them into the host parameter
 * set of a CANopen device object. CreateDeviceParameters first scans the DTM document for a bus
 * device list. It reads the network-management attributes and turns each DeviceParam entry into an
 * SDO. It then gets the device object, either from an open device editor or by taking it for
 * modification. Through the primary connector's parameter set it creates or updates the heartbeat,
 * node guarding, sync, time stamp, emergency, PDO, SDO-channel, supported-function and device-type
 * parameters, collecting supported-function flags as it goes. The parsed SDOs are saved last. A
 * device object taken for modification is written back in the finally block, whether the body
 * completes or throws.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.FdtCommunicationManager;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.CanEds;

namespace PELTELOR.ElreVia.DeviceEditorCANbus
{
	public partial class CANopenCreateDevDescFactory : IFdtCreateDevDescFactory3
	{
		/// <summary>
		/// nProjectHandle and ObjectGuid identify the device object, which is read twice: once
		/// read-only for the ignore attribute, then again to modify it. Returns true when that
		/// attribute asks to skip DTM data or when processing completes. Returns false when no
		/// DeviceList section is found or when an exception reaches the outer handler.
		/// </summary>
		public bool CreateDeviceParameters(XmlDocument xml, int nProjectHandle, Guid ObjectGuid, List<XmlDocument> xmlProcessChannels)
		{
			bool retval = false;

			// The converter is fetched once and is used only in the node guarding region, where it
			// turns the guard time and life time factor texts into integers.
			IConverterFromIEC converter = SystemInstances.LanguageModelMgr.GetConverterFromIEC();

			//Determine whether to ignore the process channels provided by the DTM as the current device object has an attribute that tells us so:
			IDeviceObject currentDeviceObject = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, ObjectGuid).Object as IDeviceObject;
			// If the object cannot be read as an IDeviceObject, the attribute check is skipped and
			// processing continues.
			if (currentDeviceObject != null)
			{
				String ignoreDtmProcessChannels = currentDeviceObject.Attributes["ignoreDtmProcessChannels"];
				// The upper-invariant comparison makes "true" and "True" count as well. The method
				// then returns true before any XML is parsed or any parameter is touched.
				if (ignoreDtmProcessChannels != null && ignoreDtmProcessChannels.ToUpperInvariant() == "TRUE")
					return true;	// Do not process the process channels provided by the DTM!
			}

			// The namespace prefix of the DeviceList element, followed by a colon, is used for
			// every later element lookup. An example is "NetworkManagement" becoming prefix +
			// ":NetworkManagement".
			String parameterPrefix = "";
			String parameterPrefixWithColon = "";

			// Filled from the DeviceParam entries of the bus. The list is handed to the SDO helper
			// at the end, replacing the list it loaded from the configuration.
			List<SDO> enteredSDOs = new List<SDO>();
			XmlNode deviceListNode = null;
			// Stays 0 when there is no NetworkManagement element or the attribute does not parse,
			// because TryParse writes 0 on failure. The value is later passed to
			// CobIDHelper.CalcCobID for emergency and PDO COB-IDs.
			UInt32 canNodeID = 0;		// Default value
			bool networkManagement_groupMessaging = false;
			bool networkManagement_dynamicChannels = false;
			bool networkManagement_bootUpSlave = false;

			XmlNodeList canUserDefinedBussesList = xml.GetElementsByTagName("UserDefinedBus");
			// Only the first UserDefinedBus whose inner XML contains the text "canNodeID"
			// anywhere, in an attribute or an element, is processed. The break at the end of this
			// block stops the outer loop.
			if (canUserDefinedBussesList != null && canUserDefinedBussesList.Count >= 1)
			{
				// Proprietary 'CAN bus' DTMs such as bus couplers sometimes define a list of devices in this bus
				foreach (XmlNode userDefinedBusNode in canUserDefinedBussesList)
				{
					if (userDefinedBusNode.InnerXml.Contains("canNodeID"))
					{
						XmlNodeList userDefinedBusList = userDefinedBusNode.ChildNodes;
						foreach (XmlNode userDefinedBusDescriptionNode in userDefinedBusList)
						{
							// Name.Contains matches the qualified name with any prefix. Only the
							// first matching child is used, because of the break after its
							// processing.
							if (userDefinedBusDescriptionNode.Name.Contains("DeviceList"))
							{
								parameterPrefix = userDefinedBusDescriptionNode.GetPrefixOfNamespace(userDefinedBusDescriptionNode.NamespaceURI);
								parameterPrefixWithColon = parameterPrefix + ":";
								deviceListNode = userDefinedBusDescriptionNode;

								// The bus node is reloaded as a standalone document, so that
								// GetElementsByTagName finds only elements belonging to this bus.
								XmlDocument userDefinedBusILD = new XmlDocument();
								userDefinedBusILD.LoadXml(userDefinedBusNode.OuterXml);
								XmlNodeList networkNodes = userDefinedBusILD.GetElementsByTagName(parameterPrefixWithColon + "NetworkManagement");
								// The attributes are read only when exactly one NetworkManagement
								// element exists. With none, or with several, all four values keep
								// their defaults.
								if (networkNodes != null && networkNodes.Count == 1)
								{
									foreach (XmlAttribute networkNodeAttr in networkNodes[0].Attributes)
									{
										if (networkNodeAttr.Name.Equals("canNodeID"))
										{
											UInt32.TryParse(networkNodeAttr.Value, out canNodeID);
										}
										if (networkNodeAttr.Name.Equals("groupMessaging"))
										{
											// Only the exact text "1" gives true. Any other value,
											// including "true", gives false. The same rule applies
											// to dynamicChannels and bootUpSlave.
											networkManagement_groupMessaging = (networkNodeAttr.Value == "1" ? true : false);
										}
										if (networkNodeAttr.Name.Equals("dynamicChannels"))
										{
											networkManagement_dynamicChannels = (networkNodeAttr.Value == "1" ? true : false);
										}
										if (networkNodeAttr.Name.Equals("bootUpSlave"))
										{
											networkManagement_bootUpSlave = (networkNodeAttr.Value == "1" ? true : false);
										}
									}
								}

								// Read device description
								XmlNodeList deviceParams = userDefinedBusILD.GetElementsByTagName(parameterPrefixWithColon + "DeviceParam");
								// An absent or empty DeviceParam list leaves enteredSDOs empty.
								// The SDOs saved at the end are then an empty list.
								if (deviceParams != null && deviceParams.Count > 0)
								{
									foreach (XmlNode deviceParamNode in deviceParams)
									{
										// One SDO is built per DeviceParam element. An attribute
										// that is missing leaves its field at the SDO default. An
										// index or subIndex that fails to parse becomes 0.
										SDO sdo = new SDO();
										foreach (XmlAttribute deviceParamAttr in deviceParamNode.Attributes)
										{
											if (deviceParamAttr.Name.Equals("index"))
											{
												UInt32.TryParse(deviceParamAttr.Value, out sdo.uiIndex);
											}
											else if (deviceParamAttr.Name.Equals("subIndex"))
											{
												UInt16.TryParse(deviceParamAttr.Value, out sdo.usSubIndex);
											}
											else if (deviceParamAttr.Name.Equals("deviceParamValue"))
											{
												// Holds the parsed hex value. Only the 16-bit and
												// 32-bit branches use it, to reorder bytes before
												// the value is formatted back as an IEC hex literal.
												Int64 deviceParameterUI64 = 0;

												// Values in the DTM's XML document are stored as hexadecimal strings without a 0x prefix.
												// The bit size is determined from the string length; multi-byte values are byte-swapped.
												int deviceParamValueLength = deviceParamAttr.Value.Length;
												// The bit size follows the text length. For example,
												// "7" or "7F" gives 8 bits, "123" or "1234" gives 16
												// bits, and five to eight characters give 32 bits.
												switch (deviceParamValueLength)
												{
													case 1:		// 8 bit
													case 2:
														// One- and two-character values are copied without
														// parsing or swapping, so "7F" becomes "16#7F".
														sdo.uiBitSize = 8;
														sdo.sValue = "16#" + deviceParamAttr.Value;
														break;

													case 3:		// 16 bit
													case 4:
														sdo.uiBitSize = 16;
														if (Int64.TryParse(deviceParamAttr.Value, System.Globalization.NumberStyles.AllowHexSpecifier, System.Globalization.NumberFormatInfo.InvariantInfo, out deviceParameterUI64))
														{
															// Swaps the two low bytes. For example, "1234"
															// parses to 0x1234 and becomes 0x12 + 0x3400 =
															// 0x3412, stored as "16#3412". A three-character
															// "123" is 0x0123 and becomes 0x2301.
															deviceParameterUI64 = ((deviceParameterUI64 & 0xFF00) >> 8) + ((deviceParameterUI64 & 0x00FF) << 8);
															// Convert.ToString in base 16 gives lowercase digits
															// without leading zeros. "1000" parses to 0x1000,
															// swaps to 0x0010, and is stored as "16#10".
															sdo.sValue = "16#" + Convert.ToString(deviceParameterUI64, 16);
														}
														else
														{
															// Debug.Fail only acts in debug builds. In every
															// build the unparsed text is kept as the value, with
															// no byte swap.
															System.Diagnostics.Debug.Fail("Failed to parse unexpected 'DeviceParamValue' from DTM: " + deviceParamAttr.Value);
															sdo.sValue = "16#" + deviceParamAttr.Value;
														}
														break;

													case 5:		// 32 bit
													case 6:
													case 7:
													case 8:
														sdo.uiBitSize = 32;
														if (Int64.TryParse(deviceParamAttr.Value, System.Globalization.NumberStyles.AllowHexSpecifier, System.Globalization.NumberFormatInfo.InvariantInfo, out deviceParameterUI64))
														{
															// Reverses all four bytes. For example, "12345678"
															// becomes 0x78563412, stored as "16#78563412".
															// "1234AB" is read as 0x001234AB and becomes
															// 0xAB341200.
															deviceParameterUI64 = ((deviceParameterUI64 & 0xFF000000) >> 24) + ((deviceParameterUI64 & 0x00FF0000) >> 8) + ((deviceParameterUI64 & 0x0000FF00) << 8) + ((deviceParameterUI64 & 0x000000FF) << 24);
															sdo.sValue = "16#" + Convert.ToString(deviceParameterUI64, 16);
														}
														else
														{
															System.Diagnostics.Debug.Fail("Failed to parse unexpected 'DeviceParamValue' from DTM: " + deviceParamAttr.Value);
															sdo.sValue = "16#" + deviceParamAttr.Value;
														}
														break;

													// An empty value or one longer than eight characters
													// is kept as raw text with an 8-bit size. An empty
													// attribute therefore gives "16#".
													default:
														System.Diagnostics.Debug.Fail("Unexpected 'DeviceParamValue' from DTM: " + deviceParamAttr.Value);
														sdo.uiBitSize = 8;
														sdo.sValue = "16#" + deviceParamAttr.Value;
														break;
												}
											}
										}
										// Every branch of the switch sets sValue. An SDO keeps its
										// default value only when it had no deviceParamValue
										// attribute, and it is added only when that value differs
										// from the empty string.
										if (sdo.sValue != String.Empty)
											enteredSDOs.Add(sdo);
									}
								}
								break;
							}
						}

						break;
					}
				}
			}

			// deviceListNode is set only when a qualifying bus with a DeviceList child was found.
			// Without one, nothing has been changed yet and the method returns false.
			if (deviceListNode == null)	// Nothing to do if we got no DeviceList section
				return false;

			IDeviceEditorFrame openDevEditor = null;
			IMetaObject metaObject = null;
			IDeviceObject deviceObject = null;

			try
			{
				// When an editor is open on the same object, the device object comes from that
				// editor. metaObject then stays null, so the finally block writes nothing back.
				IEditor[] openEditors = SystemInstances.Engine.EditorManager.GetEditors();
				bool editorIsOpen = false;
				foreach (IEditor openEditor in openEditors)
				{
					if (openEditor.ObjectGuid == ObjectGuid)
					{
						openDevEditor = openEditor as IDeviceEditorFrame;
						// An editor for this object that is not a device editor leaves
						// editorIsOpen false, so the object is taken for modification below.
						if (openDevEditor == null)
							break; // Editor not an device editor?

						editorIsOpen = true;
						break;
					}
				}

				if (!editorIsOpen)
				{
					try
					{
						// A failure here ends the method with false.
						metaObject = SystemInstances.ObjectMgr.GetObjectToModify(nProjectHandle, ObjectGuid);
						// If the object is not an IDeviceObject, deviceObject stays null. The
						// whole parameter section is then skipped and the method returns true,
						// while the finally block still writes back metaObject.
						if (metaObject != null && metaObject.Object is IDeviceObject)
							deviceObject = metaObject.Object as IDeviceObject;
					}
					catch
					{
						// The finally block runs on this path too. metaObject is still null here
						// when GetObjectToModify threw.
						return false;
					}
				}
				else // editor is open
				{
					deviceObject = openDevEditor.GetDeviceObject(true);
				}

				IConnector connector = null;

				// Every parameter update below needs a device object with at least one connector.
				// Otherwise the method goes straight to returning true.
				if (deviceObject != null && deviceObject.Connectors.Count > 0)
				{
					// ### Detect config profile version:
					Version version = CANConfigVersionManager.GetConfigVersion(CANHelper.GetCanOpenManagerDevice(deviceObject));

					// Lookup the primary connector:
					connector = CANHelper.GetRemoteDeviceConnector(deviceObject);

					IParameterSet2 paramSet = null;
					IStringTable stringTable = null;
					IParameter param = null;
					try
					{
						// A failed cast, or a missing parameter set, is swallowed and leaves
						// paramSet or stringTable null. Most creation blocks below check paramSet
						// before using it.
						paramSet = (IParameterSet2)connector.HostParameterSet;

						stringTable = paramSet.StringTable;
					}
					catch
					{ }
					
					IParameterSection2 paramSecSupportedFunctions = null, paramSecSlave = null;
					// paramSecSlave is the parent for most parameters created here and for the
					// Heartbeating, Sync and Emergency subsections.
					paramSecSupportedFunctions = ParameterHelper.GetOrCreateSection(paramSet, null, "SupportedFunctions", "Supported Functions");	// Should be (hardcoded) first section!
					paramSecSlave = ParameterHelper.GetOrCreateSection(paramSet, null, "CAN-Parameter");									// Should be 2nd
					ParameterHelper.GetOrCreateSection(paramSet, null, "PDOs");															// Should be 3rd

					// Create dedicated 'General Options' and 'Expert Settings' parameters if nonexistant
					if (paramSet != null && paramSecSlave != null)
					{
						// Created only when missing, so values already in the parameter set are
						// kept. A new parameter starts with all four option flags cleared.
						if (!paramSet.Contains(CANConstants.CAN_DEVICE_GENERALOPTIONS))
						{
							IStringRef nameRef = stringTable.CreateStringRef("", "", ""), descriptionRef = stringTable.CreateStringRef("", "", "General Options");
							param = paramSet.AddParameter(CANConstants.CAN_DEVICE_GENERALOPTIONS, descriptionRef, nameRef, AccessRight.Read, AccessRight.ReadWrite, ChannelType.None, "localTypes:" + CANConstants.CAN_BITFIELD_FLAGS_Options, paramSecSlave);
							if (param != null)
							{
								// Set default values
								param.SubElements[CANConstants.CAN_GENERALOPTIONS_FLAG_DCF_WRITE].Value = Boolean.FalseString;
								param.SubElements[CANConstants.CAN_GENERALOPTIONS_FLAG_CREATEALLSDOS].Value = Boolean.FalseString;
								param.SubElements[CANConstants.CAN_GENERALOPTIONS_FLAG_NOTINITIALIZE].Value = Boolean.FalseString;
								param.SubElements[CANConstants.CAN_GENERALOPTIONS_FLAG_RESETNODE].Value = Boolean.FalseString;
							}
						}

						if (!paramSet.Contains(CANConstants.CAN_DEVICE_EXPERTSETTINGS))
						{
							IStringRef nameRef = stringTable.CreateStringRef("", "", ""), descriptionRef = stringTable.CreateStringRef("", "", "Expert Settings");
							param = paramSet.AddParameter(CANConstants.CAN_DEVICE_EXPERTSETTINGS, descriptionRef, nameRef, AccessRight.Read, AccessRight.ReadWrite, ChannelType.None, "std:DWORD", paramSecSlave);
							// A new Expert Settings parameter gets the value "False". When it
							// supports IParameter4, it is excluded from download.
							param.Value = Boolean.FalseString;
							if (param is IParameter4)
								(param as IParameter4).SetDownload(false);
						}
					}

					// Determine knowledge about canopen configuration from the DTM's input parameters:
					bool supportedFunctions_nodeguarding = false;
					bool supportedFunctions_heartbeatconsuming = false;
					bool supportedFunctions_heartbeatproducing = false;
					bool supportedFunctions_hasSync = false;
					bool supportedFunctions_hasSyncWindowLength = false;
					bool supportedFunctions_hasEmergency = false;
					bool supportedFunctions_hasInhibitTime = false;
					bool supportedFunctions_hasTimeStamp = false;
					// Holds the emergency COB-ID read from the DTM. It is later overwritten as the
					// out target of the emergency and PDO COB-ID calculations.
					UInt32 cobId_emcy = 0;
					// Set when the parameter set has no heartbeat producer time yet. The DTM value
					// is then taken as is, or replaced by the manager's time when it is 0.
					bool ignoreSupportedFunctions = false;
					// The heartbeat producer parameter is written only when this becomes true. An
					// existing parameter whose DTM value is already a multiple of the bus cycle is
					// therefore left untouched.
					bool supportedFunctions_wasUpdated = false;

					#region Read HeartbeatProducerTime
					XmlNode heartbeatNode = FindXmlNodeRecursive(deviceListNode, parameterPrefixWithColon + "ProducerHeartbeatTime");
					if (heartbeatNode != null)
					{
						string heartbeatString = String.Empty;
						UInt32 heartbeatUI16 = 0;
						{
							// Search producerHeartbeatTime attribute
							XmlAttribute heartbeatAttr = heartbeatNode.Attributes["producerHeartbeatTime"];
							// With paramSet null this stays false, so the rounding path below is
							// taken.
							if (paramSet != null && !paramSet.Contains(CANConstants.CAN_DEVICE_HEARTBEATPRODUCERTIME))
							{
								// No HB producer time before, so unconditionally set it to the value read from the DTM
								ignoreSupportedFunctions = true;
							}
							// Heartbeat producing counts as supported whenever the attribute
							// exists, even if its value does not parse or no CANopen manager is
							// found.
							if (heartbeatAttr != null)
							{
								// ### get buss task cycle
								CheckCANbusSettings CheckCANIdInDcf = new CheckCANbusSettings();
								//get canopen manager device
								IDeviceObject devCanOpen = CANHelper.GetCanOpenManagerDevice(deviceObject);
								// Without a manager device, heartbeatUI16 stays 0 and wasUpdated
								// stays false, so no heartbeat parameter is written.
								if (devCanOpen != null)
								{
									// Search manager for heartbeat time
									int manMin = 0;
									IConnector canConnector = CANHelper.GetCANManagerConnector(devCanOpen);
									if (canConnector != null)
									{
										if (canConnector.HostParameterSet.Contains(CANConstants.CAN_HEARRTBEATTIME))
										{
											IParameter paraGlbHeatProdTime = canConnector.HostParameterSet.GetParameter(CANConstants.CAN_HEARRTBEATTIME);
											if (paraGlbHeatProdTime != null && !String.IsNullOrEmpty(paraGlbHeatProdTime.Value))
											{
												// manMin keeps 0 when the manager has no heartbeat
												// time parameter or its value does not parse.
												Int32.TryParse(paraGlbHeatProdTime.Value, out manMin);
											}
										}
									}
									// The bus task cycle time of the manager, divided by 1000.
									// With a result of 0, no rounding is done.
									long cycleTime = CANHelper.GetBusTaskCycleTime(devCanOpen as IDeviceObject2) / 1000;
									if (cycleTime != 0)
									{
										if (manMin % cycleTime != 0)
										{
											// Rounds to the nearest multiple of the cycle, with
											// halves rounding up. For example, 125 with a cycle of
											// 10 gives (125 + 5) / 10 * 10 = 130, and 250 stays
											// 250.
											manMin = (int)(((manMin + cycleTime / 2) / cycleTime) * cycleTime);
										}
									}
									if (UInt32.TryParse(heartbeatAttr.Value, out heartbeatUI16))
									{
										// For a new parameter, a DTM value of 0 is replaced by the
										// manager's rounded time. A nonzero DTM value is used
										// unrounded.
										if (ignoreSupportedFunctions == true)
										{
											if (heartbeatUI16 == 0)
											{
												heartbeatUI16 = (UInt32)manMin;
											}
											supportedFunctions_wasUpdated = true;
										}
										else
										{
											if (cycleTime != 0)
											{
												// For an existing parameter, the DTM value is
												// rounded to the cycle. For example, 95 with a cycle
												// of 20 gives (95 + 10) / 20 * 20 = 100.
												if ((heartbeatUI16 % cycleTime) != 0)
												{
													heartbeatUI16 = (UInt16)(((heartbeatUI16 + cycleTime / 2) / cycleTime) * cycleTime);
													supportedFunctions_wasUpdated = true;
												}
											}
										}
									}
								}
								// When the attribute does not parse, TryParse leaves 0, so the
								// string is "0".
								heartbeatString = heartbeatUI16.ToString();
								supportedFunctions_heartbeatproducing = true;
							}

							if (paramSet != null)
							{
								if (supportedFunctions_heartbeatproducing)
								{
									if (supportedFunctions_wasUpdated)
									{
										// Add heartbeat section
										IParameterSection2 paramSecHeartbeat = ParameterHelper.GetOrCreateSection(paramSet, paramSecSlave, "Heartbeating");
										if (paramSecHeartbeat != null)
										{
											// The parameter is created in the Heartbeating
											// subsection of the CAN-Parameter section the first
											// time. Afterwards the existing one is reused.
											if (!paramSet.Contains(CANConstants.CAN_DEVICE_HEARTBEATPRODUCERTIME))
											{
												IStringRef nameRef = stringTable.CreateStringRef("", "", ""), descriptionRef = stringTable.CreateStringRef("", "", "Heartbeat-Producer Time");
												param = paramSet.AddParameter(CANConstants.CAN_DEVICE_HEARTBEATPRODUCERTIME, descriptionRef, nameRef, AccessRight.Read, AccessRight.ReadWrite, ChannelType.None, "std:UINT", paramSecHeartbeat);
											}
											else
											{
												param = paramSet.GetParameter(CANConstants.CAN_DEVICE_HEARTBEATPRODUCERTIME);
											}

											if (param != null)
											{
												param.Value = heartbeatString;

												if (version >= new Version(3, 5, 1, 0))
												{
													if (param is IParameter4)
														(param as IParameter4).SetDownload(heartbeatUI16 != 0);
												}
											}
										}
									}
								}
							}
						}
					}
					#endregion


					#region Read consumer heartbeat times
					// Heartbeat consuming counts as supported as soon as the list element exists,
					// even when it has no consumer entries.
					XmlNode consumeHeartbeatList = FindXmlNodeRecursive(deviceListNode, parameterPrefixWithColon + "ConsumerHeartbeatTimeList");
					if (consumeHeartbeatList != null)
					{
						supportedFunctions_heartbeatconsuming = true;

						// Counts only the entries that carry a consumerHeartbeatTime attribute.
						// The count decides each entry's parameter address and its description
						// number.
						UInt32 consumerHeartbeatNr = 0;
						foreach (XmlNode heartbeatNumberNode in consumeHeartbeatList)
						{
							if (heartbeatNumberNode.Name == parameterPrefixWithColon + "ConsumerHeartbeatTime")
							{
								bool hasHeartbeatTime = false;
								int heartbeatConsumerTime = 0;
								UInt16 heartbeatNodeID = 0;
								// Defaults used when the manager lacks a value. The product of
								// time and ratio is divided by 100, so the ratio acts as a
								// percentage, and 150 yields 1.5 times the manager's heartbeat
								// time.
								UInt16 heartbeatMultiplicator = 150;
								UInt16 heartbeatReadTime = 0;
								string heartbeatConsumString = String.Empty;
								XmlAttribute heartbeatAttr = heartbeatNumberNode.Attributes["consumerHeartbeatTime"];
								if (heartbeatAttr != null)
								{
									consumerHeartbeatNr++;
									heartbeatConsumString = heartbeatAttr.Value;
									if (paramSet != null)
									{
										IParameterSection2 paramSecHeartbeat = ParameterHelper.GetOrCreateSection(paramSet, paramSecSlave, "Heartbeating");
										IParameterSection2 paramSecHeartbeatConsuming = ParameterHelper.GetOrCreateSection(paramSet, paramSecHeartbeat, "Heartbeating-Consuming");

										if (paramSecHeartbeatConsuming != null)
										{
											// Each consumer slot is 0x10 addresses above the
											// previous one. For example, the third consumer uses
											// CAN_DEVICE_HEARTBEATCONSUMER1 + 0x20.
											long cobIDofCurrentHardware = CANConstants.CAN_DEVICE_HEARTBEATCONSUMER1 + (((consumerHeartbeatNr - 1) * 0x0010));
											// An existing slot is left completely unchanged. Node
											// ID and time are only filled in when the slot
											// parameter is created here.
											if (!paramSet.Contains(cobIDofCurrentHardware))
											{
												IStringRef nameRef = stringTable.CreateStringRef("", "", ""), descriptionRef = stringTable.CreateStringRef("", "", "Heartbeating-Consuming" + consumerHeartbeatNr.ToString());
												param = paramSet.AddParameter(cobIDofCurrentHardware, descriptionRef, nameRef, AccessRight.Read, AccessRight.ReadWrite, ChannelType.None, "localTypes:" + CANConstants.CAN_STRUCT_HEARTBEAT, paramSecHeartbeatConsuming);
												if (param != null)
												{
													//Get the device on the CAN bus:
													CheckCANbusSettings CheckCANIdInDcf = new CheckCANbusSettings();
													//get canopen manager device
													IDeviceObject devCanOpen = CANHelper.GetCanOpenManagerDevice(deviceObject);
													if (devCanOpen != null)
													{
														IConnector canConnector = CANHelper.GetCANManagerConnector(devCanOpen);
														if (canConnector != null)
														{
															// Search manager for HB producer enable
															if (canConnector.HostParameterSet.Contains(CANConstants.CAN_HEARTBEATENABLE))
															{
																IParameter paraPro = canConnector.HostParameterSet.GetParameter(CANConstants.CAN_HEARTBEATENABLE);
																if (!String.IsNullOrEmpty(paraPro.Value))
																{
																	// hasHeartbeatTime is read from the manager, but the
																	// values written below do not depend on it.
																	bool.TryParse(paraPro.Value, out hasHeartbeatTime);
																}
															}

															// Find HB node ID in Master 
															if (canConnector.HostParameterSet.Contains(CANConstants.CAN_HEARRTBEATNODEID))
															{
																IParameter paraPro = canConnector.HostParameterSet.GetParameter(CANConstants.CAN_HEARRTBEATNODEID);
																if (!String.IsNullOrEmpty(paraPro.Value))
																{
																	UInt16.TryParse(paraPro.Value, out heartbeatNodeID);
																}
															}

															// Search manager for heartbeat time
															if (canConnector.HostParameterSet.Contains(CANConstants.CAN_HEARRTBEATTIME))
															{
																IParameter paraPro = canConnector.HostParameterSet.GetParameter(CANConstants.CAN_HEARRTBEATTIME);
																if (!String.IsNullOrEmpty(paraPro.Value))
																{
																	UInt16.TryParse(paraPro.Value, out heartbeatReadTime);
																}
															}
	
															// Search manager for HB ratio
															if (canConnector.HostParameterSet.Contains(CANConstants.CAN_HEARRTBEATRATIO))
															{
																IParameter paraPro = canConnector.HostParameterSet.GetParameter(CANConstants.CAN_HEARRTBEATRATIO);
																if (paraPro != null && !String.IsNullOrEmpty(paraPro.Value))
																{
																	UInt16.TryParse(paraPro.Value, out heartbeatMultiplicator);
																}
															}
														}

														long cycleTimeBus = CANHelper.GetBusTaskCycleTime(devCanOpen as IDeviceObject2) / 1000;

														// For example, a manager time of 200 and a ratio of
														// 150 give 200 * 150 / 100 = 300.
														heartbeatConsumerTime = (heartbeatReadTime * heartbeatMultiplicator) / 100;

														//calulate time to the bus task cycle time
														if (cycleTimeBus != 0)
														{
															if (heartbeatConsumerTime % cycleTimeBus != 0)
															{
																// Rounds to the nearest bus-cycle multiple. For
																// example, 300 with a cycle of 40 gives (300 + 20) /
																// 40 * 40 = 320, while a cycle of 20 leaves 300.
																heartbeatConsumerTime = (int)(((heartbeatConsumerTime + cycleTimeBus / 2) / cycleTimeBus) * cycleTimeBus);
															}
														}
													}

													//if there is a time written in the attribut than take it but if not than take the calcualted value
													if (heartbeatConsumString == String.Empty || heartbeatConsumString == "0")
													{
														heartbeatConsumString = heartbeatConsumerTime.ToString();
													}

													// The node ID comes from the manager's heartbeat
													// node ID parameter, or is 0 when the manager has
													// none.
													param.SubElements[CANConstants.CAN_HEARTBEAT_CONSUMING_NODE_ID].Value = heartbeatNodeID.ToString();
													param.SubElements[CANConstants.CAN_HEARTBEAT_CONSUMING_HEARTBEATTIME].Value = heartbeatConsumString;
												}
											}
										}
									}
								}
							}
						}
					}
					#endregion

					#region Read Guardnode settings
					// Node guarding counts as supported only when the GuardTime element carries a
					// guardTime attribute.
					XmlNode guardTimeNode = FindXmlNodeRecursive(deviceListNode, parameterPrefixWithColon + "GuardTime");
					if (guardTimeNode != null)
					{
						bool writeAccessGuardTime = false;
						string sGuardTime = String.Empty;
						string sLifeTimeFactor = String.Empty;

						// Search guardTime attribute
						XmlAttribute guardTimeAttr = guardTimeNode.Attributes["fdt:writeAccess"];
						if (guardTimeAttr != null)
						{
							// Only the exact text "1" grants write access. Without the attribute,
							// the access stays read-only.
							writeAccessGuardTime = (guardTimeAttr.Value == "1" ? true : false);
						}

						guardTimeAttr = guardTimeNode.Attributes["guardTime"];
						if (guardTimeAttr != null)
						{
							sGuardTime = guardTimeAttr.Value;
							supportedFunctions_nodeguarding = true;
						}

						XmlNode lifeTimeNode = FindXmlNodeRecursive(deviceListNode, parameterPrefixWithColon + "LifeTimeFactor");
						if (lifeTimeNode != null)
						{
							// Search lifeTimeFactor attribute
							guardTimeAttr = lifeTimeNode.Attributes["fdt:writeAccess"];
							if (guardTimeAttr != null)
							{
								// A writeAccess attribute on LifeTimeFactor overrides the one read
								// from GuardTime.
								writeAccessGuardTime = (guardTimeAttr.Value == "1" ? true : false);
							}

							guardTimeAttr = lifeTimeNode.Attributes["lifeTimeFactor"];
							if (guardTimeAttr != null)
							{
								sLifeTimeFactor = guardTimeAttr.Value;
							}
						}

						if (paramSet != null)
						{
							// Guard time and life time factor are stored as the DTM texts. The
							// life time factor is an empty string when its element or attribute is
							// missing.
							if (supportedFunctions_nodeguarding && paramSecSlave != null)
							{
								// The online access is ReadWrite only when the DTM granted write
								// access. The offline access is always Read.
								AccessRight accGuard = AccessRight.ReadWrite;
								if (!writeAccessGuardTime)
									accGuard = AccessRight.Read;
								if (!paramSet.Contains(CANConstants.CAN_DEVICE_NODEGUARDING))
								{
									IStringRef nameRef = stringTable.CreateStringRef("", "", ""), descriptionRef = stringTable.CreateStringRef("", "", "Nodeguarding");
									param = paramSet.AddParameter(CANConstants.CAN_DEVICE_NODEGUARDING, descriptionRef, nameRef, AccessRight.Read, accGuard, ChannelType.None, "localTypes:" + CANConstants.CAN_STRUCT_NODEGUARDING, paramSecSlave);
								}
								else
								{
									param = paramSet.GetParameter(CANConstants.CAN_DEVICE_NODEGUARDING);
								}

								if (param != null)
								{
									param.SubElements[CANConstants.CAN_NODEGUARDING_GUARDTIME].Value = sGuardTime;
									param.SubElements[CANConstants.CAN_NODEGUARDING_LIFETIMEFACTOR].Value = sLifeTimeFactor;
									if (version >= new Version(3, 5, 1, 0))
									{
										if (param is IParameter4)
										{
											object vValue = null;
											TypeClass lmkType = default(TypeClass);
											try
											{
												UInt32 vGuard;
												UInt16 vLife;
												// Get values from parameters
												converter.GetInteger(param.SubElements[CANConstants.CAN_NODEGUARDING_GUARDTIME].Value, ref vValue, ref lmkType);
												vGuard = Convert.ToUInt32(vValue);
												converter.GetInteger(param.SubElements[CANConstants.CAN_NODEGUARDING_LIFETIMEFACTOR].Value, ref vValue, ref lmkType);
												vLife = Convert.ToUInt16(vValue);
												// Set the download status
												(param as IParameter4).SetDownload((vGuard == 0 || vLife == 0) ? false : true);

											}
											catch
											{ }
										}
									}
								}
							}
						}
					}
					#endregion


					#region Read Sync settings
					XmlNode cobIDSyncNode = FindXmlNodeRecursive(deviceListNode, parameterPrefixWithColon + "CobIdSyncMessage");
					if (cobIDSyncNode != null)
					{
						// GetCobId always assigns its out arguments, so this initial value remains
						// only when no COBId child exists.
						UInt32 iSyncCobId = 0x080;
						UInt32 iCommCycPeriod = 0;

						bool syncWritable = false;
						bool bIs29Bit = false;
						bool bIsEnabled = false;

						int cycleTime = 0;
						int syncwindowlength = 0;

						AccessRight syncAccess = AccessRight.ReadWrite;

						foreach (XmlNode cobidNode in cobIDSyncNode)
						{
							if (cobidNode.Name == parameterPrefixWithColon + "COBId")
							{
								// Sync counts as supported when any COBId child is accepted by
								// GetCobId.
								if (GetCobId(cobidNode, parameterPrefixWithColon, out iSyncCobId, out bIs29Bit, out iCommCycPeriod, out syncWritable))
									supportedFunctions_hasSync = true;

								// Once any COBId child is reported as not writable, the sync
								// access stays Read.
								if (!syncWritable)
									syncAccess = AccessRight.Read;
							}
						}
					
						//CommunicationCyclePeriod
						XmlNode commCyclePeriodNode = FindXmlNodeRecursive(deviceListNode, parameterPrefixWithColon + "CommunicationCyclePeriod");
						// bIsEnabled is overwritten by each GetDataObjectValue call and is not
						// used afterwards.
						if (commCyclePeriodNode != null && GetDataObjectValue(commCyclePeriodNode, parameterPrefixWithColon, out String commCyclePeriod, out bIsEnabled))
						{
							int.TryParse(commCyclePeriod, out cycleTime);
						}
						//SynchronousWindowLength
						XmlNode synWindowLengthNode = FindXmlNodeRecursive(deviceListNode, parameterPrefixWithColon + "SynchronousWindowLength");
						if (synWindowLengthNode != null && GetDataObjectValue(synWindowLengthNode, parameterPrefixWithColon, out String synWindowLength, out bIsEnabled))
						{
							// The window-length flag depends only on the element being readable. A
							// value that does not parse is stored as 0.
							supportedFunctions_hasSyncWindowLength = true;
							int.TryParse(synWindowLength, out syncwindowlength);
						}

						if (paramSet != null)
						{
							if (supportedFunctions_hasSync)
							{
								IParameterSection2 paramSecSync = ParameterHelper.GetOrCreateSection(paramSet, paramSecSlave, "Sync");
								if (paramSecSync != null)
								{
									if (!paramSet.Contains(CANConstants.CAN_DEVICE_SYNC))
									{
										IStringRef nameRef = stringTable.CreateStringRef("", "", ""), descriptionRef = stringTable.CreateStringRef("", "", "Sync-General Parameters");
										param = paramSet.AddParameter(CANConstants.CAN_DEVICE_SYNC, descriptionRef, nameRef, AccessRight.ReadWrite, syncAccess, ChannelType.None, "localTypes:" + CANConstants.CAN_STRUCT_SYNC, paramSecSync);
									}
									else
									{
										param = paramSet.GetParameter(CANConstants.CAN_DEVICE_SYNC);
									}
									if (param != null)
									{
										// Stored as an IEC hex literal. For example, 0x80 becomes
										// "16#80".
										param.SubElements[CANConstants.CAN_SYNC_SYNCCOBID].Value = "16#" + Convert.ToString((Int64)iSyncCobId, 16);
										param.SubElements[CANConstants.CAN_SYNC_COMMCYCLEPERIOD].Value = cycleTime.ToString();
									}

									// The window-length parameter is created only when sync is
									// supported. It lives in the CAN-Parameter section, not in the
									// Sync subsection.
									if (!paramSet.Contains(CANConstants.CAN_DEVICE_SYNCWINDOWLENGTH))
									{
										IStringRef nameRef = stringTable.CreateStringRef("", "", ""), descriptionRef = stringTable.CreateStringRef("", "", "Synchronous Window Length");
										param = paramSet.AddParameter(CANConstants.CAN_DEVICE_SYNCWINDOWLENGTH, descriptionRef, nameRef, AccessRight.ReadWrite, syncAccess, ChannelType.None, "std:UDINT", paramSecSlave);
									}
									else
									{
										param = paramSet.GetParameter(CANConstants.CAN_DEVICE_SYNCWINDOWLENGTH);
									}

									if (param != null)
									{
										param.Value = syncwindowlength.ToString();
									}
								}
							}
						}
					}
					#endregion


					#region Read TimeStamp settings
					XmlNode cobIDTimeStampNode = FindXmlNodeRecursive(deviceListNode, parameterPrefixWithColon + "CobIdTimeStampObject");
					if (cobIDTimeStampNode != null)
					{
						UInt32 iSyncCobId = 0;
						UInt32 iCommCycPeriod = 0;

						bool syncWritable = false;
						bool bIs29Bit = false;

						foreach (XmlNode cobidNode in cobIDTimeStampNode)
						{
							if (cobidNode.Name == parameterPrefixWithColon + "COBId")
							{
								if (GetCobId(cobidNode, parameterPrefixWithColon, out iSyncCobId, out bIs29Bit, out iCommCycPeriod, out syncWritable))
									supportedFunctions_hasTimeStamp = true;
							}
						}
						if (paramSet != null)
						{
							if (supportedFunctions_hasTimeStamp)
							{
								// Writability comes from the last COBId child that was processed.
								AccessRight syncAccess = AccessRight.ReadWrite;
								if (!syncWritable)
									syncAccess = AccessRight.Read;

								if (paramSecSlave != null)
								{
									if (!paramSet.Contains(CANConstants.CAN_DEVICE_TIMESTAMP))
									{
										IStringRef nameRef = stringTable.CreateStringRef("", "", ""), descriptionRef = stringTable.CreateStringRef("", "", "Time Stamp");
										param = paramSet.AddParameter(CANConstants.CAN_DEVICE_TIMESTAMP, descriptionRef, nameRef, AccessRight.Read, syncAccess, ChannelType.None, "localTypes:" + CANConstants.CAN_STRUCT_TIMESTAMP, paramSecSlave);
									}
									else
									{
										param = paramSet.GetParameter(CANConstants.CAN_DEVICE_TIMESTAMP);
									}

									if (param != null)
									{
										param.SubElements[CANConstants.CAN_TIMESTAMP_TIME_PRODUCING_COBID].Value = "16#" + Convert.ToString((Int64)iSyncCobId, 16);

										// Both time-stamp enable flags are reset to False on every
										// run. Only the producing COB-ID is taken from the DTM.
										param.SubElements[CANConstants.CAN_TIMESTAMP_TIME_CONSUMING_ENABLE].Value = Boolean.FalseString;
										param.SubElements[CANConstants.CAN_TIMESTAMP_TIME_PRODUCING_ENABLE].Value = Boolean.FalseString;
									}
								}
							}
						}
					}
					#endregion


					#region Read Emergency settings
					XmlNode cobIDEMCYNode = FindXmlNodeRecursive(deviceListNode, parameterPrefixWithColon + "CobIdEMCY");
					if (cobIDEMCYNode != null)
					{
						// Reset so that an element without a COBId child gives 0, stored as
						// "16#0".
						cobId_emcy = 0;
						UInt32 iCommCycPeriod = 0;

						bool syncWritable = false;
						bool bIs29Bit = false;

						foreach (XmlNode cobidNode in cobIDEMCYNode)
						{
							if (cobidNode.Name == parameterPrefixWithColon + "COBId")
							{
								GetCobId(cobidNode, parameterPrefixWithColon, out cobId_emcy, out bIs29Bit, out iCommCycPeriod, out syncWritable);

								// Emergency counts as supported whenever a COBId child exists,
								// whatever GetCobId returns.
								supportedFunctions_hasEmergency = true;
							}
						}
						if (paramSet != null)
						{
							// The Emergency subsection and its parameters are created even when no
							// COBId child was found.
							IParameterSection2 paramSecEmergency = ParameterHelper.GetOrCreateSection(paramSet, paramSecSlave, "Emergency");
							if (paramSecEmergency != null)
							{
								AccessRight syncAccess = AccessRight.ReadWrite;
								if (!syncWritable)
									syncAccess = AccessRight.Read;

								if (!paramSet.Contains(CANConstants.CAN_DEVICE_EMERGENCY))
								{
									IStringRef nameRef = stringTable.CreateStringRef("", "", ""), descriptionRef = stringTable.CreateStringRef("", "", "Emergency-General Parameters");
									AccessRight acc = AccessRight.Read;
									if (syncWritable)
										acc = AccessRight.ReadWrite;
									param = paramSet.AddParameter(CANConstants.CAN_DEVICE_EMERGENCY, descriptionRef, nameRef, acc, syncAccess, ChannelType.None, "localTypes:" + CANConstants.CAN_STRUCT_EMERGENCY, paramSecEmergency);
									if (param != null)
									{
										// The enable flag is set only when the parameter is first
										// created. Existing parameters keep their enable state.
										if (supportedFunctions_hasEmergency)
										{
											param.SubElements[CANConstants.CAN_EMERGENCY_ENABLE].Value = Boolean.TrueString;
										}
									}
								}
								else
								{
									param = paramSet.GetParameter(CANConstants.CAN_DEVICE_EMERGENCY);
								}

								if (param != null)
								{
									// The COB-ID sub-element is overwritten on every run, unlike
									// the enable flag.
									param.SubElements[CANConstants.CAN_EMERGENCY_EMCYCOBID].Value = "16#" + Convert.ToString((Int64)cobId_emcy, 16);
								}

								if (!paramSet.Contains(CANConstants.CAN_DEVICE_GENERICEMCYCOBID))
								{
									AccessRight acc = AccessRight.Read;
									IStringRef nameRef = stringTable.CreateStringRef("", "", ""), descriptionRef = stringTable.CreateStringRef("", "", "Generic Emergency COBID");
									if (syncWritable)
										acc = AccessRight.ReadWrite;
									param = paramSet.AddParameter(CANConstants.CAN_DEVICE_GENERICEMCYCOBID, descriptionRef, nameRef, acc, syncAccess, ChannelType.None, "std:STRING", paramSecEmergency);
								}
								else
								{
									param = paramSet.GetParameter(CANConstants.CAN_DEVICE_GENERICEMCYCOBID);
								}

								if (param != null)
								{
									// For a 29-bit COB-ID, a quoted $NODEID expression is stored.
									// Otherwise the plain hex literal of the COB-ID is stored. For
									// example, 0x85 becomes "16#85".
									if (bIs29Bit)
									{
										param.Value = "'$NODEID+16#" + Convert.ToString((Int64)iCommCycPeriod, 16).ToUpperInvariant() + "'";
									}
									else
									{
										param.Value = "16#" + Convert.ToString((Int64)cobId_emcy, 16);
									}

									// The generic emergency COB-ID is excluded from download when
									// the parameter supports IParameter5.
									if (param is IParameter5)
										(param as IParameter5).SetDownload(false);
								}
							}
						}
					}
					#endregion


					#region Read Emergency inhibit time
					XmlNode emcyInhibitTimeNode = FindXmlNodeRecursive(deviceListNode, parameterPrefixWithColon + "InhibitTimeEMCY");
					if (emcyInhibitTimeNode != null)
					{
						bool writeAccessEmcyInhibit = false;

						// Search inhibitTimeEMCY attribute
						XmlAttribute emergInhibitAttr = emcyInhibitTimeNode.Attributes["fdt:writeAccess"];
						if (emergInhibitAttr != null)
						{
							writeAccessEmcyInhibit = (emergInhibitAttr.Value == "1" ? true : false);
						}

						emergInhibitAttr = emcyInhibitTimeNode.Attributes["inhibitTimeEMCY"];
						UInt16 u16InhibittimeEmcy = 0;
						if (emergInhibitAttr != null)
						{
							UInt16.TryParse(emergInhibitAttr.Value, out u16InhibittimeEmcy);
							// Inhibit time counts as supported whenever the attribute exists. A
							// value that does not parse is stored as 0.
							supportedFunctions_hasInhibitTime = true;

							if (paramSet != null)
							{
								IParameterSection2 paramSecEmergency = ParameterHelper.GetOrCreateSection(paramSet, paramSecSlave, "Emergency");
								if (paramSecEmergency != null)
								{
									AccessRight acc = AccessRight.ReadWrite;
									if (!writeAccessEmcyInhibit)
										acc = AccessRight.Read;

									if (!paramSet.Contains(CANConstants.CAN_DEVICE_EMCYINHIBITTIME))
									{
										IStringRef nameRef = stringTable.CreateStringRef("", "", ""), descriptionRef = stringTable.CreateStringRef("", "", "Inhibit Time");
										// The same access right is used both offline and online,
										// depending on the writeAccess attribute.
										param = paramSet.AddParameter(CANConstants.CAN_DEVICE_EMCYINHIBITTIME, descriptionRef, nameRef, acc, acc, ChannelType.None, "std:UINT", paramSecEmergency);
									}
									else
									{
										param = paramSet.GetParameter(CANConstants.CAN_DEVICE_EMCYINHIBITTIME);
									}

									if (param != null)
									{
										param.Value = u16InhibittimeEmcy.ToString();
										// The inhibit time is excluded from download when the
										// parameter supports IParameter4.
										if (param is IParameter4)
											(param as IParameter4).SetDownload(false);
									}
								}
							}
						}
					}
					#endregion


					#region Read PDO channels
					bool supportedFunctions_hasPDOsReceive = false;
					bool supportedFunctions_hasPDOsTransmit = false;
					bool supportedFunctions_hasPDOsMappingReceive = false;
					bool supportedFunctions_hasPDOsMappingTransmit = false;

					// The DTM's process-channel documents are turned into the channel list used to
					// build the receive and transmit PDO lists.
					List<DTMProcessChannel> lstProcessChannels = GetProcessChannels(xmlProcessChannels);

					List<PDO> pdosReceive, pdosTransmit;
					ReadPDOSettings(deviceListNode, lstProcessChannels, parameterPrefixWithColon, out pdosReceive, out pdosTransmit);

					// A non-empty list sets both the PDO flag and the mapping flag for that
					// direction. These flags go into Supported Functions later.
					if (pdosReceive != null && pdosReceive.Count > 0)
					{
						supportedFunctions_hasPDOsReceive = true;
						supportedFunctions_hasPDOsMappingReceive = true;
					}
					if (pdosTransmit != null && pdosTransmit.Count > 0)
					{
						supportedFunctions_hasPDOsTransmit = true;
						supportedFunctions_hasPDOsMappingTransmit = true;
					}

					// read PDOs in from xml document to PDO List
					// create objects in plc config
					{
						// The PDOHelper receives true for receive PDOs and false for transmit
						// PDOs. For each direction the I/O mapping is created before the
						// configuration is saved on the connector.
						PDOHelper PDOHelperRX = new PDOHelper(true, deviceObject, pdosReceive, null);
						PDOHelperRX.CreateIOMapping(connector);
						PDOHelperRX.SaveToConfig(connector);
						PDOHelper PDOHelperTX = new PDOHelper(false, deviceObject, pdosTransmit, null);
						PDOHelperTX.CreateIOMapping(connector);
						PDOHelperTX.SaveToConfig(connector);
					}

					{
						// Make sure a NOT existing emergency object leads to the semantically correctly truthvalue
						if (paramSet.Contains(CANConstants.CAN_DEVICE_EMERGENCY))
						{
							IParameter parEmergency = paramSet.GetParameter(CANConstants.CAN_DEVICE_EMERGENCY);
							if (parEmergency != null)
							{
								Tristate switchOn = Tristate.off;
								if (supportedFunctions_hasEmergency)
								{
									switchOn = Tristate.on;
								}

								// Update CANId
								if (paramSet.Contains(CANConstants.CAN_DEVICE_GENERICEMCYCOBID))
								{
									string cobIDString = paramSet.GetParameter(CANConstants.CAN_DEVICE_GENERICEMCYCOBID).Value;
									if (cobIDString != null && cobIDString != "")
									{
										CobIDHelper.CalcCobID(/*isDownload*/false, cobIDString, parEmergency, CANConstants.CAN_EMERGENCY_EMCYCOBID, switchOn, canNodeID, out cobId_emcy);
									}
								}
							}
						}

						// PDO Receive
						if (paramSet.Contains(CANConstants.CAN_PDORECEIVE_NUMBER_SUPPORTED))
						{
							// The count comes from the number-supported parameter. A value that is
							// missing or not numeric gives 0, so no PDO is checked.
							string pdoscanReceive = paramSet.GetParameter(CANConstants.CAN_PDORECEIVE_NUMBER_SUPPORTED).Value;
							Int32.TryParse(pdoscanReceive, out int pdosCountReceive);
							int z = 0;
							for (int i = 0; i < pdosCountReceive; i++)
							{
								// Get address for current item
								long paramaddress = CANConstants.CAN_PDORECEIVE_START_ADDRESS + z * CANConstants.CAN_PDORECEIVE_MAPPING_INCREMENT_PER_PDO;
								// Skips address slots without a COB-ID parameter at offset +1,
								// stopping at slot 512. A count larger than the existing slots
								// ends with the Contains check below failing.
								while (!paramSet.Contains(paramaddress + 1) && z < 512)
								{
									z++;
									// Get address for current item
									paramaddress = CANConstants.CAN_PDORECEIVE_START_ADDRESS + z * CANConstants.CAN_PDORECEIVE_MAPPING_INCREMENT_PER_PDO;
								}

								if (paramSet.Contains(paramaddress + 1))
								{
									// Get searched cobId
									string cobIDString = paramSet.GetParameter(paramaddress + 1).Value;

									if (paramSet.Contains(paramaddress))
									{
										IParameter pdoParam = paramSet.GetParameter(paramaddress);
										// CheckPDOCobID runs only when CalcCobID returns false. It
										// receives the COB-ID that CalcCobID placed in cobId_emcy.
										if (pdoParam != null && !CobIDHelper.CalcCobID(/*isDownload*/false, cobIDString, pdoParam, CANConstants.CAN_PARAMETER_PDO_COBID, Tristate.tristate, canNodeID, out cobId_emcy))
										{
											CobIDHelper.CheckPDOCobID(cobId_emcy);
										}
									}
									// Moves past the slot just handled, so the next search starts
									// after it.
									z++;
								}

							}
						}

						// PDO Transmit
						if (paramSet.Contains(CANConstants.CAN_PDOTRANSMIT_NUMBER_SUPPORTED))
						{
							string pdoscanTransmit = paramSet.GetParameter(CANConstants.CAN_PDOTRANSMIT_NUMBER_SUPPORTED).Value;
							Int32.TryParse(pdoscanTransmit, out int pdosCountTransmit);
							int z = 0;
							for (int i = 0; i < pdosCountTransmit; i++)
							{
								// Get address for current item
								long paramaddress = CANConstants.CAN_PDOTRANSMIT_START_ADDRESS + z * CANConstants.CAN_PDORECEIVE_MAPPING_INCREMENT_PER_PDO;
								while (!paramSet.Contains(paramaddress + 1) && z < 512)
								{
									z++;
									// Get address for current item
									paramaddress = CANConstants.CAN_PDOTRANSMIT_START_ADDRESS + z * CANConstants.CAN_PDORECEIVE_MAPPING_INCREMENT_PER_PDO;
								}

								if (paramSet.Contains(paramaddress + 1))
								{
									// Get searched cobId
									string cobIDString = paramSet.GetParameter(paramaddress + 1).Value;

									if (paramSet.Contains(paramaddress))
									{
										IParameter pdoParam = paramSet.GetParameter(paramaddress);
										if (pdoParam != null && !CobIDHelper.CalcCobID(/*isDownload*/false, cobIDString, pdoParam, CANConstants.CAN_PARAMETER_PDO_COBID, Tristate.tristate, canNodeID, out cobId_emcy))
										{
											CobIDHelper.CheckPDOCobID(cobId_emcy);
										}
									}
									z++;
								}
							}
						}
					}
					#endregion

					#region Read MutipleSDOServerChannel
					// Check if parameter exists and multiple server channels are not
					// supported by the eds file
					if (paramSet.Contains(CANConstants.CAN_DEVICE_SUPPORTEDFUNCTIONS))
					{
						IParameter tmpParam = paramSet.GetParameter(CANConstants.CAN_DEVICE_SUPPORTEDFUNCTIONS);
						if (tmpParam != null && tmpParam.SubElements.Contains(CANConstants.CAN_SUPPORTED_MULTIPLESDOCHANNELS))
						{
							// Only the exact text "FALSE" triggers this. The flag is set to "TRUE"
							// and an extra SDO channel may be configured. Any other value is
							// replaced by "False" in the else branch.
							if (tmpParam.SubElements[CANConstants.CAN_SUPPORTED_MULTIPLESDOCHANNELS].Value == "FALSE")
							{
								tmpParam.SubElements[CANConstants.CAN_SUPPORTED_MULTIPLESDOCHANNELS].Value = "TRUE";
								try
								{
									// The EDS file is reached through the device's meta object. A
									// failed cast gives null, and the resulting exception goes to
									// the catch below, which only logs.
									ICanEdsFile3 canEdsFile3 = new EDSFileHelper(deviceObject.MetaObject).EDSFile as ICanEdsFile3;
									List<Int32> accessRights = canEdsFile3.GetSDOServerChannelAccessRights();
									// Index 1 holds the second SDO server channel's access right.
									// The channel is configured only when that entry exists and is
									// neither notExisting nor readWriteStatic.
									if (/*SDOC channel exists*/accessRights != null && accessRights.Count >= 2 && accessRights[1] != (int)SDOAccessRight.notExisting && accessRights[1] != (int)SDOAccessRight.readWriteStatic)
									{
										// Create SDO channel configuration
										CheckCANbusSettings CheckCANIdInDcf = new CheckCANbusSettings();
										// The free node IDs are taken from the CANopen manager
										// device's bus. Nothing is created when there are none.
										List<byte> freeNodeIDs = CheckCANIdInDcf.GetFreeNodeIDs(CANHelper.GetCanOpenManagerDevice(deviceObject));
										if (freeNodeIDs != null && freeNodeIDs.Count > 0)
										{
											// Both parameters are created only when neither
											// exists, so a configuration made earlier is never
											// changed.
											if (/*CAN_SDOCHANNEL_CONFIGLENGTH does not exist*/!paramSet.Contains(CANConstants.CAN_SDOCHANNEL_CONFIGLENGTH)
												&& (/*CAN_SDOCHANNEL_CONFIG does not exist*/!paramSet.Contains(CANConstants.CAN_SDOCHANNEL_CONFIG)))
											{
												// Create parameters
												IStringRef name = paramSet.StringTable.CreateStringRef("", "", "");
												IStringRef description = paramSet.StringTable.CreateStringRef("", "", "SDOChannelConfigLength");
												IParameter channelConfigLength = paramSet.AddParameter(
													CANConstants.CAN_SDOCHANNEL_CONFIGLENGTH,
													description,
													name,
													AccessRight.Read,
													AccessRight.Read,
													ChannelType.None,
													"std:USINT",
													paramSecSlave);
												// The length 1 matches the single-element array type
												// ARRAY[0..0] of the config parameter below.
												channelConfigLength.Value = "1";
												string channelConfigType = "std:ARRAY[0..0] OF USINT";
												name = paramSet.StringTable.CreateStringRef("", "", "");
												description = paramSet.StringTable.CreateStringRef("", "", "SDOChannelConfig");
												IParameter channelConfig = paramSet.AddParameter(
													CANConstants.CAN_SDOCHANNEL_CONFIG,
													description,
													name,
													AccessRight.Read,
													AccessRight.Read,
													ChannelType.None,
													channelConfigType,
													paramSecSlave);
												// Takes the last free node ID. For example, free IDs
												// 5, 9 and 12 give the array {12}.
												byte[] channelConfigValue = { freeNodeIDs[freeNodeIDs.Count - 1] };
												string strChannelConfigValue = ConvertHelper.ConvertArrayToString(channelConfigValue);
												channelConfig.Value = strChannelConfigValue;
											}
										}
									}
								}
								catch(Exception e)
								{
									// Failures here are only logged, and the main processing
									// continues.
									Debug.WriteLine("Failed to create additional SDO channel: " + e.Message);
								}
							}
							else
							{
								tmpParam.SubElements[CANConstants.CAN_SUPPORTED_MULTIPLESDOCHANNELS].Value = "False";
							}
						}
					}
					#endregion

					if (paramSet != null && paramSecSupportedFunctions != null)
					{
						// Created in the Supported Functions section when missing. Both access
						// rights are Read.
						if (!paramSet.Contains(CANConstants.CAN_DEVICE_SUPPORTEDFUNCTIONS))
						{
							IStringRef descriptionRef = stringTable.CreateStringRef("", "", "Supported Functions"), nameRef = stringTable.CreateStringRef("", "", "SupportedFunctions");
							param = paramSet.AddParameter(CANConstants.CAN_DEVICE_SUPPORTEDFUNCTIONS, nameRef, descriptionRef, AccessRight.Read, AccessRight.Read, ChannelType.None, "localTypes:" + CANConstants.CAN_BITFIELD_SUPPORTED_FUNCTIONS, paramSecSupportedFunctions);
						}
						else
						{
							param = paramSet.GetParameter(CANConstants.CAN_DEVICE_SUPPORTEDFUNCTIONS);
						}

						XmlNode supportedBs = FindXmlNodeRecursive(deviceListNode, parameterPrefixWithColon + "SupportedBaudRates");
						IParameter paramSupFunction = param;

						// All supported-function flags are written only when the DTM lists
						// SupportedBaudRates. Without that element, the parameter keeps its
						// previous flags.
						if (paramSupFunction != null && supportedBs != null)
						{
							paramSupFunction.SubElements[CANConstants.CAN_SUPPORTED_RXPDOS].Value = supportedFunctions_hasPDOsReceive.ToString();
							paramSupFunction.SubElements[CANConstants.CAN_SUPPORTED_RXPDOMAPPING].Value = supportedFunctions_hasPDOsMappingReceive.ToString();
							paramSupFunction.SubElements[CANConstants.CAN_SUPPORTED_TXPDOS].Value = supportedFunctions_hasPDOsTransmit.ToString();
							paramSupFunction.SubElements[CANConstants.CAN_SUPPORTED_TXPDOMAPPING].Value = supportedFunctions_hasPDOsMappingTransmit.ToString();
							paramSupFunction.SubElements[CANConstants.CAN_SUPPORTED_NODEGUARDING_SUPPORTED].Value = supportedFunctions_nodeguarding.ToString();
							paramSupFunction.SubElements[CANConstants.CAN_SUPPORTED_HEARTBEATCONSUMING_SUPPORTED].Value = supportedFunctions_heartbeatconsuming.ToString();
							paramSupFunction.SubElements[CANConstants.CAN_SUPPORTED_HEARTBEATPRODUCING_SUPPORTED].Value = supportedFunctions_heartbeatproducing.ToString();
							paramSupFunction.SubElements[CANConstants.CAN_SUPPORTED_TIMESTAMP_SUPPORTED].Value = supportedFunctions_hasTimeStamp.ToString();
							// The 29-bit and high-resolution flags for time, sync and emergency
							// are always cleared. The simple boot-up master flag is always set.
							paramSupFunction.SubElements[CANConstants.CAN_SUPPORTED_TIME29BITCOBID].Value = Boolean.FalseString;
							paramSupFunction.SubElements[CANConstants.CAN_SUPPORTED_TIMEHIGHRESOLUTION].Value = Boolean.FalseString;
							paramSupFunction.SubElements[CANConstants.CAN_SUPPORTED_SYNC_SUPPORTED].Value = supportedFunctions_hasSync.ToString();
							paramSupFunction.SubElements[CANConstants.CAN_SUPPORTED_SYNC29BITCOBID].Value = Boolean.FalseString;
							paramSupFunction.SubElements[CANConstants.CAN_SUPPORTED_SYNCWINDOWLENGTHAVAILABLE].Value = supportedFunctions_hasSyncWindowLength.ToString();
							paramSupFunction.SubElements[CANConstants.CAN_SUPPORTED_EMCY_SUPPORTED].Value = supportedFunctions_hasEmergency.ToString();
							paramSupFunction.SubElements[CANConstants.CAN_SUPPORTED_INHIBITTIME_AVAILABLE].Value = supportedFunctions_hasInhibitTime.ToString();
							paramSupFunction.SubElements[CANConstants.CAN_SUPPORTED_EMCY29BITCOBID].Value = Boolean.FalseString;
							paramSupFunction.SubElements[CANConstants.CAN_SUPPORTED_SIMPLEBOOTUPMASTER].Value = Boolean.TrueString;
							paramSupFunction.SubElements[CANConstants.CAN_SUPPORTED_SIMPLEBOOTUPSLAVE].Value = networkManagement_bootUpSlave.ToString();

							// reset baudrate values
							paramSupFunction.SubElements[CANConstants.CAN_SUPPORTED_BAUDRATE_10].Value = Boolean.FalseString;
							paramSupFunction.SubElements[CANConstants.CAN_SUPPORTED_BAUDRATE_20].Value = Boolean.FalseString;
							paramSupFunction.SubElements[CANConstants.CAN_SUPPORTED_BAUDRATE_50].Value = Boolean.FalseString;
							paramSupFunction.SubElements[CANConstants.CAN_SUPPORTED_BAUDRATE_100].Value = Boolean.FalseString;
							paramSupFunction.SubElements[CANConstants.CAN_SUPPORTED_BAUDRATE_125].Value = Boolean.FalseString;
							paramSupFunction.SubElements[CANConstants.CAN_SUPPORTED_BAUDRATE_250].Value = Boolean.FalseString;
							paramSupFunction.SubElements[CANConstants.CAN_SUPPORTED_BAUDRATE_500].Value = Boolean.FalseString;
							paramSupFunction.SubElements[CANConstants.CAN_SUPPORTED_BAUDRATE_800].Value = Boolean.FalseString;
							paramSupFunction.SubElements[CANConstants.CAN_SUPPORTED_BAUDRATE_1000].Value = Boolean.FalseString;

							paramSupFunction.SubElements[CANConstants.CAN_SUPPORTED_DYNAMICCHANNELSSUPPORTED].Value = networkManagement_dynamicChannels.ToString();
							paramSupFunction.SubElements[CANConstants.CAN_SUPPORTED_GROUPMESSAGINGSUPPORTED].Value = networkManagement_groupMessaging.ToString();

							// take over baudrates
							foreach (XmlNode baudRet in supportedBs.ChildNodes)
							{
								// All baud-rate flags were cleared just before, so after this loop
								// only the listed rates are true. Unrecognised rate strings are
								// ignored.
								if (baudRet.Name == parameterPrefixWithColon + "BaudRate")
								{
									// Search baudRateValue attribute
									XmlAttribute deviceTypenAttr = baudRet.Attributes["baudRateValue"];
									if (deviceTypenAttr != null)
									{
										// set baudrate support flags
										switch (deviceTypenAttr.Value)
										{
											case "10Kbps":
												paramSupFunction.SubElements[CANConstants.CAN_SUPPORTED_BAUDRATE_10].Value = Boolean.TrueString;
												break;
											case "20Kbps":
												paramSupFunction.SubElements[CANConstants.CAN_SUPPORTED_BAUDRATE_20].Value = Boolean.TrueString;
												break;
											case "50Kbps":
												paramSupFunction.SubElements[CANConstants.CAN_SUPPORTED_BAUDRATE_50].Value = Boolean.TrueString;
												break;
											case "100Kbps":
												paramSupFunction.SubElements[CANConstants.CAN_SUPPORTED_BAUDRATE_100].Value = Boolean.TrueString;
												break;
											case "125Kbps":
												paramSupFunction.SubElements[CANConstants.CAN_SUPPORTED_BAUDRATE_125].Value = Boolean.TrueString;
												break;
											case "250Kbps":
												paramSupFunction.SubElements[CANConstants.CAN_SUPPORTED_BAUDRATE_250].Value = Boolean.TrueString;
												break;
											case "500Kbps":
												paramSupFunction.SubElements[CANConstants.CAN_SUPPORTED_BAUDRATE_500].Value = Boolean.TrueString;
												break;
											case "800Kbps":
												paramSupFunction.SubElements[CANConstants.CAN_SUPPORTED_BAUDRATE_800].Value = Boolean.TrueString;
												break;
											case "1000Kbps":
												paramSupFunction.SubElements[CANConstants.CAN_SUPPORTED_BAUDRATE_1000].Value = Boolean.TrueString;
												break;
											default:
												break;
										}
									}

								}
							}
						}
					}

					//create device type parameter
					if (paramSet != null && paramSecSlave != null)
					{
						// The device-type parameter is created read-only when missing. The value
						// below always resets it to 0.
						if (!paramSet.Contains(CANConstants.CAN_DEVICE_DEVICETYPE))
						{
							IStringRef descriptionRef = stringTable.CreateStringRef("", "", ""), nameRef = stringTable.CreateStringRef("", "", "Device-Type");
							param = paramSet.AddParameter(CANConstants.CAN_DEVICE_DEVICETYPE, nameRef, descriptionRef, AccessRight.Read, AccessRight.Read, ChannelType.None, "std:UDINT", paramSecSlave);
						}
						else
						{
							param = paramSet.GetParameter(CANConstants.CAN_DEVICE_DEVICETYPE);
						}

						if (param != null)
						{
							param.Value = "0";
						}
					}

					// Save the SDOs again so that the SDOList is updated!
					SDOHelper SDOHelperToSlave = new SDOHelper(deviceObject, false, new EDSFileHelper(deviceObject.MetaObject));
					// The existing SDO configuration is loaded first. Its list is then replaced,
					// so the SDOs parsed from DeviceParam entries are what GenerateAndSaveSDOs
					// receives.
					SDOHelperToSlave.LoadSDOFromConfig(false, false);
					SDOHelperToSlave.SDOList = enteredSDOs;
					SDOHelperToSlave.GenerateAndSaveSDOs();
				}
			}
			catch
			{
				// The finally block still runs on this path and writes back a modified object.
				retval = false;
				return retval;
			}
			finally
			{
				// Only an object that was taken for modification, when no device editor was open,
				// is written back here. The write happens on every exit path after it was
				// obtained.
				if (metaObject != null && metaObject.IsToModify)
				{
					SystemInstances.ObjectMgr.SetObject(metaObject, true, null);
				}
			}

			// Reached both after a full update and when no usable device object or connector was
			// found.
			return true;
		}
	}
}
