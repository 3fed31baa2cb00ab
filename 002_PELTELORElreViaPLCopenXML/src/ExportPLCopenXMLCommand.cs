/*
 * Menu and batch command that exports chosen objects of the primary project to a PLCopen XML file.
 * It takes no batch arguments but still needs the interactive frame. ExportDialog picks the
 * objects and a SaveFileDialog picks the target file. PLCopenXMLExportService then writes the file
 * using settings copied from OptionsHelper. Problems found while exporting go to a
 * PLCopenXMLExportReporter, and any exception that escapes is shown as an error message.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Controls.Common;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.PLCopenXML.Properties;

namespace PELTELOR.ElreVia.PLCopenXML
{
	[TypeGuid("{B1550F09-29A6-4547-B460-F5619F66B82C}")]
    [AssociatedOnlineHelpTopic("core.plcopenxml.objects.chm::/export_plcopenxml.htm")]
	public class ExportPLCopenXMLCommand : IStandardCommand
	{
        private static readonly string[]
            BATCH_COMMAND = new string[] { "plcopenxml", "export" };

        private static readonly Guid
            GUID_OBJECTCOMMANDCATEGORY = new Guid("{02ABB186-7154-49dd-9B61-6357AC0D60EE}");

        /// <summary>
        /// Returns an empty array because ExecuteBatch rejects any argument; all input is gathered
        /// by dialogs when the command runs.
        /// </summary>
        public string[] CreateBatchArguments()
        {
            return new string[0];
        }

        public void AddedToUI() { }
        public void RemovedFromUI() { }

        public Guid Category
        {
            get { return GUID_OBJECTCOMMANDCATEGORY; }
        }

        public string Name
        {
            get { return Properties.Resources.ExportPLCopenXMLCommand_Name; }
        }

        public string Description
        {
            get { return Properties.Resources.ExportPLCopenXMLCommand_Description; }
        }

        public string ToolTipText
        {
            get { return Name; }
        }

        public Icon SmallIcon
        {
            get
            {
                return null;
            }
        }

        public Icon LargeIcon
        {
            get
            {
                return SmallIcon;
            }
        }

        public bool Enabled
        {
            get
            {
                // Export needs a primary project, because ExecuteBatch passes that project's
                // handle to the export service.
                return SystemInstances.Engine.Projects.PrimaryProject != null;
            }
        }

        /// <summary>
        /// The command appears in menus and toolbars but never in a context menu.
        /// </summary>
        public bool IsVisible(bool bContextMenu)
        {
            return !bContextMenu;
        }

        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }

        public void ExecuteBatch(string[] arguments)
        {
            if (arguments == null)
                throw new ArgumentNullException("arguments");

            if (arguments.Length > 0)
                throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 0);

            // Without a frame window the dialogs below cannot be shown, so a non-interactive batch
            // run stops here with an exception.
            if (SystemInstances.Engine.Frame == null)
                throw new BatchInteractiveException(BatchCommand);

            var dialog = new ExportDialog();
            // If the user cancels object selection, the command ends before any file dialog
            // appears.
            if (dialog.ShowDialog(SystemInstances.FrameForm) != DialogResult.OK)
            {
                dialog.Dispose();
                return;
            }

            var saveFileDialog = new SaveFileDialog();
            saveFileDialog.Title = Resources.SaveFileDialogTitle;
            saveFileDialog.DefaultExt = "xml";
            saveFileDialog.Filter = Resources.SaveFileDialogFilter;
            // FileDialogHelper keeps this dialog's state under this key. The state is restored
            // before the dialog is shown and stored only after the user confirms a file.
            var guid = new Guid("{F259D093-6D2A-4418-B5AC-2D31EDA7A945}");
            FileDialogHelper.RestoreState(saveFileDialog, guid);
            if (saveFileDialog.ShowDialog(SystemInstances.FrameForm) != DialogResult.OK)
            {
                saveFileDialog.Dispose();
                dialog.Dispose();
                return;
            }
            FileDialogHelper.StoreState(saveFileDialog, guid);

            try
            {
                var plcOpenService = new PLCopenXMLExportService();
                var setting = plcOpenService.CreateExportSettings();
                setting.ExportDeclarationsAsPlainText = OptionsHelper.ExportDeclarationsAsPlainText;
                setting.ExportFolderStructure = OptionsHelper.ExportFolderStructure;

                // File.Create replaces any existing file of that name. The using block closes the
                // stream whether the export returns or throws.
                using (Stream stream = File.Create(saveFileDialog.FileName))
                {
                    var reporter = new PLCopenXMLExportReporter();

                    plcOpenService.Export(SystemInstances.Engine.Projects.PrimaryProject.Handle,
                        dialog.GetAllObjects(), stream, setting, reporter);
                }
            }
            catch (Exception ex)
            {
                // A failure while creating the file or exporting is shown as an error message
                // instead of being passed to the caller.
                SystemInstances.Engine.MessageService.Error(ex.Message);
            }

            saveFileDialog.Dispose();
            dialog.Dispose();
        }
    }
}
