/*
 * Supplies the read-only tree table for a library's dependencies: one root node per direct
 * dependency, each building its own subtree, sorted by display name. The columns are added in the
 * order Title, Version, Company, which matches the column indices 0, 1 and 2 that the nodes use in
 * GetValue.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.LibManEditor
{
    internal class ManagedLibraryDepModel : AbstractTreeTableModel
    {
        public ManagedLibraryDepModel(IManagedLibrary managedLibrary)
        {
            if (managedLibrary == null)
            {
                throw new ArgumentNullException("managedLibrary");
            }
            const bool bEditable = false;
            UnderlyingModel.AddColumn("Title", HorizontalAlignment.Left, IconLabelTreeTableViewRenderer.NormalString, IconTextBoxTreeTableViewEditor.TextBox, bEditable);
            UnderlyingModel.AddColumn("Version", HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, bEditable);
            UnderlyingModel.AddColumn("Company", HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, bEditable);

            // Only a debug build asserts this; a null array would throw in the foreach below.
            string[] deps = managedLibrary.Dependencies;
            Debug.Assert(deps != null);
            foreach (string dep in deps)
            {
                ManagedLibraryDepNode node = new ManagedLibraryDepNode(null, dep);
                UnderlyingModel.AddRootNode(node);
            }

            Sort(null, true, ManagedLibraryDepNodeComparer.Singleton);
        }
    }

    internal class ManagedLibraryDepNodeComparer : System.Collections.IComparer
    {
        public static readonly System.Collections.IComparer Singleton = new ManagedLibraryDepNodeComparer();
        /// <summary>
        /// Orders case-insensitively by the trimmed display name; any object that is not a
        /// ManagedLibraryDepNode throws InvalidCastException.
        /// </summary>
        public int Compare(Object x, Object y)
        {
            ManagedLibraryDepNode xnode = (ManagedLibraryDepNode)x;
            ManagedLibraryDepNode ynode = (ManagedLibraryDepNode)y;

            return String.Compare(xnode.DisplayName, ynode.DisplayName, StringComparison.OrdinalIgnoreCase);
        }
    }
}
