// Part of the stand-in for the platform: the interface IVisualElem3 of the visualization parts (064 and the
// parts built on it name it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.VisualElem
{
    public interface IVisualElem3 : IVisualElem2
    {
        System.Guid[] GetElementSpecificLanguageModelGuids();

    }
}
