/*
 * Numeric tags of the service that creates an application, held as uint. ParentApp is a second
 * name for ParentAppName and adds no new value.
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

	internal enum AppCreateTags : uint
	{
		Description = 129,
		AppName = 16,
		AppAccess = 17,
		ParentAppName = 18,
		Result = 1,
		ParentApp = ParentAppName,
	}

	#endregion

}
