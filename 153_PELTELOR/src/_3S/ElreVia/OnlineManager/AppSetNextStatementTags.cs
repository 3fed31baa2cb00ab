using System.Windows.Forms;
using _3S.ElreVia.Core;
using _3S.ElreVia.Core.Commands;
using _3S.ElreVia.Core.Logger;
using _3S.ElreVia.Core.Object;
using _3S.ElreVia.Core.Objects;
using _3S.ElreVia.Core.Online;
using _3S.ElreVia.DeviceObject;
using _3S.ElreVia.PlcLogicObject;

namespace _3S.ElreVia.OnlineManager
{
	#region enums

	// Used as Tag for device command 
	internal enum AppSetNextStatementTags : uint
	{
		/// <summary>
		/// Same 129/17 pair as the breakpoint tags. Position is 18, like AppBPTags.BPPosition.
		/// </summary>
		Info = 129,
		Application = 17,
		Position = 18
	}

	#endregion

}
