/*
 * Numeric tags of the rights management write service, matching ReadRightsMgmtTags.
 */
using System;

namespace PELTELOR.ElreVia.OnlineManager
{
	#region enums

	internal enum WriteRightsMgmtTags : uint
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
