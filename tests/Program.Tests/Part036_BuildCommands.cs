/*
 * Tests building through scripts, the compiler's checks of ST bodies, the Build menu and batch
 * commands, runtime system file generation and Intel HEX output. Each test gets its own
 * LanguageObjectProject, which is disposed afterwards. POU bodies are changed through the object
 * manager's modify-then-set pair, and scripts run from temporary Python files. Build results are
 * read back from the Build message category or from the language model manager's compiler
 * messages. The HEX tests give HexFile hand-built download info or a logged-in application, and
 * verify the checksum of every record.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.BuildCommands;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.ScriptEngine;
using PELTELOR.ElreVia.STObject;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 036, the Build menu: build and clean through the script driver of part 039 (the stand-in
    /// compiler checks the ST bodies and writes the Build messages), the commands in the Build menu and
    /// in batch, and the Intel HEX records of HexFile.
    /// </summary>
    public class Part036_BuildCommands : IDisposable
    {
        /// <summary>
        /// Type GUID of the category that holds the Build messages; BuildMessages matches each
        /// category against it.
        /// </summary>
        private static readonly Guid BuildCategoryGuid = new Guid("{97F48D64-A2A3-4856-B640-75C046E37EA9}");

        /// <summary>
        /// xUnit creates one instance per test, so every test starts with a new project.
        /// </summary>
        private readonly LanguageObjectProject _project = new LanguageObjectProject();

        public void Dispose()
        {
            _project.Dispose();
        }

        private static IMessage[] BuildMessages()
        {
            // The category is found by the GUID of its type attribute, not by its class.
            IMessageCategory category = SystemInstances.MessageStorage.Categories.FirstOrDefault(c => TypeGuidAttribute.FromObject(c).Guid == BuildCategoryGuid);
            // Before anything has written Build messages the category may not exist, so an empty
            // array stands for "no messages".
            return category == null ? new IMessage[0] : SystemInstances.MessageStorage.GetMessages(category);
        }

        private void SetBody(Guid pou, string stBody)
        {
            // SetObject below writes the edited meta object back to the object manager; the cast
            // chain in between expects a POU with an ST implementation.
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Project.Handle, pou);
            ((ISTImplementationObject)((IPOUObject)mo.Object).Implementation).TextDocument.Text = stBody;
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
        }

        /// <summary>Runs the script in an executor of the script engine with all drivers, as 039's tests do.</summary>
        private static void RunScript(string stSource)
        {
            // The script engine is looked up in SystemInstances by the full name of its interface.
            IScriptExecutor executor = ((IScriptEngine)SystemInstances.Get(typeof(IScriptEngine).FullName)).CreateScriptExecutor();
            // Drivers are loaded before any file is executed.
            executor.LoadDrivers();
            // The unique name keeps different runs from overwriting each other's script.
            string stPath = Path.Combine(Path.GetTempPath(), "part036_" + Guid.NewGuid().ToString("N") + ".py");
            File.WriteAllText(stPath, stSource);
            try
            {
                executor.ExecuteFile(stPath);
            }
            finally
            {
                // Runs even when the script throws, so no script file stays in the temp folder.
                File.Delete(stPath);
            }
        }

        [Fact]
        public void ConsoleBuildReportsSuccessOrThePousErrorAndCleanAllClearsThem()
        {
            Guid pou = _project.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\tx : INT;\nEND_VAR\n");
            // The body mixes a compound condition, a comment and the typed literal INT#0, and all
            // of these must compile without an error.
            SetBody(pou, "IF x > 0 AND TRUE THEN\n\tx := x + 1; (* count *)\nELSE\n\tx := INT#0;\nEND_IF");
            const string stBuild = "projects.primary.find('Application', True)[0].build()\n";

            // The last Build message is the summary line.
            RunScript(stBuild);
            Assert.Equal("Compile complete -- 0 errors, 0 warnings", BuildMessages().Last().Text);

            SetBody(pou, "x := 1;\nx := undeclared;");
            RunScript(stBuild);
            // Single also asserts that exactly one error was reported.
            IMessage error = BuildMessages().Single(m => m.Severity == Severity.Error);
            Assert.Equal("Identifier 'undeclared' not defined", error.Text);
            Assert.Equal(pou, error.ObjectGuid);
            // The offset is counted within the line: 'x := ' is five characters, so 'undeclared'
            // starts at 5, not at 13 as it would counting from the start of the body (8 characters
            // for "x := 1;\n" plus 5).
            Assert.Equal(5, ((IMessage2)error).PositionOffset);
            Assert.Equal("Compile complete -- 1 errors, 0 warnings", BuildMessages().Last().Text);

            // After cleaning, the Build messages lookup finds nothing.
            RunScript("projects.primary.clean_all()\n");
            Assert.Empty(BuildMessages());
        }

        [Fact]
        public void BuildChecksAnActionsBodyInItsProgramsScope()
        {
            Guid pou = _project.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\tx : INT;\nEND_VAR\n");
            // The object this factory creates is cast to IActionObject below.
            IObjectFactory factory = (IObjectFactory)ComponentManager.Singleton.CreateInstance(new Guid("{3B8E4F27-6A1D-4C59-B0E2-7D5F9A13C846}"));
            // The action A1 is added under PLC_PRG, so its body is compiled with PLC_PRG's
            // variables in scope.
            Guid action = SystemInstances.ObjectMgr.AddObject(_project.Project.Handle, pou, Guid.NewGuid(), factory.Create(), "A1", -1);
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Project.Handle, action);
            ((ISTImplementationObject)((PELTELOR.ElreVia.ActionObject.IActionObject)mo.Object).Implementation).TextDocument.Text = "x := 1;\nyyy := 1;";
            SystemInstances.ObjectMgr.SetObject(mo, true, null);

            // x resolves through the program, which leaves yyy as the only error.
            Assert.False(SystemInstances.LanguageModelMgr.Compile(_project.Application));
            IMessage error = SystemInstances.LanguageModelMgr.GetCompilerMessages(_project.Application).Single(m => m.Severity == Severity.Error);
            Assert.Equal("Identifier 'yyy' not defined", error.Text);
            // The error points to the action itself, not to its parent program.
            Assert.Equal(action, error.ObjectGuid);
        }

        [Fact]
        public void BuildReportsANameAfterAProgramsNameThatTheProgramDoesNotDeclare()
        {
            // SfcMain declares nCount and owns the action A1; the body below reaches both through
            // the program's name.
            Guid main = _project.AddPou("SfcMain", "PROGRAM SfcMain\nVAR\n\tnCount : INT;\nEND_VAR\n");
            IObjectFactory factory = (IObjectFactory)ComponentManager.Singleton.CreateInstance(new Guid("{3B8E4F27-6A1D-4C59-B0E2-7D5F9A13C846}"));
            SystemInstances.ObjectMgr.AddObject(_project.Project.Handle, main, Guid.NewGuid(), factory.Create(), "A1", -1);
            Guid pou = _project.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\nEND_VAR\n");
            // nCount and A1() resolve as SfcMain's variable and action, so only nCountX is
            // reported, under its qualified name.
            SetBody(pou, "SfcMain.nCount := 1;\nSfcMain.nCountX := 2;\nSfcMain.A1();");

            Assert.False(SystemInstances.LanguageModelMgr.Compile(_project.Application));
            // Comparing the whole sequence also proves that no other message was produced.
            Assert.Equal(new[] { "Identifier 'SfcMain.nCountX' not defined" }, SystemInstances.LanguageModelMgr.GetCompilerMessages(_project.Application).Select(m => m.Text));
        }

        /// <summary>The Test PLC allows several cyclic tasks and an event task.</summary>
        [Fact]
        public void BuildOfTheTestPlcsApplicationWithTwoCyclicTasksAndAnEventTaskHasNoError()
        {
            Guid pou = _project.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\tbEvent : BOOL;\nEND_VAR\n");
            int h = _project.Project.Handle;
            IObjectFactory configFactory = (IObjectFactory)ComponentManager.Singleton.CreateInstance(TaskProject.TaskConfigFactory);
            Guid config = SystemInstances.ObjectMgr.AddObject(h, _project.Application, Guid.NewGuid(), configFactory.Create(), "Task Configuration", -1);
            // The factory is told that the configuration now exists; the loop then looks up the
            // task named Task under it instead of adding one.
            configFactory.ObjectCreated(h, config);
            IObjectFactory taskFactory = (IObjectFactory)ComponentManager.Singleton.CreateInstance(TaskProject.TaskFactory);
            foreach (string stTask in new[] { "Task", "Task2", "EventTask" })
            {
                // Task2 and EventTask are added; Task is taken from the configuration's children.
                Guid task = stTask == "Task" ? _project.Child(config, "Task") : SystemInstances.ObjectMgr.AddObject(h, config, Guid.NewGuid(), taskFactory.Create(), stTask, -1);
                IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(h, task);
                PELTELOR.ElreVia.TaskConfig.ITaskObject taskObject = (PELTELOR.ElreVia.TaskConfig.ITaskObject)mo.Object;
                // Only EventTask is an event task; the other two are cyclic.
                taskObject.KindOf = stTask == "EventTask" ? PELTELOR.ElreVia.TaskConfig.KindOfTask.Event : PELTELOR.ElreVia.TaskConfig.KindOfTask.Cyclic;
                // Every task gets the same interval, the event PLC_PRG.bEvent and a call of
                // PLC_PRG.
                taskObject.Interval = "t#10ms";
                taskObject.Event = "PLC_PRG.bEvent";
                taskObject.POUs.Add(taskObject.CreatePOU("PLC_PRG"));
                // Each task is written back before the next one is fetched.
                SystemInstances.ObjectMgr.SetObject(mo, true, null);
            }

            // The compiler messages become the failure text, so a failed build shows why it
            // failed.
            Assert.True(SystemInstances.LanguageModelMgr.Compile(_project.Application), string.Join("\n", SystemInstances.LanguageModelMgr.GetCompilerMessages(_project.Application).Select(m => m.Text)));
        }

        [Fact]
        public void BuildCountsACallsBracketsOutsideStringsAndComments()
        {
            _project.AddPou("F", "FUNCTION F : INT\nVAR_INPUT\n\tIn1 : STRING;\n\tIn2 : INT;\nEND_VAR\n");
            Guid pou = _project.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\ts : STRING;\n\ti : INT;\nEND_VAR\n");
            // Brackets inside the string 'x)', the comment (* ) *), the string 'a(b' and the line
            // comment // ( must not count toward the call's parentheses, which span two lines; the
            // undeclared y on the last line is the expected error.
            SetBody(pou, "i := F(In1 := 'x)', (* ) *)\n\tIn2 := 5);\ns := 'a(b'; // (\ny := 2;");
            Assert.False(SystemInstances.LanguageModelMgr.Compile(_project.Application));
            // y is the only message, so none of the brackets in strings or comments produced an
            // error.
            Assert.Equal(new[] { "Identifier 'y' not defined" }, SystemInstances.LanguageModelMgr.GetCompilerMessages(_project.Application).Select(m => m.Text));
        }

        [Fact]
        public void BuildTakesTheValuesOfTheApplicationsEnumerationsWithoutTheirType()
        {
            // Adds the E_Mode type, with three values, under the application through the factory
            // with this GUID.
            _project.Add(new Guid("{661FEE33-9787-4975-9672-A21A5E4D3FB2}"), _project.Application, "E_Mode", "TYPE E_Mode : (Idle, Run, Stop);\nEND_TYPE\n");
            Guid pou = _project.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\teState : E_Mode;\nEND_VAR\n");
            // Run and Stop are used bare and Idle through E_Mode., while Walk is not a value of
            // E_Mode.
            SetBody(pou, "IF eState = Run THEN eState := Stop; END_IF\neState := E_Mode.Idle;\neState := Walk;");
            Assert.False(SystemInstances.LanguageModelMgr.Compile(_project.Application));
            Assert.Equal(new[] { "Identifier 'Walk' not defined" }, SystemInstances.LanguageModelMgr.GetCompilerMessages(_project.Application).Select(m => m.Text));
        }

        [Fact]
        public void BuildReportsTheWarningAndErrorPragmasOfTheLanguageModelsAtTheirLines()
        {
            Guid pou = _project.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\tx : INT;\nEND_VAR\n");
            SetBody(pou, "x := 1;\n{warning 'check me'}\nx := 2;");
            // the obsolete resource object of old projects (030): its variable list holds an error pragma
            IMessageService original = SystemInstances.Engine.MessageService;
            ((IEngine2)SystemInstances.Engine).SetMessageService(new MessageRecorder());
            // Declared outside the try so that the assertions can use it.
            Guid resource;
            try
            {
                // Added at the project root (parent Guid.Empty) while a MessageRecorder catches
                // whatever messages the engine raises; the finally puts the original service back
                // even if AddObject throws.
                resource = SystemInstances.ObjectMgr.AddObject(_project.Project.Handle, Guid.Empty, Guid.NewGuid(),
                    (IObject)ComponentManager.Singleton.CreateInstance(new Guid("{1C347513-F7D1-407b-9DF7-28F32B0E6DE7}")), "Resource", -1);
            }
            finally
            {
                ((IEngine2)SystemInstances.Engine).SetMessageService(original);
            }

            RunScript("projects.primary.find('Application', True)[0].build()\n");

            IMessage warning = BuildMessages().Single(m => m.Severity == Severity.Warning);
            Assert.Equal("check me", warning.Text);
            Assert.Equal(pou, warning.ObjectGuid);
            Assert.Equal(((ISTImplementationObject)((IPOUObject)_project.Read(pou).Object).Implementation).TextDocument.GetLineId(1), warning.Position);
            IMessage error = BuildMessages().Single(m => m.Severity == Severity.Error);
            Assert.Equal(resource, error.ObjectGuid);
            Assert.Contains("<Resource>", error.Text);
            Assert.Equal("Compile complete -- 1 errors, 1 warnings", BuildMessages().Last().Text);
        }

        [Fact]
        public void BuildCommandsAreInTheBuildMenuAndInBatch()
        {
            // Batch word pairs, in the same order as the command types below.
            string[][] batch = {
                new[] { "project", "buildactiveapp" }, new[] { "project", "rebuildactiveapp" }, new[] { "project", "cleanactiveapp" },
                new[] { "project", "cleanall" }, new[] { "project", "checkall" }, new[] { "project", "generatecodeactiveapp" },
                new[] { "project", "generatehexfileactiveapp" }, new[] { "project", "checklibrarycompatibility" } };
            Type[] types = { typeof(BuildActiveApplicationCommand), typeof(RebuildActiveApplicationCommand), typeof(CleanActiveApplicationCommand),
                typeof(CleanAllCommand), typeof(CheckAll), typeof(GenerateCodeForActiveApplicationCommand),
                typeof(GenerateHexFileForActiveApplicationCommand), typeof(CheckLibraryCompatibility) };
            // Each pair must map to a command of the type at the same index.
            Assert.Equal(types, batch.Select(words => SystemInstances.Engine.CommandManager.GetBatchCommand(words).GetType()));

            using (MainFrame frame = new MainFrame())
            {
                ToolStripMenuItem menu = frame.Menus.Single(m => m.Text == "Build");
                // The menu holds the same commands plus GenerateRuntimeSystemFilesCommand, and
                // each item's Tag carries its command; both name lists are sorted, so menu order
                // does not matter.
                Assert.Equal(types.Concat(new[] { typeof(GenerateRuntimeSystemFilesCommand) }).Select(t => t.Name).OrderBy(n => n),
                    menu.DropDownItems.OfType<ToolStripMenuItem>().Select(i => i.Tag.GetType().Name).OrderBy(n => n));

                // Picking Build in the menu builds the active application.
                _project.Project.ActiveApplication = _project.Application;
                // PerformClick runs the command just as a menu pick would, on the active
                // application set just before.
                menu.DropDownItems.OfType<ToolStripMenuItem>().Single(i => i.Tag is BuildActiveApplicationCommand).PerformClick();
                Assert.Equal("Compile complete -- 0 errors, 0 warnings", BuildMessages().Last().Text);
            }
            // Build takes no batch arguments, so a single extra word throws.
            Assert.Throws<BatchWrongArgumentTypeException>(() => new BuildActiveApplicationCommand().ExecuteBatch(new[] { "x" }));
        }

        [Fact]
        public void ScriptGeneratesTheRuntimeSystemFilesOfThePoolsPous()
        {
            // Scale is a function block at the top level (parent Guid.Empty), with an INT input
            // and a DINT output; the remaining arguments go to the POU factory as given.
            Guid fb = _project.Add(LanguageObjectProject.PouFactory, Guid.Empty, "Scale", Guid.Empty.ToString(), LanguageObjectProject.StFactory.ToString(),
                string.Empty, "FUNCTION_BLOCK Scale\nVAR_INPUT\n\tin : INT;\nEND_VAR\nVAR_OUTPUT\n\tout : DINT;\nEND_VAR\n", "0");
            // The script's relative folder 'rts' resolves against the project's folder.
            string stFolder = Path.Combine(Path.GetDirectoryName(_project.Project.Path), "rts");

            RunScript("projects.primary.generate_runtime_system_files('rts', True, True)\n");

            // The generated files are named after the project file: name plus Itf.m4, and name
            // plus .c.
            string stName = Path.GetFileNameWithoutExtension(_project.Project.Path);
            string stM4 = File.ReadAllText(Path.Combine(stFolder, stName + "Itf.m4"));
            // Each member gets the RTS_IEC type for its IEC type, with its section as a comment;
            // the struct is named after the lowercase POU name plus _struct.
            Assert.Contains("\tRTS_IEC_INT in;\t/* VAR_INPUT */\n\tRTS_IEC_DINT out;\t/* VAR_OUTPUT */\n} scale_struct;", stM4);
            Assert.Contains("DEF_API(`void',`CDECL',`scale',`(scale_struct *p)',1,0,0)", stM4);
            Assert.Contains("void CDECL CDECL_EXT scale(scale_struct *p)", File.ReadAllText(Path.Combine(stFolder, stName + ".c")));
            // One message per generated file: m4 first, then c.
            Assert.Equal(new[] { "File '" + Path.Combine(stFolder, stName + "Itf.m4") + "' generated.", "File '" + Path.Combine(stFolder, stName + ".c") + "' generated." },
                GenerateFilesMessages().Select(m => m.Text));
        }

        private static IMessage[] GenerateFilesMessages()
        {
            return SystemInstances.MessageStorage.GetMessages(SystemInstances.MessageStorage.Categories.Single(c => c is GenerateFilesMessageCategory));
        }

        [Fact]
        public void RuntimeSystemFileThatCannotBeWrittenIsNamedInAnError()
        {
            // A plain file sits where the output folder would be, so nothing can be written
            // beneath that path.
            string stFile = Path.Combine(Path.GetDirectoryName(_project.Project.Path), "blocked");
            File.WriteAllText(stFile, string.Empty);

            // Batch arguments are Key=Value pairs: Path is the blocked file, Name is the file
            // prefix, and M4=True asks for the m4 file.
            SystemInstances.Engine.CommandManager.GetBatchCommand(new[] { "project", "generateruntimesystemfiles" }).ExecuteBatch(new[] { "Path=" + stFile, "Name=Lib", "M4=True" });

            // Only one message: the error for the first file.
            IMessage message = GenerateFilesMessages().Single();
            Assert.Equal(Severity.Error, message.Severity);
            // The text gives the path that was attempted, followed by the reason after the colon.
            Assert.StartsWith("File '" + Path.Combine(stFile, "LibItf.m4") + "' could not be generated: ", message.Text);
        }

        /// <summary>
        /// A fixed byte location that is neither relative nor a bit; IsEqual compares area and
        /// offset only.
        /// </summary>
        private class Location : IDataLocation
        {
            public ushort Area { get; set; }
            public int Offset { get; set; }
            public bool IsRelativ { get { return false; } }
            public bool IsBitLocation { get { return false; } }
            public byte BitNr { get { return 0; } }
            public bool IsEqual(IDataLocation location) { return location.Area == Area && location.Offset == Offset; }
        }

        /// <summary>
        /// Length is read from Code, so Code must be set before Length is used.
        /// </summary>
        private class CodePiece : ICodePiece2
        {
            public IDataLocation Destination { get; set; }
            public byte[] Code { get; set; }
            public int Length { get { return Code.Length; } }
        }

        /// <summary>The stand-in download info: the areas and code pieces only.</summary>
        private class DownloadInfo : IDownloadInfo
        {
            /// <summary>
            /// Apart from the areas and code pieces, every member returns an empty GUID, an empty
            /// array or null.
            /// </summary>
            public Guid CodeId { get { return Guid.Empty; } }
            public Guid DataId { get { return Guid.Empty; } }
            public IArea[] Areas { get; set; }
            public ICodePiece[] CodePieces { get; set; }
            public IExternalReference[] ExternalReferences { get { return new IExternalReference[0]; } }
            public IDataLocation CodeInitLocation { get { return null; } }
            public IDataLocation GlobalInitPointerLocation { get { return null; } }
            public IDataLocation GlobalExitPointerLocation { get { return null; } }
            public IDataLocation RelocCodeLocation { get { return null; } }
            public IDataLocation DownloadPOUPointerLocation { get { return null; } }
        }

        [Fact]
        public void HexFileWritesTheCodePiecesAsIntelHexRecordsWithValidChecksums()
        {
            // Twenty bytes with the values 0x01 to 0x14.
            byte[] first = Enumerable.Range(1, 20).Select(i => (byte)i).ToArray();
            // Area 0 starts at 0x1FFF0 and is 0x100 long; the first piece starts at the area's
            // start, and the second sits at offset 0x20, that is, at 0x20010.
            DownloadInfo dli = new DownloadInfo
            {
                Areas = new IArea[] { new Area(0, AreaFlags.None, 0x1FFF0, 0x100) },
                CodePieces = new ICodePiece[] {
                    new CodePiece { Destination = new Location { Area = 0, Offset = 0 }, Code = first },
                    new CodePiece { Destination = new Location { Area = 0, Offset = 0x20 }, Code = new byte[] { 0xAB, 0xCD } } }
            };
            StringWriter writer = new StringWriter();

            // The application has no online application here, so no boot project follows the code.
            Assert.False(new HexFile(dli, null, Guid.NewGuid(), writer).Dump());

            // Splitting on both CR and LF and dropping empty entries accepts either line ending.
            string[] lines = writer.ToString().Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            // Trace: the first piece starts at 0x1FFF0, and 16 bytes reach the 64 KB boundary, so
            // the first data record has address FFF0 under the upper address 0001. An extended
            // linear address record for 0002 follows, and the remaining four bytes 0x11 to 0x14 go
            // to address 0000. The second piece at 0x20010 lands at 0010 in the same segment.
            Assert.Equal(new[] {
                ":020000040001F9", ":020000040001F9",
                ":10FFF0000102030405060708090A0B0C0D0E0F1079",
                ":020000040002F8", ":0400000011121314B2", ":02001000ABCD76" }, lines);
            foreach (string line in lines)
            {
                // Skips the colon and reads each pair of hex digits as one byte: count, address,
                // type, data and checksum.
                byte[] bytes = Enumerable.Range(0, (line.Length - 1) / 2).Select(i => Convert.ToByte(line.Substring(1 + 2 * i, 2), 16)).ToArray();
                // The checksum makes all the bytes of a record add up to a multiple of 256; for
                // example, in ":00000001FF", 0x01 + 0xFF = 0x100.
                Assert.Equal(0, bytes.Sum(b => b) % 256);
            }
        }
    
        [Fact]
        public void GenerateHexFileOfTheLoggedInApplicationEndsWithTheBootProjectAndTheEndRecord()
        {
            Guid pou = _project.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\nx : INT;\nEND_VAR\n");
            // The gateway returned by part 061's Login helper is removed in the finally block.
            IGateway gateway = Part061_Breakpoints.Login(_project, "app.logout()\n");
            try
            {
                // The batch command works on the active application.
                _project.Project.ActiveApplication = _project.Application;
                ICommand command = SystemInstances.Engine.CommandManager.GetBatchCommand(new[] { "project", "generatehexfileactiveapp" });
                // The sample Test PLC's description sets codegenerator\hexfile: the Build menu offers the command.
                Assert.True(((IStandardCommand)command).Enabled);
                // Called without arguments; the test then reads the file with the project's name
                // and the extension hex.
                command.ExecuteBatch(new string[0]);
                string[] lines = File.ReadAllLines(Path.ChangeExtension(_project.Project.Path, "hex"));
                // The end-of-file record must be the last line.
                Assert.Equal(":00000001FF", lines.Last());
                // Besides the end record, the file holds further records.
                Assert.True(lines.Length > 3);
                foreach (string line in lines)
                {
                    // The same checksum check as in the previous test.
                    byte[] bytes = Enumerable.Range(0, (line.Length - 1) / 2).Select(i => Convert.ToByte(line.Substring(1 + 2 * i, 2), 16)).ToArray();
                    Assert.Equal(0, bytes.Sum(b => b) % 256);
                }
            }
            finally
            {
                ((PELTELOR.ElreVia.OnlineManager.OnlineManager)SystemInstances.OnlineMgr).RemoveGateway(gateway.GatewayGuid);
            }
        }
}
}
