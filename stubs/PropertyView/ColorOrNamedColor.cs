// Part of the stand-in for the platform: ColorOrNamedColor of the property view (parts 046 and 064 name it;
// no part defines it): a colour given either directly or as a named colour of the visualization style.
// Part 046's gradient dialog sets the colours of a gradient's ColorOrNamedColor in place: a class.
using System.Drawing;

namespace PELTELOR.ElreVia.PropertyView
{
    public class ColorOrNamedColor
    {
        public ColorOrNamedColor(Color color)
        {
            Color = color;
        }

        /// <summary>The colour itself; null where none is given.</summary>
        public Color? Color { get; set; }

        /// <summary>The named colour (the style's description of it); null where the colour is given directly.</summary>
        public object NamedColor { get; set; }
    }
}
