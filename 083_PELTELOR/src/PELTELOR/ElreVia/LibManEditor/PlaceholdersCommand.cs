/*
 * Opens the placeholders dialog of the library manager in front. It is shown only outside context
 * menus while a library manager is in front, and enabled only when that control's CanPlaceholders
 * is true. ExecuteBatch takes no arguments and needs a frame. It calls the front control's
 * Placeholders method, or raises a batch error when no library manager is in front.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.OnlineHelp;


namespace PELTELOR.ElreVia.LibManEditor
{
    /// <summary>
    /// command to execute the placeholders dialog of the library manager
    /// </summary>
    [TypeGuid("{C8D936B4-32B6-47ca-BAFD-EAD29338DEB4}")]
    [AssociatedOnlineHelpTopic("core.libmaneditor.editor.chm::/editor_window.htm")]
    public class PlaceholdersCommand : IStandardCommand
    {
        /// <summary>
        /// The two words naming this batch command, shared with the exceptions thrown by
        /// ExecuteBatch.
        /// </summary>
        static readonly string[] BATCH_COMMAND = new[] { "libman", "placeholders" };
        #region ICommand Members

        public string[] CreateBatchArguments()
        {
            return new string[0]; // relevant parameters are stored in the layout file, no need for batch arguments
        }

        #endregion

        #region IStandardCommand Members

        public void AddedToUI()
        {
        }

        public void RemovedFromUI()
        {
        }

        /// <summary>
        /// Groups this command with the other library manager commands under the category's
        /// attribute GUID.
        /// </summary>
        public Guid Category
        {
            get
            {
                return LibraryManagerCommandCategory.TypeGuid;
            }
        }

        public string Name
        {
            get
            {
                return Strings.PlaceholdersCommandName; 
            }
        }

        public string Description
        {
            get
            {
                return Strings.PlaceholdersCommandDescription; 
            }
        }

        public string ToolTipText
        {
            get { return Name; }
        }

        public Icon SmallIcon
        {
            get
            { return null; }
        }

        public Icon LargeIcon
        {
            get
            { return SmallIcon; }
        }

        public bool Enabled
        {
            get
            {
                // The checks short-circuit in order, so the cast in the last term only runs after
                // the is-check has confirmed a LibManControl.
                return SystemInstances.Engine.Frame != null &&
                       SystemInstances.Engine.Frame.EditorViewInFront != null &&
                       SystemInstances.Engine.Frame.EditorViewInFront is LibManControl &&
                       ((LibManControl)SystemInstances.Engine.Frame.EditorViewInFront).CanPlaceholders;
            }
        }
       
        public bool IsVisible(bool bContextMenu)
        {
            // Hidden in every context menu; elsewhere visible only while a library manager is the
            // front editor.
            return !bContextMenu && (SystemInstances.Engine.Frame.EditorViewInFront is LibManControl);
        }

        public string[] BatchCommand
        {
            get
            {
                return BATCH_COMMAND;
            }
        }

        /// <summary>
        /// Takes no arguments and needs an interactive frame. Opens the placeholder dialog of the
        /// library manager in front, and reports a batch error when none is in front.
        /// </summary>
        public void ExecuteBatch(string[] arguments)
        {
            if (arguments == null)
                throw new ArgumentNullException("arguments");
            // Any argument is rejected, because the dialog gathers its own input.
            if (arguments.Length > 0)
                throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 0);
            if (SystemInstances.Engine.Frame == null)
                throw new BatchInteractiveException(BatchCommand);

            LibManControl ctrl = SystemInstances.Engine.Frame.EditorViewInFront as LibManControl;
            // The assertion flags the missing library manager in debug builds, and the exception
            // below is thrown in every build.
            Debug.Assert(ctrl != null);
            if (ctrl == null)
                throw new BatchInteractiveException(BatchCommand);

            ctrl.Placeholders();		// execute the dialog
        }

        #endregion
    }
}
