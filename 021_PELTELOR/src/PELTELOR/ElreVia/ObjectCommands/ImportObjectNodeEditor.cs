using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.ObjectCommands
{
    /// <summary>
    /// Provides an implementation of a tree table view editor for ImportObjectNode objects.
    /// </summary>
    internal class ImportObjectNodeEditor : TextBoxTreeTableViewEditor
    {
        /// <summary>
        /// The only instance of this class.
        /// This instance is used to create single line text editors.
        /// </summary>
        public static readonly ImportObjectNodeEditor Singleton = new ImportObjectNodeEditor();

        /// <summary>
        /// The current data object is kept in Tag so that AcceptEdit can carry over the image and
        /// the checked state.
        /// </summary>
        public override Control BeginEdit(TreeTableViewNode node, int nColumnIndex, char cImmediate, ref bool bEditComplete)
        {
            if (node == null)
                throw new ArgumentNullException("node");

            ImportObjectNodeData nodeData = node.CellValues[nColumnIndex] as ImportObjectNodeData;

            Control control = base.BeginEdit(node, nColumnIndex, cImmediate, ref bEditComplete);
            control.Text = nodeData.Text;
            control.Tag = nodeData;

            return control;
        }

        public override object AcceptEdit(TreeTableViewNode node, Control control)
        {
            if (control == null)
                throw new ArgumentNullException("control");
            if (!(control.Tag is ImportObjectNodeData))
                throw new ArgumentException("Control does not have a valid tag.");

            ImportObjectNodeData oldObjectNodeData = (ImportObjectNodeData)control.Tag;

            // Only the text is taken from the editor. Image and checked state come from the data
            // stored at BeginEdit.
            return new ImportObjectNodeData(oldObjectNodeData.Image, control.Text, oldObjectNodeData.Checked);

        }
    }
}
