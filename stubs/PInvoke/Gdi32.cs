// Part of the stand-in for the platform: the platform's GDI wrapper. gdi32.dll doesn't exist here, so
// a display context is a System.Drawing graphics of the screen's size, and BitBlt from the display
// copies the real screen (the X display) into the target.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.PInvoke
{
    public static class Gdi32
    {
        // Each context keeps its bitmap too: a graphics holds no reference to its image, whose finalizer would free the
        // pixels and the image that the handle's graphics (Graphics.FromHdc) still uses.
        private static readonly Dictionary<IntPtr, Tuple<Graphics, Bitmap>> s_displayContexts = new Dictionary<IntPtr, Tuple<Graphics, Bitmap>>();

        public static IntPtr CreateDC(string lpszDriver, string lpszDevice, string lpszOutput, IntPtr lpInitData)
        {
            Rectangle bounds = Screen.PrimaryScreen.Bounds;
            Bitmap screen = new Bitmap(Math.Max(1, bounds.Width), Math.Max(1, bounds.Height));
            Graphics g = Graphics.FromImage(screen);
            IntPtr hdc = g.GetHdc();
            // The context stays usable through the handle; released here so that the graphics is
            // not left busy.
            g.ReleaseHdc(hdc);
            lock (s_displayContexts)
                s_displayContexts[hdc] = Tuple.Create(g, screen);
            return hdc;
        }

        /// <summary>Frees a context that CreateDC made: false for any other handle.</summary>
        public static bool DeleteDC(IntPtr hdc)
        {
            Tuple<Graphics, Bitmap> context;
            lock (s_displayContexts)
            {
                if (!s_displayContexts.TryGetValue(hdc, out context))
                    return false;
                s_displayContexts.Remove(hdc);
            }
            context.Item1.Dispose();
            context.Item2.Dispose();
            return true;
        }

        /// <summary>The bytes of an enhanced metafile. There are no GDI metafile handles here (System.Drawing
        /// under Mono records no EMF records), so there are no bytes to give: 0.</summary>
        public static uint GetEnhMetaFileBits(IntPtr hemf, uint cbBuffer, byte[] lpbBuffer)
        {
            return 0;
        }

        /// <summary>No GDI metafile handle exists here to delete: false.</summary>
        public static bool DeleteEnhMetaFile(IntPtr hemf)
        {
            return false;
        }

        /// <summary>Copies the screen area at (xSrc, ySrc) into the target context at (x, y).</summary>
        public static bool BitBlt(IntPtr hdcDest, int x, int y, int nWidth, int nHeight, IntPtr hdcSrc, int xSrc, int ySrc, int dwRop)
        {
            try
            {
                using (Graphics g = Graphics.FromHdc(hdcDest))
                    g.CopyFromScreen(xSrc, ySrc, x, y, new Size(nWidth, nHeight));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
