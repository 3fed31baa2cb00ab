/*
 * Shows an editable toolbar configuration as a two-level tree table, with toolbars as root rows
 * and their command and separator items as children. Each level ends with a blank append row. The
 * model builds every node from the IToolbarConfiguration at construction, and each add, delete and
 * move edits both the tree and the configuration so that the two stay in the same order. Root
 * positions equal indices in Toolbars, while GetItemIndex maps child positions to item indices by
 * skipping items that get no node. The add methods are iterators, so their changes happen only as
 * the caller enumerates the result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.PackageManagement
{

	#region class ToolbarTreeTableModel

	/// <summary>
	/// Implements the tree table model for toolbar
	/// </summary>
	internal class ToolbarTreeTableModel : AbstractTreeTableModel
	{
		/// <summary>
		/// Configuration kept in step with the tree: each root toolbar node sits at the same index
		/// as its toolbar in Toolbars, so every structural change below edits both lists.
		/// </summary>
		private IToolbarConfiguration _toolbarStructure;


		/// <summary>
		/// Creates an instance
		/// </summary>
		internal ToolbarTreeTableModel(IToolbarConfiguration toolbarStructure)
		{
			if (toolbarStructure == null)
				throw new ArgumentNullException("toolbarStructure");

			this._toolbarStructure = toolbarStructure;

			// A single column; every node class ignores the column index passed to GetValue,
			// SetValue and IsEditable.
			this.UnderlyingModel.AddColumn(string.Empty, HorizontalAlignment.Left, CustomizationTreeTableNodeRenderer.Singleton, IconTextBoxTreeTableViewEditor.TextBox, true);

			ITreeTableNode node;
			// Root order follows Toolbars order, and the root index arithmetic in AddToolbar,
			// Delete and Move depends on that.
			foreach (IToolbar toolbar in toolbarStructure.Toolbars)
			{
				node = new ToolbarTreeTableNode(this, toolbar);
				this.UnderlyingModel.AddRootNode(node);
			}

			// Trailing root append row with no parent. Its root index equals Toolbars.Count, so
			// using it as the anchor in AddToolbar inserts the new toolbar at the end.
			this.UnderlyingModel.AddRootNode(new EmptyForAppendTreeTableNode(null, true));
		}


		/// <summary>
		/// 
		/// </summary>
		internal IToolbarConfiguration ToolbarStructure
		{
			get { return this._toolbarStructure; }
		}


		/// <summary>
		/// 
		/// </summary>
		internal IEnumerable<ITreeTableNode> AddToolbar(ITreeTableNode anchorNode)
		{
			// The toolbar is created before the anchor is checked, so CreateToolbar is called even
			// when the index turns out negative and nothing is inserted.
			IToolbar toolbar = this._toolbarStructure.CreateToolbar(string.Empty);

			int nIndex = this.UnderlyingModel.Sentinel.GetIndex(anchorNode);
			if (nIndex >= 0)
			{
				// Add the new toolbar to the tree model and the configuration
				ITreeTableNode node = new ToolbarTreeTableNode(this, toolbar);
				// Tree and configuration get the same index. For example, with three toolbars and
				// the append row as anchor, nIndex is 3 and both inserts append at the end.
				this.UnderlyingModel.InsertRootNode(nIndex, node);
				this._toolbarStructure.Toolbars.Insert(nIndex, toolbar);

				// This is an iterator, so none of the body runs until the caller enumerates the
				// result, and it yields at most one node.
				yield return node;
			}
		}


		/// <summary>
		/// 
		/// </summary>
		internal static ITreeTableNode CreateTreeTableNode(ITreeTableNode parentNode, IToolbarItemBase item)
		{
			// ICommandToolbarItem
			if (item is ICommandToolbarItem)
			{
				// Create the final command tree table node
				ICommand command = SystemInstances.Engine.CommandManager.GetCommand(((ICommandToolbarItem)item).CommandGuid);
				// A command the manager doesn't return, or one for which Common.SafeHidden is
				// true, still gets a node that shows its GUID, so every command item produces
				// exactly one node.
				if (command != null && !Common.SafeHidden(((ICommandToolbarItem)item).CommandGuid, command))
					return new CommandTreeTableNode2(parentNode, ((ICommandToolbarItem)item).CommandGuid);
				else
					return new MissingCommandTreeTableNode(parentNode, ((ICommandToolbarItem)item).CommandGuid);
			}

			// ISeparatorToolbarItem
			if (item is ISeparatorToolbarItem)
			{
				// Create the final separator tree table node
				return new SeparatorTreeTableNode(parentNode);
			}

			// ISlotToolbarItem
			if (item is ISlotToolbarItem)
			{
				// Slot items are not shown
				return null;
			}

			// Other item kinds yield null. The toolbar node's constructor drops these, and
			// GetItemIndex skips the same kinds, which keeps tree and item indices aligned.
			return null;
		}


		/// <summary>
		/// Maps a child index in the tree to the index of the same item in the toolbar's
		/// configuration, skipping items that are not shown.
		/// </summary>
		private static int GetItemIndex(ToolbarTreeTableNode parentNode, int nTreeIndex)
		{
			// Example: Items [command A, slot, separator, command B] give children [A, separator,
			// B, append row]. Tree index 2 counts A as shown 0, skips the slot, counts the
			// separator as shown 1 and returns 3, the index of B.
			int nShown = 0;
			int nIndex = 0;
			foreach (IToolbarItemBase item in parentNode.Toolbar.Items)
			{
				if (item is ICommandToolbarItem || item is ISeparatorToolbarItem)
				{
					if (nShown == nTreeIndex)
						return nIndex;
					++nShown;
				}
				++nIndex;
			}
			// A tree index past the last shown item, such as the append row's, returns
			// Items.Count, so an insert at that position appends to the configuration.
			return nIndex;
		}


		/// <summary>
		/// 
		/// </summary>
		internal IEnumerable<ITreeTableNode> AddCommands(IEnumerable<Guid> commandGuids, ITreeTableNode anchorNode)
		{
			
			// The anchor must be a child of a toolbar node. Root rows have a null parent, so with
			// a root anchor nothing is added.
			ToolbarTreeTableNode parentNode = anchorNode.Parent as ToolbarTreeTableNode;

			if (parentNode != null)
			{
				int nIndex = parentNode.GetIndex(anchorNode);
				if (nIndex >= 0)
				{
					// Each command goes just before the anchor and after the ones already added,
					// because nIndex advances per command. For example, an anchor at 2 with two
					// GUIDs puts them at 2 and 3, and the anchor moves to 4.
					foreach (Guid commandGuid in commandGuids)
					{
						// The item goes into Items at GetItemIndex of the anchor's tree position,
						// taking the anchor item's place, before the node enters the tree at that
						// same position.
						ICommandToolbarItem item = this._toolbarStructure.CreateCommandToolbarItem(commandGuid);

						// Add the command to the configuration
						parentNode.Toolbar.Items.Insert(GetItemIndex(parentNode, nIndex), item);
						ITreeTableNode node = CreateTreeTableNode(parentNode, item);
						parentNode.InsertChild(nIndex, node);
						// Inserted is raised for children only; root changes in AddToolbar go
						// through UnderlyingModel instead.
						this.RaiseInserted(new TreeTableModelEventArgs(parentNode, nIndex, node));
						++nIndex;

						// Because execution is lazy, commands after the last enumerated one are
						// never added if the caller stops early.
						yield return node;
					}
				}
			}
		}


		/// <summary>
		/// 
		/// </summary>
		internal IEnumerable<ITreeTableNode> AddSeparator(ITreeTableNode anchorNode)
		{
			ToolbarTreeTableNode parentNode = anchorNode.Parent as ToolbarTreeTableNode;

			if (parentNode != null)
			{
				int nIndex = parentNode.GetIndex(anchorNode);
				if (nIndex >= 0)
				{
					// Uses the same placement rules as AddCommands for a single separator, and
					// runs only when the result is enumerated.
					ISeparatorToolbarItem item = this._toolbarStructure.CreateSeparatorToolbarItem();

					// Add the separator to the configuration
					parentNode.Toolbar.Items.Insert(GetItemIndex(parentNode, nIndex), item);
					ITreeTableNode node = CreateTreeTableNode(parentNode, item);
					parentNode.InsertChild(nIndex, node);
					this.RaiseInserted(new TreeTableModelEventArgs(parentNode, nIndex, node));

					yield return node;
				}
			}
		}


		/// <summary>
		/// 
		/// </summary>
		internal void Delete(ITreeTableNode[] nodes)
		{
			// A null array is ignored. Each node's index is looked up fresh, so earlier removals
			// in the same call don't shift later ones.
			if (nodes == null)
				return;

			ITreeTableNode parentNode;
			int nNodeIndex;
			foreach (ITreeTableNode node in nodes)
			{
				if (node is EmptyForAppendTreeTableNode)
					//Can't delete empty for append node
					continue;

				parentNode = node.Parent;
				nNodeIndex = this.GetNodeIndex(node);
				// A null parent means a root toolbar row. Its root index is also its Toolbars
				// index, so removing both at nNodeIndex keeps them aligned.
				if (nNodeIndex >= 0)
				{
					if (parentNode != null)
					{
						// Children whose parent isn't a toolbar node are left untouched in both
						// the tree and the configuration.
						if (!(parentNode is ToolbarTreeTableNode))
							continue;
						((ToolbarTreeTableNode)parentNode).RemoveChildAt(nNodeIndex);
						this.RaiseRemoved(new TreeTableModelEventArgs(parentNode, nNodeIndex, node));
					}
					else
						this.UnderlyingModel.RemoveRootNode(nNodeIndex);

					// The configuration entry is removed at the index that matches the node's
					// position in the tree.
					if (parentNode != null)
					{
						// GetItemIndex reads only Items, which still holds the item, so the index
						// taken before the tree removal still maps to the right entry.
						if (parentNode is ToolbarTreeTableNode)
							((ToolbarTreeTableNode)parentNode).Toolbar.Items.RemoveAt(GetItemIndex((ToolbarTreeTableNode)parentNode, nNodeIndex));
					}
					else
						this._toolbarStructure.Toolbars.RemoveAt(nNodeIndex);
				}
			}
		}


		/// <summary>
		/// 
		/// </summary>
		private int GetNodeIndex(ITreeTableNode node)
		{
			// Returns -1 for null. Children are looked up in their parent, and roots, whose Parent
			// is null, are looked up in the sentinel.
			if (node == null)
				return -1;

			ITreeTableNode container = node.Parent;
			if (container != null)
				return container.GetIndex(node);
			else
				return this.UnderlyingModel.Sentinel.GetIndex(node);
		}


		/// <summary>
		/// 
		/// </summary>
		internal void MoveUp(ITreeTableNode[] nodes)
		{
			// Nodes move in array order, so adjacent selections keep their relative order only
			// when the array runs top to bottom.
			foreach (ITreeTableNode node in nodes)
				this.Move(node, -1);
		}


		/// <summary>
		/// 
		/// </summary>
		internal void MoveDown(ITreeTableNode[] nodes)
		{
			// Reverses the caller's array in place so the lowest node moves first. With nodes at 1
			// and 2, moving 1 first would swap it with 2 and then moving 2 would swap them back;
			// moving 2 then 1 gives 3 and 2.
			Array.Reverse(nodes);
			foreach (ITreeTableNode node in nodes)
				this.Move(node, +1);
		}


		/// <summary>
		/// 
		/// </summary>
		private void Move(ITreeTableNode node, int nDelta)
		{
			if (node == null)
				return;

			if (node is EmptyForAppendTreeTableNode)
				//Can't move empty for append node
				return;

			ITreeTableNode parentNode = node.Parent;
			int nNodeIndex = this.GetNodeIndex(node);
			if (nNodeIndex < 0)
				return;
			
			// The node is removed and then inserted at the new index in the shortened list. For
			// example, [A, B, C] with A moved down becomes [B, C] and then [B, A, C].
			int nNodeIndexNew = nNodeIndex + nDelta;

			// Children of a parent that isn't a toolbar node are not moved at all, in either the
			// tree or the configuration.
			if (parentNode != null)
			{
				if (parentNode is ToolbarTreeTableNode)
				{
					((ToolbarTreeTableNode)parentNode).RemoveChildAt(nNodeIndex);
					this.RaiseRemoved(new TreeTableModelEventArgs(parentNode, nNodeIndex, node));
					((ToolbarTreeTableNode)parentNode).InsertChild(nNodeIndexNew, node);
					this.RaiseInserted(new TreeTableModelEventArgs(parentNode, nNodeIndexNew, node));
				}
				else
					return;
			}
			else
			{
				// Root moves use the underlying model's own remove and insert, and no Removed or
				// Inserted event is raised here.
				this.UnderlyingModel.RemoveRootNode(nNodeIndex);
				this.UnderlyingModel.InsertRootNode(nNodeIndexNew,node);
			}

			// The configuration changes after the tree. GetItemIndex reads only Items, which is
			// still in the old order, so nNodeIndex still maps to the moved item.
			if (parentNode != null)
			{
				if (parentNode is ToolbarTreeTableNode)
				{
					// Example: with Items [A, slot, separator, B], moving the separator from tree
					// 1 to 2 gives nItemIndex 2. Removal leaves [A, slot, B], and GetItemIndex(2)
					// on that list returns 3, giving [A, slot, B, separator].
					int nItemIndex = GetItemIndex((ToolbarTreeTableNode)parentNode, nNodeIndex);
					IToolbarItemBase item = ((ToolbarTreeTableNode)parentNode).Toolbar.Items[nItemIndex];
					((ToolbarTreeTableNode)parentNode).Toolbar.Items.RemoveAt(nItemIndex);
					((ToolbarTreeTableNode)parentNode).Toolbar.Items.Insert(GetItemIndex((ToolbarTreeTableNode)parentNode, nNodeIndexNew), item);
				}
			}
			else
			{
				// Root index equals Toolbars index, so the toolbar moves by the same remove and
				// insert as its row.
				IToolbar toolbar = this._toolbarStructure.Toolbars[nNodeIndex];
				this._toolbarStructure.Toolbars.RemoveAt(nNodeIndex);
				this._toolbarStructure.Toolbars.Insert(nNodeIndexNew, toolbar);
			}
		}

	}

	#endregion

	#region class ToolbarTreeTableNode

	/// <summary>
	/// Implements the tree table node of toolbar
	/// </summary>
	internal class ToolbarTreeTableNode : ITreeTableNode
	{
		/// <summary>
		/// Shared icon for all toolbar rows, loaded once in the static constructor.
		/// </summary>
		private static System.Drawing.Image IMAGE;
		private ToolbarTreeTableModel _model;
		private IToolbar _toolbar;
		/// <summary>
		/// Child nodes follow the order of the shown items in Toolbar.Items and end with one append
		/// row; the model's index mapping depends on this order.
		/// </summary>
		private LList<ITreeTableNode> _childNodes;


		/// <summary>
		/// 
		/// </summary>
		static ToolbarTreeTableNode()
		{
			// The icon handle is converted to a bitmap once for the whole type.
			System.Drawing.Icon image = SystemInstances.Engine.ResourceManager.GetIcon(typeof(ToolbarTreeTableNode),
				"PELTELOR.ElreVia.PackageManagement.Resources.PopupMenu.ico");
			IMAGE = System.Drawing.Bitmap.FromHicon(image.Handle);
		}


		/// <summary>
		/// Creates an instance.
		/// </summary>
		internal ToolbarTreeTableNode(ToolbarTreeTableModel model, IToolbar toolbar)
		{
			if (model == null)
				throw new ArgumentNullException("model");
			if (toolbar == null)
				throw new ArgumentNullException("toolbar");

			this._model = model;
			this._toolbar = toolbar;
			this._childNodes = new LList<ITreeTableNode>();

			// Create the child nodes
			ITreeTableNode node;
			// Null nodes are dropped here, and GetItemIndex applies the same rule for which items
			// count.
			foreach (IToolbarItemBase item in this._toolbar.Items)
			{
				node = ToolbarTreeTableModel.CreateTreeTableNode(this, item);
				if (node != null)
				{
					this._childNodes.Add(node);
				}
			}

			// The append row goes last, so using it as the anchor in AddCommands or AddSeparator
			// appends to the toolbar.
			this._childNodes.Add(new EmptyForAppendTreeTableNode(this, false));
		}


		#region Properties


		/// <summary>
		/// 
		/// </summary>
		internal IToolbar Toolbar
		{
			get { return this._toolbar; }
		}

		#endregion


		#region Internal Methods


		/// <summary>
		/// 
		/// </summary>
		internal void InsertChild(int index, ITreeTableNode node)
		{
			// Only the node list changes here; callers update Toolbar.Items and raise the model
			// events themselves.
			this._childNodes.Insert(index, node);
		}


		/// <summary>
		/// 
		/// </summary>
		internal void RemoveChildAt(int index)
		{
			this._childNodes.RemoveAt(index);
		}


		#endregion


		#region ITreeTableNode Members


		/// <summary>
		/// 
		/// </summary>
		public int ChildCount
		{
			get { return this._childNodes.Count; }
		}


		/// <summary>
		/// 
		/// </summary>
		public ITreeTableNode GetChild(int nIndex)
		{
			return this._childNodes[nIndex];
		}


		/// <summary>
		/// 
		/// </summary>
		public int GetIndex(ITreeTableNode node)
		{
			// Callers treat a negative result as not found.
			return this._childNodes.IndexOf(node);
		}


		/// <summary>
		/// 
		/// </summary>
		public object GetValue(int nColumnIndex)

		{
            // The label is read through IToolbar2.DefaultName, whatever column is asked for.
            return new IconLabelTreeTableViewCellData(IMAGE, (this._toolbar as IToolbar2).DefaultName);

		}


		/// <summary>
		/// 
		/// </summary>
		public bool HasChildren
		{
			// The append row keeps the count at one or more, because Delete and Move both skip it.
			get { return this._childNodes.Count > 0; }
		}


		/// <summary>
		/// 
		/// </summary>
		public bool IsEditable(int nColumnIndex)
		{
			// Every column reports editable, and SetValue changes only the toolbar's name.
			return true;
		}


		/// <summary>
		/// 
		/// </summary>
		public ITreeTableNode Parent
		{
			// Toolbar rows are roots. Delete, Move and GetNodeIndex rely on this null to tell
			// toolbars apart from items.
			get { return null; }
		}


		/// <summary>
		/// 
		/// </summary>
		public void SetValue(int nColumnIndex, object value)
		{
			IconLabelTreeTableViewCellData newValue = value as IconLabelTreeTableViewCellData;
            // Anything other than icon-label cell data with a non-empty string label throws, so a
            // toolbar can't be renamed to empty.
            if (newValue == null || !(newValue.Label is string) || string.IsNullOrEmpty((string)newValue.Label))
				//Naming the toolbar is required
				throw new ApplicationException(Properties.Resources.ToolbarNameRequired);

            (this._toolbar as IToolbar2).SetDefaultName((string)newValue.Label);
			// Changed is raised with a null parent and index -1, pointing at this row itself
			// rather than at a child position.
			this._model.RaiseChanged(new TreeTableModelEventArgs(null, -1, this));
		}


		/// <summary>
		/// 
		/// </summary>
		public void SwapChildren(int nIndex1, int nIndex2)
		{
			//Not supported in this node
		}

		#endregion

	}

	#endregion

	#region class EmptyForAppendTreeTableNode

	/// <summary>
	/// Implements the empty tree table node used for appending
	/// </summary>
	internal class EmptyForAppendTreeTableNode : ITreeTableNode
	{
		private static System.Drawing.Image IMAGE;

		private ITreeTableNode _parentNode;
		/// <summary>
		/// True for the root append row below the toolbars, false for the append row inside each
		/// toolbar.
		/// </summary>
		private bool _toolbar;

		/// <summary>
		/// 
		/// </summary>
		static EmptyForAppendTreeTableNode()
		{
			// The icon is loaded once, looked up through the PopupMenuTreeTableNode type.
			System.Drawing.Icon image = SystemInstances.Engine.ResourceManager.GetIcon(typeof(PopupMenuTreeTableNode),
				"PELTELOR.ElreVia.PackageManagement.Resources.NoIcon.ico");
			IMAGE = System.Drawing.Bitmap.FromHicon(image.Handle);
		}


		/// <summary>
		/// Initializes a new instance of the EmptyForAppendTreeTableNode class.
		/// </summary>
		internal EmptyForAppendTreeTableNode(ITreeTableNode parentNode, bool toolbar)
		{
			// The parent is null for the root row, which GetNodeIndex then finds through the
			// sentinel.
			this._parentNode = parentNode;
			this._toolbar = toolbar;
		}


		/// <summary>
		/// 
		/// </summary>
		internal bool Toolbar
		{
			get { return this._toolbar; }
		}

		#region ITreeTableNode Members


		/// <summary>
		/// 
		/// </summary>
		public int ChildCount
		{
			get { return 0; }
		}


		/// <summary>
		/// 
		/// </summary>
		public ITreeTableNode GetChild(int nIndex)
		{
			throw new ArgumentOutOfRangeException("nIndex");
		}


		/// <summary>
		/// 
		/// </summary>
		public int GetIndex(ITreeTableNode node)
		{
			return -1;
		}


		/// <summary>
		/// 
		/// </summary>
		public object GetValue(int nColumnIndex)
		{
			// The label is blank, and IsEditable and SetValue keep it from being renamed.
			return new IconLabelTreeTableViewCellData(IMAGE, string.Empty);
		}


		/// <summary>
		/// 
		/// </summary>
		public bool HasChildren
		{
			get { return false; }
		}


		/// <summary>
		/// 
		/// </summary>
		public bool IsEditable(int nColumnIndex)
		{
			return false;
		}


		/// <summary>
		/// 
		/// </summary>
		public ITreeTableNode Parent
		{
			get { return this._parentNode; }
		}


		/// <summary>
		/// 
		/// </summary>
		public void SetValue(int nColumnIndex, object value)
		{
			throw new System.InvalidOperationException("This node is read-only.");
		}


		/// <summary>
		/// 
		/// </summary>
		public void SwapChildren(int nIndex1, int nIndex2)
		{
			throw new ArgumentOutOfRangeException("nIndex1");
		}

		#endregion
	}

	#endregion

	#region class MissingCommandTreeTableNode

	/// <summary>
	/// Implements the tree table node of the missing command
	/// </summary>
	internal class MissingCommandTreeTableNode : ITreeTableNode
	{
		private static System.Drawing.Image IMAGE;

		private ITreeTableNode _parentNode;
		/// <summary>
		/// GUID of the command item this row stands for, kept only for its label.
		/// </summary>
		private Guid _commandGuid;

		/// <summary>
		/// 
		/// </summary>
		static MissingCommandTreeTableNode()
		{
			// The icon is loaded once, looked up through the PopupMenuTreeTableNode type.
			System.Drawing.Icon image = SystemInstances.Engine.ResourceManager.GetIcon(typeof(PopupMenuTreeTableNode),
				"PELTELOR.ElreVia.PackageManagement.Resources.NoIcon.ico");
			IMAGE = System.Drawing.Bitmap.FromHicon(image.Handle);
		}


		/// <summary>
		/// Initializes a new instance of the MissingCommandTreeTableNode class.
		/// </summary>
		internal MissingCommandTreeTableNode(ITreeTableNode parentNode, Guid commandGuid)
		{
			this._parentNode = parentNode;
			this._commandGuid = commandGuid;
		}

		#region ITreeTableNode Members


		/// <summary>
		/// 
		/// </summary>
		public int ChildCount
		{
			get { return 0; }
		}


		/// <summary>
		/// 
		/// </summary>
		public ITreeTableNode GetChild(int nIndex)
		{
			throw new ArgumentOutOfRangeException("nIndex");
		}


		/// <summary>
		/// 
		/// </summary>
		public int GetIndex(ITreeTableNode node)
		{
			return -1;
		}


		/// <summary>
		/// 
		/// </summary>
		public object GetValue(int nColumnIndex)
		{
			// The label is the GUID in the "B" format: 32 hex digits grouped by hyphens inside
			// braces.
			return new IconLabelTreeTableViewCellData(IMAGE, this._commandGuid.ToString("B"));
		}


		/// <summary>
		/// 
		/// </summary>
		public bool HasChildren
		{
			get { return false; }
		}


		/// <summary>
		/// 
		/// </summary>
		public bool IsEditable(int nColumnIndex)
		{
			return false;
		}


		/// <summary>
		/// 
		/// </summary>
		public ITreeTableNode Parent
		{
			get { return this._parentNode; }
		}


		/// <summary>
		/// 
		/// </summary>
		public void SetValue(int nColumnIndex, object value)
		{
			throw new System.InvalidOperationException("This node is read-only.");
		}


		/// <summary>
		/// 
		/// </summary>
		public void SwapChildren(int nIndex1, int nIndex2)
		{
			throw new ArgumentOutOfRangeException("nIndex1");
		}

		#endregion

	}

	#endregion

	#region class CommandTreeTableNode2

	/// <summary>
	/// Implements the tree table node of command
	/// </summary>
	internal class CommandTreeTableNode2 : ITreeTableNode
	{
		private ITreeTableNode _parentNode;
		private string _name;
		/// <summary>
		/// Name and image are fixed at construction, so later changes to the command don't show in
		/// this row.
		/// </summary>
		private System.Drawing.Image _image;
		private Guid _commandGuid;


		/// <summary>
		/// Initializes a new instance of the CommandTreeTableNode2 class.
		/// </summary>
		internal CommandTreeTableNode2(ITreeTableNode parentNode, Guid commandGuid)
		{
			this._parentNode = parentNode;
			this._commandGuid = commandGuid;

			// ICommandManager5 is checked before ICommandManager3, so a manager that implements
			// both supplies the contextless name.
			if (SystemInstances.Engine.CommandManager is ICommandManager5)
			{
				this._name = ((ICommandManager5)SystemInstances.Engine.CommandManager).GetCommandContextlessName(commandGuid);
				System.Drawing.Icon icon = ((ICommandManager5)SystemInstances.Engine.CommandManager).GetCommandSmallIcon(commandGuid);
				// In all three branches, a missing small icon falls back to the same resource
				// icon.
				if (icon == null)
					icon = SystemInstances.Engine.ResourceManager.GetIcon(typeof(CommandTreeTableNode2),
						"PELTELOR.ElreVia.PackageManagement.Resources.NoIcon.ico");

				this._image = System.Drawing.Bitmap.FromHicon(icon.Handle);
			}

			else if (SystemInstances.Engine.CommandManager is ICommandManager3)
			{
				this._name = ((ICommandManager3)SystemInstances.Engine.CommandManager).GetCommandName(commandGuid);
				System.Drawing.Icon icon = ((ICommandManager3)SystemInstances.Engine.CommandManager).GetCommandSmallIcon(commandGuid);
				if (icon == null)
					icon = SystemInstances.Engine.ResourceManager.GetIcon(typeof(CommandTreeTableNode2),
						"PELTELOR.ElreVia.PackageManagement.Resources.NoIcon.ico");

				this._image = System.Drawing.Bitmap.FromHicon(icon.Handle);
			}

			else
			{
				// Reached only for managers with neither interface. CreateTreeTableNode builds
				// this node only after GetCommand has returned a command.
				ICommand command = SystemInstances.Engine.CommandManager.GetCommand(commandGuid);

				this._name = command.Name;
				System.Drawing.Icon icon = command.SmallIcon;
				if (icon == null)
					icon = SystemInstances.Engine.ResourceManager.GetIcon(typeof(CommandTreeTableNode2),
						"PELTELOR.ElreVia.PackageManagement.Resources.NoIcon.ico");

				this._image = System.Drawing.Bitmap.FromHicon(icon.Handle);
			}
		}


		/// <summary>
		/// 
		/// </summary>
		public int ChildCount
		{
			get { return 0; }
		}


		/// <summary>
		/// 
		/// </summary>
		public ITreeTableNode GetChild(int nIndex)
		{
			throw new ArgumentOutOfRangeException("nIndex");
		}

		public int GetIndex(ITreeTableNode node)
		{
			return -1;
		}


		/// <summary>
		/// 
		/// </summary>
		public object GetValue(int nColumnIndex)
		{
			return new IconLabelTreeTableViewCellData(this._image, this._name);
		}


		/// <summary>
		/// 
		/// </summary>
		public bool HasChildren
		{
			get { return false; }
		}


		/// <summary>
		/// 
		/// </summary>
		public bool IsEditable(int nColumnIndex)
		{
			return false;
		}


		/// <summary>
		/// 
		/// </summary>
		public ITreeTableNode Parent
		{
			get { return this._parentNode; }
		}


		/// <summary>
		/// 
		/// </summary>
		public void SetValue(int nColumnIndex, object value)
		{
			throw new System.InvalidOperationException("This node is read-only.");
		}


		/// <summary>
		/// 
		/// </summary>
		public void SwapChildren(int nIndex1, int nIndex2)
		{
			throw new ArgumentOutOfRangeException("nIndex1");
		}

		/// <summary>
		/// 
		/// </summary>
		public Guid CommandGuid
		{
			get { return this._commandGuid; }
		}


		/// <summary>
		/// 
		/// </summary>
		public string Name
		{
			get { return this._name; }
		}


		/// <summary>
		/// 
		/// </summary>
		public override string ToString()
		{
			// Gives the GUID in default format, not the display name held in Name.
			return this.CommandGuid.ToString();
		}

	}

	#endregion

	#region class SeparatorTreeTableNode

	/// <summary>
	/// Implements the tree table node of separator
	/// </summary>
	internal class SeparatorTreeTableNode : ITreeTableNode
	{
		/// <summary>
		/// Shared separator icon, loaded once for the type.
		/// </summary>
		private static System.Drawing.Image IMAGE;

		private ITreeTableNode _parentNode;


		/// <summary>
		/// 
		/// </summary>
		static SeparatorTreeTableNode()
		{
			System.Drawing.Icon image = SystemInstances.Engine.ResourceManager.GetIcon(typeof(PopupMenuTreeTableNode),
				"PELTELOR.ElreVia.PackageManagement.Resources.Empty.ico");
			IMAGE = System.Drawing.Bitmap.FromHicon(image.Handle);
		}


		/// <summary>
		/// Initializes a new instance of the SeparatorTreeTableNode class.
		/// </summary>
		internal SeparatorTreeTableNode(ITreeTableNode parentNode)
		{
			this._parentNode = parentNode;
		}

		#region ITreeTableNode Members


		/// <summary>
		/// 
		/// </summary>
		public int ChildCount
		{
			get { return 0; }
		}


		/// <summary>
		/// 
		/// </summary>
		public ITreeTableNode GetChild(int nIndex)
		{
			throw new ArgumentOutOfRangeException("nIndex");
		}


		/// <summary>
		/// 
		/// </summary>
		public int GetIndex(ITreeTableNode node)
		{
			return -1;
		}


		/// <summary>
		/// 
		/// </summary>
		public object GetValue(int nColumnIndex)
		{
			// Separators have a blank label, so only the icon marks them.
			return new IconLabelTreeTableViewCellData(IMAGE, string.Empty);
		}


		/// <summary>
		/// 
		/// </summary>
		public bool HasChildren
		{
			get { return false; }
		}


		/// <summary>
		/// 
		/// </summary>
		public bool IsEditable(int nColumnIndex)
		{
			return false;
		}


		/// <summary>
		/// 
		/// </summary>
		public ITreeTableNode Parent
		{
			get { return this._parentNode; }
		}


		/// <summary>
		/// 
		/// </summary>
		public void SetValue(int nColumnIndex, object value)
		{
			throw new System.InvalidOperationException("This node is read-only.");
		}


		/// <summary>
		/// 
		/// </summary>
		public void SwapChildren(int nIndex1, int nIndex2)
		{
			throw new ArgumentOutOfRangeException("nIndex1");
		}

		#endregion
	}

	#endregion
}
