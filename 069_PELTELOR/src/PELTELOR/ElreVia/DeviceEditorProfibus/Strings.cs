/*
 * Looks up the Profibus device editor's localized texts and its logo in the resources embedded in
 * this assembly under the base name PELTELOR.ElreVia.DeviceEditorProfibus.Strings. One
 * ResourceManager is built on first use and kept in a static field, and every property goes
 * through it. Each property passes CultureInfo.CurrentUICulture at the moment it is read, so a
 * change of the calling thread's UI culture shows up on the next read without a new manager. No
 * text is cached here, so a caller that stores a returned string keeps the language that was
 * current when it read it. Among the callers in this document are the GSD converter factory (its
 * name and file filter) and UserParameterControl (its checkbox and button labels).
 */
using System.Drawing;
using System.Globalization;
using System.Resources;

namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
    /// <summary>
    /// The part's localized texts and its logo (Strings.resx).
    /// </summary>
    internal class Strings
    {
        /// <summary>
        /// Null until ResourceManager is first read; after that it holds the one manager that every
        /// property uses.
        /// </summary>
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                // The manager is created only on the first read. The base name must equal the
                // namespace-qualified name of the embedded resources, and lookups search the
                // assembly that holds Strings, so renaming either the resources or their namespace
                // makes every lookup below fail.
                if (resourceMan == null)
                    resourceMan = new ResourceManager("PELTELOR.ElreVia.DeviceEditorProfibus.Strings", typeof(Strings).Assembly);
                return resourceMan;
            }
        }

        internal static string BusAddressString_Profibus
        {
            // If the current UI culture has no entry for the key, the ResourceManager falls back
            // through the parent cultures to the neutral resources. If no culture has the key,
            // GetString returns null, and the caller gets null rather than an exception.
            get { return ResourceManager.GetString("BusAddressString_Profibus", CultureInfo.CurrentUICulture); }
        }

        internal static string ComfirmBusInit
        {
            get { return ResourceManager.GetString("ComfirmBusInit", CultureInfo.CurrentUICulture); }
        }

        internal static string ConfirmBusInit_ConfigChanged
        {
            get { return ResourceManager.GetString("ConfirmBusInit_ConfigChanged", CultureInfo.CurrentUICulture); }
        }

        internal static string DPModuleFIO_Desc
        {
            get { return ResourceManager.GetString("DPModuleFIO_Desc", CultureInfo.CurrentUICulture); }
        }

        /// <summary>
        /// GsdDeviceDescriptionConverterFactory.Name returns this text as the converter's display
        /// name. It is read again each time Name is read, so the name follows the current UI
        /// culture.
        /// </summary>
        internal static string GsdConverter_Name
        {
            get { return ResourceManager.GetString("GsdConverter_Name", CultureInfo.CurrentUICulture); }
        }

        /// <summary>
        /// GsdDeviceDescriptionConverterFactory.FileFilter hands this text on unchanged as the file
        /// filter of the repository's import. The filter's syntax therefore comes entirely from the
        /// resource, and every translation has to keep a valid filter string.
        /// </summary>
        internal static string GsdConverter_FileFilter
        {
            get { return ResourceManager.GetString("GsdConverter_FileFilter", CultureInfo.CurrentUICulture); }
        }

        internal static string DPParametersPage_Name
        {
            get { return ResourceManager.GetString("DPParametersPage_Name", CultureInfo.CurrentUICulture); }
        }

        internal static string DPModuleParametersPage_Name
        {
            get { return ResourceManager.GetString("DPModuleParametersPage_Name", CultureInfo.CurrentUICulture); }
        }

        internal static string DPFParameterPage_Name
        {
            get { return ResourceManager.GetString("DPFParameterPage_Name", CultureInfo.CurrentUICulture); }
        }

        internal static string DPMasterPrm_UnitColumn
        {
            get { return ResourceManager.GetString("DPMasterPrm_UnitColumn", CultureInfo.CurrentUICulture); }
        }

        internal static string DPSlaveUsrPrm_Byte
        {
            get { return ResourceManager.GetString("DPSlaveUsrPrm_Byte", CultureInfo.CurrentUICulture); }
        }

        internal static string DPSlaveUsrPrm_ParameterColumn
        {
            get { return ResourceManager.GetString("DPSlaveUsrPrm_ParameterColumn", CultureInfo.CurrentUICulture); }
        }

        internal static string DPSlaveUsrPrm_ValueColumn
        {
            get { return ResourceManager.GetString("DPSlaveUsrPrm_ValueColumn", CultureInfo.CurrentUICulture); }
        }

        internal static string DPSlaveUsrPrm_ValueRangeByte
        {
            get { return ResourceManager.GetString("DPSlaveUsrPrm_ValueRangeByte", CultureInfo.CurrentUICulture); }
        }

        internal static string DPSlaveUsrPrm_ValueRangeColumn
        {
            get { return ResourceManager.GetString("DPSlaveUsrPrm_ValueRangeColumn", CultureInfo.CurrentUICulture); }
        }

        /// <summary>
        /// UserParameterControl reads this only once, in its constructor, to label its symbolic
        /// checkbox. A later change of UI culture does not relabel a control that already exists.
        /// </summary>
        internal static string DPSlaveUsrPrm_Symbolic
        {
            get { return ResourceManager.GetString("DPSlaveUsrPrm_Symbolic", CultureInfo.CurrentUICulture); }
        }

        /// <summary>
        /// UserParameterControl reads this once, in its constructor, for the caption of its
        /// defaults button. Clicking that button calls SetToDefault on the container and then
        /// refreshes the rows.
        /// </summary>
        internal static string DPSlaveUsrPrm_Defaults
        {
            get { return ResourceManager.GetString("DPSlaveUsrPrm_Defaults", CultureInfo.CurrentUICulture); }
        }

        internal static string DPGroupForm_Title
        {
            get { return ResourceManager.GetString("DPGroupForm_Title", CultureInfo.CurrentUICulture); }
        }

        internal static string DPGroupForm_Group
        {
            get { return ResourceManager.GetString("DPGroupForm_Group", CultureInfo.CurrentUICulture); }
        }

        internal static string DPGroupForm_Cancel
        {
            get { return ResourceManager.GetString("DPGroupForm_Cancel", CultureInfo.CurrentUICulture); }
        }

        internal static string DPSlave_Lock
        {
            get { return ResourceManager.GetString("DPSlave_Lock", CultureInfo.CurrentUICulture); }
        }

        internal static string DPSlave_TSDRUnlock
        {
            get { return ResourceManager.GetString("DPSlave_TSDRUnlock", CultureInfo.CurrentUICulture); }
        }

        internal static string DPSlave_Unlock
        {
            get { return ResourceManager.GetString("DPSlave_Unlock", CultureInfo.CurrentUICulture); }
        }

        internal static string DPSlave_WillBeUnlocked
        {
            get { return ResourceManager.GetString("DPSlave_WillBeUnlocked", CultureInfo.CurrentUICulture); }
        }

        internal static string ErrorBaudrateNotSupported
        {
            get { return ResourceManager.GetString("ErrorBaudrateNotSupported", CultureInfo.CurrentUICulture); }
        }

        internal static string ErrorConnectTarget
        {
            get { return ResourceManager.GetString("ErrorConnectTarget", CultureInfo.CurrentUICulture); }
        }

        internal static string ErrorDeviceConnection
        {
            get { return ResourceManager.GetString("ErrorDeviceConnection", CultureInfo.CurrentUICulture); }
        }

        internal static string ErrorMasterDataLen
        {
            get { return ResourceManager.GetString("ErrorMasterDataLen", CultureInfo.CurrentUICulture); }
        }

        internal static string ErrorMasterMaxInputs
        {
            get { return ResourceManager.GetString("ErrorMasterMaxInputs", CultureInfo.CurrentUICulture); }
        }

        internal static string ErrorMasterMaxOutputs
        {
            get { return ResourceManager.GetString("ErrorMasterMaxOutputs", CultureInfo.CurrentUICulture); }
        }

        internal static string ErrorMasterMaxTSDR_gt_TSL
        {
            get { return ResourceManager.GetString("ErrorMasterMaxTSDR_gt_TSL", CultureInfo.CurrentUICulture); }
        }

        internal static string ErrorMaxCfgData
        {
            get { return ResourceManager.GetString("ErrorMaxCfgData", CultureInfo.CurrentUICulture); }
        }

        internal static string ErrorMaxInputs
        {
            get { return ResourceManager.GetString("ErrorMaxInputs", CultureInfo.CurrentUICulture); }
        }

        internal static string ErrorMaxOutputs
        {
            get { return ResourceManager.GetString("ErrorMaxOutputs", CultureInfo.CurrentUICulture); }
        }

        internal static string ErrorMaxUsrPrmData
        {
            get { return ResourceManager.GetString("ErrorMaxUsrPrmData", CultureInfo.CurrentUICulture); }
        }

        internal static string ErrorSlaveDataLen
        {
            get { return ResourceManager.GetString("ErrorSlaveDataLen", CultureInfo.CurrentUICulture); }
        }

        internal static string ErrorSlaveMaxInputs
        {
            get { return ResourceManager.GetString("ErrorSlaveMaxInputs", CultureInfo.CurrentUICulture); }
        }

        internal static string ErrorSlaveMaxOutputs
        {
            get { return ResourceManager.GetString("ErrorSlaveMaxOutputs", CultureInfo.CurrentUICulture); }
        }

        internal static string ErrorSlaveMaxTSDR
        {
            get { return ResourceManager.GetString("ErrorSlaveMaxTSDR", CultureInfo.CurrentUICulture); }
        }

        internal static string ErrorSlaveMinTSDR
        {
            get { return ResourceManager.GetString("ErrorSlaveMinTSDR", CultureInfo.CurrentUICulture); }
        }

        internal static string Error_AddingDeviceToRepository
        {
            get { return ResourceManager.GetString("Error_AddingDeviceToRepository", CultureInfo.CurrentUICulture); }
        }

        internal static string Error_Double_Address
        {
            get { return ResourceManager.GetString("Error_Double_Address", CultureInfo.CurrentUICulture); }
        }

        internal static string Error_MissingGsd
        {
            get { return ResourceManager.GetString("Error_MissingGsd", CultureInfo.CurrentUICulture); }
        }

        internal static string Error_NoLicense
        {
            get { return ResourceManager.GetString("Error_NoLicense", CultureInfo.CurrentUICulture); }
        }

        internal static string Error_Plugin_Missing
        {
            get { return ResourceManager.GetString("Error_Plugin_Missing", CultureInfo.CurrentUICulture); }
        }

        internal static string Error_Unkown_service
        {
            get { return ResourceManager.GetString("Error_Unkown_service", CultureInfo.CurrentUICulture); }
        }

        internal static string ImportedFromDTM
        {
            get { return ResourceManager.GetString("ImportedFromDTM", CultureInfo.CurrentUICulture); }
        }

        internal static string InvalidGSD
        {
            get { return ResourceManager.GetString("InvalidGSD", CultureInfo.CurrentUICulture); }
        }

        internal static string MessageIsMaster
        {
            get { return ResourceManager.GetString("MessageIsMaster", CultureInfo.CurrentUICulture); }
        }

        internal static string No_Gateway
        {
            get { return ResourceManager.GetString("No_Gateway", CultureInfo.CurrentUICulture); }
        }

        internal static string ScanConfigMissmatch
        {
            get { return ResourceManager.GetString("ScanConfigMissmatch", CultureInfo.CurrentUICulture); }
        }

        internal static string ScanConfigNotAvailable
        {
            get { return ResourceManager.GetString("ScanConfigNotAvailable", CultureInfo.CurrentUICulture); }
        }

        internal static string ScanModuleIdentnumberMismatch
        {
            get { return ResourceManager.GetString("ScanModuleIdentnumberMismatch", CultureInfo.CurrentUICulture); }
        }

        internal static string ScanModuleNew
        {
            get { return ResourceManager.GetString("ScanModuleNew", CultureInfo.CurrentUICulture); }
        }

        internal static string ScanModuleOk
        {
            get { return ResourceManager.GetString("ScanModuleOk", CultureInfo.CurrentUICulture); }
        }

        internal static string UnexpectedError
        {
            get { return ResourceManager.GetString("UnexpectedError", CultureInfo.CurrentUICulture); }
        }

        /// <summary>
        /// GetObject returns an object, and this cast turns it into a Bitmap. The cast yields null
        /// when the resource is absent and throws InvalidCastException when the stored object is
        /// not a Bitmap. Like the texts, the logo is looked up under the current UI culture, so a
        /// culture-specific image would take precedence over the neutral one.
        /// </summary>
        internal static Bitmap profibuslogo
        {
            get { return (Bitmap)ResourceManager.GetObject("profibuslogo", CultureInfo.CurrentUICulture); }
        }
    }
}
