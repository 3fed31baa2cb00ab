namespace PELTELOR.ElreVia.DeviceEditorASInterface
{
	/// <summary>
	/// The module types of AS-i connectors: the master's connector (also the id of its scan service)
	/// and the slave device (the device classes 130 and 131 of the AS-i device categories).
	/// </summary>
	public static class ASiModuleType
	{
		public const int MASTER = 130;
		public const int SLAVE = 131;
	}
}
