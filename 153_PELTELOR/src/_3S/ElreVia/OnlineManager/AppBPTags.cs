/*
 * Numeric tags of the breakpoint service, held as uint. Only the values count once they are cast,
 * so a member can be renamed but its number must stay.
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

	internal enum AppBPTags : uint
	{
		BPInfo = 129,
		Application = 17,
		BPPosition = 18,
		BPCondition = 19,
		FlowInfoExt = 20,
		BPConditionEx = 21
	}

	#endregion

}
