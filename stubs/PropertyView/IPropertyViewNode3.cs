// Part of the stand-in for the platform: the interface IPropertyViewNode3 of the property view (a node with an id
// and a sort position; 046's PropertyViewNode has them, 064 uses them), as far as the parts use it.
namespace PELTELOR.ElreVia.PropertyView
{
    public interface IPropertyViewNode3 : IPropertyViewNode2
    {
        int SortFlag { get; set; }

        string GetId();

        void SetId(string stId);
    }
}
