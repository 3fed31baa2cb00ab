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
