/*
 * Adjusts a DP slave's host parameters around a device update. StartUpdateParameters drops the
 * SlavePrmSet parameter before the update. Afterwards, EndUpdateParameters copies the default of
 * the identNumber element into its value. Only child connectors of the DP slave type match, and
 * MergeParameter and AddParameter accept every parameter.
 */
using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditorProfibus.Util;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.DeviceEditorProfibus.Config
{
    [TypeGuid("{A1F27A95-C775-4E4C-8ED5-0BF387EC6FE8}")]
    class PBSlaveParameterUpdate : IUpdateDeviceParametersFactory
    {
        public bool GetMatch(IDeviceObject deviceObject, IConnector con)
        {
            if (con.ModuleType == ModuleTypeIds.DpSlave && con.ConnectorRole == ConnectorRole.Child)
            {
                return true;
            }
            return false;
        }

        public void StartUpdateParameters(IDeviceObject deviceObject, IConnector con)
        {
            con.HostParameterSet.RemoveParameter(SlaveParams.SlavePrmSet.Id);
        }

        public void EndUpdateParameters(IDeviceObject deviceObject, IConnector con)
        {
            try
            {
                IParameter param = con.HostParameterSet.GetParameter(SlaveParams.SlavePrmData.Id);
                if (param != null)
                {
                    IDataElement elem = (param as IDataElement)[SlavePrmDataComponents.identNumber.Name];
                    if (elem != null)
                    {
                        bool bAllZero;
                        // The default is turned into a byte array. The value is written only when
                        // that array holds a nonzero byte; otherwise the current value stays.
                        byte[] byteArray = ParamUtil.CreateNumericArray<byte>(elem.DefaultValue, out bAllZero);
                        if (!bAllZero)
                        {
                            elem.Value = ParamUtil.CreateIECArray(byteArray);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any failure while reading or converting the parameter is reported to the message
                // service and then swallowed, so the update goes on.
                SystemInstances.Engine.MessageService.Error("Internal Error when updating IdentNr !");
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
