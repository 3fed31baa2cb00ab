// Part of the stand-in for the platform: what a download reports (signatures and versions that differ
// between project and device, the kind of a download command) and the application's info.
using System;

namespace PELTELOR.ElreVia.Core.Online
{
    public enum KindOfDownloadCommand
    {
        Single,
        Multiple,
        Optional
    }

    public class SignatureMismatch
    {
    }

    public class VersionMismatch
    {
    }

    public interface IOnlineApplicationInfo { }

    public interface ICallStackEntry { }

    /// <summary>When a breakpoint with a hit count breaks.</summary>
    public enum HitCountCondition
    {
        Disabled,
        AlwaysBreak,
        EqualToBp
    }
}
