/*
 * Numeric tags of the flow definition service, held as uint. The values are not listed in order,
 * so a new member needs a check against every existing number to avoid a clash.
 */
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.PlcLogicObject;

namespace PELTELOR.ElreVia.OnlineManager
{
	#region enums

	internal enum AppDefineFlowTags : uint
	{
		FlowList = 129,
		Application = 17,
		FlowInfo = 130,
		FlowBPPosition = 18,
		FlowValueInfo = 19,
		MonVars = 21,
		FlowPosition = 22,
		FlowValue = 131,
		ReadFlowReply = 23,
		EmbeddedMonitoring2Expression = 24
	}

	#endregion
}
