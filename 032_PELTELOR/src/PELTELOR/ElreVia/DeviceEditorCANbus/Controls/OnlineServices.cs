/*
 * A WinForms panel that sends CANopen NMT commands (start, stop, pre-operational, reset node,
 * reset communication) and reads or writes single SDO entries on the remote device of the hosting
 * editor. The constructor resolves the CAN bus master, the online device of the master's topmost
 * ancestor, and a network id that may carry an SDO channel number from bit 6 upward. Each button
 * handler first calls IsOnlineBusAccessAllowed. It then creates one CANopenOnlineService on first
 * use, connects (shared first, exclusive as fallback) and issues an asynchronous request. The
 * request completes in SdoServiceFinished, which is marshalled to the primary thread to fill the
 * result box. The decimal and hex data fields mirror each other, and the bit-length field bounds
 * both.
 */
namespace PELTELOR.ElreVia.DeviceEditorCANbus.Controls
{
	using System;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Drawing;
	using System.Windows.Forms;

	using PELTELOR.ElreVia.DeviceObject;
	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Objects;
	using PELTELOR.ElreVia.Core.Online;
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.DeviceEditorCANbusDevice.Controls;
	using PELTELOR.ElreVia.FdtCommunicationManager;
	using PELTELOR.ElreVia.LibManObject;
	using PELTELOR.ElreVia.Core.LanguageModel;
	using PELTELOR.ElreVia.FdtIntegration;

	public class OnlineServices : UserControl
	{
		/// <summary>
		/// Network id handed to every CANopenOnlineService; it starts as the CAN network id and may
		/// gain an SDO channel number in bits 6 and up.
		/// </summary>
		private uint _uiNetworkID;
		/// <summary>
		/// Created on the first NMT or SDO request and reused afterwards, so it keeps the network
		/// id and online device it was built with.
		/// </summary>
		private CANopenOnlineService _onlineService;
		private IDeviceObject _master;
		private IOnlineDevice _onlineDevice;
		private CANopenStatusPageAdditionalControl _editor;
		private IManagedLibraryManager _libraryMgr;
		/// <summary>
		/// Token passed to both SharedConnect and SharedDisconnect, so the same instance identifies
		/// this control's shared connection in both calls.
		/// </summary>
		private object _connectObject = new object();

		private IFdtIntegration2 _fdt = null;
		/// <summary>
		/// Records which connect path was taken last; Disconnect uses it to choose between
		/// SharedDisconnect and a plain Disconnect.
		/// </summary>
		private bool _bShared = true;
		/// <summary>
		/// Signature matching FinishInPrimary, used to hand a completion over to the primary
		/// thread.
		/// </summary>
		public delegate void FinishInPrimaryDelegate(IAsyncResult result);

		private IContainer components = null;
		private GroupBox groupBox1;
		private Button _btStart;
		private Button _btStop;
		private Button _btPreOp;
		private Button _btResetNode;
		private Button _btResetCom;
		private GroupBox groupBox3;
		private Button _btReadSdo;
		private Button _btWriteSdo;
		private Label label2;
		private Label label1;
		private NumericalHexControl _numSdoSubIndex;
		private NumericalHexControl _numSdoIndex;
		private Label label3;
		private TextBox _tbSDOResult;
		private Label label8;
		private Label label7;
		private NumericUpDown _numSdoDataDec;
		private Panel panel1;
		private NumericalHexControl _numSdoDataHex;
		private Label label9;
		private NumericalHexControl _numBitLength;

