// Part of the stand-in for the platform: a factory that takes part in the update of a device to another
// version of its description, for the connectors it matches (before, merging old into new parameters,
// after).
namespace PELTELOR.ElreVia.DeviceObject
{
    public interface IUpdateDeviceParametersFactory
    {
        bool GetMatch(IDeviceObject deviceObject, IConnector con);

        void StartUpdateParameters(IDeviceObject deviceObject, IConnector con);

        void EndUpdateParameters(IDeviceObject deviceObject, IConnector con);

        bool MergeParameter(IParameterSet paramset, IParameter oldparam, IParameter newparam);

        bool AddParameter(IParameterSet paramset, IParameter newparam);
    }
}
