/*
 * Tests the version compatibility manager. The constructor starts the platform, makes a per-test
 * folder with a repo subfolder and opens an editor frame, and Dispose removes what was added. A
 * helper writes two versions of a library, installs both into a repository and makes the
 * Application reference the older one. One test runs the check command in batch mode while a timer
 * drives the dialog it opens. The other two check that reopening the project with no frame shows
 * no dialog, and that the command refuses arguments and a missing frame.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.LibManEditor;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.VersionCompatibilityManager;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 054, the version compatibility manager: a project that references an older version of an
    /// installed library is offered the newest one (the libraries' page of part 083), and taking it
    /// updates the reference.
    /// </summary>
    public class Part054_VersionCompatibility : IDisposable
    {
        private readonly EditorFrame _frame;
        /// <summary>
        /// Each test instance gets its own folder whose name holds a GUID in N format, 32 hex
        /// digits with no dashes, so runs don't share files; Dispose deletes it recursively.
        /// </summary>
        private readonly string _stFolder = Path.Combine(Path.GetTempPath(), "Part054_" + Guid.NewGuid().ToString("N"));

        public Part054_VersionCompatibility()
        {
            Platform.Start();
            Directory.CreateDirectory(Path.Combine(_stFolder, "repo"));
            _frame = new EditorFrame();
        }

        public void Dispose()
        {
            // Removes the repository the helper inserted under the name Part054 before the folder
            // holding it is deleted.
            Part018_ScriptDriverLibMan.RunScript("for r in librarymanager.repositories:\n    if r.name == 'Part054':\n        librarymanager.remove_repository(r, False)\n");
            _frame.Dispose();
            Directory.Delete(_stFolder, true);
        }

        private string CreateLibrary(string stVersion)
        {
            string stPath = Path.Combine(_stFolder, "VerLib" + stVersion + ".library");
            Part018_ScriptDriverLibMan.RunScript("lib = projects.create(r'" + stPath + "', False)\n" +
                "pi = lib.get_project_info()\n" +
                "pi.title = 'VerLib'\npi.company = 'ACME'\npi.version = System.Version('" + stVersion + "')\n" +
                "lib.save()\nlib.close()\n");
            return stPath;
        }

        private string[] ReferencedLibraries()
        {
            // Reads the Application's child named "Library Administration" and returns the names
            // of the libraries it lists, as passed to Assert.Contains below.
            ILibManObject lmo = (ILibManObject)_frame.P.Read(_frame.P.Child(_frame.P.Application, "Library Administration")).Object;
            return lmo.GetAllLibraries(false).Select(i => i.Name).ToArray();
        }

        /// <summary>Versions 1.0.0.0 and 2.0.0.0 of VerLib installed; the Application references 1.0.0.0.</summary>
        private void ReferenceTheOlderOfTwoInstalledVersions()
        {
            string stOld = CreateLibrary("1.0.0.0"), stNew = CreateLibrary("2.0.0.0");
            Part018_ScriptDriverLibMan.RunScript("repo = librarymanager.insert_repository(r'" + Path.Combine(_stFolder, "repo") + "', 'Part054', -1)\n" +
                "librarymanager.install_library(r'" + stOld + "', repo, True)\n" +
                "librarymanager.install_library(r'" + stNew + "', repo, True)\n" +
                "app = projects.primary.find('Application', True)[0]\n" +
                "app.get_library_manager().add_library('VerLib, 1.0.0.0 (ACME)')\n");
            Assert.Contains("VerLib, 1.0.0.0 (ACME)", ReferencedLibraries());
        }

        [Fact]
        public void AnOlderLibraryVersionIsOfferedTheNewestAndTakingItUpdatesTheReference()
        {
            ReferenceTheOlderOfTwoInstalledVersions();
            // Collects the engine's messages so errors raised while the dialog's pages save can be
            // checked at the end.
            MessageRecorder messages = new MessageRecorder();
            ((IEngine2)SystemInstances.Engine).SetMessageService(messages);

            ICommand command = SystemInstances.Engine.CommandManager.GetBatchCommand(new[] { "project", "checkavailableversions" });
            Assert.IsType<CheckAvailableVersions>(command);
            string[] offered = null;
            // The dialog is handled in Tick handlers, which run on this thread only while a
            // message loop is pumping. Ticks before the dialog is open return at once, and the
            // first tick that finds it stops the timer so it is handled only once.
            Timer timer = new Timer { Interval = 500 };
            timer.Tick += (s, e) =>
            {
                VersionCompatibilityDialog dialog = Application.OpenForms.OfType<VersionCompatibilityDialog>().FirstOrDefault();
                if (dialog == null)
                    return;
                timer.Stop();
                LibVersionSelectionControl libraries = dialog.Controls.Find("_panel", false)[0].Controls.OfType<TabControl>().Single()
                    .TabPages.Cast<TabPage>().SelectMany(p => p.Controls.OfType<LibVersionSelectionControl>()).Single();
                // The tree view is a private field reached by reflection, so renaming
                // _treeTableView makes GetField return null and the test fail.
                TreeTableView view = (TreeTableView)typeof(LibVersionSelectionControl).GetField("_treeTableView", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(libraries);
                offered = Part083_LibManEditor.Texts(view.Model).ToArray();
                // The choice of the newest version, as "Set All to Newest" makes it on each page; then OK.
                libraries.SetAllItemsToNewestVersion();
                ((Button)dialog.Controls.Find("_okButton", false)[0]).PerformClick();
            };
            timer.Start();
            ((IStandardCommand)command).ExecuteBatch(new string[0]);
            timer.Dispose();

            // The page lists the library with its current and its newest version.
            Assert.Equal(new[] { "VerLib (ACME)", "1.0.0.0", "2.0.0.0" }, offered.Take(3));
            Assert.Contains("VerLib, 2.0.0.0 (ACME)", ReferencedLibraries());
            Assert.DoesNotContain("VerLib, 1.0.0.0 (ACME)", ReferencedLibraries());
            // Every page saved, also the visualization profile's page without any profile ("Do not update").
            Assert.Empty(messages.Errors);
        }

        [Fact]
        public void WithoutTheWindowOpeningTheProjectShowsNoDialog()
        {
            // As a script in console mode (--noUI, no main frame) opens a project that references the older version.
            ReferenceTheOlderOfTwoInstalledVersions();
            // With no frame set, reopening must not show the dialog; if one appears anyway, the
            // tick records it and closes it so the test cannot block.
            SystemInstances.Engine.Frame = null;
            bool bShown = false;
            Timer timer = new Timer { Interval = 300 };
            timer.Tick += (s, e) =>
            {
                VersionCompatibilityDialog dialog = Application.OpenForms.OfType<VersionCompatibilityDialog>().FirstOrDefault();
                if (dialog == null)
                    return;
                bShown = true;
                dialog.Close();
            };
            timer.Start();
            try
            {
                _frame.P.Reopen();
                EditorFrame.Pump();
            }
            finally
            {
                timer.Dispose();
            }

            // No dialog was shown, so the reference stays on the older version.
            Assert.False(bShown);
            Assert.Contains("VerLib, 1.0.0.0 (ACME)", ReferencedLibraries());
        }

        [Fact]
        public void CheckAvailableVersionsTakesNoArgumentsAndNeedsTheWindow()
        {
            // Two checks are made in order: any argument throws BatchTooManyArgumentsException,
            // and with no frame an empty argument list throws BatchInteractiveException.
            CheckAvailableVersions command = new CheckAvailableVersions();
            Assert.Throws<BatchTooManyArgumentsException>(() => command.ExecuteBatch(new[] { "x" }));
            SystemInstances.Engine.Frame = null;
            Assert.Throws<BatchInteractiveException>(() => command.ExecuteBatch(new string[0]));
        }
    }
}
