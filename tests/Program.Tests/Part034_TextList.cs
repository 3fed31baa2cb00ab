using System;
using System.IO;
using System.Linq;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.TextList;
using Xunit;

namespace Program.Tests
{
    // Part 034 TextList: a text list under the Application edited in its editor (rows, a language),
    // exported and imported by the import/export command, and the global text list of the batch.
    public class Part034_TextList : IDisposable
    {
        public static readonly Guid TextListFactory = new Guid("{7A60005B-E690-45b3-8ACA-CD15950A3E73}");
        static readonly Guid ImportExportCommand = new Guid("{D75434A7-7D1A-4add-8F10-7CFF82D18CF6}");

        readonly EditorFrame _frame = new EditorFrame();
        readonly MessageRecorder _messages = new MessageRecorder();
        readonly string _stFile = Path.Combine(Path.GetTempPath(), "textlists_" + Guid.NewGuid().ToString("N") + ".txt");

        public Part034_TextList()
        {
            ((IEngine2)SystemInstances.Engine).SetMessageService(_messages);
        }

        public void Dispose()
        {
            _frame.Dispose();
            ((IEngine2)SystemInstances.Engine).SetMessageService(new MessageRecorder());
            File.Delete(_stFile);
        }

        static T Field<T>(object owner, string stName)
        {
            return (T)owner.GetType().GetField(stName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>Runs the action while a timer answers the dialog of the type once it is shown.</summary>
        static void WithDialog(string stDialog, Action<Form> answer, Action action)
        {
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == stDialog && f.Visible);
                if (dialog == null)
                    return;
                timer.Stop();
                answer(dialog);
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                timer.Dispose();
            }
        }

        /// <summary>Types the value into the cell of the row, as the cell's editor hands it to the row.</summary>
        static void Edit(TextListEditor editor, int nRow, int nColumn, string stValue)
        {
            TreeTableView view = Field<TreeTableView>(editor, "_treeTableView");
            view.GetModelNode(view.Nodes[nRow]).SetValue(nColumn, stValue);
        }

        void ImportExport(string stType, string stImport, string stExport)
        {
            WithDialog("ImportExportDialog", dialog =>
            {
                Field<RadioButton>(dialog, stType).Checked = true;
                Field<TextBox>(dialog, "_tbChooseFile").Text = stImport;
                Field<TextBox>(dialog, "_tbExportFile").Text = stExport;
                Field<Button>(dialog, "_okButton").PerformClick();
            }, () => SystemInstances.Engine.CommandManager.GetCommand(ImportExportCommand).ExecuteBatch(new string[0]));
        }

        TextListEditor OpenErrorsList(out Guid list)
        {
            IObjectFactory factory = (IObjectFactory)PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton.CreateInstance(TextListFactory);
            list = SystemInstances.ObjectMgr.AddObject(_frame.P.Project.Handle, _frame.P.Application, Guid.NewGuid(), factory.Create(), "Errors", -1);
            factory.ObjectCreated(_frame.P.Project.Handle, list);
            TextListEditor editor = (TextListEditor)_frame.Open(list);
            Edit(editor, 0, 0, "E1");
            Edit(editor, 0, 1, "Overflow");
            Edit(editor, 1, 0, "E2");
            Edit(editor, 1, 1, "Underflow");
            WithDialog("AddLanguageDialog", dialog =>
            {
                Field<TextBox>(dialog, "_textBox").Text = "de";
                Field<Button>(dialog, "_okButton").PerformClick();
            }, editor.AddLanguage);
            Edit(editor, 0, 2, "Ueberlauf");
            // The edits are committed, as the frame saves an editor before another command changes its object.
            editor.Save(true);
            return editor;
        }

