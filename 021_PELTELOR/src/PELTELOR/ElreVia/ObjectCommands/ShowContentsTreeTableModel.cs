/*
 * Tree model for ShowContentsDialog that shows every entry of an import stream, independent of any
 * selected target object.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.ObjectCommands
{
	internal class ShowContentsTreeTableModel : AbstractImportObjectsModel
	{
		internal ShowContentsTreeTableModel(int projectHandle, System.Collections.Generic.IEnumerable<IPSObjectStreamEntry> entries) 
			: base(projectHandle, entries, false)
		{
			// Top-level entries become root nodes and are sorted once with the shared comparer.
			foreach (IPSObjectStreamEntry entry in GetAllChildEntries(null))
			{
				ImportObjectNode newNode = new ImportObjectNode(null, entry, this);
				UnderlyingModel.AddRootNode(newNode);
			}
			Sort(null, true, AbstractImportObjectsModel.Comparer.Singleton);
		}

		/// <summary>
		/// Ignores selectedMetaObject and returns all children of the node's entry.
		/// </summary>
		internal override System.Collections.Generic.IEnumerable<IPSObjectStreamEntry> GetChildEntries(ImportObjectNode node, IMetaObject selectedMetaObject)
		{
			return GetAllChildEntries(node.Entry);
		}

	}
}
