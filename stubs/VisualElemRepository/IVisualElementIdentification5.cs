// Part of the stand-in for the platform: the interface IVisualElementIdentification5 of the visualization parts (064 and the parts
// built on it name it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.VisualElemRepository
{
    public interface IVisualElementIdentification5 : IVisualElementIdentification4
    {
        bool HasAttribute(string stAttribute);
        string GetAttributeValue(string stAttribute);
    }
}