        [Fact]
        public void RowsAndLanguageAreExportedAndAnEditedFileIsImported()
        {
            Guid list;
            OpenErrorsList(out list);

            ImportExport("_rbExport", string.Empty, _stFile);

            string[] lines = File.ReadAllLines(_stFile);
            Assert.Equal("TextList\tId\tDefault\tde", lines[0]);
            Assert.Contains("Errors\tE1\tOverflow\tUeberlauf", lines);

            File.WriteAllLines(_stFile, lines.Select(l => l.Replace("Overflow", "Too large")), System.Text.Encoding.Unicode);
            ImportExport("_rbImport", _stFile, string.Empty);

            ITextListObject textList = (ITextListObject)SystemInstances.ObjectMgr.GetObjectToRead(_frame.P.Project.Handle, list).Object;
            int nRow;
            Assert.True(textList.ContainsText("E1", 0, out nRow));
            Assert.Equal("Too large", textList.GetTextListRowAt(nRow).Default);
            Assert.Equal("Ueberlauf", textList.GetTextFromID("E1", "de"));
            Assert.Empty(_messages.Errors);
        }

        [Fact]
        public void ImportWhileTheEditorHoldsItsListShowsTheImportedTexts()
        {
            Guid list;
            TextListEditor editor = OpenErrorsList(out list);
            Edit(editor, 1, 1, "Too small");
            File.WriteAllLines(_stFile, new[] { "TextList\tId\tDefault\tde", "Errors\tE1\tToo large\tUeberlauf", "Errors\tE3\tNo value\tKein Wert" }, System.Text.Encoding.Unicode);

            ImportExport("_rbImport", _stFile, string.Empty);

            Assert.Empty(_messages.Errors);
            TreeTableView view = Field<TreeTableView>(editor, "_treeTableView");
            Assert.Equal(new[] { "Too large", "Too small", "No value" }, new[] { 0, 1, 2 }.Select(n => view.Nodes[n].CellValues[1].ToString()));
            ITextListObject textList = (ITextListObject)SystemInstances.ObjectMgr.GetObjectToRead(_frame.P.Project.Handle, list).Object;
            Assert.Equal("Too small", textList.GetTextFromID("E2", string.Empty));
        }

        [Fact]
        public void RemoveLanguageFromTheMenuRemovesTheLanguageOfTheCellClicked()
        {
            Guid list;
            TextListEditor editor = OpenErrorsList(out list);
            TreeTableView view = Field<TreeTableView>(editor, "_treeTableView");
            EditorFrame.Pump();
            TreeTableCells.Click(view, view.Nodes[0], 2, -1, 3);
            Point menu = view.PointToScreen(new Point(20, -40));
            TreeTableCells.Xdo("key Escape mousemove " + menu.X + " " + menu.Y);

            editor.RemoveLanguage();
            editor.Save(true);

            Assert.Empty(((ITextListObject)SystemInstances.ObjectMgr.GetObjectToRead(_frame.P.Project.Handle, list).Object).Languages);
        }

        [Fact]
        public void ImportOfAMissingFileIsReported()
        {
            Guid list;
            OpenErrorsList(out list);

            ImportExport("_rbImport", _stFile, string.Empty);

            Assert.Equal(new[] { "No file with replacements available: " + _stFile }, _messages.Errors);
        }

        /// <summary>Moves the project into a folder with capitals (the text list files' path was all lower case, so
        /// such a folder was not found).</summary>
        void SaveInFolderWithCapitals()
        {
            _frame.P.Project.SaveAs(Path.Combine(Path.GetDirectoryName(_frame.P.Project.Path), "My Projects", "Texts", "p.project"));
        }

        /// <summary>Textlist Commands > Exports all texts to Textlist.txt writes each list beside the project (the
        /// project's folder was cut at a backslash, which a path here has none of: "Length cannot be less than zero").</summary>
        [Fact]
        public void ExportAllTextsToTxtWritesTheListBesideTheProject()
        {
            Guid list;
            OpenErrorsList(out list);
            SaveInFolderWithCapitals();

            SystemInstances.Engine.CommandManager.GetBatchCommand(new[] { "textlist", "exportalltxtfiles" }).ExecuteBatch(new string[0]);

            string stFile = Path.Combine(Path.GetDirectoryName(_frame.P.Project.Path), "application.errors.txt");
            Assert.Contains("E1;Overflow;Ueberlauf", File.ReadAllLines(stFile));
        }

