/*
 * Numeric tags, held as uint, of the boot project creation service. PouInfo has the value 33, as
 * DownloadTags.PouInfo does.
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

	internal enum CreateBootProjectTags : uint
	{
		BootApplications = 129,
		Application = 17,
		PouInfo = 33,
	}

	#endregion


}
