// Part of the stand-in for the platform: the storage versions of the library manager's objects, as
// its callers name them in [StorageVersion] attributes.
namespace PELTELOR.ElreVia.LibManObject.VersionCompatibility
{
    public static class CompositeVersion
    {
        public const string V33 = "3.3.0.0";
        public const string V350 = "3.5.0.0";
    }
}
