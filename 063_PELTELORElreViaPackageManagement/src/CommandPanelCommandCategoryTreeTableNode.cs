/*
 * A read-only leaf node for one command category in the categories tree-table, holding the
 * category and its GUID. It reports no children and no parent, and returns the category text with
 * '&' removed for any column. Edits and child operations throw.
 */
namespace PELTELOR.ElreVia.PackageManagement
{
	using System;

	using PELTELOR.ElreVia.Controls.Controls;

	using PELTELOR.ElreVia.Core.Commands;
	using PELTELOR.ElreVia.Core.Components;


	internal class CommandPanelCommandCategoryTreeTableNode : ITreeTableNode
	{
		private Guid _commandCategoryGuid;
		private ICommandCategory _commandCategory;

		internal CommandPanelCommandCategoryTreeTableNode(Guid commandCategoryGuid, ICommandCategory commandCategory)
		{
			// A null category is rejected here because GetText dereferences it every time the node
			// is displayed or sorted.
			if (commandCategory == null)
				throw new ArgumentNullException("commandCategory");

			_commandCategoryGuid = commandCategoryGuid;
			_commandCategory = commandCategory;
		}

		internal string GetText()
		{
			// Removes every '&', so "Fi&le" shows as "File".
			return _commandCategory.Text.Replace("&", "");
		}

		internal Guid CommandCategoryGuid
		{
			get
			{
				return _commandCategoryGuid;
			}
		}

		#region ITreeTableNode

		public int ChildCount
		{
			get
			{
				return 0;
			}
		}

		public ITreeTableNode GetChild(int nIndex)
		{
			// The node has no children, so any index is out of range.
			throw new ArgumentOutOfRangeException("nIndex");
		}

		public int GetIndex(ITreeTableNode node)
		{
			return -1;
		}

		/// <summary>
		/// nColumnIndex is ignored; the model defines only one column.
		/// </summary>
		public object GetValue(int nColumnIndex)
		{
			return this.GetText();
		}

		public bool HasChildren
		{
			get
			{
				return false;
			}
		}

		public bool IsEditable(int nColumnIndex)
		{
			return false;
		}

		public ITreeTableNode Parent
		{
			get
			{
				return null;
			}
		}

		public void SetValue(int nColumnIndex, object value)
		{
			// Matches IsEditable returning false; a call made anyway throws.
			throw new InvalidOperationException("This node is read-only.");
		}

		public void SwapChildren(int nIndex1, int nIndex2)
		{
			throw new ArgumentOutOfRangeException("nIndex1");
		}
		#endregion
	}
}
