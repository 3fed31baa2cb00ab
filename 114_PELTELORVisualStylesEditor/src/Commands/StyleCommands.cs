/*
 * Declares the style-editing commands and the Styles menu group. Five of the commands inherit from
 * StdCommand and supply only display data. StyleValidateCommand implements ICommand directly and
 * validates the style currently open in MainForm. Among these commands, once MainForm has sorted
 * them, MenuHelper starts a separator wherever consecutive ordinals differ by more than 20000.
 * That gives four blocks: Add Child and Add Sibling (100, 200), Move Down and Move Up (30100,
 * 30200), Sort Order (60000) and Validate (90000).
 */
using System;
using System.Drawing;
using PELTELOR.ElreVia.Core.Components;
using System.Windows.Forms;

namespace PELTELOR.VisualStylesEditor.Commands
{
    [TypeGuid("{8745DA4E-1F85-49A4-925A-286458F7ACD1}")]
    public class StyleAddChildCommand : StdCommand, ICommand
    {
        #region ICommand Members
        public string Name
        {
            get { return Properties.Resources.StyleCreateChildEntry_Name; }
        }

        public string Tooltip
        {
            get { return Properties.Resources.StyleCreateChildEntry_Tooltip; }
        }

        public Icon OptionalIcon
        {
            get { return IconHelper.GetIcon("CreateNewChildEntry.ico"); }
        }

        public ICommandShortcut OptionalShortcut
        {
            // A new CommandShortcut is built on every read, and CommandItem copies its Shortcut,
            // here Ctrl+B, into the menu entry.
            get { return new CommandShortcut(Shortcut.CtrlB); }
        }

        public ICommandGroup Group
        {
            get { return StyleCommandGroup.Singleton; }
        }

        public int Ordinal
        {
            get { return 100; }
        }
        #endregion

    }

    [TypeGuid("{5630E871-17B0-4F5B-8798-C20E949C2585}")]
    public class StyleAddSiblingCommand : StdCommand, ICommand
    {
        #region ICommand Members
        public string Name
        {
            get { return Properties.Resources.StyleCreateSiblingEntry_Name; }
        }

        public string Tooltip
        {
            get { return Properties.Resources.StyleCreateSiblingEntry_Tooltip; }
        }

        public Icon OptionalIcon
        {
            get { return IconHelper.GetIcon("CreateNewSiblingEntry.ico"); }
        }

        public ICommandShortcut OptionalShortcut
        {
            get { return new CommandShortcut(Shortcut.CtrlI); }
        }

        public ICommandGroup Group
        {
            get { return StyleCommandGroup.Singleton; }
        }

        public int Ordinal
        {
            get { return 200; }
        }
        #endregion
    }

    [TypeGuid("{9F79831F-24E1-4C5C-8D4C-A404B3606F3C}")]
    public class StyleMoveDownCommand : StdCommand, ICommand
    {
        #region ICommand Members
        public string Name
        {
            get { return Properties.Resources.StyleMoveDown_Name; }
        }

        public string Tooltip
        {
            get { return Properties.Resources.StyleMoveDown_Tooltip; }
        }

        public Icon OptionalIcon
        {
            get { return IconHelper.GetIcon("MoveDown.ico"); }
        }

        public ICommandShortcut OptionalShortcut
        {
            get { return new CommandShortcut(Shortcut.AltDownArrow); }
        }

        public ICommandGroup Group
        {
            get { return StyleCommandGroup.Singleton; }
        }

        public int Ordinal
        {
            // 30100 - 200 = 29900, which exceeds MenuHelper's 20000 threshold, so Move Down opens
            // a separated block. Move Up at 30200 follows it with no separator.
            get { return 30100; }
        }
        #endregion
    }

    [TypeGuid("{536BECF2-EA64-40BD-9826-5DD7D68200D2}")]
    public class StyleMoveUpCommand : StdCommand, ICommand
    {
        #region ICommand Members
        public string Name
        {
            get { return Properties.Resources.StyleMoveUp_Name; }
        }

