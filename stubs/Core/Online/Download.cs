// Part of the stand-in for the platform: what a download reports (signatures and versions that differ
// between project and device, the kind of a download command) and the application's info.
using System;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.Core.Online
{
    public enum KindOfDownloadCommand
    {
        Single,
        Multiple,
        Optional,
        /// <summary>The download of a boot application (the symbol configuration, part 133, sends its own file then).</summary>
        DOWNLOAD_BOOTAPP,
        /// <summary>The trace editor's (part 143) name of the boot application's download.</summary>
        BootProject = DOWNLOAD_BOOTAPP,
        /// <summary>The download of one application (part 069's name of Single).</summary>
        DownloadApplication = Single,
        /// <summary>An online change (part 073 tells it from a download; Online_Change is its other spelling).</summary>
        OnlineChange = 4,
        Online_Change = OnlineChange,
        Download_Simple = Single,
        Download_Boot = DOWNLOAD_BOOTAPP
    }

    /// <summary>A signature (by its name) whose CRC on the device differs from the project's.</summary>
    public class SignatureMismatch
    {
        public SignatureMismatch(string stName, uint uiSource, uint uiTarget)
        {
            Name = stName;
            Source = uiSource;
            Target = uiTarget;
        }

        public string Name { get; private set; }

        public uint Source { get; private set; }

        public uint Target { get; private set; }
    }

    /// <summary>A library (by its name) whose version on the device differs from the project's.</summary>
    public class VersionMismatch
    {
        public VersionMismatch(string stName, uint uiSource, uint uiTarget)
        {
            Name = stName;
            Source = uiSource;
            Target = uiTarget;
        }

        public string Name { get; private set; }

        public uint Source { get; private set; }

        public uint Target { get; private set; }
    }

    public interface IOnlineApplicationInfo {
        string Author { get; set; }

        string Description { get; set; }

        DateTime LastModification { get; set; }

        string Profile { get; set; }

        string ProjectName { get; set; }

        string Version { get; set; }
    }

    /// <summary>An entry of the call stack: where the POU stands and its instance.</summary>
    public interface ICallStackEntry
    {
        IDataLocation LocationPOU { get; }

        IDataLocation LocationInstance { get; }
    }

    /// <summary>When a breakpoint with a hit count breaks.</summary>
    public enum HitCountCondition
    {
        Disabled,
        AlwaysBreak,
        EqualToBp,
        GreaterThanOrEqualTo,
        MultipleOf,
        /// <summary>The names that part 061 (breakpoints) uses; its None (no hit count rule, as Toggle Breakpoint sets) breaks always.</summary>
        None = AlwaysBreak, none = AlwaysBreak,
        Always = AlwaysBreak, BreakAlways = AlwaysBreak,
        EqualTo = EqualToBp, BreakEqual = EqualToBp,
        BreakGreaterOrEqual = GreaterThanOrEqualTo,
        BreakMultiple = MultipleOf
    }
}
