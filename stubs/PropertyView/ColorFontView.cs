// Part of the stand-in for the platform: ColorFontView of the property view (parts 046 and 064 name it; no part
// defines it): a font with its colour, and the font's name on the target beside the Windows font shown for it.
using System;
using System.Drawing;

namespace PELTELOR.ElreVia.PropertyView
{
    public class ColorFontView : ICloneable
    {
        public ColorFontView(Color color, Font font)
        {
            Color = color;
            Font = font;
            if (font != null)
                FontName = WindowsFontName = font.Name;
        }

        public Color Color { get; set; }

        public Font Font { get; set; }

        /// <summary>The name of the font on the target (stored with the element).</summary>
        public string FontName { get; set; }

        /// <summary>The Windows font that shows the target font in the editor.</summary>
        public string WindowsFontName { get; set; }

        /// <summary>The Windows font of the target font's name where the system has it, else the Windows font set.</summary>
        public string WindowsMatchingFontName
        {
            get
            {
                if (!string.IsNullOrEmpty(FontName))
                {
                    try
                    {
                        using (FontFamily family = new FontFamily(FontName))
                            return family.Name;
                    }
                    catch (ArgumentException)
                    {
                        // The system has no font of that name.
                    }
                }
                return WindowsFontName;
            }
        }

        public object Clone()
        {
            ColorFontView clone = new ColorFontView(Color, Font != null ? (Font)Font.Clone() : null);
            clone.FontName = FontName;
            clone.WindowsFontName = WindowsFontName;
            return clone;
        }
    }
}
