using System;
using System.Collections.Generic;
using System.Drawing;


using PELTELOR.VisualStylesEditor.Properties;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Utilities;


namespace PELTELOR.VisualStylesEditor.Commands
{
    /// <summary>
    /// Provides a menu / toolbar command for opening a file in the picklist.
    /// </summary>
    [TypeGuid("{F0A8A9DD-F991-4650-AAA6-57E169059DA4}")]
    public class FilePickListCommand : IListCommand, ICommandWithArgs
    {
        /// <summary>
        /// Provides the list of subcommands for this list command.
        /// </summary>
        public IEnumerable<string> SubCommands
        {
            get
            {
                // Rebuilt on every read, so the list always reflects the current recent-files
                // entries.
                List<string> subCommands = new List<string> ();
                int i = 1;
                // Numbers start at 1 and are followed by two spaces, e.g. "1  a.visustyle.xml";
                // Execute relies on this layout to strip the number.
                foreach (String item in OptionsHelper.PickListItems)
                    subCommands.Add(String.Format("{0}  {1}", i++, item));
                return subCommands;
            }
        }
 
        /// <summary>
        /// Executes this list command.
        /// </summary>
        /// <param name="form"></param>
        /// <param name="args"></param>
        public void Execute (MainForm form, object args)
        {
            // Args must be one of the SubCommands strings; without a space, IndexOf returns -1 and
            // Substring throws.
            String sel = (String) args;
            // Cuts at the first space, the one after the number, and an empty trim set trims
            // whitespace, so "2  my style.xml" gives "my style.xml" and spaces inside the path
            // survive.
            sel = sel.Substring (sel.IndexOf (' ')).TrimStart (new char[0]); // removed command ordinal
            FileCommandHelper.OpenFile (form, sel);
        }

        /// <summary>
        /// Provides the command name according to ICommand
        /// </summary>
        public String Name
        {
            get
            {
                return Resources.RecentFiles_Name;
            }
        }

        /// <summary>
        /// Provides the tooltip according to ICommand
        /// </summary>
        public String Tooltip
        {
            get
            {
                return Resources.RecentFiles_Tooltip;
            }
        }

        /// <summary>
        /// Provides an option icon according to ICommand
        /// </summary>
        public Icon OptionalIcon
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
        /// Provides whether the command is currently enabled.
        /// </summary>
        /// <param name="form"></param>
        /// <returns></returns>
        public bool Enabled (MainForm form)
        {
            // Enabled only while the recent-files list has at least one entry.
            return Fun.Count (OptionsHelper.PickListItems) > 0;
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
                // After the save commands (30100 to 30300) and before Exit at 100000.
                return 60000;
            }
        }
    }
}
