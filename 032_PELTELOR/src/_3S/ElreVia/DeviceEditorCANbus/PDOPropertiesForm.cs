/*
 * Edits one CANopen PDO's COB-ID, RTR flag, transmission type, sync count, event time and inhibit
 * time in a modal dialog. The caller calls SetFormData to fill the controls from a PDO, shows the
 * form, and, if the result is OK, calls GetFormData to write the edited values back into the same
 * PDO. The error text that errorProvider1 holds for the COB-ID control acts as the shared validity
 * flag: the OK button and GetFormData both refuse a COB-ID that has error text. _bCobIdChange
 * records whether the user touched the COB-ID or RTR box, so an untouched COB-ID string is never
 * rewritten.
 */
using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.EdsFiles;
using PELTELOR.ElreVia.DeviceEditorCANbus.Controls;
using PELTELOR.ElreVia.DeviceEditorCANbusDevice.Controls;


namespace PELTELOR.ElreVia.DeviceEditorCANbus
{
	/// <summary>
	/// Dialog for editing the properties of a PDO.
	/// </summary>
	[PELTELOR.ElreVia.Core.OnlineHelp.AssociatedOnlineHelpTopicAttribute(
		"core_canbus_configuration_editor.chm::/canopen_manager_dialog.htm")]
	public class PDOPropertiesForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button _btOK;
		private System.Windows.Forms.Button _btCancel;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ComboBox _cbbTransmissionType;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.NumericUpDown _numNumberOfSyncs;
		private System.Windows.Forms.NumericUpDown _numEventTime;
		private System.Windows.Forms.NumericUpDown _numInhibitTime;
		/// <summary>
		/// Its error text on _numCobId is read back as the validity state of the COB-ID, not only
		/// shown to the user.
		/// </summary>
		private System.Windows.Forms.ErrorProvider errorProvider1;
		/// <summary>
		/// Shows and takes the 11-bit COB-ID in hexadecimal.
		/// </summary>
		private NumericalHexControl _numCobId;
		private CheckBox _ckbRTR;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Variables to control the initialization of the PDOProperties Dialog
		/// </summary>
		private bool _bPDOEventTimerAvailable;
		/// <summary>
		/// Copied from the PDO so the transmission-type handler can enable the inhibit field
		/// without the PDO at hand.
		/// </summary>
		private bool _bPDOInhibitTimerAvailable;
		/// <summary>
		/// True when bit 31 of the stored COB-ID is clear; GetFormData sets bit 31 again when this
		/// is false.
		/// </summary>
		private bool _bPDOEnabled;
		private uint _uiNodeId = 1;
		/// <summary>
		/// Set by any COB-ID or RTR change; GetFormData rewrites the COB-ID string only when it is
		/// true.
		/// </summary>
		private bool _bCobIdChange;
		/// <summary>
		/// RPDO mode hides the RTR box and leaves out the 252 and 253 transmission types.
		/// </summary>
		private bool _bRPDO_Mode;


