using System.Collections.Generic;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.LibManEditor
{
	/// <summary>
	/// Provides OO methods for handling library profile-related tree models.
	/// </summary>
	abstract class BaseTreeTableModel : AbstractTreeTableModel
	{
		#region Internals

		/// <summary>
		/// Dictionary used to keep track of the tree node created for each library profile entry.
		/// </summary>
		protected Utilities.LDictionary<LibManObject.ILibraryProfileEntry, ITreeTableNode> _nodes = new Utilities.LDictionary<LibManObject.ILibraryProfileEntry, ITreeTableNode>();

		#endregion


		#region Methods

		/// <summary>
		/// Searches through <see cref="_nodes"/> trying to find the tree model node corresponding to the entry.
		/// </summary>
		/// <remarks>If the tree model is up to date with the library manager, this method should never fail.</remarks>
		/// <returns>The tree model node corresponding to the given library profile entry, or <see langword="null"/> if no tree node was found.</returns>
		internal ITreeTableNode FindNode(LibManObject.ILibraryProfileEntry entry)
		{
			// When the entry is not in the map, node stays null and null is returned instead of an
			// exception. This happens, for example, when the model was built before the entry
			// existed.
			ITreeTableNode node;
			_nodes.TryGetValue(entry, out node);
			return node;
		}

		#endregion
	}
}
