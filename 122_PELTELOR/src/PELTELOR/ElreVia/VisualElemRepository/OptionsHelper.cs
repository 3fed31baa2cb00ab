/*
 * Loads and stores the repository source collection under one value name in a machine-level option
 * subkey named by a fixed Guid string. Loading returns null unless a value of type
 * RepositorySourceCollection is present.
 */
using PELTELOR.ElreVia.Core;
using Options = PELTELOR.ElreVia.Core.Options;

namespace PELTELOR.ElreVia.VisualElemRepository
{
    public abstract class OptionsHelper
    {
        #region constants
        private const string REPOSITORY_SOURCES = "RepositorySources2";
        private const string SUB_KEY = "{B6FEF690-1BC4-498E-A213-4CD8FE008BF3}";
        #endregion

        #region interface
        public static RepositorySourceCollection LoadRepositorySources()
        {
            if (MachineRootKey.HasValue(REPOSITORY_SOURCES, typeof(RepositorySourceCollection)))
            {
                return (RepositorySourceCollection)MachineRootKey[REPOSITORY_SOURCES];
            }
            return null;
        }

        public static void StoreRepositorySources(RepositorySourceCollection sources)
        {
            MachineRootKey[REPOSITORY_SOURCES] = sources;
        }
        #endregion

        #region private helpers
        private static Options.IOptionKey MachineRootKey
        {
            // Each access reads the machine root and calls CreateSubKey again; no key object is
            // kept between calls.
            get { return SystemInstances.OptionStorage.GetRootKey(Options.OptionRoot.MACHINE).CreateSubKey(SUB_KEY); }
        }
        #endregion
    }
}
