// Part of the stand-in for the platform: the trace setting interface IFontDesc2 (the visualization parts 064,
// 073 and 082 name it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.TraceObject
{
    public interface IFontDesc2 : IFontDesc
    {
        uint Flags { get; set; }
    }
}
