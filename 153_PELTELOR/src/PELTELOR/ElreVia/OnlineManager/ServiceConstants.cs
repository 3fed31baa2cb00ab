using System;

namespace PELTELOR.ElreVia.OnlineManager
{
	// The service ids, commands and tags of the runtime protocol that the online manager's files use
	// and that no file of the part defines. Where a class of the part gives the number (CommandGroups,
	// TraceManagerCommands, FileTransferCommands, FileTransferErrors, ApplicationCommands,
	// GlobalReplyTags) the value is taken from there; the other tags get numbers of their own, data
	// tags below 128 and tags that hold other tags from 129 on.

	/// <summary>The service (command group) of the trace manager.</summary>
	internal enum Service : ushort
	{
		eService = CommandGroups.TraceManager,
	}

	/// <summary>The commands of the trace manager service.</summary>
	internal enum ES : ushort
	{
		eTC2_ListCmd = TraceManagerCommands.PACKET_READ_LIST,
		eTC2_CreateCmd = TraceManagerCommands.PACKET_CREATE,
		eTC2_DeleteCmd = TraceManagerCommands.PACKET_DELETE,
		eTC2_ConfigComplete = TraceManagerCommands.PACKET_COMPLETE,
		eTC2_OpenCmd = TraceManagerCommands.PACKET_OPEN,
		eTC2_CloseCmd = TraceManagerCommands.PACKET_CLOSE,
		eTC2_ReadCmd = TraceManagerCommands.PACKET_READ,
		eTC2_StateCmd = TraceManagerCommands.PACKET_GET_STATE,
		eTC2_GetConfig = TraceManagerCommands.PACKET_GET_CONFIG,
		eTC2_Start = TraceManagerCommands.PACKET_START,
		eTC2_Stop = TraceManagerCommands.PACKET_STOP,
		eTC2_Add = TraceManagerCommands.RECORD_ADD,
		eTC2_ResetTrigger = TraceManagerCommands.PACKET_RESET_TRIGGER,
		eTC2_StorePacket = TraceManagerCommands.PACKET_STORE,
		eTC2_RestorePacket = TraceManagerCommands.PACKET_RESTORE,
		eTC2_RetrieveFromFile = TraceManagerCommands.GET_CONFIG_FROM_FILE,
	}

	/// <summary>The tags of the trace manager service.</summary>
	internal enum CT : ushort
	{
		eAreaNo = 1,
		eContentType = 2,
		eDataSize = 3,
		eEntriesRemaining = 4,
		eErrorCode = 5,
		eFBArea = 6,
		eFBInstance = 7,
		eFBOffset = 8,
		eFBTypeCode = 9,
		eLastReadValueStamp = 10,
		eListCmdPacket = 133,
		eLiteral = 12,
		eModuleInstance = 13,
		eModuleType = 14,
		eMonitoring2Code = 15,
		eMonitoring2Length = 16,
		eMonitoringService = 17,
		eOffset = 18,
		ePacketApp = 19,
		ePacketComment = 20,
		ePacketCondition = 129,
		ePacketCycle = 21,
		ePacketFlags = 22,
		ePacketHandle = 23,
		ePacketName = 24,
		ePacketSize = 25,
		ePacketStartTimestamp = 26,
		ePacketState = 27,
		ePacketStoreFileName = 28,
		ePacketTask = 29,
		eParameterId = 30,
		ePostTriggerSamples = 31,
		eTraceStartTimestamp = 32,
		eTraceStatus = 134,
		eTraceVariable = 130,
		eTriggerEdge = 34,
		eTriggerFlags = 35,
		eTriggerPos = 36,
		eTriggerState = 37,
		eTriggerTimestamp = 38,
		eTriggerTimestampDate = 39,
		eTriggerVar = 131,
		eVarAddress = 40,
		eVarAddressFlags = 41,
		eVarAddressName = 42,
		eVarHandle = 43,
		eVariableBuffer = 44,
		eVariableGraphColor = 45,
		eVariableGraphType = 46,
		eVariableMaxColor = 47,
		eVariableMaxValue = 48,
		eVariableMaxWarning = 49,
		eVariableMinColor = 50,
		eVariableMinValue = 51,
		eVariableMinWarning = 52,
		eVariableTrigger = 132,
	}

