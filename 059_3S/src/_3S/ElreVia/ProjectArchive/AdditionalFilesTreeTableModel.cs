/*
 * Keeps a flat, one-column tree-table list of extra file paths, with one leaf root node for each
 * distinct path. AddFiles reuses the node already registered for a path or creates, adds and
 * registers a new one, then re-sorts all roots by path ignoring case. RemoveFiles takes nodes out
 * of both the tree and the path lookup, so the two stay in step and Files, which reports the
 * lookup's keys, matches what is shown. The nodes expose only column 0 and refuse edits and child
 * access.
 */
namespace PELTELOR.ElreVia.ProjectArchive
{
	using System;

	using PELTELOR.ElreVia.Controls.Controls;
	using PELTELOR.ElreVia.Utilities;

	internal class AdditionalFilesTreeTableModel : DefaultTreeTableModel
	{
		internal AdditionalFilesTreeTableModel()
		{
			this.AddColumn(
				String.Empty,
				System.Windows.Forms.HorizontalAlignment.Left,
				LabelTreeTableViewRenderer.PathString,
				TextBoxTreeTableViewEditor.TextBox,
				false);
		}

		/// <summary>
		/// Returns one node per input entry in input order, duplicates included: for ["b", "a",
		/// "b"] with nothing registered, the first "b" creates a node, "a" creates one, and the
		/// second "b" finds the first node, giving [nodeB, nodeA, nodeB] while only two roots
		/// exist.
		/// </summary>
		internal System.Collections.Generic.IEnumerable<ITreeTableNode> AddFiles(System.Collections.Generic.IEnumerable<string> files)
		{
			LList<ITreeTableNode> ret = new LList<ITreeTableNode>();

			foreach (string file in files)
			{
				if (_nodes.ContainsKey(file))
				{
					ret.Add(_nodes[file]);
				}
				else
				{
					// New node required.
					AdditionalFileTreeTableNode node = new AdditionalFileTreeTableNode(file);
					AddRootNode(node);

					_nodes[file] = node;
					ret.Add(node);
				}
			}

			// Sort by file name
			this.Sort(Sentinel, true, AdditionalFileTreeTableNode.Comparer.Singleton);
			return ret;
		}

		internal void RemoveFiles(System.Collections.Generic.IEnumerable<ITreeTableNode> nodes)
		{
			foreach (ITreeTableNode node in nodes)
			{
				// Nodes of any other type are skipped and left in the tree.
				if (node is AdditionalFileTreeTableNode)
				{
					RemoveRootNode(node);
					_nodes.Remove(((AdditionalFileTreeTableNode)node).File);
				}
			}
		}

		internal System.Collections.Generic.IEnumerable<string> Files
		{
			get
			{
				return _nodes.Keys;
			}
		}

		/// <summary>
		/// Maps each path string passed to AddFiles to its root node, so a repeated add returns the
		/// existing node instead of a second row.
		/// </summary>
		private LDictionary<string, ITreeTableNode> _nodes = new LDictionary<string, ITreeTableNode>();
	}
	
	internal class AdditionalFileTreeTableNode : ITreeTableNode
	{
		internal AdditionalFileTreeTableNode(string stFile)
		{
			System.Diagnostics.Debug.Assert(stFile != null);

			_stFile = stFile;
		}

		internal string File
		{
			get
			{
				return _stFile;
			}
		}

		public int ChildCount
		{
			get
			{
				return 0;
			}
		}

		/// <summary>
		/// Leaf node: ChildCount is 0, so any index is out of range.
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
		/// Only column 0 exists and it shows the path; the model adds exactly one column in its
		/// constructor.
		/// </summary>
		public object GetValue(int nColumnIndex)
		{
			if(nColumnIndex == 0)
			{
				return _stFile;
			}
			else
			{
				throw new ArgumentOutOfRangeException("nColumnIndex");
			}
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
			throw new InvalidOperationException("This node is read-only.");
		}

		public void SwapChildren(int nIndex1, int nIndex2)
		{
			throw new ArgumentOutOfRangeException("nIndex1");
		}

		internal class Comparer : System.Collections.IComparer
		{
			internal static readonly System.Collections.IComparer Singleton = new Comparer();

			/// <summary>
			/// Both arguments are cast, so this comparer only works on roots that are all
			/// AdditionalFileTreeTableNode; ordinal ignore-case places "a.txt" before "B.txt".
			/// </summary>
			public int Compare(object x, object y)
			{
				return String.Compare(
					((AdditionalFileTreeTableNode)x).File,
					((AdditionalFileTreeTableNode)y).File,
					StringComparison.OrdinalIgnoreCase);
			}
		}

		private string _stFile;
	}
}
