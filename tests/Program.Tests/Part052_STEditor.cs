/*
 * Drives the ST editors of methods, actions and POUs in an EditorFrame. The first two tests type
 * into a method's or action's panes, close the view, reopen the project and check the text was
 * saved. The online tests share one sequence: set the active application, log in through a gateway
 * created by Part061_Breakpoints.Login, optionally toggle a breakpoint in the editor in front,
 * start the application and pump until it halts, then poll with EditorFrame.Pump until watch boxes
 * or Call Stack rows appear. Each online test's finally block logs out if still logged in and
 * removes its gateway, so a failing assertion leaves no session for the next test. Boxes reads the
 * watch boxes an editor's inline monitoring holds, and the last test drives a modal dialog with a
 * timer.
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
using PELTELOR.ElreVia.OnlineManager;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 052 STEditor: the ST factories open a method (declaration above, body below) and an action
    /// (its body) of a function block in their editors, which save what is typed.
    /// </summary>
    public class Part052_STEditor : IDisposable
    {
        /// <summary>
        /// Component ids of the method and action factories. Methods are added through the
        /// project's Add with Guid.Empty, the declaration text and the ST factory's id; actions are
        /// created with no arguments and added through the object manager.
        /// </summary>
        static readonly Guid PouMethodFactory = new Guid("{FE026DD4-7A8C-4957-8914-469AC267B966}");
        static readonly Guid ActionFactory = new Guid("{3B8E4F27-6A1D-4C59-B0E2-7D5F9A13C846}");

        /// <summary>
        /// xUnit creates a new class instance per test, so each test has its own frame and project,
        /// disposed afterwards.
        /// </summary>
        readonly EditorFrame _f = new EditorFrame();

        public void Dispose()
        {
            _f.Dispose();
        }

        [Fact]
        public void AMethodOpensInItsEditorAndSaves()
        {
            Guid fb = _f.P.AddPou("FB1", "FUNCTION_BLOCK FB1\nVAR\nEND_VAR\n");
            // The method is created below the block with its declaration, which its editor shows
            // in pane 0, while pane 1 is the body.
            Guid method = _f.P.Add(PouMethodFactory, fb, "M1", Guid.Empty.ToString(), "METHOD M1 : INT\n", LanguageObjectProject.StFactory.ToString());
            IEditorView view = _f.Open(method);
            Assert.Equal("MethodEditor", view.GetType().Name);
            Assert.Equal("FB1.M1", view.Caption);
            Assert.Contains("METHOD M1 : INT", EditorFrame.Text(view.Panes[0]));
            // Closing the view is where the typed body must be saved; Reopen then reloads the
            // project so the text below comes from what was stored.
            EditorFrame.Type(view.Panes[1], "M1 := 7;");
            _f.Frame.CloseView(view);

            _f.P.Reopen();
            view = _f.Open(method);
            Assert.Contains("M1 := 7;", EditorFrame.Text(view.Panes[1]));
        }

        [Fact]
        public void AnActionOpensWithItsBodyAlone()
        {
            Guid fb = _f.P.AddPou("FB1", "FUNCTION_BLOCK FB1\nVAR\nEND_VAR\n");
            IObjectFactory factory = (IObjectFactory)ComponentManager.Singleton.CreateInstance(ActionFactory);
            // The action is added directly below the block at position -1, without going through
            // the project helper.
            Guid action = SystemInstances.ObjectMgr.AddObject(_f.P.Project.Handle, fb, Guid.NewGuid(), factory.Create(), "A1", -1);
            IEditorView view = _f.Open(action);
            Assert.Equal("ActionEditor", view.GetType().Name);
            // An action's editor has one pane, its body, so typing goes to pane 0.
            Assert.Single(view.Panes);
            EditorFrame.Type(view.Panes[0], "x := 1;");
            _f.Frame.CloseView(view);

            _f.P.Reopen();
            view = _f.Open(action);
            Assert.Contains("x := 1;", EditorFrame.Text(view.Panes[0]));
        }

        /// <summary>A method's editor goes online at the frame's Login (as a POU's): Toggle Breakpoint there sets its breakpoint.</summary>
        [Fact]
        public void AtLoginTheMethodsEditorIsOnlineAndToggleBreakpointSetsItsBreakpoint()
        {
            Guid fb = _f.P.AddPou("Counter", "FUNCTION_BLOCK Counter\nVAR\nn : INT;\nEND_VAR\n");
            Guid method = _f.P.Add(PouMethodFactory, fb, "Bump", Guid.Empty.ToString(), "METHOD Bump : INT\n", LanguageObjectProject.StFactory.ToString());
            IEditorView editor = _f.Open(method);
            EditorFrame.Type(editor.Panes[1], "n := n + 1;");
            // PLC_PRG calls the method through its instance c, so the method is part of the code
            // that runs once logged in.
            EditorFrame.Type(_f.Open(_f.P.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\nc : Counter;\nEND_VAR\n")).Panes[1], "c.Bump();");
            // Login works on the active application, so it is set before logging in.
            _f.P.Project.ActiveApplication = _f.P.Application;
            // The script string is handed to the helper that creates the gateway; the finally
            // block removes that gateway again.
            IGateway gateway = Part061_Breakpoints.Login(_f.P, "app.logout()\n");
            IOnlineApplication application = SystemInstances.OnlineMgr.GetApplication(_f.P.Application);
            try
            {
                PELTELOR.ElreVia.Core.Commands.ICommand login = (PELTELOR.ElreVia.Core.Commands.ICommand)ComponentManager.Singleton.CreateInstance(new Guid("{3A1F6C20-8E4B-4D7A-9B52-0C6E1D2F3A41}"));
                // Login runs with the batch arguments the command creates itself, and the pump
                // lets the open editors switch to online mode.
                login.ExecuteBatch(login.CreateBatchArguments());
                EditorFrame.Pump();
                // Toggle Breakpoint acts on the editor in front, so the method's editor is brought
                // forward before the command runs.
                _f.Frame.EditorViewInFront = editor;
                ((PELTELOR.ElreVia.Core.Commands.ICommand)ComponentManager.Singleton.CreateInstance(new Guid("{16992649-CE8C-42ab-8650-1FC941F95AFE}"))).ExecuteBatch(new string[0]);
                IBPManager3 manager = (IBPManager3)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IBPManager).FullName);
                // Single: exactly one breakpoint in the application, and it must belong to the
                // method rather than to PLC_PRG.
                Assert.Equal(method, manager.GetBreakpoints(_f.P.Application).Single().ObjectGuid);
            }
            finally
            {
                // Logout runs only when still logged in, so a login that failed does not cause a
                // second error here.
                if (application.IsLoggedIn)
                    application.Logout();
                ((OnlineManager)SystemInstances.OnlineMgr).RemoveGateway(gateway.GatewayGuid);
            }
        }

        /// <summary>Step Into c.Bump() (c(), c.Act()) halts in the method (the block's body, its action) for the instance c: the
        /// Call Stack names it, and the method's (the block's, the action's) editor shows it with the value of the block's n.</summary>
        [Theory]
        [InlineData("c.Bump();", "PLC_PRG.c.Bump")]
        [InlineData("c();", "PLC_PRG.c")]
        [InlineData("c.Act();", "PLC_PRG.c.Act")]
        public void StepIntoACallOfAnInstanceNamesItInTheCallStackAndItsEditorShowsItsValues(string stCall, string stInstance)
        {
            Guid fb = _f.P.AddPou("Counter", "FUNCTION_BLOCK Counter\nVAR\nn : INT;\nEND_VAR\n");
            // The editor opened depends on the case: the block itself for c(), a new action Act
            // for c.Act(), and a new method Bump otherwise. Panes.Last() is the body in each case,
            // because an action has one pane and a block or method has its body last.
            IEditorView editor = _f.Open(stCall == "c();" ? fb : stCall == "c.Act();" ? SystemInstances.ObjectMgr.AddObject(_f.P.Project.Handle, fb, Guid.NewGuid(), ((IObjectFactory)ComponentManager.Singleton.CreateInstance(ActionFactory)).Create(), "Act", -1)
                : _f.P.Add(PouMethodFactory, fb, "Bump", Guid.Empty.ToString(), "METHOD Bump : INT\n", LanguageObjectProject.StFactory.ToString()));
            EditorFrame.Type(editor.Panes.Last(), "n := n + 1;");
            IEditorView program = _f.Open(_f.P.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\nc : Counter;\nEND_VAR\n"));
            // Pane 1 is the program's body, and its one call is the line the breakpoint goes on.
            EditorFrame.Type(program.Panes[1], stCall);
            _f.P.Project.ActiveApplication = _f.P.Application;
            IGateway gateway = Part061_Breakpoints.Login(_f.P, "app.logout()\n");
            IOnlineApplication application = SystemInstances.OnlineMgr.GetApplication(_f.P.Application);
            try
            {
                PELTELOR.ElreVia.Core.Commands.ICommand login = (PELTELOR.ElreVia.Core.Commands.ICommand)ComponentManager.Singleton.CreateInstance(new Guid("{3A1F6C20-8E4B-4D7A-9B52-0C6E1D2F3A41}"));
                login.ExecuteBatch(login.CreateBatchArguments());
                // The breakpoint goes into the program at the call, so the halt happens right
                // before it and Step Into starts there.
                _f.Frame.EditorViewInFront = program;
                ((PELTELOR.ElreVia.Core.Commands.ICommand)ComponentManager.Singleton.CreateInstance(new Guid("{16992649-CE8C-42ab-8650-1FC941F95AFE}"))).ExecuteBatch(new string[0]);
                application.Start();
                // Up to 100 pumps wait for the breakpoint to halt the application; the loop ends
                // early once the state is Halted.
                for (int i = 0; i < 100 && application.ApplicationState != ApplicationState.Halted; i++)
                    EditorFrame.Pump();
                new StepIntoCommand().ExecuteBatch(new string[0]);
                object monitoring = null;
                // Polls at most 100 times until the editor's inline monitoring exists and holds a
                // box showing 0.
                for (int i = 0; i < 100 && !(monitoring is PELTELOR.ElreVia.IECTextEditor.InlineMonitoring && Boxes(monitoring).Any(b => b.GetValueString() == "0")); i++)
                {
                    EditorFrame.Pump();
                    // The body pane wraps its editor control: the walk follows each first child
                    // until it reaches a control with an online mode, or a control with no
                    // children.
                    Control body = editor.Panes.Last();
                    while (!(body is PELTELOR.ElreVia.OnlineUI.IHasOnlineMode) && body.Controls.Count > 0)
                        body = body.Controls[0];
                    // The inline monitoring is the private field _inlineMonitoring, read by
                    // reflection; it may still be null on early rounds, which the loop condition
                    // allows for.
                    monitoring = body.GetType().GetField("_inlineMonitoring", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(body);
                }
                // The instance path is PLC.Application followed by the case's instance, for
                // example PLC.Application.PLC_PRG.c.Bump for c.Bump();.
                Assert.Equal("PLC.Application." + stInstance, ((PELTELOR.ElreVia.OnlineUI.IHasOnlineMode)editor).OnlineState.InstancePath);
                // The box whose expression is PLC_PRG.c.n shows 0 at the halt, the value of the
                // block's n reached through instance c.
                Assert.Equal("0", Boxes(monitoring).Single(b => b.OnlineVarRef.Expression.ToString() == "PLC_PRG.c.n").GetValueString());
                // A new CallstackView is created only to read its table; column 2 of its first row
                // holds the instance of the frame halted in.
                Assert.Equal(stInstance, new CallstackView().Controls.OfType<PELTELOR.ElreVia.Controls.Controls.TreeTableView>().Single().Model.Sentinel.GetChild(0).GetValue(2));
            }
            finally
            {
                if (application.IsLoggedIn)
                    application.Logout();
                ((OnlineManager)SystemInstances.OnlineMgr).RemoveGateway(gateway.GatewayGuid);
            }
        }

        /// <summary>At Login a program's action shows the program as its instance ("PLC.Application" and no values before):
        /// its editor's bar names it, and the program's variable and the global have their values.</summary>
        [Fact]
        public void AtLoginAProgramsActionShowsTheProgramAsItsInstanceWithValues()
        {
            Guid prg = _f.P.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\ny : INT;\nEND_VAR\n");
            // A global list GVL with g_x is added beside the program, so the action reads one
            // program variable and one global.
            Part109_GVLObject.SetText(_f.P.Project, SystemInstances.ObjectMgr.AddObject(_f.P.Project.Handle, _f.P.Application, Guid.NewGuid(),
                ((IObjectFactory)ComponentManager.Singleton.CreateInstance(Part109_GVLObject.GvlFactory)).Create(), "GVL", -1), "VAR_GLOBAL\ng_x : INT;\nEND_VAR\n");
            IEditorView editor = _f.Open(SystemInstances.ObjectMgr.AddObject(_f.P.Project.Handle, prg, Guid.NewGuid(), ((IObjectFactory)ComponentManager.Singleton.CreateInstance(ActionFactory)).Create(), "Act", -1));
            EditorFrame.Type(editor.Panes[0], "y := y; g_x := g_x;");
            _f.P.Project.ActiveApplication = _f.P.Application;
            IGateway gateway = Part061_Breakpoints.Login(_f.P, "app.logout()\n");
            IOnlineApplication application = SystemInstances.OnlineMgr.GetApplication(_f.P.Application);
            try
            {
                PELTELOR.ElreVia.Core.Commands.ICommand login = (PELTELOR.ElreVia.Core.Commands.ICommand)ComponentManager.Singleton.CreateInstance(new Guid("{3A1F6C20-8E4B-4D7A-9B52-0C6E1D2F3A41}"));
                login.ExecuteBatch(login.CreateBatchArguments());
                object monitoring = null;
                // Polls at most 100 times until two boxes show 0, one for y and one for g_x.
                for (int i = 0; i < 100 && !(monitoring is PELTELOR.ElreVia.IECTextEditor.InlineMonitoring && Boxes(monitoring).Count(b => b.GetValueString() == "0") == 2); i++)
                {
                    EditorFrame.Pump();
                    Control body = editor.Panes[0];
                    while (!(body is PELTELOR.ElreVia.OnlineUI.IHasOnlineMode) && body.Controls.Count > 0)
                        body = body.Controls[0];
                    monitoring = body.GetType().GetField("_inlineMonitoring", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(body);
                }
                // The action's instance path is the program's path followed by the action's name.
                Assert.Equal("PLC.Application.PLC_PRG.Act", ((PELTELOR.ElreVia.OnlineUI.IHasOnlineMode)editor).OnlineState.InstancePath);
                // The box texts are sorted before comparing, so the order in which the editor
                // created the boxes does not matter.
                Assert.Equal(new[] { "GVL.g_x 0", "PLC_PRG.y 0" }, Boxes(monitoring).Select(b => b.OnlineVarRef.Expression + " " + b.GetValueString()).OrderBy(e => e));
            }
            finally
            {
                if (application.IsLoggedIn)
                    application.Logout();
                ((OnlineManager)SystemInstances.OnlineMgr).RemoveGateway(gateway.GatewayGuid);
            }
        }

        /// <summary>A variable t and a member d (words of the typed literals T#1s and D#2020-1-1) are identifiers: typed in a body they
        /// keep their case where t#1s turns upper case when the line is left, and at Login each has its value box.</summary>
        [Fact]
        public void AVariableNamedTAndAMemberNamedDKeepTheirCaseAndHaveValueBoxesOnline()
        {
            // A type ST_B with members d and b is added through the factory of that id, so b1.d
            // and b1.b resolve as members of b1.
            _f.P.Add(new Guid("{661FEE33-9787-4975-9672-A21A5E4D3FB2}"), _f.P.Application, "ST_B", "TYPE ST_B :\nSTRUCT\n\td : DINT;\n\tb : DINT;\nEND_STRUCT\nEND_TYPE\n");
            IEditorView editor = _f.Open(_f.P.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\nt : TIME;\nx : DINT;\nb1 : ST_B;\nEND_VAR\n"));
            PELTELOR.ElreVia.Controls.Controls.SynEdControl synEd = EditorFrame.SynEd(editor.Panes[1]);
            EditorFrame.Type(editor.Panes[1], "\n");
            synEd.CaretPosition = 1;
            // Each character goes through the editor's private key-press handler, so the editor
            // applies its per-key behaviour as it does for typing.
            foreach (char c in "x := b1.d + b1.b; t := t + t#1s;")
                synEd.GetType().GetMethod("OnTextAreaKeyPress", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(synEd, new object[] { new KeyPressEventArgs(c) });
            synEd.CaretPosition = 0;
            Assert.Equal("\nx := b1.d + b1.b; t := t + T#1S;", synEd.Text);
            _f.P.Project.ActiveApplication = _f.P.Application;
            IGateway gateway = Part061_Breakpoints.Login(_f.P, "app.logout()\n");
            IOnlineApplication application = SystemInstances.OnlineMgr.GetApplication(_f.P.Application);
            try
            {
                PELTELOR.ElreVia.Core.Commands.ICommand login = (PELTELOR.ElreVia.Core.Commands.ICommand)ComponentManager.Singleton.CreateInstance(new Guid("{3A1F6C20-8E4B-4D7A-9B52-0C6E1D2F3A41}"));
                login.ExecuteBatch(login.CreateBatchArguments());
                string[] boxes = new string[0];
                for (int i = 0; i < 50 && boxes.Length < 3; i++)
                {
                    EditorFrame.Pump();
                    System.Collections.Generic.List<string> drawn = new System.Collections.Generic.List<string>();
                    // Walks the tokens from GetToken(1, 0) on; a chunk whose inline text box is a
                    // WatchBox is a drawn value box, recorded by its expression.
                    for (PELTELOR.ElreVia.Controls.Controls.Token tok = synEd.GetToken(1, 0); tok != null; tok = tok.Next)
                        if ((tok as PELTELOR.ElreVia.Controls.Controls.Chunk)?.InlineTextBox is PELTELOR.ElreVia.IECTextEditor.WatchBox box)
                            drawn.Add(box.OnlineVarRef.Expression.ToString());
                    boxes = drawn.ToArray();
                }
                // The boxes drawn after the words of the line: x and the left t are written, and T#1S is a literal.
                Assert.Equal(new[] { "PLC_PRG.b1.d", "PLC_PRG.b1.b", "PLC_PRG.t" }, boxes);
            }
            finally
            {
                if (application.IsLoggedIn)
                    application.Logout();
                ((OnlineManager)SystemInstances.OnlineMgr).RemoveGateway(gateway.GatewayGuid);
            }
        }

        /// <summary>A variable lt (the IL operator LT and the prefix of LT#1s) read in a body has its value box online (the stand-in
        /// compiler took it for the operator, so lt was no variable).</summary>
        [Fact]
        public void AVariableNamedLtHasItsValueBoxOnline()
        {
            IEditorView editor = _f.Open(_f.P.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\nlt : LTIME;\nx : LTIME;\nEND_VAR\n"));
            // lt is read twice, in the condition and on the assignment's right side; x is only
            // written, and LT#1S is a literal.
            EditorFrame.Type(editor.Panes[1], "IF lt > LT#1S THEN x := lt; END_IF");
            _f.P.Project.ActiveApplication = _f.P.Application;
            IGateway gateway = Part061_Breakpoints.Login(_f.P, "app.logout()\n");
            IOnlineApplication application = SystemInstances.OnlineMgr.GetApplication(_f.P.Application);
            try
            {
                PELTELOR.ElreVia.Core.Commands.ICommand login = (PELTELOR.ElreVia.Core.Commands.ICommand)ComponentManager.Singleton.CreateInstance(new Guid("{3A1F6C20-8E4B-4D7A-9B52-0C6E1D2F3A41}"));
                login.ExecuteBatch(login.CreateBatchArguments());
                System.Collections.Generic.List<string> boxes = new System.Collections.Generic.List<string>();
                for (int i = 0; i < 50 && boxes.Count < 2; i++)
                {
                    EditorFrame.Pump();
                    boxes.Clear();
                    // The list is cleared on each round and rebuilt from the first token, so it
                    // always holds the boxes drawn at that moment.
                    for (PELTELOR.ElreVia.Controls.Controls.Token tok = EditorFrame.SynEd(editor.Panes[1]).GetToken(0, 0); tok != null; tok = tok.Next)
                        if ((tok as PELTELOR.ElreVia.Controls.Controls.Chunk)?.InlineTextBox is PELTELOR.ElreVia.IECTextEditor.WatchBox box)
                            boxes.Add(box.OnlineVarRef.Expression.ToString());
                }
                // Two boxes, both for lt, in token order: one for the condition and one for the
                // assignment.
                Assert.Equal(new[] { "PLC_PRG.lt", "PLC_PRG.lt" }, boxes);
            }
            finally
            {
                if (application.IsLoggedIn)
                    application.Logout();
                ((OnlineManager)SystemInstances.OnlineMgr).RemoveGateway(gateway.GatewayGuid);
            }
        }

        /// <summary>An operator's call (MIN(x, 3), SEL, LIMIT, ADD) and an enumeration's value (E_Col#Red) have no value box online (they had
        /// that of a variable of their name); min read as a variable and an instance's call (lt(IN := x)) keep theirs.</summary>
        [Fact]
        public void OperatorCallsAndEnumerationValuesHaveNoValueBoxOnline()
        {
            // Variables named min, sel, limit, add and red share names with the operators and with
            // E_Col's value Red, so each operator call or enumeration value has a same-named
            // variable it must not be shown as.
            _f.P.Add(new Guid("{661FEE33-9787-4975-9672-A21A5E4D3FB2}"), _f.P.Application, "E_Col", "TYPE E_Col :\n(\n\tRed,\n\tGreen\n);\nEND_TYPE\n");
            _f.P.AddPou("FB_L", "FUNCTION_BLOCK FB_L\nVAR_INPUT\nIN : BOOL;\nEND_VAR\n");
            IEditorView editor = _f.Open(_f.P.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\nmin : INT;\nsel : INT;\nlimit : INT;\nadd : INT;\nred : INT;\nlt : FB_L;\ne : E_Col;\nx : INT;\nEND_VAR\n"));
            // The expected boxes come from x read as MIN's argument, min read as ADD's argument,
            // and the instance lt being called. No box is expected for the written x, for e, or
            // for the literals.
            EditorFrame.Type(editor.Panes[1], "x := MIN(x, 3) + SEL(TRUE, 1, 2) + LIMIT(0, 1, 10) + ADD(min, 1); e := E_Col#Red; lt(IN := TRUE);");
            _f.P.Project.ActiveApplication = _f.P.Application;
            IGateway gateway = Part061_Breakpoints.Login(_f.P, "app.logout()\n");
            IOnlineApplication application = SystemInstances.OnlineMgr.GetApplication(_f.P.Application);
            try
            {
                PELTELOR.ElreVia.Core.Commands.ICommand login = (PELTELOR.ElreVia.Core.Commands.ICommand)ComponentManager.Singleton.CreateInstance(new Guid("{3A1F6C20-8E4B-4D7A-9B52-0C6E1D2F3A41}"));
                login.ExecuteBatch(login.CreateBatchArguments());
                System.Collections.Generic.List<string> boxes = new System.Collections.Generic.List<string>();
                for (int i = 0; i < 50 && boxes.Count < 3; i++)
                {
                    EditorFrame.Pump();
                    boxes.Clear();
                    for (PELTELOR.ElreVia.Controls.Controls.Token tok = EditorFrame.SynEd(editor.Panes[1]).GetToken(0, 0); tok != null; tok = tok.Next)
                        if ((tok as PELTELOR.ElreVia.Controls.Controls.Chunk)?.InlineTextBox is PELTELOR.ElreVia.IECTextEditor.WatchBox box)
                            boxes.Add(box.OnlineVarRef.Expression.ToString());
                }
                // The three boxes in token order.
                Assert.Equal(new[] { "PLC_PRG.x", "PLC_PRG.min", "PLC_PRG.lt" }, boxes);
            }
            finally
            {
                if (application.IsLoggedIn)
                    application.Logout();
                ((OnlineManager)SystemInstances.OnlineMgr).RemoveGateway(gateway.GatewayGuid);
            }
        }

        /// <summary>Step Into a program's call of its own action halts in the action, which the Call Stack lists above the
        /// program (the call was no call: the action ran on its own and Step Into went past it).</summary>
        [Fact]
        public void StepIntoAProgramsCallOfItsOwnActionHaltsInTheAction()
        {
            Guid prg = _f.P.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\ny : INT;\nEND_VAR\n");
            // The program's own action Act increments y, and the program's body calls it.
            EditorFrame.Type(_f.Open(SystemInstances.ObjectMgr.AddObject(_f.P.Project.Handle, prg, Guid.NewGuid(), ((IObjectFactory)ComponentManager.Singleton.CreateInstance(ActionFactory)).Create(), "Act", -1)).Panes[0], "y := y + 1;");
            IEditorView program = _f.Open(prg);
            EditorFrame.Type(program.Panes[1], "Act();");
            _f.P.Project.ActiveApplication = _f.P.Application;
            IGateway gateway = Part061_Breakpoints.Login(_f.P, "app.logout()\n");
            IOnlineApplication application = SystemInstances.OnlineMgr.GetApplication(_f.P.Application);
            try
            {
                PELTELOR.ElreVia.Core.Commands.ICommand login = (PELTELOR.ElreVia.Core.Commands.ICommand)ComponentManager.Singleton.CreateInstance(new Guid("{3A1F6C20-8E4B-4D7A-9B52-0C6E1D2F3A41}"));
                login.ExecuteBatch(login.CreateBatchArguments());
                // The breakpoint goes on the program's call of Act, so Step Into starts there.
                _f.Frame.EditorViewInFront = program;
                ((PELTELOR.ElreVia.Core.Commands.ICommand)ComponentManager.Singleton.CreateInstance(new Guid("{16992649-CE8C-42ab-8650-1FC941F95AFE}"))).ExecuteBatch(new string[0]);
                application.Start();
                for (int i = 0; i < 100 && application.ApplicationState != ApplicationState.Halted; i++)
                    EditorFrame.Pump();
                new StepIntoCommand().ExecuteBatch(new string[0]);
                // The Call Stack table is read from a new CallstackView; row 0 is the frame halted
                // in, and the caller follows below it.
                PELTELOR.ElreVia.Controls.Controls.TreeTableView rows = new CallstackView().Controls.OfType<PELTELOR.ElreVia.Controls.Controls.TreeTableView>().Single();
                // Polls with a 20 ms sleep, at most 100 times, until the top row's text starts
                // with Act.
                for (int i = 0; i < 100 && !rows.Model.Sentinel.GetChild(0).GetValue(0).ToString().StartsWith("Act"); i++)
                {
                    EditorFrame.Pump();
                    System.Threading.Thread.Sleep(20);
                }
                // Column 0 holds the frame's name followed by more text after a blank, so only the
                // first word of each row is compared.
                Assert.Equal(new[] { "Act", "PLC_PRG" }, Enumerable.Range(0, rows.Model.Sentinel.ChildCount).Select(i => rows.Model.Sentinel.GetChild(i).GetValue(0).ToString().Split(' ')[0]).ToArray());
                // The action's row names the program's instance, which a double-click opens its editor with.
                Assert.Equal("PLC_PRG.Act", rows.Model.Sentinel.GetChild(0).GetValue(2));
            }
            finally
            {
                if (application.IsLoggedIn)
                    application.Logout();
                ((OnlineManager)SystemInstances.OnlineMgr).RemoveGateway(gateway.GatewayGuid);
            }
        }

        /// <summary>Step Into an action's call of the program's other action (of the program's instance c), and a method's call of
        /// its block's other method, halts in the callee, which the Call Stack lists above the caller with the instance that a call
        /// from the POU's body gives (the call was no call: the callee ran on its own, Step Into went to the caller's end).</summary>
        [Theory]
        [InlineData("Act2();", "Act2 Act PLC_PRG", "PLC_PRG.Act2")]
        [InlineData("c();", "FB_M Act PLC_PRG", "PLC_PRG.c")]
        [InlineData("Meth3();", "Meth3 Meth2 PLC_PRG", "")]
        public void StepIntoAnActionsOrMethodsCallOfItsOwnPousActionMethodOrInstanceHaltsInIt(string stCall, string stRows, string stInstance)
        {
            // FB_M gets a body and methods Meth3 and Meth2, and PLC_PRG gets an instance c of FB_M
            // and the actions Act2 and Act, so every case's callee exists before its caller is
            // typed.
            Guid fb = _f.P.AddPou("FB_M", "FUNCTION_BLOCK FB_M\nVAR\nk : INT;\nEND_VAR\n");
            EditorFrame.Type(_f.Open(fb).Panes[1], "k := k + 1;");
            EditorFrame.Type(_f.Open(_f.P.Add(PouMethodFactory, fb, "Meth3", Guid.Empty.ToString(), "METHOD Meth3 : INT\n", LanguageObjectProject.StFactory.ToString())).Panes[1], "k := k + 3;");
            IEditorView meth2 = _f.Open(_f.P.Add(PouMethodFactory, fb, "Meth2", Guid.Empty.ToString(), "METHOD Meth2 : INT\n", LanguageObjectProject.StFactory.ToString()));
            Guid prg = _f.P.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\nn : INT;\nc : FB_M;\nEND_VAR\n");
            EditorFrame.Type(_f.Open(SystemInstances.ObjectMgr.AddObject(_f.P.Project.Handle, prg, Guid.NewGuid(), ((IObjectFactory)ComponentManager.Singleton.CreateInstance(ActionFactory)).Create(), "Act2", -1)).Panes[0], "n := n + 4;");
            IEditorView act = _f.Open(SystemInstances.ObjectMgr.AddObject(_f.P.Project.Handle, prg, Guid.NewGuid(), ((IObjectFactory)ComponentManager.Singleton.CreateInstance(ActionFactory)).Create(), "Act", -1));
            // Meth2 is the caller in the method case and Act in the two action cases; the call
            // typed into it is the one Step Into must follow.
            IEditorView caller = stCall == "Meth3();" ? meth2 : act;
            EditorFrame.Type(caller.Panes.Last(), stCall);
            // PLC_PRG starts the chain: c.Meth2() in the method case and Act() otherwise, so the
            // caller runs under the program.
            EditorFrame.Type(_f.Open(prg).Panes[1], stCall == "Meth3();" ? "c.Meth2();" : "Act();");
            _f.P.Project.ActiveApplication = _f.P.Application;
            IGateway gateway = Part061_Breakpoints.Login(_f.P, "app.logout()\n");
            IOnlineApplication application = SystemInstances.OnlineMgr.GetApplication(_f.P.Application);
            try
            {
                PELTELOR.ElreVia.Core.Commands.ICommand login = (PELTELOR.ElreVia.Core.Commands.ICommand)ComponentManager.Singleton.CreateInstance(new Guid("{3A1F6C20-8E4B-4D7A-9B52-0C6E1D2F3A41}"));
                login.ExecuteBatch(login.CreateBatchArguments());
                // The breakpoint goes into the caller, at the call being tested.
                _f.Frame.EditorViewInFront = caller;
                ((PELTELOR.ElreVia.Core.Commands.ICommand)ComponentManager.Singleton.CreateInstance(new Guid("{16992649-CE8C-42ab-8650-1FC941F95AFE}"))).ExecuteBatch(new string[0]);
                application.Start();
                for (int i = 0; i < 100 && application.ApplicationState != ApplicationState.Halted; i++)
                    EditorFrame.Pump();
                new StepIntoCommand().ExecuteBatch(new string[0]);
                PELTELOR.ElreVia.Controls.Controls.TreeTableView rows = new CallstackView().Controls.OfType<PELTELOR.ElreVia.Controls.Controls.TreeTableView>().Single();
                // Polls until the top row starts with the callee, the first word of the case's
                // rows (Act2, FB_M or Meth3).
                for (int i = 0; i < 100 && !rows.Model.Sentinel.GetChild(0).GetValue(0).ToString().StartsWith(stRows.Split(' ')[0]); i++)
                {
                    EditorFrame.Pump();
                    System.Threading.Thread.Sleep(20);
                }
                // The rows string lists the frames from the top down; for example, "Meth3 Meth2
                // PLC_PRG" means Meth3 is halted in, called by Meth2, called by PLC_PRG.
                Assert.Equal(stRows, string.Join(" ", Enumerable.Range(0, rows.Model.Sentinel.ChildCount).Select(i => rows.Model.Sentinel.GetChild(i).GetValue(0).ToString().Split(' ')[0])));
                // Column 2 of the callee's row is empty in the Meth3 case and the instance path
                // otherwise.
                Assert.Equal(stInstance, rows.Model.Sentinel.GetChild(0).GetValue(2));
            }
            finally
            {
                if (application.IsLoggedIn)
                    application.Logout();
                ((OnlineManager)SystemInstances.OnlineMgr).RemoveGateway(gateway.GatewayGuid);
            }
        }

        /// <summary>
        /// Reads the private dictionary _offsetToWatchBox of an inline monitoring object by
        /// reflection and returns its values as watch boxes, in the dictionary's order. A null
        /// monitoring object or a renamed field makes it throw.
        /// </summary>
        static System.Collections.Generic.IEnumerable<PELTELOR.ElreVia.IECTextEditor.WatchBox> Boxes(object monitoring)
        {
            return ((System.Collections.IDictionary)monitoring.GetType().GetField("_offsetToWatchBox", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(monitoring)).Values.Cast<PELTELOR.ElreVia.IECTextEditor.WatchBox>();
        }

        [Fact]
        public void AddObjectMethodFromTheMenuWhileTheBlocksEditorHoldsAChangeAddsTheMethod()
        {
            Guid fb = _f.P.AddPou("FB1", "FUNCTION_BLOCK FB1\nVAR\nEND_VAR\n");
            // A typed change stays unsaved in the block's open editor while the method is added
            // from the menu.
            EditorFrame.Type(_f.Open(fb).Panes[1], "x := 1;");
            // The block is selected in the structured view of that id, so Add Object acts on it.
            _f.P.Project.SelectedSVNodes = new[] { SystemInstances.ObjectMgr.GetStructuredView(_f.P.Project.Handle, new Guid("{D9B2B2CC-EA99-4c3b-AA42-1E5C49E65B84}")).GetNode(fb) };
            ToolStripMenuItem menu = _f.Frame.Menus.Single(m => m.Text == "Object");
            // The Object menu is opened while the Method... item is looked up under Add Object,
            // then closed; the item is clicked afterwards.
            menu.ShowDropDown();
            ToolStripItem method = menu.DropDownItems.OfType<ToolStripMenuItem>().Single(i => i.Text == "Add Object").DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == "Method...");
            menu.HideDropDown();
            // PerformClick on the item shows a modal dialog and blocks, so a 200 ms timer does the
            // dialog's work from inside its message loop.
            Timer timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                // The last open modal form is taken as the dialog; until one appears, each tick
                // just returns.
                Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(d => d.Modal);
                if (dialog == null)
                    return;
                // The timer is stopped first, so a later tick cannot fill in a second dialog.
                timer.Stop();
                dialog.Controls.Find("_nameTextBox", true).Single().Text = "M1";
                ((Button)dialog.AcceptButton).PerformClick();
                if (dialog.Visible)
                    dialog.Close();
            };
            timer.Start();
            method.PerformClick();
            timer.Dispose();

            // The block's only child must be the new method M1.
            Assert.Equal(new[] { "M1" }, _f.P.Children(fb));
        }
    }
}
