/*
 * Numeric tags of the application reset service. ApplicationNotCreated has the same value, 117, as
 * it does in the start and stop tags.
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

	internal enum AppResetTags : uint
	{
		ResetApplications = 129,
		Application = 17,
		ApplicationNotCreated = 117
	}

	#endregion
}
