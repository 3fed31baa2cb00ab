/*
 * Loads icons, images and cursors for the sequence editor through the engine's resource manager.
 * Each short name gets RES_PREFIX put in front of it, and the MSEStrings type is passed along with
 * that name.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Utilities;
using System.Drawing;

namespace PELTELOR.ElreVia.ComposerSequenceEditor
{
    /// <summary>
    /// The class provides friend methods for the miscellaneous tasks of this plugin,
    /// for example resource loading.
    /// </summary>
    internal static class MiscHelpers
    {
        /// <summary>
        /// A name passed to a Load method is appended directly to this prefix, so "X.png" is looked
        /// up as RES_PREFIX + "X.png".
        /// </summary>
        private const string RES_PREFIX = "PELTELOR.ElreVia.ComposerSequenceEditor.Resources.";

        private static Type GetResourceType()
        {
            return (typeof(MSEStrings));
        }

        private static IResourceManager ResMan()
        {
            return SystemInstances.Engine.ResourceManager;
        }

        public static System.Drawing.Icon LoadIcon(string stName)
        {
            return ResMan().GetIcon(MiscHelpers.GetResourceType(), RES_PREFIX + stName); 
        }

        public static Image LoadImage(string stName)
        {
            Bitmap bm = ResMan().GetBitmap(MiscHelpers.GetResourceType(), RES_PREFIX + stName);
            // Pixels with colour RGB(0,128,128) are made transparent in the bitmap itself before
            // it is returned.
            bm.MakeTransparent(Color.FromArgb(0, 128, 128));

            return bm;
        }

        public static System.Windows.Forms.Cursor LoadCursor(string stName)
        {
            return ResMan().GetCursor(MiscHelpers.GetResourceType(), RES_PREFIX + stName);
        }
    }
}
