using PELTELOR.ElreVia.CanEds;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorCANbus
{
    /// <summary>
    /// A plug-in that gives the EDS file of devices whose description has none of its own
    /// (EDSFileHelper asks every one that is registered).
    /// </summary>
    public interface ICANEdsFactory
    {
        bool GetMatch(IDeviceObject device);

        ICanEdsFile GetEdsFile(IDeviceObject device);
    }
}
