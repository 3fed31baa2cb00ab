/*
 * Builds one application, either as the batch command project buildactiveapp or from the UI.
 * ExecuteBatch takes the application from an optional --applicationGuid=GUID argument, or else
 * from BuildCommandHelper.ActiveApplicationGuid. It then reads that application's object from the
 * primary project. When that object implements IApplicationObjectWrapBuildCommand, the build is
 * handed to it together with BuildCommandHelper.Build. Otherwise, and whenever there is no primary
 * project or the GUID is empty, BuildCommandHelper.Build runs directly. Name, description and icon
 * come from the engine's resource manager.
 */
using System;
using System.Drawing;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.BuildCommands
{
    [TypeGuid("{A0DA4287-64ED-459e-81F0-98AB3667A58F}")]
    [AssociatedOnlineHelpTopic("core.BuildCommands.Build.chm::/Build_application.htm")]
    public class BuildActiveApplicationCommand : IStandardCommand
    {
        #region Private variables

        /// <summary>
        /// Command path under which the batch runner finds this command. BatchCommand returns this
        /// same array instance, and the batch exceptions below report it.
        /// </summary>
        static readonly string[] BATCH_COMMAND = { "project", "buildactiveapp" };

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
            get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "BuildActiveApplicationCommand_Description"); }
        }

        public bool IsVisible(bool bContextMenu)
        {
            // The command is shown in menus and toolbars but never in a context menu.
            return !bContextMenu;
        }

        public string Name
        {
            get
            {
                return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "BuildActiveApplicationCommand_Name");
            }
        }

        public bool Enabled
        {
            // Only a non-empty active application GUID enables the command; no project or online
            // state is checked.
            get { return BuildCommandHelper.ActiveApplicationGuid != Guid.Empty; }
        }

        public void ExecuteBatch(string[] arguments)
        {
            if (arguments == null)
            {
                throw new ArgumentNullException("arguments");
            }
            // At most one argument is accepted; two or more throw before any parsing.
            if (arguments.Length > 1)
            {
                throw new BatchTooManyArgumentsException(BATCH_COMMAND, arguments.Length, 1);
            }

            Guid appGuid;
            if (arguments.Length == 1)
            {
                // The prefix match is case-sensitive. The text after the 18-character prefix goes
                // to Guid.Parse, which throws FormatException when it is not a valid GUID.
                if (arguments[0].StartsWith("--applicationGuid="))
                {
                    appGuid = Guid.Parse(arguments[0].Substring("--applicationGuid=".Length));
                }
                else
                {
                    throw new BatchWrongArgumentTypeException(BATCH_COMMAND, 0, "--applicationGuid=GUID");
                }
            }
            else
            {
                // With no argument the active application is used as it is, and an empty value
                // still reaches the plain build below.
                appGuid = BuildCommandHelper.ActiveApplicationGuid;
            }
            
            IProject project = SystemInstances.Engine.Projects.PrimaryProject;
            if (project != null && appGuid != Guid.Empty)
            {
                // Any exception in the lookup is swallowed and falls through to the plain build
                // below; an exception from the wrapper call is passed on.
                bool wrapperCalled = false;
                try
                {
                    IMetaObject metaObj = SystemInstances.ObjectMgr.GetObjectToRead(project.Handle, appGuid);
                    if (metaObj != null)
                    {
                        IApplicationObjectWrapBuildCommand wrapBuildCommand = metaObj.Object as IApplicationObjectWrapBuildCommand;
                        if (wrapBuildCommand != null)
                        {
                            // The flag is set before the call so the catch block can tell a
                            // failure inside the wrapper from a failure in the lookup.
                            wrapperCalled = true;
                            // The helper's Build method is passed as a delegate, so the wrapper
                            // performs the build itself. The return keeps the plain build below
                            // from running a second time.
                            wrapBuildCommand.BuildActiveApplication(appGuid, BuildCommandHelper.Build);
                            return;
                        }
                    }
                }
                catch
                {
                    if (wrapperCalled)
                    {
                        throw;
                    }
                }
            }
            BuildCommandHelper.Build(appGuid);
        }

        public System.Drawing.Icon SmallIcon
        {
            get
            {
                // Resource name of the embedded icon; LargeIcon returns this same icon.
                return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.BuildCommands.Resources.Build.ico");
            }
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
