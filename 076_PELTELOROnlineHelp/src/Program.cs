using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using PELTELOR.ElreVia.HtmlHelp;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.OnlineHelp
{
    /// <summary>
    /// The help viewer's start (OnlineHelp2.exe, started by the program's online help service):
    /// --rootchm=&lt;help file&gt; [--fallbackrootchm=] --pid=&lt;the program's process id&gt; --syncfile=&lt;file&gt;
    /// [--culture=] [--extensionfolder=] [--logfile=]. Once its window shows, it serves the program's
    /// calls (RemoteOnlineHelpClient) and deletes the sync file, for which the program waits; it ends
    /// with the program.
    /// </summary>
    public static class Program
    {
        /// <summary>The help file shown.</summary>
        public static HtmlHelpSystem Help { get; set; }

        /// <summary>The file into which the navigations are written, or null.</summary>
        public static string Logfile { get; set; }

        public static UrlMappingTable UrlMappingTable { get; set; }

        private static MainForm s_form;

        [STAThread]
        static int Main()
        {
            CommandLine cmdLine = new CommandLine();
            string stSyncFile = cmdLine.GetOptionValue("syncfile");
            try
            {
                string stCulture = cmdLine.GetOptionValue("culture");
                if (!string.IsNullOrEmpty(stCulture))
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo(stCulture);
                Logfile = cmdLine.GetOptionValue("logfile");
                UrlMappingTable = new UrlMappingTable(cmdLine.GetOptionValue("extensionfolder"));
                Help = new HtmlHelpSystem();
                Help.OpenFile(cmdLine.GetOptionValue("rootchm"));

                Application.EnableVisualStyles();
                s_form = new MainForm();
                string stPid = cmdLine.GetOptionValue("pid");
                s_form.Shown += (s, e) =>
                {
                    if (stPid != null)
                        Serve(int.Parse(stPid));
                    DeleteSyncFile(stSyncFile);
                };
                Application.Run(s_form);
                Properties.Settings.Default.Save();
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
            finally
            {
                // The program waits until the sync file is gone, also where the viewer can't start.
                DeleteSyncFile(stSyncFile);
            }
        }

        private static void DeleteSyncFile(string stSyncFile)
        {
            if (!string.IsNullOrEmpty(stSyncFile) && File.Exists(stSyncFile))
                File.Delete(stSyncFile);
        }

        /// <summary>Listens on 127.0.0.1 for the program's calls (the port and this process's id go into
        /// the port file of the program's process) and closes the window when the program has ended.</summary>
        private static void Serve(int nProgramPid)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            File.WriteAllText(RemoteOnlineHelpClient.GetPortFile(nProgramPid),
                ((IPEndPoint)listener.LocalEndpoint).Port + Environment.NewLine + Process.GetCurrentProcess().Id + Environment.NewLine);
            Thread accept = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = listener.AcceptTcpClient();
                        Thread serve = new Thread(() => ServeClient(client)) { IsBackground = true };
                        serve.Start();
                    }
                }
                catch (SocketException)
                {
                    // The listener was stopped as the window closed (while the thread waited in accept).
                }
                catch (InvalidOperationException)
                {
                    // The listener was stopped as the window closed (before the thread's next accept).
                }
            }) { IsBackground = true };
            accept.Start();
            // Mono's end of the process can wait for ever for a thread that its abort missed in accept():
            // the listener is closed with the window, which ends the thread first.
            s_form.FormClosed += (s, e) => listener.Stop();

            System.Windows.Forms.Timer watch = new System.Windows.Forms.Timer { Interval = 1000 };
            watch.Tick += (s, e) =>
            {
                bool bRunning;
                try
                {
                    bRunning = !Process.GetProcessById(nProgramPid).HasExited;
                }
                catch (ArgumentException)
                {
                    bRunning = false;
                }
                if (!bRunning)
                {
                    watch.Stop();
                    File.Delete(RemoteOnlineHelpClient.GetPortFile(nProgramPid));
                    s_form.Close();
                }
            };
            watch.Start();
        }

        /// <summary>One call a line: the command and its arguments separated by tabs; the answer is "OK" or the error.</summary>
        private static void ServeClient(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                StreamReader reader = new StreamReader(stream, Encoding.UTF8);
                StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true };
                string stLine;
                while ((stLine = reader.ReadLine()) != null)
                {
                    string[] parts = stLine.Split('\t');
                    string[] args = new string[parts.Length - 1];
                    Array.Copy(parts, 1, args, 0, args.Length);
                    try
                    {
                        switch (parts[0])
                        {
                            case "ShowContents": s_form.ShowContents(); break;
                            case "ShowIndex": s_form.ShowIndex(); break;
                            case "ShowSearch": s_form.ShowSearch(); break;
                            case "ShowHomepage": s_form.ShowHomepage(); break;
                            case "ShowTopic": s_form.ShowTopic(args[0]); break;
                            case "ShowTopic2": s_form.ShowTopic2(args); break;
                            case "ShowIndexResult": s_form.ShowIndexResult(args[0]); break;
                            default: throw new ArgumentException("Unknown call: " + parts[0]);
                        }
                        s_form.ActivateAndBringToFront();
                        writer.WriteLine("OK");
                    }
                    catch (Exception e)
                    {
                        writer.WriteLine(e.Message.Replace('\n', ' ').Replace('\r', ' '));
                    }
                }
            }
        }
    }
}
