// Part of the stand-in for the platform: the compiler version that the primary project uses (a system instance).
using System;
namespace PELTELOR.ElreVia.Core.LanguageModel
{

    public interface ICompilerVersionManager
    {
        Version CompilerVersionToUse();
    }

    public delegate void CompilerVersionChangedEventHandler(object sender, CompilerVersionChangedEventArgs e);

    public class CompilerVersionChangedEventArgs : EventArgs
    {
        public CompilerVersionChangedEventArgs(Version previousCompilerVersion, Version newCompilerVersion)
        {
            PreviousCompilerVersion = previousCompilerVersion;
            NewCompilerVersion = newCompilerVersion;
        }

        public Version PreviousCompilerVersion { get; private set; }

        public Version NewCompilerVersion { get; private set; }
    }

    /// <summary>Tells when the primary project uses another compiler version.</summary>
    public interface ICompilerVersionManager2 : ICompilerVersionManager
    {
        event CompilerVersionChangedEventHandler CompilerVersionChanged;

        /// <summary>Raised before the primary project uses another compiler version; a handler may cancel it.</summary>
        event CompilerVersionChangingEventHandler CompilerVersionChanging;
    }

    public delegate void CompilerVersionChangingEventHandler(object sender, CompilerVersionChangingEventArgs e);

    public class CompilerVersionChangingEventArgs : EventArgs
    {
        public CompilerVersionChangingEventArgs(Version previousCompilerVersion, Version newCompilerVersion)
        {
            PreviousCompilerVersion = previousCompilerVersion;
            NewCompilerVersion = newCompilerVersion;
        }

        public Version PreviousCompilerVersion { get; private set; }

        public Version NewCompilerVersion { get; private set; }

        /// <summary>Why the change was cancelled; null while it is not.</summary>
        public Exception CancelReason { get; private set; }

        /// <summary>Cancels the change for the reason.</summary>
        public void Cancel(Exception reason)
        {
            CancelReason = reason;
        }
    }

    /// <summary>Maps an internal compiler version to the version that the product shows.</summary>
    public interface ICompilerVersionManager3 : ICompilerVersionManager2
    {
        Version MapFromInternalToOEM(Version version);
    }

    /// <summary>The compiler version of a project other than the primary one (none of the stand-in's is).</summary>
    public interface ICompilerVersionManager4 : ICompilerVersionManager2
    {
        Version CompilerVersionToUse(int nProjectHandle);
    }
}
