// Part of the stand-in for the platform: the flags that tell the version compatibility manager (part 054)
// which kinds of versions to update, and whether silently.
using System;

namespace PELTELOR.ElreVia.VersionCompatibilityManager
{
    [Flags]
    public enum VersionUpdateFlags
    {
        USE_NONE = 0,
        USE_LMM_VERSIONS = 1,
        USE_LIBRARY_VERSIONS = 2,
        USE_VISU_VERSIONS = 4,
        USE_STYLE_VERSIONS = 8,
        USE_DEVICE_VERSIONS = 16,
        USE_EXTENSIONS = 32,
        SILENT_MODE_ONLY = 64,
        SUPPRESS_VERSION_COMPATIBILITY_MANAGER = 128,
        ALL = USE_LMM_VERSIONS | USE_LIBRARY_VERSIONS | USE_VISU_VERSIONS | USE_STYLE_VERSIONS | USE_DEVICE_VERSIONS | USE_EXTENSIONS
    }
}
