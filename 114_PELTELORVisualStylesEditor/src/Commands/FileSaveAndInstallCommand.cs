using System;
using System.Diagnostics;

using PELTELOR.VisualStylesEditor.Properties;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.VisualStyles;
using static PELTELOR.VisualStylesEditor.Common;

namespace PELTELOR.VisualStylesEditor.Commands
{
    /// <summary>
    /// Provides a menu / toolbar command for saving and installing the currently open visual style.
    /// </summary>
    [TypeGuid("{8566B2EF-8117-4153-88BD-C51FBA63CEE3}")]
    public class FileSaveAndInstallCommand : ICommand
    {
        /// <summary>
        /// Provides the command name according to ICommand
        /// </summary>
        public String Name
        {
            get
            {
                return Resources.FileSaveAndInstall_Name;
            }
        }

        /// <summary>
        /// Provides the tooltip according to ICommand
        /// </summary>
        public String Tooltip
        {
            get
            {
                return Resources.FileSaveAndInstall_Tooltip;
            }
        }

        /// <summary>
        /// Provides an option icon according to ICommand
        /// </summary>
        public System.Drawing.Icon OptionalIcon
        {
            get
            {
                return IconHelper.GetIcon ("FileSaveAndInstall.ico");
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
        /// Tells whether this command is currently enabled. VisualStylesEditor's "SaveAndInstall"-command is enabled when
        /// the content of a style has been visualized.
        /// </summary>
        public bool Enabled (MainForm form)
        {
            if (form == null)
                throw new ArgumentNullException ("form"); 

            // Keeps the command disabled whenever Execute's assertion would fail.
            return form.StyleControlAndModel != null;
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
                return 30300;
            }
        }

        /// <summary>
        /// Provides the command handling in case, the command is activated (from the menu or the tool bar).
        /// </summary>
        /// <param name="form"></param>
        public void Execute (MainForm form)
        {
            if (form == null)
                throw new ArgumentNullException ("form");
            Debug.Assert (form.StyleControlAndModel != null, "form.StyleControlAndModel != null");

            // Installing uses the style's file path, so it runs only after Save reports success; a
            // failed or refused save installs nothing.
            if (form.StyleControlAndModel.Save())
            {
                IRepositorySource source = GetSystemRepository ();

                // Thrown after the save has already happened, so the style stays saved even though
                // nothing is installed.
                if (source == null)
                    throw new Exception (Resources.SystemReposNotFound);

                // Uses Path as it stands after the save.
                StylesRepository.InstallVisualizationStyle (source, form.StyleControlAndModel.Path);
            }
        }
        
        /// <summary>
        /// Helper to get the system repository source.
        /// </summary>
        /// <returns></returns>
        IRepositorySource GetSystemRepository()
        {
            // The first internal source in the order StylesRepository.Sources yields is taken.
            foreach (IRepositorySource source in StylesRepository.Sources)
            {
                if (source.Internal)
                    return source;
            }
            // Null when no source is internal; Execute turns this into an exception.
            return null;
        }
    }
}
