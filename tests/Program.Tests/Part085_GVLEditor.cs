/*
 * Tests the GVL editor through an EditorFrame fixture, whose P holds the project and whose Frame
 * shows the editors. Add creates lists under the application, and Declaration and Layout read what
 * the stored object holds rather than what an open editor shows. Commands act on the focused
 * editor, so each Run is preceded by Focus, and Run fails the test when the command is disabled.
 * The tests cover typing a declaration, adding persistent instance paths, clearing the stored
 * layout, and how the network settings dialog checks values against parameter types.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.GVLObject;
using PELTELOR.ElreVia.VarDeclObject;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 085 GVLEditor: a GVL opens in its editor and keeps what is typed; in the editor of a
    /// persistent list, Add All Instance Paths declares a function block instance's persistent
    /// variable by its instance path, and Clear list empties the list's stored layout.
    /// </summary>
    public class Part085_GVLEditor : IDisposable
    {
        static readonly Guid GvlFactory = new Guid("{5B8AA524-6574-48c0-B33E-215C0DABB02D}");
        static readonly Guid PersistentFactory = new Guid("{509905c1-389c-4ab0-9409-f430cb10cffe}");
        static readonly Guid AddAllInstancePaths = new Guid("{76FAD7FD-C8AB-417e-9A60-67FCA40BAEDA}");
        static readonly Guid ClearList = new Guid("{E6FD1BFD-16E8-4b72-8674-CBF23A018243}");

        /// <summary>
        /// A new fixture is created for each test and disposed in Dispose.
        /// </summary>
        readonly EditorFrame _f = new EditorFrame();

        public void Dispose()
        {
            _f.Dispose();
        }

        /// <summary>
        /// Creates the object with an empty argument list and adds it under the application at
        /// position -1. ObjectCreated is called only after the object exists in the project.
        /// </summary>
        private Guid Add(Guid factoryGuid, string stName)
        {
            IObjectFactory factory = (IObjectFactory)ComponentManager.Singleton.CreateInstance(factoryGuid);
            Guid guid = SystemInstances.ObjectMgr.AddObject(_f.P.Project.Handle, _f.P.Application, Guid.NewGuid(), factory.Create(new string[0]), stName, -1);
            factory.ObjectCreated(_f.P.Project.Handle, guid);
            return guid;
        }

        /// <summary>
        /// Reads the declaration text of the stored interface. Editor changes appear here only
        /// after SaveEditor.
        /// </summary>
        private string Declaration(Guid guid)
        {
            return ((ITextVarDeclObject)((IGVLObject)_f.P.Read(guid).Object).Interface).TextDocument.Text;
        }

        /// <summary>
        /// Focus can arrive late, so the form is activated and focus is requested again every 20 ms
        /// while messages are pumped. After 5 seconds without focus, the assertion fails.
        /// </summary>
        private static void Focus(Control control)
        {
            Stopwatch watch = Stopwatch.StartNew();
            control.FindForm().Activate();
            control.Focus();
            while (!control.ContainsFocus && watch.ElapsedMilliseconds < 5000)
            {
                Application.DoEvents();
                Thread.Sleep(20);
                control.Focus();
            }
            Assert.True(control.ContainsFocus);
        }

        /// <summary>
        /// Checking Enabled first makes a command that does not apply in the current context fail
        /// the test instead of doing nothing.
        /// </summary>
        private static void Run(Guid commandGuid)
        {
            ICommand command = (ICommand)ComponentManager.Singleton.CreateInstance(commandGuid);
            Assert.True(((IStandardCommand)command).Enabled);
            command.ExecuteBatch(command.CreateBatchArguments());
        }

        [Fact]
        public void DeclarationsTypedInTheGvlEditorAreKeptAfterReopeningAndAreInTheLanguageModel()
        {
            Guid gvl = Add(GvlFactory, "GVL");
            IEditorView view = _f.Open(gvl);
            Assert.Equal("GVLEditor", view.GetType().Name);

            // The text starts with a newline so the VAR_GLOBAL block begins on its own line after
            // the text already in the pane.
            EditorFrame.Type(view.Panes[0], "\nVAR_GLOBAL\n\tnCounter : INT;\nEND_VAR\n");
            SystemInstances.Engine.EditorManager.SaveEditor(view, true);
            _f.Frame.CloseView(view);
            _f.P.Reopen();

            // The declaration is checked in three places after reopening: the stored text, the
            // generated language model and the text of a newly opened editor.
            Assert.Contains("nCounter : INT;", Declaration(gvl));
            Assert.Contains("nCounter", ((ILanguageModelProvider)_f.P.Read(gvl).Object).GetLanguageModel());
            Assert.Contains("nCounter : INT;", EditorFrame.Text(_f.Open(gvl).Panes[0]));
        }

        [Fact]
        public void AddAllInstancePathsDeclaresAFunctionBlockInstancesPersistentVariableByItsInstancePath()
        {
            // nCount is persistent and nTemp is not. Only the persistent variable may be added,
            // and only through the path of the PLC_PRG instance.
            _f.P.AddPou("FB_Counter", "FUNCTION_BLOCK FB_Counter\nVAR PERSISTENT\n\tnCount : DINT;\nEND_VAR\nVAR\n\tnTemp : INT;\nEND_VAR\n");
            _f.P.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\tfbCounter : FB_Counter;\nEND_VAR\n");
            Guid persistent = Add(PersistentFactory, "PersistentVars");
            IEditorView view = _f.Open(persistent);
            Focus(view.Panes[0]);

            Run(AddAllInstancePaths);
            // The open editor shows the paths at once.
            Assert.Contains("PLC_PRG.fbCounter.nCount: DINT;", EditorFrame.Text(view.Panes[0]));
            Focus(view.Panes[0]);
            // Running the command a second time tests that paths already present are not added
            // again.
            Run(AddAllInstancePaths);
            SystemInstances.Engine.EditorManager.SaveEditor(view, true);
            string stDeclaration = Declaration(persistent);
            Assert.Contains("PLC_PRG.fbCounter.nCount: DINT;", stDeclaration);
            // The first and last index of the path are equal only when the path occurs exactly
            // once.
            Assert.Equal(stDeclaration.IndexOf("PLC_PRG.fbCounter.nCount"), stDeclaration.LastIndexOf("PLC_PRG.fbCounter.nCount"));
            Assert.DoesNotContain("nTemp", stDeclaration);
        }

        [Fact]
        public void ClearListEmptiesTheLayoutThatACompileStored()
        {
            Guid persistent = Add(PersistentFactory, "PersistentVars");
            IEditorView view = _f.Open(persistent);
            SynEdControl synEd = EditorFrame.SynEd(view.Panes[0]);
            // The inserted line uses "\r\n" endings and is stored by the save that follows.
            synEd.Buffer.Insert(synEd.Buffer.GetLineStartOffset(1), "\tnKept : INT;\r\n");
            SystemInstances.Engine.EditorManager.SaveEditor(view, true);

            // A compile stores the list's layout.
            SystemInstances.LanguageModelMgr.GenerateCode(_f.P.Application, false, false);
            Assert.NotEmpty(Layout(persistent));

            Focus(view.Panes[0]);
            // Clearing the list acts on the focused editor. The empty layout is checked after
            // SaveEditor has stored the change.
            Run(ClearList);
            SystemInstances.Engine.EditorManager.SaveEditor(view, true);
            Assert.Empty(Layout(persistent));
        }

        /// <summary>A parameter of a network protocol's block, of the given type, as the protocol's library gives it.</summary>
        class NetVarParameter : INetVarParameter
        {
            public NetVarParameter(string stType) { Type = stType; Value = "0"; }
            public string Name { get { return "nParam"; } }
            public ISignature Signature { get { return null; } }
            public string VariableName { get { return "nParam"; } }
            public string Type { get; private set; }
            public string DefaultValue { get { return "0"; } }
            public string Value { get; set; }
            public bool IsUniqueTaskId() { return false; }
        }

        [Fact]
        public void NetworkSettingsRefuseAValueBeyondTheParametersTypeAndKeepANegativeOneOfASignedType()
        {
            // WORD ranges from 0 to 65535 and INT from -32768 to 32767. 70000 is too large for
            // port, while -5 fits offset.
            NetVarParameter port = new NetVarParameter("WORD"), offset = new NetVarParameter("INT");
            // The dialog is loaded by name through reflection. Passing true makes GetType throw
            // when the type cannot be found, so the test fails early.
            Type settings = Type.GetType("PELTELOR.ElreVia.GVLEditor.NetworkProtocolSettings, PELTELOR.ElreVia.GVLEditor", true);
            using (Form dialog = (Form)Activator.CreateInstance(settings, new object[] { new INetVarParameter[] { port, offset } }))
            {
                // The dialog's private _model field gives the table model. Child 0 is the port row
                // and child 1 is the offset row.
                ITreeTableModel model = (ITreeTableModel)settings.GetField("_model", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog);
                // Column 1 of the table takes the values typed by the user.
                model.Sentinel.GetChild(0).SetValue(1, "70000");
                // The rejected value leaves port at its previous value of "0".
                Assert.Equal("0", port.Value);
                model.Sentinel.GetChild(0).SetValue(1, "1202");
                Assert.Equal("1202", port.Value);
                model.Sentinel.GetChild(1).SetValue(1, "-5");
                Assert.Equal("-5", offset.Value);
            }
        }

        /// <summary>
        /// Reads the MyPersistents property through reflection from the stored object. A compile
        /// fills it and Clear list empties it.
        /// </summary>
        private IEnumerable Layout(Guid persistent)
        {
            IObject list = _f.P.Read(persistent).Object;
            return (IEnumerable)list.GetType().GetProperty("MyPersistents").GetValue(list);
        }
    }
}