	/// <summary>The tags that a customised trace adds to a variable.</summary>
	internal enum Custom : ushort
	{
		eVariableYAxis = 100,
	}

	/// <summary>The tags of the download (object manager) services.</summary>
	internal enum OnlineObjectTag : ushort
	{
		AppInfoLocation = 1,
		AppSessionId = 2,
		ApplicationAuthor = 3,
		ApplicationBuildTime = 4,
		ApplicationDescription = 5,
		ApplicationInfo = 129,
		ApplicationName = 6,
		ApplicationVersion = 7,
		AreaToc = 8,
		BootProject = 130,
		CodeInitCodeLocation = 9,
		CommFlags = 10,
		CustomDownloadTags = 131,
		CustomPostProcessing = 132,
		DnlfmNodeUnresolvedFunctionErrors = 133,
		DownloadBoot = 11,
		DownloadCHC = 12,
		DownloadPOUPointerLocation = 13,
		DownloadTagError = 14,
		EncryptionInfo = 15,
		ExplicitReference = 134,
		ExplicitReferenceLocation = 16,
		ExternalFunction = 135,
		FunctionReferenceResolutionLocation = 17,
		GlobalExitPointerLocation = 18,
		GlobalInitPointerLocation = 19,
		MarkerOlChange1Location = 20,
		MarkerOlChange2Location = 21,
		Pou = 136,
		Pou2 = 137,
		ProgSysVer = 22,
		RelocCodeLocation = 23,
		Reply = 138,
		SegmentInfoLocation = 24,
		TargetInformationLocation = 25,
		TargetProfileFile = 26,
		TargetVersion = 27,
		UnsupportedCommand = 28,
		RegisterIecFunctions = 160,
		RegisterIecFunction = 60,
	}

	/// <summary>The tags of the code and the external references of a download.</summary>
	internal enum OnlineServiceTag : ushort
	{
		Code = 64,
		DependentSystemApplication = 65,
		DependentSystemApplicationError = 66,
		DnlfmExternalFunctionErrors = 67,
		ExternalFunctionName = 68,
		PligFilename = 69,
		PouLocation = 70,
		Prepare = 71,
		ResultError = 72,
	}

	/// <summary>The protocol id of the download services.</summary>
	internal enum OnlineServiceId : ushort
	{
		ObjectManager = 0xcd55,
	}

	/// <summary>The command group of the device dependent download of a boot project.</summary>
	internal enum DeviceCommand
	{
		WriteDeviceDependent = CommandGroups.Application,
	}

	/// <summary>How a download service is executed.</summary>
	[Flags]
	internal enum ExecutionFlags
	{
		Normal = 0,
		BootupDownload = 0x4000,
	}

	/// <summary>The download commands of the application service.</summary>
	internal static class OnlineConst
	{
		internal const ushort DLC_DOWNLOAD_PROGRAM = (ushort)ApplicationCommands.Download;
		internal const ushort OLC_APPLY = (ushort)ApplicationCommands.OnlineChange;
		internal const ushort DLC_DOWNLOAD_BOOT_INFO = (ushort)ApplicationCommands.CreateBootProject;
		internal const ushort DLC_WRITE_BOOT_SOURCE_KEEP_CONNECTION = (ushort)ApplicationCommands.LoadBootApplication;
		internal const ushort DLC_ENCRYPED_PROGRAM_DOWNLOAD = (ushort)ApplicationCommands.DownloadEncrypted;
	}

	/// <summary>The commands of the application service by their use.</summary>
	internal enum ServiceType : ushort
	{
		ApplicationLogin = ApplicationCommands.Login,
		CreateApp = ApplicationCommands.CreateApp,
		GetAppStatus = ApplicationCommands.ReadStatus,
		GetCallStack = ApplicationCommands.ReadCallStack,
		GetAreaOffset = ApplicationCommands.GetAreaOffset,
		ReinitApp = ApplicationCommands.ReinitApp,
	}

	/// <summary>The events of an application whose state the status request reads.</summary>
	[Flags]
	internal enum ApplicationEventFlags : uint
	{
		OpState = 1,
		Position = 2,
	}

