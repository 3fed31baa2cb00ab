/*
 * Holds one method-name string constant for code generation.
 */
namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
    internal static class GeneralMethods
    {
        public const string GETINITIALIZEVERSON = "GetInitializeVersion";
    }
}
