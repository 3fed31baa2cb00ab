/*
 * Numeric tags of the user management write service, matching ReadUserMgmtTags without Reply.
 */
namespace PELTELOR.ElreVia.OnlineManager
{
	#region enums

	internal enum WriteUserMgmtTags : uint
	{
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
