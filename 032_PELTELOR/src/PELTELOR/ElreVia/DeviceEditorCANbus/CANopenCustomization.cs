/*
 * Reads boolean settings from the DeviceEditorCANbus section of the engine's OEM customization.
 * Each property passes its key to GetCustomizationValue and falls back to a fixed default when the
 * value is missing or is not a bool. Three of the four settings default to true, and
 * SupressMessagesOnUpdate defaults to false. Values are read again on every access and are never
 * cached.
 */
namespace PELTELOR.ElreVia.DeviceEditorCANbus
{
    public class CANopenCustomization
    {
        public const string DEVICEEDITORCANBUSSECTION = "DeviceEditorCANbus";

        #region AutoKeepConfigurationOnUpdate

        public const string AUTOKEEPCONFIGURATION = "AutoKeepConfigurationOnUpdate";
        public static bool AutoKeepConfigurationOnUpdate
        {
            get
            {
                object objValue = GetCustomizationValue(AUTOKEEPCONFIGURATION);
                // A value of any other type, such as the string "true", is not parsed; it falls
                // back to the default just like a missing key.
                if (objValue is bool)
                    return (bool)objValue;
                return true;
            }
        }

        #endregion

        #region SupressMessagesOnUpdate

        public const string SUPRESSMESSAGESONUPDATE = "SupressUpdateDeviceMessages";
        public static bool SupressMessagesOnUpdate
        {
            get
            {
                object objValue = GetCustomizationValue(SUPRESSMESSAGESONUPDATE);
                if (objValue is bool)
                    return (bool)objValue;
                return false;
            }
        }

        #endregion

        #region ProfileBasedAutoPDOMapping

        public const string PROFILEBASEDAUTOPDOMAPPING = "ProfileBasedAutoPDOMapping";
        public static bool ProfileBasedAutoPDOMapping
        {
            get
            {
                object objValue = GetCustomizationValue(PROFILEBASEDAUTOPDOMAPPING);
                if (objValue is bool)
                    return (bool)objValue;
                return true;
            }
        }

        #endregion

        #region SyncCycleTimeCheck

        public const string SYNCCYCLETIMECHECK = "SyncCycleTimeCheck";
        public static bool SyncCycleTimeCheck
        {
            get
            {
                object objValue = GetCustomizationValue(SYNCCYCLETIMECHECK);
                if (objValue is bool)
                    return (bool)objValue;
                return true;
            }
        }

        #endregion

        /// <summary>
        /// Returns null in four cases: when the engine does not implement IEngine3, when it has no
        /// OEM customization object, when the key is absent from the section, or when reading the
        /// value throws.
        /// </summary>
        internal static object GetCustomizationValue(string stKey)
        {
            PELTELOR.ElreVia.Core.IEngine3 engine = PELTELOR.ElreVia.Core.SystemInstances.Engine as PELTELOR.ElreVia.Core.IEngine3;
            PELTELOR.ElreVia.Core.IOEMCustomization oem = engine != null ? engine.OEMCustomization : null;
            if (oem != null && oem.HasValue(DEVICEEDITORCANBUSSECTION, stKey))
            {
                // An exception from GetValue is swallowed, so a failing read behaves the same as a
                // missing key.
                try { return oem.GetValue(DEVICEEDITORCANBUSSECTION, stKey); }
                catch { }
            }
            return null;
        }
    }
}
