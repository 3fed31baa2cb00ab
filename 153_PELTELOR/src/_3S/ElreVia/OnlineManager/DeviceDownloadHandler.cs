using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.PlcLogicObject;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.OnlineManager
{
	#region enums

	/// <summary>
	/// Many members share numbers, for example 1 (Toc, ExternalRef2Header, FunctionInfo,
	/// ExternalRefError), 2, 3 and 7. ToString may return any matching name, so compare numbers,
	/// not names.
	/// </summary>
	internal enum DownloadTags : uint
	{
		AppSessionId = 0,

		// download telegram:
		Toc = 1, // IECdldTOC,	one per app
		Code = 130, // IECdldCODE,one per app
		Pou = 160, // IECdldPOU, n per app
		PouInfo = 33,
		PouCode = 34,
		Tasks = 131, // IECdldTASK, one per app
		TaskPeriodic = 48, // IECdldTASK_PERIOD, n periodic tasks
		RefIOs = 4, // IECdldREFIOs, one per app
		ExternalRefs = 133, // IECdldEXTERNREFs, one per app
		ExternalRef = 80, // IECdldEXTERNREF, n per app
		ExternalRef2 = 128, // IECdldEXTERN2Ref, n per app
		ExternalRef2Header = 1, // IECdldEXTERN2Ref, n per app
		ExternalRef2Name = 2, // IECdldEXTERN2Ref, n per app
		SystemRefAppName = 3, //IECdldSysRef, n per app
		Finish = 134, // IECdldEND, one per app

		CodeInit = 96,
		GlobalInit = 97,
		Reloc = 98,
		DownloadPOU = 99,
		GlobalExit = 100,
		TargetInfo = 101,
		PSVersion = 102,
		TargetSettingsVersion = 103,
		TargetSystemFunctionsReferences = 105,
		DownloadStream = 106,
		MemorySegmentInfo = 107,
		OnlineChange1Concurrent = 108,
		OnlineChange2Repeatable = 109,

		ApplicationFlags = 110,
		ApplicationInfo = 111,
		
		IecRefs = 136,

		CustomDownloadTags = 137,

		// reply:
		CustomDownloadTagReply = 7,
		FunctionInfo = 1,
		FunctionName = 2,
		ExternalRefError = 1,
		SysAppLinkError = 3,
		EndDLReply = 6,

		ApplicationNotCreatedError = 117, // reported when no application has been loaded on the target yet

		//Download additional information, e.g. 'asciiCallSignatures'
		DLSettings = 7, //Download setting anything that should influence the behavior in rtsV3
		EncryptionInfo = 8,
	}


	/// <summary>
	/// Bit values that combine with |. WriteBootApplication is bit 0 (0x1).
	/// </summary>
	[Flags]
	internal enum DownloadSettings : uint
	{
		WriteBootApplication	= 0x00000001,
	}
	

	#endregion
}
