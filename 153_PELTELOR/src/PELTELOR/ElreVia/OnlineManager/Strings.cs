/*
 * Gives typed, read-only access to the localized texts of an embedded resource set named after
 * this class. Every static property passes its own name as the key to one shared ResourceManager,
 * created on first use, together with the settable Culture, and returns what the manager finds.
 * Nothing is cached per text, so each read goes back to the manager and a change of Culture shows
 * on the next read. A key that the resources lack yields null rather than an exception, while a
 * resource set that cannot be found at all makes the lookup throw.
 */
using System.Globalization;
using System.Resources;

namespace PELTELOR.ElreVia.OnlineManager
{
	/// <summary>
	/// The texts of the online manager (Strings.resx beside this file).
	/// </summary>
	internal class Strings
	{
		/// <summary>
		/// Backing field of ResourceManager; it stays null until the first read of any text or of
		/// the property itself, so merely loading the class does not touch the resources.
		/// </summary>
		private static ResourceManager s_resourceManager;

		/// <summary>
		/// Hands out the one manager that all text properties share; callers may also use it
		/// directly to look up a key that has no property here.
		/// </summary>
		internal static ResourceManager ResourceManager
		{
			get
			{
				// Creates the manager on first access only. Its base name is the full type name,
				// PELTELOR.ElreVia.OnlineManager.Strings, and it searches the assembly that holds
				// this class, so the embedded resources must carry that name; moving the class to
				// another namespace or renaming it changes the name looked up, and every text then
				// fails to load.
				if (s_resourceManager == null)
					s_resourceManager = new ResourceManager(typeof(Strings).FullName, typeof(Strings).Assembly);
				// Later calls return the same instance, so the resource sets the manager loads and
				// keeps per culture are shared by every property instead of being read again for
				// each text.
				return s_resourceManager;
			}
		}

		/// <summary>
		/// Culture passed to every lookup. While it is null the manager falls back to the current
		/// UI culture of the calling thread; once set, it applies to all threads, since the
		/// property is static. A culture with no matching resources falls back along its parent
		/// chain to the neutral resources.
		/// </summary>
		internal static CultureInfo Culture { get; set; }

		/// <summary>
		/// Each property below follows one pattern: the key is the property's own name spelled
		/// exactly, so renaming a property without renaming its resource entry, or the reverse,
		/// makes it return null instead of failing at compile time.
		/// </summary>
		internal static string AppInvalidException
		{
			// Example: with Culture null and the UI culture de-DE, this looks for
			// AppInvalidException in de-DE, then de, then the neutral resources, and returns the
			// first match found.
			get { return ResourceManager.GetString("AppInvalidException", Culture); }
		}

		internal static string ApplicationNotLoggedIn
		{
			get { return ResourceManager.GetString("ApplicationNotLoggedIn", Culture); }
		}

		internal static string BreakpointConditionTooComplex
		{
			get { return ResourceManager.GetString("BreakpointConditionTooComplex", Culture); }
		}

		internal static string BreakpointNotSet
		{
			get { return ResourceManager.GetString("BreakpointNotSet", Culture); }
		}

		/// <summary>
		/// CommunicationError, CommunicationErrorByName and CommunicationErrorByNumber are three
		/// separate entries read independently; none is built from another here.
		/// </summary>
		internal static string CommunicationError
		{
			get { return ResourceManager.GetString("CommunicationError", Culture); }
		}

		internal static string CommunicationErrorByName
		{
			get { return ResourceManager.GetString("CommunicationErrorByName", Culture); }
		}

		internal static string CommunicationErrorByNumber
		{
			get { return ResourceManager.GetString("CommunicationErrorByNumber", Culture); }
		}

		internal static string CompilerVersionUpdate
		{
			get { return ResourceManager.GetString("CompilerVersionUpdate", Culture); }
		}

		internal static string ConvertingRawValueFailed
		{
			get { return ResourceManager.GetString("ConvertingRawValueFailed", Culture); }
		}

		internal static string CreateBootprojectFailed
		{
			get { return ResourceManager.GetString("CreateBootprojectFailed", Culture); }
		}

		internal static string DeleteDenied
		{
			get { return ResourceManager.GetString("DeleteDenied", Culture); }
		}

		internal static string DeviceNotConnected
		{
			get { return ResourceManager.GetString("DeviceNotConnected", Culture); }
		}

		internal static string DeviceNotLoggedIn
		{
			get { return ResourceManager.GetString("DeviceNotLoggedIn", Culture); }
		}

		internal static string DownloadCancel
		{
			get { return ResourceManager.GetString("DownloadCancel", Culture); }
		}

		internal static string DownloadException
		{
			get { return ResourceManager.GetString("DownloadException", Culture); }
		}

