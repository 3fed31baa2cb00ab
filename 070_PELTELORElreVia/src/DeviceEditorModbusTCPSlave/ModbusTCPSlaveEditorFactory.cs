/*
 * Selects the Modbus TCP slave editor for connectors whose module type equals MODULE_TYPE. It
 * reports match priority 100 for those connectors and -1 for others, and creates the editor only
 * for that type, returning null otherwise.
 */
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.DeviceEditor;

namespace PELTELOR.ElreVia.DeviceEditorModbusTCPSlave
{
  [TypeGuid("{48870189-382C-4de8-9A22-6EC1808AB41F}")]
  public class ModbusTCPSlaveEditorFactory : IConnectorEditorFactory
  {
    public static readonly int MODULE_TYPE = 0x73;

    #region IConnectorEditorFactory Members

    public int GetMatch(IDeviceObject deviceObject, IConnector connector)
    {
      if (connector.ModuleType == MODULE_TYPE)
        return 100;

      return -1;
    }

    public IConnectorEditor Create(IDeviceObject deviceObject, IConnector connector, HideParameterDelegate paramFilter)
    {
      int type = connector.ModuleType;

      if (type == MODULE_TYPE)
        return new ModbusTCPSlaveEditor();

      return null;
    }
    #endregion
  }
}
