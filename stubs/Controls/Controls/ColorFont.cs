// Part of the stand-in for the platform: a font with its color, the value of a cell that the colored
// font renderer and editor show and edit (PELTELOR.ElreVia.Controls.Controls).
using System.Drawing;

namespace PELTELOR.ElreVia.Controls.Controls
{
    public class ColorFont
    {
        public ColorFont(Color color, Font font)
        {
            Color = color;
            Font = font;
        }

        public Color Color { get; private set; }

        public Font Font { get; private set; }

        public override string ToString()
        {
            return Font != null ? Font.Name + ", " + Font.SizeInPoints + "pt" : string.Empty;
        }
    }
}