		internal static string DownloadFailed
		{
			get { return ResourceManager.GetString("DownloadFailed", Culture); }
		}

		internal static string DownloadFailedWithDetails
		{
			get { return ResourceManager.GetString("DownloadFailedWithDetails", Culture); }
		}

		/// <summary>
		/// Keys keep the exact spelling the resources store, including underscores and trailing
		/// suffixes such as _1 or _3; the property names carry these over unchanged.
		/// </summary>
		internal static string ErrCheckIdNotSupported
		{
			get { return ResourceManager.GetString("ErrCheckIdNotSupported", Culture); }
		}

		internal static string ErrDiskFull
		{
			get { return ResourceManager.GetString("ErrDiskFull", Culture); }
		}

		internal static string ErrFileTransferDuplicate
		{
			get { return ResourceManager.GetString("ErrFileTransferDuplicate", Culture); }
		}

		internal static string ErrInvalidAppName_1
		{
			get { return ResourceManager.GetString("ErrInvalidAppName_1", Culture); }
		}

		internal static string ErrInvalidResultPackage
		{
			get { return ResourceManager.GetString("ErrInvalidResultPackage", Culture); }
		}

		internal static string ErrInvalidTriggerLevelSize_3
		{
			get { return ResourceManager.GetString("ErrInvalidTriggerLevelSize_3", Culture); }
		}

		internal static string ErrInvalidTriggerLevel_1
		{
			get { return ResourceManager.GetString("ErrInvalidTriggerLevel_1", Culture); }
		}

		internal static string ErrInvalidVarRef
		{
			get { return ResourceManager.GetString("ErrInvalidVarRef", Culture); }
		}

		internal static string ErrLoadingProviderTags
		{
			get { return ResourceManager.GetString("ErrLoadingProviderTags", Culture); }
		}

		internal static string ErrNetFailed
		{
			get { return ResourceManager.GetString("ErrNetFailed", Culture); }
		}

		internal static string ErrNetInvalidPkg
		{
			get { return ResourceManager.GetString("ErrNetInvalidPkg", Culture); }
		}

		internal static string ErrNetMsgSize
		{
			get { return ResourceManager.GetString("ErrNetMsgSize", Culture); }
		}

		internal static string ErrNetNoRoute
		{
			get { return ResourceManager.GetString("ErrNetNoRoute", Culture); }
		}

		internal static string ErrNetNotConnected
		{
			get { return ResourceManager.GetString("ErrNetNotConnected", Culture); }
		}

		internal static string ErrNetProtocolID
		{
			get { return ResourceManager.GetString("ErrNetProtocolID", Culture); }
		}

		internal static string ErrNetTimeout
		{
			get { return ResourceManager.GetString("ErrNetTimeout", Culture); }
		}

		internal static string ErrNoBufferSizeException
		{
			get { return ResourceManager.GetString("ErrNoBufferSizeException", Culture); }
		}

		internal static string ErrNoDownloadInfo
		{
			get { return ResourceManager.GetString("ErrNoDownloadInfo", Culture); }
		}

		internal static string ErrNoTargetByteOrder
		{
			get { return ResourceManager.GetString("ErrNoTargetByteOrder", Culture); }
		}

		internal static string ErrNotSupported
		{
			get { return ResourceManager.GetString("ErrNotSupported", Culture); }
		}

		/// <summary>
		/// Keys beginning with Err_ are separate entries from those beginning with Err or Error; in
		/// the ordinal order of names they sit between ErrNotSupported and ErrorInvalidParameter.
		/// </summary>
		internal static string Err_ReadPropNoGet
		{
			get { return ResourceManager.GetString("Err_ReadPropNoGet", Culture); }
		}

		internal static string Err_UnsupportedOperator_1
		{
			get { return ResourceManager.GetString("Err_UnsupportedOperator_1", Culture); }
		}

		internal static string Err_WritePropNoSet
		{
			get { return ResourceManager.GetString("Err_WritePropNoSet", Culture); }
		}

		internal static string ErrorInvalidParameter
		{
			get { return ResourceManager.GetString("ErrorInvalidParameter", Culture); }
		}

		/// <summary>
		/// ErrorSyncServiceFailedChannelIsBusy and ErrorSyncServiceFailedChannelNotConnected are
		/// distinct keys, so each is resolved and localized on its own.
		/// </summary>
		internal static string ErrorSyncServiceFailedChannelIsBusy
		{
			get { return ResourceManager.GetString("ErrorSyncServiceFailedChannelIsBusy", Culture); }
		}

		internal static string ErrorSyncServiceFailedChannelNotConnected
		{
			get { return ResourceManager.GetString("ErrorSyncServiceFailedChannelNotConnected", Culture); }
		}

