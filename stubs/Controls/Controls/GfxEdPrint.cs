// Part of the stand-in for the platform: prints the cells of a graphic editor control, tiled over pages (PELTELOR.ElreVia.Controls.Controls).
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls.Controls
{
    public class GfxEdPrint
    {
        private GfxEdControl _control;
        private int _nPage;

        public GfxEdPrint(GfxEdControl control)
        {
            _control = control;
        }

        /// <summary>The number of pages across and down that the canvas needs at full page size.</summary>
        public void GetPageCount(Rectangle thisPageRect, Rectangle fullPageRect, out int nHorzPages, out int nVertPages)
        {
            Rectangle canvas = _control.GetCanvasBounds();
            Rectangle page = fullPageRect.IsEmpty ? thisPageRect : fullPageRect;
            nHorzPages = page.Width > 0 ? Math.Max(1, (canvas.Right + page.Width - 1) / page.Width) : 1;
            nVertPages = page.Height > 0 ? Math.Max(1, (canvas.Bottom + page.Height - 1) / page.Height) : 1;
        }

        /// <summary>Prints the next tile (row by row) into the rectangle; true while tiles follow.</summary>
        public bool PrintPage(Graphics g, Rectangle rc, out int nConsumedHeight)
        {
            int nHorz, nVert;
            GetPageCount(rc, rc, out nHorz, out nVert);
            int nCol = _nPage % nHorz;
            int nRow = _nPage / nHorz;
            GraphicsState state = g.Save();
            g.SetClip(rc);
            g.TranslateTransform(rc.X - nCol * rc.Width, rc.Y - nRow * rc.Height);
            using (PaintEventArgs e = new PaintEventArgs(g, new Rectangle(nCol * rc.Width, nRow * rc.Height, rc.Width, rc.Height)))
                _control.PaintCells(e);
            g.Restore(state);
            nConsumedHeight = rc.Height;
            _nPage++;
            return _nPage < nHorz * nVert;
        }
    }
}
