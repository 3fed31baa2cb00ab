// Part of the stand-in for the platform: the editor of a cell's text in a text box of several lines (PELTELOR.ElreVia.Controls.Controls).
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls.Controls
{
    public class MultiLineTextBoxTreeTableViewEditor : TextBoxTreeTableViewEditor
    {
        public static new readonly MultiLineTextBoxTreeTableViewEditor TextBox = new MultiLineTextBoxTreeTableViewEditor();

        public MultiLineTextBoxTreeTableViewEditor()
        {
        }

        public override Control BeginEdit(TreeTableViewNode node, int nColumnIndex, char cImmediate, ref bool bEditComplete)
        {
            TextBox textBox = (TextBox)base.BeginEdit(node, nColumnIndex, cImmediate, ref bEditComplete);
            textBox.Multiline = true;
            textBox.AcceptsReturn = true;
            return textBox;
        }
    }
}
