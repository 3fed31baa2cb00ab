// Part of the stand-in for the platform: the interface INamedStyleColor of the visualization parts (064 and the parts
// built on it name it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.VisualElem
{
    public interface INamedStyleColor
    {
        /// <summary>The name of the colour in the visualization style.</summary>

        string CanonicalName { get; }

        object FallbackValue { get; }

        System.Drawing.Color OriginalColor { get; }

    }
}