		public OnlineServices(CANopenStatusPageAdditionalControl editor)
		{
			_editor = editor;

			InitializeComponent();
			IDeviceObject parentDevice = editor.ConnectorEditorFrame.GetAssociatedDeviceObject(false);
			CheckCANbusSettings checkObject = new CheckCANbusSettings();

			_master = CANHelper.GetCANBusDevice(parentDevice);

			// The online device is looked up for the root of the master's parent chain (see
			// GetOnlineDevice), which need not be the master itself.
			_onlineDevice = this.GetOnlineDevice(_master);
			_uiNetworkID = CANopenFDTService.GetCANNetworkIdFrom(parentDevice, _master);

			IConnector remoteConnector = CANHelper.GetRemoteDeviceConnector(parentDevice);
			// The channel is folded into the network id only when the remote connector declares an
			// SDO channel configuration and the driver library meets the minimum version;
			// otherwise the plain network id is kept.
			if (remoteConnector != null &&
				remoteConnector.HostParameterSet.Contains(CANConstants.CAN_SDOCHANNEL_CONFIGLENGTH) &&
				OnlineServices.LibrarySupportsSecondSdoChannel(_master, this.LibraryManager))
			{
				uint uiSdoChannelToUse = OnlineServices.GetSdoChannelToUse(remoteConnector);
				this._uiNetworkID = OnlineServices.SetSdoChannelToNetworkID(this._uiNetworkID, uiSdoChannelToUse);
			}

			// When no FDT integration instance exists, _fdt stays null and
			// IsOnlineBusAccessAllowed skips its DTM state check.
			if (ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IFdtIntegration).FullName))
				_fdt = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IFdtIntegration).FullName) as IFdtIntegration2;
		}

		/// <summary>
		/// Handle initialization of values during creation.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			// These ranges match the ushort and byte casts in the SDO handlers: index 0..0xFFFF,
			// sub-index 0..0xFF.
			_numSdoIndex.Maximum = 65535;
			_numSdoIndex.Minimum = 0;
			_numSdoIndex.Increment = 1;

			_numSdoSubIndex.Maximum = 255;
			_numSdoSubIndex.Minimum = 0;

			// Bit length moves in whole bytes from 8 to 32, which the write handler divides by 8
			// to get 1 to 4 data bytes.
			_numBitLength.Minimum = 8;
			_numBitLength.Maximum = 32;
			_numBitLength.Increment = 8;
		}

		protected override void OnHandleDestroyed(EventArgs e)
		{
			base.OnHandleDestroyed(e);
			// Destroying the handle closes any connection opened by an NMT or SDO request, using
			// whichever path Connect chose.
			if (this._onlineDevice != null && this._onlineDevice.IsConnected)
			{
				this.Disconnect();
			}
		}

		/// <summary>
		/// Returns the online device for the master.
		/// </summary>
		/// <param name="masterDevice">the master device</param>
		/// <returns>The online device of the master</returns>
		private IOnlineDevice GetOnlineDevice(IDeviceObject masterDevice)
		{
			// A null master yields null, which leaves _onlineDevice null for the rest of the
			// control's life.
			if (masterDevice != null)
			{
				// Climbs ParentObjectGuid links until an object has no parent and returns that
				// root's online device. Example: master under P, P at top level, so P's online
				// device is returned.
				if (masterDevice.MetaObject.ParentObjectGuid == Guid.Empty)
				{
					return SystemInstances.OnlineMgr.GetOnlineDevice(masterDevice.MetaObject.ObjectGuid);
				}
                else
				{
					IMetaObjectStub master = SystemInstances.ObjectMgr.GetMetaObjectStub(masterDevice.MetaObject.ProjectHandle, masterDevice.MetaObject.ParentObjectGuid);
					while (master.ParentObjectGuid != Guid.Empty)
					{
						master = SystemInstances.ObjectMgr.GetMetaObjectStub(master.ProjectHandle, master.ParentObjectGuid);
					}

					return SystemInstances.OnlineMgr.GetOnlineDevice(master.ObjectGuid);
				}
			}
			return null;
		}

		/// <summary>
		/// Connects the online device if it exists - shared.
		/// </summary>
		private void Connect()
		{
			Debug.Assert(this._onlineDevice != null, "Online device for CANopen Online Service is null");

			// If the device is already connected, _bShared keeps its previous value.
			if (this._onlineDevice.IsConnected)
			{
				return;
			}

			IOnlineDevice3 onlineDevice = this._onlineDevice as IOnlineDevice3;
			if (onlineDevice != null)
			{
				try
				{
					// A shared connect is tried first. If the device is still not connected
					// afterwards, an exclusive Connect follows and _bShared is cleared so
					// Disconnect undoes the matching call. Exceptions from either call are
					// swallowed, and the caller sends its request regardless.
					if (!onlineDevice.IsConnected)
					{
						onlineDevice.SharedConnect(this._connectObject);
						this._bShared = true;
				}
					if (!onlineDevice.IsConnected)
					{
						this._bShared = false;
						onlineDevice.Connect();
				}
				}
				catch
				{ }
			}
		}

		/// <summary>
		/// Disconnect the online device - shared.
		/// </summary>
		private void Disconnect()
		{
			Debug.Assert(this._onlineDevice != null, "Online device for CANopen Online Service is null");

			if (!this._onlineDevice.IsConnected)
			{
				return;
		}

			// Undoes whichever connect path Connect recorded in _bShared.
			if (this._bShared)
			{
				IOnlineDevice3 onlineDevice = this._onlineDevice as IOnlineDevice3;
				if (onlineDevice != null)
		{
					onlineDevice.SharedDisconnect(this._connectObject);
				}
			}
			else if (!this._bShared)
			{
				this._onlineDevice.Disconnect();
			}
		}

		/// <summary>
		/// Return the IDeviceObject of the editor.
		/// </summary>
		private IDeviceObject GetDevice
		{
			// Fetched anew from the editor frame on every access.
			get { return this._editor.ConnectorEditorFrame.GetAssociatedDeviceObject(false) as IDeviceObject; }
		}

		/// <summary>
		/// Create the LibraryManager.
		/// </summary>
		private IManagedLibraryManager LibraryManager
		{
			get
		{
				// Created on first access through the component factory from a fixed class id and
				// cached. If the result is not an IManagedLibraryManager, the field stays null and
				// creation is retried on the next access.
				if (_libraryMgr == null)
			{
					_libraryMgr = PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton.InstanceFactory.CreateInstance(
						new Guid("{2846AD45-4AB1-4511-8FB7-FA0376C588D6}"), (VersionConstraint)null) as IManagedLibraryManager;
			}
				return _libraryMgr;
		}
		}

		/// <summary>
		/// Get the node id of the remote device connector.
		/// </summary>
		/// <returns>Value of node id.</returns>
		private byte GetNodeId()
		{
			// Returns 0 when the connector, the node-id parameter or its text is missing, or when
			// conversion throws. For example, a value above 255 makes Convert.ToByte throw.
			byte id = 0;
			IConverterFromIEC conv = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
			TypeClass dummy = default(TypeClass);
			object val = null;

			IConnector connector = CANHelper.GetRemoteDeviceConnector(this.GetDevice as IDeviceObject);
			if (connector != null)
			{
				if (connector.HostParameterSet.Contains(CANConstants.CAN_DEVICE_NODEID))
				{
					string idString = connector.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_NODEID).Value;
					if (idString != null && idString != "")
					{
						try
						{
							// The parameter text is parsed by the language model's IEC converter
							// rather than by int.Parse.
							conv.GetInteger(idString, ref val, ref dummy);
							id = Convert.ToByte(val);
						}
                    catch
                    {
                    }
					}
				}
			}
			return id;
		}

		/// <summary>
		/// Helper method to get the SDO channel to use from the connector.
		/// </summary>
		/// <param name="con">connector</param>
		/// <returns>SDO channel to use</returns>
		internal static uint GetSdoChannelToUse(IConnector con)
		{
			// Returns the 1-based position of the first nonzero byte in the channel configuration,
			// or 0 when there is none or anything fails. Example: length "3" and config bytes {0,
			// 5, 0} give 2.
			if (con.HostParameterSet.Contains(CANConstants.CAN_SDOCHANNEL_CONFIGLENGTH))
			{
				try
				{
					int channelMax = 0;
					byte[] memUsed = null;
					string channelLength = con.HostParameterSet.GetParameter(CANConstants.CAN_SDOCHANNEL_CONFIGLENGTH).Value;
					channelMax = Convert.ToInt32(channelLength);

					// Only if the channel number could exist
					if (channelMax < 4)
					{
						IParameter config = con.HostParameterSet.GetParameter(CANConstants.CAN_SDOCHANNEL_CONFIG);
						if (config != null)
						{
							memUsed = ConvertHelper.ConvertStringToArray(config.Value, channelMax);
							if (memUsed != null)
							{
								for (uint i = 0; i < channelMax; i++)
								{
									// Guards against the converted array being shorter than the
									// declared length.
									if ((i < memUsed.Length) && (memUsed[i] != 0))
									{
										return i + 1;
									}
								}
							}
						}
					}
				}
				catch (Exception ex)
				{
					Debug.WriteLine("Failed to get the SDO channel to use: " + ex.Message);
				}
			}
			return 0;
		}

		/// <summary>
		/// Helper method to check if the used library does support a second SDO channel.
		/// On invalid parameter (libman or deviceObject) returns false.
		/// </summary>
		/// <param name="deviceObject">master device object</param>
		/// <param name="libman">library manager</param>
		/// <returns>true if library supports a second SDO channel, otherwise false</returns>
		internal static bool LibrarySupportsSecondSdoChannel(IDeviceObject deviceObject, IManagedLibraryManager libman)
		{
			IManagedLibraryRepository repository = null;

			// A null library manager or device object yields false.
			if (libman != null && deviceObject != null)
			{
				// Asks for the driver library by name with any version from the required vendor,
				// then compares the found version with the minimum.
				string reqName = CANConstants.REQUIREDLIB_FDT_CANOPEN_DRIVER
					+ ", * (" + CANConstants.REQUIREDLIB_VENDOR_3S + ")";
				IManagedLibrary fdtCanopenDriverLib = libman.FindLibrary(reqName, ref repository);
				if (fdtCanopenDriverLib != null && fdtCanopenDriverLib.Version >= CANConstants.REQUIREDLIB_FDT_CANOPEN_DRIVER_VERSION)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Helper to put the SDO channel to use into the network id, starting at bit 6.
		/// </summary>
		/// <param name="uiNetworkID">Original network id</param>
		/// <param name="uiSdoChannelToUse">SDO channel to use</param>
		/// <returns>Network id with the SDO channel to use from bit 6 on</returns>
		internal static uint SetSdoChannelToNetworkID(uint uiNetworkID, uint uiSdoChannelToUse)
		{
			// The channel is applied only when it is nonzero and the id fits in 6 bits (0..63).
			// Example: id 5 and channel 2 give (2 << 6) + 5 = 133. Ids of 64 or more come back
			// unchanged.
			if (uiSdoChannelToUse > 0 && uiNetworkID < 64)
				uiNetworkID = ((uiSdoChannelToUse << 6) + uiNetworkID);
			return uiNetworkID;
		}

		private void SendNMTservice(CANopenNMTTypes nmtservice)
		{
			// Yields 0 when the node id cannot be resolved; the request is still sent with that
			// value.
			byte uiNodeId = this.GetNodeId();
			if (this._master != null)
			{
				try
				{
					if (this._onlineService == null)
					{
						this._onlineService = new CANopenOnlineService(this._master, this._uiNetworkID, this._onlineDevice);
					}
					this.Connect();
					// Each request gets a fresh Guid, and its completion is routed to
					// SdoServiceFinished. Failures here only reach debug output.
					this._onlineService.CANopenNMTService(uiNodeId, Guid.NewGuid(), nmtservice, SdoServiceFinished);
				}
				catch (Exception ex)
				{
					Debug.WriteLine(ex.Message);
				}
			}
		}

		/// <summary>
		/// Handler for asynchnonous calls.
		/// f.ex. NMT or SDO upload .
		/// </summary>
		/// <param name="result">the result</param>
		public void SdoServiceFinished(IAsyncResult result)
		{
			// Completions may arrive off the UI thread, and FinishInPrimary writes to controls, so
			// the call is re-posted to the primary thread when needed.
			if (SystemInstances.FrameForm.InvokeRequired)
			{
				SystemInstances.Engine.InvokeInPrimaryThread(new FinishInPrimaryDelegate(this.FinishInPrimary), new object[] { result }, false);
			}
			else
			{
				this.FinishInPrimary(result);
			}
		}

		/// <summary>
		/// Actual handler method - running in primary thread.
		/// </summary>
		/// <param name="result"></param>
		private void FinishInPrimary(IAsyncResult result)
		{
			// A null result is reported as no connection in the result box.
			if (result != null)
			{
				IFdtService cService = result.AsyncState as IFdtService;
				if (cService != null)
				{
					// Process errors
                    switch (cService.ServiceResult)
					{
						case FdtServiceResults.UnknownService:
							SystemInstances.Engine.MessageService.Error(Strings.Error_Unkown_service);
							return;
						case FdtServiceResults.UnknownService_Or_NoLicense:
							SystemInstances.Engine.MessageService.Error(Strings.Error_NoLicense);
							return;
						case FdtServiceResults.Blocked:
							SystemInstances.Engine.MessageService.Error(Strings.Error_FDT_Blocked);
							return;
						case FdtServiceResults.Busy:
							SystemInstances.Engine.MessageService.Error(Strings.Error_FDT_Busy);
							return;
					}

					// success...
					if (cService.ServiceResult == FdtServiceResults.OK)
					{
						CANopenSDOService sdoService = cService.FieldbusService as CANopenSDOService;
						if (sdoService != null)
						{
							if (sdoService.sdoCommand == CANopenSDOCommands.SDOREADRESPONSE && sdoService.byData.Length > 0)
							{
								// Payloads of up to 4 bytes are assembled little-endian by walking
								// from the last byte down and shifting 8 bits per step. Example:
								// {0x34, 0x12} gives 0x1234, shown as "4660= 16#1234". Longer
								// payloads go through ToBinHexString instead.
								if (sdoService.byData.Length <= 4)
								{
									UInt64 uVal = 0;
									for (int i = (sdoService.byData.Length - 1); i >= 0; --i)
									{
										uVal <<= 8;
										uVal |= sdoService.byData[i];
									}

									this._tbSDOResult.Text = uVal.ToString() + "= 16#" + uVal.ToString("X");
								}
								else
								{
									this._tbSDOResult.Text = ConvertHelper.ToBinHexString(sdoService.byData);
								}
							}

							if (sdoService.sdoCommand == CANopenSDOCommands.SDOWRITERESPONSE)
							{
								this._tbSDOResult.Text = Strings.Error_SDOWrite_OK;
							}

							if (sdoService.sdoCommand == CANopenSDOCommands.SDOERROR)
							{
								// The abort code is assembled little-endian in the same way and
								// shown in hex; null or empty data shows 0.
								UInt64 u = 0;
								if (sdoService.byData != null && sdoService.byData.Length > 0)
								{
									for (int i = (sdoService.byData.Length - 1); i >= 0; --i)
									{
										u <<= 8;
										u |= sdoService.byData[i];
									}
								}
								this._tbSDOResult.Text = String.Format(Strings.Error_SDOError, u.ToString("X"));
								return;
							}
						}
					}
				}
			}
			else
			{
				this._tbSDOResult.Text = Strings.Error_NoConnection;
			}
		}

		/// <summary>
		/// Check the IDeviceObject assigned _editor to determine if the bus access is possible online.
		/// </summary>
		/// <returns>true if access is allowed - otherwise false</returns>
		private bool IsOnlineBusAccessAllowed()
		{
			// Starts false, so access requires that the first provider connector of the
			// remote-device type has an expert-settings parameter parsing as true. When the
			// device's DTM is enabled, its state must also not be connected or pending.
			bool onlineAccessAllowed = false;
			try
			{
				IDeviceObject deviceToRead = SystemInstances.ObjectMgr.GetObjectToRead(_editor.ConnectorEditorFrame.Editor.ProjectHandle, _editor.ConnectorEditorFrame.Editor.ObjectGuid).Object as IDeviceObject;
				if (deviceToRead != null)
				{
					// Expert settings
					foreach (IConnector connector in deviceToRead.Connectors)
					{
						// Only the first matching connector is examined; both branches break out
						// of the loop.
						if (connector.ConnectorRole == ConnectorRole.ProviderConnector && connector.ModuleType == CANConstants.REMOTE_DEVICE)
						{
							// Get the settings parameter for the Expert mode
							if (!connector.HostParameterSet.Contains(CANConstants.CAN_DEVICE_EXPERTSETTINGS))
							{
								break;
							}
							else
							{
								string val = connector.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_EXPERTSETTINGS).Value;
								// Empty or non-boolean text counts as denied.
								if (string.IsNullOrEmpty(val) || !bool.TryParse(val, out onlineAccessAllowed))
							{
									onlineAccessAllowed = false;
								}
								break;
							}
						}
					}

					// DTM state
					if (onlineAccessAllowed)
					{
						if (this._fdt != null && this._fdt.IsObjectDtmEnabled(deviceToRead.MetaObject.ProjectHandle, deviceToRead.MetaObject.ObjectGuid))
						{
							string dtmState = this._fdt.GetDtmStateString(deviceToRead.MetaObject.ProjectHandle, deviceToRead.MetaObject.ObjectGuid);
							// States are compared as strings against the enum names returned by
							// ToString.
							if ((dtmState == DtmState.Connected.ToString()) || (dtmState == DtmState.ConnectPending.ToString()) || (dtmState == DtmState.DisconnectPending.ToString()) || (dtmState == DtmState.DownloadPending.ToString()) || (dtmState == DtmState.UploadPending.ToString()))
							{
								// Writes the reason into the result box, which is why
								// OnVisibleChanged clears the expert-mode text before calling this
								// again.
								this._tbSDOResult.Text = Strings.ErrorOnlineServicesNotPossibleDtmIsOnline;
								onlineAccessAllowed = false;
							}
						}
					}
					else
					{
						this._tbSDOResult.Text = Strings.ErrorOnlineServicesNotPossibleNoExpertMode;
					}
				}
			}
			catch
			{ }

			return onlineAccessAllowed;
		}

		#region Event Handling
		/// <summary>
		/// Handler for the Start button. Sends NMT message.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void _btStart_Click(object sender, EventArgs e)
		{
			if (this.IsOnlineBusAccessAllowed())
			{
				this.SendNMTservice(CANopenNMTTypes.STARTNODE);
			}
		}
		private void _btStop_Click(object sender, EventArgs e)
		{
			if (this.IsOnlineBusAccessAllowed())
			{
				this.SendNMTservice(CANopenNMTTypes.STOPNODE);
			}
		}
		private void _btPreOp_Click(object sender, EventArgs e)
		{
			if (this.IsOnlineBusAccessAllowed())
			{
				this.SendNMTservice(CANopenNMTTypes.ENTERPREOPERATIONAL);
			}
		}
		private void _btResetNode_Click(object sender, EventArgs e)
		{
			if (this.IsOnlineBusAccessAllowed())
			{
				this.SendNMTservice(CANopenNMTTypes.RESETNODE);
			}
		}
		private void _btResetCom_Click(object sender, EventArgs e)
		{
			if (this.IsOnlineBusAccessAllowed())
			{
				this.SendNMTservice(CANopenNMTTypes.RESETCOMMUNICATION);
			}
		}

		private void _btReadSdo_Click(object sender, EventArgs e)
		{
			if (this.IsOnlineBusAccessAllowed())
			{
				// Cleared first so stale text from an earlier request is not taken for the new
				// answer.
				this._tbSDOResult.Text = string.Empty;
				try
				{
					// The casts fit because OnHandleCreated bounds the index to 0..65535 and the
					// sub-index to 0..255.
					ushort usIndex = (ushort)this._numSdoIndex.Value;
					byte ubSubIndex = (byte)this._numSdoSubIndex.Value;
					byte uiNodeId = this.GetNodeId();
					if (this._master != null)
					{
						if (this._onlineService == null)
						{
							this._onlineService = new CANopenOnlineService(this._master, this._uiNetworkID, this._onlineDevice);
						}

						if (this._onlineService != null)
						{
							try
							{
								this.Connect();
								this._onlineService.CANopenSdoRead(uiNodeId, Guid.NewGuid(), 0, 0, usIndex, ubSubIndex, SdoServiceFinished);
							}
							catch (SystemException exc)
							{
								SystemInstances.Engine.MessageService.Error(exc.Message);
							}
							catch
							{ }
						}
					}
				}
				catch
				{ }
			}
		}

		private void _btWriteSdo_Click(object sender, EventArgs e)
		{
			if (this.IsOnlineBusAccessAllowed())
			{
				this._tbSDOResult.Text = string.Empty;
				try
				{
					ushort usIndex = (ushort)this._numSdoIndex.Value;
					byte ubSubIndex = (byte)this._numSdoSubIndex.Value;
					// 8..32 bits become 1..4 bytes.
					byte ubDataTypeBits = (byte)(this._numBitLength.Value / 8);

					byte[] data = new byte[ubDataTypeBits];
					// The hex field is the source of the value; the decimal field only mirrors it.
					uint u = (uint)this._numSdoDataHex.Value;
					int i;

					// Splits the value little-endian. Example: 24 bits and 0x123456 give {0x56,
					// 0x34, 0x12}. Bits above the chosen length are dropped.
					for (i = 0; i < ubDataTypeBits; i++)
					{
						data[i] = (byte)(u & 0xFF);
						u >>= 8;
					}

					byte uiNodeId = this.GetNodeId();
					if (this._master != null)
					{
						if (this._onlineService == null)
						{
							this._onlineService = new CANopenOnlineService(this._master, this._uiNetworkID, this._onlineDevice);
						}

						if (this._onlineService != null)
						{
							try
							{
								this.Connect();
								this._onlineService.CANopenSdoWrite(uiNodeId, Guid.NewGuid(), 0, 0, usIndex, ubSubIndex, data, SdoServiceFinished);
							}
							catch (SystemException exc)
							{
								SystemInstances.Engine.MessageService.Error(exc.Message);
							}
							catch
							{ }
						}
					}
				}
				catch
				{ }
			}
		}

		/// <summary>
		/// Update DEC field.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void _numSdoDataDec_ValueChanged(object sender, EventArgs e)
		{
			// The inequality test stops the two mirror handlers from triggering each other without
			// end.
			if (this._numSdoDataDec.Value != this._numSdoDataHex.Value)
				this._numSdoDataHex.Value = this._numSdoDataDec.Value;
		}

		/// <summary>
		/// Update HEX field.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void _numSdoDataHex_ValueChanged(object sender, EventArgs e)
		{
			if (this._numSdoDataDec.Value != this._numSdoDataHex.Value)
				this._numSdoDataDec.Value = this._numSdoDataHex.Value;
		}

		/// <summary>
		/// Handler for changes in the bit length input field.
		/// Updates the ranges for the sdo data input fields.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void _numBitLength_ValueChanged(object sender, EventArgs e)
		{
			// Clamps to 8..32 and rounds down to a multiple of 8, then derives the largest data
			// value. Example: 24 gives UInt32.MaxValue >> 8 = 0xFFFFFF for both data fields.
			byte bitLengthRange = (byte)this._numBitLength.Value;
			if (bitLengthRange < 8)
			{
				bitLengthRange = 8;
			}

			if (bitLengthRange > 32)
			{
				bitLengthRange = 32;
			}

			// Use only bit lengths, which are a multiple of 8
			bitLengthRange = (byte)(bitLengthRange / 8 * 8);
			uint maxRange = UInt32.MaxValue >> (32 - bitLengthRange);

			this._numSdoDataHex.Maximum = maxRange;
			this._numSdoDataHex.Minimum = 0;
			this._numSdoDataHex.Increment = 0x100;

			this._numSdoDataDec.Maximum = maxRange;
			this._numSdoDataDec.Minimum = 0;
			this._numSdoDataDec.Increment = 100;

			// Writing the rounded value back re-runs this handler only if rounding changed it;
			// that second pass sees a valid value and settles.
			this._numBitLength.Value = bitLengthRange;
		}

		/// <summary>
		/// Handler for change in visibility.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnVisibleChanged(object sender, EventArgs e)
		{
			// Clears a stale expert-mode message before the access check runs again.
			if (this._tbSDOResult.Text == Strings.ErrorOnlineServicesNotPossibleNoExpertMode)
			{
				this._tbSDOResult.Text = string.Empty;
			}

			// The editor is saved first because IsOnlineBusAccessAllowed reads the stored object,
			// so the current expert setting must be persisted before it is checked.
			SystemInstances.Engine.EditorManager.SaveEditor(this._editor.ConnectorEditorFrame.Editor, true);
			UpdateControlStates(IsOnlineBusAccessAllowed());
		}

		/// <summary>
		/// Update Controls (Enabled/Disabled) based on Online state.
		/// </summary>
		/// <param name="bEnabled">true if enabled, otherwise false.</param>
		private void UpdateControlStates(bool bEnabled)
		{
			// Every input, button and the result box share one enabled state.
			_numBitLength.Enabled = bEnabled;
			_numSdoDataDec.Enabled = bEnabled;
			_numSdoDataHex.Enabled = bEnabled;
			_numSdoSubIndex.Enabled = bEnabled;
			_numSdoIndex.Enabled = bEnabled;
			_btPreOp.Enabled = bEnabled;
			_btReadSdo.Enabled = bEnabled;
			_btResetCom.Enabled = bEnabled;
			_btResetNode.Enabled = bEnabled;
			_btStart.Enabled = bEnabled;
			_btStop.Enabled = bEnabled;
			_btWriteSdo.Enabled = bEnabled;
			_tbSDOResult.Enabled = bEnabled;
		}
		#endregion

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			// Disposes the designer's component container before the base control.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary>
		/// Builds the controls, sets the SDO index default to 0x1000, and wires the click,
		/// value-changed and VisibleChanged handlers used above.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(OnlineServices));
			this.groupBox1 = new GroupBox();
			this._btResetCom = new Button();
			this._btResetNode = new Button();
			this._btPreOp = new Button();
			this._btStop = new Button();
			this._btStart = new Button();
			this.groupBox3 = new GroupBox();
			this.label9 = new Label();
			this._numBitLength = new NumericalHexControl();
			this._numSdoDataHex = new NumericalHexControl();
			this.label8 = new Label();
			this.label7 = new Label();
			this._numSdoDataDec = new NumericUpDown();
			this.label3 = new Label();
			this._tbSDOResult = new TextBox();
			this.label2 = new Label();
			this.label1 = new Label();
			this._numSdoSubIndex = new NumericalHexControl();
			this._numSdoIndex = new NumericalHexControl();
			this._btReadSdo = new Button();
			this._btWriteSdo = new Button();
			this.panel1 = new Panel();
			this.groupBox1.SuspendLayout();
			this.groupBox3.SuspendLayout();
			((ISupportInitialize)(this._numBitLength)).BeginInit();
			((ISupportInitialize)(this._numSdoDataHex)).BeginInit();
			((ISupportInitialize)(this._numSdoDataDec)).BeginInit();
			((ISupportInitialize)(this._numSdoSubIndex)).BeginInit();
			((ISupportInitialize)(this._numSdoIndex)).BeginInit();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.Controls.Add(this._btResetCom);
			this.groupBox1.Controls.Add(this._btResetNode);
			this.groupBox1.Controls.Add(this._btPreOp);
			this.groupBox1.Controls.Add(this._btStop);
			this.groupBox1.Controls.Add(this._btStart);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// _btResetCom
			// 
			resources.ApplyResources(this._btResetCom, "_btResetCom");
			this._btResetCom.Name = "_btResetCom";
			this._btResetCom.UseVisualStyleBackColor = true;
			this._btResetCom.Click += new EventHandler(this._btResetCom_Click);
			// 
			// _btResetNode
			// 
			resources.ApplyResources(this._btResetNode, "_btResetNode");
			this._btResetNode.Name = "_btResetNode";
			this._btResetNode.UseVisualStyleBackColor = true;
			this._btResetNode.Click += new EventHandler(this._btResetNode_Click);
			// 
			// _btPreOp
			// 
			resources.ApplyResources(this._btPreOp, "_btPreOp");
			this._btPreOp.Name = "_btPreOp";
			this._btPreOp.UseVisualStyleBackColor = true;
			this._btPreOp.Click += new EventHandler(this._btPreOp_Click);
			// 
			// _btStop
			// 
			resources.ApplyResources(this._btStop, "_btStop");
			this._btStop.Name = "_btStop";
			this._btStop.UseVisualStyleBackColor = true;
			this._btStop.Click += new EventHandler(this._btStop_Click);
			// 
			// _btStart
			// 
			resources.ApplyResources(this._btStart, "_btStart");
			this._btStart.Name = "_btStart";
			this._btStart.UseVisualStyleBackColor = true;
			this._btStart.Click += new EventHandler(this._btStart_Click);
			// 
			// groupBox3
			// 
			resources.ApplyResources(this.groupBox3, "groupBox3");
			this.groupBox3.Controls.Add(this.label9);
			this.groupBox3.Controls.Add(this._numBitLength);
			this.groupBox3.Controls.Add(this._numSdoDataHex);
			this.groupBox3.Controls.Add(this.label8);
			this.groupBox3.Controls.Add(this.label7);
			this.groupBox3.Controls.Add(this._numSdoDataDec);
			this.groupBox3.Controls.Add(this.label3);
			this.groupBox3.Controls.Add(this._tbSDOResult);
			this.groupBox3.Controls.Add(this.label2);
			this.groupBox3.Controls.Add(this.label1);
			this.groupBox3.Controls.Add(this._numSdoSubIndex);
			this.groupBox3.Controls.Add(this._numSdoIndex);
			this.groupBox3.Controls.Add(this._btReadSdo);
			this.groupBox3.Controls.Add(this._btWriteSdo);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.TabStop = false;
			// 
			// label9
			// 
			resources.ApplyResources(this.label9, "label9");
			this.label9.Name = "label9";
			// 
			// _numBitLength
			// 
			resources.ApplyResources(this._numBitLength, "_numBitLength");
			this._numBitLength.Name = "_numBitLength";
			this._numBitLength.ValueChanged += new EventHandler(this._numBitLength_ValueChanged);
			// 
			// _numSdoDataHex
			// 
			this._numSdoDataHex.Hexadecimal = true;
			resources.ApplyResources(this._numSdoDataHex, "_numSdoDataHex");
			this._numSdoDataHex.Name = "_numSdoDataHex";
			this._numSdoDataHex.ValueChanged += new EventHandler(this._numSdoDataHex_ValueChanged);
			// 
			// label8
			// 
			resources.ApplyResources(this.label8, "label8");
			this.label8.Name = "label8";
			// 
			// label7
			// 
			resources.ApplyResources(this.label7, "label7");
			this.label7.Name = "label7";
			// 
			// _numSdoDataDec
			// 
			resources.ApplyResources(this._numSdoDataDec, "_numSdoDataDec");
			this._numSdoDataDec.Name = "_numSdoDataDec";
			this._numSdoDataDec.ValueChanged += new EventHandler(this._numSdoDataDec_ValueChanged);
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// _tbSDOResult
			// 
			resources.ApplyResources(this._tbSDOResult, "_tbSDOResult");
			this._tbSDOResult.Name = "_tbSDOResult";
			this._tbSDOResult.ReadOnly = true;
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// _numSdoSubIndex
			// 
			this._numSdoSubIndex.Hexadecimal = true;
			resources.ApplyResources(this._numSdoSubIndex, "_numSdoSubIndex");
			this._numSdoSubIndex.Name = "_numSdoSubIndex";
			// 
			// _numSdoIndex
			// 
			this._numSdoIndex.Hexadecimal = true;
			resources.ApplyResources(this._numSdoIndex, "_numSdoIndex");
			this._numSdoIndex.Name = "_numSdoIndex";
			this._numSdoIndex.Value = new decimal(new int[] { 4096, 0, 0, 0 });
			// 
			// _btReadSdo
			// 
			resources.ApplyResources(this._btReadSdo, "_btReadSdo");
			this._btReadSdo.Name = "_btReadSdo";
			this._btReadSdo.UseVisualStyleBackColor = true;
			this._btReadSdo.Click += new EventHandler(this._btReadSdo_Click);
			// 
			// _btWriteSdo
			// 
			resources.ApplyResources(this._btWriteSdo, "_btWriteSdo");
			this._btWriteSdo.Name = "_btWriteSdo";
			this._btWriteSdo.UseVisualStyleBackColor = true;
			this._btWriteSdo.Click += new EventHandler(this._btWriteSdo_Click);
			// 
			// panel1
			// 
			this.panel1.BorderStyle = BorderStyle.Fixed3D;
			this.panel1.Controls.Add(this.groupBox1);
			this.panel1.Controls.Add(this.groupBox3);
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Name = "panel1";
			// 
			// OnlineServices
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.panel1);
			this.Name = "OnlineServices";
			this.VisibleChanged += new EventHandler(this.OnVisibleChanged);
			this.groupBox1.ResumeLayout(false);
			this.groupBox3.ResumeLayout(false);
			this.groupBox3.PerformLayout();
			((ISupportInitialize)(this._numBitLength)).EndInit();
			((ISupportInitialize)(this._numSdoDataHex)).EndInit();
			((ISupportInitialize)(this._numSdoDataDec)).EndInit();
			((ISupportInitialize)(this._numSdoSubIndex)).EndInit();
			((ISupportInitialize)(this._numSdoIndex)).EndInit();
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion
	}
}
