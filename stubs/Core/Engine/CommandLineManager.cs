// Part of the stand-in for the platform: the engine's command-line manager. It knows the switches and
// options that the start hands in, those that the parts describe by [TypeGuid] classes, and reports
// every other one given.
using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.Core.Engine
{
    internal class CommandLineManager : ICommandLineManager
    {
        private readonly CommandLine _cmdLine;
        private readonly List<ICommandLineDescription> _descriptions = new List<ICommandLineDescription>();

        /// <summary>The platform's own arguments, which the script engine (042) reads and no part describes.</summary>
        private static readonly string[] s_platformArguments = { "runscript", "scriptargs", "enablescripttracing" };

        internal CommandLineManager(CommandLine cmdLine, IEnumerable<ICommandLineDescription> descriptions)
        {
            _cmdLine = cmdLine;
            if (descriptions != null)
                _descriptions.AddRange(descriptions);
        }

        public bool HasSwitch(string stName)
        {
            return _cmdLine.ContainsSwitch(stName);
        }

        public string GetOption(string stName)
        {
            return _cmdLine.GetOptionValue(stName);
        }

        public string[] Subjects
        {
            get { return _cmdLine.Subjects; }
        }

        public List<string> CreateCommandLineInfoCache()
        {
            List<ICommandLineDescription> known = new List<ICommandLineDescription>(_descriptions);
            foreach (string stItf in new[] { typeof(ICommandLineSwitchDescription).FullName, typeof(ICommandLineOptionDescription).FullName })
                foreach (Guid guid in ComponentManager.Singleton.PlugInCache.GetTypesFast(stItf, null))
                    known.Add((ICommandLineDescription)ComponentManager.Singleton.CreateInstance(guid));

            List<string> errors = new List<string>();
            foreach (string stSwitch in _cmdLine.Switches.Except(s_platformArguments, StringComparer.OrdinalIgnoreCase))
                if (!known.OfType<ICommandLineSwitchDescription>().Any(d => Is(d, stSwitch)))
                    errors.Add(string.Format("Unknown command-line switch '--{0}'.", stSwitch));
            foreach (string stOption in _cmdLine.Options.Except(s_platformArguments, StringComparer.OrdinalIgnoreCase))
            {
                ICommandLineOptionDescription description = known.OfType<ICommandLineOptionDescription>().FirstOrDefault(d => Is(d, stOption));
                if (description == null)
                {
                    errors.Add(string.Format("Unknown command-line option '--{0}'.", stOption));
                    continue;
                }
                try
                {
                    description.Check(_cmdLine.GetOptionValue(stOption));
                }
                catch (Exception e)
                {
                    errors.Add(e.Message);
                }
            }
            foreach (ICommandLineDescription d in known.Where(d => d.Mandatory))
                if (!_cmdLine.ContainsSwitch(d.CmdName) && _cmdLine.GetOptionValue(d.CmdName) == null)
                    errors.Add(string.Format("The command-line argument '--{0}' is missing.", d.CmdName));
            return errors;
        }

        private static bool Is(ICommandLineDescription description, string stName)
        {
            return string.Equals(description.CmdName, stName, StringComparison.OrdinalIgnoreCase);
        }
    }
}
