/*
 * Gathers what the project script driver shares: engine services fetched on first use, permission
 * checkers, fixed GUIDs for services, commands and object types, and two string helpers. Service
 * accessors get their instance from the component manager or the engine and cache it in a private
 * static field. The checking accessors throw InvalidOperationException with a localized Resource1
 * message when the service is missing or lacks the needed interface. All four checker properties
 * read one dictionary that is built on first use and needs UserManagement, so the first checker
 * access also resolves user management.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.ScriptEngine;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.UserManagement;
using PELTELOR.ElreVia.Core.Components;
using System.ComponentModel;

using PELTELOR.ElreVia.ProjectInfoObject;

namespace PELTELOR.ElreVia.ScriptDriverProjects
{
    internal static class Common
    {
        #region system instances

        /// <summary>
        /// Resolved by its interface's full type name when the class's static fields are
        /// initialized, not on first read. If the lookup or the cast throws, the error shows up as
        /// a TypeInitializationException on any use of Common.
        /// </summary>
        internal static readonly IScriptEngine ScriptEngine = (IScriptEngine)Core.Components.ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IScriptEngine).FullName);

        /// <summary>
        /// Cache fields for the accessors below. Null means not yet resolved, or resolved to
        /// nothing, so the accessor tries again on the next read.
        /// </summary>
        private static IUserManagement s_userManagement = null;

        private static ICommandManager4 s_commandManager = null;

        private static IProjectInfoServices s_projectInfoServices = null;

        private static IScriptDriverLibManObject s_libManDriver = null;

        #endregion

        #region GUIDs

        /// <summary>
        /// GUID_PROJECTINFOSERVICES and GUID_LIBMANDRIVER are passed to CreateInstance below. The
        /// four checker GUIDs are compared with each checker factory's TypeGuidAttribute GUID.
        /// Changing one of these values breaks the matching lookup.
        /// </summary>
        internal static readonly Guid ImportServiceGuid = new Guid("{6A91E8FB-0A23-4085-93D7-2079ACC8DF8A}");
        internal static readonly Guid ExportServiceGuid = new Guid("{6ACC2EB0-195F-4884-B197-68AD1D6FB791}");
        internal static readonly Guid NativeImportGuid = new Guid("{C8A8DDDB-A7E9-45e9-8BBF-512970C98725}");
        internal static readonly Guid NativeExportGuid = new Guid("{44080962-426F-4d1f-951A-FA5ADA0A0550}");
        internal static readonly Guid ObjectAccessPropertyGuid = new Guid("66E0AA87-603E-4e95-B7AC-DA3C4A099B35");
        internal static readonly System.Guid UserManagerPermissionGuid = new System.Guid("D3664791-9974-4c23-BAD5-FE5D95B8EC35");

        // CmpUserManagement Plugin
        internal static readonly Guid GUID_USERMGR_CHECKER = new Guid("ED71EBE1-B846-4aeb-8CE1-34BCCF538557");

        // CmpCommandPermission Component
        internal static readonly Guid GUID_COMMAND_CHECKER = new Guid("91467C76-9991-4d64-A3DB-9CD8036CC1D4");

        // FactoryPermissionChecker Plugin
        internal static readonly Guid GUID_FACTORY_CHECKER = new Guid("F2791227-80A2-4394-B618-4500DFFD23D8");

        // CmpObjectPermission Component
        internal static readonly Guid GUID_OBJECT_CHECKER = new Guid("C7083CF9-901C-4b35-B9F3-F3F3D148746C");

        // ProjectInfoObject
        internal static readonly Guid GUID_PROJECTINFOOBJECT = new Guid("{11C0FC3A-9BCF-4dd8-AC38-EFB93363E521}");
        internal static readonly Guid GUID_PROJECTINFOOBJECTTYPE = new Guid("{085AFE48-C5D8-4ea5-AB0D-B35701FA6009}");
        internal static readonly Guid GUID_PROJECTINFOSERVICES = new Guid("{DB43064F-B11D-4294-B32A-900B2C21A333}");

        // LibraryManagement
        internal static readonly Guid GUID_LIBMANDRIVER = new Guid("{3FB5DF2F-3B55-48fd-A11E-A62E3387F0A3}");
        internal static readonly Guid GUID_MANAGEDLIBRARYMANAGER = new Guid("{2846AD45-4AB1-4511-8FB7-FA0376C588D6}");

        // external command guids
        internal static readonly Guid GUID_CHECKALLPOOLOBJECTS = new Guid("{b2948d00-e68d-4a5e-a0f2-fa9b53753969}");
        internal static readonly Guid GUID_CLEANALL = new Guid("{024a0dc9-987d-42be-add4-5775c60d128a}");
        internal static readonly Guid GUID_CLEANACTIVEAPPLICATION = new Guid("{83524479-d23b-4e4c-96f4-3e89898e7277}");
        internal static readonly Guid GUID_BUILDACTIVEAPPLICATION = new Guid("{A0DA4287-64ED-459e-81F0-98AB3667A58F}");
        internal static readonly Guid GUID_GENERATECODEFORACTAPP = new Guid("{095EB048-7E69-4a49-8C7C-3B3EFB494BC5}");
        internal static readonly Guid GUID_GENERATEEXTLIBM4 = new Guid("{5EC8443B-9818-42dd-A488-C56CEAA16835}");
        internal static readonly Guid GUID_REBUILDCOMMAND = new Guid("{50dc8f97-9e21-4b15-a504-ea2549ab61e0}");

        // module guids
        internal static readonly Guid GUID_SV_POU = new Guid("{21AF5390-2942-461a-BF89-951AAF6999F1}");
        internal static readonly Guid GUID_SV_DEV = new Guid("{D9B2B2CC-EA99-4c3b-AA42-1E5C49E65B84}");
        internal static readonly Guid GUID_SV_MOD = new Guid("{1B602951-1910-457d-B59E-5453FF202F68}");

        // FolderObjectGuid
        internal static readonly Guid GUID_FOLDEROBJECT = new Guid("{738BEA1E-99BB-4f04-90BB-A7A567E74E3A}");
        #endregion

        #region system instance accessors

        /// <summary>
        /// Created through the instance factory by GUID on first read, then cached. The direct cast
        /// throws InvalidCastException if the created object is not an IProjectInfoServices. A null
        /// result is not cached, so creation is tried again on the next read.
        /// </summary>
        internal static IProjectInfoServices ProjectInfoServices
        {
            get
            {
                if (s_projectInfoServices == null)
                {
                    s_projectInfoServices = (IProjectInfoServices)Core.Components.ComponentManager.Singleton.InstanceFactory.CreateInstance(GUID_PROJECTINFOSERVICES, null);
                }
                return s_projectInfoServices;
            }
        }

        /// <summary>
        /// Same create-and-cache pattern as ProjectInfoServices, keyed by GUID_LIBMANDRIVER.
        /// </summary>
        internal static IScriptDriverLibManObject LibManDriver
        {
            get
            {
                if (s_libManDriver == null)
                {
                    s_libManDriver = (IScriptDriverLibManObject)Core.Components.ComponentManager.Singleton.InstanceFactory.CreateInstance(GUID_LIBMANDRIVER, null);
                }
                return s_libManDriver;
            }
        }

        /// <summary>
        /// Accesses the user management interface. Throws an exception if it is not available.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">If user management is not available.</exception>
        internal static IUserManagement UserManagement
        {
            get
            {
                if (s_userManagement == null)
                {
                    // Uses 'as', so an instance of the wrong type is treated like a missing one:
                    // it leads to the InvalidOperationException below rather than an
                    // InvalidCastException.
                    s_userManagement = Core.Components.ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IUserManagement).FullName) as IUserManagement;
                }

                if (s_userManagement == null)
                {
                    throw new System.InvalidOperationException(Resource1.UserManagementNotAvailable);
                }

                return s_userManagement;
            }
        }

		/// <summary>
		/// Accesses the user management interface 3. Throws an exception if it is not available.
		/// </summary>
		/// <exception cref="System.InvalidOperationException">If user management is not available.</exception>
		internal static IUserManagement3 UserManagement3
		{
			get
			{
				// Reading UserManagement first either caches s_userManagement or throws, so the
				// field read on the next line is already set. The type test turns a user
				// management that lacks IUserManagement3 into an InvalidOperationException.
				if (UserManagement is IUserManagement3)
				{
					return s_userManagement as IUserManagement3;
				}
				throw new System.InvalidOperationException(Resource1.UserManagement3NotAvailable);
			}
		}

        internal static ICommandManager4 CommandManager
        {
            get
            {
                if (s_commandManager == null)
                {
                    // Taken from the engine, not the instance factory. 'as' gives null when the
                    // engine's command manager is not an ICommandManager4, and the next check
                    // reports that.
                    s_commandManager = PELTELOR.ElreVia.Core.SystemInstances.Engine.CommandManager as ICommandManager4;
                }

                if (s_commandManager == null)
                {
                    throw new System.InvalidOperationException(Resource1.CommandManager4NotAvailable);
                }

                return s_commandManager;
            }
        }

        /// <summary>
        /// Returns the 'CommandChecker' permission checker.
        /// </summary>
        internal static IPermissionChecker CommandChecker
        {
            get
            {
                IPermissionChecker checker;

                // On the first Value read, Checkers asks UserManagement for every checker factory,
                // keys each by its TypeGuidAttribute GUID and creates the checker at once.
                // ToDictionary throws ArgumentException if two factories share a GUID. A GUID with
                // no factory falls through to the exception below. The other three checker
                // properties differ only in the GUID they look up.
                if (Checkers.Value.TryGetValue(GUID_COMMAND_CHECKER, out checker))
                {
                    return checker;
                }

                throw new System.InvalidOperationException(Resource1.CheckerNotAvailable);
            }
        }

        /// <summary>
        /// Returns the 'ObjectChecker' permission checker.
        /// </summary>
        internal static IPermissionChecker ObjectChecker
        {
            get
            {
                IPermissionChecker checker;

                if (Checkers.Value.TryGetValue(GUID_OBJECT_CHECKER, out checker))
                {
                    return checker;
                }

                throw new System.InvalidOperationException(Resource1.CheckerNotAvailable);
            }
        }

        /// <summary>
        /// Returns the 'UserMgrChecker' permission checker.
        /// </summary>
        internal static IPermissionChecker UserMgrChecker
        {
            get
            {
                IPermissionChecker checker;

                if (Checkers.Value.TryGetValue(GUID_USERMGR_CHECKER, out checker))
                {
                    return checker;
                }

                throw new System.InvalidOperationException(Resource1.CheckerNotAvailable);
            }
        }

        /// <summary>
        /// Returns the 'FactoryChecker' permission checker.
        /// </summary>
		internal static IPermissionChecker FactoryChecker
		{
			get
			{
				IPermissionChecker checker;

				if (Checkers.Value.TryGetValue(GUID_FACTORY_CHECKER, out checker))
				{
					return checker;
				}

				throw new System.InvalidOperationException(Resource1.CheckerNotAvailable);
			}
		}

        /// <summary>
        /// Accesses the object manager. Throws an exception if it does not implement IObjectManager2.
        /// </summary>
        internal static IObjectManager2 ObjectManager
        {
            get
            {
                // Not cached: the engine's object manager is cast on every read. A failed cast is
                // rethrown as InvalidOperationException, so callers get the same exception type as
                // from the other accessors.
                try
                {
                    return (IObjectManager2)Core.SystemInstances.ObjectMgr;
                }
                catch (InvalidCastException)
                {
                    throw new InvalidOperationException(Resource1.ObjectManagerMustImplementObjectManager2);
                }
            }
        }

        /// <summary>
        /// Accesses the engine's project manager.
        /// </summary>
        internal static IProjectManager Projects
        {
            // Not cached; each read goes through the engine, as CoreEngine does.
            get
            {
                return Core.SystemInstances.Engine.Projects;
            }
        }

        /// <summary>
        /// Accesses the IEngine instance.
        /// </summary>
        internal static IEngine CoreEngine
        {
            get
            {
                return Core.SystemInstances.Engine;
            }
        }

        /// <summary>
        /// Lazy type member for a dictionary of permission checkers, keyed by their unique guids.
        /// </summary>
        internal static readonly Lazy<Dictionary<Guid, IPermissionChecker>> Checkers = new Lazy<Dictionary<Guid, IPermissionChecker>>(
            () => UserManagement.GetAllPermissionCheckerFactories().ToDictionary(
                                                        factory => TypeGuidAttribute.FromObject(factory).Guid,
                                                        factory => factory.Create()));

        #endregion

        #region path utilities

        /// <summary>
        /// Removes exactly what Path.GetExtension reports, dot included, and appends newExt as
        /// given, so newExt needs its own leading dot. ("C:\\p\\main.st", ".xml") gives
        /// "C:\\p\\main.xml". "archive.tar.gz" loses only ".gz". A name with no extension, such as
        /// "readme", just gets newExt appended.
        /// </summary>
        internal static string ChangeExtension(string fileName, string newExt)
        {
            string ext = Path.GetExtension(fileName);
            return fileName.Remove(fileName.Length - ext.Length) + newExt;
        }

        #endregion

        #region strings

        /// <summary>
        /// Extension method that turns a shell-style wildcard into an anchored regular expression.
        /// Regex.Escape first makes every character literal, then the escaped \* and \? are turned
        /// back into .* and . respectively. For example, "*.st" becomes ^.*\.st$, which matches
        /// "Main.ST" because case is ignored. Singleline lets * span line breaks. A new Regex is
        /// built on every call.
        /// </summary>
        internal static bool Like(this string str, string wildcard)
        {
            return new System.Text.RegularExpressions.Regex("^" + System.Text.RegularExpressions.Regex.Escape(wildcard).Replace("\\*", ".*").Replace("\\?", ".") + "$", System.Text.RegularExpressions.RegexOptions.Singleline | System.Text.RegularExpressions.RegexOptions.IgnoreCase).IsMatch(str);
        }

        #endregion
    }
}
