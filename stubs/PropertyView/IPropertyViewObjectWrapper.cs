// Part of the stand-in for the platform: converts a property value to and from the list the property view edits (IPropertyViewObjectWrapper).
using System.Collections;

namespace PELTELOR.ElreVia.PropertyView
{
    public interface IPropertyViewObjectWrapper
    {
        object ConvertToStandardObject(ArrayList arrayObject);
        ArrayList ConvertToArrayObject(object standardObject);
        ArrayList ArrayListObject { get; set; }
        object StandardObject { get; set; }
    }
}
