/*
 * Numbers the object dictionary access kinds in sequence from 0 to 5.
 */
namespace PELTELOR.ElreVia.DeviceEditorCANbusDevice.ObjectDictionary
{
    public enum AccessTypes : int
    {
        ACCESS_RO = 0,
        ACCESS_WO = 1,
        ACCESS_RW = 2,
        ACCESS_RWR = 3,
        ACCESS_RWW = 4,
        ACCESS_CONST = 5
    }
}
