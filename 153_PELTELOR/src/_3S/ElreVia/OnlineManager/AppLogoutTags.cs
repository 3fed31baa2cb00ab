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
	/// Both names have value 0, so converting 0 to text may return either name.
	/// </summary>
	internal enum AppLogoutTags : uint
	{
		SessionId = 0,
		Result = 0 // same as SessionId !!!
	}

	#endregion
}
