using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.NavigatorControl;
using PELTELOR.ElreVia.OnlineManager;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.ScriptEngine;
using PELTELOR.ElreVia.STObject;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 142, the script object `online`: an application of the project logged in on the stand-in
    /// device behind the gateway of this machine (stubs/native/GWClient.c), its values, and the
    /// objects that are no application.
    /// </summary>
    public class Part142_ScriptDriverOnline : IDisposable
    {
        private static readonly Guid ScriptCategoryGuid = new Guid("{194B48A9-AB51-43ae-B9A9-51D3EDAADDF3}");

        private readonly LanguageObjectProject _project = new LanguageObjectProject();
        private IGateway _gateway;

        public void Dispose()
        {
            if (_gateway != null)
                ((OnlineManager)SystemInstances.OnlineMgr).RemoveGateway(_gateway.GatewayGuid);
            _project.Dispose();
        }

        /// <summary>Runs the script in an executor with all drivers; the texts it printed.</summary>
        private static List<string> RunScript(string stSource)
        {
            IScriptExecutor executor = ((IScriptEngine)SystemInstances.Get(typeof(IScriptEngine).FullName)).CreateScriptExecutor();
            executor.LoadDrivers();
            string stPath = Path.Combine(Path.GetTempPath(), "part142_" + Guid.NewGuid().ToString("N") + ".py");
            File.WriteAllText(stPath, stSource);
            List<string> texts = new List<string>();
            MessageEventHandler handler = (category, message) =>
            {
                TypeGuidAttribute attribute = TypeGuidAttribute.FromObject(category);
                if (attribute != null && attribute.Guid == ScriptCategoryGuid)
                    texts.Add(message.Text);
            };
            SystemInstances.MessageStorage.MessageAdded += handler;
            try
            {
                executor.ExecuteFile(stPath);
            }
            finally
            {
                SystemInstances.MessageStorage.MessageAdded -= handler;
                File.Delete(stPath);
            }
            return texts;
        }

        /// <summary>The gateway of this machine, added through the online manager as the user adds one.</summary>
        private string AddLocalGateway()
        {
            OnlineManager onlineMgr = (OnlineManager)SystemInstances.OnlineMgr;
            IGatewayParams parameters = onlineMgr.CreateGatewayParams();
            parameters[0] = "localhost";
            _gateway = onlineMgr.AddGateway("Part142 Local", onlineMgr.GetGatewayDrivers()[0].DriverGuid, parameters);
            return "proj = projects.primary\n" +
                "proj.find('PLC', True)[0].set_gateway_and_address('" + _gateway.GatewayGuid + "', '0001')\n";
        }

        [Fact]
        public void ScriptConnectsToTheStandInDeviceAndDisconnects()
        {
            List<string> texts = RunScript(AddLocalGateway() +
                "dev = online.create_online_device(proj.find('PLC', True)[0])\n" +
                "dev.connect()\n" +
                "print(dev.connected, dev.shared_connected)\n" +
                "dev.disconnect()\n" +
                "print(dev.connected)\n");

            Assert.Equal(new[] { "True True", "False" }, texts.ToArray());
        }

        [Fact]
        public void ScriptLogsInStartsWritesReadsForcesAndLogsOut()
        {
            _project.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\tx : INT;\nEND_VAR\n");
            List<string> texts = RunScript("import time\n" + AddLocalGateway() +
                "app = online.create_online_application(proj.find('Application', True)[0])\n" +
                "app.login(OnlineChangeOption.Never, True)\n" +
                "print(app.is_logged_in, app.application_state == ApplicationState.Run_Stopped)\n" +
                "app.start()\n" +
                "print(app.application_state == ApplicationState.Run_Running)\n" +
                "app.set_prepared_value('PLC_PRG.x', '42')\n" +
                "app.write_prepared_values()\n" +
                "print(app.read_value('PLC_PRG.x'))\n" +
                "app.set_prepared_value('PLC_PRG.x', '7')\n" +
                "app.force_prepared_values()\n" +
                // The values are monitored cyclically: the forced value is read in the next cycle.
                "time.sleep(0.5)\n" +
                "print(app.read_value('PLC_PRG.x'))\n" +
                "app.unforce_all_values()\n" +
                // Released, the variable takes written values again.
                "app.set_prepared_value('PLC_PRG.x', '5')\n" +
                "app.write_prepared_values()\n" +
                "time.sleep(0.5)\n" +
                "print(app.read_value('PLC_PRG.x'))\n" +
                "app.stop()\n" +
                "print(app.application_state == ApplicationState.Run_Stopped)\n" +
                "app.logout()\n" +
                "print(app.is_logged_in)\n");

            Assert.Equal(new[] { "True True", "True", "42", "7", "5", "True", "False" }, texts.ToArray());
        }

        [Fact]
        public void EnumerationVariableIsWrittenAndRead()
        {
            _project.Add(new Guid("{661FEE33-9787-4975-9672-A21A5E4D3FB2}"), _project.Application, "E_Mode", "TYPE E_Mode :\n(\n\tIdle := 0,\n\tError := 2\n);\nEND_TYPE\n");
            _project.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\te : E_Mode;\nEND_VAR\n");
            List<string> texts = RunScript(AddLocalGateway() +
                "app = online.create_online_application(proj.find('Application', True)[0])\n" +
                "app.login(OnlineChangeOption.Never, True)\n" +
                "app.set_prepared_value('PLC_PRG.e', '2')\n" +
                "app.write_prepared_values()\n" +
                "print(app.read_value('PLC_PRG.e'))\n" +
                "app.logout()\n");

            Assert.Equal(new[] { "2" }, texts.ToArray());
        }

        /// <summary>Read on the same online object right after a write: the value written (the one read before came back).</summary>
        [Fact]
        public void AValueReadAgainRightAfterAWriteIsTheValueWritten()
        {
            _project.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\tcounter : DINT;\nEND_VAR\n");
            List<string> texts = RunScript(AddLocalGateway() +
                "app = online.create_online_application(proj.find('Application', True)[0])\n" +
                "app.login(OnlineChangeOption.Never, True)\n" +
                "app.set_prepared_value('PLC_PRG.counter', '123')\n" +
                "app.write_prepared_values()\n" +
                "print(app.read_value('PLC_PRG.counter'))\n" +
                "app.set_prepared_value('PLC_PRG.counter', '77')\n" +
                "app.write_prepared_values()\n" +
                "print(app.read_value('PLC_PRG.counter'))\n" +
                "app.logout()\n");

            Assert.Equal(new[] { "123", "77" }, texts.ToArray());
        }

        /// <summary>Logout and a login again (online change never) of unchanged code: the same object reads the value the device kept.</summary>
        [Fact]
        public void TheSameObjectReadsAgainAfterLogoutAndLoginOfUnchangedCode()
        {
            _project.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\ty : INT;\nEND_VAR\n");
            List<string> texts = RunScript(AddLocalGateway() +
                "app = online.create_online_application(proj.find('Application', True)[0])\n" +
                "app.login(OnlineChangeOption.Never, True)\n" +
                "app.set_prepared_value('PLC_PRG.y', '9')\n" +
                "app.write_prepared_values()\n" +
                "print(app.read_value('PLC_PRG.y'))\n" +
                "app.logout()\n" +
                "app.login(OnlineChangeOption.Never, True)\n" +
                "print(app.read_value('PLC_PRG.y'))\n" +
                "app.logout()\n");

            Assert.Equal(new[] { "9", "9" }, texts.ToArray());
        }

        [Fact]
        public void ANameThatTheApplicationDoesNotDeclareIsAnArgumentError()
        {
            _project.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\tx : INT;\nEND_VAR\n");
            List<string> texts = RunScript("import System\n" + AddLocalGateway() +
                "app = online.create_online_application(proj.find('Application', True)[0])\n" +
                "app.login(OnlineChangeOption.Never, True)\n" +
                "try:\n" +
                "    app.read_value('PLC_PRG.nosuch')\n" +
                "except System.ArgumentException as e:\n" +
                "    print('ArgumentException')\n" +
                "app.logout()\n");

            Assert.Equal(new[] { "ArgumentException" }, texts.ToArray());
        }

        /// <summary>A STRING holds its whole value (it held its first character) and leaves the next variable as it is.</summary>
        [Fact]
        public void AStringIsWrittenAndReadWholeBesideTheNextVariable()
        {
            _project.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\tsName : STRING;\n\tn : INT;\nEND_VAR\n");
            List<string> texts = RunScript(AddLocalGateway() +
                "app = online.create_online_application(proj.find('Application', True)[0])\n" +
                "app.login(OnlineChangeOption.Never, True)\n" +
                "app.set_prepared_value('PLC_PRG.n', '5')\n" +
                "app.set_prepared_value('PLC_PRG.sName', \"'hello world'\")\n" +
                "app.write_prepared_values()\n" +
                "print(app.read_value('PLC_PRG.sName'))\n" +
                "print(app.read_value('PLC_PRG.n'))\n" +
                "app.logout()\n");

            Assert.Equal(new[] { "'hello world'", "5" }, texts.ToArray());
        }

        /// <summary>A STRING(5) written longer keeps its first five characters and its terminator (it read six).</summary>
        [Fact]
        public void AStringOfALengthWrittenLongerKeepsItsFirstCharacters()
        {
            _project.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\tsShort : STRING(5);\nEND_VAR\n");
            List<string> texts = RunScript(AddLocalGateway() +
                "app = online.create_online_application(proj.find('Application', True)[0])\n" +
                "app.login(OnlineChangeOption.Never, True)\n" +
                "app.set_prepared_value('PLC_PRG.sShort', \"'abcdefgh'\")\n" +
                "app.write_prepared_values()\n" +
                "print(app.read_value('PLC_PRG.sShort'))\n" +
                "app.logout()\n");

            Assert.Equal(new[] { "'abcde'" }, texts.ToArray());
        }

        /// <summary>A WSTRING(n) takes its initial value, is written and read as a STRING(n), two bytes a character,
        /// beside the next variable (it read "The raw value could not be converted.").</summary>
        [Fact]
        public void AWStringIsWrittenAndReadAsAStringIs()
        {
            _project.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\twsName : WSTRING(5) := \"abc\";\n\tn : INT;\nEND_VAR\n");
            List<string> texts = RunScript(AddLocalGateway() +
                "app = online.create_online_application(proj.find('Application', True)[0])\n" +
                "app.login(OnlineChangeOption.Never, True)\n" +
                "print(app.read_value('PLC_PRG.wsName'))\n" +
                "app.set_prepared_value('PLC_PRG.n', '5')\n" +
                "app.set_prepared_value('PLC_PRG.wsName', '\"hello world\"')\n" +
                "app.write_prepared_values()\n" +
                "print(app.read_value('PLC_PRG.wsName'), app.read_value('PLC_PRG.n'))\n" +
                "app.logout()\n");

            Assert.Equal(new[] { "\"abc\"", "\"hello\" 5" }, texts.ToArray());
        }

        /// <summary>DATE, TOD, DT and LTIME take their initial values and are written and read as their literals (they had no value).</summary>
        [Fact]
        public void DateTodDtAndLTimeVariablesTakeTheirInitialValuesAndAreWrittenAndRead()
        {
            _project.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\tdDay : DATE := D#2024-01-31;\n\ttodAt : TOD := TOD#12:30:00.5;\n" +
                "\tdtAt : DT := DT#2024-01-31-12:30:00;\n\tltWait : LTIME := LTIME#1s500us;\nEND_VAR\n");
            string stRead = "print(*[app.read_value('PLC_PRG.' + v) for v in ('dDay', 'todAt', 'dtAt', 'ltWait')])\n";
            List<string> texts = RunScript(AddLocalGateway() +
                "app = online.create_online_application(proj.find('Application', True)[0])\n" +
                "app.login(OnlineChangeOption.Never, True)\n" + stRead +
                "app.set_prepared_value('PLC_PRG.dDay', 'D#2025-12-24')\n" +
                "app.set_prepared_value('PLC_PRG.todAt', 'TOD#08:00:00')\n" +
                "app.set_prepared_value('PLC_PRG.dtAt', 'DT#2025-12-24-18:00:01')\n" +
                "app.set_prepared_value('PLC_PRG.ltWait', 'LTIME#2ms3ns')\n" +
                "app.write_prepared_values()\n" + stRead +
                "app.logout()\n");

            Assert.Equal(new[] { "D#2024-01-31 TOD#12:30:00.5 DT#2024-01-31-12:30:00 LTIME#1s500us",
                "D#2025-12-24 TOD#08:00:00 DT#2025-12-24-18:00:01 LTIME#2ms3ns" }, texts.ToArray());
        }

        /// <summary>Part 090's code indicator after a download: an unchanged POU is Ok, one whose code changed since is Warning.</summary>
        [Fact]
        public void APouChangedAfterTheDownloadIsMarkedAsDifferingFromTheDevice()
        {
            Guid pou = _project.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\tx : INT;\nEND_VAR\n");
            RunScript(AddLocalGateway() + "app = online.create_online_application(proj.find('Application', True)[0])\n" +
                "app.login(OnlineChangeOption.Never, True)\napp.logout()\n");
            ICodeIndicatorService service = (ICodeIndicatorService)SystemInstances.Get(typeof(ICodeIndicatorService).FullName);
            IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Project.Handle, pou);
            SystemInstances.LanguageModelMgr.Compile(_project.Application);
            Assert.Equal(CodeIndicatorState.Ok, service.GetState(stub));

            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Project.Handle, pou);
            ((ISTImplementationObject)((IPOUObject)mo.Object).Implementation).TextDocument.Text = "x := 1;";
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            SystemInstances.LanguageModelMgr.Compile(_project.Application);
            Assert.Equal(CodeIndicatorState.Warning, service.GetState(stub));
        }

        [Fact]
        public void ScriptListsTheForcedExpressions()
        {
            _project.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\tx : INT;\nEND_VAR\n");
            IObjectFactory factory = (IObjectFactory)ComponentManager.Singleton.CreateInstance(Part109_GVLObject.GvlFactory);
            Guid gvl = SystemInstances.ObjectMgr.AddObject(_project.Project.Handle, _project.Application, Guid.NewGuid(), factory.Create(), "GVL", -1);
            factory.ObjectCreated(_project.Project.Handle, gvl);
            Part109_GVLObject.SetText(_project.Project, gvl, "VAR_GLOBAL\r\n\tg : INT;\r\nEND_VAR");
            List<string> texts = RunScript(AddLocalGateway() +
                "app = online.create_online_application(proj.find('Application', True)[0])\n" +
                "app.login(OnlineChangeOption.Never, True)\n" +
                "app.set_prepared_value('GVL.g', '7')\n" +
                "app.force_prepared_values()\n" +
                "print(list(app.get_forced_expressions()))\n" +
                "app.unforce_all_values()\n" +
                "print(list(app.get_forced_expressions()))\n" +
                "app.logout()\n");

            Assert.Equal(new[] { "['GVL.g']", "[]" }, texts.ToArray());
        }

        /// <summary>The information that the device editor's Applications page shows by Details: what the download gave.</summary>
        [Fact]
        public void DeviceGivesTheApplicationInformationOfTheDownload()
        {
            _project.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\tx : INT;\nEND_VAR\n");
            RunScript(AddLocalGateway() + "online.create_online_application(proj.find('Application', True)[0]).login(OnlineChangeOption.Never, True)\n");
            IOnlineApplication application = SystemInstances.OnlineMgr.GetApplication(_project.Application);
            try
            {
                IOnlineApplicationInfo info = ((IOnlineApplication10)application).ReadApplicationInfo();

                Assert.Equal(Path.GetFileNameWithoutExtension(_project.Project.Path), info.ProjectName);
                Assert.Equal(ComponentManager.Singleton.ActiveProfileName, info.Profile);
            }
            finally
            {
                application.Logout();
            }
        }

        /// <summary>Details… of the device editor's Applications page while logged out reads the information, and Login after it logs in.</summary>
        [Fact]
        public void LoginAfterReadingTheApplicationInformationLoggedOutLogsIn()
        {
            _project.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\tx : INT;\nEND_VAR\n");
            RunScript(AddLocalGateway() + "online.create_online_application(proj.find('Application', True)[0]).login(OnlineChangeOption.Never, True)\n");
            IOnlineApplication application = SystemInstances.OnlineMgr.GetApplication(_project.Application);
            try
            {
                application.Logout();
                Assert.NotNull(((IOnlineApplication10)application).ReadApplicationInfo());
                Assert.True(application.Login(false));
            }
            finally
            {
                if (application.IsLoggedIn)
                    application.Logout();
            }
        }

        /// <summary>Online > Multiple Download... in the window: the active application is logged in to and downloaded.</summary>
        [Fact]
        public void MultipleDownloadOfTheMenuLogsInToTheActiveApplication()
        {
            _project.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\tx : INT;\nEND_VAR\n");
            RunScript(AddLocalGateway());
            _project.Project.ActiveApplication = _project.Application;
            PELTELOR.ElreVia.Core.Commands.ICommand command = (PELTELOR.ElreVia.Core.Commands.ICommand)ComponentManager.Singleton.CreateInstance(new Guid("{FE09B175-5F71-413a-B5ED-253520184B64}"));
            IOnlineApplication application = SystemInstances.OnlineMgr.GetApplication(_project.Application);
            try
            {
                command.ExecuteBatch(command.CreateBatchArguments());

                Assert.True(application.IsLoggedIn);
            }
            finally
            {
                application.Logout();
            }
        }

        /// <summary>Multiple Download where the device holds the application already: the code is generated as at the
        /// frame's Login, so a name that nothing declares stops it with the download's message, logged out.</summary>
        [Fact]
        public void MultipleDownloadWithAnErrorInTheCodeStopsLoggedOutWhereTheDeviceHoldsTheApplication()
        {
            Guid pou = _project.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\tx : INT;\nEND_VAR\n");
            RunScript(AddLocalGateway());
            _project.Project.ActiveApplication = _project.Application;
            PELTELOR.ElreVia.Core.Commands.ICommand command = (PELTELOR.ElreVia.Core.Commands.ICommand)ComponentManager.Singleton.CreateInstance(new Guid("{FE09B175-5F71-413a-B5ED-253520184B64}"));
            IOnlineApplication application = SystemInstances.OnlineMgr.GetApplication(_project.Application);
            command.ExecuteBatch(command.CreateBatchArguments());
            application.Logout();
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Project.Handle, pou);
            ((ISTImplementationObject)((IPOUObject)mo.Object).Implementation).TextDocument.Text = "y := 1;";
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            try
            {
                Assert.Throws<GenerateCodeFailedException>(() => command.ExecuteBatch(command.CreateBatchArguments()));
                Assert.False(application.IsLoggedIn);
            }
            finally
            {
                if (application.IsLoggedIn)
                    application.Logout();
            }
        }

        /// <summary>Online > Login with a name that nothing declares: the code can't be generated, so the login stops with
        /// the download's message and the application is not left logged in without code.</summary>
        [Fact]
        public void LoginOfTheMenuWithAnErrorInTheCodeStopsLoggedOut()
        {
            Guid pou = _project.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\tx : INT;\nEND_VAR\n");
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Project.Handle, pou);
            ((ISTImplementationObject)((IPOUObject)mo.Object).Implementation).TextDocument.Text = "y := 1;";
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            RunScript(AddLocalGateway());
            _project.Project.ActiveApplication = _project.Application;
            PELTELOR.ElreVia.Core.Commands.ICommand login = (PELTELOR.ElreVia.Core.Commands.ICommand)ComponentManager.Singleton.CreateInstance(new Guid("{3A1F6C20-8E4B-4D7A-9B52-0C6E1D2F3A41}"));
            IOnlineApplication application = SystemInstances.OnlineMgr.GetApplication(_project.Application);
            try
            {
                Assert.Throws<GenerateCodeFailedException>(() => login.ExecuteBatch(new string[0]));
                Assert.False(application.IsLoggedIn);
            }
            finally
            {
                if (application.IsLoggedIn)
                    application.Logout();
            }
        }

        /// <summary>The content that the device editor's Applications page shows by Content: the POUs of the download
        /// beside those of the project's last build, where a POU changed since the download differs.</summary>
        [Fact]
        public void DeviceGivesTheContentOfTheDownloadWhichAChangedPouMakesDifferFromTheProjects()
        {
            Guid pou = _project.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\tx : INT;\nEND_VAR\n");
            RunScript(AddLocalGateway() + "online.create_online_application(proj.find('Application', True)[0]).login(OnlineChangeOption.Never, True)\n");
            IOnlineApplication application = SystemInstances.OnlineMgr.GetApplication(_project.Application);
            try
            {
                string stDevice = ((IOnlineApplication14)application).ReadApplicationContent().ToString();
                Assert.Contains("PLC_PRG", stDevice);
                Assert.Equal(((ICompileContext9)SystemInstances.LanguageModelMgr.GetCompileContext(_project.Application)).GetApplicationContent().ToString(), stDevice);

                SystemInstances.ObjectMgr.RemoveObject(_project.Project.Handle, pou);
                _project.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\tx : INT;\n\ty : INT;\nEND_VAR\n");
                Assert.True(SystemInstances.LanguageModelMgr.GenerateCode(_project.Application, false, false));
                Assert.NotEqual(((ICompileContext9)SystemInstances.LanguageModelMgr.GetCompileContext(_project.Application)).GetApplicationContent().ToString(), stDevice);
                Assert.Equal(stDevice, ((IOnlineApplication14)application).ReadApplicationContent().ToString());
            }
            finally
            {
                application.Logout();
            }
        }

        /// <summary>After the download the variables hold their initial values, a structure's member too (all read 0).</summary>
        [Fact]
        public void TheDownloadGivesTheVariablesAndStructureMembersTheirInitialValues()
        {
            _project.Add(new Guid("{661FEE33-9787-4975-9672-A21A5E4D3FB2}"), _project.Application, "ST_Motor", "TYPE ST_Motor :\nSTRUCT\n\tspeed : INT;\n\tcount : DINT := 5;\nEND_STRUCT\nEND_TYPE\n");
            _project.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\tx : INT := 7;\n\tmotor : ST_Motor;\nEND_VAR\n");
            List<string> texts = RunScript(AddLocalGateway() +
                "app = online.create_online_application(proj.find('Application', True)[0])\n" +
                "app.login(OnlineChangeOption.Never, True)\n" +
                "print(app.read_value('PLC_PRG.x'), app.read_value('PLC_PRG.motor.count'))\n" +
                "app.logout()\n");

            Assert.Equal(new[] { "7 5" }, texts.ToArray());
        }

        /// <summary>A structure that EXTENDS another has its base's members: one is read with its initial value and written (it was no variable).</summary>
        [Fact]
        public void TheMemberThatAnExtendedStructureInheritsIsReadAndWritten()
        {
            _project.Add(new Guid("{661FEE33-9787-4975-9672-A21A5E4D3FB2}"), _project.Application, "ST_Base", "TYPE ST_Base :\nSTRUCT\n\ta : INT := 4;\nEND_STRUCT\nEND_TYPE\n");
            _project.Add(new Guid("{661FEE33-9787-4975-9672-A21A5E4D3FB2}"), _project.Application, "ST_Ext", "TYPE ST_Ext EXTENDS ST_Base :\nSTRUCT\n\tb : INT;\nEND_STRUCT\nEND_TYPE\n");
            _project.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\te : ST_Ext;\nEND_VAR\n");
            List<string> texts = RunScript(AddLocalGateway() +
                "app = online.create_online_application(proj.find('Application', True)[0])\n" +
                "app.login(OnlineChangeOption.Never, True)\n" +
                "print(app.read_value('PLC_PRG.e.a'))\n" +
                "app.set_prepared_value('PLC_PRG.e.a', '9')\n" +
                "app.write_prepared_values()\n" +
                "print(app.read_value('PLC_PRG.e.a'), app.read_value('PLC_PRG.e.b'))\n" +
                "app.logout()\n");

            Assert.Equal(new[] { "4", "9 0" }, texts.ToArray());
        }

        /// <summary>A function block that EXTENDS another has its base's variables in each instance: one is read with its initial value and written (the instance had none).</summary>
        [Fact]
        public void TheVariableThatAnExtendedFunctionBlockInheritsIsReadAndWritten()
        {
            _project.AddPou("FB_Base", "FUNCTION_BLOCK FB_Base\nVAR\n\tnBase : INT := 3;\nEND_VAR\n");
            _project.AddPou("FB_Motor", "FUNCTION_BLOCK FB_Motor EXTENDS FB_Base\n");
            _project.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\tm : FB_Motor;\nEND_VAR\n");
            List<string> texts = RunScript(AddLocalGateway() +
                "app = online.create_online_application(proj.find('Application', True)[0])\n" +
                "app.login(OnlineChangeOption.Never, True)\n" +
                "app.start()\n" +
                "print(app.read_value('PLC_PRG.m.nBase'))\n" +
                "app.set_prepared_value('PLC_PRG.m.nBase', '9')\n" +
                "app.write_prepared_values()\n" +
                "print(app.read_value('PLC_PRG.m.nBase'))\n" +
                "app.logout()\n");

            Assert.Equal(new[] { "3", "9" }, texts.ToArray());
        }

        /// <summary>The members of a union share its memory: a DINT written is read through the WORD member (which had bytes of its own after the DINT's).</summary>
        [Fact]
        public void TheMembersOfAUnionShareItsMemory()
        {
            _project.Add(new Guid("{661FEE33-9787-4975-9672-A21A5E4D3FB2}"), _project.Application, "U_D", "TYPE U_D :\nUNION\n\tdd : DINT;\n\tw : WORD;\nEND_UNION\nEND_TYPE\n");
            _project.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\tu : U_D;\n\tq : INT := 5;\nEND_VAR\n");
            List<string> texts = RunScript(AddLocalGateway() +
                "app = online.create_online_application(proj.find('Application', True)[0])\n" +
                "app.login(OnlineChangeOption.Never, True)\n" +
                "app.start()\n" +
                "app.set_prepared_value('PLC_PRG.u.dd', '16909060')\n" +
                "app.write_prepared_values()\n" +
                "print(app.read_value('PLC_PRG.u.w'), app.read_value('PLC_PRG.q'))\n" +
                "app.logout()\n");

            Assert.Equal(new[] { "772 5" }, texts.ToArray());
        }

        /// <summary>A warm and a cold reset give the variables the values of the download (the device had no reset and kept
        /// those written), a warm one all but the retain variable's and the retain structure's member's (which it gave too); after the cold reset 153 goes on with
        /// session 0, and the values are read (the force list of session 0 was asked for again and again until the stack overflowed).</summary>
        [Fact]
        public void AWarmAndAColdResetGiveTheVariablesTheirInitialValues()
        {
            _project.Add(new Guid("{661FEE33-9787-4975-9672-A21A5E4D3FB2}"), _project.Application, "ST_P", "TYPE ST_P :\nSTRUCT\n\ta : INT := 1;\n\tb : REAL := 2.5;\nEND_STRUCT\nEND_TYPE\n");
            _project.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\ty : INT := 3;\nEND_VAR\nVAR RETAIN\n\tr : INT := 5;\n\tst : ST_P;\nEND_VAR\n");
            List<string> texts = RunScript("import time\n" + AddLocalGateway() +
                "app = online.create_online_application(proj.find('Application', True)[0])\n" +
                "app.login(OnlineChangeOption.Never, True)\n" +
                "app.start()\n" +
                "for option in [ResetOption.Warm, ResetOption.ColdReset]:\n" +
                "    app.set_prepared_value('PLC_PRG.y', '41')\n" +
                "    app.set_prepared_value('PLC_PRG.r', '41')\n" +
                "    app.set_prepared_value('PLC_PRG.st.a', '43')\n" +
                "    app.write_prepared_values()\n" +
                "    print(app.read_value('PLC_PRG.y'), app.read_value('PLC_PRG.r'), app.read_value('PLC_PRG.st.a'))\n" +
                "    app.reset(option, False)\n" +
                // The values are monitored cyclically: those of the reset are read in the next cycle.
                "    time.sleep(0.5)\n" +
                "    print(app.read_value('PLC_PRG.y'), app.read_value('PLC_PRG.r'), app.read_value('PLC_PRG.st.a'))\n" +
                "app.logout()\n");

            Assert.Equal(new[] { "41 41 43", "3 41 43", "41 41 43", "3 5 1" }, texts.ToArray());
        }

        /// <summary>A variable of an alias type (TYPE T_Count : DINT) holds, reads and writes a DINT (it had no bytes of its own);
        /// one without an initial value of its own starts with the alias's (it started with 0).</summary>
        [Fact]
        public void AnAliasTypesVariableTakesItsInitialValueAndIsWrittenAndRead()
        {
            _project.Add(new Guid("{661FEE33-9787-4975-9672-A21A5E4D3FB2}"), _project.Application, "T_Count", "TYPE T_Count : DINT := 5;\nEND_TYPE\n");
            _project.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\tcnt : T_Count := 99;\n\tcnt0 : T_Count;\nEND_VAR\n");
            List<string> texts = RunScript(AddLocalGateway() +
                "app = online.create_online_application(proj.find('Application', True)[0])\n" +
                "app.login(OnlineChangeOption.Never, True)\n" +
                "print(app.read_value('PLC_PRG.cnt'), app.read_value('PLC_PRG.cnt0'))\n" +
                "app.set_prepared_value('PLC_PRG.cnt', '-5')\n" +
                "app.write_prepared_values()\n" +
                "print(app.read_value('PLC_PRG.cnt'))\n" +
                "app.logout()\n");

            Assert.Equal(new[] { "99 5", "-5" }, texts.ToArray());
        }

        /// <summary>The download gives the elements of an array, an enumeration and a structure the values of their
        /// initializations (they were left zero, the structure with its type's values).</summary>
        [Fact]
        public void TheDownloadGivesArraysEnumerationsAndStructuresTheirInitializations()
        {
            _project.Add(new Guid("{661FEE33-9787-4975-9672-A21A5E4D3FB2}"), _project.Application, "E_Color", "TYPE E_Color :\n(\n\tRed,\n\tGreen,\n\tBlue := 5\n);\nEND_TYPE\n");
            _project.Add(new Guid("{661FEE33-9787-4975-9672-A21A5E4D3FB2}"), _project.Application, "ST_Point", "TYPE ST_Point :\nSTRUCT\n\tx : INT;\n\ty : REAL := 0.5;\nEND_STRUCT\nEND_TYPE\n");
            _project.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\taInt : ARRAY[0..4] OF INT := [1, 2, 3(4)];\n\teCol : E_Color := Blue;\n" +
                "\tstPt : ST_Point := (x := 7, y := 1.25);\n\taPts : ARRAY[1..2] OF ST_Point := [(x := 3)];\nEND_VAR\n");
            List<string> texts = RunScript(AddLocalGateway() +
                "app = online.create_online_application(proj.find('Application', True)[0])\n" +
                "app.login(OnlineChangeOption.Never, True)\n" +
                "print([app.read_value('PLC_PRG.' + n) for n in ['aInt[1]', 'aInt[4]', 'eCol', 'stPt.x', 'stPt.y', 'aPts[1].x', 'aPts[1].y']])\n" +
                "app.logout()\n");

            Assert.Equal(new[] { "['2', '4', '5', '7', '1.25', '3', '0.5']" }, texts.ToArray());
        }

        /// <summary>An element of a two-dimensional array and a member of a structure in an array are written, read and
        /// found where the code names them (they were no variables of the application).</summary>
        [Fact]
        public void ElementsOfATwoDimensionalArrayAndOfAnArrayOfStructuresAreWrittenAndRead()
        {
            _project.Add(new Guid("{661FEE33-9787-4975-9672-A21A5E4D3FB2}"), _project.Application, "ST_Point", "TYPE ST_Point :\nSTRUCT\n\tx : INT;\n\ty : REAL;\nEND_STRUCT\nEND_TYPE\n");
            Guid pou = _project.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\ta2D : ARRAY[0..2, 1..3] OF INT;\n\taPts : ARRAY[0..1] OF ST_Point;\nEND_VAR\n");
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Project.Handle, pou);
            ((ISTImplementationObject)((IPOUObject)mo.Object).Implementation).TextDocument.Text = "a2D[1, 2] := a2D[2, 3];\naPts[1].x := aPts[0].x;";
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            List<string> texts = RunScript(AddLocalGateway() +
                "app = online.create_online_application(proj.find('Application', True)[0])\n" +
                "app.login(OnlineChangeOption.Never, True)\n" +
                "app.set_prepared_value('PLC_PRG.a2D[1, 2]', '12')\n" +
                "app.set_prepared_value('PLC_PRG.a2D[2,3]', '23')\n" +
                "app.set_prepared_value('PLC_PRG.aPts[1].x', '-3')\n" +
                "app.write_prepared_values()\n" +
                "print([app.read_value('PLC_PRG.' + n) for n in ['a2D[1,2]', 'a2D[2,3]', 'a2D[2,2]', 'aPts[1].x', 'aPts[0].x']])\n" +
                "app.logout()\n");
            IVarRef[] refs = SystemInstances.LanguageModelMgr.GetAllVarReferences("PLC.Application.PLC_PRG", null);

            Assert.Equal(new[] { "['12', '23', '0', '-3', '0']" }, texts.ToArray());
            Assert.Equal(new[] { "PLC_PRG.a2D[1,2]", "PLC_PRG.a2D[2,3]", "PLC_PRG.aPts[1].x", "PLC_PRG.aPts[0].x" }, refs.Select(r => r.WatchExpression.ToString()).ToArray());
        }

        /// <summary>A subrange variable, one of an alias of a subrange and an array's element of a subrange hold, read and write
        /// their base type (they showed ???).</summary>
        [Fact]
        public void SubrangeVariablesTakeTheirInitialValuesAndAreWrittenAndRead()
        {
            _project.Add(new Guid("{661FEE33-9787-4975-9672-A21A5E4D3FB2}"), _project.Application, "T_Level", "TYPE T_Level : INT(0..100); END_TYPE\n");
            _project.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\trng : INT(0..100) := 33;\n\tlvl : T_Level := 50;\n\taRng : ARRAY[0..1] OF INT(0..9) := [3, 4];\nEND_VAR\n");
            List<string> texts = RunScript(AddLocalGateway() +
                "app = online.create_online_application(proj.find('Application', True)[0])\n" +
                "app.login(OnlineChangeOption.Never, True)\n" +
                "app.set_prepared_value('PLC_PRG.lvl', '7')\n" +
                "app.write_prepared_values()\n" +
                "print(app.read_value('PLC_PRG.rng'), app.read_value('PLC_PRG.lvl'), app.read_value('PLC_PRG.aRng[1]'))\n" +
                "app.logout()\n");

            Assert.Equal(new[] { "33 7 4" }, texts.ToArray());
        }

        /// <summary>An array of arrays takes its initialization "[[1, 2, 3], [4, 5, 6]]" (it stayed zero), and an element at a
        /// negative index is found where the code names it (the code named the array alone, which showed ???).</summary>
        [Fact]
        public void AnArrayOfArraysTakesItsInitializationAndAnElementAtANegativeIndexIsFoundInTheCode()
        {
            Guid pou = _project.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\taOfA : ARRAY[0..1] OF ARRAY[0..2] OF INT := [[1, 2, 3], [4, 5, 6]];\n\taLow : ARRAY[-2..2] OF INT;\nEND_VAR\n");
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Project.Handle, pou);
            ((ISTImplementationObject)((IPOUObject)mo.Object).Implementation).TextDocument.Text = "aLow[-1] := aOfA[1][2];";
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            List<string> texts = RunScript(AddLocalGateway() +
                "app = online.create_online_application(proj.find('Application', True)[0])\n" +
                "app.login(OnlineChangeOption.Never, True)\n" +
                "print([app.read_value('PLC_PRG.aOfA' + n) for n in ['[0][1]', '[1][2]']])\n" +
                "app.logout()\n");
            IVarRef[] refs = SystemInstances.LanguageModelMgr.GetAllVarReferences("PLC.Application.PLC_PRG", null);

            Assert.Equal(new[] { "['2', '6']" }, texts.ToArray());
            Assert.Equal(new[] { "PLC_PRG.aLow[-1]", "PLC_PRG.aOfA[1][2]" }, refs.Select(r => r.WatchExpression.ToString()).ToArray());
        }

        /// <summary>A structure with a member that is no declaration (ON is a reserved word) keeps its other members:
        /// they had no slot (the structure read as a type without members), so motor.speed was no variable.</summary>
        [Fact]
        public void AStructureMemberBesideOneThatIsNoDeclarationIsWrittenAndRead()
        {
            _project.Add(new Guid("{661FEE33-9787-4975-9672-A21A5E4D3FB2}"), _project.Application, "ST_Motor", "TYPE ST_Motor :\nSTRUCT\n\tspeed : INT;\n\ton : BOOL;\nEND_STRUCT\nEND_TYPE\n");
            _project.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\tmotor : ST_Motor;\nEND_VAR\n");
            List<string> texts = RunScript(AddLocalGateway() +
                "app = online.create_online_application(proj.find('Application', True)[0])\n" +
                "app.login(OnlineChangeOption.Never, True)\n" +
                "app.set_prepared_value('PLC_PRG.motor.speed', '12')\n" +
                "app.write_prepared_values()\n" +
                "print(app.read_value('PLC_PRG.motor.speed'))\n" +
                "app.logout()\n");

            Assert.Equal(new[] { "12" }, texts.ToArray());
        }

        /// <summary>BIT members of a structure are read and written as the BOOL each holds, beside the structure's other
        /// members and the variables around it (they were taken for a type of no bytes: "The raw value could not be converted.").</summary>
        [Fact]
        public void BitMembersOfAStructureAreReadAndWritten()
        {
            _project.Add(new Guid("{661FEE33-9787-4975-9672-A21A5E4D3FB2}"), _project.Application, "ST_Bits", "TYPE ST_Bits :\nSTRUCT\n\tb0 : BIT;\n\tb1 : BIT;\n\tn : BYTE;\nEND_STRUCT\nEND_TYPE\n");
            _project.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\tz : BYTE;\n\tsb : ST_Bits;\n\tzEnd : BYTE;\nEND_VAR\n");
            List<string> texts = RunScript(AddLocalGateway() +
                "app = online.create_online_application(proj.find('Application', True)[0])\n" +
                "app.login(OnlineChangeOption.Never, True)\n" +
                "for v, x in (('b1', 'TRUE'), ('n', '7'), ('zEnd', '9')):\n" +
                "    app.set_prepared_value('PLC_PRG.' + ('' if v == 'zEnd' else 'sb.') + v, x)\n" +
                "app.write_prepared_values()\n" +
                "print(' '.join(str(app.read_value('PLC_PRG.' + v)) for v in ('sb.b0', 'sb.b1', 'sb.n', 'zEnd')))\n" +
                "app.logout()\n");

            Assert.Equal(new[] { "FALSE TRUE 7 9" }, texts.ToArray());
        }

        [Fact]
        public void FolderIsNoApplication()
        {
            List<string> texts = RunScript(
                "proj = projects.primary\n" +
                "proj.find('Application', True)[0].create_folder('Folder')\n" +
                "try:\n" +
                "    online.create_online_application(proj.find('Folder', True)[0])\n" +
                "except Exception as e:\n" +
                "    print(str(e))\n");

            Assert.Equal(new[] { "The given object is no application object." }, texts.ToArray());
        }
    }
}
