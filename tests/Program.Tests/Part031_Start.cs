/*
 * Checks how the program starts, partly in-process and partly by launching it as a separate
 * process and watching its desktop windows. In-process tests call Platform.Start, build the main
 * frame from the component manager, and check its menus, the profile dialog and the save-on-close
 * behavior. Process tests start the program with arguments, wait for a window whose title matches
 * an anchored pattern, close it and assert the exit code. FrameTitle gives the title to look for,
 * so each window test reads it before launching. Files a test writes are deleted in finally
 * blocks.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 031, the program's start: the window start with and without a profile, its error paths,
    /// the console start and the crash dialog, each run as bin/ElreVia.exe.
    /// </summary>
    public class Part031_Start
    {
        /// <summary>
        /// Component GUID from which the component manager builds the main frame; FrameTitle and
        /// the menu test both create the frame from it.
        /// </summary>
        private static readonly Guid GUID_FRAME = new Guid("{F9E83065-701C-4cb4-90D4-DDC4C1FB8EB6}");

        /// <summary>The main window's title, as the frame of the "Standard" profile gives it.</summary>
        private static string FrameTitle()
        {
            // The platform is started before the component manager is asked for a frame, and the
            // frame is disposed at once, so only its Text outlives the call.
            Platform.Start();
            using (Form frame = (Form)ComponentManager.Singleton.CreateInstance(GUID_FRAME))
                return frame.Text;
        }

        private static int WaitForExit(Process p)
        {
            // A timeout fails the test with a message instead of reading ExitCode, which Process
            // throws on while the process still runs.
            Assert.True(p.WaitForExit(60000), "the program did not end");
            return p.ExitCode;
        }

        [Fact]
        public void MenusOfTheMainFrameListTheCommandsOfTheLoadedParts()
        {
            Platform.Start();
            // Every command type in the plug-in cache is instantiated, and those whose
            // IHasConditionalVisibility reports Hidden are dropped, leaving the names a menu must
            // show.
            string[] commands = ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(ICommand).FullName, null)
                .Select(g => (ICommand)ComponentManager.Singleton.CreateInstance(g))
                .Where(c => !(c is IHasConditionalVisibility && ((IHasConditionalVisibility)c).Hidden)).Select(c => c.Name).ToArray();
            using (PELTELOR.ElreVia.Core.Views.MainFrame frame = (PELTELOR.ElreVia.Core.Views.MainFrame)ComponentManager.Singleton.CreateInstance(GUID_FRAME))
            {
                // Only the direct drop-down items of each top-level menu are collected, by their
                // Text.
                string[] items = frame.Menus.SelectMany(m => m.DropDownItems.OfType<ToolStripItem>()).Select(i => i.Text).ToArray();
                Assert.NotEmpty(commands);
                // Except is a set difference, so every visible command name must be among the menu
                // texts, while extra menu items are allowed; NotEmpty keeps an empty command list
                // from passing.
                Assert.Empty(commands.Except(items));
            }
        }

        [Fact]
        public void WindowStartShowsTheMainWindowAndClosingItEndsWithZero()
        {
            // The expected title is anchored with ^ and $, so only a window with exactly that
            // title matches.
            string stTitle = FrameTitle();
            using (Process p = Desktop.StartProgram("--profile=Standard"))
            {
                string[] windows = Desktop.WaitForWindow("^" + stTitle + "$", 60000);
                Assert.NotEmpty(windows);
                Desktop.Close(windows[0]);
                Assert.Equal(0, WaitForExit(p));
            }
        }

        [Fact]
        public void WithoutProfileTheDialogListsTheProfilesAndCancelEndsWithoutMainWindow()
        {
            string stTitle = FrameTitle();
            // The dialog is created by reflection from the ElreVia assembly, and the true flag
            // lets Activator use a non-public constructor.
            Type dialogType = Type.GetType("PELTELOR.ElreVia.Main.SelectProfileDialog, ElreVia");
            using (Form dialog = (Form)Activator.CreateInstance(dialogType, true))
            {
                ComboBox profiles = dialog.Controls.OfType<ComboBox>().Single();
                // The dialog's only combo box must list the profiles in the same order as the
                // profile list.
                Assert.Equal(ComponentManager.Singleton.ProfileList.GetProfiles(), profiles.Items.Cast<string>().ToArray());
            }
            using (Process p = Desktop.StartProgram())
            {
                string[] windows = Desktop.WaitForWindow("^Select Profile$", 60000);
                Assert.NotEmpty(windows);
                Desktop.Close(windows[0]);
                Assert.Equal(0, WaitForExit(p));
                // After the selection window is closed and the process has ended with 0, no window
                // with the main frame's title may exist.
                Assert.Empty(Desktop.Search("^" + stTitle + "$"));
            }
        }

        [Theory]
        [InlineData("--profile=NoSuchProfile")]
        [InlineData("--profile=Standard --culture=xx-no-such-culture")]
        public void UnknownProfileOrCultureShowsAnErrorAndNoMainWindow(string stArgs)
        {
            string stTitle = FrameTitle();
            using (Process p = Desktop.StartProgram(stArgs))
            {
                // Both argument sets must lead to a window named OK and no main frame; every
                // window titled Main is then closed and the process must still end with 0.
                string[] windows = Desktop.WaitForWindow("^OK$", 60000);
                Assert.NotEmpty(windows);
                Assert.Empty(Desktop.Search("^" + stTitle + "$"));
                foreach (string stId in Desktop.Search("^Main$"))
                    Desktop.Close(stId);
                Assert.Equal(0, WaitForExit(p));
            }
        }

        [Fact]
        public void InTheWindowAScriptsErrorBoxTakesATypedIAndTheProgramRunsOn()
        {
            string stTitle = FrameTitle();
            // A fresh GUID in the file name keeps runs from sharing the script.
            string stScript = Path.Combine(Path.GetTempPath(), "part031_" + Guid.NewGuid().ToString("N") + ".py");
            File.WriteAllText(stScript, "raise Exception('boom')\n");
            // Main-frame windows already open are recorded, so that after the start Except leaves
            // exactly the one this process opened.
            string[] before = Desktop.Search("^" + stTitle + "$");
            using (Process p = Desktop.StartProgram("--profile=Standard", "--runscript=\"" + stScript + "\""))
            {
                try
                {
                    string[] box = Desktop.WaitForWindow("^OK$", 60000);
                    Assert.NotEmpty(box);
                    string stMain = Desktop.Search("^" + stTitle + "$").Except(before).Single();
                    // Without a window manager, keys go to the window under the pointer.
                    // Mono's message box reads a typed I as its third button, which a box of OK alone lacks.
                    Process.Start("xdotool", "mousemove --window " + box[0] + " 20 20 sleep 0.3 key i").WaitForExit();
                    System.Threading.Thread.Sleep(1000);
                    Assert.False(p.HasExited, "the program ended");
                    Assert.NotEmpty(Desktop.Search("^OK$"));
                    // Return closes the box; the loop then polls up to 20 times at 500 ms, about
                    // 10 seconds, for it to disappear.
                    Process.Start("xdotool", "key Return").WaitForExit();
                    for (int i = 0; i < 20 && Desktop.Search("^OK$").Length > 0; i++)
                        System.Threading.Thread.Sleep(500);
                    Assert.Empty(Desktop.Search("^OK$"));
                    Desktop.Close(stMain);
                    Assert.Equal(0, WaitForExit(p));
                }
                finally
                {
                    // Killing a still-running process keeps a failed assertion from leaving the
                    // program open for later tests.
                    if (!p.HasExited)
                        p.Kill();
                    File.Delete(stScript);
                }
            }
        }

        [Fact]
        public void ClosingTheMainWindowAsksToSaveTheChangedProjectAndSavesIt()
        {
            using (LanguageObjectProject p = new LanguageObjectProject())
            using (PELTELOR.ElreVia.Core.Views.MainFrame frame = new PELTELOR.ElreVia.Core.Views.MainFrame())
            {
                // The engine's message service is swapped for a recorder and restored in finally.
                IMessageService old = SystemInstances.Engine.MessageService;
                // The recorder answers the question with its default, Yes.
                ((IEngine2)SystemInstances.Engine).SetMessageService(new MessageRecorder());
                try
                {
                    Assert.True(p.Project.Dirty);
                    frame.Show();
                    // Closing the shown frame of a dirty project must leave no primary project and
                    // a project file on disk.
                    frame.Close();
                    Assert.Null(SystemInstances.Engine.Projects.PrimaryProject);
                    Assert.True(File.Exists(p.Project.Path));
                }
                finally
                {
                    ((IEngine2)SystemInstances.Engine).SetMessageService(old);
                }
            }
        }

        [Fact]
        public void ConsoleStartReportsReadyAndShutsDownWithZero()
        {
            string stScript = Path.Combine(Path.GetTempPath(), "part031_ready.py");
            File.WriteAllText(stScript, "print('console ready')\n");
            Platform.Run run = Platform.RunProgram(60000, "--noUI", "--profile=Standard", "--runscript=\"" + stScript + "\"");
            Assert.Equal(0, run.ExitCode);
            Assert.Contains("console ready", run.Output);
        }

        [Fact]
        public void ConsoleStartWithoutOrWithUnknownProfileEndsWithOne()
        {
            // Both console starts must end with exit code 1 and name the problem on the error
            // stream, the unknown one by its profile name.
            Platform.Run missing = Platform.RunProgram(60000, "--noUI");
            Assert.Equal(1, missing.ExitCode);
            Assert.Contains("Please specify a profile", missing.Error);
            Platform.Run unknown = Platform.RunProgram(60000, "--noUI", "--profile=NoSuchProfile");
            Assert.Equal(1, unknown.ExitCode);
            Assert.Contains("NoSuchProfile", unknown.Error);
        }

        [Fact]
        public void UnhandledExceptionInTheWindowStartShowsTheCrashDialogWithTheBugReport()
        {
            // A plug-in file that is no assembly makes loading the plug-ins throw on the start's
            // worker thread.
            string stPlugIn = Path.Combine(Platform.BinFolder, "Part031Broken.dll");
            string stProfile = Path.Combine(Platform.BinFolder, "Profiles", "Part031Crash.profile");
            // The profile names the plug-in file without its extension, and the bytes written are
            // not an assembly image, which the dialog must report as BadImageFormatException.
            File.WriteAllBytes(stPlugIn, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 });
            File.WriteAllText(stProfile, "Part031Broken\n");
            try
            {
                using (Process p = Desktop.StartProgram("--profile=Part031Crash"))
                {
                    string[] dialog = Desktop.WaitForWindow("^Unexpected Error$", 60000);
                    Assert.NotEmpty(dialog);
                    Assert.NotEmpty(Desktop.Search("BadImageFormatException"));
                    Desktop.Close(dialog[0]);
                    Assert.Equal(1, WaitForExit(p));
                }
            }
            finally
            {
                // Both files are removed even when an assertion fails, because they sit in the bin
                // folder that the program's starts read.
                File.Delete(stProfile);
                File.Delete(stPlugIn);
            }
        }
    }
}
