/*
 * Provides a dialog for choosing an object-dictionary entry of a remote CANopen node, either from
 * a tree built out of an ObjectDictionary or by typing index, subindex, bit length, name and value
 * by hand. It serves two modes: PDO mapping, where the value box is hidden, and SDO writing, where
 * a value is entered and checked. LoadEDSFile must run first, because it fills the tree model and
 * _sdosInList in step, one list per tree root, and TrySelectItem later relies on that pairing. The
 * SetFormData overloads prefill the controls and try to select the matching entry. Selection and
 * edit handlers copy entry data into the controls and re-validate through the eDataType setter and
 * CheckInputs. The GetFormData overloads write the manual controls, or every selected entry, back
 * into caller objects.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Security.Permissions;

using PELTELOR.ElreVia.EdsFiles;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.DeviceEditorCANbus.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.CanEds;

namespace PELTELOR.ElreVia.DeviceEditorCANbus
{
	[AssociatedOnlineHelpTopic("core_canbus_configuration_editor.chm::/canopen_remote_device.htm")]
	public class RemoteDeviceSDOSelect : System.Windows.Forms.Form
	{
		#region Constructor

		/// <summary>
		/// InitializeComponent has to run first so that _ErrorProvider and _btOK exist before they
		/// are linked.
		/// </summary>
		public RemoteDeviceSDOSelect()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			_ErrorProvider.SetAssociatedControl(_btOK);
		}

		#endregion
		#region Control Creation
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// The ranges set here (index 0..0xFFFF and subindex 0..0xFF, both shown in hex, and length
		/// 1..64 starting at 1) are set again by the SetFormData overloads.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RemoteDeviceSDOSelect));
			this._parametersTree = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
			this._btOK = new System.Windows.Forms.Button();
			this._btCancel = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this._lblValue = new System.Windows.Forms.Label();
			this._numIndex = new System.Windows.Forms.NumericUpDown();
			this._numSubIndex = new System.Windows.Forms.NumericUpDown();
			this._numLength = new System.Windows.Forms.NumericUpDown();
			this._lblLength = new System.Windows.Forms.Label();
			this._tbName = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this._tbValue = new System.Windows.Forms.TextBox();
			this._ErrorProvider = new PELTELOR.ElreVia.DeviceEditorCANbus.Controls.ExtendedErrorProvider();
			((System.ComponentModel.ISupportInitialize)(this._numIndex)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._numSubIndex)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._numLength)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._ErrorProvider)).BeginInit();
			this.SuspendLayout();
			// 
			// _parametersTree
			// 
			resources.ApplyResources(this._parametersTree, "_parametersTree");
			this._parametersTree.BackColor = System.Drawing.SystemColors.Window;
			this._parametersTree.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this._parametersTree.DoNotShrinkColumnsAutomatically = false;
			this._parametersTree.GridLines = true;
			this._parametersTree.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this._parametersTree.HideSelection = false;
			this._parametersTree.ImmediateEdit = true;
			this._parametersTree.Indent = 20;
			this._parametersTree.KeepColumnWidthsAdjusted = false;
			this._parametersTree.Model = null;
			this._parametersTree.MultiSelect = false;
			this._parametersTree.Name = "_parametersTree";
			this._parametersTree.OpenEditOnDblClk = true;
			this._parametersTree.ReadOnly = false;
			this._parametersTree.Scrollable = true;
			this._parametersTree.ShowLines = true;
			this._parametersTree.ShowPlusMinus = true;
			this._parametersTree.ShowRootLines = true;
			this._parametersTree.SelectionChanged += new System.EventHandler(this.OnTreeTableViewSelectionChanged);
			// 
			// _btOK
			// 
			resources.ApplyResources(this._btOK, "_btOK");
			this._btOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this._btOK.Name = "_btOK";
			// 
			// _btCancel
			// 
			resources.ApplyResources(this._btCancel, "_btCancel");
			this._btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._btCancel.Name = "_btCancel";
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// _lblValue
			// 
			resources.ApplyResources(this._lblValue, "_lblValue");
			this._lblValue.Name = "_lblValue";
			// 
			// _numIndex
			// 
			resources.ApplyResources(this._numIndex, "_numIndex");
			this._numIndex.Hexadecimal = true;
			this._numIndex.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
			this._numIndex.Name = "_numIndex";
			// 
			// _numSubIndex
			// 
			resources.ApplyResources(this._numSubIndex, "_numSubIndex");
			this._numSubIndex.Hexadecimal = true;
			this._numSubIndex.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
			this._numSubIndex.Name = "_numSubIndex";
			// 
			// _numLength
			// 
			resources.ApplyResources(this._numLength, "_numLength");
			this._numLength.Maximum = new decimal(new int[] {
            64,
            0,
            0,
            0});
			this._numLength.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this._numLength.Name = "_numLength";
			this._numLength.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this._numLength.ValueChanged += new System.EventHandler(this._numLength_ValueChanged);
			// 
			// _lblLength
			// 
			resources.ApplyResources(this._lblLength, "_lblLength");
			this._lblLength.Name = "_lblLength";
			// 
			// _tbName
			// 
			resources.ApplyResources(this._tbName, "_tbName");
			this._tbName.Name = "_tbName";
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// _tbValue
			// 
			resources.ApplyResources(this._tbValue, "_tbValue");
			this._tbValue.Name = "_tbValue";
			this._tbValue.TextChanged += new System.EventHandler(this._tbValue_TextChanged);
			this._tbValue.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this._tbValue_KeyPress);
			// 
			// _ErrorProvider
			// 
			this._ErrorProvider.ContainerControl = this;
			// 
			// RemoteDeviceSDOSelect
			// 
			this.AcceptButton = this._btOK;
			resources.ApplyResources(this, "$this");
			this.CancelButton = this._btCancel;
			this.ControlBox = false;
			this.Controls.Add(this.label3);
			this.Controls.Add(this._tbName);
			this.Controls.Add(this._numLength);
			this.Controls.Add(this._lblLength);
			this.Controls.Add(this._numSubIndex);
			this.Controls.Add(this._numIndex);
			this.Controls.Add(this._lblValue);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this._btCancel);
			this.Controls.Add(this._btOK);
			this.Controls.Add(this._parametersTree);
			this.Controls.Add(this._tbValue);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "RemoteDeviceSDOSelect";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			((System.ComponentModel.ISupportInitialize)(this._numIndex)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._numSubIndex)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._numLength)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._ErrorProvider)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		#region eDataType
		/// <summary>
		/// Every assignment re-runs CheckInputs, so the error mark on the value box follows the new
		/// type immediately. Only the backing field skips that check.
		/// </summary>
		private TypeClass eDataType
		{
			set
			{
				_eDataType = value;
				CheckInputs();
			}
			get
			{
				return _eDataType;
			}
		}
		#endregion

		#region Helper functions

		/// <summary>
		/// This runs after the model announces its columns, so each column is sized to the rows
		/// just loaded.
		/// </summary>
		private void AdjustColumnWidths()
		{
			for (int i = 0; i < _parametersTree.Columns.Count; i++)
			{
				_parametersTree.AdjustColumnWidth(i, true);
			}		
		}
		#endregion

		#region Loading EDS file
		/// <summary>
		/// Builds the tree from the dictionary. A PDO request for a receive PDO shows mappable,
		/// writable entries that are not read_write_input. A PDO request for a transmit PDO shows
		/// mappable entries that are not read_write. Otherwise the tree shows writable entries of
		/// 1..32 bits, so a 16-bit writable entry appears and entries of 0 or 40 bits do not.
		/// </summary>
		public void LoadEDSFile(ObjectDictionary OD, bool bOnlyPDOMappable, bool bReceivePDO)
		{
			
			// A fresh model and list replace anything from an earlier call, so loading twice does
			// not stack entries. The model must be attached before the columns appear.
			_model = new RemoteDeviceSDOSelectModel(_parametersTree);
			// important: set the model before the first column is added!
			_parametersTree.Model = _model;

			_sdosInList = new ArrayList();
			_OD = OD;

			// With a null dictionary the tree stays empty, and the mode flags and the control
			// visibility below are left untouched.
			if(_OD == null)
				return;

			
			try
			{
				_parametersTree.BeginUpdate();
				// The OD should be sorted by group, index and subindex
				for(int i=0;i<_OD.SortedObjectList.Count;i++)
				{
					// Each element is a list of SDOs handled as one group. Its first SDO supplies
					// the group name or, when it has none, becomes the root row itself.
					ArrayList one_entry=(ArrayList)_OD.SortedObjectList[i];

					if(one_entry.Count>0)
					{
						SDOSelectNode root=null;
						
						for(int j=0;j<one_entry.Count;j++)
						{
							SDO this_sdo=(SDO)one_entry[j];

							// differ between the uses of this function:
							// - when only PDO mappable values are requested, only those are shown
							// - otherwise all writable SDOs of up to 32 bits are shown
							bool show_sdo=false;
							if(bOnlyPDOMappable)
							{
								if(this_sdo.bIsMappable)
								{
							      // only writable entries are shown, when this plugin is called for a RPDO
								  // read_write entries are not shown, when this plugin is called for a TPDO
                                  if (bReceivePDO)
								  {
                                      show_sdo = (this_sdo.bIsWritable && !(this_sdo.eAccessRights == AccessType.read_write_input));
								  }
								  else
								  {
                                      show_sdo = !(this_sdo.eAccessRights == AccessType.read_write);
								  }
								}
							}
							else
							{
                                // Example: a writable entry of 32 bits passes; a writable entry of
                                // 33 bits or of 0 bits does not.
                                show_sdo = this_sdo.bIsWritable && (this_sdo.uiBitSize > 0) && !(this_sdo.uiBitSize > 32);
							}

							if(show_sdo)
							{
								// The first visible entry of a group creates its root. With a
								// group name, a synthetic root carrying the group name and this
								// entry's index is made, and this entry becomes its first child
								// and the first element of the new list.
								if(root==null)
								{
									if(((SDO)one_entry[0]).sGroupName!=null)
									{
										SDO root_sdo=new SDO();
										root_sdo.sName=((SDO)one_entry[0]).sGroupName;
										root_sdo.uiIndex=this_sdo.uiIndex;
										root_sdo.eAccessRights=0;
										root=_model.AddSDORootNode(root_sdo);
										ArrayList sdo_array=new ArrayList();
										sdo_array.Add(this_sdo);
										_sdosInList.Add(sdo_array);
											
										_model.AddSDOChild(this_sdo,root);
									}
									else
									{
										// Without a group name, the group's first SDO becomes the
										// root and element 0 of the new list, and this_sdo itself
										// is not added as a child here.
										root=_model.AddSDORootNode((SDO)one_entry[0]);
										ArrayList sdo_array=new ArrayList();
										sdo_array.Add((SDO)one_entry[0]);
										_sdosInList.Add(sdo_array);
									}
								}
								else
								{
									// Later visible entries become children and are appended to
									// the newest list. This keeps _sdosInList position N paired
									// with tree root N.
									_model.AddSDOChild(this_sdo,root);
									((ArrayList)_sdosInList[_sdosInList.Count-1]).Add(this_sdo);
								}
							}
							
						}
					}
				}
				// The view is told about the columns once, after the whole batch. EndUpdate in the
				// finally block restores redrawing even if adding a node throws.
				_model.RaiseColumnsChanged();
				AdjustColumnWidths();
			}
			finally
			{
				_parametersTree.EndUpdate();
			}

			// PDO mode hides the value box and steps the length by 1 bit. SDO mode shows the value
			// box and steps the length by 8 bits.
			_bPDOMappable=bOnlyPDOMappable;
			_bReceivePDO = bReceivePDO;
			if(_bPDOMappable)
			{
				_tbValue.Visible=false;
				_lblValue.Visible=false;

				_numLength.Visible=true;
				_lblLength.Visible=true;
				_numLength.Increment=1;
			}
			else
			{
				_tbValue.Visible=true;
				_lblValue.Visible=true;

				_numLength.Visible=true;
				_numLength.Increment=8;
				_lblLength.Visible=true;
			}
		}

		public void LoadEDSFile(ObjectDictionary OD)
		{
			// SDO mode: writable entries of up to 32 bits, no PDO filtering.
			LoadEDSFile(OD,false,false);
		}

		#endregion

		#region Select node(s)
		/// <summary>
		/// Returns a node only when exactly one row is selected. Zero rows or several rows both
		/// give null, so later code treats a multi-selection like no selection.
		/// </summary>
		private SDOSelectNode GetSelectedNode()
		{
			if((_parametersTree.SelectedNodes.Count == 0) || (_parametersTree.SelectedNodes.Count > 1))
			{
				return null;
			}

			TreeTableViewNode selnode=_parametersTree.SelectedNodes[0];

		
			return _parametersTree.GetModelNode(selnode) as SDOSelectNode;
		}

		/// <summary>
		/// Returns the model node of the iIndex-th selected row, or null past the end. The array
		/// GetFormData overloads walk a multi-selection with it.
		/// </summary>
		private SDOSelectNode GetSelectedNode(int iIndex)
		{
			if(iIndex >= _parametersTree.SelectedNodes.Count)
				return null;

			TreeTableViewNode selnode=_parametersTree.SelectedNodes[iIndex];

		
			return _parametersTree.GetModelNode(selnode) as SDOSelectNode;
		}

		public int GetNumberSelected()
		{
			// A null selection collection counts as 0.
			if(_parametersTree.SelectedNodes!=null)
				return _parametersTree.SelectedNodes.Count;
			return 0;
		}
		#endregion

		#region Set form data
		/// <summary>
		/// Switches to PDO mode with multi-selection, resets the ranges and copies an existing
		/// mapping into the controls. A value outside a control's range throws, and the empty catch
		/// then leaves the remaining controls unchanged. A length outside 1..64 is skipped rather
		/// than assigned.
		/// </summary>
		public void SetFormData(uint uiNodeID, PDOMapping pdomapping)
		{
			// Decide if a new entry will be created or an
			// existing one will be edited:
			bool bEdit=false;
			if(pdomapping!=null)
			{
				bEdit=true;
			}

			_uiNodeID=uiNodeID;

			_bPDOMappable=true;
			_parametersTree.MultiSelect=true;

			_numIndex.Minimum=0;
			_numIndex.Maximum=65535;
			_numIndex.Increment=1;

			_numSubIndex.Minimum=0;
			_numSubIndex.Maximum=255;
			_numSubIndex.Increment=1;

			_tbValue.Visible=false;
			_lblValue.Visible=false;

			_numLength.Minimum=1;
			_numLength.Maximum=64;
			_numLength.Increment=1;

			try
			{
				if(pdomapping!=null)
				{
					_numIndex.Value = (decimal)pdomapping.uiIndex;
					_numSubIndex.Value = (decimal)pdomapping.usSubIndex;
					_tbName.Text = pdomapping.stName;
					if ((pdomapping.uiLength > 0) &&
						(pdomapping.uiLength <= 64))
					{
						_numLength.Value = (decimal)(pdomapping.uiLength);
					}
				}
			}
			catch
			{
			}

			// Only an existing mapping is looked up in the tree; a null mapping leaves the
			// selection as it is.
			if (bEdit)
			{
				this.TrySelectItem(pdomapping.uiIndex, pdomapping.usSubIndex);
			}
		}

		// this function is used to create or edit an SDO for a remote device
		public void SetFormData(uint uiNodeID, SDO sdoitem)
		{
		    IConverterFromIEC converter = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
			// By default the dialog is in creation mode
			bool bShowAllowed=false;

			// otherwise it shows the values of the given item
			if(sdoitem==null)
			{
				// A null item is replaced by a blank one with value "0" so the controls below
				// still get values. Only a given item is searched for in the tree.
				sdoitem=new SDO();
				sdoitem.uiIndex=0;
				sdoitem.usSubIndex=0;
				sdoitem.sName="";
				sdoitem.sValue="0";
				sdoitem.sDataType="";
				sdoitem.sComment="";
				sdoitem.bAbortWhenError=false;
			}
			else
			{
				bShowAllowed=true;
			}
			_uiNodeID=uiNodeID;

			_tbValue.Visible=true;

			_parametersTree.MultiSelect=true;

			_numIndex.Minimum=0;
			_numIndex.Maximum=65535;
			_numIndex.Increment=1;

			_numSubIndex.Minimum=0;
			_numSubIndex.Maximum=255;
			_numSubIndex.Increment=1;

			_numLength.Increment=8;
			try
			{
				_numIndex.Value = (decimal)sdoitem.uiIndex;
				_numSubIndex.Value = (decimal)sdoitem.usSubIndex;
				_tbName.Text = sdoitem.sName;
				// SDO mode limits the length to 8..32. The item's size is clamped in place first,
				// so 4 becomes 8 and 48 becomes 32, and the caller's object sees the clamped size.
				_numLength.Minimum=8;
				_numLength.Maximum=32;

				if (sdoitem.uiBitSize < 8)
				{
					sdoitem.uiBitSize = 8;
				}
				if (sdoitem.uiBitSize > 32)
				{
					sdoitem.uiBitSize = 32;
				}
				if ((sdoitem.uiBitSize > 0) &&
					(sdoitem.uiBitSize <= 64))
				{
					_numLength.Value = (decimal)(sdoitem.uiBitSize);
				}
			}
			catch
			{
				_numIndex.Value=0;
				_numSubIndex.Value=0;
				_numLength.Value=1;
			}		
			
			bool bSelected=false;
			if(bShowAllowed)
			{
				bSelected=TrySelectItem(sdoitem.uiIndex,sdoitem.usSubIndex);
			}
			// When the entry is found, TrySelectItem has already taken its type. Otherwise the
			// type is guessed from the value text.
			if(!bSelected)
			{
				eDataType=GuessDataType(sdoitem.sValue);
			}
			
			_tbValue.Visible=true;
			// Setting the text raises _tbValue_TextChanged. That handler re-validates and, when no
			// row is selected, guesses the type again.
			_tbValue.Text=sdoitem.sValue;
		}

		/// <summary>
		/// Wraps a probe SDO in a one-element list so SDOArrayComparer can binary-search
		/// _sdosInList by index only. This works because the lists were added in SortedObjectList
		/// order. The position found is used directly as the tree root position, since both were
		/// filled together in LoadEDSFile.
		/// </summary>
		private bool TrySelectItem(uint uiIndex,ushort usSubIndex)
		{
			// try to select the given item in the device list
			ArrayList target=new ArrayList();
			SDO target_sdo=new SDO();
			int itemindex=-1;
			bool selected=false;
			target_sdo.uiIndex=uiIndex;
			target_sdo.usSubIndex=usSubIndex;
			target.Add(target_sdo);

			// Without a list, itemindex stays -1 and nothing is selected.
			if(_sdosInList!=null)
				itemindex=_sdosInList.BinarySearch(target,new SDOArrayComparer());

			if (itemindex >= 0)
			{
				// found the corresponding entry
				ArrayList sdoArray = (ArrayList)_sdosInList[itemindex];

				// has a subEntry in the EDS file?
				if (_parametersTree.Nodes[itemindex].GetNodeCount(true) > 0)
				{
					// Walks the group's list counting positions, then selects the child at the
					// position holding the wanted subindex. A position past the child count stops
					// without selecting anything.
					int iSubEntryIndex = -1;

					// expand full tree to make sure, that all subentries are visible
					_parametersTree.Nodes[itemindex].Expand();
					foreach (SDO sdoEntry in sdoArray)
					{
						iSubEntryIndex++;
						if (target_sdo.usSubIndex == sdoEntry.usSubIndex)
						{
							if (iSubEntryIndex >= _parametersTree.Nodes[itemindex].GetNodeCount(true))
							{
								break;
							}
							_parametersTree.Nodes[itemindex].Nodes[iSubEntryIndex].Selected = true;                         
							_parametersTree.Nodes[itemindex].Nodes[iSubEntryIndex].EnsureVisible(0);
							if (!_bPDOMappable)
							{
								this.eDataType = sdoEntry.eDataType;
							}
							selected = true;
							break;
						}
					}
				}
				else
				{
					// A root without children is itself the entry.
					_parametersTree.Nodes[itemindex].Selected = true;
					_parametersTree.Nodes[itemindex].EnsureVisible(0);
					if (!_bPDOMappable)
					{
						this.eDataType = ((SDO)sdoArray[0]).eDataType;
					}
					selected = true;
				}
			}
			return selected;
		}
		#endregion

		#region Get form data
		public void GetFormData(PDOMapping pdomapping)
		{
			// Copies the manual controls; the caller must pass a non-null mapping.
			pdomapping.uiIndex = (uint)_numIndex.Value;
			pdomapping.usSubIndex=(ushort)_numSubIndex.Value;
			pdomapping.uiLength=(uint)_numLength.Value;
			pdomapping.stName=_tbName.Text;
		}

		/// <summary>
		/// Fills one mapping per selected row, in selection order. Slots beyond the selection keep
		/// their old contents, and an exception leaves the array partly filled.
		/// </summary>
		public void GetFormData(PDOMapping[] pdomapping)
		{
			try
			{
				for (int i = 0; i < pdomapping.Length; i++)
				{
					SDOSelectNode modelNode = GetSelectedNode(i);
					if (modelNode != null)
					{
						pdomapping[i] = new PDOMapping();
						pdomapping[i].uiIndex = modelNode.ItemData.uiIndex;
						pdomapping[i].usSubIndex=modelNode.ItemData.usSubIndex;
						pdomapping[i].uiLength=modelNode.ItemData.uiBitSize;
						pdomapping[i].stName=modelNode.ItemData.sName;
					}
				}
			}
			catch
			{
			}
		}

		public void GetFormData(SDO sdoitem)
		{
			sdoitem.uiIndex=(uint)_numIndex.Value;
			sdoitem.usSubIndex=(ushort)_numSubIndex.Value;
			// The value is upper-cased and 0X prefixes are turned into the 16# form, so "0x1a"
			// becomes "16#1A".
			sdoitem.sValue=_tbValue.Text.ToUpperInvariant().Replace("0X","16#");
			sdoitem.sName=_tbName.Text;
			sdoitem.sDefault = _stDefault;
			// STRING_TYPE is never stored. A value containing a minus sign gets INT_TYPE, and any
			// other value gets DINT_TYPE.
			if (eDataType == TypeClass.STRING_TYPE)
			{
				if (sdoitem.sValue.Contains("-"))
				{
					sdoitem.eDataType = TypeClass.INT_TYPE;
				}
				else
				{
					sdoitem.eDataType = TypeClass.DINT_TYPE;
				}
			}
			else
			{
				sdoitem.eDataType=this.eDataType;
			}
			sdoitem.uiBitSize=(uint)_numLength.Value;
		}

		/// <summary>
		/// Builds one SDO per selected row from the entry's default rather than its current value,
		/// so the stored value always starts from the dictionary default.
		/// </summary>
		public void GetFormData(SDO[] sdoitem)
		{
			try
			{
				for (int i = 0; i < sdoitem.Length; i++)
				{
					SDOSelectNode modelNode = GetSelectedNode(i);
					if (modelNode != null)
					{
						sdoitem[i] = new SDO();
						sdoitem[i].uiIndex = modelNode.ItemData.uiIndex;
						sdoitem[i].usSubIndex = modelNode.ItemData.usSubIndex;
						sdoitem[i].uiBitSize = modelNode.ItemData.uiBitSize;
						sdoitem[i].sName = modelNode.ItemData.sName;
						sdoitem[i].sDataType = modelNode.ItemData.sDataType;
						sdoitem[i].sDefault = modelNode.ItemData.sDefault;

						string stValue = modelNode.ItemData.sDefault;
						try
						{
							// A default containing NODEID becomes a COB ID: the CalcCobID result
							// plus this dialog's node ID, written as 16# hex. For example, a
							// computed 0x180 plus node 5 gives 16#185.
							if (stValue.ToUpperInvariant().Contains("NODEID"))
							{
								uint uiCob = CobIDHelper.CalcCobID(stValue);
								uiCob += this._uiNodeID;
								stValue = "16#" + uiCob.ToString("X");
							}

							// This match is case-sensitive, so a lowercase "0x" is left as it is.
							if (stValue.Contains("0X"))
							{
								stValue = stValue.Replace("0X", "16#");
							}

							// A value that fails the check for its bit size and type becomes "0".
							// So does any exception, such as a null default failing in
							// ToUpperInvariant.
							if (!CANHelper.CheckValues((byte)modelNode.ItemData.uiBitSize, modelNode.ItemData.sDataType, stValue))
							{
								stValue = "0";
							}
						}
						catch
						{
							stValue = "0";
						}
						sdoitem[i].sValue = stValue;
					}
				}
			}
			catch
			{
			}		
		}

		#endregion

		#region Events
		private void OnTreeTableViewSelectionChanged(object sender, EventArgs e)
		{
			bool bCanBeUsed=true;
			// With several rows selected, manual editing is off and the value is not checked. OK
			// stays usable only if no selected row has children.
			if(_parametersTree.SelectedNodes.Count > 1)
			{
				_numIndex.Enabled=false;
				_numSubIndex.Enabled=false;
				_tbValue.Enabled=false;
				_tbName.Enabled=false;
				_numLength.Enabled=false;
				foreach(TreeTableViewNode selnode in _parametersTree.SelectedNodes)
				{
					SDOSelectNode modelNode = (SDOSelectNode)_parametersTree.GetModelNode(selnode);
					if (modelNode.HasChildren)
					{
						bCanBeUsed = false;
						break;
					}
				}
				this.eDataType=TypeClass.STRING_TYPE;
			}
			else
			{
				// With no row selected, the type follows the typed text.
				if(_parametersTree.SelectedNodes.Count == 0)
				{
					this.eDataType=GuessDataType(_tbValue.Text);
				}
				_numIndex.Enabled=true;
				_numSubIndex.Enabled=true;
				_tbValue.Enabled=true;
				_tbName.Enabled=true;
				_numLength.Enabled=true;
			}

			// This is null for zero or several rows, so the rest only runs for a single selection.
			SDOSelectNode item=(SDOSelectNode)GetSelectedNode();

			if(item!=null)
			{
				// a folder was selected in the tree, 
				// therefor an index will be rejected!
				if((!item.ItemData.bIsMappable 
					&& _bPDOMappable)
					|| (item.ChildCount > 0))
				{
					_numIndex.Enabled=false;
					_numSubIndex.Enabled=false;
					_tbValue.Enabled=false;
					_tbName.Enabled=false;
					_numLength.Enabled=false;
					bCanBeUsed=false;
				}
				if((_bPDOMappable 
					&& item.ItemData.bIsMappable) 
					|| item.ItemData.bIsWritable)
				{
				    IConverterFromIEC converter = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
					// A size of 0 together with a named data type means no width is known. The
					// error is reported and the controls keep their previous contents.
					if ((item.ItemData.uiBitSize == 0) && (item.ItemData.sDataType != ""))
					{
						SystemInstances.Engine.MessageService.Error(Strings.UnsupportedDatatype);
					}
					else
					{
						_numIndex.Value = (decimal)item.ItemData.uiIndex;
						_numSubIndex.Value=(decimal)item.ItemData.usSubIndex;
						// Adjust the value to a multiple of 8
						if(!_bPDOMappable)
						{
							// Rounds up to whole bytes and writes the result back into the tree
							// entry, so 12 becomes 16, 1 becomes 8 and 0 stays 0.
							item.ItemData.uiBitSize=((item.ItemData.uiBitSize+7)/8)*8;
						}
						// A size outside the current length range is not assigned, which avoids an
						// out-of-range exception.
						if ((item.ItemData.uiBitSize >= _numLength.Minimum) &&
							(item.ItemData.uiBitSize <= _numLength.Maximum))
						{
							_numLength.Value = (decimal)(item.ItemData.uiBitSize);
						}
						_tbName.Text=item.ItemData.sName;
						_stDefault = item.ItemData.sDefault;
						this.eDataType=item.ItemData.eDataType;

						// Use any given node id
						try
						{
							string stValue = item.ItemData.sValue;
							// For creation of an COB ID use the default NodeID from the EDS file
							if (stValue.ToUpperInvariant().Contains("NODEID"))
							{
								uint uiCob = CobIDHelper.CalcCobID(stValue);
								uiCob += this._uiNodeID;
								stValue = "16#" + uiCob.ToString("X");
							}

							if (stValue.Contains("0X"))
							{
								stValue = stValue.Replace("0X", "16#");
							}

							// if the value does not fit to the datalength, set it to 0
							SDO sdoHelper = new SDO();
							sdoHelper.eDataType = this.eDataType;
							if (CANHelper.CheckValues((byte)_numLength.Value, sdoHelper.sDataType, stValue))
							{
								_tbValue.Text = stValue;
							}
							else
							{
								_tbValue.Text = "0";
							}
						}
						catch
						{
							_tbValue.Text = "0";
						}
					}
				}
			}
			// CheckInputs runs after OK is enabled. Disabling OK again afterwards keeps folders,
			// unmappable entries and multi-selections with children unusable whatever the
			// validation does.
			_btOK.Enabled=bCanBeUsed;
			this.CheckInputs();
			if(!bCanBeUsed)
			{
				_btOK.Enabled=false; //wird sonst von CheckInputs() in eine falsche Richtung entschieden
			}
		}

		/// <summary>
		/// In SDO mode the value is rounded down to a multiple of 8, so 15 becomes 8. The
		/// reassignment raises this handler once more with a value that is already a multiple, so
		/// the recursion stops there.
		/// </summary>
		private void _numLength_ValueChanged(object sender, EventArgs e)
		{
			// Adjust the value to a multiple of 8
			if(!_bPDOMappable)
			{
				int iNewValue=(int)_numLength.Value;
				iNewValue=iNewValue/8;
				_numLength.Value=iNewValue*8;
			}
			this.CheckInputs();
		}

		/// <summary>
		/// With a row selected, the entry's type is kept; only free text drives the guess.
		/// </summary>
		private void _tbValue_TextChanged(object sender, EventArgs e)
		{
			// if the value of an variable whose content is a cob id for example
			// was changed, the datatype has to be adapted
			if(_parametersTree.SelectedNodes.Count == 0)
			{
				this.eDataType=GuessDataType(_tbValue.Text);
			}
			this.CheckInputs();
		}
		#endregion

		#region Check inputs
		/// <summary>
		/// Checks the value text against the current type name and bit length. With several rows
		/// selected the check is skipped and the error mark is cleared. Any exception counts as
		/// invalid and leaves the error mark as it was.
		/// </summary>
		private bool CheckInputs()
		{
			try
			{
				SDO h=new SDO();
				h.eDataType=eDataType;
				if(_parametersTree.SelectedNodes.Count <= 1)
				{
					if(!CANHelper.CheckValues((byte)_numLength.Value,h.sDataType,_tbValue.Text))
					{
						_ErrorProvider.SetError(_tbValue,Strings.ErrorInvalidValue);
						return false;
					}
				}
				_ErrorProvider.SetError(_tbValue,string.Empty);
				return true;
			}
			catch
			{
				return false;
			}
		}
		#endregion

		#region GuessDataType
		/// <summary>
		/// Tries UDINT first, then DINT, then REAL. A match on UDINT yields DINT_TYPE, DINT yields
		/// INT_TYPE and REAL yields REAL_TYPE. Anything else, or an exception, yields INT_TYPE.
		/// </summary>
		private TypeClass GuessDataType(string stValue)
		{
			try
			{				
				if(CANHelper.CheckValues("UDINT",stValue))
				{
					return TypeClass.DINT_TYPE;
				}
				else if(CANHelper.CheckValues("DINT",stValue))
				{
					return TypeClass.INT_TYPE;
				}
				else if(CANHelper.CheckValues("REAL",stValue))
				{
					return TypeClass.REAL_TYPE;
				}
				return TypeClass.INT_TYPE;
			}
			catch
			{
				return TypeClass.INT_TYPE;
			}
		}
		#endregion

		#region _tbValue_KeyPress
		/// <summary>
		/// Only typed characters pass through this filter; text set in code or pasted is left to
		/// CheckInputs. A comma is rewritten to a dot, and every other character is swallowed by
		/// setting Handled.
		/// </summary>
		private void _tbValue_KeyPress(object sender, KeyPressEventArgs e)
		{
			if(char.IsControl(e.KeyChar)
				||char.IsNumber(e.KeyChar)
				|| ((System.Windows.Forms.Keys.Oemplus.Equals(e.KeyChar)) 
					|| (System.Windows.Forms.Keys.OemMinus.Equals(e.KeyChar)))
				|| e.KeyChar == 'a' || e.KeyChar == 'A' 
				|| e.KeyChar == 'b' || e.KeyChar == 'B' 
				|| e.KeyChar == 'c' || e.KeyChar == 'C' 
				|| e.KeyChar == 'd' || e.KeyChar == 'D' 
				|| e.KeyChar == 'e' || e.KeyChar == 'E' 
				|| e.KeyChar == 'f' || e.KeyChar == 'F' 
				|| e.KeyChar == 'x' || e.KeyChar == 'X' 
				|| e.KeyChar == '-' || e.KeyChar == '+' 
				|| e.KeyChar == '.' || e.KeyChar == '#' || e.KeyChar == ',')
			{
				// allow . and - for REAL
				// allow # and X for 16#00 numbers
				if (e.KeyChar == ',')
					e.KeyChar = '.';
				return;
			}
			else
			{
				// drop any other characters
				e.Handled = true;
				return;
			}
		}
		#endregion

		#region Variable declaration
		// The EDS File is parsed into this OD
		private ObjectDictionary _OD = new ObjectDictionary();

		/// <summary>
		/// The node ID from SetFormData, added to NODEID-based values to form COB IDs.
		/// </summary>
		private uint _uiNodeID;

		// only show entries, which are allowed to be mapped?
		private bool _bPDOMappable;
		// type of the variable
		private TypeClass _eDataType = TypeClass.DINT_TYPE;

		// stores the sdos that are known in the treeview
		private ArrayList _sdosInList=new ArrayList();

		/// <summary>
		/// The default of the last singly selected entry, which GetFormData(SDO) copies into
		/// sDefault.
		/// </summary>
		private string _stDefault="";

		//Receive PDO or Transmit PDO
		private bool _bReceivePDO = true;

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private TreeTableView _parametersTree;
		private Button _btOK;
		private Button _btCancel;
		private Label _lblValue;
		private NumericUpDown _numIndex;
		private NumericUpDown _numSubIndex;
		private NumericUpDown _numLength;
		private Label _lblLength;
		private TextBox _tbName;
		private Label label3;
		private TextBox _tbValue;
		/// <summary>
		/// Created anew on each LoadEDSFile call and attached to the tree there.
		/// </summary>
		private RemoteDeviceSDOSelectModel _model;
		private ExtendedErrorProvider _ErrorProvider;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		#endregion
	}

	#region SDO Definitions
	/// <summary>
	/// Orders model nodes by index only, so entries that differ only in subindex compare equal. A
	/// null on either side also counts as equal.
	/// </summary>
	class SDOSelectNodeComparer : IComparer
	{
		#region IComparer Members

		public int Compare(object x, object y)
		{
			SDOSelectNode a=(SDOSelectNode)x;
			SDOSelectNode b=(SDOSelectNode)y;
			
			if((a == null) || (b == null))
			{
				return 0;
			}

			if (a.ItemData.uiIndex == b.ItemData.uiIndex)
			{
				return 0;
			}
			else if (a.ItemData.uiIndex < b.ItemData.uiIndex)
			{
				return -1;
			}
			else
			{
				return 1;
			}
		}

		#endregion
	}

	/// <summary>
	/// Orders by index, then by subindex, so 0x1800/2 sorts before 0x1800/3 and after 0x1600/7. A
	/// null on either side counts as equal.
	/// </summary>
	class SDOComparer : IComparer
	{
		#region IComparer Members

		public int Compare(object x, object y)
		{
			SDO a=(SDO)x;
			SDO b=(SDO)y;
			if((a==null) || (b == null))
			{
				return 0;
			}
			if(a.uiIndex == b.uiIndex)
			{
				if (a.usSubIndex == b.usSubIndex)
				{
					return 0;
				}
				else if (a.usSubIndex < b.usSubIndex)
				{
					return -1;
				}
				else
				{
					return 1;
				}
			}
			else 
			{
				if(a.uiIndex<b.uiIndex)
				{
					return -1;
				}
				else
					return 1;
			}
		}

		#endregion
	}

	/// <summary>
	/// Compares group lists by the index of their first SDO, the key TrySelectItem searches on. The
	/// subindex is ignored, and an empty list throws.
	/// </summary>
	class SDOArrayComparer : IComparer
	{
		SDOComparer comp=new SDOComparer();
		public int Compare(object x, object y)
		{
			ArrayList a=(ArrayList)x;
			ArrayList b=(ArrayList)y;

			SDO xsdo = (SDO)a[0];
			SDO ysdo = (SDO)b[0];
			
			if(xsdo.uiIndex == ysdo.uiIndex)
			{
				return 0;
			}
			else if(xsdo.uiIndex < ysdo.uiIndex)
			{
				return -1;
			}
			else 
			{
				return 1;
			}
		}
	}
	#endregion
}
