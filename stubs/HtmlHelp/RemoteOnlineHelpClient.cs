// Part of the stand-in for the platform: the program's connection to its help viewer (OnlineHelp2.exe,
// part 076, started by part 088 with --pid=<the program's process id>). The viewer listens on a TCP
// port of 127.0.0.1 that it writes into the port file of that process id (the port, then the viewer's
// own process id, a line each); each call is one line, the
// command and its arguments separated by tabs, answered by a line "OK" or the error.
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace PELTELOR.ElreVia.HtmlHelp
{
    public class RemoteOnlineHelpClient
    {
        private TcpClient _client;
        private StreamReader _reader;
        private StreamWriter _writer;

        /// <summary>The file in which the viewer of the program with that process id leaves its port.</summary>
        public static string GetPortFile(int nProcessId)
        {
            return Path.Combine(Path.GetTempPath(), "ElreVia.OnlineHelp." + nProcessId + ".port");
        }

        /// <summary>Connects to the viewer that this process started.</summary>
        public void Attach()
        {
            int nPort = int.Parse(File.ReadAllLines(GetPortFile(Process.GetCurrentProcess().Id))[0]);
            _client = new TcpClient();
            _client.Connect("127.0.0.1", nPort);
            NetworkStream stream = _client.GetStream();
            _reader = new StreamReader(stream, Encoding.UTF8);
            _writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true };
        }

        public void Detach()
        {
            if (_client != null)
                _client.Close();
            _client = null;
        }

        private void Call(string stCommand, params string[] args)
        {
            if (_client == null)
                throw new InvalidOperationException("The online help viewer is not attached.");
            _writer.WriteLine(stCommand + (args.Length > 0 ? "\t" + string.Join("\t", args) : string.Empty));
            string stReply = _reader.ReadLine();
            if (stReply != "OK")
                throw new InvalidOperationException(stReply ?? "The online help viewer has ended.");
        }

        public void ShowContents()
        {
            Call("ShowContents");
        }

        public void ShowIndex()
        {
            Call("ShowIndex");
        }

        public void ShowSearch()
        {
            Call("ShowSearch");
        }

        public void ShowHomepage()
        {
            Call("ShowHomepage");
        }

        public void ShowTopic(string stUrl)
        {
            Call("ShowTopic", stUrl);
        }

        public void ShowTopic2(string[] urls)
        {
            Call("ShowTopic2", urls);
        }

        public void ShowIndexResult(string stKeyword)
        {
            Call("ShowIndexResult", stKeyword);
        }
    }
}