	/// <summary>The tags of the call stack request.</summary>
	internal enum ReadCallStackTags : ushort
	{
		SessionId = 17,
		LocationPOU = 18,
		LocationInstance = 19,
	}

	/// <summary>The tags of the area offset request.</summary>
	internal enum ReadAreaOffsetTags : ushort
	{
		SessionId = 17,
		ResultLocation = 18,
	}

	/// <summary>The tag of an error in the reply of a command.</summary>
	internal enum OnlineCommandTags : ushort
	{
		ErrorTag = GlobalReplyTags.TAG_ERROR,
	}

	/// <summary>The results of a download that tell why the device refused it.</summary>
	internal enum ResultCodes
	{
		CRC_MISMATCH = 0x0510,
		LIB_VERSION_MISMATCH = 0x0511,
		PROPERTY_MISMATCH = 0x0512,
	}

	/// <summary>The service (command group) of the file and directory functions.</summary>
	internal static class Std66ServiceChannel
	{
		internal const ushort FileTransfer = CommandGroups.FileTransfer;
	}

	/// <summary>The directory functions of the file transfer service.</summary>
	internal static class Std66ServiceID
	{
		internal const ushort GetInfo = FileTransferCommands.GetDirectoryInfo;
		internal const ushort DeleteFile = FileTransferCommands.DELETE_FILE;
		internal const ushort RenameFile = FileTransferCommands.RENAME_FILE;
		internal const ushort CreateDir = FileTransferCommands.CREATE_DIRECTORY;
		internal const ushort DeleteDir = FileTransferCommands.DELETE_DIRECTORY;
		internal const ushort RenameDir = FileTransferCommands.RENAME_DIRECTORY;
	}

	/// <summary>The tags of the result of a directory function.</summary>
	internal static class Std66ServiceTags
	{
		internal const int GroupResult = 16;
		internal const int GroupError = FileTransferTags.ErrorPaket;
	}

	/// <summary>The results of a directory function.</summary>
	internal static class Std66Result
	{
		internal const int Ok = FileTransferErrors.Ok;
		internal const int Nmo_LastDir = FileTransferErrors.ErrEndOfObjectReached;
		internal const int Nmo_DcFileToManyData = FileTransferErrors.ErrFileRemaining;
	}

	/// <summary>The errors of a directory function.</summary>
	internal static class ErrorCodes
	{
		internal const int Nmo_DcAccessError = FileTransferErrors.ErrFailed;
		internal const int Nmo_DcInvalidId = FileTransferErrors.ErrParameter;
		internal const int Nmo_DcInvalidResult = FileTransferErrors.ErrInvalidResultPackage;
		internal const int Nmo_DcDuplicateFileTransfer = FileTransferErrors.ErrFileTransferDuplicate;
		internal const int Nmp_DcFileSize = FileTransferErrors.ErrFileSizeMismatch;
		internal const int Nmp_DcFileCrc = FileTransferErrors.ErrFileCRCMismatch;
	}

	/// <summary>The tags of the directory info request and its reply.</summary>
	internal static class GetInfoTags
	{
		internal const int NameDir = 1;
		internal const int FileName = 2;
		internal const int Attibutes = 3;
		internal const int ObjIndex = 4;
		internal const int Error = 5;
		internal const int NameDrive = 6;
		internal const int PathInfo = 7;
		internal const int PathMapping = 8;
		internal const int StorageInfo = 9;
		internal const int Result = 0x81;
	}

	/// <summary>The tags of the delete file request.</summary>
	internal static class DeleteFileTags
	{
		internal const int FileName = 1;
	}

	/// <summary>The tag of the delete directory request.</summary>
	internal static class DeleteDirTags
	{
		internal const int NameDir = 1;
	}

	/// <summary>The tag of the create directory request.</summary>
	internal static class CreateDir
	{
		internal const int NameDir = 1;
	}

	/// <summary>The flag of an area that holds code (beside the flags of AreaFlags).</summary>
	[Flags]
	internal enum CodeAreaFlags
	{
		IsCodeArea = 0x10,
	}
}
