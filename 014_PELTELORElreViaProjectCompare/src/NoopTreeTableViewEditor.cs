/*
 * Supplies a tree-table editor that never edits: BeginEdit and AcceptEdit return null and
 * OneClickEdit returns false, shared as one static instance so a column can have an editor that
 * allows no changes.
 */
using PELTELOR.ElreVia.Controls.Controls;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.ProjectCompare
{
    class NoopTreeTableViewEditor : ITreeTableViewEditor
    {
        internal static readonly NoopTreeTableViewEditor Singleton = new NoopTreeTableViewEditor();
        public object AcceptEdit(TreeTableViewNode node, Control control)
        {
            return null;
        }

        public Control BeginEdit(TreeTableViewNode node, int nColumnIndex, char cImmediate, ref bool bEditComplete)
        {
            return null;
        }

        public bool OneClickEdit(TreeTableViewNode node, int nColumnIndex)
        {
            return false;
        }
    }
}
