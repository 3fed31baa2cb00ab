// Part of the stand-in for the platform: the version compatibility manager (system service
// VersionCompatibilityManager of part 054), which decides which versions of libraries and devices a
// project opens with.
namespace PELTELOR.ElreVia.VersionCompatibilityManager
{
    public enum VersionSelectionMode
    {
        USE_SILENT_MODE,
        SUPPRESS_VERSION_COMPATIBILITY_MANAGER,
        ALWAYS_USE_NEWEST_VERSION,
        UPDATE_LMM_SILENT_MODE,
        UPDATE_DEVICES_SILENT_MODE,
        UPDATE_LIBRARIES_SILENT_MODE,
        UPDATE_VISU_SILENT_MODE,
        UPDATE_VISU_STYLES_SILENT_MODE,
        /// <summary>The names under which the scripting and compare parts ask for the newest version.</summary>
        OpensNewestCompatibleVersion = ALWAYS_USE_NEWEST_VERSION,
        Always = ALWAYS_USE_NEWEST_VERSION
    }

    public interface IVersionCompatibilityManager
    {
        void SetVersionSelectionMode(VersionSelectionMode mode);
    }

    public interface IVersionCompatibilityManager2 : IVersionCompatibilityManager
    {
        void SetVersionUpdateFlags(VersionUpdateFlags flags);
    }
}
