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
	/// NotSupported is 65407, the same number as GlobalReplyTags.TAG_ERROR.
	/// </summary>
	internal enum AppLoginTags : uint
	{
		ApplicationName = 1,
		Reply = 129,
		Result = 16,
		ResAppInfo = 17,
		PersistentInfo = 18,
		NotSupported = 65407,
	}

	#endregion


}
