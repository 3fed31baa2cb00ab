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
    /// Provides a menu / toolbar command hadling the Cut standard command.
    /// </summary>
    [TypeGuid("{AAB48119-708A-4df6-A791-CD7B2BE70967}")]
    public class EditCutCommand : StdCommandWithStdControlSpecialHandling, ICommand
    {
        /// <summary>
        /// Provides the command name according to ICommand
        /// </summary>
        public String Name
        {
            get
            {
                return Resources.EditCut_Name;
            }
        }

        /// <summary>
        /// Provides the tooltip according to ICommand
        /// </summary>
        public String Tooltip
        {
            get
            {
                return Resources.EditCut_Tooltip;
            }
        }

        /// <summary>
        /// Provides an option icon according to ICommand
        /// </summary>
        public Icon OptionalIcon
        {
            get
            {
                return IconHelper.GetIcon ("EditCut.ico");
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
                return new CommandShortcut (Shortcut.CtrlX);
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
                // Cut, copy, paste and delete use 30100 to 30400, well above undo and redo.
                return 30100;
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
                return new Guid ("{586FB001-60CA-4dd1-A2F9-F9319EE13C95}");
            }
        }

        /// <summary>
        /// Provides the standard control message id handled by this command overriding base class. 
        /// </summary>
        protected override Msgs SpecialControlMsg
        {
            get
            {
                // Sent to the focused control in place of the style model's cut.
                return Msgs.WM_CUT;
            }
        }

        /// <summary>
        /// Checks whether cut is possible at the TextBoxBase control. 
        /// </summary>
        /// <param name="special"></param>
        /// <returns></returns>
        protected override bool EnabledOnSpecialControl(Control special)
        {
            // A focused ComboBox is not a TextBoxBase, so cut reports disabled there.
            TextBoxBase textBoxBase = special as TextBoxBase;
            // Cut needs a non-empty selection; with only a caret in the box the command is
            // disabled.
            return ((textBoxBase != null) && textBoxBase.SelectionLength > 0);
        }
    }
}
