using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorProfibus.Config
{
	/// <summary>
	/// The system service of the DP configuration: it keeps the DP masters of the primary project and
	/// checks their configuration before each compile.
	/// </summary>
	public interface IProfibusConfigController
	{
		IDeviceManager DeviceManager { get; }
	}
}
