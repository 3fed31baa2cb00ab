using PELTELOR.ElreVia.Controls.Controls;
using System.Windows.Forms;
using PELTELOR.ElreVia.LibManObject;

namespace PELTELOR.ElreVia.LibManEditor
{
	/// <summary>
	/// A hierarchical tree showing the entries in the library profile sorted by compiler version.
	/// </summary>
	/// <remarks>This means that all the entries for a particular compiler version are put one after another
	/// regardless of their respective placeholder names.
	/// Each compiler version has its own root node in the tree. Inside the root node are the various placeholder-specific
	/// leaf nodes.</remarks>
	class SortedByCompilerVersionTreeTableModel : BaseTreeTableModel
	{
		internal SortedByCompilerVersionTreeTableModel()
		{
			// Column 0 shows the compiler version or placeholder, and column 1 the resolution,
			// matching the node GetValue methods.
			this.UnderlyingModel.AddColumn(Strings.CompilerVersionPlaceholder, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
			this.UnderlyingModel.AddColumn(Strings.Resolution, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
			this.Refresh();
		}

		internal void Refresh()
		{
			this.UnderlyingModel.ClearRootNodes();
			this._nodes.Clear();

			IManagedLibraryManager5 managedLibraryMgr5 = Common.ManagedLibraryMgr as IManagedLibraryManager5;
			ILibraryProfileManager libraryProfileMgr = (managedLibraryMgr5 != null) ? managedLibraryMgr5.LibraryProfileMgr : null;
			if (libraryProfileMgr == null)
			{
				return; // Can't do anything
			}

			// Roots are keyed by range equality, so entries with the same single version share one
			// root. Ranges from ILibraryProfileEntry2 group only when their own Equals says they
			// match. Roots appear in order of first occurrence.
			Utilities.LDictionary<ICompilerVersionRange, CompilerVersionRootNode> rootNodes = new Utilities.LDictionary<ICompilerVersionRange, CompilerVersionRootNode>();
			foreach (ILibraryProfileEntry entry in libraryProfileMgr.GetEntries())
			{
				ICompilerVersionRange compilerVersionRange;
				if (entry is ILibraryProfileEntry2)
				{
					compilerVersionRange = ((ILibraryProfileEntry2)entry).CompilerVersionRange;
				}
				else
				{
					// A null version is mapped to NULL_VERSION because SingleCompilerVersion
					// rejects null. Those entries still get a root.
					if (entry.CompilerVersion != null)
					{
						compilerVersionRange = new SingleCompilerVersion(entry.CompilerVersion);
					}
					else
					{
						compilerVersionRange = new SingleCompilerVersion(Common.NULL_VERSION);
					}
				}

				CompilerVersionRootNode rootNode;
				rootNodes.TryGetValue(compilerVersionRange, out rootNode);
				if (rootNode == null)
				{
					rootNode = new CompilerVersionRootNode(compilerVersionRange);
					rootNodes[compilerVersionRange] = rootNode;
					// A root is added to the model only once, on creation. Later entries with the
					// same range only append leaves.
					this.UnderlyingModel.AddRootNode(rootNode);
				}

				PlaceholderLeafNode leafNode = new PlaceholderLeafNode(rootNode, entry);
				rootNode.AddChildNode(leafNode);
				this._nodes[entry] = leafNode;
			}
		}
	}
}
