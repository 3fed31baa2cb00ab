using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.PLCopenXML;
using PELTELOR.ElreVia.ScriptEngine;
using PELTELOR.ElreVia.STObject;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.TextDocument;
using PELTELOR.ElreVia.VarDeclObject;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 002, PLCopen TC6 XML: a project's objects are written by export_xml of a script (the
    /// export service {6ACC2EB0-...}) and read back into another project by import_xml (the import
    /// service {6A91E8FB-...}); the file validates against the shipped TC6 XML 2.0 schema.
    /// </summary>
    public class Part002_PLCopenXML : IDisposable
    {
        static readonly Guid ScriptCategoryGuid = new Guid("{194B48A9-AB51-43ae-B9A9-51D3EDAADDF3}");
        static readonly Guid ActionFactory = new Guid("{3B8E4F27-6A1D-4C59-B0E2-7D5F9A13C846}");
        static readonly Guid PouMethodFactory = new Guid("{FE026DD4-7A8C-4957-8914-469AC267B966}");
        static readonly Guid PropertyFactory = new Guid("{60a0a79c-2599-4f02-8d16-43fb48c0a702}");
        static readonly Guid InterfaceFactory = new Guid("{BA500454-239A-4e1c-91E7-B63C8126B31B}");
        static readonly Guid DutFactory = new Guid("{661FEE33-9787-4975-9672-A21A5E4D3FB2}");
        static readonly Guid GvlFactory = new Guid("{5B8AA524-6574-48c0-B33E-215C0DABB02D}");
        static readonly Guid TaskConfigFactory = new Guid("{977AAA11-CA74-4883-9815-218B43EEE295}");

        readonly LanguageObjectProject _p = new LanguageObjectProject();
        readonly string _stFolder = Path.Combine(Path.GetTempPath(), "part002_" + Guid.NewGuid().ToString("N"));

        public Part002_PLCopenXML()
        {
            Directory.CreateDirectory(_stFolder);
        }

        public void Dispose()
        {
            _p.Dispose();
            Directory.Delete(_stFolder, true);
        }

        void SetText(int nProject, Guid guid, Func<IObject, ITextDocument> part, string stText)
        {
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(nProject, guid);
            part(mo.Object).Text = stText;
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
        }

        static ITextDocument Declaration(IObject obj)
        {
            return ((ITextVarDeclObject)obj.GetType().GetProperty("Interface").GetValue(obj, null)).TextDocument;
        }

        static ITextDocument Body(IObject obj)
        {
            return ((ISTImplementationObject)obj.GetType().GetProperty("Implementation").GetValue(obj, null)).TextDocument;
        }

        /// <summary>An object of a factory without batch arguments, as Add Object adds it.</summary>
        Guid AddPlain(Guid factoryGuid, Guid parent, string stName)
        {
            IObjectFactory factory = (IObjectFactory)ComponentManager.Singleton.CreateInstance(factoryGuid);
            Guid guid = SystemInstances.ObjectMgr.AddObject(_p.Project.Handle, parent, Guid.NewGuid(), factory.Create(), stName, -1);
            factory.ObjectCreated(_p.Project.Handle, guid);
            return guid;
        }

        /// <summary>
        /// The project of the console job below the Application: PRG_Main in ST (inputs, outputs,
        /// action ACT_Reset), FB_Motor (method M_Start, property P_Speed), I_Motor, ST_Data,
        /// E_Mode, GVL and a task configuration whose MainTask calls PRG_Main.
        /// </summary>
        void BuildProject()
        {
            int h = _p.Project.Handle;
            Guid prg = _p.AddPou("PRG_Main", "PROGRAM PRG_Main\nVAR_INPUT\n\tbStart : BOOL;\nEND_VAR\nVAR_OUTPUT\n\tnCount : INT;\nEND_VAR\n");
            SetText(h, prg, Body, "IF bStart THEN\n\tnCount := nCount + 1;\nEND_IF\n");
            IObjectFactory actionFactory = (IObjectFactory)ComponentManager.Singleton.CreateInstance(ActionFactory);
            Guid action = SystemInstances.ObjectMgr.AddObject(h, prg, Guid.NewGuid(), actionFactory.Create(), "ACT_Reset", -1);
            SetText(h, action, Body, "nCount := 0;\n");
            Guid fb = _p.AddPou("FB_Motor", "FUNCTION_BLOCK FB_Motor\nVAR\n\tnSpeed : INT;\nEND_VAR\n");
            Guid method = _p.Add(PouMethodFactory, fb, "M_Start", Guid.Empty.ToString(), "METHOD M_Start : BOOL\nVAR_INPUT\n\tnTo : INT;\nEND_VAR\n", LanguageObjectProject.StFactory.ToString());
            SetText(h, method, Body, "nSpeed := nTo;\nM_Start := TRUE;\n");
            _p.Add(PropertyFactory, fb, "P_Speed", Guid.Empty.ToString(), "PROPERTY P_Speed : INT", LanguageObjectProject.StFactory.ToString());
            _p.Add(InterfaceFactory, _p.Application, "I_Motor", Guid.Empty.ToString(), "INTERFACE I_Motor\n");
            _p.Add(DutFactory, _p.Application, "ST_Data", "TYPE ST_Data :\nSTRUCT\n\tnA : INT;\n\tbB : BOOL;\nEND_STRUCT\nEND_TYPE\n");
            _p.Add(DutFactory, _p.Application, "E_Mode", "TYPE E_Mode :\n(\n\tOff := 0,\n\tOn := 1\n);\nEND_TYPE\n");
            Guid gvl = AddPlain(GvlFactory, _p.Application, "GVL");
            SetText(h, gvl, Declaration, "VAR_GLOBAL\n\tg_nTotal : DINT;\nEND_VAR\n");
            Guid config = AddPlain(TaskConfigFactory, _p.Application, "Task Configuration");
            Guid task = _p.Child(config, "Task");
            SystemInstances.ObjectMgr.RenameObject(h, task, "MainTask");
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(h, task);
            ITaskObject taskObject = (ITaskObject)mo.Object;
            taskObject.Interval = "t#20ms";
            taskObject.POUs.Add(taskObject.CreatePOU("PRG_Main"));
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
        }

        /// <summary>Runs the script in an executor of the engine with all drivers; the texts it printed.</summary>
        List<string> RunScript(string stSource)
        {
            string stPath = Path.Combine(_stFolder, "job.py");
            File.WriteAllText(stPath, "folder = r'" + _stFolder + "'\n" + stSource);
            IScriptExecutor executor = ((IScriptEngine)SystemInstances.Get(typeof(IScriptEngine).FullName)).CreateScriptExecutor();
            executor.LoadDrivers();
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
            }
            return texts;
        }

        /// <summary>The reporters of the script: they print what they are told; a name taken is resolved as `answer` says.</summary>
        const string Reporters =
            "class ER(ExportReporter):\n" +
            "    def error(self, obj, msg): print('export error: ' + msg)\n" +
            "    def warning(self, obj, msg): print('export warning: ' + msg)\n" +
            "    def nonexportable(self, obj): print('not exportable')\n" +
            "    @property\n" +
            "    def aborting(self): return False\n" +
            "class IR(ImportReporter):\n" +
            "    answer = ConflictResolve.Copy\n" +
            "    def error(self, msg): print('import error: ' + msg)\n" +
            "    def warning(self, msg): print('import warning: ' + msg)\n" +
            "    def resolve_conflict(self, obj): print('conflict ' + obj.get_name(False)); return self.answer\n" +
            "    def added(self, obj): print('added ' + obj.get_name(False))\n" +
            "    def replaced(self, obj): print('replaced ' + obj.get_name(False))\n" +
            "    def skipped(self, name): print('skipped ' + name)\n" +
            "    @property\n" +
            "    def aborting(self): return False\n";

        /// <summary>
        /// Imports all objects of the file as import_xml does (039's import_xml walks the objects'
        /// children, which 002 gives as null for objects without children, see the report).
        /// </summary>
        static void Import(int nProject, Guid parent, string stXml, bool bFolderStructure, IPLCopenXMLImportReporter reporter)
        {
            IPLCopenXMLImportService2 service = (IPLCopenXMLImportService2)ComponentManager.Singleton.CreateInstance(new Guid("{6A91E8FB-0A23-4085-93D7-2079ACC8DF8A}"));
            using (Stream stream = File.OpenRead(stXml))
            {
                IPLCopenXMLFile file = service.Open(stream);
                service.Import(nProject, parent, file, All(file.Objects), false, bFolderStructure, reporter);
            }
        }

        static IEnumerable<IPLCopenXMLImportObject> All(IEnumerable<IPLCopenXMLImportObject> objects)
        {
            return objects == null ? Enumerable.Empty<IPLCopenXMLImportObject>() : objects.SelectMany(o => new[] { o }.Concat(All(o.Children)));
        }

        class ExportReporter : IPLCopenXMLExportReporter
        {
            public void ReportError(int nProjectHandle, Guid objectGuid, string stMessage) { throw new InvalidOperationException(stMessage); }
            public void ReportWarning(int nProjectHandle, Guid objectGuid, string stMessage) { }
        }

        /// <summary>Keeps what the import reports; a name taken is resolved as Answer says.</summary>
        class Reporter : IPLCopenXMLImportReporter
        {
            public ConflictResolve Answer = ConflictResolve.Copy;
            public readonly List<string> Texts = new List<string>();
            public void ReportError(string stMessage) { Texts.Add("error: " + stMessage); }
            public void ReportWarning(string stMessage) { Texts.Add("warning: " + stMessage); }
            public ConflictResolve ResolveConflict(int nProjectHandle, Guid objectGuid) { Texts.Add("conflict " + SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid).Name); return Answer; }
            public void ReportAdded(int nProjectHandle, Guid objectGuid) { Texts.Add("added " + SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid).Name); }
            public void ReportReplaced(int nProjectHandle, Guid objectGuid) { Texts.Add("replaced " + SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid).Name); }
            public void ReportSkipped(string stObjectName) { Texts.Add("skipped " + stObjectName); }
            public bool Aborting { get { return false; } }
        }

        /// <summary>Every object below the root as "path|declaration|body", sorted.</summary>
        static string[] Snapshot(int nProject, Guid root)
        {
            List<string> list = new List<string>();
            Collect(nProject, root, string.Empty, list);
            return list.OrderBy(s => s).ToArray();
        }

        static void Collect(int nProject, Guid parent, string stPath, List<string> list)
        {
            foreach (Guid child in SystemInstances.ObjectMgr.GetMetaObjectStub(nProject, parent).SubObjectGuids)
            {
                IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(nProject, child);
                string stChildPath = stPath + "/" + mo.Name;
                string stDeclaration = Text(() => Declaration(mo.Object));
                string stBody = Text(() => Body(mo.Object));
                list.Add(stChildPath + "|" + stDeclaration + "|" + stBody);
                Collect(nProject, child, stChildPath, list);
            }
        }

        static string Text(Func<ITextDocument> part)
        {
            try
            {
                ITextDocument document = part();
                return document != null ? document.Text.Replace("\r\n", "\n").Trim() : string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        [Fact]
        public void ScriptExportsAllObjectsAndImportsThemIntoANewProjectWhereTheyAreEqual()
        {
            BuildProject();
            string stXml = Path.Combine(_stFolder, "all.xml");
            List<string> output = RunScript(Reporters +
                "src = projects.primary\n" +
                "src.export_xml(ER(), src.get_children(False), r'" + stXml + "', True, False, True)\n" +
                "dst = projects.create(folder + '/Copy.project', True)\n" +
                "print('done')\n");
            Assert.Contains("done", output);
            IProject copy = SystemInstances.Engine.Projects.Projects.Single(p => p.Path.EndsWith("Copy.project"));
            Import(copy.Handle, Guid.Empty, stXml, false, new Reporter());
            Guid copyApplication = SystemInstances.ObjectMgr.GetAllObjects(copy.Handle, "Application").Single();
            Assert.Equal(Snapshot(_p.Project.Handle, _p.Application), Snapshot(copy.Handle, copyApplication));
            Assert.Contains("/PRG_Main/ACT_Reset||nCount := 0;", Snapshot(copy.Handle, copyApplication));
            Guid copyTask = SystemInstances.ObjectMgr.GetAllObjects(copy.Handle, "MainTask").Single();
            ITaskObject task = (ITaskObject)SystemInstances.ObjectMgr.GetObjectToRead(copy.Handle, copyTask).Object;
            Assert.Equal("t#20ms", task.Interval, StringComparer.OrdinalIgnoreCase);
            Assert.Equal("PRG_Main", task.POUs.Cast<IPouObject>().Single().Name);

            XmlReaderSettings settings = new XmlReaderSettings { ValidationType = ValidationType.Schema };
            settings.Schemas.Add("http://www.plcopen.org/xml/tc6_0200", XmlReader.Create(typeof(PELTELOR.ElreVia.PLCopenXML.PLCopenXMLImportService).Assembly
                .GetManifestResourceStream("PELTELOR.ElreVia.PLCopenXML.Schemas.tc6_xml_v20.xsd")));
            List<string> problems = new List<string>();
            settings.ValidationEventHandler += (sender, e) => problems.Add(e.Message);
            using (XmlReader reader = XmlReader.Create(stXml, settings))
                while (reader.Read()) { }
            Assert.Empty(problems);
        }
        /// <summary>Exports the objects with their subtrees through the export service (declarations as plain text).</summary>
        string Export(bool bFolderStructure, params Guid[] roots)
        {
            IPLCopenXMLExportService3 service = (IPLCopenXMLExportService3)ComponentManager.Singleton.CreateInstance(new Guid("{6ACC2EB0-195F-4884-B197-68AD1D6FB791}"));
            List<IPLCopenXMLExportObject> objects = new List<IPLCopenXMLExportObject>();
            foreach (Guid root in roots)
                Mark(service.CreateExportObject(_p.Project.Handle, root), objects);
            IPLCopenXMLExportSettings settings = service.CreateExportSettings();
            settings.ExportFolderStructure = bFolderStructure;
            settings.ExportDeclarationsAsPlainText = true;
            string stXml = Path.Combine(_stFolder, Guid.NewGuid().ToString("N") + ".xml");
            using (Stream stream = File.Create(stXml))
                service.Export(_p.Project.Handle, objects, stream, settings, new ExportReporter());
            return stXml;
        }

        static void Mark(IPLCopenXMLExportObject exportObject, List<IPLCopenXMLExportObject> objects)
        {
            exportObject.MarkedForExport = true;
            objects.Add(exportObject);
            if (exportObject.Children != null)
                foreach (IPLCopenXMLExportObject child in exportObject.Children)
                    Mark(child, objects);
        }

        [Fact]
        public void ImportOfAFileWithoutContentHeaderShowsTheInvalidFileMessageWithLineAndPositionAndAddsNothing()
        {
            string stXml = Path.Combine(_stFolder, "broken.xml");
            File.WriteAllText(stXml, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<project xmlns=\"http://www.plcopen.org/xml/tc6_0200\">\n" +
                "  <fileHeader companyName=\"c\" productName=\"p\" productVersion=\"1\" creationDateTime=\"2020-01-01T00:00:00\" />\n" +
                "  <types><dataTypes /><pous><pou name=\"P\" pouType=\"program\" /></pous></types>\n" +
                "  <instances><configurations /></instances>\n</project>\n");
            MessageRecorder messages = new MessageRecorder();
            ((IEngine2)SystemInstances.Engine).SetMessageService(messages);
            int nBefore = SystemInstances.ObjectMgr.GetAllObjects(_p.Project.Handle).Length;
            IStandardCommand command = (IStandardCommand)ComponentManager.Singleton.CreateInstance(new Guid("{9D207F52-78C1-4325-9E6A-1BA7CEF5C42A}"));
            Assert.Equal(new[] { "plcopenxml", "import" }, command.BatchCommand);
            command.ExecuteBatch(new[] { stXml });
            string stError = Assert.Single(messages.Errors);
            Assert.StartsWith("The file " + stXml + " (4, 4) is not a valid PLCopenXML file", stError);
            Assert.Contains("contentHeader", stError);
            Assert.Equal(nBefore, SystemInstances.ObjectMgr.GetAllObjects(_p.Project.Handle).Length);
        }

        [Theory]
        [InlineData(ConflictResolve.Replace, "replaced", 1)]
        [InlineData(ConflictResolve.Copy, "added", 2)]
        [InlineData(ConflictResolve.Skip, "skipped", 1)]
        public void ImportWhereTheNameIsTakenReplacesCopiesOrSkipsAsTheReporterAnswers(ConflictResolve answer, string stReport, int nPous)
        {
            Guid prg = _p.AddPou("PRG_Main", "PROGRAM PRG_Main\nVAR\n\tnNew : INT;\nEND_VAR\n");
            SetText(_p.Project.Handle, prg, Body, "nNew := 1;\n");
            string stXml = Export(false, prg);
            SetText(_p.Project.Handle, prg, Body, "nNew := 2;\n");

            Reporter reporter = new Reporter { Answer = answer };
            Import(_p.Project.Handle, _p.Application, stXml, false, reporter);
            Assert.Contains("conflict PRG_Main", reporter.Texts);
            Assert.Contains(reporter.Texts, t => t.StartsWith(stReport + " PRG_Main"));
            Guid[] pous = SystemInstances.ObjectMgr.GetAllObjects(_p.Project.Handle).Where(g => SystemInstances.ObjectMgr.GetMetaObjectStub(_p.Project.Handle, g).Name.StartsWith("PRG_Main")).ToArray();
            Assert.Equal(nPous, pous.Length);
            string[] bodies = pous.Select(g => Body(SystemInstances.ObjectMgr.GetObjectToRead(_p.Project.Handle, g).Object).Text.Trim()).OrderBy(t => t).ToArray();
            Assert.Equal(answer == ConflictResolve.Skip ? new[] { "nNew := 2;" } : answer == ConflictResolve.Replace ? new[] { "nNew := 1;" } : new[] { "nNew := 1;", "nNew := 2;" }, bodies);
        }
    }
}
