/*
 * Owner tag for an entry: EDS, IORange, SDORange or User, numbered 0 to 3.
 */
namespace PELTELOR.ElreVia.DeviceEditorCANbusDevice.ObjectDictionary
{
    public enum ObjectOwner : int
    {
        EDS = 0,
        IORange = 1,
        SDORange = 2,
        User = 3
    }
}
