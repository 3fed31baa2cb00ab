/*
 * Constant identifiers for the services of the default runtime system: 16-bit service group
 * numbers paired with their response groups, and per-group command numbers for the logger, file
 * transfer, trace manager and PLC shell services.
 */
using System;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.OnlineManager
{
	/// <summary>
	/// Service Groups for the default runtime system
	/// </summary>
	class CommandGroups
	{
		/// <summary>
		/// Each response group is the request group plus 128. For example Device 1 has DeviceResp
		/// 129, and TraceManager 15 has TraceManagerResp 143.
		/// </summary>
		public const UInt16 Device = 1;
		public const UInt16 DeviceResp = 129;
		public const UInt16 Application = 2;
		public const UInt16 ApplicationResp = 130;
		public const UInt16 Monitoring = 3;
		public const UInt16 MonitoringResp = 131;
		public const UInt16 Visualization = 4;
		public const UInt16 VisualizationResp = 132;
		public const UInt16 Log = 5;
		public const UInt16 LogResp = 133;
		public const UInt16 Settings = 6;
		public const UInt16 SettingsResp = 134;
		public const UInt16 EtherCat = 7;
		public const UInt16 EtherCatResp = 135;
		public const UInt16 FileTransfer = 8;
		public const UInt16 FileTransferResp = 136;
		/// <summary>
		/// Groups 9 to 11, 13, 14 and 16 have no constant here; 140 is 12 + 128.
		/// </summary>
		public const UInt16 UserAndRightsManagement = 12;
		public const UInt16 UserAndRightsManagementResp = 140;
		public const UInt16 TraceManager = 15;
		public const UInt16 TraceManagerResp = 143;
		public const UInt16 PLCShell = 17;
		public const UInt16 PLCShellResp = 145;
		/// <summary>
		/// 155 = 27 + 128. Every request group here lies below 128, so no response number coincides
		/// with a request number.
		/// </summary>
		public const UInt16 Monitoring2 = 27;
		public const UInt16 Monitoring2Resp = 155;
	}

	/// <summary>
	/// Logger Service commands
	/// </summary>
	class LoggerCommands
	{
		/// <summary>
		/// Command numbers are unique only within their service group: value 1 appears in all four
		/// command classes, so the group identifier must accompany each command.
		/// </summary>
		public const UInt16 GetEntries = 1;
		public const UInt16 GetComponentNames = 2;
		public const UInt16 GetLoggerList = 3;
	}

	/// <summary>
	/// File transfer service commands
	/// </summary>
	class FileTransferCommands
	{
		public const UInt16 GetFileInfo = 1;
		public const UInt16 StartDownload = 2;
		public const UInt16 RestartDownload = 3;
		public const UInt16 Download = 4;
		public const UInt16 StartUpload = 5;
		public const UInt16 RestartUpload = 6;
		public const UInt16 Upload = 7;
		public const UInt16 End = 8;
		public const UInt16 Cancel = 9;
		public const UInt16 SafeSignature = 10;
		public const UInt16 GetSafedSignature = 11;
		public const UInt16 GetDirectoryInfo = 12;
		/// <summary>
		/// Value 13 has no constant; numbering resumes at 14 and the names switch to upper-case
		/// style.
		/// </summary>
		public const UInt16 DELETE_FILE = 14;
		public const UInt16 RENAME_FILE = 15;
		public const UInt16 CREATE_DIRECTORY = 16;
		public const UInt16 DELETE_DIRECTORY = 17;
		public const UInt16 RENAME_DIRECTORY = 18;
		public const UInt16 GET_FREE_DISK_SPACE = 19;
	}

	/// <summary>
	/// Trace Manager service commands
	/// </summary>
	class TraceManagerCommands
	{
		/// <summary>
		/// Trace manager commands run from 1 to 19 with no gaps.
		/// </summary>
		public const UInt16 PACKET_READ_LIST = 1;
		public const UInt16 PACKET_CREATE = 2;
		public const UInt16 PACKET_DELETE = 3;
		public const UInt16 PACKET_COMPLETE = 4;
		public const UInt16 PACKET_OPEN = 5;
		public const UInt16 PACKET_CLOSE = 6;
		public const UInt16 PACKET_READ = 7;
		public const UInt16 PACKET_GET_STATE = 8;
		public const UInt16 PACKET_GET_CONFIG = 9;
		public const UInt16 PACKET_START = 10;
		public const UInt16 PACKET_STOP = 11;
		public const UInt16 PACKET_RESTART = 12;
		public const UInt16 RECORD_ADD = 13;
		public const UInt16 RECORD_REMOVE = 14;
		public const UInt16 RECORD_GET_CONFIG = 15;
		public const UInt16 PACKET_RESET_TRIGGER = 16;
		public const UInt16 PACKET_STORE = 17;
		public const UInt16 PACKET_RESTORE = 18;
		public const UInt16 GET_CONFIG_FROM_FILE = 19;
	}

	/// <summary>
	/// PLCShell service commands
	/// </summary>
	class PLCShellCommands
	{
		/// <summary>
		/// Shell commands: 1 runs a command, 2 cancels one.
		/// </summary>
		public const UInt16 ExecuteShellCommand = 1;
		public const UInt16 CancelCommand = 2;
	}
}
