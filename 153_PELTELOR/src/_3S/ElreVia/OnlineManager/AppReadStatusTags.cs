using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.PlcLogicObject;

namespace PELTELOR.ElreVia.OnlineManager
{
	#region enums

	/// <summary>
	/// These are wire tag numbers. InstancePosition = 22 equals
	/// AppReadCallStackTags.InstancePosition.
	/// </summary>
	internal enum AppReadStatusTags : uint
	{
		ReadStatusApplications = 129,
		Application = 17,
		Reply = 130,
		Result = 19,
		ExecutionPosition = 20,
		BPHitCount = 21,
		InstancePosition = 22,
		DebugTaskIndex = 23,
		Version = 24,
		UserNotify = 25,
		// The request of the status (application id, flags, count of breakpoints) and the parts of
		// its reply (status, call stack entries).
		AppId = 16,
		AppFlags = 18,
		BPCount = 26,
		AppStatus = Reply,
		CallStackEntry = 131,
	}

	#endregion


}