		internal static string FileCRCError
		{
			get { return ResourceManager.GetString("FileCRCError", Culture); }
		}

		internal static string FileOperationFailed
		{
			get { return ResourceManager.GetString("FileOperationFailed", Culture); }
		}

		internal static string FileSizeError
		{
			get { return ResourceManager.GetString("FileSizeError", Culture); }
		}

		internal static string FlowControl_NotSupported
		{
			get { return ResourceManager.GetString("FlowControl_NotSupported", Culture); }
		}

		internal static string GatewayNotConnected
		{
			get { return ResourceManager.GetString("GatewayNotConnected", Culture); }
		}

		internal static string GenerateCodeFailed
		{
			get { return ResourceManager.GetString("GenerateCodeFailed", Culture); }
		}

		internal static string GetFileInfoFailed
		{
			get { return ResourceManager.GetString("GetFileInfoFailed", Culture); }
		}

		internal static string InvalidDeviceRightsManagementEntry
		{
			get { return ResourceManager.GetString("InvalidDeviceRightsManagementEntry", Culture); }
		}

		internal static string InvalidDeviceUserManagementEntry
		{
			get { return ResourceManager.GetString("InvalidDeviceUserManagementEntry", Culture); }
		}

		internal static string InvalidResultPackage
		{
			get { return ResourceManager.GetString("InvalidResultPackage", Culture); }
		}

		internal static string InvalidResultStructure
		{
			get { return ResourceManager.GetString("InvalidResultStructure", Culture); }
		}

		internal static string InvalidUserAuthentication
		{
			get { return ResourceManager.GetString("InvalidUserAuthentication", Culture); }
		}

		internal static string L7UnknownCmdException
		{
			get { return ResourceManager.GetString("L7UnknownCmdException", Culture); }
		}

		/// <summary>
		/// Monitoring_InCycle and Monitoring_InCycle_Descr, like the OutOfCycle pair that follows,
		/// are two entries read independently; code that shows a text together with its description
		/// reads both properties.
		/// </summary>
		internal static string Monitoring_InCycle
		{
			get { return ResourceManager.GetString("Monitoring_InCycle", Culture); }
		}

		internal static string Monitoring_InCycle_Descr
		{
			get { return ResourceManager.GetString("Monitoring_InCycle_Descr", Culture); }
		}

		internal static string Monitoring_OutOfCycle
		{
			get { return ResourceManager.GetString("Monitoring_OutOfCycle", Culture); }
		}

		internal static string Monitoring_OutOfCycle_Descr
		{
			get { return ResourceManager.GetString("Monitoring_OutOfCycle_Descr", Culture); }
		}

		internal static string Monitoring_PropertyByCallNotForUserdef
		{
			get { return ResourceManager.GetString("Monitoring_PropertyByCallNotForUserdef", Culture); }
		}

		internal static string Monitoring_PropertyMonitoringNotActivated
		{
			get { return ResourceManager.GetString("Monitoring_PropertyMonitoringNotActivated", Culture); }
		}

		internal static string NotPresent
		{
			get { return ResourceManager.GetString("NotPresent", Culture); }
		}

		internal static string OnlineUserMgmt_UploadFirst
		{
			get { return ResourceManager.GetString("OnlineUserMgmt_UploadFirst", Culture); }
		}

		internal static string OnlineUser_CannotRemoveLastAdmin
		{
			get { return ResourceManager.GetString("OnlineUser_CannotRemoveLastAdmin", Culture); }
		}

		internal static string OnlineUser_NoUserMgrAvailable
		{
			get { return ResourceManager.GetString("OnlineUser_NoUserMgrAvailable", Culture); }
		}

		internal static string OnlineUser_WrongPassword
		{
			get { return ResourceManager.GetString("OnlineUser_WrongPassword", Culture); }
		}

		internal static string OnlineUser_WrongUser
		{
			get { return ResourceManager.GetString("OnlineUser_WrongUser", Culture); }
		}

		internal static string OnlineVarRef_DivisionByZero
		{
			get { return ResourceManager.GetString("OnlineVarRef_DivisionByZero", Culture); }
		}

		internal static string OnlineVarRef_InvalidBranchOffset
		{
			get { return ResourceManager.GetString("OnlineVarRef_InvalidBranchOffset", Culture); }
		}

		internal static string OnlineVarRef_IoParam
		{
			get { return ResourceManager.GetString("OnlineVarRef_IoParam", Culture); }
		}

		internal static string OnlineVarRef_NoApp
		{
			get { return ResourceManager.GetString("OnlineVarRef_NoApp", Culture); }
		}

