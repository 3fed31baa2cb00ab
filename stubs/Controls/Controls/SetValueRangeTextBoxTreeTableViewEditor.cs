// Part of the stand-in for the platform: the editor of a cell that holds a value range ("min..max"), a text
// box; the conversion table that the property gives is kept with it (PELTELOR.ElreVia.Controls.Controls).
namespace PELTELOR.ElreVia.Controls.Controls
{
    public class SetValueRangeTextBoxTreeTableViewEditor : TextBoxTreeTableViewEditor
    {
        public SetValueRangeTextBoxTreeTableViewEditor(string stConversionTable)
        {
            ConversionTable = stConversionTable;
        }

        public string ConversionTable { get; private set; }
    }
}
