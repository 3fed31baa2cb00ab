/*
 * A read-only leaf row under a CompilerVersionRootNode that shows one entry's placeholder name and
 * its resolution. Through IProfileEntryNode it maps a selected row back to the entry for export
 * and reselection.
 */
using System;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.LibManEditor
{
	/// <summary>
	/// A tree leaf node corresponding to a placeholder name.
	/// </summary>
	class PlaceholderLeafNode : IProfileEntryNode, ITreeTableNode
	{
		private CompilerVersionRootNode _parent;
		private LibManObject.ILibraryProfileEntry _entry;


		#region Constructor

		internal PlaceholderLeafNode(CompilerVersionRootNode parent, LibManObject.ILibraryProfileEntry entry)
		{
			_parent = parent;
			_entry = entry;
		}

		#endregion


		#region ITreeTableNode Members

		public int ChildCount
		{
			get { return 0; }
		}

		public ITreeTableNode GetChild(int nIndex)
		{
			// A leaf has no children, so every index is out of range.
			throw new ArgumentOutOfRangeException("nIndex");
		}

		public int GetIndex(ITreeTableNode node)
		{
			return -1;
		}

		public object GetValue(int nColumnIndex)
		{
			switch (nColumnIndex)
			{
				case 0:
					// The placeholder name is shown here because the parent row already shows the
					// compiler version.
					return string.Format(Strings.PlaceholderColon, _entry.PlaceholderName);

				case 1:
					return _entry.Resolution;

				default:
					throw new ArgumentOutOfRangeException("nColumnIndex");
			}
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
			get { return _parent; }
		}

		public void SetValue(int nColumnIndex, object value)
		{
			// Rows are display-only; IsEditable returns false for every column.
			throw new InvalidOperationException("This node is read-only.");
		}

		public void SwapChildren(int nIndex1, int nIndex2)
		{
			throw new ArgumentOutOfRangeException("nIndex1");
		}

		#endregion



		#region IProfileEntryNode Members

		public LibManObject.ILibraryProfileEntry Entry
		{
			get { return _entry; }
		}

		#endregion
	}
}
