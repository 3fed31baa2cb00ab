/*
 * Two numeric tags, held as uint, of the single cycle service, with the values 129 and 17.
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

	internal enum SingleCycleTags : uint
	{
		SingleCycleApplications = 129,
		Application = 17,
	}

	#endregion
}
