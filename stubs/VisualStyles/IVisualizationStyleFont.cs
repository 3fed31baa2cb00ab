// Part of the stand-in for the platform: the interface IVisualizationStyleFont of the visualization parts (064 and the parts
// built on it name it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.VisualStyles
{
    public interface IVisualizationStyleFont
    {
        string Name { get; }

        int Size { get; }

        System.Drawing.FontStyle Style { get; }

        System.Drawing.Font CreateFont();

    }
}
