/*
 * Outlines and fills rounded rectangles, diamonds and triangles with GDI+. Each method builds a
 * closed GraphicsPath, then either strokes it with a pen or fills it through a Region with a
 * brush. Each draw and fill pair builds the same path, so an outline and a fill drawn with equal
 * arguments line up. Every path is created and disposed inside its own call, and no state is kept
 * between calls.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace PELTELOR.ElreVia.ComposerSequenceEditor
{
    internal static class MSEDrawHelpers
    {
        public static void DrawRoundRect(Graphics G, Pen P, int iX, int iY, int iWidth, int iHeight, int iRadius)
        {
            GraphicsPath gp = new GraphicsPath();
            
            // The radius is shrunk so that two corner arcs fit on each side. For width 10 and
            // radius 8 the radius becomes 5. If the height is 6, the next check cuts it again to
            // 3.
            if (iWidth < 2 * iRadius)
            {
                iRadius = iWidth / 2;
            }
            if (iHeight < 2 * iRadius)
            {
                iRadius = iHeight / 2;
            }

            // The path runs clockwise from the end of the top-left corner: top edge, top-right arc
            // from 270 degrees, right edge, bottom-right arc, bottom edge, bottom-left arc, left
            // edge, then top-left arc.
            gp.AddLine(iX + iRadius, iY, iX + iWidth - iRadius, iY);
                // With a radius of 0 every arc is skipped and the lines meet at the corners, which
                // gives a plain rectangle.
                if (iRadius > 0)
                {
                    // Each arc's bounding square has side 2*radius and sits flush in its corner of
                    // the rectangle.
                    gp.AddArc(iX + iWidth - (iRadius * 2), iY, iRadius * 2, iRadius * 2, 270, 90);
                }
                gp.AddLine(iX + iWidth, iY + iRadius, iX + iWidth, iY + iHeight - iRadius);
                if (iRadius > 0)
                {
                    gp.AddArc(iX + iWidth - (iRadius * 2), iY + iHeight - (iRadius * 2), iRadius * 2, iRadius * 2, 0, 90);
                }
                gp.AddLine(iX + iWidth - iRadius, iY + iHeight, iX + iRadius, iY + iHeight);
                if (iRadius > 0)
                {
                    gp.AddArc(iX, iY + iHeight - (iRadius * 2), iRadius * 2, iRadius * 2, 90, 90);
                }
                gp.AddLine(iX, iY + iHeight - iRadius, iX, iY + iRadius);
                if (iRadius > 0)
                {
                    gp.AddArc(iX, iY, iRadius * 2, iRadius * 2, 180, 90);
                }
            // Closing the figure joins the end of the last arc back to the start of the top edge.
            gp.CloseFigure();
            
            G.DrawPath(P, gp);
            gp.Dispose();
        }

        public static void FillRoundRect(Graphics G, Brush B, int iX, int iY, int iWidth, int iHeight, int iRadius)
        {
            GraphicsPath gp = new GraphicsPath();

            // This uses the same clamping and path order as DrawRoundRect, so the fill covers the
            // same area that the outline traces.
            if (iWidth < 2 * iRadius)
            {
                iRadius = iWidth / 2;
            }
            if (iHeight < 2 * iRadius)
            {
                iRadius = iHeight / 2;
            }

            gp.AddLine(iX + iRadius, iY, iX + iWidth - iRadius, iY);
            if (iRadius > 0)
            {
                gp.AddArc(iX + iWidth - (iRadius * 2), iY, iRadius * 2, iRadius * 2, 270, 90);
            }
            gp.AddLine(iX + iWidth, iY + iRadius, iX + iWidth, iY + iHeight - iRadius);
            if (iRadius > 0)
            {
                gp.AddArc(iX + iWidth - (iRadius * 2), iY + iHeight - (iRadius * 2), iRadius * 2, iRadius * 2, 0, 90);
            }
            gp.AddLine(iX + iWidth - iRadius, iY + iHeight, iX + iRadius, iY + iHeight);
            if (iRadius > 0)
            {
                gp.AddArc(iX, iY + iHeight - (iRadius * 2), iRadius * 2, iRadius * 2, 90, 90);
            }
            gp.AddLine(iX, iY + iHeight - iRadius, iX, iY + iRadius);
            if (iRadius > 0)
            {
                gp.AddArc(iX, iY, iRadius * 2, iRadius * 2, 180, 90);
            }
            
            gp.CloseFigure();

            // The fill goes through a Region built from the path; the using block disposes the
            // Region before the path itself is disposed.
            using (Region R = new Region(gp))
            {
                G.FillRegion(B, R);
            }
            gp.Dispose();
        }

        public static void DrawDiamond(Graphics G, Pen P, int iX, int iY, int iWidth, int iHeight)
        {
            GraphicsPath gp = new GraphicsPath();

            // The vertices are the midpoints of the bounding box's edges. For X=0, Y=0, width 10
            // and height 6 they are (5,0), (10,3), (5,6) and (0,3). Integer division truncates odd
            // sizes, so width 9 puts the top vertex at x=4.
            gp.AddLine(iX + iWidth / 2, iY, iX + iWidth, iY + iHeight / 2);
            gp.AddLine(iX + iWidth, iY + iHeight / 2, iX + iWidth / 2, iY + iHeight);
            gp.AddLine(iX + iWidth / 2, iY + iHeight, iX, iY + iHeight / 2);
            gp.AddLine(iX, iY + iHeight / 2, iX + iWidth / 2, iY);

            gp.CloseFigure();

            G.DrawPath(P, gp);
            gp.Dispose();
        }

        public static void FillDiamond(Graphics G, Brush B, int iX, int iY, int iWidth, int iHeight)
        {
            GraphicsPath gp = new GraphicsPath();

            gp.AddLine(iX + iWidth / 2, iY, iX + iWidth, iY + iHeight / 2);
            gp.AddLine(iX + iWidth, iY + iHeight / 2, iX + iWidth / 2, iY + iHeight);
            gp.AddLine(iX + iWidth / 2, iY + iHeight, iX, iY + iHeight / 2);
            gp.AddLine(iX, iY + iHeight / 2, iX + iWidth / 2, iY);
            gp.CloseFigure();

            using (Region R = new Region(gp))
            {
                G.FillRegion(B, R);
            }
            gp.Dispose();
        }

        public static void DrawTriangle(Graphics G, Pen P, int iX1, int iY1, int iX2, int iY2, int iX3, int iY3)
        {
            GraphicsPath gp = new GraphicsPath();

            // The vertices are joined in the order given, and the last line returns to the first
            // point.
            gp.AddLine(iX1, iY1, iX2, iY2);
            gp.AddLine(iX2, iY2, iX3, iY3);
            gp.AddLine(iX3, iY3, iX1, iY1);
  
            gp.CloseFigure();

            G.DrawPath(P, gp);
            gp.Dispose();
        }

        public static void FillTriangle(Graphics G, Brush B, int iX1, int iY1, int iX2, int iY2, int iX3, int iY3)
        {
            GraphicsPath gp = new GraphicsPath();

            gp.AddLine(iX1, iY1, iX2, iY2);
            gp.AddLine(iX2, iY2, iX3, iY3);
            gp.AddLine(iX3, iY3, iX1, iY1);
            gp.CloseFigure();

            using (Region R = new Region(gp))
            {
                G.FillRegion(B, R);
            }
            gp.Dispose();
        }


  
    }
}
