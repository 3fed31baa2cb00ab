/*
 * Declares three localization commands and the menu group they share. Each command supplies only
 * display data: a resource-backed name and tooltip, an optional icon, no shortcut, the shared
 * group and an ordinal. None of them declares an Execute or Enabled of its own. MainForm finds
 * command classes by reflection and sorts them by group ordinal, then by command ordinal, and
 * MenuHelper puts each group under its own top-level menu.
 */
using System.Drawing;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.VisualStyles;

namespace PELTELOR.VisualStylesEditor.Commands
{
    [TypeGuid("{BFA67012-96BB-4FB9-8F26-BD3B80509EAE}")]
    public class LocalizationAddLanguageCommand : StdCommand, ICommand
    {
        #region ICommand Members
        public string Name
        {
            get { return Properties.Resources.LocalizationAddLanguage_Name; }
        }

        public string Tooltip
        {
            get { return Properties.Resources.LocalizationAddLanguage_Tooltip; }
        }

        public Icon OptionalIcon
        {
            // The icon is fetched through IconHelper on every read of this property, and
            // CommandItem reads it while building the menu entry.
            get { return IconHelper.GetIcon("AddLanguageSmall.ico"); }
        }

        public ICommandShortcut OptionalShortcut
        {
            // Null means no keyboard shortcut, so CommandItem leaves the menu entry's Shortcut
            // unset.
            get { return null; }
        }

        public ICommandGroup Group
        {
            get { return LocalizationCommandGroup.Singleton; }
        }

        public int Ordinal
        {
            // Ordinals 100, 200 and 300 keep Add, Remove and Rename in that order. The gaps stay
            // far below the 20000 jump at which MenuHelper inserts a separator, so the three form
            // one block.
            get { return 100; }
        }
        #endregion
    }

    [TypeGuid("{3474D485-F69E-4861-BCC2-347C8EE0EC89}")]
    public class LocalizationRemoveLanguageCommand : StdCommand, ICommand
    {
        #region ICommand Members
        public string Name
        {
            get { return Properties.Resources.LocalizationRemoveLanguage_Name; }
        }

        public string Tooltip
        {
            get { return Properties.Resources.LocalizationRemoveLanguage_Tooltip; }
        }

        public Icon OptionalIcon
        {
            get { return IconHelper.GetIcon("RemoveLanguageSmall.ico"); }
        }

        public ICommandShortcut OptionalShortcut
        {
            get { return null; }
        }

        public ICommandGroup Group
        {
            get { return LocalizationCommandGroup.Singleton; }
        }

        public int Ordinal
        {
            get { return 200; }
        }
        #endregion
    }

    [TypeGuid("{063FF5B3-9AAC-4CFB-A619-24C360877F58}")]
    public class LocalizationRenameLanguageCommand : StdCommand, ICommand
    {
        #region ICommand Members
        public string Name
        {
            get { return Properties.Resources.LocalizationRenameLanguage_Name; }
        }

        public string Tooltip
        {
            get { return Properties.Resources.LocalizationRenameLanguage_Tooltip; }
        }

        public Icon OptionalIcon
        {
            // Rename has no icon, and CommandItem skips the Icon assignment when this is null.
            get { return null; }
        }

        public ICommandShortcut OptionalShortcut
        {
            get { return null; }
        }

        public ICommandGroup Group
        {
            get { return LocalizationCommandGroup.Singleton; }
        }

        public int Ordinal
        {
            get { return 300; }
        }
        #endregion
    }

    public class LocalizationCommandGroup : ICommandGroup
    {
        #region ICommandGroup Members
        public string Name
        {
            get { return Properties.Resources.Localization; }
        }

        public int Ordinal
        {
            // 4000 sorts this group after the Styles group at 3000, so its top-level menu comes
            // after Styles in the menu bar.
            get { return 4000; }
        }
        #endregion

        /// <summary>
        /// Every localization command returns this one instance, but MenuHelper detects a group
        /// change by comparing Name, not by reference.
        /// </summary>
        public readonly static ICommandGroup Singleton = new LocalizationCommandGroup();
    }
}
