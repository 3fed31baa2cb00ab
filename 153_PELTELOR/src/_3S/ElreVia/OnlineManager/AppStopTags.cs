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

	internal enum AppStopTags : uint
	{
		/// <summary>
		/// These are wire tags. 117 is the not-created tag shared with start and reset.
		/// </summary>
		StopApplications = 129,
		Application = 17,
		ApplicationNotCreated = 117
	}

	#endregion

}
