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
    /// Provides a menu / toolbar command hadling the Delete standard command.
    /// </summary>
    [TypeGuid("{03718EC9-3531-4992-96A3-B03339417CAF}")]
    public class EditDeleteCommand : StdCommandWithStdControlSpecialHandling, ICommand
    {
        /// <summary>
        /// Provides the command name according to ICommand
        /// </summary>
        public String Name
        {
            get
            {
                return Resources.EditDelete_Name;
            }
        }

        /// <summary>
        /// Provides the tooltip according to ICommand
        /// </summary>
        public String Tooltip
        {
            get
            {
                return Resources.EditDelete_Tooltip;
            }
        }

        /// <summary>
        /// Provides an option icon according to ICommand
        /// </summary>
        public Icon OptionalIcon
        {
            get
            {
                return IconHelper.GetIcon ("EditDelete.ico");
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
                return new CommandShortcut (Shortcut.Del);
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
                // Highest of the Edit command ordinals.
                return 30400;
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
                return new Guid ("{C5AAECF0-F55A-4864-871E-4584D1CCC9AF}");
            }
        }

        /// <summary>
        /// Provides the standard control message id handled by this command overriding base class. 
        /// </summary>
        protected override Msgs SpecialControlMsg
        {
            get
            {
                // WM_CLEAR removes the selection without placing it on the clipboard, unlike
                // WM_CUT.
                return Msgs.WM_CLEAR;
            }
        }

        /// <summary>
        /// Checks whether delete is possible at the TextBoxBase control. 
        /// </summary>
        /// <param name="special"></param>
        /// <returns></returns>
        protected override bool EnabledOnSpecialControl(Control special)
        {
            // A focused ComboBox is not a TextBoxBase, so delete reports disabled there.
            TextBoxBase textBoxBase = special as TextBoxBase;
            // Delete needs a non-empty selection; with only a caret in the box the command is
            // disabled.
            return ((textBoxBase != null) && textBoxBase.SelectionLength > 0);
        }
    }
}
