using System;

using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.VisualElem
{
    /// <summary>
    /// Base class for option key access.
    /// </summary>
    internal abstract class OptionHelper
    {
        /// <summary>
        /// The subkey containg the configuration.
        /// </summary>
        private const string SUB_KEY = "{246001F4-279D-43AC-B241-948EB31120E1}";

        /// <summary>
        /// String constant key for attribute <see cref="DebugMode" />.
        /// </summary>
        private const string DEBUG_MODE = "DebugMode";

		/// <summary>
		/// String constant key for attribute <see cref="StandardTextFile" />.
		/// </summary>
        public const string STANDARD_TEXT_FILE = "StandardTextFile";

		/// <summary>
		/// String constant key for attribute <see cref="GridActive" />.
		/// </summary>
        private const string GRID_ACTIVE = "GridActive";

		/// <summary>
		/// String constant key for attribute <see cref="GridSize" />.
		/// </summary>
        private const string GRID_SIZE = "GridSize";

		/// <summary>
		/// String constant key for attribute <see cref="GeneralPropertySupport" />.
		/// </summary>
        private const string GENERAL_PROPERTY_SUPPORT = "GeneralPropertySupport";

		/// <summary>
        /// Is current project loaded with general properties support 
		/// </summary>
        public static bool GeneralPropertySupport
        {
            get
            {
                // The value is looked up in a fixed order: the project option, then the
                // system-user option, then the "Visualization" section of the OEM customization.
                // If none of them holds a value, the result is false.
                bool bGeneralPropertySupport = false;

                // Testing with typeof(bool) guards the cast below. A value stored under another
                // type counts as absent, so the lookup moves on to the next source.
                if (ProjectOptionKey.HasValue(GENERAL_PROPERTY_SUPPORT, typeof(bool)))
                {
                    bGeneralPropertySupport = (bool)ProjectOptionKey[GENERAL_PROPERTY_SUPPORT];
                }
                else if (OptionKey.HasValue(GENERAL_PROPERTY_SUPPORT, typeof(bool)))
                {
                    bGeneralPropertySupport = (bool)OptionKey[GENERAL_PROPERTY_SUPPORT];
                }
                else
                {
                    // If the engine does not implement IEngine3, the OEM lookup is skipped and the
                    // result stays false.
                    IEngine3 engine3 = SystemInstances.Engine as IEngine3;

                    if (engine3 != null)
                    {
                        IOEMCustomization oem = engine3.OEMCustomization;

                        if (oem.HasValue("Visualization", GENERAL_PROPERTY_SUPPORT))
                        {
                            bGeneralPropertySupport = oem.GetBoolValue("Visualization", GENERAL_PROPERTY_SUPPORT);
                        }
                    }
                }

                return bGeneralPropertySupport;
            }
        }

        /// <summary>
        /// Is debugmode enabled.
        /// </summary>
        public static bool DebugMode
        {
            get
            {
                // Default: false
                return (OptionKey.HasValue(DEBUG_MODE, typeof(bool)) && (bool)OptionKey[DEBUG_MODE]);
            }
            set
            {
                // Writes go only to the system-user key. Nothing here writes the project key, so a
                // project value set elsewhere still overrides this one in GeneralPropertySupport.
                OptionKey[DEBUG_MODE] = value;
            }
        }

        /// <summary>
        /// Is the display grid active?
        /// </summary>
        public static bool GridActive
        {
            get
            {
                // Default: false
                return (OptionKey.HasValue(GRID_ACTIVE, typeof(bool)) && (bool)OptionKey[GRID_ACTIVE]);
            }
            set
            {
                OptionKey[GRID_ACTIVE] = value;
            }
        }

        /// <summary>
        /// Height and width of the grid points, if enabled.
        /// </summary>
        public static int GridSize
        {
            get
            {
                // A value stored under a type other than int is ignored and the default of 10 is
                // returned.
                if (OptionKey.HasValue(GRID_SIZE, typeof(int)))
                {
                    return (int)OptionKey[GRID_SIZE];
                }

                // DEFAULT
                return 10;
            }
            set
            {
                OptionKey[GRID_SIZE] = value;
            }
        }

        /// <summary>
        /// Gets/sets the path and filename of the standard text file.
        /// </summary>
        public static string StandardTextFile
        {
            get
            {
                if (OptionKey.HasValue(STANDARD_TEXT_FILE, typeof(string)))
                {
                    return (string)OptionKey[STANDARD_TEXT_FILE];
                }

                // A missing value, or one of another type, reads as an empty string rather than
                // null.
                return String.Empty;
            }
            set
            {
                OptionKey[STANDARD_TEXT_FILE] = value;
            }
        }

        /// <summary>
        /// The option key containing the configuration.
        /// </summary>
        private static IOptionKey ProjectOptionKey
        {
            get
            {
                // The subkey is fetched through CreateSubKey on every access and is not cached.
                return SystemInstances.OptionStorage.GetRootKey(OptionRoot.Project).CreateSubKey(SUB_KEY);
            }
        }

        /// <summary>
        /// The option key containing the configuration.
        /// </summary>
        private static IOptionKey OptionKey
        {
            get
            {
                return SystemInstances.OptionStorage.GetRootKey(OptionRoot.SystemUser).CreateSubKey(SUB_KEY);
            }
        }
    }
}
