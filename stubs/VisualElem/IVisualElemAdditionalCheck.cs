// Part of the stand-in for the platform: the interface IVisualElemAdditionalCheck of the visualization (part 073 names it, and 022; no part
// defines it), as far as it is used.
namespace PELTELOR.ElreVia.VisualElem
{
    public interface IVisualElemAdditionalCheck
    {
        void Initialize(string stAttributeValue, IVisualElem elem, PELTELOR.ElreVia.VisualObject.IVisualObject visObj);
        PELTELOR.ElreVia.Core.Messages.IMessage Check();
    }
}
