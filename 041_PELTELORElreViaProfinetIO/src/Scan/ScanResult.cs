/*
 * Turns PROFINET scan results into the rows the device scanner shows, and remembers which device
 * descriptions fit each row. Init queries each connector, gives every device a sequential scan
 * index and looks up its device description. CreateScannerItems then builds one slave row per
 * device and, when every plugged module can be matched, one module row per slot after the first.
 * Each row carries an item-reference parameter whose ID string is the key into the devdescs map.
 * FindMatchingDevdescs reads that map, so it only returns results after CreateScannerItems has run
 * for the current Init.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceScan;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.ProfinetIO.Online;
using PELTELOR.ElreVia.ProfinetIO.PNStructures.RealIdentificationData;
using PELTELOR.ElreVia.DeviceEditor.Util;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.ProfinetIO.Util;
using PELTELOR.ElreVia.Core.Components;
using ParameterSetAdapter = PELTELOR.ElreVia.DeviceEditorProfibus.Util.ParameterSetAdapter;
using StructParameter = PELTELOR.ElreVia.DeviceEditorProfibus.Util.StructParameter;

namespace PELTELOR.ElreVia.ProfinetIO.Scan
{
	/// <summary>
	/// Names one scanned slot as scan index, station name, slot and subslot, and converts it to and
	/// from the '|'-joined ID string used as a map key.
	/// </summary>
	internal class ScanItemRef
	{
		internal int scanIndex;
		internal string stationName;
		internal ushort slot;
		internal ushort subslot;

		internal string CreateID()
		{
			return CreateID(scanIndex, stationName, slot, subslot);
		}

		/// <summary>
		/// Example: scan index 2, station "io-dev", slot 1, subslot 1 gives "2|io-dev|1|1". The
		/// fields only round-trip through CreateFromID when the station name contains no '|'.
		/// </summary>
		internal static string CreateID(int scanIndex, string stationName, ushort slot, int subslot)
		{
			return scanIndex + "|" + stationName + "|" + slot + "|" + subslot;
		}

		/// <summary>
		/// Missing trailing fields keep their defaults (0 or null), and a number that fails to
		/// parse is left at 0 by TryParse.
		/// </summary>
		internal static ScanItemRef CreateFromID(string itemID)
		{
			string[] splitted = itemID.Split('|');
			ScanItemRef res = new ScanItemRef();
			if (splitted.Length > 0)
			{
				int.TryParse(splitted[0], out res.scanIndex);
			}
			if (splitted.Length > 1)
			{
				res.stationName = splitted[1];
			}
			if (splitted.Length > 2)
			{
				ushort.TryParse(splitted[2], out res.slot);
			}
			if (splitted.Length > 3)
			{
				ushort.TryParse(splitted[3], out res.subslot);
			}
			return res;
		}

		/// <summary>
		/// Returns the reference stored in the item's parameter with ID 17, or null when the item
		/// has no such parameter.
		/// </summary>
		internal static ScanItemRef GetFromScannerDevice(ScannerDeviceItem item)
		{
			foreach (DeviceScanAdditionalParameters par in item.AdditionalParams)
			{
				if (par.lParameterID == 17) // see DevicePNIOScanFactory
				{
					return ScanItemRef.CreateFromID(par.stValue);
				}
			}
			return null;
		}
	}

	/// <summary>
	/// Holds the scanned slaves and the map from item-reference ID to candidate device descriptions
	/// that the rows produced here point into.
	/// </summary>
	internal class ScanResult
	{
		List<PNScanInfo> scannedSlaves = new List<PNScanInfo>();
		DevicePNIOScanFactory factory;
		/// <summary>
		/// Keyed by ScanItemRef ID strings; filled by CreateScannerItems and cleared by Init.
		/// </summary>
		SortedDictionary<string, List<IDeviceDescription>> devdescs = new SortedDictionary<string, List<IDeviceDescription>>();
		internal List<PNScanInfo> ScannedSlaves
		{
		  get { return scannedSlaves; }
		  set { scannedSlaves = value; }
		}


		/// <summary>
		/// Resets all earlier scan state before building the new list, so indices restart at 0 in
		/// connector order.
		/// </summary>
		internal void Init(DevicePNIOScanFactory factory, List<IScanConnector> connectors)
		{
			this.factory = factory;
			devdescs = new SortedDictionary<string, List<IDeviceDescription>>();
			ScannedSlaves = new List<PNScanInfo>();
			IDeviceRepository tCatNew = (IDeviceRepository)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IDeviceRepository).FullName);
			int index = 0;
			foreach (IScanConnector conn in connectors)
			{
				PNScanInfo device = DeviceScanner.GetScanInfo(conn);
				device.scanIndex = index++;
				try
				{
				// An exception from this lookup does not stop the scan; the device is still added
				// to the list.
				device.Devdesc = ScanDialogController.FindSlaveDevdesc(this.factory.ScanData.MasterConfig.ScanModuleIdentNrSupported,tCatNew, device);
				}
				catch (Exception)
				{
					
				}
				ScannedSlaves.Add(device);
			}
		}	

		/// <summary>
		/// Slave rows and module rows are appended in one list, each slave directly followed by its
		/// module rows.
		/// </summary>
		internal List<ScannerDeviceItem> CreateScannerItems()
		{
			List<ScannerDeviceItem> res = new List<ScannerDeviceItem>();

			foreach (PNScanInfo device in ScannedSlaves)
			{
				ScannerDeviceItem item = CreateSlaveScannerItem(device);
				res.Add(item);
				if (device.Devdesc != null)
				{
					// add slave devdesc for defaultstationname detection
					List<IDeviceDescription> slaveDevdesc = new List<IDeviceDescription>();
					slaveDevdesc.Add(device.Devdesc);
					// The key is read back from the item just built, so a slave with no
					// item-reference parameter gets no entry here.
					ScanItemRef slaveRef = ScanItemRef.GetFromScannerDevice(item);
					if (slaveRef != null)
					{
						string slaveRefString = slaveRef.CreateID();
						devdescs[slaveRefString] = slaveDevdesc;
					}
					if (device.IdentData != null)
					{
						Dictionary<uint, List<IDeviceDescription>> moduleDevdescs = FindModuleDevdescsByIdentNr(device.Devdesc);
					
						List<IDeviceDescription> matchedDevdescs = null;
						int index = 0;
						bool ndOk = false;

						// check nach allen Nummern zuerst
						foreach (APIIdent slaveAPI in device.IdentData.APIs)
						{
							foreach (SlotIdent slotIdent in slaveAPI.slots)
							{
								if (index > 0)
								{
									if (!moduleDevdescs.TryGetValue(slotIdent.moduleIdentNr, out matchedDevdescs))
									{
										ndOk = true;
										break;
									}
								}
								index++;
							}
						}

						// Module rows are created only when every slot after the first matched;
						// one unknown module suppresses all module rows for this device.
						if (!ndOk)
						{
						index = 0;
						foreach (APIIdent slaveAPI in device.IdentData.APIs)
						{
							foreach (SlotIdent slotIdent in slaveAPI.slots)
							{
								if (index > 0 && moduleDevdescs.TryGetValue(slotIdent.moduleIdentNr, out matchedDevdescs))
								{
									// A slot without subslots is keyed with subslot 1.
									int subslot = 1;
									if (slotIdent.subslots.Length > 0)
									{
										subslot = slotIdent.subslots[0].subslot;
									}
									string id = ScanItemRef.CreateID(device.scanIndex, device.StationName, slotIdent.slot, subslot);
									// found a module device, create scanneritem and add it to the list
									ScannerDeviceItem sditem = new ScannerDeviceItem();
									sditem.iDeviceType = 82;
									sditem.iVendorId = device.iVendorId;
									sditem.iProductID = device.iProductID;
									sditem.iRevision = device.iRevision;
									sditem.DeviceType =  string.Empty;
									// With several descriptions sharing the ident number, the row
									// shows the ModuleId of the first one in repository order; all
									// of them are stored as candidates.
									if (matchedDevdescs.Count > 0 )	
									{
										sditem.DeviceType = ((IModuleIdentification)matchedDevdescs[0].DeviceIdentification).ModuleId;
									}
									sditem.iSlotnumber = slotIdent.slot;
									devdescs[id] = matchedDevdescs;

									sditem.AdditionalParams = new List<DeviceScanAdditionalParameters>();

									// Station name, IP and subnet mask are fixed for a module row
									// because they belong to the device; only the ident number is
									// filled in from the slot.
									DeviceScanAdditionalParameters param = (DeviceScanAdditionalParameters)factory.CreateStationNameParam();
									param.bEditable = false; 
									sditem.AdditionalParams.Add(param);

									param = (DeviceScanAdditionalParameters)factory.CreateIdentNumberParam();
									param.stValue = FormatUtil.CreateIdentNr(slotIdent.moduleIdentNr);
									sditem.AdditionalParams.Add(param);

									sditem.AdditionalParams.Add(factory.CreateMacParam());

									param = (DeviceScanAdditionalParameters)factory.CreateIPParam();
									param.bEditable = false; 
									sditem.AdditionalParams.Add(param);

									param = (DeviceScanAdditionalParameters)factory.CreateSubnetMaskParam();
									param.bEditable = false; 
									sditem.AdditionalParams.Add(param);

									DeviceScanAdditionalParameters itemRef = (DeviceScanAdditionalParameters)factory.CreateScanItemRefParam();
									itemRef.stValue = id;
									sditem.AdditionalParams.Add(itemRef);
									res.Add(sditem);
								}
								index++;
							}
						}
						}
					}
				}
			}
			return res;
		}

		/// <summary>
		/// Returns the first parameter with the given ID, or null when none has it.
		/// </summary>
		internal DeviceScanAdditionalParameters FindAdditionalParam(List<DeviceScanAdditionalParameters> paramlist, long paramID)
		{
			foreach (DeviceScanAdditionalParameters param in paramlist)
			{
				if (param.lParameterID == paramID)
				{
					return param;
				}
			}
			return null;
		}

		/// <summary>
		/// Looks up parameter 17 of the row and hands it to the overload below.
		/// </summary>
		public List<IDeviceDescription> FindMatchingDevdescs(int scanIndex, ScannerDeviceItem scannerItem)
		{
			DeviceScanAdditionalParameters strParam = FindAdditionalParam(scannerItem.AdditionalParams, 17);
			return FindMatchingDevdescs(strParam);
		}

		/// <summary>
		/// Returns the stored list itself, not a copy; when the parameter is null or its ID is not
		/// in the map, a new empty list is returned, so callers never get null.
		/// </summary>
		internal List<IDeviceDescription> FindMatchingDevdescs(DeviceScanAdditionalParameters itemRefParam)
		{
			List<IDeviceDescription> res = null;
			if (itemRefParam != null && devdescs.TryGetValue(itemRefParam.stValue, out res))
			{
				return res;
			}

			return new List<IDeviceDescription>();
		}

		/// <summary>
		/// erstellt aus dem array einen slave eintrag
		/// </summary>
		/// <param name="device"></param>
		/// <returns></returns>
		internal ScannerDeviceItem CreateSlaveScannerItem(PNScanInfo device)
		{
			ScannerDeviceItem sditem = new ScannerDeviceItem();

			sditem.iDeviceType = 81;
			sditem.iVendorId = device.iVendorId;
			sditem.iProductID = device.iProductID;
			sditem.iRevision = device.iRevision;

			sditem.DeviceType = DevicePNIOScanFactory.CreateDeviceID(sditem.iVendorId, sditem.iProductID);
			// A slot number of -1 marks the slave row itself, as opposed to module rows which
			// carry their real slot number.
			sditem.iSlotnumber = -1;
	
			List<DeviceScanAdditionalParameters> addparlist = new List<DeviceScanAdditionalParameters>();

			DeviceScanAdditionalParameters add = factory.CreateStationNameParam();
			add.stValue = device.StationName;
			addparlist.Add(add);

			DeviceScanAdditionalParameters identNr = null;
			if (factory.ScanData.IsIdentNrEnabled)
			{
			identNr = (DeviceScanAdditionalParameters)factory.CreateIdentNumberParam();
			addparlist.Add(identNr);
			}

			DeviceScanAdditionalParameters mac = factory.CreateMacParam();
			mac.stValue = FormatUtil.CreateMac(device.Mac);
			addparlist.Add(mac);

			DeviceScanAdditionalParameters ip = factory.CreateIPParam();
			ip.stValue = FormatUtil.CreateIP(device.IPAddress);
			addparlist.Add(ip);

			DeviceScanAdditionalParameters subnetMask = factory.CreateSubnetMaskParam();
			subnetMask.stValue = FormatUtil.CreateIP(device.SubnetMask);
			addparlist.Add(subnetMask);

			if (device.IdentData != null)
			{
				// The reference uses the first subslot of the first slot of API 0; if that slot or
				// subslot is missing, no reference parameter is added.
				if (device.IdentData.APIs[0].slots.Length > 0)
				{
					SlotIdent slot = device.IdentData.APIs[0].slots[0];
					if (slot.subslots.Length > 0)
					{
						SubslotIdent subslot = slot.subslots[0];
						DeviceScanAdditionalParameters itemRef = (DeviceScanAdditionalParameters)factory.CreateScanItemRefParam();
						itemRef.stValue = ScanItemRef.CreateID(device.scanIndex, device.StationName, slot.slot, subslot.subslot);
						addparlist.Add(itemRef);
					}
				}
			}
			else
			{
				// no ident available (maybe because Uinit is silent)
				DeviceScanAdditionalParameters itemRef = (DeviceScanAdditionalParameters)factory.CreateScanItemRefParam();
				// Without identification data the device is keyed as slot 0, subslot 1, e.g.
				// "3|io-dev|0|1".
				itemRef.stValue = ScanItemRef.CreateID(device.scanIndex, device.StationName, (ushort)0, 1);
				addparlist.Add(itemRef);
			}
		
			// Same condition as when identNr was created, so identNr is not null here.
			if (factory.ScanData.IsIdentNrEnabled)
			{
				if (device.hasIdentNr)
				{
					identNr.stValue = FormatUtil.CreateIdentNr(device.IdentNr);
				}
				else
				{
					identNr.stValue = Strings.ErrorScanIdentNr;
				}
			}

			sditem.AdditionalParams = addparlist;
			return sditem;
		}

		/// <summary>
		/// returns a list of device descriptions described by their moduleIdentNumber found on the ParameterSet
		/// </summary>
		/// <param name="deviceDevdesc"></param>
		/// <returns></returns>
		internal static Dictionary<uint, List<IDeviceDescription>> FindModuleDevdescsByIdentNr(IDeviceDescription deviceDevdesc)
		{	
			Dictionary<uint, List<IDeviceDescription>> res = new Dictionary<uint, List<IDeviceDescription>>();
			if (deviceDevdesc != null)
			{
				IDeviceRepository tCatNew = (IDeviceRepository)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IDeviceRepository).FullName);
				if (tCatNew != null)
				{
					IDeviceCollection devdescs = tCatNew.GetAllDevices(deviceDevdesc.DeviceIdentification);
					
					foreach (IDeviceDescription devdesc in devdescs)
					{
						// jetzt die PVs holen
						if (devdesc.DeviceIdentification.Id == deviceDevdesc.DeviceIdentification.Id 
							&& devdesc.DeviceIdentification.Version == deviceDevdesc.DeviceIdentification.Version 
							&& devdesc.DeviceIdentification.Type == deviceDevdesc.DeviceIdentification.Type)
						{
							if (devdesc.DeviceIdentification is IModuleIdentification)
							{
							// iterate connectors
							foreach (IConnector conn in devdesc.Connectors)
							{
								if (conn.ModuleType == 82 && conn.ConnectorRole == ConnectorRole.Child)
								{	
									ParameterSetAdapter psa = new ParameterSetAdapter(conn.HostParameterSet as IParameterSet2);
									StructParameter sp = psa.ReadStruct(Parameters.ModuleParameters.Id);
									if (sp.Exists)
									{
                                        uint moduleIdentNumber = (uint)sp.ReadNumber<uint>("ModuleIdentNumber");

										List<IDeviceDescription> matchedDevs = null;
										if (!res.TryGetValue(moduleIdentNumber, out matchedDevs))
										{
											matchedDevs = new List<IDeviceDescription>();
											res[moduleIdentNumber] = matchedDevs;
										}
										matchedDevs.Add(devdesc);
										// Stops at the first matching connector so each
										// description is listed at most once.
										break;
									}
								}
							}							
							}						
						}
					}
				}
			}
			return res;
		}
	}
}
