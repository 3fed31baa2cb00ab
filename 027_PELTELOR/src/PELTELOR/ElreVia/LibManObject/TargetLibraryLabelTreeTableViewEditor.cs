/*
 * Edits the target column through a modal dialog instead of an in-place control: BeginEdit shows
 * the dialog and then hands the view a zero-sized text box whose Tag carries the chosen value, and
 * AcceptEdit returns that Tag.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;


namespace PELTELOR.ElreVia.LibManObject
{
    internal class TargetLibraryLabelTreeTableViewEditor : ITreeTableViewEditor
    {
        #region ITreeTableViewEditor Members

        /// <summary>
        /// Returns the value BeginEdit stored in Tag, not any text typed into the box.
        /// </summary>
        public object AcceptEdit(TreeTableViewNode node, Control control)
        {
            return control.Tag;
        }

        public Control BeginEdit(TreeTableViewNode node, int nColumnIndex, char cImmediate, ref bool bEditComplete)
        {
            if (node == null)
                throw new ArgumentNullException("node");
            TreeTableView view = node.View;
            if (view == null)
                throw new ArgumentException("The node is not associated with a view.");

            // On cancel the cell's current value is kept, so accepting the edit writes back the
            // same target.
            object newValue;
            TargetLibraryLabelTreeTableViewEditorDialog dialog = new TargetLibraryLabelTreeTableViewEditorDialog();
            if (dialog.ShowDialog(view) == DialogResult.OK)
            {
                newValue = dialog.Result;
            }
            else
            {
                newValue = node.CellValues[nColumnIndex];
            }
            // Disposed explicitly, since a form shown with ShowDialog is not disposed when it
            // closes.
            dialog.Dispose();

            TextBox popupRenderer = new TextBox();
            // Empty bounds keep the box from showing; setting bEditComplete marks the edit as
            // already finished.
            popupRenderer.Bounds = Rectangle.Empty;
            popupRenderer.Tag = newValue;
            bEditComplete = true;
            return popupRenderer;
        }

        /// <summary>
        /// Editing never starts from a single click.
        /// </summary>
        public bool OneClickEdit(TreeTableViewNode node, int nColumnIndex)
        {
            return false;
        }

        #endregion
    }
}
