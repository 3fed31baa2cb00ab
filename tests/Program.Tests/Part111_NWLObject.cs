/*
 * Tests the network bodies (FBD, LD, IL) of POUs and actions. They build a network through the
 * box-tree interfaces, commit it with SetObject, and then read it back through the language model,
 * the compiler, the IL view, the scanner, find/replace and the Rename command. The constructor
 * swaps the engine's message service for a recorder. Dispose restores that service, closes the
 * project and sets both default-content options back to 0, because the option storage outlives
 * each test instance. AddFbdProgram sets DefaultFBDContent to 1 before creating the POU; otherwise
 * network 0 would not start as an assignment and its casts would fail.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.POUObject;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 111, the FBD, LD and IL bodies: made by their factories' type GUIDs as the body of a POU
    /// (part 020), a new FBD body holds one network filled as option DefaultFBDNetworkContent says; the
    /// network's assignment is in the POU's language model, is kept in the project and becomes IL lines.
    /// </summary>
    public class Part111_NWLObject : IDisposable
    {
        /// <summary>
        /// Its string is passed as the body language when a POU or action is created, which gives
        /// it an FBD body.
        /// </summary>
        static readonly Guid FbdFactory = new Guid("{C2E2244B-C806-41b4-8AD3-7A0E25CE1393}");
        static readonly Guid LdFactory = new Guid("{29148BEB-8DD2-4bb8-8B77-AB9FE196C1BA}");
        /// <summary>
        /// Component that builds the Add Object list command used by RunAddObject.
        /// </summary>
        static readonly Guid AddObjectList = new Guid("{A960311A-5FD0-4db6-8368-BD1CAF82E967}");
        /// <summary>
        /// Structured view whose node for the Application is selected before Add Object runs.
        /// </summary>
        static readonly Guid DevicesView = new Guid("{D9B2B2CC-EA99-4c3b-AA42-1E5C49E65B84}");
        /// <summary>
        /// Command guid run with an old and a new name to rename a variable.
        /// </summary>
        static readonly Guid Rename = new Guid("{3B7F1C52-8E0A-4D19-A6C4-5F2B9E8D1A73}");
        /// <summary>
        /// Subkey under the custom option root that holds DefaultFBDContent and DefaultLDContent.
        /// </summary>
        const string OptionSubKey = "{E364D5B6-081C-495e-B183-7B798ACF5144}";

        readonly LanguageObjectProject _project = new LanguageObjectProject();
        /// <summary>
        /// Receives the engine's messages while a test runs, in place of the service saved in
        /// _original.
        /// </summary>
        readonly MessageRecorder _messages = new MessageRecorder();
        readonly IMessageService _original;

        public Part111_NWLObject()
        {
            // The current service is saved before it is replaced, so Dispose can put it back.
            _original = SystemInstances.Engine.MessageService;
            ((IEngine2)SystemInstances.Engine).SetMessageService(_messages);
        }

        public void Dispose()
        {
            _project.Dispose();
            // The options are reset because tests set them to 1 and the storage is shared with
            // later tests.
            Options["DefaultFBDContent"] = 0;
            Options["DefaultLDContent"] = 0;
            ((IEngine2)SystemInstances.Engine).SetMessageService(_original);
        }

        static IOptionKey Options
        {
            // Each access goes through CreateSubKey and returns the key under the custom root.
            get { return SystemInstances.OptionStorage.GetRootKey(OptionRoot.Custom).CreateSubKey(OptionSubKey); }
        }

        /// <summary>A program with an FBD body whose one network is "b := a" (option content 1: an assignment).</summary>
        Guid AddFbdProgram(string stName = "P")
        {
            // Content 1 gives the new FBD body one network whose tree 0 is an assignment with an
            // operand on its right side, which the casts below require.
            Options["DefaultFBDContent"] = 1;
            Guid pou = _project.Add(LanguageObjectProject.PouFactory, _project.Application, stName,
                Guid.Empty.ToString(), FbdFactory.ToString(), string.Empty, "PROGRAM " + stName + "\nVAR a, b, c : BOOL; END_VAR", "0");
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Project.Handle, pou);
            // Changes go to the modifiable copy and are stored by the SetObject below; the POU's
            // guid is returned.
            INetwork network = ((INWLImplementationObject)((IPOUObject)mo.Object).Implementation).GetNetwork(0);
            IBoxTreeAssign assign = (IBoxTreeAssign)network.GetTree(0);
            ((IBoxTreeOperand)assign.RValue).Operand.OperandExpr = "a";
            assign.Outputs.List[0].OperandExpr = "b";
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            return pou;
        }

        [Fact]
        public void FbdBody_IsKeptInTheProject_GivesItsAssignmentToTheLanguageModel_AndBecomesIL()
        {
            Guid pou = AddFbdProgram();
            // Reopening makes the checks read the network back from the stored project.
            _project.Reopen();

            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Project.Handle, pou);
            INWLImplementationObject body = Assert.IsAssignableFrom<INWLImplementationObject>(((IPOUObject)mo.Object).Implementation);
            Assert.Equal("Fbd", body.DefaultViewMode);
            // Single also checks that the new body holds exactly one network.
            INetworkWithIL network = (INetworkWithIL)body.NetworkList.Single();
            IBoxTreeAssign assign = (IBoxTreeAssign)network.GetTree(0);
            Assert.Equal("a", ((IBoxTreeOperand)assign.RValue).Operand.OperandExpr);
            Assert.Equal("b", assign.Outputs.List.Single().OperandExpr);

            string stModel = ((ILanguageModelProvider)mo.Object).GetLanguageModel();
            // the assignment with the ids of its operands as position pragmas
            IOperand source = ((IBoxTreeOperand)assign.RValue).Operand;
            IOperand target = assign.Outputs.List[0];
            Assert.Contains("{p " + target.Id + "}b := {p " + source.Id + "}a;", stModel);

            // Switching the network to IL produces lines of operator and operand. Each line is
            // joined and trimmed, so "LD" with "a" compares as "LD a".
            network.ActivateIL(pou);
            Assert.True(network.ILActive);
            Assert.Equal(new[] { "LD a", "ST b" }, Enumerable.Range(0, network.ILLineCount)
                .Select(i => network.GetILLine(i)).Select(l => (l.Operator + " " + l.Operand.OperandExpr).Trim()));
        }

        /// <summary>The one network of the FBD body becomes a box of the type on the inputs, its output on c.</summary>
        void SetBox(Guid pou, string stBox, params string[] inputs)
        {
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Project.Handle, pou);
            IBoxTreeAssign assign = (IBoxTreeAssign)((INWLImplementationObject)((IPOUObject)mo.Object).Implementation).GetNetwork(0).GetTree(0);
            // The box is created from its component guid, and each input operand is created from
            // another guid, in the order given by inputs.
            IBoxTreeBox box = (IBoxTreeBox)ComponentManager.Singleton.CreateInstance(new Guid("{ACFC6F68-8E3A-4af5-BF81-3DD512095A46}"));
            box.BoxType = stBox;
            foreach (string stInput in inputs)
            {
                IBoxTreeOperand input = (IBoxTreeOperand)ComponentManager.Singleton.CreateInstance(new Guid("{9DE7F100-1B87-424c-A62E-45B0CFC85ED2}"));
                input.Operand.OperandExpr = stInput;
                box.AppendInputItem(input);
            }
            // The box replaces the right side of the assignment, and the output is set to c, so
            // the model reads "c := TYPE(inputs);".
            assign.RValue = box;
            assign.Outputs.List[0].OperandExpr = "c";
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
        }

        [Fact]
        public void TenFbdProgramsWithABoxEachBuildInSeconds_AndADeclarationChangedAfterwardsIsReadAgain()
        {
            // each box asks for its program's signature while the programs' models are read
            Guid[] pous = Enumerable.Range(0, 10).Select(i => AddFbdProgram("F" + i)).ToArray();
            // Every program gets an AND box before the compile, so all ten boxes are resolved in
            // one build.
            foreach (Guid pou in pous)
                SetBox(pou, "AND", "a", "b");
            System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
            Assert.True(SystemInstances.LanguageModelMgr.Compile(_project.Application));
            // The elapsed time is passed as the message, so a failure shows how long the build
            // took.
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20), watch.Elapsed.ToString());

            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Project.Handle, pous[0]);
            ((PELTELOR.ElreVia.VarDeclObject.ITextVarDeclObject)((IPOUObject)mo.Object).Interface).TextDocument.Text = "PROGRAM F0\nVAR a, b, c, d : BOOL; END_VAR";
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            IPreCompileContext context;
            Assert.NotNull(((ISignature2)SystemInstances.LanguageModelMgr.FindSignature(pous[0], out context))["d"]);
        }

        [Fact]
        public void OperatorBoxesMinMaxSelLimitShlGiveTheirCallWithoutAnInconsistencyAndBuild_TheWordsStayMemberNames()
        {
            Guid pou = AddFbdProgram();
            // Each entry holds the box type followed by its inputs. For {"SEL","a","b","c"} the
            // model must hold "c := SEL(a,b,c);", and "min" must come out as "MIN". Each box
            // replaces the previous one on the same network.
            foreach (string[] box in new[] { new[] { "MIN", "a", "b" }, new[] { "MAX", "a", "b" }, new[] { "SEL", "a", "b", "c" }, new[] { "LIMIT", "a", "b", "c" }, new[] { "SHL", "a", "b" }, new[] { "min", "a", "b" } })
            {
                SetBox(pou, box[0], box.Skip(1).ToArray());
                Assert.Contains("c := " + box[0].ToUpperInvariant() + "(" + string.Join(",", box.Skip(1)) + ");", ModelBody(pou));
                Assert.DoesNotContain("error", ModelBody(pou));
                Assert.True(SystemInstances.LanguageModelMgr.Compile(_project.Application), box[0]);
            }

            // In "fb.MAX" the word after the dot must scan as an identifier, not as a keyword,
            // giving identifier, operator, identifier.
            IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner("fb.MAX");
            IToken token;
            Assert.Equal(new[] { TokenType.Identifier, TokenType.Operator, TokenType.Identifier },
                Enumerable.Range(0, 3).Select(i => scanner.GetNext(out token)).ToArray());
        }

        [Fact]
        public void ABoxOfUnknownTypeReportsTheWholeInconsistencyMessage()
        {
            Guid pou = AddFbdProgram();
            SetBox(pou, "NO_SUCH_BOX", "a", "b");
            Assert.False(SystemInstances.LanguageModelMgr.Compile(_project.Application));
            // Contains on the message texts needs one message whose whole text equals this string.
            Assert.Contains("Inconsistency detected; use 'Repair'", SystemInstances.LanguageModelMgr.GetCompilerMessages(_project.Application).Select(m => m.Text));
        }

        [Fact]
        public void ABoxOfUnknownTypeWithNamedInputsReportsNoInputNameAsUndefined()
        {
            // as Import PLCopenXML gives a block without call type and instance, its formal parameters In1, In2
            Guid pou = AddFbdProgram();
            SetBox(pou, "NO_SUCH_BOX", "a", "b");
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Project.Handle, pou);
            IBoxTreeBox box = (IBoxTreeBox)((IBoxTreeAssign)((INWLImplementationObject)((IPOUObject)mo.Object).Implementation).GetNetwork(0).GetTree(0)).RValue;
            // The box is made a function call with no instance, and it is given named formal
            // inputs In1 and In2.
            box.CallType = Operator.Function;
            box.Instance.OperandExpr = null;
            box.InputParams.AppendParam("In1", "BOOL");
            box.InputParams.AppendParam("In2", "BOOL");
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            SystemInstances.LanguageModelMgr.Compile(_project.Application);
            // The result of the compile is not checked; only the absence of this message matters.
            Assert.DoesNotContain("Identifier 'In2' not defined", SystemInstances.LanguageModelMgr.GetCompilerMessages(_project.Application).Select(m => m.Text));
        }

        /// <summary>The body of the POU's language model without its position pragmas.</summary>
        string ModelBody(Guid pou)
        {
            return Regex.Replace(((ILanguageModelProvider)_project.Read(pou).Object).GetLanguageModel(), @"\{p \d+\}", string.Empty);
        }

        [Fact]
        public void AnFbdOperatorBoxAndAnLdContactOnACoilGiveTheirAssignmentsToTheLanguageModel()
        {
            // FBD: the boxes AND(a, b) and ADD(a, b) (an IL operator, no keyword) on the output c
            Guid fbd = AddFbdProgram();
            IMetaObject mo;
            IBoxTreeAssign assign;
            foreach (string stBox in new[] { "AND", "ADD" })
            {
                SetBox(fbd, stBox, "a", "b");
                // AND is written as a keyword expression and ADD as the operator +, both wrapped
                // in parentheses.
                Assert.Contains(stBox == "AND" ? "c := (a AND b);" : "c := (a + b);", ModelBody(fbd));
                Assert.DoesNotContain("error", ModelBody(fbd));
            }

            // LD: a new network's contact and coil (option content 1)
            Options["DefaultLDContent"] = 1;
            Guid ld = _project.Add(LanguageObjectProject.PouFactory, _project.Application, "L",
                Guid.Empty.ToString(), LdFactory.ToString(), string.Empty, "PROGRAM L\nVAR a, c : BOOL; END_VAR", "0");
            mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Project.Handle, ld);
            assign = (IBoxTreeAssign)((INWLImplementationObject)((IPOUObject)mo.Object).Implementation).GetNetwork(0).GetTree(0);
            ((IBoxTreeOperand)assign.RValue).Operand.OperandExpr = "a";
            assign.Outputs.List[0].OperandExpr = "c";
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            Assert.Contains("c := a;", ModelBody(ld));
        }

        /// <summary>Runs Add Object's entry for the Application in a frame; its modal dialog is answered by handler.</summary>
        void RunAddObject(string stEntry, Action<Form> handler)
        {
            // Selecting the Application's node in the devices view makes Add Object create the new
            // object under it.
            _project.Project.SelectedSVNodes = new[] { SystemInstances.ObjectMgr.GetStructuredView(_project.Project.Handle, DevicesView).GetNode(_project.Application) };
            IListCommand add = (IListCommand)ComponentManager.Singleton.CreateInstance(AddObjectList);
            // ExecuteBatch takes the entry's index in Subcommands as a string, so the entry must
            // be found first.
            int nIndex = Array.IndexOf(add.Subcommands, stEntry);
            Assert.True(nIndex >= 0, stEntry + " is offered");
            using (MainFrame frame = new MainFrame())
            using (Timer timer = new Timer { Interval = 200 })
            {
                SystemInstances.Engine.Frame = frame;
                // ExecuteBatch blocks while the wizard is modal. The timer fires from that
                // dialog's message loop every 200 ms and gives the newest modal form to handler,
                // which fills it in and closes it.
                timer.Tick += (s, e) =>
                {
                    Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
                    if (dialog != null)
                        handler(dialog);
                };
                timer.Start();
                try
                {
                    add.ExecuteBatch(new[] { nIndex.ToString() });
                }
                finally
                {
                    // The frame is cleared even if the command throws, so later tests don't see a
                    // disposed frame.
                    SystemInstances.Engine.Frame = null;
                }
            }
        }

        [Fact]
        public void PouWizardOffersTheThreeLanguages_AndFindReplaceAndRenameReachTheBody()
        {
            string[] languages = null;
            RunAddObject("POU...", dialog =>
            {
                // Controls are found by name across the whole dialog; Single fails if the name is
                // absent or duplicated.
                ComboBox combo = (ComboBox)dialog.Controls.Find("_languageComboBox", true).Single();
                languages = combo.Items.Cast<object>().Select(o => o.ToString()).ToArray();
                combo.SelectedIndex = Array.IndexOf(languages, "Ladder Logic Diagram (LD)");
                dialog.Controls.Find("_nameTextBox", true).Single().Text = "L1";
                ((Button)dialog.AcceptButton).PerformClick();
            });
            Assert.Contains("Function Block Diagram (FBD)", languages);
            Assert.Contains("Ladder Logic Diagram (LD)", languages);
            Assert.Contains("Instruction List (IL)", languages);
            // The wizard created L1, and its body must open in LD view.
            Guid ld = SystemInstances.ObjectMgr.GetAllObjects(_project.Project.Handle, "L1").Single();
            Assert.Equal("Ld", ((INWLImplementationObject)((IPOUObject)_project.Read(ld).Object).Implementation).DefaultViewMode);

            // find and replace in the operand texts of the network
            Guid pou = AddFbdProgram();
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Project.Handle, pou);
            INWLImplementationObject body = (INWLImplementationObject)((IPOUObject)mo.Object).Implementation;
            // Picks the searchable block of the output operand "b" and replaces its one character
            // with "c" at the block's first position id.
            SearchableTextBlock block = ((IFindReplace)body).GetSearchableTextBlocks().First(b => b.Text == "b");
            ((IFindReplace)body).Replace(block.PositionIds[0], 1, "c");
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            Assert.Equal("c", ((IBoxTreeAssign)Body(pou).GetNetwork(0).GetTree(0)).Outputs.List[0].OperandExpr);

            // Refactoring > Rename of a: in the declaration and in the network
            ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(Rename, "a", "x");
            Assert.Equal("x", ((IBoxTreeOperand)((IBoxTreeAssign)Body(pou).GetNetwork(0).GetTree(0)).RValue).Operand.OperandExpr);
        }

        INWLImplementationObject Body(Guid pou)
        {
            return (INWLImplementationObject)((IPOUObject)_project.Read(pou).Object).Implementation;
        }

        [Fact]
        public void AnFbdActionsBoxWithEnAndEnoTestsAndGivesTheEnEnoVariableThatItDeclares()
        {
            // the action A1 of P in FBD: b := AND(EN := a, b, b) with ENO, its result on c
            Guid pou = AddFbdProgram();
            PELTELOR.ElreVia.ActionObject.ActionObjectFactory factory = (PELTELOR.ElreVia.ActionObject.ActionObjectFactory)ComponentManager.Singleton.CreateInstance(new Guid("{3B8E4F27-6A1D-4C59-B0E2-7D5F9A13C846}"));
            // The action is created under the POU with an FBD body.
            Guid action = SystemInstances.ObjectMgr.AddObject(_project.Project.Handle, pou, Guid.NewGuid(), factory.Create(FbdFactory.ToString()), "A1", -1);
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Project.Handle, action);
            INWLImplementationObject body = (INWLImplementationObject)((PELTELOR.ElreVia.ActionObject.IActionObject)mo.Object).Implementation;
            IBoxTreeAssign assign = (IBoxTreeAssign)body.GetNetwork(0).GetTree(0);
            IBoxTreeBox box = (IBoxTreeBox)ComponentManager.Singleton.CreateInstance(new Guid("{ACFC6F68-8E3A-4af5-BF81-3DD512095A46}"));
            box.BoxType = "AND";
            foreach (string stInput in new[] { "a", "b", "b" })
            {
                IBoxTreeOperand input = (IBoxTreeOperand)ComponentManager.Singleton.CreateInstance(new Guid("{9DE7F100-1B87-424c-A62E-45B0CFC85ED2}"));
                input.Operand.OperandExpr = stInput;
                box.AppendInputItem(input);
            }
            ((IBoxTreeBox5)box).En = true;
            ((IBoxTreeBox5)box).Eno = true;
            IOperand result = (IOperand)ComponentManager.Singleton.CreateInstance(new Guid("{C9B2F165-48A2-4a45-8326-3952D8A3D708}"));
            result.OperandExpr = "c";
            // An empty first output comes before the output for c, and the assertions show the AND
            // result going to c.
            box.Outputs.AppendOutputItem(null);
            box.Outputs.AppendOutputItem(result);
            assign.RValue = box;
            assign.Outputs.List[0].OperandExpr = "b";
            body.ReplaceNetwork(0, body.GetNetwork(0));
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            _project.Reopen();

            string stModel = ModelBody(action);
            // The hidden flag is named from the action's name and the box's id; for box id 12 it
            // would be "__A1__ENENO12".
            string stEnEno = "__A1__ENENO" + box.Id;
            Assert.Contains("{attribute 'hide'} " + stEnEno + " : BOOL;", stModel);
            // EN takes a, the box's call runs only while the flag is set, and the assignment's
            // output b then takes the flag.
            Assert.Contains(stEnEno + " := a;\nIF " + stEnEno + " THEN\n\tc := (b AND b);\nEND_IF", stModel);
            Assert.Contains("b := " + stEnEno + ";", stModel);
            Assert.True(SystemInstances.LanguageModelMgr.Compile(_project.Application));
        }

        [Fact]
        public void RenameOfAVariableThatAnOperandNamesTwiceRenamesBoth()
        {
            Guid pou = AddFbdProgram();
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Project.Handle, pou);
            ((IBoxTreeOperand)((IBoxTreeAssign)((INWLImplementationObject)((IPOUObject)mo.Object).Implementation).GetNetwork(0).GetTree(0)).RValue).Operand.OperandExpr = "a AND a";
            SystemInstances.ObjectMgr.SetObject(mo, true, null);

            ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(Rename, "a", "xyz");

            Assert.Equal("xyz AND xyz", ((IBoxTreeOperand)((IBoxTreeAssign)Body(pou).GetNetwork(0).GetTree(0)).RValue).Operand.OperandExpr);
        }

        [Fact]
        public void TheNextBranchNumberFollowsAOneDigitBranchOperand()
        {
            Guid pou = AddFbdProgram();
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Project.Handle, pou);
            ((IBoxTreeOperand)((IBoxTreeAssign)((INWLImplementationObject)((IPOUObject)mo.Object).Implementation).GetNetwork(0).GetTree(0)).RValue).Operand.OperandExpr = "_B3";
            SystemInstances.ObjectMgr.SetObject(mo, true, null);

            Assert.Equal(4, Body(pou).GetNextBranchCounter());
        }
    }
}
