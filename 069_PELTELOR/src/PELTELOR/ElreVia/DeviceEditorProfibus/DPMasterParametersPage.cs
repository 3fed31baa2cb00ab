/*
 * Shows and edits the settings of a PROFIBUS DP master: station address, highest station address,
 * baud rate, auto clear, auto start, use defaults and a tree of the other components of the master
 * parameter set. Reload rebuilds the GSD defaults helper, fills the controls through InitControls
 * and installs a tree model. Edits arrive at OnContentChanged, which fetches the parameter for
 * modification and writes the component as a string, reloading instead when no parameter comes
 * back. UpdateParameter carries outside changes back into the controls, and _bInInit keeps those
 * programmatic updates from being written back. DPMasterParameterProvider lets the tree model
 * fetch the master parameter set through the same helper.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceObject;


namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
	[AssociatedOnlineHelpTopic("core.DeviceProfibusDP.Editor.chm::/DP_Parameters_of_a_DP_Master.htm")]
	internal class DPMasterParametersPage : System.Windows.Forms.UserControl, IDPEditorPage
	{
		private System.Windows.Forms.GroupBox _addressesGroup;
		private System.Windows.Forms.Label _StationAddressLabel;
		private System.Windows.Forms.Label _highestStationAddressLabel;
		private System.Windows.Forms.GroupBox _modeGroup;
		private System.Windows.Forms.CheckBox _autoClearMode;
		private System.Windows.Forms.Label _baudrateLabel;
		private System.Windows.Forms.CheckBox _useDefaults;
		private System.Windows.Forms.GroupBox _parametersGroup;
		private System.ComponentModel.Container components = null;
		private TreeTableView _parametersTree;
		private System.Windows.Forms.NumericUpDown _stationAddress;
		private System.Windows.Forms.NumericUpDown _highestStationAddress;
		private System.Windows.Forms.ComboBox _baudrate;
		private DPEditorPageHelper _helper;
		/// <summary>
		/// Set while controls are filled from parameters; every control event ends in
		/// OnContentChanged, which does nothing while this is true, so loaded values are not
		/// written back.
		/// </summary>
		private bool _bInInit;
		private System.Windows.Forms.CheckBox _autoStartup;
		private System.Windows.Forms.Button _btGroups;
		private PictureBox pictureBox1;
		/// <summary>
		/// Only active baud rates get entries, so the two indices differ once one is inactive: with
		/// entries false, true, true, selection 0 maps to list index 1 and selection 1 to list
		/// index 2.
		/// </summary>
		private Hashtable _htBaudrateToSelection = new Hashtable(); // key = index in gsd; value=slection index
		private Hashtable _htSelectionToBaudrate = new Hashtable(); // key = slection index value = index in gsd
		/// <summary>
		/// Rebuilt on each Reload from the parameter set read without modification; InitControls
		/// reads AutoClearSupported from it and SetDefaultParameters sets its Baudrate before
		/// reading timing values.
		/// </summary>
		private GsdDefaultsUtility _gsdutil;

		public DPMasterParametersPage(IConnectorEditor editor)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// The same helper is handed to the tree's parameter provider and to the groups dialog.
			_helper = new DPEditorPageHelper(editor);
		}

		#region IDPEditorPage Members

		public string PageName
		{
			get { return Strings.DPParametersPage_Name; }
		}

		public System.Drawing.Icon Icon
		{
			get { return null;  }
		}

		public System.Windows.Forms.Control Control
		{
			get { return this; }
		}

		public string PageIdentifier
		{
			get { return "DPMasterParametersPage"; }
		}

		/// <summary>
		/// The defaults helper must exist before InitControls, which reads it, and the tree model
		/// is built after InitControls so it gets the loaded Use defaults state.
		/// </summary>
		public void Reload()
		{
			try
			{
         _gsdutil = new GsdDefaultsUtility(_helper.GetParameterSet(false));
				InitControls();
				_parametersTree.BeginUpdate();
				_parametersTree.Model = new DPMasterParametersTreeModel(new DPMasterParameterProvider(_helper, MasterParams.MasterPrmSet.Id), _useDefaults.Checked);
				_parametersTree.ExpandAll();
			}
			finally
			{
				_parametersTree.EndUpdate();
			}
		}

		public void Save(bool bCommit)
		{
			// Closes any edit still open in the tree before the addresses are taken.
			TreeViewHelper.EndEdit(_parametersTree, !bCommit);
			// Under Mono a box takes the first change of its text after its value was set for its own and
			// raises no KeyUp, so an address typed then (a 1 over the 0 shown) reached no ValueChanged: the
			// addresses shown are taken here, and OnContentChanged writes them before the editor commits.
			TakeTypedNumber(_stationAddress);
			TakeTypedNumber(_highestStationAddress);
		}

		/// <summary>
		/// Assigns only a number inside the box's range: with range 0 to 125, text "1" sets Value 1
		/// and, if that differs, raises ValueChanged; "200" or "x" leaves Value as it is.
		/// </summary>
		private static void TakeTypedNumber(NumericUpDown box)
		{
			decimal dValue;
			if (decimal.TryParse(box.Text, out dValue) && dValue >= box.Minimum && dValue <= box.Maximum)
				box.Value = dValue;
		}

		/// <summary>
		/// A one-element path names a component of the master parameter set; an empty or null path
		/// means a scalar parameter. _bInInit stops the control updates below from writing the same
		/// values back.
		/// </summary>
		public void UpdateParameter(IParameter parameter, IDataElement dataelement, string[] path)
		{
			_bInInit = true;
			if (path != null 
				&& path.Length == 1 
				&& parameter.Id == MasterParams.MasterPrmSet.Id 
				&& (parameter as IDataElement).HasSubElements)
			{
				if (path[0] == MasterPrmComponents.baudrate.Name)
				{
					// The stored value is turned into a list index and then into a selection; an
					// inactive rate falls back to the first entry without writing it, and an empty
					// list leaves the selection untouched.
					int index= GsdDefaultsUtility.GetBaudrateIndex((int)ParameterUtil.GetNumeric(dataelement.Value));
					if(_htBaudrateToSelection.ContainsKey(index))
					{
						_baudrate.SelectedIndex = (int)_htBaudrateToSelection[index];
					}
					else if (_baudrate.Items.Count > 0)
					{
						_baudrate.SelectedIndex = 0; //default
					}
				}
				else if (path[0] == MasterPrmComponents.bpFlag.Name)
				{
					long val = ParameterUtil.GetNumeric(dataelement.Value);
					// Only bit 0x80 counts: 0x80 or 0x81 checks the box, 0x01 clears it.
					_autoClearMode.Checked = ((byte)(val & 0x80) == 0x80);
				}
				else if (path[0] == MasterPrmComponents.fdlAdd.Name)
				{
					long val = ParameterUtil.GetNumeric(dataelement.Value);
					// Only the low byte is used, so 0x105 shows as 5.
					_stationAddress.Value = (byte)((byte)val & 0xff);
				}
				else if (path[0] == MasterPrmComponents.hsa.Name)
				{
					long val = ParameterUtil.GetNumeric(dataelement.Value);
					byte hsa = (byte)((byte)val & 0xff);
					// Only the shown value is clamped: a stored 126 shows as 125 and is not
					// written back.
					if (hsa <= _highestStationAddress.Maximum)
						_highestStationAddress.Value = hsa;
					else
						_highestStationAddress.Value = _highestStationAddress.Maximum;
				}
				else
				{
					// Components without a dedicated control are refreshed in the tree.
					this.Model.UpdateNode(dataelement);
				}
			}
			else if (path == null || path.Length == 0)
			{
				if (parameter.Id == MasterParams.AutoStart.Id)
				{
					_autoStartup.Checked = ParameterUtil.GetBool(parameter.Value);
				}
				if (parameter.Id == MasterParams.UseDefaults.Id)
				{
					_useDefaults.Checked = ParameterUtil.GetBool(parameter.Value);
				}
			}
			// Restored so later user edits reach the parameters again.
			_bInInit = false;
		}

		#endregion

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

		protected override void OnLoad(EventArgs e)
		{
			// Columns are fitted once the page has its loaded size.
			base.OnLoad (e);
			AdjustColumnWidths(true);
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DPMasterParametersPage));
			this._addressesGroup = new System.Windows.Forms.GroupBox();
			this._stationAddress = new System.Windows.Forms.NumericUpDown();
			this._StationAddressLabel = new System.Windows.Forms.Label();
			this._highestStationAddressLabel = new System.Windows.Forms.Label();
			this._highestStationAddress = new System.Windows.Forms.NumericUpDown();
			this._modeGroup = new System.Windows.Forms.GroupBox();
			this._autoClearMode = new System.Windows.Forms.CheckBox();
			this._autoStartup = new System.Windows.Forms.CheckBox();
			this._baudrate = new System.Windows.Forms.ComboBox();
			this._baudrateLabel = new System.Windows.Forms.Label();
			this._useDefaults = new System.Windows.Forms.CheckBox();
			this._parametersGroup = new System.Windows.Forms.GroupBox();
			this._parametersTree = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
			this._btGroups = new System.Windows.Forms.Button();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this._addressesGroup.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this._stationAddress)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._highestStationAddress)).BeginInit();
			this._modeGroup.SuspendLayout();
			this._parametersGroup.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// _addressesGroup
			// 
			this._addressesGroup.Controls.Add(this._stationAddress);
			this._addressesGroup.Controls.Add(this._StationAddressLabel);
			this._addressesGroup.Controls.Add(this._highestStationAddressLabel);
			this._addressesGroup.Controls.Add(this._highestStationAddress);
			resources.ApplyResources(this._addressesGroup, "_addressesGroup");
			this._addressesGroup.Name = "_addressesGroup";
			this._addressesGroup.TabStop = false;
			// 
			// _stationAddress
			// 
			resources.ApplyResources(this._stationAddress, "_stationAddress");
			this._stationAddress.Maximum = new decimal(new int[] {
																															 125,
																															 0,
																															 0,
																															 0});
			this._stationAddress.Name = "_stationAddress";
			this._stationAddress.ValueChanged += new System.EventHandler(this.OnContentChanged);
			this._stationAddress.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnKeyUp);
			// 
			// _StationAddressLabel
			// 
			resources.ApplyResources(this._StationAddressLabel, "_StationAddressLabel");
			this._StationAddressLabel.Name = "_StationAddressLabel";
			// 
			// _highestStationAddressLabel
			// 
			resources.ApplyResources(this._highestStationAddressLabel, "_highestStationAddressLabel");
			this._highestStationAddressLabel.Name = "_highestStationAddressLabel";
			// 
			// _highestStationAddress
			// 
			resources.ApplyResources(this._highestStationAddress, "_highestStationAddress");
			this._highestStationAddress.Maximum = new decimal(new int[] {
																																	125,
																																	0,
																																	0,
																																	0});
			this._highestStationAddress.Name = "_highestStationAddress";
			this._highestStationAddress.ValueChanged += new System.EventHandler(this.OnContentChanged);
			this._highestStationAddress.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnKeyUp);
			// 
			// _modeGroup
			// 
			this._modeGroup.Controls.Add(this._autoClearMode);
			this._modeGroup.Controls.Add(this._autoStartup);
			resources.ApplyResources(this._modeGroup, "_modeGroup");
			this._modeGroup.Name = "_modeGroup";
			this._modeGroup.TabStop = false;
			// 
			// _autoClearMode
			// 
			resources.ApplyResources(this._autoClearMode, "_autoClearMode");
			this._autoClearMode.Name = "_autoClearMode";
			this._autoClearMode.CheckedChanged += new System.EventHandler(this.OnContentChanged);
			// 
			// _autoStartup
			// 
			resources.ApplyResources(this._autoStartup, "_autoStartup");
			this._autoStartup.Name = "_autoStartup";
			this._autoStartup.CheckedChanged += new System.EventHandler(this.OnContentChanged);
			// 
			// _baudrate
			// 
			this._baudrate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources(this._baudrate, "_baudrate");
			this._baudrate.Name = "_baudrate";
			this._baudrate.SelectedIndexChanged += new System.EventHandler(this.OnContentChanged);
			// 
			// _baudrateLabel
			// 
			resources.ApplyResources(this._baudrateLabel, "_baudrateLabel");
			this._baudrateLabel.Name = "_baudrateLabel";
			// 
			// _useDefaults
			// 
			resources.ApplyResources(this._useDefaults, "_useDefaults");
			this._useDefaults.Name = "_useDefaults";
			this._useDefaults.CheckedChanged += new System.EventHandler(this.OnContentChanged);
			// 
			// _parametersGroup
			// 
			resources.ApplyResources(this._parametersGroup, "_parametersGroup");
			this._parametersGroup.Controls.Add(this._parametersTree);
			this._parametersGroup.Controls.Add(this._baudrate);
			this._parametersGroup.Controls.Add(this._baudrateLabel);
			this._parametersGroup.Controls.Add(this._useDefaults);
			this._parametersGroup.Name = "_parametersGroup";
			this._parametersGroup.TabStop = false;
			// 
			// _parametersTree
			// 
			resources.ApplyResources(this._parametersTree, "_parametersTree");
			this._parametersTree.BackColor = System.Drawing.SystemColors.Window;
			this._parametersTree.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this._parametersTree.DoNotShrinkColumnsAutomatically = false;
			this._parametersTree.GridLines = true;
			this._parametersTree.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Clickable;
			this._parametersTree.HideSelection = true;
			this._parametersTree.ImmediateEdit = true;
			this._parametersTree.Indent = 20;
			this._parametersTree.KeepColumnWidthsAdjusted = false;
			this._parametersTree.Model = null;
			this._parametersTree.MultiSelect = false;
			this._parametersTree.Name = "_parametersTree";
			this._parametersTree.OpenEditOnDblClk = true;
			this._parametersTree.ReadOnly = false;
			this._parametersTree.Scrollable = true;
			this._parametersTree.ShowLines = false;
			this._parametersTree.ShowPlusMinus = false;
			this._parametersTree.ShowRootLines = false;
			this._parametersTree.BeforeEdit += new PELTELOR.ElreVia.Controls.Controls.TreeTableViewEditEventHandler(this.OnParametersTreeBeforeEdit);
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
			this.pictureBox1.Image = global::PELTELOR.ElreVia.DeviceEditorProfibus.Strings.profibuslogo;
			resources.ApplyResources(this.pictureBox1, "pictureBox1");
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.TabStop = false;
			// 
			// DPMasterParametersPage
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.pictureBox1);
			this.Controls.Add(this._btGroups);
			this.Controls.Add(this._parametersGroup);
			this.Controls.Add(this._modeGroup);
			this.Controls.Add(this._addressesGroup);
			this.Name = "DPMasterParametersPage";
			this.SizeChanged += new System.EventHandler(this.OnSizeChanged);
			this._addressesGroup.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this._stationAddress)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._highestStationAddress)).EndInit();
			this._modeGroup.ResumeLayout(false);
			this._parametersGroup.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Reading Value makes the box take its typed text, so each keystroke raises ValueChanged
		/// and reaches OnContentChanged before focus leaves; Save covers the case where no KeyUp
		/// arrives.
		/// </summary>
		private void OnKeyUp(object sender, KeyEventArgs e)
		{
			if ((sender as NumericUpDown) != null)
			{
				NumericUpDown control = sender as NumericUpDown;
				control.Value = control.Value;
			}
		}

		/// <summary>
		/// Every branch fetches its parameter for modification; when none comes back, Reload
		/// rebuilds all controls from the stored data, which drops the edit just made.
		/// </summary>
		private void OnContentChanged(object sender, EventArgs e)
		{
			if (!_bInInit)
			{
				if (sender == _stationAddress)
				{
					IParameter param = _helper.GetParameter(MasterParams.MasterPrmSet.Id, true);
					if (param != null)
					{
						IDataElement elem = _helper.GetComponent(param, MasterPrmComponents.fdlAdd.Name);
						if (elem != null)
						{
							elem.Value = _stationAddress.Value.ToString();
						}

						// Keeps the highest address at least the station address: station 10 with
						// highest 5 sets highest to 10, whose ValueChanged re-enters this method
						// and writes hsa. Lowering the highest address below the station address
						// is not checked here.
						if (_stationAddress.Value > _highestStationAddress.Value)
						{
							_highestStationAddress.Value = _stationAddress.Value;
						}
					}
					else
					{
						this.Reload();
					}
				}
				else if (sender == _highestStationAddress)
				{
					IParameter param = _helper.GetParameter(MasterParams.MasterPrmSet.Id, true);
					if (param != null)
					{
						IDataElement elem = _helper.GetComponent(param, MasterPrmComponents.hsa.Name);
						if (elem != null)
						{
							elem.Value = _highestStationAddress.Value.ToString();
						}
					}
					else
					{
						this.Reload();
					}
				}
				else if (sender == _autoClearMode)
				{
					IParameter param = _helper.GetParameter(MasterParams.MasterPrmSet.Id, true);
					if (param != null)
					{
						IDataElement elem = _helper.GetComponent(param, MasterPrmComponents.bpFlag.Name);
						if (elem != null)
						{
							if (_autoClearMode.Checked)
							{
                // The enum is written as its decimal number; the whole flag value is replaced in
                // both branches, not only bit 0x80.
                elem.Value = BpFlagType.ErrorAction.ToString("d");
							}
							else
							{
								elem.Value = "0";
							}
						}
					}
					else
					{
						this.Reload();
					}
				}
				else if (sender == _useDefaults || sender == _baudrate)
				{
					if (sender == _useDefaults)
					{
						IParameter param = _helper.GetParameter(MasterParams.UseDefaults.Id, true);
						if (param != null)
						{
							// Stored as "TRUE" or "FALSE".
							param.Value = _useDefaults.Checked.ToString().ToUpperInvariant();
						}
						else
						{
							this.Reload();
						}

						Model.Defaults = _useDefaults.Checked;
					}
					if (sender == _baudrate)
					{
						IParameter param = _helper.GetParameter(MasterParams.MasterPrmSet.Id, true);
						if (param != null)
						{
							IDataElement elem = _helper.GetComponent(param, MasterPrmComponents.baudrate.Name);
							if (elem != null)
							{
								int sel = _baudrate.SelectedIndex;
								if (_htSelectionToBaudrate.ContainsKey(sel))
								{
									// GetBaudrateData turns the list index back into the stored
									// value, the reverse of GetBaudrateIndex in InitControls; a
									// selection without a mapping, such as -1, writes nothing.
									elem.Value = GsdDefaultsUtility.GetBaudrateData((int)_htSelectionToBaudrate[sel]).ToString();
								}
							}
						}
						else
						{
							this.Reload();
						}
					}
					// After either change, timing values are recomputed for the selected rate only
					// while Use defaults is checked; unchecking it keeps the current values.
					if (_useDefaults.Checked)
					{
						SetDefaultParameters();
					}
				}
				else if (sender == _autoStartup)
				{
					IParameter param = _helper.GetParameter(MasterParams.AutoStart.Id, true);
					if (param != null)
					{
						param.Value = _autoStartup.Checked.ToString().ToUpperInvariant();
					}
					else
					{
						this.Reload();
					}
				}
			}
		}

		/// <summary>
		/// Editing in the tree is refused when the parameter set cannot be had for modification.
		/// </summary>
		private void OnParametersTreeBeforeEdit(object sender, TreeTableViewEditEventArgs e)
		{
			IParameter param = _helper.GetParameter(MasterParams.MasterPrmSet.Id, true);
			if (param == null)
			{
				e.Cancel = true;
			}
		}

		private void AdjustColumnWidths(bool bAll)
		{
			_parametersTree.FitToControl(true, !bAll);
		}

		private DPMasterParametersTreeModel Model
		{
			// Null until the first Reload, so UpdateParameter and OnContentChanged rely on Reload
			// having run.
			get { return (DPMasterParametersTreeModel)_parametersTree.Model;  }
			set
			{
				_parametersTree.Model = value;
				// Each new model re-fits the columns.
				AdjustColumnWidths(true);
			}
		}

		/// <summary>
		/// This method is used to set master parameters to default values after changing 
		/// the baudrate or after setting flag "UseDefaults" to true.
		/// </summary>
		private void SetDefaultParameters()
		{
			// Selection maps to a supported-baudrates index, which is also used to index
			// GsdFile.Baudrates, so both lists must share their order. Nothing is written when the
			// selection has no mapping or the rate is Invalid.
			int selIndex = _baudrate.SelectedIndex;
			BaudrateType br = BaudrateType.Invalid;
			if (_htSelectionToBaudrate.ContainsKey(selIndex))
			{
				br = (BaudrateType)GsdFile.Baudrates[(int)_htSelectionToBaudrate[selIndex]];
			}
			if(br != BaudrateType.Invalid)
			{
				_gsdutil.Baudrate = br;

				IParameter param = _helper.GetParameter(MasterParams.MasterPrmSet.Id, true);
				if(param!=null && (param as  IDataElement).HasSubElements)
				{
					IDataElement elem = _helper.GetComponent(param, MasterPrmComponents.tSlot.Name);
					// A negative value from the defaults helper means no default, and the current
					// value stays; the same holds for each component below.
					if(elem!=null && _gsdutil.SlotTime >=0)
					{
						elem.Value = _gsdutil.SlotTime.ToString("d");
					}
					elem = _helper.GetComponent(param, MasterPrmComponents.maxTsdr.Name);
					if(elem!=null && _gsdutil.MaxTsdr >=0)
					{
						elem.Value = _gsdutil.MaxTsdr.ToString("d");
					}
					elem = _helper.GetComponent(param, MasterPrmComponents.minTsdr.Name);
					if(elem!=null && _gsdutil.MinTsdr >=0)
					{
						elem.Value = _gsdutil.MinTsdr.ToString("d");
					}
					elem = _helper.GetComponent(param, MasterPrmComponents.tQui.Name);
					if(elem!=null && _gsdutil.Tqui >=0)
					{
						elem.Value = _gsdutil.Tqui.ToString("d");
					}
					elem = _helper.GetComponent(param, MasterPrmComponents.tSetup.Name);
					if(elem!=null && _gsdutil.Tset >=0)
					{
						elem.Value = _gsdutil.Tset.ToString("d");
					}
					elem = _helper.GetComponent(param, MasterPrmComponents.ttr.Name);
					if(elem!=null && _gsdutil.Ttr >=0)
					{
						elem.Value = _gsdutil.Ttr.ToString("d");
					}
					elem = _helper.GetComponent(param, MasterPrmComponents.g.Name);
					if(elem!=null && _gsdutil.GapUpdateFactor >=0)
					{
						elem.Value = _gsdutil.GapUpdateFactor.ToString("d");
					}
					elem = _helper.GetComponent(param, MasterPrmComponents.maxRetryLimit.Name);
					if(elem!=null && _gsdutil.MaxRetryLimit >=0)
					{
						elem.Value = _gsdutil.MaxRetryLimit.ToString("d");
					}
					elem = _helper.GetComponent(param, MasterPrmComponents.minSlaveInterval.Name);
					if(elem!=null && _gsdutil.MinSlaveInterval >=0)
					{
						elem.Value = _gsdutil.MinSlaveInterval.ToString("d");
					}
					elem = _helper.GetComponent(param, MasterPrmComponents.pollTimeout.Name);
					if(elem!=null && _gsdutil.PollTimeout >=0)
					{
						elem.Value = _gsdutil.PollTimeout.ToString("d");
					}
					elem = _helper.GetComponent(param, MasterPrmComponents.dataControlTime.Name);
					if(elem!=null && _gsdutil.DataControlTime >=0)
					{
						elem.Value = _gsdutil.DataControlTime.ToString("d");
					}
				}

				try
				{
					_parametersTree.BeginUpdate();
					// The tree re-reads the values just written.
					this.Model.Invalidate();
				}
				finally
				{
					_parametersTree.EndUpdate();        
				}
			}
		}

		/// <summary>
		/// Clears both maps and the list before refilling them, so a reload never keeps rates from
		/// an earlier parameter set; everything is read without modification.
		/// </summary>
		private void InitControls()
		{
			_bInInit = true;
			_htBaudrateToSelection.Clear();
			_htSelectionToBaudrate.Clear();
			_baudrate.Items.Clear();

  
			IParameter param = _helper.GetParameter(MasterParams.SupportedBaudrates.Id, false);
			if (param!=null && (param as IDataElement).HasSubElements)
			{
				// there might be non active baudrates, e.g. a gsd file of a  
				// slave was loaded (prm file -> baudrate "Hint") 
				// or a bad gsd file was loaded.
				// show active baudrates only.
				IDataElementCollection baudratecol = (param as IDataElement).SubElements;
				// sel counts only active entries, so the list holds just those and both maps stay
				// inverse to each other.
				for(int i=0, sel = 0;  i<baudratecol.Count; i++)
				{
					IDataElement elem = baudratecol[i];
					if (ParameterUtil.GetBool(elem.Value))
					{
						_baudrate.Items.Add(elem.VisibleName);
						_htBaudrateToSelection[i] = sel;
						_htSelectionToBaudrate[sel] = i;
						sel++;
					}
				}
			}

			param = _helper.GetParameter(MasterParams.MasterPrmSet.Id, false);
			if (param!=null && (param as IDataElement).HasSubElements)
			{
				IDataElement elem = _helper.GetComponent(param, MasterPrmComponents.baudrate.Name);
				if (elem != null)
				{
					int index = GsdDefaultsUtility.GetBaudrateIndex((int)ParameterUtil.GetNumeric(elem.Value));
					if(_htBaudrateToSelection.ContainsKey(index))
					{
						_baudrate.SelectedIndex = (int)_htBaudrateToSelection[index];
					}
					else if (_baudrate.Items.Count > 0)
					{
						_baudrate.SelectedIndex = 0; //default
					}
				}

				elem = _helper.GetComponent(param, MasterPrmComponents.bpFlag.Name);
				if (elem != null)
				{
					long val = ParameterUtil.GetNumeric(elem.Value);
					_autoClearMode.Checked = ((byte)(val & 0x80) == 0x80);
				}

				elem = _helper.GetComponent(param, MasterPrmComponents.fdlAdd.Name);
				if (elem != null)
				{
					long val = ParameterUtil.GetNumeric(elem.Value);
					this._stationAddress.Value = (byte) ((byte)val & 0xff);
				}

				elem = _helper.GetComponent(param, MasterPrmComponents.hsa.Name);
				if (elem != null)
				{
					long val = ParameterUtil.GetNumeric(elem.Value);
          byte hsa = (byte)((byte)val & 0xff);
          if (hsa <= this._highestStationAddress.Maximum)
            this._highestStationAddress.Value = hsa;
          else
            this._highestStationAddress.Value = this._highestStationAddress.Maximum;
				}
			}

			param = _helper.GetParameter(MasterParams.AutoStart.Id, false);
			if (param != null)
			{
				_autoStartup.Checked = ParameterUtil.GetBool(param.Value);
			}

			param = _helper.GetParameter(MasterParams.UseDefaults.Id, false);
			if (param != null)
			{
				_useDefaults.Checked = ParameterUtil.GetBool(param.Value);
			}

			// Disabled when the defaults helper reports no auto clear support, though Checked
			// still shows the stored bit.
			_autoClearMode.Enabled = _gsdutil.AutoClearSupported;

			_bInInit = false;
		}

		private void OnSizeChanged(object sender, EventArgs e)
		{
			if (sender == this)
			{
				AdjustColumnWidths(true);
			}
		}

		private void _btGroups_Click(object sender, EventArgs e)
		{
			// The device is first read without modification to fill the dialog and fetched for
			// modification only after OK, then the dialog is disposed.
			DPMasterGroupForm form = new DPMasterGroupForm(_helper);
			IDeviceObject master = _helper.GetDevice(false);
			if(master != null)
			{
				form.SetMaster(master);
				if (form.ShowDialog() == DialogResult.OK)
				{
					IDeviceObject master2 = _helper.GetDevice(true);
					if(master2 != null)
					{
						form.SaveMasterGroupSettings(master2);
					}
				}
			}
			form.Dispose();
		}
	}

	/// <summary>
	/// Hands one fixed parameter id to the helper and passes bToModify through, so the tree model
	/// reads and edits the same parameter the page's controls use.
	/// </summary>
	internal class DPMasterParameterProvider : IParameterProvider
	{
		private DPEditorPageHelper _helper;
		private long _id;

		public DPMasterParameterProvider(DPEditorPageHelper helper, long id)
		{
			_helper = helper;
			_id = id;
		}

		#region IParameterProvider Members

		public PELTELOR.ElreVia.DeviceObject.IParameter GetParameter(bool bToModify)
		{
			return _helper.GetParameter(_id, bToModify);
		}

		#endregion
	}
}
