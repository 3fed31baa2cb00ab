/*
 * Converts a value to the requested type; each implementation chooses the direction.
 */
using System;

namespace PELTELOR.ElreVia.DeviceEditor.Util
{
    public interface IPropertyConverter
    {
        object ConvertTo(object obj, Type type);
    }
}
