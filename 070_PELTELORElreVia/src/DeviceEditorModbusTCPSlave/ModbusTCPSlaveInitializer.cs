/*
 * Adjusts the I/O assembly sizes of newly added Modbus TCP slave devices. Once the object manager
 * exists, the base class hooks OnObjectCreated to ObjectAdded. This applies to a device whose
 * identification type is MODULE_TYPE and that has a child connector of that module type
 * implementing IConnector5. For such a device, UpdateSlave opens it for modification, loads each
 * such connector's model, resizes its I/O parameters and hands the object back.
 */
using System;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.DeviceEditor.Util;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.DeviceEditorModbusTCPSlave
{
  [SystemInterface("PELTELOR.ElreVia.DeviceEditorModbusTCPSlave.IModbusTCPSlaveInitializer")]
  [TypeGuid("{CA64959E-3438-4e4b-AACE-8F512C1D5ECC}")]
  class ModbusTCPSlaveInitializer : DeviceObjectManager, IModbusTCPSlaveInitializer
  {
    protected override void RegisterObjectEvents(IObjectManager objectManager)
    {
      objectManager.ObjectAdded += new ObjectEventHandler(OnObjectCreated);
    }

    private bool CheckConnector(IConnector con)
    {
      return con.ModuleType == ModbusTCPSlaveEditorFactory.MODULE_TYPE &&
        con.ConnectorRole == ConnectorRole.Child &&
        con is IConnector5;
    }

    private void OnObjectCreated(object sender, ObjectEventArgs e)
    {
      IDeviceObject device = GetDevice(e);
      if (device != null &&
        device.DeviceIdentification.Type == ModbusTCPSlaveEditorFactory.MODULE_TYPE) // only for Modbus device
      {
        foreach (IConnector con in device.Connectors)
        {
          if (CheckConnector(con))
          {
            UpdateSlave(e.ProjectHandle, e.ObjectGuid);
            // Leaves the loop at the first qualifying connector, so each added object is opened
            // for modification only once.
            break;
          }
        }
      }
    }

    internal bool UpdateSlave(int nProjectHandle, Guid guidDevice)
    {
      IMetaObject mo = null;
      bool bUpdated = false;

      try
      {
        mo = SystemInstances.ObjectMgr.GetObjectToModify(nProjectHandle, guidDevice);
        if (mo != null && mo.IsToModify)
        {
          IDeviceObject device = mo.Object as IDeviceObject;
          foreach (IConnector con in device.Connectors)
          {
            if (CheckConnector(con))
            {
              ModbusTCPSlaveModel model = new ModbusTCPSlaveModel();
              model.LoadData(con);
              model.AdjustIOAssemblySize(con);
              // Every matching connector is adjusted in one call.
              bUpdated = true;
            }
          }
        }
      }
      finally
      {
        if (mo != null && mo.IsToModify)
        {
          // Once the object was obtained for modification it is always handed back with true, also
          // when adjusting a connector threw.
          SystemInstances.ObjectMgr.SetObject(mo, true, null);
        }
      }

      // Returns false when the object could not be opened for modification or has no qualifying
      // connector.
      return bUpdated;
    }
  }
}
