/*
 * Gives typed access to this assembly's localized texts. A ResourceManager, created on first use,
 * looks up each text under a key that is the same literal as the property name. The culture is
 * CultureInfo.CurrentUICulture at the moment of the call. Nothing is cached per property, so
 * changing that culture between calls changes the text returned. The ResourceManager falls back
 * along the culture chain to the neutral resources when a culture has no entry.
 */
namespace PELTELOR.ElreVia.FdtIntegration
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// The part's localized texts (Strings.resx).
    /// </summary>
    internal class Strings
    {
        /// <summary>
        /// Shared by all the text properties. It stays null until the ResourceManager getter first
        /// runs.
        /// </summary>
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                // The base name must match the embedded resource name exactly. If no resource set
                // can be found for it, every text lookup throws MissingManifestResourceException
                // instead of returning a string.
                if (resourceMan == null)
                    resourceMan = new ResourceManager("PELTELOR.ElreVia.FdtIntegration.Strings", typeof(Strings).Assembly);
                // The manager caches each culture's resource set after loading it. Only the first
                // lookup in a culture pays for loading, and later lookups are served from that
                // cache.
                return resourceMan;
            }
        }

        internal static string BusAddressString_Generic
        {
            // Keys are compared case-sensitively, because IgnoreCase is left at false. If the resx
            // entry is renamed or its case changes, this returns null rather than failing, and the
            // null only shows up where a caller uses the string.
            get { return ResourceManager.GetString("BusAddressString_Generic", CultureInfo.CurrentUICulture); }
        }

        internal static string CollectingInformation
        {
            get { return ResourceManager.GetString("CollectingInformation", CultureInfo.CurrentUICulture); }
        }

        internal static string CommDeviceName
        {
            get { return ResourceManager.GetString("CommDeviceName", CultureInfo.CurrentUICulture); }
        }

        internal static string CommDtmName
        {
            get { return ResourceManager.GetString("CommDtmName", CultureInfo.CurrentUICulture); }
        }

        internal static string CommandCheckDtmInstances_Name
        {
            // CurrentUICulture belongs to each thread. The same property read on a background
            // thread can return another language than on the UI thread, unless both threads share
            // a culture.
            get { return ResourceManager.GetString("CommandCheckDtmInstances_Name", CultureInfo.CurrentUICulture); }
        }

        internal static string CommandChildParameterDownload_Name
        {
            get { return ResourceManager.GetString("CommandChildParameterDownload_Name", CultureInfo.CurrentUICulture); }
        }

        internal static string CommandDtmFunctions_Name
        {
            get { return ResourceManager.GetString("CommandDtmFunctions_Name", CultureInfo.CurrentUICulture); }
        }

        internal static string CommandDtmGoOffline_Name
        {
            get { return ResourceManager.GetString("CommandDtmGoOffline_Name", CultureInfo.CurrentUICulture); }
        }

        internal static string CommandDtmGoOnline_Name
        {
            get { return ResourceManager.GetString("CommandDtmGoOnline_Name", CultureInfo.CurrentUICulture); }
        }

        internal static string CommandDtmParameterCancelTransfer_Name
        {
            get { return ResourceManager.GetString("CommandDtmParameterCancelTransfer_Name", CultureInfo.CurrentUICulture); }
        }

        internal static string CommandDtmParameterDownload_Name
        {
            get { return ResourceManager.GetString("CommandDtmParameterDownload_Name", CultureInfo.CurrentUICulture); }
        }

        internal static string CommandDtmParameterUpload_Name
        {
            get { return ResourceManager.GetString("CommandDtmParameterUpload_Name", CultureInfo.CurrentUICulture); }
        }

        internal static string CommandDtmRootElementDocument_Name
        {
            // The text is picked when it is read. A caller that stores the result in a field keeps
            // that language even after the UI culture changes.
            get { return ResourceManager.GetString("CommandDtmRootElementDocument_Name", CultureInfo.CurrentUICulture); }
        }

        internal static string CommandDtmStandardFunctions_Name
        {
            get { return ResourceManager.GetString("CommandDtmStandardFunctions_Name", CultureInfo.CurrentUICulture); }
        }

        internal static string CommandExportDtm_Name
        {
            get { return ResourceManager.GetString("CommandExportDtm_Name", CultureInfo.CurrentUICulture); }
        }

        internal static string CommandFdtCategory
        {
            get { return ResourceManager.GetString("CommandFdtCategory", CultureInfo.CurrentUICulture); }
        }

        internal static string CommandImportDtm_Name
        {
            get { return ResourceManager.GetString("CommandImportDtm_Name", CultureInfo.CurrentUICulture); }
        }

        internal static string ConfirmOverwriteBulkData
        {
            get { return ResourceManager.GetString("ConfirmOverwriteBulkData", CultureInfo.CurrentUICulture); }
        }

        /// <summary>
        /// This is only a static text lookup named Dispose. Strings does not implement IDisposable,
        /// so no cleanup code calls it, and it frees nothing.
        /// </summary>
        internal static string Dispose
        {
            get { return ResourceManager.GetString("Dispose", CultureInfo.CurrentUICulture); }
        }

        internal static string DisposingDtmInProgress
        {
            get { return ResourceManager.GetString("DisposingDtmInProgress", CultureInfo.CurrentUICulture); }
        }

        internal static string DtmType_Block
        {
            get { return ResourceManager.GetString("DtmType_Block", CultureInfo.CurrentUICulture); }
        }

        internal static string DtmType_Communication
        {
            get { return ResourceManager.GetString("DtmType_Communication", CultureInfo.CurrentUICulture); }
        }

        internal static string DtmType_Device
        {
            get { return ResourceManager.GetString("DtmType_Device", CultureInfo.CurrentUICulture); }
        }

        internal static string DtmType_Gateway
        {
            get { return ResourceManager.GetString("DtmType_Gateway", CultureInfo.CurrentUICulture); }
        }

        internal static string DtmType_Module
        {
            get { return ResourceManager.GetString("DtmType_Module", CultureInfo.CurrentUICulture); }
        }

        internal static string EditorOpenedByUser
        {
            get { return ResourceManager.GetString("EditorOpenedByUser", CultureInfo.CurrentUICulture); }
        }

        internal static string ErrorClosingDtmGui
        {
            // Error texts go through the same manager as all other texts. If the resources are
            // missing entirely, asking for this message throws MissingManifestResourceException
            // instead of yielding the message.
            get { return ResourceManager.GetString("ErrorClosingDtmGui", CultureInfo.CurrentUICulture); }
        }

        internal static string ErrorDeletingFdtProjectData
        {
            get { return ResourceManager.GetString("ErrorDeletingFdtProjectData", CultureInfo.CurrentUICulture); }
        }

        internal static string ErrorDisposingDtmInOnlineMode
        {
            get { return ResourceManager.GetString("ErrorDisposingDtmInOnlineMode", CultureInfo.CurrentUICulture); }
        }

        internal static string ErrorDtmNotInCatalogue
        {
            get { return ResourceManager.GetString("ErrorDtmNotInCatalogue", CultureInfo.CurrentUICulture); }
        }

        internal static string ErrorExecutingDtmFunction_NotEnoughMemory
        {
            // Like every getter here, this returns the stored text unchanged. This class fills in
            // no placeholders, so any formatting is left to the caller.
            get { return ResourceManager.GetString("ErrorExecutingDtmFunction_NotEnoughMemory", CultureInfo.CurrentUICulture); }
        }

        internal static string ErrorImportOtherDtm
        {
            get { return ResourceManager.GetString("ErrorImportOtherDtm", CultureInfo.CurrentUICulture); }
        }

        internal static string ErrorLoadingDtmData
        {
            get { return ResourceManager.GetString("ErrorLoadingDtmData", CultureInfo.CurrentUICulture); }
        }

        internal static string ErrorLoadingFdtProjectData
        {
            get { return ResourceManager.GetString("ErrorLoadingFdtProjectData", CultureInfo.CurrentUICulture); }
        }

        internal static string ErrorLoadingParameter
        {
            get { return ResourceManager.GetString("ErrorLoadingParameter", CultureInfo.CurrentUICulture); }
        }

        internal static string ErrorRemoveBulkDataBackup
        {
            get { return ResourceManager.GetString("ErrorRemoveBulkDataBackup", CultureInfo.CurrentUICulture); }
        }

        internal static string ErrorRestoreBulkData
        {
            get { return ResourceManager.GetString("ErrorRestoreBulkData", CultureInfo.CurrentUICulture); }
        }

        internal static string ErrorSavingFdtProjectData
        {
            get { return ResourceManager.GetString("ErrorSavingFdtProjectData", CultureInfo.CurrentUICulture); }
        }

        internal static string ErrorSavingParameter
        {
            get { return ResourceManager.GetString("ErrorSavingParameter", CultureInfo.CurrentUICulture); }
        }

        internal static string ErrorWrongDotNetVersion
        {
            get { return ResourceManager.GetString("ErrorWrongDotNetVersion", CultureInfo.CurrentUICulture); }
        }

        internal static string FdtCategoryDesc
        {
            get { return ResourceManager.GetString("FdtCategoryDesc", CultureInfo.CurrentUICulture); }
        }

        /// <summary>
        /// FdtMessageCategory.Text returns a fixed "FDT" and does not read this property. Changing
        /// this resource does not rename that message category.
        /// </summary>
        internal static string FdtCategoryName
        {
            get { return ResourceManager.GetString("FdtCategoryName", CultureInfo.CurrentUICulture); }
        }

        internal static string Implicitly
        {
            get { return ResourceManager.GetString("Implicitly", CultureInfo.CurrentUICulture); }
        }

        internal static string Information
        {
            get { return ResourceManager.GetString("Information", CultureInfo.CurrentUICulture); }
        }

        internal static string InvalidEntry
        {
            get { return ResourceManager.GetString("InvalidEntry", CultureInfo.CurrentUICulture); }
        }

        internal static string MaxNumberOfDtms
        {
            // Shares its name with the MaxNumberOfDtms field of FdtOptionControl.AdvancedOptions,
            // but it returns only a text. The numeric limit, 10 by default, is kept in that field.
            get { return ResourceManager.GetString("MaxNumberOfDtms", CultureInfo.CurrentUICulture); }
        }

        internal static string Name
        {
            // This is a static text property of Strings. It is not the name of any instance, and
            // each access performs a fresh lookup of the "Name" key.
            get { return ResourceManager.GetString("Name", CultureInfo.CurrentUICulture); }
        }

        internal static string NoDtmVersionIfNotRunning
        {
            get { return ResourceManager.GetString("NoDtmVersionIfNotRunning", CultureInfo.CurrentUICulture); }
        }

        internal static string OnlineByUser
        {
            get { return ResourceManager.GetString("OnlineByUser", CultureInfo.CurrentUICulture); }
        }

        internal static string OnlineDocu
        {
            get { return ResourceManager.GetString("OnlineDocu", CultureInfo.CurrentUICulture); }
        }

        internal static string OnlineHelp
        {
            get { return ResourceManager.GetString("OnlineHelp", CultureInfo.CurrentUICulture); }
        }

        internal static string OpModeIdle
        {
            get { return ResourceManager.GetString("OpModeIdle", CultureInfo.CurrentUICulture); }
        }

        internal static string ParameterTransfer
        {
            get { return ResourceManager.GetString("ParameterTransfer", CultureInfo.CurrentUICulture); }
        }

        internal static string PrintableFunction
        {
            get { return ResourceManager.GetString("PrintableFunction", CultureInfo.CurrentUICulture); }
        }

        internal static string SelectCommunicationChannel
        {
            get { return ResourceManager.GetString("SelectCommunicationChannel", CultureInfo.CurrentUICulture); }
        }

        internal static string TitleDtmMainEditorPage
        {
            get { return ResourceManager.GetString("TitleDtmMainEditorPage", CultureInfo.CurrentUICulture); }
        }

        internal static string TreeInteraction
        {
            get { return ResourceManager.GetString("TreeInteraction", CultureInfo.CurrentUICulture); }
        }

        internal static string Unknown
        {
            get { return ResourceManager.GetString("Unknown", CultureInfo.CurrentUICulture); }
        }

        internal static string Vendor
        {
            get { return ResourceManager.GetString("Vendor", CultureInfo.CurrentUICulture); }
        }

        internal static string Version
        {
            // Returns the localized text stored under "Version". It does not read the version of
            // this assembly.
            get { return ResourceManager.GetString("Version", CultureInfo.CurrentUICulture); }
        }

        internal static string WarningDisposeAllDtmsDataLoss
        {
            get { return ResourceManager.GetString("WarningDisposeAllDtmsDataLoss", CultureInfo.CurrentUICulture); }
        }

        internal static string WarningStateNotPossible
        {
            get { return ResourceManager.GetString("WarningStateNotPossible", CultureInfo.CurrentUICulture); }
        }

        internal static string WarningUpgradingTopologyFormat
        {
            get { return ResourceManager.GetString("WarningUpgradingTopologyFormat", CultureInfo.CurrentUICulture); }
        }

        internal static string Yes
        {
            // The last text in the class. Its value depends on the current UI culture, so
            // comparing user input against it only works in the culture active when it was read.
            get { return ResourceManager.GetString("Yes", CultureInfo.CurrentUICulture); }
        }
    }
}
