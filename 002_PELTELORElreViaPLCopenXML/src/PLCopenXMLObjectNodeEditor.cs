/*
 * Edits a node cell in a text box. BeginEdit fills the box with the cell's text and keeps the
 * original data in the control's Tag. AcceptEdit rebuilds the data from that Tag with the edited
 * text, keeping the image and check flags.
 */
using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.PLCopenXML
{
    internal class PLCopenXMLObjectNodeEditor : TextBoxTreeTableViewEditor
    {
        public static readonly PLCopenXMLObjectNodeEditor Singleton = new PLCopenXMLObjectNodeEditor();

        public override Control BeginEdit(TreeTableViewNode node, int nColumnIndex, char cImmediate, ref bool bEditComplete)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            // The cell must hold PLCopenXMLObjectNodeData, because data.Text is read without a
            // null check.
            PLCopenXMLObjectNodeData data = node.CellValues[nColumnIndex] as PLCopenXMLObjectNodeData;
            Control control = base.BeginEdit(node, nColumnIndex, cImmediate, ref bEditComplete);
            control.Text = data.Text;
            // The Tag carries the data to AcceptEdit, which rejects a control without it.
            control.Tag = data;
            return control;
        }

        public override object AcceptEdit(TreeTableViewNode node, Control control)
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }
            if (!(control.Tag is PLCopenXMLObjectNodeData))
            {
                throw new ArgumentException("Control does not have a valid tag.");
            }
            PLCopenXMLObjectNodeData data = (PLCopenXMLObjectNodeData)control.Tag;
            // Returns a new object instead of changing the original.
            return new PLCopenXMLObjectNodeData(data.Image, control.Text, data.Checked, data.Checkable);
        }
    }
}
