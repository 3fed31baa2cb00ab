// Part of the stand-in for the platform: the interface IVisualElem14 of the visualization parts (064 and the
// parts built on it name it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.VisualElem
{
    public interface IVisualElem14 : IVisualElem13
    {
        IVisualElem[] NestedElements { get; }
        System.Collections.ArrayList UserManagementAccessRights { get; }
    }
}
