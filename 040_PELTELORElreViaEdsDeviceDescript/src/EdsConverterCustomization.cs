/*
 * Reads optional OEM settings for the EDS converter from the EDSConverter section of the engine's
 * customization. GetCustomizationValue returns null when the engine is not an IEngine3, has no
 * customization or lacks the key. Each flag falls back to a default when its value is null or not
 * a bool: DCF support defaults to true and filename versioning to false.
 */
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.EdsDeviceDescriptionConverter
{
    public class EDSConverterCustomization
    {
        public const string EDSCONVERTERSECTION = "EDSConverter";
        public const string ISDCFSUPPORTED = "IsDCFSupported";
        public const string CANOPEN_FILENAME_VERSIONING = "CANopen_FilenameVersioning";

        public static bool IsDCFSupported
        {
            get
            {
                object oKeyValue = GetCustomizationValue(ISDCFSUPPORTED);
                return oKeyValue is bool ? (bool)oKeyValue : true;
            }
        }
        public static bool CANopenFilenameVersioning
        {
            get
            {
                object oKeyValue = GetCustomizationValue(CANOPEN_FILENAME_VERSIONING);
                return oKeyValue is bool ? (bool)oKeyValue : false;
            }
        }
        /// <summary>
        /// Exceptions thrown by GetValue are swallowed, so a setting that cannot be read acts like
        /// a missing one.
        /// </summary>
        internal static object GetCustomizationValue(string stKey)
        {
            IEngine3 engine = SystemInstances.Engine as IEngine3;
            IOEMCustomization oemcustomization = engine != null ? engine.OEMCustomization : null;

            bool bHasCanOpenVersioning = oemcustomization != null && oemcustomization.HasValue(EDSCONVERTERSECTION, stKey);
            if (bHasCanOpenVersioning)
            {
                try
                {
                    return oemcustomization.GetValue(EDSCONVERTERSECTION, stKey);
                }
                catch
                {
                }
            }

            return null;
        }
    }
}
