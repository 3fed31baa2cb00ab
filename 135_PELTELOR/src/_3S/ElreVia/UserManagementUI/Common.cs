using System;
using System.IO;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.UserManagement;


namespace PELTELOR.ElreVia.UserManagementUI
{
	/// <summary>
	/// Class that manages common helper functions and common instances for the user management UI component.
	/// </summary>
	public abstract class Common
	{
		static IUserManagement s_userMgmt = null;
		static IPasswordManager s_passwordMgr = null;
		static bool s_passwordMgrIsMissing = false;

		static readonly Guid GUID_PASSWORDMANAGER = new Guid("{6FCF50D5-66F3-4A49-9174-7C25E4239BFB}");
		static readonly Guid GUID_PROJECTINFOOBJECT = new Guid("{11C0FC3A-9BCF-4dd8-AC38-EFB93363E521}");

		#region Public common instances

		/// <summary>
		/// Gets the user management engine instance.
		/// </summary>
		public static IUserManagement UserMgmt
		{
			get
			{
				// Fetched on first use and cached. A null result is requested again on the next
				// call.
				if (s_userMgmt == null)
				{
					s_userMgmt = (IUserManagement) ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IUserManagement).FullName);
				}
				return s_userMgmt;
			}
		}


		/// <summary>
		/// Gets the password manager component instance.
		/// </summary>
		public static IPasswordManager PasswordMgr
		{
			get
			{
				// A failed creation is remembered in s_passwordMgrIsMissing, so later calls return
				// null without retrying. A created object that is not an IPasswordManager becomes
				// null through "as" and is tried again next time.
				if (s_passwordMgr == null && !s_passwordMgrIsMissing)
				{
					try
					{
						s_passwordMgr = ComponentManager.Singleton.CreateInstance(GUID_PASSWORDMANAGER) as IPasswordManager;
					}
					catch
					{
						s_passwordMgrIsMissing = true;
						return null;
					}
				}
				return s_passwordMgr;
			}
		}
		#endregion


		#region Public common methods

		/// <summary>
		/// Gets the subject for a project
		/// </summary>
		/// <param name="project">The project.</param>
		/// <returns>Project title with version and owner or the project file name without extension.</returns>
		public static string GetPasswordManagerSubjectForProject(IProject project)
		{
			// Without usable project info the subject is the file name without extension; for
			// example, Line1.project gives Line1.
			string displayName = GetDisplayNameForProject(project);
			if (displayName != null)
				return displayName;
			else
				return Path.GetFileNameWithoutExtension(project.Path);
		}		


		/// <summary>
		/// Gets the display name for a project
		/// </summary>
		/// <param name="project">The project.</param>
		/// <returns>The display name based on the information of the project info object or null if no project info object is found.</returns>
		static string GetDisplayNameForProject(IProject project)
		{
			if (project == null)
				return null;

			if (!SystemInstances.ObjectMgr.ExistsObject(project.Handle, GUID_PROJECTINFOOBJECT))
				return null;

			IMetaObject projectInfoMetaObject = SystemInstances.ObjectMgr.GetObjectToRead(project.Handle, GUID_PROJECTINFOOBJECT);
			System.Diagnostics.Debug.Assert(projectInfoMetaObject != null);

			ProjectInfoObject.IProjectInfoObject projectInfo = projectInfoMetaObject.Object as ProjectInfoObject.IProjectInfoObject;
			if (projectInfo == null)
				return null;

			string title = projectInfo.GetValue("Title") as string;
			ProjectInfoObject.IVersion version = projectInfo.GetValue("Version") as ProjectInfoObject.IVersion;
			string company = projectInfo.GetValue("Company") as string;

			// All three values must be present and of the expected type. Otherwise null is
			// returned and the caller falls back to the file name.
			if (title == null || version == null || company == null)
				return null;

			return string.Format("{0}, {1} ({2})", title, version.ToVersion().ToString(), company);
		}
		#endregion
	}
}
