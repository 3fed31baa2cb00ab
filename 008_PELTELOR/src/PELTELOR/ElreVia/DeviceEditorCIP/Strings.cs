/*
 * Gives typed access to the localized texts and the two logo bitmaps of the CIP device editor,
 * each read by name from the embedded resources through one shared ResourceManager. Every property
 * looks its key up again on each read with the current UI culture, so a culture change shows on
 * the next read; no values are cached here. Each key is spelled exactly like the property that
 * reads it, and GetString returns null when no resource set holds the key.
 */
namespace PELTELOR.ElreVia.DeviceEditorCIP
{
    using System.Drawing;
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// The part's localized texts and logos (Strings.resx).
    /// </summary>
    internal class Strings
    {
        /// <summary>
        /// Null until the ResourceManager getter first runs, then kept for the rest of the process.
        /// </summary>
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                // The base name must match this assembly's embedded Strings resources; if no
                // resources are found under it, lookups throw MissingManifestResourceException.
                if (resourceMan == null)
                    resourceMan = new ResourceManager("PELTELOR.ElreVia.DeviceEditorCIP.Strings", typeof(Strings).Assembly);
                return resourceMan;
            }
        }

        internal static string BitStrobed
        {
            // With CurrentUICulture the lookup walks from the most specific culture to the neutral
            // one, e.g. de-DE, then de, then the neutral resources.
            get { return ResourceManager.GetString("BitStrobed", CultureInfo.CurrentUICulture); }
        }

        internal static string CoS
        {
            get { return ResourceManager.GetString("CoS", CultureInfo.CurrentUICulture); }
        }

        internal static string ConnectionPageName
        {
            get { return ResourceManager.GetString("ConnectionPageName", CultureInfo.CurrentUICulture); }
        }

        internal static string Cyclic
        {
            get { return ResourceManager.GetString("Cyclic", CultureInfo.CurrentUICulture); }
        }

        internal static string DeleteConnection
        {
            get { return ResourceManager.GetString("DeleteConnection", CultureInfo.CurrentUICulture); }
        }

        internal static string EDSFileNotFound
        {
            get { return ResourceManager.GetString("EDSFileNotFound", CultureInfo.CurrentUICulture); }
        }

        internal static string ENIPLibName
        {
            get { return ResourceManager.GetString("ENIPLibName", CultureInfo.CurrentUICulture); }
        }

        /// <summary>
        /// The error texts are read the same way as every other text; the key still equals the
        /// property name.
        /// </summary>
        internal static string ErrorDataType
        {
            get { return ResourceManager.GetString("ErrorDataType", CultureInfo.CurrentUICulture); }
        }

        internal static string ErrorDuplicateIP
        {
            get { return ResourceManager.GetString("ErrorDuplicateIP", CultureInfo.CurrentUICulture); }
        }

        internal static string ErrorNodeIdDouble
        {
            get { return ResourceManager.GetString("ErrorNodeIdDouble", CultureInfo.CurrentUICulture); }
        }

        internal static string ErrorRPI
        {
            get { return ResourceManager.GetString("ErrorRPI", CultureInfo.CurrentUICulture); }
        }

        internal static string ErrorRPINotMultiple
        {
            get { return ResourceManager.GetString("ErrorRPINotMultiple", CultureInfo.CurrentUICulture); }
        }

        internal static string ErrorTiming
        {
            get { return ResourceManager.GetString("ErrorTiming", CultureInfo.CurrentUICulture); }
        }

        internal static string GenericConnection
        {
            get { return ResourceManager.GetString("GenericConnection", CultureInfo.CurrentUICulture); }
        }

        internal static string Input
        {
            get { return ResourceManager.GetString("Input", CultureInfo.CurrentUICulture); }
        }

        internal static string InvalidType
        {
            get { return ResourceManager.GetString("InvalidType", CultureInfo.CurrentUICulture); }
        }

        internal static string Output
        {
            get { return ResourceManager.GetString("Output", CultureInfo.CurrentUICulture); }
        }

        internal static string Polled
        {
            get { return ResourceManager.GetString("Polled", CultureInfo.CurrentUICulture); }
        }

        internal static string ScannerPageName
        {
            get { return ResourceManager.GetString("ScannerPageName", CultureInfo.CurrentUICulture); }
        }

        /// <summary>
        /// Heads the value column of the parameter page's table.
        /// </summary>
        internal static string TreeTableDataColumn
        {
            get { return ResourceManager.GetString("TreeTableDataColumn", CultureInfo.CurrentUICulture); }
        }

        internal static string TreeTableMessageTypeColumn
        {
            get { return ResourceManager.GetString("TreeTableMessageTypeColumn", CultureInfo.CurrentUICulture); }
        }

        internal static string TreeTableSizeColumn
        {
            get { return ResourceManager.GetString("TreeTableSizeColumn", CultureInfo.CurrentUICulture); }
        }

        internal static string TreetableColumnConfig1Size
        {
            get { return ResourceManager.GetString("TreetableColumnConfig1Size", CultureInfo.CurrentUICulture); }
        }

        internal static string TreetableColumnConfig2Size
        {
            get { return ResourceManager.GetString("TreetableColumnConfig2Size", CultureInfo.CurrentUICulture); }
        }

        /// <summary>
        /// Heads the first column of the parameter page's table, which uses this key rather than
        /// TreetableColumnParameterName.
        /// </summary>
        internal static string TreetableColumnConnectionName
        {
            get { return ResourceManager.GetString("TreetableColumnConnectionName", CultureInfo.CurrentUICulture); }
        }

        internal static string TreetableColumnInputSize
        {
            get { return ResourceManager.GetString("TreetableColumnInputSize", CultureInfo.CurrentUICulture); }
        }

        internal static string TreetableColumnOutputSize
        {
            get { return ResourceManager.GetString("TreetableColumnOutputSize", CultureInfo.CurrentUICulture); }
        }

        internal static string TreetableColumnPath
        {
            get { return ResourceManager.GetString("TreetableColumnPath", CultureInfo.CurrentUICulture); }
        }

        internal static string TreetableColumnRPI
        {
            get { return ResourceManager.GetString("TreetableColumnRPI", CultureInfo.CurrentUICulture); }
        }

        internal static string UnsupportedDatatype
        {
            get { return ResourceManager.GetString("UnsupportedDatatype", CultureInfo.CurrentUICulture); }
        }

        internal static string UserDefinedPath
        {
            get { return ResourceManager.GetString("UserDefinedPath", CultureInfo.CurrentUICulture); }
        }

        internal static string ValueOutsideLimits
        {
            get { return ResourceManager.GetString("ValueOutsideLimits", CultureInfo.CurrentUICulture); }
        }

        /// <summary>
        /// Returned by ParameterEditorPage.PageName on every read, so the page name follows the UI
        /// culture in force when the frame asks.
        /// </summary>
        internal static string ParameterPageName
        {
            get { return ResourceManager.GetString("ParameterPageName", CultureInfo.CurrentUICulture); }
        }

        /// <summary>
        /// Returned by TargetEditorPage.PageName in the same way.
        /// </summary>
        internal static string TargetPageName
        {
            get { return ResourceManager.GetString("TargetPageName", CultureInfo.CurrentUICulture); }
        }

        internal static string TreetableColumnParameterName
        {
            get { return ResourceManager.GetString("TreetableColumnParameterName", CultureInfo.CurrentUICulture); }
        }

        internal static string TreetableColumnDefault
        {
            get { return ResourceManager.GetString("TreetableColumnDefault", CultureInfo.CurrentUICulture); }
        }

        internal static string TreetableColumnHelp
        {
            get { return ResourceManager.GetString("TreetableColumnHelp", CultureInfo.CurrentUICulture); }
        }

        /// <summary>
        /// GetObject returns the stored object, and the cast throws InvalidCastException if it is
        /// not a Bitmap; a missing name gives null, which the cast passes through.
        /// </summary>
        internal static Bitmap devicenetlogo
        {
            get { return (Bitmap)ResourceManager.GetObject("devicenetlogo", CultureInfo.CurrentUICulture); }
        }

        /// <summary>
        /// Looked up and cast the same way as devicenetlogo, afresh on each access.
        /// </summary>
        internal static Bitmap enetlogo
        {
            get { return (Bitmap)ResourceManager.GetObject("enetlogo", CultureInfo.CurrentUICulture); }
        }
    }
}
