/*
 * Connects the host's editor lookup to the J1939 editors. Connectors of the manager or device
 * module type get a match score of 1000 and any other type gets -1. Create then builds the manager
 * or device editor to match, and returns null for any other module type.
 */
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorJ1939
{
  /// <summary>
  /// Auto-Add-In class. 
  /// Registers the editor factory.
  /// </summary>
  [TypeGuid("{585CEBC8-8E34-4987-810F-04A2A9A996D5}")]
  public class J1939EditorFactory : IConnectorEditorFactory
  {
    public int GetMatch(IDeviceObject deviceObject, IConnector connector)
    {
      if ((connector.ModuleType == J1939Constants.MANAGER_TYPE) ||
        (connector.ModuleType == J1939Constants.DEVICE_TYPE))
        return 1000;
      else
        return -1;
    }

    public IConnectorEditor Create(IDeviceObject deviceObject, IConnector connector, HideParameterDelegate paramFilter)
    {
      if (connector.ModuleType == J1939Constants.MANAGER_TYPE)
        return new J1939ManagerConnectorEditor();
      else if (connector.ModuleType == J1939Constants.DEVICE_TYPE)
        return new J1939DeviceConnectorEditor();
      else
        return null;
    }
  }
}