        public string Tooltip
        {
            get { return Properties.Resources.StyleMoveUp_Tooltip; }
        }

        public Icon OptionalIcon
        {
            get { return IconHelper.GetIcon("MoveUp.ico"); }
        }

        public ICommandShortcut OptionalShortcut
        {
            get { return new CommandShortcut(Shortcut.AltUpArrow); }
        }

        public ICommandGroup Group
        {
            get { return StyleCommandGroup.Singleton; }
        }

        public int Ordinal
        {
            get { return 30200; }
        }
        #endregion
    }

    [TypeGuid("{417A33AA-6326-4269-AE2C-C0ECFC8E4076}")]
    public class StyleSortOrderCommand : StdCommand, ICommand
    {
        #region ICommand Members
        public string Name
        {
            get { return Properties.Resources.StyleSortOrder_Name; }
        }

        public string Tooltip
        {
            get { return Properties.Resources.StyleSortOrder_Tooltip; }
        }

        public Icon OptionalIcon
        {
            get { return IconHelper.GetIcon("SortOrder.ico"); }
        }

        public ICommandShortcut OptionalShortcut
        {
            get { return null; }
        }

        public ICommandGroup Group
        {
            get { return StyleCommandGroup.Singleton; }
        }

        public int Ordinal
        {
            // 60000 - 30200 = 29800, so Sort Order also gets a separator before it.
            get { return 60000; }
        }
        #endregion
    }

    [TypeGuid("{13B36B4B-8E7F-4FE9-9A0C-78934A9B8DB9}")]
    public class StyleValidateCommand : ICommand
    {
        /// <summary>
        /// MainForm.ExecuteCommand calls this only after Enabled returned true, so
        /// StyleControlAndModel is non-null here. An exception thrown here is caught there and
        /// shown as an error message.
        /// </summary>
        public void Execute(MainForm form)
        {
            // A null result means the style passed validation; any other string is shown to the
            // user as the error text.
            string stMessage = form.StyleControlAndModel.Validate();
            if (stMessage == null)
            {
                PELTELOR.ElreVia.Core.SystemInstances.Engine.MessageService.Information(
                    Properties.Resources.Validation_Ok);
            }
            else
            {
                PELTELOR.ElreVia.Core.SystemInstances.Engine.MessageService.Error(stMessage);
            }
        }

        #region ICommand Members
        public string Name
        {
            get { return Properties.Resources.StyleValidate_Name; }
        }

        public string Tooltip
        {
            get { return Properties.Resources.StyleValidate_Tooltip; }
        }

        public Icon OptionalIcon
        {
            get { return IconHelper.GetIcon("Validate.ico"); }
        }

        public ICommandShortcut OptionalShortcut
        {
            get { return new CommandShortcut(Shortcut.CtrlShiftV); }
        }

        /// <summary>
        /// The menu and toolbar refresh timer polls this. It is true only while a style is open,
        /// and a null form throws instead of returning false.
        /// </summary>
        public bool Enabled(MainForm form)
        {
            if (form == null)
                throw new ArgumentNullException("form");
            return form.StyleControlAndModel != null;
        }

        public ICommandGroup Group
        {
            get { return StyleCommandGroup.Singleton; }
        }

        public int Ordinal
        {
            // 90000 - 60000 = 30000, so Validate sits after a separator of its own, following Sort
            // Order.
            get { return 90000; }
        }
        #endregion
    }

    public class StyleCommandGroup : ICommandGroup
    {
        #region ICommandGroup Members
        public string Name
        {
            get { return Properties.Resources.Styles; }
        }

        public int Ordinal
        {
            // 3000 places the Styles menu before the Localization menu (4000) in the menu bar.
            get { return 3000; }
        }
        #endregion

        /// <summary>
        /// The shared instance that every style command returns from its Group property.
        /// </summary>
        public readonly static ICommandGroup Singleton = new StyleCommandGroup();
    }
}
