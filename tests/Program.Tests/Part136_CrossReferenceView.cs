using System;
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.STObject;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.VarDeclObject;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 136, cross reference view, with the stand-in compiler's cross reference service and the
    /// refactoring service's Rename: the uses of a name in a function block's declaration and body.
    /// </summary>
    public class Part136_CrossReferenceView : IDisposable
    {
        private static readonly Guid ViewCommand = new Guid("{5ED0375D-1278-4af6-B4C8-29BEAFF95F43}");
        private static readonly Guid BrowseCommand = new Guid("{2D499D13-AF93-43b4-AFDA-E98349935B51}");
        private static readonly Guid RenameCommand = new Guid("{3B7F1C52-8E0A-4D19-A6C4-5F2B9E8D1A73}");
        private static readonly Guid PropertyFactory = new Guid("{60a0a79c-2599-4f02-8d16-43fb48c0a702}");

        private readonly LanguageObjectProject _project = new LanguageObjectProject();
        private readonly MainFrame _frame = new MainFrame();
        private readonly Guid _fb;

        public Part136_CrossReferenceView()
        {
            SystemInstances.Engine.Frame = _frame;
            _frame.Show();
            _fb = _project.AddPou("FB", "FUNCTION_BLOCK FB\nVAR\n\tcounter : INT;\nEND_VAR\n");
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Project.Handle, _fb);
            ((ISTImplementationObject)((IPOUObject)mo.Object).Implementation).TextDocument.Text = "x := 1;\ncounter := counter + 1;";
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
        }

        public void Dispose()
        {
            SystemInstances.Engine.Frame = null;
            _frame.Dispose();
            _project.Dispose();
        }

        private static void ClickTool(Control view, string stText)
        {
            ToolStripItem item = view.Controls.OfType<Control>().SelectMany(c => c.Controls.OfType<ToolStrip>())
                .SelectMany(s => s.Items.OfType<ToolStripItem>()).Single(i => i.ToolTipText == stText);
            Assert.True(item.Enabled, stText);
            item.PerformClick();
        }

        private static System.Collections.Generic.IEnumerable<Control> Descendants(Control control)
        {
            foreach (Control child in control.Controls)
            {
                yield return child;
                foreach (Control grandChild in Descendants(child))
                    yield return grandChild;
            }
        }

        /// <summary>The text editor of the declaration or body (by its start) in the editor in front.</summary>
        private SynEdControl Editor(string stStart)
        {
            return Descendants(_frame.EditorViewInFront.Control).OfType<SynEdControl>().Single(e => e.Text.StartsWith(stStart));
        }

        private string[] Selections()
        {
            return new[] { Editor("FUNCTION_BLOCK").SelectedText, Editor("x := 1;").SelectedText };
        }

        [Fact]
        public void CrossReferencesListReadsAndWrites_BrowseWalksThem_RenameChangesDeclarationAndBody()
        {
            ICommand view = SystemInstances.Engine.CommandManager.GetCommand(ViewCommand);
            view.ExecuteBatch(view.CreateBatchArguments());
            Control crossRefView = _frame.ActiveView.Control;
            crossRefView.GetType().GetMethod("ShowCrossReferences").Invoke(crossRefView, new object[] { "counter", _project.Read(_fb) });

            // The listing goes into the message view: each use with its object and position, then the count.
            ClickTool(crossRefView, "Put into message view");
            IMessageCategory category = SystemInstances.MessageStorage.Categories.Single(c => c.Text == "Cross References");
            IMessage[] messages = SystemInstances.MessageStorage.GetMessages(category);
            IMessage[] uses = messages.Where(m => m.ObjectGuid == _fb).ToArray();
            Assert.Equal(3, uses.Length);
            Assert.Equal(new[] { "Declaration", "Write", "Read" }, uses.Select(m => m.Text.Split(' ')[2]));
            // The view's Access and Type columns: the declaration's row and a use's give the variable's data type.
            ITreeTableNode root = ((TreeTableView)crossRefView.GetType().GetField("_treeTableView", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(crossRefView)).Model.Sentinel;
            Assert.Equal(new[] { "Declaration", "INT", "Write", "INT" }, new[] { 0, 1 }.SelectMany(i => new[] { root.GetChild(i).GetValue(2), root.GetChild(i).GetValue(3) }));
            Assert.Equal(new short[] { 1, 0, 11 }, uses.Select(m =>
            {
                long nLine;
                short nOffset;
                PositionHelper.SplitPosition(m.Position, out nLine, out nOffset);
                return nOffset;
            }));
            Assert.Equal("3 reference(s) of 'counter' found", messages.Last().Text);

            // The toolbar's buttons show their text beside their image.
            ToolStripItem next = crossRefView.Controls.OfType<Control>().SelectMany(c => c.Controls.OfType<ToolStrip>())
                .SelectMany(s => s.Items.OfType<ToolStripItem>()).Single(i => i.ToolTipText == "Next");
            Assert.Equal("Next", next.Text);
            Assert.Equal(ToolStripItemDisplayStyle.ImageAndText, next.DisplayStyle);
            // Next and Previous show each use in an editor of its object in turn: the declaration, then the body.
            ClickTool(crossRefView, "Next");
            Assert.Equal(new[] { "counter", "" }, Selections());
            Assert.Equal(Editor("FUNCTION_BLOCK").Buffer.GetLineStartOffset(2) + 1, Editor("FUNCTION_BLOCK").CaretPosition);
            ClickTool(crossRefView, "Next");
            Assert.Equal(new[] { "", "counter" }, Selections());
            Assert.Equal(Editor("x := 1;").Buffer.GetLineStartOffset(1), Editor("x := 1;").CaretPosition);
            ClickTool(crossRefView, "Next");
            Assert.Equal(Editor("x := 1;").Buffer.GetLineStartOffset(1) + 11, Editor("x := 1;").CaretPosition);
            ClickTool(crossRefView, "Previous");
            Assert.Equal(Editor("x := 1;").Buffer.GetLineStartOffset(1), Editor("x := 1;").CaretPosition);

            SystemInstances.Engine.CommandManager.GetCommand(RenameCommand).ExecuteBatch(new[] { "counter", "total" });
            IPOUObject pou = (IPOUObject)_project.Read(_fb).Object;
            Assert.Equal("FUNCTION_BLOCK FB\nVAR\n\ttotal : INT;\nEND_VAR\n", ((ITextVarDeclObject)pou.Interface).TextDocument.Text);
            Assert.Equal("x := 1;\ntotal := total + 1;", ((ISTImplementationObject)pou.Implementation).TextDocument.Text);
        }

        /// <summary>Browsing a name in PLC_PRG where it is a member used through an instance (fb1.counter) gives the row the
        /// member's type and scope (they were empty: the function block declaring it was not looked at, nor fb1's type),
        /// also where the view's history holds the name already (the program ended in a stack overflow).</summary>
        [Fact]
        public void BrowsingAMemberUsedThroughAnInstanceGivesItsTypeAndScope_AlsoForANameOfTheHistory()
        {
            Guid prg = _project.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\tfb1 : FB;\nEND_VAR\n");
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Project.Handle, prg);
            ((ISTImplementationObject)((IPOUObject)mo.Object).Implementation).TextDocument.Text = "fb1.counter := 2;";
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            ICommand view = SystemInstances.Engine.CommandManager.GetCommand(ViewCommand);
            view.ExecuteBatch(view.CreateBatchArguments());
            Control crossRefView = _frame.ActiveView.Control;
            System.Reflection.MethodInfo show = crossRefView.GetType().GetMethod("ShowCrossReferences");
            foreach (string st in new[] { "counter", "x" })
            {
                show.Invoke(crossRefView, new object[] { st, _project.Read(_fb) });
                ClickTool(crossRefView, "Show");
            }
            show.Invoke(crossRefView, new object[] { "counter", _project.Read(_fb) });
            show.Invoke(crossRefView, new object[] { "x", _project.Read(_fb) });
            show.Invoke(crossRefView, new object[] { "counter", _project.Read(prg) });
            ITreeTableNode root = ((TreeTableView)crossRefView.GetType().GetField("_treeTableView", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(crossRefView)).Model.Sentinel;
            Assert.Equal(new[] { "Write INT FB" }, System.Linq.Enumerable.Range(0, root.ChildCount).Select(i => string.Join(" ", new[] { 2, 3, 4 }.Select(c => root.GetChild(i).GetValue(c)))));
        }

        /// <summary>The view's list filled while an editor is in front shows its column headers once the view is in front
        /// (they were blank until Show), and Browse Cross References brings the open view to the front (it stayed behind).</summary>
        [Fact]
        public void AListFilledBehindAnEditorShowsItsHeaders_AndBrowseBringsTheOpenViewToTheFront()
        {
            ICommand view = SystemInstances.Engine.CommandManager.GetCommand(ViewCommand);
            view.ExecuteBatch(view.CreateBatchArguments());
            IView crossRefView = _frame.ActiveView;
            EditorFrame.Pump();
            IEditorView editor = _frame.OpenEditorView(SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Project.Handle, _fb), Guid.Empty, null);
            crossRefView.GetType().GetMethod("ShowCrossReferences").Invoke(crossRefView, new object[] { "counter", _project.Read(_fb) });
            EditorFrame.Pump();
            _frame.ActiveView = crossRefView;
            EditorFrame.Pump();
            // The header's top shows on screen (a blank one shows the list's background there).
            ListView list = Descendants(crossRefView.Control).OfType<ListView>().Single();
            using (System.Drawing.Bitmap shot = new System.Drawing.Bitmap(list.Width, 8))
            {
                using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(shot))
                    g.CopyFromScreen(list.PointToScreen(System.Drawing.Point.Empty), System.Drawing.Point.Empty, shot.Size);
                Assert.NotEqual(list.BackColor.ToArgb(), shot.GetPixel(list.Width - 10, 4).ToArgb());
            }

            _frame.ActiveView = editor;
            Editor("x := 1;").CaretPosition = 9;
            ICommand browse = SystemInstances.Engine.CommandManager.GetCommand(BrowseCommand);
            browse.ExecuteBatch(browse.CreateBatchArguments());
            Assert.Same(crossRefView, _frame.ActiveView);
        }

        /// <summary>Browse Cross References (and Rename) with the caret right after a name take that name (they took the character
        /// after it too: 'counter;' was found nowhere, and Rename said "'counter;' is no declared identifier.").</summary>
        [Fact]
        public void BrowseTakesTheNameThatTheCaretStandsRightAfter()
        {
            ICommand view = SystemInstances.Engine.CommandManager.GetCommand(ViewCommand);
            view.ExecuteBatch(view.CreateBatchArguments());
            Control crossRefView = _frame.ActiveView.Control;
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Project.Handle, _fb);
            ((ISTImplementationObject)((IPOUObject)mo.Object).Implementation).TextDocument.Text = "x := counter;";
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            _frame.ActiveView = _frame.OpenEditorView(SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Project.Handle, _fb), Guid.Empty, null);
            Editor("x := ").CaretPosition = "x := counter".Length;
            ICommand browse = SystemInstances.Engine.CommandManager.GetCommand(BrowseCommand);
            browse.ExecuteBatch(browse.CreateBatchArguments());
            ITreeTableNode root = ((TreeTableView)crossRefView.GetType().GetField("_treeTableView", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(crossRefView)).Model.Sentinel;
            Assert.Equal(new[] { "counter", "counter" }, System.Linq.Enumerable.Range(0, root.ChildCount).Select(i => root.GetChild(i).GetValue(1)));
        }

        /// <summary>Also a comment with a comment nested in it and a string with a quote written as $' or $" (the name after the inner
        /// comment or the $' was renamed).</summary>
        [Fact]
        public void RenameLeavesCommentsStringsAndLongerNamesAlone()
        {
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Project.Handle, _fb);
            ((ISTImplementationObject)((IPOUObject)mo.Object).Implementation).TextDocument.Text = "counter2 := COUNTER; (* counter (* x *) counter *) s := 'counter$'counter'; w := \"$\"counter\";";
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            SystemInstances.Engine.CommandManager.GetCommand(RenameCommand).ExecuteBatch(new[] { "counter", "total" });
            IPOUObject pou = (IPOUObject)_project.Read(_fb).Object;
            Assert.Equal("counter2 := total; (* counter (* x *) counter *) s := 'counter$'counter'; w := \"$\"counter\";", ((ISTImplementationObject)pou.Implementation).TextDocument.Text);
        }

        [Fact]
        public void RenameOfALocalLeavesAMemberOfTheSameName()
        {
            Guid prg = _project.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\tspeed : INT;\n\tm : FB;\nEND_VAR\n");
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Project.Handle, prg);
            ((ISTImplementationObject)((IPOUObject)mo.Object).Implementation).TextDocument.Text = "m.Speed := speed;";
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            SystemInstances.Engine.CommandManager.GetCommand(RenameCommand).ExecuteBatch(new[] { "speed", "velocity", prg.ToString() });
            IPOUObject pou = (IPOUObject)_project.Read(prg).Object;
            Assert.Equal("m.Speed := velocity;", ((ISTImplementationObject)pou.Implementation).TextDocument.Text);
            Assert.Contains("\tvelocity : INT;", ((ITextVarDeclObject)pou.Interface).TextDocument.Text);
        }

        /// <summary>Rename renames a member written through THIS^ in a method of the block and through SUPER^ in a block
        /// extending it (both were left: the name before '.' was taken as the qualifier, '^' none).</summary>
        [Fact]
        public void RenameRenamesAMemberAfterThisAndSuper()
        {
            Guid method = _project.Add(new Guid("{FE026DD4-7A8C-4957-8914-469AC267B966}"), _fb, "M_Start", Guid.Empty.ToString(), "METHOD M_Start : BOOL\n", LanguageObjectProject.StFactory.ToString());
            Guid fb2 = _project.AddPou("FB2", "FUNCTION_BLOCK FB2 EXTENDS FB\nVAR\nEND_VAR\n");
            foreach (Guid guid in new[] { method, fb2 })
            {
                IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Project.Handle, guid);
                ((ISTImplementationObject)((dynamic)mo.Object).Implementation).TextDocument.Text = guid == method ? "THIS^.counter := 0;" : "SUPER^.counter := 2;";
                SystemInstances.ObjectMgr.SetObject(mo, true, null);
            }
            SystemInstances.Engine.CommandManager.GetCommand(RenameCommand).ExecuteBatch(new[] { "counter", "total", _fb.ToString() });
            Assert.Equal("THIS^.total := 0;", ((ISTImplementationObject)((PELTELOR.ElreVia.MethodObject.IMethodObject)_project.Read(method).Object).Implementation).TextDocument.Text);
            Assert.Equal("SUPER^.total := 2;", ((ISTImplementationObject)((IPOUObject)_project.Read(fb2).Object).Implementation).TextDocument.Text);
        }

        /// <summary>A member that a block inherits (EXTENDS) is its base's where used after THIS^ in an action of the block or by its
        /// name alone in its body: Cross References gives both the member's type and scope, and Rename renames both (it left them),
        /// and Build takes the name in the body for the inherited member (it found it not defined).</summary>
        [Fact]
        public void AnInheritedMemberUsedAfterThisInAnActionOrByItsNameInTheBody_IsTheBasesForCrossReferencesAndRename()
        {
            int h = _project.Project.Handle;
            Guid fb2 = _project.AddPou("FB2", "FUNCTION_BLOCK FB2 EXTENDS FB\nVAR\nEND_VAR\n");
            IObjectFactory actionFactory = (IObjectFactory)PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton.CreateInstance(new Guid("{3B8E4F27-6A1D-4C59-B0E2-7D5F9A13C846}"));
            Guid action = SystemInstances.ObjectMgr.AddObject(h, fb2, Guid.NewGuid(), actionFactory.Create(), "ActSet", -1);
            foreach (Guid guid in new[] { fb2, action })
            {
                IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(h, guid);
                ((ISTImplementationObject)((dynamic)mo.Object).Implementation).TextDocument.Text = guid == fb2 ? "counter := 3;" : "THIS^.counter := 1;";
                SystemInstances.ObjectMgr.SetObject(mo, true, null);
            }
            ICommand view = SystemInstances.Engine.CommandManager.GetCommand(ViewCommand);
            view.ExecuteBatch(view.CreateBatchArguments());
            Control crossRefView = _frame.ActiveView.Control;
            crossRefView.GetType().GetMethod("ShowCrossReferences").Invoke(crossRefView, new object[] { "counter", _project.Read(fb2) });
            ITreeTableNode root = ((TreeTableView)crossRefView.GetType().GetField("_treeTableView", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(crossRefView)).Model.Sentinel;
            Assert.Equal(new[] { "Write INT FB", "Write INT FB" }, System.Linq.Enumerable.Range(0, root.ChildCount).Select(i => string.Join(" ", new[] { 2, 3, 4 }.Select(c => root.GetChild(i).GetValue(c)))));

            SystemInstances.Engine.CommandManager.GetCommand(RenameCommand).ExecuteBatch(new[] { "counter", "total", _fb.ToString() });
            Assert.Equal("total := 3;", ((ISTImplementationObject)((IPOUObject)_project.Read(fb2).Object).Implementation).TextDocument.Text);
            Assert.Equal("THIS^.total := 1;", ((ISTImplementationObject)((PELTELOR.ElreVia.ActionObject.IActionObject)_project.Read(action).Object).Implementation).TextDocument.Text);
            SystemInstances.LanguageModelMgr.Compile(_project.Application);
            Assert.Equal(new[] { "Identifier 'x' not defined" }, SystemInstances.LanguageModelMgr.GetCompilerMessages(_project.Application).Select(m => m.Text));
        }

        /// <summary>A name before ':=' or '=>' in a call's brackets is the called POU's input or output: Cross References gives it
        /// the called POU's scope, Rename of the caller's b leaves F_Add(b := 2) (it made bOk of it), and Rename of FB_T's input PT
        /// renames it in the call (it left it).</summary>
        [Fact]
        public void ANamedParameterOfACallIsTheCalledPousForCrossReferencesAndRename()
        {
            Guid add = _project.AddPou("F_Add", "FUNCTION F_Add : INT\nVAR_INPUT\n\ta : INT;\n\tb : INT;\nEND_VAR\n");
            Guid fbT = _project.AddPou("FB_T", "FUNCTION_BLOCK FB_T\nVAR_INPUT\n\tIN : BOOL;\n\tPT : INT;\nEND_VAR\nVAR_OUTPUT\n\tQ : BOOL;\nEND_VAR\n");
            Guid prg = _project.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\tb : INT;\n\tr : INT;\n\tfb : FB_T;\n\tx : BOOL;\nEND_VAR\n");
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Project.Handle, prg);
            ((ISTImplementationObject)((IPOUObject)mo.Object).Implementation).TextDocument.Text = "r := F_Add(a := 1, b := 2);\nfb(IN := TRUE, PT := 10, Q => x);";
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            ICommand view = SystemInstances.Engine.CommandManager.GetCommand(ViewCommand);
            view.ExecuteBatch(view.CreateBatchArguments());
            Control crossRefView = _frame.ActiveView.Control;
            crossRefView.GetType().GetMethod("ShowCrossReferences").Invoke(crossRefView, new object[] { "b", _project.Read(prg) });
            ITreeTableNode root = ((TreeTableView)crossRefView.GetType().GetField("_treeTableView", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(crossRefView)).Model.Sentinel;
            Assert.Equal(new[] { "PLC_PRG Declaration PLC_PRG", "PLC_PRG Write F_Add" }, System.Linq.Enumerable.Range(0, root.ChildCount).Select(i => string.Join(" ", new[] { 0, 2, 4 }.Select(c => root.GetChild(i).GetValue(c)))));

            ICommand rename = SystemInstances.Engine.CommandManager.GetCommand(RenameCommand);
            rename.ExecuteBatch(new[] { "b", "bOk", prg.ToString() });
            rename.ExecuteBatch(new[] { "PT", "Preset", fbT.ToString() });
            IPOUObject pou = (IPOUObject)_project.Read(prg).Object;
            Assert.Equal("r := F_Add(a := 1, b := 2);\nfb(IN := TRUE, Preset := 10, Q => x);", ((ISTImplementationObject)pou.Implementation).TextDocument.Text);
            Assert.Contains("\tbOk : INT;", ((ITextVarDeclObject)pou.Interface).TextDocument.Text);
        }

        /// <summary>Rename of FB_M.Meth's input a renames it in fbm.Meth(a := 1) only: FB_N's method of the same name keeps its a
        /// (the call through the instance fbn was renamed too, to the first method named Meth).</summary>
        [Fact]
        public void RenameOfAMethodsInputLeavesTheInputOfAnotherBlocksMethodOfTheSameName()
        {
            Guid methodFactory = new Guid("{FE026DD4-7A8C-4957-8914-469AC267B966}");
            Guid meth = _project.Add(methodFactory, _project.AddPou("FB_M", "FUNCTION_BLOCK FB_M\nVAR\nEND_VAR\n"), "Meth", Guid.Empty.ToString(), "METHOD Meth : BOOL\nVAR_INPUT\n\ta : INT;\n\tk : INT;\nEND_VAR\n", LanguageObjectProject.StFactory.ToString());
            _project.Add(methodFactory, _project.AddPou("FB_N", "FUNCTION_BLOCK FB_N\nVAR\nEND_VAR\n"), "Meth", Guid.Empty.ToString(), "METHOD Meth : BOOL\nVAR_INPUT\n\ta : INT;\nEND_VAR\n", LanguageObjectProject.StFactory.ToString());
            Guid prg = _project.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\tfbm : FB_M;\n\tfbn : FB_N;\nEND_VAR\n");
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Project.Handle, prg);
            ((ISTImplementationObject)((IPOUObject)mo.Object).Implementation).TextDocument.Text = "fbm.Meth(a := 1, k := 2);\nfbn.Meth(a := 3);";
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            SystemInstances.Engine.CommandManager.GetCommand(RenameCommand).ExecuteBatch(new[] { "a", "aM", meth.ToString() });
            Assert.Equal("fbm.Meth(aM := 1, k := 2);\nfbn.Meth(a := 3);", ((ISTImplementationObject)((IPOUObject)_project.Read(prg).Object).Implementation).TextDocument.Text);
        }

        /// <summary>Rename of FB_T's input PT renames it in the calls of an array's element and of a global instance, also after
        /// the list's name, in an initialiser and in the base's body call of a block extending FB_T (SUPER^(PT := 3)) (all kept PT).</summary>
        [Fact]
        public void RenameOfAnInputRenamesItInCallsOfAnArraysElementAndOfAGlobalInstance_AndInAnInitialiser()
        {
            Guid fbT = _project.AddPou("FB_T", "FUNCTION_BLOCK FB_T\nVAR_INPUT\n\tIN : BOOL;\n\tPT : INT;\nEND_VAR\n");
            IObjectFactory gvlFactory = (IObjectFactory)PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton.CreateInstance(Part109_GVLObject.GvlFactory);
            Guid gvl = SystemInstances.ObjectMgr.AddObject(_project.Project.Handle, _project.Application, Guid.NewGuid(), gvlFactory.Create(), "GVL", -1);
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Project.Handle, gvl);
            ((ITextVarDeclObject)((PELTELOR.ElreVia.GVLObject.IGVLObject)mo.Object).Interface).TextDocument.Text = "VAR_GLOBAL\n\tgfb : FB_T;\nEND_VAR\n";
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            Guid prg = _project.AddPou("P_Call", "PROGRAM P_Call\nVAR\n\tfb : FB_T;\n\tafb : ARRAY[1..2] OF FB_T;\n\tfbi : FB_T := (PT := 4);\nEND_VAR\n");
            mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Project.Handle, prg);
            ((ISTImplementationObject)((IPOUObject)mo.Object).Implementation).TextDocument.Text = "fb(PT := 10); afb[1](PT := 6); gfb(PT := 5); GVL.gfb(PT := 7);";
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            Guid fbD = _project.AddPou("FB_D", "FUNCTION_BLOCK FB_D EXTENDS FB_T\nVAR\nEND_VAR\n");
            mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Project.Handle, fbD);
            ((ISTImplementationObject)((IPOUObject)mo.Object).Implementation).TextDocument.Text = "SUPER^(PT := 3);";
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            SystemInstances.Engine.CommandManager.GetCommand(RenameCommand).ExecuteBatch(new[] { "PT", "Preset", fbT.ToString() });
            Assert.Equal("SUPER^(Preset := 3);", ((ISTImplementationObject)((IPOUObject)_project.Read(fbD).Object).Implementation).TextDocument.Text);
            IPOUObject pou = (IPOUObject)_project.Read(prg).Object;
            Assert.Equal("fb(Preset := 10); afb[1](Preset := 6); gfb(Preset := 5); GVL.gfb(Preset := 7);", ((ISTImplementationObject)pou.Implementation).TextDocument.Text);
            Assert.Contains("\tfbi : FB_T := (Preset := 4);", ((ITextVarDeclObject)pou.Interface).TextDocument.Text);
        }

        /// <summary>Rename with the caret on the a of a call's F_Add(a := 1, ...) in PLC_PRG, which declares an a of its own, renames
        /// F_Add's input (it renamed PLC_PRG's a).</summary>
        [Fact]
        public void RenameAtACallsNamedParameterRenamesTheCalledPousInput()
        {
            Guid add = _project.AddPou("F_Add", "FUNCTION F_Add : INT\nVAR_INPUT\n\ta : INT;\n\tb : INT;\nEND_VAR\n");
            Guid prg = _project.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\ta : INT;\n\tr : INT;\nEND_VAR\n");
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Project.Handle, prg);
            ((ISTImplementationObject)((IPOUObject)mo.Object).Implementation).TextDocument.Text = "r := F_Add(a := 1, b := 2);\na := r;";
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            _frame.ActiveView = _frame.OpenEditorView(SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Project.Handle, prg), Guid.Empty, null);
            Editor("r := ").CaretPosition = "r := F_Add(a".Length;
            ICommand rename = SystemInstances.Engine.CommandManager.GetCommand(RenameCommand);
            string[] arguments;
            using (Timer timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
                    if (dialog == null)
                        return;
                    timer.Stop();
                    dialog.Controls["_newNameTextBox"].Text = "aX";
                    dialog.Controls.OfType<Button>().Single(b => b.Text == "OK").PerformClick();
                };
                timer.Start();
                arguments = rename.CreateBatchArguments();
            }
            rename.ExecuteBatch(arguments);
            Assert.Equal("r := F_Add(aX := 1, b := 2);\na := r;", ((ISTImplementationObject)((IPOUObject)_project.Read(prg).Object).Implementation).TextDocument.Text);
            Assert.Contains("\taX : INT;", ((ITextVarDeclObject)((IPOUObject)_project.Read(add).Object).Interface).TextDocument.Text);
        }

        /// <summary>Rename with the caret on the T of T#1S500MS (no name) is refused and changes nothing (it renamed the variable t), and
        /// Undo of a rename chosen at a use written T gives each use its own spelling back (all read T, also t's declaration).</summary>
        [Fact]
        public void RenameAtALiteralIsRefused_AndUndoGivesEachUseItsOwnSpelling()
        {
            Guid prg = _project.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\tt : TIME;\nEND_VAR\n");
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Project.Handle, prg);
            ((ISTImplementationObject)((IPOUObject)mo.Object).Implementation).TextDocument.Text = "T := T + T#1S500MS;";
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            _frame.ActiveView = _frame.OpenEditorView(SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Project.Handle, prg), Guid.Empty, null);
            ICommand rename = SystemInstances.Engine.CommandManager.GetCommand(RenameCommand);
            Func<int, string[]> renameAt = nCaret =>
            {
                Editor("T := ").CaretPosition = nCaret;
                using (Timer timer = new Timer { Interval = 100 })
                {
                    timer.Tick += (s, e) =>
                    {
                        Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
                        if (dialog == null)
                            return;
                        timer.Stop();
                        dialog.Controls["_newNameTextBox"].Text = "tt";
                        dialog.Controls.OfType<Button>().Single(b => b.Text == "OK").PerformClick();
                    };
                    timer.Start();
                    return rename.CreateBatchArguments();
                }
            };
            Func<string> texts = () => ((ITextVarDeclObject)((IPOUObject)_project.Read(prg).Object).Interface).TextDocument.Text + ((ISTImplementationObject)((IPOUObject)_project.Read(prg).Object).Implementation).TextDocument.Text;
            string stBefore = texts();
            string[] arguments = renameAt("T := T + T".Length);
            Assert.Throws<ArgumentException>(() => rename.ExecuteBatch(arguments));
            Assert.Equal(stBefore, texts());
            rename.ExecuteBatch(renameAt("T := T".Length));
            string stRenamed = "PROGRAM PLC_PRG\nVAR\n\ttt : TIME;\nEND_VAR\ntt := tt + T#1S500MS;";
            Assert.Equal(stRenamed, texts());
            IUndoManager undo = SystemInstances.ObjectMgr.GetUndoManager(_project.Project.Handle);
            undo.Undo();
            Assert.Equal(stBefore, texts());
            undo.Redo();
            Assert.Equal(stRenamed, texts());
            undo.Undo();
            Assert.Equal(stBefore, texts());
        }

        /// <summary>A name selected up to the caret (a double-click, a drag to the right), in the body or in a declaration, renames as the
        /// caret in it does (it was refused: "'speed' is no declared identifier.": the caret's place, the selection's end, is no use's).</summary>
        [Fact]
        public void RenameOfANameSelectedUpToTheCaret()
        {
            Guid prg = _project.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\tspeed : INT;\nEND_VAR\n");
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Project.Handle, prg);
            ((ISTImplementationObject)((IPOUObject)mo.Object).Implementation).TextDocument.Text = "x := 1; speed := speed + 1;";
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            _frame.ActiveView = _frame.OpenEditorView(SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Project.Handle, prg), Guid.Empty, null);
            ICommand rename = SystemInstances.Engine.CommandManager.GetCommand(RenameCommand);
            Action<string, int, int, string> renameSelected = (stEditor, nStart, nEnd, stNew) =>
            {
                Editor(stEditor).Focus();
                Editor(stEditor).CaretPosition = nEnd;
                Editor(stEditor).SetSelection(new RangeSelection(nStart, nEnd));
                using (Timer timer = new Timer { Interval = 100 })
                {
                    timer.Tick += (s, e) =>
                    {
                        Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
                        if (dialog == null)
                            return;
                        timer.Stop();
                        dialog.Controls["_newNameTextBox"].Text = stNew;
                        dialog.Controls.OfType<Button>().Single(b => b.Text == "OK").PerformClick();
                    };
                    timer.Start();
                    rename.ExecuteBatch(rename.CreateBatchArguments());
                }
            };
            renameSelected("x := ", 8, 13, "velocity");
            renameSelected("PROGRAM", 21, 29, "v");
            IPOUObject pou = (IPOUObject)_project.Read(prg).Object;
            Assert.Equal("PROGRAM PLC_PRG\nVAR\n\tv : INT;\nEND_VAR\nx := 1; v := v + 1;", ((ITextVarDeclObject)pou.Interface).TextDocument.Text + ((ISTImplementationObject)pou.Implementation).TextDocument.Text);
        }

        /// <summary>Rename of a global variable chosen in its list: also its uses after the list's name and in an action.</summary>
        [Fact]
        public void RenameChosenInAGvlRenamesItsQualifiedUsesAndThoseInAnAction_AndBuildFindsThem()
        {
            int h = _project.Project.Handle;
            IObjectFactory gvlFactory = (IObjectFactory)PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton.CreateInstance(Part109_GVLObject.GvlFactory);
            Guid gvl = SystemInstances.ObjectMgr.AddObject(h, _project.Application, Guid.NewGuid(), gvlFactory.Create(), "GVL", -1);
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(h, gvl);
            ((ITextVarDeclObject)((PELTELOR.ElreVia.GVLObject.IGVLObject)mo.Object).Interface).TextDocument.Text = "VAR_GLOBAL\n\tgVelocity : INT;\nEND_VAR\n";
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            Guid prg = _project.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\nEND_VAR\n");
            mo = SystemInstances.ObjectMgr.GetObjectToModify(h, prg);
            ((ISTImplementationObject)((IPOUObject)mo.Object).Implementation).TextDocument.Text = "GVL.gVelocity := 5;";
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            IObjectFactory actionFactory = (IObjectFactory)PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton.CreateInstance(new Guid("{3B8E4F27-6A1D-4C59-B0E2-7D5F9A13C846}"));
            Guid action = SystemInstances.ObjectMgr.AddObject(h, _fb, Guid.NewGuid(), actionFactory.Create(), "ActClear", -1);
            mo = SystemInstances.ObjectMgr.GetObjectToModify(h, action);
            ((ISTImplementationObject)((PELTELOR.ElreVia.ActionObject.IActionObject)mo.Object).Implementation).TextDocument.Text = "gVelocity := 0;";
            SystemInstances.ObjectMgr.SetObject(mo, true, null);

            SystemInstances.Engine.CommandManager.GetCommand(RenameCommand).ExecuteBatch(new[] { "gVelocity", "gSpeed", gvl.ToString() });

            Assert.Equal("GVL.gSpeed := 5;", ((ISTImplementationObject)((IPOUObject)_project.Read(prg).Object).Implementation).TextDocument.Text);
            Assert.Equal("gSpeed := 0;", ((ISTImplementationObject)((PELTELOR.ElreVia.ActionObject.IActionObject)_project.Read(action).Object).Implementation).TextDocument.Text);
            SystemInstances.LanguageModelMgr.Compile(_project.Application);
            // Only FB's own body names an undeclared x.
            Assert.Equal(new[] { "Identifier 'x' not defined" }, SystemInstances.LanguageModelMgr.GetCompilerMessages(_project.Application).Select(m => m.Text));
        }

        /// <summary>Rename refuses a keyword or an undeclared word (it made IF into XX), shows in a context menu only over the
        /// editor in front (the tree's showed it), and Undo of the project takes a rename back.</summary>
        [Fact]
        public void RenameRefusesAKeyword_ShowsInTheEditorsContextMenuOnly_AndUndoTakesItBack()
        {
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Project.Handle, _fb);
            ((ISTImplementationObject)((IPOUObject)mo.Object).Implementation).TextDocument.Text = "IF counter > 0 THEN x := 1; END_IF";
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            IStandardCommand rename = (IStandardCommand)SystemInstances.Engine.CommandManager.GetCommand(RenameCommand);
            Assert.False(rename.IsVisible(true));
            _frame.OpenEditorView(SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Project.Handle, _fb), Guid.Empty, null);
            Assert.True(rename.IsVisible(true));

            Assert.Throws<ArgumentException>(() => rename.ExecuteBatch(new[] { "IF", "XX", _fb.ToString() }));
            Assert.Throws<ArgumentException>(() => rename.ExecuteBatch(new[] { "x", "y" }));
            Assert.Throws<ArgumentException>(() => rename.ExecuteBatch(new[] { "counter", "END_IF" }));
            rename.ExecuteBatch(new[] { "counter", "total" });
            Assert.Equal("IF total > 0 THEN x := 1; END_IF", ((ISTImplementationObject)((IPOUObject)_project.Read(_fb).Object).Implementation).TextDocument.Text);
            SystemInstances.ObjectMgr.GetUndoManager(_project.Project.Handle).Undo();
            IPOUObject pou = (IPOUObject)_project.Read(_fb).Object;
            Assert.Equal("IF counter > 0 THEN x := 1; END_IF", ((ISTImplementationObject)pou.Implementation).TextDocument.Text);
            Assert.Contains("\tcounter : INT;", ((ITextVarDeclObject)pou.Interface).TextDocument.Text);
        }

        /// <summary>Rename of a POU chosen at its call (it was refused: "'F_Add' is no declared identifier."), and the rename of a
        /// block's object as the tree and a script do it (its uses kept the old name), rename its calls, its instances and EXTENDS,
        /// each in one undo step.</summary>
        [Fact]
        public void RenameOfAPouAtItsCallOrOfItsObjectRenamesItsUses_InOneUndoStep()
        {
            int h = _project.Project.Handle;
            Guid add = _project.AddPou("F_Add", "FUNCTION F_Add : INT\nVAR_INPUT\n\ta : INT;\nEND_VAR\n");
            Guid fb2 = _project.AddPou("FB2", "FUNCTION_BLOCK FB2 EXTENDS FB\nVAR\nEND_VAR\n");
            Guid dut = _project.Add(new Guid("{661FEE33-9787-4975-9672-A21A5E4D3FB2}"), _project.Application, "ST_H", "TYPE ST_H :\nSTRUCT\n\tf : FB;\nEND_STRUCT\nEND_TYPE\n");
            Guid prg = _project.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\tx : INT;\n\tfb1 : FB;\nEND_VAR\n");
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(h, prg);
            ((ISTImplementationObject)((IPOUObject)mo.Object).Implementation).TextDocument.Text = "x := F_Add(a := 1);\nfb1();";
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            Func<Guid, string> body = g => ((ISTImplementationObject)((IPOUObject)_project.Read(g).Object).Implementation).TextDocument.Text;
            Func<Guid, string> declaration = g => ((ITextVarDeclObject)((dynamic)_project.Read(g).Object).Interface).TextDocument.Text;

            SystemInstances.Engine.CommandManager.GetCommand(RenameCommand).ExecuteBatch(new[] { "F_Add", "F_Sum", prg.ToString() });
            Assert.Equal("F_Sum", SystemInstances.ObjectMgr.GetMetaObjectStub(h, add).Name);
            Assert.Equal("x := F_Sum(a := 1);\nfb1();", body(prg));
            SystemInstances.ObjectMgr.RenameObject(h, _fb, "FB_X");
            Assert.Equal(new[] { "FUNCTION_BLOCK FB2 EXTENDS FB_X\nVAR\nEND_VAR\n", "PROGRAM PLC_PRG\nVAR\n\tx : INT;\n\tfb1 : FB_X;\nEND_VAR\n", "TYPE ST_H :\nSTRUCT\n\tf : FB_X;\nEND_STRUCT\nEND_TYPE\n" },
                new[] { declaration(fb2), declaration(prg), declaration(dut) });

            IUndoManager undo = SystemInstances.ObjectMgr.GetUndoManager(h);
            undo.Undo();
            Assert.Equal(new[] { "FUNCTION_BLOCK FB2 EXTENDS FB\nVAR\nEND_VAR\n", "PROGRAM PLC_PRG\nVAR\n\tx : INT;\n\tfb1 : FB;\nEND_VAR\n", "TYPE ST_H :\nSTRUCT\n\tf : FB;\nEND_STRUCT\nEND_TYPE\n" },
                new[] { declaration(fb2), declaration(prg), declaration(dut) });
            Assert.Equal("x := F_Sum(a := 1);\nfb1();", body(prg));
            undo.Undo();
            Assert.Equal("F_Add", SystemInstances.ObjectMgr.GetMetaObjectStub(h, add).Name);
            Assert.Equal("x := F_Add(a := 1);\nfb1();", body(prg));
        }

        /// <summary>The rename of a function's object renames its calls in initialisers, a POU's and a GVL's (they kept F_Add).</summary>
        [Fact]
        public void RenameOfAPousObjectRenamesItsCallsInInitialisers()
        {
            int h = _project.Project.Handle;
            Guid add = _project.AddPou("F_Add", "FUNCTION F_Add : INT\nVAR_INPUT\n\ta : INT;\nEND_VAR\n");
            Guid prg = _project.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\tv : INT := F_Add(a := 9);\nEND_VAR\n");
            IObjectFactory gvlFactory = (IObjectFactory)PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton.CreateInstance(Part109_GVLObject.GvlFactory);
            Guid gvl = SystemInstances.ObjectMgr.AddObject(h, _project.Application, Guid.NewGuid(), gvlFactory.Create(), "GVL", -1);
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(h, gvl);
            ((ITextVarDeclObject)((PELTELOR.ElreVia.GVLObject.IGVLObject)mo.Object).Interface).TextDocument.Text = "VAR_GLOBAL\n\tg : INT := F_Add(a := 4);\nEND_VAR\n";
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            SystemInstances.ObjectMgr.RenameObject(h, add, "F_Sum");
            Assert.Equal(new[] { "PROGRAM PLC_PRG\nVAR\n\tv : INT := F_Sum(a := 9);\nEND_VAR\n", "VAR_GLOBAL\n\tg : INT := F_Sum(a := 4);\nEND_VAR\n" },
                new[] { ((ITextVarDeclObject)((IPOUObject)_project.Read(prg).Object).Interface).TextDocument.Text, ((ITextVarDeclObject)((PELTELOR.ElreVia.GVLObject.IGVLObject)_project.Read(gvl).Object).Interface).TextDocument.Text });
        }

        /// <summary>Rename at an interface's name and the rename of its object rename IMPLEMENTS, also after another interface, and the variables
        /// of its type (Rename said "'I_X' is no declared identifier.", and the object's rename left them; IMPLEMENTS I_A, I_X kept I_X).</summary>
        [Fact]
        public void RenameOfAnInterfaceAtItsNameOrOfItsObjectRenamesImplementsAndItsVariables()
        {
            Guid itf = _project.Add(new Guid("{BA500454-239A-4e1c-91E7-B63C8126B31B}"), _project.Application, "I_X", Guid.Empty.ToString(), "INTERFACE I_X\n");
            Guid fbI = _project.AddPou("FB_I", "FUNCTION_BLOCK FB_I IMPLEMENTS I_A, I_X\nVAR\nEND_VAR\n");
            Guid prg = _project.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\tix : I_X;\nEND_VAR\n");
            Func<string[]> declarations = () => new[] { itf, fbI, prg }.Select(g => (string)((ITextVarDeclObject)((dynamic)_project.Read(g).Object).Interface).TextDocument.Text).ToArray();
            SystemInstances.Engine.CommandManager.GetCommand(RenameCommand).ExecuteBatch(new[] { "I_X", "I_Y", prg.ToString() });
            Assert.Equal(new[] { "INTERFACE I_Y\n", "FUNCTION_BLOCK FB_I IMPLEMENTS I_A, I_Y\nVAR\nEND_VAR\n", "PROGRAM PLC_PRG\nVAR\n\tix : I_Y;\nEND_VAR\n" }, declarations());
            SystemInstances.ObjectMgr.RenameObject(_project.Project.Handle, itf, "I_Z");
            Assert.Equal(new[] { "INTERFACE I_Z\n", "FUNCTION_BLOCK FB_I IMPLEMENTS I_A, I_Z\nVAR\nEND_VAR\n", "PROGRAM PLC_PRG\nVAR\n\tix : I_Z;\nEND_VAR\n" }, declarations());
        }

        /// <summary>The rename of an action's object, and Rename at its call, rename its calls through an instance and by its name alone in its block, not those of
        /// another block's action of the same name, in one undo step (they kept Act; Rename at fb1.Act said "'Act' is no declared identifier.").</summary>
        [Fact]
        public void RenameOfAnActionsObjectRenamesItsCalls()
        {
            int h = _project.Project.Handle;
            IObjectFactory actionFactory = (IObjectFactory)PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton.CreateInstance(new Guid("{3B8E4F27-6A1D-4C59-B0E2-7D5F9A13C846}"));
            Guid fbN = _project.AddPou("FB_N", "FUNCTION_BLOCK FB_N\nVAR\nEND_VAR\n");
            SystemInstances.ObjectMgr.AddObject(h, fbN, Guid.NewGuid(), actionFactory.Create(), "Act", -1);
            Guid act = SystemInstances.ObjectMgr.AddObject(h, _fb, Guid.NewGuid(), actionFactory.Create(), "Act", -1);
            Guid prg = _project.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\tfb1 : FB;\n\tfbn : FB_N;\nEND_VAR\n");
            foreach (Guid guid in new[] { prg, _fb })
            {
                IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(h, guid);
                ((ISTImplementationObject)((IPOUObject)mo.Object).Implementation).TextDocument.Text = guid == prg ? "fb1.Act(); fbn.Act();" : "Act();";
                SystemInstances.ObjectMgr.SetObject(mo, true, null);
            }
            Func<string[]> bodies = () => new[] { prg, _fb }.Select(g => ((ISTImplementationObject)((IPOUObject)_project.Read(g).Object).Implementation).TextDocument.Text).ToArray();
            SystemInstances.ObjectMgr.RenameObject(h, act, "Act2");
            Assert.Equal(new[] { "fb1.Act2(); fbn.Act();", "Act2();" }, bodies());
            SystemInstances.ObjectMgr.GetUndoManager(h).Undo();
            Assert.Equal(new[] { "fb1.Act(); fbn.Act();", "Act();" }, bodies());
            SystemInstances.Engine.CommandManager.GetCommand(RenameCommand).ExecuteBatch(new[] { "Act", "Act3", prg.ToString() });
            Assert.Equal(new[] { "Act3", "fb1.Act3(); fbn.Act();", "Act3();" }, new[] { SystemInstances.ObjectMgr.GetMetaObjectStub(h, act).Name }.Concat(bodies()));
        }

        /// <summary>The rename of a property's object (as the tree and a script do it) and Rename at its use rename its PROPERTY line and its uses through an
        /// instance, not another block's property of the same name, in one undo step (they kept Prop).</summary>
        [Fact]
        public void RenameOfAPropertysObjectRenamesItsDeclarationAndUses()
        {
            int h = _project.Project.Handle;
            Guid prop = _project.Add(PropertyFactory, _fb, "Prop", Guid.Empty.ToString(), "PROPERTY Prop : INT", LanguageObjectProject.StFactory.ToString());
            _project.Add(PropertyFactory, _project.AddPou("FB_N", "FUNCTION_BLOCK FB_N\nVAR\nEND_VAR\n"), "Prop", Guid.Empty.ToString(), "PROPERTY Prop : INT", LanguageObjectProject.StFactory.ToString());
            Guid prg = _project.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\tfby : FB;\n\tfbn : FB_N;\n\tx : INT;\nEND_VAR\n");
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(h, prg);
            ((ISTImplementationObject)((IPOUObject)mo.Object).Implementation).TextDocument.Text = "x := fby.Prop; fby.Prop := 2; fbn.Prop := x;";
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            Func<string[]> texts = () => new[] { SystemInstances.ObjectMgr.GetMetaObjectStub(h, prop).Name, ((ITextVarDeclObject)((PELTELOR.ElreVia.PropertyObject.IPropertyObject)_project.Read(prop).Object).Interface).TextDocument.Text,
                ((ISTImplementationObject)((IPOUObject)_project.Read(prg).Object).Implementation).TextDocument.Text };
            SystemInstances.ObjectMgr.RenameObject(h, prop, "Prop2");
            Assert.Equal(new[] { "Prop2", "PROPERTY Prop2 : INT", "x := fby.Prop2; fby.Prop2 := 2; fbn.Prop := x;" }, texts());
            SystemInstances.ObjectMgr.GetUndoManager(h).Undo();
            Assert.Equal(new[] { "Prop", "PROPERTY Prop : INT", "x := fby.Prop; fby.Prop := 2; fbn.Prop := x;" }, texts());
            SystemInstances.Engine.CommandManager.GetCommand(RenameCommand).ExecuteBatch(new[] { "Prop", "Prop3", prg.ToString() });
            Assert.Equal(new[] { "Prop3", "PROPERTY Prop3 : INT", "x := fby.Prop3; fby.Prop3 := 2; fbn.Prop := x;" }, texts());
        }

        /// <summary>Rename at a property's use (fb.Speed) renames the property, its line and uses, not its block's variable speed; that one's rename leaves
        /// fb.Speed (both took the variable for the property).</summary>
        [Fact]
        public void RenameAtAPropertysUseRenamesThePropertyNotAVariableOfItsBlock()
        {
            int h = _project.Project.Handle;
            Guid fbA = _project.AddPou("FB_A", "FUNCTION_BLOCK FB_A\nVAR\n\tspeed : INT;\nEND_VAR\n");
            Guid prop = _project.Add(PropertyFactory, fbA, "Speed", Guid.Empty.ToString(), "PROPERTY Speed : INT", LanguageObjectProject.StFactory.ToString());
            Guid prg = _project.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\tfb : FB_A;\n\tx : INT;\nEND_VAR\n");
            Guid[] bodies = { fbA, prg, _project.Child(prop, "Get") };
            foreach (Guid g in bodies)
            {
                IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(h, g);
                ((ISTImplementationObject)((dynamic)mo.Object).Implementation).TextDocument.Text = new[] { "speed := speed + 1;", "x := fb.Speed; fb.Speed := x;", "Speed := 5;" }[Array.IndexOf(bodies, g)];
                SystemInstances.ObjectMgr.SetObject(mo, true, null);
            }
            Func<string> texts = () => SystemInstances.ObjectMgr.GetMetaObjectStub(h, prop).Name + "|" + ((ITextVarDeclObject)((dynamic)_project.Read(prop).Object).Interface).TextDocument.Text
                + string.Concat(bodies.Select(g => "|" + ((ISTImplementationObject)((dynamic)_project.Read(g).Object).Implementation).TextDocument.Text));
            ICommand rename = SystemInstances.Engine.CommandManager.GetCommand(RenameCommand);
            rename.ExecuteBatch(new[] { "Speed", "Velo", prg.ToString() });
            Assert.Equal("Velo|PROPERTY Velo : INT|speed := speed + 1;|x := fb.Velo; fb.Velo := x;|Velo := 5;", texts());
            SystemInstances.ObjectMgr.GetUndoManager(h).Undo();
            rename.ExecuteBatch(new[] { "speed", "spd", fbA.ToString() });
            Assert.Equal("Speed|PROPERTY Speed : INT|spd := spd + 1;|x := fb.Speed; fb.Speed := x;|Speed := 5;", texts());
        }

        [Fact]
        public void RenameChosenInAPouRenamesItsVariableOnly_AndRefusesANameThatIsNoIdentifier()
        {
            Guid fb2 = _project.AddPou("FB2", "FUNCTION_BLOCK FB2\nVAR\nEND_VAR\n");
            Guid property = _project.Add(PropertyFactory, fb2, "Counter", Guid.Empty.ToString(), "PROPERTY Counter : INT", LanguageObjectProject.StFactory.ToString());
            Guid prg = _project.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\tcounter : INT;\n\tsum : INT;\nEND_VAR\n");
            ICommand rename = SystemInstances.Engine.CommandManager.GetCommand(RenameCommand);
            Assert.Throws<ArgumentException>(() => rename.ExecuteBatch(new[] { "counter", "1bad", _fb.ToString() }));
            Assert.Throws<ArgumentException>(() => rename.ExecuteBatch(new[] { "counter", "sum", prg.ToString() }));

            rename.ExecuteBatch(new[] { "counter", "total", _fb.ToString() });
            IPOUObject pou = (IPOUObject)_project.Read(_fb).Object;
            Assert.Equal("x := 1;\ntotal := total + 1;", ((ISTImplementationObject)pou.Implementation).TextDocument.Text);
            Assert.Contains("\tcounter : INT;", ((ITextVarDeclObject)((IPOUObject)_project.Read(prg).Object).Interface).TextDocument.Text);
            Assert.Contains("PROPERTY Counter", ((ITextVarDeclObject)((PELTELOR.ElreVia.PropertyObject.IPropertyObject)_project.Read(property).Object).Interface).TextDocument.Text);
        }

        /// <summary>A typed literal gives no name: Rename of d leaves D#2024-01-01 (it made dd#2024-01-01 of it), and Cross References
        /// of t and of ff list no T of T#2S or T#1S500MS and no FF of 16#FF (they listed them as reads).</summary>
        [Fact]
        public void ATypedLiteralIsNoUseOfANameForRenameAndCrossReferences()
        {
            Guid prg = _project.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\td : INT;\n\tdVal : DATE;\n\tt : TIME := T#2S;\n\tff : WORD;\nEND_VAR\n");
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Project.Handle, prg);
            ((ISTImplementationObject)((IPOUObject)mo.Object).Implementation).TextDocument.Text = "d := d + 1; dVal := D#2024-01-01;\nt := T#1S500MS; ff := 16#FF;";
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            SystemInstances.Engine.CommandManager.GetCommand(RenameCommand).ExecuteBatch(new[] { "d", "dd", prg.ToString() });
            Assert.Equal("dd := dd + 1; dVal := D#2024-01-01;\nt := T#1S500MS; ff := 16#FF;", ((ISTImplementationObject)((IPOUObject)_project.Read(prg).Object).Implementation).TextDocument.Text);

            ICommand view = SystemInstances.Engine.CommandManager.GetCommand(ViewCommand);
            view.ExecuteBatch(view.CreateBatchArguments());
            Control crossRefView = _frame.ActiveView.Control;
            ITreeTableNode root = ((TreeTableView)crossRefView.GetType().GetField("_treeTableView", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(crossRefView)).Model.Sentinel;
            foreach (string st in new[] { "t", "ff" })
            {
                crossRefView.GetType().GetMethod("ShowCrossReferences").Invoke(crossRefView, new object[] { st, _project.Read(prg) });
                Assert.Equal(new[] { "Declaration", "Write" }, System.Linq.Enumerable.Range(0, root.ChildCount).Select(i => root.GetChild(i).GetValue(2)));
            }
        }

        /// <summary>Browse Cross References with the caret in a variable named add (an IL operator's word) lists its uses (the view
        /// kept its name box empty: the word alone was scanned as the operator ADD), not the call of the operator ADD (listed as a read).</summary>
        [Fact]
        public void BrowseListsAVariableNamedAsAnIlOperator()
        {
            ICommand view = SystemInstances.Engine.CommandManager.GetCommand(ViewCommand);
            view.ExecuteBatch(view.CreateBatchArguments());
            Control crossRefView = _frame.ActiveView.Control;
            Guid prg = _project.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\tadd : INT;\n\tx : INT;\nEND_VAR\n");
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Project.Handle, prg);
            ((ISTImplementationObject)((IPOUObject)mo.Object).Implementation).TextDocument.Text = "x := ADD(x, add);";
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            _frame.ActiveView = _frame.OpenEditorView(SystemInstances.ObjectMgr.GetMetaObjectStub(_project.Project.Handle, prg), Guid.Empty, null);
            Editor("x := ").CaretPosition = "x := ADD(x, ad".Length;
            ICommand browse = SystemInstances.Engine.CommandManager.GetCommand(BrowseCommand);
            browse.ExecuteBatch(browse.CreateBatchArguments());
            ITreeTableNode root = ((TreeTableView)crossRefView.GetType().GetField("_treeTableView", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(crossRefView)).Model.Sentinel;
            Assert.Equal(new[] { "add Declaration", "add Read" }, System.Linq.Enumerable.Range(0, root.ChildCount).Select(i => root.GetChild(i).GetValue(1) + " " + root.GetChild(i).GetValue(2)));
        }

        /// <summary>Rename of a structure's member, chosen in its DUT or at p.a in PLC_PRG, renames the member and its uses after a
        /// variable of the type; a global variable a stays (Rename refused: "'a' is no declared identifier.").</summary>
        [Fact]
        public void RenameOfAStructureMemberRenamesItAndItsUsesThroughAVariableOfTheType()
        {
            int h = _project.Project.Handle;
            Guid dut = _project.Add(new Guid("{661FEE33-9787-4975-9672-A21A5E4D3FB2}"), _project.Application, "ST_P", "TYPE ST_P :\nSTRUCT\n\ta : INT;\nEND_STRUCT\nEND_TYPE\n");
            IObjectFactory gvlFactory = (IObjectFactory)PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton.CreateInstance(Part109_GVLObject.GvlFactory);
            Guid gvl = SystemInstances.ObjectMgr.AddObject(h, _project.Application, Guid.NewGuid(), gvlFactory.Create(), "GVL", -1);
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(h, gvl);
            ((ITextVarDeclObject)((PELTELOR.ElreVia.GVLObject.IGVLObject)mo.Object).Interface).TextDocument.Text = "VAR_GLOBAL\n\ta : INT;\nEND_VAR\n";
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            Guid prg = _project.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\tp : ST_P;\n\tx : INT;\nEND_VAR\n");
            mo = SystemInstances.ObjectMgr.GetObjectToModify(h, prg);
            ((ISTImplementationObject)((IPOUObject)mo.Object).Implementation).TextDocument.Text = "x := p.a + a;";
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            ICommand rename = SystemInstances.Engine.CommandManager.GetCommand(RenameCommand);
            rename.ExecuteBatch(new[] { "a", "aa", dut.ToString() });
            Assert.Equal("x := p.aa + a;", ((ISTImplementationObject)((IPOUObject)_project.Read(prg).Object).Implementation).TextDocument.Text);
            rename.ExecuteBatch(new[] { "aa", "ab", prg.ToString() });
            Assert.Equal("x := p.ab + a;", ((ISTImplementationObject)((IPOUObject)_project.Read(prg).Object).Implementation).TextDocument.Text);
            Assert.Equal("TYPE ST_P :\nSTRUCT\n\tab : INT;\nEND_STRUCT\nEND_TYPE\n", ((ITextVarDeclObject)((PELTELOR.ElreVia.DUTObject.IDUTObject)_project.Read(dut).Object).Interface).TextDocument.Text);
            Assert.Contains("\ta : INT;", ((ITextVarDeclObject)((PELTELOR.ElreVia.GVLObject.IGVLObject)_project.Read(gvl).Object).Interface).TextDocument.Text);
        }

        /// <summary>Rename of a structure's member renames its uses after a path (p.q.a, arr[1].q.a, pp^.q.a, arr[i[1]].q.a: it was left), and of a method's input
        /// its calls after one (afbm[1].Meth, p.q.fb.Meth), not those of another block's method (they kept a, and afbn[2].Meth got aM).</summary>
        [Fact]
        public void RenameOfAMemberOrAMethodsInputRenamesItsUsesAfterAPath()
        {
            Guid methodFactory = new Guid("{FE026DD4-7A8C-4957-8914-469AC267B966}"), dutFactory = new Guid("{661FEE33-9787-4975-9672-A21A5E4D3FB2}");
            Guid meth = _project.Add(methodFactory, _project.AddPou("FB_M", "FUNCTION_BLOCK FB_M\nVAR\nEND_VAR\n"), "Meth", Guid.Empty.ToString(), "METHOD Meth : BOOL\nVAR_INPUT\n\ta : INT;\nEND_VAR\n", LanguageObjectProject.StFactory.ToString());
            _project.Add(methodFactory, _project.AddPou("FB_N", "FUNCTION_BLOCK FB_N\nVAR\nEND_VAR\n"), "Meth", Guid.Empty.ToString(), "METHOD Meth : BOOL\nVAR_INPUT\n\ta : INT;\nEND_VAR\n", LanguageObjectProject.StFactory.ToString());
            Guid dut = _project.Add(dutFactory, _project.Application, "ST_Q", "TYPE ST_Q :\nSTRUCT\n\ta : INT;\n\tfb : FB_M;\nEND_STRUCT\nEND_TYPE\n");
            _project.Add(dutFactory, _project.Application, "ST_P", "TYPE ST_P :\nSTRUCT\n\tq : ST_Q;\nEND_STRUCT\nEND_TYPE\n");
            Guid prg = _project.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\tp : ST_P;\n\tarr : ARRAY[1..2] OF ST_P;\n\tpp : POINTER TO ST_P;\n\tafbm : ARRAY[1..2] OF FB_M;\n\tafbn : ARRAY[1..2] OF FB_N;\n\tb : BOOL;\n\ti : ARRAY[1..2] OF INT;\nEND_VAR\n");
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Project.Handle, prg);
            ((ISTImplementationObject)((IPOUObject)mo.Object).Implementation).TextDocument.Text = "p.q.a := arr[1].q.a + pp^.q.a + arr[i[1]].q.a;\nb := afbm[1].Meth(a := 1) AND afbn[2].Meth(a := 2) AND p.q.fb.Meth(a := 3);";
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            ICommand rename = SystemInstances.Engine.CommandManager.GetCommand(RenameCommand);
            rename.ExecuteBatch(new[] { "a", "aa", dut.ToString() });
            rename.ExecuteBatch(new[] { "a", "aM", meth.ToString() });
            Assert.Equal("p.q.aa := arr[1].q.aa + pp^.q.aa + arr[i[1]].q.aa;\nb := afbm[1].Meth(aM := 1) AND afbn[2].Meth(a := 2) AND p.q.fb.Meth(aM := 3);",
                ((ISTImplementationObject)((IPOUObject)_project.Read(prg).Object).Implementation).TextDocument.Text);
        }

        /// <summary>The rename of a method's object (as the tree and a script do it) and Rename at its call rename its calls through
        /// an instance and after THIS^ and its result in its body, not those of another block's method of the same name, in one undo step (the calls kept Meth,
        /// and Rename at a call said "'Meth' is no declared identifier.").</summary>
        [Fact]
        public void RenameOfAMethodsObjectOrAtItsCallRenamesItsCalls_InOneUndoStep()
        {
            int h = _project.Project.Handle;
            Guid methodFactory = new Guid("{FE026DD4-7A8C-4957-8914-469AC267B966}");
            Guid fbM = _project.AddPou("FB_M", "FUNCTION_BLOCK FB_M\nVAR\nEND_VAR\n");
            Guid meth = _project.Add(methodFactory, fbM, "Meth", Guid.Empty.ToString(), "METHOD Meth : BOOL\nVAR_INPUT\n\ta : INT;\nEND_VAR\n", LanguageObjectProject.StFactory.ToString());
            _project.Add(methodFactory, _project.AddPou("FB_N", "FUNCTION_BLOCK FB_N\nVAR\nEND_VAR\n"), "Meth", Guid.Empty.ToString(), "METHOD Meth : BOOL\nVAR_INPUT\n\ta : INT;\nEND_VAR\n", LanguageObjectProject.StFactory.ToString());
            Guid prg = _project.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\tfbm : FB_M;\n\tfbn : FB_N;\nEND_VAR\n");
            foreach (Guid guid in new[] { prg, fbM, meth })
            {
                IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(h, guid);
                ((ISTImplementationObject)((dynamic)mo.Object).Implementation).TextDocument.Text = guid == prg ? "fbm.Meth(a := 1); fbn.Meth(a := 2);" : guid == fbM ? "THIS^.Meth();" : "Meth := TRUE;";
                SystemInstances.ObjectMgr.SetObject(mo, true, null);
            }
            Func<Guid, string> body = g => ((ISTImplementationObject)((dynamic)_project.Read(g).Object).Implementation).TextDocument.Text;

            SystemInstances.ObjectMgr.RenameObject(h, meth, "Meth2");
            Assert.Equal(new[] { "fbm.Meth2(a := 1); fbn.Meth(a := 2);", "THIS^.Meth2();", "Meth2 := TRUE;" }, new[] { body(prg), body(fbM), body(meth) });
            SystemInstances.ObjectMgr.GetUndoManager(h).Undo();
            Assert.Equal(new[] { "Meth", "fbm.Meth(a := 1); fbn.Meth(a := 2);", "THIS^.Meth();", "Meth := TRUE;" }, new[] { SystemInstances.ObjectMgr.GetMetaObjectStub(h, meth).Name, body(prg), body(fbM), body(meth) });
            SystemInstances.Engine.CommandManager.GetCommand(RenameCommand).ExecuteBatch(new[] { "Meth", "Meth3", prg.ToString() });
            Assert.Equal(new[] { "Meth3", "fbm.Meth3(a := 1); fbn.Meth(a := 2);", "THIS^.Meth3();", "Meth3 := TRUE;" }, new[] { SystemInstances.ObjectMgr.GetMetaObjectStub(h, meth).Name, body(prg), body(fbM), body(meth) });
        }

        /// <summary>Rename of a structure's member renames its use after THIS^ and a variable of the block in a method (THIS^.p.a kept a),
        /// and after SUPER^ and a variable of the base in a block extending it (SUPER^.p.a kept a).</summary>
        [Fact]
        public void RenameOfAStructureMemberRenamesItsUseAfterThisOrSuperAndAVariableOfTheBlock()
        {
            Guid dut = _project.Add(new Guid("{661FEE33-9787-4975-9672-A21A5E4D3FB2}"), _project.Application, "ST_P", "TYPE ST_P :\nSTRUCT\n\ta : INT;\nEND_STRUCT\nEND_TYPE\n");
            Guid meth = _project.Add(new Guid("{FE026DD4-7A8C-4957-8914-469AC267B966}"), _project.AddPou("FB_M", "FUNCTION_BLOCK FB_M\nVAR\n\tp : ST_P;\nEND_VAR\n"), "Meth", Guid.Empty.ToString(), "METHOD Meth : BOOL\nVAR\nEND_VAR\n", LanguageObjectProject.StFactory.ToString());
            Guid fbX = _project.AddPou("FB_X", "FUNCTION_BLOCK FB_X EXTENDS FB_M\nVAR\nEND_VAR\n");
            foreach (Guid guid in new[] { meth, fbX })
            {
                IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Project.Handle, guid);
                ((ISTImplementationObject)((dynamic)mo.Object).Implementation).TextDocument.Text = guid == meth ? "THIS^.p.a := 1;" : "SUPER^.p.a := 2;";
                SystemInstances.ObjectMgr.SetObject(mo, true, null);
            }
            SystemInstances.Engine.CommandManager.GetCommand(RenameCommand).ExecuteBatch(new[] { "a", "aa", dut.ToString() });
            Assert.Equal("THIS^.p.aa := 1;", ((ISTImplementationObject)((PELTELOR.ElreVia.MethodObject.IMethodObject)_project.Read(meth).Object).Implementation).TextDocument.Text);
            Assert.Equal("SUPER^.p.aa := 2;", ((ISTImplementationObject)((IPOUObject)_project.Read(fbX).Object).Implementation).TextDocument.Text);
        }

        /// <summary>A call of a method by its name alone, in its block's body, in another of its methods or in a block extending it, is
        /// the block's method: Rename of its input renames the call's (it went to FB_N's Meth, met first), the rename of FB_N's Meth
        /// leaves the calls (it renamed them), and Rename at such a call renames the method and its calls (it was refused).</summary>
        [Fact]
        public void ACallOfAMethodByItsNameAloneIsItsBlocksMethodForRename()
        {
            int h = _project.Project.Handle;
            Guid methodFactory = new Guid("{FE026DD4-7A8C-4957-8914-469AC267B966}");
            Guid methN = _project.Add(methodFactory, _project.AddPou("FB_N", "FUNCTION_BLOCK FB_N\nVAR\nEND_VAR\n"), "Meth", Guid.Empty.ToString(), "METHOD Meth : BOOL\nVAR_INPUT\n\ta : INT;\nEND_VAR\n", LanguageObjectProject.StFactory.ToString());
            Guid fbM = _project.AddPou("FB_M", "FUNCTION_BLOCK FB_M\nVAR\nEND_VAR\n");
            Guid meth = _project.Add(methodFactory, fbM, "Meth", Guid.Empty.ToString(), "METHOD Meth : BOOL\nVAR_INPUT\n\ta : INT;\nEND_VAR\n", LanguageObjectProject.StFactory.ToString());
            Guid other = _project.Add(methodFactory, fbM, "Other", Guid.Empty.ToString(), "METHOD Other : BOOL\nVAR\nEND_VAR\n", LanguageObjectProject.StFactory.ToString());
            Guid fbX = _project.AddPou("FB_X", "FUNCTION_BLOCK FB_X EXTENDS FB_M\nVAR\nEND_VAR\n");
            foreach (Guid guid in new[] { fbM, other, fbX })
            {
                IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(h, guid);
                ((ISTImplementationObject)((dynamic)mo.Object).Implementation).TextDocument.Text = guid == fbM ? "Meth(a := 1);" : guid == other ? "Other := Meth(a := 2);" : "Meth();";
                SystemInstances.ObjectMgr.SetObject(mo, true, null);
            }
            Func<string[]> bodies = () => new[] { fbM, other, fbX }.Select(g => (string)((ISTImplementationObject)((dynamic)_project.Read(g).Object).Implementation).TextDocument.Text).ToArray();
            ICommand rename = SystemInstances.Engine.CommandManager.GetCommand(RenameCommand);
            rename.ExecuteBatch(new[] { "a", "aM", meth.ToString() });
            Assert.Equal(new[] { "Meth(aM := 1);", "Other := Meth(aM := 2);", "Meth();" }, bodies());
            SystemInstances.ObjectMgr.RenameObject(h, methN, "MethN");
            Assert.Equal(new[] { "Meth(aM := 1);", "Other := Meth(aM := 2);", "Meth();" }, bodies());
            rename.ExecuteBatch(new[] { "Meth", "Meth2", fbM.ToString() });
            Assert.Equal(new[] { "Meth2(aM := 1);", "Other := Meth2(aM := 2);", "Meth2();" }, bodies());
        }

        /// <summary>A DUT's name as a type is the DUT's where a variable of the block has that name too: the DUT's rename renames the type
        /// (p : ST_P was left), the variable's rename leaves it (it gave p : vP).</summary>
        [Fact]
        public void ADutsNameAsATypeIsTheDutsBesideAVariableOfThatName()
        {
            int h = _project.Project.Handle;
            Guid dut = _project.Add(new Guid("{661FEE33-9787-4975-9672-A21A5E4D3FB2}"), _project.Application, "ST_P", "TYPE ST_P :\nSTRUCT\n\ta : INT;\nEND_STRUCT\nEND_TYPE\n");
            Guid prg = _project.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\tST_P : INT;\n\tp : ST_P;\nEND_VAR\n");
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(h, prg);
            ((ISTImplementationObject)((IPOUObject)mo.Object).Implementation).TextDocument.Text = "ST_P := p.a;";
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            Func<string> text = () => ((ITextVarDeclObject)((IPOUObject)_project.Read(prg).Object).Interface).TextDocument.Text + ((ISTImplementationObject)((IPOUObject)_project.Read(prg).Object).Implementation).TextDocument.Text;
            SystemInstances.ObjectMgr.RenameObject(h, dut, "ST_R");
            Assert.Equal("PROGRAM PLC_PRG\nVAR\n\tST_P : INT;\n\tp : ST_R;\nEND_VAR\nST_P := p.a;", text());
            SystemInstances.ObjectMgr.GetUndoManager(h).Undo();
            SystemInstances.Engine.CommandManager.GetCommand(RenameCommand).ExecuteBatch(new[] { "ST_P", "vP", prg.ToString() });
            Assert.Equal("PROGRAM PLC_PRG\nVAR\n\tvP : INT;\n\tp : ST_P;\nEND_VAR\nvP := p.a;", text());
        }

        /// <summary>Rename of a DUT at its name in a declaration, and the rename of its object, rename the variables' types (Rename said
        /// "'ST_P' is no declared identifier.", and p : ST_P stayed after the object's rename).</summary>
        [Fact]
        public void RenameOfADutAtItsNameOrOfItsObjectRenamesTheDeclarationsOfItsType()
        {
            int h = _project.Project.Handle;
            Guid dut = _project.Add(new Guid("{661FEE33-9787-4975-9672-A21A5E4D3FB2}"), _project.Application, "ST_P", "TYPE ST_P :\nSTRUCT\n\ta : INT;\nEND_STRUCT\nEND_TYPE\n");
            Guid prg = _project.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\tp : ST_P;\n\tarr : ARRAY[1..2] OF ST_P;\nEND_VAR\n");
            Func<string> declaration = () => ((ITextVarDeclObject)((IPOUObject)_project.Read(prg).Object).Interface).TextDocument.Text;
            SystemInstances.Engine.CommandManager.GetCommand(RenameCommand).ExecuteBatch(new[] { "ST_P", "ST_Q", prg.ToString() });
            Assert.Equal(new[] { "ST_Q", "PROGRAM PLC_PRG\nVAR\n\tp : ST_Q;\n\tarr : ARRAY[1..2] OF ST_Q;\nEND_VAR\n" }, new[] { SystemInstances.ObjectMgr.GetMetaObjectStub(h, dut).Name, declaration() });
            SystemInstances.ObjectMgr.RenameObject(h, dut, "ST_R");
            Assert.Equal("PROGRAM PLC_PRG\nVAR\n\tp : ST_R;\n\tarr : ARRAY[1..2] OF ST_R;\nEND_VAR\n", declaration());
            Assert.StartsWith("TYPE ST_R :", ((ITextVarDeclObject)((PELTELOR.ElreVia.DUTObject.IDUTObject)_project.Read(dut).Object).Interface).TextDocument.Text);
        }

        /// <summary>Rename of a variable named as an enumeration's value leaves the value after its type (E_Col#Red became E_Col#Rot).</summary>
        [Fact]
        public void RenameOfAVariableNamedAsAnEnumerationsValueLeavesTheValueAfterItsType()
        {
            _project.Add(new Guid("{661FEE33-9787-4975-9672-A21A5E4D3FB2}"), _project.Application, "E_Col", "TYPE E_Col :\n(\n\tRed,\n\tGreen\n);\nEND_TYPE\n");
            Guid prg = _project.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\tc : E_Col;\n\tRed : INT;\nEND_VAR\n");
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Project.Handle, prg);
            ((ISTImplementationObject)((IPOUObject)mo.Object).Implementation).TextDocument.Text = "c := E_Col#Red; Red := 1;";
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            SystemInstances.Engine.CommandManager.GetCommand(RenameCommand).ExecuteBatch(new[] { "Red", "Rot", prg.ToString() });
            Assert.Equal("c := E_Col#Red; Rot := 1;", ((ISTImplementationObject)((IPOUObject)_project.Read(prg).Object).Implementation).TextDocument.Text);
        }
}
}
