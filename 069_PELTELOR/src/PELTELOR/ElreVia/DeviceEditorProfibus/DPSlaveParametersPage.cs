/*
 * Parameter page for a DP slave showing station address, ident number, minimum TSDR, watchdog and
 * lock state, plus the embedded user-parameter control. Values live in a SlaveConfigModel that
 * register creates together with an update handler bound to the editor, so register must run
 * before Reload or Save. Each control's change handler writes straight into the model, and model
 * change events refill the controls. One station status byte carries both the watchdog flag and
 * the two lock bits.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.ComponentModel.Design;

using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceEditorProfibus.Util;
using UpdateHandler = PELTELOR.ElreVia.DeviceEditor.Util.UpdateHandler;




namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
	[AssociatedOnlineHelpTopic("core.DeviceProfibusDP.Editor.chm::/DP_Parameters_of_a_DP_Slave.htm")]
	internal class DPSlaveParametersPage : UserControl, IDPEditorPage
	{
		private System.Windows.Forms.GroupBox _identificationGroup;
		private System.Windows.Forms.NumericUpDown _stationAddress;
		private System.Windows.Forms.Label _StationAddressLabel;
		private System.Windows.Forms.Label _identNumberLabel;
		private System.Windows.Forms.TextBox _identNumber;
		private System.Windows.Forms.GroupBox _parameterGroup;
		private System.Windows.Forms.NumericUpDown _tsdr;
		private System.Windows.Forms.Label _tsdrLabel;
		private System.Windows.Forms.Label _lockLabel;
		private System.Windows.Forms.GroupBox _watchdogGroup;
		private System.Windows.Forms.CheckBox _wdControl;
		private System.Windows.Forms.Label _wdTimeLabel;
		private System.Windows.Forms.NumericUpDown _wdTime;
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.ComboBox _lock;
		#region Members
		private UserParameterControl _userParameter;
		private DPEditorPageHelper _helper;
		private System.Windows.Forms.Button _btGroups;
		private PictureBox pictureBox1;
		private SlaveConfigModel configModel; 
		private UpdateHandler updateHandler;
		#endregion

		#region CTor
		public DPSlaveParametersPage()
		{
			InitializeComponent();
			InitControls();
		}

		#endregion

		#region IEditorPageGeometry Members
		public string PageIdentifier
		{
			get { return "DPSlaveParametersPage"; }
		}
		#endregion

		#region IDPEditorPage Members
		/// <summary>
		/// Each call builds a fresh model and update handler and points the user-parameter control
		/// at the factory and model; the calling editor guards it to run once.
		/// </summary>
		internal void register(IConnectorEditor editor, IUsrPrmFactory factory)  
		{
			this.configModel = new SlaveConfigModel();
			this.updateHandler = new UpdateHandler(editor, configModel);
			this._helper = factory.Helper; 
			_userParameter.Factory = factory;
			_userParameter.UsrPrmContainer = configModel;
			// Any model property change redraws the fixed controls and the user-parameter display;
			// failures are shown as an error message rather than thrown.
			this.configModel.PropertyChanged += delegate(Object c, PropertyChangedEventArgs e)
			{
				try
				{
					this.ApplyModel();
					_userParameter.RefreshDisplay(this.configModel);
				}
				catch (Exception ex)
				{
					PELTELOR.ElreVia.Core.SystemInstances.Engine.MessageService.Error("Unexpected Error:\n" + ex.Message);
				}
			};
		}

		/// <summary>
		/// Releases the update handler made by register; it is called from the page's Disposed
		/// handler.
		/// </summary>
		public void unregister(IConnectorEditor editor)
		{
			updateHandler.Dispose();
		}
		#endregion

		#region IEditorPage Members

		public string PageName
		{
			get { return Strings.DPParametersPage_Name; }
		}

		public System.Drawing.Icon Icon
		{
			get { return null; }
		}

		public System.Windows.Forms.Control Control
		{
			get { return this; }
		}

		public void Reload()
		{
			// Model events are off while the update handler refills the model; ApplyModel then
			// fills the controls once.
			this.configModel.EnableEvents = false;
			updateHandler.Reload();
			this.configModel.EnableEvents = true;
			ApplyModel();
			_userParameter.Reload();
		}

		public void Save(bool bCommit)
		{
			// Under Mono a box takes the first change of its text after its value was set for its own and
			// raises no KeyUp, so an address typed over the 0 the box was made with reached no ValueChanged:
			// the address shown is taken here, and its change handler writes it before the model is saved.
			decimal dAddress;
			if (decimal.TryParse(_stationAddress.Text, out dAddress) && dAddress >= _stationAddress.Minimum && dAddress <= _stationAddress.Maximum)
				_stationAddress.Value = dAddress;
			updateHandler.Save(bCommit);
			// After saving, the device's meta object is marked initialized the first time it is
			// not yet marked.
			IConnector connector = updateHandler.GetConnector(true);
			if (connector.GetDeviceObject() != null)
			{
				var metaObject = connector.GetDeviceObject().MetaObject;
				if (!DeviceInitStatus.CheckInitialized(metaObject))
				{
					DeviceInitStatus.MarkInitialized(metaObject);
				}
			}
			_userParameter.EndEdit(!bCommit);
		}
		#endregion

		protected override void Dispose ( bool disposing )
		{
			if(disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region IDPParamPage Members
		
		private void InitControls()
		{
			// Item order matters: the combo index encodes the two lock bits of the station status,
			// index 1 for 0x40 and 2 for 0x80.
			_lock.Items.Clear();

			_lock.Items.Add(Strings.DPSlave_TSDRUnlock);
			_lock.Items.Add(Strings.DPSlave_WillBeUnlocked);
			_lock.Items.Add(Strings.DPSlave_Lock);
			_lock.Items.Add(Strings.DPSlave_Unlock);
		}

		private void ApplyModel()
		{
			// Events stay off while the controls are filled, because setting each control fires
			// its change handler, which writes the value back into the model.
			this.configModel.EnableEvents = false;
			// NumericUpDown throws on values outside its range, so a model address above 126 fails
			// here.
			this._stationAddress.Value = this.configModel.StationAddress;
            this._identNumber.Text = this.configModel.IdentNumber;
            this._tsdr.Value = this.configModel.MinTsdr;
            this._wdTime.Value = this.configModel.WatchdogTime;
			
			var statusByte = this.configModel.StationStatus;
			// Example: status 0xC8 checks the watchdog box and gives lock index 1 + 2 = 3.
			this._wdControl.Checked = (statusByte & 0x08) == 0x08; 
			var zustand = 0;
            if ((statusByte & 0x40) == 0x40)
                zustand += 1;
            if ((statusByte & 0x80) == 0x80)
                zustand += 2;
            this._lock.SelectedIndex = zustand;

            this.configModel.EnableEvents = true;
		}
		#endregion

		/// <summary>
		/// KeyUp to prevent 'paste' negative numbers into NumericUpDown 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnKeyUp(object sender, KeyEventArgs e)
		{			
			// Reading Value makes the box parse its typed text and clamp it to Minimum..Maximum,
			// so a pasted -5 becomes 0 and ValueChanged writes it to the model at once. Writing
			// the same value back raises nothing further.
			NumericUpDown _sender = sender as NumericUpDown;
			if (_sender != null)
				_sender.Value = _sender.Value;
		}

		private void _btGroups_Click(object sender, System.EventArgs e)
		{
			// Slave group settings are saved only when the dialog closes with OK. The device is
			// fetched with bToModify false.
			using (var form = new DPMasterGroupForm(this._helper))
			{
				var device = this._helper.GetDevice(false);
				form.SetSlave(device);
				if (form.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					form.SaveSlaveGroupSetting();
				}
			}
		}

		private void _stationAddress_ValueChanged(object sender, System.EventArgs e)
		{
			// The address range 0..126 fits a byte, and _tsdr tops out at 255, so neither
			// conversion overflows.
			this.configModel.StationAddress = Convert.ToByte(this._stationAddress.Value);
		}

		private void _tsdr_ValueChanged(object sender, System.EventArgs e)
		{
			this.configModel.MinTsdr = Convert.ToByte(this._tsdr.Value);
		}

        private void _lock_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			var _stationStatus = this.configModel.StationStatus;
			// Both lock bits are cleared first so no stale bit survives. Example: index 2 on
			// status 0x48 gives 0x08 | 0x80 = 0x88.
			_stationStatus = (byte)(_stationStatus & ~0xc0);
			var zustand = this._lock.SelectedIndex;
			if ((zustand & 0x01) == 0x01)
				_stationStatus = (byte)(_stationStatus | 0x40);
			if ((zustand & 0x02) == 0x02)
				_stationStatus = (byte)(_stationStatus | 0x80);
			this.configModel.StationStatus = _stationStatus;
		}

		private void _wdControl_CheckedChanged(object sender, System.EventArgs e)
		{
			var _stationStatus = this.configModel.StationStatus;
			// Only bit 0x08 changes here; the lock bits are kept.
			_stationStatus = (byte)(_stationStatus & ~0x08);
			if (_wdControl.Checked)
				_stationStatus = (byte)(_stationStatus | 0x08);
			this.configModel.StationStatus = _stationStatus;
		}

		private void _wdTime_ValueChanged(object sender, System.EventArgs e)
		{
			this.configModel.WatchdogTime = Convert.ToUInt32(this._wdTime.Value);
		}

		#region IInitializeParameterSet Members

		/// <summary>
		/// Parameter changes forwarded by the connector editor are ignored; this page refreshes
		/// through its model instead.
		/// </summary>
		public void UpdateParameter(IParameter parameter, IDataElement dataelement, String[] path)
		{
		}
		#endregion

		#region
		#region Windows Form Designer generated code
		/// <summary>
		/// Sets the control ranges: address 0..126, TSDR 0..255, and watchdog 20..650250 in steps
		/// of 10. It also makes the ident number read-only and hooks OnKeyUp on all three number
		/// boxes.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DPSlaveParametersPage));
			this._identificationGroup = new System.Windows.Forms.GroupBox();
			this._identNumber = new System.Windows.Forms.TextBox();
			this._stationAddress = new System.Windows.Forms.NumericUpDown();
			this._StationAddressLabel = new System.Windows.Forms.Label();
			this._identNumberLabel = new System.Windows.Forms.Label();
			this._parameterGroup = new System.Windows.Forms.GroupBox();
			this._lock = new System.Windows.Forms.ComboBox();
			this._tsdr = new System.Windows.Forms.NumericUpDown();
			this._tsdrLabel = new System.Windows.Forms.Label();
			this._lockLabel = new System.Windows.Forms.Label();
			this._watchdogGroup = new System.Windows.Forms.GroupBox();
			this._wdControl = new System.Windows.Forms.CheckBox();
			this._wdTimeLabel = new System.Windows.Forms.Label();
			this._wdTime = new System.Windows.Forms.NumericUpDown();
			this._userParameter = new UserParameterControl();
			this._btGroups = new System.Windows.Forms.Button();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this._identificationGroup.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this._stationAddress)).BeginInit();
			this._parameterGroup.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this._tsdr)).BeginInit();
			this._watchdogGroup.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this._wdTime)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// _identificationGroup
			// 
			this._identificationGroup.Controls.Add(this._identNumber);
			this._identificationGroup.Controls.Add(this._stationAddress);
			this._identificationGroup.Controls.Add(this._StationAddressLabel);
			this._identificationGroup.Controls.Add(this._identNumberLabel);
			resources.ApplyResources(this._identificationGroup, "_identificationGroup");
			this._identificationGroup.Name = "_identificationGroup";
			this._identificationGroup.TabStop = false;
			// 
			// _identNumber
			// 
			resources.ApplyResources(this._identNumber, "_identNumber");
			this._identNumber.Name = "_identNumber";
			this._identNumber.ReadOnly = true;
			// 
			// _stationAddress
			// 
			resources.ApplyResources(this._stationAddress, "_stationAddress");
			this._stationAddress.Maximum = new decimal(new int[] {
            126,
            0,
            0,
            0});
			this._stationAddress.Name = "_stationAddress";
			this._stationAddress.ValueChanged += new System.EventHandler(this._stationAddress_ValueChanged);
			this._stationAddress.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnKeyUp);
			// 
			// _StationAddressLabel
			// 
			resources.ApplyResources(this._StationAddressLabel, "_StationAddressLabel");
			this._StationAddressLabel.Name = "_StationAddressLabel";
			// 
			// _identNumberLabel
			// 
			resources.ApplyResources(this._identNumberLabel, "_identNumberLabel");
			this._identNumberLabel.Name = "_identNumberLabel";
			// 
			// _parameterGroup
			// 
			this._parameterGroup.Controls.Add(this._lock);
			this._parameterGroup.Controls.Add(this._tsdr);
			this._parameterGroup.Controls.Add(this._tsdrLabel);
			this._parameterGroup.Controls.Add(this._lockLabel);
			resources.ApplyResources(this._parameterGroup, "_parameterGroup");
			this._parameterGroup.Name = "_parameterGroup";
			this._parameterGroup.TabStop = false;
			// 
			// _lock
			// 
			this._lock.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources(this._lock, "_lock");
			this._lock.Name = "_lock";
			this._lock.SelectedIndexChanged += new System.EventHandler(this._lock_SelectedIndexChanged);
			// 
			// _tsdr
			// 
			resources.ApplyResources(this._tsdr, "_tsdr");
			this._tsdr.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
			this._tsdr.Name = "_tsdr";
			this._tsdr.ValueChanged += new System.EventHandler(this._tsdr_ValueChanged);
			this._tsdr.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnKeyUp);
			// 
			// _tsdrLabel
			// 
			resources.ApplyResources(this._tsdrLabel, "_tsdrLabel");
			this._tsdrLabel.Name = "_tsdrLabel";
			// 
			// _lockLabel
			// 
			resources.ApplyResources(this._lockLabel, "_lockLabel");
			this._lockLabel.Name = "_lockLabel";
			// 
			// _watchdogGroup
			// 
			this._watchdogGroup.Controls.Add(this._wdControl);
			this._watchdogGroup.Controls.Add(this._wdTimeLabel);
			this._watchdogGroup.Controls.Add(this._wdTime);
			resources.ApplyResources(this._watchdogGroup, "_watchdogGroup");
			this._watchdogGroup.Name = "_watchdogGroup";
			this._watchdogGroup.TabStop = false;
			// 
			// _wdControl
			// 
			resources.ApplyResources(this._wdControl, "_wdControl");
			this._wdControl.Name = "_wdControl";
			this._wdControl.CheckedChanged += new System.EventHandler(this._wdControl_CheckedChanged);
			// 
			// _wdTimeLabel
			// 
			resources.ApplyResources(this._wdTimeLabel, "_wdTimeLabel");
			this._wdTimeLabel.Name = "_wdTimeLabel";
			// 
			// _wdTime
			// 
			this._wdTime.Increment = new decimal(new int[] {
            10,
            0,
            0,
            0});
			resources.ApplyResources(this._wdTime, "_wdTime");
			this._wdTime.Maximum = new decimal(new int[] {
            650250,
            0,
            0,
            0});
			this._wdTime.Minimum = new decimal(new int[] {
            20,
            0,
            0,
            0});
			this._wdTime.Name = "_wdTime";
			this._wdTime.Value = new decimal(new int[] {
            20,
            0,
            0,
            0});
			this._wdTime.ValueChanged += new System.EventHandler(this._wdTime_ValueChanged);
			this._wdTime.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnKeyUp);
			// 
			// _userParameter
			// 
			resources.ApplyResources(this._userParameter, "_userParameter");
			this._userParameter.Name = "_userParameter";
			// 
			// _btGroups
			// 
			resources.ApplyResources(this._btGroups, "_btGroups");
			this._btGroups.Name = "_btGroups";
			this._btGroups.UseVisualStyleBackColor = true;
			this._btGroups.Click += new System.EventHandler(this._btGroups_Click);
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = Strings.profibuslogo;
			resources.ApplyResources(this.pictureBox1, "pictureBox1");
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.TabStop = false;
			// 
			// $this
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.pictureBox1);
			this.Controls.Add(this._btGroups);
			this.Controls.Add(this._userParameter);
			this.Controls.Add(this._watchdogGroup);
			this.Controls.Add(this._identificationGroup);
			this.Controls.Add(this._parameterGroup);
			this.Name = "DPSlaveParametersPage";
			this._identificationGroup.ResumeLayout(false);
			this._identificationGroup.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this._stationAddress)).EndInit();
			this._parameterGroup.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this._tsdr)).EndInit();
			this._watchdogGroup.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this._wdTime)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
		#endregion
	}
}
