// Part of the stand-in for the platform: the program's command line, parsed into options
// (--name=value), switches (--name) and subjects (everything else). Names ignore case.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PELTELOR.ElreVia.Utilities
{
    public class CommandLine
    {
        private readonly Dictionary<string, string> _options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly List<string> _switches = new List<string>();
        private readonly List<string> _subjects = new List<string>();

        public CommandLine()
            : this(Environment.GetCommandLineArgs().Skip(1).ToArray())
        {
        }

        public CommandLine(string[] args)
        {
            foreach (string arg in args)
            {
                // "/name" is an option only where a path doesn't start with '/' (Windows).
                if (arg.StartsWith("--") || (arg.StartsWith("/") && Path.DirectorySeparatorChar != '/'))
                {
                    string stBody = arg.TrimStart('-', '/');
                    if (stBody.Length == 0 || stBody[0] == '=')
                    {
                        Error = Error ?? string.Format("Invalid argument '{0}': the option has no name.", arg);
                        continue;
                    }
                    int nEquals = stBody.IndexOf('=');
                    if (nEquals < 0)
                        _switches.Add(stBody);
                    else
                        _options[stBody.Substring(0, nEquals)] = stBody.Substring(nEquals + 1).Trim('"');
                }
                else
                {
                    _subjects.Add(arg);
                }
            }
        }

        /// <summary>The program's arguments as one line (an argument with a space is quoted).</summary>
        public static string CommandLineWithoutExeName
        {
            get { return string.Join(" ", Environment.GetCommandLineArgs().Skip(1).Select(a => a.Contains(" ") ? "\"" + a + "\"" : a)); }
        }

        /// <summary>The first argument that could not be read, or null.</summary>
        public string Error { get; private set; }

        public bool HasError
        {
            get { return Error != null; }
        }

        public string[] Options
        {
            get { return _options.Keys.ToArray(); }
        }

        public string[] Switches
        {
            get { return _switches.ToArray(); }
        }

        public string[] Subjects
        {
            get { return _subjects.ToArray(); }
        }

        public bool ContainsSwitch(string stName)
        {
            return _switches.Any(s => string.Equals(s, stName, StringComparison.OrdinalIgnoreCase));
        }

        public bool ContainsOption(string stName)
        {
            return _options.ContainsKey(stName);
        }

        /// <summary>The option's value, or null where it is not given.</summary>
        public string GetOptionValue(string stName)
        {
            string stValue;
            return _options.TryGetValue(stName, out stValue) ? stValue : null;
        }
    }
}
