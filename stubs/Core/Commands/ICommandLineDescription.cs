// Part of the stand-in for the platform: the descriptions of command-line switches and options.
// Parts describe theirs by [TypeGuid] classes; the start hands its own to IEngine9.Initialize.
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.Core.Commands
{
    public interface ICommandLineDescription
    {
        bool Unique { get; }
        string CmdName { get; }
        string CmdDescription { get; }
        bool Mandatory { get; }
        string AliasFor { get; }
    }

    public interface ICommandLineSwitchDescription : ICommandLineDescription
    {
    }

    public interface ICommandLineOptionDescription : ICommandLineDescription
    {
        string DefaultValue { get; }

        /// <summary>Throws where the value is not accepted.</summary>
        void Check(string value);
    }

    public interface ICommandLineManager
    {
        bool HasSwitch(string stName);
        string GetOption(string stName);
        string[] Subjects { get; }

        /// <summary>Checks the command line against the known descriptions; returns one error a fault.</summary>
        List<string> CreateCommandLineInfoCache();
    }
}
