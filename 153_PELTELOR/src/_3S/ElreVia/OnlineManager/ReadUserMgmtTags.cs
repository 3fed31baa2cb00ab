using _3S.ElreVia.Core.Logger;
using _3S.ElreVia.Core.Object;
using _3S.ElreVia.Core.Objects;
using _3S.ElreVia.Core.Online;
using _3S.ElreVia.DeviceObject;
using _3S.ElreVia.PlcLogicObject;
using _3S.ElreVia.Utilities.Cryptography;
using System.Windows.Forms;
using _3S.ElreVia.Core.UsersAndRights;

namespace _3S.ElreVia.OnlineManager
{
	#region enums

	/// <summary>
	/// Reply and User are both 129, so the number alone cannot tell them apart.
	/// </summary>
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
