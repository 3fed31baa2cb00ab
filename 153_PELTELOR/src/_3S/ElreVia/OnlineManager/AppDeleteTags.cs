/*
 * Numeric tags of the service that deletes an application. The same three values recur in the boot
 * application tag enums.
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

	internal enum AppDeleteTags : uint
	{
		Description = 129,
		AppName = 16,
		Result = 1,
	}

	#endregion
		
}
