/*
 * Lets the user pick a gateway and a target device in two combo boxes and sets the device's active
 * communication path, drawing a laptop, gateway and PLC with status overlays. Reload fills the
 * gateway combo first and then the PLC combo, which puts the active device at the top. While the
 * page is visible, a 200 ms timer pings the selected gateway no more often than its driver allows
 * and repaints the overlays. The PLC state changes only when a path is set or the PLC overlay is
 * clicked. Setting a path goes through the command manager when it can, otherwise through
 * SetActivePath and TriggerActivePath. UpdateControlStates uses an owner token so that nested
 * calls cannot re-enable the controls early.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Net;
using System.Xml;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Controls.Common;
using PELTELOR.ElreVia.DeviceCommunicationEditor.GatewayConfig;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
    public partial class SimpleComPage : UserControl, IEditorPage, IEditorPageAppearance3, IDeviceCommunicationEditor2, IHasAssociatedOnlineHelpTopic
    {
        /// <summary>
        /// Token of the caller that currently owns the disabled UI, used only by
        /// UpdateControlStates. While it is non-null, enable or disable requests from any other
        /// caller are ignored.
        /// </summary>
        private object _ownerUI = null;
        /// <summary>
        /// Set by SetProjectChanged. While it is true, the favorites list is written back to the
        /// options XML on a committed Save and again when the window handle is destroyed.
        /// </summary>
        private bool _bChanged = false;
        /// <summary>
        /// Set by Reload when the device object reports simulation mode. It makes IsOnline ignore
        /// its setter and OnlineModeExcludeList return null.
        /// </summary>
        private bool _bSimulationMode = false;
        /// <summary>
        /// While true, _comboPlcs_SelectedIndexChanged returns at once. Callers that fill or set
        /// the PLC combo themselves raise it so that selecting index 0 does not update descriptions
        /// or trigger a path.
        /// </summary>
        private bool _bIgnoreEventsComboPlcs = false;
        /// <summary>
        /// Raised by the network scan button for the whole time its dialog is open, so the timer
        /// tick neither pings the gateway nor repaints the overlays meanwhile.
        /// </summary>
        private bool _bPauseStatusUpdates = false;
        /// <summary>
        /// Set in Reload when the device has an overridden identification. Once it is true, the PLC
        /// overlay and underlay ignore clicks and hover and no manual PLC check can be started.
        /// </summary>
        private bool _bDisableOverlays = false;
        /// <summary>
        /// Becomes false when assigning a Cue in the constructor throws. In that case the
        /// empty-combo paths write the placeholder text into Text instead of relying on the cue
        /// banner.
        /// </summary>
        private bool _bCueSupported = true;

        /// <summary>
        /// Editor that owns this page and supplies the device object, gateway scan tracking and the
        /// actual SetActivePath and GetDeviceAddress calls.
        /// </summary>
        private DeviceCommunicationEditor _comEditor;

        /// <summary>
        /// Suffix appended to the identifier of the active device in the PLC combo; it is built
        /// from Strings.Active in the constructor. Every place that reads an identifier back strips
        /// it with Replace, which removes every occurrence and not only the trailing one.
        /// </summary>
        private string ACTIVE_POSTFIX = String.Empty;
        /// <summary>
        /// In-memory list of favorite PLCs, read from the options XML by Reload and edited by the
        /// manage dialog and the add-to-favorites item. It is persisted only while _bChanged is
        /// true.
        /// </summary>
        private List<FavoriteData> _favorites = new List<FavoriteData>();

        /// <summary>
        /// Gateway state shown by the gateway overlay. It is reset to DontKnow on gateway change,
        /// set to Online when the gateway is connected or a ping succeeds, and set to Offline when
        /// a ping fails or cannot start.
        /// </summary>
        private OnlineState _onlineStateGateway;
        /// <summary>
        /// PLC state shown by the PLC overlay. It is set by IsOnline, TriggerActivePath and
        /// UpdatePlcOnlineState, and reset to DontKnow whenever the gateway selection changes.
        /// </summary>
        private OnlineState _onlineStatePlc;

        /// <summary>
        /// True while an asynchronous gateway ping is in flight. BeginUpdateOnlineState refuses to
        /// start a second ping while it is set, and EndUpdateOnlineState always clears it.
        /// </summary>
        private bool _bUpdatingGatewayOnlineState = false;
        /// <summary>
        /// Busy flag for UpdatePlcOnlineState, so repeated clicks on the PLC images cannot start
        /// overlapping address lookups.
        /// </summary>
        private bool _bUpdatingPlcOnlineState = false;
        /// <summary>
        /// Time of the last finished gateway ping, compared against the driver's MinPingInterval.
        /// Tick 0 makes the first check pass at once, and a gateway change resets it to 0 for the
        /// same reason.
        /// </summary>
        private DateTime _dtLastGatewayConnect = new DateTime(0);

        /// <summary>
        /// Static, so it is shared by every instance of this page in the process. Both checkbox
        /// handlers return early while it is set.
        /// </summary>
        private static bool s_bInUpdate = false;

        /// <summary>
        /// Builds the controls and then applies localized texts, cue banners and the toolbar
        /// renderer. It stops the timer that the designer enabled, so the first tick waits until
        /// the page becomes visible.
        /// </summary>
        public SimpleComPage(DeviceCommunicationEditor comEditor)
        {
            InitializeComponent();
            // Built here rather than in the field initializer because it needs the localized
            // Strings.Active. With a text of "Active", an identifier "PLC_A" is shown as "PLC_A
            // (Active)".
            ACTIVE_POSTFIX = " (" + Strings.Active + ")";
            _btnManagePlcs.Text = Strings.ManageFavoriteDevices + "...";
            _btnManageGateways.Text = Strings.ManageGateways + "...";
            _lbGateway.Text = Strings.GenericGateway;
            _lbScanning.Text = String.Empty;

            // com1386 CueComboBox is not yet supported everywhere!
            try
            {
                // Cue text is shown while a combo is empty; UpdatePlcComboBox and
                // UpdateGatewayComboBox rely on it when they leave Text empty.
                _comboPlcs.Cue = Strings.NoActiveDevice;
                _comboGateway.Cue = Strings.NoActiveGateway;
            }
            catch
            {
                // The empty-combo branches then fall back to writing Strings.NoActiveDevice or
                // Strings.NoActiveGateway into the combo text directly.
                _bCueSupported = false;
            }
            
            this._comEditor = comEditor;
            // Replaces the default renderer for the toolbar with a ProfessionalToolStripRenderer.
            this._toolStrip.Renderer = new ProfessionalToolStripRenderer();

            // The designer sets Enabled to true, so the timer is stopped here and only
            // OnVisibleChanged starts it.
            _updateTimer.Stop();
            // The handler is attached here and not in the designer file; without this line the
            // overlays and the gateway ping would never update.
            _updateTimer.Tick += new EventHandler(_updateTimer_Tick);
        }

        /// <summary>
        /// Starting and stopping the timer with visibility keeps the 200 ms gateway polling off for
        /// hidden pages. The tick handler also checks Visible.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            // Stop the timer when we are not visible
            if(Visible)
                _updateTimer.Start();
            else
                _updateTimer.Stop();
            base.OnVisibleChanged(e);
        }

        /// <summary>
        /// Writes the favorites when the handle is torn down and changes are pending, so edits are
        /// kept even when no committed Save came first.
        /// </summary>
        protected override void OnHandleDestroyed(EventArgs e)
        {
            if (_bChanged)
            {
                DeviceCommunicationHelper.WriteFavoritesToOptionXml(_favorites);
            }
            base.OnHandleDestroyed(e);
        }

        public string PageName
        {
            get
            {
                return Strings.PageName;
            }
        }

        public Icon Icon
        {
            get
            {
                return null;
            }
        }

        public Control Control
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Reload the Page. Set all control states according to actual settings.
        /// </summary>
        internal void Reload()
        {
            // Images are reparented first so that the overlays sit on the right parents before any
            // state is shown. The device object is fetched with false, which in this class is the
            // read-only fetch; SetProjectChanged and the checkbox handlers pass true.
            InitializeImages();
            IDeviceObject iDeviceObject = _comEditor.GetDeviceObject(false);

            _lbGwInfo.Text = String.Empty;
            _lbPlcInfo.Text = String.Empty;

            // In simulation mode both combos only show the simulation text and the controls are
            // disabled with a fresh owner token. No later call reuses that token, so the controls
            // stay disabled and every other UpdateControlStates call is ignored.
            if (iDeviceObject is IDeviceObject12 && ((IDeviceObject12)iDeviceObject).SimulationMode)
            {
                _bSimulationMode = true;
                _comboGateway.Text = Strings.SimulationMode;
                _comboPlcs.Text = Strings.SimulationMode;
                UpdateControlStates(false, new object());
            }
            else
            {
                // Synchronizes the filter menu item with the stored option each time the page
                // reloads.
                _btnFilterNetworkScans.Checked = OptionsHelper.FilterByTargetID;
                // Get favorite gateways and PLCs
                    _favorites = DeviceCommunicationHelper.ReadFavoritesFromOptionXml();
                // The order in which we update the comboboxes is important.
                // UpdateGatewayComboBox also sets the active gateway regardless of
                // the active device

                    IGateway activeGateway = UpdateGatewayComboBox();

                    // GetActiveDeviceData returns non-null only when the device's settings name a
                    // non-empty gateway. In the condition below, activeGateway is null even though
                    // activeDevice exists when the online manager does not know that gateway guid.
                    FavoriteData activeDevice = GetActiveDeviceData();
                    // In that case the entry is rebuilt from the stored address alone, wrapped in
                    // square brackets and tracked in ActiveGateway mode.
                    if(activeGateway == null && activeDevice != null && iDeviceObject != null && iDeviceObject.CommunicationSettings.Address != null)
                    {
                        // History support
                        string stIdentifier = iDeviceObject.CommunicationSettings.Address.ToString();
                        activeDevice = DeviceCommunicationHelper.CreateBasicPlc("["+stIdentifier+"]", DeviceTrackingMode.ActiveGateway, stIdentifier);
                    }
                    
                // Now lock the index changed events
                _bIgnoreEventsComboPlcs = true;
                // With events ignored, the SelectedIndex = 0 inside UpdatePlcComboBox does not run
                // the selection handler, which could otherwise trigger a path set during reload.
                // The description is therefore filled in explicitly on the next line.
                UpdatePlcComboBox(activeDevice, _favorites);
                UpdatePlcDescription(activeDevice);

                // Cleared only after both the combo and the description are in place.
                _bIgnoreEventsComboPlcs = false;
                // If we have a current device object, we can set the state of the 
                // secure online mode checkbox and the checkbox to determine
                // where the gateway and plc settings should be stored.
                if (iDeviceObject != null)
                {
                    // The confirmed online mode item is enabled only when the helper reports
                    // secure mode support for these settings, and it is checked from the stored
                    // value.
                    _btnConfirmedOnlineMode.Enabled = DeviceCommunicationHelper.HasSecureOnlineMode(iDeviceObject.CommunicationSettings, iDeviceObject);
                    _btnConfirmedOnlineMode.Checked = DeviceCommunicationHelper.GetSecureOnlineMode(iDeviceObject.CommunicationSettings, iDeviceObject);
                    // Only settings that implement ICommunicationSettingsWithStorageLocation can
                    // choose where they are stored; for all others the item is disabled and
                    // unchecked.
                    ICommunicationSettingsWithStorageLocation settings = iDeviceObject.CommunicationSettings as ICommunicationSettingsWithStorageLocation;
                    if (settings != null)
                    {
                        _btnStoreCommunicationSettingInProject.Enabled = true;
                        // The menu item means store in project, which is the inverse of
                        // SaveLocally: SaveLocally false shows as checked.
                        _btnStoreCommunicationSettingInProject.Checked = !settings.SaveLocally;
                    }
                    else
                    {
                        _btnStoreCommunicationSettingInProject.Enabled = false;
                        _btnStoreCommunicationSettingInProject.Checked = false;
                    }
                    // Overlays are disabled via serial number/target id
                    if (DeviceCommunicationHelper.GetOverridenDeviceIdentification(iDeviceObject) != null)
                        _bDisableOverlays = true;
                }
                else
                {
                    _btnConfirmedOnlineMode.Enabled = false;
                    _btnConfirmedOnlineMode.Checked = false;
                    _btnStoreCommunicationSettingInProject.Enabled = false;
                    _btnStoreCommunicationSettingInProject.Checked = false;
                }
            
            }
        }

        /// <summary>
        /// Writes favorites only on a committed save that has pending changes; otherwise it does
        /// nothing. _bChanged stays set afterwards.
        /// </summary>
        internal void Save(bool bCommit)
        {
            if(bCommit && _bChanged)
            {
                DeviceCommunicationHelper.WriteFavoritesToOptionXml(_favorites);
            }
        }


        /// <summary>
        /// Returns a favorite entry describing the device's current communication settings, or null
        /// when there is no device, the settings are not ICommunicationSettings2, or no gateway is
        /// set. Callers use null as "no active device".
        /// </summary>
        internal FavoriteData GetActiveDeviceData()
        {
            FavoriteData result = null;
            IDeviceObject device = _comEditor.GetDeviceObject(false);
            //Don't use ActualGateway! Device management counts on DICS INI file and this line helps to make DM work correctlly over IP network, otherwise DM displays only device tree (w/o Application) from two active PLC that has the same IOs. 
            if (device != null && device.CommunicationSettings is ICommunicationSettings2 && device.CommunicationSettings.Gateway != Guid.Empty)
                result = DeviceCommunicationHelper.CreateFavoritePlcFromDevice(device);
            return result;

        }

        /// <summary>
        /// Picks the three device images, falling back to the Strings images when no custom
        /// provider or device exists. It then reparents the pictures so their transparent
        /// backgrounds show the connection image or the device picture underneath. WinForms
        /// transparency only paints the parent control, so without the reparenting the page
        /// background would show through instead.
        /// </summary>
        private void InitializeImages()
        {
            Image imgPlc = Strings.ImagePlc;
            Image imgLaptop = Strings.ImageLaptop;
            Image imgGateway = Strings.ImageGatewayKoscher;

            // Allow overrides
            ICustomImageProvider imgProvider = DeviceCommunicationHelper.GetCustomImageProvider();
            IDeviceObject device = _comEditor.GetDeviceObject(false);

            // Each custom image applies only when the provider returns an Image for that kind and
            // the device identification. A custom image is stretched to fill the box, while the
            // default images keep the designer's size mode.
            if (imgProvider != null && device != null)
            {
                object customImage = imgProvider.GetCustomImageOrIcon(CustomImageType.Plc, device.DeviceIdentification) as Image;
                if (customImage is Image)
                {
                    imgPlc = (Image)customImage;
                    _pbPlc.SizeMode = PictureBoxSizeMode.StretchImage;
                }
                customImage = imgProvider.GetCustomImageOrIcon(CustomImageType.Laptop, device.DeviceIdentification) as Image;
                if (customImage is Image)
                {
                    imgLaptop = (Image)customImage;
                    _pbLaptop.SizeMode = PictureBoxSizeMode.StretchImage;
                }
                customImage = imgProvider.GetCustomImageOrIcon(CustomImageType.Gateway, device.DeviceIdentification) as Image;
                if (customImage is Image)
                {
                    imgGateway = (Image)customImage;
                    _pbGateway.SizeMode = PictureBoxSizeMode.StretchImage;
                }
            }

            _pbPlc.Image = imgPlc;
            _pbLaptop.Image = imgLaptop;
            _pbGateway.Image = imgGateway;

            // Set Laptop
            Point newLocation = this.PointToScreen(_pbLaptop.Location);
            // Location is in page coordinates; going through screen coordinates converts it into
            // the connection image's client coordinates, so the picture keeps its place on screen
            // after the parent changes.
            newLocation = _imageConnection.PointToClient(newLocation);
            // Assigning Parent removes the control from the page's Controls and adds it to the
            // connection image's.
            _pbLaptop.Parent = _imageConnection;
            _pbLaptop.Location = newLocation;
            _pbLaptop.BackColor = Color.Transparent;

            // Set Gateway
            newLocation = this.PointToScreen(_pbGateway.Location);
            newLocation = _imageConnection.PointToClient(newLocation);
            _pbGateway.Parent = _imageConnection;
            _pbGateway.Location = newLocation;
            _pbGateway.BackColor = Color.Transparent;

            // Set Plc
            newLocation = this.PointToScreen(_pbPlc.Location);
            newLocation = _imageConnection.PointToClient(newLocation);
            _pbPlc.Parent = _imageConnection;
            _pbPlc.Location = newLocation;
            _pbPlc.BackColor = Color.Transparent;


            // Set Underlay Gateway
            newLocation = this.PointToScreen(_imageUnderlayGateway.Location);
            newLocation = _imageConnection.PointToClient(newLocation);
            _imageUnderlayGateway.Parent = _imageConnection;
            _imageUnderlayGateway.Location = newLocation;
            _imageUnderlayGateway.BackColor = Color.Transparent;

            // Set Underlay Plc
            newLocation = this.PointToScreen(_imageUnderlayPlc.Location);
            newLocation = _imageConnection.PointToClient(newLocation);
            _imageUnderlayPlc.Parent = _imageConnection;
            _imageUnderlayPlc.Location = newLocation;
            _imageUnderlayPlc.BackColor = Color.Transparent;

            // Set Overlay Plc
            newLocation = this.PointToScreen(_imageOverlayPlc.Location);
            // Overlays are placed on the PLC and gateway pictures rather than on the connection
            // image, so they are drawn on top of the device image.
            newLocation = _pbPlc.PointToClient(newLocation);
            _imageOverlayPlc.Parent = _pbPlc;
            _imageOverlayPlc.Location = newLocation;
            _imageOverlayPlc.BackColor = Color.Transparent;

            // Set Overlay Gateway
            newLocation = this.PointToScreen(_imageOverlayGateway.Location);
            newLocation = _pbGateway.PointToClient(newLocation);
            _imageOverlayGateway.Parent = _pbGateway;
            _imageOverlayGateway.Location = newLocation;
            _imageOverlayGateway.BackColor = Color.Transparent;
        }

        /// <summary>
        /// Enables or disables the toolbar and both combos under an owner token. The first disable
        /// with a non-null token claims ownership, and later calls with a different owner return
        /// without effect until the owner enables again. Trace: TriggerActivePath passes T, so
        /// _ownerUI becomes T and the UI is disabled. A nested call with null compares T to null
        /// and returns. The final call passes T with true, clears _ownerUI and enables.
        /// </summary>
        private void UpdateControlStates(bool bEnabled, object ownerUI)
        {
            // With no current owner, a null caller leaves _ownerUI null, so null callers can
            // toggle freely only while nobody holds the token.
            if (_ownerUI == null)
                _ownerUI = ownerUI;
            if (_ownerUI != ownerUI)
                return;
            // Ownership is released only by enabling; a disable keeps the token in place.
            if (bEnabled)
                _ownerUI = null;
            _toolStrip.Enabled = bEnabled;
            _comboGateway.Enabled = bEnabled;
            _comboPlcs.Enabled = bEnabled;
        }

        /// <summary>
        /// Updates the PLC combobox with a list of PLCs. The first one is selected or nothing is selected if the list is empty.
        /// Will not update or associate a communication driver with the object.
        /// </summary>
        /// <param name="favorites">List of PLCs!</param>
        private void UpdatePlcComboBox(FavoriteData activeDevice, List<FavoriteData> favorites)
        {
            // Rebuilds the PLC list with the active device first and then the favorites. The combo
            // is cleared so the index change below always fires.
            _comboPlcs.Items.Clear();
            _comboPlcs.Text = String.Empty;

            string activeIdentifier = String.Empty;
            if (activeDevice != null)
            {
                // The identifier is captured before the suffix is added, so the favorite with the
                // same identifier can be skipped below.
                activeIdentifier = activeDevice.Identifier;
                // Mutates the passed object itself. Callers pass a freshly built entry from
                // GetActiveDeviceData, so the suffix does not pile up on stored favorites.
                activeDevice.Identifier += ACTIVE_POSTFIX;
                _comboPlcs.Items.Add(activeDevice);
            }
            // Example: active "PLC_A" and favorites PLC_A and PLC_B give the items "PLC_A
            // (Active)" and PLC_B. The duplicate favorite is dropped.
            foreach (FavoriteData plc in favorites)
            {
                if (plc.Identifier != activeIdentifier)
                    _comboPlcs.Items.Add(plc);
            }
            // Selecting index 0 raises SelectedIndexChanged unless _bIgnoreEventsComboPlcs is set.
            // That handler fills the description and, for an unresolved favorite, may trigger a
            // path set.
            if (_comboPlcs.Items.Count > 0)
            {
                _comboPlcs.SelectedIndex = 0;
            }
            else
            {
                // With no entries, the combo shows the cue banner when supported, otherwise the
                // placeholder text.
                if (_bCueSupported)
                    _comboPlcs.Text = String.Empty;
                else
                    _comboPlcs.Text = Strings.NoActiveDevice;
            }
        }

        /// <summary>
        /// Updates the gateway combobox with a list of gateways. The one which matches the gateway of the device is selected or 
        /// the localhost gateway or the first one if there is no match. Nothing is selected if the list is empty.
        /// </summary>
        private IGateway UpdateGatewayComboBox()
        {
            // Rebuilds the gateway list from the favorite gateways and selects one of them. It
            // returns the device's configured gateway as the online manager knows it, whether or
            // not that gateway is in the list. Returns null when no device, settings or known
            // gateway exist.
            _comboGateway.Items.Clear();
            _comboGateway.Text = String.Empty;
            _lbGwInfo.Text = String.Empty;

            IGateway activeGateway = null;
            IDeviceObject device = _comEditor.GetDeviceObject(false);
            Guid activeGatewayGuid = Guid.Empty;

            if (device != null && device.CommunicationSettings != null)
            {
                // Gateway lookup by the guid in the device settings; a guid unknown to the online
                // manager leaves activeGatewayGuid empty, and selection falls back to localhost.
                IGateway gateway = SystemInstances.OnlineMgr.GetGateway(device.CommunicationSettings.Gateway);
                if (gateway != null)
                {
                    activeGatewayGuid = gateway.GatewayGuid;
                    activeGateway = gateway;
                }
            }

            // Defaults to the first entry. Because the loop does not break, the last matching
            // entry wins when several gateways match.
            int activeIndex = 0;
            List<FavoriteData> gateways = DeviceCommunicationHelper.GetFavoriteGateways();
            for (int i = 0; i < gateways.Count; i++)
            {
                _comboGateway.Items.Add(gateways[i]);
                // Without a device gateway, an entry whose first description value equals
                // "localhost" is preferred.
                if (activeGatewayGuid == Guid.Empty)
                {
                    // Select the localhost gateway or the first gateway
                    if (gateways[i].Descriptions != null
                        && gateways[i].Descriptions.Count > 0
                        && !String.IsNullOrEmpty(gateways[i].Descriptions[0].Item2)
                        && gateways[i].Descriptions[0].Item2 == "localhost")
                        activeIndex = i;
                }
                else
                {
                    // With a device gateway, the entry with the same guid is selected; if none
                    // matches, index 0 stays selected.
                    if(gateways[i].Gateway == activeGatewayGuid)
                        activeIndex = i;
                }
            }
            // False only when the list is empty, since activeIndex is 0 or a valid index; then the
            // combo is blanked and both states become DontKnow.
            if (activeIndex < _comboGateway.Items.Count)
            {
                _comboGateway.SelectedIndex = activeIndex;
            }
            else
            {
                if (_bCueSupported)
                    _comboGateway.Text = String.Empty;
                else
                    _comboGateway.Text = Strings.NoActiveGateway;
                _lbGwInfo.Text = String.Empty;
                _onlineStateGateway = OnlineState.DontKnow;
                _onlineStatePlc = OnlineState.DontKnow;
            }
            
            // Reload uses a null result to decide whether to rebuild the active device entry from
            // the raw address.
            return activeGateway;
        }


        #region IEditorPage Members

        /// <summary>
        /// Fixed identifier that names this page among the editor's pages.
        /// </summary>
        public string PageIdentifier
        {
            get
            {
                return "CommunicationPage";
            }
        }

        /// <summary>
        /// The page reports no online mode of its own; the IsOnline setter below only reacts to the
        /// editor going online.
        /// </summary>
        public bool HasOnlineMode
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// When the editor goes online, both combos are refreshed from the device's current
        /// settings and the PLC is marked Online. A false value is ignored, so the overlays keep
        /// their last state after going offline.
        /// </summary>
        public bool IsOnline
        {
            set
            {
                // In simulation mode the combos hold the simulation text and must not be rebuilt.
                if (_bSimulationMode)
                    return;
                if(value)
                {
                    UpdateGatewayComboBox();
                    UpdatePlcComboBox(GetActiveDeviceData(), _favorites);
                    // Assigning SelectedIndex selects the combo text, and clearing the selection
                    // length removes that highlight.
                    _comboPlcs.SelectionLength = 0; // prevent selecting the text
                    _comboGateway.SelectionLength = 0;
                    _onlineStatePlc = OnlineState.Online;
                }
            }
        }

        /// <summary>
        /// The two info labels are excluded from online-mode handling. In simulation mode null is
        /// returned, so nothing is excluded.
        /// </summary>
        public IList<Control> OnlineModeExcludeList
        {
            get
            {
                if (_bSimulationMode)
                    return null;
                return new List<Control>(new Control[] { _lbPlcInfo, _lbGwInfo });
            }
        }

        #endregion

        /// <summary>
        /// Trigger saving of the page. Prospective project changed signal a device.  
        /// </summary>
        private void SetProjectChanged()
        {
            // The flag makes Save and OnHandleDestroyed persist the favorites.
            _bChanged = true;
            _comEditor.GetDeviceObject(true); // Touch the id so the editor knows we have been changed.
        }

        /// <summary>
        /// Show input dialog for PLCs.
        /// </summary>
        private void _btnManagePlcs_Click(object sender, EventArgs e)
        {
            // The dialog gets the live favorites list and false, while the gateway dialog gets
            // true. The list is replaced only when the dialog returns OK.
            SimpleComFavoritesDialog dialog = new SimpleComFavoritesDialog(_favorites, false);
            DialogResult res = dialog.ShowDialog(SystemInstances.FrameForm);
            if (res == DialogResult.OK)
            {
                SetProjectChanged();
                // Cleared and refilled in place, so the list object held by this page stays the
                // same.
                _favorites.Clear();
                _favorites.AddRange(dialog.GetFavorites());

                // Try to restore the selected device
                FavoriteData prevSelected = _comboPlcs.SelectedItem as FavoriteData;                
                // The previous selection was captured before the rebuild because UpdatePlcComboBox
                // clears the items. The rebuild leaves index 0 selected, and the search below
                // overrides it when a match is found.
                UpdatePlcComboBox(GetActiveDeviceData(), _favorites);
                // Entries in NoChange mode are not searched for; they fall into the else branch
                // and index 0 is selected.
                if (prevSelected != null && prevSelected.AddDeviceMode != DeviceTrackingMode.NoChange)
                {
                    for (int i = 0; i < _comboPlcs.Items.Count; i++)
                    {
                        // A match needs the same identifier and tracking mode. The active entry
                        // carries the suffix on both sides because each rebuild appends it to a
                        // fresh copy, so it can be matched again.
                        if (((FavoriteData)_comboPlcs.Items[i]).Identifier == prevSelected.Identifier
                            && ((FavoriteData)_comboPlcs.Items[i]).AddDeviceMode == prevSelected.AddDeviceMode)
                        {
                            _comboPlcs.SelectedIndex = i;
                            return;
                        }
                    }
                }
                else if (_comboPlcs.Items.Count > 0)
                {
                    // Index 0 is already selected by UpdatePlcComboBox, so this assignment does
                    // not change the index.
                    _comboPlcs.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// Show input dialog for Gateways.
        /// </summary>
        private void _btnManageGateways_Click(object sender, EventArgs e)
        {
            // The gateway favorites come from the helper and not from this page, so nothing here
            // marks the project as changed.
            List<FavoriteData> gateways = DeviceCommunicationHelper.GetFavoriteGateways();
            SimpleComFavoritesDialog dialog = new SimpleComFavoritesDialog(gateways, true);
            // The dialog result is ignored, and the combo is rebuilt even after Cancel.
            dialog.ShowDialog(SystemInstances.FrameForm);
            // Try to restore the selected gateway
            FavoriteData prevSelected = _comboGateway.SelectedItem as FavoriteData;
            // The rebuild may choose another default gateway, so the previous one is restored by
            // guid below when it still exists.
            UpdateGatewayComboBox();
            if (prevSelected != null)
            {
                for (int i = 0; i < _comboGateway.Items.Count; i++)
                {
                    // Selecting by index raises _comboGateway_SelectedIndexChanged, which resets
                    // both online states.
                    if (((FavoriteData)_comboGateway.Items[i]).Gateway == prevSelected.Gateway)
                    {
                        _comboGateway.SelectedIndex = i;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Updates the PLC description for the new selection. A plain favorite without descriptions
        /// or gateway has not been resolved yet, so selecting it from the list sets the active path
        /// at once.
        /// </summary>
        private void _comboPlcs_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Raised while the combo is rebuilt programmatically; see Reload and
            // TriggerActivePathWizard.
            if (_bIgnoreEventsComboPlcs)
                return;
            bool bSetPathOnLeave = false;
            _lbPlcInfo.Text = String.Empty;
            if (_comboPlcs.SelectedItem != null)
            {
                FavoriteData data = _comboPlcs.SelectedItem as FavoriteData;
                if (data != null)
                {
                    UpdatePlcDescription(data);
                    // Entries made from a device object have a gateway or descriptions, so only
                    // bare favorites such as those created by the add-to-favorites item reach this
                    // branch.
                    if (data.AddDeviceMode != DeviceTrackingMode.NoChange && data.Descriptions.Count == 0 && data.Gateway == Guid.Empty)
                    {
                        // Edited field
                        if (_lbPlcInfo.Text.Length == 0)
                        {
                            _lbPlcInfo.Text = Strings.PressEnterToSetActivePath;
                            _onlineStatePlc = OnlineState.DontKnow;
                            bSetPathOnLeave = true;
                        }
                    }
                }
            }
            _comboPlcs.SelectionLength = 0; // prevent selecting the text and show the default string when not online

            // The path is triggered after the selection highlight is cleared, so the combo text is
            // settled before the path command reads it.
            if(bSetPathOnLeave)
                TriggerActivePathCommand();

        }

        /// <summary>
        /// Extracts a human readble description from a favorite data object.
        /// </summary>
        /// <param name="data">The favorite data.</param>
        private void UpdatePlcDescription(FavoriteData data)
        {
            // Builds the label from the entry's (name, value) pairs as "name:", then the value,
            // then a blank line. Entries in NoChange mode and a null entry leave the label empty.
            // Example: the pair (Address, X) gives "Address:", newline, "X", then two newlines.
            _lbPlcInfo.Text = String.Empty;
            if (data != null && data.AddDeviceMode != DeviceTrackingMode.NoChange)
            {
                foreach (Tuple<string, string> entry in data.Descriptions)
                {
                    _lbPlcInfo.Text += entry.Item1 + ":" + Environment.NewLine;
                    _lbPlcInfo.Text += entry.Item2 + Environment.NewLine + Environment.NewLine;
                }
            }
        }

        /// <summary>
        /// A new gateway invalidates both known states, so both become DontKnow until the next tick
        /// pings the gateway. The PLC text is kept only when the PLC entry belongs to this gateway;
        /// otherwise the suffix is stripped and the user is asked to press Enter.
        /// </summary>
        private void _comboGateway_SelectedIndexChanged(object sender, EventArgs e)
        {
            _lbGwInfo.Text = String.Empty;
            Guid selectedGuid = Guid.Empty;
            if (_comboGateway.SelectedItem != null && _comboGateway.SelectedItem is FavoriteData)
            {
                UpdateGwDescription((FavoriteData)_comboGateway.SelectedItem);
                selectedGuid = ((FavoriteData)_comboGateway.SelectedItem).Gateway;
            }
            _comboGateway.SelectionLength = 0; // prevent selecting the text
            // The overlays show unknown until the timer's next ping settles the new gateway's
            // state.
            _onlineStateGateway = OnlineState.DontKnow;
            _onlineStatePlc = OnlineState.DontKnow;
            if (_comboPlcs.SelectedItem != null)
            {
                FavoriteData data = _comboPlcs.SelectedItem as FavoriteData;
                if (data != null && data.Gateway != Guid.Empty)
                {
                    // Entries without a gateway are not touched, so a plain typed favorite keeps
                    // its text.
                    if (data.Gateway == selectedGuid)
                    {
                        // Restore PLC combobox
                        _comboPlcs.Text = data.Identifier;
                        UpdatePlcDescription(data);
                    }
                    else
                    {
                        // Stripping the suffix shows that this device is not active on the newly
                        // selected gateway.
                        string identifier = data.Identifier;
                        if (identifier.EndsWith(ACTIVE_POSTFIX))
                            identifier = identifier.Replace(ACTIVE_POSTFIX, "");
                        _comboPlcs.Text = identifier;
                        _lbPlcInfo.Text = Strings.PressEnterToSetActivePath;
                    }
                }
            }
            // Forces an immediate ping of the new gateway on the next tick and releases a ping
            // flag that may still belong to the previous gateway.
            _dtLastGatewayConnect = new DateTime(0);
            _bUpdatingGatewayOnlineState = false;
        }

        /// <summary>
        /// Fills the gateway label from the entry's description pairs, in the same layout as the
        /// PLC label, and sets the scanning text when a scan is tracked for that gateway.
        /// </summary>
        private void UpdateGwDescription(FavoriteData data)
        {
            _lbGwInfo.Text = String.Empty;
            if (data != null)
            {
                // UpdateGwOnlineState clears this label at the start of every tick and sets it
                // again while the scan runs.
                if (_comEditor.IsGatewayScanning(data.Gateway))
                    _lbScanning.Text = Strings.GWScanningLabel;
                foreach (Tuple<string, string> entry in data.Descriptions)
                {
                    _lbGwInfo.Text += entry.Item1 + ":" + Environment.NewLine;
                    _lbGwInfo.Text += entry.Item2 + Environment.NewLine + Environment.NewLine;
                }
            }
        }

        /// <summary>
        /// Enter sets the path right away. Keys that edit the text (letters, digits, Backspace,
        /// Delete or any Ctrl combination) replace the description with the prompt to press Enter,
        /// because the typed text no longer matches the shown entry.
        /// </summary>
        private void _comboPlcs_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                TriggerActivePathCommand();
            }
            else if((e.KeyCode >= Keys.A && e.KeyCode <= Keys.Z)
            || (e.KeyCode >= Keys.D0 && e.KeyCode <= Keys.D9)
            || (e.KeyCode == Keys.Back || e.KeyCode == Keys.Delete || e.Control))
            {
                _lbPlcInfo.Text = Strings.PressEnterToSetActivePath;
            }
        }

        /// <summary>
        /// Opens the device scan dialog for the selected gateway and, on OK, puts the chosen
        /// address in brackets into the PLC combo and sets the path. Status updates are paused
        /// throughout, and the finally block resumes them on every exit, including the early error
        /// return.
        /// </summary>
        private void _btnScanNetwork_Click(object sender, EventArgs e)
        {
            _bPauseStatusUpdates = true;
            IGateway gateway = null;
            try
            {
                if (_comboGateway.SelectedItem != null)
                {
                    FavoriteData data = _comboGateway.SelectedItem as FavoriteData;
                    if (data != null)
                        gateway = SystemInstances.OnlineMgr.GetGateway(data.Gateway);
                }
                // Gateway is now online?
                if (_onlineStateGateway != OnlineState.Online || gateway == null)
                {
                    // The gateway must be known and already shown as Online; the timer's ping sets
                    // that state, and the scan does not start a connection here.
                    SystemInstances.Engine.MessageService.Error(Strings.Error_ScanCheckGwSettings);
                    return;
                }
                IDeviceObject device = _comEditor.GetDeviceObject(false);
                if (device != null && device.DeviceIdentification != null)
                {
                    // A null owner disables the controls only when no token holds the UI, and the
                    // matching enable follows after the dialog closes.
                    UpdateControlStates(false, null);
                    // An overridden identification takes precedence over the device's own when
                    // filtering the scan.
                    IDeviceIdentification ident = DeviceCommunicationHelper.GetOverridenDeviceIdentification(device);
                    if (ident == null)
                        ident = device.DeviceIdentification;
                    SelectOnlineDeviceDialog dlg = new SelectOnlineDeviceDialog(ident, gateway, true);
                    DialogResult result = dlg.ShowDialog(SystemInstances.FrameForm);
                    UpdateControlStates(true, null);
                    if (result == DialogResult.OK)
                    {
                        Guid gwGuid = dlg.GetSelectedGatewayGuid;
                        IDeviceAddress deviceAddress = dlg.GetSelectedDeviceAddress;
                        // The page's gateway selection is not changed to the returned gateway
                        // guid; only the address is used, and SetActivePath reads the gateway from
                        // the gateway combo.
                        if (gwGuid != Guid.Empty && deviceAddress != null)
                        {
                            _onlineStateGateway = OnlineState.Online;
                            // The brackets mark a system address; DetermineAddDeviceMode and the
                            // add-to-favorites item test for that form.
                            string identifier = "[" + deviceAddress.ToString() + "]";
                            _comboPlcs.Text = identifier;
                            TriggerActivePathCommand();
                        }
                    }
                }
            }
            finally
            {
                _bPauseStatusUpdates = false;
            }
        }

        /// <summary>
        /// Prefers running the set-active-path command so that it goes through the command manager.
        /// When the manager lacks ICommandManager3, SetActivePath runs directly.
        /// </summary>
        private void TriggerActivePathCommand()
        {
            if (SystemInstances.Engine.CommandManager is ICommandManager3)
            {
                // The device's editor frame is made the active view before the command is
                // executed.
                SystemInstances.Engine.Frame.ActiveView = _comEditor.DeviceEditorFrame;
                ((ICommandManager2)(ICommandManager3)SystemInstances.Engine.CommandManager).ExecuteCommand(DeviceCommunicationHelper.CMD_SET_ACTIVE_PATH, new string[0]);
            }
            else // Execute method manually
            {
                // Runs on the same page instance, with the same checks as the command path.
                SetActivePath();
            }
        }

        /// <summary>
        /// Sets the device's path from the combo texts after checking preconditions. The PLC text
        /// must be non-empty and not just the suffix, and a favorite gateway must be selected.
        /// Nothing happens while the gateway is scanning.
        /// </summary>
        internal void SetActivePath()
        {
            if (!String.IsNullOrEmpty(_comboPlcs.Text) && _comboPlcs.Text != ACTIVE_POSTFIX
            && _comboGateway.SelectedItem != null && _comboGateway.SelectedItem is FavoriteData)
            {
                // Gateway is now online?
                if (_onlineStateGateway != OnlineState.Online)
                {
                    // Waits up to 500 ms for the gateway to come online, pumping messages so timer
                    // ticks and ping callbacks can update _onlineStateGateway meanwhile. With no
                    // Online state inside that time, the scan error is shown.
                    DateTime start = DateTime.UtcNow;
                    TimeSpan timeout = new TimeSpan(0, 0, 0, 0, 500); // timeout
                    while(DateTime.UtcNow - start < timeout)
                    {
                        // DoEvents can run other handlers on this page, including timer ticks and
                        // clicks, before the loop resumes.
                        Application.DoEvents();
                        if (_onlineStateGateway == OnlineState.Online)
                            break;
                    }
                    if (_onlineStateGateway != OnlineState.Online)
                    {
                        SystemInstances.Engine.MessageService.Error(Strings.Error_ScanCheckGwSettings);
                        return;
                    }
                }
                // Example: "PLC_A (Active)" becomes "PLC_A" before the tracking mode is derived
                // from it.
                string stIdentifier = _comboPlcs.Text;
                if (stIdentifier.EndsWith(ACTIVE_POSTFIX))
                    stIdentifier = stIdentifier.Replace(ACTIVE_POSTFIX, "");
                
                // The mode is derived from the text's form; the add-to-favorites item sorts the
                // same forms into ActiveGateway, Active or System.
                DeviceTrackingMode addDeviceMode = DeviceCommunicationHelper.DetermineAddDeviceMode(stIdentifier);                
                Guid guidGw = ((FavoriteData)_comboGateway.SelectedItem).Gateway;
                // While the gateway is scanning, the request is dropped without a message.
                if (!_comEditor.IsGatewayScanning(guidGw))
                {
                    if (addDeviceMode != DeviceTrackingMode.ActiveGateway)
                        _comEditor.TrackGatewayStartScan(guidGw, false);
                    TriggerActivePath(guidGw, stIdentifier, addDeviceMode);
                }
            }
        }

        /// <summary>
        /// Applies a path through the editor and reports the outcome. Subscribers to
        /// BeforeActivePathChanged can veto by setting an exception. On success the PLC combo is
        /// rebuilt from the device and ActivePathChanged is raised. The UI is disabled under a
        /// private owner token for the whole call.
        /// </summary>
        private void TriggerActivePath(Guid guidGateway, string stIdentifier, DeviceTrackingMode trackingMode)
        {
            #region Notify external receivers
            // A fresh args object per call, so a veto from an earlier call cannot carry over.
            CancelEventArgsEx eventArgs = new CancelEventArgsEx();
            if (BeforeActivePathChanged != null)
            {
                BeforeActivePathChanged(this, eventArgs);
                // A veto returns before the UI is disabled, so no state changes.
                if (eventArgs.Exception != null)
                    return; // Do nothing.
            }
            #endregion
            // Object which owns the UI (prevents re-entrance)
            object ownerUI = new object();
            // The fresh token keeps nested UpdateControlStates calls with null, such as in
            // UpdatePlcOnlineState, from enabling the controls before the finally block.
            UpdateControlStates(false, ownerUI);
            _onlineStatePlc = OnlineState.DontKnow;
            _lbPlcInfo.Text = Strings.ScanningForDevice;
            try
            {
                Exception exception;
                // The editor reports failure by returning false with the cause in exception; the
                // cases below read that exception.
                if (_comEditor.SetActivePath(guidGateway, stIdentifier, trackingMode, out exception))
                {
                    IDeviceObject device = _comEditor.GetDeviceObject(false);
                    FavoriteData activeDevice = null;
                    // Read back the new comm settings for the combobox
                    if (device != null)
                    {
                        activeDevice = DeviceCommunicationHelper.CreateFavoritePlcFromDevice(device);
                        _onlineStatePlc = OnlineState.Online;
                        // Only the Active and ActiveGateway modes pass the new path on to the
                        // child PLC.
                        if (trackingMode == DeviceTrackingMode.Active || trackingMode == DeviceTrackingMode.ActiveGateway)
                            DeviceCommunicationHelper.SetActivePathForChildPlc(device, _comEditor.DeviceEditorFrame.Editor);
                    }
                    // Rebuilding selects index 0, which normally raises SelectedIndexChanged, and
                    // that handler updates the description.
                    UpdatePlcComboBox(activeDevice, _favorites);
                    // When the wizard has events suppressed, the handler did not run, so the
                    // description is filled in here.
                    if (_bIgnoreEventsComboPlcs)
                    {
                        UpdatePlcDescription(activeDevice);
                    }

                    #region Notify external receivers
                    // Raised only after the combo and states show the new path.
                    if (ActivePathChanged != null)
                        ActivePathChanged.Invoke(this, new EventArgs());
                    #endregion
                    
                }
                else
                {
                    _onlineStatePlc = OnlineState.DontKnow;
                    // User and silent cancellations show no message, and the PLC state stays
                    // DontKnow.
                    if (!(exception is CancelledByUserException)
                        && !(exception is Core.Objects.SilentOperationCancelledException))
                    {
                        // A target mismatch is the only failure that marks the PLC Offline; a busy
                        // gateway and other failures leave the state DontKnow.
                        if (exception is TargetMismatchException2)
                        {
                            SystemInstances.Engine.MessageService.Error(DeviceCommunicationHelper.GetFormattedExceptionString(exception));
                            _onlineStatePlc = OnlineState.Offline;
                        }
                        else if (exception is GWNumRequestsException)
                        {
                            SystemInstances.Engine.MessageService.Error(DeviceCommunicationHelper.GetFormattedExceptionString(exception));
                        }
                        else
                        {
                            SystemInstances.Engine.MessageService.Error(Strings.Info_NoDeviceResponding);
                        }
                    }
                    // Prompts the user to retry with Enter after any failure, including a
                    // cancellation.
                    _lbPlcInfo.Text = Strings.PressEnterToSetActivePath;
                }
            }
            finally
            {
                // Releases the token taken above, whether the call succeeded, failed or threw.
                UpdateControlStates(true, ownerUI);
            }
        }

        /// <summary>
        /// Refreshes the gateway list only when the add dialog produced a gateway, and the
        /// selection is recomputed from the device settings.
        /// </summary>
        private void _btnAddGateway_Click(object sender, EventArgs e)
        {
            IGateway newGw = DeviceCommunicationHelper.AddGatewayWithDialogue();
            if(newGw != null)
            {
                UpdateGatewayComboBox();
            }
        }

        /// <summary>
        /// Adds the current combo text as a favorite PLC after stripping the suffix. Texts that
        /// already exist as a favorite identifier are ignored, and texts that are neither a system
        /// address, an IP address nor a valid name show an error.
        /// </summary>
        private void _btnAddToFavorites_Click(object sender, EventArgs e)
        {
            if (_comboPlcs.Text != String.Empty)
            {
                string stText = _comboPlcs.Text;
                if (stText.EndsWith(ACTIVE_POSTFIX))
                    stText = stText.Replace(ACTIVE_POSTFIX, "");
                // Exact, case-sensitive identifier comparison decides duplicates.
                foreach(FavoriteData data in _favorites)
                {
                    if (data.Identifier == stText)
                        return;
                }
                FavoriteData newData = null;
                DeviceTrackingMode trackingMode = DeviceTrackingMode.NoChange;
                System.Net.IPAddress ip;
                ushort iPort;
                string stElreviaAddr = String.Empty;
                // The checks run in order, so a text accepted as a system address never reaches
                // the IP or name checks.
                if (DeviceCommunicationHelper.IsValidSystemAddress(stText))
                {
                    // Drops the first and last character, the surrounding brackets; for a text of
                    // length 7 this keeps the middle 5 characters.
                    stElreviaAddr = stText.Substring(1, stText.Length - 2);
                    trackingMode = DeviceTrackingMode.ActiveGateway;
                }
                else if (DeviceCommunicationHelper.IsValidIPAddress(stText, out ip, out iPort))
                {
                    trackingMode = DeviceTrackingMode.Active;
                }
                else if (DeviceCommunicationHelper.IsValidName(stText))
                {
                    trackingMode = DeviceTrackingMode.System;
                }
                else
                {
                    SystemInstances.Engine.MessageService.Error(Strings.InvalidDeviceName);
                    return;
                }
                // IP and name favorites get an empty stored address, which UpdatePlcOnlineState
                // fills in once the device answers.
                newData = new FavoriteData(stText, trackingMode, stElreviaAddr);
                _favorites.Add(newData);
                SetProjectChanged();
            }
        }

        /// <summary>
        /// CheckOnClick has already toggled Checked before Click is raised, so the new state is
        /// what gets stored in the options.
        /// </summary>
        private void _btnfilterNetworkScans_Click(object sender, EventArgs e)
        {
            OptionsHelper.FilterByTargetID = _btnFilterNetworkScans.Checked;
        }

        /// <summary>
        /// Writes the toggled confirmed-online state into the device settings, or reverts the check
        /// when the device does not support it. The editor is saved in the finally block whenever a
        /// device exists, including after a revert.
        /// </summary>
        private void _btnConfirmedOnlineMode_Click(object sender, EventArgs e)
        {
            // Returns while the other checkbox handler or this one is running.
            if (s_bInUpdate)
                return;
            // Fetched with true, the writable fetch, before the setting is changed.
            IDeviceObject device = _comEditor.GetDeviceObject(true);
            try
            {
                s_bInUpdate = true;
                if (device != null && DeviceCommunicationHelper.HasSecureOnlineMode(device.CommunicationSettings, device))
                {
                    DeviceCommunicationHelper.SetSecureOnlineMode(device.CommunicationSettings, _btnConfirmedOnlineMode.Checked, device);
                }
                else
                {
                    // CheckOnClick already flipped the item, so flipping it again restores the
                    // previous state.
                    _btnConfirmedOnlineMode.Checked = !_btnConfirmedOnlineMode.Checked;
                    return;
                }
            }
            finally
            {
                s_bInUpdate = false;
                // The return in the revert branch still passes through here.
                if(device != null)
                    _comEditor.DeviceEditorFrame.Editor.Save(true);
            }
        }

        /// <summary>
        /// Display dialog for entering a new device name.
        /// </summary>
        /// <returns>The new name entered or String.Empty.</returns>
        internal string ChangeDeviceName()
        {
            // Asks the user for a new device name and returns it, or String.Empty when the dialog
            // is cancelled or no resolved active device exists.
            string result = String.Empty;
            // if the active device is not the currently selected one nonsense would happen
            if (_comboPlcs.SelectedItem != null)
            {
                FavoriteData selectedData = _comboPlcs.SelectedItem as FavoriteData;
                // The same checks that enable the rename item in the PLC menu: a selected entry
                // with a gateway, a mode other than NoChange, and an active device.
                if (selectedData != null && selectedData.Gateway != Guid.Empty && selectedData.AddDeviceMode != DeviceTrackingMode.NoChange)
                {
                    selectedData = GetActiveDeviceData();
                    if (selectedData != null)
                    {
                        IDeviceObject device = _comEditor.GetDeviceObject(false);
                        if (device != null && device.CommunicationSettings is ICommunicationSettings2
                            && device.CommunicationSettings.Gateway != Guid.Empty && device.CommunicationSettings.Address != null)
                        {
                            string oldName = ((ICommunicationSettings2)device.CommunicationSettings).Name;
                            ChangeDeviceNameForm dialog = new ChangeDeviceNameForm();
                            dialog.Initialize(oldName);
                            // The dialog is parented to this page and starts with the name from
                            // the current settings.
                            if (dialog.ShowDialog(this) == DialogResult.OK)
                            {
                                result = dialog.NewName;
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Writes the new node name to the device over a temporary connection and refreshes the PLC
        /// combo on success. It throws DeviceNotConnectedException when the gateway is unknown or
        /// the connection fails, and InvalidOperationException when the device rejects the write.
        /// When the connect returns without being connected, nothing happens.
        /// </summary>
        internal void ConnectForChangingDeviceName(string stNewName)
        {
            IDeviceObject device = _comEditor.GetDeviceObject(false);
            IGateway gw = SystemInstances.OnlineMgr.GetGateway(device.CommunicationSettings.Gateway);
            if (gw != null)
            {
                // The temporary online device is built from the gateway name and the stored
                // address; when it does not support IOnlineDevice5, the method does nothing.
                IOnlineDevice5 tmpDevice = SystemInstances.OnlineMgr.CreateOnlineDevice(gw.Name, device.CommunicationSettings.Address) as IOnlineDevice5;
                if (tmpDevice != null)
                {
                    IDeviceAddress deviceAddress = ((Core.Online.IOnlineDevice4)tmpDevice).GetDeviceAddressInUse();
                    // The address actually in use is validated before any connection attempt, and
                    // an invalid one only shows an error.
                    if (!DeviceAddressHandler.CheckIfValidAddressForConnection(deviceAddress))
                    {
                        SystemInstances.Engine.MessageService.Error(Strings.InvalidAddressSpecification);
                        return;
                    }
                    try 
	                {
                        // The wait cursor is reset in both branches, since the catch rethrows a
                        // new exception.
                        this.Cursor = Cursors.WaitCursor;
                        ((IOnlineDevice)tmpDevice).Connect();
                        this.Cursor = Cursors.Default;
	                }
	                catch
	                {
                        this.Cursor = Cursors.Default;
                        // Combines the rename-failed text and the no-connection text into one
                        // message.
                        string stMessage = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RenamingDeviceFailed") + " " + SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ErrNoConnection");
                        throw new DeviceNotConnectedException(stMessage);
	                }
                    if (((IOnlineDevice)tmpDevice).IsConnected)
                    {
                        ushort usStatus;
                        // The finally block disconnects even when the write throws, so the
                        // temporary connection does not stay open.
                        try
                        {
                            usStatus = ConfigHelper.WriteConfigString(tmpDevice, "SysTarget", "NodeName", stNewName);
                        }
                        finally
                        {
                            ((IOnlineDevice)tmpDevice).Disconnect();
                        }
                        // Status 0 is success. Only then is the new name mirrored into the project
                        // settings and the combo rebuilt.
                        if (usStatus == 0)
                        {
                            // When settings are kept locally, only the device is renamed, and the
                            // project settings stay as they are.
                            if (_btnStoreCommunicationSettingInProject.Checked)
                            {
                                device = _comEditor.GetDeviceObject(true);
                                if (device.CommunicationSettings is IGenericInterfaceExtensionProvider && ((IGenericInterfaceExtensionProvider)device.CommunicationSettings).IsFunctionAvailable("SetName"))
                                {
                                    // Create function arguments
                                    XmlDocument inputDoc = new XmlDocument();
                                    // Argument document for the generic SetName call: an Input
                                    // root with one value child holding the new name.
                                    inputDoc.AppendChild(inputDoc.CreateElement("Input"));
                                    inputDoc.DocumentElement.AppendChild(inputDoc.CreateElement("value"));
                                    inputDoc.DocumentElement["value"].InnerText = (string)stNewName;
                                    // Call function
                                    ((IGenericInterfaceExtensionProvider)device.CommunicationSettings).CallFunction("SetName", inputDoc);
                                }
                                if (device.CommunicationSettings is ICommunicationSettings5 && ((ICommunicationSettings5)device.CommunicationSettings).ScanInformation != null)
                                {
                                    // Read built back version information
                                     ((ICommunicationSettings5)device.CommunicationSettings).ScanInformation.DeviceName = stNewName;
                                }
                            }
                            // Refresh combox box - Maybe the device has a new name assigned now.
                            FavoriteData activeDevice = GetActiveDeviceData();
                            UpdatePlcComboBox(activeDevice, _favorites);
                        }
                        else
                        {
                            // These two statuses give the not-supported message; every other
                            // non-zero status gives the generic failure message.
                            if (usStatus == 65407
                                || usStatus == 12)
                            {
                                throw new InvalidOperationException((string)SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RenamingDeviceNotSupported")); 
                            }
                            else
                            {
                                throw new InvalidOperationException((string)SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RenamingDeviceFailed"));
                            }
                        }
                    }
                }
            }
            else
            {
                throw new DeviceNotConnectedException(Strings.ErrNotConnected);     
            }
        }

        /// <summary>
        /// Runs the rename command with standard batch arguments and refreshes the description. Any
        /// exception, including a failed rename, is shown as an error message, and the controls are
        /// re-enabled on every path.
        /// </summary>
        private void _btnRenameCurrentDevice_Click(object sender, EventArgs e)
        {
            // Call Command
            try
            {
                // The null-owner disable has no effect while another owner token is held.
                UpdateControlStates(false, null);
                // The cast is unguarded, but the PLC drop-down enables this item only when the
                // command manager is ICommandManager3.
                string[] normalBatch = ((ICommandManager3)SystemInstances.Engine.CommandManager).CreateStandardCommandBatchArguments(DeviceCommunicationHelper.CMD_RENAME_DEVICE, false);
                ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(DeviceCommunicationHelper.CMD_RENAME_DEVICE, normalBatch);
            
                // Update label and comboboxes
                UpdatePlcDescription(GetActiveDeviceData());
            }
            catch (Exception ex)
            {
                // The rename refused or failed (no connection, not supported) is told, as the classic page tells it.
                SystemInstances.Engine.MessageService.Error(ex.Message);
            }
            finally
            {
                UpdateControlStates(true, null);
            }
        }

        /// <summary>
        /// Maps the store-in-project check to SaveLocally. Without a device, the toggle made by
        /// CheckOnClick is reverted.
        /// </summary>
        private void _btnStoreCommunicationSettingInProject_Click(object sender, EventArgs e)
        {
            if (s_bInUpdate)
                return;
            // Fetched with true, the writable fetch, before SaveLocally is changed.
            IDeviceObject device = _comEditor.GetDeviceObject(true);
            try
            {
                s_bInUpdate = true;
                if (device != null)
                {
                    ICommunicationSettingsWithStorageLocation settings = device.CommunicationSettings as ICommunicationSettingsWithStorageLocation;
                    if (settings != null)
                    {
                        // Checked means stored in the project, so SaveLocally gets the inverse:
                        // checked gives SaveLocally false.
                        settings.SaveLocally = !_btnStoreCommunicationSettingInProject.Checked;
                    }
                    else
                    {
                        _btnStoreCommunicationSettingInProject.Checked = true;
                    }
                }
                else
                {
                    // Flipping back restores the state shown before the click.
                    _btnStoreCommunicationSettingInProject.Checked = !_btnStoreCommunicationSettingInProject.Checked;
                    return;
                }
            }
            finally
            {
                s_bInUpdate = false;
            }
        }

        /// <summary>
        /// Opens the gateway configuration form for the selected gateway, but only when
        /// CheckLocalGateway accepts it and returns its address, port and gateway object.
        /// </summary>
        private void _btnConnectToLocalGateway_Click(object sender, EventArgs e)
        {
            IPAddress ip;
            ushort iPort;
            IGateway gw;
            if (_comboGateway.SelectedItem != null)
            {
                FavoriteData favData = _comboGateway.SelectedItem as FavoriteData;
                if (favData != null)
                {
                    if (DeviceCommunicationHelper.CheckLocalGateway(favData, out ip, out iPort, out gw))
                    {
                        GatewayConfigFormEx form = new GatewayConfigFormEx();
                        form.Initialize(gw, ip, iPort);
                        // Shown asynchronously, so this handler returns without waiting for the
                        // form.
                        form.ShowDialogAsyncronously(SystemInstances.FrameForm);                      
                    }
                }
            }
        }

        /// <summary>
        /// Every key is marked handled and suppressed, so typed keys do not reach the gateway
        /// combo's text.
        /// </summary>
        private void _comboGws_KeyDown(object sender, KeyEventArgs e)
        {
            _comboGateway.SelectionLength = 0;
            e.SuppressKeyPress = true;
            e.Handled = true;
        }

        /// <summary>
        /// Enter anywhere on the page sets the active path, and the key is consumed so it goes no
        /// further. All other keys get the default dialog handling.
        /// </summary>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            if (keyData == Keys.Return)
            {
                TriggerActivePathCommand();
                return true;
            }
            else
            {
                return base.ProcessDialogKey(keyData);
            }
        }

        /// <summary>
        /// Recomputes the gateway menu items each time the drop-down button is clicked. The
        /// local-gateway item starts disabled and manage starts enabled, and both then depend on
        /// the selected gateway.
        /// </summary>
        private void _toolstripDropDownGw_Click(object sender, EventArgs e)
        {
            // Reset first so that a stale state from an earlier gateway selection does not carry
            // over.
            _btnConnectToLocalGateway.Enabled = false;
            _btnManageGateways.Enabled = true;
            IPAddress ip;
            ushort iPort = 0;
            IGateway gw = null;
            if (_comboGateway.SelectedItem != null)
            {
                FavoriteData favData = _comboGateway.SelectedItem as FavoriteData;
                if (favData != null)
                {
                    if (DeviceCommunicationHelper.CheckLocalGateway(favData, out ip, out iPort, out gw))
                    {
                        _btnConnectToLocalGateway.Enabled = true;
                    }
                    // Managing gateways is blocked while the selected gateway has a tracked scan.
                    if (_comEditor.IsGatewayScanning(favData.Gateway))
                        _btnManageGateways.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Recomputes the PLC menu items on each click. Adding is disabled when the text, without
        /// suffix, is already a favorite. Renaming needs a resolved active device and a command
        /// manager that supports ICommandManager3.
        /// </summary>
        private void _toolstripDropDownPlc_Click(object sender, EventArgs e)
        {
            _btnAddToFavorites.Enabled = true;
            _btnRenameCurrentDevice.Enabled = false;
            // Uses the same suffix stripping and identifier match as the add-to-favorites handler,
            // so the item is disabled exactly when that handler would return early.
            if (_comboPlcs.Text != String.Empty)
            {
                string stText = _comboPlcs.Text;
                if (stText.EndsWith(ACTIVE_POSTFIX))
                    stText = stText.Replace(ACTIVE_POSTFIX, "");
                foreach (FavoriteData data in _favorites)                
                {
                    if (data.Identifier == stText)
                    {
                        _btnAddToFavorites.Enabled = false;
                        break;
                    }
                }
            }

            if (_comboPlcs.SelectedItem != null)
            {
                FavoriteData selectedData = _comboPlcs.SelectedItem as FavoriteData;
                // Same preconditions as ChangeDeviceName, so the item is enabled only when the
                // dialog would open.
                if (selectedData != null && selectedData.Gateway != Guid.Empty && selectedData.AddDeviceMode != DeviceTrackingMode.NoChange)
                {
                    selectedData = GetActiveDeviceData();
                    if (selectedData != null)
                    {
                        // The rename handler casts to ICommandManager3 without checking, so the
                        // item stays disabled for other command managers.
                        _btnRenameCurrentDevice.Enabled = SystemInstances.Engine.CommandManager is ICommandManager3;
                    }
                }
            }
                                    
            // Re-read from the options because the filter may have been changed elsewhere since
            // the page loaded.
            _btnFilterNetworkScans.Checked = OptionsHelper.FilterByTargetID;                
        }

        /// <summary>
        /// Runs every 200 ms while the timer runs. The order matters: scan tracking is refreshed
        /// first, then the gateway state, then the overlays, so the images show the state computed
        /// in the same tick.
        /// </summary>
        void _updateTimer_Tick(object sender, EventArgs e)
        {
            // Skipped while the scan dialog is open, so no ping or repaint happens during it.
            if (Visible && !_bPauseStatusUpdates)
            {
                _comEditor.RefreshScanningGateways();
                UpdateGwOnlineState();
                UpdateOverlays();
            }
        }

        /// <summary>
        /// Maps each state to overlay images: Online to ok, Offline to bad, anything else to
        /// unknown. Overlay and underlay always get the same image.
        /// </summary>
        private void UpdateOverlays()
        {
            // Gateway
            switch (_onlineStateGateway)
            {
                case OnlineState.Online:
                    _imageOverlayGateway.Image = Strings.ImageOverlayOk;
                    _imageUnderlayGateway.Image = Strings.ImageOverlayOk;
                    break;
                case OnlineState.Offline:
                    _imageOverlayGateway.Image = Strings.ImageOverlayBad;
                    _imageUnderlayGateway.Image = Strings.ImageOverlayBad;
                    break;
                default:
                    _imageOverlayGateway.Image = Strings.ImageOverlayUnknown;
                    _imageUnderlayGateway.Image = Strings.ImageOverlayUnknown;
                    break;
            }
            // Plc
            switch (_onlineStatePlc)
            {
                case OnlineState.Online:
                    _imageOverlayPlc.Image = Strings.ImageOverlayOk;
                    _imageUnderlayPlc.Image = Strings.ImageOverlayOk;
                    break;
                case OnlineState.Offline:
                    _imageOverlayPlc.Image = Strings.ImageOverlayBad;
                    _imageUnderlayPlc.Image = Strings.ImageOverlayBad;
                    break;
                default:
                    _imageOverlayPlc.Image = Strings.ImageOverlayUnknown;
                    _imageUnderlayPlc.Image = Strings.ImageOverlayUnknown;
                    break;
            }
        }

        /// <summary>
        /// Refreshes the scanning label and the gateway state. A connected gateway counts as Online
        /// at once; otherwise an asynchronous ping is started, subject to the interval and busy
        /// checks in BeginUpdateOnlineState. Without a selected gateway, the state is left as it
        /// was.
        /// </summary>
        private void UpdateGwOnlineState()
        {
            // Cleared every tick and set again below only while the scan is still tracked.
            _lbScanning.Text = String.Empty;
            if (_comboGateway.SelectedItem != null)
            {
                FavoriteData data = _comboGateway.SelectedItem as FavoriteData;
                if (data != null && data.Gateway != Guid.Empty)
                {
                    IGateway gw = SystemInstances.OnlineMgr.GetGateway(data.Gateway);
                    if (gw != null)
                    {
                        if (_comEditor.IsGatewayScanning(data.Gateway))
                            _lbScanning.Text = Strings.GWScanningLabel;
                        // A gateway that is already connected is not pinged.
                        if (gw.IsConnected)
                        {
                            _onlineStateGateway = OnlineState.Online;
                        }
                        else
                        {
                            // A null result means no ping was started, and the state keeps its
                            // last value.
                            IAsyncResult result = BeginUpdateOnlineState(new AsyncCallback(EndUpdateOnlineState), gw);
                            // Only the failure marker and synchronous completions are finished
                            // here. ConnectFailedAsyncRes has no callback, so this call is what
                            // turns a ping that could not start into Offline.
                            if (result != null && result.CompletedSynchronously)
                                EndUpdateOnlineState(result);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stands in for a ping that could not even be started. It reports IsCompleted and
        /// CompletedSynchronously true, and EndUpdateOnlineState turns it into Offline. Its
        /// AsyncWaitHandle throws, so nothing may wait on it.
        /// </summary>
        private class ConnectFailedAsyncRes : IAsyncResult
        {
            public ConnectFailedAsyncRes(object state)
            {
                _state = state;
            }
            private object _state;
            public object AsyncState
            {
                get { return _state; }
            }
            public bool CompletedSynchronously
            {
                get { return true; }
            }
            public bool IsCompleted
            {
                get { return true; }
            }
            public System.Threading.WaitHandle AsyncWaitHandle
            {
                get { throw new Exception("The method or operation is not implemented."); }
            }
        }

        /// <summary>
        /// Starts a connect-and-disconnect ping when allowed and returns its async result, or null
        /// when nothing was started. It returns ConnectFailedAsyncRes when starting threw.
        /// </summary>
        private IAsyncResult BeginUpdateOnlineState(AsyncCallback callback, object state)
        {
            try
            {
                // Note that we don't hold an reference on the gateway here.
                IGateway gw = state as IGateway;
                if (gw != null && !_bUpdatingGatewayOnlineState)
                {
                    // The driver sets how many seconds must pass between pings; 0 or less means
                    // this page never pings.
                    int iMinInterval = gw.Driver.MinPingInterval;
                    // Example: interval 5 s and last ping at 10:00:00. A tick at 10:00:03 gives 3
                    // s and returns null; a tick at 10:00:05 starts the ping.
                    if (iMinInterval > 0)
                    {
                        // Uses local DateTime.Now, the same clock that EndUpdateOnlineState
                        // stores.
                        TimeSpan span = System.DateTime.Now.Subtract(_dtLastGatewayConnect);
                        if (span.TotalSeconds >= iMinInterval)
                        {
                            _bUpdatingGatewayOnlineState = true;
                            return gw.BeginConnect(callback, state);
                        }
                    }
                }
                // No gateway, a ping in flight, pinging disabled or an interval not yet elapsed
                // all end here.
                return null;
            }
            catch
            {
                // The flag may already be set when BeginConnect threw, so it is cleared before the
                // failure marker is returned.
                _bUpdatingGatewayOnlineState = false;
                // Ping has not been send. Say: Gateway is offline for user feedback.
                return new ConnectFailedAsyncRes(state);
            }
        }

        /// <summary>
        /// Completes a ping and records the result: the failure marker or any exception gives
        /// Offline, a completed connect gives Online. The finally block always clears the busy flag
        /// and stamps the ping time, so the next ping waits a full interval even after a failure.
        /// </summary>
        private void EndUpdateOnlineState(IAsyncResult asyncResult)
        {
            if (asyncResult == null)
                throw new ArgumentNullException("asyncResult");
            // Note that we don't hold an reference on the gateway here.
            try
            {
                // The return still runs the finally block, so the ping time is stamped and the
                // next try waits the interval.
                if (asyncResult is ConnectFailedAsyncRes)
                {
                    _onlineStateGateway = OnlineState.Offline;
                    return;
                }
                IGateway gw = asyncResult.AsyncState as IGateway;
                if (gw != null)
                {
                    // EndConnect throws when the connect failed, and the catch then marks the
                    // gateway Offline.
                    gw.EndConnect(asyncResult);
                    // We only pinged the gateway - so disconnect from it.
                    gw.Disconnect();
                    _onlineStateGateway = OnlineState.Online;
                }
            }
            catch (Exception)
            {
                // A failure in EndConnect or Disconnect gives Offline.
                _onlineStateGateway = OnlineState.Offline;
            }
            finally
            {
                // Clearing the flag lets the next eligible tick start a new ping.
                _bUpdatingGatewayOnlineState = false;
                // DateTime last ping is now
                _dtLastGatewayConnect = System.DateTime.Now;
            }
            return;
        }

        /// <summary>
        /// Clicking the PLC overlay starts a manual check of the PLC, unless overlays are disabled
        /// or a check is running.
        /// </summary>
        private void _imageOverlayPlc_Click(object sender, EventArgs e)
        {
            if (_bDisableOverlays)
                return;
            if (!_bUpdatingPlcOnlineState)
            {
                UpdatePlcOnlineState();
            }
        }

        /// <summary>
        /// The underlay behaves exactly like the overlay, so both images are clickable targets.
        /// </summary>
        private void _imageUnderlayPlc_Click(object sender, EventArgs e)
        {
            if (_bDisableOverlays)
                return;
            if (!_bUpdatingPlcOnlineState)
            {
                UpdatePlcOnlineState();
            }
        }

        /// <summary>
        /// Checks whether the selected PLC answers on its gateway and updates the state, shown
        /// address or node name and description. It needs a selected entry with a gateway, an
        /// Online gateway and no scan on that gateway; otherwise it returns without changes. Any
        /// exception marks the PLC Offline, and the finally block restores the UI, the busy flag
        /// and the cursor.
        /// </summary>
        private void UpdatePlcOnlineState()
        {
            if (_bUpdatingPlcOnlineState || _bDisableOverlays)
                return;
            // The hover handlers test the same conditions before showing the hand cursor.
            if (_comboPlcs.SelectedItem == null || _onlineStateGateway != OnlineState.Online)
                return;
            FavoriteData favData = _comboPlcs.SelectedItem as FavoriteData;
            if (favData == null || favData.Gateway == Guid.Empty)
                return;
            if (_comEditor.IsGatewayScanning(favData.Gateway))
                return;
            // The null-owner disable has no effect while another owner token is held.
            UpdateControlStates(false, null);
            _onlineStatePlc = OnlineState.DontKnow;
            // Set after the early returns, so the flag is set only when the finally block below
            // will clear it.
            _bUpdatingPlcOnlineState = true;
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                if (favData.AddDeviceMode != DeviceTrackingMode.NoChange && favData.Gateway != Guid.Empty)
                {
                    IGateway gw = SystemInstances.OnlineMgr.GetGateway(favData.Gateway);
                    if (gw != null)
                    {
                        LocalScanInfo scanInfo = null;
                        string stNodeName = String.Empty;
                        IDeviceAddress address = null;
                        IDeviceIdentification deviceIdent = null;
                        Exception exception = null;
                        // The driver expects an explicit follow up "TrackGatewayEndScan" call. 
                        // Since this is not available here we have to ignore scans initiated by the wizard.
                        if (favData.AddDeviceMode != DeviceTrackingMode.ActiveGateway)
                            _comEditor.TrackGatewayStartScan(favData.Gateway, false);
                        string identifier = favData.Identifier;
                        if (identifier.EndsWith(ACTIVE_POSTFIX))
                            identifier = identifier.Replace(ACTIVE_POSTFIX, "");
                        // The lookup reports failure through exception rather than by throwing,
                        // and it returns the found address, node name and identification.
                        address = _comEditor.GetDeviceAddress(gw, identifier, favData.AddDeviceMode, false, out scanInfo, out stNodeName, out deviceIdent, out exception);
                        // An exception takes precedence over an address returned with it.
                        if (exception != null)
                        {
                            if (!(exception is CancelledByUserException))
                            {
                                // A busy gateway and a lost gateway connection keep the PLC as
                                // DontKnow, since they say nothing about the PLC itself.
                                if (exception is GWNumRequestsException)
                                {
                                    SystemInstances.Engine.MessageService.Error(DeviceCommunicationHelper.GetFormattedExceptionString(exception));
                                    _onlineStatePlc = OnlineState.DontKnow;
                                    return; // Not offline!
                                }
                                else if (exception is GWNotConnectedException)
                                {
                                    SystemInstances.Engine.MessageService.Error(DeviceCommunicationHelper.GetFormattedExceptionString(exception));
                                    _onlineStatePlc = OnlineState.DontKnow;
                                    return; // Not offline!
                                }
                                else
                                {
                                    SystemInstances.Engine.MessageService.Error(DeviceCommunicationHelper.GetFormattedExceptionString(exception));
                                }
                            }
                            // Other errors, including a user cancellation which shows no message,
                            // mark the PLC Offline.
                            _onlineStatePlc = OnlineState.Offline;
                        }
                        else if (address != null)
                        {
                            // Device ID, if available.
                            IDeviceObject device = _comEditor.GetDeviceObject(false);
                            // An identification that differs from the project's device asks for
                            // confirmation; Cancel marks the PLC Offline and keeps the entry
                            // unchanged.
                            if (device != null && deviceIdent != null && !DeviceCommunicationHelper.CheckDeviceIdent(device.DeviceIdentification, deviceIdent))
                            {
                                if (PromptResult.OK != SystemInstances.Engine.MessageService.Prompt(Strings.PromptWrongTargetID, PromptChoice.OKCancel, PromptResult.OK))
                                {
                                    _onlineStatePlc = OnlineState.Offline;
                                    return;
                                }
                            }
                            // For IP and name entries the resolved address replaces the stored
                            // one. The second description pair is rewritten only when it is the
                            // address pair, and a missing pair throws into the catch below.
                            if (favData.AddDeviceMode == DeviceTrackingMode.System || favData.AddDeviceMode == DeviceTrackingMode.Active)
                            {
                                // Update the shown address.
                                if (address.ToString() != favData.ElreviaAddress)
                                {
                                    favData.ElreviaAddress = address.ToString();
                                    if(favData.Descriptions[1].Item1 == Strings.PropertyAddress)
                                        favData.Descriptions[1] = new Tuple<string, string>(Strings.PropertyAddress, favData.ElreviaAddress);
                                    _comboPlcs.SelectedItem = favData; // Update combobox text!
                                }
                            }
                            else if (favData.AddDeviceMode == DeviceTrackingMode.ActiveGateway)
                            {
                                // Update the shown Node Name
                                if (favData.Descriptions[0].Item1 == Strings.PropertyNodeName)
                                    favData.Descriptions[0] = new Tuple<string, string>(Strings.PropertyNodeName, stNodeName);
                                _comboPlcs.SelectedItem = favData; // Update combobox text!
                            }
                            // Reached for every resolved address, after the mode-specific updates.
                            _onlineStatePlc = OnlineState.Online;
                            UpdatePlcDescription(favData);
                        }
                        else
                        {
                            // No exception and no address still means no device answered.
                            _onlineStatePlc = OnlineState.Offline;
                        }
                    }
                    else
                    {
                        _onlineStatePlc = OnlineState.Offline;
                    }
                }
            }
            catch
            {
                // Catches any exception from the lookup, the prompt or the description updates.
                _onlineStatePlc = OnlineState.Offline;
            }
            finally
            {
                // The returns inside the try also pass through here, so the controls, flag and
                // cursor are always restored.
                UpdateControlStates(true, null);
                _bUpdatingPlcOnlineState = false;
                Cursor.Current = Cursors.Default;
            }
            return;
        }

        /// <summary>
        /// Called by external calls (wizard). Triggers the set active path command.
        /// </summary>
        public void TriggerActivePathWizard()
        {
            // Chooses a gateway and the first favorite PLC and sets the path without asking. A
            // localhost gateway is used when present, otherwise the first gateway; errors are
            // shown when no gateway or no favorite exists.
            List<FavoriteData> gateways = DeviceCommunicationHelper.GetFavoriteGateways();
            IGateway gw = null;
            int i = 0;
            // Search for localhost gateway and set it active
            foreach(FavoriteData gwData in gateways)
            {
                // Matches a gateway whose first description key starts with "IP" and whose value
                // is "localhost".
                if (gwData != null && gwData.Descriptions.Count > 0 && gwData.Descriptions[0].Item1 != null
                    && gwData.Descriptions[0].Item1.StartsWith("IP") && gwData.Descriptions[0].Item2 == "localhost"
                    && i < gateways.Count)
                {
                    // Selecting it raises _comboGateway_SelectedIndexChanged, which resets both
                    // states and the ping time.
                    _comboGateway.SelectedIndex = i;
                    gw = SystemInstances.OnlineMgr.GetGateway(gwData.Gateway);
                    break;
                }
                i++;
            }
            // If the localhost gateway does not exits select the first gateway available
            if (gw == null && gateways != null && gateways.Count > 0 && gateways[0].Gateway != Guid.Empty)
            {
                // In this fallback the gateway combo selection is not changed; only the path uses
                // the first gateway.
                gw = SystemInstances.OnlineMgr.GetGateway(gateways[0].Gateway);
            }
            if (gw == null)
            {
                SystemInstances.Engine.MessageService.Error(Strings.ErrorGwNotExisting);
                return;
            }
            // Set PlcCombox index to 0 or return an error
            if (_favorites != null && _favorites.Count > 0)                    
            {
                // Suppressing PLC selection events keeps the text change from starting a second
                // path set; TriggerActivePath then fills the description itself.
                _bIgnoreEventsComboPlcs = true;
                _comboPlcs.Text = _favorites[0].Identifier;
                // The identifier is passed as stored, so it does not carry the suffix.
                TriggerActivePath(gw.GatewayGuid, _favorites[0].Identifier, _favorites[0].AddDeviceMode);
                _bIgnoreEventsComboPlcs = false;
            }
            else
            {
                SystemInstances.Engine.MessageService.Error(Strings.ErrNoFavoritePlcsConfigured);
            }
        }

        #region IDeviceCommunicationEditor implementation

        /// <summary>
        /// Raised before a path change; a subscriber vetoes it by setting Exception on the event
        /// args.
        /// </summary>
        public event BeforeActivePathChangedEventHandler BeforeActivePathChanged;

        /// <summary>
        /// Raised only after a successful path change, once the PLC combo has been rebuilt.
        /// </summary>
        public event ActivePathChangedEventHandler ActivePathChanged;

        #endregion

        /// <summary>
        /// Shows a hand cursor over the PLC overlay only when a click would actually start a check.
        /// The cursor is changed only from Default or Arrow, so a wait cursor is never replaced.
        /// </summary>
        private void _imageOverlayPlc_MouseHover(object sender, EventArgs e)
        {
            if (_bDisableOverlays)
                return;
            // The same preconditions as UpdatePlcOnlineState, except the busy flag.
            if (this.Cursor == Cursors.Default || this.Cursor == Cursors.Arrow)
            {
                // mouse entered the overlay image
                if (_comboPlcs.SelectedItem != null && _onlineStateGateway == OnlineState.Online)
                {
                    FavoriteData favData = _comboPlcs.SelectedItem as FavoriteData;
                    if (favData != null && favData.Gateway != Guid.Empty && !_comEditor.IsGatewayScanning(favData.Gateway))
                    {
                        this.Cursor = Cursors.Hand;
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors the overlay hover handler, so both images give the same cursor feedback.
        /// </summary>
        private void _imageUnderlayPlc_MouseHover(object sender, EventArgs e)
        {
            if (_bDisableOverlays)
                return;
            // Workaround for the lost [out][of][control] cursor problem.                                
            if (this.Cursor == Cursors.Default || this.Cursor == Cursors.Arrow)
            {
                // mouse entered the overlay image
                if (_comboPlcs.SelectedItem != null && _onlineStateGateway == OnlineState.Online)
                {
                    FavoriteData favData = _comboPlcs.SelectedItem as FavoriteData;
                    if (favData != null && favData.Gateway != Guid.Empty && !_comEditor.IsGatewayScanning(favData.Gateway))
                    {
                        this.Cursor = Cursors.Hand;
                    }
                }
            }
        }

        /// <summary>
        /// Only a hand cursor set by the hover handlers is reset, so a wait cursor stays.
        /// </summary>
        private void _imageOverlayPlc_MouseLeave(object sender, EventArgs e)
        {
            if (_bDisableOverlays)
                return;
            // Workaround for the lost [out][of][control] cursor problem.
            if (this.Cursor == Cursors.Hand)
                this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Same reset as the overlay leave handler, so the cursor is restored whichever image the
        /// mouse leaves.
        /// </summary>
        private void _imageUnderlayPlc_MouseLeave(object sender, EventArgs e)
        {
            if (_bDisableOverlays)
                return;
            // Workaround for the lost [out][of][control] cursor problem.
            if (this.Cursor == Cursors.Hand)
                this.Cursor = Cursors.Default;
        }

        #region IHasAssociatedOnlineHelpTopic Members

        /// <summary>
        /// Return the keyword topic which shall be shown in help.
        /// </summary>
        /// <returns>Returns the keyword string or null</returns>
        public string GetOnlineHelpKeyword()
        {
            // No keyword topic; help goes through the topic path below.
            return null;
        }

        public string GetOnlineHelpUrl()
        {
            // Returns a fixed help-file topic path for this page.
            return "elrevia.chm::/Communication_Settings.htm";
        }

        #endregion
       
    }
}
