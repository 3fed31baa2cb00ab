/*
 * Stores the code-generation switch for unicode strings as a boolean in a local option sub-key,
 * and reads it as false when no boolean value is stored there.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.Core.Components;

using PELTELOR.ElreVia.Core.Options;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
    internal static class OptionHelper
    {
        #region Option Members

        #region unicode strings
        private const string UNICODE_STRINGS = "UnicodeStrings";

        /// <summary>return true, if unicode strings should be used</summary>
        internal static bool UnicodeStrings
        {
            get
            {
                bool unicodeStrings = false;

                // The type check means a missing value, or a value that is not a bool, leaves the
                // default false in place instead of failing on the cast.
                if (OptionKey.HasValue(UNICODE_STRINGS, typeof(bool)))
                {
                    unicodeStrings = (bool)OptionKey[UNICODE_STRINGS];
                }

                return unicodeStrings;
            }
            set
            {
                OptionKey[UNICODE_STRINGS] = value;
            }
        }
        #endregion unicode strings

        #endregion Option Members


        #region tools
        private static IOptionKey OptionKey
        {
            // Each access resolves the key again from the option storage through the local root
            // and SUB_KEY, so nothing is cached between reads and writes.
            get { return SystemInstances.OptionStorage.GetRootKey(OptionRoot.Local).CreateSubKey(SUB_KEY); }
        }
        #endregion tools

        private const string SUB_KEY = "{246001F4-279D-43AC-B241-948EB31120E1}";
    }
}
