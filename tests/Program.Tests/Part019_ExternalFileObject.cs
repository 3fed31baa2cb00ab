/*
 * Tests external file objects that are added at the top level of a new primary project, either
 * linked or embedded, and opened by the Edit command. The constructor puts a shell script named
 * xdg-open first on PATH, which writes its first argument to Opened. It also installs a
 * MessageRecorder as the engine's message service, so both what was opened and what was reported
 * can be checked. AddExternalFile fills the factory's wizard page and creates the object, Edit
 * selects it in the POUs view and runs the command, and WaitForOpened polls for the script's
 * output.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.External;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using Xunit;

namespace Program.Tests
{
    // Part 019 ExternalFileObject: a file linked or embedded at the top level by Add Object; Edit
    // opens it with the desktop's opener (xdg-open, here a script that writes down what it got).
    public class Part019_ExternalFileObject : IDisposable
    {
        static readonly Guid ExternalFileFactory = new Guid("{0A6DAFF5-1070-41c6-BD4E-BC13961A190B}");
        static readonly Guid AddObjectList = new Guid("{A960311A-5FD0-4db6-8368-BD1CAF82E967}");
        static readonly Guid EditObject = new Guid("{42F6ACB9-BD6E-42e7-94BB-6E2A03973B83}");
        static readonly Guid POUsView = new Guid("{21AF5390-2942-461a-BF89-951AAF6999F1}");

        readonly string _stFolder = Path.Combine(Path.GetTempPath(), "p019_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Saved before the constructor changes PATH, so Dispose can put it back.
        /// </summary>
        readonly string _stOldPath = Environment.GetEnvironmentVariable("PATH");
        readonly MessageRecorder _messages = new MessageRecorder();
        readonly IMessageService _original;
        readonly MainFrame _frame;
        IProject _project;

        public Part019_ExternalFileObject()
        {
            Platform.Start();
            Directory.CreateDirectory(Path.Combine(_stFolder, "opener"));
            string stOpener = Path.Combine(_stFolder, "opener", "xdg-open");
            // The script writes its first argument into Opened; the file does not exist until the
            // script runs.
            File.WriteAllText(stOpener, "#!/bin/sh\necho \"$1\" > \"" + Opened + "\"\n");
            // A written file is not executable, so chmod is run and waited for before the opener
            // can be found on PATH.
            System.Diagnostics.Process.Start("chmod", "+x \"" + stOpener + "\"").WaitForExit();
            // Prepending the folder puts this script ahead of any other xdg-open on PATH; ':' is
            // the Unix PATH separator.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(_stFolder, "opener") + ":" + _stOldPath);
            _original = SystemInstances.Engine.MessageService;
            ((IEngine2)SystemInstances.Engine).SetMessageService(_messages);
            _frame = new MainFrame();
            SystemInstances.Engine.Frame = _frame;
            // The project is created in the temp folder, so deleting the folder in Dispose also
            // removes its files.
            _project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "Files", ProjectAttributes.Primary);
        }

        public void Dispose()
        {
            // Closes every open project, including the one the embedded-file test reopens.
            foreach (IProject project in SystemInstances.Engine.Projects.Projects)
                project.Close();
            SystemInstances.Engine.Frame = null;
            _frame.Dispose();
            ((IEngine2)SystemInstances.Engine).SetMessageService(_original);
            Environment.SetEnvironmentVariable("PATH", _stOldPath);
            Directory.Delete(_stFolder, true);
        }

        string Opened
        {
            get { return Path.Combine(_stFolder, "opened.txt"); }
        }

        string NewFile(string stName, string stText)
        {
            string stPath = Path.Combine(_stFolder, stName);
            File.WriteAllText(stPath, stText);
            return stPath;
        }

        /// <summary>Add Object > External File at the top level, with the wizard page filled in.</summary>
        Guid AddExternalFile(string stPath, string stModeButton)
        {
            IObjectFactory factory = (IObjectFactory)ComponentManager.Singleton.CreateInstance(ExternalFileFactory);
            Control page = factory.WizardPage;
            // Controls are found by name anywhere under the page; Single fails if the name is
            // missing or appears more than once.
            page.Controls.Find("_fileTextBox", true).Single().Text = stPath;
            ((RadioButton)page.Controls.Find(stModeButton, true).Single()).Checked = true;
            string stMessage = null;
            Control failed = null;
            Assert.True(((IValidateableControl)page).Validate(ref stMessage, ref failed));
            // Guid.Empty as the parent places the object at the top level, named after the file.
            // The factory is then told the new object's GUID.
            Guid guid = SystemInstances.ObjectMgr.AddObject(_project.Handle, Guid.Empty, Guid.NewGuid(), factory.Create(), Path.GetFileName(stPath), -1);
            factory.ObjectCreated(_project.Handle, guid);
            return guid;
        }

        /// <summary>Selects the object in the POUs view and runs Edit.</summary>
        void Edit(Guid guid)
        {
            // The old output is removed first, so WaitForOpened cannot return the path from an
            // earlier Edit.
            File.Delete(Opened);
            _project.SelectedSVNodes = new[] { SystemInstances.ObjectMgr.GetStructuredView(_project.Handle, POUsView).GetNode(guid) };
            ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(EditObject);
        }

        string WaitForOpened()
        {
            // Polls up to 100 times at 50 ms, about five seconds. ReadAllText then throws if the
            // file never appeared, and Trim removes the newline that echo writes.
            for (int i = 0; i < 100 && !File.Exists(Opened); i++)
                System.Threading.Thread.Sleep(50);
            return File.ReadAllText(Opened).Trim();
        }

        [Fact]
        public void EditHandsALinkedFilesPathToTheOpenerAndReportsADeletedOne()
        {
            // With nothing selected, the Add Object list must offer External File.
            _project.SelectedSVNodes = new ISVNode[0];
            Assert.Contains("External File...", ((IListCommand)ComponentManager.Singleton.CreateInstance(AddObjectList)).Subcommands);
            string stFile = NewFile("notes.txt", "linked");
            Guid guid = AddExternalFile(stFile, "_linkRadioButton");

            Edit(guid);
            Assert.Equal(stFile, WaitForOpened());
            Assert.Empty(_messages.Errors);

            // Once the linked file is deleted, Edit must report that it was not found.
            File.Delete(stFile);
            Edit(guid);
            Assert.Equal(new[] { "The file was not found." }, _messages.Errors);

            // An opener that finds no program for the file: that is told.
            File.WriteAllText(Path.Combine(_stFolder, "opener", "xdg-open"), "#!/bin/sh\nexit 3\n");
            // The recorder keeps earlier errors, so the list grows to two entries.
            Edit(AddExternalFile(NewFile("notes.xyz", "x"), "_linkRadioButton"));
            Assert.Equal(new[] { "The file was not found.", "No program is associated with this kind of file." }, _messages.Errors);
        }

        [Fact]
        public void EmbeddedFileIsKeptInTheProjectAndOpenedFromItsCopyAfterReopening()
        {
            string stFile = NewFile("table.csv", "1;2");
            Guid guid = AddExternalFile(stFile, "_embedRadioButton");
            // The path is kept so the project can be reopened after Close.
            string stPath = _project.Path;
            _project.Save();
            _project.Close();
            // Deleting the source shows that the embedded content is stored in the project.
            File.Delete(stFile);

            _project = SystemInstances.Engine.Projects.OpenProject(stPath, ProjectAttributes.Primary);
            IExternalFileObject3 file = (IExternalFileObject3)SystemInstances.ObjectMgr.GetObjectToRead(_project.Handle, guid).Object;
            Assert.Equal(ReferenceMode.Embedded, file.ReferenceMode);
            // An embedded file keeps only its file name.
            Assert.Equal("table.csv", file.Path);
            Edit(guid);
            string stOpened = WaitForOpened();
            // The opener receives a path other than the deleted source, and that file holds the
            // embedded copy's content.
            Assert.NotEqual(stFile, stOpened);
            Assert.Equal("1;2", File.ReadAllText(stOpened));
        }
    }
}
