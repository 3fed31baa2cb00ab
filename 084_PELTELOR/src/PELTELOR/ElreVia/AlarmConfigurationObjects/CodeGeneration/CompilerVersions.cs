using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;

using System;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects.CodeGeneration
{
    internal static class CompilerVersions
    {
        /// <summary>
        /// Looked up through the component manager on every access. The cast throws if a non-null
        /// instance does not implement ICompilerVersionManager.
        /// </summary>
        private static ICompilerVersionManager CompilerVersionManager
        {
            get { return (ICompilerVersionManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ICompilerVersionManager).FullName); }
        }
        private static readonly Version V35 = new Version(3, 5, 0, 0);
        internal static bool GE_V35
        {
            get
            {
                return (CompilerVersionManager.CompilerVersionToUse() >= V35);
            }
        }
        
        private static readonly Version V35_1 = new Version(3, 5, 1, 0);
        internal static bool GE_V35_1
        {
            get
            {
                return (CompilerVersionManager.CompilerVersionToUse() >= V35_1);
            }
        }
        /// <summary>
        /// The negation of GE_V35_1, but it reads the version in its own separate call.
        /// </summary>
        internal static bool LT_V35_1
        {
            get
            {
                return (CompilerVersionManager.CompilerVersionToUse() < V35_1);
            }
        }

        private static readonly Version V35_3 = new Version(3, 5, 3, 0);
        internal static bool GE_V35_3
        {
            get
            {
                return (CompilerVersionManager.CompilerVersionToUse() >= V35_3);
            }
        }

        private static readonly Version V35_3_40 = new Version(3, 5, 3, 40);
        internal static bool GE_V35_3_40
        {
            get
            {
                return (CompilerVersionManager.CompilerVersionToUse() >= V35_3_40);
            }
        }

        private static readonly Version V35_4 = new Version(3, 5, 4, 0);
        internal static bool GE_V35_4
        {
            get
            {
                return (CompilerVersionManager.CompilerVersionToUse() >= V35_4);
            }
        }
    }
}
