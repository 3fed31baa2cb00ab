namespace PELTELOR.ElreVia.DeviceEditorCIP.EtherNetIP
{
	/// <summary>Bits 10-11 of a network connection parameter word.</summary>
	public enum ConnectionPriority
	{
		LOW_PRIORITY = 0,
		HIGH_PRIORITY = 1,
		SCHEDULED = 2,
		URGENT = 3
	}

	/// <summary>Bits 13-14 of a network connection parameter word.</summary>
	public enum ConnectionType
	{
		NULL = 0,
		MULTICAST = 1,
		POINT2POINT = 2
	}

	/// <summary>Bit 9 of a network connection parameter word.</summary>
	public enum TransmissionType
	{
		FIXED = 0,
		VARIABLE = 1
	}

	/// <summary>Bits 4-6 of the transport class and trigger byte.</summary>
	public enum TransmissionTriggerType
	{
		CYCLIC = 0,
		CHANGEOFSTATE = 1,
		APPLICATION = 2
	}

	/// <summary>Bit 7 of the transport class and trigger byte.</summary>
	public enum ConnectionDirection
	{
		CLIENT = 0,
		SERVER = 1
	}

	/// <summary>The real time format of a connection direction (connection flags).</summary>
	public enum RealTimeFormatType
	{
		PURE_DATA = 0,
		IDLE_WITH_ZERO_LENGTH_PACKET = 1,
		HEARTBEAT = 3,
		RUN_IDLE_32BIT = 4
	}

	/// <summary>The application type of a connection.</summary>
	public enum ApplicationType
	{
		EXCLUSIVEOWNER,
		REDUNDANTOWNER,
		LISTENONLY,
		INPUTONLY
	}

	/// <summary>How a connection's I/O is mapped to channels.</summary>
	public enum ChannelMappingType
	{
		BYTE,
		WORD,
		BYTE_ARRAY
	}

	/// <summary>The transport classes 0 to 6 a connection supports.</summary>
	public struct TransportClasses
	{
		public bool CLASS_0;
		public bool CLASS_1;
		public bool CLASS_2;
		public bool CLASS_3;
		public bool CLASS_4;
		public bool CLASS_5;
		public bool CLASS_6;
	}
}
