/*
 * Command numbers and tag numbers for device and application services, and for user and rights
 * management. The command enums are ushort while the tag enum is uint, so a command number cannot
 * grow past 65535.
 */
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.OnlineManager
{
	internal enum DeviceCommands : ushort
	{
		GetTargetIdent = 1,
		Login = 2,
		Logout = 3,
		ResetOrigin = 4
	};

	internal enum DeviceGetTargetIdTags : uint
	{
		Identification = 1,
		DeviceName = 2,
		VendorName = 3,
		NodeName = 4,
		Reply = 5
	}

	/// <summary>
	/// The numbers jump after 8, 25 and 41. A new member must take an unused number, since each
	/// value names exactly one command.
	/// </summary>
	internal enum ApplicationCommands : ushort
	{
		Login = 1,
		Logout = 2,
		CreateApp = 3,
		DeleteApp = 4,
		Download = 5,
		OnlineChange = 6,
		DeviceDownload = 7,
		CreateAppDevice = 8,
		Start = 16,
		Stop = 17,
		Reset = 18,
		SetBP = 19,
		ReadStatus = 20,
		DeleteBP = 21,
		ReadCallStack = 22,
		GetAreaOffset = 23,
		ReadApplicationList = 24,
		SetNextStatement = 25,
		ReleaseForceList = 32,
		UploadForceList = 33,
		SingleCycle = 34,
		CreateBootProject = 35,
		ReinitApp = 36,
		ReadApplicationListWithStates = 37,
		LoadBootApplication = 38,
		RegisterBootApplication = 39,
		CheckFileConsistency = 40,
		ReadApplicationInfo = 41,
		DownloadCompact = 48,
		ReadProjectInfo = 49,
		DefineFlow = 50,
		ReadFlowValues = 51,
		DownloadEncrypted = 52,
		ReadApplicationContent = 53,
	};

	internal enum UsersAndRightsManagementCommands : ushort
	{
		ReadUserMgmt = 1,
		WriteUserMgmt = 2,
		ReadRightsMgmt = 3,
		WriteRightsMgmt = 4,
		AddUser = 5,
		RemoveUser = 6,
		ChangePassword = 7,
	};
}
