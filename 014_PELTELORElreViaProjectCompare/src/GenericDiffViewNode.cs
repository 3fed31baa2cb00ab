/*
 * Represents one row of the diff tree: an optional left and right XML node plus the difference
 * state, with child rows kept in a list. Each child stores its own position, which AddChildNode
 * and SwapChildren keep current and which sibling lookups and GetIndex read directly. GetValue
 * turns the state into display data for each column, and the node refuses edits.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Utilities;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.ProjectCompare
{
	internal class GenericDiffViewNode : ITreeTableNode
	{
		#region Fields

		private readonly GenericDiffViewNode	_parent;

		private readonly LList<GenericDiffViewNode>	_childNodes = new LList<GenericDiffViewNode>();

		private readonly XmlNode				_leftNode;
		private readonly XmlNode				_rightNode;
		private readonly DiffState				_diffState;
		/// <summary>
		/// Not readonly, because adding or swapping children rewrites it.
		/// </summary>
		private int								_nIndexInParent;

		#endregion

		#region Constructors

		internal GenericDiffViewNode(GenericDiffViewNode parent, XmlNode leftNode, XmlNode rightNode, DiffState diffState, int nIndexInParent)
		{
			_parent = parent;

			_leftNode = leftNode;
			_rightNode = rightNode;
			_diffState = diffState;

			_nIndexInParent = nIndexInParent;
		}

		#endregion

		#region Internal properties

		internal IEnumerable<GenericDiffViewNode> ChildNodes
		{
			get
			{
				return _childNodes;
			}
		}

		internal DiffState DiffState
		{
			get
			{
				return _diffState;
			}
		}

		internal int IndexInParent
		{
			get
			{
				return _nIndexInParent;
			}
		}

		#endregion

		#region ITreeTableNode implementation

		/// <inheritdoc />
		public int ChildCount
		{
			get
			{
				return _childNodes.Count;
			}
		}

		/// <inheritdoc />
		public ITreeTableNode GetChild(int nIndex)
		{
			return _childNodes[nIndex];
		}

		/// <inheritdoc />
		public int GetIndex(ITreeTableNode node)
		{
			if (node is GenericDiffViewNode)
			{
				// The position is read from the given node itself rather than searched for among
				// this node's children.
				return ((GenericDiffViewNode)node)._nIndexInParent;
			}

			return -1;
		}

		/// <inheritdoc />
		public object GetValue(int nColumnIndex)
		{
			// Checks run in the order equal, added, deleted, and anything else is treated as
			// changed. Unchanged rows show both nodes in black on white. Added rows show the left
			// node in green with an empty right cell. Deleted rows show an empty left cell and the
			// right node in blue. Changed rows show both in red. Every row except unchanged ones
			// uses bold on light gray.
			switch (nColumnIndex)
			{
				case 0:	// Left column
					if (Common.IsEqual(_diffState))
					{
						return new GenericDiffViewNodeData(_leftNode, Color.Black, Color.White, FontStyle.Regular);
					}
					if (Common.IsAdded(_diffState))
					{
						return new GenericDiffViewNodeData(_leftNode, Color.Green, Color.LightGray, FontStyle.Bold);
					}
					if (Common.IsDeleted(_diffState))
					{
						return new GenericDiffViewNodeData(null, Color.Blue, Color.LightGray, FontStyle.Bold);
					}
					return new GenericDiffViewNodeData(_leftNode, Color.Red, Color.LightGray, FontStyle.Bold);

				case 1:	// Right column
					if (Common.IsEqual(_diffState))
					{
						return new GenericDiffViewNodeData(_rightNode, Color.Black, Color.White, FontStyle.Regular);
					}
					if (Common.IsAdded(_diffState))
					{
						return new GenericDiffViewNodeData(null, Color.Green, Color.LightGray, FontStyle.Bold);
					}
					if (Common.IsDeleted(_diffState))
					{
						return new GenericDiffViewNodeData(_rightNode, Color.Blue, Color.LightGray, FontStyle.Bold);
					}
					return new GenericDiffViewNodeData(_rightNode, Color.Red, Color.LightGray, FontStyle.Bold);

				default:
					throw new ArgumentOutOfRangeException("nColumnIndex");
			}
		}

		/// <inheritdoc />
		public bool HasChildren
		{
			get
			{
				return _childNodes.Count > 0;
			}
		}

		/// <inheritdoc />
		public bool IsEditable(int nColumnIndex)
		{
			return false;
		}

		/// <inheritdoc />
		public ITreeTableNode Parent
		{
			get
			{
				return _parent;
			}
		}

		/// <inheritdoc />
		public void SetValue(int nColumnIndex, object value)
		{
			// Every edit attempt throws, and IsEditable returns false for all columns.
			throw new InvalidOperationException("This node is read-only.");
		}

		#endregion

		#region Other public methods

		/// <inheritdoc />
		public void SwapChildren(int nIndex1, int nIndex2)
		{
			GenericDiffViewNode tmp = _childNodes[nIndex1];
			_childNodes[nIndex1] = _childNodes[nIndex2];
			_childNodes[nIndex2] = tmp;

			// Both moved children get their new positions, so GetIndex and sibling navigation stay
			// consistent.
			_childNodes[nIndex1]._nIndexInParent = nIndex1;
			_childNodes[nIndex2]._nIndexInParent = nIndex2;
		}

		/// <summary>
		/// Adds a child node to the list of child nodes.
		/// </summary>
		internal void AddChildNode(GenericDiffViewNode childNode)
		{
			if (childNode == null)
			{
				throw new ArgumentNullException("childNode");
			}

			_childNodes.Add(childNode);
			// The position set here overrides the index given to the constructor.
			childNode._nIndexInParent = _childNodes.Count - 1;
		}

		#endregion
	}
}
