/*
 * Drives the breakpoint, stepping and online-monitoring features end to end through a fresh
 * EditorFrame per test, which Dispose tears down. The tests fill dialogs and views, then check
 * them by reading their private fields through Field. Tests that go online first call Login, which
 * writes and runs a script that points the PLC at a new local gateway. They then log in, either
 * through that same script or through a command created from its GUID. Device results arrive
 * cyclically, so the tests pump the message loop, often with short sleeps, until a state or value
 * appears. Every test that adds a gateway logs out, if still logged in, and removes the gateway in
 * a finally block, so a failed assertion still cleans up.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.Breakpoints;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.OnlineManager;
using PELTELOR.ElreVia.OnlineUI;
using PELTELOR.ElreVia.ScriptEngine;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 061 Breakpoints: the breakpoint manager is the program's system instance; a breakpoint made
    /// in the New Breakpoint dialog (with a task) shows in the Breakpoints view and is
    /// restored when the project is opened again.
    /// </summary>
    public class Part061_Breakpoints : IDisposable
    {
        /// <summary>
        /// Factory passed to ComponentManager.CreateInstance. The object it creates is added under
        /// an application as "Task Configuration". After ObjectCreated, the tests rely on that
        /// configuration having a first sub-object, the task that the first test finds in the
        /// breakpoint's Tasks as "Task".
        /// </summary>
        static readonly Guid TaskConfigFactory = new Guid("{977AAA11-CA74-4883-9815-218B43EEE295}");

        /// <summary>
        /// xUnit constructs a new instance of this class for each test, so each test gets its own
        /// frame and project, and Dispose releases them when the test ends.
        /// </summary>
        readonly EditorFrame _f = new EditorFrame();

        public void Dispose()
        {
            _f.Dispose();
        }

        /// <summary>
        /// Reads a non-public instance field by name through reflection on the object's runtime
        /// type, then casts it to T. An unknown name makes GetField return null, so GetValue throws
        /// NullReferenceException. A wrong T throws InvalidCastException. Private fields declared
        /// only on a base class aren't found this way.
        /// </summary>
        static T Field<T>(object o, string stName)
        {
            return (T)o.GetType().GetField(stName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(o);
        }

        /// <summary>
        /// Resolved again on each access from the instance factory by the full name of IBPManager,
        /// then cast to IBPManager3. If the registered instance doesn't implement IBPManager3,
        /// every use throws InvalidCastException.
        /// </summary>
        static IBPManager3 Manager
        {
            get { return (IBPManager3)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IBPManager).FullName); }
        }

        [Fact]
        public void ABreakpointFromTheDialogIsSetForItsPouWithItsTask()
        {
            // The declaration goes in at creation. The body is typed into pane 1, the
            // implementation pane; pane 0 holds the declaration, as a later test shows by casting
            // it to a declaration editor.
            Guid pou = _f.P.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\nx : INT;\nEND_VAR\n");
            IEditorView editor = _f.Open(pou);
            // This single statement is the only position the dialog offers below, which is why the
            // position box is expected to hold exactly one item.
            EditorFrame.Type(editor.Panes[1], "x := x + 1;");
            _f.Frame.CloseView(editor);
            IObjectFactory taskConfig = (IObjectFactory)ComponentManager.Singleton.CreateInstance(TaskConfigFactory);
            // AddObject takes the project handle, the parent application, a new GUID for the
            // object, the factory's object, its name and -1. ObjectCreated must follow with the
            // same handle and the GUID that AddObject returned.
            Guid config = SystemInstances.ObjectMgr.AddObject(_f.P.Project.Handle, _f.P.Application, Guid.NewGuid(), taskConfig.Create(), "Task Configuration", -1);
            taskConfig.ObjectCreated(_f.P.Project.Handle, config);

            // A condition is checked against the application's compile context, and the device must be of
            // version 3.5.4.0 or newer: the test PLC (1.0.0.0) takes none.
            Assert.True(SystemInstances.LanguageModelMgr.GenerateCode(_f.P.Application, false, false));
            // Initialize gets the application as an ObjectId. The dialog is shown before any of
            // its private controls are read or set, and every test here uses it in that order.
            BreakpointDialog dialog = new BreakpointDialog();
            dialog.Initialize(new ObjectId(_f.P.Project.Handle, _f.P.Application), null, true);
            dialog.Show();
            // The POU box preselects the only POU, so its selected ObjectId carries the GUID that
            // AddPou returned.
            Assert.Equal(pou, ((ObjectId)Field<ComboBox>(dialog, "_pouComboBox").SelectedItem).ObjectGuid);
            Assert.Equal(1, Field<ComboBox>(dialog, "_positionComboBox").Items.Count);
            Assert.False(Field<CheckBox>(dialog, "_checkCondition").Enabled);
            // Checking the tasks box and then item 0 of the task list restricts the breakpoint to
            // the first task. That is the "Task" asserted in set.Tasks below.
            Field<CheckBox>(dialog, "_tasksCheckBox").Checked = true;
            Field<CheckedListBox>(dialog, "_tasksCheckedListBox").SetItemChecked(0, true);
            // The OK click builds dialog.Breakpoint and sets DialogResult to OK. The manager gets
            // the breakpoint only through the SetBreakpoint call that follows.
            Field<Button>(dialog, "_okButton").PerformClick();
            Assert.Equal(DialogResult.OK, dialog.DialogResult);
            Manager.SetBreakpoint(dialog.Breakpoint);

            // Single throws unless the application has exactly one breakpoint. Assert.Same then
            // shows that the manager returns the very object the dialog built.
            IBP3 set = (IBP3)Manager.GetBreakpoints(_f.P.Application).Single();
            Assert.Same(dialog.Breakpoint, set);
            Assert.Equal(pou, set.ObjectGuid);
            Assert.Equal(new[] { "Task" }, set.Tasks);
        }

        /// <summary>Logs in to the project's application on the stand-in device behind this machine's gateway,
        /// as a script does it (the script object `online` of part 142), and runs the script's further
        /// lines on the application `app`.</summary>
        internal static IGateway Login(LanguageObjectProject project, string stScript = "")
        {
            // Forwards with bLogin true, so the written script also creates `app` and logs it in
            // before stScript runs.
            return Login(project, true, stScript);
        }

        /// <summary>Sets this machine's gateway and the stand-in device as the PLC's path (and logs in where asked).</summary>
        static IGateway Login(LanguageObjectProject project, bool bLogin, string stScript)
        {
            // Cast to the concrete OnlineManager, whose members create the gateway parameters,
            // list the drivers, add the gateway and, in the tests' finally blocks, remove it.
            OnlineManager onlineMgr = (OnlineManager)SystemInstances.OnlineMgr;
            IGatewayParams parameters = onlineMgr.CreateGatewayParams();
            // Parameter 0 of the new gateway is "localhost", and the gateway uses the first driver
            // that GetGatewayDrivers lists.
            parameters[0] = "localhost";
            IGateway gateway = onlineMgr.AddGateway("Part061 Local", onlineMgr.GetGatewayDrivers()[0].DriverGuid, parameters);
            // The temporary script's name is made unique by a new GUID in "N" format: 32 hex
            // digits, no hyphens. Repeated runs or other tests can't overwrite it.
            string stPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "part061_" + Guid.NewGuid().ToString("N") + ".py");
            // The script binds proj to the primary project, then gives the first object found as
            // 'PLC' the new gateway's GUID and the address '0001'. Only when bLogin is true does
            // it create `app` for the first 'Application' and log in with
            // OnlineChangeOption.Never. stScript is appended last, so it can use `app` only when
            // bLogin is true. For example, "app.logout()\n" makes a script that logs in and then
            // out again.
            System.IO.File.WriteAllText(stPath, "proj = projects.primary\n" +
                "proj.find('PLC', True)[0].set_gateway_and_address('" + gateway.GatewayGuid + "', '0001')\n" +
                (bLogin ? "app = online.create_online_application(proj.find('Application', True)[0])\n" +
                "app.login(OnlineChangeOption.Never, True)\n" : "") + stScript);
            // A new executor is created for each script, and LoadDrivers runs before ExecuteFile.
            // Callers assert the login right after this returns, so they rely on the whole script
            // having run by then.
            IScriptExecutor executor = ((IScriptEngine)SystemInstances.Get(typeof(IScriptEngine).FullName)).CreateScriptExecutor();
            executor.LoadDrivers();
            executor.ExecuteFile(stPath);
            System.IO.File.Delete(stPath);
            // The gateway is returned so the caller can remove it by its GUID when the test ends.
            return gateway;
        }

        [Fact]
        public void ABreakpointFromNewBreakpointIsSetOnTheDeviceWhichHaltsThere()
        {
            Guid pou = _f.P.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\nx : INT;\nEND_VAR\n");
            IEditorView editor = _f.Open(pou);
            EditorFrame.Type(editor.Panes[1], "x := x + 1;");
            _f.Frame.CloseView(editor);
            // The default empty stScript means the script only sets the path and logs in with
            // OnlineChangeOption.Never.
            IGateway gateway = Login(_f.P);
            IOnlineApplication5 application = (IOnlineApplication5)SystemInstances.OnlineMgr.GetApplication(_f.P.Application);
            try
            {
                Assert.True(application.IsLoggedIn);
                // New Breakpoint, logged in: the breakpoint is set and enabled, which sets it on the device.
                BreakpointDialog dialog = new BreakpointDialog();
                dialog.Initialize(new ObjectId(_f.P.Project.Handle, _f.P.Application), null, true);
                dialog.Show();
                // OK with the dialog's defaults: the first POU, its first position and no hit
                // count condition.
                Field<Button>(dialog, "_okButton").PerformClick();
                Assert.True(Manager.SetBreakpoint(dialog.Breakpoint));
                Assert.True(Manager.EnableBreakpoint(dialog.Breakpoint));

                // State and IsHit are asserted right after Start without pumping. This test
                // therefore expects the halt to be reported by the time Start returns, unlike the
                // conditional test, which polls.
                application.Start();
                Assert.Equal(ApplicationState.Halted, application.ApplicationState);
                Assert.True(((IBP)dialog.Breakpoint).IsHit);
            }
            finally
            {
                // Cleanup runs even when an assertion fails: logout first, then gateway removal.
                application.Logout();
                ((OnlineManager)SystemInstances.OnlineMgr).RemoveGateway(gateway.GatewayGuid);
            }
        }

        /// <summary>Runs script lines on the logged-in application `app` of the project.</summary>
        static void RunOnApplication(string stScript)
        {
            // Uses the same temporary-file scheme as Login, but the script only binds `app` to the
            // first 'Application' of the primary project. It doesn't log in, so callers must
            // already be logged in. For example, "app.set_prepared_value('PLC_PRG.x',
            // '5')\napp.write_prepared_values()\n" prepares x as 5 and writes it.
            string stPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "part061_" + Guid.NewGuid().ToString("N") + ".py");
            System.IO.File.WriteAllText(stPath, "app = online.create_online_application(projects.primary.find('Application', True)[0])\n" + stScript);
            IScriptExecutor executor = ((IScriptEngine)SystemInstances.Get(typeof(IScriptEngine).FullName)).CreateScriptExecutor();
            executor.LoadDrivers();
            executor.ExecuteFile(stPath);
            System.IO.File.Delete(stPath);
        }

        /// <summary>The PLC in version 3.5.4.0 in place of the project's; its application.</summary>
        Guid NewerPlcApplication()
        {
            // Imports the device description TestPlc354.devdesc.xml from the Data/Devices folder
            // under the bin folder, passing null as the second argument.
            IDeviceRepository repository = (IDeviceRepository)SystemInstances.Get(typeof(IDeviceRepository).FullName);
            repository.ImportDevice(System.IO.Path.Combine(Platform.BinFolder, "Data", "Devices", "TestPlc354.devdesc.xml"), null);
            SystemInstances.ObjectMgr.RemoveObject(_f.P.Project.Handle, SystemInstances.ObjectMgr.GetAllObjects(_f.P.Project.Handle, "PLC").Single());
            ((PELTELOR.ElreVia.Core.Commands.ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(new Guid("{B3FFC7BE-394A-4e9c-8E85-2FE445849EF6}"),
                _f.P.Project.Handle.ToString(), Guid.Empty.ToString(), "-1", "4096", "1000 0001", "3.5.4.0", "PLC");
            return SystemInstances.ObjectMgr.GetAllObjects(_f.P.Project.Handle, "Application").Single();
        }

        [Fact]
        public void ABreakpointWithAConditionHaltsOnlyWhenTheConditionHolds()
        {
            // The PLC in version 3.5.4.0, whose breakpoints take conditions.
            Guid app = NewerPlcApplication();
            // Added through Add under the returned application, not through AddPou, so the POU
            // belongs to the application of the new device. The ST factory's GUID goes in as a
            // string.
            Guid pou = _f.P.Add(LanguageObjectProject.PouFactory, app, "PLC_PRG", Guid.Empty.ToString(), LanguageObjectProject.StFactory.ToString(), string.Empty, "PROGRAM PLC_PRG\nVAR\nx : INT;\nEND_VAR\n", "0");
            IEditorView editor = _f.Open(pou);
            EditorFrame.Type(editor.Panes[1], "x := x + 1;");
            _f.Frame.CloseView(editor);
            IObjectFactory taskConfig = (IObjectFactory)ComponentManager.Singleton.CreateInstance(TaskConfigFactory);
            Guid config = SystemInstances.ObjectMgr.AddObject(_f.P.Project.Handle, app, Guid.NewGuid(), taskConfig.Create(), "Task Configuration", -1);
            taskConfig.ObjectCreated(_f.P.Project.Handle, config);
            IGateway gateway = Login(_f.P);
            // The online application is looked up by the new application's GUID, the one the
            // breakpoint dialog and POU also use.
            IOnlineApplication application = SystemInstances.OnlineMgr.GetApplication(app);
            try
            {
                BreakpointDialog dialog = new BreakpointDialog();
                dialog.Initialize(new ObjectId(_f.P.Project.Handle, app), null, true);
                dialog.Show();
                // On this device the condition box is enabled, where the first test found it
                // disabled on the older one.
                Assert.True(Field<CheckBox>(dialog, "_checkCondition").Enabled);
                Field<CheckBox>(dialog, "_checkCondition").Checked = true;
                // The condition text is set on the dialog's IEC single-line editor field. The OK
                // click copies it into the breakpoint's Condition, as the next assertion checks.
                Field<ISingleLineIECTextEditor>(dialog, "_conditionIntellisense").Text = "x > 5";
                Field<CheckBox>(dialog, "_tasksCheckBox").Checked = true;
                Field<CheckedListBox>(dialog, "_tasksCheckedListBox").SetItemChecked(0, true);
                Field<Button>(dialog, "_okButton").PerformClick();
                Assert.Equal("x > 5", ((IBP3)dialog.Breakpoint).Condition);
                Assert.True(Manager.SetBreakpoint(dialog.Breakpoint));
                Assert.True(Manager.EnableBreakpoint(dialog.Breakpoint));

                // x is written as 5 before Start, so x > 5 doesn't hold and the application must
                // be Running right after Start.
                RunOnApplication("app.set_prepared_value('PLC_PRG.x', '5')\napp.write_prepared_values()\n");
                application.Start();
                Assert.Equal(ApplicationState.Running, application.ApplicationState);
                // Writing 6 makes the condition true. The halt comes later, so the loop below
                // polls at most 100 rounds of a pump and a 20 ms sleep, about two seconds, and
                // ends early once the state is Halted.
                RunOnApplication("app.set_prepared_value('PLC_PRG.x', '6')\napp.write_prepared_values()\n");
                // The device halts at its next cycle (a request that it answers).
                for (int i = 0; i < 100 && application.ApplicationState != ApplicationState.Halted; i++)
                {
                    EditorFrame.Pump();
                    System.Threading.Thread.Sleep(20);
                }
                Assert.Equal(ApplicationState.Halted, application.ApplicationState);
                Assert.True(((IBP)dialog.Breakpoint).IsHit);
            }
            finally
            {
                application.Logout();
                ((OnlineManager)SystemInstances.OnlineMgr).RemoveGateway(gateway.GatewayGuid);
            }
        }

        [Fact]
        public void ABreakpointIsListedKeptWithTheProjectSetAtLoginAndDisabledByTheCommand()
        {
            Guid pou = _f.P.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\nx : INT;\nEND_VAR\n");
            IEditorView editor = _f.Open(pou);
            EditorFrame.Type(editor.Panes[1], "x := x + 1;");
            _f.Frame.CloseView(editor);
            // No login in this test: the breakpoint is only set, never enabled, which the check
            // after Reopen relies on.
            BreakpointDialog dialog = new BreakpointDialog();
            dialog.Initialize(new ObjectId(_f.P.Project.Handle, _f.P.Application), null, true);
            dialog.Show();
            Field<Button>(dialog, "_okButton").PerformClick();
            Assert.True(Manager.SetBreakpoint(dialog.Breakpoint));

            // The view lists the breakpoints of the active application.
            _f.P.Project.ActiveApplication = _f.P.Application;
            // The view is hosted in a temporary Form and pumped once, so it fills its model from
            // the active application. The using block disposes the form. ChildCount 1 under the
            // model's Sentinel means one listed breakpoint.
            using (Form form = new Form())
            {
                BreakpointView view = new BreakpointView();
                form.Controls.Add(view);
                form.Show();
                EditorFrame.Pump();
                Assert.Equal(1, Field<BreakpointModel>(view, "_model").Sentinel.ChildCount);
            }

            // Reopen loads the project again; GetBreakpoints must then yield the single breakpoint
            // restored with it. IsEnabled is false because it was never enabled in this test.
            _f.P.Reopen();
            IBP kept = Manager.GetBreakpoints(_f.P.Application).Single();
            Assert.Equal(pou, kept.ObjectGuid);
            Assert.False(kept.IsEnabled);
            // The active application is set again after Reopen, before the login script runs.
            _f.P.Project.ActiveApplication = _f.P.Application;

            // The first login downloads the application; logged in again to that code, the kept
            // breakpoint is set on the device: the application halts there.
            IGateway gateway = Login(_f.P, "app.logout()\napp.login(OnlineChangeOption.Try, True)\n");
            IOnlineApplication application = SystemInstances.OnlineMgr.GetApplication(_f.P.Application);
            try
            {
                // The same object obtained before login reports enabled afterwards, so the manager
                // updates the restored breakpoint in place.
                Assert.True(kept.IsEnabled);
                application.Start();
                Assert.Equal(ApplicationState.Halted, application.ApplicationState);

                // The editor is opened again and given its online state by hand: the application
                // and the instance path "PLC.Application.PLC_PRG". Selecting kept.Position with
                // length 0 puts the caret on the breakpoint's statement, so DisableBreakpoint acts
                // on it.
                editor = _f.Open(pou);
                ((IHasOnlineMode)editor).OnlineState = new OnlineState { OnlineApplication = _f.P.Application, InstancePath = "PLC.Application.PLC_PRG" };
                editor.Select(kept.Position, 0);
                DisableBreakpoint disable = new DisableBreakpoint();
                // The command is reachable in batch form as "breakpoints disable". It runs here
                // with an empty argument array.
                Assert.Equal(new[] { "breakpoints", "disable" }, disable.BatchCommand);
                Assert.True(disable.Enabled);
                disable.ExecuteBatch(new string[0]);
                Assert.False(kept.IsEnabled);
            }
            finally
            {
                application.Logout();
                ((OnlineManager)SystemInstances.OnlineMgr).RemoveGateway(gateway.GatewayGuid);
            }
        }

        [Fact]
        public void TheBreakpointsViewNamesTheCountOfAHitCountCondition()
        {
            Guid pou = _f.P.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\nx : INT;\nEND_VAR\n");
            IEditorView editor = _f.Open(pou);
            EditorFrame.Type(editor.Panes[1], "x := x + 1;");
            _f.Frame.CloseView(editor);
            BreakpointDialog dialog = new BreakpointDialog();
            dialog.Initialize(new ObjectId(_f.P.Project.Handle, _f.P.Application), null, true);
            dialog.Show();
            // Index 2 of the hit count box with a count of 3. The view words this as a multiple of
            // 3, and a later test with the same settings halts on the third pass.
            Field<ComboBox>(dialog, "_hitCountComboBox").SelectedIndex = 2;
            Field<NumericUpDown>(dialog, "_hitCountUpDown").Value = 3;
            Field<Button>(dialog, "_okButton").PerformClick();
            Assert.True(Manager.SetBreakpoint(dialog.Breakpoint));
            _f.P.Project.ActiveApplication = _f.P.Application;
            using (Form form = new Form())
            {
                BreakpointView view = new BreakpointView();
                form.Controls.Add(view);
                form.Show();
                EditorFrame.Pump();
                // Row 0 under the Sentinel is the only breakpoint. Column 5 holds its hit count
                // text.
                Assert.Equal("Break when the hit count is a multiple of 3", Field<BreakpointModel>(view, "_model").Sentinel.GetChild(0).GetValue(5));
            }
        }

        [Fact]
        public void TheBreakpointsViewSaysAlwaysForAToggledBreakpoint()
        {
            Guid pou = _f.P.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\nx : INT;\nEND_VAR\n");
            IEditorView editor = _f.Open(pou);
            EditorFrame.Type(editor.Panes[1], "x := x + 1;");
            _f.Frame.CloseView(editor);
            BreakpointDialog dialog = new BreakpointDialog();
            dialog.Initialize(new ObjectId(_f.P.Project.Handle, _f.P.Application), null, true);
            dialog.Show();
            Field<Button>(dialog, "_okButton").PerformClick();
            // As Debug > Toggle Breakpoint creates it: no hit count condition.
            Assert.True(Manager.SetBreakpoint(Manager.CreateBreakpoint(_f.P.Application, _f.P.Project.Handle, pou, dialog.Breakpoint.Position, null, null, HitCountCondition.none, -1)));
            _f.P.Project.ActiveApplication = _f.P.Application;
            using (Form form = new Form())
            {
                BreakpointView view = new BreakpointView();
                form.Controls.Add(view);
                form.Show();
                EditorFrame.Pump();
                Assert.Equal("Always", Field<BreakpointModel>(view, "_model").Sentinel.GetChild(0).GetValue(5));
            }
        }

        [Fact]
        public void CloseProjectFromTheFileMenuWithABreakpointClearsItWithoutError()
        {
            Guid pou = _f.P.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\nx : INT;\nEND_VAR\n");
            IEditorView editor = _f.Open(pou);
            EditorFrame.Type(editor.Panes[1], "x := x + 1;");
            _f.Frame.CloseView(editor);
            BreakpointDialog dialog = new BreakpointDialog();
            dialog.Initialize(new ObjectId(_f.P.Project.Handle, _f.P.Application), null, true);
            dialog.Show();
            Field<Button>(dialog, "_okButton").PerformClick();
            Assert.True(Manager.SetBreakpoint(dialog.Breakpoint));
            // Opened again, the breakpoint comes from the project's options.
            _f.P.Reopen();
            // The engine's message service is swapped for a MessageRecorder, so errors raised
            // while the project closes are collected. The finally block restores the original even
            // if the click throws.
            IMessageService original = SystemInstances.Engine.MessageService;
            MessageRecorder messages = new MessageRecorder();
            ((IEngine2)SystemInstances.Engine).SetMessageService(messages);
            try
            {
                // The menu and item are found by their visible texts "File" and "Close Project".
                // First throws if either is missing, and the pump lets the close finish before the
                // checks.
                _f.Frame.Menus.First(m => m.Text == "File").DropDownItems.OfType<ToolStripMenuItem>().First(i => i.Text == "Close Project").PerformClick();
                EditorFrame.Pump();
            }
            finally
            {
                ((IEngine2)SystemInstances.Engine).SetMessageService(original);
            }

            Assert.Empty(messages.Errors);
            Assert.Null(SystemInstances.Engine.Projects.PrimaryProject);
            // GetBreakpoints is called without an application here, and it must return none once
            // the project has closed.
            Assert.Empty(Manager.GetBreakpoints());
        }

        /// <summary>The control (of the pane) that shows its object online.</summary>
        static IHasOnlineMode OnlineModeOf(Control pane)
        {
            // Depth-first search: the pane itself if it implements IHasOnlineMode, otherwise its
            // child controls in order, each searched the same way. Select is lazy, so
            // FirstOrDefault stops at the first match. The result is null if no control in the
            // tree implements the interface.
            return pane as IHasOnlineMode ?? pane.Controls.Cast<Control>().Select(OnlineModeOf).FirstOrDefault(c => c != null);
        }

        [Fact]
        public void MultipleDownloadOfTheOnlineMenuShowsTheOpenStEditorOnline()
        {
            Guid pou = _f.P.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\nx : INT;\nEND_VAR\n");
            IEditorView editor = _f.Open(pou);
            EditorFrame.Type(editor.Panes[1], "x := x + 1;");
            _f.P.Project.ActiveApplication = _f.P.Application;
            // bLogin false: the script only sets the gateway and address, and the login happens
            // through the command below.
            IGateway gateway = Login(_f.P, false, "");
            // A command created from this GUID. The test asserts that running it with its own
            // batch arguments leaves the application logged in.
            PELTELOR.ElreVia.Core.Commands.ICommand download = (PELTELOR.ElreVia.Core.Commands.ICommand)ComponentManager.Singleton.CreateInstance(new Guid("{FE09B175-5F71-413a-B5ED-253520184B64}"));
            IOnlineApplication application = SystemInstances.OnlineMgr.GetApplication(_f.P.Application);
            try
            {
                download.ExecuteBatch(download.CreateBatchArguments());
                Assert.True(application.IsLoggedIn);
                // The pump lets the already open editor react to the login before its online state
                // is read.
                EditorFrame.Pump();
                // Logged in, the open editor shows the program's instance (it stayed offline).
                Assert.Equal("PLC.Application.PLC_PRG", OnlineModeOf(editor.Panes[1]).OnlineState.InstancePath);
            }
            finally
            {
                // Logout is guarded because an assertion can fail before or after the login took
                // place.
                if (application.IsLoggedIn)
                    application.Logout();
                ((OnlineManager)SystemInstances.OnlineMgr).RemoveGateway(gateway.GatewayGuid);
            }
        }

        [Fact]
        public void LoginOfTheFrameShowsTheLiveValueOfXInTheOpenStEditorUntilLogout()
        {
            Guid pou = _f.P.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\nx : INT;\nEND_VAR\n");
            IEditorView editor = _f.Open(pou);
            EditorFrame.Type(editor.Panes[1], "x := x + 1;");
            _f.P.Project.ActiveApplication = _f.P.Application;
            IGateway gateway = Login(_f.P, false, "");
            // Two commands created from GUIDs that differ in their last digit. The test checks
            // that the second is disabled before the first runs, and that the first is disabled
            // after it.
            PELTELOR.ElreVia.Core.Commands.ICommand login = (PELTELOR.ElreVia.Core.Commands.ICommand)ComponentManager.Singleton.CreateInstance(new Guid("{3A1F6C20-8E4B-4D7A-9B52-0C6E1D2F3A41}"));
            PELTELOR.ElreVia.Core.Commands.ICommand logout = (PELTELOR.ElreVia.Core.Commands.ICommand)ComponentManager.Singleton.CreateInstance(new Guid("{3A1F6C20-8E4B-4D7A-9B52-0C6E1D2F3A42}"));
            IOnlineApplication application = SystemInstances.OnlineMgr.GetApplication(_f.P.Application);
            try
            {
                Assert.False(logout.Enabled);
                login.ExecuteBatch(login.CreateBatchArguments());
                Assert.True(application.IsLoggedIn);
                Assert.False(login.Enabled);
                RunOnApplication("app.set_prepared_value('PLC_PRG.x', '42')\napp.write_prepared_values()\n");
                // PumpUntil gives up silently after 50 pumps, so the assertions that follow are
                // what fail if 42 never arrives. Box throws if no watch box has the expression
                // PLC_PRG.x.
                PumpUntil(() => Box(editor, "PLC_PRG.x").GetValueString() == "42"); // shared with the script's watch: read again after it

                // The open editor shows the program's instance; the x that the line reads (not the one
                // it writes) gets a watch box with the device's value.
                IHasOnlineMode body = OnlineModeOf(editor.Panes[1]);
                Assert.Equal("PLC.Application.PLC_PRG", body.OnlineState.InstancePath);
                // _inlineMonitoring holds the editor's watch boxes in _offsetToWatchBox, keyed by
                // offset. "x := x + 1;" names x twice, yet the box values must form the
                // one-element array {"42"}.
                object monitoring = Field<object>(body, "_inlineMonitoring");
                System.Collections.IDictionary boxes = Field<System.Collections.IDictionary>(monitoring, "_offsetToWatchBox");
                Assert.Equal(new[] { "42" }, boxes.Values.Cast<WatchBox>().Select(b => b.GetValueString()).ToArray());

                logout.ExecuteBatch(logout.CreateBatchArguments());
                Assert.False(application.IsLoggedIn);
                // After logout the editor's online state carries Guid.Empty as its application.
                Assert.Equal(Guid.Empty, body.OnlineState.OnlineApplication);
                // Offline, the text keeps no box of the released values (its next paint would end the program).
                PELTELOR.ElreVia.Controls.Controls.SynEdControl synEd = EditorFrame.SynEd(editor.Panes[1]);
                // Walks the buffer's token list from GetTokens(0) through Next until null. Tokens
                // that are not a Chunk give null through as and ?., so only chunks can fail the
                // check.
                for (PELTELOR.ElreVia.Controls.Controls.Token token = synEd.Buffer.GetTokens(0); token != null; token = token.Next)
                    Assert.Null((token as PELTELOR.ElreVia.Controls.Controls.Chunk)?.InlineTextBox);
            }
            finally
            {
                if (application.IsLoggedIn)
                    application.Logout();
                ((OnlineManager)SystemInstances.OnlineMgr).RemoveGateway(gateway.GatewayGuid);
            }
        }

        /// <summary>Logged in with the PLC_PRG of the code open in the ST editor (the frame's Login); its application.</summary>
        IOnlineApplication LoginWithTheEditorOpen(string stDeclaration, string stCode, out IEditorView editor, out IGateway gateway)
        {
            // The code is typed before the login, so the code downloaded at login includes it. The
            // out parameters are set before the login command runs, and the application is
            // returned after one pump.
            editor = _f.Open(_f.P.AddPou("PLC_PRG", stDeclaration));
            EditorFrame.Type(editor.Panes[1], stCode);
            _f.P.Project.ActiveApplication = _f.P.Application;
            gateway = Login(_f.P, false, "");
            ((PELTELOR.ElreVia.Core.Commands.ICommand)ComponentManager.Singleton.CreateInstance(new Guid("{3A1F6C20-8E4B-4D7A-9B52-0C6E1D2F3A41}"))).ExecuteBatch(new string[0]);
            EditorFrame.Pump();
            return SystemInstances.OnlineMgr.GetApplication(_f.P.Application);
        }

        [Fact]
        public void AnArrayElementInTheCodeShowsTheElementsValue()
        {
            IEditorView editor;
            IGateway gateway;
            // The code reads a constant element, aVals[2], so the editor gets a box for the
            // expression PLC_PRG.aVals[2].
            IOnlineApplication application = LoginWithTheEditorOpen("PROGRAM PLC_PRG\nVAR\naVals : ARRAY[1..3] OF INT;\niOut : INT;\nEND_VAR\n", "iOut := aVals[2];", out editor, out gateway);
            try
            {
                RunOnApplication("app.set_prepared_value('PLC_PRG.aVals[2]', '7')\napp.write_prepared_values()\n");
                // The cyclic read may lag behind the write, hence the pumping before the
                // assertion.
                PumpUntil(() => Box(editor, "PLC_PRG.aVals[2]").GetValueString() == "7");
                Assert.Equal("7", Box(editor, "PLC_PRG.aVals[2]").GetValueString());
                // The box is drawn after the element's index.
                PELTELOR.ElreVia.Controls.Controls.Token token = EditorFrame.SynEd(editor.Panes[1]).Buffer.GetTokens(0);
                while (token != null && (token as PELTELOR.ElreVia.Controls.Controls.Chunk)?.InlineTextBox != Box(editor, "PLC_PRG.aVals[2]"))
                    token = token.Next;
                Assert.NotNull(token);
                Assert.Equal("]", "iOut := aVals[2];".Substring(token.Offset, token.Length));
            }
            finally
            {
                application.Logout();
                ((OnlineManager)SystemInstances.OnlineMgr).RemoveGateway(gateway.GatewayGuid);
            }
        }

        /// <summary>A STRING prepared in the editor and written on the PLC 3.5.4.0 (monitoring by byte code) shows
        /// whole: its value (the text and terminator) is shorter than its place (declared length and terminator).
        /// It and a TIME, prepared too, show as IEC literals, as a script reads them (they showed hello world and 1500 &lt;2000&gt;).</summary>
        [Fact]
        public void AStringWrittenFromTheEditorShowsWholeOnThePlcThatMonitorsByByteCode_AsATimeItsLiteral()
        {
            // Uses the newer device, since this test is about its monitoring. The declaration
            // gives tDelay the initial value T#1s500ms.
            Guid app = NewerPlcApplication();
            Guid pou = _f.P.Add(LanguageObjectProject.PouFactory, app, "PLC_PRG", Guid.Empty.ToString(), LanguageObjectProject.StFactory.ToString(), string.Empty, "PROGRAM PLC_PRG\nVAR\nsName : STRING;\ntDelay : TIME := T#1s500ms;\nEND_VAR\n", "0");
            IEditorView editor = _f.Open(pou);
            EditorFrame.Type(editor.Panes[1], "sName := sName; tDelay := tDelay;");
            _f.P.Project.ActiveApplication = app;
            IGateway gateway = Login(_f.P, false, "");
            ((PELTELOR.ElreVia.Core.Commands.ICommand)ComponentManager.Singleton.CreateInstance(new Guid("{3A1F6C20-8E4B-4D7A-9B52-0C6E1D2F3A41}"))).ExecuteBatch(new string[0]);
            EditorFrame.Pump();
            IOnlineApplication application = SystemInstances.OnlineMgr.GetApplication(app);
            try
            {
                object value = null;
                PELTELOR.ElreVia.Core.LanguageModel.TypeClass typeClass = PELTELOR.ElreVia.Core.LanguageModel.TypeClass.None;
                // GetLiteralValue parses the IEC literal into value, and its type into typeClass,
                // by reference. The same variables are reused for T#2s after the string's value
                // has been stored as a prepared value.
                SystemInstances.LanguageModelMgr.GetConverterFromIEC().GetLiteralValue("'hello world'", ref value, ref typeClass);
                Box(editor, "PLC_PRG.sName").OnlineVarRef.PreparedValue = value;
                SystemInstances.LanguageModelMgr.GetConverterFromIEC().GetLiteralValue("T#2s", ref value, ref typeClass);
                Box(editor, "PLC_PRG.tDelay").OnlineVarRef.PreparedValue = value;
                // The box shows the device's current value, then the prepared one in angle
                // brackets: T#1s500ms is the initial value and T#2s the prepared one.
                PumpUntil(() => Box(editor, "PLC_PRG.tDelay").GetValueString() == "T#1s500ms <T#2s>");
                Assert.Equal("T#1s500ms <T#2s>", Box(editor, "PLC_PRG.tDelay").GetValueString());
                ((PELTELOR.ElreVia.Core.Commands.ICommand)ComponentManager.Singleton.CreateInstance(new Guid("{3A1F6C20-8E4B-4D7A-9B52-0C6E1D2F3A45}"))).ExecuteBatch(new string[0]);
                PumpUntil(() => Box(editor, "PLC_PRG.sName").GetValueString() == "'hello world'");
                Assert.Equal("'hello world'", Box(editor, "PLC_PRG.sName").GetValueString());
            }
            finally
            {
                application.Logout();
                ((OnlineManager)SystemInstances.OnlineMgr).RemoveGateway(gateway.GatewayGuid);
            }
        }

        /// <summary>In the hexadecimal display mode a TIME shows as its literal and an INT in hexadecimal of its own width,
        /// as the IEC converter gives them (a TIME showed 16#5DC, a negative INT ended the program).</summary>
        [Fact]
        public void InTheHexadecimalDisplayModeATimeShowsItsLiteralAndAnIntItsOwnWidth()
        {
            // DisplayMode is set to 1 under a user option subkey named by a GUID before the login.
            // The finally block deletes the value, so later tests read the option without it.
            PELTELOR.ElreVia.Core.Options.IOptionKey key = SystemInstances.OptionStorage.GetRootKey(PELTELOR.ElreVia.Core.Options.OptionRoot.User).CreateSubKey("{5D4C8A2B-3E1F-4B6A-9C7D-2E8F1A0B3C4D}");
            key["DisplayMode"] = 1;
            IEditorView editor;
            IGateway gateway;
            IOnlineApplication application = LoginWithTheEditorOpen("PROGRAM PLC_PRG\nVAR\ntDelay : TIME := T#1s500ms;\nn : INT := -7;\nEND_VAR\n", "tDelay := tDelay; n := n;", out editor, out gateway);
            try
            {
                // "???" is what a box shows before a value is read, so this waits for n's first
                // value.
                PumpUntil(() => Box(editor, "PLC_PRG.n").GetValueString() != "???");
                // An INT is 16 bits: -7 in two's complement is 65536 - 7 = 65529, which is FFF9 in
                // hexadecimal. That gives four digits and no wider sign extension. The TIME stays
                // its literal.
                Assert.Equal(new[] { "T#1s500ms", "16#FFF9" }, new[] { Box(editor, "PLC_PRG.tDelay").GetValueString(), Box(editor, "PLC_PRG.n").GetValueString() });
            }
            finally
            {
                key.DeleteValue("DisplayMode");
                application.Logout();
                ((OnlineManager)SystemInstances.OnlineMgr).RemoveGateway(gateway.GatewayGuid);
            }
        }

        /// <summary>A double-click on the box of a value that can't be shown (a whole array's ???) prepares nothing
        /// (it ended the program).</summary>
        [Fact]
        public void ADoubleClickOnAValueThatCantBeShownPreparesNothing()
        {
            IEditorView editor;
            IGateway gateway;
            // The index is the variable iOut, so the box belongs to the whole array expression
            // PLC_PRG.aVals, and that box ends in BadVarRef.
            IOnlineApplication application = LoginWithTheEditorOpen("PROGRAM PLC_PRG\nVAR\naVals : ARRAY[1..3] OF INT;\niOut : INT;\nEND_VAR\n", "iOut := aVals[iOut];", out editor, out gateway);
            try
            {
                WatchBox box = Box(editor, "PLC_PRG.aVals");
                PumpUntil(() => box.OnlineVarRef.State == VarRefState.BadVarRef);
                Assert.Equal("???", box.GetValueString());
                object textEditor = OnlineModeOf(editor.Panes[1]);
                System.Reflection.MethodInfo getWatchBox = textEditor.GetType().GetMethod("GetWatchBox", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                int y = EditorFrame.SynEd(editor.Panes[1]).OffsetToXY(0, 0).Y + 2;
                int x = Enumerable.Range(0, 1000).First(i => getWatchBox.Invoke(textEditor, new object[] { i, y }) == box);

                // The private double-click handler is called directly with a null sender and a
                // left-button event with 2 clicks at that point. Afterwards the box's
                // PreparedValue must still be null.
                textEditor.GetType().GetMethod("OnMouseDoubleClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new[] { typeof(object), typeof(MouseEventArgs) }, null)
                    .Invoke(textEditor, new object[] { null, new MouseEventArgs(MouseButtons.Left, 2, x, y, 0) });
                Assert.Null(box.OnlineVarRef.PreparedValue);
            }
            finally
            {
                application.Logout();
                ((OnlineManager)SystemInstances.OnlineMgr).RemoveGateway(gateway.GatewayGuid);
            }
        }

        [Fact]
        public void AHaltAtABreakpointShowsTheCurrentStatementInTheOpenStEditor()
        {
            Guid pou = _f.P.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\nx : INT;\nEND_VAR\n");
            IEditorView editor = _f.Open(pou);
            EditorFrame.Type(editor.Panes[1], "x := x + 1;");
            // The task configuration's first task, "Task", calls PLC_PRG.
            IObjectFactory taskConfig = (IObjectFactory)ComponentManager.Singleton.CreateInstance(TaskConfigFactory);
            Guid config = SystemInstances.ObjectMgr.AddObject(_f.P.Project.Handle, _f.P.Application, Guid.NewGuid(), taskConfig.Create(), "Task Configuration", -1);
            taskConfig.ObjectCreated(_f.P.Project.Handle, config);
            // The configuration's first sub-object is the task. It is fetched for modification,
            // given PLC_PRG as a POU call, and stored back with SetObject, so the downloaded task
            // calls the program.
            IMetaObject task = SystemInstances.ObjectMgr.GetObjectToModify(_f.P.Project.Handle, SystemInstances.ObjectMgr.GetMetaObjectStub(_f.P.Project.Handle, config).SubObjectGuids[0]);
            ((PELTELOR.ElreVia.TaskConfig.ITaskObject)task.Object).POUs.Add(((PELTELOR.ElreVia.TaskConfig.ITaskObject)task.Object).CreatePOU("PLC_PRG"));
            SystemInstances.ObjectMgr.SetObject(task, true, null);
            _f.P.Project.ActiveApplication = _f.P.Application;
            IGateway gateway = Login(_f.P, false, "");
            PELTELOR.ElreVia.Core.Commands.ICommand login = (PELTELOR.ElreVia.Core.Commands.ICommand)ComponentManager.Singleton.CreateInstance(new Guid("{3A1F6C20-8E4B-4D7A-9B52-0C6E1D2F3A41}"));
            IOnlineApplication application = SystemInstances.OnlineMgr.GetApplication(_f.P.Application);
            try
            {
                login.ExecuteBatch(login.CreateBatchArguments());
                BreakpointDialog dialog = new BreakpointDialog();
                dialog.Initialize(new ObjectId(_f.P.Project.Handle, _f.P.Application), null, true);
                dialog.Show();
                // The task's CallTask__ POU, declared under {implicit on}, is no POU to offer.
                Assert.DoesNotContain(Field<ComboBox>(dialog, "_pouComboBox").Items.Cast<ObjectId>(), item => item.ObjectGuid == task.ObjectGuid);
                Field<Button>(dialog, "_okButton").PerformClick();
                Assert.True(Manager.SetBreakpoint(dialog.Breakpoint));
                Assert.True(Manager.EnableBreakpoint(dialog.Breakpoint));
                application.Start();
                Assert.Equal(ApplicationState.Halted, application.ApplicationState);
                EditorFrame.Pump();

                // The program's instance comes from the device's call stack: the editor of that instance
                // marks the halted line (its first, line 0) in its margin.
                Assert.Equal("PLC_PRG", application.CurrentInstancePath);
                // The margin extension of the body's text editor records the halt: a flag, the
                // instance path and the zero-based line, read through its private fields.
                object arrow = Field<object>(OnlineModeOf(editor.Panes[1]), "_currentStatementMarginExtension");
                Assert.True(Field<bool>(arrow, "_bHasCurrentStatement"));
                Assert.Equal("PLC.Application.PLC_PRG", Field<string>(arrow, "_stCurrentInstancePath"));
                Assert.Equal(0, Field<int>(arrow, "_nCurrentLine"));
                // View > Call Stack: its header names the halted application.
                IView callStack = _f.Frame.OpenView(CallstackViewFactory.TypeGuid, null);
                Assert.Equal("PLC.Application", Field<TD.SandBar.LabelItem>(callStack, "_labelApplicationName").Text);
                // and the task that calls the halted program (as 061 shows it halted on a breakpoint).
                Assert.Equal("TASK (EXCEPTION) ", Field<TD.SandBar.LabelItem>(callStack, "_labelTaskName").Text);
                // A double-click on its row shows the halted position in PLC_PRG's editor, closed before.
                _f.Frame.CloseView(editor);
                PELTELOR.ElreVia.Controls.Controls.TreeTableView rows = Field<PELTELOR.ElreVia.Controls.Controls.TreeTableView>(callStack, "_treeTableView");
                // Row 0 is selected before the private double-click handler is invoked, with the
                // tree as sender.
                rows.Nodes[0].Selected = true;
                callStack.GetType().GetMethod("OnTreeTableViewDoubleClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(callStack, new object[] { rows, EventArgs.Empty });
                Assert.Equal(pou, SystemInstances.Engine.Frame.EditorViewInFront.Editor.ObjectGuid);
                // The row's context menu closes on Escape, pressed once it is open, as any other menu (a guard hides one
                // that doesn't).
                System.Diagnostics.Stopwatch watch = null;
                using (Timer escape = new Timer { Interval = 100 })
                {
                    escape.Tick += (sender, e) =>
                    {
                        ToolStrip open = typeof(Application).GetField("keyboard_capture", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)?.GetValue(null) as ToolStrip;
                        if (open != null && watch == null)
                        {
                            watch = System.Diagnostics.Stopwatch.StartNew();
                            System.Diagnostics.Process.Start("xdotool", "key Escape");
                        }
                        else if (open != null && watch.ElapsedMilliseconds > 6000)
                            open.Visible = false;
                    };
                    escape.Start();
                    // A right-button mouse-up at (5, 5) opens the row's context menu. The timer
                    // can only tick while this call pumps messages, since the assertions follow
                    // right after the using block.
                    callStack.GetType().GetMethod("OnTreeTableViewMouseUp", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(callStack, new object[] { rows, new MouseEventArgs(MouseButtons.Right, 1, 5, 5, 0) });
                }
                // A null watch means no menu was ever seen open. The 5000 ms bound fails if Escape
                // didn't work, because the 6000 ms fallback hide comes later than the bound
                // allows.
                Assert.NotNull(watch);
                Assert.InRange(watch.ElapsedMilliseconds, 0, 5000);
            }
            finally
            {
                if (application.IsLoggedIn)
                    application.Logout();
                ((OnlineManager)SystemInstances.OnlineMgr).RemoveGateway(gateway.GatewayGuid);
            }
        }

        [Fact]
        public void StepOverFromTheHaltAtTheFirstStatementHaltsAtTheNext_FromTheLastAtTheEnd()
        {
            Guid pou = _f.P.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\nx : INT;\nEND_VAR\n");
            IEditorView editor = _f.Open(pou);
            EditorFrame.Type(editor.Panes[1], "x := x + 1;\nx := 0;");
            _f.P.Project.ActiveApplication = _f.P.Application;
            IGateway gateway = Login(_f.P, false, "");
            PELTELOR.ElreVia.Core.Commands.ICommand login = (PELTELOR.ElreVia.Core.Commands.ICommand)ComponentManager.Singleton.CreateInstance(new Guid("{3A1F6C20-8E4B-4D7A-9B52-0C6E1D2F3A41}"));
            IOnlineApplication application = SystemInstances.OnlineMgr.GetApplication(_f.P.Application);
            try
            {
                login.ExecuteBatch(login.CreateBatchArguments());
                BreakpointDialog dialog = new BreakpointDialog();
                dialog.Initialize(new ObjectId(_f.P.Project.Handle, _f.P.Application), null, true);
                dialog.Show();
                Field<Button>(dialog, "_okButton").PerformClick();
                Assert.True(Manager.SetBreakpoint(dialog.Breakpoint));
                Assert.True(Manager.EnableBreakpoint(dialog.Breakpoint));
                application.Start();
                EditorFrame.Pump();
                object arrow = Field<object>(OnlineModeOf(editor.Panes[1]), "_currentStatementMarginExtension");
                Assert.Equal(0, Field<int>(arrow, "_nCurrentLine"));

                // Debug > Step Over: halted at the second statement (it halted at the first again).
                new StepOverCommand().ExecuteBatch(new string[0]);
                for (int i = 0; i < 100 && Field<int>(arrow, "_nCurrentLine") == 0; i++)
                {
                    EditorFrame.Pump();
                    System.Threading.Thread.Sleep(20);
                }
                Assert.Equal(ApplicationState.Halted, application.ApplicationState);
                Assert.Equal(1, Field<int>(arrow, "_nCurrentLine"));

                // Step Over from the last statement halts at PLC_PRG's end, the arrow at its RETURN (it ran on to the next cycle).
                new StepOverCommand().ExecuteBatch(new string[0]);
                PumpUntil(() => Field<bool>(arrow, "_bImplicitReturn"));
                Assert.Equal(ApplicationState.Halted, application.ApplicationState);
                Assert.True(Field<bool>(arrow, "_bImplicitReturn"));
            }
            finally
            {
                if (application.IsLoggedIn)
                    application.Logout();
                ((OnlineManager)SystemInstances.OnlineMgr).RemoveGateway(gateway.GatewayGuid);
            }
        }

        [Fact]
        public void StepIntoACallHaltsAtTheFunctionsFirstStatementWithItsArrowAndStepOutReturnsAfterTheCall()
        {
            Guid function = _f.P.AddPou("AddTen", "FUNCTION AddTen : INT\nVAR_INPUT\nx : INT;\nEND_VAR\n");
            IEditorView functionEditor = _f.Open(function);
            EditorFrame.Type(functionEditor.Panes[1], "AddTen := x + 10;");
            Guid pou = _f.P.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\nx : INT;\ny : INT;\nEND_VAR\n");
            IEditorView editor = _f.Open(pou);
            EditorFrame.Type(editor.Panes[1], "y := AddTen(x);\nx := y;");
            _f.P.Project.ActiveApplication = _f.P.Application;
            IGateway gateway = Login(_f.P, false, "");
            PELTELOR.ElreVia.Core.Commands.ICommand login = (PELTELOR.ElreVia.Core.Commands.ICommand)ComponentManager.Singleton.CreateInstance(new Guid("{3A1F6C20-8E4B-4D7A-9B52-0C6E1D2F3A41}"));
            IOnlineApplication application = SystemInstances.OnlineMgr.GetApplication(_f.P.Application);
            try
            {
                login.ExecuteBatch(login.CreateBatchArguments());
                BreakpointDialog dialog = new BreakpointDialog();
                dialog.Initialize(new ObjectId(_f.P.Project.Handle, _f.P.Application), null, true);
                dialog.Show();
                ComboBox pous = Field<ComboBox>(dialog, "_pouComboBox");
                // The POU box also lists AddTen, so PLC_PRG is picked by its GUID. Single throws
                // if it isn't offered.
                pous.SelectedItem = pous.Items.Cast<ObjectId>().Single(o => o.ObjectGuid == pou);
                Field<Button>(dialog, "_okButton").PerformClick();
                Assert.True(Manager.SetBreakpoint(dialog.Breakpoint));
                Assert.True(Manager.EnableBreakpoint(dialog.Breakpoint));
                application.Start();
                EditorFrame.Pump();
                // The arrow of the function's editor is fetched before Step Into and polled until
                // its object GUID becomes the function's.
                object arrow = Field<object>(OnlineModeOf(functionEditor.Panes[1]), "_currentStatementMarginExtension");

                // Debug > Step Into at the call: halted at AddTen's statement, whose editor shows the arrow.
                new StepIntoCommand().ExecuteBatch(new string[0]);
                for (int i = 0; i < 100 && Field<Guid>(arrow, "_currentObjectGuid") != function; i++)
                {
                    EditorFrame.Pump();
                    System.Threading.Thread.Sleep(20);
                }
                Assert.Equal(ApplicationState.Halted, application.ApplicationState);
                Assert.Equal(function, Field<Guid>(arrow, "_currentObjectGuid"));
                // The arrow's instance path must equal the instance path that the function
                // editor's online state shows.
                Assert.Equal(OnlineModeOf(functionEditor.Panes[1]).OnlineState.InstancePath, Field<string>(arrow, "_stCurrentInstancePath"));

                // Debug > Step Out: back in PLC_PRG after the call, at its next statement.
                arrow = Field<object>(OnlineModeOf(editor.Panes[1]), "_currentStatementMarginExtension");
                new StepOutCommand().ExecuteBatch(new string[0]);
                for (int i = 0; i < 100 && Field<Guid>(arrow, "_currentObjectGuid") != pou; i++)
                {
                    EditorFrame.Pump();
                    System.Threading.Thread.Sleep(20);
                }
                Assert.Equal(ApplicationState.Halted, application.ApplicationState);
                Assert.Equal(pou, Field<Guid>(arrow, "_currentObjectGuid"));
                Assert.Equal(1, Field<int>(arrow, "_nCurrentLine"));
            }
            finally
            {
                if (application.IsLoggedIn)
                    application.Logout();
                ((OnlineManager)SystemInstances.OnlineMgr).RemoveGateway(gateway.GatewayGuid);
            }
        }

        [Fact]
        public void StepOutOfACallInTheCallersLastStatementHaltsAtItsEndWithTheArrowThere()
        {
            Guid function = _f.P.AddPou("AddTen", "FUNCTION AddTen : INT\nVAR_INPUT\nx : INT;\nEND_VAR\n");
            IEditorView functionEditor = _f.Open(function);
            EditorFrame.Type(functionEditor.Panes[1], "AddTen := x + 10;");
            Guid pou = _f.P.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\nx : INT;\ny : INT;\nEND_VAR\n");
            IEditorView editor = _f.Open(pou);
            // A single statement, so after Step Out no later statement remains in PLC_PRG.
            EditorFrame.Type(editor.Panes[1], "y := AddTen(x);");
            _f.P.Project.ActiveApplication = _f.P.Application;
            IGateway gateway = Login(_f.P, false, "");
            PELTELOR.ElreVia.Core.Commands.ICommand login = (PELTELOR.ElreVia.Core.Commands.ICommand)ComponentManager.Singleton.CreateInstance(new Guid("{3A1F6C20-8E4B-4D7A-9B52-0C6E1D2F3A41}"));
            IOnlineApplication application = SystemInstances.OnlineMgr.GetApplication(_f.P.Application);
            try
            {
                login.ExecuteBatch(login.CreateBatchArguments());
                BreakpointDialog dialog = new BreakpointDialog();
                dialog.Initialize(new ObjectId(_f.P.Project.Handle, _f.P.Application), null, true);
                dialog.Show();
                ComboBox pous = Field<ComboBox>(dialog, "_pouComboBox");
                pous.SelectedItem = pous.Items.Cast<ObjectId>().Single(o => o.ObjectGuid == pou);
                Field<Button>(dialog, "_okButton").PerformClick();
                Assert.True(Manager.SetBreakpoint(dialog.Breakpoint));
                Assert.True(Manager.EnableBreakpoint(dialog.Breakpoint));
                application.Start();
                new StepIntoCommand().ExecuteBatch(new string[0]);
                PumpUntil(() => Field<Guid>(Field<object>(OnlineModeOf(functionEditor.Panes[1]), "_currentStatementMarginExtension"), "_currentObjectGuid") == function);

                // Step Out halts at PLC_PRG's end (no statement follows the call): its editor's arrow stands at the RETURN.
                object arrow = Field<object>(OnlineModeOf(editor.Panes[1]), "_currentStatementMarginExtension");
                new StepOutCommand().ExecuteBatch(new string[0]);
                PumpUntil(() => Field<Guid>(arrow, "_currentObjectGuid") == pou);
                Assert.Equal(ApplicationState.Halted, application.ApplicationState);
                Assert.True(Field<bool>(arrow, "_bHasCurrentStatement"));
                Assert.Equal(pou, Field<Guid>(arrow, "_currentObjectGuid"));
                Assert.True(Field<bool>(arrow, "_bImplicitReturn"));

                // The declaration's last line is no implicit return: no arrow or RETURN there, no breakpoint position.
                object declaration = ((PELTELOR.ElreVia.TabularDeclarationEditor.SwitchableDeclarationEditor)OnlineModeOf(editor.Panes[0])).TextEditor;
                Assert.False(Field<bool>(Field<object>(declaration, "_currentStatementMarginExtension"), "_bImplicitReturn"));
                Assert.Equal(0, EditorFrame.SynEd(editor.Panes[0]).CaretPosition);
                object dots = Field<object>(declaration, "_breakpointMarginExtension");
                Assert.False((bool)dots.GetType().GetMethod("IsValidBreakpointLine", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(dots, new object[] { EditorFrame.SynEd(editor.Panes[0]).Buffer.LineCount - 1 }));
            }
            finally
            {
                if (application.IsLoggedIn)
                    application.Logout();
                ((OnlineManager)SystemInstances.OnlineMgr).RemoveGateway(gateway.GatewayGuid);
            }
        }

        [Fact]
        public void AfterCloseProjectAndReopenALoginWithoutDownloadHaltsWithTheArrowInTheEditor()
        {
            Guid pou = _f.P.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\nx : INT;\nEND_VAR\n");
            IEditorView editor = _f.Open(pou);
            EditorFrame.Type(editor.Panes[1], "x := x + 1;");
            _f.Frame.CloseView(editor);
            // The script logs in, which downloads the code, and logs out again, so after Reopen
            // the device already holds this code.
            IGateway gateway = Login(_f.P, "app.logout()\n");
            _f.P.Reopen();
            _f.P.Project.ActiveApplication = _f.P.Application;
            editor = _f.Open(pou);
            PELTELOR.ElreVia.Core.Commands.ICommand login = (PELTELOR.ElreVia.Core.Commands.ICommand)ComponentManager.Singleton.CreateInstance(new Guid("{3A1F6C20-8E4B-4D7A-9B52-0C6E1D2F3A41}"));
            IOnlineApplication application = SystemInstances.OnlineMgr.GetApplication(_f.P.Application);
            try
            {
                // The device holds this code: nothing is downloaded; a halt shows its arrow in the reopened editor.
                login.ExecuteBatch(new string[0]);
                // Statement 0 with hit condition index 0, so NewBreakpoint leaves the count box
                // untouched.
                NewBreakpoint(_f.P, 0, 0, 1);
                application.Start();
                object arrow = Field<object>(OnlineModeOf(editor.Panes[1]), "_currentStatementMarginExtension");
                PumpUntil(() => Field<Guid>(arrow, "_currentObjectGuid") == pou);
                Assert.Equal(ApplicationState.Halted, application.ApplicationState);
                Assert.Equal(pou, Field<Guid>(arrow, "_currentObjectGuid"));
                // The arrow records the project handle that the project has after Reopen, not only
                // the object GUID.
                Assert.Equal(_f.P.Project.Handle, Field<int>(arrow, "_nCurrentProjectHandle"));
            }
            finally
            {
                if (application.IsLoggedIn)
                    application.Logout();
                ((OnlineManager)SystemInstances.OnlineMgr).RemoveGateway(gateway.GatewayGuid);
            }
        }

        /// <summary>A breakpoint of New Breakpoint at the statement of the index, with the hit count condition (index
        /// of its box, 0 breaks always) and count, set and enabled.</summary>
        static IBP NewBreakpoint(LanguageObjectProject project, int nStatement, int nHitCondition, int nHitCount)
        {
            // Shows the dialog, picks the statement and hit condition boxes by index, and sets the
            // count only when the condition index is above 0. It then clicks OK, asserts that
            // SetBreakpoint and EnableBreakpoint succeed, and returns the dialog's breakpoint as
            // IBP.
            BreakpointDialog dialog = new BreakpointDialog();
            dialog.Initialize(new ObjectId(project.Project.Handle, project.Application), null, true);
            dialog.Show();
            Field<ComboBox>(dialog, "_positionComboBox").SelectedIndex = nStatement;
            Field<ComboBox>(dialog, "_hitCountComboBox").SelectedIndex = nHitCondition;
            if (nHitCondition > 0)
                Field<NumericUpDown>(dialog, "_hitCountUpDown").Value = nHitCount;
            Field<Button>(dialog, "_okButton").PerformClick();
            Assert.True(Manager.SetBreakpoint(dialog.Breakpoint));
            Assert.True(Manager.EnableBreakpoint(dialog.Breakpoint));
            return (IBP)dialog.Breakpoint;
        }

        [Fact]
        public void ABreakpointOfAMultipleOfThreeHaltsAtTheThirdPassAndRemovingAnotherKeepsTheHalt()
        {
            Guid pou = _f.P.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\nx : INT;\nEND_VAR\n");
            IEditorView editor = _f.Open(pou);
            EditorFrame.Type(editor.Panes[1], "x := x + 1;\nx := 0;");
            _f.P.Project.ActiveApplication = _f.P.Application;
            IGateway gateway = Login(_f.P, false, "");
            PELTELOR.ElreVia.Core.Commands.ICommand login = (PELTELOR.ElreVia.Core.Commands.ICommand)ComponentManager.Singleton.CreateInstance(new Guid("{3A1F6C20-8E4B-4D7A-9B52-0C6E1D2F3A41}"));
            IOnlineApplication application = SystemInstances.OnlineMgr.GetApplication(_f.P.Application);
            try
            {
                login.ExecuteBatch(login.CreateBatchArguments());
                // everyThird stops on statement 0 when its hit count is a multiple of 3, and next
                // stops on statement 1 every time.
                IBP everyThird = NewBreakpoint(_f.P, 0, 2, 3);
                IBP next = NewBreakpoint(_f.P, 1, 0, 1);
                // Each start runs on to the next halt: at the second statement until the first has passed three times.
                for (int nStart = 1; nStart <= 3; nStart++)
                {
                    application.Start();
                    for (int i = 0; i < 100 && application.ApplicationState != ApplicationState.Halted; i++)
                    {
                        EditorFrame.Pump();
                        System.Threading.Thread.Sleep(20);
                    }
                    // Start 1 and start 2 halt at next, so everyThird.IsHit is false. Start 3 is
                    // its third pass, so IsHit is true and its hit count is 3.
                    Assert.Equal(nStart == 3, everyThird.IsHit);
                }
                Assert.Equal(3, everyThird.CurrentHitCount);

                // The other breakpoint removed, the application stays halted at this one.
                Manager.ClearBreakpoint(next);
                for (int i = 0; i < 10; i++)
                {
                    EditorFrame.Pump();
                    System.Threading.Thread.Sleep(20);
                }
                Assert.Equal(ApplicationState.Halted, application.ApplicationState);
                Assert.Equal(3, application.CurrentHitCount);
            }
            finally
            {
                if (application.IsLoggedIn)
                    application.Logout();
                ((OnlineManager)SystemInstances.OnlineMgr).RemoveGateway(gateway.GatewayGuid);
            }
        }

        [Fact]
        public void ToggleBreakpointWithTheCaretInsideTheStatementSetsItsBreakpointAndClearsIt()
        {
            Guid pou = _f.P.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\nx : INT;\nEND_VAR\n");
            IEditorView editor = _f.Open(pou);
            EditorFrame.Type(editor.Panes[1], "x := x + 1;");
            _f.P.Project.ActiveApplication = _f.P.Application;
            IGateway gateway = Login(_f.P, false, "");
            PELTELOR.ElreVia.Core.Commands.ICommand login = (PELTELOR.ElreVia.Core.Commands.ICommand)ComponentManager.Singleton.CreateInstance(new Guid("{3A1F6C20-8E4B-4D7A-9B52-0C6E1D2F3A41}"));
            // A command created from this GUID. Run twice with the caret inside the statement, it
            // leaves one breakpoint and then none.
            PELTELOR.ElreVia.Core.Commands.ICommand toggle = (PELTELOR.ElreVia.Core.Commands.ICommand)ComponentManager.Singleton.CreateInstance(new Guid("{16992649-CE8C-42ab-8650-1FC941F95AFE}"));
            IOnlineApplication application = SystemInstances.OnlineMgr.GetApplication(_f.P.Application);
            try
            {
                login.ExecuteBatch(login.CreateBatchArguments());
                EditorFrame.Pump();
                // The caret after "x :=", as a click there puts it.
                EditorFrame.SynEd(editor.Panes[1]).CaretPosition = 5;
                // The command acts on the editor in front, so this editor is made the front one.
                _f.Frame.EditorViewInFront = editor;

                toggle.ExecuteBatch(new string[0]);
                Assert.Single(Manager.GetBreakpoints(_f.P.Application));
                toggle.ExecuteBatch(new string[0]);
                Assert.Empty(Manager.GetBreakpoints(_f.P.Application));
            }
            finally
            {
                if (application.IsLoggedIn)
                    application.Logout();
                ((OnlineManager)SystemInstances.OnlineMgr).RemoveGateway(gateway.GatewayGuid);
            }
        }

        /// <summary>The text of the object's node in the Devices view (part 068's rendering).</summary>
        static string NodeText(Guid guid, int nHandle)
        {
            // The argument array is passed to the static RenderingCallback, with slot 3 starting
            // as the stub's name. MethodInfo.Invoke copies by-reference arguments back into the
            // array, so args[3] then holds the rendered text. With throwOnError true, GetType
            // throws if the type can't be loaded.
            IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(nHandle, guid);
            object[] args = { null, stub, null, stub.Name, System.Drawing.Color.Black, System.Drawing.Color.White, System.Drawing.FontStyle.Regular, new System.Drawing.Icon[0] };
            Type.GetType("PELTELOR.ElreVia.DefaultNavigators.Common, PELTELOR.ElreVia.DefaultNavigators", true).GetMethod("RenderingCallback").Invoke(null, args);
            return (string)args[3];
        }

        [Fact]
        public void OnTheNewerPlcTheFrameLoginShowsValuesAndTheStateAndAKeptBreakpointHalts()
        {
            Guid app = NewerPlcApplication();
            Guid pou = _f.P.Add(LanguageObjectProject.PouFactory, app, "PLC_PRG", Guid.Empty.ToString(), LanguageObjectProject.StFactory.ToString(), string.Empty, "PROGRAM PLC_PRG\nVAR\nx : INT;\nEND_VAR\n", "0");
            IEditorView editor = _f.Open(pou);
            EditorFrame.Type(editor.Panes[1], "x := x + 1;");
            _f.Frame.CloseView(editor);
            BreakpointDialog dialog = new BreakpointDialog();
            dialog.Initialize(new ObjectId(_f.P.Project.Handle, app), null, true);
            dialog.Show();
            Field<Button>(dialog, "_okButton").PerformClick();
            Assert.True(Manager.SetBreakpoint(dialog.Breakpoint));
            // Kept with the project and opened again, as after a new start: no code generated yet.
            _f.P.Reopen();
            // ClearAll drops the generated code, so the login that follows has to generate it
            // again for the kept breakpoint.
            SystemInstances.LanguageModelMgr.ClearAll();
            _f.P.Project.ActiveApplication = app;
            IGateway gateway = Login(_f.P, false, "");
            editor = _f.Open(pou);
            PELTELOR.ElreVia.Core.Commands.ICommand login = (PELTELOR.ElreVia.Core.Commands.ICommand)ComponentManager.Singleton.CreateInstance(new Guid("{3A1F6C20-8E4B-4D7A-9B52-0C6E1D2F3A41}"));
            IOnlineApplication application = SystemInstances.OnlineMgr.GetApplication(app);
            try
            {
                login.ExecuteBatch(login.CreateBatchArguments());
                // The breakpoint restored with the project is enabled by the login, although it
                // was never enabled before.
                Assert.True(Manager.GetBreakpoints(app).Single().IsEnabled);
                RunOnApplication("app.set_prepared_value('PLC_PRG.x', '42')\napp.write_prepared_values()\n");
                PumpUntil(() => Box(editor, "PLC_PRG.x").GetValueString() == "42"); // shared with the script's watch: read again after it
                object monitoring = Field<object>(OnlineModeOf(editor.Panes[1]), "_inlineMonitoring");
                System.Collections.IDictionary boxes = Field<System.Collections.IDictionary>(monitoring, "_offsetToWatchBox");
                Assert.Equal(new[] { "42" }, boxes.Values.Cast<WatchBox>().Select(b => b.GetValueString()).ToArray());

                application.Start();
                Assert.Equal(ApplicationState.Halted, application.ApplicationState);
                // The Devices view names the application's state.
                ((IOnlineApplication5)application).Stop();
                PumpUntil(() => application.ApplicationState == ApplicationState.Stop);
                Assert.Equal("Application [stop]", NodeText(app, _f.P.Project.Handle));
            }
            finally
            {
                if (application.IsLoggedIn)
                    application.Logout();
                ((OnlineManager)SystemInstances.OnlineMgr).RemoveGateway(gateway.GatewayGuid);
            }
        }

        [Fact]
        public void LoginAfterACodeChangeSetsTheBreakpointWhoseConditionNamesAVariableOfItsPou()
        {
            Guid app = NewerPlcApplication();
            Guid pou = _f.P.Add(LanguageObjectProject.PouFactory, app, "PLC_PRG", Guid.Empty.ToString(), LanguageObjectProject.StFactory.ToString(), string.Empty, "PROGRAM PLC_PRG\nVAR\nx : INT;\nEND_VAR\n", "0");
            IEditorView editor = _f.Open(pou);
            EditorFrame.Type(editor.Panes[1], "x := x + 1;");
            _f.Frame.CloseView(editor);
            BreakpointDialog dialog = new BreakpointDialog();
            dialog.Initialize(new ObjectId(_f.P.Project.Handle, app), null, true);
            dialog.Show();
            Field<Button>(dialog, "_okButton").PerformClick();
            // At the first statement, with a condition on PLC_PRG's x.
            IBP bp = Manager.CreateBreakpoint(app, _f.P.Project.Handle, pou, dialog.Breakpoint.Position, null, null, HitCountCondition.Always, 0, false, "x = 7");
            Assert.True(Manager.SetBreakpoint(bp));
            _f.P.Project.ActiveApplication = app;
            IGateway gateway = Login(_f.P, false, "");
            IOnlineApplication application = SystemInstances.OnlineMgr.GetApplication(app);
            try
            {
                PELTELOR.ElreVia.Core.Commands.ICommand login = (PELTELOR.ElreVia.Core.Commands.ICommand)ComponentManager.Singleton.CreateInstance(new Guid("{3A1F6C20-8E4B-4D7A-9B52-0C6E1D2F3A41}"));
                login.ExecuteBatch(new string[0]);
                // Enabled while logged in. Then the application is logged out and a second
                // statement is typed, so the next login meets changed code.
                Assert.True(Manager.EnableBreakpoint(bp));
                application.Logout();
                editor = _f.Open(pou);
                EditorFrame.Type(editor.Panes[1], "\nx := 0;");
                // Logged in again to the older code (then downloaded): the condition is read in PLC_PRG ("Not supported." before).
                login.ExecuteBatch(new string[0]);
                Assert.True(application.IsLoggedIn);
                Assert.True(Manager.GetBreakpoints(app).Single().IsEnabled);
            }
            finally
            {
                if (application.IsLoggedIn)
                    application.Logout();
                ((OnlineManager)SystemInstances.OnlineMgr).RemoveGateway(gateway.GatewayGuid);
            }
        }

        /// <summary>The watch box of the expression in the editor's text.</summary>
        static WatchBox Box(IEditorView editor, string stExpression)
        {
            // Only the body pane's boxes are searched. First throws InvalidOperationException
            // unless a box's expression text equals stExpression exactly, for example "PLC_PRG.x".
            // With several boxes for one expression, the first in dictionary order is returned.
            object monitoring = Field<object>(OnlineModeOf(editor.Panes[1]), "_inlineMonitoring");
            return Field<System.Collections.IDictionary>(monitoring, "_offsetToWatchBox").Values.Cast<WatchBox>()
                .First(b => b.OnlineVarRef.Expression.ToString() == stExpression);
        }

        /// <summary>Pumps until the condition holds (the values are read cyclically).</summary>
        static void PumpUntil(Func<bool> condition)
        {
            // At most 50 pumps and no sleeps. The helper doesn't fail when the condition never
            // holds, so each caller asserts afterwards.
            for (int i = 0; i < 50 && !condition(); i++)
                EditorFrame.Pump();
        }

        [Fact]
        public void WriteForceAndUnforceOfTheFrameActOnTheValuesPreparedInTheEditor()
        {
            Guid app = NewerPlcApplication();
            Guid pou = _f.P.Add(LanguageObjectProject.PouFactory, app, "PLC_PRG", Guid.Empty.ToString(), LanguageObjectProject.StFactory.ToString(), string.Empty, "PROGRAM PLC_PRG\nVAR\ncounter : DINT;\nflag : BOOL;\nlast : DINT;\nEND_VAR\n", "0");
            IEditorView editor = _f.Open(pou);
            EditorFrame.Type(editor.Panes[1], "IF flag THEN counter := counter + 1; END_IF;\nlast := counter;");
            _f.P.Project.ActiveApplication = app;
            IGateway gateway = Login(_f.P, false, "");
            // Creates a new command instance on each call, so the login command run below is a
            // separate object from write, force and unforce.
            Func<string, PELTELOR.ElreVia.Core.Commands.ICommand> command = stGuid => (PELTELOR.ElreVia.Core.Commands.ICommand)ComponentManager.Singleton.CreateInstance(new Guid(stGuid));
            PELTELOR.ElreVia.Core.Commands.ICommand write = command("{3A1F6C20-8E4B-4D7A-9B52-0C6E1D2F3A45}");
            PELTELOR.ElreVia.Core.Commands.ICommand force = command("{3A1F6C20-8E4B-4D7A-9B52-0C6E1D2F3A46}");
            PELTELOR.ElreVia.Core.Commands.ICommand unforce = command("{3A1F6C20-8E4B-4D7A-9B52-0C6E1D2F3A47}");
            IOnlineApplication application = SystemInstances.OnlineMgr.GetApplication(app);
            try
            {
                // Unforce is disabled before the login. After it, write stays disabled until a
                // value is prepared.
                Assert.False(unforce.Enabled);
                command("{3A1F6C20-8E4B-4D7A-9B52-0C6E1D2F3A41}").ExecuteBatch(new string[0]);
                EditorFrame.Pump();
                Assert.False(write.Enabled);
                // Prepared as the editor prepares them: a literal typed for the DINT, the BOOL by double-click.
                object value = null;
                PELTELOR.ElreVia.Core.LanguageModel.TypeClass typeClass = PELTELOR.ElreVia.Core.LanguageModel.TypeClass.None;
                SystemInstances.LanguageModelMgr.GetConverterFromIEC().GetLiteralValue("42", ref value, ref typeClass);
                Box(editor, "PLC_PRG.counter").OnlineVarRef.PreparedValue = value;
                // The BOOL is prepared as true directly. The DINT gets the value that the IEC
                // converter parsed from "42".
                Box(editor, "PLC_PRG.flag").OnlineVarRef.PreparedValue = true;
                Assert.True(write.Enabled);
                write.ExecuteBatch(new string[0]);
                PumpUntil(() => Box(editor, "PLC_PRG.counter").GetValueString() == "42");
                Assert.Equal("42", Box(editor, "PLC_PRG.counter").GetValueString());
                Assert.Equal("TRUE", Box(editor, "PLC_PRG.flag").GetValueString());
                // Write is disabled again once the prepared values have been written.
                Assert.False(write.Enabled);

                // 7L, a long, is prepared for the DINT and forced. The box must then show 7.
                Box(editor, "PLC_PRG.counter").OnlineVarRef.PreparedValue = 7L;
                force.ExecuteBatch(new string[0]);
                PumpUntil(() => Box(editor, "PLC_PRG.counter").GetValueString() == "7");
                Assert.Equal("7", Box(editor, "PLC_PRG.counter").GetValueString());
                // The second use of counter (last := counter) shows it forced too.
                Assert.Equal(new[] { true, true }, Field<System.Collections.IDictionary>(Field<object>(OnlineModeOf(editor.Panes[1]), "_inlineMonitoring"), "_offsetToWatchBox")
                    .Values.Cast<WatchBox>().Where(b => b.OnlineVarRef.Expression.ToString() == "PLC_PRG.counter").Select(b => b.IsForced()));

                // After Unforce the box reports not forced at once, without pumping.
                unforce.ExecuteBatch(new string[0]);
                Assert.False(Box(editor, "PLC_PRG.counter").IsForced());
            }
            finally
            {
                if (application.IsLoggedIn)
                    application.Logout();
                ((OnlineManager)SystemInstances.OnlineMgr).RemoveGateway(gateway.GatewayGuid);
            }
        }
    }
}
