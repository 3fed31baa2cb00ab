using PELTELOR.ElreVia.Core.Options;

namespace PELTELOR.ElreVia.CrossReferenceView
{
    /// <summary>
    /// SmartCodingOptionsHelper
    /// </summary>
    abstract class SmartCodingOptionsHelper
    {
        private static readonly string ENABLE_AUTOCROSSREF = @"EnableAutoCrossRef";

        /// <summary>
        /// The guid of the subkey in the optionkey
        /// </summary>
        private static readonly string SUB_KEY = @"{24F0D403-55B9-41af-A07F-8C46BDAEEF8E}";

        /// <summary>
        /// Returns the OptionKey
        /// </summary>
        private static IOptionKey OptionKey 
        {
            get
            {
                IOptionKey rootKey = ElreVia.Core.SystemInstances.OptionStorage.GetRootKey(OptionRoot.UserOptions);
                return rootKey.CreateSubKey(SUB_KEY);
            }
        }

        #region Conditionals

        /// <summary>
        /// Returns true, if the automatic cross reference option is enabled or not set
        /// </summary>
        public static bool EnableAutoCrossRef
        {
            get
            {
                // Treats a missing value, or one not stored as bool, as enabled. The short-circuit
                // keeps the cast from running unless a bool is present. The key is fetched twice,
                // each time through the root key.
                return (!OptionKey.HasValue(ENABLE_AUTOCROSSREF, typeof(bool))) || (bool)OptionKey[ENABLE_AUTOCROSSREF];
            }
        }

        #endregion
    }        
}
