using System;
using _3S.ElreVia.Core.Online;
using _3S.ElreVia.Core.Commands;
using _3S.ElreVia.Core.Object;
using _3S.ElreVia.Core.Objects;
using _3S.ElreVia.DeviceObject;
using _3S.ElreVia.Core.Logger;
using _3S.ElreVia.PlcLogicObject;
using _3S.ElreVia.Core.UsersAndRights;

namespace _3S.ElreVia.OnlineManager
{
	#region enums

	/// <summary>
	/// Name = 3 and Group = 130 match the user management tags.
	/// </summary>
	internal enum ReadRightsMgmtTags : uint
	{
		Name = 3,
		Rights = 8,
		DeniedRights = 9,
		Id = 10,
		ParentId = 11,

		Group = 130,
		Object = 131,
	}

	#endregion

}
