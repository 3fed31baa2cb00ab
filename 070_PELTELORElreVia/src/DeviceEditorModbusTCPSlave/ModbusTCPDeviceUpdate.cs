/*
 * Migrates Modbus TCP slave connectors whose configuration version crosses ConfigVersion3510
 * during a device update, from per-register I/O parameters to the two WORD-array parameters built
 * by IOParameterUtil2. StartUpdateParameters records the version before the update and
 * EndUpdateParameters compares it with the version afterwards, so they must be called in that
 * order for the same connector. A crossing queues a pending entry. The rebuild itself runs later
 * from the device manager's DeviceUpdated event, which opens the device for modification, rewrites
 * the queued connector and drops the entry.
 */
using PELTELOR.ElreVia.DeviceObject;
using System;
using System.Collections.Generic;
using Systems = System;

namespace PELTELOR.ElreVia.DeviceEditorModbusTCPSlave
{
  [Core.Components.TypeGuid("{8BCB532B-E096-4AFF-AF64-536BEB536BD0}")]
  class ModbusTCPDeviceUpdate : IUpdateDeviceParametersFactory
  {
    #region IUpdateDeviceParametersFactory Members

    /// <summary>
    /// Pending rebuilds queued by EndUpdateParameters and consumed by OnDeviceUpdated.
    /// </summary>
    private List<PendingConnectorUpdate> pendingUpdates = new List<PendingConnectorUpdate>();

    class PendingConnectorUpdate
    {
      internal int projectHandle;
      internal Guid objectGuid;
      internal int connectorID;
      internal bool updateChannelIO;

      /// <summary>
      /// Compares only project and device, not the connector ID, so one DeviceUpdated event picks
      /// up every pending entry of that device.
      /// </summary>
      internal bool Match(PendingConnectorUpdate other)
      {
        return projectHandle == other.projectHandle && objectGuid == other.objectGuid;
      }
    }

    /// <summary>
    /// Version read in StartUpdateParameters and compared in the following EndUpdateParameters
    /// call.
    /// </summary>
    private uint configVersion;
    private IDeviceManager deviceManager;

    public bool GetMatch(IDeviceObject deviceObject, IConnector con)
    {
      return con.ModuleType == ModbusTCPSlaveEditorFactory.MODULE_TYPE && 
        con.ConnectorRole == ConnectorRole.Child;
    }

    public void StartUpdateParameters(IDeviceObject deviceObject, IConnector con)
    {
      configVersion = ModbusTCPSlaveModel.GetConfigVersion(con);
    }

