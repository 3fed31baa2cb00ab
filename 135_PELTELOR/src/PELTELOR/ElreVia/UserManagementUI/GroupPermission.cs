/*
 * Lists granted, denied, cleared and absent states of a group permission.
 */
namespace PELTELOR.ElreVia.UserManagementUI
{
	internal enum GroupPermission
	{
		Granted,
		Denied,
		ClearedGranted,
		ClearedDenied,
		None,
	}
}
