#region Using directives

using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;

#endregion

namespace PELTELOR.ElreVia.VisuElementImplementationExtensions.Trace.Obsolete
{
    ///<summary>
    /// The trace element system uses the compiler versions.
    /// 3.4.1.0 is a special version in the workaround phase of some IEC-Editor services.
    /// </summary>
    static class CompilerVersions
    {
        /// <summary>The compiler version used when working arround IEC-Editor problems.</summary>
        public static readonly Version V341 = new Version(3, 4, 1, 0);

        /// <summary> Is the version constrained compiler version used greater or equal to V341? </summary>
        public static bool GE_V341 { get { return (Version)CompilerVersionManager.CompilerVersionToUse() >= V341; } }

        /// <summary>The compiler version manager system instance.</summary>
        public static ICompilerVersionManager CompilerVersionManager
        {
            // Resolved from the component manager on every access, so each GE_V341 read queries
            // the compiler version in use anew. Nothing is cached here.
            get { return (ICompilerVersionManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ICompilerVersionManager).FullName); }
        }
    }
}
