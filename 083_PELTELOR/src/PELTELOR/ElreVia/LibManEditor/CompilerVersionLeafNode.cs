/*
 * A read-only leaf row in the tree that shows one library profile entry's compiler version text
 * and its resolution, and sits under a PlaceholderRootNode. Its column 0 text comes from the
 * entry's compiler version range when the entry has one, and otherwise from its single compiler
 * version. The entry is exposed through IProfileEntryNode so the dialog can map a selected row
 * back to its entry.
 */
using System;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.LibManObject;

namespace PELTELOR.ElreVia.LibManEditor
{
	/// <summary>
	/// A tree leaf node corresponding to a compiler version
	/// </summary>
	class CompilerVersionLeafNode : IProfileEntryNode, ITreeTableNode
	{
		private PlaceholderRootNode _parent;
		private LibManObject.ILibraryProfileEntry _entry;


		#region Constructor

		internal CompilerVersionLeafNode(PlaceholderRootNode parent, LibManObject.ILibraryProfileEntry entry)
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
				{
					ICompilerVersionRange compilerVersionRange;
					// Entries implementing ILibraryProfileEntry2 supply a full range. Older
					// entries get their single version wrapped in SingleCompilerVersion.
					if (_entry is ILibraryProfileEntry2)
					{
						compilerVersionRange = ((ILibraryProfileEntry2)_entry).CompilerVersionRange;
					}
					else
					{
						if (_entry.CompilerVersion != null)
						{
							compilerVersionRange = new SingleCompilerVersion(_entry.CompilerVersion);
						}
						else
						{
							// SingleCompilerVersion rejects null, so a missing version is replaced
							// by Common.NULL_VERSION before wrapping.
							compilerVersionRange = new SingleCompilerVersion(Common.NULL_VERSION);
						}
					}

					string text = compilerVersionRange.ToString();
					// A range whose text is empty is shown as independent of compiler version. Any
					// other text is placed into the compiler-version label format.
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
			// Rows in this dialog are display-only; IsEditable returns false for every column.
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
