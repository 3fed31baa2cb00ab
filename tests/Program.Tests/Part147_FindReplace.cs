/*
 * Tests Find and Replace through a real main frame. The constructor puts a MessageRecorder in
 * place of the engine's message service, shows a MainFrame, and creates a function block FB whose
 * declaration and ST body both contain counter. Each test opens the Find or Replace view by
 * running its command, fills in controls found by name and clicks buttons. It then checks the
 * editor selection, the find-result messages in the message storage, or the object's texts read
 * back from the project. Dispose restores the original message service and detaches the frame
 * before disposing it and the project, so the engine is left as it was found.
 */
using System;
using System.Diagnostics;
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
using PELTELOR.ElreVia.VarDeclObject;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 147, find and replace: the Find and Replace commands open their views in the frame; Find All
    /// and Replace All there search the objects of the scope (the entire project) and list each place in
    /// the find results of the message storage.
    /// </summary>
    public class Part147_FindReplace : IDisposable
    {
        /// <summary>
        /// Command ids looked up through the engine's command manager, by OpenView and by the tests
        /// directly.
        /// </summary>
        private static readonly Guid FindCommand = new Guid("{6E684418-BFB4-4ff0-AB89-385AA724BB03}");
        private static readonly Guid ReplaceCommand = new Guid("{1B03871F-4700-48c4-904F-ADCAA4A5BC6D}");
        private static readonly Guid ViewMessagesCommand = new Guid("{AC4E98FE-8FF9-4055-8002-93A451800bac}");
        private static readonly Guid GoToSourcePositionCommand = new Guid("{15D4C1AB-A1F4-44f4-BB71-A46B8B7355DB}");

        private readonly LanguageObjectProject _project = new LanguageObjectProject();
        private readonly MainFrame _frame = new MainFrame();
        /// <summary>
        /// Collects informational messages, such as the notice that a search wrapped, so tests can
        /// assert on them instead of having them shown.
        /// </summary>
        private readonly MessageRecorder _messages = new MessageRecorder();
        /// <summary>
        /// Kept so Dispose can give the engine its own message service back.
        /// </summary>
        private readonly IMessageService _originalMessages;
        /// <summary>
        /// The function block that every test searches.
        /// </summary>
        private readonly Guid _fb;

        public Part147_FindReplace()
        {
            // Read before the swap, because afterwards the engine holds the recorder.
            _originalMessages = SystemInstances.Engine.MessageService;
            ((IEngine2)SystemInstances.Engine).SetMessageService(_messages);
            SystemInstances.Engine.Frame = _frame;
            _frame.Show();
            // In the declaration, counter sits on line index 2 after one tab, so its column offset
            // is 1.
            _fb = _project.AddPou("FB", "FUNCTION_BLOCK FB\nVAR\n\tcounter : INT;\nEND_VAR\n");
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_project.Project.Handle, _fb);
            ((ISTImplementationObject)((IPOUObject)mo.Object).Implementation).TextDocument.Text = "x := 1;\ncounter := counter + 1;";
            // The body has counter twice on its second line, at offsets 0 and 11 of "counter :=
            // counter + 1;", the positions the tests expect.
            SystemInstances.ObjectMgr.SetObject(mo, true, null);
        }

        public void Dispose()
        {
            ((IEngine2)SystemInstances.Engine).SetMessageService(_originalMessages);
            // The frame is detached from the engine before it is disposed, then the project goes.
            SystemInstances.Engine.Frame = null;
            _frame.Dispose();
            _project.Dispose();
        }

        /// <summary>Runs the command as the menu does; its view is the one in front.</summary>
        private Control OpenView(Guid command)
        {
            ICommand cmd = SystemInstances.Engine.CommandManager.GetCommand(command);
            cmd.ExecuteBatch(cmd.CreateBatchArguments());
            // Relies on the command having brought its view to the front; otherwise this returns
            // another view's control.
            return _frame.ActiveView.Control;
        }

        private static void Type(Control view, string stName, string stText)
        {
            // Controls.Find searches all descendants; Single fails the test unless exactly one
            // control has that name.
            view.Controls.Find(stName, true).Single().Text = stText;
        }

        private static void Click(Control view, string stName)
        {
            Button button = (Button)view.Controls.Find(stName, true).Single();
            // Enabled is asserted first because PerformClick does nothing on a disabled button,
            // which would let the test go on silently.
            Assert.True(button.Enabled, stName);
            button.PerformClick();
        }

        private static IMessage[] Results(string stSearch)
        {
            // Picks the one category whose text starts with the search description, e.g. "Find
            // 'counter'"; categories without text are skipped, and Single fails if two categories
            // share the prefix.
            IMessageCategory category = SystemInstances.MessageStorage.Categories.Single(c => c.Text != null && c.Text.StartsWith(stSearch));
            return SystemInstances.MessageStorage.GetMessages(category);
        }

        private string Declaration()
        {
            // Read from the project rather than from the editor, so this shows what was committed.
            return ((ITextVarDeclObject)((IPOUObject)_project.Read(_fb).Object).Interface).TextDocument.Text;
        }

        private string Body()
        {
            return ((ISTImplementationObject)((IPOUObject)_project.Read(_fb).Object).Implementation).TextDocument.Text;
        }

        private static System.Collections.Generic.IEnumerable<Control> Descendants(Control control)
        {
            // Depth first, each control before its own children, produced lazily through yield.
            foreach (Control child in control.Controls)
            {
                yield return child;
                foreach (Control grandChild in Descendants(child))
                    yield return grandChild;
            }
        }

        /// <summary>Clicks the button of the view, brought to the front first as a click on its page does.</summary>
        private void ClickInFront(IView view, string stName)
        {
            _frame.ActiveView = view;
            Click(view.Control, stName);
        }

        [Fact]
        public void FindNextSelectsEachPlaceInTheEditor_AndTellsWhenItIsBackAtTheStart()
        {
            OpenView(FindCommand);
            IView find = _frame.ActiveView;
            Type(find.Control, "_findWhatComboBox", "counter");
            ClickInFront(find, "_findNextButton");
            // The editor Find Next opened holds two SynEd controls, one for the declaration and
            // one for the body, told apart by their first text.
            SynEdControl[] editors = Descendants(_frame.EditorViewInFront.Control).OfType<SynEdControl>().ToArray();
            SynEdControl declaration = editors.Single(e => e.Text.StartsWith("FUNCTION_BLOCK"));
            SynEdControl body = editors.Single(e => e.Text.StartsWith("x := 1;"));
            Assert.Equal("counter", declaration.SelectedText);
            Assert.Equal(declaration.Buffer.GetLineStartOffset(2) + 1, declaration.CaretPosition);

            // The second click leaves the declaration for the body's first counter, at column 0 of
            // its second line.
            ClickInFront(find, "_findNextButton");
            Assert.Equal("counter", body.SelectedText);
            Assert.Equal(body.Buffer.GetLineStartOffset(1), body.CaretPosition);
            ClickInFront(find, "_findNextButton");
            // The third click reaches the second counter, at offset 11 of the same line.
            Assert.Equal(body.Buffer.GetLineStartOffset(1) + 11, body.CaretPosition);
            Assert.Empty(_messages.Informations);
            // A fourth click finds nothing after the last place, wraps, and reports that once
            // through the message service.
            ClickInFront(find, "_findNextButton");
            Assert.Equal(new[] { "The search has reached its starting point." }, _messages.Informations);
        }

        [Fact]
        public void FindAllListsDeclarationAndBody_ReplaceAllReplacesThem()
        {
            Control find = OpenView(FindCommand);
            Type(find, "_findWhatComboBox", "counter");
            Click(find, "_findAllButton");
            IMessage[] results = Results("Find 'counter'");
            // The category's text names the scope, Entire project.
            Assert.Equal("FindResults1MessageCategory", SystemInstances.MessageStorage.Categories.Single(c => c.Text == "Find 'counter' (Entire project)").GetType().Name);
            // Filtering by FB leaves exactly the three places; the summary line at the end is
            // checked separately.
            IMessage[] places = results.Where(m => m.ObjectGuid == _fb).ToArray();
            Assert.Equal(new[] { "\tcounter : INT;", "counter := counter + 1;", "counter := counter + 1;" }, places.Select(m => m.Text));
            // PositionOffset is not on IMessage and is read by reflection; the values are the
            // match columns: 1 after the tab, then 0 and 11.
            Assert.Equal(new short[] { 1, 0, 11 }, places.Select(m => (short)m.GetType().GetProperty("PositionOffset").GetValue(m)));
            Assert.Equal("3 occurrence(s) found in 1 of 1 object(s) searched", results.Last().Text);

            Control replace = OpenView(ReplaceCommand);
            // Replace opens with the last searched text already filled in.
            Assert.Equal("counter", replace.Controls.Find("_findWhatComboBox", true).Single().Text);
            Type(replace, "_replaceWithComboBox", "count");
            Click(replace, "_replaceAllButton");
            // Replace All lists each replaced place in its own category: three for FB.
            Assert.Equal(3, Results("Replace 'counter' with 'count'").Count(m => m.ObjectGuid == _fb));
            // Both the declaration and the body changed in the stored object.
            Assert.Equal("FUNCTION_BLOCK FB\nVAR\n\tcount : INT;\nEND_VAR\n", Declaration());
            Assert.Equal("x := 1;\ncount := count + 1;", Body());
        }

        /// <summary>Find offers no Selection only: one left as the scope by Replace gives Entire project (it gave the
        /// first item of the sorted list, Active editor).</summary>
        [Fact]
        public void FindAfterReplaceInTheSelection_SearchesTheEntireProject()
        {
            // Replace's scope is set to Selection only, an item Find does not offer.
            ComboBox scope = (ComboBox)OpenView(ReplaceCommand).Controls.Find("_searchComboBox", true).Single();
            scope.SelectedIndex = scope.FindStringExact("Selection only");
            string stFindScope = OpenView(FindCommand).Controls.Find("_searchComboBox", true).Single().Text;
            // Put back before asserting, so a failing assertion cannot leave Replace set to
            // Selection only.
            scope.SelectedIndex = scope.FindStringExact("Entire project");
            Assert.Equal("Entire project", stFindScope);
        }

        /// <summary>Replace on a selection with text before the match replaces the match (it replaced at the
        /// selection's offset to the match, taken as a column); a regular expression's look-behind sees the text
        /// before the match (the replacement was made on the match alone, so nothing was replaced).</summary>
        [Fact]
        public void ReplaceReplacesTheMatchInTheSelection_ARegularExpressionSeesTheTextBeforeIt()
        {
            OpenView(ReplaceCommand);
            IView replace = _frame.ActiveView;
            Type(replace.Control, "_findWhatComboBox", "counter");
            Type(replace.Control, "_replaceWithComboBox", "count");
            // Two Find Next clicks reach the body's first counter and open the editor on it.
            ClickInFront(replace, "_findNextButton");
            ClickInFront(replace, "_findNextButton");
            SynEdControl body = Descendants(_frame.EditorViewInFront.Control).OfType<SynEdControl>().Single(e => e.Text.StartsWith("x := 1;"));
            // Offset where the body's second line, "counter := counter + 1;", starts.
            int nLine = body.Buffer.GetLineStartOffset(1);
            body.CaretPosition = nLine + 8;
            // Columns 8 to 18 cover ":= counter", so the match starts three characters into the
            // selection; only that counter, at column 11, becomes count.
            body.SetSelection(new RangeSelection(nLine + 8, nLine + 18));
            ClickInFront(replace, "_replaceButton");
            Assert.Equal("x := 1;\ncounter := count + 1;", Body());

            CheckBox regex = (CheckBox)replace.Control.Controls.Find("_useRegularExpressionsCheckBox", true).Single();
            // Regular expressions are turned off again in finally so that later steps do not
            // inherit them.
            regex.Checked = true;
            try
            {
                // The look-behind needs ":= " before count, and that text lies inside the
                // selection but before the match.
                Type(replace.Control, "_findWhatComboBox", "(?<=:= )count");
                Type(replace.Control, "_replaceWithComboBox", "n");
                body.Focus();
                body.CaretPosition = nLine + 8;
                // On the changed line "counter := count + 1;", columns 8 to 16 cover ":= count".
                body.SetSelection(new RangeSelection(nLine + 8, nLine + 16));
                ClickInFront(replace, "_replaceButton");
            }
            finally
            {
                regex.Checked = false;
            }
            // Only the count preceded by := became n; the leading counter is untouched.
            Assert.Equal("x := 1;\ncounter := n + 1;", Body());
        }

        [Fact]
        public void FindAllShowsEachPlacesColumn_AndGoingToAPlaceSelectsIt()
        {
            ICommand viewMessages = SystemInstances.Engine.CommandManager.GetCommand(ViewMessagesCommand);
            // The messages view is opened first, so its list is there to be filled by Find All.
            viewMessages.ExecuteBatch(viewMessages.CreateBatchArguments());
            TreeTableView list = Descendants(_frame.ActiveView.Control).OfType<TreeTableView>().Single();
            Control find = OpenView(FindCommand);
            Type(find, "_findWhatComboBox", "counter");
            Click(find, "_findAllButton");
            Stopwatch watch = Stopwatch.StartNew();
            // Results reach the list while messages are pumped; the loop waits for four rows or
            // five seconds, and after a timeout the assertions below fail.
            while (list.Nodes.Count < 4 && watch.ElapsedMilliseconds < 5000)
                Application.DoEvents();

            // The position column of the three places.
            Assert.Equal(new[] { "Declaration, line 3 (Declaration)", "Line 2, Column 1 (Implementation)", "Line 2, Column 12 (Implementation)" },
                list.Nodes.Cast<TreeTableViewNode>().Take(3).Select(n => n.CellValues[4]));

            // The third place, as a double-click on it does.
            list.Nodes[2].Focus();
            // Go to Source acts on the focused row, the third place.
            ICommand goTo = SystemInstances.Engine.CommandManager.GetCommand(GoToSourcePositionCommand);
            goTo.ExecuteBatch(goTo.CreateBatchArguments());
            SynEdControl body = Descendants(_frame.EditorViewInFront.Control).OfType<SynEdControl>().Single(e => e.Text.StartsWith("x := 1;"));
            Assert.Equal("counter", body.SelectedText);
            // Selection and caret land on the second counter at offset 11, as the third Find Next
            // left them.
            Assert.Equal(body.Buffer.GetLineStartOffset(1) + 11, body.CaretPosition);
        }
    }
}
