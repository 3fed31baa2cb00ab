// Part of the stand-in for the platform: the interface IBackgroundSettings of the visualization parts (064 and the parts
// built on it name it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.VisualElem
{
    public interface IBackgroundSettings
    {
        System.String BackgroundBitmapId { get; set; }
        int BackgroundColor { get; set; }
        bool UseBackgroundBitmap { get; set; }
        bool UseBackgroundColor { get; set; }
    }
}
