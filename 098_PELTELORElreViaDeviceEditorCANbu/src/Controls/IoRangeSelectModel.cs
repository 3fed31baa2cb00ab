/*
 * Tree-table model for the I/O range dialog that shows each IORange as a root row with five
 * columns: name, count, datatype, index and a force-new-PDO checkbox. AddSDONode wraps a range in
 * an IoRangeSelectNode and adds it as a root node. The view reference is kept to batch updates and
 * is exposed through View.
 */
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Controls;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.DeviceEditorCANbusDevice.Controls
{
    class IoRangeSelectModel : AbstractTreeTableModel
    {
        TreeTableView _view;

        public IoRangeSelectModel(TreeTableView view)
        {
            _view = view;
            // The columns are added in this order, so their positions run from the name at 0 to
            // the checkbox at 4.
            UnderlyingModel.AddColumn(Strings.TreetableColumnRangeName,     HorizontalAlignment.Left,       
                LabelTreeTableViewRenderer.NormalString,
                TextBoxTreeTableViewEditor.TextBox,      false);
            UnderlyingModel.AddColumn(Strings.TreetableColumnCount,         HorizontalAlignment.Left,       
                LabelTreeTableViewRenderer.NormalString,
                TextBoxTreeTableViewEditor.TextBox,      false);
            UnderlyingModel.AddColumn(Strings.TreetableColumnDatatype,      HorizontalAlignment.Left,       
                LabelTreeTableViewRenderer.NormalString,
                TextBoxTreeTableViewEditor.TextBox,      false);
            UnderlyingModel.AddColumn(Strings.TreetableColumnIndex,         HorizontalAlignment.Right,      
                LabelTreeTableViewRenderer.NormalString,
                TextBoxTreeTableViewEditor.TextBox,      false);
            // Only this column uses a checkbox renderer and editor; the other columns show plain
            // strings.
            UnderlyingModel.AddColumn(Strings.TreetableColumnForceNewPdo,   HorizontalAlignment.Right,      CheckBoxTreeTableViewRenderer.CheckBox, 
                CheckBoxTreeTableViewEditor.CheckBox,      false);
        }

        public IoRangeSelectNode AddSDONode(IORange item)
        {
            IoRangeSelectNode node = null;
            try
            {
                // BeginUpdate and EndUpdate bracket the insertion, and the finally block ends the
                // update even if creating or adding the node throws.
                _view.BeginUpdate();
                node = new IoRangeSelectNode(item, this);
                UnderlyingModel.AddRootNode(node);
            }
            finally
            {
                _view.EndUpdate();
            }
            
            return node;
        }

        public TreeTableView View
        {
            get { return _view; }
        }
    }
}
