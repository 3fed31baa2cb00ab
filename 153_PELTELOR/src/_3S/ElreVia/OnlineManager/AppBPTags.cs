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
	/// Breakpoint service tag numbers are sent as they are, so they must match the runtime and
	/// never be renumbered.
	/// </summary>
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
