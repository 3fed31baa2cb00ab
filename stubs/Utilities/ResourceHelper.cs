// Part of the stand-in for the platform: loads bitmaps and icons embedded in a part's assembly.
using System;
using System.Drawing;
using System.IO;

namespace PELTELOR.ElreVia.Utilities
{
    public static class ResourceHelper
    {
        /// <summary>The icon of the manifest resource, or null where the assembly has none.</summary>
        public static Icon LoadIcon(Type type, string stResourceName)
        {
            using (Stream stream = type.Assembly.GetManifestResourceStream(stResourceName))
            {
                if (stream == null)
                    return null;
                return new Icon(stream);
            }
        }

        /// <summary>
        /// The bitmap of the manifest resource, or null where the assembly has none. The colour of
        /// the pixel at transparentPixel becomes transparent.
        /// </summary>
        public static Bitmap LoadBitmap(Type type, string stResourceName, Point transparentPixel)
        {
            using (Stream stream = type.Assembly.GetManifestResourceStream(stResourceName))
            {
                if (stream == null)
                    return null;
                Bitmap bitmap = new Bitmap(stream);
                if (transparentPixel.X >= 0 && transparentPixel.Y >= 0 && transparentPixel.X < bitmap.Width && transparentPixel.Y < bitmap.Height)
                    bitmap.MakeTransparent(bitmap.GetPixel(transparentPixel.X, transparentPixel.Y));
                return bitmap;
            }
        }
    }
}
