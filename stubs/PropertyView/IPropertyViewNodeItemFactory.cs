// Part of the stand-in for the platform: creates the nodes and items of a property view model (IPropertyViewNodeItemFactory).
namespace PELTELOR.ElreVia.PropertyView
{
    public interface IPropertyViewNodeItemFactory
    {
        IPropertyViewNode CreatePropertyViewNode();
        IPropertyViewItem CreatePropertyViewItem();
    }
}
