using System;
using System.Diagnostics;
using System.Windows.Forms;

using PELTELOR.VisualStylesEditor.Properties;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.VisualStylesEditor.Commands
{
    /// <summary>
    /// Provides a menu / toolbar command for saving the currently used visual style.
    /// </summary>
    [TypeGuid("{91DC4BBA-34A3-4202-8318-5D010DFB8660}")]
    public class FileSaveCommand : ICommand
    {
        /// <summary>
        /// Provides the command name according to ICommand
        /// </summary>
        public String Name
        {
            get
            {
                return Resources.FileSave_Name;
            }
        }

        /// <summary>
        /// Provides the tooltip according to ICommand
        /// </summary>
        public String Tooltip
        {
            get
            {
                return Resources.FileSave_Tooltip;
            }
        }

        /// <summary>
        /// Provides an option icon according to ICommand
        /// </summary>
        public System.Drawing.Icon OptionalIcon
        {
            get
            {
                return IconHelper.GetIcon ("FileSave.ico");
            }
        }

        /// <summary>
        /// Provides an optional shortcut according to ICommand
        /// </summary>
        public ICommandShortcut OptionalShortcut
        {
            get
            {
                return new CommandShortcut (Shortcut.CtrlS);
            }
        }

        /// <summary>
        /// Tells whether this command is currently enabled. VisualStylesEditor's "Save"-command is enabled when
        /// the content of a style has been visualized.
        /// </summary>
        public bool Enabled (MainForm form)
        {
            if (form == null)
                throw new ArgumentNullException ("form"); 

            // Keeps the command disabled whenever Execute's assertion would fail.
            return form.StyleControlAndModel != null;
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
                // Same value as EditCutCommand, but ordinals here are read within the File group.
                return 30100;
            }
        }

        /// <summary>
        /// Provides the command handling in case, the command is activated (from the menu or the tool bar).
        /// </summary>
        /// <param name="form"></param>
        public void Execute(MainForm form)
        {
            if (form == null)
                throw new ArgumentNullException ("form");
            // Only debug builds check this; in a release build a missing style makes the next line
            // throw NullReferenceException.
            Debug.Assert (form.StyleControlAndModel != null, "form.StyleControlAndModel != null"); 
                 
            // Save's result is ignored here; on failure the style stays loaded as it was.
            form.StyleControlAndModel.Save ();
        }
    }
}
