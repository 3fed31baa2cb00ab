/*
 * Tests the alarm configuration of an application: whether Add Object offers it, the storage and
 * classes it creates, the library it brings in, the code it generates and the storage file a
 * download puts on the device. Each test gets its own TaskProject in _p, and Dispose releases it.
 * AddAlarmPlc imports a copy of the test PLC description under a chosen id and adds a PLC built
 * from it. When that id is "1000 0001", the copy replaces the test PLC's own description, so those
 * tests import the original file again in their finally blocks. The two online tests also add a
 * local gateway and remove it when they end.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.OnlineManager;
using PELTELOR.ElreVia.ScriptEngine;
using Xunit;

namespace Program.Tests
{
    // Part 084 AlarmConfigurationObjects: the Alarm Configuration of an application whose device has the
    // target setting alarmmanager\alarms, with the alarm classes and the storage that its event listener adds.
    public class Part084_AlarmConfigurationObjects : IDisposable
    {
        /// <summary>
        /// Identifies the command that AddAlarmPlc runs through the command manager to insert a
        /// device into the project.
        /// </summary>
        static readonly Guid AddDevice = new Guid("{B3FFC7BE-394A-4e9c-8E85-2FE445849EF6}");
        /// <summary>
        /// Factory passed to _p.Add to create each alarm configuration in these tests.
        /// </summary>
        public static readonly Guid AlarmConfigurationFactory = new Guid("{9648A4D4-B4EA-4911-BF8B-CB330FFEE21B}");

        /// <summary>
        /// xUnit builds a new instance of the class for each test, so each test starts with a fresh
        /// project and no objects are shared between tests.
        /// </summary>
        readonly TaskProject _p = new TaskProject();

        public void Dispose()
        {
            _p.Dispose();
        }

        /// <summary>A second PLC (the test PLC, whose description has alarms, under the id given) and gives its Application.</summary>
        public static Guid AddAlarmPlc(TaskProject p, string stName, string stId = "1000 0084")
        {
            // The description is loaded, given the id in stId and saved next to the project, so
            // the import registers a device under that id and leaves the shipped file unchanged.
            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(Platform.BinFolder, "Data", "Devices", "TestPlc.devdesc.xml"));
            doc.SelectSingleNode("//DeviceIdentification/Id").InnerText = stId;
            string stFile = Path.Combine(Path.GetDirectoryName(p.Project.Path), "AlarmPlc.devdesc.xml");
            doc.Save(stFile);
            PELTELOR.ElreVia.Core.Device.IDeviceIdentification id = ((IDeviceRepository)SystemInstances.Get(typeof(IDeviceRepository).FullName)).ImportDevice(stFile, null);
            // With "1000 0001" the import overwrites the test PLC's own entry, and the caller
            // restores it by importing TestPlc.devdesc.xml again. Any other id is a new device and
            // is recorded in p.Installed.
            if (stId != "1000 0001")    // the sample test PLC is put back by its test
                p.Installed.Add(id);
            ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(AddDevice,
                p.Project.Handle.ToString(), Guid.Empty.ToString(), "-1", "4096", stId, "1.0.0.0", stName);
            // Single throws unless exactly one object has the name stName. The application is then
            // found two levels down, under "Plc Logic".
            return p.Child(p.Child(SystemInstances.ObjectMgr.GetAllObjects(p.Project.Handle, stName).Single(), "Plc Logic"), "Application");
        }

        [Fact]
        public void AddObjectOffersOneAlarmConfigurationWhereTheDeviceHasAlarmsAndItIsFoundAfterReopening()
        {
            // The sample test PLC's description sets alarmmanager\alarms.
            Assert.Contains("Alarm Configuration...", _p.AddObjectEntries(_p.Application));
            // Uses the default id "1000 0084", so PLC2 is a separate device type with alarms, and
            // the test PLC entry is left as it was.
            Guid app2 = AddAlarmPlc(_p, "PLC2");
            Assert.Contains("Alarm Configuration...", _p.AddObjectEntries(app2));

            Guid configuration = _p.Add(AlarmConfigurationFactory, app2, "Alarm Configuration");

            // Once the application has a configuration, the entry is gone. Each application
            // therefore gets at most one configuration.
            Assert.DoesNotContain("Alarm Configuration...", _p.AddObjectEntries(app2));
            // The children are compared in order: the storage and the three alarm classes that the
            // new configuration creates.
            Assert.Equal(new[] { "AlarmStorage", "Error", "Info", "Warning" }, _p.Children(configuration));
            _p.Reopen();
            // After Reopen, the application is found again through the object names instead of by
            // the Guid it had before.
            app2 = _p.Child(_p.Child(SystemInstances.ObjectMgr.GetAllObjects(_p.Project.Handle, "PLC2").Single(), "Plc Logic"), "Application");
            Assert.Equal(new[] { "AlarmStorage", "Error", "Info", "Warning" }, _p.Children(_p.Child(app2, "Alarm Configuration")));
        }

        [Fact]
        public void AReopenedAlarmConfigurationOpensItsLibrary()
        {
            // The stand-in libraries (bin/Data/Libraries/Libraries.py) in a library repository "Part084" of its own.
            IScriptExecutor executor = ((IScriptEngine)SystemInstances.Get(typeof(IScriptEngine).FullName)).CreateScriptExecutor();
            // Drivers are loaded before the script runs. The script reads "target" as the folder
            // that holds the library repository and "name" as the repository's name.
            executor.LoadDrivers();
            executor.ProvideObjectForScript("target", Path.GetDirectoryName(_p.Project.Path));
            executor.ProvideObjectForScript("name", "Part084");
            executor.ExecuteFile(Path.Combine(Platform.BinFolder, "Data", "Libraries", "Libraries.py"));
            try
            {
                // The configuration puts the placeholder AlarmManager into the application's library manager.
                _p.Add(AlarmConfigurationFactory, _p.Application, "Alarm Configuration");
                // Reopening makes the library manager resolve its libraries again. A missing
                // AlarmManager would then be reported under the library manager's message
                // category.
                _p.Reopen();

                // The category may not exist when nothing was reported. A null category is treated
                // as an empty message list, so the assertion passes.
                IMessageCategory category = SystemInstances.MessageStorage.Categories.SingleOrDefault(c => c is LibManObjectMessageCategory);
                Assert.DoesNotContain(category == null ? new IMessage[0] : SystemInstances.MessageStorage.GetMessages(category),
                    m => m.Text.Contains("AlarmManager"));
            }
            finally
            {
                // Removes the "Part084" repository even when the test fails, so later tests do not
                // see its libraries.
                Part018_ScriptDriverLibMan.RunScript("for r in librarymanager.repositories:\n    if r.name == 'Part084':\n        librarymanager.remove_repository(r, False)\n");
            }
        }

        [Fact]
        public void TheStoragesListingOfTheDevicesFilesThatCompletesAtOnceIsCheckedOnce()
        {
            // In the main window the download runs on a thread of its own, where the device's listing of its
            // files completes at once; the storage then checks the listing itself, as its callback is not run.
            AddAlarmPlc(_p, "PLC2", "1000 0001");
            Guid plc2 = SystemInstances.ObjectMgr.GetAllObjects(_p.Project.Handle, "PLC2").Single();
            OnlineManager onlineMgr = (OnlineManager)SystemInstances.OnlineMgr;
            // The first gateway parameter is set to "localhost", and the gateway uses the first
            // available driver. Device address "0001" is then written into PLC2's communication
            // settings.
            IGatewayParams parameters = onlineMgr.CreateGatewayParams();
            parameters[0] = "localhost";
            IGateway gateway = onlineMgr.AddGateway("Part084 Local", onlineMgr.GetGatewayDrivers()[0].DriverGuid, parameters);
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_p.Project.Handle, plc2);
            ((IDeviceObject)mo.Object).CommunicationSettings.Gateway = gateway.GatewayGuid;
            ((IDeviceObject)mo.Object).CommunicationSettings.Address = gateway.Driver.CreateDeviceAddress("0001");
            // SetObject stores the changed settings so that the online device created next picks
            // up the gateway and the address.
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            // Reuses an online device that already exists for PLC2 and creates one only when there
            // is none.
            IOnlineDevice3 device = (IOnlineDevice3)(SystemInstances.OnlineMgr.GetOnlineDevice(plc2) ?? SystemInstances.OnlineMgr.CreateOnlineDevice(plc2));
            // A main frame is shown so that the listing runs in the same setting as in the main
            // window.
            MainFrame frame = new MainFrame();
            SystemInstances.Engine.Frame = frame;
            frame.Show();
            device.Connect();
            try
            {
                IDirectoryFunctionService files = device.CreateDirFunctionService();
                int nChecks = 0;
                Exception error = null;
                // Each run of the callback counts once and ends the asynchronous call. The
                // expected count of 1 shows it ran exactly once.
                AsyncCallback check = result => { nChecks++; files.EndGetDirectoryInfo(result); };
                Thread download = new Thread(() =>
                {
                    try
                    {
                        IAsyncResult result = files.BeginGetDirectoryInfos(check, files, string.Empty, true);
                        // When the listing completes synchronously, the thread runs the callback
                        // itself. If the service also invoked the callback, nChecks would be 2 and
                        // the test would fail.
                        if (result.CompletedSynchronously)
                            check(result);
                    }
                    catch (Exception e)
                    {
                        // The exception is kept and checked on the test thread. An exception left
                        // unhandled on a separate thread would end the process instead of failing
                        // the test.
                        error = e;
                    }
                });
                download.Start();
                // Waits in 10 ms steps and pumps window messages in between, so work the thread
                // sends to the UI thread can finish instead of blocking.
                while (!download.Join(10))
                    Application.DoEvents();

                Assert.Null(error);
                Assert.Equal(1, nChecks);
            }
            finally
            {
                // Cleanup disconnects first, then clears and disposes the frame, removes the
                // gateway and restores the test PLC description.
                device.Disconnect();
                SystemInstances.Engine.Frame = null;
                frame.Dispose();
                onlineMgr.RemoveGateway(gateway.GatewayGuid);
                ((IDeviceRepository)SystemInstances.Get(typeof(IDeviceRepository).FullName)).ImportDevice(
                    Path.Combine(Platform.BinFolder, "Data", "Devices", "TestPlc.devdesc.xml"), null);
            }
        }

        [Fact]
        public void DownloadPutsTheStoragesDatabaseFileOnTheDevice()
        {
            // The stand-in device is the test PLC: its description gets the alarms until the test ends.
            Guid app2 = AddAlarmPlc(_p, "PLC2", "1000 0001");
            _p.Add(AlarmConfigurationFactory, app2, "Alarm Configuration");
            Guid plc2 = SystemInstances.ObjectMgr.GetAllObjects(_p.Project.Handle, "PLC2").Single();
            OnlineManager onlineMgr = (OnlineManager)SystemInstances.OnlineMgr;
            IGatewayParams parameters = onlineMgr.CreateGatewayParams();
            parameters[0] = "localhost";
            IGateway gateway = onlineMgr.AddGateway("Part084 Local", onlineMgr.GetGatewayDrivers()[0].DriverGuid, parameters);
            // The script file gets a unique name in the temp folder, so parallel or repeated runs
            // do not collide. It is deleted in the finally block.
            string stPath = Path.Combine(Path.GetTempPath(), "part084_" + Guid.NewGuid().ToString("N") + ".py");
            // The script gives PLC2 the gateway and address "0001", then logs in to its
            // application with OnlineChangeOption.Never, which downloads the application.
            File.WriteAllText(stPath, "proj = projects.primary\n" +
                "plc = proj.find('PLC2', True)[0]\n" +
                "plc.set_gateway_and_address('" + gateway.GatewayGuid + "', '0001')\n" +
                "app = online.create_online_application(plc.find('Application', True)[0])\n" +
                "app.login(OnlineChangeOption.Never, True)\n");
            IScriptExecutor executor = ((IScriptEngine)SystemInstances.Get(typeof(IScriptEngine).FullName)).CreateScriptExecutor();
            executor.LoadDrivers();
            try
            {
                executor.ExecuteFile(stPath);
                Assert.True(SystemInstances.OnlineMgr.GetApplication(app2).IsLoggedIn);

                IDirectoryFunctionService files = ((IOnlineDevice3)SystemInstances.OnlineMgr.GetOnlineDevice(plc2)).CreateDirFunctionService();
                // Lists the device's root folder. The storage's database file must be among the
                // entries after the download.
                IAsyncResult result = files.BeginGetDirectoryInfos(null, null, string.Empty, true);
                Assert.Contains("Application.alarmstorage.sqlite", files.EndGetDirectoryInfo(result).Select(info => info.Name));
                // Deletes the file from the device, so the next test does not find one left
                // behind.
                files.EndDeleteFile(files.BeginDeleteFile(null, null, "Application.alarmstorage.sqlite"));
            }
            finally
            {
                File.Delete(stPath);
                // Logs out only when the login succeeded, so cleanup still runs after a failed
                // login.
                if (SystemInstances.OnlineMgr.GetApplication(app2).IsLoggedIn)
                    SystemInstances.OnlineMgr.GetApplication(app2).Logout();
                onlineMgr.RemoveGateway(gateway.GatewayGuid);
                ((IDeviceRepository)SystemInstances.Get(typeof(IDeviceRepository).FullName)).ImportDevice(
                    Path.Combine(Platform.BinFolder, "Data", "Devices", "TestPlc.devdesc.xml"), null);
            }
        }

        [Fact]
        public void TheCodeOfAnAlarmConfigurationWithoutGroupsOrAlarmsDeclaresNoArrayUpToMinusOne()
        {
            Guid configuration = _p.Add(AlarmConfigurationFactory, _p.Application, "Alarm Configuration");
            // An empty configuration has zero items. A bound written as count minus one would give
            // an array such as [0..-1], which the code must not contain.
            Assert.DoesNotContain("..-1]", ((ILanguageModelProvider)_p.Read<IAlarmConfigurationObject>(configuration)).GetLanguageModel());

            // The configuration is checked again once it has one empty group, and the group's own
            // code is checked too.
            Guid group = _p.Add(new Guid("{060F8799-F661-4043-8D59-FE05CD42AB6A}"), configuration, "AlarmGroup");
            Assert.DoesNotContain("..-1]", ((ILanguageModelProvider)_p.Read<IAlarmConfigurationObject>(configuration)).GetLanguageModel());
            Assert.DoesNotContain("..-1]", ((ILanguageModelProvider)_p.Read<IAlarmGroupObject>(group)).GetLanguageModel());
        }

        [Fact]
        public void TheMinimumPendingTimeOfAnEventIsSetOnTheGroupsEvent()
        {
            Guid configuration = _p.Add(AlarmConfigurationFactory, _p.Application, "Alarm Configuration");
            Guid group = _p.Add(new Guid("{060F8799-F661-4043-8D59-FE05CD42AB6A}"), configuration, "AlarmGroup");
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_p.Project.Handle, group);
            IAlarm alarm = (IAlarm)ComponentManager.Singleton.CreateInstance(new Guid("{24DB3D30-991E-4330-9002-3D2815BBA445}"));
            alarm.ID = "1";
            alarm.ObservationType = (IObservationType)ComponentManager.Singleton.CreateInstance(new Guid("{747C23BA-4267-4407-BBE0-2E3D0C150C3C}"));
            // The time is an IEC duration literal. It must reach the generated code unchanged as
            // the argument of SetMinPendingTime.
            alarm.MinPendingTime = "T#2s";
            ((IAlarmGroupObject)mo.Object).AddAlarm(alarm);
            SystemInstances.ObjectMgr.SetObject(mo, true, null);

            string stCode = ((ILanguageModelProvider)_p.Read<IAlarmGroupObject>(group)).GetLanguageModel();
            Assert.Contains("gen_ArrAllEvents[0].SetMinPendingTime(T#2s);", stCode);
            // Removing gen_ArrAllAlarmsAndEvents first keeps that longer name from matching the
            // prefix gen_ArrAllAlarms. For example, "gen_ArrAllAlarmsAndEvents[0]" becomes "[0]",
            // and only a standalone use of the alarm array is left to fail the check.
            Assert.DoesNotContain("gen_ArrAllAlarms", stCode.Replace("gen_ArrAllAlarmsAndEvents", ""));
        }

        [Fact]
        public void AnExecutablesPathWithADollarSignIsWrittenIntoTheCommandsLiteralAsItIs()
        {
            Guid configuration = _p.Add(AlarmConfigurationFactory, _p.Application, "Alarm Configuration");
            Guid error = _p.Child(configuration, "Error");
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_p.Project.Handle, error);
            IAlarmClassObject alarmClass = (IAlarmClassObject)mo.Object;
            IAlarmNotificationAction action = ((IAlarmNotificationActionFactory)ComponentManager.Singleton.CreateInstance(
                new Guid("{A8EA5042-02A0-4953-8709-91E7BF1B297E}"))).CreateInstance(alarmClass.AcknowledgeMethod);
            IExecuteNotifiable execute = (IExecuteNotifiable)ComponentManager.Singleton.CreateInstance(new Guid("{084D18AD-0BBB-4941-AC36-893CB95A791E}"));
            execute.Executable = @"\\server\c$\tools\notify.exe";
            execute.Parameters = new[] { "-m", "Motor" };
            action.Executable = execute;
            action.AddRelevantTransition(AlarmStateTransition.Acknowledge);
            alarmClass.AddNotificationAction(action);
            SystemInstances.ObjectMgr.SetObject(mo, true, null);

            // In IEC 61131-3 string literals, $ starts an escape, so "c$" is written as "c$$". The
            // parameters follow the executable, separated by spaces.
            Assert.Contains(@"stCmd := '\\server\c$$\tools\notify.exe -m Motor';", ((ILanguageModelProvider)_p.Read<IAlarmClassObject>(error)).GetLanguageModel());
        }

        [Fact]
        public void TheParametersOfAnExecuteNotifiableWithoutParametersAreEmptyTextToReadAndEdit()
        {
            IExecuteNotifiable execute = (IExecuteNotifiable)ComponentManager.Singleton.CreateInstance(new Guid("{084D18AD-0BBB-4941-AC36-893CB95A791E}"));
            // The object must accept the executable name before its parameter text can be read or
            // edited.
            Assert.True(execute.DeriveConfiguration("notify.exe"));

            // With no parameters, the table cell shows an empty string.
            Assert.Equal("", execute.GetContentString(EditorPosition.TABLE_EXECUTENOTIFIABLE_PARAMETERS));
            // Inserting at position 0 with length 0 into the empty text gives "-m Motor". That
            // text is split at the space into two parameters.
            execute.Replace(EditorPosition.TABLE_EXECUTENOTIFIABLE_PARAMETERS, 0, 0, "-m Motor");
            Assert.Equal(new[] { "-m", "Motor" }, execute.Parameters);
        }
    }
}
