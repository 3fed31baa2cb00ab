using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorProfibusSlave
{
    /// <summary>
    /// The system service that checks the I/O sizes of DP slave devices before each compile.
    /// </summary>
    public interface IDPDeviceConfigController
    {
        IDeviceManager DeviceManager { get; }

        IDeviceManagerBuffer PBDeviceGuids { get; }
    }
}
