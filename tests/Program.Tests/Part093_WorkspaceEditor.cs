/*
 * Runs the Project Settings command against a live main frame and a primary project. Because the
 * command blocks while its modal dialog is open, a WinForms timer answers that dialog. The
 * constructor starts the platform, creates a temp folder, installs the frame and remembers the
 * user's end-of-line markers option. Dispose closes every open project, detaches and disposes the
 * frame, restores or deletes that option and removes the folder. One test changes the option on
 * the text editor page, saves and reopens the project, and expects the project's value to replace
 * one set in between. The other expects the dialog to appear at the same location on each of three
 * openings.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Core.Views;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 093: File > Project Settings shows the option pages over the project's workspace object;
    /// what is changed there is kept in the project and comes back when the project is opened again.
    /// </summary>
    public class Part093_WorkspaceEditor : IDisposable
    {
        /// <summary>
        /// Component id that ComponentManager turns into the Project Settings command; both tests
        /// create it the same way.
        /// </summary>
        static readonly Guid WorkspaceCommand = new Guid("{F97DFCB1-28A0-4af5-AC78-D20E8F17249A}");
        /// <summary>The text editor options of part 095 (their key in the user's options).</summary>
        const string TextEditorKey = "{E364D5B6-081C-495e-B183-7B798ACF5144}";

        /// <summary>
        /// A new GUID in "N" form (32 hex digits, no dashes) gives each test instance its own
        /// folder, so projects of different runs never meet; Dispose deletes the folder
        /// recursively.
        /// </summary>
        readonly string _stFolder = Path.Combine(Path.GetTempPath(), "p093_" + Guid.NewGuid().ToString("N"));
        readonly MainFrame _frame;
        /// <summary>
        /// The user's EolMarkers value before the test, or null when no bool value was stored;
        /// Dispose reads null as "delete the value" rather than "write it back".
        /// </summary>
        readonly object _oldEolMarkers;

        public Part093_WorkspaceEditor()
        {
            // The platform is started before any SystemInstances member is used here.
            Platform.Start();
            Directory.CreateDirectory(_stFolder);
            _frame = new MainFrame();
            // The frame is installed on the engine before the command runs; Dispose sets it back
            // to null before disposing the frame.
            SystemInstances.Engine.Frame = _frame;
            // A value stored under another type counts as absent here, so Dispose deletes it
            // instead of restoring it.
            _oldEolMarkers = TextEditorOptions.HasValue("EolMarkers", typeof(bool)) ? TextEditorOptions["EolMarkers"] : null;
        }

        public void Dispose()
        {
            // Every open project is closed, not only the one the test made, so none stays open for
            // the next test.
            foreach (IProject project in SystemInstances.Engine.Projects.Projects)
                project.Close();
            SystemInstances.Engine.Frame = null;
            _frame.Dispose();
            // Puts the option back exactly as it was: removed if it had no bool value, otherwise
            // the old value.
            if (_oldEolMarkers == null)
                TextEditorOptions.DeleteValue("EolMarkers");
            else
                TextEditorOptions["EolMarkers"] = _oldEolMarkers;
            // The recursive delete also removes the project files saved by the tests.
            Directory.Delete(_stFolder, true);
        }

        static IOptionKey TextEditorOptions
        {
            // Each access asks the option storage again for the subkey under the user root; values
            // are read and written on it by name.
            get { return SystemInstances.OptionStorage.GetRootKey(OptionRoot.User).CreateSubKey(TextEditorKey); }
        }

        static T Field<T>(object owner, string stName)
        {
            // Reads a private instance field by reflection; a wrong name makes GetField return
            // null and the call throw NullReferenceException, a wrong T throws
            // InvalidCastException.
            return (T)owner.GetType().GetField(stName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>Picks the text editor page in the Project Settings dialog, turns its end-of-line
        /// markers to the value and presses OK.</summary>
        static void SetEolMarkersOnTextEditorPage(Form dialog, bool bValue)
        {
            // The dialog's "_editors" table maps tree nodes to option editors; selecting the node
            // whose editor is the text editor's option editor switches the dialog to that page.
            foreach (DictionaryEntry entry in Field<Hashtable>(dialog, "_editors"))
            {
                // The type is compared by its full name string, so the test needs no compile-time
                // reference to it.
                if (entry.Value.GetType().FullName == "PELTELOR.ElreVia.IECTextEditor.OptionEditor")
                    ((TreeTableViewNode)entry.Key).Selected = true;
            }
            // DoEvents lets the selection change be handled, so the panel holds the newly shown
            // page before it is read.
            Application.DoEvents();
            // Single throws unless the panel holds exactly one control, so a page that did not
            // appear fails the test here.
            Control page = Field<Panel>(dialog, "_panel").Controls.Cast<Control>().Single();
            // The checkbox is set directly, then OK is pressed through the dialog's accept button,
            // as a user would close the dialog.
            Field<CheckBox>(page, "_eolMarkersCheckBox").Checked = bValue;
            ((Button)dialog.AcceptButton).PerformClick();
        }

        [Fact]
        public void ValueChangedInProjectSettingsIsBackAfterReopening()
        {
            // The project is created as primary before the command's Enabled state is checked.
            IProject project = SystemInstances.Engine.Projects.CreateProject(_stFolder, "Settings", ProjectAttributes.Primary);
            ICommand command = (ICommand)ComponentManager.Singleton.CreateInstance(WorkspaceCommand);
            Assert.True(((IStandardCommand)command).Enabled);
            // bNew is the opposite of the stored value, counting a missing value as false; with no
            // value stored it is true, with true stored it is false, so the dialog always changes
            // something.
            bool bNew = !(_oldEolMarkers as bool? ?? false);

            // ExecuteBatch shows a modal dialog and returns only when it closes; a WinForms timer
            // still ticks inside that modal loop, so every 200 ms the tick looks for the last
            // modal form and answers it.
            Timer timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
                // Ticks that come before the dialog is open find no modal form and do nothing.
                if (dialog != null)
                    SetEolMarkersOnTextEditorPage(dialog, bNew);
            };
            timer.Start();
            try
            {
                command.ExecuteBatch(new string[0]);
            }
            finally
            {
                // Disposing stops the timer, so no tick reaches a later dialog.
                timer.Dispose();
            }
            // Pressing OK has written the new value into the user's text editor options.
            Assert.Equal(bNew, TextEditorOptions["EolMarkers"]);
            // The path is taken before Close, since the project is opened again from it.
            string stPath = project.Path;
            project.Save();
            project.Close();

            // The user value is overwritten with the opposite, so the last assert can pass only if
            // opening the project writes the saved value back.
            TextEditorOptions["EolMarkers"] = !bNew;
            SystemInstances.Engine.Projects.OpenProject(stPath, ProjectAttributes.Primary);

            // Example: bNew true is set by the dialog and saved with the project; the user value
            // is set to false; after OpenProject it reads true again.
            Assert.Equal(bNew, TextEditorOptions["EolMarkers"]);
        }

        [Fact]
        public void ProjectSettingsOpensAtTheSamePlaceEachTime()
        {
            SystemInstances.Engine.Projects.CreateProject(_stFolder, "Place", ProjectAttributes.Primary);
            ICommand command = (ICommand)ComponentManager.Singleton.CreateInstance(WorkspaceCommand);
            // The frame is shown so the dialogs open over a visible main window.
            _frame.Show();
            System.Collections.Generic.List<System.Drawing.Point> places = new System.Collections.Generic.List<System.Drawing.Point>();
            Timer timer = new Timer { Interval = 300 };
            timer.Tick += (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
                // A modal form can be found before it is shown; its location is recorded only once
                // it is visible.
                if (dialog == null || !dialog.Visible)
                    return;
                places.Add(dialog.Location);
                // Setting DialogResult on the modal form closes it and lets ExecuteBatch return,
                // so each call below opens a fresh dialog.
                dialog.DialogResult = DialogResult.Cancel;
            };
            timer.Start();
            try
            {
                // Three openings in a row: two through Project Settings and one through Page
                // Setup.
                command.ExecuteBatch(new string[0]);
                command.ExecuteBatch(new string[0]);
                // File > Page Setup shows the same dialog at its page.
                ((ICommand)ComponentManager.Singleton.CreateInstance(new Guid("{85E0C017-3844-4550-9668-09CC4BAF5611}"))).ExecuteBatch(new string[0]);
            }
            finally
            {
                timer.Dispose();
            }
            // One location is recorded per opening, so anything other than three means a dialog
            // was missed.
            Assert.Equal(3, places.Count);
            // Every location must equal the first one.
            Assert.All(places, p => Assert.Equal(places[0], p));
        }
    }
}
