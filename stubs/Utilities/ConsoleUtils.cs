// Part of the stand-in for the platform: reads a line from the console key by key, letting a handler
// accept, refuse or submit each key. With redirected input the line is read whole and each of its
// characters goes through the same rules.
using System;
using System.Text;

namespace PELTELOR.ElreVia.Utilities
{
    public static class ConsoleUtils
    {
        public enum ProcessState
        {
            HandlingOwnKeyChange,
            KeyForbidden,
            SubmitWasPerformed,
            /// <summary>The handler ends the read; ReadLine returns null.</summary>
            Terminate
        }

        /// <summary>
        /// Returns the line, or null when the read is cancellable and Escape (or the end of the
        /// input) cancels it. Characters that the filter refuses are dropped.
        /// </summary>
        public static string ReadLine(bool bCancellable, Func<char, bool> filter, bool bEchoHidden)
        {
            return ReadLine(bCancellable, filter, bEchoHidden, null);
        }

        public static string ReadLine(bool bCancellable, Func<char, bool> filter, bool bEchoHidden, Func<StringBuilder, ConsoleKeyInfo, ProcessState> keyHandler)
        {
            StringBuilder buffer = new StringBuilder();
            if (Console.IsInputRedirected)
            {
                string stLine = Console.ReadLine();
                if (stLine == null)
                    return bCancellable ? null : string.Empty;
                foreach (char c in stLine)
                {
                    bool bTerminate;
                    if (Accept(buffer, new ConsoleKeyInfo(c, 0, false, false, false), filter, keyHandler, out bTerminate))
                        return bTerminate ? null : buffer.ToString();
                }
                return buffer.ToString();
            }
            while (true)
            {
                ConsoleKeyInfo key = Console.ReadKey(true);
                if (key.Key == ConsoleKey.Enter)
                {
                    Console.WriteLine();
                    return buffer.ToString();
                }
                if (key.Key == ConsoleKey.Escape && bCancellable)
                {
                    Console.WriteLine();
                    return null;
                }
                if (key.Key == ConsoleKey.Backspace)
                {
                    if (buffer.Length > 0)
                    {
                        buffer.Length--;
                        Console.Write("\b \b");
                    }
                    continue;
                }
                int nBefore = buffer.Length;
                bool bTerminate;
                bool bSubmit = Accept(buffer, key, filter, keyHandler, out bTerminate);
                if (!bEchoHidden && buffer.Length > nBefore)
                    Console.Write(buffer.ToString(nBefore, buffer.Length - nBefore));
                if (bSubmit)
                {
                    Console.WriteLine();
                    return bTerminate ? null : buffer.ToString();
                }
            }
        }

        /// <summary>Applies one key; true where the handler submitted the line or ended the read (bTerminate).</summary>
        private static bool Accept(StringBuilder buffer, ConsoleKeyInfo key, Func<char, bool> filter, Func<StringBuilder, ConsoleKeyInfo, ProcessState> keyHandler, out bool bTerminate)
        {
            bTerminate = false;
            if (keyHandler != null)
            {
                ProcessState state = keyHandler(buffer, key);
                if (state == ProcessState.Terminate)
                {
                    bTerminate = true;
                    return true;
                }
                if (state == ProcessState.SubmitWasPerformed)
                    return true;
                if (state == ProcessState.KeyForbidden)
                    return false;
            }
            if (filter == null || filter(key.KeyChar) || char.IsWhiteSpace(key.KeyChar))
                buffer.Append(key.KeyChar);
            return false;
        }
    }
}
