/*
 * Turns off in-place editing for the diff view's columns: no edit control is ever created, edits
 * produce no value, and a single click never starts an edit.
 */
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls.Controls;


namespace PELTELOR.ElreVia.LibManEditor
{
    class NoopTreeTableViewEditor : ITreeTableViewEditor
    {
        internal static readonly NoopTreeTableViewEditor Singleton = new NoopTreeTableViewEditor();

        #region ITreeTableViewEditor Members

        public object AcceptEdit(TreeTableViewNode node, Control control)
        {
			return null;
        }

        /// <summary>
        /// Returning null leaves the view with no edit control to show, so no edit session begins.
        /// </summary>
        public Control BeginEdit(TreeTableViewNode node, int nColumnIndex, char cImmediate, ref bool bEditComplete)
        {
			return null;
        }

        public bool OneClickEdit(TreeTableViewNode node, int nColumnIndex)
        {
            return false;
        }

        #endregion
    }
}
