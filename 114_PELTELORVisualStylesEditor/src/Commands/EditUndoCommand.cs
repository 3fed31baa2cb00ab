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
    /// Provides a menu / toolbar command hadling the Undo standard command.
    /// </summary>
    [TypeGuid("{9CCAC924-B1E0-43ca-8553-3E2E6BD38B8D}")]
    public class EditUndoCommand : StdCommandWithStdControlSpecialHandling, ICommand
    {
        /// <summary>
        /// Provides the command name according to ICommand
        /// </summary>
        public String Name
        {
            get
            {
                return Resources.EditUndo_Name;
            }
        }

        /// <summary>
        /// Provides the tooltip according to ICommand
        /// </summary>
        public String Tooltip
        {
            get
            {
                return Resources.EditUndo_Tooltip;
            }
        }

        /// <summary>
        /// Provides an option icon according to ICommand
        /// </summary>
        public Icon OptionalIcon
        {
            get
            {
                return IconHelper.GetIcon ("EditUndo.ico");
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
                return new CommandShortcut (Shortcut.CtrlZ);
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
                // Kept apart from the other Edit ordinals: redo 200, cut to delete 30100 to 30400.
                return 100;
            }
        }

        /// <summary>
        /// Provides the equivalent standard command GUID. Overriden to identify the handled standard command.
        /// </summary>
        protected override Guid EquivalentStdCommandGuid
        {
            get
            {
                // This GUID, not the TypeGuid attribute on the class, is what the style model's
                // CanExecuteStandardCommand and ExecuteStandardCommand receive.
                return new Guid ("{9ECCAF22-3293-4165-943E-88C2C40B4A58}");
            }
        }

        /// <summary>
        /// Provides the standard control message id handled by this command overriding base class. 
        /// </summary>
        protected override Msgs SpecialControlMsg
        {
            get
            {
                // Sent to the focused text box or combo box in place of the style model's undo.
                return Msgs.WM_UNDO;
            }
        }

        /// <summary>
        /// Checks whether undo is possible at the TextBoxBase control. 
        /// </summary>
        /// <param name="special"></param>
        /// <returns></returns>
        protected override bool EnabledOnSpecialControl(Control special)
        {
            // A focused ComboBox is not a TextBoxBase, so undo reports disabled there.
            TextBoxBase textBoxBase = special as TextBoxBase;
            return ((textBoxBase != null) && textBoxBase.CanUndo);
        }
    }
}
