// Part of the stand-in for the platform: an extension that paints into each line of the text area
// or of the margin of the syntax editor SynEdControl (bookmarks, breakpoints, ...).
using System.Drawing;

namespace PELTELOR.ElreVia.Controls.Controls
{
    public class TextAreaExtension
    {
        /// <summary>Paints into a shown line: nScreenLine counts from the top of the view, nPhysicalLine is the
        /// buffer's line, nStart and nEnd are the x range to paint in, y is the top of the line.</summary>
        public virtual void PaintValidLine(Graphics g, int nScreenLine, int nPhysicalLine, int nStart, int nEnd, int y)
        {
        }
    }
}
