/*
 * Resolves the user management system instance from the component factory by its interface name;
 * the Safe variant turns any exception into null.
 */
using PELTELOR.ElreVia.UserManagement;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.Logging
{
	public static class Common
	{
		public static IUserManagement UserManagement
		{
			get { return (IUserManagement)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IUserManagement).FullName); }
		}

		public static IUserManagement UserManagementSafe
		{
			get {
				try {
					return UserManagement;
				} catch {
					return null;
				}
			}
		}
	}
}
