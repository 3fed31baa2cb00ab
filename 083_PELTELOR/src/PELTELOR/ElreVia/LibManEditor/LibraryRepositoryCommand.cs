/*
 * Offers library installation, and Common.EnableRepositoryDialog chooses its form. When the flag
 * is set, the command opens the library repository dialog. Otherwise it lets the user pick library
 * files and installs each into repository 0, reporting success or the error message per file. Name
 * and Description read the same flag, so the label matches the behaviour. The command takes no
 * batch arguments and needs an interactive frame.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace PELTELOR.ElreVia.LibManEditor
{
    using PELTELOR.ElreVia.Core;
    using PELTELOR.ElreVia.Core.Components;
    using PELTELOR.ElreVia.Core.Commands;
    using PELTELOR.ElreVia.Core.OnlineHelp;
    using PELTELOR.ElreVia.Controls.Common;

    /// <summary>
    /// Command to open the library repository
    /// </summary>
    [TypeGuid("{C748310A-0784-46c2-8475-0439C495869B}")]
    [AssociatedOnlineHelpTopic("core.LibManObject.Installation.chm::/library_repository.htm")]
    public class LibraryRepositoryCommand : IStandardCommand
    {
        #region ICommand Members

        public string[] CreateBatchArguments()
        {
            return new string[0]; // relevant parameters are stored in the layout file, no need for batch arguments
        }

        public string ToolTipText
        {
            get { return Name; }
        }

        /// <summary>
        /// Never shown in context menus; shown in every other menu regardless of the front editor.
        /// </summary>
        public bool IsVisible(bool bContextMenu)
        {
            return !bContextMenu;
        }

        #endregion

        #region IStandardCommand Members

        public Icon LargeIcon
        {
            get
            { return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.LibManEditor.Resources.LibManEditorLarge.ico"); }
        }

        public string Description
        {
            get 
            {
                // The same flag that ExecuteBatch checks, so the text always describes the path
                // that will run.
                if (Common.EnableRepositoryDialog)
                    return Strings.LibraryRepositoryCommand_Description;
                else
                    return Strings.InstallLibraryCommand_Description;
            }
        }

        public string Name
        {
            get 
            {
                if (Common.EnableRepositoryDialog)
                    return Strings.LibraryRepositoryCommand_Name;
                else
                    return Strings.InstallLibraryCommand_Name;
            }
        }

        public bool Enabled
        {
            get { return true; }
        }

        /// <summary>
        /// This category is not LibraryManagerCommandCategory, so this command is grouped apart
        /// from the other library manager commands.
        /// </summary>
        static readonly Guid GUID_INSTALLATIONCOMMANDCATEGORY = new Guid("{5D307819-752A-4ea4-BCAC-D96D23491133}"); // BaseServicesCommandCategory from LibManObject
        public void ExecuteBatch(string[] arguments)
        {
            if (arguments == null)
                throw new ArgumentNullException("arguments");
            // Any argument is rejected; the exception reports the count given against zero
            // expected.
            if (arguments.Length > 0)
                throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 0);
            if (SystemInstances.Engine.Frame == null)
                throw new BatchInteractiveException(BatchCommand);

            if (Common.EnableRepositoryDialog)
            { 
                // The using block disposes the dialog after its state has been stored.
                using (LibraryRepositoryDialog dlgLibraryRepository = new LibraryRepositoryDialog())
                {

                // Fixed key under which the dialog's position is restored before showing and
                // stored after closing.
                Guid guidInstallationDlg = new Guid("{3A03D852-8E71-4D6B-BC3C-05487C184679}");
                DialogHelper.RestoreStateWithPosition(dlgLibraryRepository, guidInstallationDlg);

                // open the Repository Dialog
                dlgLibraryRepository.ShowDialog(SystemInstances.FrameForm);

                DialogHelper.StoreState(dlgLibraryRepository, guidInstallationDlg);
                }
            }
            else
            {
                // The Repository Dialog as Annoyance Control: directly open the OPEN FILE dialog and install the file(s)
                Guid guidSourceFormat;
                // A null array means nothing was chosen and nothing is installed. The out GUID
                // selects the install path used for every chosen file.
                string[] libsToInstall = Common.SelectLibrariesToInstall(SystemInstances.FrameForm, out guidSourceFormat);
                if (libsToInstall != null)
                {
                    // Each file has its own try block, so one failing file does not stop the
                    // others from being installed.
                    foreach (string fileToInstall in libsToInstall)
                    {
                        try
                        {
                            // Tolerate UiLibman.dll before 3.4.4.50 and pass Empty GUID then
                            LibManObject.IManagedLibrary ml;
                            // An empty GUID installs the file directly into repository 0. Any
                            // other GUID goes through ConvertAndInstallLibrary with that source
                            // format.
                            if (guidSourceFormat == Guid.Empty)
                                ml = Common.ManagedLibraryMgr.InstallLibrary(Common.ManagedLibraryMgr.GetRepository(0),
                                                                                           fileToInstall, true);
                            else
                                ml = LibraryUIServices.Singleton.ConvertAndInstallLibrary(SystemInstances.FrameForm,
                                                                                           Common.ManagedLibraryMgr.GetRepository(0),
                                                                                           fileToInstall, guidSourceFormat);
                            if (ml != null) // null result is possible when user cancels the dialog, etc
                                SystemInstances.Engine.MessageService.Information(
                                    string.Format(Strings.LibraryInstalledSuccessfully, ml.DisplayName));
                        }
                        catch (Exception e)
                        {
                            // An exception with an empty message is swallowed without any report.
                            if (!string.IsNullOrEmpty(e.Message))
                                SystemInstances.Engine.MessageService.Error(e.Message);
                        }
                    }
                }
            }
        }

        public void AddedToUI()
        {
        }

        /// <summary>
        /// Loaded through the resource manager by the full embedded resource name, relative to this
        /// command's type.
        /// </summary>
        public Icon SmallIcon
        {
            get 
            { return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.LibManEditor.Resources.LibManEditorSmall.ico"); }
        }

        public void RemovedFromUI()
        {
        }

        public Guid Category
        {
            get 
            {
                return GUID_INSTALLATIONCOMMANDCATEGORY;
            }
        }

        /// <summary>
        /// Returned as the same shared array by BatchCommand.
        /// </summary>
        static readonly string[] BATCH_COMMAND = new[] { "installation", "libraryrepository" };

        public string[] BatchCommand
        {
            get
            {
                return BATCH_COMMAND;
            }
        }

        #endregion
    }
}
