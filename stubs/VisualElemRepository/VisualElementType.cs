// Part of the stand-in for the platform: the kind of a visual element as the element repository describes it
// (parts 064 and 122 name it; no part defines it). 122 reads it from the element's "ElementType" attribute and
// names the values Rectangle/Ellipse/Pie/Frame, 064 handles them as Rectangular/Polygon/Pie/Custom: the same
// four kinds ("PolygonType" gives Ellipse, and 064 sets the "Frame" element up in its Custom case).
namespace PELTELOR.ElreVia.VisualElemRepository
{
    /// <summary>Stored with the installed elements, hence its TypeGuid (a new one: the original's is not in the source).</summary>
    [PELTELOR.ElreVia.Core.Components.TypeGuid("{7DDF139F-1B32-5541-AFC6-935673C0C53B}")]
    public enum VisualElementType
    {
        Rectangular,
        Polygon,
        Pie,
        Custom,
        Rectangle = Rectangular,
        Ellipse = Polygon,
        Frame = Custom
    }
}
