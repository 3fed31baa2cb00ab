/*
 * Direction tag where NONE is 0, TX is 1 and RX is 2.
 */
namespace PELTELOR.ElreVia.DeviceEditorCANbusDevice.ObjectDictionary
{
    public enum InformationDirection : int
    {
        NONE = 0,
        TX = 1,
        RX = 2
    }
}
