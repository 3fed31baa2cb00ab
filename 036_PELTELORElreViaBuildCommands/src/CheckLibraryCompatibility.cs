/*
 * Checks whether the open library project is compatible with an installed copy of the same
 * library, matched by title and company, and posts the result in its own message category. The
 * command is shown only outside context menus, only when the language model manager and library
 * loader are available, and only for a primary project ending in ".library". It is enabled only
 * when a matching installed version exists. On execution it picks the nearest installed version
 * above the project version, or else the latest one below it. It loads that copy temporarily to
 * get its precompile context, passes the newer side as callee and the older as caller, and posts
 * only errors and fatal errors between a start message and a completion message.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.External;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.ProjectInfoObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.BuildCommands
{
    /// <summary>
    /// Checks the compatibility of the current library project with an installed version of the same library.
    /// </summary>
    [TypeGuid("{5B1DB5F4-DC0D-4484-AEEA-8C41E9B26A6C}")]
    [PELTELOR.ElreVia.Core.OnlineHelp.AssociatedOnlineHelpTopic("core.BuildCommands.Build.chm::/Check_Library_Compatibility.htm")]
    public class CheckLibraryCompatibility : IStandardCommand
    {
        /// <summary>
        /// Command path returned by BatchCommand and also passed to the too-many-arguments
        /// exception.
        /// </summary>
        private static readonly string[] BATCH_COMMAND = new string[] { "project", "checklibrarycompatibility" };
        /// <summary>
        /// Object type read from the primary project to get its title, company and version.
        /// </summary>
        private static readonly Guid guidProjectInfoObject = new Guid( "{11C0FC3A-9BCF-4dd8-AC38-EFB93363E521}");
        private static readonly Guid guidManagedLibraryManager = new Guid("{2846AD45-4AB1-4511-8FB7-FA0376C588D6}");
        private static readonly Guid guid_Version = new Guid( "{78562AE7-5A2E-4542-9033-C5C093009235}");

        private static readonly string PROPERTY_TITLE = "Title";
        private static readonly string PROPERTY_VERSION = "Version";
        private static readonly string PROPERTY_COMPANY = "Company";

        /// <summary>
        /// Static caches filled lazily by the properties below and shared by every instance of the
        /// command.
        /// </summary>
        private static IManagedLibraryManager s_managedLibMan = null;
        private static ILibraryLoader8 s_libraryLoader = null;

        private static IMessageCategory s_messageCategory;


        #region ICommand Members

        public void AddedToUI()
        {
            // NOOP
        }

        public void RemovedFromUI()
        {
            // NOOP
        }

        /// <summary>
        /// Create batch arguments to execute the command.
        /// </summary>
        public string[] CreateBatchArguments()
        {
            // No arguments are produced, which matches ExecuteBatch rejecting any argument.
            return new string[0];
        }

        public string ToolTipText
        {
            get { return Name; }
        }

        public Icon LargeIcon
        {
            get { return SmallIcon; }
        }

        public string Description
        {
            get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CheckLibraryCompatibility_Description"); }
        }

        public bool IsVisible(bool bContextMenu)
        {
            // The command is not visible, if library compiler is not installed
            if (LMM20 == null || LibraryLoader8 == null)
            {
                return false;
            }
            else
            {
                // The extension test ignores case, so "Lib.LIBRARY" also counts as a library
                // project.
                return !bContextMenu
                       && SystemInstances.Engine.Projects.PrimaryProject != null
                       && string.Equals(Path.GetExtension(SystemInstances.Engine.Projects.PrimaryProject.Path), ".library", StringComparison.OrdinalIgnoreCase);
            }
        }

        public string Name
        {
            get
            {
                return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CheckLibraryCompatibility_Name");
            }
        }

        public bool Enabled
        {
            get
            {
                if (SystemInstances.Engine.Projects.PrimaryProject != null)
                {
                    // Each query of Enabled runs the full library search, including a refreshed
                    // read of all installed libraries.
                    IManagedLibrary lastLibrary = this.GetLastLibrary();

                    if (lastLibrary != null)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public void ExecuteBatch(string[] arguments)
        {
            // A null array throws, and any argument at all is reported as too many, since zero are
            // expected.
            if (arguments == null)
            {
                throw new ArgumentNullException("arguments");
            }
            else if (arguments.Length > 0)
            {
                throw new BatchTooManyArgumentsException(BATCH_COMMAND, arguments.Length, 0);
            }

            // Debug.Assert is dropped in release builds. Without a matching library, execution
            // ends early.
            Debug.Assert(this.LMM20 != null);
               
            IManagedLibrary lib = this.GetLastLibrary();
            Debug.Assert(lib != null);
            if (lib == null)
            {
                return;
            }
                                                                                                                    
            string stCurrentProjTitle, stCurrentProjCompany;
            System.Version currentProjVersion;
            GetProjectInfo(out stCurrentProjTitle, out stCurrentProjCompany, out currentProjVersion);
            // When the assertions are compiled out, this call runs again on its own, so the
            // project info may differ from the values GetLastLibrary used.
            Debug.Assert(currentProjVersion != null && currentProjVersion != lib.Version && !string.IsNullOrEmpty(stCurrentProjTitle) && !string.IsNullOrEmpty(stCurrentProjCompany));
                                 
            // GetLastLibrary never returns a library whose version equals the project's, so this
            // flag is true exactly when the chosen library is older.
            bool bCurrentProjectIsNewer = true;
            if (currentProjVersion < lib.Version)
            {
                bCurrentProjectIsNewer = false;
            }
               
            SystemInstances.Engine.EditorManager.SaveAllEditors(true);

            IPreCompileContext callee, caller;
            string stContextDescription, stContextDescription2;

            // The newer side is always the callee and the older side the caller; the two
            // descriptions follow the same order, so the start message names the callee first.
            if (bCurrentProjectIsNewer)
            {
                // current project is pre compiled
                callee     = ((ILanguageModelManager)this.LMM20).GetPrecompileContext(Guid.Empty);
                stContextDescription  = I18N("CurrentProjectVersion", currentProjVersion); 
                caller     = this.GetLibraryContext(lib);
                stContextDescription2 = I18N("LibraryVersion", stCurrentProjTitle, lib.Version); 
            }
            else
            {
                callee     = this.GetLibraryContext(lib);
                stContextDescription  = I18N("LibraryVersion", stCurrentProjTitle, lib.Version); 
                caller     = ((ILanguageModelManager)this.LMM20).GetPrecompileContext(Guid.Empty);
                stContextDescription2 = I18N("CurrentProjectVersion", currentProjVersion); 

            }
             
            // If either context could not be obtained, for example when no library context matches
            // the temporary library's id, nothing is cleared or posted and the command ends
            // silently.
            if (caller != null && callee != null)
            {
                // Only the earlier output of this command's category is cleared; other message
                // categories are left as they are.
                SystemInstances.MessageStorage.ClearMessages(MessageCategory);
                string stMessage = I18N("CompatibilityCheckStart", stContextDescription, stContextDescription2);

                SystemInstances.MessageStorage.AddMessage(MessageCategory, new CheckLibraryCompatibilityMessage(stMessage));

                IMessage[] messages = LMM20.CheckLibraryCompatibility(caller, callee, false);


                // Counts only the messages actually posted: a result of 3 warnings and 2 errors
                // gives a completion message with 2.
                int iMessages = 0;
                if (messages != null)
                {
                    // only show errors and fatal errors
                    foreach (IMessage msg in messages)
                    {
                        if((msg.Severity == Severity.Error) || (msg.Severity == Severity.FatalError))
                        {
                            ++iMessages;
                            SystemInstances.MessageStorage.AddMessage(MessageCategory, msg);
                        }
                    }
                }
                stMessage = I18N("CompatibilityCheckComplete", iMessages);                
                SystemInstances.MessageStorage.AddMessage(MessageCategory, new CheckLibraryCompatibilityMessage(stMessage));
            }
        }


        public Icon SmallIcon
        {
            get { return null; }
        }

        public Guid Category
        {
            get { return BuildCommandCategory.Guid; }
        }

        #endregion

        #region IBatchCommand Members

        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }

        #endregion

         
        /// <summary>
        /// Cast with "as", so this is null when the manager lacks the interface; IsVisible relies
        /// on that to hide the command. The later casts to ILanguageModelManager9 are direct casts
        /// and throw instead.
        /// </summary>
        private ILanguageModelManager20 LMM20
        {
            get
            {
                ILanguageModelManager lm = SystemInstances.LanguageModelMgr;
                return lm as ILanguageModelManager20;
            }
        }

        /// <summary>
        /// Loads the installed library as a temporary project, finishes loading that project,
        /// flushes any queued library precompile contexts, then finds the context whose LibraryPath
        /// equals the returned id.
        /// </summary>
        private IPreCompileContext GetLibraryContext(IManagedLibrary lib)
        {
            string stLibraryId = null;
            IFileReference fileRef = null;
            try
            {
                stLibraryId = LibraryLoader8.LoadTemporaryLibrary(lib, ManagedLibraryManager.GetFilePath(lib), out fileRef);
                IProject libraryProj = FindProjectById(stLibraryId);
                if (libraryProj != null)
                {
                    SystemInstances.ObjectMgr.FinishLoadProject(libraryProj.Handle);
                }

                // load and finish all pending libraries
                if (((ILanguageModelManager9)this.LMM20).PendingLibrariesInLoadQueue > 0)
                {
                    ((ILanguageModelManager9)this.LMM20).ProcessQueuedLibraryPreCompileContexts(true);
                }

                // The context is looked up before the finally block unloads the temporary library.
                // Whenever an id was obtained, the unload runs even if a later step throws.
                return GetPreCompileContext(stLibraryId);
            }
            finally
            {
                if (stLibraryId != null)
                {
                    LibraryLoader8.UnloadTemporaryLibrary(stLibraryId);
                }
            }
        }

        /// <summary>
        /// Returns the current project info of the primary project
        /// </summary>
        private IProjectInfoObject GetProjectInfo()
        {
            // Returns null when there is no primary project or when the project holds no
            // project-info object.
            IProject p = SystemInstances.Engine.Projects.PrimaryProject;
            if (p != null && SystemInstances.ObjectMgr.ExistsObject(p.Handle, guidProjectInfoObject))
            {
                IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToRead(p.Handle, guidProjectInfoObject);
                Debug.Assert(metaObject != null);
                IProjectInfoObject stProj = (IProjectInfoObject)metaObject.Object;
                Debug.Assert(stProj != null);
                return stProj;
            }
            return null;
        }

        /// <summary>
        /// Returns all installed libraries matching the given title and company.
        /// </summary>
        /// <param name="stTitle">Library Title</param>
        /// <param name="stCompany">Library Company</param>
        private IList<IManagedLibrary> GetAllLibraries(string stTitle, string stCompany)
        {
            Debug.Assert(stTitle != null);
            // A blank company, including one of only spaces, is treated as "(General)". Both
            // values are trimmed and compared without regard to case. For example, title " MyLib "
            // with company "  " matches an installed library titled "mylib" from company
            // "(General)".
            if (stCompany == null || stCompany.Trim().Length == 0)
            {
                stCompany = "(General)";
            }
            stCompany = stCompany.Trim();
            stTitle = stTitle.Trim();

            IManagedLibrary[] libs = ManagedLibraryManager.GetAllLibraries(true /* actualize data */);

            LList<IManagedLibrary> result = new LList<IManagedLibrary>();
            foreach (IManagedLibrary l in libs)
            {
                if (string.Equals(stTitle, l.Title, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(stCompany, l.Company, StringComparison.OrdinalIgnoreCase))
                {
                    result.Add(l);
                }
            }
            return result as IList<IManagedLibrary>;
        }

        /// <summary>
        /// A null result from CreateInstance is not cached, so the creation is tried again on every
        /// access until it succeeds.
        /// </summary>
        private static IManagedLibraryManager ManagedLibraryManager
        {
            get
            {
                if (s_managedLibMan == null)
                {
                    s_managedLibMan = (IManagedLibraryManager)ComponentManager.Singleton.CreateInstance(guidManagedLibraryManager);
                }
                return s_managedLibMan;
            }
        }

        public static ILibraryLoader8 LibraryLoader8
        {
            get
            {
                if (s_libraryLoader == null)
                {
                    // This is a direct cast, so an instance without ILibraryLoader8 throws here. A
                    // null instance stays uncached and is looked up again on the next access.
                    s_libraryLoader = (ILibraryLoader8)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ILibraryLoader).FullName);
                }
                Debug.Assert(s_libraryLoader != null);
                return s_libraryLoader;
            }
        }


        /// <summary>
        /// Returns the library with the title and company of the current project whose version is the
        /// next one above the project version, or else the latest one below it.
        /// </summary>
        private IManagedLibrary GetLastLibrary()
        {
            // Worked example: project 2.0 with installed 1.0, 1.5, 2.0, 2.5 and 3.0 gives 1.5 as
            // the best lower match and 2.5 as the best higher one, and 2.5 is returned. With only
            // 1.0 and 1.5 installed, 1.5 is returned. An installed 2.0 is never chosen because
            // neither comparison accepts equal versions.
            IManagedLibrary lastLib = null;
            IManagedLibrary newLastLib = null;
            string stCurrentProjTitle, stCurrentProjCompany;
            Version currentProjVersion;

            GetProjectInfo(out stCurrentProjTitle, out stCurrentProjCompany, out currentProjVersion);
            // A missing title, company or version means no matching library can be identified, so
            // the command stays disabled.
            if (string.IsNullOrEmpty(stCurrentProjTitle) || string.IsNullOrEmpty(stCurrentProjCompany) || currentProjVersion == null)
            {
                return null;
            }

            IList<IManagedLibrary> identifiedLibraries = GetAllLibraries(stCurrentProjTitle, stCurrentProjCompany);
            foreach (IManagedLibrary lib in identifiedLibraries)
            {
                if (lib.Version < currentProjVersion)
                {
                    if (lastLib == null || lib.Version > lastLib.Version)
                    {
                        lastLib = lib;
                    }
                }
                if (lib.Version > currentProjVersion)
                {
                    if (newLastLib == null || lib.Version < newLastLib.Version)
                    {
                        newLastLib = lib;
                    }
                }
            }
            if (newLastLib != null)
            {
                return newLastLib;
            }
            return lastLib;
        }


        /// <summary>
        /// Returns the title, company and version information of the current project.
        /// </summary>
        /// <param name="stTitle">Project title</param>
        /// <param name="stCompany">Project company</param>
        /// <param name="version">Project version</param>
        private void GetProjectInfo(out string stTitle, out string stCompany, out System.Version version)
        {
            // These defaults remain when there is no project-info object, and version stays null
            // when the Version property is missing or empty.
            stTitle   = string.Empty;
            stCompany = string.Empty;
            version   = null;

            IProjectInfoObject stProj = GetProjectInfo();
            if (stProj == null)
            {
                return;
            }
               
            // Each property is read only if present and converted with ToString, so a present
            // value of any type becomes text.
            stTitle   = stProj.ContainsValue(PROPERTY_TITLE)    ? stProj.GetValue(PROPERTY_TITLE).ToString()   : string.Empty;
            stCompany = stProj.ContainsValue(PROPERTY_COMPANY)  ? stProj.GetValue(PROPERTY_COMPANY).ToString() : string.Empty;
            string stVer = stProj.ContainsValue(PROPERTY_VERSION) ? stProj.GetValue(PROPERTY_VERSION).ToString() : string.Empty;
               
            if (string.IsNullOrEmpty(stVer))
            {
                return;
            }
                   
            // The version text is parsed by the version component and then converted to a
            // System.Version, which the caller compares with the installed library versions.
            IVersion ver = (IVersion)ComponentManager.Singleton.CreateInstance(guid_Version);
            Debug.Assert(ver != null);
            ver.FromString(stVer);
            version = ver.ToVersion();
        }


        /// <summary>
        /// Returns the first loaded project whose id matches without regard to case, or null if
        /// none does.
        /// </summary>
        private static IProject FindProjectById(string id)
        {
            foreach (IProject p in SystemInstances.Engine.Projects.Projects)
            {
                if (string.Equals(p.Id, id, StringComparison.OrdinalIgnoreCase))
                {
                    return p;
                }
            }
            return null;
        }

        /// <summary>
        /// Matches a library context by its LibraryPath against the id returned by
        /// LoadTemporaryLibrary, ignoring case; returns null when none matches.
        /// </summary>
        private static IPreCompileContext GetPreCompileContext(string libraryId)
        {
            foreach (IPreCompileContext con in SystemInstances.LanguageModelMgr.LibraryContexts)
            {
                if (string.Equals(con.LibraryPath, libraryId, StringComparison.OrdinalIgnoreCase))
                {
                    return con;
                }
            }
            return null;
        }

        /// <summary>
        /// Created once and shared, so clearing and adding messages always use the same category
        /// object.
        /// </summary>
        private static IMessageCategory MessageCategory
        {
            get
            {
                if (s_messageCategory == null)
                {
                    s_messageCategory = new LibraryCompatibilityMessageCategory();
                }
                return s_messageCategory;
            }
        }

        /// <summary>
        /// Returns the translated string for a given key
        /// </summary>
        /// <param name="st">key</param>
        public static string I18N(string st, params object[] args)
        {
            try
            {
                // Any failure in the lookup or in formatting returns "???". For example, a
                // resource string containing {2} but called with two arguments throws a
                // FormatException, and "???" is returned instead.
                return string.Format(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), st), args);
            }
            catch (Exception)
            {
                return "???";
            }
        }
    }
}
