/*
 * A top-level tree row that groups CompilerVersionLeafNode rows for one placeholder name. It has
 * no parent. Its children are given as a whole array through SetChildNodes, and the row shows the
 * placeholder name with a blank resolution column.
 */
using System;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.LibManEditor
{
	/// <summary>
	/// The tree root node corresponding to a certain placeholder name.
	/// </summary>
	class PlaceholderRootNode : ITreeTableNode
	{
		private string _stPlaceholderName;
		/// <summary>
		/// Starts as an empty array so that ChildCount and HasChildren work before SetChildNodes is
		/// called.
		/// </summary>
		CompilerVersionLeafNode[] _childNodes = new CompilerVersionLeafNode[] { };


		#region Constructor

		internal PlaceholderRootNode(string stPlaceholderName)
		{
			_stPlaceholderName = stPlaceholderName;
		}

		#endregion


		#region Methods

		internal void SetChildNodes(CompilerVersionLeafNode[] childNodes)
		{
			// The array reference is kept as given, so SwapChildren writes into the caller's
			// array.
			_childNodes = childNodes;
		}

		#endregion


		#region ITreeTableNode Members

		public int ChildCount
		{
			get { return _childNodes.Length; }
		}

		public ITreeTableNode GetChild(int nIndex)
		{
			return _childNodes[nIndex];
		}

		public int GetIndex(ITreeTableNode node)
		{
			// Returns -1 for a node that is not in the array.
			return Array.IndexOf(_childNodes, node);
		}

		public object GetValue(int nColumnIndex)
		{
			switch (nColumnIndex)
			{
				case 0:
					return string.Format(Strings.PlaceholderColon, _stPlaceholderName);

				case 1:
					return string.Empty;

				default:
					throw new ArgumentOutOfRangeException("nColumnIndex");
			}
		}

		public bool HasChildren
		{
			get { return (_childNodes.Length > 0); }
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
			// An in-place swap. Both indices must be within the array bounds.
			CompilerVersionLeafNode temp = _childNodes[nIndex1];
			_childNodes[nIndex1] = _childNodes[nIndex2];
			_childNodes[nIndex2] = temp;
		}

		#endregion
	}
}
