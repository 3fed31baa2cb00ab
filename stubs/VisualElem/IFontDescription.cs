// Part of the stand-in for the platform: the visual elements' interface of the description of a font of an element
// (implemented by part 064), as far as its users name it.
namespace PELTELOR.ElreVia.VisualElem
{
    public interface IFontDescription
    {
        /// <summary>A System.Drawing.Color or an INamedStyleColor.</summary>

        object Color { get; }

        string Name { get; }

        int Size { get; }

        System.Drawing.FontStyle Style { get; }

    }
}
