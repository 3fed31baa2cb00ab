/*
 * Tests Auto Declare in an editor opened through an EditorFrame. Typing a body line that uses an
 * undeclared name and moving past it opens the dialog, which a timer finds and hands to each
 * test's handler. The tests then read the declaration back from the object and from the open
 * editor. LeaveBodyLine is the shared driver, and Field reads the dialogs' private controls by
 * reflection. One test turns the feature off through a machine option key, and Dispose deletes
 * that key so that no later test inherits it.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.VarDeclObject;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 148 AutoDeclare: leaving a body line that uses an undeclared name opens Auto Declare with
    /// the name and the type its use suggests; OK declares it in the POU's VAR. Smart coding's switch
    /// (read under the machine options) turns it off.
    /// </summary>
    public class Part148_AutoDeclare : IDisposable
    {
        /// <summary>
        /// Option key under the machine root; its EnableAutoDeclare value switches the dialog on or
        /// off.
        /// </summary>
        private const string SMART_CODING = "{24F0D403-55B9-41af-A07F-8C46BDAEEF8E}";
        readonly EditorFrame _f = new EditorFrame();

        public void Dispose()
        {
            // Removes the key the switch-off test writes, so each test starts from the default.
            SystemInstances.OptionStorage.GetRootKey(OptionRoot.Machine).DeleteSubKey(SMART_CODING);
            _f.Dispose();
        }

        private static T Field<T>(object o, string stName)
        {
            // Private instance fields only; for a wrong name GetField returns null and the
            // GetValue call then throws, failing the test.
            return (T)o.GetType().GetField(stName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        /// <summary>Types the line at the end of the body and leaves it; the Auto Declare dialog shown
        /// meanwhile (null where none) gets handler.</summary>
        private Form LeaveBodyLine(IEditorView view, string stLine, Action<Form> handler)
        {
            // Stays null if no dialog appeared while the line was being processed.
            Form shown = null;
            // A Windows Forms timer ticks on the UI thread whenever messages are pumped, including
            // while a dialog is up, so it can reach the dialog.
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // Matched by the type's name and by visibility; a hidden instance does not count.
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "AutoDeclareDialog" && f.Visible);
                if (dialog == null)
                    return;
                // Stopped before handler runs, so a tick during the handler's own message pumping
                // cannot take the same dialog twice.
                timer.Stop();
                shown = dialog;
                handler(dialog);
            };
            timer.Start();
            // Pane 1 is the body; pane 0 is the declaration the tests read back.
            SynEdControl body = EditorFrame.SynEd(view.Panes[1]);
            // The caret goes to the end, the line goes in with its newline, and the caret moves to
            // the new end, so the typed line has been left.
            body.CaretPosition = body.Text.Length;
            body.SelectedText = stLine + "\n";
            body.CaretPosition = body.Text.Length;
            // Pumps messages so the line is handled and any dialog shown and closed before the
            // timer is disposed.
            EditorFrame.Pump();
            timer.Dispose();
            return shown;
        }

        [Fact]
        public void LeavingALineWithAnUndeclaredName_OpensAutoDeclare_OKDeclaresItInVAR()
        {
            Guid fb = _f.P.AddPou("FB1", "FUNCTION_BLOCK FB1\nVAR\nEND_VAR\n");
            IEditorView view = _f.Open(fb);
            string stName = null, stType = null;
            // The handler records the dialog's proposal, then confirms it with OK.
            Form dialog = LeaveBodyLine(view, "counter := 5;", d =>
            {
                stName = Field<TextBox>(d, "_nameTextBox").Text;
                stType = Field<ComboBox>(d, "_typeComboBox").Text;
                Field<Button>(d, "_okButton").PerformClick();
            });
            Assert.NotNull(dialog);
            Assert.Equal("counter", stName);
            // The assignment of 5 gives INT as the proposed type.
            Assert.Equal("INT", stType);
            // Declared in the object, and shown by its open editor.
            string stDecl = ((ITextVarDeclObject)_f.P.Read(fb).Object.EmbeddedObjects.OfType<ITextVarDeclObject>().Single()).TextDocument.Text;
            // Whitespace-tolerant match: counter : INT now sits inside the previously empty VAR.
            Assert.Matches(@"VAR\s+counter\s*:\s*INT;\s*END_VAR", stDecl);
            // The open editor's declaration pane shows the same text as the object.
            Assert.Equal(stDecl, EditorFrame.Text(view.Panes[0]));
        }

        [Fact]
        public void ScopeListNamesEachScopeOnce_VAR_INPUTPickedDeclaresThere()
        {
            Guid fb = _f.P.AddPou("FB1", "FUNCTION_BLOCK FB1\nVAR\nEND_VAR\n");
            IEditorView view = _f.Open(fb);
            string[] scopes = null;
            LeaveBodyLine(view, "speed := 5;", d =>
            {
                ComboBox scope = Field<ComboBox>(d, "_scopeComboBox");
                scopes = scope.Items.Cast<string>().ToArray();
                // Picking Input puts the declaration in a VAR_INPUT section.
                scope.SelectedItem = "Input";
                Field<Button>(d, "_okButton").PerformClick();
            });
            // Each scope is listed exactly once, in this order.
            Assert.Equal(new[] { "Unknown", "Local", "Input", "Output", "InOut", "Global", "External", "Temp", "GlobalConfig", "GlobalAccess" }, scopes);
            string stDecl = ((ITextVarDeclObject)_f.P.Read(fb).Object.EmbeddedObjects.OfType<ITextVarDeclObject>().Single()).TextDocument.Text;
            Assert.Matches(@"VAR_INPUT\s+speed\s*:\s*INT;\s*END_VAR", stDecl);
        }

        [Fact]
        public void InTheGetOfOneOfTwoProperties_ItsOwnVariableIsDeclared_TheOthersAndAnUndeclaredNameAreOfferedForItsGet()
        {
            Guid fb = _f.P.AddPou("FB1", "FUNCTION_BLOCK FB1\nVAR\nEND_VAR\n");
            Guid get = Guid.Empty;
            foreach (string stProperty in new[] { "Speed", "Pos" })
            {
                // Adds property Speed, then Pos, under FB1; each has a child named Get whose
                // declaration is then set.
                Guid property = _f.P.Add(new Guid("{60a0a79c-2599-4f02-8d16-43fb48c0a702}"), fb, stProperty, Guid.Empty.ToString(), "PROPERTY " + stProperty + " : INT", LanguageObjectProject.StFactory.ToString());
                PELTELOR.ElreVia.Core.Objects.IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_f.P.Project.Handle, _f.P.Child(property, "Get"));
                // Speed's Get declares tmp, Pos's Get declares other.
                mo.Object.EmbeddedObjects.OfType<ITextVarDeclObject>().Single().TextDocument.Text = stProperty == "Speed" ? "VAR\n\ttmp : INT;\nEND_VAR\n" : "VAR\n\tother : INT;\nEND_VAR\n";
                SystemInstances.ObjectMgr.SetObject(mo, true, null);
                // Keeps only the first Get, Speed's, which is the one opened.
                get = get == Guid.Empty ? mo.ObjectGuid : get;
            }
            IEditorView view = _f.Open(get);

            // tmp is declared in this Get, so no dialog appears.
            Assert.Null(LeaveBodyLine(view, "tmp := 5;", d => Field<Button>(d, "_cancelButton").PerformClick()));
            // other belongs to Pos's Get, so in Speed's Get it counts as undeclared.
            Assert.NotNull(LeaveBodyLine(view, "other := 5;", d => Field<Button>(d, "_cancelButton").PerformClick()));

            string[] objects = null;
            Form dialog = LeaveBodyLine(view, "tmp2 := 5;", d =>
            {
                // The object list of the dialog must include Speed's Get, named with its path
                // under the Application.
                objects = Field<ComboBox>(d, "_objectComboBox").Items.Cast<object>().Select(o => o.ToString()).ToArray();
                Field<Button>(d, "_cancelButton").PerformClick();
            });
            Assert.NotNull(dialog);
            Assert.Contains(objects, o => o.StartsWith("Get [Application: FB1: Speed]"));
        }

        /// <summary>Initialization "...": a structure's member value gives "(x := 7)" (the value box's text was taken, and
        /// the box was shown over the grid: both asked whether the grid was visible, false while the dialog isn't), an
        /// alias of an enumeration (also through another alias) offers the enumeration's values (a grid of one nameless row).</summary>
        [Fact]
        public void InitializationDialogGivesAStructuresMemberValues_InheritedFirst_AnAliasOfAnEnumerationOffersItsValues()
        {
            // Passed as the first argument of Add for each data type below.
            Guid dut = new Guid("{661FEE33-9787-4975-9672-A21A5E4D3FB2}");
            // x is the member that ST_Point inherits: it comes first (it was not listed).
            _f.P.Add(dut, _f.P.Application, "ST_Base", "TYPE ST_Base :\nSTRUCT\n\tx : INT;\nEND_STRUCT\nEND_TYPE\n");
            // ST_Point extends ST_Base, so its members are x, inherited, and y.
            _f.P.Add(dut, _f.P.Application, "ST_Point", "TYPE ST_Point EXTENDS ST_Base :\nSTRUCT\n\ty : INT;\nEND_STRUCT\nEND_TYPE\n");
            _f.P.Add(dut, _f.P.Application, "E_Mode", "TYPE E_Mode :\n(Off, Run);\nEND_TYPE\n");
            // T_Mode aliases E_Mode and T_Mode2 aliases T_Mode, two levels of alias.
            _f.P.Add(dut, _f.P.Application, "T_Mode", "TYPE T_Mode : E_Mode; END_TYPE\n");
            _f.P.Add(dut, _f.P.Application, "T_Mode2", "TYPE T_Mode2 : T_Mode; END_TYPE\n");
            IEditorView view = _f.Open(_f.P.AddPou("FB1", "FUNCTION_BLOCK FB1\nVAR\nEND_VAR\n"));
            string stInit = null;
            string[] values = null;
            // Starts true, so the assertion passes only if the handler ran and saw the value box
            // hidden.
            bool bValueBoxOverTheGrid = true;
            // pt is undeclared; the handler replaces its proposed type in the dialog.
            LeaveBodyLine(view, "pt := pt;", d =>
            {
                Field<ComboBox>(d, "_typeComboBox").Text = "ST_Point";
                // The nested InitValueDialog is handled while the initialization button's click
                // runs.
                TaskEditorFrame.WithDialog("InitValueDialog", v =>
                {
                    bValueBoxOverTheGrid = Field<ComboBox>(v, "_valueComboBox").Visible;
                    // Row 0 is x, the inherited member listed first; its value goes in cell 2.
                    Field<DataGridView>(v, "_membersGrid").Rows[0].Cells[2].Value = "7";
                    Field<Button>(v, "_okButton").PerformClick();
                },
                    () => Field<Button>(d, "_initializationButton").PerformClick());
                // The initialization box now holds the structure value built from the member grid.
                stInit = Field<TextBox>(d, "_initializationTextBox").Text;
                Field<ComboBox>(d, "_typeComboBox").Text = "T_Mode2";
                // For the double alias the value list holds E_Mode's values; that dialog is closed
                // without OK.
                TaskEditorFrame.WithDialog("InitValueDialog", v => { values = Field<ComboBox>(v, "_valueComboBox").Items.Cast<string>().ToArray(); v.Close(); },
                    () => Field<Button>(d, "_initializationButton").PerformClick());
                // Cancel, so nothing is declared by this test.
                Field<Button>(d, "_cancelButton").PerformClick();
            });
            Assert.Equal("(x := 7)", stInit);
            Assert.False(bValueBoxOverTheGrid);
            Assert.Equal(new[] { "Off", "Run" }, values);
        }

        [Fact]
        public void TurnedOffInSmartCoding_LeavingTheLineOpensNothing()
        {
            // Writes false under the machine root before the editor opens; Dispose deletes the key
            // again.
            SystemInstances.OptionStorage.GetRootKey(OptionRoot.Machine).CreateSubKey(SMART_CODING)["EnableAutoDeclare"] = false;
            Guid fb = _f.P.AddPou("FB1", "FUNCTION_BLOCK FB1\nVAR\nEND_VAR\n");
            IEditorView view = _f.Open(fb);
            Form dialog = LeaveBodyLine(view, "counter := 5;", d => Field<Button>(d, "_cancelButton").PerformClick());
            Assert.Null(dialog);
            // Nothing was declared: the declaration pane does not mention counter.
            Assert.DoesNotContain("counter", EditorFrame.Text(view.Panes[0]));
        }
    }
}
