// Part of the stand-in for the platform: the editor of a ColorFont cell, a font dialog with colors
// (PELTELOR.ElreVia.Controls.Controls).
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls.Controls
{
    public class ColoredFontTreeTableViewEditor : ITreeTableViewEditor
    {
        private ColorFont _result;
        private readonly bool _bShowColor = true;

        public ColoredFontTreeTableViewEditor()
        {
        }

        /// <summary>Part 121's form: whether the font dialog offers the colour too.</summary>
        public ColoredFontTreeTableViewEditor(bool bShowColor)
        {
            _bShowColor = bShowColor;
        }

        public Control BeginEdit(TreeTableViewNode node, int nColumnIndex, char cImmediate, ref bool bEditComplete)
        {
            ColorFont value = node.CellValues[nColumnIndex] as ColorFont;
            _result = value;
            using (FontDialog dialog = new FontDialog())
            {
                dialog.ShowColor = _bShowColor;
                if (value != null && value.Font != null)
                {
                    dialog.Font = value.Font;
                    dialog.Color = value.Color;
                }
                if (dialog.ShowDialog() == DialogResult.OK)
                    _result = new ColorFont(dialog.Color, dialog.Font);
            }
            bEditComplete = true;
            return new Label();
        }

        public object AcceptEdit(TreeTableViewNode node, Control control)
        {
            return _result;
        }

        public bool OneClickEdit(TreeTableViewNode node, int nColumnIndex)
        {
            return false;
        }
    }
}
