using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 088, the online help service, from the program's console start: Help > Contents (batch "help
    /// contents") starts the viewer OnlineHelp2.exe (part 076) on the help file of the program's help folder
    /// (Online Help/en/ElreVia.chm: the small Data/OnlineHelp/Help.chm) with the log file of
    /// --onlinehelplogfile; a topic asked of the viewer is written to the log.
    /// </summary>
    public class Part088_OnlineHelp : IDisposable
    {
        private readonly string _stTemp = Path.Combine(Path.GetTempPath(), "Part088_" + Guid.NewGuid().ToString("N"));
        private readonly string _stHelpFolder = Path.Combine(Platform.BinFolder, "Online Help", "en");

        public Part088_OnlineHelp()
        {
            Directory.CreateDirectory(_stTemp);
            Directory.CreateDirectory(_stHelpFolder);
            File.Copy(Path.Combine(Platform.BinFolder, "Data", "OnlineHelp", "Help.chm"), Path.Combine(_stHelpFolder, "ElreVia.chm"), true);
        }

        public void Dispose()
        {
            File.Delete(Path.Combine(_stHelpFolder, "ElreVia.chm"));
            Directory.Delete(_stTemp, true);
        }

        private static bool WaitUntilEnded(int nPid, int nTimeoutMs)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < nTimeoutMs)
            {
                try
                {
                    if (Process.GetProcessById(nPid).HasExited)
                        return true;
                }
                catch (ArgumentException)
                {
                    return true;
                }
                System.Threading.Thread.Sleep(200);
            }
            return false;
        }

        [Fact]
        public void F1InTheProjectCompareViewInFrontOpensTheViewerAtTheViewsTopic()
        {
            string stA = Path.Combine(_stTemp, "A.project");
            string stB = Path.Combine(_stTemp, "B.project");
            using (LanguageObjectProject project = new LanguageObjectProject())
            {
                project.Project.Save();
                File.Copy(project.Project.Path, stA);
                project.AddPou("P", "PROGRAM P\nVAR\nEND_VAR");
                project.Project.Save();
                File.Copy(project.Project.Path, stB);
            }
            string stLog = Path.Combine(_stTemp, "help.log");
            using (Process program = Desktop.StartProgram("--profile=Standard", "--compare", "\"" + stA + "\"", "\"" + stB + "\"", "--onlinehelplogfile=\"" + stLog + "\""))
            {
                try
                {
                    string[] page = Desktop.WaitForWindow("^Project Compare$", 60000);
                    Assert.NotEmpty(Desktop.WaitForWindow("^B\\.project \\(", 60000));
                    // A click into the window gives it the keyboard; F1 asks the view in front for its topic.
                    Process.Start("xdotool", "mousemove --window " + page[0] + " 200 200 click 1").WaitForExit();
                    Process.Start("xdotool", "key F1").WaitForExit();
                    Stopwatch watch = Stopwatch.StartNew();
                    while (!(File.Exists(stLog) && File.ReadAllText(stLog).Contains("project_compare.htm")) && watch.ElapsedMilliseconds < 60000)
                        System.Threading.Thread.Sleep(300);
                    Assert.Contains("---------- NAVIGATION ----------", File.ReadAllText(stLog));
                    Assert.Contains("core.FileCommands.File.chm::/project_compare.htm", File.ReadAllText(stLog));
                }
                finally
                {
                    // The viewer, ending with the program, holds the program's output pipes, whose reads are pending
                    // here: it ends before they are closed, else such a read goes on in the next file opened under
                    // the pipe's number (the next test's File.Copy of the help file spun on the bytes it took).
                    string stPortFile = Path.Combine(Path.GetTempPath(), "ElreVia.OnlineHelp." + program.Id + ".port");
                    int nViewerPid = File.Exists(stPortFile) ? int.Parse(File.ReadAllLines(stPortFile)[1]) : -1;
                    program.Kill();
                    program.WaitForExit();
                    if (!WaitUntilEnded(nViewerPid, 30000))
                        Process.GetProcessById(nViewerPid).Kill();
                }
            }
        }

        [Fact]
        public void HelpContentsStartsTheViewerWithTheLogFile()
        {
            string stLog = Path.Combine(_stTemp, "help.log");
            string stDone = Path.Combine(_stTemp, "done");
            string stScript = Path.Combine(_stTemp, "help.py");
            File.WriteAllText(stScript,
                "import System\n" +
                "system.commands[system.search_command_guid('help', 'contents')].execute()\n" +
                "while not System.IO.File.Exists(r'" + stDone + "'):\n" +
                "    system.delay(200)\n");

            using (Process program = Desktop.StartProgram("--noUI", "--profile=Standard", "--runscript=\"" + stScript + "\"", "--onlinehelplogfile=\"" + stLog + "\""))
            {
                // The viewer serves the program's calls on the port that it leaves in the port file of the program's process.
                string stPortFile = Path.Combine(Path.GetTempPath(), "ElreVia.OnlineHelp." + program.Id + ".port");
                Stopwatch watch = Stopwatch.StartNew();
                while (!File.Exists(stPortFile) && watch.ElapsedMilliseconds < 60000)
                    System.Threading.Thread.Sleep(200);
                string[] port = File.ReadAllLines(stPortFile);
                int nViewerPid = int.Parse(port[1]);

                // A topic, as the program's context help asks it.
                string stTopic = "ms-its:" + Path.Combine(_stHelpFolder, "ElreVia.chm") + "::/motor.htm";
                using (TcpClient client = new TcpClient("127.0.0.1", int.Parse(port[0])))
                {
                    StreamWriter writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false)) { AutoFlush = true };
                    writer.WriteLine("ShowTopic\t" + stTopic);
                    Assert.Equal("OK", new StreamReader(client.GetStream()).ReadLine());
                }

                File.WriteAllText(stDone, string.Empty);
                Assert.True(program.WaitForExit(60000), "the program did not end");
                // The viewer ends with the program (it is no child of this process: its end is polled).
                Assert.True(WaitUntilEnded(nViewerPid, 30000), "the viewer did not end");
                string stLogText = File.ReadAllText(stLog);
                Assert.Contains("---------- NAVIGATION ----------", stLogText);
                Assert.Contains(stTopic, stLogText);
            }
        }
    }
}
