// Part of the stand-in for the platform: a provider of a named feature group (parts 059, 121, 132).
namespace PELTELOR.ElreVia.Core.Options
{
    public interface IFeatureGroupProvider
    {
        string Id { get; }
        string Name { get; }
        string Description { get; }
    }
}
