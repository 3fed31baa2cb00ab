/*
 * Provides an editor page that shows a device connector's startup parameter commands as an ordered
 * table and lets the user add, edit, reorder, delete, import and export them. Reload takes the
 * Sercos flag from the editor's XML helper, loads either the IDN list or the SDO list from the
 * device configuration through an XMLFileHelper, and fills a RemoteDeviceSDOConfigModel bound to
 * the tree. Each row's item carries a 1-based uiLine equal to its row position, and the move,
 * insert and delete code uses it both as a sort key and, minus one, as a row index. User actions
 * mark the page changed through SetProjectChange, and Save writes the rows back into the
 * configuration only when committing. A ParameterChanged event from the frame sets a flag, and the
 * page reloads on its next paint.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceScan;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.OnlineUI;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.Ethercat
{
#region EtherCATSDOPage
	/// <summary>
	/// Reload reads ConnectorEditorFrame, ConnectorId and Editor, and dereferences the editor's
	/// XmlHelper without a null check, so all three must be set before the page is first loaded.
	/// </summary>
	[Core.OnlineHelp.AssociatedOnlineHelpTopicAttribute("core_EtherCAT_Configuration_Editor.chm::/startup_parameters.htm")] 
	public class EtherCATSDOPage : System.Windows.Forms.UserControl, IEditorPage, IEditorPageAppearance
	{
		private PELTELOR.ElreVia.Controls.Controls.TreeTableView _parametersTree;
		private System.Windows.Forms.Button _btMoveUp;
		private System.Windows.Forms.Button _btMoveDown;
		private System.Windows.Forms.Button _btNew;
		private System.Windows.Forms.Button _btDelete;
		private System.Windows.Forms.Button _btEdit;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
		private System.Windows.Forms.ToolStripMenuItem importXmlListToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem exportXmlListToolStripMenuItem;

		#region Specifics
		/// <summary>
		/// Frame that supplies the device object and the connector; its ParameterChanged event
		/// drives deferred reloads.
		/// </summary>
		private IConnectorEditorFrame _ParentFrame;
		/// <summary>
		/// Identifies the connector that Reload and SetProjectChange fetch from the frame.
		/// </summary>
		private int _ConnectorId;

		/// <summary>
		/// Set by _ehParameterChanged and consumed in the Paint handler, so a reload waits until
		/// the page is next drawn.
		/// </summary>
		bool _bReload;
		/// <summary>
		/// True while Reload runs, so SetProjectChange ignores changes raised by refilling the
		/// tree.
		/// </summary>
		bool _bReloadActive;

		/// <summary>
		/// Tree model rebuilt on every Reload; rows are added, inserted, removed and sorted through
		/// it.
		/// </summary>
		RemoteDeviceSDOConfigModel _model;
		/// <summary>
		/// Read-side device object and helper used to fill the table; Save and import write through
		/// a separate helper built on GetAssociatedDeviceObject(true).
		/// </summary>
		IDeviceObject _readdevice;
		/// <summary>
		/// Set by SetProjectChange and cleared by Save, so a commit writes the rows only after a
		/// user change.
		/// </summary>
		bool _bChanged;

		EthercatSlaveConnectorEditor _editor;
		XMLFileHelper _helper;

		/// <summary>
		/// Chooses between the IDN list and the SDO list, and between the IDN and SDO dialogs,
		/// throughout the page.
		/// </summary>
		private bool _bIsSercos = false;
		/// <summary>
		/// Set when an inline cell edit is accepted, so the key release that ends the edit is not
		/// handled as a Delete command.
		/// </summary>
		private bool _bEditAccepted = false;

		#endregion

		#region ConnectorEditorFrame / ConnectorId
		public IConnectorEditorFrame ConnectorEditorFrame
		{
			get { return _ParentFrame; }
			// Setting a frame subscribes to its ParameterChanged event, which requires the frame
			// to implement IParameterSetEditorFrame. Setting null while a frame is attached only
			// unsubscribes and returns, so _ParentFrame keeps the old reference.
			set
			{
				if (value == null && _ParentFrame != null)
				{
					((IParameterSetEditorFrame)_ParentFrame).ParameterChanged -= new ParameterChangedEventHandler(_ehParameterChanged);
					return;
				}
				_ParentFrame = value;
				((IParameterSetEditorFrame)_ParentFrame).ParameterChanged += new ParameterChangedEventHandler(_ehParameterChanged);
			}
		}

		public int ConnectorId
		{
			get { return _ConnectorId; }
			set { _ConnectorId = value; }
		}
		#endregion

		public EtherCATSDOPage() 
		{
			InitializeComponent();
		}

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the Properties Editor.
		/// </summary>
		private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EtherCATSDOPage));
            this._parametersTree = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.importXmlListToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exportXmlListToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._btMoveUp = new System.Windows.Forms.Button();
            this._btMoveDown = new System.Windows.Forms.Button();
            this._btNew = new System.Windows.Forms.Button();
            this._btDelete = new System.Windows.Forms.Button();
            this._btEdit = new System.Windows.Forms.Button();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // _parametersTree
            // 
            resources.ApplyResources(this._parametersTree, "_parametersTree");
            this._parametersTree.BackColor = System.Drawing.SystemColors.Window;
            this._parametersTree.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._parametersTree.ContextMenuStrip = this.contextMenuStrip1;
            this._parametersTree.DoNotShrinkColumnsAutomatically = false;
            this._parametersTree.GridLines = true;
            this._parametersTree.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this._parametersTree.HideSelection = false;
            this._parametersTree.ImmediateEdit = true;
            this._parametersTree.Indent = 20;
            this._parametersTree.KeepColumnWidthsAdjusted = false;
            this._parametersTree.Model = null;
            this._parametersTree.MultiSelect = true;
            this._parametersTree.Name = "_parametersTree";
            this._parametersTree.OpenEditOnDblClk = true;
            this._parametersTree.ReadOnly = false;
            this._parametersTree.Scrollable = true;
            this._parametersTree.ShowLines = true;
            this._parametersTree.ShowPlusMinus = true;
            this._parametersTree.ShowRootLines = true;
            this._parametersTree.SelectionChanged += new System.EventHandler(this._parametersTree_SelectionChanged);
            this._parametersTree.DoubleClick += new System.EventHandler(this._parametersTree_DoubleClick);
            this._parametersTree.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this._parametersTree_KeyPress);
            this._parametersTree.KeyUp += new System.Windows.Forms.KeyEventHandler(this._parametersTree_KeyUp);
            this._parametersTree.AfterEditAccepted += new PELTELOR.ElreVia.Controls.Controls.TreeTableViewEditEventHandler(this._parametersTree_AfterEditAccepted);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.importXmlListToolStripMenuItem,
            this.exportXmlListToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            resources.ApplyResources(this.contextMenuStrip1, "contextMenuStrip1");
            // 
            // importXmlListToolStripMenuItem
            // 
            this.importXmlListToolStripMenuItem.Name = "importXmlListToolStripMenuItem";
            resources.ApplyResources(this.importXmlListToolStripMenuItem, "importXmlListToolStripMenuItem");
            this.importXmlListToolStripMenuItem.Click += new System.EventHandler(this.importXmlListToolStripMenuItem_Click);
            // 
            // exportXmlListToolStripMenuItem
            // 
            this.exportXmlListToolStripMenuItem.Name = "exportXmlListToolStripMenuItem";
            resources.ApplyResources(this.exportXmlListToolStripMenuItem, "exportXmlListToolStripMenuItem");
            this.exportXmlListToolStripMenuItem.Click += new System.EventHandler(this.exportXmlListToolStripMenuItem_Click);
            // 
            // _btMoveUp
            // 
            resources.ApplyResources(this._btMoveUp, "_btMoveUp");
            this._btMoveUp.Name = "_btMoveUp";
            this._btMoveUp.Click += new System.EventHandler(this._btMoveUp_Click);
            // 
            // _btMoveDown
            // 
            resources.ApplyResources(this._btMoveDown, "_btMoveDown");
            this._btMoveDown.Name = "_btMoveDown";
            this._btMoveDown.Click += new System.EventHandler(this._btMoveDown_Click);
            // 
            // _btNew
            // 
            resources.ApplyResources(this._btNew, "_btNew");
            this._btNew.Name = "_btNew";
            this._btNew.Click += new System.EventHandler(this._btNew_Click);
            // 
            // _btDelete
            // 
            resources.ApplyResources(this._btDelete, "_btDelete");
            this._btDelete.Name = "_btDelete";
            this._btDelete.Click += new System.EventHandler(this._btDelete_Click);
            // 
            // _btEdit
            // 
            resources.ApplyResources(this._btEdit, "_btEdit");
            this._btEdit.Name = "_btEdit";
            this._btEdit.Click += new System.EventHandler(this._btEdit_Click);
            // 
            // EtherCATSDOPage
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this._btEdit);
            this.Controls.Add(this._btDelete);
            this.Controls.Add(this._btNew);
            this.Controls.Add(this._btMoveDown);
            this.Controls.Add(this._btMoveUp);
            this.Controls.Add(this._parametersTree);
            this.Name = "EtherCATSDOPage";
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.EtherCATSDOPage_Paint);
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion

        #region AdjustColumnWidths()
        /// <summary>
        /// Called after the list is refilled so the column widths follow the new cell contents.
        /// </summary>
        private void AdjustColumnWidths()
        {
            for (int i = 0; i < _parametersTree.Columns.Count; i++)
                _parametersTree.AdjustColumnWidth(i, true);
        }
        #endregion

		#region _ehParameterChanged
		/// <summary>
		/// Only flags the change; the actual reload happens in EtherCATSDOPage_Paint.
		/// </summary>
		private void _ehParameterChanged(object sender, ParameterChangedEventArgs e)
		{
			_bReload = true;
		}
		#endregion

		#region Editor

		/// <summary>
		/// Read from the connector's host parameter in Reload and passed to the SDO dialog when
		/// adding or editing entries.
		/// </summary>
		bool _bCompleteAccessAvailable = false;

		internal EthercatSlaveConnectorEditor Editor
		{
			set
			{
				_editor = value;
			}
			get
			{				
				return _editor;
			}
		}

		#region IEditorPage Members

		/// <summary>
		/// Rebuilds the model and reloads the list from the device configuration. The try/finally
		/// makes sure _bReloadActive is cleared even if loading throws, so later user edits are
		/// still recorded.
		/// </summary>
		public void Reload()
		{
			_bReloadActive = true;
			try
			{
				if (_editor != null) 
				{
					// Without an editor the previous Sercos flag is kept.
					_bIsSercos = _editor.XmlHelper.HasSercos();
				}

				// A new model replaces the old one, so every row from the previous load is
				// discarded.
				_model = new RemoteDeviceSDOConfigModel(_parametersTree, _bIsSercos);
 				_parametersTree.Model = _model;

                // A fresh helper is created on each reload, so the list reflects the current
                // configuration and not earlier in-memory edits.
                _readdevice = ConnectorEditorFrame.GetAssociatedDeviceObject(false);
                _helper = new XMLFileHelper(_readdevice);

				_editor.XmlHelper.CreateObjectDirectoryFromXML();

				if(_helper != null)
				{
					if (_bIsSercos) 
					{
						_helper.LoadIDNFromConfig();
					}
					else 
					{
						_helper.LoadSDOFromConfig();
					}
				}

                IConnector connector = ConnectorEditorFrame.GetConnector(ConnectorId, false);
                // If the parameter is missing or empty, the previous value of
                // _bCompleteAccessAvailable is kept.
                if (connector.HostParameterSet.Contains(ETCConstants.ETC_COMPLETEACCESS))
                {
                    IParameter parameter = connector.HostParameterSet.GetParameter(ETCConstants.ETC_COMPLETEACCESS);
                    if (!string.IsNullOrEmpty(parameter.Value))
                    {
                        // bool.TryParse sets the flag to false when the text is neither "true" nor
                        // "false" (case-insensitive).
                        bool.TryParse(parameter.Value, out _bCompleteAccessAvailable);
                    }
                }

				ShowSDOList();

				// Selecting the first row raises SelectionChanged, which enables the row buttons;
				// with an empty list the buttons are disabled directly.
				if(_parametersTree.TopNode != null)
				{
					try 
					{
						_parametersTree.TopNode.Selected = true;
					}
					catch
					{}
				}
				else
					SwitchOnOffButtons(false);
			}
			finally
			{
				// Also reached on exceptions, so the page does not stay in reload mode.
				_bReloadActive = false;
			}
		}
		
		#endregion

		/// <summary>
		/// Clears the model and adds one row per entry of the loaded IDN or SDO list, keeping list
		/// order. The list is chosen by the helper's own HasSercos check, not by _bIsSercos.
		/// </summary>
		private void ShowSDOList()
		{
			_model.ClearAll();

			if(_helper != null)
			{
				ArrayList sdoList;

				// The IDN and SDO lists are both ArrayLists of SDOITEM, so the loop below handles
				// either.
				if (_helper.HasSercos()) 
				{
					sdoList = _helper.GetIDNList;
				}
				else
				{
					sdoList = _helper.GetSDOList;
				}

                // The object directory is a list of lists of SDOITEM, searched below by index and
                // subindex.
                ArrayList objectList = _helper.CreateObjectDirectoryFromXML();
					
				if(sdoList != null)
				{
					for(int i=0; i<sdoList.Count; i++)
					{
						SDOITEM item = (SDOITEM)sdoList[i];

                        // add enum texts to sdo item if it is part of the object directory
                        if (objectList != null)
                        {
                            // Every entry of every sublist is compared, so if several entries
                            // match with non-empty enum texts, the last one wins. Entries without
                            // enum texts never clear texts the item already has.
                            foreach (ArrayList list in objectList)
                            {
                                foreach (SDOITEM objectItem in list)
                                    if (item.uiIndex == objectItem.uiIndex && item.usSubIndex == objectItem.usSubIndex)
                                        if (objectItem.htEnumTexts != null && objectItem.htEnumTexts.Count > 0)
                                            item.htEnumTexts = objectItem.htEnumTexts;
                            }
                        }

						// Rows are added in list order, which is the order their uiLine values are
						// expected to follow.
						_model.AddSDONode(item);
					}
				}

				AdjustColumnWidths();
			}
		}

		/// <summary>
		/// Clears the target list, then appends each top-level row's item in display order, so list
		/// order matches the table. The items are the same objects the rows hold.
		/// </summary>
		private void SaveSDOList(ArrayList sdoList)
		{
			sdoList.Clear();
			for(int i=0; i<GetNodeCount(); i++)
			{
				SDONode node = GetNode(i);
				
				// Stops at the first row that is not an SDONode, leaving only the items before it
				// in the list.
				if(node == null)
					return;

				SDOITEM item = node.ItemData;

				sdoList.Add(item);
			}
		}                

		/// <summary>
		/// Writes only when committing after a change; _bChanged is cleared first, so a second
		/// commit without new edits does nothing.
		/// </summary>
		public void Save(bool bCommit)
		{
			if(bCommit && _bChanged)
			{
				_bChanged = false;

                // Uses a new helper on the device object obtained with true, unlike the read-side
                // _helper, then replaces that helper's list with the table rows and saves it.
                IDeviceObject device = ConnectorEditorFrame.GetAssociatedDeviceObject(true);
                XMLFileHelper helper = new XMLFileHelper(device);

				if (_bIsSercos) 
				{
					SaveSDOList(helper.GetIDNList);
					helper.SaveIDNToConfig();
				}
				else
				{
					SaveSDOList(helper.GetSDOList);
					helper.SaveSDOToConfig();
				}
			}
		}

		#region Event-Handler
			
		/// <summary>
		/// Records a user change, unless it comes from Reload filling the tree.
		/// </summary>
		private void SetProjectChange(object sender, System.EventArgs e)
		{
			if(!_bReloadActive)
			{
				_bChanged = true;
                // Requests the connector with true, where Reload reads it with false; the result
                // is not used.
                ConnectorEditorFrame.GetConnector(ConnectorId, true);
			}
		}

		#endregion
	
		#endregion

		#region IEditorPageAppearance Members

		public Control Control
		{
			get { return this; }
		}

		public Icon Icon
		{
			get { return null; }
		}

		public string PageName
		{
			get { return Strings.EtherCATSDOPageName; }
		}
		#endregion
		#region TreeView helper

		/// <summary>
		/// Returns the model node of the first selected row, or null when nothing is selected, when
		/// the row is read-only, or when the lookup throws.
		/// </summary>
		private SDONode GetSelectedNode()
		{
            SDONode selectedNode = null;

			if(_parametersTree.SelectedNodes.Count == 0)
				return null;

			try 
			{
                TreeTableViewNode selected = _parametersTree.SelectedNodes[0];
                selectedNode = _parametersTree.GetModelNode(selected) as SDONode;
				// Read-only rows return null here, so edit, double-click and Enter ignore them,
				// and selecting one disables the row buttons.
				if (selectedNode.ReadOnly == true)
					return null;
			}
			catch
			{
				return null;
			}
			return selectedNode;
		}

		/// <summary>
		/// Returns every selected row's model node in the tree's selection order, or null when
		/// nothing is selected. Unlike GetSelectedNode, read-only rows are included, and the direct
		/// cast throws if a row is not an SDONode.
		/// </summary>
		private SDONode[] GetSelectedNodes()
		{
			if(_parametersTree.SelectedNodes.Count == 0)
				return null;

            SDONode[] nodes = new SDONode[_parametersTree.SelectedNodes.Count];
            for (int i = 0; i < _parametersTree.SelectedNodes.Count; i++)
                nodes[i] = (SDONode)_parametersTree.GetModelNode(_parametersTree.SelectedNodes[i]);

			return nodes;
		}

		/// <summary>
		/// The index is a 0-based top-level row position, i.e. uiLine minus one.
		/// </summary>
		private SDONode GetNode(int iIndex)
		{
            TreeTableViewNode node = _parametersTree.Nodes[iIndex];
            return _parametersTree.GetModelNode(node) as SDONode;
		}

		private int GetNodeCount()
		{
			return _parametersTree.Nodes.Count;
		}

		/// <summary>
		/// The New button is not affected and stays available even with an empty list.
		/// </summary>
		private void SwitchOnOffButtons(bool bOn)
		{
			if(bOn)
			{
				_btMoveUp.Enabled = true;
				_btMoveDown.Enabled = true;
				_btDelete.Enabled = true;
				_btEdit.Enabled = true;
			}
			else
			{
				_btMoveUp.Enabled = false;
				_btMoveDown.Enabled = false;
				_btDelete.Enabled = false;
				_btEdit.Enabled = false;
			}
		}

		/// <summary>
		/// Focuses the tree and selects the row at the 0-based index; an out-of-range index or a
		/// failure disables the row buttons instead.
		/// </summary>
		private void SelectNode(int iIndex)
		{
			try{
				if(_parametersTree.Nodes.Count > iIndex)
				{
					_parametersTree.Focus();

					_parametersTree.Nodes[iIndex].Selected = true;
					_parametersTree.Nodes[iIndex].EnsureVisible(0);
				}
				else
					SwitchOnOffButtons(false);
			}
			catch
			{
				SwitchOnOffButtons(false);
			}
		}

		private void ChangeLineNumbers()
		{
			for(int i=0; i<GetNodeCount();i++)
			{
				GetNode(i).ItemData.uiLine = (uint)(i+1);
			}
			_model.Invalidate();
		}

		#endregion

		#region Button-Events

		/// <summary>
		/// Opens the IDN or SDO selection dialog for a blank item and inserts the chosen item or
		/// items before the selected row, or appends them when no editable row is selected.
		/// </summary>
		private void _btNew_Click(object sender, System.EventArgs e)
		{
            SDOITEM item = new SDOITEM();

			item.uiIndex = 0;
			item.usSubIndex = 0;
            item.sName = "";
			item.sValue = "";
			item.sDataType = "";
			item.sComment = "";
			item.bAbortWhenError = false;

            SDOITEM[] items = null;

			// In Sercos mode the dialog is shown even without an XML helper, with one channel by
			// default.
			if (_bIsSercos) 
			{
				EthercatIDNSelect idnDialog = new EthercatIDNSelect();
				int countChannels = 1;

				// Like the SDO branch below, this reads XmlHelper from _editor, so Editor must be
				// set.
				if (_editor.XmlHelper != null)
				{
					idnDialog.LoadXMLFile(_editor.XmlHelper, false);
					countChannels = _editor.XmlHelper.NbrSercosChannels;
				}

				idnDialog.SetFormData(item, countChannels);

				// When more than one entry is selected in the dialog, an array of that size is
				// filled in one call; otherwise a single new item is filled.
				if(idnDialog.ShowDialog(this) == DialogResult.OK)
				{
					int countSelected = idnDialog.GetNumberSelected();
					if (countSelected > 1)
					{
						items = new SDOITEM[countSelected];
						idnDialog.GetFormData(items);
					}
					else
					{
						items = new SDOITEM[1];
						items[0] = new SDOITEM();
						idnDialog.GetFormData(items[0]);
					}
				}
			}
			else
			{
				EthercatSDOSelect sdoDialog = new EthercatSDOSelect();

				// In SDO mode no dialog is shown without an XML helper, so items stays null and
				// nothing is added.
				if(_editor.XmlHelper != null)
				{
					sdoDialog.LoadXMLFile(_editor.XmlHelper, false);
                    sdoDialog.SetFormData(item, _bCompleteAccessAvailable);

                    if (sdoDialog.ShowDialog(this) == DialogResult.OK)
                    {
                        int countSelected = sdoDialog.GetNumberSelected();
                        if (countSelected > 1)
                        {
                            items = new SDOITEM[countSelected];
                            sdoDialog.GetFormData(items);
                        }
                        else
                        {
                            items = new SDOITEM[1];
                            items[0] = new SDOITEM();
                            sdoDialog.GetFormData(items[0]);
                        }
                    }
				}
			}

            // Null here means the dialog was cancelled or not shown, so nothing changes and the
            // page is not marked changed.
            if (items != null)
            {
				if (items.Length > 1)
				{
					// The selected row is looked up once, so all new items are placed relative to
					// the same row.
					SDONode node = GetSelectedNode();

					for(int i = 0; i< items.Length; i++)
					{
						if(node == null)
						{
							items[i].uiLine = (uint)(GetNodeCount()+1);
							_model.AddSDONode(items[i]);
						}
						else
						{
							// Item i goes to line L+i, so the items keep their order ahead of the
							// selected row. Example: with row 3 selected and two items, they land
							// on rows 3 and 4, and the old row 3 moves to row 5.
							items[i].uiLine = node.ItemData.uiLine + (uint)i;
							_model.InsertSDONode((int)items[i].uiLine - 1, items[i]);
						}
					}

					// Renumbers all rows and selects the last inserted item; when the items were
					// appended, the renumbering sets the final uiLine values.
					ChangeLineNumbers();
					SelectNode((int)items[items.Length-1].uiLine - 1);
				}
				else
				{
					SDONode node = GetSelectedNode();
					if(node == null)
					{
						// Appended rows get the next line number, and ChangeLineNumbers renumbers
						// all rows afterwards in any case.
						items[0].uiLine = (uint)(GetNodeCount()+1);
						_model.AddSDONode(items[0]);
					}
					else
					{
						// Taking the selected row's line inserts the new item in front of it,
						// pushing the selected row down by one.
						items[0].uiLine = node.ItemData.uiLine;
						_model.InsertSDONode((int)items[0].uiLine - 1, items[0]);
					}

					ChangeLineNumbers();
					SelectNode((int)items[0].uiLine - 1);
				}
				
				// Only reached when at least one item was added, so cancelling the dialog leaves
				// the page unchanged.
				SetProjectChange(sender, e);
			}
			_parametersTree.Focus();
		}

		/// <summary>
		/// Moves each selected row up one line by swapping its uiLine with the row above and
		/// re-sorting the model.
		/// </summary>
		private void _btMoveUp_Click(object sender, System.EventArgs e)
		{
			SDONode[] nodes = GetSelectedNodes();

			if(nodes != null)
			{
                SDOITEM item = null;
				// uiTop is the topmost line a selected row can still move into. With items in
				// ascending line order, a block at the top stays put. Example: rows 1 and 2
				// selected, row 1 cannot move so uiTop becomes 2, row 2 then cannot move either,
				// so uiTop becomes 3.
				uint uiTop = 1;
				for(int i=0; i<nodes.Length;i++)
				{
					item = nodes[i].ItemData;

					if(item.uiLine > uiTop)
					{
						// The row above sits at index uiLine-2, because uiLine is 1-based.
						SDONode node1 = GetNode((int)item.uiLine - 2);
						if(node1 == null)
							return;

                        SDOITEM item1 = node1.ItemData;

						item1.uiLine++;
						item.uiLine--;
					}
					else
						uiTop = item.uiLine + 1;

                    // Sorting after each step keeps row positions equal to uiLine, so the GetNode
                    // lookup for the next selected item finds the right neighbour.
                    _model.Sort(null, true, new ComparerNode());

				}
				SetProjectChange(sender, e);

				// Selects each moved item at its new row; the page is marked changed even when
				// nothing moved.
				for(int i=0; i<nodes.Length;i++)
				{
					item = nodes[i].ItemData;
					if(item != null)
						SelectNode((int)item.uiLine - 1);
				}
			}
		}

		/// <summary>
		/// Mirror of move up: walks the selection from last to first and swaps each row with the
		/// one below it.
		/// </summary>
		private void _btMoveDown_Click(object sender, System.EventArgs e)
		{
			SDONode[] nodes = GetSelectedNodes();
			if(nodes != null)
			{
                SDOITEM item = null;
				// uiBottom is the lowest line a selected row can still move into. Example with 5
				// rows and rows 4 and 5 selected: row 5 cannot move so uiBottom becomes 4, then
				// row 4 cannot move, so the block stays at the bottom.
				uint uiBottom = (uint)GetNodeCount();
				for(int i=nodes.Length-1; i>=0; i--)
				{
					item = nodes[i].ItemData;

					if(item.uiLine < uiBottom)
					{
						// The row below has the 0-based index uiLine, one past this row's own
						// index.
						SDONode node1 = GetNode((int)item.uiLine);
						if(node1 == null)
							return;

                        SDOITEM item1 = node1.ItemData;

						item1.uiLine--;
						item.uiLine++;

                        _model.Sort(null, true, new ComparerNode());
					}
					else
						uiBottom = item.uiLine - 1;
				}
				SetProjectChange(sender, e);

				for(int i=0; i<nodes.Length;i++)
				{
					item = nodes[i].ItemData;
					if(item != null)
						SelectNode((int)item.uiLine - 1);
				}
			}
		}
		
		/// <summary>
		/// After a yes/no prompt, removes all selected rows, renumbers the rest and selects the row
		/// that now holds the first removed row's old position.
		/// </summary>
		private void _btDelete_Click(object sender, System.EventArgs e)
		{
			SDONode[] nodes = GetSelectedNodes();
			if(nodes != null)
			{
				PromptResult mr = SystemInstances.Engine.MessageService.Prompt(Strings.DeleteSDO,
																	PromptChoice.YESNO,
																	PromptResult.YES);
				if(mr == PromptResult.YES)
				{
					for(int i=0; i<nodes.Length; i++)
					{
						_model.RemoveNode(nodes[i]);
					}

					ChangeLineNumbers();
					// The removed node keeps its old uiLine because ChangeLineNumbers only
					// renumbers rows still in the tree. Example: deleting row 3 of 5 selects index
					// 2, the former row 4; if that index is past the end, the buttons are
					// disabled.
					SelectNode((int)nodes[0].ItemData.uiLine -1);
					SetProjectChange(sender, e);
				}
			}
		}

		/// <summary>
		/// Opens the IDN or SDO dialog on the selected row's item and, on OK, writes the result
		/// back into that same item object, then refreshes the row.
		/// </summary>
		private void _btEdit_Click(object sender, System.EventArgs e)
		{
			SDONode node = GetSelectedNode();

			if(node != null)
			{
                SDOITEM item = node.ItemData;
				bool edited = false;

                if (_bIsSercos)
                {
                    EthercatIDNSelect idnDialog = new EthercatIDNSelect();
                    int countChannels = 1;

                    if (_editor.XmlHelper != null)
                    {
                        idnDialog.LoadXMLFile(_editor.XmlHelper, false);
                        countChannels = _editor.XmlHelper.NbrSercosChannels;
                    }

                    idnDialog.SetFormData(item, countChannels);

                    if (idnDialog.ShowDialog(this) == DialogResult.OK)
                    {
                        SetProjectChange(sender, e);
                        // GetFormData fills the existing item in place, so no row is replaced in
                        // the model.
                        idnDialog.GetFormData(item);
                        edited = true;
                    }
                }
                else
                {
                    EthercatSDOSelect sdoDialog = new EthercatSDOSelect();

                    if (_editor.XmlHelper != null)
                    {
                        sdoDialog.LoadXMLFile(_editor.XmlHelper, false);
                    }

                    sdoDialog.SetFormData(item, _bCompleteAccessAvailable);

                    if (sdoDialog.ShowDialog(this) == DialogResult.OK)
                    {
                        SetProjectChange(sender, e);
                        sdoDialog.GetFormData(item);

                        edited = true;
                    }
                }

				// RaiseChanged inside BeginUpdate/EndUpdate redraws the edited row, and the
				// finally block makes sure EndUpdate runs even if the refresh throws.
				if(edited)
				{
                    try
                    {
                        _parametersTree.BeginUpdate();
                        _model.RaiseChanged(node);

                        SetProjectChange(sender, e);
                    }
                    finally
                    {
                        _parametersTree.EndUpdate();
                    }
				}
			}
			_parametersTree.Focus();
		}

		#endregion

		#region TreeView-Events

		/// <summary>
		/// Enables the row buttons only when an editable row is selected, because GetSelectedNode
		/// returns null for read-only rows.
		/// </summary>
		private void _parametersTree_SelectionChanged(object sender, System.EventArgs e)
		{
			SDONode node = GetSelectedNode();
			if(node != null)
				SwitchOnOffButtons(true);
			else
				SwitchOnOffButtons(false);

			// A new selection ends any pending suppression from an accepted inline edit.
			_bEditAccepted = false;
        }

		#endregion
        #region EtherCATSDOPage_Paint
        /// <summary>
        /// Runs a reload that _ehParameterChanged deferred. The flag is cleared only after Reload
        /// returns, so if Reload throws it is tried again on the next paint.
        /// </summary>
        private void EtherCATSDOPage_Paint(object sender, PaintEventArgs e)
        {
            if(_bReload)
			{
				Reload();
				_bReload = false;
			}
		}
		#endregion

		#region _parametersTree_DoubleClick
		private void _parametersTree_DoubleClick(object sender, EventArgs e)
		{
            SDONode selected = GetSelectedNode();
			if(selected != null)
				_btEdit_Click(sender, e);
		}
		#endregion

		#region _parametersTree_AfterEditAccepted
		/// <summary>
		/// Inline cell edits change the item directly in the tree, so the page is marked changed
		/// here.
		/// </summary>
		private void _parametersTree_AfterEditAccepted(object sender, PELTELOR.ElreVia.Controls.Controls.TreeTableViewEditEventArgs e)
		{
            SetProjectChange(sender, e);
			_bEditAccepted = true;
        }
		#endregion

		#region _parametersTree_KeyUp
		/// <summary>
		/// The first key release after an accepted inline edit is ignored, so the key that finished
		/// the edit does not also delete rows.
		/// </summary>
		private void _parametersTree_KeyUp(object sender, KeyEventArgs e)
		{
			if (_bEditAccepted)
			{
				_bEditAccepted = false;
				return;
			}

			if (e.KeyCode == Keys.Delete && _btDelete.Enabled)
				_btDelete_Click(sender, new EventArgs());
		}
		#endregion

		#region _parametersTree_KeyPress
		/// <summary>
		/// Enter opens the edit dialog for the selected row; Handled stops the tree from also
		/// processing the key.
		/// </summary>
		private void _parametersTree_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar == '\r')
			{
				_btEdit_Click(sender, new EventArgs());
				e.Handled = true;
			}
		}
		#endregion

		#region ComparerNode
		/// <summary>
		/// Orders rows by ascending uiLine; it is what keeps row positions matching line numbers
		/// after the move buttons swap values.
		/// </summary>
		private class ComparerNode : IComparer
		{
			public int Compare(object x, object y)
			{
				try
				{
					SDONode xObj = (SDONode)x;
					SDONode yObj = (SDONode)y;

					if (xObj.ItemData.uiLine == yObj.ItemData.uiLine)
						return 0;

					return (xObj.ItemData.uiLine < yObj.ItemData.uiLine) ? -1 : 1;
				}
				catch
				{
					// Objects that are not SDONode rows compare as equal instead of throwing.
					return 0;
				}
			}
		}
		#endregion

		#region handling of the IEditorPage interface
		/// <summary>
		/// Fixed identifier reported to the editor framework for this page.
		/// </summary>
		public string PageIdentifier
		{
			get { return "EthercatSDOEditorPage"; }
		}
		#endregion

        /// <summary>
        /// Replaces the configured list with commands read from an XML file of InitCmd elements,
        /// then reloads the table from the saved configuration. Any exception while reading or
        /// saving is swallowed silently.
        /// </summary>
        private void importXmlListToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Asks for confirmation only when rows exist, because the import replaces them all.
            if (_parametersTree.Nodes.Count > 0)
            {
                PromptResult mr = SystemInstances.Engine.MessageService.Prompt(Strings.QueryImportXml, PromptChoice.OKCANCEL, PromptResult.OK);
                if (mr != PromptResult.OK)
                    return;
            }

            OpenFileDialog dialog = new OpenFileDialog();
            dialog.DefaultExt = ".xml";
            dialog.Filter = "xml files (*.xml)|*.xml";

            DialogResult dialogResult = dialog.ShowDialog();
            if (dialogResult == DialogResult.OK)
            {
                Stream myStream = null;
                try
                {
                    myStream = File.Open(dialog.FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    if (myStream != null)
                    {
                        XmlDocument myXMLDoc = new XmlDocument();
                        // With no resolver, the document's external DTDs and entities are not
                        // fetched while loading.
                        myXMLDoc.XmlResolver = null;
                        myXMLDoc.Load(myStream);

                        // Each InitCmd becomes one candidate item built from its child elements;
                        // unknown children are ignored.
                        XmlNodeList nodeList = myXMLDoc.GetElementsByTagName("InitCmd");
                        if (nodeList != null)
                        {
                            ArrayList xmlList = new ArrayList();
                            foreach (XmlNode nodeCmd in nodeList)
                            {
                                bool bSdo = false;
                                SDOITEM item = new SDOITEM();
                                byte[] data = new byte[0];
                                foreach (XmlNode node in nodeCmd.ChildNodes)
                                {
                                    switch (node.Name)
                                    {
                                        case "Transition":
                                            item.sTransition = node.InnerText;
                                            break;
                                        case "Comment":
                                            item.sName = node.InnerText;
                                            item.sComment = node.InnerText;
                                            break;
                                        case "IDN":
                                            // IDN is only read in Sercos mode; the values 15, 24
                                            // and 16 leave the command unmarked, so it is skipped.
                                            if (!_bIsSercos)
                                                break;
                                            uint.TryParse(node.InnerText, out item.uiIndex);
                                            if (item.uiIndex == 15 ||
                                                item.uiIndex == 24 ||
                                                item.uiIndex == 16)
                                                break;
                                            bSdo = true;
                                            item.bIsSercos3 = true;
                                            break;
                                        case "Data":
                                            data = ConvertHelper.HexStringToBytes(node.InnerText);
                                            break;
                                        case "DriveNo":
                                            int.TryParse(node.InnerText, out item.iSercosChannel);
                                            item.bIsSercos3 = true;
                                            break;
                                        case "Index":
                                            // Index is only read outside Sercos mode; indexes from
                                            // 0x1400 up to but not including 0x2000 leave the
                                            // command unmarked, so it is skipped.
                                            if (_bIsSercos)
                                                break;
                                            uint.TryParse(node.InnerText, out item.uiIndex);
                                            if (item.uiIndex >= 0x1400 && item.uiIndex < 0x2000)
                                                break;
                                            bSdo = true;
                                            break;
                                        case "SubIndex":
                                            ushort.TryParse(node.InnerText, out item.usSubIndex);
                                            break;
                                    }
                                }

                                // A command is kept only when it was marked by IDN or Index, has
                                // data bytes, and has a Comment, which supplies the name.
                                if (bSdo && data.Length > 0 && !string.IsNullOrEmpty(item.sName))
                                {
                                    // Size is stored in bits, e.g. 4 data bytes give 32.
                                    item.uiSize = (uint)(data.Length * 8);

                                    // The data type comes from the matching object directory entry
                                    // by index and subindex, with the last match winning; items
                                    // not found there keep an empty type.
                                    ArrayList objectList = _helper.CreateObjectDirectoryFromXML();
                                    foreach (ArrayList list in objectList)
                                    {
                                        foreach (SDOITEM objectItem in list)
                                            if (item.uiIndex == objectItem.uiIndex && item.usSubIndex == objectItem.usSubIndex)
                                                item.sDataType = objectItem.sDataType;
                                    }

                                    // Untyped data wider than 32 bits is stored as a
                                    // complete-access byte array string; everything else is
                                    // converted to one integer.
                                    if (string.IsNullOrEmpty(item.sDataType) && item.uiSize > 32)
                                    {
                                        item.bCompleteAccess = true;
                                        item.sValue = ConvertHelper.ConvertArrayToString(data);
                                    }
                                    else
                                    {
                                        bool bSigned = false;
                                        if (!string.IsNullOrEmpty(item.sDataType))
                                        {
                                            IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(item.sDataType, false, false, false, false);
                                            IParser2 parser = SystemInstances.LanguageModelMgr.CreateParser(scanner) as IParser2;
                                            ICompiledType type = parser.ParseTypeDeclaration();
                                            // Only SInt, Int, DInt and LInt count as signed; other
                                            // types and untyped data up to 32 bits are read as
                                            // unsigned.
                                            switch (type.Class)
                                            {
                                                case TypeClass.SInt:
                                                case TypeClass.Int:
                                                case TypeClass.DInt:
                                                case TypeClass.LInt:
                                                    bSigned = true;
                                                    break;
                                            }
                                        }
                                        // The bytes are converted with the item's bit size and
                                        // signedness and stored as decimal text, e.g. 2 bytes with
                                        // an INT type give a 16-bit signed value.
                                        long value = ConvertHelper.ConvertArrayToLong(data, bSigned, (int)item.uiSize);
                                        item.sValue = value.ToString();
                                    }

                                    xmlList.Add(item);
                                }
                            }

                            // If nothing passed the filters, the configuration and table are left
                            // unchanged and no message is shown.
                            if (xmlList.Count > 0)
                            {
                                // The imported items replace the whole IDN or SDO list through a
                                // write-side helper, and the list is saved straight into the
                                // configuration without going through _bChanged and Save.
                                IDeviceObject device = ConnectorEditorFrame.GetAssociatedDeviceObject(true);
                                XMLFileHelper helper = new XMLFileHelper(device);

                                if (_bIsSercos)
                                {
                                    ArrayList sdoList = helper.GetIDNList;
                                    sdoList.Clear();
                                    sdoList.AddRange(xmlList);
                                    helper.SaveIDNToConfig();
                                }
                                else
                                {
                                    ArrayList sdoList = helper.GetSDOList;
                                    sdoList.Clear();
                                    sdoList.AddRange(xmlList);
                                    helper.SaveSDOToConfig();
                                }

                                // The read-side helper is rebuilt so the table shows what was just
                                // saved.
                                _readdevice = ConnectorEditorFrame.GetAssociatedDeviceObject(false);
                                _helper = new XMLFileHelper(_readdevice);

                                if (_helper != null)
                                {
                                    if (_bIsSercos)
                                    {
                                        _helper.LoadIDNFromConfig();
                                    }
                                    else
                                    {
                                        _helper.LoadSDOFromConfig();
                                    }
                                }

                                ShowSDOList();
                            }
                        }
                        else
                            SystemInstances.Engine.MessageService.Error(Strings.ErrorImportXml);

                        myStream.Close();
                    }
                }
                catch
                {
                }
                finally
                {
                    if (myStream != null)
                        myStream.Close();
                }
            }
        }

        /// <summary>
        /// Writes the table's rows, in display order, to an XML file as an InitCmds element with
        /// one InitCmd per row. Any exception is swallowed, which can leave a partly written file.
        /// </summary>
        private void exportXmlListToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.DefaultExt = ".xml";
            dialog.Filter = "xml files (*.xml)|*.xml";

            IDeviceObject device = ConnectorEditorFrame.GetAssociatedDeviceObject(false);
            // The device's name is offered as the default file name when one is available.
            if (device != null && device.MetaObject != null)
                dialog.FileName = device.MetaObject.Name;


            DialogResult dialogResult = dialog.ShowDialog();
            if (dialogResult == DialogResult.OK)
            {
                Stream myStream = null;
                try
                {
                    // FileMode.Create truncates an existing file.
                    myStream = File.Open(dialog.FileName, FileMode.Create);
                    if (myStream != null)
                    {
                        // The writer's encoding also sets the encoding named in the XML
                        // declaration.
                        Encoding enc = Encoding.GetEncoding("ISO8859-1");
                        XmlTextWriter xmlWriter = new XmlTextWriter(myStream, enc);
                        xmlWriter.Formatting = Formatting.Indented;

                        xmlWriter.WriteStartDocument();
                        xmlWriter.WriteStartElement("InitCmds");

                        ArrayList sdoList = new ArrayList();
                        bool hasSercos = _helper.HasSercos();
                        // Collects the rows into a new local list, so the loaded configuration
                        // list is not touched.
                        SaveSDOList(sdoList);

                        foreach (SDOITEM item in sdoList)
                        {
                            xmlWriter.WriteStartElement("InitCmd");

                            xmlWriter.WriteStartElement("Transition");
                            xmlWriter.WriteString(item.sTransition);
                            xmlWriter.WriteEndElement();

                            // Comment is preferred; the name is written only when there is no
                            // comment, and neither when both are empty.
                            if (!string.IsNullOrEmpty(item.sComment))
                            {
                                xmlWriter.WriteStartElement("Comment");
                                xmlWriter.WriteString(item.sComment);
                                xmlWriter.WriteEndElement();
                            }
                            else if (!string.IsNullOrEmpty(item.sName))
                            {
                                xmlWriter.WriteStartElement("Comment");
                                xmlWriter.WriteString(item.sName);
                                xmlWriter.WriteEndElement();
                            }

                            // Timeout and OpCode are written as the same constants for every
                            // command.
                            xmlWriter.WriteStartElement("Timeout");
                            xmlWriter.WriteString("0");
                            xmlWriter.WriteEndElement();

                            xmlWriter.WriteStartElement("OpCode");
                            xmlWriter.WriteString("3");
                            xmlWriter.WriteEndElement();

                            // Sercos rows write the drive number and IDN, while other rows write
                            // Index and SubIndex; the choice follows the helper's HasSercos, not
                            // _bIsSercos.
                            if (hasSercos)
                            {
                                xmlWriter.WriteStartElement("DriveNo");
                                xmlWriter.WriteString(item.iSercosChannel.ToString());
                                xmlWriter.WriteEndElement();

                                xmlWriter.WriteStartElement("IDN");
                                xmlWriter.WriteString(item.uiIndex.ToString());
                                xmlWriter.WriteEndElement();

                                xmlWriter.WriteStartElement("Elements");
                                xmlWriter.WriteString("64");
                                xmlWriter.WriteEndElement();
                            }
                            else
                            {
                                xmlWriter.WriteStartElement("Ccs");
                                xmlWriter.WriteString("1");
                                xmlWriter.WriteEndElement();

                                xmlWriter.WriteStartElement("Index");
                                xmlWriter.WriteString(item.uiIndex.ToString());
                                xmlWriter.WriteEndElement();

                                xmlWriter.WriteStartElement("SubIndex");
                                xmlWriter.WriteString(item.usSubIndex.ToString());
                                xmlWriter.WriteEndElement();
                            }

                            // The data length in bytes is the bit size divided by 8, e.g. 16 bits
                            // give 2 bytes; any remainder bits are dropped.
                            int n = (int)item.uiSize / 8;
                            byte[] data = new byte[n];
                            // A comma marks an array value: each token becomes one byte, extra
                            // tokens are ignored, and missing ones leave zero bytes.
                            bool bArray = item.sValue.Contains(",");
                            if (bArray)
                            {
                                IConverterFromIEC converter = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
                                char[] delim = { ',' };
                                string[] tokens = item.sValue.Split(delim);
                                for (int i = 0; i < tokens.Length && i < n; i++)
                                    ConvertHelper.ConvertToByte(converter, tokens[i], out data[i]);
                            }
                            else
                            {
                                ulong value = 0;
                                // Negative decimal text fails the ulong parse and is taken as a
                                // long in two's complement. Example: "-2" becomes
                                // 0xFFFFFFFFFFFFFFFE; text that parses as neither gives 0.
                                if (!ulong.TryParse(item.sValue, out value))
                                {
                                    long signedValue = 0;
                                    if (long.TryParse(item.sValue, out signedValue))
                                        value = (ulong)signedValue;
                                }
                                // Bytes are taken least significant first, e.g. 300 at 16 bits
                                // gives 2C 01.
                                for (int i = 0; i < n; i++)
                                {
                                    data[i] = (byte)(value & 0xFF);
                                    value >>= 8;
                                }
                            }

                            xmlWriter.WriteStartElement("Data");
                            // WriteBinHex writes the bytes as hexadecimal text, e.g. "2C01" for
                            // the example above.
                            xmlWriter.WriteBinHex(data, 0, data.Length);
                            xmlWriter.WriteEndElement();

                            xmlWriter.WriteEndElement();
                        }

                        xmlWriter.WriteEndElement();

                        xmlWriter.WriteEndDocument();
                        xmlWriter.Close();

                        myStream.Close();
                    }
                }
                catch
                {
                }
                finally
                {
                    if (myStream != null)
                        myStream.Close();
                }
            }
        }

    }
#endregion
}
