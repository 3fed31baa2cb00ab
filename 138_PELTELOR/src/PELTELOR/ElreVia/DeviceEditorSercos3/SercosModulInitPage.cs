/*
 * Shows a connector's Sercos init parameters (IDN items) in a tree-table, lets the user edit them,
 * and writes them back through a Sercos3ConfigHelper. The tree has three root nodes, one each for
 * init phases 2, 3 and 4, with the phase items as their children. When the frame's
 * ParameterChanged event fires, only a flag is set, and the next Paint rebuilds the tree through
 * Reload. Add, edit, delete and move handlers change the model and then renumber each child's
 * uiLine to its 1-based position, which the selection and move code rely on. Save rebuilds each
 * phase list from proprietary-parameter matches plus the tree children of the matching root.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using System.Collections;
using System.Windows.Forms.Design;
using System.Drawing.Design;
using System.ComponentModel.Design;
using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Utilities;


namespace PELTELOR.ElreVia.DeviceEditorSercos3
{
	[AssociatedOnlineHelpTopic( "core_SercosIII_Configuration_Editor.chm::/Sercos3_module_parameter.htm")]
	public class SercosModulInitPage : UserControl, IEditorPage, IEditorPageAppearance
	{		
		private Sercos3BaseEditor _editor;
		private IConnectorEditorFrame _ParentFrame;
		private int _ConnectorId;
		/// <summary>
		/// Rebuilt on every Reload, so any unsaved tree edits are lost when a reload runs.
		/// </summary>
		private SercosModulInitConfigModel _model;
		/// <summary>
		/// Set by the ParameterChanged handler and cleared by the Paint handler once Reload has
		/// run.
		/// </summary>
		private bool _bReload;
		/// <summary>
		/// True while Reload fills the model, so SetProjectChange ignores events raised during
		/// population and does not mark the project changed.
		/// </summary>
		private bool _bReloadActive;
		/// <summary>
		/// Set by user edits. Save writes only when this flag, the user control's Change or the
		/// conditions' ParameterChange is set, and it clears only this one.
		/// </summary>
		private bool _bChanged;
		/// <summary>
		/// Root nodes with uiLine 1, 2 and 3. Code elsewhere turns a root's uiLine minus one into
		/// its index among the tree's top-level nodes.
		/// </summary>
		private IDNNode _nodePhase2;
		private IDNNode _nodePhase3;
		private IDNNode _nodePhase4;
		/// <summary>
		/// Phase lists as read at Reload. Both Reload and Save work on copies of them, because the
		/// matching helpers remove the items they match.
		/// </summary>
		private ArrayList _arrayPhase2;
		private ArrayList _arrayPhase3;
		private ArrayList _arrayPhase4;
		/// <summary>
		/// Created in Reload. Save does nothing while it is still null, that is, before the first
		/// Reload.
		/// </summary>
		private Sercos3ConfigHelper confighelper;
		/// <summary>
		/// Set when an in-place edit is accepted, so the next key-up is ignored once instead of
		/// being read as a Delete key press.
		/// </summary>
		private bool _bEditAccepted;
		/// <summary>
		/// Expansion state of each root node, indexed by its top-level position, captured by
		/// SaveExpanded.
		/// </summary>
		bool[] _bExpanded;

		public SercosModulInitPage()
		{
			InitializeComponent();
		}


		public Sercos3BaseEditor Editor
		{
			get{return _editor;}
			set{_editor = value;}
		}

		/// <summary>
		/// Passing null detaches the handler and returns before assigning, so the stored frame is
		/// kept. A non-null frame must also be an IParameterSetEditorFrame, because its
		/// ParameterChanged event is cast to that type and subscribed.
		/// </summary>
		public IConnectorEditorFrame ConnectorEditorFrame
		{          
			get			
			{
				return _ParentFrame;
			}
			set 
			{
				if(value == null && _ParentFrame != null)
				{
					((IParameterSetEditorFrame)_ParentFrame).ParameterChanged -= new ParameterChangedEventHandler(_ehParameterChanged);
					return;
				}
				_ParentFrame = value;
				((IParameterSetEditorFrame)_ParentFrame).ParameterChanged +=new ParameterChangedEventHandler(_ehParameterChanged);
			}
		}
		public  int ConnectorId
		{
			get
			{
				return _ConnectorId;
			}
			set
			{
				_ConnectorId = value;
			}
		}

		public System.Windows.Forms.Control Control
		{
			get{return this;}
		}
		public System.Drawing.Icon Icon
		{
			get{return null;}
		}

		public string PageName
		{
			get{return strings.Sercos3ModulInitPageName;}
		}
		
		/// <summary>
		/// Only flags a reload; the next Paint runs it, so several change events in a row cause one
		/// rebuild.
		/// </summary>
		private void _ehParameterChanged(object sender, ParameterChangedEventArgs e)
		{
			_bReload = true;	
		}

        private void AdjustColumnWidths()
        {
            for (int idx = 0; idx < _parametersTree.Columns.Count; idx++)
            {
                _parametersTree.AdjustColumnWidth(idx, true);
            }
        }

		/// <summary>
		/// Rebuilds the model from scratch: it adds three phase roots, fills them from the helper's
		/// lists, then decides which split-container panels are visible. Proprietary parameters are
		/// also matched against copies of the phase lists, which copies IDN values into those
		/// parameters.
		/// </summary>
		public  void Reload()
		{
			_bReloadActive = true;
			// Reads with false, while Save and SetProjectChange pass true when they record a
			// change.
			IConnector connector = ConnectorEditorFrame.GetConnector(ConnectorId, false);		
			confighelper = new Sercos3ConfigHelper(connector);
			_model = new SercosModulInitConfigModel(_parametersTree, SercosIIIAdaption.HideErrorColumns);
			_parametersTree.Model = _model;

			//Add main nodes
			IDNITEM item = new IDNITEM();
			item.stName = strings.InitPhase2;
			item.uiLine = 1;
			_nodePhase2 = _model.AddIDNRootNode(item);

			item = new IDNITEM();
			item.stName = strings.InitPhase3;
			item.uiLine = 2;
			_nodePhase3 = _model.AddIDNRootNode(item);

			item = new IDNITEM();
			item.stName = strings.InitPhase4;
			item.uiLine = 3;
			_nodePhase4 = _model.AddIDNRootNode(item);

			//get the arrays with the IDN's
			_arrayPhase2 = confighelper.GetParametersPhase2();
			_arrayPhase3 = confighelper.GetParametersPhase3();
			_arrayPhase4 = confighelper.GetParametersPhase4();

			//and add to the tree
			try
			{
				if(_arrayPhase2 != null)
				{
					for(int idx = 0; idx < _arrayPhase2.Count; idx++)
					{
						IDNITEM i = (IDNITEM)_arrayPhase2[idx];
						// Remove SercosParameters from Parametertable, SPP and CO is set in configeditor. Sets the value automatically.
						if (i.EIDN.uiIDN != 1830u && i.EIDN.uiIDN != 1101u)
							_model.AddIDNChild(i, _nodePhase2);
					}
				}
				if(_arrayPhase3 != null)
				{
					for(int idx = 0; idx < _arrayPhase3.Count; idx++)
					{
						_model.AddIDNChild((IDNITEM)_arrayPhase3[idx], _nodePhase3);
					}
				}
				if(_arrayPhase4 != null)
				{
					for(int idx = 0; idx < _arrayPhase4.Count; idx++)
					{
						_model.AddIDNChild((IDNITEM)_arrayPhase4[idx], _nodePhase4);
					}
				}
			} catch(Exception)
			{}

			_parametersTree.ExpandAll();
			AdjustColumnWidths();

            // The attempt to select the first node is best effort; a failure is ignored.
            if(_parametersTree.TopNode != null)
            {
                try
                {
                    _parametersTree.TopNode.Selected = true;
                }
                catch { 
                };
            }
			// hide "Available IDNs" if they're not supported at all
			if (confighelper.GetAvailableIDN().Count > 0) _splitContainer.Panel1Collapsed = false;
			else _splitContainer.Panel1Collapsed = true;


            // Collects each proprietary parameter that matched an item. A parameter that matches
            // in several phases is added once per phase, up to three times.
            List<SercosPropritaryParameterSet> List = new List<SercosPropritaryParameterSet>();
            if (_editor.Conditions.Parameters.Count > 0)
            {
                // Copies are used because GetConfigPropritaryValue removes each matched item. This
                // leaves the fields whole for Save, and each item can match at most one parameter.
                ArrayList arrayPhase2 = new ArrayList();
                ArrayList arrayPhase3 = new ArrayList();
                ArrayList arrayPhase4 = new ArrayList();
                if (_arrayPhase2 != null)
                    arrayPhase2.AddRange(_arrayPhase2);
                if (_arrayPhase3 != null)
                    arrayPhase3.AddRange(_arrayPhase3);
                if (_arrayPhase4 != null)
                    arrayPhase4.AddRange(_arrayPhase4);

                foreach (SercosPropritaryParameterSet parameter in _editor.Conditions.Parameters)
                {
                    if (GetConfigPropritaryValue(arrayPhase2, parameter))
                        List.Add(parameter);

                    if (GetConfigPropritaryValue(arrayPhase3, parameter))
                        List.Add(parameter);

                    if (GetConfigPropritaryValue(arrayPhase4, parameter))
                        List.Add(parameter);
                }

                // Panel2 is shown whenever conditions parameters exist, even when none matched.
                // The check below can override this.
                _splitContainer.Panel2Collapsed = false;
                _usrParameterControl.Editor = _editor;
                _usrParameterControl.Reload();
            }
            else
                _splitContainer.Panel2Collapsed = true;

            // With no matches, the tree panel is forced visible and the parameter panel hidden,
            // overriding both earlier choices. For example, no available IDNs and no matches still
            // show the tree.
            if (List.Count == 0)
            {
                _splitContainer.Panel1Collapsed = false;
                _splitContainer.Panel2Collapsed = true;
            }

			_bReloadActive = false;
		}

        /// <summary>
        /// For each parameter, takes the first item in configarray whose EIDN equals it exactly,
        /// or, when the item's uiSI is non-zero, matches it apart from SI. The parameter's value is
        /// written into that item, and the item is moved from configarray to newarray. Each item is
        /// therefore taken at most once, and each parameter yields at most one item per array.
        /// Items with uiSI 0 match only exactly.
        /// </summary>
        private void PropritaryValue(ArrayList configarray, ArrayList newarray, List<SercosPropritaryParameterSet> parameters)
        {
            foreach (SercosPropritaryParameterSet parameter in parameters)
            {
                if (configarray != null)
                {
                    for (int idx = 0; idx < configarray.Count; idx++)
                    {
                        IDNITEM previousItem = (IDNITEM)configarray[idx];
                        if (previousItem.EIDN.Bin == parameter.EIDN.Bin || (previousItem.EIDN.uiSI != 0 && previousItem.EIDN.CompareWithoutSI(parameter.EIDN)))
                        {
                            previousItem.stValue = parameter.GetValue;
                            newarray.Add(previousItem);
                            // Removing during the index loop is harmless because the break follows
                            // immediately.
                            configarray.Remove(previousItem);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The reverse of PropritaryValue: it copies the first matching item's value into the
        /// parameter and removes that item, so later parameters cannot claim it. It returns true on
        /// a match and false for a null array or no match.
        /// </summary>
        private bool GetConfigPropritaryValue(ArrayList array, SercosPropritaryParameterSet parameter)
        {
            if (array != null)
            {
                for (int idx = 0; idx < array.Count; idx++)
                {
                    IDNITEM item = (IDNITEM)array[idx];
                    if (item.EIDN.Bin == parameter.EIDN.Bin || (item.EIDN.uiSI != 0 && item.EIDN.CompareWithoutSI(parameter.EIDN)))
                    {
                        parameter.SetValue(item.stValue);
                        array.Remove(item);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Appends the ItemData of each child of main in tree order, skipping items the list
        /// already Contains, such as those added by PropritaryValue. It stops at the first null
        /// child.
        /// </summary>
        private void SaveIDNList(ArrayList idnList, IDNNode main)
		{
			for(int count = 0; count < main.ChildCount; count++)
			{
				IDNNode NodeToSave = (IDNNode)main.GetChild(count);
				if(NodeToSave == null)
					return;
				IDNITEM item = NodeToSave.ItemData;
				if(!idnList.Contains(item))
					idnList.Add(item);
			}
		}


		#region IEditorPage Member

		/// <summary>
		/// Each phase list is built from proprietary-matched items first, then the remaining
		/// children of that phase's root. GetNode(0), GetNode(1) and GetNode(2) map to phases 2, 3
		/// and 4 by top-level position.
		/// </summary>
		public void Save(bool bCommit)
		{
			if(_bChanged || _usrParameterControl.Change || _editor.Conditions.ParameterChange)
			{ 
				if(confighelper != null)
				{
                    List<SercosPropritaryParameterSet> parameters = _editor.Conditions.Parameters;
					// Passing true here, as in SetProjectChange, is the path used when changes are
					// written.
					IConnector connector = ConnectorEditorFrame.GetConnector(ConnectorId, true);
                    ArrayList newArrayPhase2 = new ArrayList();
                    ArrayList newArrayPhase3 = new ArrayList();
                    ArrayList newArrayPhase4 = new ArrayList();

                    ArrayList configArrayPhase2 = new ArrayList();
                    ArrayList configArrayPhase3 = new ArrayList();
                    ArrayList configArrayPhase4 = new ArrayList();

                    if (_arrayPhase2 != null)
                        configArrayPhase2.AddRange(_arrayPhase2);
                    if (_arrayPhase3 != null)
                        configArrayPhase3.AddRange(_arrayPhase3);
                    if (_arrayPhase4 != null)
                        configArrayPhase4.AddRange(_arrayPhase4);

                    PropritaryValue(configArrayPhase2, newArrayPhase2, parameters);
                    PropritaryValue(configArrayPhase3, newArrayPhase3, parameters);
                    PropritaryValue(configArrayPhase4, newArrayPhase4, parameters);

                    SaveIDNList(newArrayPhase2, GetNode(0));
					confighelper.SaveParametersPhase2(connector, newArrayPhase2);

					SaveIDNList(newArrayPhase3, GetNode(1));
					confighelper.SaveParametersPhase3(connector, newArrayPhase3);

					SaveIDNList(newArrayPhase4, GetNode(2));
					confighelper.SaveParametersPhase4(connector, newArrayPhase4);

					_bChanged = false;
                }
            }
		}

		#endregion

		#region EditButtons

		/// <summary>
		/// Returns the model node of the first selected view node, or null when nothing is
		/// selected.
		/// </summary>
		IDNNode GetSelectedNode()
		{
            if (_parametersTree.SelectedNodes.Count == 0)
				return null;
            TreeTableViewNode ViewNode = _parametersTree.SelectedNodes[0];
            return _parametersTree.GetModelNode(ViewNode) as IDNNode;
		}

        /// <summary>
        /// Returns null, not an empty array, when nothing is selected. The order follows the tree's
        /// SelectedNodes collection.
        /// </summary>
        IDNNode[] GetSelectedNodes()
        {
            if (_parametersTree.SelectedNodes.Count == 0)
                return null;

            IDNNode[] modelNode = new IDNNode[_parametersTree.SelectedNodes.Count];
            for (int i = 0; i < _parametersTree.SelectedNodes.Count; i++)
            {
                modelNode[i] = (IDNNode)_parametersTree.GetModelNode(_parametersTree.SelectedNodes[i]);
            }
            return modelNode;
        }

		int GetNodeCount()
		{
			return _parametersTree.Nodes.Count;
		}

        /// <summary>
        /// Any exception, such as an index out of range, results in null.
        /// </summary>
        IDNNode GetNode(int iIndex)
        {
            try
            {
                TreeTableViewNode ViewNode = _parametersTree.Nodes[iIndex]; 
                return _parametersTree.GetModelNode(ViewNode) as IDNNode;
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Restores the invariant that each child's uiLine equals its 1-based position under its
        /// root. The move, select and add code depends on it. Root lines are left unchanged.
        /// </summary>
        void ChangeLineNumbers()
		{
			for(int idx = 0; idx < GetNodeCount(); idx++)
			{
				IDNNode MainNode = GetNode(idx);
				for(int i = 0; i < MainNode.ChildCount; i++)
				{
					IDNNode IDNItem = (IDNNode)MainNode.GetChild(i);
					IDNItem.ItemData.uiLine = (uint)(i + 1);
				}
			}
			_model.Invalidate();
		}

		/// <summary>
		/// Add is enabled for any selection, root or child. The other buttons are enabled only for
		/// children, because roots cannot be edited, deleted or moved.
		/// </summary>
		void SwitchOnOffButtons()
		{
			IDNNode NodeToDel = GetSelectedNode();
			bool bEnabled = NodeToDel!=null;
			_btAdd.Enabled = bEnabled;

			if(NodeToDel != null && NodeToDel.Parent == null)
				bEnabled = false;
			_btDelete.Enabled = bEnabled;
			_btEdit.Enabled = bEnabled;
			_btMoveDown.Enabled = bEnabled;
			_btMoveUp.Enabled = bEnabled;
		}

		void OnTreeTableViewSelectionChanged(object sender, EventArgs e)
		{
			SwitchOnOffButtons();
		}

		/// <summary>
		/// Clears the selection on roots and their direct children, then selects the child at
		/// iIndex under parent. With a null parent it selects the root at iIndex instead. The root
		/// index comes from parent's uiLine minus one; for example, the phase 3 root (uiLine 2)
		/// gives index 1. Any exception is swallowed, but the button states are still refreshed.
		/// </summary>
		void SelectNode(IDNNode parent, int iIndex)
		{
			try
			{
				for(int idx = 0; idx < _parametersTree.Nodes.Count; idx++)
				{
					if(_parametersTree.Nodes[idx].Selected)
						_parametersTree.Nodes[idx].Selected = false;
					IDNNode MainNode = GetNode(idx);
					for(int i = 0; i < MainNode.ChildCount; i++)
					{
						IDNNode IDNItem = (IDNNode)MainNode.GetChild(i);
						if(IDNItem != null)
						{
							TreeTableViewNode node = _parametersTree.GetViewNode(IDNItem);
							if(node != null && node.Selected)
								node.Selected = false;
						}
					}
				}
				if(parent != null)
				{
					int idx = (int)parent.ItemData.uiLine - 1;
					if(idx >= 0 && idx < _parametersTree.Nodes.Count)
					{	
						IDNNode MainNode = GetNode(idx);
						if(MainNode != null)
						{
							if(iIndex >= 0 && iIndex < MainNode.ChildCount)
							{
								IDNNode IDNItem = (IDNNode)MainNode.GetChild(iIndex);
								if(IDNItem != null)
								{
									TreeTableViewNode node = _parametersTree.GetViewNode(IDNItem);
									if(node != null)
									{
										node.Selected = true;
										node.EnsureVisible(0);
                                    }
								}

							}
						}
					}
				} 
				else 
					if(_parametersTree.Nodes.Count > iIndex) 
						{
							_parametersTree.Focus();
							_parametersTree.Nodes[iIndex].Selected = true;
							_parametersTree.Nodes[iIndex].EnsureVisible(0);
						}				
				SwitchOnOffButtons();	//has to be in SelectNode									
			}
			catch
			{
				SwitchOnOffButtons();	//has to be in SelectNode							
			}
		}

		/// <summary>
		/// Same as SelectNode but without clearing, so repeated calls build up a multi-selection.
		/// The move handlers clear root selection before calling it.
		/// </summary>
		void SelectNodeMultiple(IDNNode parent, int iIndex)
		{
			try
			{
                if (parent != null)
				{
					int idx = (int)parent.ItemData.uiLine - 1;
					if(idx >= 0 && idx < _parametersTree.Nodes.Count)
					{	
						IDNNode MainNode = GetNode(idx);
						if(MainNode != null)
						{
							if(iIndex >= 0 && iIndex < MainNode.ChildCount)
							{
								IDNNode IDNItem = (IDNNode)MainNode.GetChild(iIndex);
								if(IDNItem != null)
								{
									TreeTableViewNode node = _parametersTree.GetViewNode(IDNItem);
									if(node != null)
									{
										node.Selected = true;
										node.EnsureVisible(0);
                                        
									}
								}

							}
						}
					}
				} 
				else 
					if(_parametersTree.Nodes.Count > iIndex) 
					{
						_parametersTree.Focus();
						_parametersTree.Nodes[iIndex].Selected = true;
						_parametersTree.Nodes[iIndex].EnsureVisible(0);
					}			
				SwitchOnOffButtons();									
			}
			catch
			{
				SwitchOnOffButtons();								
			}
		}

		/// <summary>
		/// Ignored while Reload runs. Otherwise it flags the page for Save.
		/// </summary>
		void SetProjectChange(object sender, System.EventArgs e)
		{
			if(!_bReloadActive)
			{
				_bChanged = true;
				//Project has to be changed
				ConnectorEditorFrame.GetConnector(_ConnectorId, true);
			}
		}

		void _parametersTree_AfterEditAccepted(object sender, TreeTableViewEditEventArgs e)
		{
			SetProjectChange(sender, e);
			_bEditAccepted = true;			
		}


		/// <summary>
		/// Relies on Add being enabled only when a node is selected; SelNode is used without a null
		/// check first. iLine is the phase root's uiLine + 1; for example, the phase 2 root (uiLine
		/// 1) gives 2.
		/// </summary>
		private void _btAdd_Click(object sender, System.EventArgs e)
		{
			IDNNode SelNode = GetSelectedNode();

			int iLine = (int)SelNode.ItemData.uiLine + 1;
            IDNNode parent;
            if (SelNode.Parent != null)
            {
                parent = (IDNNode)SelNode.Parent;				
                iLine = (int)parent.ItemData.uiLine + 1;
			}

            ModuleIDNSelect idnSelectDlg = null; 
            // A page of type SercosSlaveInitPage uses the slave variant of the selection dialog.
            if (this is SercosSlaveInitPage)
                idnSelectDlg = new SlaveIDNSelect();
            else
                idnSelectDlg = new ModuleIDNSelect();

			idnSelectDlg.LoadObjectDirectory(ConnectorEditorFrame.GetConnector(ConnectorId, false), false, iLine);
			IDNITEM itemToInsert = new IDNITEM();
			IConnector connector = ConnectorEditorFrame.GetConnector(ConnectorId, false);			
			// The last argument is false only when the connector's module type is the Sercos slave
			// type.
			idnSelectDlg.SetFormData(itemToInsert, SercosIIIAdaption.SelectOnlyIDNFromDirectory, connector.ModuleType == Sercos3Constants.SERCOSSLAVE_TYPE ? false : true);

			if(idnSelectDlg.ShowDialog(this) == DialogResult.OK)
            {
                SaveExpanded();
                int NumberSelected = idnSelectDlg.GetNumberSelected();

                // The uiLine values set in both branches are provisional; ChangeLineNumbers
                // renumbers all children right after insertion. Under a child selection, items are
                // inserted at the selected node's position in its parent. Under a root, they are
                // appended.
                if (NumberSelected > 1)
                {
                    IDNITEM[] itemsToInsert = new IDNITEM[NumberSelected];
                    idnSelectDlg.GetFormData(itemsToInsert);
                    for (int i = 0; i < itemsToInsert.Length; i++)
                    {
                        if (SelNode != null)
                        {
                            if (SelNode.Parent == null)//this may not happen!
                            {
                                itemsToInsert[i].uiLine = (uint)(GetNodeCount() + 1);
                                _model.AddIDNChild(itemsToInsert[i], SelNode);
                            }
                            else
                            {
                                itemsToInsert[i].uiLine = SelNode.ItemData.uiLine;
                                _model.InsertIDNChild((int)itemsToInsert[i].uiLine - 1, itemsToInsert[i], (IDNNode)SelNode.Parent);
                            }
                        }
                    }
                }
                else
                {
                    idnSelectDlg.GetFormData(itemToInsert);

                    if (SelNode != null)
                    {
                        if (SelNode.Parent == null)//this may not happen!
                        {
                            itemToInsert.uiLine = (uint)(GetNodeCount() + 1);
                            _model.AddIDNChild(itemToInsert, SelNode);
                        }
                        else
                        {
                            itemToInsert.uiLine = SelNode.ItemData.uiLine;
                            _model.InsertIDNChild((int)itemToInsert.uiLine - 1, itemToInsert, (IDNNode)SelNode.Parent);
                        }
                    }
                }

				ChangeLineNumbers();
				SelectNode((IDNNode)SelNode.Parent, (int)itemToInsert.uiLine - 1);
				SetProjectChange(sender, e);
                RestoreExpanded();
            }

			_parametersTree.Focus();
			// The dialog is disposed whether or not it was confirmed.
			idnSelectDlg.Dispose();
		}

		/// <summary>
		/// Double-click opens the editor only for children, not roots.
		/// </summary>
		private void _parametersTree_DoubleClick(object sender, System.EventArgs e)
		{
			IDNNode SelNode = GetSelectedNode();
			if(SelNode != null && SelNode.Parent != null)
				_btEdit_Click(sender, e);
		}

		/// <summary>
		/// The Delete key deletes the selection, except on the first key-up after an accepted
		/// in-place edit.
		/// </summary>
		private void _parametersTree_KeyUp(object sender, KeyEventArgs e)
		{
			if(_bEditAccepted)
			{
				_bEditAccepted = false;
				return;
			}
			if(e.KeyCode == Keys.Delete)
				_btDelete_Click(sender, new EventArgs());
		}

		/// <summary>
		/// Enter opens the edit dialog and marks the key handled, so the tree does not process it
		/// further.
		/// </summary>
		private void _parametersTree_KeyPress(object sender, KeyPressEventArgs e)
		{
			if(e.KeyChar == '\r')
			{
				_btEdit_Click(sender, new EventArgs());
				e.Handled = true;
			}
		}

		/// <summary>
		/// The dialog writes directly into the node's own ItemData. RaiseChanged then refreshes
		/// that node, with BeginUpdate and EndUpdate paired through finally.
		/// </summary>
		private void _btEdit_Click(object sender, System.EventArgs e)
		{
			IDNNode SelNode = GetSelectedNode();
			if(SelNode != null)
			{
				IDNITEM itemToEdit = SelNode.ItemData;
				IDNNode parent;
				int iLine = (int)SelNode.ItemData.uiLine + 1;
                if (SelNode.Parent != null)
                {
                    parent = (IDNNode)SelNode.Parent;
                    iLine = (int)parent.ItemData.uiLine + 1;
				}

                ModuleIDNSelect idnSelectDlg = null;
                if (this is SercosSlaveInitPage)
                    idnSelectDlg = new SlaveIDNSelect();
                else
                    idnSelectDlg = new ModuleIDNSelect();

				idnSelectDlg.LoadObjectDirectory(ConnectorEditorFrame.GetConnector(ConnectorId, false), false, iLine);

				IConnector connector = ConnectorEditorFrame.GetConnector(ConnectorId, false);
				idnSelectDlg.SetFormData(itemToEdit, SercosIIIAdaption.SelectOnlyIDNFromDirectory, connector.ModuleType == Sercos3Constants.SERCOSSLAVE_TYPE ? false : true);

				if(idnSelectDlg.ShowDialog() == DialogResult.OK)
				{
					SetProjectChange(sender, e);
					idnSelectDlg.GetFormData(itemToEdit);
					try
					{
						_parametersTree.BeginUpdate();
						_model.RaiseChanged(SelNode);
						SetProjectChange(sender, e);
					}
					finally
					{
						_parametersTree.EndUpdate();
					}
				}	
				
				_parametersTree.Focus();
				idnSelectDlg.Dispose();
			}
		}

		/// <summary>
		/// Takes a snapshot of which roots are expanded before structural changes, so
		/// RestoreExpanded can reapply it by index. Exceptions are ignored.
		/// </summary>
		private void SaveExpanded()
		{
			try
			{
				_bExpanded = new bool[_parametersTree.Nodes.Count];
				for(int idxExpanded = 0; idxExpanded < _parametersTree.Nodes.Count; idxExpanded++)
					_bExpanded[idxExpanded] = _parametersTree.Nodes[idxExpanded].Expanded;
			}
			catch{}
		}

		/// <summary>
		/// Any failure is swallowed, such as calling this before SaveExpanded has filled the array.
		/// </summary>
		private void RestoreExpanded()
		{
			try
			{
				for(int idxExpanded = 0; idxExpanded < _parametersTree.Nodes.Count; idxExpanded++)
				{
					if(_bExpanded[idxExpanded])
						_parametersTree.Nodes[idxExpanded].Expand();
					else
						_parametersTree.Nodes[idxExpanded].Collapse();						
				}
			}
			catch
			{}
		}

		/// <summary>
		/// If any selected node is a root, nothing is removed and no prompt appears. After
		/// confirmation it removes every selected node, renumbers, selects by the first removed
		/// node's parent and former index, then restores expansion.
		/// </summary>
		private void _btDelete_Click(object sender, System.EventArgs e)
		{
            IDNNode[] selNodes = GetSelectedNodes();
            if (selNodes != null)
			{
                int i;
                for (i=0;i<selNodes.Length;i++)
                {
                    if (selNodes[i].Parent == null) //this may not happen because the parts of the ecl are not removable
                    {
                        return;
                    }
                }

				SaveExpanded();

				//Confirm the yes / no dialog 
				PromptResult ret = SystemInstances.Engine.MessageService.Prompt(strings.DeleteLine, PromptChoice.YesNo, PromptResult.Yes);
				if(ret != PromptResult.Yes)
					return;				
                for (i = 0; i < selNodes.Length; i++)
                {
                    _model.RemoveNode(selNodes[i]);
                }	

				ChangeLineNumbers();
				SelectNode((IDNNode)selNodes[0].Parent, (int)selNodes[0].ItemData.uiLine - 1);
				RestoreExpanded();
				SetProjectChange(sender, e);
			}			
		}

		private void _btMoveUp_Click(object sender, System.EventArgs e)
		{
            IDNNode[] selNodes = GetSelectedNodes();
            if (selNodes != null)
			{
				// The project is marked changed before any move is tried, even if a move is
				// refused later.
				SetProjectChange(sender, e);
				SaveExpanded();

                for (int i = 0; i < selNodes.Length; i++)
                {
                    IDNNode selNode = selNodes[i];
                    if (selNode != null && selNode.Parent != null)
                    {
                        IDNNode parent = (IDNNode)selNode.Parent;
                        IDNITEM selItem = selNode.ItemData;
                        if (selItem.uiLine > 1)
                        {
                            IDNNode prevNode = (IDNNode)parent.GetChild((int)selItem.uiLine - 2);
                            if (prevNode == null)
                                return;
                            IDNITEM prevItem = prevNode.ItemData;
                            ++prevItem.uiLine;
                            --selItem.uiLine;
                            _model.Sort(null, true, new ComparerNode());
                        }
                        else if (parent.ItemData.uiLine > 1)
                        {								//move up to parents prev
                            IDNNode parentprevNode = GetNode((int)parent.ItemData.uiLine - 2);
                            // The target line is the previous root's uiLine + 1. For example,
                            // moving up out of phase 3 (root uiLine 2) reaches the root with
                            // uiLine 1, so Line is 2 and bPhase2Writeable is checked.
                            int Line = (int)parentprevNode.ItemData.uiLine + 1;
                            if((!selItem.bPhase2Writeable && Line == 2 )||
								(!selItem.bPhase3Writeable && Line == 3 ) ||
								(!selItem.bPhase4Writeable && Line == 4 ))
							{
								SystemInstances.Engine.MessageService.Error(strings.MoveNotAllowed);
								// Returning here skips the restore and reselect steps for the
								// whole operation.
								return;
							}

                            _model.RemoveNode(selNode);
                            _model.AddIDNChild(selItem, parentprevNode);
                            ChangeLineNumbers();
                        }
                    }
                }
                RestoreExpanded();

                // Clears root selection, then reselects each moved node at its new line under its
                // current parent.
                for (int idx = 0; idx < _parametersTree.Nodes.Count; idx++)
                {
                    if (_parametersTree.Nodes[idx].Selected)
                        _parametersTree.Nodes[idx].Selected = false;
                }

                for (int i = 0; i < selNodes.Length; i++)
                {
				    IDNITEM item = selNodes[i].ItemData;
				    if(item != null)
                    {
					    IDNNode parent = (IDNNode)selNodes[i].Parent;
                        SelectNodeMultiple(parent, (int)item.uiLine - 1);
                    }
                }
            }
		}

		/// <summary>
		/// Processes the selection bottom-up, so a lower item moves before the one above it. A
		/// child below the last line swaps with the next sibling, at zero-based index uiLine. A
		/// last child moves to the front of the next root, if it is writeable there.
		/// </summary>
		private void _btMoveDown_Click(object sender, System.EventArgs e)
		{
            IDNNode[] selNodes = GetSelectedNodes();
            if (selNodes != null)
			{
				SetProjectChange(sender, e);
				SaveExpanded();

                for (int i = selNodes.Length-1; i >=0 ; i--)
                {
                    IDNNode selNode = selNodes[i];
                    if (selNode != null && selNode.Parent != null)
                    {
                        IDNNode parent = (IDNNode)selNode.Parent;
                        IDNITEM selItem = selNode.ItemData;
                        if (selItem.uiLine < parent.ChildCount)
                        {
                            IDNNode nextNode = (IDNNode)parent.GetChild((int)selItem.uiLine);
                            if (nextNode == null)
                                return;
                            IDNITEM nextItem = nextNode.ItemData;
                            --nextItem.uiLine;
                            ++selItem.uiLine;
                            _model.Sort(null, true, new ComparerNode());
                        }
                        else if (parent.ItemData.uiLine < _parametersTree.Nodes.Count)
                        {								//move down to parents next
                            IDNNode parentnextNode = GetNode((int)parent.ItemData.uiLine);
                            // For example, from phase 2 (root uiLine 1), GetNode(1) is the phase 3
                            // root with uiLine 2, so Line is 3 and bPhase3Writeable is checked.
                            int Line = (int)parentnextNode.ItemData.uiLine + 1;
                            if((!selItem.bPhase2Writeable && Line == 2 )||
								(!selItem.bPhase3Writeable && Line == 3 ) ||
								(!selItem.bPhase4Writeable && Line == 4 ))
							{
								SystemInstances.Engine.MessageService.Error(strings.MoveNotAllowed);
								return;
							}
                            _model.RemoveNode(selNode);
                            _model.InsertIDNChild(0, selItem, parentnextNode);
                            ChangeLineNumbers();
                        }
                    }
                }
                RestoreExpanded();

                for (int idx = 0; idx < _parametersTree.Nodes.Count; idx++)
                {
                    if (_parametersTree.Nodes[idx].Selected)
                        _parametersTree.Nodes[idx].Selected = false;
                }

                for (int i = 0; i < selNodes.Length; i++)
				{
					IDNITEM item = selNodes[i].ItemData;
                    if (item != null)
                    {
                        IDNNode parent = (IDNNode)selNodes[i].Parent;
                        SelectNodeMultiple(parent, (int)item.uiLine - 1);
                    }
				}
            }
		}


		/// <summary>
		/// Runs the reload that ParameterChanged deferred. The flag is cleared only after Reload
		/// returns, so if Reload throws, the next Paint tries again.
		/// </summary>
		private void SercosModulInitPage_Paint(object sender, PaintEventArgs e)
		{
			if(_bReload)
			{
				Reload();
				_bReload = false;
			}
		}

		#endregion

        #region IEditorPage Member


        public string PageIdentifier
        {
            get { return Sercos3Constants.SERCOSIIIMODULEINITPAGE; }
        }

        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// Disposes designer components when disposing is true, then defers to the base class.
        /// </summary>
        protected override void Dispose( bool disposing )
		{
			if (disposing)
			{
				if(components != null) 	
					components.Dispose();
			}
			base.Dispose( disposing );
		}
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Button _btMoveDown;
		private System.Windows.Forms.Button _btMoveUp;
		private System.Windows.Forms.Button _btDelete;
		private System.Windows.Forms.Button _btEdit;
		private System.Windows.Forms.Button _btAdd;
		private System.Windows.Forms.Button button6;
		private System.Windows.Forms.Button button7;
		private System.Windows.Forms.Button button8;
		private System.Windows.Forms.GroupBox groupBox4;
		private System.Windows.Forms.Button button9;
		private System.Windows.Forms.Button button10;
		private PELTELOR.ElreVia.Controls.Controls.TreeTableView _parametersTree;
		private PELTELOR.ElreVia.DeviceEditorSercos3.UserParameterControl _usrParameterControl;
		private System.Windows.Forms.SplitContainer _splitContainer;
		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Builds the layout. Panel1 of the split container holds the tree group with its edit
		/// buttons, and Panel2 holds the user parameter control. The tree's MultiSelect lets the
		/// delete and move handlers act on several nodes, and Paint is wired to the deferred
		/// reload.
		/// </summary>
		private void InitializeComponent()
		{			
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SercosModulInitPage));
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this._parametersTree = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
			this._btMoveDown = new System.Windows.Forms.Button();
			this._btMoveUp = new System.Windows.Forms.Button();
			this._btDelete = new System.Windows.Forms.Button();
			this._btEdit = new System.Windows.Forms.Button();
			this._btAdd = new System.Windows.Forms.Button();
			this.button6 = new System.Windows.Forms.Button();
			this.button7 = new System.Windows.Forms.Button();
			this.button8 = new System.Windows.Forms.Button();
			this.groupBox4 = new System.Windows.Forms.GroupBox();
			this.button9 = new System.Windows.Forms.Button();
			this.button10 = new System.Windows.Forms.Button();
			this._usrParameterControl = new PELTELOR.ElreVia.DeviceEditorSercos3.UserParameterControl();
			this._splitContainer = new System.Windows.Forms.SplitContainer();
			this.groupBox1.SuspendLayout();
			this.groupBox4.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this._splitContainer)).BeginInit();
			this._splitContainer.Panel1.SuspendLayout();
			this._splitContainer.Panel2.SuspendLayout();
			this._splitContainer.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.Controls.Add(this._parametersTree);
			this.groupBox1.Controls.Add(this._btMoveDown);
			this.groupBox1.Controls.Add(this._btMoveUp);
			this.groupBox1.Controls.Add(this._btDelete);
			this.groupBox1.Controls.Add(this._btEdit);
			this.groupBox1.Controls.Add(this._btAdd);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// _parametersTree
			// 
			resources.ApplyResources(this._parametersTree, "_parametersTree");
			this._parametersTree.BackColor = System.Drawing.SystemColors.Window;
			this._parametersTree.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this._parametersTree.DoNotShrinkColumnsAutomatically = false;
			this._parametersTree.ForceFocusOnClick = false;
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
			this._parametersTree.AfterEditAccepted += new PELTELOR.ElreVia.Controls.Controls.TreeTableViewEditEventHandler(this._parametersTree_AfterEditAccepted);
			this._parametersTree.SelectionChanged += new System.EventHandler(this.OnTreeTableViewSelectionChanged);
			this._parametersTree.DoubleClick += new System.EventHandler(this._parametersTree_DoubleClick);
			this._parametersTree.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this._parametersTree_KeyPress);
			this._parametersTree.KeyUp += new System.Windows.Forms.KeyEventHandler(this._parametersTree_KeyUp);
			// 
			// _btMoveDown
			// 
			resources.ApplyResources(this._btMoveDown, "_btMoveDown");
			this._btMoveDown.Name = "_btMoveDown";
			this._btMoveDown.UseVisualStyleBackColor = true;
			this._btMoveDown.Click += new System.EventHandler(this._btMoveDown_Click);
			// 
			// _btMoveUp
			// 
			resources.ApplyResources(this._btMoveUp, "_btMoveUp");
			this._btMoveUp.Name = "_btMoveUp";
			this._btMoveUp.UseVisualStyleBackColor = true;
			this._btMoveUp.Click += new System.EventHandler(this._btMoveUp_Click);
			// 
			// _btDelete
			// 
			resources.ApplyResources(this._btDelete, "_btDelete");
			this._btDelete.Name = "_btDelete";
			this._btDelete.UseVisualStyleBackColor = true;
			this._btDelete.Click += new System.EventHandler(this._btDelete_Click);
			// 
			// _btEdit
			// 
			resources.ApplyResources(this._btEdit, "_btEdit");
			this._btEdit.Name = "_btEdit";
			this._btEdit.UseVisualStyleBackColor = true;
			this._btEdit.Click += new System.EventHandler(this._btEdit_Click);
			// 
			// _btAdd
			// 
			resources.ApplyResources(this._btAdd, "_btAdd");
			this._btAdd.Name = "_btAdd";
			this._btAdd.UseVisualStyleBackColor = true;
			this._btAdd.Click += new System.EventHandler(this._btAdd_Click);
			// 
			// button6
			// 
			resources.ApplyResources(this.button6, "button6");
			this.button6.Name = "button6";
			this.button6.UseVisualStyleBackColor = true;
			// 
			// button7
			// 
			resources.ApplyResources(this.button7, "button7");
			this.button7.Name = "button7";
			this.button7.UseVisualStyleBackColor = true;
			// 
			// button8
			// 
			resources.ApplyResources(this.button8, "button8");
			this.button8.Name = "button8";
			this.button8.UseVisualStyleBackColor = true;
			// 
			// groupBox4
			// 
			resources.ApplyResources(this.groupBox4, "groupBox4");
			this.groupBox4.Controls.Add(this.button6);
			this.groupBox4.Controls.Add(this.button7);
			this.groupBox4.Controls.Add(this.button8);
			this.groupBox4.Controls.Add(this.button9);
			this.groupBox4.Controls.Add(this.button10);
			this.groupBox4.Name = "groupBox4";
			this.groupBox4.TabStop = false;
			// 
			// button9
			// 
			resources.ApplyResources(this.button9, "button9");
			this.button9.Name = "button9";
			this.button9.UseVisualStyleBackColor = true;
			// 
			// button10
			// 
			resources.ApplyResources(this.button10, "button10");
			this.button10.Name = "button10";
			this.button10.UseVisualStyleBackColor = true;
			// 
			// _usrParameterControl
			// 
			resources.ApplyResources(this._usrParameterControl, "_usrParameterControl");
			this._usrParameterControl.Change = false;
			this._usrParameterControl.Name = "_usrParameterControl";
			// 
			// _splitContainer
			// 
			resources.ApplyResources(this._splitContainer, "_splitContainer");
			this._splitContainer.Name = "_splitContainer";
			// 
			// _splitContainer.Panel1
			// 
			this._splitContainer.Panel1.Controls.Add(this.groupBox1);
			// 
			// _splitContainer.Panel2
			// 
			this._splitContainer.Panel2.Controls.Add(this._usrParameterControl);
			// 
			// SercosModulInitPage
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this._splitContainer);
			this.Name = "SercosModulInitPage";
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.SercosModulInitPage_Paint);
			this.groupBox1.ResumeLayout(false);
			this.groupBox4.ResumeLayout(false);
			this._splitContainer.Panel1.ResumeLayout(false);
			this._splitContainer.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this._splitContainer)).EndInit();
			this._splitContainer.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
