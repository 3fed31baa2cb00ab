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
    /// Provides a menu / toolbar command hadling the Paste standard command.
    /// </summary>
    [TypeGuid("{EBE639F9-0E46-4eb8-B160-5454808B9D95}")]
    public class EditPasteCommand : StdCommandWithStdControlSpecialHandling, ICommand
    {
        /// <summary>
        /// Provides the command name according to ICommand
        /// </summary>
        public String Name
        {
            get
            {
                return Resources.EditPaste_Name;
            }
        }

        /// <summary>
        /// Provides the tooltip according to ICommand
        /// </summary>
        public String Tooltip
        {
            get
            {
                return Resources.EditPaste_Tooltip;
            }
        }

        /// <summary>
        /// Provides an option icon according to ICommand
        /// </summary>
        public Icon OptionalIcon
        {
            get
            {
                return IconHelper.GetIcon ("EditPaste.ico");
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
                return new CommandShortcut (Shortcut.CtrlV);
            }
        }

        /// <summary>
        /// Provides an optional group according to ICommand
        /// </summary>
        public ICommandGroup Group
        {
            get
            {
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
                // Between copy at 30200 and delete at 30400.
                return 30300;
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
                // receives when no text box or combo box has focus.
                return new Guid ("{73A7678B-2707-44f6-963B-8A4B3C05A331}");
            }
        }

        /// <summary>
        /// Provides the standard control message id handled by this command overriding base class. 
        /// </summary>
        protected override Msgs SpecialControlMsg
        {
            get
            {
                // Sent to the focused control in place of the style model's paste.
                return Msgs.WM_PASTE;
            }
        }

        /// <summary>
        /// Checks whether paste is possible at the TextBoxBase control. 
        /// </summary>
        /// <param name="special"></param>
        /// <returns></returns>
        protected override bool EnabledOnSpecialControl(Control special)
        {
            // A focused ComboBox is not a TextBoxBase, so paste reports disabled there.
            TextBoxBase textBoxBase = special as TextBoxBase;
            // Unlike cut and copy, no selection is needed; neither the clipboard content nor
            // ReadOnly is checked.
            return textBoxBase != null;
        }
    }
}
