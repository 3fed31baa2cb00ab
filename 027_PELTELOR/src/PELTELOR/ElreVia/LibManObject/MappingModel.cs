/*
 * Table model behind the library mapping page: each root row pairs a source library with a target,
 * and the library manager singleton holds the stored mappings. The constructor loads the existing
 * mappings. Each edit or delete updates the manager and then replaces the affected row with a new
 * node instead of changing it. After each change the rows are sorted by source, and a blank row is
 * kept at the end for entering a new mapping.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.LibManObject
{
    internal class MappingModel : AbstractTreeTableModel
    {
        /// <summary>
        /// Column positions follow the order of the two AddColumn calls below and the indices that
        /// MappingNode.GetValue switches on.
        /// </summary>
        public const int COLIDX_SOURCE = 0;
        public const int COLIDX_TARGET = 1;

        public MappingModel()
        {
            string stDialogTitle = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "SelectLibrary");
            string stLibraryFileFilter = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "LibrarySelectionFilter2");
            // The source column is edited with a file picker that uses the localized filter and
            // title.
            this.UnderlyingModel.AddColumn(
                SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "SourceLibrary"),
                HorizontalAlignment.Left,
                new SourceLibraryLabelTreeTableViewRenderer(), 
                new FileTreeTableViewEditor(stLibraryFileFilter, stDialogTitle),
                true
                );
            this.UnderlyingModel.AddColumn(
                SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "TargetLibrary"),
                HorizontalAlignment.Left,
                new TargetLibaryLabelTreeTableViewRenderer(), 
                new TargetLibraryLabelTreeTableViewEditor(),
                true
                );
            // The cast assumes the singleton implements IManagedLibraryManager2; each source's
            // target is read back separately, and a null target is later shown as the ignore
            // entry.
            string[] sources = ((IManagedLibraryManager2)ManagedLibraryManager.Singleton).GetLibraryMappingSources();
            Debug.Assert(sources != null);
            string stTarget;
            foreach (string stSource in sources)
            {
                ((IManagedLibraryManager2)ManagedLibraryManager.Singleton).GetLibraryMappingTarget(stSource, out stTarget);
                MappingNode mappingNode = new MappingNode(this, stSource, stTarget);
                this.UnderlyingModel.AddRootNode(mappingNode);
            }
            SortAndEnsureEmptyLine();
        }

        /// <summary>
        /// Removes the mapping under the old source, then re-adds it under the new source with the
        /// row's current target; a blank or whitespace-only source just drops the row, so clearing
        /// a source deletes its mapping. Editing "a.lib" to "b.lib" on a row targeting "c.lib"
        /// leaves only b.lib mapped to c.lib.
        /// </summary>
        public void SetMappingSource(MappingNode node, string stSource)
        {
            // Remove old mapping:
            ((IManagedLibraryManager2)ManagedLibraryManager.Singleton).RemoveLibraryMappingTarget(node.Source);
            this.UnderlyingModel.RemoveRootNode(node);
            // Start a new mapping:
            if (stSource.Trim().Length > 0)
            {
                ((IManagedLibraryManager2)ManagedLibraryManager.Singleton).SetLibraryMappingTarget(stSource, node.Target);
                this.UnderlyingModel.AddRootNode(new MappingNode(this, stSource, node.Target));
            }
            SortAndEnsureEmptyLine();
        }

        /// <summary>
        /// For a row with a blank source, such as the entry row, only the displayed node changes
        /// and nothing is written to the manager, so a target picked first stays on the row until a
        /// source is entered.
        /// </summary>
        public void SetMappingTarget(MappingNode node, string stTarget)
        {
            if (node.Source.Trim().Length > 0)
            {
                ((IManagedLibraryManager2)ManagedLibraryManager.Singleton).SetLibraryMappingTarget(node.Source, stTarget);
            }
            this.UnderlyingModel.RemoveRootNode(node);
            this.UnderlyingModel.AddRootNode(new MappingNode(this, node.Source, stTarget));
            SortAndEnsureEmptyLine();
        }

        /// <summary>
        /// A null array throws; each node's mapping is removed from the manager and its row
        /// dropped, and the list is re-sorted once at the end.
        /// </summary>
        public void RemoveMappings(MappingNode[] nodes)
        {
            if (nodes == null)
            {
                throw new ArgumentNullException("nodes");
            }
            foreach (MappingNode node in nodes)
            {
                ((IManagedLibraryManager2)ManagedLibraryManager.Singleton).RemoveLibraryMappingTarget(node.Source);
                this.UnderlyingModel.RemoveRootNode(node);
            }
            SortAndEnsureEmptyLine();
        }

        /// <summary>
        /// Sorting puts empty-source rows last, so checking only the final row tells whether a
        /// blank entry row exists; one is added when the list is empty or the last source has text.
        /// </summary>
        private void SortAndEnsureEmptyLine()
        {
			Sort(this.Sentinel, true, Comparer.Singleton);
			// Make sure the model always has at least one empty line
			if (this.UnderlyingModel.Sentinel.ChildCount == 0 || ((MappingNode)this.UnderlyingModel.Sentinel.GetChild(this.UnderlyingModel.Sentinel.ChildCount - 1)).Source.Trim().Length > 0)
			{
				this.UnderlyingModel.AddRootNode(new MappingNode(this, string.Empty, string.Empty));
			}
        }

        /// <summary>
        /// Orders rows by source ignoring case, with empty sources after all others; "b.lib", "",
        /// "A.lib" sorts to "A.lib", "b.lib", "".
        /// </summary>
        private class Comparer : IComparer
        {
            public static readonly IComparer Singleton = new Comparer();

            public int Compare(object x, object y)
            {
                MappingNode nx = (MappingNode)x;
                MappingNode ny = (MappingNode)y;
                if (nx.Source == ny.Source)
                {
                    return 0;
                }
                if (nx.Source.Length == 0)
                {
                    return 1;
                }
                if (ny.Source.Length == 0)
                {
                    return -1;
                }
                return string.Compare(nx.Source, ny.Source, StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
