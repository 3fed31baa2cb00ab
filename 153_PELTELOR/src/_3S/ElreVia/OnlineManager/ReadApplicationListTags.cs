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
	/// Is used for device commands ReadApplicationList and ReadApplicationListWithStates as a tag.
	/// </summary>
	internal enum ReadApplicationListTags : uint
	{
		/// <summary>
		/// Request = 1 and Error = 1 share a number, so ToString of 1 may return either name.
		/// </summary>
		Request = 1,
		WithInfo = 6,
		Reply = 129,
		StartIndex = 2,
		Name = 3,
		Error = 1,
	}

	#endregion
}
