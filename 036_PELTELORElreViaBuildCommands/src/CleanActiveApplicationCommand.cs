/*
 * Cleans an application as the batch command project cleanactiveapp. An explicit
 * --applicationGuid=GUID argument cleans that application at once. Otherwise the active
 * application is cleaned, either directly with --force or after a Yes/No prompt. Enabled requires
 * an active application from BuildCommandHelper, and the online manager must not report a login on
 * it.
 */
using System;
using System.Diagnostics;
using System.Drawing;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.BuildCommands
{
    [TypeGuid("{83524479-d23b-4e4c-96f4-3e89898e7277}")]
    [AssociatedOnlineHelpTopic("core.BuildCommands.Build.chm::/Clean_application.htm")]
    public class CleanActiveApplicationCommand : IStandardCommand
    {
        #region Private variables

        static readonly string[] BATCH_COMMAND = { "project", "cleanactiveapp" };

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

        public string Description
        {
            get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CleanActiveApplication_Description"); }
        }

        public bool IsVisible(bool bContextMenu)
        {
            return !bContextMenu;
        }

        public string Name
        {
            get
            {
                return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CleanActiveApplication_Name");
            }
        }

        public bool Enabled
        {
            get 
            {
                Guid active = BuildCommandHelper.ActiveApplicationGuid;
                if (active == Guid.Empty)
                    return false;
                // An application the online manager does not know counts as not logged in, so the
                // command stays enabled; a known one enables it only while logged out.
                IOnlineApplication onlineApp = SystemInstances.OnlineMgr.GetApplication(active);
                if (onlineApp == null)
                    return true;
                return !onlineApp.IsLoggedIn;
            }
        }

        public void ExecuteBatch(string[] arguments)
        {
            if (arguments == null)
            {
                throw new ArgumentNullException("arguments");
            }

            // Arguments are scanned in order, any number of them is allowed, and unrecognised ones
            // are ignored.
            bool force = false;
            Guid appGuid;
            foreach (string argument in arguments)
            {
                if (argument == "--force")
                {
                    force = true;
                }
                // The first --applicationGuid argument cleans that application and returns
                // immediately, without a prompt and whether or not --force was given. So a list
                // holding both --force and --applicationGuid cleans without asking, in either
                // order. Invalid GUID text makes Guid.Parse throw FormatException.
                if (argument.StartsWith("--applicationGuid="))
                {
                    appGuid = Guid.Parse(argument.Substring("--applicationGuid=".Length));
                    BuildCommandHelper.Clean(appGuid);
                    return;

                }
            }

            string name = BuildCommandHelper.ApplicationName;
            // Debug.Assert is compiled only into debug builds, so release builds go on without
            // this check and never use the name.
            Debug.Assert(name != BuildCommandHelper.NoActiveApplication);
            if (force)
            {
                BuildCommandHelper.Clean(BuildCommandHelper.ActiveApplicationGuid);
            }
            else
            {
                string resourceName = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CleanActiveApplication_Query");
                // The prompt defaults to No, and any answer other than Yes leaves the application
                // untouched.
                PromptResult result = SystemInstances.Engine.MessageService.Prompt(resourceName, PromptChoice.YesNo, PromptResult.No);
                if (result == PromptResult.Yes)
                {
                    BuildCommandHelper.Clean(BuildCommandHelper.ActiveApplicationGuid);
                }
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
