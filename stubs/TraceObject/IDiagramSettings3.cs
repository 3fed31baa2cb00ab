// Part of the stand-in for the platform: the trace setting interface IDiagramSettings3 (the visualization parts 064,
// 073 and 082 name it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.TraceObject
{
    public interface IDiagramSettings3 : IDiagramSettings2
    {
        PELTELOR.ElreVia.VisualElem.INamedStyleColor BgStyleColor { get; set; }
    }
}
