// Part of the stand-in for the platform: the interface IPropertyViewEx of the property view (part 046's
// PropertyView implements it): the provider of the view set from outside, and the selection by plain nodes.
namespace PELTELOR.ElreVia.PropertyView
{
    public interface IPropertyViewEx : IPropertyView
    {
        void SetPropertyModelProvider(object propertyModelProvider);

        object GetPropertyModelProvider();

        void ChangeSelection(object[] nodes);
    }
}
