using System.Windows.Forms;
using _3S.ElreVia.Core;
using _3S.ElreVia.Core.Commands;
using _3S.ElreVia.Core.Logger;
using _3S.ElreVia.Core.Object;
using _3S.ElreVia.Core.Objects;
using _3S.ElreVia.Core.Online;
using _3S.ElreVia.Core.LanguageModel;
using _3S.ElreVia.DeviceObject;
using _3S.ElreVia.PlcLogicObject;

namespace _3S.ElreVia.OnlineManager
{
	#region enums

	/// <summary>
	/// Two separate ranges, 129 to 131 and 17 to 24, listed out of order. Tag 20 is unused.
	/// </summary>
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
