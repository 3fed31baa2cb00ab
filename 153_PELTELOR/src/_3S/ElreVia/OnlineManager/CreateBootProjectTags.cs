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

	/// <summary>
	/// PouInfo = 33 equals DownloadTags.PouInfo. These are wire numbers.
	/// </summary>
	internal enum CreateBootProjectTags : uint
	{
		BootApplications = 129,
		Application = 17,
		PouInfo = 33,
	}

	#endregion


}
