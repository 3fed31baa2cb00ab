/*
 * Enums for I/O range direction, SDO access kind and PDO kind.
 */
namespace PELTELOR.ElreVia.DeviceEditorCANbusDevice
{
    public enum IORangeEnum : int
    {
        Input = 0,
        Output = 1
    }

    /// <summary>
    /// Read and ReadOnly are aliases of Readable, so all three have the value 0.
    /// </summary>
    public enum SDOAccessType : int
    {
        Readable = 0,
        Writeable = 1,
        // The older simple-slave implementation's names.
        Read = Readable, ReadOnly = Readable
    }

    namespace EditorPages
    {
        public enum PDOType : int
        {
            RxPDO = 0,
            TxPDO = 1
        }
    }
}
