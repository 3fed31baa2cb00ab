/*
 * Numeric tags of the user management read service. Reply and User both equal 129, so a value of
 * 129 matches either name.
 */
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.PlcLogicObject;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.OnlineManager
{
	#region enums

	internal enum ReadUserMgmtTags : uint
	{
		Reply = 129,

		PropertyUsers = 1,
		PropertyGroups = 2,
		Name = 3,
		Property = 4,
		Password = 5,
		GroupMember = 6,
		UserMember = 7,

		User = 129,
		Group = 130
	}

	#endregion


}
