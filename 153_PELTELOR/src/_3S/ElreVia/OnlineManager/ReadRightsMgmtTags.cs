/*
 * Numeric tags of the rights management read service. Every name and value here is repeated in
 * WriteRightsMgmtTags.
 */
using System;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.PlcLogicObject;

namespace PELTELOR.ElreVia.OnlineManager
{
	#region enums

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
