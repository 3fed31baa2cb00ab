// Part of the stand-in for the platform: the interface IVisualTargetFonts of the visualization parts (064 and the parts
// built on it name it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.VisualElem
{
    public interface IVisualTargetFonts
    {
        IVisualTargetFont[] TargetFonts { get; }
    }

    public interface IVisualTargetFont
    {
        string FontName { get; }

        string WindowsMatchingFontName { get; }

        string Sizes { get; }

        string Styles { get; }
    }
}
