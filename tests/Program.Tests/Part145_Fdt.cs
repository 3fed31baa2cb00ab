/*
 * Tests for the FDT integration: command registration, the DTM editor, going online and offline,
 * parameter upload and download, DTM export and import, the catalogue label override, archive
 * extraction, and the instance check. Each test gets a new fixture. The constructor starts the
 * platform, imports three device descriptions and creates a primary project in a fresh temp
 * folder. Dispose undoes this in order: it disposes DTM instances, detaches and disposes the
 * frame, closes the projects and deletes the folder. Helpers add devices through the add-device
 * command, select a device in the Devices view, run commands only when they are enabled, and read
 * or write single DTM parameters through the integration's parameter XML.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using OEMFDTContainer.Runtime;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.FdtIntegration;
using PELTELOR.ElreVia.NavigatorControl;
using PELTELOR.ElreVia.ProjectArchive;
using Xunit;

namespace Program.Tests
{
    // Part 145 FdtIntegration: the FDT frame on the stand-in FDT container, whose catalogue holds one stand-in DTM
    // (TestDtmDevice names it; TestDtmDeviceUninstalled names a DTM that is not in the catalogue).
    public class Part145_Fdt : IDisposable
    {
        /// <summary>
        /// Command GUIDs looked up through the command manager. Add executes the first one, Select
        /// may execute the second, and the tests run the others against the selected device.
        /// </summary>
        private static readonly Guid GUID_ADDDEVICE = new Guid("{B3FFC7BE-394A-4e9c-8E85-2FE445849EF6}");
        private static readonly Guid GUID_VIEWDEVICES = new Guid("{954125EC-3A22-4054-84FB-10609B9F1F5C}");
        private static readonly Guid GUID_GOONLINE = new Guid("{93426757-3488-4cb2-B0B7-8351451CDC6A}");
        private static readonly Guid GUID_GOOFFLINE = new Guid("{C2B8FB4C-11EC-43a5-8CCB-6639190BCBD2}");
        private static readonly Guid GUID_UPLOAD = new Guid("{F5793D5B-11B2-46aa-9C01-97DFE0FE6FD0}");
        private static readonly Guid GUID_DOWNLOAD = new Guid("{B151F132-57E4-4813-A227-BCB1C76F97EE}");
        private static readonly Guid GUID_CHECKINSTANCES = new Guid("{A976797E-D088-4fe0-9709-D04EF7F68E3F}");

        /// <summary>
        /// Each fixture gets a unique folder, so tests do not share project files; Dispose deletes
        /// it recursively.
        /// </summary>
        private readonly string _stFolder = Path.Combine(Path.GetTempPath(), "p145_" + Guid.NewGuid().ToString("N"));
        private readonly IProject _project;
        /// <summary>
        /// Set only by ShowFrame; while it is null, Dispose has no frame to detach.
        /// </summary>
        private MainFrame _frame;

        public Part145_Fdt()
        {
            Platform.Start();
            Directory.CreateDirectory(_stFolder);
            IDeviceRepository repository = (IDeviceRepository)SystemInstances.Get(typeof(IDeviceRepository).FullName);
            // The descriptions are imported before the project is created, so that Add can name
            // their device types and ids.
            foreach (string stFile in new[] { "TestPlc", "TestDtmDevice", "TestDtmDeviceUninstalled" })
                repository.ImportDevice(Path.Combine(Platform.BinFolder, "Data", "Devices", stFile + ".devdesc.xml"), null);
            _project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "Fdt", ProjectAttributes.Primary);
        }

        public void Dispose()
        {
            // Projects are closed before the folder is deleted.
            DtmInstanceController.DisposeAllDtmInstances();
            if (_frame != null)
            {
                SystemInstances.Engine.Frame = null;
                _frame.Dispose();
            }
            foreach (IProject project in SystemInstances.Engine.Projects.Projects)
                project.Close();
            Directory.Delete(_stFolder, true);
        }

        /// <summary>
        /// Fetched again on every access instead of being cached in the fixture.
        /// </summary>
        private static FdtIntegration Fdt
        {
            get { return FdtHelper.GetFdtIntegration(); }
        }

        private Guid Add(Guid parent, string stType, string stId, string stName)
        {
            ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(GUID_ADDDEVICE,
                _project.Handle.ToString(), parent.ToString(), "-1", stType, stId, "1.0.0.0", stName);
            return SystemInstances.ObjectMgr.GetAllObjects(_project.Handle, stName).Single();
        }

        /// <summary>PLC and under it a device of the stand-in DTM (or of the DTM not catalogued).</summary>
        private Guid AddDtmDevice(string stName, bool bCatalogued)
        {
            // SingleOrDefault gives Guid.Empty when there is no PLC yet. A second call reuses the
            // existing PLC, so both devices end up under the same parent.
            Guid plc = SystemInstances.ObjectMgr.GetAllObjects(_project.Handle, "PLC").SingleOrDefault();
            if (plc == Guid.Empty)
                plc = Add(Guid.Empty, "4096", "1000 0001", "PLC");
            // Type "8200" with id "0000 0145" gives the catalogued DTM (TestDtmDevice); "0000
            // 0146" gives the one missing from the catalogue.
            return Add(plc, "8200", bCatalogued ? "0000 0145" : "0000 0146", stName);
        }

        private void ShowFrame()
        {
            _frame = new MainFrame();
            SystemInstances.Engine.Frame = _frame;
            _frame.Show();
            Application.DoEvents();
        }

        /// <summary>The device selected in the Devices view, as the user picks it before a command of its context menu.</summary>
        private void Select(Guid device)
        {
            // The Devices view is opened only when the active view is not already a navigator.
            if (!(_frame.ActiveView is INavigatorControl))
                SystemInstances.Engine.CommandManager.GetCommand(GUID_VIEWDEVICES).ExecuteBatch(new string[0]);
            INavigatorControl navigator = Assert.IsAssignableFrom<INavigatorControl>(_frame.ActiveView);
            // Replaces the selection with the nodes whose ObjectGuid is the device, which is what
            // the context-menu commands act on.
            navigator.SelectedSVNodes = navigator.AllSVNodes.Where(n => n.ObjectGuid == device).ToArray();
        }

        private static ICommand Command(Guid guid)
        {
            return SystemInstances.Engine.CommandManager.GetCommand(guid);
        }

        private static void Run(Guid guid)
        {
            ICommand command = Command(guid);
            // Fails with the command's name when it is disabled, instead of executing it.
            Assert.True(command.Enabled, command.Name);
            command.ExecuteBatch(command.CreateBatchArguments());
        }

        private string Parameter(Guid device, string stName)
        {
            // Finds the parameter by its name attribute in the DTM's current parameter XML and
            // returns its text.
            return Fdt.GetDtmParameterXml(device).SelectSingleNode("//Parameter[@name='" + stName + "']").InnerText;
        }

        private void SetParameter(Guid device, string stName, string stValue)
        {
            XmlDocument xml = Fdt.GetDtmParameterXml(device);
            xml.SelectSingleNode("//Parameter[@name='" + stName + "']").InnerText = stValue;
            // Read-modify-write: the whole document is fetched, one node is changed and the whole
            // document is written back.
            Fdt.SetDtmParameterXml(device, xml);
        }

        private static IMessage[] FdtMessages()
        {
            return SystemInstances.MessageStorage.GetMessages(FdtMessageCategory.Instance);
        }

        [Fact]
        public void FdtCommandsAreRegisteredInTheirCategory()
        {
            Assert.IsType<FdtIntegration>(SystemInstances.Get(typeof(IFdtIntegration).FullName));
            Assert.Contains(SystemInstances.Engine.CommandManager.Categories, c => c is FdtCommandCategory);
            Type[] types = { typeof(GoOnlineCommand), typeof(GoOfflineCommand), typeof(ParameterUploadCommand), typeof(ParameterDownloadCommand),
                typeof(ChildParameterDownloadCommand), typeof(ParameterCancelTransferCommand), typeof(ImportDtmCommand), typeof(ExportDtmCommand),
                typeof(CheckDtmInstancesCommand), typeof(DtmFunctions), typeof(DtmStandardFunctions), typeof(DtmRootElementDocumentation) };
            // Names are sorted on both sides, so this passes only when the category holds exactly
            // these twelve command types.
            Assert.Equal(types.Select(t => t.Name).OrderBy(n => n),
                SystemInstances.Engine.CommandManager.GetCommands(FdtCommandCategory.Guid).Select(c => c.GetType().Name).OrderBy(n => n));
            // The go-online command is also reachable through the batch path "fdt goonline".
            Assert.IsType<GoOnlineCommand>(SystemInstances.Engine.CommandManager.GetBatchCommand(new[] { "fdt", "goonline" }));
        }

        [Fact]
        public void DeviceWithDtmAttributesOpensInTheDtmEditor()
        {
            Guid device = AddDtmDevice("Sensor", true);
            ShowFrame();
            // Opens the device's editor through its meta object stub; DoEvents then lets the
            // editor build its pages.
            DeviceEditorView view = Assert.IsType<DeviceEditorView>(_frame.OpenEditorView(SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, device), Guid.Empty, null));
            Application.DoEvents();

            DtmEditor editor = Assert.IsType<DtmEditor>(view.ConnectorEditors.Editors.Single());
            DtmMainEditorPage page = Assert.IsType<DtmMainEditorPage>(editor.Pages.Single());
            Assert.Equal("Stand-in Device DTM", page.Controls.Find("_lbDtmName", true).Single().Text);
            Assert.Equal("Offline", page.Controls.Find("_lbState", true).Single().Text);
            // Opening the editor for the user locks exactly one DTM instance and marks it as
            // opened by the user.
            Assert.True(DtmInstanceController.LockedInstances.Single().IsEditorOpenedByUser);
        }

        [Fact]
        public void OnlineUploadDownloadAndOfflineOnTheStandInDtm()
        {
            Guid device = AddDtmDevice("Sensor", true);
            ShowFrame();
            Select(device);
            // Going offline is disabled until the device has been taken online.
            Assert.False(Command(GUID_GOOFFLINE).Enabled);

            Run(GUID_GOONLINE);
            Assert.Equal(DTMStateEnum.DtmStateOnline, Fdt.GetDtmState(_project.Handle, device));
            Assert.Equal("Connected", Fdt.GetDtmStateString(_project.Handle, device));
            Assert.False(Command(GUID_GOONLINE).Enabled);

            // The upload reads the stand-in field device's own values into the DTM, which keeps them with the device.
            Run(GUID_UPLOAD);
            // The field device holds "11", while the DTM's default Gain is "1" (see the import
            // test), so "11" shows that the upload took place.
            Assert.Equal("11", Parameter(device, "Gain"));
            DTMObjectProperty stored = (DTMObjectProperty)SystemInstances.ObjectMgr.GetObjectToRead(_project.Handle, device).GetProperty(FdtConstants.GUID_DTMOBJECTPROPERTY);
            // The uploaded value also ends up in the DTM object property stored with the device,
            // as element text ">11<".
            Assert.Contains(">11<", stored.Data);

            SetParameter(device, "Gain", "7");
            Run(GUID_DOWNLOAD);
            // The download writes "7" to the field device, which is looked up by the DTM id of the
            // device.
            Assert.Equal("7", StandInDtm.GetFieldDevice(Fdt.GetDtmIDFromMetaObject(_project.Handle, device))["Gain"]);

            Run(GUID_GOOFFLINE);
            Assert.Equal(DTMStateEnum.DtmStateOffline, Fdt.GetDtmState(_project.Handle, device));
            Assert.True(Command(GUID_GOONLINE).Enabled);
        }

        [Fact]
        public void ExportedDtmDataImportsEqual()
        {
            Guid device = AddDtmDevice("Sensor", true);
            SetParameter(device, "Offset", "42");
            string stFile = Path.Combine(_stFolder, "Sensor.xml");
            string stExported;
            // Exports while Offset is 42; stExported receives the exported data.
            Assert.True(Fdt.DtmExport(_project.Handle, device, true, stFile, string.Empty, out stExported));

            SetParameter(device, "Offset", "3");
            Guid parent;
            string stImported;
            // The import has to bring Offset back from 3 to 42, and it reports the device's parent
            // through parent.
            Assert.True(Fdt.DtmImport(_project.Handle, device, true, stFile, out parent, out stImported));
            Assert.Equal("42", Parameter(device, "Offset"));
            string stAgain;
            // Exporting again without a file must give the same data as the first export.
            Fdt.DtmExport(_project.Handle, device, true, null, null, out stAgain);
            Assert.Equal(stExported, stAgain);
            Assert.Equal(SystemInstances.ObjectMgr.GetAllObjects(_project.Handle, "PLC").Single(), parent);
        }

        [Fact]
        public void ImportOfAnotherDtmsDataIsRefused()
        {
            Guid device = AddDtmDevice("Sensor", true);
            string stFile = Path.Combine(_stFolder, "Other.xml");
            // The file names a different progId, so it does not belong to this device's DTM.
            File.WriteAllText(stFile, "<DtmExport progId=\"Vendor.Other.1\"><DtmParameters><Parameter name=\"Gain\">5</Parameter></DtmParameters></DtmExport>");
            Guid parent;
            string stResult;
            Assert.False(Fdt.DtmImport(_project.Handle, device, true, stFile, out parent, out stResult));
            // A refused import leaves Gain at its default "1", and the FDT message names the file.
            Assert.Equal("1", Parameter(device, "Gain"));
            Assert.Contains(FdtMessages(), m => m.Text.Contains("Other.xml"));
        }

        [Fact]
        public void DtmFoundByTheScanTakesTheLabelTheIntegrationGives()
        {
            // The handler sets the label that the dialog shows for a DTM found during the
            // catalogue update.
            FdtFoundDtmEventHandler handler = (sender, e) => e.OverrideDisplayLabel = "Sensor DTM";
            Fdt.DtmFoundDuringCatalogUpdate += handler;
            using (InstallDtmDialog dialog = new InstallDtmDialog())
            {
                // Initialize is non-public, so it is invoked by reflection with the current-state
                // DTM catalogue of a new RuntimeFrame.
                typeof(InstallDtmDialog).GetMethod("Initialize", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .Invoke(dialog, new object[] { new RuntimeFrame().GetDTMCatalog(DataAccessModeEnum.CurrentState, null), false });
                // The handler is removed right after Initialize, so only this dialog's scan uses
                // the override.
                Fdt.DtmFoundDuringCatalogUpdate -= handler;
                TreeTableView list = (TreeTableView)dialog.Controls.Find("_listView", true).Single();
                // Column 3 of the first row holds the display label.
                Assert.Equal("Sensor DTM", list.Model.Sentinel.GetChild(0).GetValue(3));
            }
        }

        /// <summary>
        /// Answers Yes to every overwrite prompt and Abort to every error.
        /// </summary>
        private class OverwriteYes : IExtractProjectArchiveNotifyHandler
        {
            public PromptOverwriteResult PromptOverwrite(string stItemOrFile, string stAdditionalText) { return PromptOverwriteResult.Yes; }
            public PromptErrorResult PromptError(string stItemOrFile, string stReason) { return PromptErrorResult.Abort; }
        }

        [Fact]
        public void ArchivedBulkDataThatFailsToUnpackOverTheDevicesOwnIsReportedAsFailed()
        {
            // Extract Archive, Yes to overwrite the device's bulk data, which then fails to unpack: the old data
            // is left moved aside, so the extraction must not count as done.
            string stGuid = Guid.NewGuid().ToString();
            // An existing folder for this GUID makes the item overwrite existing bulk data, and
            // the three bytes cannot unpack as a zip.
            Directory.CreateDirectory(Path.Combine(FdtHelper.GetBulkDataDirectory(), stGuid));
            Assert.False(new FdtProjectArchiveCategory().ExtractArchiveItem(_stFolder, "Sensor." + stGuid + ".zip",
                new MemoryStream(new byte[] { 1, 2, 3 }), new OverwriteYes()));
        }

        [Fact]
        public void CheckDtmInstancesReportsADeviceWhoseDtmIsNotCatalogued()
        {
            Guid sensor = AddDtmDevice("Sensor", true);
            Guid orphan = AddDtmDevice("Orphan", false);
            ShowFrame();
            Select(sensor);
            // Taking Sensor online gives it a live DTM instance that the check can list.
            Run(GUID_GOONLINE);
            Select(orphan);
            Assert.False(Command(GUID_GOONLINE).Enabled);
            // A device whose DTM is not in the catalogue cannot go online, and its state reads
            // "Unknown".
            Assert.Equal("Unknown", Fdt.GetDtmStateString(_project.Handle, orphan));
            // Cleared so that Assert.Single below counts only the report from the instance check.
            SystemInstances.MessageStorage.ClearMessages(FdtMessageCategory.Instance);

            string[] astRows = null;
            // Started before Run, this timer polls every 200 ms for the check's form, reads its
            // rows and closes it while the command is showing it.
            Timer timer = new Timer { Interval = 200 };
            timer.Tick += delegate
            {
                DtmInstanceControlForm form = Application.OpenForms.OfType<DtmInstanceControlForm>().FirstOrDefault();
                if (form == null)
                    return;
                timer.Stop();
                TreeTableView tree = (TreeTableView)form.Controls.Find("_instanceView", true).Single();
                // Reads column 1 of each top-level row of the instance view.
                astRows = Enumerable.Range(0, tree.Model.Sentinel.ChildCount).Select(i => (string)tree.Model.Sentinel.GetChild(i).GetValue(1)).ToArray();
                form.Close();
            };
            timer.Start();
            Run(GUID_CHECKINSTANCES);
            timer.Dispose();

            // Only Sensor is listed; Orphan appears only in the single message, together with its
            // DTM's progId.
            Assert.Equal(new[] { "Sensor" }, astRows);
            IMessage report = Assert.Single(FdtMessages());
            Assert.Contains("Orphan", report.Text);
            Assert.Contains("Vendor.UninstalledDeviceDtm.1", report.Text);
        }
    }
}
