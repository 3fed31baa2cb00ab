/*
 * Removes the per-channel input and output parameters that a DP module no longer has after a
 * device update. GetMatch accepts only child connectors of the DP module slave type.
 * StartUpdateParameters keeps the module configuration in a field, and EndUpdateParameters
 * compares it with the newly loaded one, so the two calls must come in that order on the same
 * instance. MergeParameter and AddParameter accept every parameter.
 */
using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditorProfibus.Data;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.DeviceEditorProfibus.Config
{
    [TypeGuid("{DAF8E51A-CC53-417A-A7E3-E58F35F26A0E}")]
    class PBModuleParameterUpdate : IUpdateDeviceParametersFactory
    {
        ModuleConfig oldModuleConfig;
        public bool GetMatch(IDeviceObject deviceObject, IConnector con)
        {
            if (con.ModuleType == ModuleTypeIds.DpModuleSlave && con.ConnectorRole == ConnectorRole.Child)
                return true;
            return false;
        }

        public void StartUpdateParameters(IDeviceObject deviceObject, IConnector con)
        {
            oldModuleConfig = ProfibusData.LoadModuleConfig(con);
        }

        public void EndUpdateParameters(IDeviceObject deviceObject, IConnector con)
        {
            ModuleConfig newModuleConfig = ProfibusData.LoadModuleConfig(con);
            if (oldModuleConfig != null && newModuleConfig != null)
            {
                // Counts down from the old count to the new one. With old 4 and new 2 it removes
                // Input.Id+3 and Input.Id+2 and keeps the ids below the new count. Nothing is
                // removed if the count grew or if either configuration failed to load.
                for (int i = oldModuleConfig.inputCount; i > newModuleConfig.inputCount; i--)
                {
                    long confID = ModuleParams.Input.Id + i - 1;
                    if (con.HostParameterSet.Contains(confID))
                    {
                        con.HostParameterSet.RemoveParameter(confID);
                    }
                }

                for (int i = oldModuleConfig.outputCount; i > newModuleConfig.outputCount; i--)
                {
                    long confID = ModuleParams.Output.Id + i - 1;
                    if (con.HostParameterSet.Contains(confID))
                    {
                        con.HostParameterSet.RemoveParameter(confID);
                    }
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
    }
}
