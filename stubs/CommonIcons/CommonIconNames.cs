// Part of the stand-in for the platform: the names of the shared icons that the common icon provider
// (part 107) gives by name.
namespace PELTELOR.ElreVia.CommonIcons
{
    public static class CommonIconNames
    {
        public const string FOLDER_SMALL = "FolderSmall";
    }
}
