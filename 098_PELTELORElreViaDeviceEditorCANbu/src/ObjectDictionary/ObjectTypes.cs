/*
 * Object kind codes whose values are sparse, so 1, 3 and 4 have no member.
 */
namespace PELTELOR.ElreVia.DeviceEditorCANbusDevice.ObjectDictionary
{
    public enum ObjectTypes : int
    {
        NULL = 0,
        DOMAIN = 2,
        DEFTYPE = 5,
        DEFSTRUCT = 6,
        VAR = 7,
        ARRAY = 8,
        RECORD = 9
    }
}
