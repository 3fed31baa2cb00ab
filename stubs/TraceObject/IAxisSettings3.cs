// Part of the stand-in for the platform: the trace setting interface IAxisSettings3 (the visualization parts 064,
// 073 and 082 name it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.TraceObject
{
    public interface IAxisSettings3 : IAxisSettings2
    {
        PELTELOR.ElreVia.VisualElem.INamedStyleColor GridStyleColor { get; set; }

        PELTELOR.ElreVia.VisualElem.INamedFontDescription StyleFont { get; set; }
    }
}
