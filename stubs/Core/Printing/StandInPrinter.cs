// Part of the stand-in for the platform: stands in for a printer. Under Mono, System.Drawing finds its
// printers through libcups, which asks the CUPS server named by CUPS_SERVER (IPP over HTTP) for the
// printers and fetches a printer's PPD (/printers/<name>.ppd) for its paper sizes. Where no CUPS_SERVER
// is set, the platform starts this plain print server on this machine (loopback, a free port) before any
// printer is used and sets CUPS_SERVER to it: one PostScript printer with a fixed description (A4 and
// Letter, 300 dpi), which accepts the jobs sent to it and keeps them as completed (their data is dropped).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace PELTELOR.ElreVia.Core.Printing
{
    internal static class StandInPrinter
    {
        internal const string PrinterName = "ElreVia_Printer";

        // System.Drawing cuts each paper dimension (points * 100 / 72) to whole hundredths of an inch and
        // knows A4 only as 827 x 1169, so A4's width is 595.5 points here (595 would make a custom 826).
        private const string Ppd =
            "*PPD-Adobe: \"4.3\"\n" +
            "*FormatVersion: \"4.3\"\n" +
            "*LanguageVersion: English\n" +
            "*LanguageEncoding: ISOLatin1\n" +
            "*ModelName: \"Stand-in PostScript printer\"\n" +
            "*NickName: \"Stand-in PostScript printer\"\n" +
            "*ColorDevice: False\n" +
            "*LandscapeOrientation: Plus90\n" +
            "*OpenUI *PageSize/Media Size: PickOne\n" +
            "*DefaultPageSize: A4\n" +
            "*PageSize A4/A4: \"<</PageSize[595 842]>>setpagedevice\"\n" +
            "*PageSize Letter/US Letter: \"<</PageSize[612 792]>>setpagedevice\"\n" +
            "*CloseUI: *PageSize\n" +
            "*OpenUI *InputSlot/Media Source: PickOne\n" +
            "*DefaultInputSlot: Auto\n" +
            "*InputSlot Auto/Automatic: \"\"\n" +
            "*CloseUI: *InputSlot\n" +
            "*DefaultImageableArea: A4\n" +
            "*ImageableArea A4/A4: \"18 36 577 806\"\n" +
            "*ImageableArea Letter/US Letter: \"18 36 594 756\"\n" +
            "*DefaultPaperDimension: A4\n" +
            "*PaperDimension A4/A4: \"595.5 842\"\n" +
            "*PaperDimension Letter/US Letter: \"612 792\"\n" +
            "*OpenUI *Resolution/Resolution: PickOne\n" +
            "*DefaultResolution: 300dpi\n" +
            "*Resolution 300dpi/300 DPI: \"<</HWResolution[300 300]>>setpagedevice\"\n" +
            "*CloseUI: *Resolution\n";

        private static readonly object s_lock = new object();
        private static readonly Dictionary<int, int> s_jobStates = new Dictionary<int, int>();
        private static TcpListener s_listener;
        private static string s_server;

        /// <summary>Starts the printer and names it as the CUPS server, unless one is named already.</summary>
        internal static void Start()
        {
            if (Environment.OSVersion.Platform != PlatformID.Unix || s_listener != null || !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("CUPS_SERVER")))
                return;
            s_listener = new TcpListener(IPAddress.Loopback, 0);
            s_listener.Start();
            s_server = "localhost:" + ((IPEndPoint)s_listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true, Name = "Stand-in printer" }.Start();
            Environment.SetEnvironmentVariable("CUPS_SERVER", s_server);
        }

        private static void Accept()
        {
            while (true)
            {
                TcpClient client = s_listener.AcceptTcpClient();
                new Thread(Serve) { IsBackground = true }.Start(client);
            }
        }

        /// <summary>HTTP/1.1 with keep-alive: IPP requests by POST, the PPD by GET.</summary>
        private static void Serve(object state)
        {
            using (TcpClient client = (TcpClient)state)
            using (Stream stream = new BufferedStream(client.GetStream()))
            {
                Stream output = client.GetStream();
                try
                {
                    for (string stRequest = ReadLine(stream); !string.IsNullOrEmpty(stRequest); stRequest = ReadLine(stream))
                    {
                        Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        for (string stLine = ReadLine(stream); !string.IsNullOrEmpty(stLine); stLine = ReadLine(stream))
                        {
                            int nColon = stLine.IndexOf(':');
                            if (nColon > 0)
                                headers[stLine.Substring(0, nColon).Trim()] = stLine.Substring(nColon + 1).Trim();
                        }
                        string stValue;
                        if (headers.TryGetValue("Expect", out stValue) && stValue.StartsWith("100", StringComparison.Ordinal))
                            Write(output, "HTTP/1.1 100 Continue\r\n\r\n");
                        byte[] body = ReadBody(stream, headers);
                        string[] request = stRequest.Split(' ');
                        // Every POST is answered as an IPP request whatever its path, where a CUPS
                        // server routes requests by their path; GET is answered only for the PPD
                        // path.
                        if (request[0] == "POST")
                            Respond(output, "200 OK", "application/ipp", Ipp(body));
                        else if (request[0] == "GET" && request.Length > 1 && request[1] == "/printers/" + PrinterName + ".ppd")
                            Respond(output, "200 OK", "application/vnd.cups-ppd", Encoding.ASCII.GetBytes(Ppd));
                        else
                            Respond(output, "404 Not Found", "text/plain", new byte[0]);
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        private static string ReadLine(Stream stream)
        {
            StringBuilder sb = new StringBuilder();
            for (int b = stream.ReadByte(); b >= 0 && b != '\n'; b = stream.ReadByte())
                if (b != '\r')
                    sb.Append((char)b);
            return sb.ToString();
        }

        private static byte[] ReadBody(Stream stream, Dictionary<string, string> headers)
        {
            MemoryStream body = new MemoryStream();
            string stValue;
            if (headers.TryGetValue("Transfer-Encoding", out stValue) && stValue.Equals("chunked", StringComparison.OrdinalIgnoreCase))
            {
                for (int nSize = ChunkSize(ReadLine(stream)); nSize > 0; nSize = ChunkSize(ReadLine(stream)))
                {
                    Copy(stream, body, nSize);
                    ReadLine(stream);
                }
                while (ReadLine(stream).Length > 0)
                {
                }
            }
            else if (headers.TryGetValue("Content-Length", out stValue))
                Copy(stream, body, int.Parse(stValue));
            return body.ToArray();
        }

        private static int ChunkSize(string stLine)
        {
            int nExtension = stLine.IndexOf(';');
            return Convert.ToInt32((nExtension < 0 ? stLine : stLine.Substring(0, nExtension)).Trim(), 16);
        }

        private static void Copy(Stream from, Stream to, int nCount)
        {
            byte[] buffer = new byte[8192];
            while (nCount > 0)
            {
                int nRead = from.Read(buffer, 0, Math.Min(buffer.Length, nCount));
                if (nRead <= 0)
                    throw new IOException("The connection ended within a request.");
                to.Write(buffer, 0, nRead);
                nCount -= nRead;
            }
        }

        private static void Write(Stream stream, string st)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(st);
            stream.Write(bytes, 0, bytes.Length);
        }

        private static void Respond(Stream stream, string stStatus, string stContentType, byte[] body)
        {
            Write(stream, "HTTP/1.1 " + stStatus + "\r\nContent-Type: " + stContentType + "\r\nContent-Length: " + body.Length + "\r\n\r\n");
            stream.Write(body, 0, body.Length);
        }

        /// <summary>Answers an IPP request (RFC 8010 encoding): the printer's attributes, and the jobs
        /// created, printed or sent to it.</summary>
        private static byte[] Ipp(byte[] request)
        {
            int nOperation = request[2] << 8 | request[3];
            Dictionary<string, byte[]> attributes = new Dictionary<string, byte[]>();
            for (int i = 8; i < request.Length && request[i] != 0x03; )
            {
                if (request[i] < 0x10)
                {
                    i++;
                    continue;
                }
                int nNameLength = request[i + 1] << 8 | request[i + 2];
                string stName = Encoding.UTF8.GetString(request, i + 3, nNameLength);
                i += 3 + nNameLength;
                int nValueLength = request[i] << 8 | request[i + 1];
                // Extra values of a multi-valued attribute come with an empty name and are skipped
                // here, so only the first value of each attribute is kept.
                if (nNameLength > 0)
                {
                    byte[] value = new byte[nValueLength];
                    Array.Copy(request, i + 2, value, 0, nValueLength);
                    attributes[stName] = value;
                }
                i += 2 + nValueLength;
            }

            MemoryStream response = new MemoryStream();
            lock (s_lock)
            {
                int nStatus = 0x0000;
                int nJob = 0;
                byte[] value;
                // Only CUPS-Get-Default (0x4001) and CUPS-Get-Printers (0x4002) go without a
                // printer-uri; any other request must name this printer or gets
                // client-error-not-found (0x0406). Print-Job (0x0002) completes its job at once
                // (state 9) with its document dropped. Create-Job (0x0005) leaves the job pending
                // (3) until Send-Document (0x0006), which completes it even without last-document,
                // where a CUPS server keeps the job open for more documents. Operations other than
                // these and Get-Printer-Attributes (0x000B), such as Get-Jobs or Cancel-Job, get
                // server-error-operation-not-supported (0x0501), though a CUPS server carries them
                // out.
                if (nOperation != 0x4001 && nOperation != 0x4002 && (!attributes.TryGetValue("printer-uri", out value) || !Encoding.UTF8.GetString(value).EndsWith("/printers/" + PrinterName, StringComparison.Ordinal)))
                    nStatus = 0x0406;
                else if (nOperation == 0x0002 || nOperation == 0x0005)
                    s_jobStates[nJob = s_jobStates.Count + 1] = nOperation == 0x0002 ? 9 : 3;
                else if (nOperation == 0x0006 && attributes.TryGetValue("job-id", out value) && s_jobStates.ContainsKey(nJob = value[0] << 24 | value[1] << 16 | value[2] << 8 | value[3]))
                    s_jobStates[nJob] = 9;
                else if (nOperation == 0x0006)
                    nStatus = 0x0406;
                else if (nOperation != 0x4001 && nOperation != 0x4002 && nOperation != 0x000B)
                    nStatus = 0x0501;

                response.Write(request, 0, 2);
                response.Write(new byte[] { (byte)(nStatus >> 8), (byte)nStatus }, 0, 2);
                response.Write(request, 4, 4);
                response.WriteByte(0x01);
                Attribute(response, 0x47, "attributes-charset", Text("utf-8"));
                Attribute(response, 0x48, "attributes-natural-language", Text("en"));
                if (nStatus == 0 && nJob > 0)
                {
                    response.WriteByte(0x02);
                    Attribute(response, 0x21, "job-id", Int(nJob));
                    Attribute(response, 0x45, "job-uri", Text("ipp://" + s_server + "/jobs/" + nJob));
                    Attribute(response, 0x23, "job-state", Int(s_jobStates[nJob]));
                    Attribute(response, 0x44, "job-state-reasons", Text(s_jobStates[nJob] == 9 ? "job-completed-successfully" : "none"));
                }
                else if (nStatus == 0)
                {
                    int nQueued = 0;
                    foreach (int nState in s_jobStates.Values)
                        if (nState < 7)
                            nQueued++;
                    // Each printer query gets this same fixed set whatever requested-attributes
                    // asks for, where a CUPS server returns only the attributes requested.
                    response.WriteByte(0x04);
                    Attribute(response, 0x45, "printer-uri-supported", Text("ipp://" + s_server + "/printers/" + PrinterName));
                    Attribute(response, 0x44, "uri-security-supported", Text("none"));
                    Attribute(response, 0x44, "uri-authentication-supported", Text("none"));
                    Attribute(response, 0x42, "printer-name", Text(PrinterName));
                    Attribute(response, 0x41, "printer-info", Text("Stand-in printer"));
                    Attribute(response, 0x41, "printer-make-and-model", Text("Stand-in PostScript printer"));
                    Attribute(response, 0x23, "printer-state", Int(nQueued > 0 ? 4 : 3));
                    Attribute(response, 0x44, "printer-state-reasons", Text("none"));
                    Attribute(response, 0x22, "printer-is-accepting-jobs", new byte[] { 1 });
                    Attribute(response, 0x23, "printer-type", Int(0x20004));
                    Attribute(response, 0x21, "queued-job-count", Int(nQueued));
                    Attribute(response, 0x49, "document-format-supported", Text("application/postscript"));
                }
            }
            response.WriteByte(0x03);
            return response.ToArray();
        }

        private static void Attribute(Stream stream, byte tag, string stName, byte[] value)
        {
            byte[] name = Encoding.UTF8.GetBytes(stName);
            stream.WriteByte(tag);
            stream.Write(new byte[] { (byte)(name.Length >> 8), (byte)name.Length }, 0, 2);
            stream.Write(name, 0, name.Length);
            stream.Write(new byte[] { (byte)(value.Length >> 8), (byte)value.Length }, 0, 2);
            stream.Write(value, 0, value.Length);
        }

        private static byte[] Text(string st)
        {
            return Encoding.UTF8.GetBytes(st);
        }

        private static byte[] Int(int n)
        {
            return new byte[] { (byte)(n >> 24), (byte)(n >> 16), (byte)(n >> 8), (byte)n };
        }
    }
}
