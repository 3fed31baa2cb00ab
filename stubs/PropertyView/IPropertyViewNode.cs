// Part of the stand-in for the platform: a node of the property view's model (IPropertyViewNode, IPropertyViewNode4).
namespace PELTELOR.ElreVia.PropertyView
{
    public interface IPropertyViewNode
    {
        IPropertyViewItem Item { get; set; }
        void AppendChild(IPropertyViewNode child);
    }

    public interface IPropertyViewNode4 : IPropertyViewNode
    {
        int AdditionalFlag { get; set; }
    }
}
