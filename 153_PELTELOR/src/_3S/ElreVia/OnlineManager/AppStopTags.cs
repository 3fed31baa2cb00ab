/*
 * Numeric tags of the application stop service, with the same values as the start and reset tags.
 * Only the member names differ.
 */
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

	internal enum AppStopTags : uint
	{
		StopApplications = 129,
		Application = 17,
		ApplicationNotCreated = 117
	}

	#endregion

}
