/*
 * Runs Python scripts against the scripting `projects` object. Each script is written into a fresh
 * temp folder, and the tests run it one of two ways: as a separate no-UI run of the program, where
 * the exit code and console text are checked, or in-process through a script executor. The
 * in-process path gathers what the script printed by listening to the shared message storage, and
 * it keeps only messages in the script category. The assertions can then compare the exact printed
 * lines in order. Several permission tests share one script prefix, which sets up a project, a
 * folder, a second user and a Modify denial, and then logs in as that user.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.ScriptEngine;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 039, the `projects` object of scripts: create, open, save, close a project; add folders;
    /// find and walk its objects (through the object manager of part 132 and the folder of part 068).
    /// </summary>
    public class Part039_ScriptDriverProjects
    {
        /// <summary>
        /// Only messages whose category type carries this guid count as script output. Every other
        /// message added to the storage during the run is ignored.
        /// </summary>
        private static readonly Guid ScriptCategoryGuid = new Guid("{194B48A9-AB51-43ae-B9A9-51D3EDAADDF3}");

        /// <summary>A new folder with the script file; the script finds its folder in `folder`.</summary>
        private static string Script(string stSource)
        {
            // The "N" format gives 32 hex digits with no dashes, so each call gets its own folder.
            // Repeated or parallel runs never share project files.
            string stFolder = Path.Combine(Path.GetTempPath(), "part039_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(stFolder);
            string stPath = Path.Combine(stFolder, "job.py");
            File.WriteAllText(stPath, "folder = r'" + stFolder + "'\n" + stSource);
            return stPath;
        }

        /// <summary>Runs the script in an executor of the engine with all drivers; the texts it printed.</summary>
        private static List<string> RunInProcess(string stSource)
        {
            // The platform is started before SystemInstances is asked for the script engine.
            Platform.Start();
            IScriptExecutor executor = ((IScriptEngine)SystemInstances.Get(typeof(IScriptEngine).FullName)).CreateScriptExecutor();
            // The drivers are loaded before execution so that script names such as `projects`
            // resolve.
            executor.LoadDrivers();
            List<string> texts = new List<string>();
            // The handler appends matching texts in the order the messages arrive, which is the
            // order the script printed them.
            MessageEventHandler handler = (category, message) =>
            {
                // A category without a TypeGuid attribute gives null here and is skipped instead
                // of throwing.
                TypeGuidAttribute attribute = TypeGuidAttribute.FromObject(category);
                if (attribute != null && attribute.Guid == ScriptCategoryGuid)
                    texts.Add(message.Text);
            };
            // The handler is subscribed before the file runs, so the first print is captured.
            SystemInstances.MessageStorage.MessageAdded += handler;
            try
            {
                executor.ExecuteFile(Script(stSource));
            }
            finally
            {
                // Unsubscribing in finally means a failing script can't leave the handler on the
                // shared storage, where it would keep collecting texts from later tests.
                SystemInstances.MessageStorage.MessageAdded -= handler;
            }
            // The list holds only texts printed during this one execution.
            return texts;
        }

        [Fact]
        public void ConsoleScriptCreatesProjectWithFolderSavesAndReopensIt()
        {
            // The script builds, saves, closes and reopens a project, then walks it recursively.
            // Each child is printed with one dash per depth level and a " [folder]" suffix for
            // folders, so Folder1 at depth 1 prints "-Folder1 [folder]".
            string stScript = Script(
                "from System.IO import Path\n" +
                "path = Path.Combine(folder, 'Demo.project')\n" +
                "proj = projects.create(path, True)\n" +
                "proj.create_folder('Folder1')\n" +
                "proj.save()\n" +
                "proj.close()\n" +
                "proj = projects.open(path)\n" +
                "def walk(obj, depth):\n" +
                "    for child in obj.get_children(False):\n" +
                "        print('-' * depth + child.get_name(False) + (' [folder]' if child.is_folder else ''))\n" +
                "        walk(child, depth + 1)\n" +
                "print('project ' + Path.GetFileName(proj.path))\n" +
                "walk(proj, 1)\n" +
                "print('found %d' % len(proj.find('Folder1', True)))\n" +
                "proj.close()\n");

            // The script runs in a separate process of the program without UI, under the Standard
            // profile, so the engine state of this test process is not involved.
            Platform.Run run = Platform.RunProgram(60000, "--noUI", "--profile=Standard", "--runscript=" + stScript);

            // Output and error text are given as the failure message, so a failing script shows
            // its traceback.
            Assert.True(run.ExitCode == 0, run.Output + run.Error);
            // "\r" is stripped so the "\n"-delimited expectations match CRLF console output. The
            // leading "\n" in the next checks pins each text to the start of a line.
            Assert.Contains("project Demo.project\n", run.Output.Replace("\r", ""));
            Assert.Contains("\n-Folder1 [folder]\n", run.Output.Replace("\r", ""));
            Assert.Contains("\nfound 1\n", run.Output.Replace("\r", ""));
            // The project file must exist beside the script, because the script built its path
            // from `folder`.
            Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(stScript), "Demo.project")));
        }

        [Fact]
        public void ConsoleScriptErrorIsReportedWithItsLineAndFails()
        {
            // Neither generation flag is true, so the second call fails.
            string stScript = Script(
                "proj = projects.create(folder + '/Err.project', True)\n" +
                "proj.generate_runtime_system_files('', False, False)\n");

            Platform.Run run = Platform.RunProgram(60000, "--noUI", "--profile=Standard", "--runscript=" + stScript);

            // A script that raises makes the program exit with code 1.
            Assert.Equal(1, run.ExitCode);
            Assert.Contains("line 3", run.Error);
            Assert.Contains("At least one of generate_m4 and generate_c has to be true!", run.Error);
        }

        /// <summary>Folder1, whose Modify the Owner denies the group Everyone, and the user Ann (of Everyone only) logged in.</summary>
        private const string ModifyDeniedToAnn =
            "proj = projects.create(folder + '/U.project', True)\n" +
            "proj.create_folder('Folder1')\n" +
            "f = proj.find('Folder1', False)[0]\n" +
            "um = proj.user_management\n" +
            "um.login('Owner', '')\n" +
            "um.users.create('Ann').change_password('', 'pw')\n" +
            "um.get_object_permission(f, ObjectPermissionKind.Modify).set_permission_state(um.groups.everyone_group, PermissionState.Denied)\n" +
            "um.login('Ann', 'pw')\n";

        [Fact]
        public void RenameByAUserDeniedModifyIsRefused()
        {
            // Renaming as the denied user raises. The printed message and the unchanged name show
            // that the rename was refused and that nothing was renamed.
            List<string> texts = RunInProcess(ModifyDeniedToAnn +
                "try:\n    f.rename('Renamed')\nexcept Exception as e:\n    print(str(e))\n" +
                "print(f.get_name(False))\n" +
                "proj.close()\n");

            // The exact array means no other script output appeared in between.
            Assert.Equal(new[] { "You may not modify the object 'Folder1'.", "Folder1" }, texts.ToArray());
        }

        [Fact]
        public void CheckPermissionExtendedAnswersTheDenialOfTheLoggedInUser()
        {
            // The Modify check returns an object whose Message is printed. The View kind was never
            // set, so its check returns Python None.
            List<string> texts = RunInProcess(ModifyDeniedToAnn +
                "print(um.get_object_permission(f, ObjectPermissionKind.Modify).check_permission_extended().Message)\n" +
                "print(um.get_object_permission(f, ObjectPermissionKind.View).check_permission_extended())\n" +
                "proj.close()\n");

            Assert.Equal(new[] { "You may not modify the object 'Folder1'.", "None" }, texts.ToArray());
        }

        [Fact]
        public void ADenialOnAFolderHoldsForTheObjectsBelowIt()
        {
            // The Replace puts the creation of Sub inside Folder1 just before `um = `, which
            // occurs once in the prefix. Sub therefore exists before the denial is set on Folder1
            // and before the logins.
            List<string> texts = RunInProcess(ModifyDeniedToAnn.Replace("um = ", "f.create_folder('Sub')\nsub = proj.find('Sub', True)[0]\num = ") +
                "print(um.get_object_permission(sub, ObjectPermissionKind.Modify).get_permission_state(um.groups.everyone_group, True, False))\n" +
                "try:\n    sub.rename('Renamed')\nexcept Exception as e:\n    print(str(e))\n" +
                "proj.close()\n");

            // Sub reports Denied for Everyone even though the denial was set only on its parent
            // folder, and its rename is refused with Sub's own name in the message.
            Assert.Equal(new[] { "Denied", "You may not modify the object 'Sub'." }, texts.ToArray());
        }

        [Fact]
        public void APermissionsTypeIsTheObjectAccessType()
        {
            // A permission's type compares equal to the user management's objectaccess type.
            List<string> texts = RunInProcess(ModifyDeniedToAnn +
                "print(um.get_object_permission(f, ObjectPermissionKind.Modify).type == um.types.objectaccess)\n" +
                "proj.close()\n");

            Assert.Equal(new[] { "True" }, texts.ToArray());
        }

        [Fact]
        public void CheckPermissionOfAKindNeverSetAnswers()
        {
            // A kind that no state was ever set for (View) answers True from
            // check_permission(True).
            List<string> texts = RunInProcess(ModifyDeniedToAnn +
                "print(um.get_object_permission(f, ObjectPermissionKind.View).check_permission(True))\n" +
                "proj.close()\n");

            Assert.Equal(new[] { "True" }, texts.ToArray());
        }

        [Fact]
        public void AGroupCycleIsRefusedAndMembershipIsAnswered()
        {
            // B is added to A first. Adding A to B would close a loop, and adding A to itself is a
            // loop of one, so both are refused with a message naming the existing membership. A
            // new user is not a member of A.
            List<string> texts = RunInProcess(
                "proj = projects.create(folder + '/G.project', True)\n" +
                "um = proj.user_management\n" +
                "a = um.groups.create('A')\n" +
                "b = um.groups.create('B')\n" +
                "b.add_to(a)\n" +
                "try:\n    a.add_to(b)\nexcept Exception as e:\n    print(str(e))\n" +
                "try:\n    a.add_to(a)\nexcept Exception as e:\n    print(str(e))\n" +
                "print(a.has_member(um.users.create('Ann')))\n" +
                "proj.close()\n");

            Assert.Equal(new[] { "The membership would be cyclic: 'B' is a member of 'A'.", "The membership would be cyclic: 'A' is a member of 'A'.", "False" }, texts.ToArray());
        }

        [Fact]
        public void CreatedProjectIsPrimaryUntilClosedAndOpensAgainFromItsFile()
        {
            // The expected counts are: a new primary project is not a library, has 3 children in
            // the recursive listing and finds nothing for 'x'. After closing, no primary remains
            // and `projects.all` is empty. Reopening from the file sets path, is_root and primary
            // again.
            List<string> texts = RunInProcess(
                "proj = projects.create(folder + '/P.project', True)\n" +
                "print(proj.primary, proj.library, len(proj.get_children(True)), len(proj.find('x', True)))\n" +
                "proj.save()\n" +
                "proj.close()\n" +
                "print(projects.primary is None, len(projects.all))\n" +
                "proj = projects.open(folder + '/P.project')\n" +
                "print(proj.path.endswith('P.project'), proj.is_root, projects.primary is not None)\n" +
                "proj.close()\n");

            Assert.Equal(new[] { "True False 3 0", "True 0", "True True True" }, texts.ToArray());
        }

        [Fact]
        public void TestPlcAddedByAScriptHasItsApplicationWithLibraryAdministration()
        {
            // The TestPlc description is installed before the script runs, so that `proj.add`
            // finds the PLC type and id it asks for.
            Platform.Start();
            ((PELTELOR.ElreVia.DeviceObject.IDeviceRepository)SystemInstances.Get(typeof(PELTELOR.ElreVia.DeviceObject.IDeviceRepository).FullName))
                .ImportDevice(Path.Combine(Platform.BinFolder, "Data", "Devices", "TestPlc.devdesc.xml"), null);
            List<string> texts = RunInProcess(
                "proj = projects.create(folder + '/T.project', True)\n" +
                "proj.add('PLC', 4096, '1000 0001', '1.0.0.0', None)\n" +
                "print([c.get_name(False) for c in proj.find('Application', True)[0].get_children(False)])\n" +
                "proj.close()\n");

            // The Application created under the added PLC has exactly one child, Library
            // Administration.
            Assert.Equal(new[] { "['Library Administration']" }, texts.ToArray());
        }

        [Fact]
        public void CompiledLibraryOfAProjectThatIsNotPrimaryIsRefused()
        {
            // Passing False to create gives a project that is not primary, which
            // save_as_compiled_library refuses.
            List<string> texts = RunInProcess(
                "proj = projects.create(folder + '/A.project', False)\n" +
                "try:\n" +
                "    proj.save_as_compiled_library(None)\n" +
                "except Exception as e:\n" +
                "    print(str(e))\n" +
                "proj.close()\n");

            Assert.Equal(new[] { "This command only works for the primary project!" }, texts.ToArray());
        }

        [Fact]
        public void ACompiledLibrarySavedByAScriptIsWrittenAndClosed()
        {
            // Opening the compiled library after close shows it was written and not kept locked.
            // If the file were missing or locked, OpenRead would raise and "closed" would not be
            // printed.
            List<string> texts = RunInProcess(
                "import System\n" +
                "lib = projects.create(folder + '/L.library', True)\n" +
                "pi = lib.get_project_info()\n" +
                "pi.title = 'L'\npi.company = 'ACME'\npi.version = System.Version('1.0.0.0')\n" +
                "lib.save_as_compiled_library(None)\nlib.close()\n" +
                "System.IO.File.OpenRead(folder + '/L.compiled-library').Dispose()\n" +
                "print('closed')\n");

            Assert.Equal(new[] { "closed" }, texts.ToArray());
        }

        /// <summary>The project information's values hold a pair of a version value: Contains finds it and Remove removes
        /// it (the version read back was another object than the one given, so both answered False).</summary>
        [Fact]
        public void APairOfTheProjectInformationWithAVersionValueIsFoundAndRemoved()
        {
            // The last print checks the key after Remove, so it shows the pair was actually
            // removed and not only reported as removed.
            List<string> texts = RunInProcess(
                "import System\nfrom System.Collections.Generic import KeyValuePair\n" +
                "values = projects.create(folder + '/V.project', True).get_project_info().values\n" +
                "values['Release'] = System.Version('1.2.3.4')\n" +
                "pair = KeyValuePair[str, object]('Release', System.Version('1.2.3.4'))\n" +
                "print(values.Contains(pair))\nprint(values.Remove(pair))\nprint('Release' in values)\n" +
                "projects.primary.close()\n");

            Assert.Equal(new[] { "True", "True", "False" }, texts.ToArray());
        }

        [Fact]
        public void ImportXmlOfADutIntoAFolderBelowTheApplicationAddsItInTheFolder()
        {
            Platform.Start();
            ((PELTELOR.ElreVia.DeviceObject.IDeviceRepository)SystemInstances.Get(typeof(PELTELOR.ElreVia.DeviceObject.IDeviceRepository).FullName))
                .ImportDevice(Path.Combine(Platform.BinFolder, "Data", "Devices", "TestPlc.devdesc.xml"), null);
            // The reporter prints every error, warning, added and skipped report, so any
            // unexpected report breaks the exact assertion. Conflicts resolve to Copy, and
            // aborting stays False so the import runs to the end.
            List<string> texts = RunInProcess(
                "class IR(ImportReporter):\n" +
                "    def error(self, msg): print('error: ' + msg)\n" +
                "    def warning(self, msg): print('warning: ' + msg)\n" +
                "    def resolve_conflict(self, obj): return ConflictResolve.Copy\n" +
                "    def added(self, obj): print('added ' + obj.get_name(False))\n" +
                "    def replaced(self, obj): pass\n" +
                "    def skipped(self, name): print('skipped ' + name)\n" +
                "    @property\n" +
                "    def aborting(self): return False\n" +
                "proj = projects.create(folder + '/F.project', True)\n" +
                "proj.add('PLC', 4096, '1000 0001', '1.0.0.0', None)\n" +
                "proj.find('Application', True)[0].create_folder('Types')\n" +
                "types = proj.find('Types', True)[0]\n" +
                "types.import_xml(IR(), '<project xmlns=\"http://www.plcopen.org/xml/tc6_0200\"><fileHeader companyName=\"c\" productName=\"p\" " +
                "productVersion=\"1\" creationDateTime=\"2020-01-01T00:00:00\" /><contentHeader name=\"x\"><coordinateInfo><fbd><scaling x=\"1\" y=\"1\" />" +
                "</fbd><ld><scaling x=\"1\" y=\"1\" /></ld><sfc><scaling x=\"1\" y=\"1\" /></sfc></coordinateInfo></contentHeader><types><dataTypes>" +
                "<dataType name=\"ST_Motor\"><baseType><struct><variable name=\"speed\"><type><INT /></type></variable></struct></baseType></dataType>" +
                "</dataTypes><pous /></types><instances><configurations /></instances></project>')\n" +
                "print([c.get_name(False) for c in types.get_children(False)])\n" +
                "proj.close()\n");

            // Exactly one addition is reported, and the imported data type ends up as the only
            // child of the Types folder.
            Assert.Equal(new[] { "added ST_Motor", "['ST_Motor']" }, texts.ToArray());
        }
    }
}
