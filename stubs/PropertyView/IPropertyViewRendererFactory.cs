// Part of the stand-in for the platform: the interface IPropertyViewRendererFactory of the visualization parts (064 and the parts
// built on it name it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.PropertyView
{
    public interface IPropertyViewRendererFactory
    {
        IPropertyViewRenderer CreatePropertyViewRenderer(System.Guid guid);
    }
}
