/*
 * Opens POU editors in an EditorFrame, runs the Input Assistant command and works its dialog.
 * RunAndPick starts a WinForms timer before ExecuteBatch and reads the collected names after the
 * call returns, so all the work on the dialog happens in the timer's ticks. There, the dialog's
 * private controls are set through reflection: a tab, the structured view check box, a category
 * and an item. Then OK is pressed, or the dialog is closed. The tests then read the editor's text
 * to see where the picked name went in relative to the caret.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.InputAssistant;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 080 InputAssistant: the Input Assistant command on a function block's body opens the dialog
    /// with the POU's variables, the declaration's with the standard types; the pick goes in at the caret.
    /// </summary>
    public class Part080_InputAssistant : IDisposable
    {
        private static readonly Guid GUID_INPUTASSISTANT = new Guid("{1C74F00C-6A9B-47b9-99BE-E74B1D767545}");
        /// <summary>
        /// Each test gets its own editor frame, which Dispose releases.
        /// </summary>
        readonly EditorFrame _f = new EditorFrame();

        public void Dispose()
        {
            _f.Dispose();
        }

        private static T Field<T>(object o, string stName)
        {
            // Reads a private instance field. An unknown name makes GetField return null, and the
            // GetValue call then throws.
            return (T)o.GetType().GetField(stName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        private static object Prop(object o, string stName)
        {
            return o.GetType().GetProperty(stName).GetValue(o, null);
        }

        private static string ItemName(TreeTableView view, TreeTableViewNode node)
        {
            // The item sits behind the view's model node, in its Item property.
            return ((IInputAssistantItem)Prop(view.GetModelNode(node), "Item")).Name;
        }

        /// <summary>Runs the command on the focused pane; while its dialog is open, selects the item of the
        /// category and presses OK (after the action on the dialog, where given). The names of the category's items are
        /// given back.</summary>
        private string[] RunAndPick(SynEdControl synEd, string stCategory, string stItem, Action<Form> act = null)
        {
            // For up to five seconds, keeps activating the frame and focusing the editor until it
            // holds focus. The Enabled assert that follows expects the command to be available for
            // that pane.
            Stopwatch watch = Stopwatch.StartNew();
            while (!synEd.ContainsFocus && watch.ElapsedMilliseconds < 5000)
            {
                _f.Frame.Activate();
                synEd.Focus();
                EditorFrame.Pump();
            }
            Assert.True(((IStandardCommand)SystemInstances.Engine.CommandManager.GetCommand(GUID_INPUTASSISTANT)).Enabled);
            string[] names = null;
            // A WinForms timer ticks on the UI thread, so it can reach the dialog while the
            // command runs.
            Timer timer = new Timer { Interval = 300 };
            timer.Tick += (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "InputAssistantDialog");
                // Until the dialog is open, the tick returns and the timer keeps running.
                if (dialog == null)
                    return;
                // Stopped first, so no later tick enters the handler again while it pumps messages
                // with DoEvents.
                timer.Stop();
                try
                {
                    Field<TabControl>(dialog, "_tabControl").SelectedIndex = 1;
                    Field<CheckBox>(dialog, "_structuredViewCheckBox").Checked = false;
                    TreeTableView categories = Field<TreeTableView>(dialog, "_categoryView");
                    // Selects only the node whose category name matches and deselects the others.
                    foreach (TreeTableViewNode node in categories.Nodes)
                        node.Selected = ((IInputAssistantCategory)Prop(categories.GetModelNode(node), "Category")).Name == stCategory;
                    Application.DoEvents();
                    TreeTableView items = Field<TreeTableView>(dialog, "_itemsView");
                    // The names are collected before the optional action and the pick, so they
                    // list the chosen category as first shown.
                    names = items.Nodes.Select(n => ItemName(items, n)).ToArray();
                    TreeTableViewNode pick = items.Nodes.FirstOrDefault(n => ItemName(items, n) == stItem);
                    // Runs after the names are read and before the pick. The text search test uses
                    // it to switch tabs and read another view.
                    act?.Invoke(dialog);
                    if (pick != null)
                    {
                        pick.Selected = true;
                        Application.DoEvents();
                        Field<Button>(dialog, "_okButton").PerformClick();
                    }
                    else
                        dialog.Close();
                }
                catch (Exception)
                {
                    // Closes the dialog so the command's call can return, then rethrows the
                    // failure.
                    dialog.Close();
                    throw;
                }
            };
            timer.Start();
            SystemInstances.Engine.CommandManager.GetCommand(GUID_INPUTASSISTANT).ExecuteBatch(new string[0]);
            timer.Dispose();
            // Null when the dialog never appeared.
            return names;
        }

        [Fact]
        public void AnActionsBodyListsItsProgramsVariables()
        {
            Guid prg = _f.P.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\tcount : INT;\nEND_VAR\n");
            // Action factory made by its id. The action is added under the program, so its body
            // sees PLC_PRG's variables.
            PELTELOR.ElreVia.Core.Objects.IObjectFactory factory = (PELTELOR.ElreVia.Core.Objects.IObjectFactory)PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton.CreateInstance(new Guid("{3B8E4F27-6A1D-4C59-B0E2-7D5F9A13C846}"));
            Guid action = SystemInstances.ObjectMgr.AddObject(_f.P.Project.Handle, prg, Guid.NewGuid(), factory.Create(), "Act", -1);
            IEditorView view = _f.Open(action);

            Assert.Contains("count", RunAndPick(EditorFrame.SynEd(view.Panes[0]), "Variables", "count"));
            Assert.StartsWith("count", EditorFrame.Text(view.Panes[0]));
        }

        [Fact]
        public void TheBodyListsTheVariables_TheDeclarationTheStandardTypes_AndThePickGoesInAtTheCaret()
        {
            Guid fb = _f.P.AddPou("FB1", "FUNCTION_BLOCK FB1\nVAR\n\tcounter : INT;\nEND_VAR\n");
            PELTELOR.ElreVia.Core.Objects.IObjectFactory factory = (PELTELOR.ElreVia.Core.Objects.IObjectFactory)PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton.CreateInstance(Part109_GVLObject.GvlFactory);
            Guid gvl = SystemInstances.ObjectMgr.AddObject(_f.P.Project.Handle, _f.P.Application, Guid.NewGuid(), factory.Create(), "GVL_Main", -1);
            factory.ObjectCreated(_f.P.Project.Handle, gvl);
            PELTELOR.ElreVia.Core.Objects.IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_f.P.Project.Handle, gvl);
            mo.Object.EmbeddedObjects.OfType<PELTELOR.ElreVia.VarDeclObject.ITextVarDeclObject>().Single().TextDocument.Text = "VAR_GLOBAL\n\tgTotal : INT;\nEND_VAR\n";
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
            IEditorView view = _f.Open(fb);
            SynEdControl body = EditorFrame.SynEd(view.Panes[1]);
            // The caret goes back to 0 after typing, so the pick lands before " := 1;", which
            // gives "counter := 1;".
            EditorFrame.Type(view.Panes[1], " := 1;");
            body.CaretPosition = 0;

            string[] variables = RunAndPick(body, "Variables", "counter");
            Assert.Contains("counter", variables);
            Assert.StartsWith("counter := 1;", EditorFrame.Text(view.Panes[1]));
            // a global of the application's GVL
            body.CaretPosition = "counter := ".Length;
            Assert.Contains("GVL_Main.gTotal", RunAndPick(body, "Variables", "GVL_Main.gTotal"));
            Assert.StartsWith("counter := GVL_Main.gTotal1;", EditorFrame.Text(view.Panes[1]));

            SynEdControl declaration = EditorFrame.SynEd(view.Panes[0]);
            // Caret at the start of INT. BOOL is inserted before it, which gives "BOOLINT".
            declaration.CaretPosition = declaration.Text.IndexOf("INT;");
            string[] types = RunAndPick(declaration, "Standard Types", "BOOL");
            Assert.Contains("INT", types);
            Assert.Contains("counter : BOOLINT;", EditorFrame.Text(view.Panes[0]));
        }

        /// <summary>Text search: the Category column of a found entry names its category as the Categories tab does (it
        /// repeated the entry's name).</summary>
        [Fact]
        public void TextSearchShowsTheCategoryOfAFoundEntry()
        {
            Guid prg = _f.P.AddPou("PLC_PRG", "PROGRAM PLC_PRG\nVAR\n\trRatio : REAL;\nEND_VAR\n");
            string[] row = null;
            // With no item name, the dialog is closed after the action has read the text search
            // row.
            RunAndPick(EditorFrame.SynEd(_f.Open(prg).Panes[1]), "Variables", null, dialog =>
            {
                Field<TabControl>(dialog, "_tabControl").SelectedIndex = 0;
                Field<TextBox>(dialog, "_findWhatTextBox").Text = "rRatio";
                TreeTableView found = Field<TreeTableView>(dialog, "_textSearchView");
                // Reads the string shown in columns 0 and 1 of the first found row, through the
                // model's column renderers.
                row = new[] { 0, 1 }.Select(i => found.Model.GetColumnRenderer(i).GetStringRepresentation(found.Nodes[0], i)).ToArray();
            });
            Assert.Equal(new[] { "rRatio", "Variables" }, row);
        }
    }
}
