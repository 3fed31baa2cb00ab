/*
 * Supplies one unique name string; CreateMultipleUsageInstances takes such a provider.
 */
namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
    public interface IUniqueNameProvider
    {
        string UniqueName { get; }
    }
}
