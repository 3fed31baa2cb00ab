/*
  * @brief This file contains the cache of the lines of script files.
  */

using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Scripting.Hosting;

namespace PELTELOR.ElreVia.ScriptEngine
{
    /// <summary>
    /// Keeps the lines of each script file read, as long as the file is not changed. Sources that
    /// are no file are read anew each time.
    /// </summary>
    internal static class SourceLineCache
    {
        private static readonly string[] LINE_ENDS = new string[] { "\r\n", "\n", "\r" };

        private static readonly Dictionary<string, Entry> s_cache =
            new Dictionary<string, Entry>(StringComparer.OrdinalIgnoreCase);

        internal static IList<string> GetSource(ScriptSource source)
        {
            if (source == null)
                throw new ArgumentNullException("source");

            string stPath = FullPath(source.Path);
            if (stPath == null || !File.Exists(stPath))
                return ReadLines(source);

            DateTime writeTime = File.GetLastWriteTimeUtc(stPath);
            lock (s_cache)
            {
                Entry entry;
                if (s_cache.TryGetValue(stPath, out entry) && entry.WriteTime == writeTime)
                    return entry.Lines;

                entry = new Entry(writeTime, ReadLines(source));
                s_cache[stPath] = entry;
                return entry.Lines;
            }
        }

        /// <summary>
        /// Drops the lines of each file that was changed or removed since it was read. Runs before
        /// each script run (Executing).
        /// </summary>
        internal static void CheckFileDates(object sender, ScriptExecutionEventArgs e)
        {
            lock (s_cache)
            {
                List<string> stale = new List<string>();
                foreach (KeyValuePair<string, Entry> pathAndEntry in s_cache)
                {
                    if (!File.Exists(pathAndEntry.Key)
                        || File.GetLastWriteTimeUtc(pathAndEntry.Key) != pathAndEntry.Value.WriteTime)
                        stale.Add(pathAndEntry.Key);
                }
                foreach (string stPath in stale)
                    s_cache.Remove(stPath);
            }
        }

        private static IList<string> ReadLines(ScriptSource source)
        {
            string stCode = source.GetCode() ?? "";
            return stCode.Split(LINE_ENDS, StringSplitOptions.None);
        }

        private static string FullPath(string stPath)
        {
            if (string.IsNullOrEmpty(stPath))
                return null;
            try
            {
                return Path.GetFullPath(stPath);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private class Entry
        {
            internal Entry(DateTime writeTime, IList<string> lines)
            {
                WriteTime = writeTime;
                Lines = lines;
            }

            internal readonly DateTime WriteTime;
            internal readonly IList<string> Lines;
        }
    }
}
