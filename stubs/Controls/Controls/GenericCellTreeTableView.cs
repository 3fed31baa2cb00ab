// Part of the stand-in for the platform: cells of a tree table view whose value carries its own kind of
// editing, such as a choice among fixed items (shown as the chosen item, edited in a drop-down list).
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls.Controls
{
    /// <summary>The kind of a generic cell's value.</summary>
    public enum GenericCellDataType
    {
        FixedChoice,
        Range
    }

    /// <summary>The value of a generic cell, which tells its kind.</summary>
    public abstract class GenericCellTreeTableViewCellData
    {
        public abstract GenericCellDataType Type { get; }
    }

    /// <summary>A choice among fixed items; Selection is the index of the chosen item, -1 for none.</summary>
    public class FixedChoiceCellTreeTableViewCellData : GenericCellTreeTableViewCellData
    {
        public FixedChoiceCellTreeTableViewCellData(int nSelection, IList<string> items)
        {
            Selection = nSelection;
            Items = items;
        }

        /// <summary>Items of any kind (e.g. numbers), kept as their texts.</summary>
        public FixedChoiceCellTreeTableViewCellData(int nSelection, System.Collections.ArrayList items)
            : this(nSelection, (IList<string>)items.Cast<object>().Select(item => System.Convert.ToString(item)).ToList())
        {
        }

        public override GenericCellDataType Type
        {
            get { return GenericCellDataType.FixedChoice; }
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

        /// <summary>An editor that keeps the old value of a range cell where the text is out of range, without a message.</summary>
        public static readonly GenericCellTreeTableViewEditor Silent = new GenericCellTreeTableViewEditor();

        public override Control BeginEdit(TreeTableViewNode node, int nColumnIndex, char cImmediate, ref bool bEditComplete)
        {
            FixedChoiceCellTreeTableViewCellData data = node.CellValues[nColumnIndex] as FixedChoiceCellTreeTableViewCellData;
            if (data == null)
            {
                Control textBox = base.BeginEdit(node, nColumnIndex, cImmediate, ref bEditComplete);
                textBox.Tag = node.CellValues[nColumnIndex] as Range32CellTreeTableViewCellData;
                return textBox;
            }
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
            Range32CellTreeTableViewCellData range = control.Tag as Range32CellTreeTableViewCellData;
            if (range != null)
            {
                long lValue;
                try
                {
                    lValue = range.Converter(control.Text, range.Signed);
                }
                catch (System.FormatException)
                {
                    return range;
                }
                if (lValue < range.Min || lValue > range.Max)
                    return range;
                return new Range32CellTreeTableViewCellData(control.Text, range.Min, range.Max, range.Signed, range.Converter);
            }
            if (data == null)
                return base.AcceptEdit(node, control);
            return new FixedChoiceCellTreeTableViewCellData(comboBox.SelectedIndex, data.Items);
        }
    }
}
