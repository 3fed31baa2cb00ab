/*
 * Fixed numeric parameter IDs for the Modbus TCP slave, in two groups: configuration and status.
 */
namespace PELTELOR.ElreVia.DeviceEditorModbusTCPSlave
{
    static class ParamIDs
    {
        public const long Timeout = 0;
        public const long IOScannerActivity = 1;
        public const long IPMasterAddress = 2;
        public const long InputAssemblySize = 3;
        public const long OutputAssemblySize = 4;
        public const long Port = 6;
        public const long UnitID = 7;
    }

    /// <summary>
    /// Each status ID is its configuration ID plus 100, for example Port 6 and 106.
    /// OnlineStatusScreenEnabled at 200 has no configuration counterpart.
    /// </summary>
    static class StatusParamIDs
    {
        public const long Timeout = 100;
        public const long IOScannerActivity = 101;
        public const long IPMasterAddress = 102;
        public const long InputAssemblySize = 103;
        public const long OutputAssemblySize = 104;
        public const long Port = 106;
        public const long UnitID = 107;

        public const long OnlineStatusScreenEnabled = 200;
    }
}
