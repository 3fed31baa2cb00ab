/*
 * Selects the Modbus serial slave editor by connector module type, using the same MODULE_TYPE
 * value that ModbusSerialDeviceUpdate matches. GetMatch scores 100 for such a connector and -1 for
 * any other. Create returns a new ModbusSerialSlaveEditor in the same case and null otherwise.
 */
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditor;

namespace PELTELOR.ElreVia.DeviceEditorModbusSerialSlave
{
    [TypeGuid("{78664D24-9754-47a9-A24F-55186D84912B}")]
    public class ModbusSerialSlaveEditorFactory : IConnectorEditorFactory
    {
        public static readonly int MODULE_TYPE = 94;

        #region IConnectorEditorFactory Members

        public int GetMatch(IDeviceObject deviceObject, IConnector connector)
        {
            if (connector.ModuleType == MODULE_TYPE)
            {
                return 100;
            }
            else
            {
                return -1;
            }
        }

        public IConnectorEditor Create(IDeviceObject deviceObject, IConnector connector, HideParameterDelegate paramFilter)
        {
            int moduleType = connector.ModuleType;

            if (moduleType == MODULE_TYPE)
            {
                return new ModbusSerialSlaveEditor();
            }
            else
            {
                return null;
            }
        }
        #endregion

    }
}