        /// <summary>Exports all texts into Textlist.xml writes two lists of the same name under different parents to two
        /// files, the parent's name in front as in the txt export (both went to errors.xml: the second overwrote the first).</summary>
        [Fact]
        public void ExportAllXmlWritesSameNamedListsOfTwoParentsToTwoFiles()
        {
            Guid list;
            OpenErrorsList(out list);
            IObjectFactory factory = (IObjectFactory)PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton.CreateInstance(TextListFactory);
            factory.ObjectCreated(_frame.P.Project.Handle, SystemInstances.ObjectMgr.AddObject(_frame.P.Project.Handle, Guid.Empty, Guid.NewGuid(), factory.Create(), "Errors", -1));
            SaveInFolderWithCapitals();

            SystemInstances.Engine.CommandManager.GetBatchCommand(new[] { "textlist", "exportallxmlfiles" }).ExecuteBatch(new string[0]);

            string stFolder = Path.GetDirectoryName(_frame.P.Project.Path);
            Assert.True(File.Exists(Path.Combine(stFolder, "errors.xml")) && File.Exists(Path.Combine(stFolder, "application.errors.xml")));
        }

        /// <summary>Textlist Commands > Imports all texts from Textlist.txt reads the file of each list beside the project
        /// (it read none: the kind of text it hands the list was one that the list's import skips), under the name that
        /// the export writes, the parent's name in front (it looked for errors.txt: "Could not find file").</summary>
        [Fact]
        public void ImportAllTextsFromTxtReadsTheFileOfTheList()
        {
            Guid list;
            OpenErrorsList(out list);
            SaveInFolderWithCapitals();
            File.WriteAllLines(Path.Combine(Path.GetDirectoryName(_frame.P.Project.Path), "application.errors.txt"), new[] { "Id;Default;de", "E1;Too large;Zu gross" }, System.Text.Encoding.Unicode);

            SystemInstances.Engine.CommandManager.GetBatchCommand(new[] { "textlist", "importalltxtfiles" }).ExecuteBatch(new string[0]);

            Assert.Equal("Zu gross", ((ITextListObject)SystemInstances.ObjectMgr.GetObjectToRead(_frame.P.Project.Handle, list).Object).GetTextFromID("E1", "de"));
        }

        [Fact]
        public void TheTextlistCommandsMenuIsInTheMenuBarOnlyWhileATextListEditorIsInFront()
        {
            // Its commands show in the menu bar only for a text list editor, also as the window shows; the menu bar looks again every half second.
            ToolStripMenuItem menu = _frame.Frame.Menus.Single(m => m.Text == "Textlist Commands");
            Assert.False(menu.Available);
            Func<bool> available = () => { for (int i = 0; i < 3; i++) EditorFrame.Pump(); return menu.Available; };
            Assert.False(available());
            Guid list;
            OpenErrorsList(out list);
            Assert.True(available());
        }

        [Fact]
        public void CreateGlobalTextListTwiceLeavesOneGlobalTextList()
        {
            ICommand command = SystemInstances.Engine.CommandManager.GetBatchCommand(new[] { "textlist", "createglobaltextlist" });

            command.ExecuteBatch(new string[0]);
            command.ExecuteBatch(new string[0]);

            Guid[] all = SystemInstances.ObjectMgr.GetAllObjects(_frame.P.Project.Handle);
            Assert.Single(all, g => typeof(IGlobalTextListObject).IsAssignableFrom(SystemInstances.ObjectMgr.GetMetaObjectStub(_frame.P.Project.Handle, g).ObjectType));
        }
    }
}
