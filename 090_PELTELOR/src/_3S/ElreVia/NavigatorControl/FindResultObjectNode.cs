/*
 * Wraps one ObjectNode as a read-only leaf row for the search results. It has no parent or
 * children and refuses edits. It shows the wrapped node's name next to a path built from its
 * ancestors.
 */
using System;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.NavigatorControl
{
	internal class FindResultObjectNode: ITreeTableNode
	{
		private const int COLUMNINDEX_NAME = 0;
		private const int COLUMNINDEX_PATH = 1;

		public FindResultObjectNode(ObjectNode objectNode)
		{
			if (objectNode == null)
			{
				throw new ArgumentNullException("objectNode");
			}
			_objectNode = objectNode;
		}

		#region ITreeTableNode Members

		public bool HasChildren
		{
			get { return false; }
		}

		public int ChildCount
		{
			get { return 0; }
		}

		/// <summary>
		/// Column 0 is passed through to the wrapped node, column 1 is computed here, and any other
		/// index throws ArgumentOutOfRangeException.
		/// </summary>
		public object GetValue(int nColumnIndex)
		{
			switch (nColumnIndex)
			{
				case COLUMNINDEX_NAME: return _objectNode.GetValue(COLUMNINDEX_NAME);
				case COLUMNINDEX_PATH: return GetPath(_objectNode);
				default: throw new ArgumentOutOfRangeException("nColumnIndex");
			}
		}

		public void SetValue(int nColumnIndex, object value)
		{
			throw new InvalidOperationException("The node is read-only.");
		}

		public int GetIndex(ITreeTableNode node)
		{
			return -1;
		}

		public void SwapChildren(int nIndex1, int nIndex2)
		{
		}

		public ITreeTableNode GetChild(int nIndex)
		{
			return null;
		}

		public bool IsEditable(int nColumnIndex)
		{
			return false;
		}

		public ITreeTableNode Parent
		{
			get { return null; }
		}

		#endregion

		public Guid ObjectGuid
		{
			get { return _objectNode.ObjectGuid; }
		}

		public ObjectNode ObjectNode
		{
			get { return _objectNode; }
		}

		/// <summary>
		/// Prepends each ancestor's OrgName, joined by ": ", and leaves out the node itself.
		/// Example: C under B under top-level A gives "B" and then "A: B". A top-level node gives
		/// an empty string.
		/// </summary>
		private static string GetPath(ObjectNode node)
		{
			System.Diagnostics.Debug.Assert(node != null);

			string path = string.Empty;
			while (node.ObjectNodeParent != null)
			{
				if (path.Length == 0)
				{
					path = node.ObjectNodeParent.OrgName;
				}
				else
				{
					path = string.Format("{0}: {1}", node.ObjectNodeParent.OrgName, path);
				}
				node = node.ObjectNodeParent;
			}

			return path;
		}

		private ObjectNode _objectNode;
	}
}
