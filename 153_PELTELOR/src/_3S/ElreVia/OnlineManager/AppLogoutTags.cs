/*
 * Numeric tags of the application logout service. Both members equal 0, so code cannot tell them
 * apart by value.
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

	internal enum AppLogoutTags : uint
	{
		SessionId = 0,
		Result = 0 // same as SessionId !!!
	}

	#endregion
}
