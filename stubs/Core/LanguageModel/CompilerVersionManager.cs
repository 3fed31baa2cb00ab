// Part of the stand-in for the platform: the compiler version manager (a system instance): the compiler version that the projects use.
using System;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.Core.LanguageModel
{

    /// <summary>
    /// The stand-in platform has one compiler, and projects don't choose another: every project uses
    /// its version, the newest that the parts tell apart.
    /// </summary>
    [SystemInterface("PELTELOR.ElreVia.Core.LanguageModel.ICompilerVersionManager")]
    [TypeGuid("{3B8C2F4E-91D7-4A6B-8E25-C7F04D1A6B93}")]
    public class CompilerVersionManager : ICompilerVersionManager2
    {
        /// <summary>The version of the platform's compiler.</summary>
        public static readonly Version CompilerVersion = new Version(3, 5, 4, 0);

        /// <summary>Never raised: the projects don't change their compiler version here.</summary>
        public event CompilerVersionChangedEventHandler CompilerVersionChanged;

        /// <summary>Never raised either.</summary>
        public event CompilerVersionChangingEventHandler CompilerVersionChanging;

        public Version CompilerVersionToUse()
        {
            return CompilerVersion;
        }
    }
}
