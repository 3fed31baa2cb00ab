// Part of the stand-in for the platform: cells of a tree table view whose value carries its own kind of
// editing, such as a choice among fixed items (shown as the chosen item, edited in a drop-down list).
using System.Collections.Generic;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls.Controls
{
    /// <summary>A choice among fixed items; Selection is the index of the chosen item, -1 for none.</summary>
    public class FixedChoiceCellTreeTableViewCellData
    {
        public FixedChoiceCellTreeTableViewCellData(int nSelection, IList<string> items)
        {
            Selection = nSelection;
            Items = items;
        }

        public int Selection { get; private set; }
        public IList<string> Items { get; private set; }

        public override string ToString()
        {
            return Selection >= 0 && Selection < Items.Count ? Items[Selection] : string.Empty;
        }
    }

    /// <summary>Shows a generic cell's value as its text.</summary>
    public class GenericCellTreeTableViewRenderer : LabelTreeTableViewRenderer
    {
        public static readonly GenericCellTreeTableViewRenderer Generic = new GenericCellTreeTableViewRenderer();

        public GenericCellTreeTableViewRenderer() : base(false)
        {
        }
    }

    /// <summary>Edits a generic cell: a fixed choice in a drop-down list, any other value in a text box.</summary>
    public class GenericCellTreeTableViewEditor : TextBoxTreeTableViewEditor
    {
        public static readonly GenericCellTreeTableViewEditor Prompt = new GenericCellTreeTableViewEditor();

        public override Control BeginEdit(TreeTableViewNode node, int nColumnIndex, char cImmediate, ref bool bEditComplete)
        {
            FixedChoiceCellTreeTableViewCellData data = node.CellValues[nColumnIndex] as FixedChoiceCellTreeTableViewCellData;
            if (data == null)
                return base.BeginEdit(node, nColumnIndex, cImmediate, ref bEditComplete);
            ComboBox comboBox = new ComboBox();
            comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            foreach (string stItem in data.Items)
                comboBox.Items.Add(stItem);
            comboBox.SelectedIndex = data.Selection < data.Items.Count ? data.Selection : -1;
            comboBox.Tag = data;
            bEditComplete = false;
            return comboBox;
        }

        public override object AcceptEdit(TreeTableViewNode node, Control control)
        {
            ComboBox comboBox = control as ComboBox;
            FixedChoiceCellTreeTableViewCellData data = comboBox != null ? comboBox.Tag as FixedChoiceCellTreeTableViewCellData : null;
            if (data == null)
                return base.AcceptEdit(node, control);
            return new FixedChoiceCellTreeTableViewCellData(comboBox.SelectedIndex, data.Items);
        }
    }
}
