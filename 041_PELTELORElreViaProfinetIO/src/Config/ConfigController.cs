using PELTELOR.ElreVia.DeviceEditorProfibus.Config;

namespace PELTELOR.ElreVia.ProfinetIO.Config
{
	/// <summary>The configuration services the PROFINET IO editors share: one instance.</summary>
	internal class ConfigController
	{
		private static ConfigController _instance;
		private readonly ConfigManager _configManager = new ConfigManager();
		private readonly ManufacturerID _manufacturerID = new ManufacturerID();

		internal static ConfigController GetInstance()
		{
			if (_instance == null)
				_instance = new ConfigController();
			return _instance;
		}

		internal ConfigManager ConfigManager
		{
			get { return _configManager; }
		}

		internal ManufacturerID ManufacturerID
		{
			get { return _manufacturerID; }
		}

		internal PELTELOR.ElreVia.DeviceObject.IDeviceManager DeviceManager
		{
			get { return _configManager.DeviceManager; }
		}
	}

	/// <summary>The parameter ids of the PROFINET IO controller connector.</summary>
	internal abstract class ProfinetMasterConstants
	{
		/// <summary>The IOxS modes the controller supports (0: none, no IOxS page).</summary>
		internal const long SupportedIOXS = 0x30010;
	}
}
