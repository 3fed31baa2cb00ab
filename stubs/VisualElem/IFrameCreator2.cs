// Part of the stand-in for the platform: the interface IFrameCreator2 of the visualization parts (064 and the parts
// built on it name it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.VisualElem
{
    public interface IFrameCreator2 : IFrameCreator
    {
        System.Drawing.Rectangle Position { get; set; }
        System.Drawing.Point Center { get; set; }
        VisuEnumVerticalAlignment VerticalAlignment { get; set; }
        VisuEnumHorizontalAlignment HorizontalAlignment { get; set; }
        VisuEnumIsotropicType ScaleType { get; set; }
        bool ShowFrame { get; set; }
        bool Clipping { get; set; }
    }
}
