using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.OnlineUI;

namespace PELTELOR.ElreVia.Trace
{
    /// <summary>
    /// Utility class for access of UserOptions
    /// </summary>
    static class UserOptions
    {
        /// <summary>
        /// the last directory used in the trace explorer... 
        /// </summary>
        public static string LastTraceFilePath
        {
            get
            {
                // A missing value or a value that is not a string reads as an empty string.
                if (OptionKey.HasValue(TRACE_DIRECTORY, typeof(string)))
                {
                    return (string)OptionKey[TRACE_DIRECTORY];
                }
                return string.Empty;
            }
            set
            {
                OptionKey[TRACE_DIRECTORY] = value;
            }
        }
        /// <summary>
        /// The last directory where a trace configuration resides in...
        /// </summary>
        public static string LastTraceConfigFilePath
        {
            get
            {
                if (OptionKey.HasValue(TRACE_CONFIG_DIRECTORY, typeof(string)))
                {
                    return (string)OptionKey[TRACE_CONFIG_DIRECTORY];
                }
                return string.Empty;
            }
            set
            {
                OptionKey[TRACE_CONFIG_DIRECTORY] = value;
            }
        }
        #region implementation
        private static IOptionKey OptionKey
        {
            get
            {
                // get the base key
                var bkey = SystemInstances.OptionStorage.GetRootKey(OptionRoot.USER_WORKSTATION);
                // Both directories live in one subkey under the user-workstation root. The subkey
                // is opened on every access, and changing its name loses the stored values.
                return bkey.CreateSubKey(SUB_KEY);
            }
        }

        private static readonly string TRACE_DIRECTORY = "LastTraceDirectory";
        private static readonly string TRACE_CONFIG_DIRECTORY = "LastTraceConfigDirectory";
        private static readonly string SUB_KEY = "{6B0C73FC-7731-43e1-BDAA-9FD6A99900A5}"; // Guids can have a different format 
        #endregion
    }
}
