// Part of the stand-in for the platform: the kind of a visual element as the element repository describes it
// (parts 064 and 122 name it; no part defines it). 122 reads it from the element's "ElementType" attribute and
// names the values Rectangle/Ellipse/Pie/Frame, 064 handles them as Rectangular/Polygon/Pie/Custom: the same
// four kinds ("PolygonType" gives Ellipse, and 064 sets the "Frame" element up in its Custom case).
namespace PELTELOR.ElreVia.VisualElemRepository
{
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
