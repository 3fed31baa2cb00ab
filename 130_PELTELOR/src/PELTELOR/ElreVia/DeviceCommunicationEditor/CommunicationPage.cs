/*
 * Hosts the communication settings page of a device editor: a tree of gateways and devices held by
 * NetworkModel, with one device marked as the active path. Reload rebuilds the model from the
 * device object's stored settings. The user then adds gateways and devices, scans through a
 * gateway and activates a node. An active-path change first passes OnBeforeActivePathChanged,
 * which may cancel it, then OnActivePathChanged, which writes gateway, address and name back into
 * the device object. Scans and resolves run asynchronously, and the completion methods at the end
 * end each operation and refresh the gateway row. The static s_bInUpdate flag stops the write-back
 * handlers while the page changes itself.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

using System.Diagnostics;

using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Online.GwClient;
using PELTELOR.ElreVia.DeviceObject;

using PELTELOR.ElreVia.DeviceEditor;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	/// <summary>
	/// Editor page for the communication settings of a device.
	/// </summary>
	[AssociatedOnlineHelpTopic("elrevia.chm::/Communication_Settings.htm")]
	public partial class CommunicationPage : System.Windows.Forms.UserControl, IEditorPage3, IBaseDeviceEditor2, IEditorPageAppearance2, IDeviceCommunicationEditor2
	{
		#region Constants
		/// <summary>
		/// Special string to identify a gateway when scanning.
		/// </summary>
		internal const string STRING_GATEWAY_IDENTIFIER = "89A6DC71-DA43-43e6-BD3C-DAEC43D49856";

		/// <summary>
		/// Expected bit length of a TCPB address.
		/// Byte 0,1: Port number
		/// Byte 2,3,4,5: IPv4 address
		/// </summary>
		internal const byte TCP_ADDRESS_BIT_LENGTH = 48;

		/// <summary>
		/// Indices into _networkImageList, in the order InitializeComponent sets its image keys.
		/// Node image indices are compared with these to tell correct targets from wrong ones.
		/// </summary>
		internal const int IMAGE_DEVICE_CORRECT_TARGET = 0;
		internal const int IMAGE_DEVICE_WRONG_TARGET = 1;
		internal const int IMAGE_DEVICE_ROUTER = 2;
		internal const int IMAGE_GATEWAY_DONTKNOW = 3;
		internal const int IMAGE_GATEWAY_OFFLINE = 4;
		internal const int IMAGE_GATEWAY_ONLINE = 5;
		internal const int IMAGE_DEVICE_TCP_CORRECT_TARGET = 6;
		internal const int IMAGE_DEVICE_TCP_WRONG_TARGET = 7;
		#endregion

		#region Fields

		/// <summary>
		/// Standard command GUID that CanExecuteStandardCommand accepts and ExecuteStandardCommand
		/// maps to DeleteSelectedDevice.
		/// </summary>
		private static readonly Guid GUID_EDITDELETE = new Guid("{C5AAECF0-F55A-4864-871E-4584D1CCC9AF}");
		/// <summary>
		/// Static, so every CommunicationPage instance shares it. It is set around changes the page
		/// makes itself, so the checkbox, combo and active-path handlers do not write back or save.
		/// IsReloading exposes it.
		/// </summary>
		private static bool s_bInUpdate = false;

		#endregion

		#region ctor
		/// <summary>
		/// Constructor for class <see cref="CommunicationPage"/>.
		/// </summary>
		public CommunicationPage(DeviceCommunicationEditor communicationEditor)
		{
			// The designer enables _updateTimer, so it is stopped here; OnVisibleChanged starts it
			// only while the page is visible. Without an IDeviceManager6 instance, no
			// address-change notifications are hooked.
			InitializeComponent();
			_comEditor = communicationEditor;

			_updateTimer.Stop();
			_updateTimer.Tick += new EventHandler(_updateTimer_Tick);

			_devman = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IDeviceManager).FullName) as IDeviceManager6;
		}
		#endregion

		#region Methods

		/// <summary>
		/// Reacts to a device address change reported by the device manager. It is ignored during
		/// self-made updates and when the new address text equals the active node's address. For
		/// this editor's own object, the page's ActivePathChanged event is raised. Every call that
		/// gets past these checks clears the model's active device.
		/// </summary>
		private void OnDeviceAddressChanging(object sender, DeviceAddressChangingEventArgs e)
		{
			if (s_bInUpdate)
			{
				return;
			}
			if (_networkModel != null
				&& _networkModel.ActiveDeviceNode != null
				&& _networkModel.ActiveDeviceNode.DeviceAddress != null
				&& e.DeviceAddress != null
				&& e.DeviceAddress.ToString() == _networkModel.ActiveDeviceNode.DeviceAddress.ToString())
			{
				return;
			}

			if (_comEditor.DeviceEditorFrame != null)
			{
				if (e.ObjectGuid == ((IEditorView)_comEditor.DeviceEditorFrame).Editor.ObjectGuid)
					if (ActivePathChanged != null)
						ActivePathChanged(this, new EventArgs());
			}
			_networkModel.SetActiveDevice(null, false, true);
		}

		#endregion

		#region Methods (overridden)

		/// <summary>
		///
		/// </summary>
		/// <param name="e"></param>
		protected override void OnVisibleChanged( EventArgs e )
		{
			// Online state is polled only while the page is visible: each 200 ms tick calls
			// UpdateOnlineState on the model.
			Debug.Assert( _updateTimer != null );
			if ( this.Visible )
				_updateTimer.Start();
			else
				_updateTimer.Stop();

			base.OnVisibleChanged( e );
		}

		/// <summary>
		///
		/// </summary>
		/// <param name="e"></param>
		protected override void OnHandleCreated(EventArgs e)
		{
			// Events are wired once the handle exists and unwired in OnHandleDestroyed.
			// _networkModel is used here without a null check, so Reload must already have created
			// it. The online device is hooked only if GetOnlineDevice found one earlier.
			if (_onldev != null)
			{
				_onldev.AfterDeviceLogin += new AfterDeviceLoginEventHandler(AfterDeviceLogin);
				_onldev.AfterDeviceLogout += new AfterDeviceLogoutEventHandler(AfterDeviceLogout);
			}

			_networkModel.BeforeActivePathChanged += new BeforeActivePathChangedHandler(OnBeforeActivePathChanged);
			_networkModel.ActivePathChanged += new ActivePathChangedHandler(OnActivePathChanged);
			// Attaching the model here and detaching it in OnHandleDestroyed ties the tree's model
			// to the handle's lifetime.
			_networkPathTreeTableView.Model = _networkModel;

			// OnHandleDestroyed detaches the tick handler, so it is attached again here exactly once.
			_updateTimer.Tick -= new EventHandler(_updateTimer_Tick);
			_updateTimer.Tick += new EventHandler(_updateTimer_Tick);

			UpdateControlStates();

			_networkPathTreeTableView.ExpandAll();
            // Hidden entirely when secure online mode is disabled for the device; Reload only sets
            // its enabled and checked state.
            _secureOnlineModeCheckBox.Visible = !DeviceCommunicationHelper.IsSecureOnlineModeDisabled(_comEditor.GetDeviceObject(false));

			if (_devman != null)
				_devman.DeviceAddressChanging += new DeviceAddressChangingEventHandler(OnDeviceAddressChanging);
		}

		void AfterDeviceLogout(object sender, OnlineEventArgs e)
		{
			// After logout the set-active-path button follows the selection again, as in
			// UpdateControlStates. On login it is disabled.
			_setActivePathButton.Enabled = (SelectedNetworkNode != null && SelectedNetworkNode is DeviceNetworkNode);
		}

		void AfterDeviceLogin(object sender, OnlineEventArgs e)
		{
			_setActivePathButton.Enabled = false;
		}

		/// <summary>
		/// Looks up the online device for this editor's object once and caches it in _onldev. Later
		/// calls return the cached value. A failure is logged and leaves null, so the next call
		/// tries again.
		/// </summary>
		internal IOnlineDevice GetOnlineDevice()
		{
			if (_onldev == null)
			{
				try
				{
                    _onldev = SystemInstances.OnlineMgr.GetOnlineDevice(((IEditorView)_comEditor.DeviceEditorFrame).Editor.ObjectGuid);
				}
                catch (Exception ex) { System.Diagnostics.Debug.WriteLine("CommPage: " + ex.Message); }
			}
			return _onldev;
		}
		
		/// <summary>
		/// 
		/// </summary>
		/// <param name="e"></param>
		protected override void OnHandleDestroyed(EventArgs e)
		{
			// The timer is stopped and detached here. OnHandleCreated attaches it again if the
			// handle is recreated.
			_updateTimer.Stop();
			// Removes each subscription made in OnHandleCreated, so a recreated handle does not
			// double them.
			_updateTimer.Tick -= new EventHandler(_updateTimer_Tick);

			_networkModel.BeforeActivePathChanged -= new BeforeActivePathChangedHandler(OnBeforeActivePathChanged);
			_networkModel.ActivePathChanged -= new ActivePathChangedHandler(OnActivePathChanged);
			_networkPathTreeTableView.Model = null;

			if (_onldev != null)
			{
				_onldev.AfterDeviceLogin -= new AfterDeviceLoginEventHandler(AfterDeviceLogin);
				_onldev.AfterDeviceLogout -= new AfterDeviceLogoutEventHandler(AfterDeviceLogout);
			}

			if (_devman != null)
				_devman.DeviceAddressChanging -= new DeviceAddressChangingEventHandler(OnDeviceAddressChanging);

			base.OnHandleDestroyed (e);
		}

		/// <summary>
		/// Moves the focus with the Tab key from the path combo box to the tree
		/// and from the secure online mode check box to the buttons.
		/// </summary>
		/// <param name="keyData">The key the user pressed</param>
		/// <returns>True if the key was handled here</returns>
		protected override bool ProcessDialogKey(Keys keyData)
		{
			if (keyData == Keys.Tab)
			{
				if (_networkPathComboBox.Focused)
				{
					_networkPathTreeTableView.Focus();
					return true;
				}
				if (_secureOnlineModeCheckBox.Focused)
				{
					if (_setActivePathButton.Enabled)
						_setActivePathButton.Focus();
					else
						_addGatewayButton.Focus();
					return true;
				}
			}
			// All other keys are left to the base implementation, and its result is passed on.
			return base.ProcessDialogKey(keyData);
		}

		#endregion

		#region IEditorPage3 Members

		/// <summary>
		///
		/// </summary>
		public string PageName
		{
			get
			{
				// Page title, read from the resources of the Strings type.
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "PageName");
			}
		}


		/// <summary>
		/// 
		/// </summary>
		public System.Drawing.Icon Icon
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		///
		/// </summary>
		public Control Control
		{
			get
			{
				return this;
			}
		}

		/// <summary>
		///
		/// </summary>
        public void Reload()
		{
			// Rebuilds the whole page from the device object. The device object is used without a
			// null check, so one must be available.
			IDeviceObject device = _comEditor.GetDeviceObject(false);
			ICommunicationSettings commSettings = device.CommunicationSettings;

            GetOnlineDevice();

			Int64 deviceID = -1;
			Int64 deviceType = -1;
			try
			{
				// The ID is parsed as hexadecimal. If that fails, both values stay -1, because the
				// type is read only after the ID succeeds.
				deviceID = Convert.ToInt64(DeviceCommunicationHelper.GetDeviceID(device), 16);
				deviceType = device.DeviceIdentification.Type;
			}
			catch
			{
			}

			_networkPathTreeTableView.BeginUpdate();

			// Until the finally block, s_bInUpdate stays set. Setting the checkboxes, filter and
			// sorting below therefore neither writes back into the settings nor saves the editor.
			s_bInUpdate = true;
			try
			{
				_networkPathComboBox.Text = "";

				// A new model replaces the old one. The old one is unhooked and the new one hooked
				// only when the handle exists, because otherwise OnHandleCreated does the hooking.
				if (IsHandleCreated && _networkModel != null)
				{
					_networkModel.BeforeActivePathChanged -= new BeforeActivePathChangedHandler(OnBeforeActivePathChanged);
					_networkModel.ActivePathChanged -= new ActivePathChangedHandler(OnActivePathChanged);
				}
				_networkModel = new NetworkModel(_networkImageList, deviceID, deviceType);
				if (IsHandleCreated)
				{
					_networkModel.BeforeActivePathChanged += new BeforeActivePathChangedHandler(OnBeforeActivePathChanged);
					_networkModel.ActivePathChanged += new ActivePathChangedHandler(OnActivePathChanged);
				}

				ICommunicationSettingsWithStorageLocation commWithStorage = commSettings as ICommunicationSettingsWithStorageLocation;

				// The store-locally option is available only for settings with a storage location.
				if(commWithStorage != null)
				{
					_storeNetworkPathLocallyCheckBox.Enabled = true;
					_storeNetworkPathLocallyCheckBox.Checked = commWithStorage.SaveLocally;
				}
				else
				{
					_storeNetworkPathLocallyCheckBox.Enabled = false;
					_storeNetworkPathLocallyCheckBox.Checked = false;
				}

				_secureOnlineModeCheckBox.Enabled = DeviceCommunicationHelper.HasSecureOnlineMode(commSettings, device);
				_secureOnlineModeCheckBox.Checked = DeviceCommunicationHelper.GetSecureOnlineMode(commSettings, device);
				
				_networkPathTreeTableView.Model = _networkModel;
				_networkModel.Rebuild();

				DeviceNetworkNode activeNode = null;

				// The active node is the one matching the stored gateway and address. None is
				// found when the address is null or absent from the model.
				if (commSettings != null)
				{
					Guid gw = commSettings.Gateway;
					IDeviceAddress deviceAddress = commSettings.Address;

					if (deviceAddress != null)
					{
						activeNode = _networkModel.FindDevice(commSettings.Gateway, commSettings.Address);
					}
				}

				_networkModel.ActiveDeviceNode = activeNode;
				SelectedNetworkNode = activeNode;

				// Filter and sorting come from the stored settings. FilterNetworkModel then
				// selects the first top-level node whenever one exists.
				CommSettingFilter = GetCommSettingFilter(commSettings);
				CommSettingSorting = GetCommSettingSorting(commSettings);
				FilterNetworkModel();
				SortNetworkModel();

			}
			finally
			{
				s_bInUpdate = false;
				_networkPathTreeTableView.EndUpdate();
			}

			// Runs after the flag is cleared, because UpdateControlStates does nothing while it is
			// set.
			UpdateControlStates();
		}


        /// <summary>
        /// True, if currently a reload is taking place
        /// </summary>
        internal static bool IsReloading
        {
            // Reads the shared static flag, so it is true while any page instance is inside a
            // self-made update.
            get { return s_bInUpdate; }
        }

        /// <summary>
		///
		/// </summary>
		/// <param name="bCommit"></param>
        public void Save( bool bCommit )
		{
		}

		/// <summary>
		///
		/// </summary>
		public IDeviceEditorFrame DeviceEditorFrame
		{
			get
			{
				return _comEditor.DeviceEditorFrame;
			}
		}
		#endregion

		/// <summary>
		/// Returns the image at a node image index; an index outside the list throws.
		/// </summary>
		internal System.Drawing.Image GetNetworkImage(int nImageIndex)
		{
			return _networkImageList.Images[nImageIndex];
		}

		#region IBaseDeviceEditor2 Members

		/// <summary>
		///
		/// </summary>
		/// <param name="lPosition"></param>
		/// <param name="nOffset"></param>
		/// <param name="nLength"></param>
		/// <returns></returns>
        public IEditorPage Select(long lPosition, int nOffset, int nLength)
		{
			// Maps a position to a page. The PLC options position of the device's driver info
			// leads to the editor's PLC options page. Any other position, or a device without
			// driver info, yields null. Offset and length are not used.
			IDeviceObject2 device = _comEditor.GetDeviceObject(false) as IDeviceObject2;
			IDriverInfo2 driverInfo = null;
			if (device != null)
				driverInfo = (IDriverInfo2)device.DriverInfo;

			if (driverInfo == null)
				return null;

			if (lPosition == driverInfo.GetPositionId(DriverInfoPosition.PlcOptions))
			{
				return _comEditor.PlcOptionsPage;
			}
			return null;
		}

		/// <summary>
		///
		/// </summary>
		/// <param name="nPosition1"></param>
		/// <param name="nOffset1"></param>
		/// <param name="nPosition2"></param>
		/// <param name="nOffset2"></param>
		/// <returns></returns>
		public int ComparePositions (long nPosition1, int nOffset1, long nPosition2, int nOffset2)
		{
			// Orders by position, then by offset. For example, (5, 3) against (5, 7) compares the
			// offsets and gives a negative result. (4, 9) against (5, 0) gives a negative result
			// from the positions alone.
			if (nPosition1 == nPosition2)
				return nOffset1.CompareTo(nOffset2);

			return nPosition1.CompareTo(nPosition2);
		}

		/// <summary>
		/// Gets identifier of this page implementing the
		/// <see cref="IBaseDeviceEditor"/> interface.
		/// </summary>
		public string PageIdentifier
		{
			get { return "CommunicationPage"; }
		}

		public bool HasOnlineMode
		{
			get { return true; }
		}

		public void Mark(long nPosition, int nLength, object tag)
		{
		}

		public void UnmarkAll(object tag)
		{
		}

		public void Select(long nPosition, int nLength)
		{
		}

		/// <summary>
		/// Only the delete command is offered, and not while the tree's context menu is open,
		/// because _networkPathTreeTableView_MouseUp sets _bSuppressStandardCommands around
		/// DisplayContextMenu.
		/// </summary>
		public bool CanExecuteStandardCommand(Guid commandGuid)
		{
			if (_bSuppressStandardCommands)
				return false;

			if (commandGuid == GUID_EDITDELETE)
				return true;

			return false;
		}

		public void ExecuteStandardCommand(Guid commandGuid)
		{
			if (commandGuid == GUID_EDITDELETE)
			{
				DeleteSelectedDevice();
			}
		}

		/// <summary>
		/// The page reports no selection position: all outputs are zero.
		/// </summary>
		public void GetSelection(out long lPosition, out short sOffset, out int nLength)
		{
			lPosition = 0;
			sOffset = 0;
			nLength = 0;
		}

		#endregion

		/// <summary>
		/// Writes the new secure online mode into the settings when the device supports it.
		/// Otherwise the box is flipped back under s_bInUpdate, so the revert does not re-enter.
		/// The editor is saved in both cases.
		/// </summary>
		private void _secureOnlineModeCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			if (s_bInUpdate)
			{
				return;
			}

            IDeviceObject device = _comEditor.GetDeviceObject(true);

            try
            {
                s_bInUpdate = true;

                if (device != null && DeviceCommunicationHelper.HasSecureOnlineMode(device.CommunicationSettings, device))
                {
                    DeviceCommunicationHelper.SetSecureOnlineMode(device.CommunicationSettings, _secureOnlineModeCheckBox.Checked, device);
                }
                else
                {
                    _secureOnlineModeCheckBox.Checked = !_secureOnlineModeCheckBox.Checked;
                }
            }
            finally
            {
                s_bInUpdate = false;

				if (_comEditor.DeviceEditorFrame != null && ((IEditorView)_comEditor.DeviceEditorFrame).Editor != null)
				{
					((IEditorView)_comEditor.DeviceEditorFrame).Editor.Save(true);
				}
            }
		}

		#region ICommunicationSettingsEditor2 Members

		/// <summary>
		/// Subscribe on this event to get a BeforeActivePathChanged event.
		/// </summary>
		public event BeforeActivePathChangedEventHandler BeforeActivePathChanged;

		/// <summary>
		///
		/// </summary>
		/// <returns></returns>
		protected bool RaiseBeforeActivePathChanged()
		{
			// Raises BeforeActivePathChanged and returns false when a handler put an exception
			// into the arguments. Without subscribers it returns true.
			CancelEventArgsEx e = new CancelEventArgsEx();
			if (BeforeActivePathChanged != null)
			{
				BeforeActivePathChanged(this, e);
				if (e.Exception != null)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		///
		/// </summary>
		public event ActivePathChangedEventHandler ActivePathChanged;

		/// <summary>
		///
		/// </summary>
		protected void RaiseActivePathChanged()
		{
			if (ActivePathChanged != null)
				ActivePathChanged(this, new EventArgs());
		}

		/// <summary>
		/// When changing the device/plc URL, first ask the environment if it is ok to do so.
		/// </summary>
		/// <param name="e"></param>
		void OnBeforeActivePathChanged(object sender, CancelEventArgsEx e)
		{
			// Cancels the model's active-path change when a page subscriber objects, then
			// continues its checks. Self-made updates and locally stored paths need nothing more.
			// Otherwise, if GetDeviceObject(true) returns null, the change is cancelled with its
			// own exception.
			if (!RaiseBeforeActivePathChanged())
			{
				e.Cancel(new Exception(Strings.ActivePathCancelled));
			}

			if (s_bInUpdate)
			{
				return;
			}

			if (_storeNetworkPathLocallyCheckBox.Checked)
			{
				return;
			}

            if (_comEditor.GetDeviceObject(true) == null)
            {
                e.Cancel(new Exception("Device object not writeable"));
                return;
            }
		}

		/// <summary>
		///
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void OnActivePathChanged(object sender, EventArgs e)
		{
			// Writes the new active path back unless s_bInUpdate is set. With the store-locally
			// box checked, GetDeviceObject(false) supplies the object; otherwise
			// GetDeviceObject(true) does. ActivePathChanged is raised at the end in every case,
			// including self-made updates.
			if (!s_bInUpdate)
			{
				IDeviceObject device;
				if (_storeNetworkPathLocallyCheckBox.Checked)
					device = _comEditor.GetDeviceObject(false);
				else
					device = _comEditor.GetDeviceObject(true);

				if (device != null)
				{
					s_bInUpdate = true;
					try
					{

					DeviceNetworkNode node = _networkModel.ActiveDeviceNode;

					if (node != null)
					{
						// The stored address and name let DeviceCallback reactivate this device in
						// a later scan.
						OptionsHelper.LastActiveDeviceAddress = node.DeviceAddress.ToString();
						OptionsHelper.LastActiveDeviceName = node.Name;

						GatewayNetworkNode gw = NetworkModelHelper.GetGatewayNode(node);

						// Gateway and address are written only when the node sits under a gateway.
						// Name and scan information are written in either case.
						if (gw != null)
						{
							device.CommunicationSettings.Gateway = gw.Gateway.GatewayGuid;
							device.CommunicationSettings.Address = node.DeviceAddress;
						}

                        SetDeviceNameToDeviceObject(device, node.Name);
						UpdateScanInformation(device, node);
					}
					else
					{
						// No active node: the current address and stored name are saved before the
						// gateway is cleared to Guid.Empty and the address is reset.
						// DeviceCallback's no-gateway branch compares later scan results against
						// them.
						OptionsHelper.LastActiveDeviceAddress = device.CommunicationSettings.Address.ToString();
						OptionsHelper.LastActiveDeviceName = String.Empty;

						if (device.CommunicationSettings is ICommunicationSettingsWithStorageLocation)
						{
							ICommunicationSettings2 commSettings2 = ((ICommunicationSettingsWithStorageLocation)device.CommunicationSettings).ProjectCommunicationSettings as ICommunicationSettings2;
							if (commSettings2 != null)
							{
								OptionsHelper.LastActiveDeviceName = commSettings2.Name;
							}
						}
						else
						{
							if (device.CommunicationSettings is ICommunicationSettings2)
							{
								OptionsHelper.LastActiveDeviceName = ((ICommunicationSettings2)device.CommunicationSettings).Name;
							}
						}


						device.CommunicationSettings.Gateway = Guid.Empty;
						device.CommunicationSettings.Address.SetAddress("00");
					}

					// Dependent pages are reset after every active-path change that is written
					// back.
					if(_comEditor.ApplicationsPage != null)
					{
						_comEditor.ApplicationsPage.Reset();
					}
					if(_comEditor.UpDownloadPage != null)
					{
						_comEditor.UpDownloadPage.Reset();
					}

					}
					finally
					{
						s_bInUpdate = false;
					}
				}
			}

			RaiseActivePathChanged();
		}

		#endregion

		#region Private Methods

        /// <summary>
        /// Copies the node's scan properties into a LocalScanInfo and stores it with tracking mode
        /// NetworkScan. Nothing happens unless the settings expose ICommunicationSettings5. Target
        /// ID and type are reformatted as in UpdateControlStates: 16#1234ABCD becomes 1234 ABCD,
        /// and 16#1A becomes 26. Any exception while reading the properties abandons the update.
        /// </summary>
        private void UpdateScanInformation(IDeviceObject device, DeviceNetworkNode node)
		{
			if (device != null && node != null)
			{
				ICommunicationSettings5 commSetting = device.CommunicationSettings as ICommunicationSettings5;

				if (commSetting != null)
				{
					LocalScanInfo info = new LocalScanInfo();
					SortedDictionary<string, string> properties = new SortedDictionary<string, string>();
					node.FillPropertyTable(properties);

                    // The device name comes from the settings, not from the node.
                    info.DeviceName = ((ICommunicationSettings2)commSetting).Name;

					// initialize values
					string stDeviceID = string.Empty;
					string stDeviceType = string.Empty;

					try
					{
						if (properties.ContainsKey(Strings.PropertyTargetVendor))
							info.TargetVendor = properties[Strings.PropertyTargetVendor];

						if (properties.ContainsKey(Strings.PropertyTargetVersion))
							info.TargetVersion = properties[Strings.PropertyTargetVersion];

						if (properties.ContainsKey(Strings.PropertyIPAddress))
							info.IPAddressAndPort = properties[Strings.PropertyIPAddress];

						if (properties.ContainsKey(Strings.PropertyTargetName))
							info.TargetName = properties[Strings.PropertyTargetName];

						if (properties.ContainsKey(Strings.PropertyTargetId))
						{
							stDeviceID = properties[Strings.PropertyTargetId];
							if (stDeviceID.Length == 11 && stDeviceID.StartsWith("16#"))
							{
								stDeviceID = stDeviceID.Substring(3);
								stDeviceID = stDeviceID.Insert(4, " ");
							}
						}

						if (properties.ContainsKey(Strings.PropertyTargetType))
						{
							stDeviceType = properties[Strings.PropertyTargetType];
							if (stDeviceType.Length > 3 && stDeviceType.StartsWith("16#"))
							{
								stDeviceType = stDeviceType.Substring(3);

								long lDeviceType = 0;
								if (long.TryParse(stDeviceType, System.Globalization.NumberStyles.HexNumber, null, out lDeviceType))
								{
									stDeviceType = lDeviceType.ToString();
								}
							}
						}
						info.TargetID = stDeviceID;
						info.TargetType = stDeviceType;
					}
					catch (Exception ex)
					{
						Debug.WriteLine(ex.Message);
						return;
					}

					DeviceCommunicationHelper.UpdateScanInfoAndTrackingMode(info, device, DeviceTrackingMode.NetworkScan, false);
				}
			}
		}

		/// <summary>
		/// Stores the store-locally choice. If the settings have no storage location, the box is
		/// forced off; if no device object is available, the click is reverted. s_bInUpdate keeps
		/// these programmatic changes from re-entering.
		/// </summary>
		private void _storeNetworkPathLocallyCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			if (s_bInUpdate)
			{
				return;
			}

			IDeviceObject device = _comEditor.GetDeviceObject(true);
			s_bInUpdate = true;
			try
			{
				if (device != null)
				{
					ICommunicationSettingsWithStorageLocation commSettingsWithStorage = device.CommunicationSettings as ICommunicationSettingsWithStorageLocation;
					if (commSettingsWithStorage != null)
					{
						commSettingsWithStorage.SaveLocally = _storeNetworkPathLocallyCheckBox.Checked;
					}
					else
					{
						_storeNetworkPathLocallyCheckBox.Checked = false;
					}
				}
				else
				{
					_storeNetworkPathLocallyCheckBox.Checked = !_storeNetworkPathLocallyCheckBox.Checked;
				}
			}
			finally
			{
				s_bInUpdate = false;
			}
		}

		/// <summary>
		/// Asks the settings for their name through the generic function interface. An Input
		/// element is sent to GetName, and the text of the result's root element is returned.
		/// Settings without that function yield an empty string.
		/// </summary>
		private string GetDeviceName(IDeviceObject device)
		{
			ICommunicationSettings commSettings = device.CommunicationSettings;
			if (commSettings is IGenericInterfaceExtensionProvider
				&& ((IGenericInterfaceExtensionProvider)commSettings).IsFunctionAvailable("GetName"))
			{
				XmlDocument input = new XmlDocument();
				input.AppendChild(input.CreateElement("Input"));
				XmlDocument output = ((IGenericInterfaceExtensionProvider)commSettings).CallFunction("GetName", input);
				return output.DocumentElement.InnerText;
			}
			return string.Empty;
		}

		/// <summary>
		/// Decides whether a node may become the active device. An explicit user action is refused
		/// while the online device is connected; calls that follow a scan skip that check. A
		/// correct target needs only the OEM safety popup, when configured, to return OK. A wrong
		/// target first needs OK to a prompt, then the popup. Any other image index is refused.
		/// Exceptions from the popup count as acceptance. Without IEngine3, or with a null node,
		/// the result is true.
		/// </summary>
		private bool EnsureSafeOperation(DeviceNetworkNode node, bool bIsCalledImplicitlyAfterNetworkScan)
		{
			if (!bIsCalledImplicitlyAfterNetworkScan && _onldev != null && _onldev.IsConnected)
				return false;

			if (SystemInstances.Engine is IEngine3)
			{
				Form safetyPopup = ((IEngine3)SystemInstances.Engine).OEMCustomization.GetValue("OnlineConnection", "SafetyPopup") as Form;

				if (node != null)
				{
					switch (node.ImageIndex)
					{
						case IMAGE_DEVICE_CORRECT_TARGET:
						case IMAGE_DEVICE_TCP_CORRECT_TARGET:
							if (safetyPopup != null)
							{
								try
								{
									if (safetyPopup.ShowDialog() != DialogResult.OK)
										return false;
								}
								catch { }
							}
							return true;

						case IMAGE_DEVICE_WRONG_TARGET:
						case IMAGE_DEVICE_TCP_WRONG_TARGET:
							if (SystemInstances.Engine.MessageService.Prompt(Strings.PromptWrongTargetID, PromptChoice.OKCancel, PromptResult.OK) == PromptResult.OK)
							{
								if (safetyPopup != null)
								{
									try
									{
										if (safetyPopup.ShowDialog() != DialogResult.OK)
											return false;
									}
									catch { }
								}
								return true;
							}
							return false;

						default:
							return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Chooses the driver for a default gateway. When exactly one ICustomGatewaySelector plugin
		/// exists, its driver is used, with its name when that is not null; exceptions from the
		/// selector are ignored. Otherwise the first driver named TCP/IP is returned under the name
		/// Gateway-1, or null when there is none.
		/// </summary>
		private IGatewayDriver GetGatewayDriverToUse(out string stGatewayName)
		{
			stGatewayName = "Gateway-1";
			IGatewayDriver[] drivers = SystemInstances.OnlineMgr.GetGatewayDrivers();

			List<Guid> selectorTypes = new List<Guid>(ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(ICustomGatewaySelector).FullName, (VersionConstraint)null));
			if (selectorTypes != null && selectorTypes.Count == 1)
			{
				ICustomGatewaySelector selector = ComponentManager.Singleton.InstanceFactory.CreateInstance(selectorTypes[0], (VersionConstraint)null) as ICustomGatewaySelector;
				try
				{
					string stCustomName = string.Empty;
					IGatewayDriver customDriver = selector.GetCustomGatewayDriver(drivers, ref stCustomName);
					if (customDriver != null)
					{
						if (stCustomName != null)
							stGatewayName = stCustomName;
						return customDriver;
					}
				}
				catch { }
			}

			foreach (IGatewayDriver gatewayDriver in drivers)
			{
				if (gatewayDriver.Name == "TCP/IP")
					return gatewayDriver;
			}
			return null;
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// Runs only while the page is visible and after Reload has created the model.
		/// </summary>
		private void _updateTimer_Tick(object sender, EventArgs e)
		{
			if ( this.Visible && _networkModel != null )
			{
				_networkModel.UpdateOnlineState();
			}
		}

		/// <summary>
		/// Selects the node whose path was typed. If no node matches, UpdateControlStates rewrites
		/// the combo text with the path of the current selection.
		/// </summary>
		private void _networkPathComboBox_AcceptEdit(object sender, EventArgs e)
		{
			if (!SelectNetworkPath(_networkPathComboBox.Text))
				UpdateControlStates();

			_networkPathTreeTableView.Focus();
		}

		private void _networkPathComboBox_CancelEdit(object sender, EventArgs e)
		{
			// reload network path text
			UpdateControlStates();

			_networkPathTreeTableView.Focus();
		}

		private void _networkPathComboBox_SelectionChangeCommitted(object sender, EventArgs e)
		{
			if (!SelectNetworkPath(_networkPathComboBox.Text))
				UpdateControlStates();
			_networkPathTreeTableView.Focus();
		}

		private void _networkPathTreeTableView_SelectionChanged(object sender, EventArgs e)
		{
			UpdateControlStates();
		}

		/// <summary>
		/// A double click starts a scan from a gateway row and activates a device row after
		/// EnsureSafeOperation. Other model node types fail the cast, and that exception is
		/// swallowed along with any other error.
		/// </summary>
		private void _networkPathTreeTableView_DoubleClick(object sender, EventArgs e)
		{
			int nColumn = -1;
			try
			{
				TreeTableViewNode viewNode = _networkPathTreeTableView.GetFocusedNode(out nColumn);
				if (viewNode != null)
				{
					ITreeTableNode modelNode = _networkPathTreeTableView.GetModelNode(viewNode);
					if (modelNode is GatewayNetworkNode)
					{
						ScanNetwork((GatewayNetworkNode)modelNode);
					}
					else if (EnsureSafeOperation((DeviceNetworkNode)modelNode, false))
					{
						_networkModel.ActiveDeviceNode = (DeviceNetworkNode)modelNode;
					}
				}
			}
			catch { }
		}

		private void _networkPathTreeTableView_MouseUp(object sender, MouseEventArgs e)
		{
			// Suppresses the standard commands while the context menu is shown, so
			// CanExecuteStandardCommand refuses delete meanwhile. The flag is cleared after
			// DisplayContextMenu returns.
			if (!_bSuppressStandardCommands && e.Button == MouseButtons.Right)
			{
				_bSuppressStandardCommands = true;
				SystemInstances.Engine.Frame.DisplayContextMenu(Guid.Empty, (Guid[])null, (ContextMenuFilterCallback)null, _networkPathTreeTableView, new System.Drawing.Point(e.X + 2, e.Y + 2));
				_bSuppressStandardCommands = false;
			}
		}

		/// <summary>
		/// Adds a placeholder node with an unresolved address and the given name. It goes under the
		/// selected gateway, or under the gateway of the selected device. A name scan then starts,
		/// and it replaces the placeholder when the target answers.
		/// </summary>
		private void AddDeviceByName(string stName)
		{
			GatewayNetworkNode gw = null;
			
			Debug.Assert (SelectedNetworkNode != null);
			if (SelectedNetworkNode is GatewayNetworkNode)
				gw = (GatewayNetworkNode)SelectedNetworkNode;
			else
				gw = NetworkModelHelper.GetGatewayNode(SelectedNetworkNode);

			if (gw != null)
			{
				IDeviceAddress addr = gw.Gateway.Driver.CreateDeviceAddress(AddressMode.UNRESOLVED_ADDRESS);

				IDeviceAddress addrResolved = gw.Gateway.Driver.CreateDeviceAddress();
				ITargetDescription devDesc = SystemInstances.OnlineMgr.CreateTargetDescription(addr, addrResolved, stName);

                SelectedNetworkNode = _networkModel.AddDevice(gw, devDesc);
                ScanForDeviceByName();
			}
		}

		/// <summary>
		/// Adds a device by system address. After the address is validated, the page connects to
		/// read the node name the target reports. When no name can be read, the node gets the
		/// Strings.NewDevice name and a resolve by address follows. If the connection fails, a node
		/// with that name is still added, so the address is kept in the tree.
		/// </summary>
		private void AddDeviceBySystemAddress(string stSystemAddress)
		{
			GatewayNetworkNode gw = null;
			
			Debug.Assert (SelectedNetworkNode != null);
			if (SelectedNetworkNode is GatewayNetworkNode)
				gw = (GatewayNetworkNode)SelectedNetworkNode;
			else
				gw = NetworkModelHelper.GetGatewayNode(SelectedNetworkNode);

			if (gw != null)
			{
				IDeviceAddress addr = gw.Gateway.Driver.CreateDeviceAddress(stSystemAddress);

				if (!DeviceAddressHandler.CheckIfValidAddressForConnection(addr))
				{
					SystemInstances.Engine.MessageService.Error(Strings.InvalidAddressSpecification);
					return;
				}

				// set start address
				IOnlineDevice5 onldev = (IOnlineDevice5)SystemInstances.OnlineMgr.CreateOnlineDevice(gw.Name, addr);
				try
				{
					try{
						Cursor = Cursors.WaitCursor;
						onldev.Connect();
						Cursor = Cursors.Default;

						// add default device
						string stName = ConfigHelper.ReadConfigString(onldev, "SysTarget", "NodeName");

						if (stName == null)
							stName = Strings.NewDevice;

						IDeviceAddress addrResolved = gw.Gateway.Driver.CreateDeviceAddress();
						ITargetDescription devDesc = SystemInstances.OnlineMgr.CreateTargetDescription(addr, addrResolved, stName);

						DeviceNetworkNode node = _networkModel.AddDevice(gw, devDesc);

						// AddDevice returns null for an address that is already present, so the
						// existing node is selected instead.
						if (node == null)
							node = _networkModel.FindDevice (gw.Gateway.GatewayGuid, stSystemAddress);

						SelectedNetworkNode = node;
						onldev.Disconnect();

						//rescan then
						if (stName == Strings.NewDevice)
							ScanForDeviceByAddress();
					}
					catch
					{
						Cursor = Cursors.Default;
						SystemInstances.Engine.MessageService.Error(Strings.Info_NoDeviceResponding);
						try {
							IDeviceAddress addrResolved = gw.Gateway.Driver.CreateDeviceAddress();
							ITargetDescription devDesc = SystemInstances.OnlineMgr.CreateTargetDescription(addr, addrResolved, Strings.NewDevice);
							SelectedNetworkNode = _networkModel.AddDevice(gw, devDesc);
						} catch (Exception ex){
							SystemInstances.Engine.MessageService.Error(ex.Message);
						}
					}
				}
				finally
				{                    
                        // Disconnects whenever the connection is still open, including after the
                        // errors handled above.
                        if (onldev != null && onldev.IsConnected)
                            onldev.Disconnect();
				}
			}
		}

		/// <summary>
		/// Starts a TCPB block driver resolve for an IP address and port. Nothing starts while
		/// another request is pending, because _nodeResolverInfo must be null. The answer arrives
		/// in DeviceCallbackResolveBlkDrvAddr and completion in ResolveBlkDrvAddrComplete. If
		/// starting throws, the request is dropped again.
		/// </summary>
		private void AddDeviceByTcpIPAddress(IPAddress ipaddress, ushort usPort)
		{
			GatewayNetworkNode gw = null;
			
			Debug.Assert (SelectedNetworkNode != null);
			if (SelectedNetworkNode is GatewayNetworkNode)
				gw = (GatewayNetworkNode)SelectedNetworkNode;
			else
				gw = NetworkModelHelper.GetGatewayNode(SelectedNetworkNode);

			if (gw != null && _nodeResolverInfo == null)
			{
				try
				{
					_comEditor.TrackGatewayStartScan(gw.Gateway.GatewayGuid, false);

					_nodeResolverInfo = new NodeResolverInfo (ipaddress, usPort, BlockDriverType.TCPB, 0, string.Empty, null, false);

					gw.BeginResolveBlkDrvAddr(BlockDriverType.TCPB,
						0,
						TCP_ADDRESS_BIT_LENGTH,
						GetIPAddressAndPortBytes(ipaddress, usPort),
						new DeviceCallbackHandler(DeviceCallbackResolveBlkDrvAddr),
						new AsyncCallback(ResolveBlkDrvAddrComplete),
                        gw);

					// Refreshes the gateway row in the tree.
					_networkModel.RaiseChanged(new TreeTableModelEventArgs(gw.Parent, gw.Parent.GetIndex(gw), gw));
					UpdateControlStates();
				}
				catch (Exception ex)
				{
					_nodeResolverInfo = null;
					SystemInstances.Engine.MessageService.Error(ex.Message);
				}
			}
		}

        /// <summary>
        /// Builds the 6-byte address that is passed with TCP_ADDRESS_BIT_LENGTH: port high byte,
        /// port low byte, then the first four bytes of the IP address. Port 1217 is 0x04C1, giving
        /// bytes 4 and 193. Errors are swallowed, so a failed conversion returns the array as far
        /// as it was filled, with zeros in the rest.
        /// </summary>
        internal static byte[] GetIPAddressAndPortBytes(IPAddress ipaddress, ushort usPort)
        {
            byte[] abyIpAddress = new byte[6];
            byte[] aIpAddressBytes;

            int i;

            // prepare strings for transmitting internal address
            // byte[]: [0]-[1] = port number, [2]-[5] = ip address
            try
            {
                aIpAddressBytes = ipaddress.GetAddressBytes();
                abyIpAddress[0] = (byte)(usPort >> 8);
                abyIpAddress[1] = (byte)(usPort);

                for (i = 2; i < 6; ++i)
                {
                    abyIpAddress[i] = aIpAddressBytes[i - 2];
                }
            }
            catch
            {
            }

            return abyIpAddress;
        }

		/// <summary>
		/// Writes the node's new name into the target and rebuilds the tree node. The page connects
		/// through a temporary online device. With bForceName the name is written directly;
		/// otherwise only after the user agrees to overwrite a different name. The target is
		/// disconnected before the result is checked.
		/// </summary>
		internal bool ConnectForChangingDeviceName(bool bForceName)
		{
			const ushort ERR_CONFIG_FORBIDDEN = 0xFF7F;

			GatewayNetworkNode gw = null;
			ushort usResult = 0;

			DeviceNetworkNode node = (DeviceNetworkNode)SelectedNetworkNode;
			if (node == null)
				return false;

			if (node.DeviceAddress == null)
				return false;

			// Read before the node is removed, so the replacement can be reactivated.
			bool bActive = node.Active;

			// just for style, node is not null for sure ...
			gw = NetworkModelHelper.GetGatewayNode(node);
			if (gw == null)
			{
				SystemInstances.Engine.MessageService.Error(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RenamingDeviceFailed"));
				return false;
			}

			IOnlineDevice5 onldev = (IOnlineDevice5)SystemInstances.OnlineMgr.CreateOnlineDevice(gw.Name, node.DeviceAddress);
			if (onldev != null)
			{
				IDeviceAddress addr = onldev.GetDeviceAddressInUse();

				if (!DeviceAddressHandler.CheckIfValidAddressForConnection(addr))
				{
					SystemInstances.Engine.MessageService.Error(Strings.InvalidAddressSpecification);
					return false;
				}

				// connect to target
				try
				{
					Cursor = Cursors.WaitCursor;
					onldev.Connect();
					Cursor = Cursors.Default;
				}
				catch
				{
					SystemInstances.Engine.MessageService.Error(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RenamingDeviceFailed") +
						" " + SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ErrNoConnection"));
					Cursor = Cursors.Default;
					return false;
				}

				if (onldev.IsConnected)
				{
					try
					{
					// set new device name
					if (bForceName)
					{
						usResult = ConfigHelper.WriteConfigString(onldev, "SysTarget", "NodeName", node.NewName);
					}
					else
					{
						string stDevInfoName;
						stDevInfoName = ConfigHelper.ReadConfigString(onldev, "SysTarget", "NodeName");
						if (stDevInfoName != null && !stDevInfoName.Equals(node.NewName))
						{
							PromptResult pr;
							pr = SystemInstances.Engine.MessageService.Prompt(Strings.DeviceNameIsDifferent, PromptChoice.YesNo, PromptResult.Yes);
							if (pr == PromptResult.Yes)
							{
								usResult = ConfigHelper.WriteConfigString(onldev, "SysTarget", "NodeName", node.NewName);
							}
						}
					}

					}
					finally
					{
						// disconnect from target
						onldev.Disconnect();
					}

					// A zero result also covers the cases where nothing was written, such as equal
					// names or a No answer, so those rebuild the node as well. The replacement is
					// reactivated when the old node was active. The name and scan information then
					// go to the device object unless the path is stored locally.
					if (usResult == 0)
					{
						GatewayNetworkNode gwNode = NetworkModelHelper.GetGatewayNode(node);
						if (gwNode == null)
							return false;

						try
						{
							ITargetDescription2 devDesc = CreateNewTargetDescription(gwNode, node);
							_networkModel.RemoveDevice(node);
							SelectedNetworkNode = _networkModel.AddDevice(gwNode, devDesc);

							if (bActive)
							{
								_networkModel.SetActiveDevice((DeviceNetworkNode)SelectedNetworkNode, true, true);
								if (!_storeNetworkPathLocallyCheckBox.Checked)
								{
									IDeviceObject device = _comEditor.GetDeviceObject(true);
									if (device != null)
									{
										SetDeviceNameToDeviceObject(device, node.NewName);
										UpdateScanInformation(device, node);
									}
								}
							}
							return true;
						}
						catch
						{
							SystemInstances.Engine.MessageService.Error(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RenamingSuccessUpdateManually"));
							return false;
						}
					}

					// Nonzero results are split into the config-forbidden code and any other
					// failure, to choose the message shown.
					if (usResult == ERR_CONFIG_FORBIDDEN)
					{
						// was not able to write device name
						SystemInstances.Engine.MessageService.Error(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RenamingDeviceNotSupported"));
					}
					else
					{
						SystemInstances.Engine.MessageService.Error(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RenamingDeviceFailed"));
					}
				}
			}
			return false;
		}

        /// <summary>
        /// Builds a description for the renamed node from its address. With IOnlineManager3 and a
        /// known identification, type, ID, version, type name and vendor are kept. Otherwise only
        /// the address and the new name are set.
        /// </summary>
        private ITargetDescription2 CreateNewTargetDescription(GatewayNetworkNode gw, DeviceNetworkNode node)
        {
            ITargetDescription2 devDesc = null;

            IDeviceAddress deviceAddress;
            deviceAddress = gw.Gateway.Driver.CreateDeviceAddress(node.GetNodeAddress());

            IDeviceAddress resolvedAddr;
            resolvedAddr = gw.Gateway.Driver.CreateDeviceAddress();

            if (SystemInstances.OnlineMgr is IOnlineManager3)
            {
                IOnlineManager3 onlMgr = (IOnlineManager3)SystemInstances.OnlineMgr;
                ITargetDescription2 devDescBefore = node.DeviceDescription;

                // do we have a correct device description for this new target?
                // try to reflect a scan through ICommunicationSettings5
                if (devDescBefore.Ident != null)
                    devDesc = onlMgr.CreateTargetDescription2(deviceAddress, resolvedAddr, (uint)devDescBefore.Ident.Type, (uint)devDescBefore.Ident.Id, (uint)devDescBefore.Ident.Version, node.NewName, devDescBefore.TypeName, devDescBefore.VendorName);
            }

            if (devDesc == null)
                devDesc = (ITargetDescription2)SystemInstances.OnlineMgr.CreateTargetDescription(deviceAddress, resolvedAddr, node.NewName);

            return devDesc;
        }

        /// <summary>
        /// Sends the name to the settings' SetName function as an Input element with a value child
        /// holding the text. Returns true also when the function is not available, and false only
        /// for a null device or an exception.
        /// </summary>
        private bool SetDeviceNameToDeviceObject(IDeviceObject device, string stName)
        {
            if (device != null)
            {
                try
                {
                    if (device.CommunicationSettings is IGenericInterfaceExtensionProvider
                        && ((IGenericInterfaceExtensionProvider)device.CommunicationSettings).IsFunctionAvailable("SetName"))
                    {
                        XmlDocument input = new XmlDocument();
                        input.AppendChild(input.CreateElement("Input"));
                        input.DocumentElement.AppendChild(input.CreateElement("value"));
                        input.DocumentElement["value"].InnerText = stName;
                        ((IGenericInterfaceExtensionProvider)device.CommunicationSettings).CallFunction("SetName", input);
                    }
                    return true;
                }
                catch { }
            }
            return false;
        }

		private void _addGatewayButton_Click(object sender, EventArgs e)
		{
			AddGateway();
		}

		private void _addDeviceButton_Click(object sender, EventArgs e)
		{
			AddDevice();
		}

		private void _setActivePathButton_Click(object sender, EventArgs e)
		{
			DeviceNetworkNode node = SelectedNetworkNode as DeviceNetworkNode;
			if (node != null && EnsureSafeOperation(node, false))
			{
				_networkModel.ActiveDeviceNode = node;
			}
		}

		/// <summary>
		/// For a node, reports the scan state of the node itself when it is a gateway, otherwise
		/// that of its gateway; a node without a gateway reports false. For null, reports whether
		/// any top-level gateway is scanning.
		/// </summary>
		internal bool IsScanInProgress(NetworkNode node)
		{
			// only check, if device/network node has a gateway node as a parent
			if (node != null)
			{
				if(node is GatewayNetworkNode)
					return ((GatewayNetworkNode)node).NetworkScanInProgress;

				node = NetworkModelHelper.GetGatewayNode(node);

				if (node != null)
					return ((GatewayNetworkNode)node).NetworkScanInProgress;
			}
			else
			{
				for (int i = 0; i < _networkModel.Sentinel.ChildCount; i++)
				{
					try
					{
						GatewayNetworkNode gwnode = _networkModel.Sentinel.GetChild(i) as GatewayNetworkNode;
						if (gwnode != null)
						{
							if (gwnode.NetworkScanInProgress)
								return true;
						}
					}
					catch { }
				}
			}
			return false;
		}

		/// <summary>
		/// Deletes the selected node. A gateway that is scanning is removed only after the user
		/// answers Yes; the default answer is No. A gateway leaves both the update list and the
		/// model.
		/// </summary>
		internal void DeleteSelectedDevice()
		{
			NetworkNode node = SelectedNetworkNode;

			if (node != null)
			{
				// remove gateway from gateway list and network model
				if (node is GatewayNetworkNode)
				{
					if (((GatewayNetworkNode)node).NetworkScanInProgress)
					{
						if (SystemInstances.Engine.MessageService.Prompt(Strings.ErrorScanInProgressDeleteAnyway, 
							PromptChoice.YesNo, PromptResult.No) ==  PromptResult.Yes)
						{
							_gatewayUpdateItemList.Remove((GatewayNetworkNode) node);
							_networkModel.RemoveGateway((GatewayNetworkNode) node);
						}
					}
					else
					{
						_gatewayUpdateItemList.Remove((GatewayNetworkNode) node);
						_networkModel.RemoveGateway((GatewayNetworkNode) node);
					}
				}
				// remove device from gateway node and network model
				else if (node is DeviceNetworkNode)
				{
					_networkModel.RemoveDevice((DeviceNetworkNode) node);
				}
			}
		}

		/// <summary>
		/// Edits the selected gateway in a dialog. After OK, the node returned by the form is
		/// selected and its row refreshed.
		/// </summary>
		internal void EditGateway()
		{
			NetworkNode node = SelectedNetworkNode;

			if (node is GatewayNetworkNode)
			{
				GatewayForm gatewayForm = new GatewayForm();
				gatewayForm.Initialize(_networkModel, (GatewayNetworkNode) node);
				if (gatewayForm.ShowDialog(this) == DialogResult.OK)
				{
					SelectedNetworkNode = gatewayForm.GatewayNetworkNode;
					_networkModel.RaiseChanged(
						new TreeTableModelEventArgs(gatewayForm.GatewayNetworkNode.Parent, 
						gatewayForm.GatewayNetworkNode.Parent.GetIndex(gatewayForm.GatewayNetworkNode), gatewayForm.GatewayNetworkNode));
				}
			}
		}

		internal void AddGateway()
		{
			GatewayForm gatewayForm = new GatewayForm();
			gatewayForm.Initialize(_networkModel, null);
			if (gatewayForm.ShowDialog(this) == DialogResult.OK)
			{
				SelectedNetworkNode = gatewayForm.GatewayNetworkNode;
			}
		}

		/// <summary>
		/// Acts on the tracking mode chosen in the dialog: add by name, by system address, or by
		/// TCP address and port. Exceptions from these are shown as errors.
		/// </summary>
		internal void AddDevice()
		{
			AddDeviceForm addDeviceForm = new AddDeviceForm(this);
			addDeviceForm.Initialize (_networkModel, SelectedNetworkNode);
			if (addDeviceForm.ShowDialog(this) == DialogResult.OK)
			{
				try
				{
					if (addDeviceForm.TrackingMode == DeviceTrackingMode.PlcLogicExpression)
					{
						// device name
						AddDeviceByName(addDeviceForm.DeviceName);
					}
					else if (addDeviceForm.TrackingMode == DeviceTrackingMode.SystemScan)
					{
						// system address
						AddDeviceBySystemAddress(addDeviceForm.SystemAddress);
					}
					else if (addDeviceForm.TrackingMode == DeviceTrackingMode.TCPB_Scan)
					{
						// TCP address and port numer
						AddDeviceByTcpIPAddress(addDeviceForm.IpAddress, addDeviceForm.PortNumber);
					}
					else if (addDeviceForm.TrackingMode == DeviceTrackingMode.IPAddressScan)
					{
						// IP address of target to track
						ushort stPortNumber = addDeviceForm.PortNumber;
						IPAddress stIpAddress = addDeviceForm.IpAddress;
					}

					UpdateControlStates();
				}
				catch (Exception ex)
				{
					SystemInstances.Engine.MessageService.Error(ex.Message);
				}
			}
		}

		/// <summary>
		/// Prepares and starts a scan for the active path. The filter is set to ID-and-type under
		/// s_bInUpdate, so the change is not stored and the model is not refiltered here. A default
		/// gateway is created when the tree has no top-level node. The first top-level gateway is
		/// then scanned unless it is already scanning. Errors are shown with a Wizard prefix.
		/// </summary>
		public void TriggerActivePathWizard()
		{
			s_bInUpdate = true;
			CommSettingFilter = CommSettingFilterEnum.IdentTargetIdCompareAndTypeCompare;
			s_bInUpdate = false;

			try
			{
				if (_networkModel.Sentinel.ChildCount == 0)
				{
					string stGatewayName = "Gateway-1";
					IGatewayDriver driver = GetGatewayDriverToUse(out stGatewayName);
					GatewayDriverItem driverItem = new GatewayDriverItem(driver);
					driverItem.Params = driver.CreateParams();
					_networkModel.AddGateway(stGatewayName, driverItem.Driver.DriverGuid, driverItem.Params);
				}

				if (_networkModel.Sentinel.ChildCount > 0)
				{
					GatewayNetworkNode gwNode = _networkModel.Sentinel.GetChild(0) as GatewayNetworkNode;
					if (gwNode != null && !gwNode.NetworkScanInProgress)
					{
						ScanNetwork(gwNode);
					}
				}
			}
			catch (Exception ex)
			{
				SystemInstances.Engine.MessageService.Error("Wizard " + Strings.Error + ": " + ex.Message);
			}
		}

        #region Scanning For Devices

        /// <summary>
        /// Resolves a gateway-level address synchronously for the selected gateway, with a RAW
        /// block driver request built from gwScanInfo. The call blocks until the scan ends or
        /// GatewayCallbackResolveBlkDrvAddr stores an address. It returns _deviceAddressToUse,
        /// which is reset to null only when the request actually starts.
        /// </summary>
        internal IDeviceAddress ScanForGatewayByIpAddressSyncronously(NodeResolverInfo gwScanInfo)
        {
            if (SelectedNetworkNode is GatewayNetworkNode)
            {
                GatewayNetworkNode gwnode = SelectedNetworkNode as GatewayNetworkNode;
                gwnode.ResolverInfo = gwScanInfo;

                try
                {
                    if (gwnode != null)
                    {
                        if (!gwnode.NetworkScanInProgress)
                        {
                            if (gwnode.ResolverInfo != null)
                            {
                                _comEditor.TrackGatewayStartScan(gwnode.Gateway.GatewayGuid, false);
                                _deviceAddressToUse = null;

                                try
                                {
                                    gwnode.BeginResolveBlkDrvAddr(BlockDriverType.RAW,
                                        (byte)gwnode.ResolverInfo.BlockDriverFlags,
                                        TCP_ADDRESS_BIT_LENGTH,
                                        GetIPAddressAndPortBytes(gwnode.ResolverInfo.IP, gwnode.ResolverInfo.Port),
                                        new DeviceCallbackHandler(GatewayCallbackResolveBlkDrvAddr),
                                        new AsyncCallback(ResolveBlkDrvAddrComplete),
                                        gwnode);
                                }
                                catch (Exception ex)
                                {
                                    SystemInstances.Engine.MessageService.Error(ex.Message);
                                }

                                UpdateControlStates();
                                // Application.DoEvents keeps the UI responsive during the wait,
                                // polling every 100 ms. Other handlers, including user actions on
                                // this page, can run inside this loop.
                                while (gwnode.NetworkScanInProgress)
                                {
                                    Application.DoEvents();
                                    Thread.Sleep(100);
                                    if (_deviceAddressToUse != null)
                                        break;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    SystemInstances.Engine.MessageService.Error(ex.ToString());
                }
            }
            return _deviceAddressToUse;
        }

        /// <summary>
        /// Stores the answer's address for the waiting loop and clears any pending resolve request.
        /// </summary>
        private void GatewayCallbackResolveBlkDrvAddr(ITargetDescription devDesc, GatewayNetworkNode gwNode)
        {
            if (IsDisposed)
                return;

            _deviceAddressToUse = devDesc.Address;
            _comEditor.TrackGatewayDeviceFound(gwNode.Gateway.GatewayGuid);

            _nodeResolverInfo = null;
        }


        /// <summary>
        /// Used if the user wants to scan for devices by ip-address
        /// </summary>
		internal void ScanForDeviceByIpAddress()
		{
			// Re-resolves the selected TCPB device node. The node is marked as ping-failed and
			// redrawn. A request carrying its name, address and active flag is stored for
			// DeviceCallbackResolveBlkDrvAddr. Nothing starts while the gateway is scanning or
			// when the node has no resolver information.
			if (SelectedNetworkNode is DeviceNetworkNode)
			{
				DeviceNetworkNode devnode = (DeviceNetworkNode)SelectedNetworkNode;
				GatewayNetworkNode gwnode = NetworkModelHelper.GetGatewayNode(devnode);

				try
				{
					if (gwnode != null)
					{
						if (!gwnode.NetworkScanInProgress)
						{
							if(devnode != null)
							{
								if (devnode.ResolverInfo != null)
								{
									if (devnode.ResolverInfo.BlockDriver == BlockDriverType.TCPB)
									{
										_comEditor.TrackGatewayStartScan(gwnode.Gateway.GatewayGuid, false);
										devnode.PingFailed = true;
										_nodeResolverInfo = new NodeResolverInfo(devnode.ResolverInfo.IP, 
                                            devnode.ResolverInfo.Port, 
                                            devnode.ResolverInfo.BlockDriver, 
                                            0, 
                                            devnode.Name, 
                                            devnode.DeviceAddress, 
                                            devnode.Active);

										TreeTableViewNode node = _networkPathTreeTableView.GetViewNode(devnode);
										node.CellValues[0] = devnode.GetNodeData();

										try
										{
                                            gwnode.BeginResolveBlkDrvAddr(BlockDriverType.TCPB,
                                                0,
                                                TCP_ADDRESS_BIT_LENGTH,
                                                GetIPAddressAndPortBytes(devnode.ResolverInfo.IP, devnode.ResolverInfo.Port),
                                                new DeviceCallbackHandler(DeviceCallbackResolveBlkDrvAddr),
                                                new AsyncCallback(ResolveBlkDrvAddrComplete),
                                                gwnode);
										}
										catch (Exception ex)
										{
											SystemInstances.Engine.MessageService.Error(ex.Message);
										}
                                       
										_networkModel.RaiseChanged(new TreeTableModelEventArgs(gwnode.Parent, gwnode.Parent.GetIndex(gwnode), gwnode));
										UpdateControlStates();
									}
								}
							}
						}
					}
				}
				catch(Exception ex)
				{
					SystemInstances.Engine.MessageService.Error(ex.ToString());
				}
			}
		}

        /// <summary>
        /// Used if the user wants to scan for devices by address
        /// </summary>
        internal void ScanForDeviceByAddress()
        {
            // Counterpart for every block driver other than TCPB. The node's address is resolved
            // through BeginResolveAddress, and DeviceCallbackResolveAddress receives the answer.
            if (SelectedNetworkNode is DeviceNetworkNode)
            {
                DeviceNetworkNode devnode = (DeviceNetworkNode)SelectedNetworkNode;
                GatewayNetworkNode gwnode = NetworkModelHelper.GetGatewayNode(devnode);

                try
                {
                    if (gwnode != null)
                    {
                        if (!gwnode.NetworkScanInProgress)
                        {
                            if (devnode != null)
                            {
                                if (devnode.ResolverInfo != null)
                                {
                                    if (devnode.ResolverInfo.BlockDriver != BlockDriverType.TCPB)
                                    {
                                        _comEditor.TrackGatewayStartScan(gwnode.Gateway.GatewayGuid, false);
                                        devnode.PingFailed = true;
                                        _nodeResolverInfo = new NodeResolverInfo(devnode.ResolverInfo.IP, 
                                            devnode.ResolverInfo.Port, 
                                            devnode.ResolverInfo.BlockDriver, 
                                            0, 
                                            devnode.Name, 
                                            devnode.DeviceAddress, 
                                            devnode.Active);

                                        TreeTableViewNode node = _networkPathTreeTableView.GetViewNode(devnode);
                                        node.CellValues[0] = devnode.GetNodeData();

                                        try
                                        {
                                            byte[] abyDeviceAddress = new byte[32];
                                            int nIdx;
                                            string remainingAddress;

                                            int componentEnd = -1;
                                            int componentValue = -1;

                                            byte n = 0;

                                            // The address text is split at dots, and each part is
                                            // read as a 16-bit hex value stored high byte first.
                                            // For 0010.00A3 the bytes are 00 10 00 A3 and the loop
                                            // breaks with n = 1; the increment then gives n = 2,
                                            // the number of parts. A part longer than four hex
                                            // digits throws, and the catch below reports it.
                                            remainingAddress = devnode.DeviceAddress.ToString();
                                            for (n = 0; n < 15; ++n)
                                            {
                                                if (remainingAddress.Contains("."))
                                                    componentEnd = remainingAddress.IndexOf(".");
                                                else
                                                    componentEnd = remainingAddress.Length;

                                                componentValue = Convert.ToUInt16(remainingAddress.Substring(0, componentEnd), 16);
                                                abyDeviceAddress[2 * n] = (byte)(componentValue >> 8);
                                                abyDeviceAddress[2 * n + 1] = (byte)(componentValue);


                                                if (componentEnd >= remainingAddress.Length)
                                                    break;

                                                remainingAddress = remainingAddress.Substring(componentEnd + 1);
                                                
                                            }
                                            ++n;

                                            gwnode.BeginResolveAddress(n,
                                                abyDeviceAddress,
                                                new DeviceCallbackHandler(DeviceCallbackResolveAddress),
                                                new AsyncCallback(ResolveAddrComplete),
                                                gwnode);
                                        }
                                        catch (Exception ex)
                                        {
                                            SystemInstances.Engine.MessageService.Error(ex.Message);
                                        }

                                        _networkModel.RaiseChanged(new TreeTableModelEventArgs(gwnode.Parent, gwnode.Parent.GetIndex(gwnode), gwnode));
                                        UpdateControlStates();
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    SystemInstances.Engine.MessageService.Error(ex.ToString());
                }
            }
        }


        /// <summary>
        /// Used if the user wants to scan for devices by name
        /// </summary>
        internal void ScanForDeviceByName()
        {
            // Starts a network scan that looks only for the selected node's name. Answers go to
            // DeviceCallbackResolveName and completion to ScanComplete. The identification to
            // match is filled only when the filter compares ID or type, and stays null if the
            // device object cannot be read.
            if (SelectedNetworkNode is DeviceNetworkNode)
            {
                DeviceNetworkNode devnode = (DeviceNetworkNode)SelectedNetworkNode;
                GatewayNetworkNode gwnode = NetworkModelHelper.GetGatewayNode(devnode);

                try
                {
                    if (gwnode != null)
                    {
                        if (!gwnode.NetworkScanInProgress)
                        {
							_deviceIdentToMatch = null;

							_comEditor.TrackGatewayStartScan(gwnode.Gateway.GatewayGuid, false);

							if (CommSettingFilter == CommSettingFilterEnum.IdentTargetIdCompareAndTypeCompare
								|| CommSettingFilter == CommSettingFilterEnum.IdentTargetTypeCompare)
							{

								try
								{
									IDeviceObject device = _comEditor.GetDeviceObject(false);
									long deviceID = 0;
									if (device != null)
									{
										deviceID = Convert.ToInt64(DeviceCommunicationHelper.GetDeviceID(device), 16);

										_deviceIdentToMatch = new DeviceIdentification(
											device.DeviceIdentification.Type,
											deviceID,
											0);

									}
								}
								catch
								{
								}
							}

                            _nodeResolverInfo = new NodeResolverInfo(devnode.Name, devnode.DeviceAddress, devnode.Active);
							IAsyncResult ar = gwnode.BeginNetworkScan(
                                new DeviceCallbackHandler(DeviceCallbackResolveName),
                                new AsyncCallback(ScanComplete),
                                gwnode);

                            // A scan that finished at once is ended here; otherwise the gateway
                            // row is refreshed.
                            if (ar.CompletedSynchronously)
                                gwnode.EndNetworkScan(ar);
                            else
                                _networkModel.RaiseChanged(new TreeTableModelEventArgs(gwnode.Parent, gwnode.Parent.GetIndex(gwnode), gwnode));

                            UpdateControlStates();
                        }
                    }
                }
                catch (Exception ex)
                {
                    SystemInstances.Engine.MessageService.Error(ex.ToString());
                }
            }
        }

        #endregion

		/// <summary>
		/// Opens the rename dialog for a device node. Returns the new name only when it differs
		/// from the old one and the node's address is resolved; otherwise returns an empty string.
		/// </summary>
		internal string ChangeDeviceName()
		{
			string stReturn = String.Empty;

			NetworkNode node = SelectedNetworkNode;

			if (node is DeviceNetworkNode)
			{
				ChangeDeviceNameForm changeDeviceNameForm = new ChangeDeviceNameForm();
				changeDeviceNameForm.Initialize((NetworkNode)node);
				if (changeDeviceNameForm.ShowDialog(this) == DialogResult.OK)
				{
					try
					{
						SelectedNetworkNode = changeDeviceNameForm.NetworkNode;

						// No target is connected, change new name to prevent confusion later.
						if (changeDeviceNameForm.NetworkNode.NewName != node.Name
							&& changeDeviceNameForm.NetworkNode.GetNodeAddress() != AddressMode.UNRESOLVED_ADDRESS)
						{
							stReturn = changeDeviceNameForm.NetworkNode.NewName;
						}
					}
					catch
					{
						SystemInstances.Engine.MessageService.Information(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RenamingNotPossible"));
					}
				}
			}
			return stReturn;
		}

        #region Gateway and Device configuration

        /// <summary>
        /// Shows the configuration dialog for the selected gateway. The wait cursor set before the
        /// dialog is reset in finally, also when the dialog throws.
        /// </summary>
        internal void ConnectGateway()
		{
			NetworkNode node = SelectedNetworkNode;

			try
			{
				if (node is GatewayNetworkNode)
				{
					GatewayConfig.GatewayConfigForm gatewayConfigForm = new GatewayConfig.GatewayConfigForm();
					gatewayConfigForm.Initialize(_networkModel, (GatewayNetworkNode)node);

					this.Cursor = Cursors.WaitCursor;
					gatewayConfigForm.ShowDialog(this);
				}

			}
			catch (Exception ex)
			{
                SystemInstances.Engine.MessageService.Error(
                    String.Format(GatewayConfig.Res.ExceptionUnexpected, ex.Message));
            }
			finally
			{
				this.Cursor = Cursors.Default;
			}

		}
        #endregion

        /// <summary>
        /// Same activation rule as the set-active-path button: a device node that passes
        /// EnsureSafeOperation.
        /// </summary>
        internal void SetActivePath()
		{
			NetworkNode node = SelectedNetworkNode;
			if (node is DeviceNetworkNode)
			{
				if (EnsureSafeOperation((DeviceNetworkNode)node, false))
				{
					_networkModel.ActiveDeviceNode = (DeviceNetworkNode)node;
				}
			}
		}

		/// <summary>
		/// Scans through the selected gateway, or through the gateway above a selected device. Does
		/// the same as the scan button and ignores every exception.
		/// </summary>
		internal void ScanNetwork()
		{
			NetworkNode node = SelectedNetworkNode;
			if (node == null)
				return;

			try
			{
				GatewayNetworkNode gwNode = node as GatewayNetworkNode;
				if (gwNode == null)
				{
					gwNode = NetworkModelHelper.GetGatewayNode(node);
				}

				if (gwNode != null)
				{
					ScanNetwork(gwNode);
				}
			}
			catch { }
		}

        /// <summary>
        /// Checks if a given node has an unique name (when that node has an address) in the network.
        /// If the given node has NOT an address it is generally seen as unique.
        /// </summary>
        /// <param name="nodeToCheck">The node which should have an unique name.</param>
        /// <returns>True if the node has an unique name, false otherwise.</returns>
        internal bool CheckUniqueName(DeviceNetworkNode nodeToCheck)
        {
            // Counts the device children of the node's gateway that carry the node's name. The
            // node itself is one of them, so a second match means the name is taken. Only direct
            // children of the gateway are searched.
            if (nodeToCheck != null)
            {
                // Dummy nodes do not have addresses. They dont need to be unique.
                if (nodeToCheck.GetNodeAddress() == AddressMode.UNRESOLVED_ADDRESS)
                    return true;

                int nCount = 0;
                GatewayNetworkNode gatewayNode = NetworkModelHelper.GetGatewayNode(nodeToCheck);
                if (gatewayNode != null)
                {
                    foreach (NetworkNode node in gatewayNode.Children)
                    {
                        if (node is DeviceNetworkNode && node.Name == nodeToCheck.Name)
                            ++nCount;

                        if (nCount > 1)
                            return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Tests a name before it is assigned: any direct device child of the gateway with that
        /// name makes it not unique. A null gateway or an empty name counts as unique.
        /// </summary>
        internal bool CheckUniqueName(GatewayNetworkNode gatewayNode, string stNameToCheck)
        {
            if (gatewayNode != null && stNameToCheck != String.Empty)
            {
                foreach (NetworkNode node in gatewayNode.Children)
                {
                    if (node is DeviceNetworkNode && node.Name == stNameToCheck)
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Starts a full network scan on a gateway that is not already scanning. The device's
        /// identification is captured for CommSettingsFilterPassed, and the stored address and the
        /// gateway cache are cleared. The gateway row is selected and expanded before the scan
        /// starts, so DeviceCallback adds nodes below an expanded row.
        /// </summary>
        private void ScanNetwork(GatewayNetworkNode gwNode)
        {
            if (gwNode != null)
            {
                if (!gwNode.NetworkScanInProgress)
                {
                    try
                    {
						// The second argument is true only here, for full scans; the single-target
						// operations pass false.
						_comEditor.TrackGatewayStartScan(gwNode.Gateway.GatewayGuid, true);

						_deviceIdentToMatch = null;

						_deviceAddressToUse = null;

						try
						{
							IDeviceObject device = _comEditor.GetDeviceObject(false);
							long deviceID = 0;
							if (device != null)
							{
								deviceID = Convert.ToInt64(DeviceCommunicationHelper.GetDeviceID(device), 16);

								_deviceIdentToMatch = new DeviceIdentification(
									device.DeviceIdentification.Type,
									deviceID,
									0);

							}
						}
						catch
						{
						}

						_networkModel.ClearGatewayCache(gwNode);

                        TreeTableViewNode gwViewNode = _networkPathTreeTableView.GetViewNode(gwNode);
                        gwViewNode.Selected = true;
                        gwViewNode.Expand();

						IAsyncResult ar = gwNode.BeginNetworkScan (
                            new DeviceCallbackHandler(DeviceCallback),
                            new AsyncCallback(ScanComplete),
                            gwNode);

                        if (ar.CompletedSynchronously)
                            gwNode.EndNetworkScan(ar);
                        else
                            _networkModel.RaiseChanged(new TreeTableModelEventArgs(gwNode.Parent, gwNode.Parent.GetIndex(gwNode), gwNode));

						UpdateControlStates();
					}
					catch (GWNumRequestsException)
                    {
						SystemInstances.Engine.Frame.MessageService.Error (Strings.ErrorScanAlreadyInProgress);
					}
					catch (GWException ex)
					{
						SystemInstances.Engine.Frame.MessageService.Error (ex.Message);
						_networkModel.RemoveGateway(gwNode);
						
					}
                    catch (Exception ex)
                    {
                        SystemInstances.Engine.MessageService.Error(ex.ToString());
                    }
                }
            }
        }

		private void _scanNetworkButton_Click(object sender, EventArgs e)
		{
			NetworkNode node = SelectedNetworkNode;
			if (node == null)
				return;

			try
			{
				GatewayNetworkNode gwNode = node as GatewayNetworkNode;
				if (gwNode == null)
				{
					gwNode = NetworkModelHelper.GetGatewayNode(node);
				}

				if (gwNode != null)
				{
					ScanNetwork(gwNode);
				}
			}
			catch {}
		}

		/// <summary>
		/// Returns true when the path names a node, which then becomes the selection. Callers
		/// refresh the controls only on false.
		/// </summary>
		private bool SelectNetworkPath(string stPath)
		{
			NetworkNode node = _networkModel.FindNode(stPath);
			if (node != null)
			{
				SelectedNetworkNode = node;

				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Ends a network scan, clearing the pending resolve request first. If no device was
		/// tracked, the user is told that nothing answered. If exactly one device was found, none
		/// is active and DeviceCallback stored a correct-target address, that device is activated
		/// after EnsureSafeOperation. Errors from ending the scan show the gateway settings
		/// message. _deviceAddressToUse is cleared on every path except the unexpected-call return.
		/// </summary>
		private void ScanComplete( IAsyncResult asyncRes )
        {
			GatewayNetworkNode gwNode = null;

			_nodeResolverInfo = null;

			try
			{
				gwNode = asyncRes.AsyncState as GatewayNetworkNode;

				if (gwNode == null)
				{
					Debug.Fail ("Unexpected call");
					return;
				}

                gwNode.EndNetworkScan( asyncRes );

				if (_comEditor.TrackGatewayGetDevicesFound(gwNode.Gateway.GatewayGuid) < 1)
				{
					SystemInstances.Engine.MessageService.Information (Strings.Info_NoDeviceResponding);
				}

				if (!IsDisposed)
				{
					try
					{
						if (_comEditor.TrackGatewayGetDevicesFound(gwNode.Gateway.GatewayGuid) == 1 && _networkModel.ActiveDeviceNode == null && _deviceAddressToUse != null)
						{
							//activate by name
							DeviceNetworkNode node = gwNode.FindDevice(_deviceAddressToUse);
							if (node != null)
							{
								if (EnsureSafeOperation(node, false))
								{
									_networkModel.SetActiveDevice(node, true, false);
								}
							}
						}
					}
					catch { }

					_networkModel.RaiseChanged(new TreeTableModelEventArgs(gwNode.Parent, gwNode.Parent.GetIndex(gwNode), gwNode));

					UpdateControlStates();
				}
			}
			catch
			{
				SystemInstances.Engine.MessageService.Error(Strings.Error_ScanCheckGwSettings);
				if (gwNode != null && !IsDisposed)
				{
					_networkModel.RaiseChanged(new TreeTableModelEventArgs(gwNode.Parent, gwNode.Parent.GetIndex(gwNode), gwNode));

					UpdateControlStates();
				}
			}
            _deviceAddressToUse = null;
        }


        /// <summary>
        /// Ends a block driver address resolve. The no-answer message is skipped only for a gateway
        /// request made with RAW and ResolveBlkDrvAddressDirectly. The finally block clears the
        /// request on every path.
        /// </summary>
        private void ResolveBlkDrvAddrComplete( IAsyncResult asyncRes )
        {
			GatewayNetworkNode gwNode = null;

			try
			{
				gwNode = asyncRes.AsyncState as GatewayNetworkNode;

				if (gwNode == null)
				{
					Debug.Fail ("Unexpected call");
					return;
				}


				if (_comEditor.TrackGatewayGetDevicesFound(gwNode.Gateway.GatewayGuid) < 1)
				{
					if (gwNode.ResolverInfo != null)
					{
						if (gwNode.ResolverInfo.BlockDriver != BlockDriverType.RAW 
							|| gwNode.ResolverInfo.BlockDriverFlags != BlockDriverFlags.ResolveBlkDrvAddressDirectly)
						{
							SystemInstances.Engine.MessageService.Information(Strings.Info_NoDeviceResponding);
						}
					}
					else
					{
						SystemInstances.Engine.MessageService.Information(Strings.Info_NoDeviceResponding);
					}
				}

                gwNode.EndResolveBlkDrvAddr(asyncRes);

				if (!IsDisposed)
				{
					_networkModel.RaiseChanged(new TreeTableModelEventArgs(gwNode.Parent, gwNode.Parent.GetIndex(gwNode), gwNode));

					UpdateControlStates();
				}
			}
			catch
			{
				SystemInstances.Engine.MessageService.Error(Strings.Error_ScanCheckGwSettings);
				if (gwNode != null && !IsDisposed)
				{
					_networkModel.RaiseChanged(new TreeTableModelEventArgs(gwNode.Parent, gwNode.Parent.GetIndex(gwNode), gwNode));

					UpdateControlStates();
				}
			}
			finally
			{
				_nodeResolverInfo = null;
			}
        }
        
        /// <summary>
        /// Ends an address resolve started by ScanForDeviceByAddress, in the same pattern as the
        /// other completion methods. The request is cleared both before and after.
        /// </summary>
        private void ResolveAddrComplete( IAsyncResult asyncRes )
        {
			GatewayNetworkNode gwNode = null;

			_nodeResolverInfo = null;

			try
			{
				gwNode = asyncRes.AsyncState as GatewayNetworkNode;

				if (gwNode == null)
				{
					Debug.Fail ("Unexpected call");
					return;
				}

				if (_comEditor.TrackGatewayGetDevicesFound(gwNode.Gateway.GatewayGuid) < 1)
				{
					SystemInstances.Engine.MessageService.Information(Strings.Info_NoDeviceResponding);
				}


                gwNode.EndResolveAddr( asyncRes );

				if (!IsDisposed)
				{
					_networkModel.RaiseChanged(new TreeTableModelEventArgs(gwNode.Parent, gwNode.Parent.GetIndex(gwNode), gwNode));

					UpdateControlStates();
				}
			}
			catch
			{
				SystemInstances.Engine.MessageService.Error(Strings.Error_ScanCheckGwSettings);
				if (gwNode != null && !IsDisposed)
				{
					_networkModel.RaiseChanged(new TreeTableModelEventArgs(gwNode.Parent, gwNode.Parent.GetIndex(gwNode), gwNode));

					UpdateControlStates();
				}
			}
			finally
			{
				_nodeResolverInfo = null;
			}
        }

		#endregion
    }
}