    public void EndUpdateParameters(IDeviceObject deviceObject, IConnector con)
    {
      PendingConnectorUpdate newUpdate = new PendingConnectorUpdate();
      newUpdate.objectGuid = deviceObject.MetaObject.ObjectGuid;
      newUpdate.projectHandle = deviceObject.MetaObject.ProjectHandle;
      newUpdate.connectorID = con.ConnectorId;

      // Example: a version below ConfigVersion3510 before the update and at or above it afterwards
      // queues a rebuild. A connector already at or above that version before the update is left
      // alone.
      if (configVersion < ModbusTCPSlaveModel.ConfigVersion3510 && ModbusTCPSlaveModel.GetConfigVersion(con) >= ModbusTCPSlaveModel.ConfigVersion3510)
      {
        newUpdate.updateChannelIO = true;
        pendingUpdates.Add(newUpdate);

        // Subscribes to DeviceUpdated only once, on the first queued rebuild, and the subscription
        // stays in place afterwards.
        if (deviceManager == null)
        {
          deviceManager = (IDeviceManager)Core.Components.ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IDeviceManager).FullName);
          deviceManager.DeviceUpdated += new DeviceEventHandler(OnDeviceUpdated);
        }
      }
    }

    public bool MergeParameter(IParameterSet paramset, IParameter oldparam, IParameter newparam)
    {
      return true;
    }

    public bool AddParameter(IParameterSet paramset, IParameter newparam)
    {
      return true;
    }
    #endregion

    private void OnDeviceUpdated(object sender, DeviceEventArgs e)
    {
      PendingConnectorUpdate matchEvent = new PendingConnectorUpdate();
      matchEvent.projectHandle = e.ProjectHandle;
      matchEvent.objectGuid = e.ObjectGuid;
      // FindAll returns a separate list, so entries can be removed from pendingUpdates inside the
      // loop.
      List<PendingConnectorUpdate> updatesForDevice = pendingUpdates.FindAll(matchEvent.Match);
      foreach (PendingConnectorUpdate update in updatesForDevice)
      {
        try
        {
          PerformPendingUpdate(update);
        }
        catch (Systems.Exception)
        {
          Core.SystemInstances.Engine.MessageService.Error("Failed to perform update of Modbus Device !");
        }
        // The entry is removed whether or not the update threw, so a failed rebuild is reported
        // once and not retried.
        pendingUpdates.Remove(update);
      }
    }

    private void PerformPendingUpdate(PendingConnectorUpdate update)
    {
      Core.Objects.IMetaObject mo = null;
      bool success = false;
      try
      {
        mo = Core.SystemInstances.ObjectMgr.GetObjectToModify(update.projectHandle, update.objectGuid);

        // While waiting for request to modify, the object could have been deleted
        if (null != mo && mo.IsToModify)
        {
          IDeviceObject devObj = mo.Object as IDeviceObject;
          // success becomes true only when a connector with the queued ID is found, and that flag
          // is passed to SetObject in the finally block.
          foreach (IConnector con in devObj.Connectors)
          {
            if (con.ConnectorId == update.connectorID)
            {
              if (update.updateChannelIO)
              {
                UpdateChannelIO(con);
              }

              success = true;
            }
          }
        }
      }
      finally
      {
        // Hands the object back whenever it was obtained for modification, also when the rebuild
        // throws.
        if (null != mo && mo.IsToModify)
        {
          Core.SystemInstances.ObjectMgr.SetObject(mo, success, null);
        }
      }
    }

    private void UpdateChannelIO(IConnector con)
    {
      ModbusTCPSlaveModel newData = new ModbusTCPSlaveModel();
      newData.LoadData(con);

      IParameterSet2 pset = con.HostParameterSet as IParameterSet2;

      // delete the mapping of the arrays
      RegisterIOMapping registerMapping = GetRegisterMapping(con, 1000, newData.InputAssemblySize);
      IParameter newinput = IOParameterUtil2.CreateInputParameter(newData.InputAssemblySize, pset);
      IOParameterUtil2.ApplyMapping(newinput, pset, registerMapping);

      registerMapping = GetRegisterMapping(con, 2000, newData.OutputAssemblySize);
      IParameter newoutput = IOParameterUtil2.CreateOutputParameter(newData.OutputAssemblySize, pset);
      IOParameterUtil2.ApplyMapping(newoutput, pset, registerMapping);
    }

    /// <summary>
    /// Reads, then removes, the separate register parameters at IDs start to start+length-1,
    /// skipping IDs that do not exist. The parameter-level mapping and desc stay null, so
    /// ApplyMapping keeps the new array's own mapping and sets an empty description on it.
    /// </summary>
    private RegisterIOMapping GetRegisterMapping(IConnector con, int start, int length)
    {
      RegisterIOMapping mapping = new RegisterIOMapping();
      mapping.registerCount = length;
      mapping.registerMapping = new IIoMapping[mapping.registerCount];
      mapping.registerDesc = new string[mapping.registerCount];

      mapping.bitMapping = new IIoMapping[mapping.registerCount, 16];
      mapping.bitDesc = new string[mapping.registerCount, 16];

      for (int i = 0; i < mapping.registerCount; i++)
      {
        IParameter register = con.HostParameterSet.GetParameter(start + i);
        if (register != null)
        {
          mapping.registerMapping[i] = register.IoMapping;
          mapping.registerDesc[i] = register.Description;
          for (int j = 0; j < 16; j++)
          {
            mapping.bitMapping[i, j] = register.SubElements[j].IoMapping;
            mapping.bitDesc[i, j] = register.SubElements[j].Description;
          }
          con.HostParameterSet.RemoveParameter(start + i);
        }
      }

      return mapping;
    }
  }
}
