/*
 * Exercises the online manager that the platform hands out as a system instance: its gateways,
 * services of its online devices, and the device navigator that follows it. The constructor starts
 * the platform, makes a temp folder unique to the instance, and takes the shared online manager.
 * xUnit builds a fresh instance for each test, so each test has its own folder. Gateways added
 * here get a "Part153 " name prefix. Dispose uses that prefix to remove them, then closes every
 * open project, detaches and disposes a main frame if a test made one, and deletes the folder.
 * Several tests log in through a helper of another test class and check script output gathered
 * from the message storage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.NavigatorControl;
using PELTELOR.ElreVia.OnlineManager;
using Xunit;
using Fake = Program.Tests.Part130_DeviceCommunicationEditor.Fake;

namespace Program.Tests
{
    /// <summary>
    /// Part 153, the online manager, as system instance IOnlineManager: the gateways it keeps in its
    /// options (found by guid and name, added, removed), and the device navigator of part 068, which
    /// follows the online manager's events and asks it for the online devices of the project's devices.
    /// </summary>
    public class Part153_OnlineManager : IDisposable
    {
        private static readonly Guid GUID_ADDDEVICE = new Guid("{B3FFC7BE-394A-4e9c-8E85-2FE445849EF6}");
        private static readonly Guid GUID_VIEWDEVICES = new Guid("{954125EC-3A22-4054-84FB-10609B9F1F5C}");

        /// <summary>
        /// A fresh guid gives each test instance its own folder; Dispose deletes it recursively,
        /// files included.
        /// </summary>
        private readonly string _stFolder = Path.Combine(Path.GetTempPath(), "Part153_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The process-wide manager. The test at the first fact shows that added gateways live on
        /// in the options, so every test's gateways have to be removed again.
        /// </summary>
        private readonly IOnlineManager _mgr;
        /// <summary>
        /// Set only by the devices-view test. Dispose clears the engine's reference to it before
        /// disposing it.
        /// </summary>
        private MainFrame _frame;

        public Part153_OnlineManager()
        {
            // Runs before the online manager is read from SystemInstances in the next lines.
            Platform.Start();
            Directory.CreateDirectory(_stFolder);
            _mgr = SystemInstances.OnlineMgr;
        }

        public void Dispose()
        {
            // Only gateways named with the prefix that AddLocalGateway uses are removed, which
            // leaves gateways of other test classes alone. RemoveGateway is reached through the
            // OnlineManager class.
            foreach (IGateway gateway in _mgr.GetGateways().Where(g => g.Name.StartsWith("Part153 ")))
                ((OnlineManager)_mgr).RemoveGateway(gateway.GatewayGuid);
            // Projects that a test left open are closed here, so the next test starts with none.
            foreach (IProject project in SystemInstances.Engine.Projects.Projects)
                project.Close();
            if (_frame != null)
            {
                // The engine stops pointing at the frame before the frame is disposed.
                SystemInstances.Engine.Frame = null;
                _frame.Dispose();
            }
            Directory.Delete(_stFolder, true);
        }

        /// <summary>A gateway of this machine (parameter 2 is its address), added through the online manager.</summary>
        private IGateway AddLocalGateway(string stName)
        {
            // Fresh parameters each call. Parameter 2, the address, is the only one set.
            IGatewayParams parameters = _mgr.CreateGatewayParams();
            parameters[2] = "localhost";
            // A new guid on each call, so repeated calls add distinct gateways. The prefix ties
            // them to the cleanup in Dispose.
            return _mgr.AddGateway("Part153 " + stName, Guid.NewGuid(), parameters);
        }

        [Fact]
        public void GatewayAddedIsFoundByItsGuidAndKeptInTheOptions()
        {
            // Later casts in this class rely on the manager being the OnlineManager class itself.
            Assert.IsType<OnlineManager>(_mgr);
            IGateway added = AddLocalGateway("Local");

            IGateway found = _mgr.GetGateway(added.GatewayGuid);
            Assert.Equal("Part153 Local", found.Name);

            // Another online manager reads the gateways from the options.
            OnlineManager other = new OnlineManager();
            // A second, freshly built manager can only find the gateway if AddGateway stored it in
            // the options. It comes back as a GatewayWrapper that carries the driver parameters
            // set by AddLocalGateway.
            GatewayWrapper kept = Assert.IsType<GatewayWrapper>(other.GetGateway(added.GatewayGuid));
            Assert.Equal("Part153 Local", kept.Name);
            Assert.Equal("localhost", kept.DriverParameters[2]);

            ((OnlineManager)_mgr).RemoveGateway(added.GatewayGuid);
            // After removal, neither the live manager nor a new one finds the gateway, so the
            // removal also updated the options.
            Assert.Null(_mgr.GetGateway(added.GatewayGuid));
            Assert.Null(new OnlineManager().GetGateway(added.GatewayGuid));
        }

        [Fact]
        public void GatewayIsFoundByItsExactNameAndNeverByTheEmptyGuid()
        {
            IGateway added = AddLocalGateway("Named");
            OnlineManager mgr = (OnlineManager)_mgr;

            // The lookup by name is exact and case-sensitive: the lowercase spelling finds
            // nothing.
            Assert.Equal(added.GatewayGuid, mgr.GetGateway("Part153 Named").GatewayGuid);
            Assert.Null(mgr.GetGateway("part153 named"));
            // A null name and the empty guid both give null rather than an exception.
            Assert.Null(mgr.GetGateway((string)null));
            Assert.Null(_mgr.GetGateway(Guid.Empty));
        }

        [Fact]
        public void GatewayGuidIsUsedOnce()
        {
            IGateway added = AddLocalGateway("Once");
            // The four-argument overload is given the guid that is already taken, plus a new
            // second guid. It throws ArgumentException.
            Assert.Throws<ArgumentException>(() => ((OnlineManager)_mgr).AddGateway("Part153 Twice", added.GatewayGuid, Guid.NewGuid(), _mgr.CreateGatewayParams()));
            // Nothing is stored under the new name either, so the guid check comes before anything
            // is kept.
            Assert.DoesNotContain(_mgr.GetGateways(), g => g.Name == "Part153 Twice");
        }

        [Fact]
        public void GatewayParametersAreEqualWithTheSameValuesInAnyOrder()
        {
            // Both objects get the same keys and values, including a null value, but assigned in
            // opposite order.
            IGatewayParams first = _mgr.CreateGatewayParams();
            first[1] = "a";
            first[2] = null;
            IGatewayParams second = _mgr.CreateGatewayParams();
            second[2] = null;
            second[1] = "a";
            // Equality compares the values by key, not the order of assignment.
            Assert.True(((GatewayParams)first).Equals(second));

            second[1] = "b";
            // One changed value is enough to break equality.
            Assert.False(((GatewayParams)first).Equals(second));
        }

        [Fact]
        public void AVariableOfAnApplicationWithAVisualizationIsReadWithItsInitialValueAndABreakpointHalts()
        {
            string stVisu = Path.Combine(_stFolder, "visu");
            // Installs a visual element profile named Part153V into a folder of its own. The
            // finally block uninstalls it, using the returned source.
            PELTELOR.ElreVia.VisualElemRepository.IRepositorySource elements = Part137_VisualEditor.Elements.Install(stVisu, "Part153V", "VisuFbElemSimple");
            IGateway gateway = null;
            System.Collections.Generic.List<string> texts = new System.Collections.Generic.List<string>();
            // Keeps the text of every message added, so the script's print output can be checked
            // after the project is disposed.
            PELTELOR.ElreVia.Core.Messages.MessageEventHandler handler = (category, message) => texts.Add(message.Text);
            try
            {
                // The profile manager is looked up by its interface's full name and cast to its
                // class, so the active profile can be set.
                PELTELOR.ElreVia.VisualElemRepository.Profiles.VisualProfileManager profiles = (PELTELOR.ElreVia.VisualElemRepository.Profiles.VisualProfileManager)SystemInstances.Get(typeof(PELTELOR.ElreVia.VisualElemRepository.Profiles.IVisualizationProfileManager).FullName);
                using (LanguageObjectProject p = new LanguageObjectProject())
                {
                    // Single throws unless exactly one available profile has this name, which also
                    // confirms that the install took effect.
                    profiles.ActiveProfile = profiles.AvailableProfiles.Single(v => v.Name == "Part153V");
                    // The visualization (with its manager) comes before PLC_PRG, whose k then lies after the visualization's data.
                    IObjectFactory factory = (IObjectFactory)ComponentManager.Singleton.CreateInstance(new Guid("{C351E8A2-C063-47de-A429-EE0BED555955}"));
                    // The new object goes under the application with position -1. The factory is
                    // then told that its object was created.
                    factory.ObjectCreated(p.Project.Handle, SystemInstances.ObjectMgr.AddObject(p.Project.Handle, p.Application, Guid.NewGuid(), factory.Create(), "Visu1", -1));
                    Guid pou = p.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\nk : INT := 5;\nEND_VAR\n");
                    // The implementation is changed on a copy that can be modified, and SetObject
                    // stores it back. The body increments k, which gives the breakpoint a
                    // statement to sit on.
                    IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(p.Project.Handle, pou);
                    ((PELTELOR.ElreVia.STObject.ISTImplementationObject)((PELTELOR.ElreVia.POUObject.IPOUObject)mo.Object).Implementation).TextDocument.Text = "k := k + 1;";
                    SystemInstances.ObjectMgr.SetObject(mo, true, null);
                    // Attached just before login so the handler catches the script's print.
                    SystemInstances.MessageStorage.MessageAdded += handler;
                    // Login runs the script once online. It reads k from the device before the
                    // application is started, so the printed value should be the initial value, 5.
                    gateway = Part061_Breakpoints.Login(p, "print('k=' + str(app.read_value('PLC_PRG.k')))\n");
                    // The download (in several telegrams) gave the device the code and the initial values: a breakpoint on the statement halts.
                    PELTELOR.ElreVia.Breakpoints.IBPManager3 bps = (PELTELOR.ElreVia.Breakpoints.IBPManager3)SystemInstances.Get(typeof(PELTELOR.ElreVia.Breakpoints.IBPManager).FullName);
                    long[] positions;
                    int[] lengths;
                    // Fills the arrays with the positions in the POU where a breakpoint can go.
                    // The first position is used.
                    Assert.True(bps.GetBreakpointPositions(p.Application, p.Project.Handle, pou, out positions, out lengths));
                    PELTELOR.ElreVia.Breakpoints.IBP bp = bps.CreateBreakpoint(p.Application, p.Project.Handle, pou, positions[0], null, null, HitCountCondition.none, -1);
                    Assert.True(bps.SetBreakpoint(bp) && bps.EnableBreakpoint(bp));
                    IOnlineApplication application = SystemInstances.OnlineMgr.GetApplication(p.Application);
                    // With the breakpoint set and enabled, Start runs into it, so the state has to
                    // be Halted.
                    application.Start();
                    Assert.Equal(ApplicationState.Halted, application.ApplicationState);
                    application.Logout();
                }
                // Checked after the project is gone, because texts holds everything printed during
                // login.
                Assert.Contains("k=5", texts);
            }
            finally
            {
                SystemInstances.MessageStorage.MessageAdded -= handler;
                // gateway is still null if Login threw, and then there is nothing to remove.
                if (gateway != null)
                    ((OnlineManager)_mgr).RemoveGateway(gateway.GatewayGuid);
                // The profile is uninstalled even when an assertion failed, so later tests do not
                // see it.
                Part137_VisualEditor.Elements.Uninstall(stVisu, "Part153V", elements);
            }
        }

        [Fact]
        public void DevicesViewShowsThePlcOfTheProject()
        {
            IDeviceRepository repository = (IDeviceRepository)SystemInstances.Get(typeof(IDeviceRepository).FullName);
            // Without the test PLC description, the add device command below finds nothing for
            // type 4096 and id "1000 0001".
            repository.ImportDevice(Path.Combine(Platform.BinFolder, "Data", "Devices", "TestPlc.devdesc.xml"), null);
            // The frame is shown and made the engine's frame, so the view command has a frame to
            // open its view in. Dispose undoes both.
            _frame = new MainFrame();
            SystemInstances.Engine.Frame = _frame;
            _frame.Show();
            IProject project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "Devices", ProjectAttributes.Primary);
            ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(GUID_ADDDEVICE,
                new[] { project.Handle.ToString(), Guid.Empty.ToString(), "-1", "4096", "1000 0001", "1.0.0.0", "PLC" });
            // Single also proves that exactly one object named PLC exists.
            Guid plc = SystemInstances.ObjectMgr.GetAllObjects(project.Handle, "PLC").Single();

            // The view command runs with no arguments and leaves its navigator as the frame's
            // active view.
            SystemInstances.Engine.CommandManager.GetCommand(GUID_VIEWDEVICES).ExecuteBatch(new string[0]);

            INavigatorControl navigator = Assert.IsAssignableFrom<INavigatorControl>(_frame.ActiveView);
            Assert.Contains(plc, navigator.AllSVNodes.Select(n => n.ObjectGuid));
            // GetOnlineDevice is used without a null check, so the test relies on an online device
            // already existing for the PLC. It must not be connected, since nobody logged in.
            Assert.False(_mgr.GetOnlineDevice(plc).IsConnected);
        }

        [Fact]
        public void AGroupsUserMembersKeepTheirNamesAndOrderAndItsOnlyUserCanBeReplaced()
        {
            using (LanguageObjectProject p = new LanguageObjectProject())
            {
                Guid plc = SystemInstances.ObjectMgr.GetAllObjects(p.Project.Handle, "PLC").Single();
                // An existing online device is reused, otherwise one is created. User management
                // comes through IOnlineDevice5.
                IDeviceUserManagement users = ((IOnlineDevice5)(_mgr.GetOnlineDevice(plc) ?? _mgr.CreateOnlineDevice(plc))).CreateUserManagement();
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                // Names are escaped in the XML: "&amp;" in both the attribute and the element text
                // loads as a single "&".
                doc.LoadXml("<DeviceUserManagement><UserList><User Name=\"Tom &amp; Jerry\" /><User Name=\"Anna\" /><User Name=\"Ben\" /></UserList>"
                    + "<GroupList><Group Name=\"Service\" Flags=\"AddMember RemoveMember\"><UserMember>Tom &amp; Jerry</UserMember></Group></GroupList></DeviceUserManagement>");
                users.Load(doc.DocumentElement);
                // The group is found by its name, and its user members come back as a list that
                // can be changed.
                System.Collections.Generic.IList<string> members = users.GroupList["Service"].UserMembers;
                Assert.Equal("Tom & Jerry", members.Single());

                // The only user of a group that is not the administrators' is replaced: the group keeps one.
                members[0] = "Anna";
                // The replacement keeps index 0 and Add appends, so the order is Anna, then Ben.
                members.Add("Ben");
                Assert.Equal(new[] { "Anna", "Ben" }, members.ToArray());
            }
        }

        [Fact]
        public void ADirectoryListingOfADeviceThatIsNotConnectedEndsWithItsError()
        {
            using (LanguageObjectProject p = new LanguageObjectProject())
            {
                Guid plc = SystemInstances.ObjectMgr.GetAllObjects(p.Project.Handle, "PLC").Single();
                // Through IOnlineDevice3 the online device supplies the directory service.
                IOnlineDevice3 device = (IOnlineDevice3)(_mgr.GetOnlineDevice(plc) ?? _mgr.CreateOnlineDevice(plc));
                IDirectoryFunctionService files = device.CreateDirFunctionService();
                // The call is made with no callback, no state, an empty path and true as its last
                // argument.
                IAsyncResult result = files.BeginGetDirectoryInfos(null, null, string.Empty, true);
                // The wait handle signals within 5 s even though the device is not connected.
                Assert.True(result.AsyncWaitHandle.WaitOne(5000));
                // The connection error surfaces only when the result is ended.
                Assert.Throws<DeviceNotConnectedException>(() => files.EndGetDirectoryInfo(result));
            }
        }

        [Fact]
        public void ReplyTagsAreReadToTheEndOfTheirComplexTagAndATruncatedTagIsReported()
        {
            // A header of 16 bytes (content length at its end), then complex tag 129 holding data tags 1 and 2 of 4 bytes each;
            // low byte first, read in the byte order that 029 gives the stand-in device (BigEndian: 153 swaps no bytes).
            byte[] header = { 0x55, 0xCD, 12, 0, 2, 0, 16, 0, 0, 0, 0, 0, 15, 0, 0, 0 };
            byte[] content = { 0x81, 0x01, 12, 1, 4, 1, 0, 0, 0, 2, 4, 2, 0, 0, 0 };
            // The reader is built over the header and content together, in the byte order named
            // above.
            IServiceReader reader = new ServiceReaderFactory().Create(new MemoryStream(header.Concat(content).ToArray()), TargetByteOrder.BigEndian);
            IServiceTagEnumerator tags = reader.GetEnumerator();
            // The first MoveNext lands on the complex tag.
            Assert.True(tags.MoveNext());
            System.Collections.Generic.List<ushort> values = new System.Collections.Generic.List<ushort>();
            // Each tag is read in part: the enumeration still ends at the complex tag's end.
            foreach (IServiceTagReader tag in (IComplexNodeReader)tags.Current)
                values.Add(tag.ReadUShort());
            // Values 1 and 2 show that each child started at its own tag, not where the previous
            // partial read stopped.
            Assert.Equal(new ushort[] { 1, 2 }, values);
            // No second top-level tag follows the complex tag.
            Assert.False(tags.MoveNext());

            // Data tag 1 says 16 bytes of content, but the reply ends after 2.
            header[12] = 4;
            // The header is reused with one byte changed and paired with a shorter content.
            reader = new ServiceReaderFactory().Create(new MemoryStream(header.Concat(new byte[] { 1, 16, 0, 0 }).ToArray()), TargetByteOrder.BigEndian);
            // The overrun is reported by the first MoveNext, as EndOfBufferException.
            Assert.Throws<EndOfBufferException>(() => reader.GetEnumerator().MoveNext());
        }

        /// <summary>A PLC shell command after one that the device ended with an error starts afresh: its first request says
        /// that no block of a reply was received yet.</summary>
        [Fact]
        public void APlcShellCommandAfterOneThatFailedStartsWithNoBlockReceived()
        {
            // The device's every reply: an acknowledge (complex tag 129) holding the reply line "ok" (tag 32), then a tag
            // that no reply has.
            byte[] reply = { 0x55, 0xCD, 12, 0, 2, 0, 16, 0, 0, 0, 0, 0, 9, 0, 0, 0, 0x81, 0x01, 4, 32, 2, (byte)'o', (byte)'k', 1, 0 };
            // Gathers each value written to a data tag that was added with 19 as its first
            // argument, across every service the handler builds.
            List<uint> blocks = new List<uint>();
            // A fake device whose delegate gets the member name and arguments. Members the
            // delegate does not handle return null.
            IOnlineDevice6 device = Fake.Of<IOnlineDevice6>((m, a) =>
            {
                // Each new service is a fake writer. AddDataTag hands out a data writer that
                // records Write calls for tag 19 only.
                if (m == "CreateService")
                    return Fake.Of<ITaggedServiceWriter>((mw, aw) => mw != "AddDataTag" ? null : Fake.Of<IDataNodeWriter>((md, ad) =>
                    {
                        if ((int)aw[0] == 19 && md == "Write")
                            blocks.Add((uint)ad[0]);
                        return null;
                    }));
                if (m == "BeginExecuteService")
                    return Fake.Of<IAsyncResult>((mr, ar) => mr == "get_AsyncState" ? a[2] : mr == "get_CompletedSynchronously" ? (object)true : null);
                // Each EndExecuteService returns a new reader over the same bytes, so both
                // commands get the same reply.
                return m == "EndExecuteService" ? new ServiceReaderFactory().Create(new MemoryStream(reply), TargetByteOrder.BigEndian) : null;
            });
            // The handler class is created by reflection from the OnlineManager assembly, with the
            // fake device as its constructor argument.
            IPLCShellServiceHandler shell = (IPLCShellServiceHandler)Activator.CreateInstance(typeof(OnlineManager).Assembly.GetType("PELTELOR.ElreVia.OnlineManager.PLCShellServiceHandler"), device);

            foreach (string stCommand in new[] { "dir", "dir" })
                Assert.ThrowsAny<Exception>(() => shell.EndExecuteShellCommand(shell.BeginExecuteShellCommand(null, null, stCommand)));
            // Both commands wrote 0 in their first request, so the failure left no block count
            // behind.
            Assert.Equal(new uint[] { 0, 0 }, blocks);
        }

        [Fact]
        public void AForcedBitInTheDevicesListIsFoundByTheBitsAddressOfAnySize()
        {
            ForceList forces = new ForceList();
            // The device lists bit 3 of byte 4 at bit address 35, with a size of 1.
            forces.AddForceItem(new ForceItem(new AbsoluteAddressInfo(1, 35, 255, 1), null, new byte[] { 1 }));
            // The lookup gives byte 4 and bit 3 in separate fields, where the item gave address
            // 35. Since 4 × 8 + 3 = 35, both name the same bit.
            Assert.NotNull(forces.GetForceItem(new AbsoluteAddressInfo(1, 4, 3, 1)));
        }

        /// <summary>A string prepared from a literal with dollars ('US$$R $$$$', US$R $$) is written as the literal says.</summary>
        [Fact]
        public void AStringPreparedFromALiteralWithDollarsIsWrittenAsTheLiteralSays()
        {
            System.Collections.Generic.List<string> texts = new System.Collections.Generic.List<string>();
            PELTELOR.ElreVia.Core.Messages.MessageEventHandler handler = (category, message) => texts.Add(message.Text);
            SystemInstances.MessageStorage.MessageAdded += handler;
            using (LanguageObjectProject p = new LanguageObjectProject())
            {
                // s is a STRING with no initial value.
                p.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\ns : STRING;\nEND_VAR\n");
                // The script prepares the literal, writes it, reads it back, prints it prefixed
                // with "s=", and logs out.
                IGateway gateway = Part061_Breakpoints.Login(p, "app.set_prepared_value('PLC_PRG.s', \"'US$$R $$$$'\")\napp.write_prepared_values()\n"
                    + "print('s=' + app.read_value('PLC_PRG.s'))\napp.logout()\n");
                ((OnlineManager)_mgr).RemoveGateway(gateway.GatewayGuid);
            }
            SystemInstances.MessageStorage.MessageAdded -= handler;
            // read_value gives the value back in literal form, so the printed text has to repeat
            // the quoted literal with its doubled dollars.
            Assert.Contains("s='US$$R $$$$'", texts);
        }

        [Fact]
        public void RightsLoadedWithOnlyAllowedOrOnlyDeniedEntriesOfAGroupAreKept()
        {
            using (LanguageObjectProject p = new LanguageObjectProject())
            {
                Guid plc = SystemInstances.ObjectMgr.GetAllObjects(p.Project.Handle, "PLC").Single();
                // Rights management comes through IOnlineDevice5, from an existing online device
                // or a newly created one.
                IDeviceRightsManagement rights = ((IOnlineDevice5)(_mgr.GetOnlineDevice(plc) ?? _mgr.CreateOnlineDevice(plc))).CreateRightsManagement();
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                doc.LoadXml("<DeviceRightsManagement><Object Name=\"Device\"><Allowed Group=\"Service\" Permissions=\"View Modify\" />"
                    + "<Denied Group=\"Watch\" Permissions=\"Modify\" /></Object></DeviceRightsManagement>");
                // The Permissions attribute lists flag names separated by spaces, and they load as
                // one DevicePermissions combination.
                rights.Load(doc.DocumentElement);
                IDeviceRightsObject device = rights.TopLevelObjects.Single();
                DevicePermissions allowed, denied;
                Assert.True(device.GetPermissions("Service", out allowed, out denied));
                Assert.Equal(DevicePermissions.View | DevicePermissions.Modify, allowed);
                // A group named only under Allowed reports None as denied.
                Assert.Equal(DevicePermissions.None, denied);
                // A group named only under Denied is still found.
                Assert.True(device.GetPermissions("Watch", out allowed, out denied));
                Assert.Equal(DevicePermissions.Modify, denied);
                // Both groups go to the device with a download (which sends the groups that the object lists).
                Assert.Equal(new[] { "Service", "Watch" }, device.GetType().GetProperty("Groups").GetValue(device));
            }
        }
    }
}
