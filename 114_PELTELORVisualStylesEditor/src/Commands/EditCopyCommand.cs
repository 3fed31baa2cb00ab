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
    /// Provides a menu / toolbar command hadling the Copy standard command.
    /// </summary>
    [TypeGuid("{8DA96447-14A5-470d-8655-587FCDDC582E}")]
    public class EditCopyCommand : StdCommandWithStdControlSpecialHandling, ICommand
    {
        /// <summary>
        /// Provides the command name according to ICommand
        /// </summary>
        public String Name
        {
            get
            {
                return Resources.EditCopy_Name;
            }
        }

        /// <summary>
        /// Provides the tooltip according to ICommand
        /// </summary>
        public String Tooltip
        {
            get
            {
                return Resources.EditCopy_Tooltip;
            }
        }

        /// <summary>
        /// Provides an option icon according to ICommand
        /// </summary>
        public Icon OptionalIcon
        {
            get
            {
                return IconHelper.GetIcon ("EditCopy.ico");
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
                return new CommandShortcut (Shortcut.CtrlC);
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
                // Between cut at 30100 and paste at 30300.
                return 30200;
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
                return new Guid ("{E76B8E0B-9247-41e7-93D5-80FE36AF9449}");
            }
        }

        /// <summary>
        /// Provides the standard control message id handled by this command overriding base class. 
        /// </summary>
        protected override Msgs SpecialControlMsg
        {
            get
            {
                // Sent to the focused control in place of the style model's copy.
                return Msgs.WM_COPY;
            }
        }

        /// <summary>
        /// Checks whether copy is possible at the TextBoxBase control. 
        /// </summary>
        /// <param name="special"></param>
        /// <returns></returns>
        protected override bool EnabledOnSpecialControl(Control special)
        {
            // A focused ComboBox is not a TextBoxBase, so copy reports disabled there.
            TextBoxBase textBoxBase = special as TextBoxBase;
            // Copy needs a non-empty selection; with only a caret in the box the command is
            // disabled.
            return ((textBoxBase != null) && textBoxBase.SelectionLength > 0);
        }
    }
}
