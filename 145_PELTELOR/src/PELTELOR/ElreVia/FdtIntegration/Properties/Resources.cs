/*
 * Loads this assembly's embedded bitmaps by name through a ResourceManager that is created on
 * first use. Each property fetches its image for the current UI culture on every call and casts it
 * to Bitmap.
 */
namespace PELTELOR.ElreVia.FdtIntegration.Properties
{
    using System.Drawing;
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// The part's images (Resources.resx): the logos of the buses and of the FDT group.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                // Built once on first access and reused by every image property after that.
                if (resourceMan == null)
                    resourceMan = new ResourceManager("PELTELOR.ElreVia.FdtIntegration.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static Bitmap canopen_logo
        {
            // GetObject returns null for a name it cannot find. Casting null to Bitmap gives null
            // rather than throwing, so callers must handle a null image.
            get { return (Bitmap)ResourceManager.GetObject("canopen_logo", CultureInfo.CurrentUICulture); }
        }

        internal static Bitmap profibus_logo
        {
            get { return (Bitmap)ResourceManager.GetObject("profibus_logo", CultureInfo.CurrentUICulture); }
        }

        internal static Bitmap fdtgroup_logo1
        {
            get { return (Bitmap)ResourceManager.GetObject("fdtgroup_logo1", CultureInfo.CurrentUICulture); }
        }
    }
}
