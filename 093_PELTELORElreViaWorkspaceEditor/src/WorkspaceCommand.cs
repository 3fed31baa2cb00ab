/*
 * Defines the command that opens the project settings editor for the primary project's workspace
 * object. The command is enabled while a primary project exists and the object manager holds that
 * workspace object. Running it looks up the object's stub and asks the engine frame to open an
 * editor view for it. Name, description and icons come from the engine resource manager, and the
 * command is grouped under a fixed category GUID. In batch mode it accepts no arguments and needs
 * an interactive frame.
 */
using System;
using System.Diagnostics;
using System.Drawing;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.OnlineHelp;
namespace PELTELOR.ElreVia.WorkspaceEditor
{
	/// <summary>
	/// The type GUID identifies the command to the component system, and the help attribute names
	/// the same default topic that the editor returns when its panel offers no context help.
	/// </summary>
	[TypeGuidAttribute("{F97DFCB1-28A0-4af5-AC78-D20E8F17249A}")]
	[AssociatedOnlineHelpTopic("core.FileCommands.File.chm::/Project_Settings.htm")]
	public class WorkspaceCommand : IStandardCommand, ICommand
	{
		public WorkspaceCommand()
		{
		}

        #region ICommand Members

        /// <summary>
        /// Always empty, which matches ExecuteBatch rejecting any argument.
        /// </summary>
        public string[] CreateBatchArguments()
        {
            return new string[0];
        }

        public string ToolTipText
        {
            get
            {
                return this.Name;
            }
        }

        /// <summary>
        /// Visible everywhere except in context menus.
        /// </summary>
        public bool IsVisible(bool bContextMenu)
        {
            return !bContextMenu;
        }

        private static readonly Guid GUID_WORKSPACEOBJECT = new Guid("{6470A90F-B7CB-43ac-9AE5-94B2338B4573}");
        private static readonly Guid GUID_FILECOMMANDCATEGORY = new Guid("{933FD0D8-81EA-4955-B480-24146F7DDD40}");
	    private static readonly string[] BATCH_COMMAND = new string[] { "file", "projectsettings" };
        public string Name
        {
            get
            {
                return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "WorkspaceCommand_Name");
            }
        }

        public bool Enabled
        {
            get
            {
                // Both conditions must hold, so the command stays disabled until a primary project
                // is loaded that contains the workspace object.
                return
                    SystemInstances.Engine.Projects.PrimaryProject != null &&
                    SystemInstances.ObjectMgr.ExistsObject(
                        SystemInstances.Engine.Projects.PrimaryProject.Handle,
                        GUID_WORKSPACEOBJECT);
            }
        }

        public void ExecuteBatch(string[] arguments)
        {
            if (arguments == null)
            {
                throw new ArgumentNullException("arguments");
            }
            // The command takes no parameters; for example, passing one argument throws with an
            // actual count of 1 against an expected 0.
            if (arguments.Length != 0)
            {
                throw new BatchTooManyArgumentsException(this.BatchCommand, arguments.Length, 0);
            }
            // An editor view needs a frame, so running without one fails with this exception
            // instead.
            if (SystemInstances.Engine.Frame == null)
            {
                throw new BatchInteractiveException(this.BatchCommand);
            }
            
            // -1 marks a missing primary project; the assertions state the precondition that
            // Enabled already held.
            int nProjectHandle = (SystemInstances.Engine.Projects.PrimaryProject != null) ? 
                    SystemInstances.Engine.Projects.PrimaryProject.Handle : 
                    -1;
                    Debug.Assert(nProjectHandle >= 0);
            
            Debug.Assert(SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, GUID_WORKSPACEOBJECT));

            IMetaObjectStub metaObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, GUID_WORKSPACEOBJECT);
            Debug.Assert(metaObjectStub != null);

            SystemInstances.Engine.Frame.OpenEditorView(metaObjectStub, Guid.Empty, null);
        }

        public void AddedToUI()
        {
        }

        /// <summary>
        /// Both icons are read through the resource manager by full resource name, with this
        /// command's type as the lookup owner.
        /// </summary>
        public System.Drawing.Icon LargeIcon
        {
            get
            {
                return
                        SystemInstances.Engine.ResourceManager.GetIcon(
                        this.GetType(),
                        "PELTELOR.ElreVia.WorkspaceEditor.Resources.WorkspaceLarge.ico");
            }
        }

        public System.Drawing.Icon SmallIcon
        {
            get
            {
                return
                        SystemInstances.Engine.ResourceManager.GetIcon(
                        this.GetType(),
                        "PELTELOR.ElreVia.WorkspaceEditor.Resources.WorkspaceSmall.ico");
            }
        }

        public void RemovedFromUI()
        {
        }

        public System.Guid Category
        {
            get
            {
                return GUID_FILECOMMANDCATEGORY;
            }
        }

        public string Description
        {
            get
            {
                return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "WorkspaceCommand_Description");
            }
        }

        public string[] BatchCommand
        {
            get { return WorkspaceCommand.BATCH_COMMAND; }
        }

        #endregion
	}
}
