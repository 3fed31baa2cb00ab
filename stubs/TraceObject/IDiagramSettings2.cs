// Part of the stand-in for the platform: the trace setting interface IDiagramSettings2 (the visualization part 064
// names it; no part defines it): whether the diagram paints its background colour, as far as 064 uses it.
namespace PELTELOR.ElreVia.TraceObject
{
    public interface IDiagramSettings2 : IDiagramSettings
    {
        bool UseBgColor { get; set; }
    }
}
