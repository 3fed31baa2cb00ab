// Part of the stand-in for the platform: the build property {24568A24-...} of an object (kept by its
// meta object and saved with it): whether the object is left out of the build, whether it may call
// system functions.
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.Core.Objects
{
    [TypeGuid("{24568A24-C491-472c-A21F-EE5D33859FAB}")]
    [StorageVersion("3.3.0.0")]
    public class BuildProperty : GenericObject2, IBuildProperty2
    {
        [DefaultSerialization("External")]
        [StorageVersion("3.3.0.0")]
        private bool _bExternal;

        [DefaultSerialization("CompilerDefines")]
        [StorageVersion("3.3.0.0")]
        private string _stCompilerDefines = string.Empty;

        [DefaultSerialization("LinkAlways")]
        [StorageVersion("3.3.0.0")]
        private bool _bLinkAlways;

        public bool External
        {
            get { return _bExternal; }
            set { _bExternal = value; }
        }

        public string CompilerDefines
        {
            get { return _stCompilerDefines; }
            set { _stCompilerDefines = value; }
        }

        public bool LinkAlways
        {
            get { return _bLinkAlways; }
            set { _bLinkAlways = value; }
        }

        [DefaultSerialization("ExcludeFromBuild")]
        [StorageVersion("3.3.0.0")]
        private bool _bExcludeFromBuild;

        [DefaultSerialization("EnableSystemCall")]
        [StorageVersion("3.3.0.0")]
        private bool _bEnableSystemCall;

        public bool ExcludeFromBuild
        {
            get { return _bExcludeFromBuild; }
            set { _bExcludeFromBuild = value; }
        }

        public bool EnableSystemCall
        {
            get { return _bEnableSystemCall; }
            set { _bEnableSystemCall = value; }
        }
    }
}
