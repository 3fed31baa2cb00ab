// Part of the stand-in for the platform: the interfaces IVisualElementIdentification6 and 7 of the element repository
// (parts 064 and 122 name them; no part defines them), as far as 064 uses them (122's VisualElementIdentification
// has the members).
namespace PELTELOR.ElreVia.VisualElemRepository
{
    public interface IVisualElementIdentification6 : IVisualElementIdentification5
    {
        string LocalizedName { get; }

        string[] LocalizedSubElementTypes { get; }
    }

    public interface IVisualElementIdentification7 : IVisualElementIdentification6
    {
        bool IsInterfaceImplemented(string stInterface);
    }
}
