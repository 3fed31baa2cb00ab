using System;

using PELTELOR.VisualStylesEditor.Properties;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.VisualStylesEditor.Commands
{
    /// <summary>
    /// Provides a menu / toolbar command for closing the currently used visual style.
    /// </summary>
    [TypeGuid("{9A152063-B646-4f99-B04B-3564ECAC883E}")]
    public class FileCloseCommand : ICommand
    {
        /// <summary>
        /// Provides the command name according to ICommand
        /// </summary>
        public String Name
        {
            get
            {
                return Resources.FileClose_Name;
            }
        }

        /// <summary>
        /// Provides the tooltip according to ICommand
        /// </summary>
        public String Tooltip
        {
            get
            {
                return Resources.FileClose_Tooltip;
            }
        }

        /// <summary>
        /// Tells whether this command is currently enabled. VisualStylesEditor's "Close"-command is enabled when
        /// the content of a style has been visualized.
        /// </summary>
        public bool Enabled (MainForm form)
        {
            if (form == null)
                throw new ArgumentNullException ("form"); 

            // Enabled only while a style is loaded.
            return form.StyleControlAndModel != null;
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
                // After New 100 and Open 200, and before the save commands at 30100 to 30300.
                return 300;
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
                 
            // The result is ignored: if the user cancels the unsaved-changes prompt or the save
            // fails, the style simply stays open.
            FileCommandHelper.CloseCurrentStyle (form);
        }
    }
}
