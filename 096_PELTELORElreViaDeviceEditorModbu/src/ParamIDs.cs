/*
 * Long keys naming the Modbus serial slave parameters (unit ID, timeout, input and output assembly
 * sizes) in the device parameter set.
 */
namespace PELTELOR.ElreVia.DeviceEditorModbusSerialSlave
{
    internal static class ParamIDs
    {
        //CmpModbusSerialSlave specific parameters
        public const long UnitID =                  0x0000000A;
        public const long Timeout =                 0x0000000B;
        public const long InputAssemblySize =       0x0000000C;
        public const long OutputAssemblySize =      0x0000000D;
    }
}
