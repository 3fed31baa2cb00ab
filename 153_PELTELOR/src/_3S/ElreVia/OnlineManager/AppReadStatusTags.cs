using System;
using System.Windows.Forms;
using _3S.ElreVia.Core;
using _3S.ElreVia.Core.Commands;
using _3S.ElreVia.Core.Logger;
using _3S.ElreVia.Core.Object;
using _3S.ElreVia.Core.Objects;
using _3S.ElreVia.Core.Online;
using _3S.ElreVia.DeviceObject;
using _3S.ElreVia.PlcLogicObject;

namespace _3S.ElreVia.OnlineManager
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
	}

	#endregion


}
