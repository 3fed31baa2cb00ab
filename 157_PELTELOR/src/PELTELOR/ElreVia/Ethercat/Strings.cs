/*
 * Localized texts and one bitmap, each read by a static property that looks up a fixed key in the
 * PELTELOR.ElreVia.Ethercat.Strings resources of this assembly. All properties go through one
 * ResourceManager, built on the first read and then kept in a static field, and all pass the
 * static Culture, so a single assignment to Culture changes what every later read returns. Texts
 * are not cached here, so each read is a fresh lookup, and only the logo needs its entry to hold a
 * Bitmap rather than a string. This Culture and the one in SafetyStrings are set separately, so
 * switching one leaves the other's texts in their own culture.
 */
namespace PELTELOR.ElreVia.Ethercat
{
    /// <summary>The part's localized strings (resources PELTELOR.ElreVia.Ethercat.Strings).</summary>
    internal class Strings
    {
        /// <summary>
        /// Null until the first read of ResourceManager and never reset, so the manager, with the
        /// resource sets it loads, is kept for the life of the process.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // The null test runs on every property read; only the first read builds the
                // manager.
                if (object.ReferenceEquals(resourceMan, null))
                    resourceMan = new global::System.Resources.ResourceManager("PELTELOR.ElreVia.Ethercat.Strings", typeof(Strings).Assembly);
                return resourceMan;
            }
        }

        /// <summary>
        /// While this is null, each lookup uses the calling thread's current UI culture, so two
        /// threads can get different texts for one key; once it is set, it overrides that for every
        /// thread.
        /// </summary>
        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        /// <summary>
        /// The key literal decides the entry. A key missing from the chosen culture falls back to
        /// parent cultures and then to the neutral resources, one found nowhere gives null, and an
        /// entry that isn't a string throws InvalidOperationException.
        /// </summary>
        internal static string ButtonScanAssignAddress { get { return ResourceManager.GetString("ButtonScanAssignAddress", Culture); } }
        /// <summary>
        /// Cancel and OK are plain texts; reading them has no bearing on any dialog's result.
        /// </summary>
        internal static string Cancel { get { return ResourceManager.GetString("Cancel", Culture); } }
        internal static string Channel { get { return ResourceManager.GetString("Channel", Culture); } }
        internal static string ColumnScanAliasAddress { get { return ResourceManager.GetString("ColumnScanAliasAddress", Culture); } }
        internal static string CompleteAccess { get { return ResourceManager.GetString("CompleteAccess", Culture); } }
        internal static string DeleteSDO { get { return ResourceManager.GetString("DeleteSDO", Culture); } }
        internal static string DeviceAttention { get { return ResourceManager.GetString("DeviceAttention", Culture); } }
        internal static string EL6224SettingsPageName { get { return ResourceManager.GetString("EL6224SettingsPageName", Culture); } }
        internal static string ESIMessageCategory { get { return ResourceManager.GetString("ESIMessageCategory", Culture); } }
        /// <summary>
        /// Keys are matched exactly, so each literal must keep the spelling of its resource entry's
        /// name even where that differs from ordinary spelling.
        /// </summary>
        internal static string ErrorAdapterUnkown { get { return ResourceManager.GetString("ErrorAdapterUnkown", Culture); } }
        internal static string ErrorAliasAddressDouble { get { return ResourceManager.GetString("ErrorAliasAddressDouble", Culture); } }
        internal static string ErrorCreateTaskFailure { get { return ResourceManager.GetString("ErrorCreateTaskFailure", Culture); } }
        /// <summary>
        /// The ErrorECATFoE_ keys differ only in their suffix, and nothing in this class maps a
        /// number to a property. Properties are ordered by key string, so _10 sits between _1 and
        /// _2, and _200 between _2 and _3; that order has no effect on lookup.
        /// </summary>
        internal static string ErrorECATFoE_0 { get { return ResourceManager.GetString("ErrorECATFoE_0", Culture); } }
        internal static string ErrorECATFoE_1 { get { return ResourceManager.GetString("ErrorECATFoE_1", Culture); } }
        internal static string ErrorECATFoE_10 { get { return ResourceManager.GetString("ErrorECATFoE_10", Culture); } }
        internal static string ErrorECATFoE_2 { get { return ResourceManager.GetString("ErrorECATFoE_2", Culture); } }
        internal static string ErrorECATFoE_200 { get { return ResourceManager.GetString("ErrorECATFoE_200", Culture); } }
        internal static string ErrorECATFoE_201 { get { return ResourceManager.GetString("ErrorECATFoE_201", Culture); } }
        internal static string ErrorECATFoE_202 { get { return ResourceManager.GetString("ErrorECATFoE_202", Culture); } }
        internal static string ErrorECATFoE_3 { get { return ResourceManager.GetString("ErrorECATFoE_3", Culture); } }
        internal static string ErrorECATFoE_4 { get { return ResourceManager.GetString("ErrorECATFoE_4", Culture); } }
        internal static string ErrorECATFoE_5 { get { return ResourceManager.GetString("ErrorECATFoE_5", Culture); } }
        internal static string ErrorECATFoE_6 { get { return ResourceManager.GetString("ErrorECATFoE_6", Culture); } }
        internal static string ErrorECATFoE_7 { get { return ResourceManager.GetString("ErrorECATFoE_7", Culture); } }
        internal static string ErrorECATFoE_8 { get { return ResourceManager.GetString("ErrorECATFoE_8", Culture); } }
        internal static string ErrorECATFoE_9 { get { return ResourceManager.GetString("ErrorECATFoE_9", Culture); } }
        internal static string ErrorECATFoE_GeneralError { get { return ResourceManager.GetString("ErrorECATFoE_GeneralError", Culture); } }
        internal static string ErrorExportNotInstalledDevDesc { get { return ResourceManager.GetString("ErrorExportNotInstalledDevDesc", Culture); } }
        internal static string ErrorExportingXML { get { return ResourceManager.GetString("ErrorExportingXML", Culture); } }
        internal static string ErrorFSoEAddressDouble { get { return ResourceManager.GetString("ErrorFSoEAddressDouble", Culture); } }
        internal static string ErrorImportXml { get { return ResourceManager.GetString("ErrorImportXml", Culture); } }
        internal static string ErrorNoTaskconfig { get { return ResourceManager.GetString("ErrorNoTaskconfig", Culture); } }
        internal static string ErrorOptionalDevice { get { return ResourceManager.GetString("ErrorOptionalDevice", Culture); } }
        internal static string ErrorServiceUnknown { get { return ResourceManager.GetString("ErrorServiceUnknown", Culture); } }
        internal static string ErrorSetSourceMacID { get { return ResourceManager.GetString("ErrorSetSourceMacID", Culture); } }
        internal static string Error_Value_not_allowed { get { return ResourceManager.GetString("Error_Value_not_allowed", Culture); } }
        internal static string EtherCATEoEPageName { get { return ResourceManager.GetString("EtherCATEoEPageName", Culture); } }
        /// <summary>
        /// Filter texts are returned exactly as stored; whatever format their consumer needs must
        /// already be in the resource text.
        /// </summary>
        internal static string EtherCATFirmwareFiles_Filter { get { return ResourceManager.GetString("EtherCATFirmwareFiles_Filter", Culture); } }
        internal static string EtherCATMasterPageName { get { return ResourceManager.GetString("EtherCATMasterPageName", Culture); } }
        internal static string EtherCATMessageCategory { get { return ResourceManager.GetString("EtherCATMessageCategory", Culture); } }
        internal static string EtherCATOnlinePageName { get { return ResourceManager.GetString("EtherCATOnlinePageName", Culture); } }
        internal static string EtherCATSDOPageName { get { return ResourceManager.GetString("EtherCATSDOPageName", Culture); } }
        internal static string EtherCATSlavePageName { get { return ResourceManager.GetString("EtherCATSlavePageName", Culture); } }
        internal static string EtherCATTerminalConfiguration_Filter { get { return ResourceManager.GetString("EtherCATTerminalConfiguration_Filter", Culture); } }
        internal static string EthercatDeviceDescriptionConverter_Filter { get { return ResourceManager.GetString("EthercatDeviceDescriptionConverter_Filter", Culture); } }
        internal static string EthercatDeviceDescriptionConverter_Name { get { return ResourceManager.GetString("EthercatDeviceDescriptionConverter_Name", Culture); } }
        internal static string FileName { get { return ResourceManager.GetString("FileName", Culture); } }
        internal static string FileUpDownload_Title { get { return ResourceManager.GetString("FileUpDownload_Title", Culture); } }
        internal static string IDNSelect_Title { get { return ResourceManager.GetString("IDNSelect_Title", Culture); } }
        internal static string MessageWriteEEprom { get { return ResourceManager.GetString("MessageWriteEEprom", Culture); } }
        internal static string MessageWriteEEpromWatchdogExpired { get { return ResourceManager.GetString("MessageWriteEEpromWatchdogExpired", Culture); } }
        internal static string NetworkAdapters_Title { get { return ResourceManager.GetString("NetworkAdapters_Title", Culture); } }
        /// <summary>
        /// The underscore is part of the key; property names and key strings are kept identical
        /// throughout the class.
        /// </summary>
        internal static string No_Gateway { get { return ResourceManager.GetString("No_Gateway", Culture); } }
        internal static string NumberOfCRCSlaves { get { return ResourceManager.GetString("NumberOfCRCSlaves", Culture); } }
        internal static string OK { get { return ResourceManager.GetString("OK", Culture); } }
        /// <summary>
        /// These properties are in alphabetical key order, and that order carries no meaning; each
        /// text is looked up on its own.
        /// </summary>
        internal static string OperationMode_BootStrap { get { return ResourceManager.GetString("OperationMode_BootStrap", Culture); } }
        internal static string OperationMode_Init { get { return ResourceManager.GetString("OperationMode_Init", Culture); } }
        internal static string OperationMode_Operational { get { return ResourceManager.GetString("OperationMode_Operational", Culture); } }
        internal static string OperationMode_Preoperational { get { return ResourceManager.GetString("OperationMode_Preoperational", Culture); } }
        internal static string OperationMode_SafeOperational { get { return ResourceManager.GetString("OperationMode_SafeOperational", Culture); } }
        /// <summary>
        /// Password and User are keys of this resource set. SafetyStrings has keys with the same
        /// names but keeps its own texts, so editing one leaves the other as it was.
        /// </summary>
        internal static string Password { get { return ResourceManager.GetString("Password", Culture); } }
        internal static string QueryImportXml { get { return ResourceManager.GetString("QueryImportXml", Culture); } }
        internal static string RestoreMode_Title { get { return ResourceManager.GetString("RestoreMode_Title", Culture); } }
        internal static string SDOSelect_Title { get { return ResourceManager.GetString("SDOSelect_Title", Culture); } }
        internal static string SafetyParameterPageName { get { return ResourceManager.GetString("SafetyParameterPageName", Culture); } }
        internal static string TaskConfigEditorFactoryName { get { return ResourceManager.GetString("TaskConfigEditorFactoryName", Culture); } }
        internal static string Timestamp { get { return ResourceManager.GetString("Timestamp", Culture); } }
        /// <summary>
        /// Header texts are fetched anew on each read, so headers that were built once keep the
        /// language that was current when they were built, even after Culture changes.
        /// </summary>
        internal static string TreetableColumnAbort { get { return ResourceManager.GetString("TreetableColumnAbort", Culture); } }
        internal static string TreetableColumnBitLength { get { return ResourceManager.GetString("TreetableColumnBitLength", Culture); } }
        internal static string TreetableColumnComment { get { return ResourceManager.GetString("TreetableColumnComment", Culture); } }
        internal static string TreetableColumnDefault { get { return ResourceManager.GetString("TreetableColumnDefault", Culture); } }
        internal static string TreetableColumnFlags { get { return ResourceManager.GetString("TreetableColumnFlags", Culture); } }
        internal static string TreetableColumnIndexSubIndex { get { return ResourceManager.GetString("TreetableColumnIndexSubIndex", Culture); } }
        internal static string TreetableColumnJump { get { return ResourceManager.GetString("TreetableColumnJump", Culture); } }
        internal static string TreetableColumnLine { get { return ResourceManager.GetString("TreetableColumnLine", Culture); } }
        internal static string TreetableColumnName { get { return ResourceManager.GetString("TreetableColumnName", Culture); } }
        internal static string TreetableColumnNextLine { get { return ResourceManager.GetString("TreetableColumnNextLine", Culture); } }
        internal static string TreetableColumnType { get { return ResourceManager.GetString("TreetableColumnType", Culture); } }
        internal static string TreetableColumnValue { get { return ResourceManager.GetString("TreetableColumnValue", Culture); } }
        internal static string User { get { return ResourceManager.GetString("User", Culture); } }
        internal static string UserDefinedDCSettings { get { return ResourceManager.GetString("UserDefinedDCSettings", Culture); } }
        internal static string VerifyEepromFailed { get { return ResourceManager.GetString("VerifyEepromFailed", Culture); } }
        /// <summary>
        /// Version and VersionHistory_Title are separate resource entries; neither is taken from
        /// the assembly's version.
        /// </summary>
        internal static string Version { get { return ResourceManager.GetString("Version", Culture); } }
        internal static string VersionHistory_Title { get { return ResourceManager.GetString("VersionHistory_Title", Culture); } }
        internal static string Wrong_MACAddress { get { return ResourceManager.GetString("Wrong_MACAddress", Culture); } }
        /// <summary>
        /// GetObject returns the stored object, which the cast turns into a Bitmap: a missing key
        /// gives null and passes the cast, while an entry of another type throws
        /// InvalidCastException.
        /// </summary>
        internal static System.Drawing.Bitmap logo { get { return (System.Drawing.Bitmap)ResourceManager.GetObject("logo", Culture); } }
    }
}
