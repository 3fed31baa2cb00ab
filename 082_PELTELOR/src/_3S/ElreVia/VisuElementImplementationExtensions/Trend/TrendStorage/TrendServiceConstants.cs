namespace PELTELOR.ElreVia.VisuElementImplementationExtensions.Trend.TrendStorage
{
	/// <summary>
	/// Constants for the TrendStorage client service
	/// </summary>
	internal static class TrendServiceConstants
	{
		#region Service constants

		/// <summary>
		/// Command group "TrendStorage"
		/// </summary>
		internal const ushort COMMAND_GROUP_TREND_STORAGE = 0x001D;

		/// <summary>
		/// Command "GetMinMaxTimestamp"
		/// </summary>
		internal const ushort COMMAND_GET_MINMAX_TIMESTAMPS = 0x0083;

		/// <summary>
		/// Command "ReadTrendData"
		/// </summary>
		internal const ushort COMMAND_READ_TREND_DATA = 0x0084;

		#endregion Service constants

		#region Tag constants

		/// <summary>
		/// Tag "Application name" for requesting services in <see cref="ITrendStorageServiceClient"/> implementation.
		/// </summary>
		internal const ushort TAG_APPLICATION_NAME = 1;

		/// <summary>
		/// Tag "Packet name" for requesting services in <see cref="ITrendStorageServiceClient"/> implementation.
		/// </summary>
		internal const ushort TAG_PACKET_NAME = 2;

		/// <summary>
		/// Tag "Timestamps" for requesting services in <see cref="ITrendStorageServiceClient"/> implementation.
		/// </summary>
		internal const ushort TAG_TIMESTAMPS = 3;

		/// <summary>
		/// Tag "Variables" for requesting services in <see cref="ITrendStorageServiceClient"/> implementation.
		/// </summary>
		internal const ushort TAG_VARIABLES = 4;

		#region Reply tag constants

		/// <summary>
		/// Reply tag for GetMinMaxTimestamps
		/// </summary>
		internal const ushort TAG_GET_MINMAX_TIMESTAMPS_REPLY = 0x83;

		/// <summary>
		/// Tag "Error" for receiving services in <see cref="ITrendStorageServiceClient"/> implementation.
		/// </summary>
		internal const ushort TAG_ERROR = 1;

		/// <summary>
		/// Tag "GetMinMaxTimestamps" for requesting services in <see cref="ITrendStorageServiceClient"/> implementation.
		/// </summary>
		internal const ushort TAG_GET_MINMAX_TIMESTAMPS = 2;

		/// <summary>
		/// Tag "Number of variables" for requesting services in <see cref="ITrendStorageServiceClient"/> implementation.
		/// </summary>
		internal const ushort TAG_COUNT_VARIABLES = 3;

		/// <summary>
		/// Tag "Variables" for requesting services in <see cref="ITrendStorageServiceClient"/> implementation.
		/// </summary>
		internal const ushort TAG_READ_TREND_DATA_VARIABLES = 0x85;

		/// <summary>
		/// Tag "RelevantVariables" for requesting services in <see cref="ITrendStorageServiceClient"/> implementation.
		/// </summary>
		internal const ushort TAG_RELEVANT_VARIABLES = 0x86;

		/// <summary>
		/// Tag "Variable" for requesting services in <see cref="ITrendStorageServiceClient"/> implementation.
		/// </summary>
		internal const ushort SUBT_READ_TREND_DATA_VARIABLE = 5;

		/// <summary>
		/// Tag "Timestamps" for receiving services in <see cref="ITrendStorageServiceClient"/> implementation.
		/// </summary>
		internal const ushort TAG_READ_TREND_DATA_TIMESTAMPS = 6;

		/// <summary>
		/// Tag "Data" for receiving services in <see cref="ITrendStorageServiceClient"/> implementation.
		/// </summary>
		internal const ushort TAG_READ_TREND_DATA_DATA = 7;

		/// <summary>
		/// Tag "RelevantVariable" for requesting services in <see cref="ITrendStorageServiceClient"/> implementation.
		/// </summary>
		internal const ushort SUBT_RELEVANT_VARIABLE = 0x08;

		/// <summary>
		/// Tag "Validity" for receiving services in <see cref="ITrendStorageServiceClient"/> implementation.
		/// </summary>
		internal const ushort TAG_READ_TREND_DATA_VALIDITY = 0x09;

		/// <summary>
		/// Tag "Packet" for requesting services in <see cref="ITrendStorageServiceClient"/> implementation.
		/// </summary>
		internal const ushort TAG_READ_TREND_DATA_PACKET = 0x0a;

		#endregion Reply tag constants

		#endregion Tag constants
	}
}
