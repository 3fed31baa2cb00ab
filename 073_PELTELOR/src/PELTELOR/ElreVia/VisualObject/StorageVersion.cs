// The storage versions the visualization objects name in their [StorageVersion] attributes; the class was
// missing from the source.
namespace PELTELOR.ElreVia.VisualObject
{
    internal static class StorageVersion
    {
        public const string StorageVersion_3_4_0_0 = "3.4.0.0";
    }
}
