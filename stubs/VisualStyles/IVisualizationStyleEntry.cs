// Part of the stand-in for the platform: the interface IVisualizationStyleEntry of the visualization parts (064 and the parts
// built on it name it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.VisualStyles
{
    public interface IVisualizationStyleEntry
    {
        string Key { get; }

        string LocalizedKey { get; }

        VisualizationStyleEntryType Type { get; }

        /// <summary>A Color, IVisualizationStyleFont, string ... after Type.</summary>

        object Value { get; }

        bool HasAttribute(string stAttribute);

    }
}
