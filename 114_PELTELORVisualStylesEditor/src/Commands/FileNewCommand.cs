using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.VisualStylesEditor.Properties;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Controls.Common;


namespace PELTELOR.VisualStylesEditor.Commands
{
    /// <summary>
    /// Provides a menu / toolbar command hadling the new command.
    /// </summary>
    [TypeGuid("{9769F124-1C9A-463f-A5A4-1D47B92B5176}")]
    public class FileNewCommand : ICommand
    {
        /// <summary>
        /// Provides the command name according to ICommand
        /// </summary>
        public String Name
        {
            get
            {
                return Resources.FileNew_Name;
            }
        }

        /// <summary>
        /// Provides the tooltip according to ICommand
        /// </summary>
        public String Tooltip
        {
            get
            {
                return Resources.FileNew_Tooltip;
            }
        }

        /// <summary>
        /// Tells whether this command is currently enabled. VisualStlylesEditor's "New"-command is enabled
        /// whenever the main form is open.
        /// </summary>
        public bool Enabled (MainForm form)
        {
            // The form is not checked; New can replace any current style, and Execute closes it
            // first.
            return true;
        }

        /// <summary>
        /// Provides an option icon according to ICommand
        /// </summary>
        public Icon OptionalIcon
        {
            get
            {
                // Builds the full resource name itself rather than using IconHelper; it is the
                // same name IconHelper would build from "FileNew.ico".
                return PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetIcon (GetType (), "PELTELOR.VisualStylesEditor.Resources.FileNew.ico");
            }
        }

        /// <summary>
        /// Provides an optional shortcut according to ICommand
        /// </summary>
        public ICommandShortcut OptionalShortcut
        {
            get
            {
                return new CommandShortcut (Shortcut.CtrlN);
            }
        }

        /// <summary>
        /// Provides an optional group according to ICommand
        /// </summary>
        public ICommandGroup Group
        {
            get
            {
                return FileCommandGroup.Singleton;
            }
        }

        /// <summary>
        /// Provides the ordinal according to ICommand
        /// </summary>
        public int Ordinal
        {
            get
            {
                // Lowest ordinal in the File group, ahead of Open at 200.
                return 100;
            }
        }

        /// <summary>
        /// Provides the command handling in case, the command is activated (from the menu or the tool bar).
        /// </summary>
        /// <param name="form"></param>
        public void Execute (MainForm form)
        {
            if (form == null)
                throw new ArgumentNullException ("form"); 
                 
            using (NewStyleDlg dlg = new NewStyleDlg ())
            {
            
            // Fixed key for this dialog's stored state; a different key would start with no stored
            // state.
            Guid guidDlgKey = new Guid ("{23E272F2-AB85-4885-B39E-E0852B9177BB}");
            DialogHelper.RestoreStateWithPosition (dlg, guidDlgKey);
            if (dlg.ShowDialog (form) == DialogResult.OK)
            {
                // State is stored only on OK, so a cancelled dialog keeps the previous stored
                // state.
                DialogHelper.StoreState (dlg, guidDlgKey);

                // Runs after the dialog, so cancelling New leaves the current style open;
                // cancelling the unsaved-changes prompt or a failed save aborts before anything is
                // created.
                if (!FileCommandHelper.CloseCurrentStyle (form))
                    return;

                try
                {
                    form.Cursor = Cursors.WaitCursor;
                    // If CreateNew throws, the previous style is already closed and the form is
                    // left with none; the exception propagates after the cursor is reset.
                    form.StyleControlAndModel = ControlAndModel.CreateNew (dlg.Path, dlg.OptionalVisuProfile);

                    // Reached only when creation succeeded, so a failed path never enters the
                    // recent-files list.
                    FileCommandHelper.AddPickListItem (form, dlg.Path);
                }
                finally
                {
                    form.Cursor = Cursors.Default;
                }
            }
            }
        }
    }
}
