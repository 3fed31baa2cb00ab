/*
 * Presents a menu configuration as a single-column tree and keeps that tree and the stored menu
 * items in step. CreateTreeTableNode builds the rows from the items, leaves slot and unknown items
 * without a row, and ends each row list with an append row. Add, change, delete and move first
 * change the rows, raising notifications for popup children. They then use GetItemIndex to turn
 * the row index into a stored-list index and make the same edit there. Row indices are read
 * through the node's parent, or through the sentinel for top-level rows.
 */
namespace PELTELOR.ElreVia.PackageManagement
{
	#region Using Directives

	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Windows.Forms;

	using PELTELOR.ElreVia.Controls.Controls;
	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Engine;
	using PELTELOR.ElreVia.Core.Views;

	#endregion

	/// <summary>
	/// Tree model over a menu configuration. Every edit changes the row tree and the stored item
	/// list at the matching index (items without a row skipped), so both keep the same order.
	/// </summary>
	internal class MenuTreeTableModel :
		AbstractTreeTableModel
	{
		#region Constants, Types, Delegates, Events

		// nothing

		#endregion


		#region Fields

		private IMenuConfiguration _menuStructure;

		#endregion


		#region Constructors

		/// <summary>
		/// Builds one top-level row for each configuration item that maps to a node, then a final
		/// append row.
		/// </summary>
		internal MenuTreeTableModel(IMenuConfiguration menuStructure)
		{
			if (menuStructure == null)
				throw new ArgumentNullException("menuStructure");

			_menuStructure = menuStructure;

			this.UnderlyingModel.AddColumn(
				string.Empty,
				HorizontalAlignment.Left,
				CustomizationTreeTableNodeRenderer.Singleton,
				IconTextBoxTreeTableViewEditor.TextBox,
				false);

			foreach (IMenuItemBase item in menuStructure.Items)
			{
				ITreeTableNode node = CreateTreeTableNode(null, item);
				if (node != null)
					this.UnderlyingModel.AddRootNode(node);
			}

			// Added after the items, so its row index equals the number of shown items.
			// GetItemIndex maps that index to the list count, so inserting at it appends.
			this.UnderlyingModel.AddRootNode(new EmptyForAppendTreeTableNode(null, false));
		}

		#endregion


		#region Properties

		internal IMenuConfiguration MenuStructure
		{
			get { return _menuStructure; }
		}

		#endregion


		#region Methods: Add/Remove/Change nodes

		/// <summary>
		/// Chooses the row type by item kind, testing popups first. Commands that cannot be found
		/// or are hidden still get a row, a missing-command node, so command items stay counted by
		/// GetItemIndex. Slot and unrecognised items return null and callers skip them.
		/// </summary>
		internal static ITreeTableNode CreateTreeTableNode(ITreeTableNode parentNode, IMenuItemBase item)
		{
			// <<PopupMenuItem>>
			IPopupMenuItem popupMenuItem = item as IPopupMenuItem;
			if (popupMenuItem != null)
				return new PopupMenuTreeTableNode(parentNode, popupMenuItem);

			// <<CommandMenuItem>>
			ICommandMenuItem commandMenuItem = item as ICommandMenuItem;
			if (commandMenuItem != null)
			{
				Core.Commands.ICommand command = SystemInstances.Engine.CommandManager.GetCommand(commandMenuItem.CommandGuid);

				if (command != null && !Common.SafeHidden(commandMenuItem.CommandGuid, command))
					// command exists and is visible
					return new CommandTreeTableNode2(parentNode, commandMenuItem.CommandGuid);

				// command not exists or hidden
				return new MissingCommandTreeTableNode(parentNode, commandMenuItem.CommandGuid);
			}

			// <<SlotMenuItem>>
			if (item is ISlotMenuItem)
				return null; // ignore

			// <<SeparatorMenuItem>>
			if (item is ISeparatorMenuItem)
				return new SeparatorTreeTableNode(parentNode);

			// unknown menu item
			return null;
		}

		/// <summary>
		/// This is an iterator, so the popup item is created and inserted only when the caller
		/// enumerates the result. It yields the new row, or nothing when the anchor cannot be
		/// placed.
		/// </summary>
		internal IEnumerable<ITreeTableNode> AddPopupMenu(string defaultText, IDictionary<CultureInfo, string> localizedTexts, ITreeTableNode anchorNode)
		{
			IPopupMenuItem pmi = _menuStructure.CreatePopupMenuItem(defaultText);
			foreach (KeyValuePair<CultureInfo, string> pair in localizedTexts)
				pmi.LocalizedNames.Add(pair);

			ITreeTableNode node = this.AddItem(pmi, anchorNode);
			if (node != null)
				yield return node;
		}

		/// <summary>
		/// Searches depth-first from the sentinel for a node whose type is exactly T and whose text
		/// matches, ignoring case. A non-null parent also requires the node's parent text to equal
		/// parent.ToString(). Returns null when nothing matches.
		/// </summary>
		public ITreeTableNode GetTreeTableNodeByString<T>(string stringToSearch, Object parent)
		{
			ITreeTableNode matchedNode = GetNodeRecursively<T>(this.Sentinel, stringToSearch, parent);
			return matchedNode;
		}

		private ITreeTableNode GetNodeRecursively<T>(ITreeTableNode parentNode, String name, Object parent)
		{
			ITreeTableNode matchedNode = null;
			for(int i = 0; i < parentNode.ChildCount; i++)
			{
				ITreeTableNode node = parentNode.GetChild(i);
				// Exact type comparison, so subclasses of T are not matched.
				if (node.GetType() == typeof(T))
		        {
					if (Convert.ChangeType(node, typeof(T)).ToString().Equals(name, StringComparison.OrdinalIgnoreCase))
					{
						if (parent != null)
						{
				            if (node.Parent != null && node.Parent.ToString() == parent.ToString())
				            {
								matchedNode = node;
								break;
				            }
							else
							{
								continue;
							}
						}
						else
						{
							matchedNode = node;
							break;
						}
					}
		        }
				// The first match found in a subtree ends the search at every level through the
				// break below.
				if (node.ChildCount > 0)
				{
					matchedNode = GetNodeRecursively<T>(node, name, parent);
					if (matchedNode != null)
						break;
				}
			}
			return matchedNode;
		}
		
		/// <summary>
		/// The new row goes at the anchor's index, so it lands just before the anchor; anchoring on
		/// an append row adds at the end. Under a parent that is not a popup node nothing is
		/// inserted and null is returned.
		/// </summary>
		private ITreeTableNode AddItem(IPopupMenuItem item, ITreeTableNode anchorNode)
		{
			ITreeTableNode parent = anchorNode.Parent;
			int nIndex;
			if (parent != null)
				nIndex = parent.GetIndex(anchorNode);
			else
				nIndex = UnderlyingModel.Sentinel.GetIndex(anchorNode);

			// A negative index means the anchor is not among its parent's rows.
			if (nIndex < 0)
				return null;

			// The row is inserted first, then the stored item goes in at the matching index.
			ITreeTableNode node = CreateTreeTableNode(parent, item);

			if (parent != null)
			{
				PopupMenuTreeTableNode pmtt = parent as PopupMenuTreeTableNode;
				if (pmtt != null)
				{
					pmtt.InsertChild(nIndex, node);
					RaiseInserted(new TreeTableModelEventArgs(parent, nIndex, node));
				}	
				else
				{
					return null;
				}
			}				
			else
				this.UnderlyingModel.InsertRootNode(nIndex, node);

			if (parent != null)
			{
				PopupMenuTreeTableNode pmtt = parent as PopupMenuTreeTableNode;
				if (pmtt != null)
				{
					// The stored list does not yet contain the new item, so the mapped index is
					// the anchor item's position and the new item goes in front of it.
					pmtt.Item.Items.Insert(GetItemIndex(pmtt.Item.Items, nIndex), item);
				}	
				else
				{
					return null;
				}
			}				
			else
				_menuStructure.Items.Insert(GetItemIndex(_menuStructure.Items, nIndex), item);

			return node;			
		}

		/// <summary>
		/// Edits the popup item in place, replacing all localized names with the given set, then
		/// reports the row as changed. No rows are added or moved.
		/// </summary>
		internal void ChangePopupMenu(PopupMenuTreeTableNode node, string defaultText, IDictionary<CultureInfo, string> localizedTexts)
		{
			if (node == null)
				return;

			ITreeTableNode parent = node.Parent;
			int nIndex = this.GetNodeIndex(node);
			if (nIndex < 0)
				return;

			((IPopupMenuItem2)node.Item).SetDefaultName(defaultText);
			((IPopupMenuItem)(IPopupMenuItem2)node.Item).LocalizedNames.Clear();
			foreach (KeyValuePair<CultureInfo, string> pair in localizedTexts)
				((IPopupMenuItem)(IPopupMenuItem2)node.Item).LocalizedNames.Add(pair);

			// Top-level rows have no parent, so the sentinel is reported as the parent.
			this.RaiseChanged(new TreeTableModelEventArgs(parent ?? this.Sentinel, nIndex, node));
		}

		/// <summary>
		/// Maps a row index among siblings to the index of the same item in the stored list,
		/// skipping items that get no row.
		/// </summary>
		private static int GetItemIndex(IList<IMenuItemBase> items, int nTreeIndex)
		{
			// Example: with items [Command, Slot, Separator, Popup] and tree index 2, the command
			// counts as 0, the slot is skipped, the separator counts as 1, and the popup returns
			// 3. A tree index equal to the number of shown items, the append row's position, falls
			// through to items.Count.
			int nShown = 0;
			for (int nIndex = 0; nIndex < items.Count; nIndex++)
			{
				// These are the kinds CreateTreeTableNode gives a row, so this count follows the
				// row order.
				if (items[nIndex] is IPopupMenuItem || items[nIndex] is ICommandMenuItem || items[nIndex] is ISeparatorMenuItem)
				{
					if (nShown == nTreeIndex)
						return nIndex;
					++nShown;
				}
			}
			return items.Count;
		}

		/// <summary>
		/// Callers treat a negative result as the node not being in the tree.
		/// </summary>
		private int GetNodeIndex(ITreeTableNode node)
		{
			if (node == null)
				return -1;

			ITreeTableNode parent = node.Parent;
			if (parent != null)
				return parent.GetIndex(node);
			else
				return UnderlyingModel.Sentinel.GetIndex(node);
		}

		/// <summary>
		/// Each node's index is read again on its turn, so earlier removals among the same siblings
		/// do not leave it stale. Append rows are never deleted, and nodes under a non-popup parent
		/// are skipped.
		/// </summary>
		internal void Delete(ITreeTableNode[] nodes)
		{
			if (nodes == null)
				return;

			foreach (ITreeTableNode node in nodes)
			{
				if (node is EmptyForAppendTreeTableNode)
					continue;

				ITreeTableNode parent = node.Parent;
				int nIndex = this.GetNodeIndex(node);
				if (nIndex < 0)
					continue;

				if (parent != null)
				{
					PopupMenuTreeTableNode pmtt = parent as PopupMenuTreeTableNode;
					if (pmtt != null)
					{
						pmtt.RemoveChildAt(nIndex);
						this.RaiseRemoved(new TreeTableModelEventArgs(parent, nIndex, node));
					}
					else
					{
						continue;
					}
				}					
				else
					this.UnderlyingModel.RemoveRootNode(nIndex);

				// The stored list is still unchanged here, so the row index maps to the removed
				// row's own item.
				if (parent != null)
				{
					PopupMenuTreeTableNode pmtt = parent as PopupMenuTreeTableNode;
					if (pmtt != null)
					{
						pmtt.Item.Items.RemoveAt(GetItemIndex(pmtt.Item.Items, nIndex));
					}	
				}					
				else
					_menuStructure.Items.RemoveAt(GetItemIndex(_menuStructure.Items, nIndex));
			}
		}
						
		/// <summary>
		/// If the array is in row order, the topmost node moves first and adjacent selected nodes
		/// keep their relative order.
		/// </summary>
		internal void MoveUp(ITreeTableNode[] nodes)
		{
			foreach (ITreeTableNode node in nodes)
				this.Move(node, -1);
		}

		internal void MoveDown(ITreeTableNode[] nodes)
		{
			// Reverses the caller's array in place so the lowest node moves first. In row order,
			// two adjacent selected nodes would otherwise swap and then swap back to where they
			// started.
			Array.Reverse(nodes);
			foreach (ITreeTableNode node in nodes)
				this.Move(node, 1);
		}

		/// <summary>
		/// Moves the row and its stored item by the same remove-and-insert. For example, index 2
		/// with delta -1 is removed at row 2 and reinserted at row 1, and its stored item likewise.
		/// </summary>
		private void Move(ITreeTableNode node, int delta)
		{
			if (node == null)
				return;

			if (node is EmptyForAppendTreeTableNode)
				return;

			ITreeTableNode parent = node.Parent;
			int nIndex = this.GetNodeIndex(node);
			if (nIndex < 0)
				return;

			int newIndex = nIndex + delta;

			if (parent != null)
			{
				PopupMenuTreeTableNode pmtt = parent as PopupMenuTreeTableNode;
				if (pmtt != null)
				{
					pmtt.RemoveChildAt(nIndex);
					this.RaiseRemoved(new TreeTableModelEventArgs(parent, nIndex, node));
					pmtt.InsertChild(newIndex, node);
					this.RaiseInserted(new TreeTableModelEventArgs(parent, newIndex, node));
				}
				else
				{
					return;
				}
			}				 
			else
			{
				this.UnderlyingModel.RemoveRootNode(nIndex);
				this.UnderlyingModel.InsertRootNode(newIndex, node);
			}

			if (parent != null)
			{
				PopupMenuTreeTableNode pmtt = parent as PopupMenuTreeTableNode;
				if (pmtt != null)
				{
					// The item is taken out before the target is mapped, so the target index is
					// computed on the shortened list, as the row insert is. Example: with items
					// [A, Slot, B, C], moving C up from row 2 removes index 3, row 1 maps to index
					// 2, and the result is [A, Slot, C, B].
					int nItemIndex = GetItemIndex(pmtt.Item.Items, nIndex);
					IMenuItemBase item = pmtt.Item.Items[nItemIndex];
					pmtt.Item.Items.RemoveAt(nItemIndex);
					pmtt.Item.Items.Insert(GetItemIndex(pmtt.Item.Items, newIndex), item);
				}	
			}					
			else
			{
				int nItemIndex = GetItemIndex(_menuStructure.Items, nIndex);
				IMenuItemBase item = _menuStructure.Items[nItemIndex];
				_menuStructure.Items.RemoveAt(nItemIndex);
				_menuStructure.Items.Insert(GetItemIndex(_menuStructure.Items, newIndex), item);
			}
		}

		#endregion

	}
}
