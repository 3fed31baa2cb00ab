using System;
using System.Drawing;
using System.Windows.Forms;


using PELTELOR.VisualStylesEditor.Properties;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

using PELTELOR.ElreVia.PInvoke;

namespace PELTELOR.VisualStylesEditor.Commands
{
    /// <summary>
    /// Provides a menu / toolbar command hadling the Redo standard command.
    /// </summary>
    [TypeGuid("{D427809C-F4B6-4046-96A6-7B44E89C1A9C}")]
    public class EditRedoCommand : AutomationPlatformStdCommandEquivalent, ICommand
    {
        /// <summary>
        /// Provides the command name according to ICommand
        /// </summary>
        public String Name
        {
            get
            {
                // Redo has no focused-control handling: it always goes to the style model and is
                // disabled whenever no style is loaded.
                return Resources.EditRedo_Name;
            }
        }

        /// <summary>
        /// Provides the tooltip according to ICommand
        /// </summary>
        public String Tooltip
        {
            get
            {
                return Resources.EditRedo_Tooltip;
            }
        }

        /// <summary>
        /// Provides an option icon according to ICommand
        /// </summary>
        public Icon OptionalIcon
        {
            get
            {
                return IconHelper.GetIcon ("EditRedo.ico");
            }
        }

        /// <summary>
        /// Provides an optional shortcut according to ICommand
        /// </summary>
        public ICommandShortcut OptionalShortcut
        {
            get
            {
                // A new CommandShortcut is built on every read.
                return new CommandShortcut (Shortcut.CtrlY);
            }
        }

        /// <summary>
        /// Provides an optional group according to ICommand
        /// </summary>
        public ICommandGroup Group
        {
            get
            {
                // Shares one group instance with the other Edit commands.
                return EditCommandGroup.Singleton;
            }
        }

        /// <summary>
        /// Provides the ordinal according to ICommand
        /// </summary>
        public int Ordinal
        {
            get
            {
                // Follows undo at 100 and stays below cut at 30100.
                return 200;
            }
        }
        
        /// <summary>
        /// Provides the equivalent standard command GUID. Overriden to identify the handled standard command.
        /// </summary>
        protected override Guid EquivalentStdCommandGuid
        {
            get
            {
                // This GUID, not the TypeGuid attribute on the class, is what the style model
                // receives, even when a text box has focus.
                return new Guid ("{871B29A1-9E9F-47f9-A5CE-D56C40976743}");
            }
        }
    }
}
