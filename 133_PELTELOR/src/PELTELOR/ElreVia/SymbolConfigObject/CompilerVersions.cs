/*
 * Holds fixed compiler version thresholds and reports whether the compiler version in use is at or
 * above each one. Each check gets the version manager again from the component manager's instance
 * factory and asks it for the version to use. Nothing is cached, so every result reflects what the
 * manager reports at the moment of the call.
 */
using System;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.SymbolConfigObject
{
    public static class CompilerVersions
    {
        #region versions 

        /// <summary>
        /// 3.3.1.20
        /// </summary>
        public static readonly Version V33_1_2 = new Version(3, 3, 1, 20);

        /// <summary>
        /// 3.3.1.11
        /// </summary>
        public static readonly Version V33_1_1_HF1 = new Version(3, 3, 1, 11);

        /// <summary>
        /// 3.5.1.0
        /// </summary>
        public static readonly Version V35_1 = new Version(3,5,1,0);

        #endregion 

        #region current info

        private static Version CurVer
        {
            get { return CompilerVersionManager.CompilerVersionToUse(); }
        }

        public static ICompilerVersionManager CompilerVersionManager
        {
            // The instance is looked up by the interface's full type name. The cast throws if the
            // returned object does not implement the interface.
            get { return (ICompilerVersionManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance((typeof(ICompilerVersionManager).FullName)); }
        }

        public static bool GE_V33_1_2
        {
            get { return CompilerVersionManager.CompilerVersionToUse() >= V33_1_2; }
        }


        public static bool GE_V33_1_1_HF1
        {
            get { return CompilerVersionManager.CompilerVersionToUse() >= V33_1_1_HF1; }
        }

        public static bool GE_V35_1
        {
            get { return CurVer >= V35_1; }
        }

        #endregion
    }
}
