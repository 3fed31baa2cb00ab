// Part of the stand-in for the platform: the shared data storage that an archive writer makes for the
// archives written with it (part 027 saves compiled libraries so).
namespace PELTELOR.ElreVia.Core.Objects
{
    public static class ArchiveWriterExtensions
    {
        /// <summary>The stand-in's archives are written whole, so the storage keeps no tables.</summary>
        public static ISharedDataStorage CreateSharedDataStorage(this IArchiveWriter2 writer)
        {
            return new WholeArchiveSharedDataStorage();
        }
    }
}
