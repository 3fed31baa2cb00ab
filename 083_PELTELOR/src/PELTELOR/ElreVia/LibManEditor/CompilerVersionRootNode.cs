/*
 * A top-level tree row that groups PlaceholderLeafNode rows sharing one compiler version range. It
 * has no parent. Children are appended in arrival order through AddChildNode, and SwapChildren
 * reorders them in place. The range's text is the row label, and the resolution column stays
 * blank.
 */
using System;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.LibManEditor
{
	/// <summary>
	/// The tree root node corresponding to a certain compiler version range.
	/// </summary>
	class CompilerVersionRootNode : ITreeTableNode
	{
		private ICompilerVersionRange _compilerVersionRange;
		private LList<PlaceholderLeafNode> _childNodes = new LList<PlaceholderLeafNode>();


		#region Constructor

		internal CompilerVersionRootNode(ICompilerVersionRange compilerVersionRange)
		{
			if (compilerVersionRange == null)
			{
				// The range is required up front because GetValue calls ToString on it for every
				// repaint of column 0.
				throw new ArgumentNullException("compilerVersionRange");
			}

			_compilerVersionRange = compilerVersionRange;
		}

		#endregion


		#region Methods

		internal void AddChildNode(PlaceholderLeafNode childNode)
		{
			_childNodes.Add(childNode);
		}

		#endregion


		#region ITreeTableNode implementation

		public int ChildCount
		{
			get { return _childNodes.Count; }
		}

		public ITreeTableNode GetChild(int nIndex)
		{
			// Indexes straight into the list, with no range check of its own.
			return _childNodes[nIndex];
		}

		public int GetIndex(ITreeTableNode node)
		{
			// The list holds only PlaceholderLeafNode, so any other node type is reported as not a
			// child without searching.
			if (!(node is PlaceholderLeafNode))
			{
				return -1;
			}

			return _childNodes.IndexOf((PlaceholderLeafNode)node);
		}

		public object GetValue(int nColumnIndex)
		{
			switch (nColumnIndex)
			{
				case 0:
				{
					string text = _compilerVersionRange.ToString();
					if (string.IsNullOrEmpty(text))
					{
						return Strings.IndependentOfCompilerVersion;
					}
					else
					{
						return string.Format(Strings.CompilerVersionColon, text);
					}
				}

				case 1:
					// Group rows carry no resolution; only the leaf rows do.
					return string.Empty;

				default:
					throw new ArgumentOutOfRangeException("nColumnIndex");
			}
		}

		public bool HasChildren
		{
			get { return (_childNodes.Count > 0); }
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
			// An in-place swap of two positions. Both indices must be valid list positions.
			PlaceholderLeafNode temp = _childNodes[nIndex1];
			_childNodes[nIndex1] = _childNodes[nIndex2];
			_childNodes[nIndex2] = temp;
		}

		#endregion
	}
}
