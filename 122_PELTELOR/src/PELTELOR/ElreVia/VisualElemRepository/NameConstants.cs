/*
 * Two shared string constants, "_App" and "Build", which the compiler copies into the code that
 * uses them.
 */
namespace PELTELOR.ElreVia.VisualElemRepository
{
    public abstract class NameConstants
    {
        public const string RepositoryApplicationSuffix = "_App";
        public const string Build = "Build";
    }
}