		/// <summary>
		/// Konstruktor
		/// </summary>
		public PDOPropertiesForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PDOPropertiesForm));
			this._btOK = new System.Windows.Forms.Button();
			this._btCancel = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this._cbbTransmissionType = new System.Windows.Forms.ComboBox();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this._numNumberOfSyncs = new System.Windows.Forms.NumericUpDown();
			this._numEventTime = new System.Windows.Forms.NumericUpDown();
			this._numInhibitTime = new System.Windows.Forms.NumericUpDown();
			this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
			this._numCobId = new PELTELOR.ElreVia.DeviceEditorCANbusDevice.Controls.NumericalHexControl();
			this._ckbRTR = new System.Windows.Forms.CheckBox();
			((System.ComponentModel.ISupportInitialize)(this._numNumberOfSyncs)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._numEventTime)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._numInhibitTime)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._numCobId)).BeginInit();
			this.SuspendLayout();
			// 
			// _btOK
			// 
			resources.ApplyResources(this._btOK, "_btOK");
			this._btOK.Name = "_btOK";
			this._btOK.Click += new System.EventHandler(this._btOK_Click);
			// 
			// _btCancel
			// 
			this._btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			resources.ApplyResources(this._btCancel, "_btCancel");
			this._btCancel.Name = "_btCancel";
			// 
			// label1
			// 
			this.label1.AutoEllipsis = true;
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// _cbbTransmissionType
			// 
			this._cbbTransmissionType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources(this._cbbTransmissionType, "_cbbTransmissionType");
			this._cbbTransmissionType.Name = "_cbbTransmissionType";
			this._cbbTransmissionType.SelectedIndexChanged += new System.EventHandler(this._cbbTransmissionType_SelectedIndexChanged);
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// label4
			// 
			resources.ApplyResources(this.label4, "label4");
			this.label4.Name = "label4";
			// 
			// label5
			// 
			resources.ApplyResources(this.label5, "label5");
			this.label5.Name = "label5";
			// 
			// _numNumberOfSyncs
			// 
			resources.ApplyResources(this._numNumberOfSyncs, "_numNumberOfSyncs");
			this._numNumberOfSyncs.Name = "_numNumberOfSyncs";
			// 
			// _numEventTime
			// 
			resources.ApplyResources(this._numEventTime, "_numEventTime");
			this._numEventTime.Name = "_numEventTime";
			// 
			// _numInhibitTime
			// 
			resources.ApplyResources(this._numInhibitTime, "_numInhibitTime");
			this._numInhibitTime.Name = "_numInhibitTime";
			// 
			// errorProvider1
			// 
			this.errorProvider1.ContainerControl = this;
			// 
			// _numCobId
			// 
			this._numCobId.Hexadecimal = true;
			resources.ApplyResources(this._numCobId, "_numCobId");
			this._numCobId.Name = "_numCobId";
			this._numCobId.ValueChanged += new System.EventHandler(this._numCobId_ValueChanged);
			// 
			// _ckbRTR
			// 
			resources.ApplyResources(this._ckbRTR, "_ckbRTR");
			this._ckbRTR.Name = "_ckbRTR";
			this._ckbRTR.UseVisualStyleBackColor = true;
			this._ckbRTR.CheckedChanged += new System.EventHandler(this._ckbRTR_CheckedChanged);
			// 
			// PDOPropertiesForm
			// 
			this.AcceptButton = this._btOK;
			resources.ApplyResources(this, "$this");
			this.CancelButton = this._btCancel;
			this.Controls.Add(this._ckbRTR);
			this.Controls.Add(this._numCobId);
			this.Controls.Add(this.label5);
			this.Controls.Add(this._numInhibitTime);
			this.Controls.Add(this._numEventTime);
			this.Controls.Add(this._numNumberOfSyncs);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.label3);
			this.Controls.Add(this._cbbTransmissionType);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this._btCancel);
			this.Controls.Add(this._btOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PDOPropertiesForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			((System.ComponentModel.ISupportInitialize)(this._numNumberOfSyncs)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._numEventTime)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._numInhibitTime)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._numCobId)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		#region public Methodes
		/// <summary>
		/// Sets the Data to the all form Controls (Set the Form for CanOpen Manager)
		/// </summary>
		/// <param name="uiNodeId">NodeId of the CanOpenConfiguration</param>
		/// <param name="pdo">Actually PDO which will be editet</param>
		public void SetFormData(bool bRPDO, PDO pdo, uint uiNodeId)
		{
			// Initialize Data
			_bRPDO_Mode = bRPDO;
			_uiNodeId = uiNodeId;
			// Bit 31 clear means the PDO is valid, so the enabled state comes from the numeric
			// COB-ID in pdodata.
			_bPDOEnabled = (pdo.pdodata.uiCobID & 0x80000000) == 0;
			bool bCalcRelativToNodeId;
			// Quote characters are removed before parsing; bCalcRelativToNodeId reports whether
			// the string is relative to the node ID.
			uint uiGenericCobID = CobIDHelper.CalcCobID(pdo.stGenericCobID.Replace(@"'", ""), out bCalcRelativToNodeId);
			// The box is checked when bit 30 is clear, that is when RTR is allowed.
			_ckbRTR.Checked =  ((uiGenericCobID & 0x40000000) == 0);

            _ckbRTR.Visible = !_bRPDO_Mode;

			//--------------> Form for CobIDs
			// Initialize form data
			uiGenericCobID &= 0x000007FF;	// 11Bit CobId: Bit 31,30 not onlyboth wert not longer part of the cobid
											// Bit 31		0: CobId valis, 1: nicht gültig
											// Bit 30       0: RTR allowed, 1: Not allowed

			//Set NodeId in cobid - if not set import is impossible
			if(bCalcRelativToNodeId)
			{
                    // A relative COB-ID becomes absolute, for example base 0x180 with node 5 gives
                    // 0x185, so GetFormData writes back the absolute value.
                    uiGenericCobID += _uiNodeId;
			}
			

			// Set MinMax
			_numCobId.Minimum = 0x00000000;
			_numCobId.Maximum = 0x000007FF;
						
			// Set Values
			if(uiGenericCobID >= _numCobId.Minimum && uiGenericCobID <= _numCobId.Maximum)
				_numCobId.Value = uiGenericCobID;


			// Indicate that No CobId change was made till now
			_numCobId_ValueChanged(null, null);
			// The explicit call sets the error state for the loaded value; the flag is reset
			// afterwards because setting Checked and Value above can fire the change handlers and
			// mark a change the user never made.
			_bCobIdChange = false;

			//--------------> Form for syncs, event and inhibit time
			_numNumberOfSyncs.Minimum = 1;
			_numNumberOfSyncs.Maximum = 240;
			_numNumberOfSyncs.Increment = 1;
			
			_numEventTime.Minimum = 0;
			_numEventTime.Maximum = 65535;
			_numEventTime.Increment = 10;
			
			_numInhibitTime.Minimum = 0;
			_numInhibitTime.Maximum = 65535;
			_numInhibitTime.Increment = 10;

			// Initialize form data			
			if(pdo.pdodata.uiTransmissionMinValue == 0)
				_cbbTransmissionType.Items.Add(Strings.TransmissionType0);		
			// Each option is offered only if the PDO's allowed min..max range covers it; the sync
			// option needs the whole range 1 to 240.
			if(pdo.pdodata.uiTransmissionMinValue <= 1 && pdo.pdodata.uiTransmissionMaxValue >= 240)
				_cbbTransmissionType.Items.Add(Strings.TransmissionType1_240);
            // Types 252 and 253 are offered for TPDOs only.
            if (!_bRPDO_Mode)
            {
                if (pdo.pdodata.uiTransmissionMinValue <= 252 && pdo.pdodata.uiTransmissionMaxValue >= 252)
                    _cbbTransmissionType.Items.Add(Strings.TransmissionType252);
                if (pdo.pdodata.uiTransmissionMinValue <= 253 && pdo.pdodata.uiTransmissionMaxValue >= 253)
                    _cbbTransmissionType.Items.Add(Strings.TransmissionType253);
            }
			if(pdo.pdodata.uiTransmissionMinValue <= 254 && pdo.pdodata.uiTransmissionMaxValue >= 254)
				_cbbTransmissionType.Items.Add(Strings.TransmissionType254);
			if(pdo.pdodata.uiTransmissionMinValue <= 255 && pdo.pdodata.uiTransmissionMaxValue >= 255)
				_cbbTransmissionType.Items.Add(Strings.TransmissionType255);			
					
			//--------------> Set the Index to the ComboBox
			switch(pdo.pdodata.usTransmissionType)
			{
				case 0:
					_cbbTransmissionType.SelectedItem = Strings.TransmissionType0;
					break;
				// In RPDO mode 252 is not listed, so the sync option is selected in its place;
				// likewise 253 falls back to 254 below.
				case 252:
                    if (!_bRPDO_Mode)
                    {
                        _cbbTransmissionType.SelectedItem = Strings.TransmissionType252;
                    }
                    else
                    {
                        _cbbTransmissionType.SelectedItem = Strings.TransmissionType1_240;
                    }
                    break;
				case 253:
                    if (!_bRPDO_Mode)
                    {
                        _cbbTransmissionType.SelectedItem = Strings.TransmissionType253;
                    }
                    else
                    {
                        _cbbTransmissionType.SelectedItem = Strings.TransmissionType254;
                    }
                    break;
				case 254:
					_cbbTransmissionType.SelectedItem = Strings.TransmissionType254;
					break;
				case 255:
					_cbbTransmissionType.SelectedItem = Strings.TransmissionType255;
					break;
				// Every other type, 1 to 251, selects the sync option.
				default:
					_cbbTransmissionType.SelectedItem = Strings.TransmissionType1_240;
					break;				
			}
			
			// Initialize SyncTimeout
			if(pdo.pdodata.usTransmissionType > 0 && pdo.pdodata.usTransmissionType <= 240)
			{
				_numNumberOfSyncs.Enabled = true;
				// Only types 1 to 240 are a sync count; the control's range 1..240 set above
				// accepts them.
				_numNumberOfSyncs.Value = pdo.pdodata.usTransmissionType;
			}
			else
				_numNumberOfSyncs.Enabled = false;
			
			// Initialize EventTimer
			_bPDOEventTimerAvailable = pdo.pdodata.bPDOEventTimerAvailable;
			// Event and inhibit times only apply to types 254 and 255, and only if the PDO
			// supports them.
			if(_bPDOEventTimerAvailable && pdo.pdodata.usTransmissionType >= 254)
			{
				_numEventTime.Enabled = true;
				_numEventTime.Value = pdo.pdodata.uiEventTimer;
			}
			else
				_numEventTime.Enabled = false;

			// Initialize InhibitTimer
			_bPDOInhibitTimerAvailable = pdo.pdodata.bPDOInhibitTimeAvailable;
			if(_bPDOInhibitTimerAvailable && pdo.pdodata.usTransmissionType >= 254)
			{
				_numInhibitTime.Enabled = true;
				_numInhibitTime.Value = pdo.pdodata.uiInhibitTime;
			}
			else
				_numInhibitTime.Enabled = false;
		}
		/// <summary>
		/// Sets/Gives the Data from all form Dialog
		/// </summary>
		/// <param name="pdo">Actually PDO which is editet</param>
		public void GetFormData(PDO pdo)
		{
			// CobIds
			
			if(_bCobIdChange && errorProvider1.GetError(_numCobId) == "")
			{				
				uint uiGenericCobID = (uint)_numCobId.Value;
				// The numeric value holds only the 11 ID bits, so the valid and RTR bits are added
				// back here.
				if(!_bPDOEnabled)
					uiGenericCobID |= 0x80000000;
				if(!_ckbRTR.Checked)
					uiGenericCobID |=  0x40000000;
				// Written as an IEC hex literal, for example 0x181 with the PDO disabled gives
				// "16#80000181".
				pdo.stGenericCobID = "16#" + uiGenericCobID.ToString("X");
			}
			// Inhibit Time
			if(pdo.pdodata.bPDOInhibitTimeAvailable)
			{
				// Times are copied whenever supported, even if the field was disabled and so still
				// holds its loaded value.
				pdo.pdodata.uiInhibitTime = (uint)_numInhibitTime.Value;	
			}
			// Event Timer
			if(pdo.pdodata.bPDOEventTimerAvailable)
			{
				pdo.pdodata.uiEventTimer = (uint)_numEventTime.Value;				
			}
			// Transmission Type
			if(_cbbTransmissionType.SelectedItem == null)
				return;
			// The selection is matched by its display text against each option string.
			if(_cbbTransmissionType.SelectedItem.ToString() == Strings.TransmissionType0)
			{
				pdo.pdodata.usTransmissionType = 0;					
			}
			if(_cbbTransmissionType.SelectedItem.ToString() == Strings.TransmissionType252)
			{
				pdo.pdodata.usTransmissionType = 252;
			}
			if(_cbbTransmissionType.SelectedItem.ToString() == Strings.TransmissionType253)
			{
				pdo.pdodata.usTransmissionType = 253;
			}
			if(_cbbTransmissionType.SelectedItem.ToString() == Strings.TransmissionType254)
			{
				pdo.pdodata.usTransmissionType = 254;
			}
			if(_cbbTransmissionType.SelectedItem.ToString() == Strings.TransmissionType255)
			{
				pdo.pdodata.usTransmissionType = 255;
			}
			if(_cbbTransmissionType.SelectedItem.ToString() == Strings.TransmissionType1_240)
			{
				// The sync option stores the number of syncs itself, for example 5 syncs gives
				// type 5.
				pdo.pdodata.usTransmissionType = (ushort)_numNumberOfSyncs.Value;
			}
		}
		#endregion
		

		#region eventhandlers

		private void _btOK_Click(object sender, System.EventArgs e)
		{
			string strWarning = errorProvider1.GetError(_numCobId);
			// Empty error text means the COB-ID passed CheckPDOCobID; otherwise the dialog stays
			// open.
			if(strWarning == "")
			{	
				this.Close();
				this.DialogResult = DialogResult.OK;
			}
			else
			{
				// Clearing and setting the same text again shows the error icon once more.
				errorProvider1.SetError(_numCobId, null);
				errorProvider1.SetError(_numCobId, strWarning);
			}
		}

		#region eventhandlers to enable and disable Time settings
		/// <summary>
		/// eventhandler beim Umschalten auf sync Transmission
		/// </summary>
		private void _cbbTransmissionType_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Stays -1 for 0, 252 and 253, so both timer fields get disabled for those types.
			int iTransmissionType = -1;
			//SYNC transmission
			if(_cbbTransmissionType.SelectedItem.ToString() == Strings.TransmissionType1_240)
			{
				// Sync gets 0 only to stay below 254; the actual count comes from
				// _numNumberOfSyncs.
				iTransmissionType = 0;
				_numNumberOfSyncs.Enabled = true;
			}
			else
					_numNumberOfSyncs.Enabled = false;
			
			//async trnsmission 254
			if(_cbbTransmissionType.SelectedItem.ToString() == Strings.TransmissionType254)
				iTransmissionType = 254;
			
			//async trnsmission 255
			if(_cbbTransmissionType.SelectedItem.ToString() == Strings.TransmissionType255)
				iTransmissionType = 255;

			//special case: 252 and 253 only available for TPDOs
			
			// Enable/Disable changeable EventTimer and InhibitTimer
			if(_bPDOEventTimerAvailable && iTransmissionType >= 254)
				_numEventTime.Enabled = true;
			else
				_numEventTime.Enabled = false;
			
			// Timer fields are enabled only for 254 or 255 and only when the PDO supports them.
			if(_bPDOInhibitTimerAvailable && iTransmissionType >= 254)
				_numInhibitTime.Enabled = true;
			else
				_numInhibitTime.Enabled = false;
		}
		#endregion

		private void _numCobId_ValueChanged(object sender, System.EventArgs e)
		{
			// Every value change marks the COB-ID as edited, including changes made from
			// SetFormData before it resets the flag.
			_bCobIdChange = true;
			if(!CobIDHelper.CheckPDOCobID((uint)_numCobId.Value))
			{		
				string strError = string.Format(Strings.ErrorCobIDOutsideRange, 
				  _numCobId.Text);
				// The error text, built from the displayed hex text, blocks both OK and the
				// write-back in GetFormData.
				errorProvider1.SetError(_numCobId, strError);
			}
			else
				errorProvider1.SetError(_numCobId, null);
		}
		
		/// <summary>
		/// Toggling RTR changes bit 30 of the COB-ID, so it also counts as a COB-ID change.
		/// </summary>
		private void _ckbRTR_CheckedChanged(object sender, EventArgs e)
		{
			// CobId Changes
			_bCobIdChange = true;
		}

		#endregion
	}
}
