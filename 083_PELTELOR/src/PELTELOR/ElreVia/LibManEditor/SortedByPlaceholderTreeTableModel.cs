using System;
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.LibManObject;

namespace PELTELOR.ElreVia.LibManEditor
{
	/// <summary>
	/// A hierarchical tree showing the entries in the library profile sorted by placeholder name.
	/// </summary>
	/// <remarks>This means that all the entries for a particular placeholder name, FS for example, are put one after another
	/// regardless of their respective compiler versions.
	/// Each placeholder name has its own root node in the tree. Inside the root node are the various compiler version-specific
	/// leaf nodes.
	/// Note that this same type of tree is used whether the compiler version information in the library profile is expressed as
	/// version ranges or not.</remarks>
	class SortedByPlaceholderTreeTableModel : BaseTreeTableModel
	{
		/// <summary>
		/// The column order must match the indices that the node GetValue methods switch on: 0 for
		/// the placeholder or version, 1 for the resolution. Refresh runs here so a new model is
		/// populated from the start.
		/// </summary>
		internal SortedByPlaceholderTreeTableModel()
		{
			this.UnderlyingModel.AddColumn(Strings.PlaceholderCompilerVersion, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
			this.UnderlyingModel.AddColumn(Strings.Resolution, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
			this.Refresh();
		}

		internal void Refresh()
		{
			// Clearing both the roots and the map keeps FindNode in step with what is displayed.
			this.UnderlyingModel.ClearRootNodes();
			this._nodes.Clear();

			// Without a profile manager, the tree stays empty instead of throwing.
			if ((Common.ManagedLibraryMgr as IManagedLibraryManager5) == null)
			{
				return; // Can't do anything
			}

			ILibraryProfileManager libraryProfileMgr = ((IManagedLibraryManager5)Common.ManagedLibraryMgr).LibraryProfileMgr;
			if (libraryProfileMgr == null)
			{
				return; // Can't do anything
			}

			// One root is created per distinct placeholder name, in order of first appearance. All
			// entries for a name are gathered when the name is first seen. For example, entries A,
			// B, A give root A with 2 leaves, then root B.
			Utilities.LHashSet<string> usedPlaceholderNames = new Utilities.LHashSet<string>();
			foreach (ILibraryProfileEntry entry in libraryProfileMgr.GetEntries())
			{
				if (!usedPlaceholderNames.Contains(entry.PlaceholderName))
				{
					usedPlaceholderNames.Add(entry.PlaceholderName);

					PlaceholderRootNode rootNode = new PlaceholderRootNode(entry.PlaceholderName);
					Utilities.LList<CompilerVersionLeafNode> childNodes = new Utilities.LList<CompilerVersionLeafNode>();
					foreach (ILibraryProfileEntry placeholderEntry in libraryProfileMgr.GetEntries(entry.PlaceholderName))
					{
						CompilerVersionLeafNode childNode = new CompilerVersionLeafNode(rootNode, placeholderEntry);
						childNodes.Add(childNode);
						// The indexer overwrites, so an entry that appears twice maps to its last
						// node.
						this._nodes[placeholderEntry] = childNode;
					}
					rootNode.SetChildNodes(childNodes.ToArray());

					this.UnderlyingModel.AddRootNode(rootNode);
				}
			}
		}
	}
}
