// Part of the stand-in for the platform: the look of a cell of the graphic editor control (PELTELOR.ElreVia.Controls.Controls).
using System.Drawing;

namespace PELTELOR.ElreVia.Controls.Controls
{
    public class GfxCellAttributes
    {
        private Font _font;
        private Color _foreColor = SystemColors.WindowText;
        private Color _backColor = Color.Transparent;

        public Font Font
        {
            get { return _font; }
            set { _font = value; }
        }

        public Color ForeColor
        {
            get { return _foreColor; }
            set { _foreColor = value; }
        }

        public Color BackColor
        {
            get { return _backColor; }
            set { _backColor = value; }
        }
    }
}
