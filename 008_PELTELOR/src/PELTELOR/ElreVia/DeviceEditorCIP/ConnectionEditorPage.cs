/*
 * Shows the connections of a CIP target device, EtherNet/IP or DeviceNet, in a tree table, lets
 * the user add, edit and delete them through modal dialogs, and writes them back to the connector.
 * Reload reads the connections from the connector that the frame supplies into _connections, and
 * Refill rebuilds the tree model and the configuration control from that list. Each add, edit or
 * delete changes _connections, calls Refill, restores the expand state, then marks the page
 * changed and commits at once with Save(true). A parameter change on the frame only sets a flag,
 * and the reload runs when the page is made visible through IsHidden. Editor and
 * ConnectorEditorFrame must be set before Reload, Save or any button handler runs, because all of
 * them dereference both.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.DeviceEditorCIP.EtherNetIP;
using PELTELOR.ElreVia.DeviceEditorCIP.DeviceNet;
using PELTELOR.ElreVia.DeviceEditorCIP.Ctrl;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.DeviceEditorCIP
{
	/// <summary>
	/// This is the UserControl for the ConnectionEditorPage. 
	/// </summary>
	[AssociatedOnlineHelpTopic("core_EthernetIP_Configuration_Editor.chm::/ethernetip_target_connections.htm")]
	public partial class ConnectionEditorPage : UserControl, IEditorPage, IVisibleEditor
	{
		#region fields

		/// <summary>
		/// Frame that hands out the connector by ConnectorId and raises ParameterChanged, which
		/// this page subscribes to in the ConnectorEditorFrame setter.
		/// </summary>
		private IConnectorEditorFrame _ParentFrame;
		private int _ConnectorId;

		private CIPTargetEditorBase _editor;
		/// <summary>
		/// Holds EthernetIPConnection or DeviceNetConnection objects, depending on the device type.
		/// Each loop over it casts every element to one of these types, so mixing the two kinds
		/// would throw InvalidCastException.
		/// </summary>
		private ArrayList _connections = new ArrayList();
		/// <summary>
		/// Set by _ehParameterChanged and consumed by the IsHidden setter, so a parameter change
		/// reloads the page only once it is shown.
		/// </summary>
		private bool _bReload = false;
		/// <summary>
		/// True only while Reload runs, so SetProjectChange ignores events raised by the rebuild.
		/// </summary>
		private bool _bReloadActive = false;
		/// <summary>
		/// Together with _usrCtrlConfiguration.Change, this decides whether Save writes anything.
		/// </summary>
		private bool _bChanged = false;
		/// <summary>
		/// Set after an in-place edit is accepted, so that the next KeyUp is swallowed instead of
		/// being treated as a Delete command.
		/// </summary>
		private bool _bEditAccepted = true;
		/// <summary>
		/// Holds one Expanded flag per top-level node, in node order, so the state can be put back
		/// after Refill replaces the model.
		/// </summary>
		private List<bool> _PreviousConnectionExpandList = new List<bool>();
		private bool _bIsHidden = true;
		private AbstractTreeTableModel _model;

		#endregion

		#region constructor / destructor

		/// <summary>
		/// The constructor
		/// </summary>
		public ConnectionEditorPage()
		{
            InitializeComponent();
		}

		#endregion

		#region properties

		/// <summary>
		/// Provides the Control for the ConnectionEditorPage to the IEditorPage interface.
		/// </summary>
		public Control Control
		{
			get { return this; }
		}

		/// <summary>
		/// Provides the Icon for the ConnectionEditorPage to the IEditorPage interface.
		/// </summary>
		public Icon Icon
		{
			get { return null; }
		}
		
		/// <summary>
		/// Provides the name of the ConnectionEditorPage to the IEditorPage interface.
		/// </summary>
		public string PageName
		{
			get { return Strings.ConnectionPageName; }
		}

		/// <summary>
		/// Set/Get property for the Editor
		/// </summary>
		public CIPTargetEditorBase Editor
		{
			get { return _editor; }
			set { _editor = value; }
		}

		/// <summary>
		/// Set/Get property for the ConnectorEditorFrame
		/// </summary>
		public IConnectorEditorFrame ConnectorEditorFrame
		{
			get { return _ParentFrame; }
			set 
			{ 
				// Assigning null while a frame is set only unsubscribes and returns. _ParentFrame
				// keeps the old frame, so the getter still returns it.
				if ((value == null) && (_ParentFrame != null))
				{
					_ParentFrame.ParameterChanged -= _ehParameterChanged;
					return;
				}
				_ParentFrame = value;
				_ParentFrame.ParameterChanged += _ehParameterChanged;
			}
		}

		/// <summary>
		/// Set/Get property for the ConnectorID
		/// </summary>
		public int ConnectorId
		{
			get { return _ConnectorId; }
			set { _ConnectorId = value; }
		}

		#endregion

		#region methods

		/// <summary>
		/// Only DeviceNet devices construct a CheckDeviceNetSettings here, and the instance is not
		/// kept, so any effect comes from its constructor. Other device types do nothing.
		/// </summary>
		private void CheckSettings()
		{
			if (_editor.device.DeviceType == CIPDeviceType.DEVICENET)
			{
				new DeviceNet.CheckDeviceNetSettings();
			}
		}

		/// <summary>
		/// This methods reload the connector editor connection page.
		/// </summary>
		public void Reload()
		{
			// Events fired while the model is rebuilt must not mark the project changed, so the
			// flag stays set until the end of this method.
			_bReloadActive = true;
			IConnector iConnector = ConnectorEditorFrame.GetConnector(ConnectorId, false);
			
			// save current expand status of connections
			_PreviousConnectionExpandList.Clear();
			// Captured before Refill replaces the model, because the new model's nodes do not
			// carry the old expand state.
			foreach (TreeTableViewNode tvn in _ConnectionTree.Nodes)
			{
				_PreviousConnectionExpandList.Add(tvn.Expanded);
			}

			// For any device type other than these two, _connections keeps its previous content.
			if (_editor.device.DeviceType == CIPDeviceType.ETHERNETIP)
			{
				_connections = (((EtherNetIP.EthernetIPDevice)_editor.device).ReadAllConnectionsFromConfig(iConnector));
			}
			else
			{
				if (_editor.device.DeviceType == CIPDeviceType.DEVICENET)
				{
					_connections = (((DeviceNet.DeviceNetDevice)_editor.device).ReadAllConnectionsFromConfig(iConnector));
					((DeviceNet.DeviceNetDevice)_editor.device).ReadConfigurationDataFromConfig(iConnector);
				}
			}
			Refill();
			// The saved state is reused only when the node count is unchanged. For example, 3
			// nodes before and 4 after (a connection added in the configuration) means the flags
			// cannot be matched to nodes, so every node is expanded instead.
			if (_PreviousConnectionExpandList.Count == _ConnectionTree.Nodes.Count)
			{
				int i = 0;
				foreach (bool expand in _PreviousConnectionExpandList)
				{
					if (_ConnectionTree.Nodes[i] != null)
					{
						if(expand)
							_ConnectionTree.Nodes[i].Expand();
						else
							_ConnectionTree.Nodes[i].Collapse();
					}
					i++;
				}
			}
			else
				_ConnectionTree.ExpandAll();
			// Exceptions from selecting programmatically are swallowed, so a failed selection
			// leaves the tree unselected and does not stop the reload.
			if (_ConnectionTree.TopNode != null)
			{
				try  //0002898: Table does no longer support programmatic selection
				{
					_ConnectionTree.TopNode.Selected = true;
				}
				catch {}
			}
			UpdateButtons();
			_bReloadActive = false;
		}

		/// <summary>
		/// Refills the Device editor page with the connection and assembly data.
		/// </summary>
		private void Refill()
		{
			// The configuration control is given the editor before its own Reload, because both
			// branches below reload it.
			_usrCtrlConfiguration.Editor = _editor;
			if (_editor.device.DeviceType == CIPDeviceType.ETHERNETIP)			//EtherNetIP
			{
				// A new model is built on every call, so any view state (selection, expansion) is
				// lost and callers restore it afterwards.
				_model = new EtherNetIP.EthernetIPConnectionSelectModel(_ConnectionTree, true, true);
				((EthernetIPConnectionSelectModel)_model).ShowConnectionNumber = true;
				_ConnectionTree.Model = _model;
				foreach (EthernetIPConnection col in _connections)
				{
					((EthernetIPConnectionSelectModel)_model).AddConnection(col);
				}
				List<EthernetIPConnection> tempList = new List<EthernetIPConnection>();
				foreach (EthernetIPConnection e in _connections)
				{
					tempList.Add(e);
				}
				// For EtherNet/IP the configuration control is filled from a typed copy of the
				// connection list.
				_usrCtrlConfiguration.Reload(tempList);
			}
			else if (_editor.device.DeviceType == CIPDeviceType.DEVICENET)		//DeviceNet
			{
				_model = new DeviceNet.DeviceNetConnectionSelectModel(_ConnectionTree);
				((DeviceNetConnectionSelectModel)_model).ShowConnectionNumber = true;
				_ConnectionTree.Model = _model;
				foreach (DeviceNetConnection col in _connections)
				{
					((DeviceNetConnectionSelectModel)_model).AddConnection(col);
				}

				//0003875: Some fields in CIP editor layouts are being displayed under the node
				CIPAssembly assembly = _editor.device.EDSFile.GetConfigAssembly();
				// For DeviceNet the configuration control shows the EDS configuration assembly.
				// When none exists, the control is not reloaded and keeps its earlier content.
				if (assembly != null)
				{
					_usrCtrlConfiguration.Reload(assembly);
				}
			}
		}

		/// <summary>
		/// Writes only when bCommit is true and either this page or the configuration control
		/// reports a change.
		/// </summary>
		public void Save(bool bCommit)
		{
			if (bCommit)
			{
				if (_bChanged || _usrCtrlConfiguration.Change)
				{
					IConnector iConnector = ConnectorEditorFrame.GetConnector(ConnectorId, true);
					// When no connector is returned, the change flags stay set, so a later Save
					// tries again.
					if (iConnector == null)
					{
						return;
					}
					// The flags are cleared before writing, so an exception thrown while writing
					// leaves the page marked unchanged.
					_bChanged = false;
					_usrCtrlConfiguration.Change = false;

					if (_editor.device.DeviceType == CIPDeviceType.ETHERNETIP)
					{
						EtherNetIP.EthernetIPDevice ethernetIPDevice = (EthernetIPDevice)_editor.device;
						// EtherNet/IP writes the connections first and then builds the mapping
						// from the same list. DeviceNet also saves its configuration data between
						// these two steps.
						ethernetIPDevice.SaveAllConnectionsToConfig(iConnector, _connections);
						ethernetIPDevice.CreateConnectionMapping(iConnector, _connections);
					}
					else
					{
						if (_editor.device.DeviceType == CIPDeviceType.DEVICENET)
						{
							DeviceNet.DeviceNetDevice deviceNetDevice = (DeviceNetDevice)_editor.device;
							deviceNetDevice.SaveAllConnectionsToConfig(iConnector, _connections);
							deviceNetDevice.SaveConfigData(iConnector);
							deviceNetDevice.CreateConnectionMapping(iConnector, _connections);
						}
					}
				}
			}
		}

		/// <summary>
		/// Shared by the tree's edit event and the add, edit and delete handlers. During Reload it
		/// does nothing. Otherwise it sets _bChanged and asks the frame for the connector with
		/// true, discarding the result.
		/// </summary>
		private void SetProjectChange(object sender, EventArgs e)
		{
			if (!_bReloadActive)
			{
				_bChanged = true;
				ConnectorEditorFrame.GetConnector(ConnectorId, true);
			}
		}

		/// <summary>
		/// Returns the currently selected node of the connection treetable view control.
		/// Returns "null" if nothing is selected.
		/// </summary>
		/// <returns>Currently selected node, else "null".</returns>
		private ITreeTableNode GetSelectedNode()
		{
			// MultiSelect is false in the designer, so at most the first selected node matters.
			if (_ConnectionTree.SelectedNodes.Count == 0)
			{
				return null;
			}
			TreeTableViewNode tv = _ConnectionTree.SelectedNodes[0];
			return _ConnectionTree.GetModelNode(tv);
		}

		/// <summary>
		/// Updates the button states.
		/// Activates the buttons according to the current selected model node and the 
		/// position of the this node in the tree.
		/// </summary>
		private void UpdateButtons()
		{
			#region buttons Edit & Delete
			// Edit works on any selected node, because _btEdit_Click maps a child to its parent.
			// Delete is enabled only for top-level nodes.
			if (_ConnectionTree.SelectedNodes.Count > 0)
			{
				_btEdit.Enabled = true;
				if (GetSelectedNode().Parent == null)
				{
					_btDelete.Enabled = true;
				}
				else
				{
					_btDelete.Enabled = false;	//child nodes are not removable
				}
			}
			else
			{
				_btEdit.Enabled = false;
				_btDelete.Enabled = false;
			}
			#endregion
			#region for DeviceNet
			// For DeviceNet, Add depends on whether DeviceNetConnectionForm reports any connection
			// still available for the current list.
			if (_editor.device.DeviceType == CIPDeviceType.DEVICENET)
			{
				//disable add button if no connection is available
				List<DeviceNetConnection> tempList = new List<DeviceNetConnection>();
				foreach (DeviceNetConnection e in _connections)
				{
					tempList.Add(e);
				}
				if (DeviceNetConnectionForm.GetNumberOfAvailableConnections(_editor, tempList) > 0)
				{
					_btAdd.Enabled = true;
				}
				else
				{
					_btAdd.Enabled = false;
				}
			}
			#endregion
			#region enable and disable btAdd
			else
			{
				// For other device types, Add starts out enabled.
				_btAdd.Enabled = true;
			}

			// For generic devices that already have connections, a count limit then overwrites the
			// Add state set above. For example, a generic EtherNet/IP device with _uiMaxConnection
			// 2 and 2 nodes disables Add, and a generic DeviceNet device with 3 nodes enables it
			// whatever the availability check returned.
			if (_ConnectionTree.Nodes.Count > 0 && _editor.device.IsGenericDevice)
			{
				if (_editor.device.DeviceType == CIPDeviceType.ETHERNETIP)			//EtherNetIP
				{
                    if (_ConnectionTree.Nodes.Count >= _editor.DeviceOptions._uiMaxConnection)
					{
						_btAdd.Enabled = false;
					}
					else
					{
						_btAdd.Enabled = true;
					}
				}
				else
				{
					if (_editor.device.DeviceType == CIPDeviceType.DEVICENET)		//DeviceNet
					{
						if (_ConnectionTree.Nodes.Count >= 4)
						{
							_btAdd.Enabled = false;
						}
						else
						{
							_btAdd.Enabled = true;
						}
					}
				}
			}
			#endregion
		}
		#endregion
		/// <summary>
		/// Implements the TrySelect-Method of the IEditorPage interface.
		/// </summary>
		public bool TrySelect(long nPosition, int nLength)
		{
			// Returns true only for that exact position value. nLength is not used.
			bool bResult = false;

			if (nPosition == 4294967296L)
			{
				bResult = true;
			}
			return bResult;
		}

		/// <summary>
		/// Is called when a parameter in the parameter set was changed
		/// </summary>
		private void _ehParameterChanged(object sender, ParameterChangedEventArgs e)
		{
			// The reload is deferred to the IsHidden setter rather than run here.
			_bReload = true;
		}

		#region control events

		/// <summary>
		/// The add button, opens a new connection (and the editor window).
		/// </summary>
		private void _btAdd_Click(object sender, EventArgs e)
		{
			object newObject = null;
			long busCycleTime = 0;
			// save current expand status of connections
			_PreviousConnectionExpandList.Clear();
			foreach (TreeTableViewNode tvn in _ConnectionTree.Nodes)
			{
				_PreviousConnectionExpandList.Add(tvn.Expanded);
			}
			if (_editor.device.DeviceType == CIPDeviceType.ETHERNETIP)
			{
				// The dialog gets a typed copy of the current connections and null as the
				// connection to edit. newObject stays null unless the user confirms with OK and
				// GetForm returns an object.
				EthernetIPConnectionForm connForm = new EthernetIPConnectionForm();
				List<EthernetIPConnection> tempList = new List<EthernetIPConnection>();
				foreach (EthernetIPConnection erunt in _connections)
				{
					tempList.Add(erunt);
				}
				connForm.SetForm(null, _editor, tempList);

				if (connForm.ShowDialog() == DialogResult.OK)
				{
					newObject = connForm.GetForm();
				}
				connForm.Dispose();
			}
			else
			{
				if (_editor.device.DeviceType == CIPDeviceType.DEVICENET)
				{
					DeviceNetConnectionForm connForm = new DeviceNetConnectionForm();
					List<DeviceNetConnection> tempList = new List<DeviceNetConnection>();
					foreach (DeviceNetConnection erunt in _connections)
					{
						tempList.Add(erunt);
					}
					
					// The bus cycle time is passed only when the associated device object
					// implements IDeviceObject2. Otherwise the dialog gets 0.
					IDeviceObject2 deviceObject = ConnectorEditorFrame.GetAssociatedDeviceObject(false) as IDeviceObject2;
					if (deviceObject != null)
					{	
						busCycleTime = CIPHelper.GetBusTaskCycleTime((IDeviceObject2)ConnectorEditorFrame.GetAssociatedDeviceObject(false));
					}

					connForm.SetForm(null, _editor, tempList, busCycleTime);
					if (connForm.ShowDialog() == DialogResult.OK)
					{
						newObject = connForm.GetForm();
					}
					connForm.Dispose();
				}
			}

			if (newObject != null)
			{
				// The new connection is appended, so its index is the last one, one past the nodes
				// recorded above.
				_connections.Add(newObject);
				int index = _connections.IndexOf(newObject);	//Note: The new connection is set to 'expanded' and 'select'
				Refill();
				try  //0002898: Table does no longer support programmatic selection
				{
					_ConnectionTree.Nodes[index].Selected = true;
					_ConnectionTree.Nodes[index].Expand();
				}
				catch {}

				// The recorded flags cover only the old nodes, so the new last node keeps the
				// expansion set just above. Flags that are false collapse the whole subtree.
				int i = 0;
				foreach (bool expand in _PreviousConnectionExpandList)
				{
					if (_ConnectionTree.Nodes[i] != null)
					{
						if (expand)
							_ConnectionTree.Nodes[i].Expand();
						else
							_ConnectionTree.Nodes[i].CollapseAll();
					}
					i++;
				}
				_usrCtrlConfiguration.ParameterTreeTableView.CollapseAll();	//0003875: Some fields in CIP editor layouts are being displayed under the node
				
				// SetProjectChange sets _bChanged, so the following Save(true) writes the new
				// connection to the connector at once.
				UpdateButtons();
				SetProjectChange(sender, e);
				Save(true);
			}
		}

		/// <summary>
		/// The delete button, opens a prompt message and delete the selected connection.
		/// </summary>
		private void _btDelete_Click(object sender, EventArgs e)
		{
			// This is also reached from the Delete key through KeyUp, so it works on the current
			// selection rather than on the button state.
			ITreeTableNode iSelectedNode = GetSelectedNode();
			if (iSelectedNode != null)
			{
				// The prompt defaults to YES, and only a YES answer deletes.
				PromptResult pr = SystemInstances.Engine.MessageService.Prompt(Strings.DeleteConnection, PromptChoice.YESNO, PromptResult.YES);
				if (pr == PromptResult.YES)
				{
					// save current expand status of connections
					_PreviousConnectionExpandList.Clear();
					// The deleted node is left out of the list, so the remaining flags line up
					// with the node positions after Refill. For example, with A, B and C and B
					// deleted, the list holds A's and C's flags, which are applied to the new
					// nodes 0 and 1.
					foreach (TreeTableViewNode tvn in _ConnectionTree.Nodes)
					{
						if (_ConnectionTree.GetModelNode(tvn) != iSelectedNode)
						{
							_PreviousConnectionExpandList.Add(tvn.Expanded);
						}
					}

					if (_editor.device.DeviceType == CIPDeviceType.ETHERNETIP)
					{
						// The connection object behind the selected top-level node is removed from
						// the list, and Refill then drops its node.
						_connections.Remove(((EtherNetIP.EthernetIPConnectionSelectNode)iSelectedNode).ItemData);
					}
					else
					{
						if (_editor.device.DeviceType == CIPDeviceType.DEVICENET)
						{
							_connections.Remove(((DeviceNet.DeviceNetConnectionSelectNode)iSelectedNode).ItemData);
						}
					}
					Refill();
					int i = 0;
					foreach (bool expand in _PreviousConnectionExpandList)
					{
						if (_ConnectionTree.Nodes[i] != null)
						{
							// Only expansion is restored here. Flags that are false leave the node
							// as the new model built it.
							if (expand) 
								_ConnectionTree.Nodes[i].Expand();
						}
						i++;
					}
					_usrCtrlConfiguration.ParameterTreeTableView.CollapseAll();		//0003875: Some fields in CIP editor layouts are being displayed under the node
					
					UpdateButtons();
					SetProjectChange(sender, e);
					Save(true);
				}
			}
		}

		/// <summary>
		/// The edit button, opens a connection editor window.
		/// </summary>
		private void _btEdit_Click(object sender, EventArgs e)
		{
			ITreeTableNode iSelectedNode = GetSelectedNode();
			object newObject = null;
			long busCycleTime = 0;
			// save current expand status of connections
			_PreviousConnectionExpandList.Clear();
			// Expand state is recorded before the null check, so the list is refreshed even when
			// nothing is selected.
			foreach (TreeTableViewNode tvn in _ConnectionTree.Nodes)
			{
				_PreviousConnectionExpandList.Add(tvn.Expanded);
			}
			if (iSelectedNode == null)
			{
				return;
			}
			int iSelIndex;
			// A selected child is replaced by its top-level parent, so the dialog always edits a
			// whole connection and iSelIndex is the parent's position.
			if (iSelectedNode.Parent == null)
			{
				iSelIndex = _ConnectionTree.SelectedNodes[0].Index;
			}
			else
			{
				iSelectedNode = iSelectedNode.Parent;
				// remarks: selected node depends always on upper node!
				iSelIndex = _ConnectionTree.Nodes.IndexOf(_ConnectionTree.GetViewNode(iSelectedNode));
			}
			if (iSelectedNode != null)
			{
				int iNewIndex = -1;
				if (_editor.device.DeviceType == CIPDeviceType.ETHERNETIP)
				{
					EthernetIPConnectionForm connForm = new EthernetIPConnectionForm();
					List<EthernetIPConnection> tempList = new List<EthernetIPConnection>();
					foreach (EthernetIPConnection erunt in _connections)
					{
						tempList.Add(erunt);
					}
					connForm.SetForm(((EthernetIPConnectionSelectNode)iSelectedNode).ItemData, _editor, tempList);

					if (connForm.ShowDialog() == DialogResult.OK)
					{
						newObject = connForm.GetForm();
						if (newObject != null)
						{
							// The edited connection replaces the old object at the same index, so
							// the order of the list, and with it the node positions, stays the
							// same.
							iNewIndex = _connections.IndexOf(((EthernetIPConnectionSelectNode)iSelectedNode).ItemData);
							if (iNewIndex >= 0)
							{
								_connections[iNewIndex] = newObject;
							}
						}
					}
					connForm.Dispose();
				}
				else
				{
					if (_editor.device.DeviceType == CIPDeviceType.DEVICENET)
					{
						DeviceNetConnectionForm connForm = new DeviceNetConnectionForm();
						List<DeviceNetConnection> tempList = new List<DeviceNetConnection>();
						foreach (DeviceNetConnection erunt in _connections)
						{
							tempList.Add(erunt);
						}
							
						IDeviceObject2 deviceObject = ConnectorEditorFrame.GetAssociatedDeviceObject(false) as IDeviceObject2;
						if (deviceObject != null)
						{	
							busCycleTime = CIPHelper.GetBusTaskCycleTime((IDeviceObject2)ConnectorEditorFrame.GetAssociatedDeviceObject(false));
						}
						
						connForm.SetForm((DeviceNetConnection)((DeviceNetConnectionSelectNode)iSelectedNode).ItemData, _editor, tempList, busCycleTime);

						if (connForm.ShowDialog() == DialogResult.OK)
						{
							newObject = connForm.GetForm();
							if (newObject != null)
							{
								// actualize connections-list
								iNewIndex = _connections.IndexOf(((DeviceNetConnectionSelectNode)iSelectedNode).ItemData);
								if (iNewIndex >= 0)
								{
									_connections[iNewIndex] = newObject;
								}
							}
						}
						connForm.Dispose();
					}
				}
				// Refill, restoring the state and committing happen only when a dialog returned a
				// new object. Otherwise only the buttons are updated.
				if (newObject != null)
				{
					Refill();
					try  //0002898: Table does no longer support programmatic selection
					{
						// When the old object was not found in the list, the selection falls back
						// to the node's position from before the dialog.
						if (iNewIndex == -1)
						{
							_ConnectionTree.Nodes[iSelIndex].Selected = true;
						}
						else
						{
							_ConnectionTree.Nodes[iNewIndex].Selected = true;
						}
					}
					catch {}
					
					int i = 0;
					foreach (bool expand in _PreviousConnectionExpandList)
					{
						if (_ConnectionTree.Nodes[i] != null)
						{
							if (expand)
								_ConnectionTree.Nodes[i].Expand();
						}
						i++;
					}
					_usrCtrlConfiguration.ParameterTreeTableView.CollapseAll();		//0003875: Some fields in CIP editor layouts are being displayed under the node

					SetProjectChange(sender, e);
					Save(true);
				}
				UpdateButtons();
			}
		}

		/// <summary>
		/// Double-click opens the same dialog as the Edit button, and only when a node is selected.
		/// </summary>
		private void _parametersTree_DoubleClick(object sender, EventArgs e)
		{
			ITreeTableNode iSelectedNode = GetSelectedNode();
			if (iSelectedNode != null)
			{
				_btEdit_Click(sender, e);
			}
		}

		private void _parametersTree_SelectionChanged(object sender, EventArgs e)
		{
			UpdateButtons();
			// Any selection change cancels a pending swallow of KeyUp after an edit.
			_bEditAccepted = false;
		}

		private void _parametersTree_KeyUp(object sender, KeyEventArgs e)
		{
			// The first key release after an accepted in-place edit is consumed here, so the key
			// that ended the edit cannot also delete the connection.
			if (_bEditAccepted)
			{
				_bEditAccepted = false;
				return;
			}
			if (e.KeyCode == Keys.Delete)
			{
				_btDelete_Click(sender, new EventArgs());
			}
		}

		private void _parametersTree_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Enter opens the edit dialog, and marking the event handled stops the tree from also
			// processing the key.
			if (e.KeyChar == '\r')
			{
				_btEdit_Click(sender, new EventArgs());
				e.Handled = true;
			}
		}

		/// <summary>
		/// An accepted in-place edit counts as a change, but it is not saved until Save(true) is
		/// called.
		/// </summary>
		private void _parametersTree_AfterEditAccepted(object sender, TreeTableViewEditEventArgs e)
		{
			SetProjectChange(sender, e);
			_bEditAccepted = true;
		}

		private void _parametersTree_Leave(object sender, EventArgs e)
		{
			// While something is selected, leaving the tree calls Focus(0) on the first top-level
			// node.
			if (_ConnectionTree.SelectedNodes != null && _ConnectionTree.SelectedNodes.Count > 0)
			{
				_ConnectionTree.Nodes[0].Focus(0);
			}
		}
		#endregion
		#region IVisibleEditor
		/// <summary>
		/// Set/Get property for the IsHidden Property
		/// </summary>
		public bool IsHidden
		{
			get
			{
				return _bIsHidden;
			}
			set
			{
				_bIsHidden = value;
				// A reload that a parameter change made pending runs once, when the page becomes
				// visible.
				if ((!_bIsHidden) && _bReload)
				{
					_bReload = false;
					Reload(); 
				}
			}
		}
		#endregion

	}
}
