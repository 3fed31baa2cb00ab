// Part of the stand-in for the platform: the build property of an object (held by its meta object).
namespace PELTELOR.ElreVia.Core.Objects
{
    public interface IBuildProperty : IObjectProperty
    {
        /// <summary>The object takes no part in the build.</summary>
        bool ExcludeFromBuild { get; }

        /// <summary>The object's code may call system functions (the generated accessor functions of 048).</summary>
        bool EnableSystemCall { get; set; }
    }
}
