// Part of the stand-in for the platform: the interface IVisualizationClientObject of the visualization (part 073 names it, and
// the parts built on it; no part defines it), as far as they use it.
using PELTELOR.ElreVia.Core.Objects;
namespace PELTELOR.ElreVia.VisualObject
{
    public interface IVisualizationClientObject
    {
        IMetaObject MetaObject { get; set; }
        bool RequiresDownloadedVisualization { get; }
    }
}
