// Part of the stand-in for the platform: the editor of a cell that holds an IEC expression, a text box
// (PELTELOR.ElreVia.Controls.Controls).
namespace PELTELOR.ElreVia.Controls.Controls
{
    public class ExpressionTextBoxTreeTableViewEditor : TextBoxTreeTableViewEditor
    {
        public static new readonly ExpressionTextBoxTreeTableViewEditor TextBox = new ExpressionTextBoxTreeTableViewEditor();
    }
}
