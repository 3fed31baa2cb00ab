/*
 * Bit flags, so REFUSE_WRITE and REFUSE_READ combine into the value 3.
 */
namespace PELTELOR.ElreVia.DeviceEditorCANbusDevice.ObjectDictionary
{
    [System.Flags]
    public enum ObjectFlags : int
    {
        REFUSE_WRITE = 1,
        REFUSE_READ = 2
    }
}
