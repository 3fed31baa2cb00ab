// Part of the stand-in for the platform: the program's command line, parsed into options
// (--name=value), switches (--name) and subjects (everything else). Names ignore case.
using System;
using System.Collections.Generic;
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
                if (arg.StartsWith("--") || arg.StartsWith("/"))
                {
                    string stBody = arg.TrimStart('-', '/');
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
