/*
 * Round-trips project objects through PLCopen TC6 XML and checks that they come back equal. Each
 * test builds objects in the Application of a LanguageObjectProject. It writes them either through
 * a script's export_xml or through Export, which marks every object of each root's subtree. It
 * reads them back through import_xml or Import, which hands the service every object of the file
 * as flattened by All. Results are compared as text: Snapshot for declarations and bodies,
 * Describe for networks and SFC, DescribeCfc for CFC charts. Dialog tests swap the engine's Frame
 * and message service and let a WinForms timer answer the modal windows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.CFCObject;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.SFCObject;
using PELTELOR.ElreVia.PLCopenXML;
using PELTELOR.ElreVia.ProjectInfoObject;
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
        /// <summary>
        /// Messages whose category carries this TypeGuid are the lines a script prints, and
        /// RunScript keeps only those.
        /// </summary>
        static readonly Guid ScriptCategoryGuid = new Guid("{194B48A9-AB51-43ae-B9A9-51D3EDAADDF3}");
        /// <summary>
        /// Component Guids of object factories. Each factory is created through ComponentManager
        /// when an object of its kind is added.
        /// </summary>
        static readonly Guid ActionFactory = new Guid("{3B8E4F27-6A1D-4C59-B0E2-7D5F9A13C846}");
        static readonly Guid PouMethodFactory = new Guid("{FE026DD4-7A8C-4957-8914-469AC267B966}");
        static readonly Guid PropertyFactory = new Guid("{60a0a79c-2599-4f02-8d16-43fb48c0a702}");
        static readonly Guid InterfaceFactory = new Guid("{BA500454-239A-4e1c-91E7-B63C8126B31B}");
        static readonly Guid DutFactory = new Guid("{661FEE33-9787-4975-9672-A21A5E4D3FB2}");
        static readonly Guid GvlFactory = new Guid("{5B8AA524-6574-48c0-B33E-215C0DABB02D}");
        static readonly Guid TaskConfigFactory = new Guid("{977AAA11-CA74-4883-9815-218B43EEE295}");

        /// <summary>
        /// Its constructor starts the platform and builds the project with the Application that
        /// every test adds to.
        /// </summary>
        readonly LanguageObjectProject _p = new LanguageObjectProject();
        /// <summary>
        /// A second folder, separate from the project's, for exported files, the script, and the
        /// projects a script creates.
        /// </summary>
        readonly string _stFolder = Path.Combine(Path.GetTempPath(), "part002_" + Guid.NewGuid().ToString("N"));

        public Part002_PLCopenXML()
        {
            Directory.CreateDirectory(_stFolder);
        }

        public void Dispose()
        {
            // Projects close first, including those the script created in _stFolder, so no open
            // project lives in the folder when it is deleted.
            _p.Dispose();
            Directory.Delete(_stFolder, true);
        }

        void SetText(int nProject, Guid guid, Func<IObject, ITextDocument> part, string stText)
        {
            // The object is taken for modification, the part picked by the delegate gets the text,
            // and SetObject commits it. Callers pass Declaration or Body.
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(nProject, guid);
            part(mo.Object).Text = stText;
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
        }

        static ITextDocument Declaration(IObject obj)
        {
            // Interface is read by reflection, so any object type with such a property serves.
            // Where the property is missing, GetProperty gives null and the call throws, which
            // Text turns into an empty string.
            return ((ITextVarDeclObject)obj.GetType().GetProperty("Interface").GetValue(obj, null)).TextDocument;
        }

        static ITextDocument Body(IObject obj)
        {
            // The same holds for Implementation. A body that is not ST fails the cast, which Text
            // also turns into an empty string.
            return ((ISTImplementationObject)obj.GetType().GetProperty("Implementation").GetValue(obj, null)).TextDocument;
        }

        /// <summary>An object of a factory without batch arguments, as Add Object adds it.</summary>
        Guid AddPlain(Guid factoryGuid, Guid parent, string stName)
        {
            // Unlike LanguageObjectProject.Add, these factories take no arguments. Create gets
            // nothing, and ObjectCreated gets only the project and the new guid.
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
            // The POU wizard's declaration gives the inputs and outputs; the body is set
            // separately.
            Guid prg = _p.AddPou("PRG_Main", "PROGRAM PRG_Main\nVAR_INPUT\n\tbStart : BOOL;\nEND_VAR\nVAR_OUTPUT\n\tnCount : INT;\nEND_VAR\n");
            SetText(h, prg, Body, "IF bStart THEN\n\tnCount := nCount + 1;\nEND_IF\n");
            IObjectFactory actionFactory = (IObjectFactory)ComponentManager.Singleton.CreateInstance(ActionFactory);
            // The action goes under the program, so its snapshot path is /PRG_Main/ACT_Reset.
            Guid action = SystemInstances.ObjectMgr.AddObject(h, prg, Guid.NewGuid(), actionFactory.Create(), "ACT_Reset", -1);
            SetText(h, action, Body, "nCount := 0;\n");
            Guid fb = _p.AddPou("FB_Motor", "FUNCTION_BLOCK FB_Motor\nVAR\n\tnSpeed : INT;\nEND_VAR\n");
            // Method arguments come in a different order from AddPou's: an empty guid, the
            // declaration, then the language factory.
            Guid method = _p.Add(PouMethodFactory, fb, "M_Start", Guid.Empty.ToString(), "METHOD M_Start : BOOL\nVAR_INPUT\n\tnTo : INT;\nEND_VAR\n", LanguageObjectProject.StFactory.ToString());
            SetText(h, method, Body, "nSpeed := nTo;\nM_Start := TRUE;\n");
            _p.Add(PropertyFactory, fb, "P_Speed", Guid.Empty.ToString(), "PROPERTY P_Speed : INT", LanguageObjectProject.StFactory.ToString());
            _p.Add(InterfaceFactory, _p.Application, "I_Motor", Guid.Empty.ToString(), "INTERFACE I_Motor\n");
            // The DUT factory takes only the declaration text: a structure here, an enumeration
            // below.
            _p.Add(DutFactory, _p.Application, "ST_Data", "TYPE ST_Data :\nSTRUCT\n\tnA : INT;\n\tbB : BOOL;\nEND_STRUCT\nEND_TYPE\n");
            _p.Add(DutFactory, _p.Application, "E_Mode", "TYPE E_Mode :\n(\n\tOff := 0,\n\tRun := 1\n);\nEND_TYPE\n");
            Guid gvl = AddPlain(GvlFactory, _p.Application, "GVL");
            SetText(h, gvl, Declaration, "VAR_GLOBAL\n\tg_nTotal : DINT;\nEND_VAR\n");
            Guid config = AddPlain(TaskConfigFactory, _p.Application, "Task Configuration");
            // Creating the task configuration gives it a child named Task. Child finds it (Single
            // fails otherwise) before it is renamed and edited.
            Guid task = _p.Child(config, "Task");
            SystemInstances.ObjectMgr.RenameObject(h, task, "MainTask");
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(h, task);
            ITaskObject taskObject = (ITaskObject)mo.Object;
            taskObject.Interval = "t#20ms";
            // The program is called by name. The task object is committed after both changes.
            taskObject.POUs.Add(taskObject.CreatePOU("PRG_Main"));
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
        }

        /// <summary>Runs the script in an executor of the engine with all drivers; the texts it printed.</summary>
        List<string> RunScript(string stSource)
        {
            // The first line defines folder as a raw string literal, so the script can build paths
            // inside _stFolder. The caller's source follows it.
            string stPath = Path.Combine(_stFolder, "job.py");
            File.WriteAllText(stPath, "folder = r'" + _stFolder + "'\n" + stSource);
            IScriptExecutor executor = ((IScriptEngine)SystemInstances.Get(typeof(IScriptEngine).FullName)).CreateScriptExecutor();
            executor.LoadDrivers();
            List<string> texts = new List<string>();
            // Every message added to the global storage reaches the handler. Only those in the
            // script category are kept, and that is where the tests find their printed lines.
            MessageEventHandler handler = (category, message) =>
            {
                TypeGuidAttribute attribute = TypeGuidAttribute.FromObject(category);
                if (attribute != null && attribute.Guid == ScriptCategoryGuid)
                    texts.Add(message.Text);
            };
            // The handler is subscribed only for this run. The finally removes it even when the
            // script throws, so later messages are not collected into a stale list.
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

        /// <summary>Imports all objects of the file as import_xml does.</summary>
        static void Import(int nProject, Guid parent, string stXml, bool bFolderStructure, IPLCopenXMLImportReporter reporter)
        {
            // The file is parsed from the stream, then every object in it is imported below
            // parent. bFolderStructure is passed straight through to the service.
            IPLCopenXMLImportService2 service = (IPLCopenXMLImportService2)ComponentManager.Singleton.CreateInstance(new Guid("{6A91E8FB-0A23-4085-93D7-2079ACC8DF8A}"));
            using (Stream stream = File.OpenRead(stXml))
            {
                IPLCopenXMLFile file = service.Open(stream);
                service.Import(nProject, parent, file, All(file.Objects), false, bFolderStructure, reporter);
            }
        }

        static IEnumerable<IPLCopenXMLImportObject> All(IEnumerable<IPLCopenXMLImportObject> objects)
        {
            // Pre-order flattening, each parent before its children: A with children B (which has
            // child D) and C gives A, B, D, C. A null list at any level gives nothing.
            return objects == null ? Enumerable.Empty<IPLCopenXMLImportObject>() : objects.SelectMany(o => new[] { o }.Concat(All(o.Children)));
        }

        class ExportReporter : IPLCopenXMLExportReporter
        {
            /// <summary>
            /// An export error throws, so the test stops where the export fails. Warnings are
            /// dropped.
            /// </summary>
            public void ReportError(int nProjectHandle, Guid objectGuid, string stMessage) { throw new InvalidOperationException(stMessage); }
            public void ReportWarning(int nProjectHandle, Guid objectGuid, string stMessage) { }
        }

        /// <summary>Keeps what the import reports; a name taken is resolved as Answer says.</summary>
        class Reporter : IPLCopenXMLImportReporter
        {
            /// <summary>
            /// Copy is the answer unless a test sets another.
            /// </summary>
            public ConflictResolve Answer = ConflictResolve.Copy;
            public readonly List<string> Texts = new List<string>();
            public void ReportError(string stMessage) { Texts.Add("error: " + stMessage); }
            public void ReportWarning(string stMessage) { Texts.Add("warning: " + stMessage); }
            /// <summary>
            /// The existing object's name is looked up by guid and recorded before answering, so
            /// tests can assert on "conflict PRG_Main".
            /// </summary>
            public ConflictResolve ResolveConflict(int nProjectHandle, Guid objectGuid) { Texts.Add("conflict " + SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid).Name); return Answer; }
            public void ReportAdded(int nProjectHandle, Guid objectGuid) { Texts.Add("added " + SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid).Name); }
            public void ReportReplaced(int nProjectHandle, Guid objectGuid) { Texts.Add("replaced " + SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid).Name); }
            public void ReportSkipped(string stObjectName) { Texts.Add("skipped " + stObjectName); }
            public bool Aborting { get { return false; } }
        }

        /// <summary>Every object below the root as "path|declaration|body", sorted.</summary>
        static string[] Snapshot(int nProject, Guid root)
        {
            // Sorted, so the order in which sub-objects come back does not affect the comparison
            // of two snapshots.
            List<string> list = new List<string>();
            Collect(nProject, root, string.Empty, list);
            return list.OrderBy(s => s).ToArray();
        }

        static void Collect(int nProject, Guid parent, string stPath, List<string> list)
        {
            foreach (Guid child in SystemInstances.ObjectMgr.GetMetaObjectStub(nProject, parent).SubObjectGuids)
            {
                IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(nProject, child);
                // Paths start below the root, without the root's name, and are joined with
                // slashes.
                string stChildPath = stPath + "/" + mo.Name;
                // An action has no Interface property, so its declaration part is empty:
                // /PRG_Main/ACT_Reset||nCount := 0;.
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
                // CRLF becomes LF and the text is trimmed, so differences in line endings and edge
                // whitespace between source and copy do not count. A null document gives an empty
                // string.
                return document != null ? document.Text.Replace("\r\n", "\n").Trim() : string.Empty;
            }
            catch
            {
                // Any failure, such as a missing property or a failed cast, means the object has
                // no such part.
                return string.Empty;
            }
        }

        [Fact]
        public void ScriptExportsAllObjectsAndImportsThemIntoANewProjectWhereTheyAreEqual()
        {
            // The script exports the primary project's children into all.xml, creates Copy.project
            // in the test folder and imports the file there. "done" is printed only if both calls
            // return without raising.
            BuildProject();
            string stXml = Path.Combine(_stFolder, "all.xml");
            List<string> output = RunScript(Reporters +
                "src = projects.primary\n" +
                "src.export_xml(ER(), src.get_children(False), r'" + stXml + "', True, False, True)\n" +
                "dst = projects.create(folder + '/Copy.project', True)\n" +
                "dst.import_xml(IR(), r'" + stXml + "')\n" +
                "print('done')\n");
            Assert.Contains("done", output);
            // The copy is found among the open projects by its path. Single fails unless exactly
            // one project matches.
            IProject copy = SystemInstances.Engine.Projects.Projects.Single(p => p.Path.EndsWith("Copy.project"));
            Guid copyApplication = SystemInstances.ObjectMgr.GetAllObjects(copy.Handle, "Application").Single();
            // Both Applications must hold the same sorted paths, declarations and bodies.
            Assert.Equal(Snapshot(_p.Project.Handle, _p.Application), Snapshot(copy.Handle, copyApplication));
            Assert.Contains("/PRG_Main/ACT_Reset||nCount := 0;", Snapshot(copy.Handle, copyApplication));
            Guid copyTask = SystemInstances.ObjectMgr.GetAllObjects(copy.Handle, "MainTask").Single();
            ITaskObject task = (ITaskObject)SystemInstances.ObjectMgr.GetObjectToRead(copy.Handle, copyTask).Object;
            // The interval is compared ignoring case, so t#20ms and T#20MS both pass.
            Assert.Equal("t#20ms", task.Interval, StringComparer.OrdinalIgnoreCase);
            // MainTask must call exactly one POU, named PRG_Main.
            Assert.Equal("PRG_Main", task.POUs.Cast<IPouObject>().Single().Name);

            // The schema is read from the import service's assembly resources and bound to the
            // tc6_0200 namespace.
            XmlReaderSettings settings = new XmlReaderSettings { ValidationType = ValidationType.Schema };
            settings.Schemas.Add("http://www.plcopen.org/xml/tc6_0200", XmlReader.Create(typeof(PELTELOR.ElreVia.PLCopenXML.PLCopenXMLImportService).Assembly
                .GetManifestResourceStream("PELTELOR.ElreVia.PLCopenXML.Schemas.tc6_xml_v20.xsd")));
            List<string> problems = new List<string>();
            // With a handler set, validation problems are collected instead of thrown. Reading to
            // the end validates every node, and an empty list means the file conforms.
            settings.ValidationEventHandler += (sender, e) => problems.Add(e.Message);
            using (XmlReader reader = XmlReader.Create(stXml, settings))
                while (reader.Read()) { }
            Assert.Empty(problems);
        }
        /// <summary>Made after a Build, the export gives back an alias with its base type and the declarations without
        /// the compiler's signature_crc.</summary>
        [Fact]
        public void StructuredExportKeepsTheEnumerationsValuesAndImportsIntoANewProjectWithTheSameTree()
        {
            BuildProject();
            // T_Level adds an alias with a subrange and an initial value. The Application must
            // compile before the export.
            _p.Add(DutFactory, _p.Application, "T_Level", "TYPE T_Level : INT(0..100) := 5; END_TYPE\n");
            Assert.True(SystemInstances.LanguageModelMgr.Compile(_p.Application));
            string stXml = Path.Combine(_stFolder, "structured.xml");
            List<string> output = RunScript(Reporters +
                "src = projects.primary\n" +
                "src.export_xml(ER(), src.get_children(False), r'" + stXml + "', True, False, False)\n" +
                "dst = projects.create(folder + '/Structured.project', True)\n" +
                "dst.import_xml(IR(), r'" + stXml + "')\n" +
                "print('done')\n");
            Assert.Contains("done", output);
            // Neither export warnings nor import errors may be printed.
            Assert.DoesNotContain(output, s => s.StartsWith("export warning") || s.StartsWith("import error"));
            IProject copy = SystemInstances.Engine.Projects.Projects.Single(p => p.Path.EndsWith("Structured.project"));
            Guid copyApplication = SystemInstances.ObjectMgr.GetAllObjects(copy.Handle, "Application").Single();
            // Only the path part before the first | is compared. The two trees must match, while
            // declarations and bodies are not compared here.
            Func<int, Guid, string[]> tree = (h, root) => Snapshot(h, root).Select(s => s.Split('|')[0]).ToArray();
            Assert.Equal(tree(_p.Project.Handle, _p.Application), tree(copy.Handle, copyApplication));
            // The pattern allows any whitespace around := and the comma, so a reformatted
            // enumeration still matches.
            Assert.Matches(@"Off\s*:=\s*0\s*,\s*Run\s*:=\s*1", Snapshot(copy.Handle, copyApplication).Single(s => s.StartsWith("/E_Mode|")));
            Assert.Matches(@"TYPE T_Level :\s*INT\(0\.\.100\) := 5;", Snapshot(copy.Handle, copyApplication).Single(s => s.StartsWith("/T_Level|")));
            // No copied declaration or body may contain signature_crc.
            Assert.DoesNotContain(Snapshot(copy.Handle, copyApplication), s => s.Contains("signature_crc"));
        }

        /// <summary>Exports the objects with their subtrees through the export service (declarations as plain text).</summary>
        string Export(bool bFolderStructure, params Guid[] roots)
        {
            // The service is created by its component Guid. Mark expands each root with its whole
            // subtree.
            IPLCopenXMLExportService3 service = (IPLCopenXMLExportService3)ComponentManager.Singleton.CreateInstance(new Guid("{6ACC2EB0-195F-4884-B197-68AD1D6FB791}"));
            List<IPLCopenXMLExportObject> objects = new List<IPLCopenXMLExportObject>();
            foreach (Guid root in roots)
                Mark(service.CreateExportObject(_p.Project.Handle, root), objects);
            IPLCopenXMLExportSettings settings = service.CreateExportSettings();
            settings.ExportFolderStructure = bFolderStructure;
            // Folder structure follows the argument; declarations are always written as plain
            // text.
            settings.ExportDeclarationsAsPlainText = true;
            // A new file name per call, so a test that exports twice never overwrites its first
            // file.
            string stXml = Path.Combine(_stFolder, Guid.NewGuid().ToString("N") + ".xml");
            using (Stream stream = File.Create(stXml))
                service.Export(_p.Project.Handle, objects, stream, settings, new ExportReporter());
            return stXml;
        }

        static void Mark(IPLCopenXMLExportObject exportObject, List<IPLCopenXMLExportObject> objects)
        {
            // Marks and collects in pre-order. A null Children list ends the recursion.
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
            // The file has a fileHeader but no contentHeader, which the schema requires before
            // types. The error therefore points at the fourth line of this XML text, where the
            // types name starts at column 4 after two spaces and the bracket: (4, 4).
            File.WriteAllText(stXml, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<project xmlns=\"http://www.plcopen.org/xml/tc6_0200\">\n" +
                "  <fileHeader companyName=\"c\" productName=\"p\" productVersion=\"1\" creationDateTime=\"2020-01-01T00:00:00\" />\n" +
                "  <types><dataTypes /><pous><pou name=\"P\" pouType=\"program\" /></pous></types>\n" +
                "  <instances><configurations /></instances>\n</project>\n");
            MessageRecorder messages = new MessageRecorder();
            ((IEngine2)SystemInstances.Engine).SetMessageService(messages);
            // Counted beforehand, so the final assert proves the failed import added nothing.
            int nBefore = SystemInstances.ObjectMgr.GetAllObjects(_p.Project.Handle).Length;
            IStandardCommand command = (IStandardCommand)ComponentManager.Singleton.CreateInstance(new Guid("{9D207F52-78C1-4325-9E6A-1BA7CEF5C42A}"));
            // The command's batch path is plcopenxml import, and its one argument is the file.
            Assert.Equal(new[] { "plcopenxml", "import" }, command.BatchCommand);
            command.ExecuteBatch(new[] { stXml });
            // Exactly one error, naming the file, the position and the missing element.
            string stError = Assert.Single(messages.Errors);
            Assert.StartsWith("The file " + stXml + " (4, 4) is not a valid PLCopenXML file", stError);
            Assert.Contains("contentHeader", stError);
            Assert.Equal(nBefore, SystemInstances.ObjectMgr.GetAllObjects(_p.Project.Handle).Length);
        }

        /// <summary>
        /// Replace keeps one PRG_Main with the file's body. Copy adds a second one next to the
        /// changed one. Skip keeps only the changed body.
        /// </summary>
        [Theory]
        [InlineData(ConflictResolve.Replace, "replaced", 1)]
        [InlineData(ConflictResolve.Copy, "added", 2)]
        [InlineData(ConflictResolve.Skip, "skipped", 1)]
        public void ImportWhereTheNameIsTakenReplacesCopiesOrSkipsAsTheReporterAnswers(ConflictResolve answer, string stReport, int nPous)
        {
            // Body 1 is exported and then changed to 2, so the file's version and the project's
            // differ and the outcome shows which one survived.
            Guid prg = _p.AddPou("PRG_Main", "PROGRAM PRG_Main\nVAR\n\tnNew : INT;\nEND_VAR\n");
            SetText(_p.Project.Handle, prg, Body, "nNew := 1;\n");
            string stXml = Export(false, prg);
            SetText(_p.Project.Handle, prg, Body, "nNew := 2;\n");

            Reporter reporter = new Reporter { Answer = answer };
            Import(_p.Project.Handle, _p.Application, stXml, false, reporter);
            Assert.Contains("conflict PRG_Main", reporter.Texts);
            Assert.Contains(reporter.Texts, t => t.StartsWith(stReport + " PRG_Main"));
            // A copy counts only if its name begins with PRG_Main; the Copy case expects two such
            // objects.
            Guid[] pous = SystemInstances.ObjectMgr.GetAllObjects(_p.Project.Handle).Where(g => SystemInstances.ObjectMgr.GetMetaObjectStub(_p.Project.Handle, g).Name.StartsWith("PRG_Main")).ToArray();
            Assert.Equal(nPous, pous.Length);
            string[] bodies = pous.Select(g => Body(SystemInstances.ObjectMgr.GetObjectToRead(_p.Project.Handle, g).Object).Text.Trim()).OrderBy(t => t).ToArray();
            // Bodies are sorted, so for Copy the expected order is nNew := 1, then nNew := 2.
            Assert.Equal(answer == ConflictResolve.Skip ? new[] { "nNew := 2;" } : answer == ConflictResolve.Replace ? new[] { "nNew := 1;" } : new[] { "nNew := 1;", "nNew := 2;" }, bodies);
        }
        [Theory]
        [InlineData("PRG_Main_WithALongNameThatTakesTheQuestionOnto2Lines")]
        [InlineData("PRG_Main_WithANameOf105CharactersThatTakesTheQuestionOnto4Lines_abcdefghijklmnopqrstuvwxyz_0123456789_ABC")]
        public void ImportInTheWindowAsksWhenTheNameIsTakenAndSkipsOrReplacesAsAnswered(string stName)
        {
            // Object > Import PLCopenXML of PRG_Main into the Application that has it: the question lists the
            // choices (its OK within its window where the long name takes the message into a second line or a fourth); Skip
            // keeps the object, then Replace takes the file's one.
            Guid prg = _p.AddPou(stName, "PROGRAM " + stName + "\nVAR\n\tnNew : INT;\nEND_VAR\n");
            SetText(_p.Project.Handle, prg, Body, "nNew := 1;\n");
            string stXml = Export(false, prg);
            SetText(_p.Project.Handle, prg, Body, "nNew := 2;\n");
            // The import command, run with the file as its batch argument, brings up the import
            // dialog and then the conflict question that the timer answers.
            IStandardCommand command = (IStandardCommand)ComponentManager.Singleton.CreateInstance(new Guid("{9D207F52-78C1-4325-9E6A-1BA7CEF5C42A}"));
            // Saved here and restored in finally, along with the message service.
            IFrame previous = SystemInstances.Engine.Frame;
            List<string> bodies = new List<string>();
            string[] offered = null;
            // One entry per answered question: whether its OK button lies inside the window.
            List<bool> okInside = new List<bool>();
            using (MainFrame frame = new MainFrame())
            {
                SystemInstances.Engine.Frame = frame;
                // the window's message service
                ((IEngine2)SystemInstances.Engine).SetMessageService(null);
                try
                {
                    // Two runs on the same file, Skip and then Replace. Each run appends the
                    // PRG_Main bodies found afterwards.
                    foreach (string stAnswer in new[] { "Skip", "Replace" })
                    {
                        // A WinForms timer ticks on the UI thread while ExecuteBatch runs its
                        // modal loop, so the handler can work the dialogs the command opens.
                        Timer timer = new Timer { Interval = 300 };
                        timer.Tick += (s, e) =>
                        {
                            // A visible import dialog without a result is answered first:
                            // Application as the target, the first offered object checked, then
                            // accepted. The return leaves the question to a later tick.
                            ImportDialog importDialog = Application.OpenForms.OfType<ImportDialog>().FirstOrDefault(d => d.Visible && d.DialogResult == DialogResult.None);
                            if (importDialog != null)
                            {
                                TreeView targets = importDialog.Controls.OfType<TreeView>().Single();
                                targets.SelectedNode = AllNodes(targets.Nodes).Single(n => n.Text == "Application");
                                ITreeTableNode node = importDialog.Controls.OfType<TreeTableView>().Single().Model.Sentinel.GetChild(0);
                                node.GetType().GetProperty("Checked").SetValue(node, true, null);
                                ((Button)importDialog.AcceptButton).PerformClick();
                                return;
                            }
                            // Otherwise the last modal form is taken as the question. If there is
                            // none, there is nothing to answer yet.
                            Form question = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
                            if (question == null)
                                return;
                            RadioButton[] choices = AllControls(question).OfType<RadioButton>().ToArray();
                            // The offered choices are kept from each question, so the assert sees
                            // the last one shown.
                            offered = choices.Select(c => c.Text).ToArray();
                            choices.Single(c => c.Text == stAnswer).PerformClick();
                            Button ok = (Button)question.AcceptButton;
                            // The OK button's rectangle is mapped to the screen and back into the
                            // question's client area. Contains is true only if the button lies
                            // wholly inside, so the long message has not pushed it out.
                            okInside.Add(question.ClientRectangle.Contains(question.RectangleToClient(ok.RectangleToScreen(ok.ClientRectangle))));
                            ok.PerformClick();
                        };
                        timer.Start();
                        try
                        {
                            command.ExecuteBatch(new[] { stXml });
                        }
                        finally
                        {
                            // Disposed after each run, so its handler never fires during the next
                            // one.
                            timer.Dispose();
                        }
                        // All PRG_Main bodies after this run, joined by |.
                        bodies.Add(string.Join("|", SystemInstances.ObjectMgr.GetAllObjects(_p.Project.Handle).Where(g => SystemInstances.ObjectMgr.GetMetaObjectStub(_p.Project.Handle, g).Name.StartsWith("PRG_Main"))
                            .Select(g => Body(SystemInstances.ObjectMgr.GetObjectToRead(_p.Project.Handle, g).Object).Text.Trim())));
                    }
                }
                finally
                {
                    SystemInstances.Engine.Frame = previous;
                    ((IEngine2)SystemInstances.Engine).SetMessageService(new MessageRecorder());
                }
            }

            // The six choices, in the question's order.
            Assert.Equal(new[] { "Import as a copy", "Import all as copies", "Replace", "Replace all", "Skip", "Skip all" }, offered);
            // Skip left the changed body 2. Replace then brought back the file's body 1. Each time
            // it was the only PRG_Main.
            Assert.Equal(new[] { "nNew := 2;", "nNew := 1;" }, bodies);
            // The OK button was inside the window for both questions.
            Assert.Equal(new[] { true, true }, okInside);
        }

        [Fact]
        public void ExportDialogOpensCentredOverTheWindowEachTime()
        {
            // Object > Export PLCopenXML twice: its dialog comes up at the same place, over the middle of the window.
            IStandardCommand command = (IStandardCommand)ComponentManager.Singleton.CreateInstance(new Guid("{B1550F09-29A6-4547-B460-F5619F66B82C}"));
            // The previous frame is put back in the finally block.
            IFrame previous = SystemInstances.Engine.Frame;
            List<System.Drawing.Point> centres = new List<System.Drawing.Point>();
            System.Drawing.Point frameCentre;
            using (MainFrame frame = new MainFrame())
            using (Timer timer = new Timer { Interval = 300 })
            {
                SystemInstances.Engine.Frame = frame;
                frame.Show();
                // The centre of the shown frame, from its Left, Top, Width and Height; dialog
                // centres are computed the same way.
                frameCentre = new System.Drawing.Point(frame.Left + frame.Width / 2, frame.Top + frame.Height / 2);
                // Each tick looks for a visible export dialog without a result, records its centre
                // and closes it by setting DialogResult to Cancel. That ends the dialog's modal
                // loop, so ExecuteBatch returns.
                timer.Tick += (s, e) =>
                {
                    ExportDialog dialog = Application.OpenForms.OfType<ExportDialog>().FirstOrDefault(d => d.Visible && d.DialogResult == DialogResult.None);
                    if (dialog == null)
                        return;
                    centres.Add(new System.Drawing.Point(dialog.Left + dialog.Width / 2, dialog.Top + dialog.Height / 2));
                    dialog.DialogResult = DialogResult.Cancel;
                };
                timer.Start();
                try
                {
                    // Two runs; the second dialog must come up where the first did.
                    command.ExecuteBatch(new string[0]);
                    command.ExecuteBatch(new string[0]);
                }
                finally
                {
                    SystemInstances.Engine.Frame = previous;
                }
            }
            // Exactly one centre per run, so a dialog counted twice or missed fails here.
            Assert.Equal(2, centres.Count);
            Assert.Equal(centres[0], centres[1]);
            // Within 20 pixels of the frame's centre on each axis. The failure message shows both
            // points.
            Assert.True(Math.Abs(centres[0].X - frameCentre.X) < 20 && Math.Abs(centres[0].Y - frameCentre.Y) < 20, centres[0] + " " + frameCentre);
        }

        static IEnumerable<Control> AllControls(Control control)
        {
            // Pre-order over all nested controls, so radio buttons inside nested containers are
            // found.
            return control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(AllControls(c)));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void WithTheFolderOptionOnFoldersAreWrittenAndComeBackOffObjectsComeBackWithoutThem(bool bFolders)
        {
            int h = _p.Project.Handle;
            // The folder is built as a component, given the devices view, and added under the
            // Application's node in that view.
            IFolderObject folder = (IFolderObject)ComponentManager.Singleton.CreateInstance(new Guid("{738BEA1E-99BB-4F04-90BB-A7A567E74E3A}"));
            folder.StructuredViewGuid = new Guid("{D9B2B2CC-EA99-4c3b-AA42-1E5C49E65B84}");
            Guid folderGuid = Guid.NewGuid();
            SystemInstances.ObjectMgr.GetStructuredView(h, folder.StructuredViewGuid).GetNode(_p.Application).AddObject(folderGuid, folder, "Motors", -1);
            IObjectFactory2 pouFactory = (IObjectFactory2)ComponentManager.Singleton.CreateInstance(LanguageObjectProject.PouFactory);
            Guid fb = Guid.NewGuid();
            // The function block is added under the folder node, so the folder is its parent in
            // the view.
            SystemInstances.ObjectMgr.GetStructuredView(h, folder.StructuredViewGuid).GetNode(folderGuid).AddObject(fb,
                pouFactory.Create(new[] { Guid.Empty.ToString(), LanguageObjectProject.StFactory.ToString(), string.Empty, "FUNCTION_BLOCK FB_Motor\nVAR\nEND_VAR\n", "0" }), "FB_Motor", -1);
            string stXml = Export(bFolders, fb);
            // The folder's name appears in the file only when folder structure is exported.
            Assert.Equal(bFolders, File.ReadAllText(stXml).Contains("Motors"));
            // Both are removed so the import recreates them: the function block first, then its
            // folder.
            SystemInstances.ObjectMgr.RemoveObject(h, fb);
            SystemInstances.ObjectMgr.RemoveObject(h, folderGuid);

            // The same option goes to the import. With it, the folder comes back as the parent;
            // without it, the block lands directly in the Application.
            Import(h, _p.Application, stXml, bFolders, new Reporter());
            Guid imported = SystemInstances.ObjectMgr.GetAllObjects(h, "FB_Motor").Single();
            // The parent is read from the imported block's node in the devices view. IsFolder
            // tells a folder from the Application.
            ISVNode parent = SystemInstances.ObjectMgr.GetStructuredView(h, folder.StructuredViewGuid).GetNode(imported).Parent;
            Assert.Equal(bFolders ? "Motors" : "Application", parent.Name);
            Assert.Equal(bFolders, parent.IsFolder);
        }

        /// <summary>XML comments in the file's project structure are skipped: the folder still comes back.</summary>
        [Fact]
        public void CommentsInTheProjectStructureKeepTheFolders()
        {
            int h = _p.Project.Handle;
            IFolderObject folder = (IFolderObject)ComponentManager.Singleton.CreateInstance(new Guid("{738BEA1E-99BB-4F04-90BB-A7A567E74E3A}"));
            folder.StructuredViewGuid = new Guid("{D9B2B2CC-EA99-4c3b-AA42-1E5C49E65B84}");
            Guid folderGuid = Guid.NewGuid();
            SystemInstances.ObjectMgr.GetStructuredView(h, folder.StructuredViewGuid).GetNode(_p.Application).AddObject(folderGuid, folder, "Motors", -1);
            IObjectFactory2 pouFactory = (IObjectFactory2)ComponentManager.Singleton.CreateInstance(LanguageObjectProject.PouFactory);
            Guid fb = Guid.NewGuid();
            SystemInstances.ObjectMgr.GetStructuredView(h, folder.StructuredViewGuid).GetNode(folderGuid).AddObject(fb,
                pouFactory.Create(new[] { Guid.Empty.ToString(), LanguageObjectProject.StFactory.ToString(), string.Empty, "FUNCTION_BLOCK FB_Motor\nVAR\nEND_VAR\n", "0" }), "FB_Motor", -1);
            string stXml = Export(true, fb);
            string stText = File.ReadAllText(stXml);
            Assert.Contains("<ProjectStructure>", stText);
            Assert.Contains("<Folder Name=\"Motors\"", stText);
            // Comments are inserted after the opening ProjectStructure tag and inside the Motors
            // folder element. The import must skip them and still rebuild the folder.
            File.WriteAllText(stXml, stText.Replace("<ProjectStructure>", "<ProjectStructure><!-- root -->").Replace("<Folder Name=\"Motors\">", "<Folder Name=\"Motors\"><!-- motors -->"));
            SystemInstances.ObjectMgr.RemoveObject(h, fb);
            SystemInstances.ObjectMgr.RemoveObject(h, folderGuid);

            Reporter reporter = new Reporter();
            Import(h, _p.Application, stXml, true, reporter);
            // Any error report fails the test, not only a missing folder.
            Assert.DoesNotContain(reporter.Texts, t => t.StartsWith("error"));
            Guid imported = SystemInstances.ObjectMgr.GetAllObjects(h, "FB_Motor").Single();
            Assert.Equal("Motors", SystemInstances.ObjectMgr.GetStructuredView(h, folder.StructuredViewGuid).GetNode(imported).Parent.Name);
        }

        [Fact]
        public void ALibraryReferenceAndTheProjectInformationExportAndImportBack()
        {
            int h = _p.Project.Handle;
            // The project information object is read and changed through this fixed Guid.
            Guid projectInfo = new Guid("{11C0FC3A-9BCF-4dd8-AC38-EFB93363E521}");
            SetProjectInformation(h, projectInfo, "Motor Demo", "1.2.3.4");
            // Library Administration is reused when the Application already has it; otherwise it
            // is added.
            Guid libraries = _p.Children(_p.Application).Contains("Library Administration") ? _p.Child(_p.Application, "Library Administration")
                : SystemInstances.ObjectMgr.AddObject(h, _p.Application, Guid.NewGuid(), (IObject)ComponentManager.Singleton.CreateInstance(new Guid("{ADB5CB65-8E1D-4a00-B70A-375EA27582F3}")), "Library Administration", -1);
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(h, libraries);
            ILibManObject libMan = (ILibManObject)mo.Object;
            // The managed library item is created from its display name, and the object is
            // committed afterwards.
            libMan.Add(((ILibManObject2)libMan).CreateManagedLibManItem("Motion, 1.0.0.0 (Zallevia)", -1));
            SystemInstances.ObjectMgr.SetObject(mo, true, null);

            // Only the library object is exported, and the file must name the library.
            string stXml = Export(false, libraries);
            Assert.Contains("Motion, 1.0.0.0 (Zallevia)", File.ReadAllText(stXml));
            // Title, version and library are then changed or removed, so the import has to restore
            // all three.
            SetProjectInformation(h, projectInfo, "Other", "9.9.9.9");
            mo = SystemInstances.ObjectMgr.GetObjectToModify(h, libraries);
            libMan = (ILibManObject)mo.Object;
            libMan.Remove(libMan.Cast<ILibManItem>().Single(i => i.Name.StartsWith("Motion")));
            SystemInstances.ObjectMgr.SetObject(mo, true, null);

            IPLCopenXMLImportService3 service = (IPLCopenXMLImportService3)ComponentManager.Singleton.CreateInstance(new Guid("{6A91E8FB-0A23-4085-93D7-2079ACC8DF8A}"));
            IPLCopenXMLImportSettings settings = service.CreateImportSettings();
            // With ImportContentHeader set, the file's content header is imported too. The asserts
            // on the project information check its title and version.
            settings.ImportContentHeader = true;
            using (Stream stream = File.OpenRead(stXml))
            {
                IPLCopenXMLFile file = service.Open(stream);
                // The header carries the title set before the export.
                Assert.Equal("Motor Demo", file.ContentHeader.Name);
                service.Import(h, _p.Application, file, All(file.Objects), settings, new Reporter());
            }
            IProjectInfoObject info = (IProjectInfoObject)SystemInstances.ObjectMgr.GetObjectToRead(h, projectInfo).Object;
            Assert.Equal("Motor Demo", info.GetValue("Title"));
            Assert.Equal("1.2.3.4", info.GetValue("Version").ToString());
            libMan = (ILibManObject)SystemInstances.ObjectMgr.GetObjectToRead(h, libraries).Object;
            Assert.Contains(libMan.Cast<ILibManItem>(), i => i.Name == "Motion, 1.0.0.0 (Zallevia)");
        }

        static void SetProjectInformation(int h, Guid projectInfo, string stTitle, string stVersion)
        {
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(h, projectInfo);
            IProjectInfoObject info = (IProjectInfoObject)mo.Object;
            info.PutValue("Title", stTitle);
            // The version is a component parsed from its string; its ToString is compared after
            // the import.
            IVersion version = (IVersion)ComponentManager.Singleton.CreateInstance(new Guid("{78562AE7-5A2E-4542-9033-C5C093009235}"));
            version.FromString(stVersion);
            info.PutValue("Version", version);
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
        }
        static readonly Guid FbdFactory = new Guid("{C2E2244B-C806-41b4-8AD3-7A0E25CE1393}");
        static readonly Guid LdFactory = new Guid("{29148BEB-8DD2-4bb8-8B77-AB9FE196C1BA}");
        static readonly Guid SfcFactory = new Guid("{BA020298-5C00-4558-8DA5-551CFF5B4AA9}");
        static readonly Guid SfcElementFactory = new Guid("{BAB5042C-F193-4f33-8783-01175F3B3267}");
        /// <summary>
        /// Component Guid of a network; SetNetwork creates one for each body it fills.
        /// </summary>
        static readonly Guid NetworkGuid = new Guid("{D9A99D73-B633-47db-B876-A752ACB25871}");

        /// <summary>A program in the language whose body the action fills (the body taken to modify).</summary>
        Guid AddGraphicalPou(string stName, Guid languageFactory, Action<IImplementationObject> fill)
        {
            // The POU factory gets the language factory. The declaration gives a, b and c as BOOL
            // for the bodies to use.
            Guid pou = _p.Add(LanguageObjectProject.PouFactory, _p.Application, stName, Guid.Empty.ToString(), languageFactory.ToString(), string.Empty,
                "PROGRAM " + stName + "\nVAR\n\ta, b, c : BOOL;\nEND_VAR\n", "0");
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_p.Project.Handle, pou);
            // The body is filled on the object taken for modification and committed with
            // SetObject.
            fill(((IPOUObject)mo.Object).Implementation);
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            return pou;
        }

        static T Create<T>(string stGuid)
        {
            // Creates a component from a Guid string and casts it; a component of another type
            // throws InvalidCastException.
            return (T)ComponentManager.Singleton.CreateInstance(new Guid(stGuid));
        }

        static IBoxTreeOperand Operand(string stExpression)
        {
            // An operand tree node whose expression is the variable name.
            IBoxTreeOperand operand = Create<IBoxTreeOperand>("{9DE7F100-1B87-424c-A62E-45B0CFC85ED2}");
            operand.Operand.OperandExpr = stExpression;
            return operand;
        }

        /// <summary>One network: the tree assigned to the output variable.</summary>
        static void SetNetwork(IImplementationObject body, IBoxTree value, string stOutput)
        {
            // Only network bodies are handled; the cast throws for any other implementation.
            INWLImplementationObject nwl = (INWLImplementationObject)body;
            // Existing networks are removed so the body holds exactly this one.
            while (nwl.NetworkList.Length > 0)
                nwl.RemoveNetwork(0);
            INetwork network = (INetwork)ComponentManager.Singleton.CreateInstance(NetworkGuid);
            // The assignment takes the tree as its value and the output variable as its one
            // output.
            IBoxTreeAssign assign = Create<IBoxTreeAssign>("{9873C309-1F09-4ebf-9078-42D8057EF11B}");
            assign.RValue = value;
            IOperand output = Create<IOperand>("{C9B2F165-48A2-4a45-8326-3952D8A3D708}");
            output.OperandExpr = stOutput;
            assign.Outputs.AppendOutputItem(output);
            network.AppendTree(assign);
            nwl.AppendNetwork(network);
        }

        /// <summary>The elements of a body and how they are connected, as text.</summary>
        static string Describe(IImplementationObject body)
        {
            // Networks are joined by " | " and trees within a network by "; ", so two networks of
            // one tree each read X | Y.
            if (body is INWLImplementationObject)
                return string.Join(" | ", ((INWLImplementationObject)body).NetworkList.Select(n => string.Join("; ", Enumerable.Range(0, n.NetworkItemCount).Select(i => Describe(n.GetTree(i))))));
            // Anything that is not a network body is taken as SFC and described from its root
            // segment.
            return Describe(((ISFCImplementationObject)body).Root);
        }

        static string Describe(IBoxTree tree)
        {
            // An operand shows its expression, and an assignment shows value => outputs. Anything
            // else is cast to a box and shown as type(inputs): an AND box of a and b assigned to c
            // reads AND(a, b) => c.
            if (tree is IBoxTreeOperand)
                return ((IBoxTreeOperand)tree).Operand.OperandExpr;
            if (tree is IBoxTreeAssign)
                return Describe(((IBoxTreeAssign)tree).RValue) + " => " + string.Join(",", ((IBoxTreeAssign)tree).Outputs.List.Select(o => o.OperandExpr));
            IBoxTreeBox box = (IBoxTreeBox)tree;
            return box.BoxType + "(" + string.Join(", ", box.InputItemList.Select(Describe)) + ")";
        }

        static string Describe(ISFCSegment segment)
        {
            List<string> parts = new List<string>();
            // A branch is PAR[...] when parallel and ALT[...] otherwise, with its segments
            // separated by /. Other elements show their runtime type name without SFC, followed by
            // their name.
            for (int i = 0; i < segment.ElementCount; i++)
            {
                ISFCSegmentElement element = segment.GetElement(i);
                if (element is ISFCBranch)
                {
                    ISFCBranch branch = (ISFCBranch)element;
                    parts.Add((branch.Parallel ? "PAR[" : "ALT[") + string.Join(" / ", Enumerable.Range(0, branch.SegmentCount).Select(n => Describe(branch.GetSegment(n)))) + "]");
                }
                else
                    parts.Add(element.GetType().Name.Replace("SFC", string.Empty) + " " + ((ISFCElement)element).Name.Value.Value);
            }
            return string.Join(", ", parts);
        }

        [Fact]
        public void FbdLdAndSfcBodiesExportAndImportBackWithTheSameElementsAndConnections()
        {
            Guid fbd = AddGraphicalPou("P_FBD", FbdFactory, body =>
            {
                // Each input is paired with an empty parameter entry.
                IBoxTreeBox and = Create<IBoxTreeBox>("{ACFC6F68-8E3A-4af5-BF81-3DD512095A46}");
                and.BoxType = "AND";
                and.AppendInputItem(Operand("a"));
                and.InputParams.AppendParam(string.Empty, string.Empty);
                and.AppendInputItem(Operand("b"));
                and.InputParams.AppendParam(string.Empty, string.Empty);
                SetNetwork(body, and, "c");
            });
            Guid ld = AddGraphicalPou("P_LD", LdFactory, body => SetNetwork(body, Operand("a"), "c"));
            Guid sfc = AddGraphicalPou("P_SFC", SfcFactory, body =>
            {
                ISFCSegment root = ((ISFCImplementationObject)body).Root;
                // The new body's default elements are removed, so the root holds only what
                // follows.
                while (root.ElementCount > 0)
                    root.RemoveElement(0);
                ISFCElementFactory factory = Create<ISFCElementFactory>("{BAB5042C-F193-4f33-8783-01175F3B3267}");
                ISFCStep init = factory.CreateStep();
                init.Name.Value.Value = "Init";
                init.InitStep = true;
                root.AppendElement(init);
                // Two segments, each a transition named after its condition followed by step S_a
                // or S_b.
                ISFCBranch branch = factory.CreateBranch();
                foreach (string stCondition in new[] { "a", "b" })
                {
                    ISFCSegment segment = factory.CreateSegment();
                    ISFCTransition transition = factory.CreateTransition();
                    transition.Name.Value.Value = stCondition;
                    segment.AppendElement(transition);
                    ISFCStep step = factory.CreateStep();
                    step.Name.Value.Value = "S_" + stCondition;
                    segment.AppendElement(step);
                    branch.AppendSegment(segment);
                }
                root.AppendElement(branch);
                // A closing transition c and a jump back to Init end the chart.
                ISFCTransition back = factory.CreateTransition();
                back.Name.Value.Value = "c";
                root.AppendElement(back);
                ISFCJump jump = factory.CreateJump();
                jump.Name.Value.Value = "Init";
                root.AppendElement(jump);
            });
            Guid[] pous = { fbd, ld, sfc };
            // Described before the export. Only the FBD text is checked literally; the other two
            // are compared after the import.
            string[] before = pous.Select(g => Describe(((IPOUObject)_p.Read(g).Object).Implementation)).ToArray();
            Assert.Equal("AND(a, b) => c", before[0]);
            string stXml = Export(false, pous);
            // All three are removed so the import adds them again under the same names, which
            // Child then finds singly.
            foreach (Guid pou in pous)
                SystemInstances.ObjectMgr.RemoveObject(_p.Project.Handle, pou);

            Reporter reporter = new Reporter();
            Import(_p.Project.Handle, _p.Application, stXml, false, reporter);
            string[] after = new[] { "P_FBD", "P_LD", "P_SFC" }.Select(n => Describe(((IPOUObject)_p.Read(_p.Child(_p.Application, n)).Object).Implementation)).ToArray();
            Assert.Equal(before, after);
        }

        /// <summary>A coil without the optional negated attribute is imported as a plain coil.</summary>
        [Fact]
        public void ACoilWithoutTheNegatedAttributeIsImportedAsAPlainCoil()
        {
            Guid ld = AddGraphicalPou("P_LD", LdFactory, body => SetNetwork(body, Operand("a"), "c"));
            string stXml = Export(false, ld);
            string stText = File.ReadAllText(stXml);
            // The regex drops negated="false" from coil start tags; NotEqual proves at least one
            // was present.
            string stWithout = System.Text.RegularExpressions.Regex.Replace(stText, "(<coil [^>]*) negated=\"false\"", "$1");
            Assert.NotEqual(stText, stWithout);
            File.WriteAllText(stXml, stWithout);
            SystemInstances.ObjectMgr.RemoveObject(_p.Project.Handle, ld);

            Reporter reporter = new Reporter();
            Import(_p.Project.Handle, _p.Application, stXml, false, reporter);
            Assert.DoesNotContain(reporter.Texts, t => t.StartsWith("error"));
            // The coil comes back as an assignment of a to c.
            Assert.Equal("a => c", Describe(((IPOUObject)_p.Read(_p.Child(_p.Application, "P_LD")).Object).Implementation));
        }

        /// <summary>A cyclic task of 500 s is exported with that interval (the microseconds times 10 overflowed 32 bits).</summary>
        [Fact]
        public void ACyclicTaskOfFiveHundredSecondsIsExportedWithItsInterval()
        {
            // The task configuration comes with a child named Task.
            Guid config = AddPlain(TaskConfigFactory, _p.Application, "Task Configuration");
            Guid task = _p.Child(config, "Task");
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_p.Project.Handle, task);
            ((ITaskObject)mo.Object).Interval = "t#500s";
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            // 500 s is 8 min 20 s, written as the duration PT8M20S. The whole Application is
            // exported.
            Assert.Contains("interval=\"PT8M20S\"", File.ReadAllText(Export(false, _p.Application)));
        }

        /// <summary>A provider of vendor data that gives a POU property the entry "part002/speed" and nothing else.</summary>
        class PropertyDataProvider : IPLCopenXMLAddDataProvider
        {
            /// <summary>
            /// Discard is returned as HandleUnknown, and the content is a new one-element document
            /// on each read.
            /// </summary>
            class Entry : IData
            {
                public string Name { get { return "part002/speed"; } }
                public HandleUnknown HandleUnknown { get { return HandleUnknown.Discard; } }
                public XmlDocument Content { get { XmlDocument doc = new XmlDocument(); doc.LoadXml("<Speed unit=\"rpm\"/>"); return doc; } }
            }
            /// <summary>
            /// Only properties get data; every other hook returns null.
            /// </summary>
            public IData[] GetAddDataProperty(PELTELOR.ElreVia.PropertyObject.IPropertyObject property, IPLCopenXMLExportReporter reporter) { return new IData[] { new Entry() }; }
            public IData[] GetAddDataContentHeader(int nProjectHandle, IPLCopenXMLExportReporter reporter) { return null; }
            public IData[] GetAddDataProject(int nProjectHandle, IPLCopenXMLExportReporter reporter) { return null; }
            public IData[] GetAddDataAccessor(PELTELOR.ElreVia.PropertyObject.IPropertyAccessorObject accessor, IPLCopenXMLExportReporter reporter) { return null; }
            public IData[] GetAddDataAction(PELTELOR.ElreVia.ActionObject.IActionObject action, IPLCopenXMLExportReporter reporter) { return null; }
            public IData[] GetAddDataConfiguration(PELTELOR.ElreVia.DeviceObject.IDeviceObject device, IPLCopenXMLExportReporter reporter) { return null; }
            public IData[] GetAddDataDataType(PELTELOR.ElreVia.DUTObject.IDUTObject dut, IPLCopenXMLExportReporter reporter) { return null; }
            public IData[] GetAddDataInterface(PELTELOR.ElreVia.InterfaceObject.IInterfaceObject itf, IPLCopenXMLExportReporter reporter) { return null; }
            public IData[] GetAddDataInterface(int nProjectHandle, Guid objectGuid, object varDeclObject, IPLCopenXMLExportReporter reporter) { return null; }
            public IData[] GetAddDataLibraries(ILibManObject libMan, IPLCopenXMLExportReporter reporter) { return null; }
            public IData[] GetAddDataPOUMethod(PELTELOR.ElreVia.MethodObject.IPOUMethodObject method, IPLCopenXMLExportReporter reporter) { return null; }
            public IData[] GetAddDataInterfaceMethod(PELTELOR.ElreVia.MethodObject.IInterfaceMethodObject method, IPLCopenXMLExportReporter reporter) { return null; }
            public IData[] GetAddDataPOU(IPOUObject pou, IPLCopenXMLExportReporter reporter) { return null; }
            public IData[] GetAddDataInterfaceProperty(PELTELOR.ElreVia.PropertyObject.IInterfacePropertyObject property, IPLCopenXMLExportReporter reporter) { return null; }
            public IData[] GetAddDataResource(PELTELOR.ElreVia.ApplicationObject.IApplicationObject application, IPLCopenXMLExportReporter reporter) { return null; }
            public IData[] GetAddDataTask(ITaskObject task, IPLCopenXMLExportReporter reporter) { return null; }
            public IData[] GetAddDataTransition(PELTELOR.ElreVia.TransitionObject.ITransitionObject transition, IPLCopenXMLExportReporter reporter) { return null; }
            public IData[] GetAddDataUnion(PELTELOR.ElreVia.DUTObject.IDUTObject union, IPLCopenXMLExportReporter reporter) { return null; }
            public IData[] GetAddDataGlobalVars(PELTELOR.ElreVia.GVLObject.IGVLObject gvl, IPLCopenXMLExportReporter reporter) { return null; }
            public IData[] GetAddDataVarList(object scope, int nProjectHandle, Guid objectGuid, object[] variables, IPLCopenXMLExportReporter reporter) { return null; }
            public IData[] GetAddDataVariable(int nProjectHandle, Guid objectGuid, object variable, IPLCopenXMLExportReporter reporter) { return null; }
            public IData[] GetAddDataDerived(int nProjectHandle, Guid objectGuid, object type, IPLCopenXMLExportReporter reporter) { return null; }
            public IData[] GetAddDataBody(int nProjectHandle, Guid objectGuid, IImplementationObject implementation, IPLCopenXMLExportReporter reporter) { return null; }
            public IData[] GetAddDataPOUInstance(int nProjectHandle, Guid objectGuid, IPouObject pouInstance, IPLCopenXMLExportReporter reporter) { return null; }
            public IData[] GetAddDataObjectFBDBody(string stElement, int nProjectHandle, Guid objectGuid, object item, IPLCopenXMLExportReporter reporter) { return null; }
            public IData[] GetAddDataObjectLDBody(string stElement, int nProjectHandle, Guid objectGuid, object item, IPLCopenXMLExportReporter reporter) { return null; }
            public IData[] GetAddDataObjectSFCBody(string stElement, int nProjectHandle, Guid objectGuid, object item, IPLCopenXMLExportReporter reporter) { return null; }
            public IData[] GetAddDataObjectCFCBody(string stElement, int nProjectHandle, Guid objectGuid, object item, IPLCopenXMLExportReporter reporter) { return null; }
        }

        /// <summary>With a provider of vendor data installed, a property of a function block is exported with the provider's entry.</summary>
        [Fact]
        public void APropertyIsExportedWithTheDataOfAnAddDataProvider()
        {
            Guid fb = _p.AddPou("FB_Motor", "FUNCTION_BLOCK FB_Motor\nVAR\n\tnSpeed : INT;\nEND_VAR\n");
            _p.Add(PropertyFactory, fb, "P_Speed", Guid.Empty.ToString(), "PROPERTY P_Speed : INT", LanguageObjectProject.StFactory.ToString());
            // The test assembly is no plug-in of the profile: its provider joins the list the service made of the plug-ins' ones.
            List<IPLCopenXMLAddDataProvider> providers = (List<IPLCopenXMLAddDataProvider>)typeof(PLCopenXMLExportService)
                .GetField("_addDataProviders", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
            // The service's provider list is a private static field read by reflection. The
            // provider is removed in finally, so later exports in the process do not use it.
            PropertyDataProvider provider = new PropertyDataProvider();
            providers.Add(provider);
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(Export(false, fb));
                XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
                ns.AddNamespace("p", "http://www.plcopen.org/xml/tc6_0200");
                // XPath in the tc6 namespace, bound to prefix p: the Property element named
                // P_Speed, its addData, and the data entry named part002/speed.
                XmlElement data = (XmlElement)doc.SelectSingleNode("//p:Property[@name='P_Speed']/p:addData/p:data[@name='part002/speed']", ns);
                Assert.NotNull(data);
                // The data wraps the provider's Speed element, and its unit attribute came
                // through.
                Assert.Equal("rpm", ((XmlElement)data.FirstChild).GetAttribute("unit"));
            }
            finally
            {
                providers.Remove(provider);
            }
        }

        /// <summary>An output variable whose input is not connected is imported with an empty input, beside the rest of the body.</summary>
        [Fact]
        public void AnOutputVariableWithoutConnectionIsImportedWithAnEmptyInput()
        {
            Guid fbd = AddGraphicalPou("P_FBD", FbdFactory, body =>
            {
                IBoxTreeBox and = Create<IBoxTreeBox>("{ACFC6F68-8E3A-4af5-BF81-3DD512095A46}");
                and.BoxType = "AND";
                and.AppendInputItem(Operand("a"));
                and.InputParams.AppendParam(string.Empty, string.Empty);
                and.AppendInputItem(Operand("b"));
                and.InputParams.AppendParam(string.Empty, string.Empty);
                SetNetwork(body, and, "c");
            });
            string stXml = Export(false, fbd);
            string stText = File.ReadAllText(stXml);
            // Within each outVariable element, the first self-closing connection element is
            // removed. Singleline lets . cross lines, and the lookahead stops at the closing tag,
            // so the match never spills into another element.
            string stWithout = System.Text.RegularExpressions.Regex.Replace(stText, "(<outVariable (?:(?!</outVariable>).)*?)<connection [^>]*/>", "$1", System.Text.RegularExpressions.RegexOptions.Singleline);
            Assert.NotEqual(stText, stWithout);
            File.WriteAllText(stXml, stWithout);
            SystemInstances.ObjectMgr.RemoveObject(_p.Project.Handle, fbd);

            Reporter reporter = new Reporter();
            Import(_p.Project.Handle, _p.Application, stXml, false, reporter);
            Assert.DoesNotContain(reporter.Texts, t => t.StartsWith("error"));
            // There are now two networks: the AND tree stands alone, and output c gets an
            // assignment whose empty input is shown as ???.
            Assert.Equal("AND(a, b) | ??? => c", Describe(((IPOUObject)_p.Read(_p.Child(_p.Application, "P_FBD")).Object).Implementation));
        }
        /// <summary>
        /// The dialogs of Object > Export PLCopenXML and Import PLCopenXML in the main window: the
        /// export dialog lists the project's objects; the import dialog offers the file's objects
        /// that the chosen target takes, and the checked ones are imported below it.
        /// </summary>
        [Fact]
        public void TheExportDialogListsTheObjectsAndTheImportDialogImportsThePickedOnesBelowTheChosenTarget()
        {
            IFrame previous = SystemInstances.Engine.Frame;
            using (MainFrame frame = new MainFrame())
            {
                SystemInstances.Engine.Frame = frame;
                try
                {
                    Guid prg = _p.AddPou("PRG_Main", "PROGRAM PRG_Main\nVAR\nEND_VAR\n");
                    // GetAllObjects is private and invoked by reflection. Library Administration
                    // is dropped because it may or may not exist, as the library test's check
                    // shows, and the names are sorted.
                    using (ExportDialog exportDialog = new ExportDialog())
                        Assert.Equal(new[] { "Application", "PLC", "PRG_Main" }, ((IEnumerable<IPLCopenXMLExportObject>)typeof(ExportDialog).GetMethod("GetAllObjects", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(exportDialog, null)).Select(o => o.Name).Where(n => n != "Library Administration").OrderBy(n => n));
                    string stXml = Export(false, prg);
                    // Removed so the import re-adds it from the file.
                    SystemInstances.ObjectMgr.RemoveObject(_p.Project.Handle, prg);

                    IPLCopenXMLImportService service = (IPLCopenXMLImportService)ComponentManager.Singleton.CreateInstance(new Guid("{6A91E8FB-0A23-4085-93D7-2079ACC8DF8A}"));
                    IPLCopenXMLFile file;
                    using (Stream stream = File.OpenRead(stXml))
                        file = service.Open(stream);
                    using (ImportDialog importDialog = new ImportDialog())
                    {
                        importDialog.Initialize(file);
                        // Shown modeless and owned by the frame, so the test can drive its
                        // controls directly.
                        importDialog.Show(frame);
                        TreeView targets = importDialog.Controls.OfType<TreeView>().Single();
                        TreeTableView offered = importDialog.Controls.OfType<TreeTableView>().Single();
                        // Selecting Application in the target tree sets SelectedTargetObjectGuid,
                        // which is asserted below.
                        targets.SelectedNode = AllNodes(targets.Nodes).Single(n => n.Text == "Application");
                        ITreeTableNode node = offered.Model.Sentinel.GetChild(0);
                        // The first column's value exposes Text through a property that may be
                        // non-public, so both bindings are searched.
                        object data = node.GetValue(0);
                        Assert.Equal("PRG_Main", data.GetType().GetProperty("Text", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).GetValue(data, null));
                        // Checking the node puts it into GetSelectedObjects, which the import
                        // below receives.
                        node.GetType().GetProperty("Checked").SetValue(node, true, null);
                        Assert.Equal(_p.Application, importDialog.SelectedTargetObjectGuid);
                        ((IPLCopenXMLImportService2)service).Import(_p.Project.Handle, importDialog.SelectedTargetObjectGuid, file, importDialog.GetSelectedObjects(), false, false, new Reporter());
                    }
                    // The checked program is back in the Application.
                    Assert.Contains("PRG_Main", _p.Children(_p.Application));
                }
                finally
                {
                    SystemInstances.Engine.Frame = previous;
                }
            }
        }

        static IEnumerable<TreeNode> AllNodes(TreeNodeCollection nodes)
        {
            // Pre-order over nested tree nodes.
            return nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(AllNodes(n.Nodes)));
        }

        /// <summary>The CFC chart's elements (kind and text) and connections (source text -> destination text).</summary>
        static string DescribeCfc(ICFCImplementationObject cfc)
        {
            List<string> parts = new List<string>();
            foreach (ICFCItem item in cfc.Items)
            {
                // Elements show their runtime type name and first text. A connection is shown as
                // source text -> destination text, with its ends found by which element holds each
                // pin.
                if (item is ICFCElement)
                    parts.Add(item.GetType().Name + " " + ((ICFCText)((ICFCElement)item).Texts[0]).Text);
                else if (item is ICFCConnection)
                {
                    ICFCConnection connection = (ICFCConnection)item;
                    // Single requires each pin to belong to exactly one element.
                    ICFCElement source = cfc.Items.OfType<ICFCElement>().Single(e => e.Outputs.Contains(connection.SourcePin));
                    ICFCElement destination = cfc.Items.OfType<ICFCElement>().Single(e => e.Inputs.Contains(connection.DestinationPin));
                    parts.Add(((ICFCText)source.Texts[0]).Text + " -> " + ((ICFCText)destination.Texts[0]).Text);
                }
            }
            // Sorting uses the culture-aware default comparer, under which "a -> c" comes before
            // "CFCInputElement a".
            return string.Join(", ", parts.OrderBy(t => t));
        }

        [Fact]
        public void ACfcBodyExportsAndImportsBackWithTheSameElementsAndConnection()
        {
            Guid pou = _p.AddPou("P_CFC", "PROGRAM P_CFC\nVAR\n\ta, c : BOOL;\nEND_VAR\n");
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_p.Project.Handle, pou);
            // An empty CFC body is built: an input element a with an output pin, an output element
            // c with an input pin, then a connection joining the two pins.
            ICFCImplementationObject cfc = Create<ICFCImplementationObject>("{32D3375E-C010-41e2-9E43-B2FBF4F2B374}");
            ICFCElement input = Create<ICFCElement>("{D51129F5-DF27-4886-99D1-C564D2E2C1F6}");
            ICFCText inputText = Create<ICFCText>("{72F2B13F-5349-4a8a-BBE6-2BCCF3F42179}");
            inputText.Text = "a";
            input.Texts.Add(inputText);
            ICFCPin source = Create<ICFCPin>("{65582D84-CF18-4ca0-BE59-BF5A3D00B8F8}");
            input.Outputs.Add(source);
            // Bounds place the two elements apart on the chart.
            input.Bounds = new System.Drawing.Rectangle(10, 10, 40, 20);
            ICFCElement output = Create<ICFCElement>("{8D9E2B78-3EFE-4fe4-8160-F3A7381DDD8F}");
            ICFCText outputText = Create<ICFCText>("{72F2B13F-5349-4a8a-BBE6-2BCCF3F42179}");
            outputText.Text = "c";
            output.Texts.Add(outputText);
            ICFCPin destination = Create<ICFCPin>("{C994F6E0-311A-4a1c-BC38-75FE34892406}");
            output.Inputs.Add(destination);
            output.Bounds = new System.Drawing.Rectangle(100, 10, 40, 20);
            ICFCConnection connection = Create<ICFCConnection>("{5AE2E111-ECFF-4a21-B647-2D4DA63F8DB7}");
            connection.SourcePin = source;
            connection.DestinationPin = destination;
            cfc.Items.Add(input);
            cfc.Items.Add(output);
            // The connection is added after both elements.
            cfc.Items.Add(connection);
            ((IPOUObject)mo.Object).Implementation = cfc;
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            string stBefore = DescribeCfc((ICFCImplementationObject)((IPOUObject)_p.Read(pou).Object).Implementation);
            Assert.Equal("a -> c, CFCInputElement a, CFCOutputElement c", stBefore);

            string stXml = Export(false, pou);
            SystemInstances.ObjectMgr.RemoveObject(_p.Project.Handle, pou);
            // The CFC POU is removed and imported back.
            Import(_p.Project.Handle, _p.Application, stXml, false, new Reporter());
            IImplementationObject body = ((IPOUObject)_p.Read(_p.Child(_p.Application, "P_CFC")).Object).Implementation;
            // IsAssignableFrom fails if the import produced another kind of body. Otherwise the
            // elements and the connection must read the same as before.
            Assert.Equal(stBefore, DescribeCfc(Assert.IsAssignableFrom<ICFCImplementationObject>(body)));
        }
    }
}
