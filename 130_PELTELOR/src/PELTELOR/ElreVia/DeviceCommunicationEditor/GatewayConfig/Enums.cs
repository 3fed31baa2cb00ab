/*
 * Enumerations for the gateway configuration: node kinds in the configuration tree, driver
 * interface types, serial parity, the editor a setting uses, and the kind of driver change.
 */
namespace PELTELOR.ElreVia.DeviceCommunicationEditor.GatewayConfig
{
    public enum ConfigNodeType : byte
    {
        MainNet = 0,
        MainNetDummy,
        SubNet,
        SubNetDummy,
        Setting,
        SettingDummy,
        // The names of the newer gateway configuration form (GatewayConfigFormEx) for the same nodes,
        // and its gateway node.
        MainNetwork = MainNet,
        MainNetworkDummy = MainNetDummy,
        Gateway
    }

    /// <summary>
    /// Values count up from zero, so TCP is 7 and ROUTER_INSTANCE is 10.
    /// </summary>
    public enum GatewayConfigInterfaceType : uint
    {
        NONE = 0,
        SERIAL_PORT,
        UDP,
        SHARED_MEMORY,
        CAN_CLIENT,
        CAN_SERVER,
        DIRECT_CALL,
        TCP,
        USB,
        ROUTER,
        ROUTER_INSTANCE
    }

    public enum ComParity : uint
    {
        NoParity = 0,
        OddParity,
        EvenParity
    }

    public enum GatewayConfigNodeEditorType : uint
    {
        EditorNone = 0,
        EditorPlainText,
        EditorIpAddress,
        EditorDropDown,
        EditorEnum,
        EditorNumericalUpDown,
        EditorCheckbox
    }

	public enum DriverEventType
	{
		Create,
		Delete,
		Update
	}
}
