/*
 * Opens the help viewer's main window on the small help file and drives it the way a user would,
 * then checks the Contents tree and the Search results. OpenViewer sets the viewer Program's
 * static help system and URL mapping table before it constructs and shows MainForm. Each test
 * disposes its form through a using block. Controls are found by name anywhere in the form's tree,
 * and every toolbar click is followed by a message pump, so the click's effects are in place
 * before the asserts read them.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.HtmlHelp;
using PELTELOR.ElreVia.HtmlHelp.UIComponents;
using PELTELOR.OnlineHelp;
using TD.SandBar;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 076, the help viewer's window (OnlineHelp2.exe's MainForm) on the small help file
    /// Data/OnlineHelp/Help.chm (built with chmcmd from the files beside it), driven through its buttons.
    /// </summary>
    public class Part076_OnlineHelpViewer
    {
        private static T Find<T>(Form form, string stName) where T : Control
        {
            // The search goes into nested controls. Single throws when no control or more than one
            // control has the name.
            return (T)form.Controls.Find(stName, true).Single();
        }

        private static void Click(Form form, string stButton)
        {
            ((ButtonItem)Find<TD.SandBar.ToolBar>(form, "_toolBar").Items.Single(i => i.Text == stButton)).PerformClick();
            // Runs the messages the click queued, so the chosen tab is built before the test reads
            // it.
            Application.DoEvents();
        }

        private static MainForm OpenViewer()
        {
            // Each test replaces the static help system with a fresh one opened on the file in the
            // bin folder.
            PELTELOR.OnlineHelp.Program.Help = new HtmlHelpSystem();
            PELTELOR.OnlineHelp.Program.Help.OpenFile(Path.Combine(Platform.BinFolder, "Data", "OnlineHelp", "Help.chm"));
            PELTELOR.OnlineHelp.Program.UrlMappingTable = new UrlMappingTable(null);
            MainForm form = new MainForm();
            form.Show();
            // Lets the form's load and first layout run before the first click.
            Application.DoEvents();
            return form;
        }

        [Fact]
        public void TheContentsListTheTopicsOfTheHelpFile()
        {
            using (MainForm form = OpenViewer())
            {
                Click(form, "Contents");

                TocTree contents = Find<TocTree>(form, "_contentsWindow");
                // Single fails unless the tree has exactly one root; the topic is its only child.
                Assert.Equal("Introduction", contents.Nodes.Cast<TreeNode>().Single().Text);
                Assert.Equal("Motor axis", contents.Nodes[0].Nodes.Cast<TreeNode>().Single().Text);
            }
        }

        [Fact]
        public void SearchFindsThePageWithTheWord()
        {
            using (MainForm form = OpenViewer())
            {
                Click(form, "Search");
                Find<ComboBox>(form, "_lookForComboBox").Text = "conveyor";
                Find<Button>(form, "_doSearchButton").PerformClick();

                ListView results = Find<ListView>(form, "_searchResultsListView");
                Assert.Equal(new[] { "Motor axis" }, results.Items.Cast<ListViewItem>().Select(i => i.Text));
            }
        }

        [Fact]
        public void TheSameSearchRunTwiceIsListedOnceInTheSearchBox()
        {
            using (MainForm form = OpenViewer())
            {
                Click(form, "Search");
                ComboBox lookFor = Find<ComboBox>(form, "_lookForComboBox");
                lookFor.Text = "conveyor";
                Find<Button>(form, "_doSearchButton").PerformClick();
                Find<Button>(form, "_doSearchButton").PerformClick();

                // The Where keeps every "conveyor" entry, so a second entry from the repeated
                // search would make the sequence two long.
                Assert.Equal(new[] { "conveyor" }, lookFor.Items.Cast<string>().Where(st => st == "conveyor"));
                Assert.Equal("conveyor", lookFor.Text);
            }
        }
    }
}
