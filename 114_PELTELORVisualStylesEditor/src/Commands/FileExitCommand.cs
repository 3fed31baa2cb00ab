using System;
using System.Drawing;


using PELTELOR.VisualStylesEditor.Properties;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;


namespace PELTELOR.VisualStylesEditor.Commands
{
    /// <summary>
    /// Provides a menu / toolbar command for the exit command.
    /// </summary>
    [TypeGuid("{E6687ADA-BB60-431c-91A4-12C68A89E3CF}")]
    public class FileExitCommand : ICommand
    {
        /// <summary>
        /// Provides the command name according to ICommand
        /// </summary>
        public String Name
        {
            get
            {
                return Resources.FileExit_Name;
            }
        }

        /// <summary>
        /// Provides the tooltip according to ICommand
        /// </summary>
        public String Tooltip
        {
            get
            {
                return Resources.FileExit_Tooltip;
            }
        }

        /// <summary>
        /// Provides an option icon according to ICommand
        /// </summary>
        public System.Drawing.Icon OptionalIcon
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Provides an optional shortcut according to ICommand
        /// </summary>
        public ICommandShortcut OptionalShortcut
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Tells whether this command is currently enabled. VisualStylesEditor's "Exit"-command is enabled when
        /// the main form is open.
        /// </summary>
        public bool Enabled (MainForm form)
        {
            // The form is not checked; Exit is always available.
            return true;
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
                // Largest ordinal in the File group, keeping Exit last.
                return 100000;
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
                 
            // Goes through the form's normal close path, so its FormClosing handlers still run.
            form.Close ();
        }
    }
}
