namespace PELTELOR.ElreVia.DeviceEditorCIP
{
	/// <summary>
	/// The connector module types of the CIP devices (see CIPEditorFactory).
	/// </summary>
	public enum ModuleType
	{
		DeviceNetMaster = 48,
		DeviceNetSlave = 49,
		EthIPMaster = 100,
		EthIPSlave = 101,
		EthIPModule = 102
	}

	/// <summary>
	/// Host parameters of a scanner connector. TCPFlags holds the Ethernet configuration bits
	/// (fixed IP fields, auto-negotiation, speed and duplex) that replace the older TCPStatistics
	/// speed and duplex setting.
	/// </summary>
	public enum ParameterKeyHost : long
	{
		TCPStatistics = 272,
		TCPFlags = 273
	}
}
