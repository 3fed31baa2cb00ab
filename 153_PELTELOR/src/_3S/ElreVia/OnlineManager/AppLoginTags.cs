using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.PlcLogicObject;

namespace PELTELOR.ElreVia.OnlineManager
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
		// Other names of the reply and the persistent info that the callers use.
		AppLoginResult = Reply,
		Persist = PersistentInfo,
	}

	#endregion


}