		internal static string OnlineVarRef_StackOverflow
		{
			get { return ResourceManager.GetString("OnlineVarRef_StackOverflow", Culture); }
		}

		internal static string OnlineVarRef_StackUnderflow
		{
			get { return ResourceManager.GetString("OnlineVarRef_StackUnderflow", Culture); }
		}

		internal static string OnlineVarRef_StateException
		{
			get { return ResourceManager.GetString("OnlineVarRef_StateException", Culture); }
		}

		internal static string OnlineVarRef_StateInvalidArea
		{
			get { return ResourceManager.GetString("OnlineVarRef_StateInvalidArea", Culture); }
		}

		internal static string OnlineVarRef_StateInvalidIndex
		{
			get { return ResourceManager.GetString("OnlineVarRef_StateInvalidIndex", Culture); }
		}

		internal static string OnlineVarRef_StateOperationDenied
		{
			get { return ResourceManager.GetString("OnlineVarRef_StateOperationDenied", Culture); }
		}

		internal static string OnlineVarRef_StateUnsupportedOperator
		{
			get { return ResourceManager.GetString("OnlineVarRef_StateUnsupportedOperator", Culture); }
		}

		internal static string OnlineVarRef_StateUnsupportedType
		{
			get { return ResourceManager.GetString("OnlineVarRef_StateUnsupportedType", Culture); }
		}

		internal static string OnlineVarRef_WrongFunction
		{
			get { return ResourceManager.GetString("OnlineVarRef_WrongFunction", Culture); }
		}

		internal static string OutOfMemory
		{
			get { return ResourceManager.GetString("OutOfMemory", Culture); }
		}

		internal static string PackageTooSmall
		{
			get { return ResourceManager.GetString("PackageTooSmall", Culture); }
		}

		internal static string ProgressDisconnectDevices
		{
			get { return ResourceManager.GetString("ProgressDisconnectDevices", Culture); }
		}

		/// <summary>
		/// ProgressDownloading and ProgressDownloadingOld are separate keys; each returns only its
		/// own entry, with no fallback from one to the other.
		/// </summary>
		internal static string ProgressDownloading
		{
			get { return ResourceManager.GetString("ProgressDownloading", Culture); }
		}

		internal static string ProgressDownloadingOld
		{
			get { return ResourceManager.GetString("ProgressDownloadingOld", Culture); }
		}

		internal static string ProgressLogoutApplications
		{
			get { return ResourceManager.GetString("ProgressLogoutApplications", Culture); }
		}

		internal static string Prompt_CloseEditorButPreparedValues
		{
			get { return ResourceManager.GetString("Prompt_CloseEditorButPreparedValues", Culture); }
		}

		internal static string RightsMgmtUploadFailed
		{
			get { return ResourceManager.GetString("RightsMgmtUploadFailed", Culture); }
		}

		internal static string RuntimeNotification
		{
			get { return ResourceManager.GetString("RuntimeNotification", Culture); }
		}

		internal static string RuntimeNotificationDetails
		{
			get { return ResourceManager.GetString("RuntimeNotificationDetails", Culture); }
		}

		internal static string SeePlcLogPage
		{
			get { return ResourceManager.GetString("SeePlcLogPage", Culture); }
		}

		internal static string SendingDownloadInfo
		{
			get { return ResourceManager.GetString("SendingDownloadInfo", Culture); }
		}

		internal static string TargetMismatch
		{
			get { return ResourceManager.GetString("TargetMismatch", Culture); }
		}

		internal static string TargetMismatchWithDetails
		{
			get { return ResourceManager.GetString("TargetMismatchWithDetails", Culture); }
		}

		internal static string TargetSettingMissing
		{
			get { return ResourceManager.GetString("TargetSettingMissing", Culture); }
		}

		internal static string UnknownByteOrder
		{
			get { return ResourceManager.GetString("UnknownByteOrder", Culture); }
		}

		internal static string UnresolvedApplicationException
		{
			get { return ResourceManager.GetString("UnresolvedApplicationException", Culture); }
		}

		internal static string UnresolvedReferencesException
		{
			get { return ResourceManager.GetString("UnresolvedReferencesException", Culture); }
		}

		internal static string UserMgmtUploadFailed
		{
			get { return ResourceManager.GetString("UserMgmtUploadFailed", Culture); }
		}

		internal static string WarningProjectClosing
		{
			get { return ResourceManager.GetString("WarningProjectClosing", Culture); }
		}

		/// <summary>
		/// The properties are ordered by ordinal comparison of their names, which gives a new entry
		/// a predictable place, and two properties with the same name would not compile.
		/// </summary>
		internal static string WrongTargetSetting
		{
			get { return ResourceManager.GetString("WrongTargetSetting", Culture); }
		}
	}
}
