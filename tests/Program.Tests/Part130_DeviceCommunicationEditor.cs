/*
 * Tests of the communication pages of the device editor, reached as the frame opens a device's
 * default editor view. The constructor starts the platform, imports the test device description,
 * creates a primary project in a fresh temporary folder, swaps the engine's message service for a
 * recorder so tests can assert on errors, and leaves a single registered gateway; Dispose undoes
 * these steps. Most tests add a device named PLC, point its communication settings at that gateway
 * with address "0001", open the editor in a shown main frame, and reach private fields and methods
 * by reflection. The Fake proxy answers interface calls for tests that need no real device.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.DeviceCommunicationEditor;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.OnlineManager;
using Xunit;

namespace Program.Tests
{
    // Part 130 DeviceCommunicationEditor: the communication pages of the device editor, opened as a double
    // click on a device opens them (the frame's default editor view of the device, the stand-in device
    // editor with the pages of the part's factory), against the stand-in device of stubs/native/GWClient.c.
    public class Part130_DeviceCommunicationEditor : IDisposable
    {
        /// <summary>
        /// Command GUID that AddPlc runs to add the device.
        /// </summary>
        private static readonly Guid GUID_ADDDEVICE = new Guid("{B3FFC7BE-394A-4e9c-8E85-2FE445849EF6}");

        /// <summary>
        /// The "N" format gives the GUID's 32 hex digits without hyphens, so each test instance
        /// gets a folder of its own; Dispose deletes it with all it holds.
        /// </summary>
        private readonly string _stFolder = Path.Combine(Path.GetTempPath(), "p130_" + Guid.NewGuid().ToString("N"));
        private IProject _project;
        private readonly MessageRecorder _messages = new MessageRecorder();
        /// <summary>
        /// Kept so that Dispose can put the engine's own message service back.
        /// </summary>
        private readonly IMessageService _originalMessages;
        private readonly IGateway _gateway;
        /// <summary>
        /// Set only by Open; stays null for tests that never open the editor, which Dispose checks.
        /// </summary>
        private MainFrame _frame;

        public Part130_DeviceCommunicationEditor()
        {
            Platform.Start();
            Directory.CreateDirectory(_stFolder);
            // The device description is imported before the project is created, so the add-device
            // command in AddPlc can use it.
            IDeviceRepository repository = (IDeviceRepository)SystemInstances.Get(typeof(IDeviceRepository).FullName);
            repository.ImportDevice(Path.Combine(Platform.BinFolder, "Data", "Devices", "TestPlc.devdesc.xml"), null);
            _project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "Com", ProjectAttributes.Primary);
            _originalMessages = SystemInstances.Engine.MessageService;
            ((IEngine2)SystemInstances.Engine).SetMessageService(_messages);
            // Only this gateway, so the page's wizard scans it.
            foreach (IGateway gateway in SystemInstances.OnlineMgr.GetGateways())
                SystemInstances.OnlineMgr.RemoveGateway(gateway.GatewayGuid);
            // The first driver with its default parameters creates the one gateway that the
            // scanning tests expect to find.
            IGatewayDriver driver = SystemInstances.OnlineMgr.GetGatewayDrivers()[0];
            _gateway = SystemInstances.OnlineMgr.AddGateway("Gateway-130", driver.DriverGuid, driver.CreateParams());
        }

        public void Dispose()
        {
            if (_frame != null)
            {
                // The engine's frame reference is cleared before the frame is disposed, so the
                // engine is not left pointing at a disposed frame.
                SystemInstances.Engine.Frame = null;
                _frame.Dispose();
            }
            ((IEngine2)SystemInstances.Engine).SetMessageService(_originalMessages);
            // Closes every open project, which includes the projects that TaskProject tests put
            // into _project.
            foreach (IProject project in SystemInstances.Engine.Projects.Projects)
                project.Close();
            SystemInstances.OnlineMgr.RemoveGateway(_gateway.GatewayGuid);
            Directory.Delete(_stFolder, true);
        }

        private Guid AddPlc()
        {
            ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(GUID_ADDDEVICE,
                _project.Handle.ToString(), Guid.Empty.ToString(), "-1", "4096", "1000 0001", "1.0.0.0", "PLC");
            // The command takes all its arguments as strings, the last being the name; Single
            // fails unless the project then holds exactly one object with the name PLC.
            return SystemInstances.ObjectMgr.GetAllObjects(_project.Handle, "PLC").Single();
        }

        /// <summary>Opens the device's default editor in a shown main window.</summary>
        private DeviceCommunicationEditor Open(Guid device)
        {
            _frame = new MainFrame();
            // The frame is made the engine's frame before it opens the view, and the view is
            // opened with an empty GUID for the editor to use.
            SystemInstances.Engine.Frame = _frame;
            _frame.Show();
            DeviceEditorView view = Assert.IsType<DeviceEditorView>(_frame.OpenEditorView(SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Handle, device), Guid.Empty, null));
            // A done condition that is always false makes this a fixed wait of about 300 ms that
            // keeps pumping messages, so the view finishes setting up its pages.
            Pump(() => false, 300);
            // IsType both checks and casts; a different editor type fails the test here.
            return Assert.IsType<DeviceCommunicationEditor>(view.CommunicationEditor);
        }

        /// <summary>
        /// Runs DoEvents and sleeps 20 ms per round until done holds or the time has passed; a
        /// timeout returns silently, so callers assert afterwards. With 300 ms that is at most
        /// about 15 rounds.
        /// </summary>
        private static void Pump(Func<bool> done, int nMilliseconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < nMilliseconds)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        private IDeviceObject Device(Guid guid)
        {
            // Reads the stored object, so values written through an editor show only once they are
            // saved.
            return (IDeviceObject)SystemInstances.ObjectMgr.GetObjectToRead(_project.Handle, guid).Object;
        }

        /// <summary>An object of an interface whose calls the handler answers (by method name).</summary>
        internal class Fake : RealProxy
        {
            /// <summary>
            /// Answers each call by method name and arguments; property reads arrive under their
            /// accessor names, such as get_Name.
            /// </summary>
            private readonly Func<string, object[], object> _handler;

            private Fake(Type type, Func<string, object[], object> handler) : base(type) { _handler = handler; }

            public static T Of<T>(Func<string, object[], object> handler)
            {
                // The transparent proxy implements T and passes every call to Invoke.
                return (T)new Fake(typeof(T), handler).GetTransparentProxy();
            }

            public override IMessage Invoke(IMessage msg)
            {
                IMethodCallMessage call = (IMethodCallMessage)msg;
                object result = _handler(call.MethodName, call.Args);
                Type returnType = ((MethodInfo)call.MethodBase).ReturnType;
                // A null answer for a value-type result is replaced by that type's default (0,
                // false, first enum value), so handlers may answer null for anything; void is
                // excluded because it has no instance.
                if (result == null && returnType.IsValueType && returnType != typeof(void))
                    result = Activator.CreateInstance(returnType);
                // The call's own arguments go back unchanged as its out and ref values.
                return new ReturnMessage(result, call.Args, call.ArgCount, call.LogicalCallContext, call);
            }
        }

        [Fact]
        public void ApplicationsPageListsTheApplicationOnTheDeviceAndRemovesIt()
        {
            Guid plc = AddPlc();
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Handle, plc);
            ((IDeviceObject)mo.Object).CommunicationSettings.Gateway = _gateway.GatewayGuid;
            ((IDeviceObject)mo.Object).CommunicationSettings.Address = _gateway.Driver.CreateDeviceAddress("0001");
            // The device's settings are changed on a modifiable copy and take effect only when
            // SetObject stores it.
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            // The stand-in device keeps what earlier tests downloaded; the page starts from a device without applications.
            ApplicationsPage page = Open(plc).ApplicationsPage;
            // Looked up among public and non-public members, so the test works whichever
            // visibility RefreshList has.
            MethodInfo refresh = typeof(ApplicationsPage).GetMethod("RefreshList", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            refresh.Invoke(page, null);
            // Clears applications left on the device by earlier tests before one is created, so
            // the list below holds exactly one.
            page.RemoveAllApplications();
            OnlineDevice device = CreateApplicationOnDevice(plc);

            PropertyInfo existing = typeof(ApplicationsPage).GetProperty("ExistingApplications", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            refresh.Invoke(page, null);
            Assert.Equal(new[] { "Application" }, (string[])existing.GetValue(page, null));

            page.RemoveAllApplications();
            refresh.Invoke(page, null);
            // The page's own list is empty, and the device, read directly below, holds none
            // either.
            Assert.Empty((string[])existing.GetValue(page, null));
            device.Connect();
            Assert.Empty(((IOnlineDevice3)device).ReadApplicationList());
            device.Disconnect();
        }

        /// <summary>An application on the device, as a download creates it.</summary>
        private static OnlineDevice CreateApplicationOnDevice(Guid plc)
        {
            // Reuses the online device that the manager already holds for this PLC, or creates
            // one.
            OnlineDevice device = (OnlineDevice)(SystemInstances.OnlineMgr.GetOnlineDevice(plc) ?? SystemInstances.OnlineMgr.CreateOnlineDevice(plc));
            device.Connect();
            // The service carries one data tag with the name "Application" in ASCII, padded with
            // fill byte 0 to its alignment; the log test later finds the record of this creation.
            ITaggedServiceWriter create = device.CreateService(2, 3);
            IDataNodeWriter name = create.AddComplexTag(0x81).AddDataTag(16, ContentAlignment.Align42);
            name.Write("Application", System.Text.Encoding.ASCII);
            name.AlignWithFillByte(0);
            device.ExecuteService(create);
            device.Disconnect();
            return device;
        }

        /// <summary>Remove All of the Applications page runs its command by GUID, as the page does; the command is shown
        /// in no menu, and runs all the same.</summary>
        [Fact]
        public void ApplicationsPageRemoveAllRunsItsCommandThatNoMenuShows()
        {
            Guid plc = AddPlc();
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Handle, plc);
            ((IDeviceObject)mo.Object).CommunicationSettings.Gateway = _gateway.GatewayGuid;
            ((IDeviceObject)mo.Object).CommunicationSettings.Address = _gateway.Driver.CreateDeviceAddress("0001");
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            ApplicationsPage page = Open(plc).ApplicationsPage;
            Control tab = page;
            // Walks up the parents to the TabPage that holds the page and makes it the selected
            // tab, so the Applications page is in front when the command runs.
            while (!(tab is TabPage))
                tab = tab.Parent;
            ((TabControl)tab.Parent).SelectedTab = (TabPage)tab;
            OnlineDevice device = CreateApplicationOnDevice(plc);
            // The list is refreshed after the application was created, so the page knows of it
            // before Remove All runs.
            typeof(ApplicationsPage).GetMethod("RefreshList", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(page, null);

            ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteStandardCommand(new Guid("{F6818F3A-4BB9-43E5-98B9-F122EE191717}"), false);

            device.Connect();
            // The device itself no longer lists any application, so the command ran without any
            // menu item.
            Assert.Empty(((IOnlineDevice3)device).ReadApplicationList());
            device.Disconnect();
        }

        [Fact]
        public void LogPageButtonsWithNoTextShowTheirImages()
        {
            // Update, Export, Import and Clear are buttons of an image only; the toggles (Update, Warnings, ...) toggle.
            BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
            // The Log page is the editor's private _loggerEntries field.
            object page = typeof(DeviceCommunicationEditor).GetField("_loggerEntries", flags).GetValue(Open(AddPlc()));
            Control toolBar = (Control)typeof(LoggerPage).GetField("_toolBar", flags).GetValue(page);
            // Only the ToolStripButtons of the toolbar's single ToolStrip are checked.
            ToolStripButton[] buttons = toolBar.Controls.OfType<ToolStrip>().Single().Items.OfType<ToolStripButton>().ToArray();
            Assert.Equal(4, buttons.Count(b => string.IsNullOrEmpty(b.Text)));
            // An image counts as shown when some pixel of its top-left 16x16 block is not fully
            // transparent: n from 0 to 255 gives x = n % 16 and y = n / 16, so n = 37 tests pixel
            // (5, 2). GetPixel throws for a smaller image.
            Assert.All(buttons.Where(b => string.IsNullOrEmpty(b.Text)), b => Assert.True(b.Image != null && Enumerable.Range(0, 256).Any(n => ((System.Drawing.Bitmap)b.Image).GetPixel(n % 16, n / 16).A > 0)));
            ToolStripButton warnings = buttons.Single(b => b.Text == "Warnings");
            Assert.True(warnings.Checked);
            warnings.PerformClick();
            // One click clears Warnings, which starts checked, so the button toggles.
            Assert.False(warnings.Checked);
        }

        /// <summary>Update of the Log page shown (a toggle: checked, then its action); the rows (text|component|time) once
        /// one starts with the text awaited.</summary>
        private static string[] UpdateLog(DeviceCommunicationEditor editor, string stAwaited)
        {
            BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
            LoggerPage page = (LoggerPage)typeof(DeviceCommunicationEditor).GetField("_loggerEntries", flags).GetValue(editor);
            ((TabControl)page.Parent.Parent).SelectedTab = (TabPage)page.Parent;
            TD.SandBar.ButtonItem update = (TD.SandBar.ButtonItem)typeof(LoggerPage).GetField("_LoggerUpdateButton", flags).GetValue(page);
            update.Checked = true;
            update.PerformClick();
            // Rows are read from the logger model's sentinel node.
            PELTELOR.ElreVia.Controls.Controls.ITreeTableNode rows = ((PELTELOR.ElreVia.Controls.Controls.ITreeTableModel)typeof(LoggerPage).GetField("_loggerModel", flags).GetValue(page)).Sentinel;
            // Each row is built as column 2|column 3|column 1 (text|component|time), so an awaited
            // prefix can take in the text and component.
            Func<string[]> texts = () => Enumerable.Range(0, rows.ChildCount).Select(i => rows.GetChild(i)).Select(n => n.GetValue(2) + "|" + n.GetValue(3) + "|" + n.GetValue(1)).ToArray();
            // Waits up to 5 s; an empty prefix matches any row, so UpdateLog(editor, "") returns
            // as soon as a row appears, or after 5 s if none does.
            Pump(() => texts().Any(r => r.StartsWith(stAwaited)), 5000);
            return texts();
        }

        [Fact]
        public void LogPageUpdateListsWhatTheDeviceRecorded()
        {
            Guid plc = AddPlc();
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Handle, plc);
            ((IDeviceObject)mo.Object).CommunicationSettings.Gateway = _gateway.GatewayGuid;
            ((IDeviceObject)mo.Object).CommunicationSettings.Address = _gateway.Driver.CreateDeviceAddress("0001");
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            CreateApplicationOnDevice(plc);

            DeviceCommunicationEditor editor = Open(plc);
            // The time column must start with today's date in day.month.year form.
            Assert.Contains(UpdateLog(editor, "Application 'Application' created|CmpApp|"), r => r.StartsWith("Application 'Application' created|CmpApp|" + DateTime.Now.ToString("dd.MM.yyy")));
            // The logger list names the logger shown: the device names none besides its standard one.
            BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
            object page = typeof(DeviceCommunicationEditor).GetField("_loggerEntries", flags).GetValue(editor);
            Assert.Equal(new[] { "<Standard logger>" }, ((TD.SandBar.ComboBoxItem)typeof(LoggerPage).GetField("_loggerComboBox", flags).GetValue(page)).Items.Cast<object>().Select(o => o.ToString()));
        }

        /// <summary>Entries that reach the Log page: a marker of the device's log (severity -1) is not listed, one with error
        /// id 14 (the log overflowed) is listed as the overflow row.</summary>
        [Fact]
        public void LogPageSkipsAMarkerAndListsAnOverflow()
        {
            BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
            LoggerPage page = (LoggerPage)typeof(DeviceCommunicationEditor).GetField("_loggerEntries", flags).GetValue(Open(AddPlc()));
            ((TabControl)page.Parent.Parent).SelectedTab = (TabPage)page.Parent;
            object model = typeof(LoggerPage).GetField("_loggerModel", flags).GetValue(page);
            // Each marker answers the severity -1 and the given error id; every other call gets
            // null or a default value.
            Func<uint, ILoggerEntries> marker = id => Fake.Of<ILoggerEntries>((m, a) => m == "GetSeverity" ? (object)(LogSeverity)(-1) : m == "get_ErrorID" ? (object)id : null);
            PELTELOR.ElreVia.Controls.Controls.ITreeTableNode rows = ((PELTELOR.ElreVia.Controls.Controls.ITreeTableModel)model).Sentinel;
            // The row count before the entries arrive, to compare against.
            int nRows = rows.ChildCount;

            // The event arguments are built by reflection with two entries, ids 5 and 14.
            object args = Activator.CreateInstance(model.GetType().Assembly.GetType("PELTELOR.ElreVia.DeviceCommunicationEditor.EntriesAddedEventArgs"), new List<ILoggerEntries> { marker(5), marker(14) });
            // The model's handler is called directly with a null sender, as if the logger had
            // reported these entries.
            model.GetType().GetMethod("OnLoggerEntryAdded", flags).Invoke(model, new object[] { null, args });

            // Exactly one row more: the entry with id 5 is dropped and the one with id 14 becomes
            // the overflow row.
            Assert.Equal(nRows + 1, rows.ChildCount);
        }

        /// <summary>Update of a new device's Log page (no address yet), then the device chosen by Scan Network on the simple
        /// page (which stores the device), then Update again lists the log.</summary>
        [Fact]
        public void LogPageUpdateAfterTheScanNetworkChoiceListsTheLog()
        {
            Guid plc = AddPlc();
            DeviceCommunicationEditor editor = Open(plc);
            // The first Update runs while the device still has no gateway or address.
            UpdateLog(editor, "");
            BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
            ((TabControl)editor.SimpleComPage.Parent.Parent).SelectedTab = (TabPage)editor.SimpleComPage.Parent;
            ((Control)typeof(SimpleComPage).GetField("_comboPlcs", flags).GetValue(editor.SimpleComPage)).Text = "[0001]";
            typeof(SimpleComPage).GetMethod("SetActivePath", flags).Invoke(editor.SimpleComPage, null);

            // The second Update now reaches the device, whose log holds a Login row from
            // CmpDevice.
            Assert.Contains(UpdateLog(editor, "Login|CmpDevice|"), r => r.StartsWith("Login|CmpDevice|"));
        }

        [Fact]
        public void FilesPageDownloadsAFileThatIsListedAndUploadsItBackEqual()
        {
            Guid plc = AddPlc();
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Handle, plc);
            ((IDeviceObject)mo.Object).CommunicationSettings.Gateway = _gateway.GatewayGuid;
            ((IDeviceObject)mo.Object).CommunicationSettings.Address = _gateway.Driver.CreateDeviceAddress("0001");
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            OnlineDevice device = (OnlineDevice)(SystemInstances.OnlineMgr.GetOnlineDevice(plc) ?? SystemInstances.OnlineMgr.CreateOnlineDevice(plc));
            // The random generator is seeded with 130, so the 3000 bytes are the same on every
            // run.
            byte[] content = new byte[3000];
            new Random(130).NextBytes(content);
            string stHostFile = Path.Combine(_stFolder, "data.bin"), stBack = Path.Combine(_stFolder, "back.bin");
            File.WriteAllBytes(stHostFile, content);

            // The page's transfers, as its download and upload buttons run them on the connected device.
            UpDownloadPage page = Open(plc).UpDownloadPage;
            // The connected online device is set into the page's private field, as the page's
            // buttons would use it.
            typeof(UpDownloadPage).GetField("_onlineDevice", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(page, device);
            BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
            // The lengthy operation started here is finished in the finally block even if an
            // assertion fails.
            IProgressCallback cb = SystemInstances.Engine.StartLengthyOperation();
            device.Connect();
            try
            {
                // Arguments: host file, target folder "" (the root), no folder listing, progress
                // callback, false. On failure the message shows the errors the recorder collected.
                Assert.True((bool)typeof(UpDownloadPage).GetMethod("DownloadFileToRT", flags).Invoke(page, new object[] { stHostFile, "", null, cb, false }), string.Join("; ", _messages.Errors));
                IDirInfo[] infos = (IDirInfo[])typeof(UpDownloadPage).GetMethod("GetDirectoryInfosRT", flags).Invoke(page, new object[] { "", cb });
                // The listing must show data.bin with Flag 0.
                Assert.Contains(infos, info => info.Name == "data.bin" && info.Flag == 0);
                Assert.True((bool)typeof(UpDownloadPage).GetMethod("UploadFileFromRT", flags).Invoke(page, new object[] { stBack, "data.bin", cb, false }), string.Join("; ", _messages.Errors));
                IDirectoryFunctionService dirSrv = device.CreateDirFunctionService();
                // The downloaded file is deleted so it is not left on the device for later tests;
                // the listing below confirms it is gone.
                dirSrv.EndDeleteFile(dirSrv.BeginDeleteFile(null, null, "data.bin"));
                Assert.DoesNotContain((IDirInfo[])typeof(UpDownloadPage).GetMethod("GetDirectoryInfosRT", flags).Invoke(page, new object[] { "", cb }), info => info.Name == "data.bin");
            }
            finally
            {
                cb.Finish();
                device.Disconnect();
            }
            // Compared after the disconnect: the uploaded copy must match the original byte for
            // byte.
            Assert.Equal(content, File.ReadAllBytes(stBack));
        }

        /// <summary>Download of a host file that the controller's folder already holds asks first; Cancel (the answer of
        /// the test's messages) leaves the controller's file as it is.</summary>
        [Fact]
        public void FilesPageDownloadOfAFileTheControllerFolderHoldsAsksFirst()
        {
            string stHostFile = Path.Combine(_stFolder, "data.bin");
            File.WriteAllText(stHostFile, "x");
            bool bDownloaded = false;
            // A one-entry listing of the controller folder holding data.bin, passed to the
            // download so the page finds the clash itself.
            IDirInfo[] folder = { Fake.Of<IDirInfo>((m, a) => m == "get_Name" ? "data.bin" : null) };
            IProgressCallback cb = SystemInstances.Engine.StartLengthyOperation();
            using (UpDownloadPage page = new UpDownloadPage())
            {
                // The fake device notes whether CreateFileDownload was ever called; |= keeps true
                // once it was.
                typeof(UpDownloadPage).GetField("_onlineDevice", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(page, Fake.Of<IOnlineDevice3>((m, a) => { bDownloaded |= m == "CreateFileDownload"; return null; }));
                try
                {
                    // The download reports true, yet the Cancel answer means no file transfer was
                    // created, as the check of bDownloaded below shows.
                    Assert.True((bool)typeof(UpDownloadPage).GetMethod("DownloadFileToRT", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(page, new object[] { stHostFile, "plc", folder, cb, true }));
                }
                finally
                {
                    cb.Finish();
                }
            }
            Assert.False(bDownloaded);
        }

        /// <summary>Renaming a folder in the controller's list, on a device whose file service cannot rename, shows why.</summary>
        [Fact]
        public void FilesPageFolderRenameTheDeviceCannotDoShowsTheError()
        {
            // Every call on this service answers null or a default value, so nothing it does
            // succeeds.
            IDirectoryFunctionService service = Fake.Of<IDirectoryFunctionService>((m, a) => null);
            RuntimeRFSModel model = new RuntimeRFSModel(new PELTELOR.ElreVia.Controls.Controls.TreeTableView());
            // The model gets a fake device whose only answer is the failing directory service.
            typeof(RuntimeRFSModel).GetField("_online", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(model, Fake.Of<IOnlineDevice3>((m, a) => m == "CreateDirFunctionService" ? service : null));
            PELTELOR.ElreVia.Controls.Controls.ITreeTableNode folder = (PELTELOR.ElreVia.Controls.Controls.ITreeTableNode)Activator.CreateInstance(
                typeof(RuntimeRFSModel).Assembly.GetType("PELTELOR.ElreVia.DeviceCommunicationEditor.DirectoryNodeRT"), "old", model);

            // Setting the label of cell 0 to a new name asks the model to rename the folder on the
            // device.
            folder.SetValue(0, new PELTELOR.ElreVia.Controls.Controls.IconLabelTreeTableViewCellData(null, "new"));

            // Exactly one error is recorded for the rename that failed.
            Assert.Single(_messages.Errors);
        }

        /// <summary>A file of the computer's list whose name is edited in place (a new name, Enter) is renamed.</summary>
        [Fact]
        public void FilesPageHostFileRenamedInTheListIsRenamed()
        {
            UpDownloadPage page = Open(AddPlc()).UpDownloadPage;
            BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
            File.WriteAllText(Path.Combine(_stFolder, "old.txt"), "x");
            ((HostFSOModel)typeof(UpDownloadPage).GetField("_modelHost", flags).GetValue(page)).CurrentFolder = _stFolder;
            PELTELOR.ElreVia.Controls.Controls.TreeTableView view = (PELTELOR.ElreVia.Controls.Controls.TreeTableView)typeof(UpDownloadPage).GetField("_hostTreeTableView", flags).GetValue(page);
            PELTELOR.ElreVia.Controls.Controls.TreeTableViewNode row = view.Nodes.Single(n => n.CellValues[0].ToString() == "old.txt");

            // BeginEdit places a TextBox inside the view, found below as its only TextBox; EndEdit
            // then ends the edit with the text typed.
            row.BeginEdit(0);
            view.Controls.OfType<TextBox>().Single().Text = "new.txt";
            row.EndEdit(0, false);

            Assert.True(File.Exists(Path.Combine(_stFolder, "new.txt")), string.Join("; ", _messages.Errors));
        }

        /// <summary>A controller file, and a folder, whose name is edited in place in the device's list are renamed.</summary>
        [Fact]
        public void FilesPageControllerFileAndFolderRenamedInTheListAreRenamed()
        {
            Guid plc = AddPlc();
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Handle, plc);
            ((IDeviceObject)mo.Object).CommunicationSettings.Gateway = _gateway.GatewayGuid;
            ((IDeviceObject)mo.Object).CommunicationSettings.Address = _gateway.Driver.CreateDeviceAddress("0001");
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            OnlineDevice device = (OnlineDevice)(SystemInstances.OnlineMgr.GetOnlineDevice(plc) ?? SystemInstances.OnlineMgr.CreateOnlineDevice(plc));
            string stHostFile = Path.Combine(_stFolder, "a83.txt");
            File.WriteAllText(stHostFile, "x");
            UpDownloadPage page = Open(plc).UpDownloadPage;
            BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
            typeof(UpDownloadPage).GetField("_onlineDevice", flags).SetValue(page, device);
            RuntimeRFSModel model = (RuntimeRFSModel)typeof(UpDownloadPage).GetField("_modelRuntime", flags).GetValue(page);
            PELTELOR.ElreVia.Controls.Controls.TreeTableView view = (PELTELOR.ElreVia.Controls.Controls.TreeTableView)typeof(UpDownloadPage).GetField("_runtimeTreeTableView", flags).GetValue(page);
            IProgressCallback cb = SystemInstances.Engine.StartLengthyOperation();
            device.Connect();
            try
            {
                // The same host file is downloaded to the root and into folder "d", so there is a
                // file and a folder to rename.
                Assert.True((bool)typeof(UpDownloadPage).GetMethod("DownloadFileToRT", flags).Invoke(page, new object[] { stHostFile, "", null, cb, false }));
                Assert.True((bool)typeof(UpDownloadPage).GetMethod("DownloadFileToRT", flags).Invoke(page, new object[] { stHostFile, "d", null, cb, false }));
                // The file a83.txt becomes b88.txt, then folder d becomes e; the list is refilled
                // before each rename so its rows show the current names.
                foreach (string[] names in new[] { new[] { "a83.txt", "b88.txt" }, new[] { "d", "e" } })
                {
                    model.RefillSync(device, "");
                    PELTELOR.ElreVia.Controls.Controls.TreeTableViewNode row = view.Nodes.Single(n => n.CellValues[0].ToString() == names[0]);
                    row.BeginEdit(0);
                    view.Controls.OfType<TextBox>().Single().Text = names[1];
                    row.EndEdit(0, false);
                }
                string[] listed = ((IDirInfo[])typeof(UpDownloadPage).GetMethod("GetDirectoryInfosRT", flags).Invoke(page, new object[] { "", cb })).Select(info => info.Name).ToArray();
                // Assert.Subset checks that the second set, the new names, is contained in the
                // first, the listing.
                Assert.Subset(new HashSet<string>(listed), new HashSet<string> { "b88.txt", "e" });
                Assert.DoesNotContain("a83.txt", listed);
                Assert.DoesNotContain("d", listed);
            }
            finally
            {
                IDirectoryFunctionService dirSrv = device.CreateDirFunctionService();
                // Cleanup tries every name the test may have left, old and new, and ignores
                // failures for names that are not there, so no files remain on the device for
                // later tests.
                foreach (string stFile in new[] { "a83.txt", "b88.txt", "d/a83.txt", "e/a83.txt" })
                    try { dirSrv.EndDeleteFile(dirSrv.BeginDeleteFile(null, null, stFile)); } catch (Exception) { }
                cb.Finish();
                device.Disconnect();
            }
            Assert.Empty(_messages.Errors);
        }

        [Fact]
        public void FilesPageNewHostFolderWhoseNameIsTakenShowsTheErrorAndStaysOpen()
        {
            UpDownloadPage page = Open(AddPlc()).UpDownloadPage;
            HostFSOModel host = (HostFSOModel)typeof(UpDownloadPage).GetField("_modelHost", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page);
            host.CurrentFolder = _stFolder;
            // A file named "taken" blocks a new folder of that name.
            File.WriteAllText(Path.Combine(_stFolder, "taken"), "x");

            using (DirectoryHostForm form = new DirectoryHostForm(host))
            {
                form.Show();
                ((TextBox)typeof(DirectoryHostForm).GetField("_directoryNameTxt", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form)).Text = "taken";
                ((Button)typeof(DirectoryHostForm).GetField("_DirOK", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form)).PerformClick();

                Assert.Single(_messages.Errors);
                // After the error the dialog is still shown, so the user can enter another name.
                Assert.True(form.Visible);
            }
        }

        [Fact]
        public void FilesPageListsTheRuntimeFolderThatTheDeviceAnswersLate()
        {
            IDirInfo entry = Fake.Of<IDirInfo>((m, a) => m == "get_Name" ? "data.bin" : null);
            IDirectoryFunctionService service = Fake.Of<IDirectoryFunctionService>((m, a) =>
            {
                // Begin returns a Task holding the caller's state (a[1]); when it runs, its
                // continuation calls the caller's callback (a[0]) on a worker thread.
                if (m == "BeginGetDirectoryInfos")
                {
                    // The device's answer arrives on a worker thread and takes a moment to read.
                    Task task = new Task(state => { }, a[1]);
                    task.ContinueWith(t => ((AsyncCallback)a[0])(t));
                    task.Start();
                    return task;
                }
                if (m == "EndGetDirectoryInfo")
                {
                    // End waits 500 ms before answering, so a result is only correct if the model
                    // waits for End rather than returning when the callback fires.
                    Thread.Sleep(500);
                    return new IDirInfo[] { entry };
                }
                return null;
            });
            IOnlineDevice3 online = Fake.Of<IOnlineDevice3>((m, a) => m == "CreateDirFunctionService" ? service : null);
            RuntimeRFSModel model = new RuntimeRFSModel(new PELTELOR.ElreVia.Controls.Controls.TreeTableView());

            // The sync method is called with null as its first argument, the fake device and the
            // root folder; it must return the late entry.
            IDirInfo[] infos = (IDirInfo[])typeof(RuntimeRFSModel).GetMethod("GetDirectoryEntriesSync", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(model, new object[] { null, online, "" });

            Assert.Equal(new[] { entry }, infos);
        }

        [Fact]
        public void PlcShellCommandTheDeviceDoesNotKnowEndsWithAnError()
        {
            Guid plc = AddPlc();
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Handle, plc);
            ((IDeviceObject)mo.Object).CommunicationSettings.Gateway = _gateway.GatewayGuid;
            ((IDeviceObject)mo.Object).CommunicationSettings.Address = _gateway.Driver.CreateDeviceAddress("0001");
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            IOnlineDevice9 device = (IOnlineDevice9)(SystemInstances.OnlineMgr.GetOnlineDevice(plc) ?? SystemInstances.OnlineMgr.CreateOnlineDevice(plc));
            device.Connect();
            try
            {
                // As the PLC Shell page runs a command (it waits until the command ends): the stand-in device has no shell.
                IPLCShellServiceHandler shell = device.CreatePLCShellServiceHandler();
                // The state passed is the shell handler itself, and "?" is the command.
                IAsyncResult result = shell.BeginExecuteShellCommand(null, shell, "?");

                // The operation must complete within 5 s, with or without an error.
                Assert.True(result.AsyncWaitHandle.WaitOne(5000));
                // End rethrows the failure of the operation; its message names the missing
                // service.
                Assert.Equal("The device does not know the PLC shell service.", Assert.ThrowsAny<Exception>(() => shell.EndExecuteShellCommand(result)).Message);
            }
            finally
            {
                device.Disconnect();
            }
        }

        /// <summary>Device > Rename Active Device... of the communication page runs the rename command with the arguments
        /// that the command asks for (the new name; none where no communication page is in front).</summary>
        [Fact]
        public void RenameActiveDeviceRunsTheCommandWithTheArgumentsItAsksFor()
        {
            Guid rename = new Guid("{A101E9EA-181F-4f34-B417-59E36089BF09}");
            // With no communication page in front, the command's batch arguments are a single
            // empty string.
            string[] arguments = ((ICommandManager3)SystemInstances.Engine.CommandManager).CreateStandardCommandBatchArguments(rename, false);

            Assert.Equal(new[] { string.Empty }, arguments);
            ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(rename, arguments);
        }

        [Fact]
        public void UsersPageDownloadKeepsTheUserOnTheDeviceForTheNextUpload()
        {
            Guid plc = AddPlc();
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Handle, plc);
            ((IDeviceObject)mo.Object).CommunicationSettings.Gateway = _gateway.GatewayGuid;
            ((IDeviceObject)mo.Object).CommunicationSettings.Address = _gateway.Driver.CreateDeviceAddress("0001");
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            IOnlineDevice5 device = (IOnlineDevice5)(SystemInstances.OnlineMgr.GetOnlineDevice(plc) ?? SystemInstances.OnlineMgr.CreateOnlineDevice(plc));
            device.Connect();
            try
            {
                // As the Users page uploads, adds a user and downloads.
                IDeviceUserManagement users = device.CreateUserManagement();
                users.Upload();
                // A user with a password is added to the uploaded list, which Download then writes
                // to the device.
                users.UserList.Add("Anna").SetPassword("secret");
                users.Download();

                // A second user management object uploads from the device, so matching hashes and
                // flags show the first download was kept there.
                IDeviceUserManagement again = device.CreateUserManagement();
                again.Upload();
                Assert.Equal(users.UserList["Anna"].PasswordHash, again.UserList["Anna"].PasswordHash);
                Assert.Equal(users.UserList.Flags, again.UserList.Flags);
            }
            finally
            {
                device.Disconnect();
            }
        }

        /// <summary>Users and Groups > Groups > Add…: the name of the new group can be typed.</summary>
        [Fact]
        public void UsersPageAddGroupLetsTheNameOfTheNewGroupBeTyped()
        {
            Guid plc = AddPlc();
            if (SystemInstances.OnlineMgr.GetOnlineDevice(plc) == null)
                SystemInstances.OnlineMgr.CreateOnlineDevice(plc);
            UserManagementPage page = Open(plc).UserManagementPage;
            // Waits up to 3 s until the page has loaded its user management into _userMgmt.
            Pump(() => TaskEditorFrame.Field<IDeviceUserManagement>(page, "_userMgmt") != null, 3000);
            bool bReadOnly = true;

            // The dialog callback records whether the name box is read-only and closes the dialog;
            // the action runs the Add handler of the groups button.
            TaskEditorFrame.WithDialog("AddEditGroupDialog", dialog => { bReadOnly = TaskEditorFrame.Field<TextBox>(dialog, "_nameTextBox").ReadOnly; dialog.Close(); },
                () => typeof(UserManagementPage).GetMethod("_addGroupButton_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(page, new object[] { null, EventArgs.Empty }));

            Assert.False(bReadOnly);
        }

        /// <summary>Users and Groups: groups kept in the project that are members of each other are listed.</summary>
        [Fact]
        public void UsersPageListsGroupsThatAreMembersOfEachOther()
        {
            Guid plc = AddPlc();
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Handle, plc);
            ((IDeviceObject6)mo.Object).UserManagement = "<DeviceUserManagement><UserList><User Name=\"Anna\" PasswordHash=\"\" /></UserList><GroupList>"
                + "<Group Name=\"A\"><UserMember>Anna</UserMember><GroupMember>B</GroupMember></Group><Group Name=\"B\"><GroupMember>A</GroupMember></Group>"
                + "</GroupList></DeviceUserManagement>";
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            if (SystemInstances.OnlineMgr.GetOnlineDevice(plc) == null)
                SystemInstances.OnlineMgr.CreateOnlineDevice(plc);
            UserManagementPage page = Open(plc).UserManagementPage;
            Pump(() => TaskEditorFrame.Field<IDeviceUserManagement>(page, "_userMgmt") != null, 3000);

            // Both groups are listed once each, and the user once, despite the cycle between the
            // groups.
            Assert.Equal(2, TaskEditorFrame.Field<PELTELOR.ElreVia.Controls.Controls.TreeTableView>(page, "_groupsView").Nodes.Count);
            Assert.Equal(1, TaskEditorFrame.Field<PELTELOR.ElreVia.Controls.Controls.TreeTableView>(page, "_usersView").Nodes.Count);
        }

        [Fact]
        public void ClassicCommunicationPageScansListsTheDeviceAndSetsItAsTheActivePath()
        {
            Guid plc = AddPlc();
            // The user's choice of the classic page, as its option stores it.
            PropertyInfo classic = typeof(DeviceCommunicationEditor).Assembly.GetType("PELTELOR.ElreVia.DeviceCommunicationEditor.OptionsHelper").GetProperty("UseClassicComPage", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            classic.SetValue(null, true, null);
            try
            {
                DeviceCommunicationEditor editor = Open(plc);
                CommunicationPage page = editor.ClassicComPage;
                Assert.NotNull(page);
                BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
                PropertyInfo selected = typeof(CommunicationPage).GetProperty("SelectedNetworkNode", flags);
                NetworkModel model = (NetworkModel)typeof(CommunicationPage).GetField("_networkModel", flags).GetValue(page);
                // Picks the network node of this test's gateway by its GUID.
                GatewayNetworkNode gateway = Enumerable.Range(0, model.Sentinel.ChildCount).Select(i => model.Sentinel.GetChild(i)).OfType<GatewayNetworkNode>().Single(node => node.Gateway.GatewayGuid == _gateway.GatewayGuid);
                selected.SetValue(page, gateway, null);
                // Takes the ScanNetwork overload without parameters.
                typeof(CommunicationPage).GetMethod("ScanNetwork", flags, null, Type.EmptyTypes, null).Invoke(page, null);
                // Waits up to 5 s until the scan has found at least one device and has finished.
                Pump(() => gateway.ChildCount > 0 && !gateway.NetworkScanInProgress, 5000);

                DeviceNetworkNode device = Assert.IsType<DeviceNetworkNode>(gateway.GetChild(0));
                Assert.Equal("0001", device.DeviceAddress.ToString());
                selected.SetValue(page, device, null);
                // The Set Active Path handler writes the selected device into the editor's device
                // object.
                typeof(CommunicationPage).GetMethod("_setActivePathButton_Click", flags).Invoke(page, new object[] { null, EventArgs.Empty });
                // Written into the editor's device object; the frame saves it.
                ((DeviceEditorView)editor.DeviceEditorFrame).Save(true);
                Assert.Equal(_gateway.GatewayGuid, Device(plc).CommunicationSettings.Gateway);
                Assert.Equal("0001", Device(plc).CommunicationSettings.Address.ToString());
            }
            finally
            {
                classic.SetValue(null, false, null);
            }
        }

        [Fact]
        public void ClassicCommunicationPageSortsTheDevicesAsTheUserChose()
        {
            Guid plc = AddPlc();
            PropertyInfo classic = typeof(DeviceCommunicationEditor).Assembly.GetType("PELTELOR.ElreVia.DeviceCommunicationEditor.OptionsHelper").GetProperty("UseClassicComPage", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            classic.SetValue(null, true, null);
            try
            {
                CommunicationPage page = Open(plc).ClassicComPage;
                BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
                NetworkModel model = (NetworkModel)typeof(CommunicationPage).GetField("_networkModel", flags).GetValue(page);
                GatewayNetworkNode gateway = Enumerable.Range(0, model.Sentinel.ChildCount).Select(i => model.Sentinel.GetChild(i)).OfType<GatewayNetworkNode>().Single(node => node.Gateway.GatewayGuid == _gateway.GatewayGuid);
                // Device "alpha" has address 0002 and "beta" 0001, so name order and address order
                // differ.
                model.AddDevice(gateway, "0002", "alpha");
                model.AddDevice(gateway, "0001", "beta");
                ComboBox sorting = (ComboBox)typeof(CommunicationPage).GetField("_cbSortingOrder", flags).GetValue(page);
                Func<string> order = () => string.Join(",", Enumerable.Range(0, gateway.ChildCount).Select(i => ((DeviceNetworkNode)gateway.GetChild(i)).Name));

                // "Name" sorts by the device names, "None" leaves them in the order of their addresses.
                sorting.SelectedIndex = 1;
                Assert.Equal("alpha,beta", order());
                sorting.SelectedIndex = 0;
                Assert.Equal("beta,alpha", order());
            }
            finally
            {
                classic.SetValue(null, false, null);
            }
        }

        /// <summary>Settings without the newer interface get the classic page (whatever the option), and Pages lists it.</summary>
        [Fact]
        public void EditorOfADeviceWithOlderCommunicationSettingsListsTheClassicPage()
        {
            DeviceCommunicationEditor opened = Open(AddPlc());
            // These settings implement only ICommunicationSettings, and every call on them answers
            // null or a default value.
            ICommunicationSettings settings = Fake.Of<ICommunicationSettings>((m, a) => null);
            DeviceCommunicationEditor editor = new DeviceCommunicationEditor(Fake.Of<IDeviceObject>((m, a) => m == "get_CommunicationSettings" ? settings : null));
            // The editor borrows the frame of the one opened above.
            editor.DeviceEditorFrame = opened.DeviceEditorFrame;

            Assert.NotNull(editor.ClassicComPage);
            // The classic page is created and is the first page listed.
            Assert.Same(editor.ClassicComPage, editor.Pages[0]);
        }

        [Fact]
        public void DeviceChosenInTheScanDialogBecomesTheActivePathOfTheSimplePage()
        {
            Guid plc = AddPlc();
            SimpleComPage page = Open(plc).SimpleComPage;
            BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;

            // Scan Network's dialog scans the gateway; the device chosen shows its properties (in a rich
            // text box whose bold font must outlive the update under Mono, which paints with it).
            using (SelectOnlineDeviceDialog dialog = new SelectOnlineDeviceDialog(Device(plc).DeviceIdentification, _gateway, true))
            {
                dialog.Show();
                NetworkModel model = (NetworkModel)typeof(SelectOnlineDeviceDialog).GetField("_networkModel", flags).GetValue(dialog);
                // The dialog's first network node is the gateway, the only one the constructor
                // left registered.
                GatewayNetworkNode gateway = (GatewayNetworkNode)model.Sentinel.GetChild(0);
                Pump(() => gateway.ChildCount > 0 && !gateway.NetworkScanInProgress, 5000);
                DeviceNetworkNode device = Assert.IsType<DeviceNetworkNode>(gateway.GetChild(0));
                typeof(SelectOnlineDeviceDialog).GetProperty("SelectedNetworkNode", flags).SetValue(dialog, device, null);
                Pump(() => false, 300);
                // The property text begins with the device's name line.
                Assert.StartsWith("Device name:\nvm\n", ((RichTextBox)typeof(SelectOnlineDeviceDialog).GetField("_networkPathRichTextBox", flags).GetValue(dialog)).Text);
            }

            // Its OK puts the device's address, in brackets, as the page's path and sets it.
            ((Control)typeof(SimpleComPage).GetField("_comboPlcs", flags).GetValue(page)).Text = "[0001]";
            typeof(SimpleComPage).GetMethod("SetActivePath", flags).Invoke(page, null);
            Assert.Equal(_gateway.GatewayGuid, Device(plc).CommunicationSettings.Gateway);
            Assert.Equal("0001", Device(plc).CommunicationSettings.Address.ToString());
            Assert.Empty(_messages.Errors);
        }

        [Fact]
        public void DeviceRowClickedInTheScanDialogShowsTheDevice()
        {
            Guid plc = AddPlc();
            Open(plc);
            BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;

            // The list selects the clicked row itself (Mono's mouse down, the Down key): the dialog's refresh, which
            // expands the whole tree, must not make its rows again meanwhile.
            using (SelectOnlineDeviceDialog dialog = new SelectOnlineDeviceDialog(Device(plc).DeviceIdentification, _gateway, true))
            {
                dialog.Show();
                NetworkModel model = (NetworkModel)typeof(SelectOnlineDeviceDialog).GetField("_networkModel", flags).GetValue(dialog);
                GatewayNetworkNode gateway = (GatewayNetworkNode)model.Sentinel.GetChild(0);
                Pump(() => gateway.ChildCount > 0 && !gateway.NetworkScanInProgress, 5000);
                DeviceNetworkNode device = Assert.IsType<DeviceNetworkNode>(gateway.GetChild(0));
                PELTELOR.ElreVia.Controls.Controls.TreeTableView view = (PELTELOR.ElreVia.Controls.Controls.TreeTableView)typeof(SelectOnlineDeviceDialog).GetField("_networkPathTreeTableView", flags).GetValue(dialog);
                ListView list = (ListView)view.GetType().GetField("_listView", flags).GetValue(view);
                // Selects the list item whose tag maps to the scanned device's model node, as a
                // click on that row would.
                list.Items.Cast<ListViewItem>().Single(i => view.GetModelNode((PELTELOR.ElreVia.Controls.Controls.TreeTableViewNode)i.Tag) == device).Selected = true;
                Pump(() => false, 300);
                Assert.StartsWith("Device name:\nvm\n", ((RichTextBox)typeof(SelectOnlineDeviceDialog).GetField("_networkPathRichTextBox", flags).GetValue(dialog)).Text);
            }
        }

        /// <summary>Gateway configuration: a forced shared memory address up to 255, as its numeric editor offers, is valid.</summary>
        [Fact]
        public void SharedMemoryDriverTakesAForcedAddressItsEditorOffers()
        {
            PELTELOR.ElreVia.DeviceCommunicationEditor.GatewayConfig.ShmDrv driver = new PELTELOR.ElreVia.DeviceCommunicationEditor.GatewayConfig.ShmDrv();
            driver.ForcedAddress = "200";

            // The indexer returns the validation message for a property; an empty string means
            // 200, within 0 to 255, is accepted.
            Assert.Equal(string.Empty, driver["ForcedAddress"]);
        }

        [Fact]
        public void PlcSettingsPageKeepsUpdateIoWhileInStopInTheDevice()
        {
            Guid plc = AddPlc();
            PLCOptionsPage page = Open(plc).PlcOptionsPage;
            CheckBox updateIo = (CheckBox)typeof(PLCOptionsPage).GetField("_ckbUpdateIO", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page);

            updateIo.Checked = true;

            // Ticking the box alone writes the value to the device object's driver info; no save
            // is called.
            Assert.True(((IDriverInfo4)((IDeviceObject2)Device(plc)).DriverInfo).UpdateIOsInStop);
        }

        [Fact]
        public void PlcSettingsPageOffersTheTaskOfTheApplicationAsBusCycleTask()
        {
            using (TaskProject tasks = new TaskProject())
            {
                // TaskProject brings its own project with a PLC, and _project now refers to it.
                _project = tasks.Project;
                tasks.Add(TaskProject.TaskConfigFactory, tasks.Application, "Task Configuration");
                PLCOptionsPage page = Open(SystemInstances.ObjectMgr.GetAllObjects(_project.Handle, "PLC").Single()).PlcOptionsPage;
                ComboBox busCycle = (ComboBox)typeof(PLCOptionsPage).GetField("_cbBusCycle", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page);

                // The task "Task" is offered among the bus cycle choices.
                Assert.Contains("Task", busCycle.Items.Cast<object>().Select(item => item.ToString()));
            }
        }

        /// <summary>A task added while the device editor is open is offered at once (not only after the editor is opened again).</summary>
        [Fact]
        public void PlcSettingsPageOffersATaskAddedWhileTheEditorIsOpen()
        {
            using (TaskProject tasks = new TaskProject())
            {
                _project = tasks.Project;
                PLCOptionsPage page = Open(SystemInstances.ObjectMgr.GetAllObjects(_project.Handle, "PLC").Single()).PlcOptionsPage;
                ComboBox busCycle = (ComboBox)typeof(PLCOptionsPage).GetField("_cbBusCycle", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page);

                // The task configuration is added only after the page is already open.
                tasks.Add(TaskProject.TaskConfigFactory, tasks.Application, "Task Configuration");

                Assert.Contains("Task", busCycle.Items.Cast<object>().Select(item => item.ToString()));
            }
        }

        [Fact]
        public void PlcSettingsPageShowsAlwaysUpdateVariablesTickedWhenReloaded()
        {
            PLCOptionsPage page = Open(AddPlc()).PlcOptionsPage;
            CheckBox updateAll = (CheckBox)typeof(PLCOptionsPage).GetField("_ckbUpdateAll", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page);

            updateAll.Checked = true;
            // Read back from the device, as the editor opened again shows it.
            page.Reload();

            // The box is still ticked after Reload read the setting back.
            Assert.True(updateAll.Checked);
        }

        [Fact]
        public void AddDeviceDialogGivesTheModeChosenInItsList()
        {
            using (AddDeviceForm form = new AddDeviceForm(null))
            {
                ComboBox modes = (ComboBox)typeof(AddDeviceForm).GetField("_boxAssignment", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);

                // Entry 3 of the mode list maps to TcpIp.
                modes.SelectedIndex = 3;

                Assert.Equal(DeviceTrackingMode.TcpIp, form.TrackingMode);
            }
        }
    }
}
