using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorCANbus
{
  /// <summary>
  /// Auto-Add-In class.
  /// Registers the connector editors of the CAN bus, the CANopen manager, the local CANopen device
  /// and the remote CANopen devices.
  /// </summary>
  [TypeGuid("{0325CF83-EBAE-46EF-BF42-1322C70F27D3}")]
  public class CANbusEditorFactory : IConnectorEditorFactory
  {
    /// <summary>
    /// The bus and remote device connectors claim the match with score 1000. A CANopen manager
    /// keeps its parameters on its CAN connector (module type CAN_TYPE, as CANHelper's
    /// GetCANManagerConnector reads them), so the manager's editor is made for that connector.
    /// The local device claims it with 10 only, below the editor of the local device (part 098).
    /// Every other module type returns -1.
    /// </summary>
    public int GetMatch(IDeviceObject deviceObject, IConnector connector)
    {
      if ((connector.ModuleType == CANConstants.CAN_TYPE) ||
        (connector.ModuleType == CANConstants.REMOTE_DEVICE))
        return 1000;
      else if (connector.ModuleType == CANConstants.LOCAL_DEVICE)
        return 10;
      else
        return -1;
    }

    /// <summary>
    /// Returns null for module types that GetMatch rejects.
    /// </summary>
    public IConnectorEditor Create(IDeviceObject deviceObject, IConnector connector, HideParameterDelegate paramFilter)
    {
      if (connector.ModuleType == CANConstants.CAN_TYPE && deviceObject.DeviceIdentification.Type == CANConstants.CANOPEN_MANAGER)
        return new CANopenMasterConnectorEditor(deviceObject, connector, paramFilter);
      else if (connector.ModuleType == CANConstants.CAN_TYPE)
        return new CANbusConnectorEditor(deviceObject, connector, paramFilter);
      else if (connector.ModuleType == CANConstants.REMOTE_DEVICE)
        return new CANopenRemoteDeviceConnectorEditor(deviceObject, connector, paramFilter);
      else if (connector.ModuleType == CANConstants.LOCAL_DEVICE)
        return new CANopenDeviceConnectorEditor(deviceObject, connector, paramFilter);
      else
        return null;
    }
  }
}
