// Part of the stand-in for the platform: the interface IPropertyViewObjectWrapper2 of the visualization parts (064 and the parts
// built on it name it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.PropertyView
{
    public interface IPropertyViewObjectWrapper2 : IPropertyViewObjectWrapper
    {
        bool IsAllowedValueObject(object value);
    }
}
