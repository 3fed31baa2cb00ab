// Part of the stand-in for the platform: the build property of an object (held by its meta object).
namespace PELTELOR.ElreVia.Core.Objects
{
    public interface IBuildProperty : IObjectProperty
    {
        /// <summary>The object takes no part in the build.</summary>
        bool ExcludeFromBuild { get; set; }

        /// <summary>The object is implemented outside (by the runtime).</summary>
        bool External { get; set; }

        /// <summary>The compiler defines of the object.</summary>
        string CompilerDefines { get; set; }

        /// <summary>The object's code may call system functions (the generated accessor functions of 048).</summary>
        bool EnableSystemCall { get; set; }
    }

    public interface IBuildProperty2 : IBuildProperty
    {
        /// <summary>The object is linked even where nothing calls it.</summary>
        bool LinkAlways { get; set; }
    }

    public interface IBuildProperty3 : IBuildProperty2
    {
        /// <summary>The object's own exclusion (ExcludeFromBuild also counts its parents').</summary>
        bool ExcludeFromBuildLocal { get; set; }
    }
}
