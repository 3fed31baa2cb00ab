// Part of the stand-in for the platform: GradientView of the property view (parts 046 and 064 name it; no
// part defines it): the value of a gradient fill as the property view shows and edits it.
using System.Drawing;

namespace PELTELOR.ElreVia.PropertyView
{
    public class GradientView
    {
        public GradientView(ColorOrNamedColor color1, ColorOrNamedColor color2, int nAngle, Point center, GradientLookType gradientType,
            int nUseTwoColors, int nBrightness, ColorOrNamedColor colorBrightness, object[][] namedColors)
        {
            Color_1 = color1;
            Color_2 = color2;
            Angle = nAngle;
            Center = center;
            GradientType = gradientType;
            UseTwoColors = nUseTwoColors;
            Brightness = nBrightness;
            Color_Brightness = colorBrightness;
            NamedColors = namedColors;
        }

        public ColorOrNamedColor Color_1 { get; set; }

        public ColorOrNamedColor Color_2 { get; set; }

        public int Angle { get; set; }

        public Point Center { get; set; }

        public GradientLookType GradientType { get; set; }

        /// <summary>1 where the gradient runs between the two colours, 0 where it uses one colour and the brightness.</summary>
        public int UseTwoColors { get; set; }

        public int Brightness { get; set; }

        public ColorOrNamedColor Color_Brightness { get; set; }

        /// <summary>The named colours of the style that the editor offers.</summary>
        public object[][] NamedColors { get; set; }

        /// <summary>A copy with copies of the colours (an editor changes the copy's colours in place).</summary>
        public object Clone()
        {
            return new GradientView(Copy(Color_1), Copy(Color_2), Angle, Center, GradientType, UseTwoColors, Brightness, Copy(Color_Brightness), NamedColors);
        }

        private static ColorOrNamedColor Copy(ColorOrNamedColor color)
        {
            if (color == null)
                return null;
            return new ColorOrNamedColor(System.Drawing.Color.Empty) { Color = color.Color, NamedColor = color.NamedColor };
        }
    }
}
