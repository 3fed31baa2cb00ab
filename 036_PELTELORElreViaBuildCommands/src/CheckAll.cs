/*
 * Runs a full forced build of the primary project as the batch command project checkall.
 * ExecuteBatch marks everything for rebuild and then builds, passing Guid.Empty to both helper
 * calls rather than an application GUID. The command only appears for a primary project whose path
 * ends in .library, but it is enabled for any open primary project.
 */
using System;
using System.Drawing;
using System.IO;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.BuildCommands
{
    [TypeGuid("{b2948d00-e68d-4a5e-a0f2-fa9b53753969}")]
    [AssociatedOnlineHelpTopic("core.BuildCommands.Build.chm::/Check_All_Pool_Objects.htm")]
    public class CheckAll : IStandardCommand
    {
        #region Private variables

        static readonly string[] BATCH_COMMAND = { "project", "checkall" };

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
            get
            {
                return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CheckPoolObjects_Description");
            }
        }

        public bool IsVisible(bool bContextMenu)
        {
            // Visible only outside context menus, and only when the primary project path has the
            // extension .library in any letter case, so Lib.LIBRARY matches but Lib.project does
            // not.
            return !bContextMenu
                && SystemInstances.Engine.Projects.PrimaryProject != null
                && string.Equals(Path.GetExtension(SystemInstances.Engine.Projects.PrimaryProject.Path), ".library", StringComparison.OrdinalIgnoreCase);
        }

        public string Name
        {
            get
            {
                return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CheckPoolObjects_Name");
            }
        }

        public bool Enabled
        {
            get
            {
                // Enabled needs only an open primary project; the .library test is left to
                // IsVisible.
                return SystemInstances.Engine.Projects.PrimaryProject != null;
            }
        }

        public void ExecuteBatch(string[] arguments)
        {
            if (arguments == null)
            {
                throw new ArgumentNullException("arguments");
            }
            // No arguments are accepted; even a single one throws, reporting 0 as the allowed
            // count.
            if (arguments.Length > 0)
            {
                throw new PELTELOR.ElreVia.Core.Commands.BatchTooManyArgumentsException(BATCH_COMMAND, arguments.Length, 0);
            }

            // ForceRebuildAll runs before Build, the same order RebuildActiveApplicationCommand
            // uses for one application.
            BuildCommandHelper.ForceRebuildAll(Guid.Empty);
            BuildCommandHelper.Build(Guid.Empty);
        }

        public System.Drawing.Icon SmallIcon
        {
            // No icon, so LargeIcon is null as well.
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
