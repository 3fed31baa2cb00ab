// Part of the stand-in for the platform: the interface IVisualElem2 of the visualization parts (064 and the
// parts built on it name it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.VisualElem
{
    public interface IVisualElem2 : IVisualElem
    {
        /// <summary>The root node of the element's properties (an IPropertyViewNode), as the visual editor shows them in the property view.</summary>
        object GetPropertyRootNode();

        /// <summary>Applies the values set in the property view to the element's nodes; gives the old values.</summary>
        System.Collections.ArrayList PropertiesChanged(object[] changedNodes, System.Collections.ArrayList values);
    }
}
