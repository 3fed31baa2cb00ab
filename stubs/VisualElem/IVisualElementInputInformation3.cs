// Part of the stand-in for the platform: the interfaces IVisualElementInputInformation3 to 6 of the visualization
// (part 122 implements them; no part defines them), as far as they are used.
namespace PELTELOR.ElreVia.VisualElem
{
    public interface IVisualElementInputInformation3 : IVisualElementInputInformation2
    {
    }

    public interface IVisualElementInputInformation4 : IVisualElementInputInformation3
    {
        bool HasAttribute(string stAttribute);
        string GetAttributeValue(string stAttribute);
    }

    public interface IVisualElementInputInformation5 : IVisualElementInputInformation4
    {
    }

    public interface IVisualElementInputInformation6 : IVisualElementInputInformation5
    {
    }
}
