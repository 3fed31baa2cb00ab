/*
 * Numeric tags of the breakpoint delete service. Their values match the first three members of
 * AppBPTags: 129, 17 and 18.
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

	internal enum DeleteBPTags : uint
	{
		BPInfo = 129,
		Application = 17,
		BPPosition = 18,
	}

	#endregion


}
