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
	/// Wire tag numbers for creating an application. They must match the runtime exactly.
	/// </summary>
	internal enum AppCreateTags : uint
	{
		Description = 129,
		AppName = 16,
		AppAccess = 17,
		ParentAppName = 18,
		Result = 1
	}

	#endregion

}
