// Part of the stand-in for the platform: the interface INamedFontDescription of the visualization parts (064 and the parts
// built on it name it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.VisualElem
{
    public interface INamedFontDescription : IFontDescription
    {
        /// <summary>The name of the font entry in the visualization style.</summary>
        string Identifier { get; }

        string LocalizedName { get; }

    }
}
