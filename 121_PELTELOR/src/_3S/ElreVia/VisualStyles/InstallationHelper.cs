using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using PELTELOR.ElreVia.VisualStyles.Resources;
using PELTELOR.ElreVia.Controls.Common;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.VisualStyles
{
    internal static class InstallationHelper
    {
        /// <summary>
        /// This methods opens a OpenFileDialog and lets the user select visualization style files from disk that the user intends
        /// to install (xml files with style information and visualization element images). 
        /// The selected files will be installed using <see cref="Repository.InstallVisualizationStyle"/>.
        /// </summary>
        /// <param name="owner">The owner of the dialog</param>
        /// <param name="repository">Repository where the installed style is to be added to</param>
        /// <param name="installedStyleIdents">Out: The installed style idents</param>
        /// <param name="installedRepos">Out: The installed repositories</param>
        /// <returns>True, if styles for installation are selected, otherwise false.</returns>
        public static bool InstallStylesFromFiles(IWin32Window owner, IRepositorySource repository, out IEnumerable<IVisualizationStyleIdentification> installedStyleIdents, out IEnumerable<IRepositorySource> installedRepos)
        {
            // For remembering the last directory
            Guid guidInstallStyleFileDialogPersistanceGuid = new Guid("{5B3338B5-78FA-4336-A434-50B55C2FC418}");

            OpenFileDialog openVisuStyleDialog = new OpenFileDialog();
            openVisuStyleDialog.Multiselect = true;
            openVisuStyleDialog.SupportMultiDottedExtensions = true;
            // SupportMultiDottedExtensions lets the two-part extension "visustyle.xml" be treated
            // as one extension.
            openVisuStyleDialog.DefaultExt = "visustyle.xml";
            openVisuStyleDialog.Title = Strings.InstallStylesDialogTitle;
            openVisuStyleDialog.Filter = Strings.InstallStylesDialogFilter;
            
            // Remember the last path used           
            FileDialogHelper.RestoreState(openVisuStyleDialog, guidInstallStyleFileDialogPersistanceGuid);

            List<IVisualizationStyleIdentification> aInstalledStyleIdents = new List<IVisualizationStyleIdentification>();
            List<IRepositorySource> aInstalledRepos = new List<IRepositorySource>();

            // The folder is stored only after OK, so a cancelled dialog keeps the previously
            // remembered folder.
            if (openVisuStyleDialog.ShowDialog(owner) == DialogResult.OK)
            {
                // Remember the last path used                    
                FileDialogHelper.StoreState(openVisuStyleDialog, guidInstallStyleFileDialogPersistanceGuid);

                StringBuilder sbExceptions = new StringBuilder();

                try
                {
                    if (owner is Control)
                        ((Control)owner).Cursor = Cursors.WaitCursor;

                    // Each file is installed on its own. A failure is recorded with its file name,
                    // and the remaining files are still installed.
                    foreach (string stVisustyleFile in openVisuStyleDialog.FileNames)
                    {
                        try
                        {
                            aInstalledStyleIdents.Add(Repository.Singleton.InstallVisualizationStyle(repository, stVisustyleFile).Identification);
                            // The repository is added once per installed style, so both out lists
                            // have the same length and order.
                            aInstalledRepos.Add(repository);
                        }
                        catch (Exception e)
                        { sbExceptions.AppendLine(string.Format("{0}: {1}", stVisustyleFile, e.Message)); }
                    }
                }
                finally
                {
                    // The cursor is restored even when an exception escapes the loop.
                    if (owner is Control)
                        ((Control)owner).Cursor = Cursors.Default;
                }

                // All failures are shown together in one message after the cursor is reset, with
                // the line count limited by Utilities.LimitNumberOfLines.
                if (sbExceptions.Length > 0)
                    SystemInstances.Engine.MessageService.Error(Utilities.LimitNumberOfLines(sbExceptions));
            }

            openVisuStyleDialog.Dispose();

            // Both out lists are always set, and they are empty when the dialog is cancelled or
            // every install fails. The result is true only when at least one style was installed.
            installedStyleIdents = aInstalledStyleIdents;
            installedRepos = aInstalledRepos;

            return aInstalledStyleIdents.Count > 0;
        }
    }
}
