/*
 * Drives the PROFINET device scan dialog's toolbar: it watches the dialog's selection and
 * scan-result events, enables or disables each button, and runs the commands those buttons start.
 * The commands are reading I&M data, handing out IP addresses, nominating station names, copying
 * settings between a configured slave and a scanned one, resetting a device to factory defaults,
 * and starting or stopping a DCP signal. Scanned devices are matched to scan results and
 * configured slaves through ScanData and ScanFactory, which must be set before any command or
 * enable check runs. Every command first calls LockControls to set the shared executingCommand
 * flag, and every path ends in UnlockControls. For the asynchronous I&M read and factory reset,
 * that unlock happens in the completion callback.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.ProfinetIO.Online;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.ProfinetIO.OnlineServices;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.ProfinetIO.Config;
using PELTELOR.ElreVia.ProfinetIO.IM;
using PELTELOR.ElreVia.DeviceScan;
using PELTELOR.ElreVia.ProfinetIO.PNStructures;
using PELTELOR.ElreVia.ProfinetIO.Data;
using PELTELOR.ElreVia.ProfinetIO.Util;
using System.Windows.Forms;
using System.Threading;
using PELTELOR.ElreVia.ProfinetIO.RecordDataEditor;
using PELTELOR.ElreVia.DeviceEditorProfibus.Config;

namespace PELTELOR.ElreVia.ProfinetIO.Scan
{
	internal class MenuController
	{
		/// <summary>
		/// These IDs are matched against lParameterID of a scanned item's additional parameters by
		/// FindAdditionalParam.
		/// </summary>
		private const long ParamStationName = 10L;
		private const long ParamTypeOfStation = 11L;
		private const long ParamIPAddress = 12L;
		private const long ParamSubnetMask = 13L;

		/// <summary>
		/// Compared with the Status field of a record read response header in GetIMDataFinished.
		/// </summary>
		private const uint StatusOk = 0u;
		/// <summary>
		/// When a read returns this status and the device has no device description,
		/// GetIMDataFinished retries once with InstanceID 1.
		/// </summary>
		private const uint StatusInvalidData = 0xC00C0061u;

		private int projectHandle;
		private Guid rootGuid;
		private ProfinetServices _service = new ProfinetServices();
		private RecordDataReadService recordDataReadService;
		/// <summary>
		/// Taken once from the customization settings; the I&amp;M, reset and services checks all
		/// require it.
		/// </summary>
		private bool servicesEnabled = ProfinetCustomization.IsRuntimeServicesSupported;
		private bool showUnnnamedOnly = false;
		private ScanToolBarControl toolBar;
		private ScanData scanData;
		private DevicePNIOScanFactory scanFactory;
		private IScanDialogService dialogService;
		private IScanViewModel dialogModel;
		/// <summary>
		/// Set by LockControls and cleared by UnlockControls; every Is*Enabled property returns
		/// false while it is set, so no second command can start.
		/// </summary>
		private bool executingCommand;
		private bool isDCPSignalRunning;
		/// <summary>
		/// Kept so ResetSignal and Dispose can rebuild the scanner item needed to switch the signal
		/// off again.
		/// </summary>
		private PNScanInfo signalSlave; //name of the station executing dcp signal command

		/// <summary>
		/// Cached result of GetDevicesForNominate, refreshed on each selection change;
		/// IsSetIPEnabled only reads its count.
		/// </summary>
		List<ScannerDeviceItem> nominateDevices = new List<ScannerDeviceItem>();

		#region Constructors

		internal MenuController(int projectHandle, Guid rootGuid)
		{
			this.projectHandle = projectHandle;
			this.rootGuid = rootGuid;

			// ScanFactory is not created here and has to be assigned by the owner before the
			// dialog raises selection events.
			ScanData = new ScanData(projectHandle, rootGuid);

			toolBar = new ScanToolBarControl();
			// The toolbar gets its back reference before the first UpdateButtons call.
			toolBar.Controller = this;
			toolBar.UpdateButtons();

			// Online services go through the master identified by the root GUID; the record read
			// service shares this same service object.
			_service.MasterGuid = rootGuid;

			recordDataReadService = new RecordDataReadService(_service);
		}

		#endregion

		#region Properties

		public bool ShowUnnnamedOnly
		{
			get { return showUnnnamedOnly; }
			set { showUnnnamedOnly = value; }
		}

		public ScanToolBarControl ToolBar
		{
			get { return toolBar; }
		}

		internal ScanData ScanData
		{
			get { return scanData; }
			set { scanData = value; }
		}

		internal DevicePNIOScanFactory ScanFactory
		{
			get { return scanFactory; }
			set { scanFactory = value; }
		}

		public IScanDialogService DialogService
		{
			get { return dialogService; }
			// Subscribes this controller to the model's change events; Dispose removes the same
			// three handlers. The configured-device event exists only on models that implement
			// IScanViewModel2.
			set
			{
				dialogService = value;
				dialogModel = dialogService.ViewModel;
				dialogModel.ScannedDevicesChanged += new ScanViewEventHandler(ScannedDevicesChanged);
				dialogModel.SelectedScannedDevicesChanged += new ScanViewEventHandler(SelectedScannedDevicesChanged);

				if (dialogModel is IScanViewModel2)
				{
					((IScanViewModel2)dialogModel).SelectedConfiguredDeviceChanged += new ScanViewEventHandler(SelectedConfiguredDeviceChanged);
				}
			}
		}

		public bool IsServicesEnabled
		{
			get { return servicesEnabled; }
		}

		#endregion

		/// <summary>
		/// A new scan result makes any running signal stale, so the signal state is cleared locally
		/// without sending a stop command.
		/// </summary>
		private void ScannedDevicesChanged(object sender, EventArgs e)
		{
			//reset DCP signal if running
			this.signalSlave = null;
			this.isDCPSignalRunning = false;
			this.ToolBar.StopSignal();
			this.ToolBar.UpdateButtons();
		}

		private void SelectedScannedDevicesChanged(object sender, EventArgs e)
		{
			// Exceptions from the lookups are swallowed so that UpdateButtons still runs and the
			// toolbar reflects the new selection.
			try
			{
				nominateDevices = GetDevicesForNominate();
				UpdateInfoText();
			}
			catch (Exception) { }
			ToolBar.UpdateButtons();
		}

		/// <summary>
		/// Builds the toolbar info line for the first selected scanned slave, or clears it when
		/// nothing resolves. For example, product ID 0x1234 prints as "( 0x00001234 )". Without a
		/// device description, the text explains whether the ident number could not be read (plus
		/// an IP hint when the IP is invalid) or whether no description is installed.
		/// </summary>
		private void UpdateInfoText()
		{
			PNScanInfo scanSlave = GetFirstSelectedScannedSlave();
			string infoString = string.Empty;
			if (scanSlave != null)
			{

				string vendorName = string.Empty;
				try
				{
					vendorName = GetCompanyName(scanSlave);
				}
				catch(Exception) {}
				
				infoString = string.Format("Product:\t{0}   ( 0x{1:X8} )", scanSlave.StationType, scanSlave.iProductID);
				infoString += string.Format("\nVendor:\t{0}   ( 0x{1:X8} )", vendorName, scanSlave.iVendorId);
					if (scanSlave.Devdesc == null)
					{
						if (!scanSlave.hasIdentNr)
						{
							infoString += "\n" + Strings.ScanReadIdentNrFailed;
							if (!IPTool.CheckValid(scanSlave.IPAddress))
							{
								infoString += "\n" + Strings.ScanIdentNrValidIP;
							}
						}
						else
						{
							infoString += "\n" + Strings.ScanNoDevdescInstalled;
						}
					}
			}
			ToolBar.SetInfoText(infoString);
		}

		/// <summary>
		/// Looks the vendor ID up in the manufacturer table and returns the first text of the first
		/// name entry, or an empty string when the table or any name part is missing.
		/// </summary>
		private string GetCompanyName(PNScanInfo scanInfo)
		{
			Man_ID_Table manIDTable = ConfigController.GetInstance().ManufacturerID.GetManIDTable();
			if (manIDTable != null)
			{
				ManufacturerID manID = new ManufacturerID(manIDTable);

				ManufacturerT vendor = manID.FindManufacturer(scanInfo.iVendorId);
				if (vendor != null && vendor.ManufacturerInfo != null &&
					vendor.ManufacturerInfo.ManufacturerName != null)
				{
					string vendorName = vendor.ManufacturerInfo.ManufacturerName[0].Text[0];
					return vendorName;
				}
			}
			return string.Empty;
			
		}

		private void SelectedConfiguredDeviceChanged(object sender, EventArgs e)
		{
			ToolBar.UpdateButtons();
		}

		/// <summary>
		/// Returns the UUID instance of the first child connector with module type 81, or 0 when
		/// the description has no such connector.
		/// </summary>
		internal static ushort GetUUIDInstance(IDeviceDescription dev)
		{
			foreach (IConnector connector in dev.Connectors)
			{
				if ((connector.ModuleType == 81)
					&& (connector.ConnectorRole == ConnectorRole.Child))
				{
					ushort instance = SlaveData.GetUUIDInstance(connector);
					return instance;
				}
			}
			return 0;
		}

		/// <summary>
		/// Picks the selected scanned slaves whose IP configuration does not pass the scan data
		/// check; these are the candidates SetIP will give addresses to.
		/// </summary>
		private List<ScannerDeviceItem> GetDevicesForNominate()
		{
			List<ScannerDeviceItem> devices = new List<ScannerDeviceItem>();
			if (dialogModel != null && dialogModel.SelectedScannedDevices != null)
			{
				foreach (ScannerDeviceItem item in dialogModel.SelectedScannedDevices)
				{
					if (CheckIsSlave(item))
					{
						SlaveIdentification ipConfig = new SlaveIdentification();
						ScanData.InitSlaveData(ipConfig, item.AdditionalParams);

						if (!ScanFactory.ScanData.CheckMatchIPConfig(ipConfig))
						{
							devices.Add(item);
						}						
					}
				}
			}
			return devices;
		}

		internal static bool CheckIsSlave(ScannerDeviceItem item)
		{
			return DevicePNIOScanFactory.CheckIsSlave(item);
		}

		/// <summary>
		/// True only when the GUID belongs to one of the project's existing configured slaves.
		/// </summary>
		internal bool CheckIsSlave(Guid configGuid)
		{
			foreach (SlaveConfig item in ScanData.ExistingSlaves)
			{
				if (item.guid == configGuid)
				{
					return true;
				}
			}
			return false;
		}


		#region Is Enabled

		public bool IsExecutingCommand
		{
			get { return executingCommand; }
		}

		#region Internal

		internal bool IsGetIMButtonEnabled
		{
			get
			{
				return 
					servicesEnabled && 
					!executingCommand &&
					dialogModel != null &&
					dialogModel.SelectedScannedDevices != null &&
					dialogModel.SelectedScannedDevices.Count > 0;
			}
		}

		internal bool IsSetIPEnabled
		{
			get
			{
				return !executingCommand &&
					nominateDevices.Count > 0;
			}
		}

		/// <summary>
		/// Both selections must be present: a configured slave from the project and exactly one
		/// scanned device that is a slave.
		/// </summary>
		internal bool IsAssignOnlineEnabled
		{
			get
			{
				bool enabled = false;
				
				IScanViewModel2 model = dialogModel as IScanViewModel2;
				if (model != null)
				{
					//Configured Slave and may be more scanned devices but only one scanned slave
					enabled = (model.SelectedConfiguredDevice != Guid.Empty &&
						model.SelectedScannedDevices.Count == 1 &&
						CheckIsSlave(model.SelectedScannedDevices[0]) &&
						this.CheckIsSlave(model.SelectedConfiguredDevice));
				}
				return (!executingCommand && enabled);
			}
		}

		/// <summary>
		/// Since IsAssignOnlineEnabled already requires no running command, this is enabled exactly
		/// when assign online is.
		/// </summary>
		internal bool IsAssignConfiguredEnabled
		{
			get
			{
				return !executingCommand && this.IsAssignOnlineEnabled;
			}
		}

		/// <summary>
		/// Only the first selected scanned device is checked.
		/// </summary>
		internal bool IsResetEnabled
		{
			get
			{
				if(dialogModel != null &&
					dialogModel.SelectedScannedDevices != null &&
					dialogModel.SelectedScannedDevices.Count > 0)
				{
					ScannerDeviceItem scannerDeviceItem = dialogModel.SelectedScannedDevices[0];
					return servicesEnabled && !executingCommand && CheckIsSlave(scannerDeviceItem);
				}
				return false;
			}
		}

		/// <summary>
		/// Enabled when at least one selected device is a slave that resolves to a scan result by
		/// station name.
		/// </summary>
		internal bool IsNominateEnabled
		{
			get
			{
				if (!executingCommand)
				{
					List<PNScanInfo> scannedSlaves = GetSelectedScannedSlaves();

					return (scannedSlaves.Count > 0);
				}
				return false;
			}
		}
		#endregion

		#region Services

		/// <summary>
		/// Starts an I&amp;M read for the first selected device that resolves to a scan result,
		/// then returns. If the item reference or scan result cannot be found, the loop stops and
		/// the controls are unlocked. The read is asynchronous: on success GetIMDataFinished
		/// unlocks, and if the request cannot be sent the unlock happens here.
		/// </summary>
		internal void GetIMData()
		{
			LockControls();
			if (dialogModel != null && dialogModel.SelectedScannedDevices != null)
			{
				foreach (var item in dialogModel.SelectedScannedDevices)
				{
					ScanItemRef itemRef = ScanItemRef.GetFromScannerDevice(item);
					if (itemRef == null)
					{
						break;
					}
					
					PNScanInfo scanInfo = ScanFactory.ScanResult.ScannedSlaves.Find(
						delegate(PNScanInfo match)
						{
							return match.StationName == itemRef.stationName;
						});
                    if (scanInfo == null)
                    {
                        break;
                    }
					
					// A read needs a usable IP address, so a device whose IP configuration fails
					// the check only gets an error message.
					if (ScanData.CheckMatchIPConfig(scanInfo))
					{
						uint ipAddress = IPTool.ConvertIPBytes(scanInfo.IPAddress);

						RecordDataReadCommand cmd = new RecordDataReadCommand();
						cmd.API = 0;
						cmd.Slot = itemRef.slot;
						cmd.Subslot = itemRef.subslot;
						// The response to this record index is parsed as I&M0 data in
						// GetIMDataFinished.
						cmd.Index = 45040;
                        cmd.DeviceID = (ushort)scanInfo.iProductID;
                        cmd.VendorID = (ushort)scanInfo.iVendorId;
                        // Without a device description, InstanceID keeps the command's default.
                        // GetIMDataFinished relies on this: it retries with 1 only when the value
                        // is still 0.
                        if (scanInfo.Devdesc != null)
                        {
                            cmd.InstanceID = GetUUIDInstance(scanInfo.Devdesc);
                        }
						
						// The slave address has to be set on the shared service before the read,
						// because the read service sends through that same object.
						_service.SlaveAddress = ipAddress;
						if (!recordDataReadService.ReadRecordData(cmd, delegate(RecordDataReadCommand processedCmd)
							{
								GetIMDataFinished(processedCmd, scanInfo);
							}))
						{
							UnlockControls();
						}
						return;
					}
					else
					{
						SystemInstances.Engine.MessageService.Error(Strings.ScanValidIPRequired);
						UnlockControls();
						return;
					}
				}
			}
			UnlockControls();
		}

        /// <summary>
        /// Completion callback of the I&amp;M read. It first checks the transport error, then the
        /// 32-byte minimum, then the response header. A nonzero status with zero PNIO status is a
        /// local error; a nonzero PNIO status is reported with slot, subslot and index; otherwise a
        /// payload of at least 56 bytes is shown as I&amp;M0. UnlockControls runs at the end of
        /// every call, including one that has just started a retry.
        /// </summary>
        public void GetIMDataFinished(RecordDataReadCommand cmd, PNScanInfo scanInfo)
        {
            if (cmd != null)
            {
                if (cmd.error != 0)
                {
                    ShowServiceError(cmd.error);
                }
                else if (cmd.bytes.Length >= 32)
                {
                    // The response header is read little endian; after Read, cmdData.Pos points
                    // just past the header.
                    ByteData cmdData = new ByteData(cmd.bytes, TargetByteOrder.LittleEndian);
                    RecordDataReadResponseHeader response = RecordDataReadResponseHeader.Read(cmdData);
                    
                    if (response.Status != StatusOk && response.Pnio == 0)
                    {
                        if (response.Status == StatusInvalidData 
                            && scanInfo.Devdesc == null) 
                        {
                            //try to find data with other InstanceID
                            if (cmd.InstanceID == 0)
                            {
                                cmd.InstanceID = 1;
                                recordDataReadService.ReadRecordData(cmd,
								delegate(RecordDataReadCommand processedCmd)
								{
									GetIMDataFinished(processedCmd, scanInfo);
								});
                            }
                            else
                            {
                                SystemInstances.Engine.MessageService.Error(Strings.ScanIMFailedNoDevdesc);
                            }
                        }
                        else
                        {
                            UserParameterController.DisplayCifxError(response.Status);
                        }
                    }
                    else if (response.Pnio != 0)
                    {
                        PNIOStatus status = new PNIOStatus(response.Pnio);
                        string pnError = PNIOStatus.CreateErrorMessage(status);
                        string error = string.Format(Strings.ScanGetIMData_StackError, response.Slot, response.SubSlot, response.Index, pnError);
						SystemInstances.Engine.MessageService.Error(error);
                    }
                    else if (response.DataLength >= 56) //check I&M0 data length, 56 without optional field  
                    {
                        // The I&M payload is read big endian from the same buffer, starting where
                        // the little-endian header ended.
                        ByteData data = new ByteData(cmd.bytes, TargetByteOrder.BigEndian);
                        data.Pos = cmdData.Pos;
                        IM0 imData = IM0.Read(data);

                        IM0Wrapper wrapper = new IM0Wrapper(imData);

                        IMForm form = new IMForm();
						form.Text = "I&M Data: " + scanInfo.StationName + string.Format(" [{0}, {1}]", response.Slot, response.SubSlot);
                        form.DisplayObject(wrapper);
                        // Shown modally, so the callback only returns and unlocks the toolbar
                        // after the user closes the form.
                        form.ShowDialog();
                    }
                    else
                    {
                        SystemInstances.Engine.MessageService.Error(string.Format("Invalid data delivered from Slot {0}, Subslot {1}", response.Slot, response.SubSlot));
                    }
                }
                else
                {
                    SystemInstances.Engine.MessageService.Error(Strings.ScanGetIMData_InvalidDataError);
                }
            }
            UnlockControls();
        }

		private static void ShowServiceError(ushort error)
		{
			SystemInstances.Engine.MessageService.Error(Strings.ErrorServiceUnknown);
		}

		#endregion
		#endregion

		#region Set Controller State

		/// <summary>
		/// Sets the shared busy flag and refreshes the toolbar so every button sees the new enable
		/// state.
		/// </summary>
		internal void LockControls()
		{
			executingCommand = true;
			ToolBar.UpdateButtons();
		}

		internal void UnlockControls()
		{
			executingCommand = false;
			ToolBar.UpdateButtons();
		}
		#endregion

		/// <summary>
		/// Sets the IP address for all enabled scanned devices.
		/// </summary>
		internal void SetIP()
		{
			// The station names of all candidates are checked before any address is assigned, so
			// one bad name stops the whole run with no device changed.
			LockControls();
			ResetSignal();
			try
			{
				// IPs of scanned slaves whose configuration already passes the check; a configured
				// IP found in this list is not reused for another device.
				List<byte[]> usedAddresses = new List<byte[]>();

				//add IP of new scanned, to avoid duplicats within this list
				foreach (ScannerDeviceItem item in dialogModel.ScannedDevices)
				{
					if (CheckIsSlave(item))
					{
						SlaveIdentification ipConfig = new SlaveIdentification();
						ScanData.InitSlaveData(ipConfig, item.AdditionalParams);

						if (ScanData.CheckMatchIPConfig(ipConfig))
						{
							usedAddresses.Add(ipConfig.IPAddress);
						}
					}
				}

				//Collect all addresses
				List<byte[]> usedAddresses2 = new List<byte[]>();
				usedAddresses2.Add(ScanData.MasterConfig.IPAddress);
				usedAddresses2.AddRange(usedAddresses);
				foreach (var existingSlave in ScanData.ExistingSlaves)
				{
					usedAddresses2.Add(existingSlave.slaveCom.IPAddress);
				}

				List<ScannerDeviceItem> items = GetDevicesForNominate();

				//check valid stationnames
				foreach (ScannerDeviceItem item in items)
				{
					DeviceScanAdditionalParameters param = FindAdditionalParam(item.AdditionalParams, ParamStationName);
					if(param == null 
						|| string.IsNullOrEmpty(param.stValue)
						|| !IdentificationModel.CheckStationName(param.stValue))
					{
						SystemInstances.Engine.MessageService.Error(Strings.ScanValidStationnameRequired);
						UnlockControls();
						return;
					}
				}

				//check only not nominated slaves
				foreach (ScannerDeviceItem item in items)
				{
					SlaveIdentification ipConfig = new SlaveIdentification();
					ScanData.InitSlaveData(ipConfig, item.AdditionalParams);
					int deviceID = item.iProductID;
					int vendorID = item.iVendorId;

					byte[] ip = null;
					// A configured slave counts as the same device when the station name (case
					// insensitive), device ID and vendor ID all match; its configured IP is then
					// kept if valid and not taken by a scanned device.
					SlaveConfig config = ScanData.ExistingSlaves.Find(
						delegate(SlaveConfig match)
						{
							return
								string.Equals(match.slaveCom.StationName, ipConfig.StationName, StringComparison.InvariantCultureIgnoreCase) &&
								match.slaveParams.deviceID == deviceID &&
								match.slaveParams.vendorID == vendorID;
						});
					if (config != null && ScanData.CheckMatchIPConfig(config.slaveCom))
					{
						byte[] usedConfig = usedAddresses.Find(delegate(byte[] match) { return ScanData.IsEqual(match, config.slaveCom.IPAddress); });
						//keep ipaddres from config, if not already in used
						if (usedConfig == null)
						{
							ip = config.slaveCom.IPAddress;
						}
					}
					//calculate new ipaddress if needed
					if (ip == null && !IPTool.TryGetUnusedIP(ScanData.MasterConfig.FirstIPAddress, ScanData.MasterConfig.LastIPAddress, usedAddresses2, out ip))
					{
						ip = null;
						SystemInstances.Engine.MessageService.Error(string.Format(Strings.ScanNoFreeIPAddresse, ipConfig.StationName));
						break;
					}

					if (ip != null)
					{
						DeviceScanAdditionalParameters ipParam = FindAdditionalParam(item.AdditionalParams, ParamIPAddress);
						DeviceScanAdditionalParameters subnetParam = FindAdditionalParam(item.AdditionalParams, ParamSubnetMask);

						// The parameter objects are shared with the item, so CreateNominateData
						// copies these new values into the nomination.
						ipParam.stValue = FormatUtil.CreateIP(ip);
						subnetParam.stValue = FormatUtil.CreateIP(ScanData.MasterConfig.DefaultSlaveSubnetMask);

                        CreateNominateData(item);

						// Recording the address in both lists stops a later device in this run
						// from getting the same IP.
						usedAddresses.Add(ip);
						usedAddresses2.Add(ip);
						
						dialogService.NominateDevice(item);
					}

				}
				if (items.Count > 0)
				{
					//short delay before scanning again
					Sleep(10);
					dialogService.Scan();
				}
			}
			finally
			{
				UnlockControls();
			}
		}

		/// <summary>
		/// Waits while still pumping the message loop. For 10 ms, delay is 10 × 10,000 = 100,000
		/// ticks, and the loop calls DoEvents and sleeps 1 ms until the clock passes that point, so
		/// the UI stays responsive.
		/// </summary>
		private void Sleep(int millisec)
		{
			//Calibarate to ms, 
			long delay = millisec * TimeSpan.TicksPerMillisecond;
			
			//start with current time
			DateTime dt = DateTime.Now;
			long endtime = dt.Ticks;
			long curtime = endtime;

			//break if endtime reached
			while (curtime < endtime + delay)
			{
				Application.DoEvents();
				Thread.Sleep(1);
                curtime = DateTime.Now.Ticks;
			}
		}

        /// <summary>
        /// Returns the first parameter with the given ID, or null when the list has none.
        /// </summary>
        internal DeviceScanAdditionalParameters FindAdditionalParam(List<DeviceScanAdditionalParameters> paramlist, long paramID)
		{
			foreach (DeviceScanAdditionalParameters item in paramlist)
			{
				if (item.lParameterID == paramID)
				{
					return item;
				}
			}
			return null;
		}

		/// <summary>
		/// Pushes the selected configured slave's station name, IP, subnet mask, gateway and MAC to
		/// the selected scanned device, keeping the scanned vendor, product and ident data. This is
		/// only done when the vendor and device IDs match.
		/// </summary>
		internal void AssignOnline()
		{
			LockControls();
			ResetSignal();
			try
			{
				PNScanInfo scanSlave = GetFirstSelectedScannedSlave();
				if (scanSlave != null)
				{
					SlaveConfig configSlave = GetSelectedConfiguredSlave();
					if (configSlave.slaveParams.deviceID == scanSlave.iProductID
						&& configSlave.slaveParams.vendorID == scanSlave.iVendorId)
					{
						// if station name, IP and Subnetmask are the same there is nothing to assign
						SlaveIdentification configSlaveCom = configSlave.slaveCom;
						if (configSlaveCom.StationName == scanSlave.StationName
							&& ScanData.IsEqual(configSlaveCom.IPAddress, scanSlave.IPAddress)
							&& ScanData.IsEqual(configSlaveCom.SubnetMask, scanSlave.SubnetMask))
						{
							SystemInstances.Engine.MessageService.Error(Strings.IPSettingAreEqual);
						}
						else
						{
							// If another scanned slave already uses the configured IP, nothing is
							// sent.
							foreach (PNScanInfo item in ScanFactory.ScanResult.ScannedSlaves)
							{
								if (item != scanSlave && ScanData.IsEqual(item.IPAddress, configSlaveCom.IPAddress))
								{
									SystemInstances.Engine.MessageService.Error(Strings.IPAddressInUse);
									UnlockControls();
									return;
								}
							}

							PNScanInfo newInfo = new PNScanInfo();
							
							newInfo.deviceType = scanSlave.deviceType;
							newInfo.hasIdentNr = scanSlave.hasIdentNr;
							newInfo.identDataBytes = scanSlave.identDataBytes;
							newInfo.IdentData = scanSlave.IdentData;
							newInfo.IdentNr = scanSlave.IdentNr;
							newInfo.Devdesc = scanSlave.Devdesc;
							newInfo.iProductID = scanSlave.iProductID;
							newInfo.iRevision = scanSlave.iRevision;
							newInfo.iSlotnumber = scanSlave.iSlotnumber;
							newInfo.iVendorId = scanSlave.iVendorId;
							
							newInfo.DefaultGateway = configSlaveCom.DefaultGateway;
							newInfo.IPAddress = configSlaveCom.IPAddress;
							newInfo.Mac = configSlaveCom.Mac;
							newInfo.StationName = configSlaveCom.StationName;
							newInfo.SubnetMask = configSlaveCom.SubnetMask;

							ScannerDeviceItem nominateItem = ScanFactory.ScanResult.CreateSlaveScannerItem(newInfo);
							ScannerDeviceItem nominateData = CreateNominateData(nominateItem);
							
							DialogService.NominateDevice(nominateData);
							// The device is scanned again after the nomination so that the dialog
							// shows its new settings.
							Sleep(10);
							DialogService.Scan();

							RefreshScanDialog();
						}

					}
					else
					{
						SystemInstances.Engine.MessageService.Error(Strings.ScanVendorAndDeviceIDMismatch);
					}
				}
			}
			finally
			{
				UnlockControls();
			}
		}

		/// <summary>
		/// Works in the opposite direction from AssignOnline: the scanned device's IP, subnet mask,
		/// station name and MAC are written into the selected configured slave in the project.
		/// </summary>
		internal void AssignConfigured()
		{
			LockControls();
			try
			{
				PNScanInfo scanSlave = GetFirstSelectedScannedSlave();
				if (scanSlave != null)
				{
					SlaveConfig configSlave = GetSelectedConfiguredSlave();
					if (configSlave.slaveParams.deviceID == scanSlave.iProductID
						&& configSlave.slaveParams.vendorID == scanSlave.iVendorId)
					{
						uint ip = IPTool.ConvertIPBytes(scanSlave.IPAddress);
						uint sub = IPTool.ConvertIPBytes(scanSlave.SubnetMask);
						
						SlaveConfig conSlave = GetSelectedConfiguredSlave();
						// A copy is edited, so the configured slave changes only through
						// InitSlaveIdentification below.
						SlaveIdentification newSlaveCom = conSlave.slaveCom.Copy();
						string invalidNames = string.Empty;

						// Check IP 
						if (ip == 0)
						{
							invalidNames += string.Format(Strings.ScanInvalidIP, FormatUtil.CreateIP(scanSlave.IPAddress));
						}
						else
						{
							newSlaveCom.IPAddress = scanSlave.IPAddress;
						}

						// Check Subnetmask
						if (sub == 0)
						{
							if (!string.IsNullOrEmpty(invalidNames))
							{
								invalidNames += "\n";
							}
							invalidNames += string.Format(Strings.ScanInvalidSubnetMask, FormatUtil.CreateIP(scanSlave.SubnetMask));
						}
						else
						{
							newSlaveCom.SubnetMask = scanSlave.SubnetMask;
						}

						if (string.IsNullOrEmpty(scanSlave.StationName))
						{
							if (!string.IsNullOrEmpty(invalidNames))
							{
								invalidNames += "\n";
							}
							invalidNames += string.Format(Strings.ScanInvalidStationname, scanSlave.StationName);
						}
						else
						{
							newSlaveCom.StationName = scanSlave.StationName;
						}
						newSlaveCom.Mac = scanSlave.Mac;
						
						ConfigManager configManager = ConfigController.GetInstance().ConfigManager;

						configManager.InitSlaveIdentification(projectHandle, configSlave.Guid, newSlaveCom);
						// Reloaded so that later matching and the enable checks see the new
						// identification.
						this.ScanData.ReloadExistingSlaves();

						if (!string.IsNullOrEmpty(invalidNames))
						{
							SystemInstances.Engine.MessageService.Error(string.Format("Skipped invalid data:\n{0}", invalidNames));
						}
						
						RefreshScanDialog();
					}
					else
					{
						SystemInstances.Engine.MessageService.Error(Strings.ScanVendorAndDeviceIDMismatch);
					}
				}
			}
			finally
			{
				UnlockControls();
			}

		}

		private void RefreshScanDialog()
		{
			ToolBar.RefreshDisplayedData();
		}

		/// <summary>
		/// Returns null when the model has no configured selection or the GUID is not among the
		/// existing slaves.
		/// </summary>
		private SlaveConfig GetSelectedConfiguredSlave()
		{
			IScanViewModel2 model = dialogModel as IScanViewModel2;
			if (model != null && model.SelectedConfiguredDevice != Guid.Empty)
			{
				foreach (SlaveConfig item in ScanData.ExistingSlaves)
				{
					if (item.guid == model.SelectedConfiguredDevice)
					{
						return item;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Resolves only the first selected item; null when nothing is selected or it does not
		/// match a scan result.
		/// </summary>
		private PNScanInfo GetFirstSelectedScannedSlave()
		{
			if (dialogModel != null && dialogModel.SelectedScannedDevices != null)
			{
				foreach (ScannerDeviceItem item in dialogModel.SelectedScannedDevices)
				{
					return GetScannedSlave(item);
				}
			}
			return null;
		}

		private List<PNScanInfo> GetSelectedScannedSlaves()
		{
			List<PNScanInfo> scanSlaves = new List<PNScanInfo>();
			List<ScannerDeviceItem> items = GetSelectedSlaveItems();
			foreach (ScannerDeviceItem item in items)
			{
				PNScanInfo info = GetScannedSlave(item);
				if (info != null)
				{
					scanSlaves.Add(info);
				}
			}
			return scanSlaves;
		}

		/// <summary>
		/// Scan results are matched by exact station name.
		/// </summary>
		private PNScanInfo GetScannedSlave(ScannerDeviceItem item)
		{
			ScanItemRef itemRef = ScanItemRef.GetFromScannerDevice(item);
			if (itemRef != null)
			{
				return ScanFactory.ScanResult.ScannedSlaves.Find(
								delegate(PNScanInfo match)
								{
									return match.StationName == itemRef.stationName;
								});
			}
			return null;
		}

		/// <summary>
		/// Keeps selected items that are slaves and have a scan item reference, without checking
		/// the scan results.
		/// </summary>
		private List<ScannerDeviceItem> GetSelectedSlaveItems()
		{
			List<ScannerDeviceItem> slaves = new List<ScannerDeviceItem>();
			if (dialogModel != null && dialogModel.SelectedScannedDevices != null)
			{
				foreach (ScannerDeviceItem item in dialogModel.SelectedScannedDevices)
				{
					if (CheckIsSlave(item))
					{
						ScanItemRef itemRef = ScanItemRef.GetFromScannerDevice(item);
						if (itemRef != null)
						{
							slaves.Add(item);
						}
					}
				}
			}
			return slaves;
		}

		/// <summary>
		/// Sends the factory reset to the first selected slave, addressed by its MAC through the
		/// slave's IP. The unlock happens on exactly one path: in the completion callback, here
		/// when sending fails, when there is no primary project, when nothing is selected, or in
		/// the exception handler.
		/// </summary>
		internal void ResetToFactoryDefaults()
		{
			LockControls();
			ResetSignal();

			PNScanInfo selectedSlave = GetFirstSelectedScannedSlave();

            if (selectedSlave != null)
            {
                uint ip = IPTool.ConvertIPBytes(selectedSlave.IPAddress);
                _service.SlaveAddress = ip;
                try
                {
                    if (SystemInstances.Engine.Projects.PrimaryProject != null)
                    {
                        _service.SlaveAddress = ip;
                        ResetFactorySettingsCommand cmd = new ResetFactorySettingsCommand();
                        cmd.Mac = selectedSlave.Mac;

                        // When sending succeeds, ResetFactorySettingsServiceFinished closes the
                        // service and unlocks. Otherwise the unlock is done here.
                        if (!_service.SendResetFactorySettingsService(cmd, new AsyncCallback(ResetFactorySettingsServiceFinished)))
                        {
                            _service.CloseService();
                            UnlockControls();
                        }
                    }
                    else
                    {
                        UnlockControls();
                    }
                }
                catch (Exception ex)
                {
                    _service.CloseService();
                    UnlockControls();
                    SystemInstances.Engine.MessageService.Error(ex.Message);
                }
            }
            else
            {
                UnlockControls();
            }
		}

		/// <summary>
		/// Completion callback of the factory reset. It always closes the service, then reports the
		/// first problem found: a service error, a local error code with zero PNIO status, or a
		/// PNIO status. Only a clean result starts a new scan. A result without a command is
		/// reported as invalid data.
		/// </summary>
		public void ResetFactorySettingsServiceFinished(IAsyncResult result)
		{
            ResetFactorySettingsCommand cmd = null;
            ushort error = 0;
            if (result != null)
            {
                ProfinetOnlineService state = result.AsyncState as ProfinetOnlineService;
                if (state != null)
                {
                    error = state.Error;
                    cmd = state.service as ResetFactorySettingsCommand;
                }
            }
            if (_service != null)
            {
                _service.CloseService();
            }
            if (error != 0)
            {
                ShowServiceError(error);
            }
            else if (cmd != null)
            {
                if (cmd.errorCode != 0 && cmd.pnioStatus == 0)
                {
                    UserParameterController.DisplayCifxError(cmd.errorCode);
                }
                else if (cmd.pnioStatus != 0)
                {
                    PNIOStatus pnStatus = new PNIOStatus(cmd.pnioStatus);
                    string pnError = PNIOStatus.CreateErrorMessage(pnStatus);
                    string error2 = "Error executing Reset to Factory Defaults: " +pnError;
                    SystemInstances.Engine.MessageService.Error(error2);
                }
                else
                {
                    DialogService.Scan();
                }
            }
            else
            {
                SystemInstances.Engine.MessageService.Error(Strings.ScanGetIMData_InvalidDataError);
            }
            UnlockControls();
		}

        #region Signal

        /// <summary>
        /// While a signal is running the button stays enabled so the user can stop it; otherwise it
        /// needs exactly one selected slave that resolves to a scan result.
        /// </summary>
        internal bool IsSignalEnabled
        {
            get
            {
                if (!executingCommand)
                {
                    if (isDCPSignalRunning)
                    {
                        return true;
                    }
                    List<PNScanInfo> scannedSlaves = GetSelectedScannedSlaves();

                    return (scannedSlaves.Count == 1);
                }
                return false;
            }
        }

        //start or stop signal
        internal void Signal(bool startSignal)
        {
            // Starting only works when the dialog service implements IScanDialogService2. Any
            // running signal is stopped first, so at most one device signals at a time.
            LockControls();

            if (startSignal)
            {
                PNScanInfo info = GetFirstSelectedScannedSlave();
                if (info != null &&
                    this.dialogService is IScanDialogService2)
                {
                    IScanDialogService2 dialogService2 = this.dialogService as IScanDialogService2;

                    ResetSignal();

                    ScannerDeviceItem item = this.ScanFactory.ScanResult.CreateSlaveScannerItem(info);

                    dialogService2.IdentifyDevice(true, item);

                    this.signalSlave = info;
                    this.isDCPSignalRunning = true;

                    this.ToolBar.StartSignal(info);
                }
            }
            else
            {
                ResetSignal();
            }
            UnlockControls();
        }

        /// <summary>
        /// Does nothing unless a signal is running; the stop command goes to the device stored in
        /// signalSlave.
        /// </summary>
        private void ResetSignal()
        {
            if (this.isDCPSignalRunning &&
                  this.dialogService is IScanDialogService2)
            {
                IScanDialogService2 dialogService2 = this.dialogService as IScanDialogService2;

                ScannerDeviceItem item = this.ScanFactory.ScanResult.CreateSlaveScannerItem(this.signalSlave);

                dialogService2.IdentifyDevice(false, item);

                this.signalSlave = null;
                this.isDCPSignalRunning = false;

                this.ToolBar.StopSignal();
            }
        }
        #endregion

        /// <summary>
        /// Detaches the dialog event handlers, stops a running signal on the device and closes the
        /// online service. Removing works with new delegate instances because delegates compare
        /// equal by target and method.
        /// </summary>
        internal void Dispose()
		{
			if (dialogModel != null)
			{
				dialogModel.ScannedDevicesChanged -= new ScanViewEventHandler(ScannedDevicesChanged);
				dialogModel.SelectedScannedDevicesChanged -= new ScanViewEventHandler(SelectedScannedDevicesChanged);
				if (dialogModel is IScanViewModel2)
				{
					((IScanViewModel2)dialogModel).SelectedConfiguredDeviceChanged -= new ScanViewEventHandler(SelectedConfiguredDeviceChanged);
				}
            }
            if (this.dialogService is IScanDialogService2)
            {
                IScanDialogService2 dialogService2 = this.dialogService as IScanDialogService2;

                if (isDCPSignalRunning)
                {
                    ScannerDeviceItem item = this.ScanFactory.ScanResult.CreateSlaveScannerItem(this.signalSlave);

                    dialogService2.IdentifyDevice(false, item);
                }
            }
			if (_service != null)
			{
				_service.CloseService();
			}

		}

		internal PNScanInfo FindScanInfo(ScanItemRef itemRef)
		{
            if (dialogModel != null && dialogModel.SelectedScannedDevices != null)
            {
                foreach (ScannerDeviceItem item in dialogModel.SelectedScannedDevices)
                {
					if (itemRef != null)
					{
						return this.ScanFactory.ScanResult.ScannedSlaves.Find(
							delegate(PNScanInfo match)
							{
								return match.StationName == itemRef.stationName;
							});
					}
                }
            }
            return null;
		}

		/// <summary>
		/// Nominates every selected slave with its current parameters. A device without a station
		/// name is proposed a default name from its device description if the user agrees, and is
		/// skipped otherwise.
		/// </summary>
		internal void Nominate()
		{
			LockControls();
			ResetSignal();

            List<ScannerDeviceItem> items = GetSelectedSlaveItems();
			bool nomination = false;
			foreach (ScannerDeviceItem item in items)
			{
				SlaveIdentification ipConfig = new SlaveIdentification();
				ScanData.InitSlaveData(ipConfig, item.AdditionalParams);
				string stationname = ipConfig.StationName;
				
				if (string.IsNullOrEmpty(stationname))
				{
					PNScanInfo scanInfo = GetScannedSlave(item);

					if (scanInfo != null && scanInfo.Devdesc != null)
					{
						stationname = ScanData.GetDefaultStationname(scanInfo.Devdesc);
						PromptResult result = SystemInstances.Engine.MessageService.Prompt(Strings.MessageStationNameDefault, PromptChoice.YesNo, PromptResult.Yes);
						if (result != PromptResult.Yes)
						{
							continue;
						}
						else
						{
							DeviceScanAdditionalParameters param = FindAdditionalParam(item.AdditionalParams, ParamStationName);
							if (param != null)
							{
								param.stValue = stationname;
							}
						}
					}
					else
					{
						continue;
					}
				}
				
				ScannerDeviceItem nominateItem = CreateNominateData(item);
                dialogService.NominateDevice(nominateItem);
				nomination = true;
            }
			// Controls are unlocked before the rescan, and the rescan only runs when at least one
			// device was nominated.
			UnlockControls();
			if (nomination)
            {
                dialogService.Scan();
            }
		}

        /// <summary>
        /// Builds the item passed to NominateDevice: the identity fields are copied, and the
        /// parameter list holds only the IP, subnet mask, station type and station name objects in
        /// that order. A parameter missing from the source is added as null.
        /// </summary>
        private ScannerDeviceItem CreateNominateData(ScannerDeviceItem item)
        {
            ScannerDeviceItem nominateItem = new ScannerDeviceItem();
            nominateItem.iVendorId = item.iVendorId;
            nominateItem.iProductID = item.iProductID;
            nominateItem.iRevision = item.iRevision;
            nominateItem.iDeviceType = item.iDeviceType;
            nominateItem.DeviceType = item.DeviceType;
            nominateItem.iSlotnumber = item.iSlotnumber;
            nominateItem.ConverterType = item.ConverterType;

            List<DeviceScanAdditionalParameters> paramlist = new List<DeviceScanAdditionalParameters>();
            nominateItem.AdditionalParams = paramlist;

            DeviceScanAdditionalParameters param = FindAdditionalParam(item.AdditionalParams, ParamIPAddress);
            paramlist.Add(param);

            param = FindAdditionalParam(item.AdditionalParams, ParamSubnetMask);
            paramlist.Add(param);

            param = FindAdditionalParam(item.AdditionalParams, ParamTypeOfStation);
            paramlist.Add(param);

            param = FindAdditionalParam(item.AdditionalParams, ParamStationName);
            paramlist.Add(param);
            return nominateItem;
        }
    }
}
