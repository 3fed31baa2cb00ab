/*
 * Edits IPv4 address cells by placing an IpTextBox over the cell. BeginEdit fills the box with the
 * model node's current cell value, and AcceptEdit returns its text as the result. A single click
 * never starts editing.
 */
using PELTELOR.ElreVia.Controls.Controls;
using System.Windows.Forms;
using PELTELOR.ElreVia.ProfinetIO.Scan;

namespace PELTELOR.ElreVia.ProfinetIO.Scan
{
    /// <summary>
    /// The class that is responsible for rendering and editing of the view cells.
    /// </summary>		
    class IPAddressCellEditor : ITreeTableViewEditor
    {
        #region ITreeTableViewEditor Member

        public object AcceptEdit(TreeTableViewNode node, Control control)
        {
            TextBox ctrl = control as TextBox;
            // IpTextBox derives from TextBox, so its text is returned; any other control gives an
            // empty string.
            if (ctrl != null)
                return ctrl.Text;
            
            return string.Empty;
        }

        public Control BeginEdit(TreeTableViewNode node, int nColumnIndex, char cImmediate, ref bool bEditComplete)
        {
            TreeTableView view = node.View;
            ITreeTableNode modelNode = view.GetModelNode(node);
            object obj = modelNode.GetValue(nColumnIndex);
            
            IpTextBox tb = new IpTextBox();
            tb.BackColor = view.BackColor;
            tb.Font = view.Font;
            tb.ForeColor = view.ForeColor;
            tb.Text = "255.255.255.255";
            ColumnHeader ch = node.View.Columns[nColumnIndex];
            // The column is widened to at least the editor's width before the cell bounds are
            // read, so the editor gets the widened cell.
            if (ch.Width < tb.Width)
                ch.Width = tb.Width;
            
            tb.Bounds = node.GetBounds(nColumnIndex, CellBoundsPortion.Editor);
            // A value that is not a string sets Text to null.
            tb.Text = obj as string;
            return tb;
        }

        public bool OneClickEdit(TreeTableViewNode node, int nColumnIndex)
        {
            return false;
        }

        #endregion
    }
}
