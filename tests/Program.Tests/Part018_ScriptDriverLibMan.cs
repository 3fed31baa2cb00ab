/*
 * Drives the library manager through Python scripts run by the platform's script engine. A library
 * project is created and saved, a repository is inserted under the temp folder, and the library is
 * installed and then referenced, or added as a placeholder, from the application. Each script is
 * written to its own temp file and executed. Results come back only through files the scripts
 * write or through the platform's message storage. The project is reopened between installing and
 * checking, so the tests see what was saved.
 */
using System;
using System.IO;
using System.Linq;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.ScriptEngine;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 018, the script object "librarymanager" and get_library_manager() on objects: a library
    /// project (with its project information) installed into a new repository and referenced by the
    /// application's library manager (part 027), through scripts run by the script engine.
    /// </summary>
    public class Part018_ScriptDriverLibMan : IDisposable
    {
        private readonly LanguageObjectProject _p = new LanguageObjectProject();
        /// <summary>
        /// Holds the repository folder, the library files and the files that scripts write results
        /// into; Dispose deletes it recursively.
        /// </summary>
        private readonly string _stFolder = Path.Combine(Path.GetTempPath(), "Part018_" + Guid.NewGuid().ToString("N"));

        public Part018_ScriptDriverLibMan()
        {
            Directory.CreateDirectory(Path.Combine(_stFolder, "repo"));
        }

        public void Dispose()
        {
            // The repositories are kept in the user's options: the test's one goes again.
            RunScript("for r in librarymanager.repositories:\n    if r.name == 'Part018':\n        librarymanager.remove_repository(r, False)\n");
            _p.Dispose();
            Directory.Delete(_stFolder, true);
        }

        /// <summary>Runs the script in an executor of the script engine with all drivers.</summary>
        internal static void RunScript(string stSource)
        {
            // A new executor with all drivers loaded for each script, so names such as projects
            // and librarymanager are available to it.
            IScriptExecutor executor = ((IScriptEngine)SystemInstances.Get(typeof(IScriptEngine).FullName)).CreateScriptExecutor();
            executor.LoadDrivers();
            string stPath = Path.Combine(Path.GetTempPath(), "part018_" + Guid.NewGuid().ToString("N") + ".py");
            // The import System prefix lets scripts use System.Version and System.IO.File. The
            // file is deleted in finally even when the script throws.
            File.WriteAllText(stPath, "import System\n" + stSource);
            try
            {
                executor.ExecuteFile(stPath);
            }
            finally
            {
                File.Delete(stPath);
            }
        }

        /// <summary>Creates the library project "MyLib, 1.2.3.4 (ACME)" at the path through the projects script driver.</summary>
        internal static void CreateLibrary(string stPath)
        {
            // Paths are placed in raw Python strings, so backslashes in Windows paths stay
            // literal.
            RunScript("lib = projects.create(r'" + stPath + "', False)\n" +
                "pi = lib.get_project_info()\n" +
                "pi.title = 'MyLib'\npi.company = 'ACME'\npi.version = System.Version('1.2.3.4')\n" +
                "lib.save()\nlib.close()\n");
        }

        private string InsertRepository()
        {
            // Returns a script line that binds the new repository to repo, so it must come before
            // any line that uses repo.
            return "repo = librarymanager.insert_repository(r'" + Path.Combine(_stFolder, "repo") + "', 'Part018', -1)\n";
        }

        [Fact]
        public void ConsoleInstallsALibraryThatTheApplicationReferencesAfterReopening()
        {
            string stLibrary = Path.Combine(_stFolder, "MyLib.library");
            CreateLibrary(stLibrary);
            // The application references the installed library by its display name, the same form
            // that get_libraries returns and the test looks for.
            RunScript(InsertRepository() +
                "installed = librarymanager.install_library(r'" + stLibrary + "', repo, True)\n" +
                "app = projects.primary.find('Application', True)[0]\n" +
                "app.get_library_manager().add_library(installed.displayname)\n");

            _p.Reopen();

            string stOut = Path.Combine(_stFolder, "libraries.txt");
            // The library names are joined by ';' into a file, which the test splits again to look
            // for the entry.
            RunScript("app = projects.primary.find('Application', True)[0]\n" +
                "System.IO.File.WriteAllText(r'" + stOut + "', ';'.join(app.get_library_manager().get_libraries(False)))\n");
            Assert.Contains("MyLib, 1.2.3.4 (ACME)", File.ReadAllText(stOut).Split(';'));
        }

        [Fact]
        public void InstallingAFileWithoutTheLibraryExtensionNamesTheExtension()
        {
            string stLibrary = Path.Combine(_stFolder, "MyLib.library");
            CreateLibrary(stLibrary);
            string stNotes = Path.Combine(_stFolder, "notes.txt");
            // A copy of a valid library under another extension, so only the extension can cause
            // the failure.
            File.Copy(stLibrary, stNotes);

            string stOut = Path.Combine(_stFolder, "error.txt");
            // The script catches the exception itself and writes its text to a file for the
            // assertion.
            RunScript(InsertRepository() +
                "try:\n    librarymanager.install_library(r'" + stNotes + "', repo, True)\n" +
                "except Exception as e:\n    System.IO.File.WriteAllText(r'" + stOut + "', str(e))\n");

            Assert.Equal("The file must have the extension '.library'.", File.ReadAllText(stOut));
        }

        [Fact]
        public void APlaceholderAddedByAScriptResolvesToItsDefaultAfterReopening()
        {
            string stLibrary = Path.Combine(_stFolder, "MyLib.library");
            CreateLibrary(stLibrary);
            RunScript(InsertRepository() +
                "librarymanager.install_library(r'" + stLibrary + "', repo, True)\n" +
                "projects.primary.find('Application', True)[0].get_library_manager().add_placeholder('MyPh', 'MyLib, 1.2.3.4 (ACME)')\n");

            _p.Reopen();

            // No "Could not open the Library #MyPh. The library placeholder could not be resolved." at the opening.
            IMessageCategory category = SystemInstances.MessageStorage.Categories.SingleOrDefault(c => c is LibManObjectMessageCategory);
            // If the category is absent, no message of that kind was reported, and an empty list
            // is checked.
            Assert.DoesNotContain((category == null ? new IMessage[0] : SystemInstances.MessageStorage.GetMessages(category)).Select(m => m.Text), stText => stText.Contains("#MyPh"));
        }
    }
}
