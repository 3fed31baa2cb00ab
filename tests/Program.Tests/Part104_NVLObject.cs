/*
 * Tests how a network variable list in one application takes its declarations from a sender GVL of
 * another application, how the sender application's language model gains blocks from a protocol
 * library, and how a feature setting hides or shows the receiver list in the add-object entries.
 * Each test builds its PLCs with AddNetVarPlc, whose device description offers the UDP protocol
 * backed by a library named NetVarUdp. The second test builds that library with
 * CreateNetVarLibrary and installs it through a repository, which its finally block removes again.
 * Each object change is made by fetching it with GetObjectToModify and committing it with
 * SetObject.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.GVLObject;
using PELTELOR.ElreVia.NVLObject;
using PELTELOR.ElreVia.VarDeclObject;
using Xunit;

namespace Program.Tests
{
    // Part 104 NVLObject: the network variable list that receives a sender GVL of another application,
    // and the feature setting that offers it.
    public class Part104_NVLObject : IDisposable
    {
        /// <summary>
        /// Command that AddNetVarPlc executes to insert the imported device into the project under
        /// the given name.
        /// </summary>
        static readonly Guid AddDevice = new Guid("{B3FFC7BE-394A-4e9c-8E85-2FE445849EF6}");

        /// <summary>
        /// xUnit makes a new instance for each test, so each test works on its own project, which
        /// Dispose releases.
        /// </summary>
        readonly TaskProject _p = new TaskProject();

        public void Dispose()
        {
            _p.Dispose();
        }

        /// <summary>A PLC of a variant of the test PLC whose target offers the network variable protocol
        /// UDP; its Application.</summary>
        public static Guid AddNetVarPlc(TaskProject p, string stName)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(Platform.BinFolder, "Data", "Devices", "TestPlc.devdesc.xml"));
            // A new id keeps the imported description apart from the test PLC; the AddDevice
            // command below passes the same "1000 0104" to pick this device.
            doc.SelectSingleNode("//DeviceIdentification/Id").InnerText = "1000 0104";
            XmlDocumentFragment fragment = doc.CreateDocumentFragment();
            // Declares one protocol, UDP, whose library name NetVarUdp matches the title that
            // CreateNetVarLibrary gives its library project.
            fragment.InnerXml = "<section name='networkvariables'><section name='protocols'>" +
                "<setting name='numofprotocols' type='integer'>1</setting>" +
                "<section name='protocol1'><setting name='protocolname' type='string'>UDP</setting>" +
                "<setting name='library' type='string'>NetVarUdp</setting></section>" +
                "</section></section>";
            doc.SelectSingleNode("//TargetSettings").AppendChild(fragment);
            // The edited description is saved next to the project file before it is imported.
            string stFile = Path.Combine(Path.GetDirectoryName(p.Project.Path), "NetVarPlc.devdesc.xml");
            doc.Save(stFile);
            // The imported device is recorded in the project's Installed list.
            p.Installed.Add(((IDeviceRepository)SystemInstances.Get(typeof(IDeviceRepository).FullName)).ImportDevice(stFile, null));
            ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(AddDevice,
                p.Project.Handle.ToString(), Guid.Empty.ToString(), "-1", "4096", "1000 0104", "1.0.0.0", stName);
            // Single throws unless exactly one object in the project has this name, so each PLC in
            // a test needs its own name; the path then goes PLC, then Plc Logic, then Application.
            return p.Child(p.Child(SystemInstances.ObjectMgr.GetAllObjects(p.Project.Handle, stName).Single(), "Plc Logic"), "Application");
        }

        [Fact]
        public void NvlPickingASenderGvlOfAnotherApplicationDeclaresTheSameVariables()
        {
            Guid gvl = _p.Add(Part109_GVLObject.SenderGvlFactory, _p.Application, "GVL_Send");
            Part109_GVLObject.SetText(_p.Project, gvl, "VAR_GLOBAL\r\n\tg_rValue : REAL;\r\n\tg_nState : INT;\r\nEND_VAR");
            // The second PLC gives the NVL an application other than the sender GVL's.
            Guid app2 = AddNetVarPlc(_p, "PLC2");

            // As the factory makes it; the sender is then picked as the wizard's choice is applied.
            NVLObject created = (NVLObject)ComponentManager.Singleton.CreateInstance(NVLObject.TypeGuid);
            ((ITextVarDeclObject)created.Interface).TextDocument.Text = "VAR_GLOBAL\r\nEND_VAR";
            Guid nvl = SystemInstances.ObjectMgr.AddObject(_p.Project.Handle, app2, Guid.NewGuid(), created, "NVL", -1);
            // The sender is set on a copy fetched for change after the NVL is in the project;
            // SetObject then commits it.
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_p.Project.Handle, nvl);
            ((INVLObject3)mo.Object).SenderGVLGuid = gvl;
            SystemInstances.ObjectMgr.SetObject(mo, true, null);

            // The saved NVL text is read back to check that the sender's two declarations were
            // copied in.
            string stText = ((ITextVarDeclObject)_p.Read<NVLObject>(nvl).Interface).TextDocument.Text;
            Assert.Contains("g_rValue : REAL;", stText);
            Assert.Contains("g_nState : INT;", stText);
            Assert.Contains("GVL_Send", _p.Read<INVLObject3>(nvl).SenderGVLName);
        }

        /// <summary>The protocol library "NetVarUdp, 3.5.0.0 (System)": the blocks and structures that part 123
        /// finds by their attributes, with the inputs it initializes.</summary>
        static void CreateNetVarLibrary(string stPath)
        {
            Part018_ScriptDriverLibMan.RunScript("lib = projects.create(r'" + stPath + "', False)\n" +
                "pi = lib.get_project_info()\n" +
                "pi.title = 'NetVarUdp'\npi.company = 'System'\npi.version = System.Version('3.5.0.0')\n");
            IProject lib = SystemInstances.Engine.Projects.GetProjectByPath(stPath);
            string[] declarations = {
                "{attribute 'NetVarManager'}\nFUNCTION_BLOCK NetVarManager\nVAR_INPUT\n\tnNetVarPDO_Rx : INT;\n\tpNetVarPDO_Rx : POINTER TO NetVarPDO_Rx;\n" +
                    "\tnNetVarPDO_Tx : INT;\n\tpNetVarPDO_Tx : POINTER TO NetVarPDO_Tx;\n\tbByteSwap : BOOL;\nEND_VAR\n",
                "{attribute 'NetVarPDO_Tx'}\nFUNCTION_BLOCK NetVarPDO_Tx\nVAR_INPUT\n\tnIndex : INT;\n\tnSubIndex : INT;\n\tInhibitTimer : TON;\n" +
                    "\tRepeatTimer : TON;\n\tpDataItems : POINTER TO NetVarDataItem;\n\tnDataItems : INT;\n\tbWithChecksum : BOOL;\n\tbyChecksum : BYTE;\n" +
                    "\tbWithAcknowledge : BOOL;\n\tpbExpression : POINTER TO BOOL;\n\tpNetVarPDO_Tx_Diagnosis : POINTER TO NetVarTxDiagnosis;\nEND_VAR\n",
                "{attribute 'NetVarPDO_Rx'}\nFUNCTION_BLOCK NetVarPDO_Rx\nVAR_INPUT\n\tnIndex : INT;\n\tnSubIndex : INT;\n\tnDataItems : INT;\n" +
                    "\tpDataItems : POINTER TO NetVarDataItem;\n\tTimeOut : TON;\n\tbyChecksum : BYTE;\n\tpNetVarPDO_Rx_Diagnosis : POINTER TO NetVarRxDiagnosis;\nEND_VAR\n",
                "{attribute 'NetVarDataItem'}\nFUNCTION_BLOCK NetVarDataItem\nVAR_INPUT\n\tpAddress : POINTER TO BYTE;\n\tnDataLen : INT;\nEND_VAR\n",
                "{attribute 'NetVarPDO_Tx_Diagnosis'}\nFUNCTION_BLOCK NetVarTxDiagnosis\nVAR_INPUT\n\tnCount : UDINT;\nEND_VAR\n",
                "{attribute 'NetVarPDO_Rx_Diagnosis'}\nFUNCTION_BLOCK NetVarRxDiagnosis\nVAR_INPUT\n\tnCount : UDINT;\nEND_VAR\n" };
            foreach (string stDeclaration in declarations)
            {
                string stName = stDeclaration.Split('\n')[1].Substring("FUNCTION_BLOCK ".Length);
                IObjectFactory2 factory = (IObjectFactory2)ComponentManager.Singleton.CreateInstance(LanguageObjectProject.PouFactory);
                string[] args = { Guid.Empty.ToString(), LanguageObjectProject.StFactory.ToString(), string.Empty, stDeclaration, "0" };
                Guid pou = SystemInstances.ObjectMgr.AddObject(lib.Handle, Guid.Empty, Guid.NewGuid(), factory.Create(args), stName, -1);
                // ObjectCreated is called only after AddObject has placed the POU in the library
                // project.
                factory.ObjectCreated(lib.Handle, pou, args);
            }
            // Saving and closing writes the blocks to the file before the library manager installs
            // it.
            lib.Save();
            lib.Close();
        }

        [Fact]
        public void SenderApplicationCarriesTheNetworkVariableCodeOfTheProtocolLibrary()
        {
            string stFolder = Path.GetDirectoryName(_p.Project.Path);
            string stLibrary = Path.Combine(stFolder, "NetVarUdp.library");
            CreateNetVarLibrary(stLibrary);
            Directory.CreateDirectory(Path.Combine(stFolder, "repo"));
            Part018_ScriptDriverLibMan.RunScript("repo = librarymanager.insert_repository(r'" + Path.Combine(stFolder, "repo") + "', 'Part104', -1)\n" +
                "librarymanager.install_library(r'" + stLibrary + "', repo, True)\n");
            try
            {
                Guid sender = AddNetVarPlc(_p, "Sender");
                _p.Add(TaskProject.TaskConfigFactory, sender, "Task Configuration");
                Guid gvl = _p.Add(Part109_GVLObject.SenderGvlFactory, sender, "GVL_Send");
                Part109_GVLObject.SetText(_p.Project, gvl, "VAR_GLOBAL\r\n\tg_rValue : REAL;\r\n\tg_nState : INT;\r\nEND_VAR");
                IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_p.Project.Handle, gvl);
                // The GVL becomes a sender: protocol UDP, task "Task", list id 7, sent cyclically
                // every 50 ms.
                INetVarProperties props = ((IGVLObject2)mo.Object).NetVarProperties;
                props.ProtocolName = "UDP";
                props.TaskName = "Task";
                props.ListIdentifier = "7";
                props.TransmitCyclic = true;
                props.Interval = "T#50MS";
                SystemInstances.ObjectMgr.SetObject(mo, true, null);

                Guid app2 = AddNetVarPlc(_p, "Receiver");
                NVLObject created = (NVLObject)ComponentManager.Singleton.CreateInstance(NVLObject.TypeGuid);
                ((ITextVarDeclObject)created.Interface).TextDocument.Text = "VAR_GLOBAL\r\nEND_VAR";
                Guid nvl = SystemInstances.ObjectMgr.AddObject(_p.Project.Handle, app2, Guid.NewGuid(), created, "NVL", -1);
                mo = SystemInstances.ObjectMgr.GetObjectToModify(_p.Project.Handle, nvl);
                ((INVLObject3)mo.Object).SenderGVLGuid = gvl;
                SystemInstances.ObjectMgr.SetObject(mo, true, null);
                // The receiver list has the sender's declarations before the sender's model is
                // built.
                Assert.Contains("g_nState : INT;", ((ITextVarDeclObject)_p.Read<NVLObject>(nvl).Interface).TextDocument.Text);

                // The first model gives the application its network variable list's id and is made anew.
                string stModel = _p.Read<PELTELOR.ElreVia.ApplicationObject.ApplicationObject>(sender).GetLanguageModel();
                // If the first model lacks the list id, a second call builds the model again.
                if (!stModel.Contains("NetVar_Application_GVL"))
                    stModel = _p.Read<PELTELOR.ElreVia.ApplicationObject.ApplicationObject>(sender).GetLanguageModel();
                // The protocol's blocks of the library, sending the list's two variables under its list id.
                Assert.Contains("NetVarManager_UDP_Task_0: NETVARMANAGER", stModel, StringComparison.OrdinalIgnoreCase);
                // ARRAY[0..0] holds one transmit PDO, for the single sender list.
                Assert.Contains("TxPDOs_UDP: ARRAY[0..0] OF NETVARPDO_TX", stModel, StringComparison.OrdinalIgnoreCase);
                // nDataLen 4 is the byte size of the REAL g_rValue.
                Assert.Contains("(pAddress := ADR(GVL_Send.g_rValue), nDataLen := 4)", stModel, StringComparison.OrdinalIgnoreCase);
                // The list identifier "7" becomes the PDO's nIndex; unlike the other checks, this
                // one matches case.
                Assert.Contains("nIndex := 7", stModel);
            }
            finally
            {
                // The repository is removed even when an assertion fails, so later tests do not
                // find it.
                Part018_ScriptDriverLibMan.RunScript("for r in librarymanager.repositories:\n    if r.name == 'Part104':\n        librarymanager.remove_repository(r, False)\n");
            }
        }

        [Fact]
        public void FeatureSettingOfTheNvlIsOffUntilSet()
        {
            FeatureSettingsManager settings = (FeatureSettingsManager)SystemInstances.Get(typeof(IFeatureSettingsManager).FullName);
            // The default true is passed, so a false result shows that the setting exists and is
            // off; the unknown setting falls back to its default true.
            Assert.False(settings.GetFeatureSettingValue("create-object", "network-variable-list", true));
            Assert.True(settings.GetFeatureSettingValue("create-object", "not-provided", true));

            Guid app = AddNetVarPlc(_p, "PLC2");
            // While the setting is off, the receiver entry is missing from the add-object entries.
            Assert.DoesNotContain("Network Variable List (Receiver)...", _p.AddObjectEntries(app));

            Assert.True(settings.SetFeatureSettingValue("create-object", "network-variable-list", true));
            try
            {
                // The default false is passed here, so true can only come from the value that was
                // just set.
                Assert.True(settings.GetFeatureSettingValue("create-object", "network-variable-list", false));
                Assert.Contains("Network Variable List (Receiver)...", _p.AddObjectEntries(app));
            }
            finally
            {
                // Setting the value back to off keeps it from leaking into other tests.
                settings.SetFeatureSettingValue("create-object", "network-variable-list", false);
            }
        }
    }
}
