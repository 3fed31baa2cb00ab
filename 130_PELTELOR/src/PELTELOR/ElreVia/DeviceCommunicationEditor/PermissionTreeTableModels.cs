/*
 * Builds the two tree-table models of a device permission editor and the node types they show.
 * ActionsTreeTableModel makes two folder roots, one for file-system objects and one for runtime
 * objects. Each folder holds four action nodes: Delete, Execute, Modify and View. Under each
 * action node every top-level rights object is mirrored with its whole subtree, so a node's
 * position tells which permission bit it stands for. GroupPermissionTreeTableModel lists the
 * groups; once it is given the object nodes selected in the actions tree, each group row shows an
 * icon summing up that action's state across the selection. Its Grant, Deny and Clear calls
 * rewrite the granted and denied sets on the device objects and then raise change events so the
 * icons are recomputed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using Microsoft.Win32;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.DeviceCommunicationEditor;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	/// <summary>
	/// Read-only model of folders, actions and rights objects; the object nodes it builds are what
	/// callers pass to GroupPermissionTreeTableModel as the selection.
	/// </summary>
	internal class ActionsTreeTableModel : AbstractTreeTableModel
	{
		private TreeTableView _view;
		private IDeviceRightsManagement _rightsMgmt;
		
		#region Constructor
		
		internal ActionsTreeTableModel(TreeTableView view, IDeviceRightsManagement rightsMgmt)
		{
			if (view == null)
				throw new ArgumentNullException("view");
			if (rightsMgmt == null)
				throw new ArgumentNullException("rightsMgmt");

			this._view = view;
			this._rightsMgmt = rightsMgmt;
			
			// Only column 0 is defined, which matches the nodes here: their GetValue throws for
			// any other column index.
			base.UnderlyingModel.AddColumn(string.Empty, HorizontalAlignment.Left, IconLabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
		}
		
		#endregion
		
		#region Methods
		
		/// <summary>
		/// Rebuilds the whole tree from the rights management's current top-level objects; the
		/// try/finally makes sure the view leaves update mode even if building throws.
		/// </summary>
		internal void Refill()
		{
			try
			{
				_view.BeginUpdate();
				
				// Clears the old roots first so a repeated Refill replaces the tree rather than
				// adding a second copy.
				base.UnderlyingModel.ClearRootNodes();

				// Action nodes point to their folder as parent, while the folders themselves
				// report no parent and so sit at root level.
				FolderTreeTableNode runtimeObjects = new FolderTreeTableNode(Strings.RuntimeObjects);
				ActionTreeTableNode delRtActionNode = new ActionTreeTableNode(DevicePermissions.Delete, runtimeObjects);
				ActionTreeTableNode execRtActionNode = new ActionTreeTableNode(DevicePermissions.Execute, runtimeObjects);
				ActionTreeTableNode modRtActionNode = new ActionTreeTableNode(DevicePermissions.Modify, runtimeObjects);
				ActionTreeTableNode viewRtActionNode = new ActionTreeTableNode(DevicePermissions.View, runtimeObjects);
				// SetChildNodes must run before the folder's ChildCount, HasChildren or GetChild
				// is used, because those read the array without a null check.
				runtimeObjects.SetChildNodes(new ITreeTableNode[] { delRtActionNode, execRtActionNode, modRtActionNode, viewRtActionNode });
				
				FolderTreeTableNode filesystemObjects = new FolderTreeTableNode(Strings.FileSystemObjects);
				ActionTreeTableNode delFsActionNode = new ActionTreeTableNode(DevicePermissions.Delete, filesystemObjects);
				ActionTreeTableNode execFsActionNode = new ActionTreeTableNode(DevicePermissions.Execute, filesystemObjects);
				ActionTreeTableNode modFsActionNode = new ActionTreeTableNode(DevicePermissions.Modify, filesystemObjects);
				ActionTreeTableNode viewFsActionNode = new ActionTreeTableNode(DevicePermissions.View, filesystemObjects);
				filesystemObjects.SetChildNodes(new ITreeTableNode[] { delFsActionNode, execFsActionNode, modFsActionNode, viewFsActionNode });
				
				// Each top-level object gets four separate ObjectTreeTableNode subtrees, one under
				// each action of its folder, so the same device object appears four times; for
				// example "\\Flash" lands under Delete, Execute, Modify and View of the
				// file-system folder.
				foreach (IDeviceRightsObject rightsObject in _rightsMgmt.TopLevelObjects)
				{
					// Sorting into folders looks only at the first character: "/data" goes to
					// file-system objects, and any other name, including an empty one, goes to
					// runtime objects.
					if (rightsObject.Name.StartsWith("\\") || rightsObject.Name.StartsWith("/"))
					{
						ObjectTreeTableNode delFsNode = new ObjectTreeTableNode(rightsObject, delFsActionNode);
						delFsActionNode.AddChildNode(delFsNode);
						ObjectTreeTableNode execFsNode = new ObjectTreeTableNode(rightsObject, execFsActionNode);
						execFsActionNode.AddChildNode(execFsNode);
						ObjectTreeTableNode modFsNode = new ObjectTreeTableNode(rightsObject, modFsActionNode);
						modFsActionNode.AddChildNode(modFsNode);
						ObjectTreeTableNode viewFsNode = new ObjectTreeTableNode(rightsObject, viewFsActionNode);
						viewFsActionNode.AddChildNode(viewFsNode);
					}
					else
					{
						ObjectTreeTableNode delRtNode = new ObjectTreeTableNode(rightsObject, delRtActionNode);
						delRtActionNode.AddChildNode(delRtNode);
						ObjectTreeTableNode execRtNode = new ObjectTreeTableNode(rightsObject, execRtActionNode);
						execRtActionNode.AddChildNode(execRtNode);
						ObjectTreeTableNode modRtNode = new ObjectTreeTableNode(rightsObject, modRtActionNode);
						modRtActionNode.AddChildNode(modRtNode);
						ObjectTreeTableNode viewRtNode = new ObjectTreeTableNode(rightsObject, viewRtActionNode);
						viewRtActionNode.AddChildNode(viewRtNode);
					}
				}
				
				base.UnderlyingModel.AddRootNode(runtimeObjects);
				base.UnderlyingModel.AddRootNode(filesystemObjects);
				
				// Orders nodes by their column-0 label through NodeLabelComparer, so the actions
				// appear in the order of their label texts from Strings and not in enum order.
				Sort(null, true, NodeLabelComparer.SINGLETON);
			}
			finally
			{
				_view.EndUpdate();
			}
		}

		#endregion
	}

	#region FolderTreeTableNode
	
	/// <summary>
	/// Root-level grouping node with a fixed child array and a folder icon; it cannot be edited.
	/// </summary>
	internal class FolderTreeTableNode : ITreeTableNode
	{
		/// <summary>
		/// The icon is loaded once, when the type is first used; if the resource lookup fails, the
		/// error surfaces as a type initialization exception.
		/// </summary>
		private static readonly Image IMAGE_FOLDER = Bitmap.FromHicon(((Icon)SystemInstances.Engine.ResourceManager.GetIcon(typeof(UserNode), "PELTELOR.ElreVia.DeviceCommunicationEditor.Resources.FolderSmall.ico")).Handle);
		
		private string _stName;
		/// <summary>
		/// Stays null until SetChildNodes is called.
		/// </summary>
		private ITreeTableNode[] _childNodes;
		
		#region Constructor
		
		internal FolderTreeTableNode(string stName)
		{
			if (stName == null)
				throw new ArgumentNullException("stName");

			this._stName = stName;
		}

		#endregion
		
		#region Methods
		
		internal void SetChildNodes(ITreeTableNode[] childNodes)
		{
			if (childNodes == null)
				throw new ArgumentNullException("childNodes");

			this._childNodes = childNodes;
		}

		#endregion
		
		#region ITreeTableNode Members

		public int ChildCount
		{
		  get { return this._childNodes.Length; }
		}

		public ITreeTableNode GetChild(int nIndex)
		{
		  return this._childNodes[nIndex];
		}

		public int GetIndex(ITreeTableNode node)
		{
		  // Returns -1 when the node is not one of this folder's children.
		  return Array.IndexOf<ITreeTableNode>(this._childNodes, node);
		}

		public object GetValue(int nColumnIndex)
		{
		  if (nColumnIndex == 0)
		  {
			return new IconLabelTreeTableViewCellData(IMAGE_FOLDER, this._stName);
		  }

		  throw new ArgumentOutOfRangeException("nColumnIndex");
		}

		public bool HasChildren
		{
		  get { return this._childNodes.Length > 0; }
		}

		public bool IsEditable(int nColumnIndex)
		{
		  return false;
		}

		public ITreeTableNode Parent
		{
		  get { return null; }
		}

		public void SetValue(int nColumnIndex, object value)
		{
		  throw new InvalidOperationException("This node is read-only.");
		}

		/// <summary>
		/// Swaps the entries of the stored array in place, so later GetChild and GetIndex calls see
		/// the new order.
		/// </summary>
		public void SwapChildren(int nIndex1, int nIndex2)
		{
		  ITreeTableNode childNode = this._childNodes[nIndex1];
		  this._childNodes[nIndex1] = this._childNodes[nIndex2];
		  this._childNodes[nIndex2] = childNode;
		}
		
		#endregion
	}
	
	#endregion
	
	#region ActionTreeTableNode
	
	/// <summary>
	/// Stands for one DevicePermissions value inside a folder; its Permission is the bit that
	/// GroupPermissionNode reads and ChangeDevicePermissions rewrites for every object node beneath
	/// it.
	/// </summary>
	internal class ActionTreeTableNode : ITreeTableNode
	{
		private static readonly Image IMAGE_ACTION = Bitmap.FromHicon(((Icon)SystemInstances.Engine.ResourceManager.GetIcon(typeof(UserNode), "PELTELOR.ElreVia.DeviceCommunicationEditor.Resources.ActionSmall.ico")).Handle);

		private DevicePermissions _permission;
		private ITreeTableNode _parentNode;
		/// <summary>
		/// Filled through AddChildNode while Refill runs; nothing checks for duplicates.
		/// </summary>
		private List<ITreeTableNode> _childNodes = new List<ITreeTableNode>();
		
		#region Constructor
		
		internal ActionTreeTableNode(DevicePermissions permission, ITreeTableNode parentNode)
		{
			if (parentNode == null)
				throw new ArgumentNullException("parentNode");

			this._permission = permission;
			this._parentNode = parentNode;
		}
		
		#endregion
		
		#region Methods
		
		internal void AddChildNode(ITreeTableNode childNode)
		{
			if (childNode == null)
				throw new ArgumentNullException("childNode");

			_childNodes.Add(childNode);
		}
		
		#endregion
		
		#region Properties
		
		internal DevicePermissions Permission
		{
			get { return this._permission; }
		}
		
		#endregion

		#region ITreeTableNode Members

		public int ChildCount
		{
		  get { return this._childNodes.Count; }
		}

		public ITreeTableNode GetChild(int nIndex)
		{
		  return this._childNodes[nIndex];
		}

		public int GetIndex(ITreeTableNode node)
		{
		  return this._childNodes.IndexOf(node);
		}

		public object GetValue(int nColumnIndex)
		{
		  if (nColumnIndex == 0)
		  {
		  	string label;
		  	// Delete is shown with the add/remove-children label, and any value other than the
		  	// four cases shows "?".
		  	switch (_permission)
		  	{
		  		case DevicePermissions.Delete:
	  				label = Strings.PermissionAddRemoveChildren;
	  				break;
  				case DevicePermissions.Execute:
			  		label = Strings.PermissionExecute;
  					break;
  				case DevicePermissions.Modify:
			  		label = Strings.PermissionModify;
  					break;
  				case DevicePermissions.View:
			  		label = Strings.PermissionView;
  					break;
  				default:
  					label = "?";
  					break;
  			}
		  	
			return new IconLabelTreeTableViewCellData(IMAGE_ACTION, label);
		  }
	
		  throw new ArgumentOutOfRangeException("nColumnIndex");
		}

		public bool HasChildren
		{
		  get { return this._childNodes.Count > 0; }
		}

		public bool IsEditable(int nColumnIndex)
		{
		  return false;
		}

		public ITreeTableNode Parent
		{
		  get { return this._parentNode; }
		}

		public void SetValue(int nColumnIndex, object value)
		{
		  throw new InvalidOperationException("This node is read-only.");
		}

		public void SwapChildren(int nIndex1, int nIndex2)
		{
		  ITreeTableNode childNode = this._childNodes[nIndex1];
		  this._childNodes[nIndex1] = this._childNodes[nIndex2];
		  this._childNodes[nIndex2] = childNode;
		}
		
		#endregion
	}

	#endregion

	#region ObjectTreeTableNode

	/// <summary>
	/// Wraps one rights object; its constructor builds the full descendant subtree at once, so the
	/// tree is a snapshot of ChildObjects and later changes on the device only show after another
	/// Refill.
	/// </summary>
	internal class ObjectTreeTableNode : ITreeTableNode
	{
		private static readonly Image IMAGE_OBJECT = Bitmap.FromHicon(((Icon)SystemInstances.Engine.ResourceManager.GetIcon(typeof(UserNode), "PELTELOR.ElreVia.DeviceCommunicationEditor.Resources.DeviceRightsObjectSmall.ico")).Handle);

		private IDeviceRightsObject _object;
		private ITreeTableNode _parentNode;
		private ITreeTableNode[] _childNodes;
		
		internal ObjectTreeTableNode(IDeviceRightsObject obj, ITreeTableNode parentNode)
		{
			if (obj == null)
				throw new ArgumentNullException("obj");
			if (parentNode == null)
				throw new ArgumentNullException("parentNode");

			this._object = obj;
			this._parentNode = parentNode;

			// Each child node is built recursively with this node as its parent, so the recursion
			// goes as deep as the object hierarchy.
			List<ITreeTableNode> list = new List<ITreeTableNode>();
			ITreeTableNode childNode;
			foreach (IDeviceRightsObject child in _object.ChildObjects)
			{
				childNode = new ObjectTreeTableNode(child, this);
				list.Add(childNode);
			}
			this._childNodes = list.ToArray();
		}

		#region Properties

		internal IDeviceRightsObject Object
		{
			get { return this._object; }
		}
		
		#endregion

		#region Methods
		
		/// <summary>
		/// Walks up through parent object nodes until it reaches an action node. For example,
		/// object b under object a under the View action: b asks a, and a returns the View node. It
		/// returns null if the chain ends at any other node type.
		/// </summary>
		internal ActionTreeTableNode GetActionNode()
		{
			if (_parentNode == null)
				return null;
			
			if (_parentNode is ObjectTreeTableNode)
				return ((ObjectTreeTableNode)_parentNode).GetActionNode();
			
			if (_parentNode is ActionTreeTableNode)
				return (ActionTreeTableNode)_parentNode;
			
			return null;
		}
		
		#endregion

		#region ITreeTableNode Members

		public int ChildCount
		{
		  get { return this._childNodes.Length; }
		}

		public ITreeTableNode GetChild(int nIndex)
		{
		  return this._childNodes[nIndex];
		}

		public int GetIndex(ITreeTableNode node)
		{
		  return Array.IndexOf<ITreeTableNode>(this._childNodes, node);
		}

		public object GetValue(int nColumnIndex)
		{
		  if (nColumnIndex == 0)
		  {
			return new IconLabelTreeTableViewCellData(IMAGE_OBJECT, this._object.Name);
		  }

		  throw new ArgumentOutOfRangeException("nColumnIndex");
		}

		public bool HasChildren
		{
		  get { return this._childNodes.Length > 0; }
		}

		public bool IsEditable(int nColumnIndex)
		{
		  return false;
		}

		public ITreeTableNode Parent
		{
		  get { return this._parentNode; }
		}

		public void SetValue(int nColumnIndex, object value)
		{
		  throw new InvalidOperationException("This node is read-only.");
		}

		public void SwapChildren(int nIndex1, int nIndex2)
		{
		  ITreeTableNode childNode = this._childNodes[nIndex1];
		  this._childNodes[nIndex1] = this._childNodes[nIndex2];
		  this._childNodes[nIndex2] = childNode;
		}
		
		#endregion
	}

	#endregion

	#region GroupPermissionTreeTableModel

	/// <summary>
	/// Flat, read-only list of device groups whose column-0 icon shows the permission state of the
	/// current selection in the actions tree.
	/// </summary>
	internal class GroupPermissionTreeTableModel : AbstractTreeTableModel
	{
		#region Fields
		
		private TreeTableView _view;
		private IDeviceUserManagement _userMgmt;
		private IDeviceRightsManagement _rightsMgmt;

		#endregion

		#region Constructor
		
		internal GroupPermissionTreeTableModel(TreeTableView view, IDeviceUserManagement userMgmt, IDeviceRightsManagement rightsMgmt)
		{
			if (view == null)
				throw new ArgumentNullException("view");
			if (userMgmt == null)
				throw new ArgumentNullException("userMgmt");
			if (rightsMgmt == null)
				throw new ArgumentNullException("rightsMgmt");

			this._view = view;
			this._userMgmt = userMgmt;
			this._rightsMgmt = rightsMgmt;
			
			base.UnderlyingModel.AddColumn(string.Empty, HorizontalAlignment.Left, IconLabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
		}

		#endregion

		#region Methods

		/// <summary>
		/// Creates a new node for each group; new nodes start with an empty selection, so every
		/// icon shows IMAGE_NONE until SetSelectedObjectNodes is called again.
		/// </summary>
		internal void Refill()
		{
			try
			{
				_view.BeginUpdate();
				
				base.UnderlyingModel.ClearRootNodes();

				GroupPermissionNode node;
				foreach (IDeviceGroup group in _userMgmt.GroupList)
				{
					node = new GroupPermissionNode(group.Name, group.Flags);
					base.UnderlyingModel.AddRootNode(node);
				}
			
				base.UnderlyingModel.Sort(null, true, NodeLabelComparer.SINGLETON);
			}
			finally
			{
				_view.EndUpdate();
			}
		}
		
		/// <summary>
		/// The cast holds because Refill adds only GroupPermissionNode roots. Each node keeps the
		/// same enumerable by reference and enumerates it again each time it computes its icon.
		/// </summary>
		internal void SetSelectedObjectNodes(IEnumerable<ObjectTreeTableNode> nodes)
		{
			for (int i = 0; i < base.Sentinel.ChildCount; i++)
			{
				((GroupPermissionNode)base.Sentinel.GetChild(i)).SetSelectedObjectNodes(nodes);
			}
			
			// Raises change events so each group row recomputes its icon from the new selection.
			Refresh();
		}

		internal void Grant(IEnumerable<ObjectTreeTableNode> objectNodes, IEnumerable<GroupPermissionNode> groupNodes)
		{
			ChangeDevicePermissions(objectNodes, groupNodes, Grant);
		}

		internal void Deny(IEnumerable<ObjectTreeTableNode> objectNodes, IEnumerable<GroupPermissionNode> groupNodes)
		{
			ChangeDevicePermissions(objectNodes, groupNodes, Deny);
		}
		
		internal void Clear(IEnumerable<ObjectTreeTableNode> objectNodes, IEnumerable<GroupPermissionNode> groupNodes)
		{
			ChangeDevicePermissions(objectNodes, groupNodes, Clear);
		}
		
		/// <summary>
		/// Starts a fresh list for each user action, so a group lacking the right is reported at
		/// most once, even across the recursive calls into child objects.
		/// </summary>
		private void ChangeDevicePermissions(IEnumerable<ObjectTreeTableNode> objectNodes, IEnumerable<GroupPermissionNode> groupNodes, ChangeDevicePermissionsDelegate dlgt)
		{
			List<GroupPermissionNode> errorDisplayedFor = new List<GroupPermissionNode>();
			ChangeDevicePermissions(objectNodes, groupNodes, dlgt, ref errorDisplayedFor);
		}
		
		private void ChangeDevicePermissions(IEnumerable<ObjectTreeTableNode> objectNodes, IEnumerable<GroupPermissionNode> groupNodes, ChangeDevicePermissionsDelegate dlgt, ref List<GroupPermissionNode> errorDisplayedFor)
		{
			if (objectNodes == null)
				throw new ArgumentNullException("objectNodes");
			if (groupNodes == null)
				throw new ArgumentNullException("groupNodes");
			if (dlgt == null)
				throw new ArgumentNullException("dlgt");
			
			ActionTreeTableNode actionNode;
			DevicePermissions grantedPermissions;
			DevicePermissions deniedPermissions;
			PromptResult promptResult;
			List<ObjectTreeTableNode> childObjectNodes;
			ObjectTreeTableNode childObjectNode;

			foreach (ObjectTreeTableNode objectNode in objectNodes)
			{
				// Object nodes with no action node above them are skipped without any message.
				actionNode = objectNode.GetActionNode();
				
				if (actionNode != null)
				{
					foreach (GroupPermissionNode groupNode in groupNodes)
					{
						// A group without CanSetPermissions gets one error message and is skipped;
						// nothing is written for it.
						if ((groupNode.Flags & DeviceUserManagementFlags.CanSetPermissions) != DeviceUserManagementFlags.CanSetPermissions)
						{
							if (!errorDisplayedFor.Contains(groupNode))
							{
								errorDisplayedFor.Add(groupNode);
								SystemInstances.Engine.MessageService.Error(string.Format(Strings.CanNotChangePermission, groupNode.Name));
							}
							continue;
						}
						
						// This is a read-modify-write: only the action's bit is changed by the
						// delegate, and every other bit in both sets is written back as read.
						objectNode.Object.GetPermissions(groupNode.Name, out grantedPermissions, out deniedPermissions);
						dlgt(ref grantedPermissions, ref deniedPermissions, actionNode.Permission);
						objectNode.Object.SetPermissions(groupNode.Name, grantedPermissions, deniedPermissions);
						
						if (objectNode.ChildCount > 0)
						{
							// The prompt defaults to No and is asked for each object node with
							// children and for each group. Because the recursion reaches the same
							// check, the user is asked again at each lower level that has
							// children.
							promptResult = SystemInstances.Engine.MessageService.Prompt(Strings.PromptModifyAllChilds, PromptChoice.YesNo, PromptResult.No);
							if (promptResult == PromptResult.Yes)
							{
								childObjectNodes = new List<ObjectTreeTableNode>();
								for (int i = 0; i < objectNode.ChildCount; i++)
								{
									// Only ObjectTreeTableNode children are collected; any other
									// child type is left out.
									childObjectNode = objectNode.GetChild(i) as ObjectTreeTableNode;
									if (childObjectNode != null)
									{
										childObjectNodes.Add(childObjectNode);
									}
								}
								
								// Children get the same group and the same change, and their
								// action is found again through their own parent chain.
								ChangeDevicePermissions(childObjectNodes, new GroupPermissionNode[] { groupNode }, dlgt, ref errorDisplayedFor);
							}
						}
					}
				}
			}
			
			// Runs at the end of every call, including each recursive one.
			Refresh();
		}
		
		/// <summary>
		/// Example: granted {View}, denied {Modify}, permission Modify gives granted {View, Modify}
		/// and denied {}, so the bit never ends up in both sets.
		/// </summary>
		private static void Grant(ref DevicePermissions grantedPermissions, ref DevicePermissions deniedPermissions, DevicePermissions permission)
		{
			grantedPermissions = grantedPermissions | permission;
			deniedPermissions = deniedPermissions & ~permission;
		}

		/// <summary>
		/// Mirror of Grant: the bit is removed from granted and added to denied.
		/// </summary>
		private static void Deny(ref DevicePermissions grantedPermissions, ref DevicePermissions deniedPermissions, DevicePermissions permission)
		{
			grantedPermissions = grantedPermissions & ~permission;
			deniedPermissions = deniedPermissions | permission;
		}

		/// <summary>
		/// Removes the bit from both sets, which GroupPermissionNode then shows as Cleared unless
		/// the group has no permission entry at all.
		/// </summary>
		private static void Clear(ref DevicePermissions grantedPermissions, ref DevicePermissions deniedPermissions, DevicePermissions permission)
		{
			grantedPermissions = grantedPermissions & ~permission;
			deniedPermissions = deniedPermissions & ~permission;
		}

		/// <summary>
		/// Raises one change per root row with a null parent, so the view asks each group node
		/// again for its value and icon.
		/// </summary>
		private void Refresh()
		{
			try
			{
				_view.BeginUpdate();
				
				for (int i = 0; i < base.Sentinel.ChildCount; i++)
				{
					RaiseChanged(new TreeTableModelEventArgs(null, i, base.Sentinel.GetChild(i)));
				}
			}
			finally
			{
				_view.EndUpdate();
			}
		}
		
		#endregion
		
		#region Subtypes
	
		/// <summary>
		/// Both sets are passed by ref so that one call can update granted and denied together.
		/// </summary>
		private delegate void ChangeDevicePermissionsDelegate(ref DevicePermissions grantedPermissions, ref DevicePermissions deniedPermissions, DevicePermissions permission);
		
		#endregion
	}
	
	#endregion

	#region GroupPermissionNode

	/// <summary>
	/// Leaf row for one group. GetValue derives its icon on every call from the live permission
	/// data of the selected object nodes.
	/// </summary>
	internal class GroupPermissionNode : ITreeTableNode
	{
		#region Fields
		
		private static readonly Image IMAGE_GRANTED = Bitmap.FromHicon(((Icon)SystemInstances.Engine.ResourceManager.GetIcon(typeof(UserNode), "PELTELOR.ElreVia.DeviceCommunicationEditor.Resources.GrantPermissionSmall.ico")).Handle);
		private static readonly Image IMAGE_DENIED = Bitmap.FromHicon(((Icon)SystemInstances.Engine.ResourceManager.GetIcon(typeof(UserNode), "PELTELOR.ElreVia.DeviceCommunicationEditor.Resources.DenyPermissionSmall.ico")).Handle);
		private static readonly Image IMAGE_CLEARED = Bitmap.FromHicon(((Icon)SystemInstances.Engine.ResourceManager.GetIcon(typeof(UserNode), "PELTELOR.ElreVia.DeviceCommunicationEditor.Resources.ClearPermissionSmall.ico")).Handle);
		private static readonly Image IMAGE_NONE = Bitmap.FromHicon(((Icon)SystemInstances.Engine.ResourceManager.GetIcon(typeof(UserNode), "PELTELOR.ElreVia.DeviceCommunicationEditor.Resources.EmptySmall.ico")).Handle);
		
		private string _stName;
		private DeviceUserManagementFlags _flags;
		/// <summary>
		/// Starts as an empty list, so GetValue before any selection yields IMAGE_NONE.
		/// </summary>
		private IEnumerable<ObjectTreeTableNode> _selectedObjectNodes;

		#endregion
		
		#region Constructor

		internal GroupPermissionNode(string stName, DeviceUserManagementFlags flags)
		{
			if (stName == null)
				throw new ArgumentNullException("stName");

			this._stName = stName;
			this._flags = flags;
			this._selectedObjectNodes = new List<ObjectTreeTableNode>();
		}

		#endregion
		
		#region Properties
		
		internal string Name
		{
			get { return this._stName; }
		}
		
		internal DeviceUserManagementFlags Flags
		{
			get { return this._flags; }
		}

		#endregion
		
		#region Methods

		internal void SetSelectedObjectNodes(IEnumerable<ObjectTreeTableNode> nodes)
		{
			if (nodes == null)
				throw new ArgumentNullException("nodes");

			this._selectedObjectNodes = nodes;
		}

		#endregion

		#region ITreeTableNode Members

		public int ChildCount
		{
		  get { return 0; }
		}

		public ITreeTableNode GetChild(int nIndex)
		{
			throw new ArgumentOutOfRangeException("nIndex");
		}

		public int GetIndex(ITreeTableNode node)
		{
		  return -1;
		}

		public object GetValue(int nColumnIndex)
		{
		  if (nColumnIndex == 0)
		  {
		  	// Unknown means no object has been counted yet. The first counted object sets the
		  	// state, and any later object with a different state makes it Indeterminate.
		  	State state = State.Unknown;
		  	
		  	DevicePermissions grantedPermissions;
		  	DevicePermissions deniedPermissions;
		  	ActionTreeTableNode actionNode;
		  	State objectState;
		  		  	
		  	foreach (ObjectTreeTableNode objectNode in _selectedObjectNodes)
			{
				actionNode = objectNode.GetActionNode();
				// Objects that have no action node do not affect the result.
				if (actionNode == null)
					continue;
				
				objectState = State.Unknown;
				
				// When GetPermissions returns false, an administrator group counts as Granted and
				// any other group counts as Cleared.
				if (objectNode.Object.GetPermissions(_stName, out grantedPermissions, out deniedPermissions))
				{
					// Granted is tested first, so a bit present in both sets shows as Granted; the
					// test needs every bit of the action's permission to be set.
					if ((grantedPermissions & actionNode.Permission) == actionNode.Permission)
					{
						objectState = State.Granted;
					}
					else if ((deniedPermissions & actionNode.Permission) == actionNode.Permission)
					{
						objectState = State.Denied;
					}
					else
					{
						objectState = State.Cleared;
					}
				}
				else if ((_flags & DeviceUserManagementFlags.IsAdministrator) == DeviceUserManagementFlags.IsAdministrator)
				{
					objectState = State.Granted;
				}
				else
				{
					objectState = State.Cleared;
				}
				
				// Example: two selected objects, one Granted and one Denied, give Indeterminate
				// and stop the loop; Indeterminate and Unknown both fall to IMAGE_NONE below.
				if (state == State.Unknown)
				{
					state = objectState;
				}
				else if (objectState != state)
				{
					state = State.Indeterminate;
					break;
				}
			}
			
			Image img;
		  	switch (state)
			{
				case State.Granted: img = IMAGE_GRANTED; break;
				case State.Denied: img = IMAGE_DENIED; break;
				case State.Cleared: img = IMAGE_CLEARED; break;
				default: img = IMAGE_NONE; break;
			}
				
			return new IconLabelTreeTableViewCellData(img, _stName);
		  }
	
		  throw new ArgumentOutOfRangeException("nColumnIndex");
		}

		public bool HasChildren
		{
		  get { return false; }
		}

		public bool IsEditable(int nColumnIndex)
		{
		  return false;
		}

		public ITreeTableNode Parent
		{
		  get { return null; }
		}

		public void SetValue(int nColumnIndex, object value)
		{
		  throw new InvalidOperationException("This node is read-only.");
		}

		public void SwapChildren(int nIndex1, int nIndex2)
		{
		  throw new ArgumentOutOfRangeException("nIndex1");
		}
		
		#endregion
		
		#region Subtypes
		
		/// <summary>
		/// Internal result of the icon computation; it is never stored between calls.
		/// </summary>
		private enum State : int
		{
			Unknown = 0,
			Granted = 1,
			Denied = 2,
			Cleared = 3,
			Indeterminate = 4
		}

		#endregion
	}

	#endregion

	#region NodeLabelComparer

	/// <summary>
	/// Assumes every node returns IconLabelTreeTableViewCellData for column 0, which all four node
	/// types here do; labels are compared ordinally, ignoring case.
	/// </summary>
	internal class NodeLabelComparer : IComparer
	{
		/// <summary>
		/// Shared instance; the comparer keeps no state, so one instance serves both models.
		/// </summary>
		internal static readonly IComparer SINGLETON = new NodeLabelComparer();
		
		public int Compare(object x, object y)
		{
			IconLabelTreeTableViewCellData data1 = (IconLabelTreeTableViewCellData)((ITreeTableNode)x).GetValue(0);
			IconLabelTreeTableViewCellData data2 = (IconLabelTreeTableViewCellData)((ITreeTableNode)y).GetValue(0);
			
			return String.Compare(data1.Label.ToString(), data2.Label.ToString(), StringComparison.OrdinalIgnoreCase);
		}
	}
	
	#endregion
}
