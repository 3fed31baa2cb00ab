// Part of the stand-in for the platform: the interface IPropertyViewItem2 of the property view (part 046's
// PropertyViewItem implements it, its PropertyView reads it): a property with its own online help.
namespace PELTELOR.ElreVia.PropertyView
{
    public interface IPropertyViewItem2 : IPropertyViewItem
    {
        string OnlineHelpURL { get; set; }

        string OnlineHelpKeyword { get; set; }
    }
}
