/*
 * Cleans all applications as the batch command project cleanall, always through
 * BuildCommandHelper.CleanAll. ExecuteBatch decides between asking the user and proceeding at
 * once. Either --force, or a .library primary project without an active application, skips the
 * Yes/No prompt. A main window title that ends in the prerelease marker switches Name and
 * Description to other resource strings, and adds a warning to batch runs without --force. The
 * command is disabled while any application is logged in or while libraries still wait to load.
 */
using System;
using System.Drawing;
using System.IO;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.BuildCommands
{
    [TypeGuid("{024a0dc9-987d-42be-add4-5775c60d128a}")]
    [AssociatedOnlineHelpTopic("core.BuildCommands.Build.chm::/clean_all.htm")]
    public class CleanAllCommand : IStandardCommand
    {
        #region Private variables

        static readonly string[] BATCH_COMMAND = { "project", "cleanall" };

        #endregion

        #region IToolBarElement Member
        public void AddedToUI()
        {
        }
        public void RemovedFromUI()
        {
        }

        public string[] CreateBatchArguments()
        {
            return new string[0];
        }
        #endregion

        #region IStandardCommand Member

        public string ToolTipText
        {
            get { return Name; }
        }

        public System.Drawing.Icon LargeIcon
        {
            get { return SmallIcon; }
        }

        private bool PrereleaseVersion
        {
            // True only when the main frame exists and its title ends with this exact,
            // case-sensitive suffix. The same test selects the resource keys in Name and
            // Description.
            get { return SystemInstances.FrameForm != null && SystemInstances.FrameForm.Text.EndsWith("(PRERELEASE VERSION - NOT FOR RESALE!)"); }
        }

        public string Description
        {
            get
            {
                if (PrereleaseVersion)
                    return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CleanAll_Description_PRERELEASE");
                else
                    return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CleanAll_Description");
            }
        }

        public bool IsVisible(bool bContextMenu)
        {
            return !bContextMenu;
        }

        public string Name
        {
            get
            {
                if (PrereleaseVersion)
                    return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CleanAll_Name_PRERELEASE");
                else
                    return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CleanAll_Name");
            }
        }

        public bool Enabled
        {
            get 
            {
                // Each check runs only when the manager implements the extended interface; a
                // manager without it does not block the command.
                if (SystemInstances.OnlineMgr is IOnlineManager3)
                {
                    // Any application returned by GetLoggedInApplications(true) disables the
                    // command.
                    IOnlineApplication[] apps = ((IOnlineManager3)SystemInstances.OnlineMgr).GetLoggedInApplications(true);
                    if (apps.Length > 0)
                        return false;
                }    
                if (SystemInstances.LanguageModelMgr is ILanguageModelManager9)
                {
                    // Libraries still pending in the load queue also disable the command.
                    if (((ILanguageModelManager9)SystemInstances.LanguageModelMgr).PendingLibrariesInLoadQueue > 0)
                        return false;
                }             
                return true;
            }
        }

        public void ExecuteBatch(string[] arguments)
        {
            if (arguments == null)
            {
                throw new ArgumentNullException("arguments");
            }

            bool force = false;
            // Any argument equal to --force sets the flag; other arguments are not examined.
            foreach (string argument in arguments)
            {
                if (argument == "--force")
                {
                    force = true;
                }
            }

            // The warning is shown before the argument count is checked. So a prerelease run with
            // two arguments such as x and y first shows it and then throws.
            if (PrereleaseVersion && !force)
            {
                var message = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CleanAll_PRERELEASE_Additional_Query");
                SystemInstances.Engine.MessageService.Warning(message);
            }

            // Only one argument is allowed; a single unrecognised argument passes this check and
            // is ignored.
            if (arguments.Length > 1)
            {
                throw new BatchTooManyArgumentsException(BATCH_COMMAND, arguments.Length, 1);
            }

            // A project whose path has the .library extension in any letter case, and which has no
            // active application, is cleaned without asking.
            if (SystemInstances.Engine.Projects.PrimaryProject != null && string.Equals(Path.GetExtension(SystemInstances.Engine.Projects.PrimaryProject.Path), ".library", StringComparison.OrdinalIgnoreCase))
            {
                if (SystemInstances.Engine.Projects.PrimaryProject.ActiveApplication == Guid.Empty)
                {
                    force = true;
                }
            }

            PromptResult result;
            if (force)
            {
                result = PromptResult.Yes;
            }
            else
            {
                string resourceName = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CleanAll_Query");
                // The default answer is No; only Yes leads to CleanAll.
                result = SystemInstances.Engine.MessageService.Prompt(resourceName, PromptChoice.YesNo, PromptResult.No);
            }
            
            if (result == PromptResult.Yes)
            {
                BuildCommandHelper.CleanAll();
            }
        }

        public System.Drawing.Icon SmallIcon
        {
            get { return null; }
        }

        public Guid Category
        {
            get { return BuildCommandCategory.Guid; }
        }

        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }

        #endregion
    }
}
