/*
 * Menu and batch command that imports objects from a PLCopen XML file into the primary project.
 * CreateBatchArguments asks for the file, and ExecuteBatch parses it with PLCopenXMLImportService.
 * An ImportDialog then lets the user choose the objects and the target. The import runs as an
 * abortable lengthy operation whose progress and name conflicts are handled by a
 * PLCopenXMLImportReporter. Parse and import failures become one error message that names the
 * file.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Xml.Schema;
using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Controls.Common;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.PLCopenXML.Properties;
using System.Runtime.InteropServices;

namespace PELTELOR.ElreVia.PLCopenXML
{
	[TypeGuid("{9D207F52-78C1-4325-9E6A-1BA7CEF5C42A}")]
    [AssociatedOnlineHelpTopic("core.plcopenxml.objects.chm::/import_plcopenxml.htm")]
	public class ImportPLCopenXMLCommand : IStandardCommand
	{
        /// <summary>
        /// Blocks the thread until a new message is queued, so the wait loop in ExecuteBatch does
        /// not spin the CPU.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "WaitMessage", SetLastError = true)]
        private static extern bool WaitMessage();

        private static readonly string[]
            BATCH_COMMAND = new string[] { "plcopenxml", "import" };

        private static readonly Guid
            GUID_OBJECTCOMMANDCATEGORY = new Guid("{02ABB186-7154-49dd-9B61-6357AC0D60EE}");

        /// <summary>
        /// True while the modeless ImportDialog is open. Enabled reads it so the command cannot be
        /// started again from inside the message loop.
        /// </summary>
        private bool _bDialogOpen = false;

        /// <summary>
        /// Gathers the single file path that ExecuteBatch requires. Returns null when the user
        /// cancels, and stores the dialog state only on OK.
        /// </summary>
        public string[] CreateBatchArguments()
        {
            using (var dialog = new OpenFileDialog())
            {
                dialog.Title = Resources.OpenFileDialogTitle;
                dialog.DefaultExt = "xml";
                dialog.Filter = Resources.OpenFileDialogFilter;
                var guid = new Guid("{049774E2-09EE-4566-89B0-335759D5961E}");
                FileDialogHelper.RestoreState(dialog, guid);
                if (dialog.ShowDialog(SystemInstances.FrameForm) != DialogResult.OK)
                    return null;
                FileDialogHelper.StoreState(dialog, guid);

                return new string[] { dialog.FileName };
            }
        }

        public void AddedToUI() { }
        public void RemovedFromUI() { }

        public Guid Category
        {
            get { return GUID_OBJECTCOMMANDCATEGORY; }
        }

        public string Name
        {
            get { return Properties.Resources.ImportPLCopenXMLCommand_Name; }
        }

        public string Description
        {
            get { return Properties.Resources.ImportPLCopenXMLCommand_Description; }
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
                return SystemInstances.Engine.Projects.PrimaryProject != null
                    && !_bDialogOpen;
            }
        }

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

            // Exactly one argument, the path of the file to import, is accepted.
            if (arguments.Length < 1)
                throw new BatchTooFewArgumentsException(BatchCommand, arguments.Length, 1);

            if (arguments.Length > 1)
                throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 1);

            // The file is opened outside the try, so a missing or unreadable file throws to the
            // caller instead of being reported as an invalid file.
            using (Stream stream = File.OpenRead(arguments[0]))
            {
                try
                {
                    var plcOpenService = new PLCopenXMLImportService();
                    var setting = plcOpenService.CreateImportSettings();
                    setting.ImportContentHeader = false;
                    setting.ImportFolderStructure = OptionsHelper.ImportFolderStructure;

                    // The file is parsed before any dialog is created. A schema error thrown here
                    // reaches the catch below together with its position.
                    var file = plcOpenService.Open(stream);
                    var dialog = new ImportDialog();
                    dialog.Initialize(file);
                    // A modeless Show plus the loop below replaces ShowDialog. Messages are pumped
                    // and idle handlers are raised by hand until the dialog sets OK or Cancel; any
                    // other result, including None, keeps the loop waiting.
                    dialog.Show(SystemInstances.FrameForm);
                    _bDialogOpen = true;

                    DialogResult result;
                    while (true)
                    {
                        WaitMessage();
                        Application.DoEvents();
                        Application.RaiseIdle(EventArgs.Empty);
                        result = dialog.DialogResult;
                        if (result == DialogResult.OK || result == DialogResult.Cancel)
                            break;
                    }

                    // The target is read before closing: Mono clears a closed tree view's selection.
                    Guid targetObjectGuid = dialog.SelectedTargetObjectGuid;
                    dialog.Close();
                    if (result != DialogResult.OK)
                        return;

                    // The progress total is the number of selected objects. The reporter reports
                    // progress for each added, replaced or skipped object and reads Aborting
                    // through this callback.
                    var callback = SystemInstances.Engine.StartLengthyOperation();
                    try
                    {
                        // An abort surfaces as OperationCanceledException, which ends the import
                        // without an error message. Finish runs in every case.
                        callback.Abortable = true;
                        callback.NextTask(Resources.ImportingObjects_Task, dialog.GetSelectedObjects().Count,
                            Resources.ImportingObjects_Unit);
                        var reporter = new PLCopenXMLImportReporter(callback);
                        plcOpenService.Import(SystemInstances.Engine.Projects.PrimaryProject.Handle,
                            targetObjectGuid, file, dialog.GetSelectedObjects(), setting, reporter);
                    }
                    catch (OperationCanceledException)
                    { }
                    finally
                    {
                        callback.Finish();
                    }

                    return;
                }
                catch (Exception ex)
                {
                    string stFile = arguments[0];
                    XmlSchemaException ex2 = ex as XmlSchemaException;
                    if (ex2 != null && ex2.LineNumber != 0)
                    {
                        stFile += String.Format(
                            " ({0}, {1})", ex2.LineNumber, ex2.LinePosition);
                    }

                    string stMessage = String.Format(
                        Resources.ImportError_InvalidFile2, stFile, ex.Message);
                    SystemInstances.Engine.MessageService.Error(stMessage);
                }
                finally
                {
                    // The flag is reset on every exit path, including the early return on Cancel,
                    // so Enabled becomes true again.
                    _bDialogOpen = false;
                }
            }
        }
    }
}
