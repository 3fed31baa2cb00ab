using System;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.VisualStylesEditor.Properties;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Controls.Common;

namespace PELTELOR.VisualStylesEditor.Commands
{
    /// <summary>
    /// Provides a menu / toolbar for opening an existing visual style. 
    /// </summary>
    [TypeGuid("{10064E03-3A09-4ef9-9668-EA8441A45225}")]
    public class FileOpenCommand : ICommand
    {
        /// <summary>
        /// Provides the command name according to ICommand
        /// </summary>
        public String Name
        {
            get
            {
                return Resources.FileOpen_Name;
            }
        }

        /// <summary>
        /// Provides the tooltip according to ICommand
        /// </summary>
        public String Tooltip
        {
            get
            {
                return Resources.FileOpen_Tooltip;
            }
        }

        /// <summary>
        /// Tells whether this command is currently enabled. VisualStlylesEditor's "FileOpen"-command is enabled
        /// whenever the main form is open.
        /// </summary>
        public bool Enabled (MainForm form)
        {
            return true;
        }

        /// <summary>
        /// Provides an option icon according to ICommand
        /// </summary>
        public Icon OptionalIcon
        {
            get
            {
                return IconHelper.GetIcon ("FileOpen.ico");
            }
        }

        /// <summary>
        /// Provides an optional shortcut according to ICommand
        /// </summary>
        public ICommandShortcut OptionalShortcut
        {
            get
            {
                return new CommandShortcut (Shortcut.CtrlO);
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
                return 200;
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
                 
            OpenFileDialog dlg = new OpenFileDialog ();

            // Given without a leading dot; SupportMultiDottedExtensions lets the two-part
            // "visustyle.xml" be appended as a whole.
            dlg.DefaultExt = "visustyle.xml";
            dlg.SupportMultiDottedExtensions = true;
            dlg.Filter = Resources.FileDlgFilter;
            dlg.Title = Resources.FileOpen_Title;

            // Fixed key for this dialog's stored state, separate from the Save As dialog's key.
            Guid guidDlgKey = new Guid ("{9A2A792F-157A-476e-B5F8-5B0F728F77EB}");
            FileDialogHelper.RestoreState (dlg, guidDlgKey);
            if (dlg.ShowDialog (form) == DialogResult.OK)
            {
                // State is stored only on OK, so a cancelled dialog keeps the previous stored
                // state.
                FileDialogHelper.StoreState (dlg, guidDlgKey);

                // Runs after the file is picked, so cancelling the dialog keeps the current style;
                // cancelling the unsaved-changes prompt aborts the open.
                if (!FileCommandHelper.CloseCurrentStyle (form))
                    return;

                // OpenFile resets the cursor, handles load errors for existing files and adds the
                // path to the recent list.
                FileCommandHelper.OpenFile (form,dlg.FileName);
            }
        }
    }
}
