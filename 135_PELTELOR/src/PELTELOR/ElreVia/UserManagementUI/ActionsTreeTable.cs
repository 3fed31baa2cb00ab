/*
 * Builds a read-only tree of the permissions that can be edited: one root per permission checker,
 * one child per action name under it, and target nodes below each action. ActionsTreeTableModel
 * gets every permission checker factory, creates a checker from each, and groups the checker's
 * editable permissions by ActionName. If a checker also supplies a hierarchy, only permissions
 * without a parent become top-level targets, and their children are added recursively. All nodes
 * share AbstractActionsTreeTableNode's lazily created child list. Each node returns an icon and
 * label for column 0, which MyTreeTableModelComparer uses for the final sort.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PELTELOR.ElreVia.Controls.Controls;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.UserManagement;
using PELTELOR.ElreVia.Utilities;
using System.Diagnostics;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.UserManagementUI
{
	internal class ActionsTreeTableModel : DefaultTreeTableModel
	{
		#region Constructors

		/// <summary>
		///  Initializes the tree model with all user actions known to the application for the
		///  specified project.
		/// </summary>
		/// <param name="projectHandle">the project to create the user actions tree for</param>
		public ActionsTreeTableModel(int projectHandle)
		{
			// The single column shows the icon-and-label cell data that every node below returns
			// from GetValue(0).
			AddColumn(string.Empty, HorizontalAlignment.Left, IconLabelTreeTableViewRenderer.NormalString,
				TextBoxTreeTableViewEditor.TextBox, false);

			// get all permsission checkers and build the tree model
			IPermissionCheckerFactory[] pcfactories = Common.UserMgmt.GetAllPermissionCheckerFactories();
			Debug.Assert(pcfactories != null);

			// Each factory produces one checker root, so two factories give two root nodes even
			// when their action names overlap.
			foreach (IPermissionCheckerFactory pcfactory in pcfactories)
			{
				// If anything in this block throws, the exception is swallowed and the loop moves
				// on to the next factory; a root already added by then stays in the tree with
				// whatever children it had so far.
				try {
					// the collected action tree table nodes, sorted by the action name
					LDictionary<string, ActionTreeTableNode> dictNodes = new LDictionary<string, ActionTreeTableNode>();
					// get all permissions (included nested ones) from the checker and create a tree from it
					IPermissionChecker pc = pcfactory.Create();
					IPermission[] permissions = pc.GetAllPermissions();
					PermissionCheckerTreeTableNode pcttnparent = new PermissionCheckerTreeTableNode(pc, pcfactory.Name);
					// The root is attached before its children are filled in, and the children are
					// then added to the same node object.
					AddRootNode(pcttnparent);
					foreach (IPermission permission in permissions)
					{
						// Permissions that are not Editable are left out entirely, so a checker
						// with no editable permissions shows as a root with no children.
						if (permission.Editable) {
							// find or create action tree table node
							ActionTreeTableNode nodeAction;
							// The dictionary is scoped to one checker, so permissions sharing an
							// action name share one node: "Read" on targets A and B gives a single
							// "Read" node with two target children.
							dictNodes.TryGetValue(permission.ActionName, out nodeAction);
							if (nodeAction == null) {
								nodeAction = new ActionTreeTableNode(pcttnparent, permission.ActionName);
								pcttnparent.AddChild(nodeAction);
								dictNodes[permission.ActionName] = nodeAction;
							}
							Debug.Assert(nodeAction != null);
							// add action target nodes to action tree table node
							if (pc is IProvidesHierarchicalPermissionInformation) {
								IProvidesHierarchicalPermissionInformation phpi = (IProvidesHierarchicalPermissionInformation) pc;
								// Only permissions whose parent lookup returns null start a
								// subtree here; the others are reached through
								// CreateTargetTreeNodesRecursively from their parent.
								IPermission parent = phpi.GetParentPermissionId(projectHandle, permission.Id);
								if (parent == null) {
									// root node
									TargetTreeTableNode nodeTarget = CreateTargetTreeNodesRecursively(nodeAction, phpi,
										projectHandle, permission);
									nodeAction.AddChild(nodeTarget);
								}
							}
							else {
								// always use a root node for every action
								TargetTreeTableNode nodeTarget = new TargetTreeTableNode(nodeAction, permission);
								// Checkers without hierarchy information get a flat list, with one
								// target node per permission directly under its action node.
								nodeAction.AddChild(nodeTarget);
							}
						}
					}
				}
				catch {}
			}

			// Sorts using the column-0 label, compared ordinally and ignoring case.
			Sort(null, true, new MyTreeTableModelComparer());
		}

		/// <summary>
		/// Builds the node for one permission depth-first, then attaches a child node for each
		/// editable child that the checker reports for the project. The caller is responsible for
		/// adding the returned node to the parent.
		/// </summary>
		private static TargetTreeTableNode CreateTargetTreeNodesRecursively(ITreeTableNode parent,
			IProvidesHierarchicalPermissionInformation phpi, int projectHandle, IPermission permission)
		{
			TargetTreeTableNode node = new TargetTreeTableNode(parent, permission);
			IEnumerable<IPermission> children = phpi.GetChildPermissionIds(projectHandle, permission.Id);
			// A null child sequence is treated as a leaf.
			if (children != null) {
				foreach (IPermission child in children) {
					// A non-editable child is skipped together with everything below it, because
					// the recursion never descends into it.
					if (child.Editable) {
						TargetTreeTableNode childnode = CreateTargetTreeNodesRecursively(node, phpi, projectHandle, child);
						node.AddChild(childnode);
					}
				}
			}
			return node;
		}

		#endregion
	}

	/// <summary>
	/// Read-only node base: the parent is fixed at construction and children can only be appended
	/// through AddChild. Subclasses supply only the column-0 value.
	/// </summary>
	internal abstract class AbstractActionsTreeTableNode : ITreeTableNode
	{
		#region Constructors / Destructor

		protected AbstractActionsTreeTableNode(ITreeTableNode parentNode)
		{
			_parentNode = parentNode;
		}

		#endregion

		#region ITreeTableNode Members

		public int ChildCount
		{
			get
			{
				// The child list is created on the first AddChild call, so null here simply means
				// "no children".
				if (_childNodes == null) return 0;
				return _childNodes.Count;
			}
		}

		public ITreeTableNode GetChild(int nIndex)
		{
			// With no list yet, any index is out of range.
			if (_childNodes == null) throw new ArgumentOutOfRangeException("nIndex");
			return _childNodes[nIndex];
		}

		public int GetIndex(ITreeTableNode node)
		{
			if (_childNodes == null) return -1;
			return _childNodes.IndexOf(node);
		}

		public bool HasChildren
		{
			get { return _childNodes != null && _childNodes.Count > 0; }
		}

		public bool IsEditable(int nColumnIndex)
		{
			return false;
		}

		public ITreeTableNode Parent
		{
			get { return _parentNode; }
		}

		public void SetValue(int nColumnIndex, object value)
		{
			throw new InvalidOperationException("This node is read-only.");
		}

		public abstract object GetValue(int nColumnIndex);

		/// <summary>
		/// Swaps two children in place, presumably so the model can reorder them during Sort. With
		/// no children, any index is out of range.
		/// </summary>
		public void SwapChildren(int nIndex1, int nIndex2)
		{
			if (_childNodes == null) throw new ArgumentOutOfRangeException("nIndex1");
			ITreeTableNode node = _childNodes[nIndex1];
			_childNodes[nIndex1] = _childNodes[nIndex2];
			_childNodes[nIndex2] = node;
		}

		#endregion

		public void AddChild(ITreeTableNode childNode)
		{
			if (childNode == null) throw new ArgumentNullException("childNode");
			// Duplicates are not checked, so adding the same node twice lists it twice.
			if (_childNodes == null) _childNodes = new LList<ITreeTableNode>();
			_childNodes.Add(childNode);
		}

		#region Instance Variables

		private ITreeTableNode _parentNode;
		private LList<ITreeTableNode> _childNodes;

		#endregion
	}

	internal class PermissionCheckerTreeTableNode : AbstractActionsTreeTableNode
	{
		#region Constructors / Destructor

		/// <summary>
		/// Always a root: the base receives a null parent, which is where
		/// TargetTreeTableNode.GetPermissionChecker stops climbing.
		/// </summary>
		public PermissionCheckerTreeTableNode(IPermissionChecker checker, string stName)
			: base(null)
		{
			if (checker == null) throw new ArgumentNullException("checker");
			if (stName == null) throw new ArgumentNullException("stName");
			_checker = checker;
			_stName = stName;
		}

		/// <summary>
		/// Loads the icon once per type and converts its handle to a bitmap that all instances
		/// share.
		/// </summary>
		static PermissionCheckerTreeTableNode()
		{
			System.Drawing.Icon icon = Core.SystemInstances.Engine.ResourceManager.GetIcon(
				typeof(PermissionCheckerTreeTableNode),
				"PELTELOR.ElreVia.UserManagementUI.Resources.PermissionCheckerSmall.ico");
			IMAGE_PERMISSION_CHECKER = Bitmap.FromHicon(icon.Handle);
		}

		#endregion

		#region Properties

		public IPermissionChecker Checker
		{
			get { return _checker; }
		}

		#endregion

		#region AbstractActionsTreeTableNode Members

		/// <summary>
		/// Only column 0 exists; any other index throws.
		/// </summary>
		public override object GetValue(int nColumnIndex)
		{
			if (nColumnIndex == 0) {
				return new IconLabelTreeTableViewCellData(IMAGE_PERMISSION_CHECKER, _stName);
			}
			else {
				throw new ArgumentOutOfRangeException("nColumnIndex");
			}
		}

		#endregion

		#region Instance Variables

		private IPermissionChecker _checker;
		private string _stName;
		private static readonly Image IMAGE_PERMISSION_CHECKER;

		#endregion
	}

	internal class ActionTreeTableNode : AbstractActionsTreeTableNode
	{
		#region Constructors / Destructor

		public ActionTreeTableNode(ITreeTableNode parentNode, string stName) : base(parentNode)
		{
			if (stName == null) throw new ArgumentNullException("stName");
			_stName = stName;
		}

		static ActionTreeTableNode()
		{
			System.Drawing.Icon icon = Core.SystemInstances.Engine.ResourceManager.GetIcon(typeof(ActionTreeTableNode),
				"PELTELOR.ElreVia.UserManagementUI.Resources.ActionSmall.ico");
			IMAGE_ACTION = Bitmap.FromHicon(icon.Handle);
		}
		#endregion

		#region AbstractActionsTreeTableNode Members

		public override object GetValue(int nColumnIndex)
		{
			if (nColumnIndex == 0) {
				return new IconLabelTreeTableViewCellData(IMAGE_ACTION, _stName);
			}
			else {
				throw new ArgumentOutOfRangeException("nColumnIndex");
			}
		}

		#endregion

		#region Instance Variables

		private string _stName;
		private static readonly Image IMAGE_ACTION;

		#endregion
	}

	internal class TargetTreeTableNode : AbstractActionsTreeTableNode
	{
		#region Constructors / Destructor

		public TargetTreeTableNode(ITreeTableNode parentNode, IPermission permission) : base(parentNode)
		{
			if (permission == null) throw new ArgumentNullException("permission");
			_permission = permission;
		}

		static TargetTreeTableNode()
		{
			System.Drawing.Icon icon = Core.SystemInstances.Engine.ResourceManager.GetIcon(typeof(TargetTreeTableNode),
				"PELTELOR.ElreVia.UserManagementUI.Resources.TargetSmall.ico");
			IMAGE_TARGET = Bitmap.FromHicon(icon.Handle);
		}

		#endregion

		#region Properties

		public IPermission Permission
		{
			get { return _permission; }
		}

		#endregion

		#region AbstractActionsTreeTableNode Members

		/// <summary>
		/// Prefers ShortTargetName when the permission implements IPermission2 and otherwise falls
		/// back to TargetName, so the label and therefore the sort order depend on which interface
		/// the permission implements.
		/// </summary>
		public override object GetValue(int nColumnIndex)
		{
			if (nColumnIndex == 0) {
				string st;
				// use short name if supported
				if (_permission is IPermission2) {
					st = ((IPermission2) _permission).ShortTargetName;
				} else {
					st = _permission.TargetName;
				}
				return new IconLabelTreeTableViewCellData(IMAGE_TARGET, st);
				
			}
			else {
				throw new ArgumentOutOfRangeException("nColumnIndex");
			}
		}

		#endregion

		/// <summary>
		/// Climbs the Parent chain to the nearest checker root. For nodes built by
		/// ActionsTreeTableModel, this is the root of the checker that produced the permission. If
		/// no checker root is found, the result is null.
		/// </summary>
		public IPermissionChecker GetPermissionChecker()
		{
			ITreeTableNode curParent = Parent;
			while (curParent != null) {
				if (curParent is PermissionCheckerTreeTableNode) {
					return ((PermissionCheckerTreeTableNode) curParent).Checker;
				}
				curParent = curParent.Parent;
			}
			return null;
		}

		#region Instance Variables

		private IPermission _permission;
		private static readonly Image IMAGE_TARGET;

		#endregion
	}

	internal class MyTreeTableModelComparer : IComparer
	{
		#region IComparer Members

		/// <summary>
		/// Assumes both arguments are tree nodes whose column-0 value is
		/// IconLabelTreeTableViewCellData; any other value makes the casts throw.
		/// </summary>
		public int Compare(object x, object y)
		{
			IconLabelTreeTableViewCellData dataX = (IconLabelTreeTableViewCellData) ((ITreeTableNode) x).GetValue(0);
			IconLabelTreeTableViewCellData dataY = (IconLabelTreeTableViewCellData) ((ITreeTableNode) y).GetValue(0);

			// Ordinal ignore-case comparison: "alpha" vs "Beta" is negative because 'A' sorts
			// before 'B' once case is ignored, so "alpha" comes first.
			return string.Compare(dataX.Label.ToString(), dataY.Label.ToString(), StringComparison.OrdinalIgnoreCase);
		}
		#endregion
	}
}
