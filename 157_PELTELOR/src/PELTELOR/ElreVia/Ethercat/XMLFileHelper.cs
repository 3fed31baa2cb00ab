/*
 * Reads an EtherCAT device's XML description, or its EDS file as a fallback, to answer capability
 * queries and build an object dictionary, and moves SDO and IDN startup lists between memory and
 * the connector's host parameter set. ReadDescription parses the file once, and most query members
 * call it first. DeviceFound picks the matching device entry and ReadDescriptionDevice copies its
 * mailbox, EEPROM, slot, clock and safety data into fields. Several getters only return those
 * fields, so a reading member must run before them. The dictionary lives in _sdoarray as per-index
 * lists of SDOITEM, which the load methods also use for enum texts.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using PELTELOR.ElreVia.Ethercat.EtherCATInfoClass;
using PdoTypeEntry = PELTELOR.ElreVia.Ethercat.EtherCATModuleClass.PdoTypeEntry;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.EdsFiles;
using PELTELOR.ElreVia.Core.Objects;
using System.Collections;

namespace PELTELOR.ElreVia.Ethercat
{
	/// <summary>
	/// Each instance holds the parse results for one device; module descriptions are read through
	/// separate instances created while building the object dictionary.
	/// </summary>
	public class XMLFileHelper
	{
		/// <summary>
		/// Set only by the IDeviceObject constructor; while it is null the file-opening methods
		/// return null.
		/// </summary>
		private IDeviceObject _device;
		public IDeviceObject Device
		{
			get { return _device; }
		}
		/// <summary>
		/// Set to true around OpenFileStream and reset once it returns, so it stays true only when
		/// the open threw; later calls then skip the file instead of opening it again.
		/// </summary>
		private bool _bXMLFileMissing = false;
		private bool _bXMLDictFileMissing = false;
		/// <summary>
		/// Product code and revision from the connectors, read on the first DeviceFound call; while
		/// both are still zero they are read again on every call.
		/// </summary>
		private uint uiProductcode = 0;
		private uint uiRevision = 0;
		/// <summary>
		/// Parsed description; once it is non-null ReadDescription returns at once, so the file is
		/// not parsed again by this instance.
		/// </summary>
		private EtherCATInfo _ethercatdevice;
		/// <summary>
		/// Module entry whose ident equals the one stored on a module connector; its profile adds
		/// to the object dictionary.
		/// </summary>
		private EtherCATInfoDescriptionsModule _ethercatmodule;
		/// <summary>
		/// Protocol and feature flags filled from the matched device entry; the mailbox ones are
		/// only ever set to true here, never cleared.
		/// </summary>
		private bool _bHasCanOpen = false;
		private bool _bHasDistributedClock = false;
		private bool _bHasAssignToPdi = false;
		private bool _bHasSercos = false;
		private bool _bHasEoE = false;
		private bool _bNeedsEoEIPAddress = false;
		private bool _bHasFileOverEtherCAT = false;
		/// <summary>
		/// Defaults to 1; NbrSercosChannels also raises any value below 1 to 1.
		/// </summary>
		private int _iNbrSoEChannels = 1;
		/// <summary>
		/// Default of 0x800 (2048) applies when the EEPROM has no ByteSize; a ByteSize that does
		/// not parse as a decimal uint sets it to 0.
		/// </summary>
		private uint _uiEEpromSize = 0x800;
		private byte[] _byConfigData;
		/// <summary>
		/// Kept only until a matching device is read; then replaced by device.Physics, even when
		/// that is null.
		/// </summary>
		private string _stPhysics = "YY";
		private InfoTypeStationAliasSupported _StationAlias;
		/// <summary>
		/// Object dictionary: each element is an ArrayList of SDOITEM sharing one index, grouped by
		/// AddSDOItem. It is null until a CreateObjectDirectory method runs and is swapped out for
		/// a while when safety parameters are read.
		/// </summary>
		private ArrayList _sdoarray;
		/// <summary>
		/// Startup lists filled by the load methods and written by the save methods; their Count
		/// also decides which old parameter positions the delete methods remove.
		/// </summary>
		private ArrayList _sdoList = new ArrayList();
		private ArrayList _idnList = new ArrayList();
		
		/// <summary>
		/// Rebuilt on each ReadDescriptionDevice call, one item per distributed clock op mode.
		/// </summary>
		private List<DistributedClockItem> _listDistributedClockSettings = new List<DistributedClockItem>();
		
		/// <summary>
		/// Appended to by ReadDescriptionDevice and never cleared; a non-empty list turns on module
		/// merging in CreateObjectDirectoryFromXML.
		/// </summary>
		private List<ModulePdoGroup> _liModulePdoGroup = new List<ModulePdoGroup>();
		
		/// <summary>
		/// Device-level slot settings; each SlotData starts from these and is then overridden by
		/// slot-level values.
		/// </summary>
		private SlotsData _slotsData = new SlotsData();
		
		/// <summary>
		/// One entry per slot, in description order; the merge step in CreateObjectDirectoryFromXML
		/// reads slot groups from it by position.
		/// </summary>
		private List<SlotData> _liSlotData = new List<SlotData>();

		/// <summary>
		/// Most members need this constructor, because file access and connector parameters all go
		/// through _device.
		/// </summary>
		public XMLFileHelper(IDeviceObject device)
		{
			_device = device;
		}

		/// <summary>
		/// Uses an already parsed description; _device stays null, and because _ethercatdevice is
		/// set ReadDescription never reads a file.
		/// </summary>
		public XMLFileHelper(EtherCATInfo ethercatdevice)
		{
			_ethercatdevice = ethercatdevice;
		}

		/// <summary>
		/// Returns null when there is no device, no common XML file reference, or an earlier open
		/// failed; the caller owns the returned stream and must close it.
		/// </summary>
		public Stream OpenXMLFile()
		{
			Stream xmlStream = null;
			if (_device != null && _device.DeviceInfo != null)
			{
				// The indexer result is cast with as, so an entry of another type counts as
				// missing.
				IRepositoryFileReference xmlFile = _device.DeviceInfo.AdditionalFiles[ETCConstants.FILEKEY_COMMON_XML] as IRepositoryFileReference;
				if (xmlFile != null && !_bXMLFileMissing)
				{
					// Marked missing before the open; if OpenFileStream throws, the reset below is
					// skipped and the flag stays set.
					_bXMLFileMissing = true;
					xmlStream = xmlFile.OpenFileStream();
					_bXMLFileMissing = false;
				}
			}
			return xmlStream;
		}

		/// <summary>
		/// Same pattern as OpenXMLFile for the separate dictionary file, with its own failure flag.
		/// </summary>
		public Stream OpenDictXMLFile()
		{
			Stream xmlStream = null;
			if (_device != null && _device.DeviceInfo != null)
			{
				IRepositoryFileReference xmlFile = _device.DeviceInfo.AdditionalFiles[ETCConstants.FILEKEY_COMMON_XML_DICT] as IRepositoryFileReference;
				if (xmlFile != null && !_bXMLDictFileMissing)
				{
					_bXMLDictFileMissing = true;
					xmlStream = xmlFile.OpenFileStream();
					_bXMLDictFileMissing = false;
				}
			}
			return xmlStream;
		}

		/// <summary>
		/// Decides whether a device entry of the description belongs to this device by comparing
		/// its product code and revision with the values stored on the device's slave or logical
		/// connectors.
		/// </summary>
		private bool DeviceFound(EtherCATInfoDescriptionsDevice device)
		{
			IConverterFromIEC convertFromIEC = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
			// Both values are cached in fields; when several matching connectors carry them, the
			// last one read wins.
			if (uiProductcode == 0 && uiRevision == 0)
			{
				foreach(IConnector connector in _device.Connectors)
				{
					if (connector.ModuleType == ETCConstants.SLAVE_TYPE || connector.ModuleType == ETCConstants.LOGICAL_TYPE)
					{
						if (connector.HostParameterSet.Contains(ETCConstants.ETC_PRODUCTCODESLAVE))
						{
							int iValue;
							// The value is read as int and cast to uint, so a negative int keeps
							// its bit pattern.
							ConvertHelper.ConvertToInt32(convertFromIEC, connector.HostParameterSet.GetParameter(ETCConstants.ETC_PRODUCTCODESLAVE).Value, out iValue);
							uiProductcode = (uint)iValue;
						}
						if (connector.HostParameterSet.Contains(ETCConstants.ETC_REVNUMBEROFSLAVE))
						{
							int iValue;
							ConvertHelper.ConvertToInt32(convertFromIEC, connector.HostParameterSet.GetParameter(ETCConstants.ETC_REVNUMBEROFSLAVE).Value, out iValue);
							uiRevision = (uint)iValue;
						}
					}
				}
			}
			// XML writes hex as #x…; ConvertToIEC turns "#x00001234" into "16#00001234", which the
			// IEC converter reads as 0x1234.
			string stValue = ConvertToIEC(device.Type.ProductCode);
			string stRevValue = ConvertToIEC(device.Type.RevisionNo);
			uint uiValue;
			ConvertHelper.ConvertToUInt32(convertFromIEC, stValue, out uiValue);
			uint uiRevValue;
			ConvertHelper.ConvertToUInt32(convertFromIEC, stRevValue, out uiRevValue);
			// The first alternative also requires both numbers to match, so in effect a device
			// matches whenever product code and revision are equal, whatever its name.
			if((device.Name[0].Value == _device.DeviceInfo.Name) && (uiProductcode == uiValue) && (uiRevision == uiRevValue)
				|| (uiProductcode == uiValue) && (uiRevision == uiRevValue))
			{
				return true;
			}
			// A HideType revision counts as a match too, still with the device's own product code;
			// e.g. a device entry of revision 2 listing a HideType revision 1 matches a connector
			// revision of 1.
			if (device.HideType != null)
			{
				foreach(DeviceTypeHideType hideType in device.HideType)
				{
					if (hideType.RevisionNo != null)
					{
						stRevValue = ConvertToIEC(hideType.RevisionNo);
						ConvertHelper.ConvertToUInt32(convertFromIEC, stRevValue, out uiRevValue);
						if ((device.Name[0].Value == _device.DeviceInfo.Name) && (uiProductcode == uiValue) && (uiRevision == uiRevValue)
							|| (uiProductcode == uiValue) && (uiRevision == uiRevValue))
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Reads the separate dictionary file into _sdoarray through ReadDictionary. A missing
		/// file, a document that is not an EtherCATDict or any exception leaves _sdoarray
		/// unchanged, apart from items added before the exception.
		/// </summary>
		private void ReadDictDescription()
		{
			try
			{
				// using accepts a null stream; the if below then skips the body.
				using (Stream file = OpenDictXMLFile())
				if (file != null)
				{
					XmlTextReader reader = new XmlTextReader(file);
					// With the resolver set to null, external entities and DTD references in the
					// file are not fetched.
					reader.XmlResolver = null;
					XmlSerializer ser = new XmlSerializer(typeof(EtherCATDict));
					// CanDeserialize checks only that the root element fits EtherCATDict.
					if (ser.CanDeserialize(reader))
					{
						Object deserialized = ser.Deserialize(reader);
						if (deserialized is EtherCATDict)
						{
							EtherCATDict etherCATDict = deserialized as EtherCATDict;
							if (etherCATDict.Dictionary != null)
							{
								ReadDictionary(etherCATDict.Dictionary);
							}
						}
					}
					reader.Close();
					file.Close();
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Parses the common XML file once, selects the module entry and reads every matching
		/// device entry into fields; all exceptions are swallowed, leaving whatever was read so
		/// far.
		/// </summary>
		private void ReadDescription()
		{
			if (_ethercatdevice == null)
			{
				try
				{
					using (Stream file = OpenXMLFile())
					if (file != null)
					{
						XmlTextReader reader = new XmlTextReader(file);
						reader.XmlResolver = null;
						XmlSerializer ser = new XmlSerializer(typeof(EtherCATInfo));
						// First try: the file is a full EtherCATInfo document.
						if (ser.CanDeserialize(reader))
						{
							Object deserialized = ser.Deserialize(reader);
							Type ty = deserialized.GetType();
							if (deserialized is EtherCATInfo)
							{
								_ethercatdevice = (EtherCATInfo)deserialized;
							}
						}
						// Fallback for a module-only document: the Modules element under the
						// EtherCATModule root is wrapped in memory as
						// EtherCATInfo/Descriptions/Modules and deserialized again, so modules are
						// looked up the same way as in a device description.
						if(_ethercatdevice == null)
						{
							XmlDocument ethercatModuleDoc = new XmlDocument();
							ethercatModuleDoc.Load(reader);
							MemoryStream memStream = new MemoryStream();
							XmlTextWriter writer = new XmlTextWriter(memStream, Encoding.UTF8);
							writer.Formatting = Formatting.Indented;
							writer.WriteStartDocument(false);
							writer.WriteStartElement("EtherCATInfo");
							XmlNode etherCATModuleNode = ethercatModuleDoc["EtherCATModule"];
							writer.WriteStartElement("Descriptions");
							// WriteRaw copies the Modules markup unchanged; a document without an
							// EtherCATModule or Modules element throws here, and the catch below
							// swallows it.
							writer.WriteRaw(etherCATModuleNode["Modules"].OuterXml);
							writer.WriteEndElement();
							writer.WriteEndElement();
							writer.WriteEndDocument();
							writer.Flush();

							// GetBuffer may be longer than the data written, so the new stream is
							// cut to Position, the number of bytes the writer flushed.
							MemoryStream newStream = new MemoryStream(memStream.GetBuffer(), 0, (int)memStream.Position);
							XmlTextReader tempReader = new XmlTextReader(newStream);
							XmlSerializer dummy = new XmlSerializer(typeof(EtherCATInfo));
							// CanDeserialize is called on ser and Deserialize on dummy; both are
							// serializers for EtherCATInfo.
							if(ser.CanDeserialize(tempReader))
							{
								Object deserialized = dummy.Deserialize(tempReader);
								Type ty = deserialized.GetType();
								if(deserialized is EtherCATInfo)
								{
									_ethercatdevice = (EtherCATInfo)deserialized;
								}
							}
						}
						if (_ethercatdevice != null && _ethercatdevice.Descriptions != null)
						{
							if (_ethercatdevice.Descriptions.Modules != null)
							{
								// The module ident comes from the module connectors; if several
								// carry it the last one wins, and 0 is used when none does.
								int iModuleIdent = 0;
								IConverterFromIEC convertFromIEC = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
								foreach (IConnector conn in _device.Connectors)
								{
									if (conn.ModuleType == ETCConstants.MODULE_TYPE && conn.HostParameterSet.Contains(ETCConstants.ETC_MODULE_MODULEIDENT))
									{
										ConvertHelper.ConvertToInt32(convertFromIEC, conn.HostParameterSet.GetParameter(ETCConstants.ETC_MODULE_MODULEIDENT).Value, out iModuleIdent);
									}
								}
								foreach (EtherCATInfoDescriptionsModule module in _ethercatdevice.Descriptions.Modules)
								{
									if (module.Type != null)
									{
										// Ident text such as "#x00ABCD" becomes "16#00ABCD" before
										// conversion; the last module with an equal ident is kept.
										string stValue = module.Type.ModuleIdent.ToUpperInvariant().Replace("#X", "16#");
										int iValue;
										ConvertHelper.ConvertToInt32(convertFromIEC, stValue, out iValue);
										if (iModuleIdent == iValue)
										{
											_ethercatmodule = module;
										}
									}
								}
							}
							if (_ethercatdevice.Descriptions.Devices != null)
							{
								// Every matching device is read, so with several matches later
								// ones overwrite scalar fields and append to the slot and PDO
								// group lists.
								foreach (EtherCATInfoDescriptionsDevice device in _ethercatdevice.Descriptions.Devices)
								{
									if (DeviceFound(device))
									{
										ReadDescriptionDevice(device);
									}
								}
							}
						}
						reader.Close();
						file.Close();
					}
				}
				catch
				{
				}
			}
		}
		
		/// <summary>
		/// Copies one device entry into the helper's fields: safety mapping of modules referenced
		/// by its slots, physics, station alias, slot and module PDO group data, mailbox protocols,
		/// EEPROM data and distributed clock op modes.
		/// </summary>
		internal void ReadDescriptionDevice(EtherCATInfoDescriptionsDevice device)
		{
			if(device.Slots != null && device.Slots.Slot != null)
			{
				foreach(SlotType slot in device.Slots.Slot)
				{
					if(slot.Items != null)
					{
						for(int i = 0;i<slot.Items.Length;i++)
						{
							// Only ModuleIdent items of a slot are used; each is compared with
							// every module ident in the description.
							if(slot.Items[i] is SlotTypeModuleIdent)
							{
								IConverterFromIEC convertFromIEC = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
								SlotTypeModuleIdent module = slot.Items[i] as SlotTypeModuleIdent;
								string stValue = module.Value.ToUpperInvariant().Replace("#X", "16#");
								int iIdent = 0;
								ConvertHelper.ConvertToInt32(convertFromIEC, stValue, out iIdent);
								if(_ethercatdevice.Descriptions.Modules != null)
								{
									foreach(EtherCATInfoDescriptionsModule mod in _ethercatdevice.Descriptions.Modules)
									{
										if(mod.Type != null)
										{
											string stModuleIdent = mod.Type.ModuleIdent.ToUpperInvariant().Replace("#X", "16#");
											int iModuleIdent = 0;
											ConvertHelper.ConvertToInt32(convertFromIEC, stModuleIdent, out iModuleIdent);
											// Only a module with a SafetyParaMapping becomes the
											// safety module; a later match replaces an earlier
											// one.
											if (iIdent == iModuleIdent && mod.SafetyParaMapping != null)
											{
												_safetyModule = mod;
												if(_safetyModule.Profile != null 
													&& _safetyModule.Profile.Item != null 
													&& mod.Profile.Item is DictionaryType)
												{
													// ReadDictionary writes into _sdoarray, so the field
													// is swapped for a fresh list and restored in
													// finally; the safety module's objects end up only
													// in _safetyParams and never mix with the device
													// dictionary.
													ArrayList saveArray = _sdoarray;
													try
													{
														_sdoarray = new ArrayList();
														DictionaryType dictionary = (DictionaryType)_safetyModule.Profile.Item;
														ReadDictionary(dictionary);
														_safetyParams = _sdoarray;
													}
													finally
													{
														_sdoarray = saveArray;
													}
												}
												// Bit offsets run over the mapping entries in order.
												// Example: two matching entries of 16 and 8 bits get
												// bits 0..15 and 16..23, and the length becomes (24
												// + 7) / 8 = 3 bytes.
												int iOffsetToSafetyParam = 0;
												if(_safetyModule.SafetyParaMapping != null)
												{
													foreach(PdoType PDO in _safetyModule.SafetyParaMapping)
													{
														foreach(PdoTypeEntry Entry in PDO.Entry)
														{
															uint uiIndex = 0;
															ushort usSubIndex = 0;
															// A missing SubIndex leaves the subindex at 0.
															string idxValue = ConvertToIEC(Entry.Index.Value);
															ConvertHelper.ConvertToUInt32(convertFromIEC, idxValue, out uiIndex);
															if(!string.IsNullOrEmpty(Entry.SubIndex))
															{
																string stSub = ConvertToIEC(Entry.SubIndex);
																ConvertHelper.ConvertToUInt16(convertFromIEC, stSub, out usSubIndex);
															}
															// Entries at 0x9000 or above, and every entry when
															// no safety dictionary was read, neither get bits
															// nor move the offset.
															if(uiIndex < 0x9000)
															{
																if (_safetyParams != null)
																{
																	for (int i2 = 0; i2 < _safetyParams.Count; i2++)
																	{
																		ArrayList list = _safetyParams[i2] as ArrayList;
																		foreach (SDOITEM item in list)
																		{
																			if (item.uiIndex == uiIndex && item.usSubIndex == usSubIndex)
																			{
																				item.uiStartBit = (uint)iOffsetToSafetyParam;
																				item.uiEndBit = (uint)(iOffsetToSafetyParam + Entry.BitLen - 1);
																				item.bIsSafetyMapping = true;
																				_bHasSafetyParamMapping = true;
																			}
																		}
																	}
																	// The offset moves once per entry whether or not an
																	// SDOITEM matched it.
																	iOffsetToSafetyParam += (int)Entry.BitLen;
																}
															}
														}
													}
												}
												// Rounds the bit total up to whole bytes.
												_uiSafetyParamLength = (uint)((iOffsetToSafetyParam + 7) / 8);
											}
										}
									}
								}
							}
						}
					}
				}
			}
			// Only the clock list is cleared here; slot and PDO group lists keep earlier entries.
			_listDistributedClockSettings.Clear();
			_stPhysics = device.Physics;
			if(device.Info != null)
			{
				// The Specified flag tells whether the attribute was present; without it the field
				// keeps its earlier value.
				if (device.Info.StationAliasSupportedSpecified)
				{
					_StationAlias = device.Info.StationAliasSupported;
				}
			}
			if(device.Slots != null)
			{
				uint uiValue = 0;
				// A count or increment is taken only when it parses: "#x10" gives 16, "10" gives
				// 10, and a missing or unparsable value keeps the earlier setting.
				if(GetHexValue(device.Slots.MaxSlotCount, out uiValue))
				{
					_slotsData.uiMaxSlotCount = uiValue;
				}
				if(GetHexValue(device.Slots.MaxSlotGroupCount, out uiValue))
				{
					_slotsData.uiMaxSlotGroupCount = uiValue;
				}
				if(GetHexValue(device.Slots.SlotPdoIncrement, out uiValue))
				{
					_slotsData.uiSlotPdoIncrement = uiValue;
				}
				if(GetHexValue(device.Slots.SlotGroupPdoIncrement, out uiValue))
				{
					_slotsData.uiSlotGroupPdoIncrement = uiValue;
				}
				if(GetHexValue(device.Slots.SlotIndexIncrement, out uiValue))
				{
					_slotsData.uiSlotIndexIncrement = uiValue;
				}
				if(GetHexValue(device.Slots.SlotGroupIndexIncrement, out uiValue))
				{
					_slotsData.uiSlotGroupIndexIncrement = uiValue;
				}
				if(device.Slots.Slot != null)
				{
					foreach(SlotType slot in device.Slots.Slot)
					{
						// Each slot copies the device-level increments first, so a slot without
						// its own increments inherits them; instance counts and slot group keep
						// SlotData defaults when absent.
						SlotData sd = new SlotData();
						sd.uiSlotPdoIncrement = _slotsData.uiSlotPdoIncrement;
						sd.uiSlotGroupPdoIncrement = _slotsData.uiSlotGroupPdoIncrement;
						sd.uiSlotIndexIncrement = _slotsData.uiSlotIndexIncrement;
						sd.uiSlotGroupIndexIncrement = _slotsData.uiSlotGroupIndexIncrement;
						if(GetHexValue(slot.MinInstances, out uiValue))
						{
							sd.uiMinInstances = uiValue;
						}
						if (GetHexValue(slot.MaxInstances, out uiValue))
						{
							sd.uiMaxInstances = uiValue;
						}
						if (GetHexValue(slot.SlotPdoIncrement, out uiValue))
						{
							sd.uiSlotPdoIncrement = uiValue;
						}
						if (GetHexValue(slot.SlotGroupPdoIncrement, out uiValue))
						{
							sd.uiSlotGroupPdoIncrement = uiValue;
						}
						if (GetHexValue(slot.SlotIndexIncrement, out uiValue))
						{
							sd.uiSlotIndexIncrement = uiValue;
						}
						if (GetHexValue(slot.SlotGroupIndexIncrement, out uiValue))
						{
							sd.uiSlotGroupIndexIncrement = uiValue;
						}
						if (GetHexValue(slot.SlotGroup, out uiValue))
						{
							sd.uiSlotGroup = uiValue;
						}
						_liSlotData.Add(sd);
					}
				}
				if(device.Slots.ModulePdoGroup != null)
				{
					foreach(DeviceTypeSlotsModulePdoGroup group in device.Slots.ModulePdoGroup)
					{
						ModulePdoGroup pg = new ModulePdoGroup();
						if (group.AlignmentSpecified)
						{
							// Alignment is copied only when the attribute was present.
							pg.uiAlignment = (uint)group.Alignment;
						}
						int iValue = 0;
						// RxPdo and TxPdo are parsed as int and cut to 16 bits; "#x1600" becomes
						// 0x1600, and an unparsable value leaves the default.
						if (GetHexValue(group.RxPdo, out iValue))
						{
							pg.usRxPdo = (UInt16)iValue;
						}
						if (GetHexValue(group.TxPdo, out iValue))
						{
							pg.usTxPdo = (UInt16)iValue;
						}
						_liModulePdoGroup.Add(pg);
					}
				}
			}
			// Only the presence of each mailbox protocol element sets its flag.
			if(device.Mailbox != null)
			{
				if(device.Mailbox.CoE != null)
				{
					_bHasCanOpen = true;
				}
				if(device.Mailbox.SoE != null)
				{
					_bHasSercos = true;
					// ChannelCount is stored as given; NbrSercosChannels treats 0 or less as 1.
					_iNbrSoEChannels = device.Mailbox.SoE.ChannelCount;
				}
				if(device.Mailbox.FoE != null)
				{
					_bHasFileOverEtherCAT = true;
				}
				if(device.Mailbox.EoE != null)
				{
					_bHasEoE = true;
					if (device.Mailbox.EoE.IP)
					{
						_bNeedsEoEIPAddress = true;
					}
				}
			}
			if(device.Eeprom != null)
			{
				// Items and ItemsElementName are parallel arrays: the element name at position i
				// says how to read the item at i.
				for(int i = 0; i < device.Eeprom.Items.Length;i++)
				{
					switch(device.Eeprom.ItemsElementName[i])
					{
						case ItemsChoiceType2.ByteSize:
							// A failed parse sets the size to 0, because TryParse writes its out
							// value even on failure.
							uint.TryParse(device.Eeprom.Items[i].ToString(), out _uiEEpromSize);
							break;
						case ItemsChoiceType2.ConfigData:
							// An item that is not a byte array yields null here, which ConfigData
							// turns into an empty array.
							_byConfigData = device.Eeprom.Items[i] as byte[];
							break;
					}
				}
				if (device.Eeprom.AssignToPdiSpecified)
				{
					_bHasAssignToPdi = device.Eeprom.AssignToPdi;
				}
			}
			// A Dc element marks distributed clock support; each OpMode becomes one
			// DistributedClockItem.
			if (device.Dc != null)
			{
				_bHasDistributedClock = true;
				foreach (DeviceTypeDCOpMode em in device.Dc.OpMode)
				{
					DistributedClockItem item = new DistributedClockItem();
					if (em.Name != null)
					{
						item.stName = em.Name;
					}
					if (em.Desc != null)
					{
						item.stDescription = em.Desc;
					}
					// The Specified flags record whether a factor was given, so users can tell an
					// absent factor from 0.
					if (em.CycleTimeSync0 != null)
					{
						if (em.CycleTimeSync0.FactorSpecified)
						{
							item.iCycleTimeSync0Factor = em.CycleTimeSync0.Factor;
							item.bSync0FactorSpecified = true;
						}
						item.iSync0Factor = em.CycleTimeSync0.Value;
					}
					if (em.CycleTimeSync1 != null)
					{
						if(em.CycleTimeSync1.FactorSpecified)
						{
							item.iCycleTimeSync1Factor = em.CycleTimeSync1.Factor;
							item.bSync1FactorSpecified = true;
						}
						item.iSync1Factor = em.CycleTimeSync1.Value;
					}
					if (em.ShiftTimeSync0 != null)
					{
						if(em.ShiftTimeSync0.FactorSpecified)
						{
							item.iShiftTimeSync0Factor = em.ShiftTimeSync0.Factor;
							item.bShiftTime0FactorSpecified = true;
						}
						item.iShiftTimeSync0 = em.ShiftTimeSync0.Value;
					}
					if (em.ShiftTimeSync1 != null)
					{
						if(em.ShiftTimeSync1.FactorSpecified)
						{
							item.iShiftTimeSync1Factor = em.ShiftTimeSync1.Factor;
							item.bShiftTime1FactorSpecified = true;
						}
						item.iShiftTimeSync1 = em.ShiftTimeSync1.Value;
					}
					if(em.AssignActivate != null)
					{
						// AssignActivate is hex text in the XML and goes through its IEC form,
						// like other numbers.
						string stValue = ConvertToIEC(em.AssignActivate);
						uint uiValue = 0;
						IConverterFromIEC convertFromIEC = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
						ConvertHelper.ConvertToUInt32(convertFromIEC, stValue, out uiValue);
						// Bits 0x100, 0x200 and 0x400 set the three enable flags and the low byte
						// is the cyclic unit control; e.g. "#x0300" gives DC and Sync0 on, Sync1
						// off, control 0x00.
						item.bDCEnabled = ((uiValue & 0x100) != 0);
						item.bSync0Enabled = ((uiValue & 0x200) != 0);
						item.bSync1Enabled = ((uiValue & 0x400) != 0);
						item.byCyclicUnitControl = (byte)(uiValue & 0xFF);
					}
					if(em.Sm != null)
					{
						foreach(DeviceTypeDCOpModeSM sm in em.Sm)
						{
							DistributedClockSm opSm = new DistributedClockSm();
							opSm.iNumber = sm.No;
							if(sm.Pdo != null)
							{
								foreach(DeviceTypeDCOpModeSMPdo pdo in sm.Pdo)
								{
									DistributedClockSmPdo opPdo = new DistributedClockSmPdo();
									int iPdo = 0;
									// A PDO index that fails to parse stays 0.
									GetHexValue(pdo.Value, out iPdo);
									opPdo.iPdo = iPdo;
									// TxPdo is searched before RxPdo; when both contain the index,
									// the RxPdo limits win.
									FindRxTxForSm(opPdo, device.TxPdo);
									FindRxTxForSm(opPdo, device.RxPdo);
									if (pdo.OSFacSpecified)
									{
										opPdo.iPdoOsFac = pdo.OSFac;
									}
									opSm.liSmPdo.Add(opPdo);
								}
							}
							item.liSm.Add(opSm);
						}
					}
					_listDistributedClockSettings.Add(item);
				}
			}
		}

		/// <summary>
		/// Copies OSMin and OSMax from the PDO whose index equals smPdo.iPdo; a null list or
		/// unmatched index changes nothing, and with several matches the last one wins.
		/// </summary>
		private void FindRxTxForSm(DistributedClockSmPdo smPdo, PdoType[] RxTxPdo)
		{
			if (RxTxPdo != null)
			{
				int no;
				foreach (PdoType rxtxPdo in RxTxPdo)
				{
					if (rxtxPdo.Index != null)
					{
						GetHexValue(rxtxPdo.Index.Value, out no);
						if (no == smPdo.iPdo)
						{
							if (rxtxPdo.OSMinSpecified)
							{
								smPdo.iPdoOsMin = rxtxPdo.OSMin;
							}
							if (rxtxPdo.OSMaxSpecified)
							{
								smPdo.iPdoOsMax = rxtxPdo.OSMax;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Upper-cases and swaps the XML hex prefix: "#x1a00" becomes "16#1A00"; other text is only
		/// upper-cased, and a null argument throws.
		/// </summary>
		internal static string ConvertToIEC(string stValue)
		{
			stValue = stValue.ToUpperInvariant().Replace("#X", "16#");
			return stValue;
		}

		/// <summary>
		/// Text containing "#X" is parsed as hex after every "#X" is removed, anything else as
		/// decimal: "#x1A00" gives 6656, "42" gives 42, while "0x1A" or "16#1A" fail. Null or empty
		/// text returns false with 0.
		/// </summary>
		internal static bool GetHexValue(string stValue, out int iValue)
		{
			iValue = 0;
			if(!string.IsNullOrEmpty(stValue))
			{
				stValue = stValue.ToUpperInvariant();
				if(stValue.Contains("#X"))
				{
					stValue = stValue.Replace("#X","");
					return int.TryParse(stValue, System.Globalization.NumberStyles.HexNumber, null, out iValue);
				}
				return int.TryParse(stValue, out iValue);
			}
			return false;
		}

		/// <summary>
		/// Same rules as the int overload, but the result is a uint.
		/// </summary>
		internal static bool GetHexValue(string stValue, out uint uiValue)
		{
			uiValue = 0;
			if (!string.IsNullOrEmpty(stValue))
			{
				stValue = stValue.ToUpperInvariant();
				if (stValue.Contains("#X"))
				{
					stValue = stValue.Replace("#X", "");
					return uint.TryParse(stValue, System.Globalization.NumberStyles.HexNumber, null, out uiValue);
				}
				return uint.TryParse(stValue, out uiValue);
			}
			return false;
		}

		/// <summary>
		/// Reads the description on first use, then reports whether the matched device has a CoE
		/// mailbox.
		/// </summary>
		public bool HasCanOpen()
		{
			ReadDescription();
			return _bHasCanOpen;
		}

		public bool HasSercos()
		{
			ReadDescription();
			return _bHasSercos;
		}

		public bool HasEoE()
		{
			ReadDescription();
			return _bHasEoE;
		}

		public bool NeedsEoEIPAddress()
		{
			ReadDescription();
			return _bNeedsEoEIPAddress;
		}

		/// <summary>
		/// Does not read the description; returns 0 until a matching device with SoE has been read,
		/// then the channel count, at least 1.
		/// </summary>
		public int NbrSercosChannels
		{
			get
			{
				if(_bHasSercos)
				{
					return (_iNbrSoEChannels > 0 ? _iNbrSoEChannels : 1);
				}
				return 0;
			}
		}

		/// <summary>
		/// Never returns null: without EEPROM config data a new empty array is returned.
		/// </summary>
		public byte[] ConfigData
		{
			get
			{
				if (_byConfigData != null)
				{
					return _byConfigData;
				}
				return new byte[0];
			}
		}

		/// <summary>
		/// Does not read the description; stays false until another member has triggered
		/// ReadDescription.
		/// </summary>
		public bool HasFoE()
		{
			return _bHasFileOverEtherCAT;
		}

		/// <summary>
		/// Returns the default value until a device entry with the attribute has been read; does
		/// not read the description.
		/// </summary>
		public InfoTypeStationAliasSupported StationAlias
		{
			get{ return _StationAlias; }
		}

		public bool AssignToPdi()
		{
			ReadDescription();
			return _bHasAssignToPdi;
		}

		public bool HasDistributedClock()
		{
			ReadDescription();
			return _bHasDistributedClock;
		}

		/// <summary>
		/// 0x800 until a device entry with an EEPROM ByteSize has been read; does not read the
		/// description.
		/// </summary>
		public uint EEpromSize
		{
			get { return _uiEEpromSize; }
		}

		/// <summary>
		/// The live list, cleared and refilled whenever a device entry is read.
		/// </summary>
		public List<DistributedClockItem> DistributedClockSettings
		{
			get{ return _listDistributedClockSettings; }
		}

		/// <summary>
		/// True when the matched device lists at least one module PDO group.
		/// </summary>
		public bool HasModulePdoGroup()
		{
			ReadDescription();
			return _liModulePdoGroup.Count > 0;
		}

		public List<ModulePdoGroup> ModulePdoGroup
		{
			get{return _liModulePdoGroup;}
		}

		public SlotsData SlotsData
		{
			get{return _slotsData;}
		}

		public List<SlotData> SlotData
		{
			get{return _liSlotData;}
		}

		
		/// <summary>
		/// Finds the group for an index by looking at each group's first item, since all items in a
		/// group share one index. Returns null when none matches; _sdoarray must not be null.
		/// </summary>
		private ArrayList FindItemsInArray(uint uiIndex)
		{
			for(int i = 0; i < _sdoarray.Count; i++)
			{
				ArrayList list = (ArrayList)_sdoarray[i];
				if(list.Count > 0)
				{
					SDOITEM item = (SDOITEM)list[0];
					if(item.uiIndex == uiIndex)
					{
						return list;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Appends to the group with the same index or starts a new group at the end, so groups
		/// keep order of first appearance; duplicate subindexes are not filtered.
		/// </summary>
		private void AddSDOItem(SDOITEM item)
		{
			ArrayList arrayItem = FindItemsInArray(item.uiIndex);
			if (arrayItem == null)
			{
				arrayItem = new ArrayList();
				_sdoarray.Add(arrayItem);
			}
			arrayItem.Add(item);
		}

		/// <summary>
		/// Reverses the byte order of a hex string and adds the IEC prefix: "34120000" becomes
		/// "16#00001234". The input needs an even length, since each step takes two characters; an
		/// empty string gives "16#".
		/// </summary>
		private string GetDefaultValue(string stDefaultValue)
		{
			string stValue = "16#";
			string stCopy = "";
			for (int i = 0; i < stDefaultValue.Length; i += 2)
			{
				stCopy = stDefaultValue.Substring(i, 2) + stCopy;
			}
			return stValue + stCopy;
		}

		/// <summary>
		/// For string types each byte becomes one character, {0x41, 0x42} giving "AB". Other types
		/// become a little-endian hex literal: {0x34, 0x12} gives "3412" and then "16#1234".
		/// </summary>
		private void GetDefaultData(byte[] byDataArray, SDOITEM item)
		{
			string stHex = string.Empty;
			if (item.sDataType.ToUpperInvariant().Contains("STRING"))
			{
				// chars
				foreach (byte data in byDataArray)
				{
					stHex += (char)data;
				}
				item.sDefault = stHex;
				return;
			}
			else
			{
				foreach (byte data in byDataArray)
				{
					// PadLeft keeps leading zeros, so 0x05 becomes "05" and the pairs stay aligned
					// for GetDefaultValue.
					stHex += data.ToString("x").PadLeft(2, '0');
				}
				item.sDefault = GetDefaultValue(stHex);
			}
		}

		/// <summary>
		/// Walks the parallel item and kind arrays of an info block: default data is decoded into
		/// the item, and a SubItem whose name equals the item's name is searched recursively; other
		/// kinds are ignored.
		/// </summary>
		private void GetObjectInfoType(object[] items, ItemsChoiceType1[] ItemInfo, SDOITEM item)
		{
			if (items != null)
			{
				for (int intLoop = 0; intLoop < items.Length; intLoop++)
				{
					switch (ItemInfo[intLoop])
					{
						case ItemsChoiceType1.DefaultData:
							byte[] data = (byte[])items[intLoop];
							GetDefaultData(data, item);
							break;
						case ItemsChoiceType1.SubItem:
							ObjectInfoTypeSubItem sub = (ObjectInfoTypeSubItem)items[intLoop];
							if (sub.Name == item.sName)
							{
								if (sub.Info != null)
								{
									GetObjectInfoType(sub.Info.Items, sub.Info.ItemsElementName, item);
								}
							}
							break;
					}
				}
			}
		}
		
		/// <summary>
		/// Sets the default from a DefaultValue string in IEC form or from DefaultData bytes;
		/// entries of the wrong runtime type are skipped with continue, and when both kinds appear
		/// the later one wins.
		/// </summary>
		private void GetObjectInfoType(object[] items, ItemsChoiceType[] ItemInfo, SDOITEM item)
		{
			if (items != null)
			{
				for (int intLoop = 0; intLoop < items.Length; intLoop++)
				{
					switch (ItemInfo[intLoop])
					{
						case ItemsChoiceType.DefaultValue:
							if (!(items[intLoop] is string))
							{
								continue;
							}
							item.sDefault = (string)items[intLoop];
							item.sDefault = ConvertToIEC(item.sDefault);
							break;
						case ItemsChoiceType.MinValue:
							if (!(items[intLoop] is string))
							{
								continue;
							}
							string stMin = (string)items[intLoop];
							stMin = ConvertToIEC(stMin);
							break;
						case ItemsChoiceType.MaxValue:
							if (!(items[intLoop] is string))
							{
								continue;
							}
							string stMax = (string)items[intLoop];
							stMax = ConvertToIEC(stMax);
							break;
						case ItemsChoiceType.DefaultData:
							byte[] data = (byte[])items[intLoop];
							GetDefaultData(data, item);
							break;
					}
				}
			}
		}

		/// <summary>
		/// Builds _sdoarray from the matching device's dictionary, inline or from the dictionary
		/// file, and from the module's dictionary, then, for devices with module PDO groups, merges
		/// in the dictionaries of modules plugged into master connectors.
		/// </summary>
		public ArrayList CreateObjectDirectoryFromXML()
		{
			// A non-empty _sdoarray is returned as is, also when CreateObjectDirectoryFromEDS
			// built it; an empty one is rebuilt.
			if (_sdoarray != null && _sdoarray.Count > 0)
			{
				return _sdoarray;
			}
			ReadDescription();
			_sdoarray = new ArrayList();
			try
			{
				if (_ethercatdevice != null && _ethercatdevice.Descriptions != null && _ethercatdevice.Descriptions.Devices != null)
				{
					foreach (EtherCATInfoDescriptionsDevice device in _ethercatdevice.Descriptions.Devices)
					{
						if(DeviceFound(device))
						{
							if (device.Profile != null)
							{
								foreach (DeviceTypeProfile profile in device.Profile)
								{
									if (profile.Item is String)
									{
										// A profile given as a string takes its dictionary from
										// the separate dictionary file.
										ReadDictDescription();
									}
									if (profile.Item is DictionaryType)
									{
										DictionaryType dictionary = (DictionaryType)profile.Item;
										ReadDictionary(dictionary);
									}
								}
							}
						}
					}
				}
				if (_ethercatmodule != null && _ethercatmodule.Profile != null)
				{
					if (_ethercatmodule.Profile.Item is String)
					{
						ReadDictDescription();
					}
					if (_ethercatmodule.Profile.Item is DictionaryType)
					{
						DictionaryType dictionary = _ethercatmodule.Profile.Item as DictionaryType;
						ReadDictionary(dictionary);
					}
				}
			}
			catch
			{
				// The partial list stays in _sdoarray, so a later call returns it when it is
				// non-empty.
				return null;
			}
			// HasModulePdoGroup also reads the description, which has already happened at this
			// point.
			if (HasModulePdoGroup())
			{
				uint uiModule = 0;
				uint uiSetModuleOffset = 0;
				uint uiMaxModuleGroup = 0;
				// The highest slot group is found, ignoring uint.MaxValue, so the counter array
				// below covers groups 0..max.
				foreach (SlotData item in _liSlotData)
				{
					if (item.uiSlotGroup > uiMaxModuleGroup && item.uiSlotGroup != uint.MaxValue)
					{
						uiMaxModuleGroup = item.uiSlotGroup;
					}
				}
				// Example: slot groups {0, 2, uint.MaxValue} give a maximum of 2 and an array of 3
				// counters.
				uint[] uiModuleOffset = new uint[uiMaxModuleGroup + 1];
				bool bGroupFound = false;
				foreach (IConnector con in _device.Connectors)
				{
					if (con.ConnectorRole == ConnectorRole.ConnectorMaster)
					{
						uint uiTemp = 0;
						foreach (IAdapter ada in con.Adapters)
						{
							foreach (Guid moduleGuid in ada.Modules)
							{
								// uiTemp counts modules on the current master connector; the
								// current group's counter rises before the group is updated from
								// the slot data.
								uiTemp ++;
								uiModuleOffset[uiModule] ++;
								// The slot data is chosen by uiSetModuleOffset, which advances
								// once per master connector, not per module.
								if (_liSlotData.Count > uiSetModuleOffset)
								{
									if (_liSlotData[(int)uiSetModuleOffset].uiSlotGroup != uint.MaxValue)
									{
										uiModule = _liSlotData[(int)uiSetModuleOffset].uiSlotGroup;
										bGroupFound = true;
									}
								}
								IMetaObject module = SystemInstances.ObjectMgr.GetObjectToRead(_device.MetaObject.ProjectHandle, moduleGuid);
								if (module != null && module.Object is IDeviceObject)
								{
									IDeviceObject deviceObject = module.Object as IDeviceObject;
									// Each module gets its own helper, so its dictionary and slot
									// increments come from the module's own description.
									XMLFileHelper moduleXML = new XMLFileHelper(deviceObject);
									ArrayList lst = moduleXML.CreateObjectDirectoryFromXML();
									if (lst == null)
									{
										continue;
									}
									foreach (ArrayList listitem in lst)
									{
										bool bIndexFound = false;
										bool bDependsOnSlot = false;
										bool bDependsOnSlotGroup = false;
										foreach (SDOITEM dicitem in listitem)
										{
											// The slot flags are sticky within a group: once one
											// item has a flag, the rest of that index group is
											// shifted too.
											if (dicitem.bDependsOnSlot)
											{
												bDependsOnSlot = true;
											}
											if (dicitem.bDependsOnSlotGroup)
											{
												bDependsOnSlotGroup = true;
											}
											if (bGroupFound)
											{
												if (bDependsOnSlotGroup)
												{
													// Example: group 1, group index increment 0x100 and
													// counter 2 move index 0x6000 to 0x6000 + 0x100 + 1
													// = 0x6101.
													dicitem.uiIndex = dicitem.uiIndex + uiModule * moduleXML.SlotsData.uiSlotGroupIndexIncrement + uiModuleOffset[uiModule] - 1;
												}
												else if (bDependsOnSlot)
												{
													dicitem.uiIndex = dicitem.uiIndex + uiModule * moduleXML.SlotsData.uiSlotIndexIncrement + uiModuleOffset[uiModule] - 1;
												}
											}
											else
											{
												if (bDependsOnSlot)
												{
													// Without slot groups the shift is by position on
													// the connector: with increment 0x10 the third
													// module (uiTemp 3) moves 0x6000 to 0x6020.
													dicitem.uiIndex = dicitem.uiIndex + (uiTemp - 1) * moduleXML.SlotsData.uiSlotIndexIncrement;
												}
											}
											// An item whose index already exists is added to that
											// group only when the group lacks its subindex; an
											// index found nowhere sends the whole module group to
											// _sdoarray after its items are processed.
											foreach (ArrayList temp in _sdoarray)
											{
												bool bItemExists = false;
												bool bEntryExists = false; 
												foreach (SDOITEM temp2 in temp)
												{
													if (temp2.uiIndex == dicitem.uiIndex)
													{
														bIndexFound = true;
														bItemExists = true;
														if (temp2.usSubIndex == dicitem.usSubIndex)
														{
															bEntryExists = true;
														}
													}
												}
												if (bItemExists && !bEntryExists)
												{
													temp.Add(dicitem);
												}
											}
										}
										if (!bIndexFound)
										{
											_sdoarray.Add(listitem);
										}
									}
								}
							}
						}
						uiSetModuleOffset ++;
					}
				}
			}
			return _sdoarray;
		}
		
		/// <summary>
		/// Turns each dictionary object into SDOITEMs in _sdoarray: plain objects give one item,
		/// objects with a DT… data type give a header item plus one item per subentry, with DT…ARR
		/// subentries expanded element by element.
		/// </summary>
		private void ReadDictionary(DictionaryType dictionary)
		{
			IConverterFromIEC convertFromIEC = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
			foreach(ObjectType ot in dictionary.Objects)
			{
				// For SoE devices only objects up to 32 bits are taken; other devices take all.
				if(ot.BitSize <= 32 || !_bHasSercos)
				{
					SDOITEM item = new SDOITEM();
					if(_bHasSercos)
					{
						item.bIsSercos3 = true;
					}
					if (ot.Index != null)
					{
						string stValue = ConvertToIEC(ot.Index.Value);
						// Index text such as "#x6000" goes through its IEC form into item.uiIndex.
						ConvertHelper.ConvertToUInt32(convertFromIEC, stValue, out item.uiIndex);
						if (ot.Index.DependOnSlotSpecified)
						{
							item.bDependsOnSlot = ot.Index.DependOnSlot;
						}
						if (ot.Index.DependOnSlotGroupSpecified)
						{
							item.bDependsOnSlotGroup = ot.Index.DependOnSlotGroup;
						}
					}
					if (ot.Name != null)
					{
						// most cases we should not have a mulitlangiage name, but anyway
						item.sName = ot.Name[0].Value;
					}
					if (ot.Flags != null)
					{
						if (_bHasSercos)
						{
							uint uiAttr;
							string stValue = ConvertToIEC(ot.Flags.Attribute);
							ConvertHelper.ConvertToUInt32(convertFromIEC, stValue, out uiAttr);
							// Any of the bits 0x70000000 in the SoE attribute makes the item
							// writable; every SoE item is mappable.
							if ((uiAttr & 0x70000000) > 0)
							{
								item.bIsWritable = true;
								item.sFlags = "W";
							}
							item.bIsMappable = true;
						}
						else
						{
							if (ot.Flags.Access != null && ot.Flags.Access.Value != null)
							{
								item.sFlags = ot.Flags.Access.Value.ToUpperInvariant();
							}
							// Access text such as "RW" counts as writable, "RO" does not.
							item.bIsWritable = (item.sFlags.Contains("W"));
							if (ot.Flags.PdoMappingSpecified)
							{
								string stPdoMapping = ot.Flags.PdoMapping.ToString();
								// PdoMapping text containing R makes the item mappable and
								// writable; T alone makes it only mappable.
								if (stPdoMapping.ToUpperInvariant().Contains("R"))
								{
									item.bIsMappable = true;
									item.bIsWritable = true;
								}
								if (stPdoMapping.ToUpperInvariant().Contains("T"))
								{
									item.bIsMappable = true;
								}
							}
						}
					}
					item.uiSize = (uint)ot.BitSize;
					if (ot.Type != null)
					{
						item.sDataType = ot.Type;
					}
					if (ot.Info != null)
					{
						GetObjectInfoType(ot.Info.Items, ot.Info.ItemsElementName, item);
					}
					// Structured types are resolved only when the dictionary has a DataTypes list;
					// otherwise the else branch below adds the item as it is.
					if (item.sDataType.ToUpperInvariant().StartsWith("DT") && dictionary.DataTypes != null)
					{
						string stDataType = item.sDataType;
						// An object with access flags takes its data type's base type or, without
						// one, a type from its size: 8 bits USINT, 16 UINT, 32 UDINT, 64 an 8-byte
						// array, and e.g. 48 bits "ARRAY [0..5] OF USINT".
						if (item.sFlags != String.Empty)
						{
							foreach (DataTypeType dataType in dictionary.DataTypes)
							{
								if (dataType.Name == stDataType)
								{
									if (dataType.BaseType != null)
									{
										// require to be overwritten, where base type is set
										item.sDataType = dataType.BaseType;
									}
									else
									{
										// where no base type is defined this mean its a unsigned integer
										switch (item.uiSize)
										{
											case 8:
												item.sDataType = "USINT";
												break;
											case 16:
												item.sDataType = "UINT";
												break;
											case 32:
												item.sDataType = "UDINT";
												break;
											case 64:
												item.sDataType = "ARRAY [0..7] OF USINT";
												break;
											default:
												item.sDataType = string.Format("ARRAY [0..{0}] OF USINT", item.uiSize / 8 - 1);
												break;
										}
									}
								}
							}
						}
						// An object with no access flags, or whose type is still a DT name,
						// remains only as an empty header with type, size, flags and default
						// cleared.
						if (item.sFlags == String.Empty || item.sDataType.ToUpperInvariant().StartsWith("DT"))
						{
							// if there is a data type, dont show this sub item
							item.sFlags = "";
							item.sDataType = "";
							item.uiSize = 0;
							item.sDefault = "";
						}
						// The header is added before its subentries, so it comes first in its
						// index group; stDataType still holds the original DT name used below.
						AddSDOItem(item);
						// datatype is needed to find enums
						foreach (DataTypeType dataType in dictionary.DataTypes)
						{
							if (dataType.Name == stDataType)
							{
								// iSubIndex numbers array elements; it rises once per SubItem and
								// once more per expanded array element.
								int iSubIndex = 0;
								if (dataType.Items != null)
								{
									foreach (object dataItem in dataType.Items)
									{
										if (dataItem is EnumInfoType)
										{
											EnumInfoType enumText = (EnumInfoType)dataItem;
											// Enum texts are keyed by enum value; for a value seen
											// twice the first text is kept.
											if (!item.htEnumTexts.ContainsKey(enumText.Enum))
											{
												// mostly only one enum text is defined
												item.htEnumTexts.Add(enumText.Enum, enumText.Text[0].Value);
											}
										}
										if (dataItem is SubItemType)
										{
											SubItemType sub = (SubItemType)dataItem;
											SDOITEM dataItemType = new SDOITEM();
											dataItemType.uiIndex = item.uiIndex;
											if (sub.SubIdx != null)
											{
												string stIndex = sub.SubIdx;
												stIndex = ConvertToIEC(stIndex);
												// SubIdx text such as "#x01" becomes the subindex; a
												// missing SubIdx leaves 0.
												ConvertHelper.ConvertToUInt16(convertFromIEC, stIndex, out dataItemType.usSubIndex);
											}
											if (sub.Name != null)
											{
												dataItemType.sName = sub.Name;
											}
											if (sub.Flags != null)
											{
												if (sub.Flags.Access != null && sub.Flags.Access.Value != null)
												{
													dataItemType.sFlags = sub.Flags.Access.Value.ToUpperInvariant();
												}
												dataItemType.bIsWritable = (dataItemType.sFlags.Contains("W"));
												if (sub.Flags.PdoMappingSpecified)
												{
													string stPdoMapping = sub.Flags.PdoMapping.ToString().ToUpperInvariant();
													if (stPdoMapping.Contains("R"))
													{
														dataItemType.bIsMappable = true;
														dataItemType.bIsWritable = true;
													}
													if (stPdoMapping.Contains("T"))
													{
														dataItemType.bIsMappable = true;
													}
												}
											}
											string stFlagss = string.Empty;
											dataItemType.uiSize = (uint)sub.BitSize;
											if (sub.Type != null)
											{
												dataItemType.sDataType = sub.Type;
											}
											// A subentry whose type starts with DT and ends with
											// ARR is expanded into one item per array element,
											// using the first data type of that name.
											if(dataItemType.sDataType.ToUpperInvariant().StartsWith("DT") && dataItemType.sDataType.ToUpperInvariant().EndsWith("ARR"))
											{
												foreach (DataTypeType arSubDataType in dictionary.DataTypes)
												{
													if (arSubDataType.Name == dataItemType.sDataType)
													{
														uint uiBitSize = 0;
														uint uiArrayCount = 1;
														string stdataType = string.Empty;
														uiBitSize = (uint)arSubDataType.BitSize;
														if (arSubDataType.BaseType != null)
														{
															stdataType = arSubDataType.BaseType;
														}
														foreach (object arTemp in arSubDataType.Items)
														{
															if(arTemp is ArrayInfoType)
															{
																ArrayInfoType arrayInfo = (ArrayInfoType)arTemp;
																if (arrayInfo.Elements != null)
																{
																	stFlagss = arrayInfo.Elements;
																	stFlagss = ConvertToIEC(stFlagss);
																	// The element count comes from Elements, e.g. "#x0A"
																	// gives 10; when absent the count stays 1.
																	ConvertHelper.ConvertToUInt32(convertFromIEC, stFlagss, out uiArrayCount);
																}
																for (int j = 0; j < uiArrayCount; j++)
																{
																	SDOITEM arItem = new SDOITEM();
																	arItem.uiIndex = dataItemType.uiIndex;
																	arItem.sName = dataItemType.sName;
																	arItem.sFlags = dataItemType.sFlags;
																	arItem.sDataType = stdataType;
																	arItem.bIsWritable = dataItemType.bIsWritable;
																	arItem.bIsMappable = dataItemType.bIsMappable;
																	// Each element gets an equal share of the array's
																	// bits: 80 bits over 10 elements gives 8 bits each.
																	arItem.uiSize = uiBitSize / uiArrayCount;
																	arItem.usSubIndex = (ushort)iSubIndex;
																	// Names and info for an element are taken from the
																	// object's info items by position, using the
																	// subindex as the position.
																	if (ot.Info != null && ot.Info.Items.Length > arItem.usSubIndex)
																	{
																		object subArItem = ot.Info.Items[arItem.usSubIndex];
																		if (subArItem is ObjectInfoTypeSubItem)
																		{
																			ObjectInfoTypeSubItem subItemm = (ObjectInfoTypeSubItem)subArItem;
																			arItem.sName = subItemm.Name;
																			if (subItemm.Info != null)
																			{
																				GetObjectInfoType(subItemm.Info.Items, subItemm.Info.ItemsElementName, arItem);
																			}
																		}
																	}
																	// A generic "Elements" name becomes a numbered one
																	// in three hex digits: subindex 10 gives "SubIndex
																	// 00A".
																	if (arItem.sName == "Elements")
																	{
																		string stName = string.Format("SubIndex {0:X03}", arItem.usSubIndex);
																		arItem.sName = stName;
																	}
																	AddSDOItem(arItem);
																	iSubIndex++;
																}

															}
														}
														break;
													}
												}
											}
											else if(dataItemType.usSubIndex > 0)
											{
												// Defaults come first from the subentry itself and
												// then from the object's info block matched by name,
												// so the object's values win.
												if (sub.Items != null)
												{
													GetObjectInfoType(sub.Items, sub.ItemsElementName, dataItemType);
												}
												if (ot.Info != null)
												{
													GetObjectInfoType(ot.Info.Items, ot.Info.ItemsElementName, dataItemType);
												}
												// A DT type is replaced by the base type of the
												// first matching data type that has one, collecting
												// its enum texts on the way.
												if (dataItemType.sDataType.ToUpperInvariant().StartsWith("DT"))
												{
													foreach (DataTypeType arSubDataType in dictionary.DataTypes)
													{
														if (arSubDataType.Name == dataItemType.sDataType)
														{
															if (arSubDataType.Items != null)
															{
																foreach (object sr in arSubDataType.Items)
																{
																	if (sr is EnumInfoType)
																	{
																		EnumInfoType enumText = (EnumInfoType)sr;
																		if (!dataItemType.htEnumTexts.ContainsKey(enumText.Enum))
																		{
																			// mostly only one enum text is defined
																			dataItemType.htEnumTexts.Add(enumText.Enum, enumText.Text[0].Value);
																		}
																	}
																}
															}
															if (arSubDataType.BaseType != null)
															{
																dataItemType.sDataType = arSubDataType.BaseType;
																break;
															}
														}
													}
												}
												// A type that still starts with DT is cleared before
												// the item is added; subindex 0 entries are never
												// added but still counted.
												if (dataItemType.sDataType.ToUpperInvariant().StartsWith("DT"))
												{
													// normaly an array if no other usable value is found
													dataItemType.sDataType = string.Empty;
												}
												AddSDOItem(dataItemType);
											}
											iSubIndex++;
										}
									}
								}
							}
						}
					}
					else
					{
						// Objects with a plain type, or without a DataTypes list, are added as one
						// item.
						AddSDOItem(item);
					}
				}
			}
		}

		public void LoadSDOFromConfig()
		{
			// Uses the device's first connector; nothing is loaded when that entry is null.
			IConnector con = _device.Connectors[0];
			if (con == null)
			{
				return;
			}
			LoadSDOFromConfig(con);
		}

		/// <summary>
		/// Rebuilds _sdoList from the connector's SDO parameters, which sit at consecutive
		/// addresses from ETC_SDO_START_ADDRESS, with their count in ETC_NUMBER_OF_SDO_ADDRESS.
		/// </summary>
		public void LoadSDOFromConfig(IConnector con)
		{
			IConverterFromIEC convertFromIEC = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
			int iAddress = 0;
			_sdoList.Clear();
			// A missing, empty or unparsable count loads nothing.
			if (con.HostParameterSet.Contains(ETCConstants.ETC_NUMBER_OF_SDO_ADDRESS))
			{
				string stValue = con.HostParameterSet.GetParameter(ETCConstants.ETC_NUMBER_OF_SDO_ADDRESS).Value;
				if (stValue != null && stValue != "")
				{
					int.TryParse(stValue, out iAddress);
				}
			}
			int iIndex = 1;
			int iJumpOffset = 0;
			bool reset = false;
			for (int i = 0; i < iAddress; i++)
			{
				IParameter item;
				long moduleOffset = ETCConstants.ETC_SDO_START_ADDRESS + i;
				item = con.HostParameterSet.GetParameter(moduleOffset);
				// iJumpOffset is the position of the first parameter in the SDO section, and
				// stored jump lines are reduced by it: first SDO parameter at position 2 and a
				// stored jump line of 5 give 3.
				if (item != null && item.Section != null 
					&& item.Section.Name == ETCConstants.ETC_PARAMETERSECTION_SDO
					&& !reset)
				{
					reset = true;
					iJumpOffset = i;
				}
				// An exception while reading one parameter drops only that parameter; the loop
				// goes on with the next address.
				try
				{
					// A parameter is taken when its access shares any bit with ReadWrite; an
					// exactly ReadOnly one is marked bReadOnly.
					if ((item != null) && ((item.GetAccessRight(false) & AccessRight.ReadWrite) > 0))
					{
						AccessRight acceRig = item.GetAccessRight(false);

						SDOITEM data = new SDOITEM();
						data.bReadOnly = acceRig == AccessRight.ReadOnly;
						// Empty or null sub-element values leave the SDOITEM defaults in place.
						string stValue = item.SubElements[ETCConstants.CAN_PARAMETER_SDO_INDEX].Value;
						if (stValue != null && stValue != "")
						{
							ConvertHelper.ConvertToUInt32(convertFromIEC, stValue, out data.uiIndex);
						}
						stValue = item.SubElements[ETCConstants.CAN_PARAMETER_SDO_SUBINDEX].Value;
						if (stValue != null && stValue != "")
						{
							ConvertHelper.ConvertToUInt16(convertFromIEC, stValue, out data.usSubIndex);
						}
						stValue = item.SubElements[ETCConstants.CAN_PARAMETER_SDO_SIZE].Value;
						if (stValue != null && stValue != "")
						{
							ushort sizeSet;
							ConvertHelper.ConvertToUInt16(convertFromIEC, stValue, out sizeSet);
							data.uiSize = sizeSet;
						}
						stValue = item.SubElements[ETCConstants.CAN_PARAMETER_SDO_VALUE].Value;
						if (stValue != null && stValue != "")
						{
							data.sValue = stValue;
						}
						stValue = item.SubElements[ETCConstants.CAN_PARAMETER_SDO_ABORTIFERROR].Value;
						if (stValue != null && stValue != "")
						{
							data.bAbortWhenError = convertFromIEC.GetBoolean(stValue);
						}
						stValue = item.SubElements[ETCConstants.CAN_PARAMETER_SDO_JUMPTOLINE].Value;
						if (stValue != null && stValue != "")
						{
							data.bJumpLineWhenError = convertFromIEC.GetBoolean(stValue);
						}
						stValue = item.SubElements[ETCConstants.CAN_PARAMETER_SDO_LINE].Value;
						if (stValue != null && stValue != "")
						{
							ushort usJumpLine;
							ConvertHelper.ConvertToUInt16(convertFromIEC, stValue, out usJumpLine);
							data.uiJumpLine = usJumpLine;
							if (data.bJumpLineWhenError)
							{
								data.uiJumpLine -= (uint)iJumpOffset;
							}
						}
						if(item.SubElements.Contains(ETCConstants.CAN_PARAMETER_SDO_TRANSITION))
						{
							IDataElement enumItem = item.SubElements[ETCConstants.CAN_PARAMETER_SDO_TRANSITION];
							if(enumItem.IsEnumeration)
							{
								data.sTransition = enumItem.EnumerationValue.VisibleName;
							}
						}
						if(item.SubElements.Contains(ETCConstants.CAN_PARAMETER_SDO_COMPLETE))
						{
							IDataElement comAccessItem = item.SubElements[ETCConstants.CAN_PARAMETER_SDO_COMPLETE];
							bool.TryParse(comAccessItem.Value, out data.bCompleteAccess);
						}
						if(item.SubElements.Contains(ETCConstants.ETC_PARAMETER_ENTRY_DEPENDONSLOT))
						{
							IDataElement entryslot = item.SubElements[ETCConstants.ETC_PARAMETER_ENTRY_DEPENDONSLOT];
							bool.TryParse(entryslot.Value, out data.bDependsOnSlot);
						}
						if (item.SubElements.Contains(ETCConstants.ETC_PARAMETER_ENTRY_DEPENDONSLOTGROUP))
						{
							IDataElement entryslotgroup = item.SubElements[ETCConstants.ETC_PARAMETER_ENTRY_DEPENDONSLOTGROUP];
							bool.TryParse(entryslotgroup.Value, out data.bDependsOnSlotGroup);
						}
						// uiLine counts only accepted parameters, starting at 1, so skipped
						// addresses leave no gaps.
						data.uiLine = (uint)iIndex++;
						data.sName = item.VisibleName;
						data.sComment = item.Description;
						// When the object dictionary has been built, enum texts are copied from
						// its entry with the same index and subindex.
						if (_sdoarray != null)
						{
							ArrayList res = FindItemsInArray(data.uiIndex);
							if (res != null)
							{
								for (int n = 0; n < res.Count; n++)
								{
									SDOITEM item2 = (SDOITEM)res[n];
									if (item2.uiIndex == data.uiIndex && item2.usSubIndex == data.usSubIndex)
									{
										data.htEnumTexts = item2.htEnumTexts;
									}
								}
							}
						}
						// A parameter at the extended address holds complete-access, array or real
						// values: its brackets are stripped, "[1,2,3]" becoming "1,2,3", and its
						// base type replaces the data type.
						long ulLongAddress = ETCConstants.ETC_SDO_START_ADDRESS_EXTENDED + (uint)i;
						if (con.HostParameterSet.Contains(ulLongAddress))
						{
							IParameter dataEx = con.HostParameterSet.GetParameter(ulLongAddress);
							if (!string.IsNullOrEmpty(dataEx.Value))
							{
								data.sValue = dataEx.Value.Replace("[", string.Empty).Replace("]", string.Empty);
							}
							if (dataEx != null && dataEx is IDataElement2 && (dataEx as IDataElement2).HasBaseType)
							{
								data.sDataType = dataEx.BaseType;
							}
						}
						_sdoList.Add(data);
					}
				}
				catch
				{
				}
			}
		}

		public void LoadIDNFromConfig()
		{
			// Uses the device's first connector; nothing is loaded when that entry is null.
			IConnector con = _device.Connectors[0];
			if (con == null)
			{
				return;
			}
			LoadIDNFromConfig(con);
		}

		/// <summary>
		/// Same scheme as LoadSDOFromConfig for SoE IDNs, except that access must equal ReadWrite
		/// exactly, every item is marked SoE and writable, and the SoE channel is read.
		/// </summary>
		public void LoadIDNFromConfig(IConnector con)
		{
			IConverterFromIEC convertFromIEC = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
			int iAddress = 0;
			_idnList.Clear();
			if (con.HostParameterSet.Contains(ETCConstants.ETC_NUMBER_OF_IDN_ADDRESS))
			{
				string stValue = con.HostParameterSet.GetParameter(ETCConstants.ETC_NUMBER_OF_IDN_ADDRESS).Value;
				if (!string.IsNullOrEmpty(stValue))
				{
					int.TryParse(stValue, out iAddress);
				}
			}
			int iIndex = 1;
			int iJumpOffset = 0;
			bool reset = false;
			for (int i = 0; i < iAddress; i++)
			{
				IParameter item;
				long moduleOffset = ETCConstants.ETC_IDN_START_ADDRESS + i;
				item = con.HostParameterSet.GetParameter(moduleOffset);
				if (item != null && item.Section.Name == ETCConstants.ETC_PARAMETERSECTION_IDN
					&& !reset)
				{
					reset = true;
					iJumpOffset = i;
				}
				try
				{
					if (item != null && item.GetAccessRight(false) == AccessRight.ReadWrite )
					{
						SDOITEM data = new SDOITEM();
						data.bIsSercos3 = true;
						data.bReadOnly = false;
						string stValue = item.SubElements[ETCConstants.SERCOS_PARAMETER_SOE_IDN].Value;
						if (!string.IsNullOrEmpty(stValue))
						{
							ConvertHelper.ConvertToUInt32(convertFromIEC, stValue, out data.uiIndex);
						}
						stValue = item.SubElements[ETCConstants.SERCOS_PARAMETER_SOE_SIZE].Value;
						if (!string.IsNullOrEmpty(stValue))
						{
							ushort sizeSet;
							ConvertHelper.ConvertToUInt16(convertFromIEC, stValue, out sizeSet);
							data.uiSize = sizeSet;
						}
						stValue = item.SubElements[ETCConstants.SERCOS_PARAMETER_SOE_VALUE].Value;
						if (!string.IsNullOrEmpty(stValue))
						{
							data.sValue = stValue;
						}
						stValue = item.SubElements[ETCConstants.SERCOS_PARAMETER_SOE_ABORTIFERROR].Value;
						if (!string.IsNullOrEmpty(stValue))
						{
							data.bAbortWhenError = convertFromIEC.GetBoolean(stValue);
						}
						stValue = item.SubElements[ETCConstants.SERCOS_PARAMETER_SOE_JUMPTOLINE].Value;
						if (!string.IsNullOrEmpty(stValue))
						{
							data.bJumpLineWhenError = convertFromIEC.GetBoolean(stValue);
						}
						stValue = item.SubElements[ETCConstants.SERCOS_PARAMETER_SOE_LINE].Value;
						if (!string.IsNullOrEmpty(stValue))
						{
							ushort usJumpLine;
							ConvertHelper.ConvertToUInt16(convertFromIEC, stValue, out usJumpLine);
							data.uiJumpLine = usJumpLine;
							if (data.bJumpLineWhenError)
							{
								data.uiJumpLine -= (uint)iJumpOffset;
							}
						}
						if (item.SubElements.Contains(ETCConstants.SERCOS_PARAMETER_SOE_TRANSITION))
						{
							IDataElement enumItem = item.SubElements[ETCConstants.SERCOS_PARAMETER_SOE_TRANSITION];
							if (enumItem.IsEnumeration)
							{
								data.sTransition = enumItem.EnumerationValue.VisibleName;
							}
						}
						if(item.SubElements.Contains(ETCConstants.SERCOS_PARAMETER_SOE_CHN))
						{
							IDataElement soeChn = item.SubElements[ETCConstants.SERCOS_PARAMETER_SOE_CHN];
							int.TryParse(soeChn.Value, out data.iSercosChannel);
						}
						data.uiLine = (uint)iIndex++;
						data.sName = item.VisibleName;
						data.sComment = item.Description;
						if (_sdoarray != null)
						{
							ArrayList res = FindItemsInArray(data.uiIndex);
							if (res != null)
							{
								for (int n = 0; n < res.Count; n++)
								{
									SDOITEM item2 = (SDOITEM)res[n];
									if (item2.uiIndex == data.uiIndex && item2.usSubIndex == data.usSubIndex)
									{
										data.htEnumTexts = item2.htEnumTexts;
									}
								}
							}
						}
						// Here the mere presence of an extended parameter marks complete access;
						// its bracketed value replaces the plain value.
						long ulLongAddress = ETCConstants.ETC_IDN_START_ADDRESS_EXTENDED + (uint)i;
						if (con.HostParameterSet.Contains(ulLongAddress))
						{
							data.bCompleteAccess = true;
							stValue = con.HostParameterSet.GetParameter(ulLongAddress).Value;
							data.sValue = stValue.Replace("[", string.Empty).Replace("]", string.Empty);
						}
						_idnList.Add(data);
					}
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Writes one SDOITEM as the structured parameter at ETC_SDO_START_ADDRESS + iAddress;
		/// complete-access, array and real values go instead into a second parameter at the
		/// extended address.
		/// </summary>
		private void SaveSDOItem(SDOITEM item, int iAddress, IParameterSet2 paramset, IParameterSection2 section)
		{
			IConverterToIEC convertToIEC = SystemInstances.LanguageModelMgr.GetConverterToIEC(true, true, DisplayMode.VisibleName);
			IStringTable table = paramset.StringTable;
			string stName = item.sName;
			// A nameless item is named from its index and subindex as IEC hex literals joined by a
			// colon.
			if (stName == "")
			{
				string strIndex = convertToIEC.GetInteger(item.uiIndex, TypeClass.TYPE_CLASS_USINTEGER_HEX);
				string strSubIndex = convertToIEC.GetInteger(item.usSubIndex, TypeClass.TYPE_CLASS_UINT_HEX);
				stName = strIndex + ":" + strSubIndex;
			}
			bool arr = false;
			// For array types the size is recomputed as 8 bits per comma-separated value: "1,2,3"
			// gives 24.
			if (item.sDataType.ToLowerInvariant().Contains("array"))
			{
				string[] arrData = item.sValue.Split(new char[] { ',' });
				item.uiSize = (uint)(arrData.Length * 8);
				arr = true;
			}

			long ulAddress = ETCConstants.ETC_SDO_START_ADDRESS + (uint)iAddress;
			bool isFloat = item.sDataType.ToLowerInvariant().Contains("real");
			IStringRef name = table.CreateStringRef("", "", stName);
			IStringRef comment = table.CreateStringRef("", "", item.sComment);
			AccessRight rightRead = AccessRight.ReadWrite;
			if (item.bReadOnly)
			{
				rightRead = AccessRight.ReadOnly;
			} 
			// Errors while writing the main parameter are swallowed; the extended parameter is
			// handled afterwards regardless.
			try
			{
				IParameter mainPara = null;
				if (paramset.Contains(ulAddress))
				{
					mainPara = paramset.GetParameter(ulAddress);
					AccessRight acceRig = mainPara.GetAccessRight(false);
					// An existing parameter is reused only if name and description match and it
					// need not become read-only; otherwise it is removed and created again with
					// the new access right.
					bool bReadOnly = acceRig != AccessRight.ReadOnly && item.bReadOnly;
					if (mainPara.VisibleName != stName || mainPara.Description != item.sComment || bReadOnly)
					{
						paramset.RemoveParameter(ulAddress);
						mainPara = null;
					}
				}
				if (mainPara == null)
				{
					mainPara = paramset.AddParameter(ulAddress, name, comment, AccessRight.ReadOnly, rightRead, ChannelType.NORMAL, "localTypes:" + ETCConstants.CAN_STRUCT_SDO, section);
				}
				string strIndex = convertToIEC.GetInteger(item.uiIndex, TypeClass.TYPE_CLASS_USINTEGER_HEX);
				mainPara.SubElements[ETCConstants.CAN_PARAMETER_SDO_INDEX].Value = strIndex;
				strIndex = convertToIEC.GetInteger(item.usSubIndex, TypeClass.TYPE_CLASS_UINT_HEX);
				mainPara.SubElements[ETCConstants.CAN_PARAMETER_SDO_SUBINDEX].Value = strIndex;
				mainPara.SubElements[ETCConstants.CAN_PARAMETER_SDO_SIZE].Value = item.uiSize.ToString();
				// Plain values go into the structure; complete-access, real and array values leave
				// it empty and are written to the extended parameter below.
				if (!item.bCompleteAccess && !isFloat && !arr)
				{
					mainPara.SubElements[ETCConstants.CAN_PARAMETER_SDO_VALUE].Value = item.sValue;
				}
				else
				{
					mainPara.SubElements[ETCConstants.CAN_PARAMETER_SDO_VALUE].Value = string.Empty;
				}
				// Booleans are stored as "TRUE" or "FALSE".
				mainPara.SubElements[ETCConstants.CAN_PARAMETER_SDO_ABORTIFERROR].Value = item.bAbortWhenError.ToString().ToUpperInvariant();
				mainPara.SubElements[ETCConstants.CAN_PARAMETER_SDO_JUMPTOLINE].Value = item.bJumpLineWhenError.ToString().ToUpperInvariant();
				mainPara.SubElements[ETCConstants.CAN_PARAMETER_SDO_LINE].Value = item.uiJumpLine.ToString();
				if(mainPara.SubElements.Contains(ETCConstants.CAN_PARAMETER_SDO_TRANSITION))
				{
					IDataElement enumItem = mainPara.SubElements[ETCConstants.CAN_PARAMETER_SDO_TRANSITION];
					if(enumItem.IsEnumeration)
					{
						IEnumerationDataElement eleItem =  enumItem as IEnumerationDataElement;
						foreach (IEnumerationValue enumValue in eleItem.EnumerationValues)
						{
							if (enumValue.VisibleName == item.sTransition)
							{
								enumItem.EnumerationValue = enumValue;
								break;
							}
						}
					}
				}
				if (mainPara.SubElements.Contains(ETCConstants.CAN_PARAMETER_SDO_COMPLETE))
				{
					IDataElement comAccessItem = mainPara.SubElements[ETCConstants.CAN_PARAMETER_SDO_COMPLETE];
					comAccessItem.Value = item.bCompleteAccess.ToString();
				}
			}
			catch
			{
			}
			if (item.bCompleteAccess || isFloat || arr)
			{
				IParameter para = null;
				ulAddress = ETCConstants.ETC_SDO_START_ADDRESS_EXTENDED + (uint)iAddress;
				string stType = string.Empty;

				if (item.bCompleteAccess || arr)
				{
					// The byte array spans the whole size: 24 bits give "std:ARRAY[0..2] OF BYTE".
					stType = string.Format("std:ARRAY[0..{0}] OF BYTE", item.uiSize / 8 - 1);
				}
				else
				{
					// real and real32 map to REAL and real64 to LREAL.
					switch (item.sDataType.ToLowerInvariant())
					{
						case "real":
						case "real32":
							stType = "std:REAL";
							break;
						case "real64":
							stType = "std:LREAL";
							break;
					}
				}
				if (paramset.Contains(ulAddress))
				{
					para = paramset.GetParameter(ulAddress);
					string arrayOrAtomic = "std:" + para.GetTypeString();
					// GetTypeString is compared with the wanted type after adding the std: prefix;
					// any difference in type, name or description recreates the parameter.
					if (para.VisibleName != stName || para.Description != item.sComment || arrayOrAtomic != stType)
					{
						paramset.RemoveParameter(ulAddress);
						para = null;
					}
				}
				if (para == null)
				{
					para = paramset.AddParameter(ulAddress, name, comment, AccessRight.ReadOnly, rightRead, ChannelType.NORMAL, stType, section);
				}
				if (para != null)
				{
					if(item.bCompleteAccess || arr)
					{
						// Array values are stored in brackets, the form the load methods strip
						// again.
						para.Value = "[" + item.sValue + "]";
					}
					else
					{
						para.Value = item.sValue;
					}
				}
			}
			else
			{
				// A plain value removes any extended parameter left at this position by an earlier
				// save.
				ulAddress = ETCConstants.ETC_SDO_START_ADDRESS_EXTENDED + (uint)iAddress;
				if (paramset.Contains(ulAddress))
				{
					paramset.RemoveParameter(ulAddress);
				}
			}
		}

		/// <summary>
		/// The list last filled by LoadSDOFromConfig; callers may edit it before SaveSDOToConfig.
		/// </summary>
		public ArrayList GetSDOList
		{
			get { return _sdoList; }
		}

		public ArrayList GetIDNList
		{
			get { return _idnList; }
		}

		public void SaveSDOToConfig()
		{
			IConnector con = _device.Connectors[0];
			if (con == null)
			{
				return;
			}
			SaveSDOToConfig(con);
		}

		/// <summary>
		/// Removes the stored count and the parameters from position _sdoList.Count, or 0 with
		/// bDeleteAll, up to the old count. Example: old count 10 and a list of 6 removes positions
		/// 6..9 in both address ranges, leaving 0..5 to be overwritten.
		/// </summary>
		public void DeleteSDOConfig(IConnector con, bool bDeleteAll)
		{
			int iAddress = 0;
			if (con.HostParameterSet.Contains(ETCConstants.ETC_NUMBER_OF_SDO_ADDRESS))
			{
				string stValue = con.HostParameterSet.GetParameter(ETCConstants.ETC_NUMBER_OF_SDO_ADDRESS).Value;
				if (stValue != null && stValue != "")
				{
					int.TryParse(stValue, out iAddress);
				}
				con.HostParameterSet.RemoveParameter(ETCConstants.ETC_NUMBER_OF_SDO_ADDRESS);
			}
			int start = _sdoList.Count;
			if (bDeleteAll)
			{
				start = 0;
			}
			for (int i = start; i < iAddress; i++)
			{
				long ulLongAddress = ETCConstants.ETC_SDO_START_ADDRESS + (uint)i;
				if (con.HostParameterSet.Contains(ulLongAddress))
				{
					con.HostParameterSet.RemoveParameter(ulLongAddress);
				}
				ulLongAddress = ETCConstants.ETC_SDO_START_ADDRESS_EXTENDED + (uint)i;
				if (con.HostParameterSet.Contains(ulLongAddress))
				{
					con.HostParameterSet.RemoveParameter(ulLongAddress);
				}
			}
		}

		/// <summary>
		/// Trims old entries first, then writes the count and each item. If the parameter set is
		/// not an IParameterSet2 the cast throws, is caught, and nothing is written after the trim.
		/// </summary>
		public void SaveSDOToConfig(IConnector con)
		{
			DeleteSDOConfig(con, false);
			IParameterSet2 paramset = null;
			IStringTable table = null;
			try
			{
				paramset = (IParameterSet2)con.HostParameterSet;
				table = paramset.StringTable;
			}
			catch
			{
			}
			if (paramset != null)
			{
				// New parameters go into the SDO section, which is also where LoadSDOFromConfig
				// looks for the jump offset.
				IParameterSection2 section = SectionHelper.GetOrCreateSection(paramset, null, ETCConstants.ETC_PARAMETERSECTION_SDO);
				if (section != null)
				{
					IStringRef sref = table.CreateStringRef("", "", "");
					IStringRef nbr = table.CreateStringRef("", "", ETCConstants.ETC_NAME_NUMBER_OF_SDO_CONFIGS);
					IParameter nbrprm;
					if (!paramset.Contains(ETCConstants.ETC_NUMBER_OF_SDO_ADDRESS))
					{
						nbrprm = paramset.AddParameter(ETCConstants.ETC_NUMBER_OF_SDO_ADDRESS, nbr, sref, AccessRight.ReadOnly, AccessRight.ReadWrite, ChannelType.NORMAL, "std:UINT", section);
					}
					else
					{
						nbrprm = paramset.GetParameter(ETCConstants.ETC_NUMBER_OF_SDO_ADDRESS);
					}
					// The count equals the list size and matches the positions written below.
					nbrprm.Value = _sdoList.Count.ToString();
					uint uiMax = 0;
					int i = 0;
					for (int j = 0; j < _sdoList.Count; j++)
					{
						SDOITEM item = (SDOITEM)_sdoList[j];
						if (item.bJumpLineWhenError)
						{
							item.uiJumpLine += uiMax;
						}
						// Positions are dense: item j is written at position j whatever its
						// uiLine.
						SaveSDOItem(item, i, paramset, section);
						i++;
					}
				}
			}
		}

		/// <summary>
		/// IDN counterpart of SaveSDOItem: only complete access uses the extended parameter, an
		/// existing parameter is reused when name and description match, and the whole write sits
		/// in one try whose exceptions are swallowed.
		/// </summary>
		private void SaveIDNItem(SDOITEM item, int iAddress, IParameterSet2 paramset, IParameterSection2 section)
		{
			IConverterToIEC convertToIEC = SystemInstances.LanguageModelMgr.GetConverterToIEC(true, true, DisplayMode.VisibleName);
			IStringTable table = paramset.StringTable;
			string stName = item.sName;
			if (stName == "")
			{
				string strIndex = convertToIEC.GetInteger(item.uiIndex, TypeClass.TYPE_CLASS_USINTEGER_HEX);
				string strSubIndex = convertToIEC.GetInteger(item.usSubIndex, TypeClass.TYPE_CLASS_UINT_HEX);
				stName = strIndex + ":" + strSubIndex;
			}
			long ulAddress = ETCConstants.ETC_IDN_START_ADDRESS + (uint)iAddress;
			IStringRef name = table.CreateStringRef("", "", stName);
			IStringRef comment = table.CreateStringRef("", "", item.sComment);
			AccessRight rightRead = AccessRight.ReadWrite;
			if (item.bReadOnly)
			{
				rightRead = AccessRight.ReadOnly;
			} 
			try
			{
				IParameter mainPara = null;
				if (paramset.Contains(ulAddress))
				{
					mainPara = paramset.GetParameter(ulAddress);
					if (mainPara.VisibleName != stName || mainPara.Description != item.sComment)
					{
						paramset.RemoveParameter(ulAddress);
						mainPara = null;
					}
				}
				if (mainPara == null)
				{
					mainPara = paramset.AddParameter(ulAddress, name, comment, AccessRight.ReadOnly, rightRead, ChannelType.NORMAL, "localTypes:" + ETCConstants.SERCOS_STRUCT_IDN, section);
				}
				string strIndex = convertToIEC.GetInteger(item.uiIndex, TypeClass.TYPE_CLASS_USINTEGER_HEX);
				mainPara.SubElements[ETCConstants.SERCOS_PARAMETER_SOE_IDN].Value = strIndex;
				mainPara.SubElements[ETCConstants.SERCOS_PARAMETER_SOE_SIZE].Value = item.uiSize.ToString();
				if (!item.bCompleteAccess)
				{
					mainPara.SubElements[ETCConstants.SERCOS_PARAMETER_SOE_VALUE].Value = item.sValue;
				}
				else
				{
					mainPara.SubElements[ETCConstants.SERCOS_PARAMETER_SOE_VALUE].Value = string.Empty;
				}
				mainPara.SubElements[ETCConstants.SERCOS_PARAMETER_SOE_ABORTIFERROR].Value = item.bAbortWhenError.ToString().ToUpperInvariant();
				mainPara.SubElements[ETCConstants.SERCOS_PARAMETER_SOE_JUMPTOLINE].Value = item.bJumpLineWhenError.ToString().ToUpperInvariant();
				mainPara.SubElements[ETCConstants.SERCOS_PARAMETER_SOE_LINE].Value = item.uiJumpLine.ToString();
				// The SoE channel is written for every IDN.
				mainPara.SubElements[ETCConstants.SERCOS_PARAMETER_SOE_CHN].Value = item.iSercosChannel.ToString();
				if (mainPara.SubElements.Contains(ETCConstants.SERCOS_PARAMETER_SOE_TRANSITION))
				{
					IDataElement enumItem = mainPara.SubElements[ETCConstants.SERCOS_PARAMETER_SOE_TRANSITION];
					if (enumItem.IsEnumeration)
					{
						IEnumerationDataElement eleItem = enumItem as IEnumerationDataElement;
						foreach (IEnumerationValue enumValue in eleItem.EnumerationValues)
						{
							if (enumValue.VisibleName == item.sTransition)
							{
								enumItem.EnumerationValue = enumValue;
								break;
							}
						}
					}
				}
				if (item.bCompleteAccess)
				{
					IParameter para = null;
					ulAddress = ETCConstants.ETC_IDN_START_ADDRESS_EXTENDED + (uint)iAddress;
					// The byte array spans uiSize: 32 bits give "std:ARRAY[0..3] OF BYTE".
					string stType = string.Format("std:ARRAY[0..{0}] OF BYTE", item.uiSize/8 - 1);
					if (paramset.Contains(ulAddress))
					{
						para = paramset.GetParameter(ulAddress);
						string arrayOrAtomic = "std:" + para.GetTypeString();
						if (para.VisibleName != stName || para.Description != item.sComment || arrayOrAtomic != stType)
						{
							paramset.RemoveParameter(ulAddress);
							para = null;
						}
					}
					if (para == null)
					{
						para = paramset.AddParameter(ulAddress, name, comment, AccessRight.ReadOnly, rightRead, ChannelType.NORMAL, stType, section);
					}
					if (para != null)
					{
						para.Value = "[" + item.sValue + "]";
					}
				}
				else
				{
					ulAddress = ETCConstants.ETC_IDN_START_ADDRESS_EXTENDED + (uint)iAddress;
					if (paramset.Contains(ulAddress))
					{
						paramset.RemoveParameter(ulAddress);
					}
				}
			}
			catch
			{
			}
		}

		public void SaveIDNToConfig()
		{
			IConnector con = _device.Connectors[0];
			if (con == null)
			{
				return;
			}
			SaveIDNToConfig(con);
		}

		/// <summary>
		/// Same trimming as DeleteSDOConfig for the IDN count and IDN address ranges, using
		/// _idnList.Count.
		/// </summary>
		public void DeleteIDNConfig(IConnector con, bool bDeleteAll)
		{
			int iAddress = 0;
			if (con.HostParameterSet.Contains(ETCConstants.ETC_NUMBER_OF_IDN_ADDRESS))
			{
				string stValue = con.HostParameterSet.GetParameter(ETCConstants.ETC_NUMBER_OF_IDN_ADDRESS).Value;
				if (!string.IsNullOrEmpty(stValue))
				{
					int.TryParse(stValue, out iAddress);
				}
				con.HostParameterSet.RemoveParameter(ETCConstants.ETC_NUMBER_OF_IDN_ADDRESS);
			}
			int start = _idnList.Count;
			if (bDeleteAll)
			{
				start = 0;
			}
			for (int i = start; i < iAddress; i++)
			{
				long ulLongAddress = ETCConstants.ETC_IDN_START_ADDRESS + (uint)i;
				if (con.HostParameterSet.Contains(ulLongAddress))
				{
					con.HostParameterSet.RemoveParameter(ulLongAddress);
				}
				ulLongAddress = ETCConstants.ETC_IDN_START_ADDRESS_EXTENDED + (uint)i;
				if (con.HostParameterSet.Contains(ulLongAddress))
				{
					con.HostParameterSet.RemoveParameter(ulLongAddress);
				}
			}
		}

		/// <summary>
		/// Same order as SaveSDOToConfig: trim old entries, then write the count and each IDN at
		/// positions 0..Count-1 in the IDN section.
		/// </summary>
		public void SaveIDNToConfig(IConnector con)
		{
			DeleteIDNConfig(con, false);
			IParameterSet2 paramset = null;
			IStringTable table = null;
			try
			{
				paramset = (IParameterSet2)con.HostParameterSet;
				table = paramset.StringTable;
			}
			catch
			{
			}
			if (paramset != null)
			{
				IParameterSection2 section = SectionHelper.GetOrCreateSection(paramset, null, ETCConstants.ETC_PARAMETERSECTION_IDN);
				if (section != null)
				{
					IStringRef sref = table.CreateStringRef("", "", "");
					IStringRef nbr = table.CreateStringRef("", "", ETCConstants.ETC_NAME_NUMBER_OF_IDN_CONFIGS);
					IParameter nbrprm;
					if (!paramset.Contains(ETCConstants.ETC_NUMBER_OF_IDN_ADDRESS))
					{
						nbrprm = paramset.AddParameter(ETCConstants.ETC_NUMBER_OF_IDN_ADDRESS, nbr, sref, AccessRight.ReadOnly, AccessRight.ReadWrite, ChannelType.NORMAL, "std:UINT", section);
					}
					else
					{
						nbrprm = paramset.GetParameter(ETCConstants.ETC_NUMBER_OF_IDN_ADDRESS);
					}
					if (nbrprm != null)
					{
						nbrprm.Value = _idnList.Count.ToString();
					}
					uint uiMax = 0;
					int i = 0;
					for (int j = 0; j < _idnList.Count; j++)
					{
						SDOITEM item = (SDOITEM)_idnList[j];
						if (item.bJumpLineWhenError)
						{
							item.uiJumpLine += uiMax;
						}
						SaveIDNItem(item, i, paramset, section);
						i++;
					}
				}
			}
		}

		/// <summary>
		/// EDS file opened by OpenEdsFile; GetItemData reads all object data from it.
		/// </summary>
		private CanEdsFile _edsFile;
		
		/// <summary>
		/// Stream under _edsFile, closed by CloseEdsFile.
		/// </summary>
		private Stream _stream;
		
		/// <summary>
		/// Static, so one failed open disables EDS opening for every instance.
		/// </summary>
		private static bool _bEDSFileMissing = false;
		
		/// <summary>
		/// Opens the device's EDS file and wraps it in a CanEdsFile named after the file reference
		/// plus ".eds"; when there is no device, no EDS reference or an earlier open failed, the
		/// previous _edsFile, possibly null, is returned.
		/// </summary>
		public CanEdsFile OpenEdsFile()
		{
			if (_device != null && _device.DeviceInfo != null)
			{
				IRepositoryFileReference edsFile = _device.DeviceInfo.AdditionalFiles[ETCConstants.FILEKEY_COMMON_EDS] as IRepositoryFileReference;
				if (edsFile != null)
				{
					try
					{
						if (!_bEDSFileMissing)
						{
							_stream = edsFile.OpenFileStream();
							// A reference that is not an IRepositoryFileReference2 throws here,
							// which sets the static missing flag.
							_edsFile = new CanEdsFile(_stream, ((IRepositoryFileReference2)edsFile).Name + ".eds");
						}
					}
					catch
					{
						_bEDSFileMissing = true;
					}
				}
			}
			return _edsFile;
		}

		/// <summary>
		/// Closes the stream but keeps both references.
		/// </summary>
		public void CloseEdsFile()
		{
			if (_stream != null)
			{
				_stream.Close();
			}
		}
		
		/// <summary>
		/// Builds an SDOITEM for one EDS entry. For an object with subentries, subindex 0 is looked
		/// up as -1 and stored back as 0, and that entry gets no type, default or value.
		/// </summary>
		private SDOITEM GetItemData(int iIndex, int iSubIndex, int iMaxSub)
		{
			SDOITEM data = new SDOITEM();
			data.uiIndex = (uint)iIndex;
			if (iMaxSub > 0 && iSubIndex == 0)
			{
				iSubIndex = -1;
			}
			data.bIsMappable = _edsFile.GetPDOMapping(iIndex, iSubIndex);
			if (_edsFile.GetAccessTypeString(iIndex, iSubIndex).ToUpperInvariant().Contains("W"))
			{
				data.bIsWritable = true;
			}
			if (iMaxSub == 0 || iSubIndex > 0)
			{
				// Plain objects and subentries above 0 take type and size from the EDS data type,
				// e.g. UNSIGNED16 gives UINT with 16 bits; unknown types give size 0 and an empty
				// type.
				int drIndex = _edsFile.GetDataTypeIndex(iIndex, iSubIndex);
				switch (drIndex)
				{
					case (int)CanDataType.BOOL:
						data.uiSize = 1;
						data.sDataType = "BOOL";
						break;
					case (int)CanDataType.INTEGER8:
						data.uiSize = 8;
						data.sDataType = "SINT";
						break;
					case (int)CanDataType.INTEGER16:
						data.uiSize = 16;
						data.sDataType = "INT";
						break;
					case (int)CanDataType.INTEGER32:
						data.uiSize = 32;
						data.sDataType = "DINT";
						break;
					case (int)CanDataType.UNSIGNED8:
						data.uiSize = 8;
						data.sDataType = "USINT";
						break;
					case (int)CanDataType.UNSIGNED16:
						data.uiSize = 16;
						data.sDataType = "UINT";
						break;
					case (int)CanDataType.UNSIGNED32:
						data.uiSize = 32;
						data.sDataType = "UDINT";
						break;
					case (int)CanDataType.REAL32:
						data.uiSize = 32;
						data.sDataType = "REAL";
						break;
					default:
						data.uiSize = 0;
						data.sDataType = "";
						break;
				}
				string stDefaultValue = _edsFile.GetDefaultValue(iIndex, iSubIndex);
				// EDS hex "0x1234" becomes "16#1234"; the default also becomes the initial value.
				stDefaultValue = stDefaultValue.ToUpperInvariant().Replace("0X", "16#");
				data.sDefault = stDefaultValue;
				data.sValue = stDefaultValue;
			}
			else
			{
				data.sDataType = "";
				data.sDefault = "";
				data.sValue = "";
			}
			data.sFlags = _edsFile.GetAccessTypeString(iIndex, iSubIndex).ToUpperInvariant();
			// An access string of "0" is treated as no flags.
			if (data.sFlags == "0")
			{
				data.sFlags = "";
			}
			data.sName = _edsFile.GetParameterName(iIndex, iSubIndex);
			if(iSubIndex == -1)
			{
				iSubIndex = 0;
			}
			data.usSubIndex = (ushort)iSubIndex;
			return data;
		}

		/// <summary>
		/// EDS counterpart of AddSDOItem: builds the item from the EDS file and groups it by index
		/// the same way.
		/// </summary>
		private void AddSDOItem(int iIndex, int iSubIndex, int iMaxSub)
		{
			SDOITEM data = GetItemData(iIndex, iSubIndex, iMaxSub);
			ArrayList arrayItem = FindItemsInArray((uint)iIndex);
			if (arrayItem == null)
			{
				arrayItem = new ArrayList();
				_sdoarray.Add(arrayItem);
			}
			arrayItem.Add(data);
		}

		/// <summary>
		/// Builds _sdoarray from the EDS file object by object and subentry by subentry, closing
		/// the file afterwards; returns null when no EDS file can be opened.
		/// </summary>
		public ArrayList CreateObjectDirectoryFromEDS()
		{
			_edsFile = OpenEdsFile();
			if (_edsFile == null)
			{
				return null;
			}
			// A non-empty _sdoarray, even one built from XML, is returned after closing the
			// freshly opened file.
			if (_sdoarray != null && _sdoarray.Count > 0)
			{
				CloseEdsFile();
				return _sdoarray;
			}
			_sdoarray = new ArrayList();
			// Objects are numbered 1..nSupportedObjects and looked up in the index range 0..65535;
			// index 0x1027 is skipped.
			for (int i = 1; i <= _edsFile.nSupportedObjects; i++)
			{
				int iIndex = (int)_edsFile.GetObjectIndexInRange(0, 65535, i);
				if (iIndex != 0x1027)
				{
					int iMaxSub = _edsFile.GetSubNumber(iIndex, true);
					// Subentries 0..iMaxSub-1 are added when they exist.
					for (int j = 0; j < iMaxSub; j++)
					{
						if (_edsFile.HasObject(iIndex, j))
						{
							AddSDOItem(iIndex, j, iMaxSub);
						}
					}
					// An object without subentries is added once, looked up with subindex -1 and
					// stored as subindex 0.
					if (iMaxSub == 0 && _edsFile.HasObject(iIndex, -1))
					{
						AddSDOItem(iIndex, -1, iMaxSub);
					}
				}
			}
			CloseEdsFile();
			return _sdoarray;
		}

        /// <summary>
        /// Reads the description if needed; "YY" when no matching device entry was read.
        /// </summary>
        public string DevicePhysics
        {
            get 
			{
                ReadDescription();
                return _stPhysics; 
            }
        }

		#region Decl Safety params
		private bool _bHasSafetyParamMapping;
        /// <summary>
        /// True once a safety mapping entry matched an object of the safety module's dictionary.
        /// </summary>
        public bool HasSafetyParams
        {
            get 
            {
                ReadDescription();
                return _bHasSafetyParamMapping; 
            }
        }

		/// <summary>
		/// Module referenced by a slot that carries a safety parameter mapping; the last such match
		/// is kept.
		/// </summary>
		private EtherCATInfoDescriptionsModule _safetyModule;

		/// <summary>
		/// Safety module's object dictionary in _sdoarray layout, with start and end bits set on
		/// mapped items; null when no referenced module has a safety mapping and an inline
		/// dictionary.
		/// </summary>
		private ArrayList _safetyParams;
        public ArrayList GetSafetyParams
        {
            get
            {
                ReadDescription();
                return _safetyParams;
            }
        }
		/// <summary>
		/// Get the safety param data without reading the device description, make sure that read desription is called before use
		/// </summary>
        public ArrayList GetSafetyParamsNoReadDescription
        {
            get
            {
                return _safetyParams;
            }
        }

		/// <summary>
		/// Set by ReadDescriptionDevice; its getter does not read the description, so it stays 0
		/// until a reading member has run.
		/// </summary>
		private uint _uiSafetyParamLength;
		/// <summary>
		/// Get the length of the safety mapping in the terminal (in Byte)
		/// </summary>
        public uint GetSafetyParamLength
        {
            get 
            {
                return _uiSafetyParamLength;
            }
        }
		#endregion
	}
	
}
