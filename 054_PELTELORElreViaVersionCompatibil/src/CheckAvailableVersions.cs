/*
 * Exposes the version compatibility dialog as a standard command that is enabled only while a
 * primary project is open and appears in menus but not in context menus. Running it, interactively
 * or as the batch command "project checkavailableversions", opens the dialog in manual mode, so
 * every provider tab is listed and not only those with updates, and waits until the user closes
 * it.
 */
using System;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.VersionCompatibilityManager
{
    [TypeGuid("{A19FDA3A-9040-47ba-A191-9F80A46388A6}")]
    [AssociatedOnlineHelpTopic("core.filecommands.file.chm::/open_project.htm")]
    public class CheckAvailableVersions:IStandardCommand
    {
        #region static fields
        private static readonly Guid GUID_FILECOMMANDCATEGORY = new Guid("{933FD0D8-81EA-4955-B480-24146F7DDD40}");
        /// <summary>
        /// Batch invocation words; ExecuteBatch accepts no further arguments beyond these.
        /// </summary>
        private static readonly string[] BATCH_COMMAND = new string[] { "project", "checkavailableversions" };
        #endregion

        #region ICommand Members

        public string[] CreateBatchArguments()
        {
            return new string[] { };
        }

        #endregion

        #region IStandardCommand Members

        public void AddedToUI()
        {
        }

        public void RemovedFromUI()
        {
        }

        public Guid Category
        {
            get { return GUID_FILECOMMANDCATEGORY; }
        }

        public string Name
        {
            get { return Strings.CheckAvailableVersionsCommand_Name; }
        }

        public string Description
        {
            get { return Strings.CheckAvailableVersionsCommand_Description; }
        }

        public string ToolTipText
        {
            get { return Strings.CheckAvailableVersionsCommand_Description; }
        }

        public System.Drawing.Icon SmallIcon
        {
            get { return null; }
        }

        public System.Drawing.Icon LargeIcon
        {
            get { return null; }
        }

        /// <summary>
        /// Evaluated on every read, so it becomes false as soon as no primary project is open.
        /// </summary>
        public bool Enabled
        {
            get
            {
                if (SystemInstances.Engine.Projects.PrimaryProject != null)
                    return true;
                return false;
            }
        }
        
        /// <summary>
        /// Returns false for context menus and true everywhere else.
        /// </summary>
        public bool IsVisible(bool bContextMenu)
        {
            return !bContextMenu;
        }

        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }

        public void ExecuteBatch(string[] arguments)
        {
            if (arguments == null)
                throw new ArgumentNullException("arguments");
            // Any extra argument fails; for example, two arguments raise
            // BatchTooManyArgumentsException with count 2 and expected 0.
            if (arguments.Length > 0)
                throw new BatchTooManyArgumentsException(this.BatchCommand,arguments.Length,0);

            // The dialog is owned by the main frame, so a run without a frame, such as from the
            // console, is rejected here.
            if (SystemInstances.Engine.Frame == null)
                throw new BatchInteractiveException(this.BatchCommand);

            using (VersionCompatibilityDialog dlg = new VersionCompatibilityDialog())
            {
                // Passing false selects manual mode: every provider tab is added, and open editors
                // are saved before the controls initialise. The return value is not checked, so
                // the dialog opens even when no tab was created.
                dlg.Initialize(false);
                dlg.ShowDialog(SystemInstances.FrameForm);
            }
        }
        #endregion
    }
}
