namespace PELTELOR.ElreVia.DeviceEditorCIP.EtherNetIP
{
	/// <summary>
	/// What the EtherNet/IP classes share: the connector module types (see CIPEditorFactory).
	/// </summary>
	public static class EtherNetIPCommon
	{
		public enum ModuleTypes
		{
			Scanner = 100,
			RemoteAdapter = 101,
			Module = 102
		}
	}
}
