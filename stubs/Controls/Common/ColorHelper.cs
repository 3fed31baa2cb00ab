// Part of the stand-in for the platform: the controls library's ColorHelper (the colours of the Visual Studio .NET look).
using System.Drawing;

namespace PELTELOR.ElreVia.Controls.Common
{
    public static class ColorHelper
    {
        /// <summary>The selection colour of the VS.NET look: the system highlight blended 30:70 into the window colour.</summary>
        public static Color GetVSNetSelectionColor()
        {
            Color highlight = SystemColors.Highlight;
            Color window = SystemColors.Window;
            return Color.FromArgb((highlight.R * 3 + window.R * 7) / 10, (highlight.G * 3 + window.G * 7) / 10, (highlight.B * 3 + window.B * 7) / 10);
        }
    }
}
