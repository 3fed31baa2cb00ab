// Part of the stand-in for the platform: the interface INamedStyleFont of the visualization parts (064 and the parts
// built on it name it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.VisualElem
{
    public interface INamedStyleFont : INamedFontDescription
    {
        string CanonicalName { get; }
        object FallbackValue { get; }
        object FontColor { get; }
    }
}
