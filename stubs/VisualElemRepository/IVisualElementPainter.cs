// Part of the stand-in for the platform: the painter of a visual element's offline picture (part 122 implements it;
// no part defines it).
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualPaintCommands;

namespace PELTELOR.ElreVia.VisualElemRepository
{
    public interface IVisualElementPainter
    {
        IOfflinePaintCommandStream DrawElement(string stElementType, ITypeNodeTree elemDesc);
    }
}
