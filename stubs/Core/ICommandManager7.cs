// Part of the stand-in for the platform: the later versions of the engine's command manager, in the
// namespace where the parts name them (PELTELOR.ElreVia.Core); the earlier ones are in Core.Commands.
using System;
using PELTELOR.ElreVia.Core.Commands;

namespace PELTELOR.ElreVia.Core
{
    public interface ICommandManager5 : ICommandManager4
    {
        /// <summary>The name of the command of the GUID as the menus show it outside any context.</summary>
        string GetCommandContextlessName(Guid commandGuid);
    }

    public interface ICommandManager6 : ICommandManager5
    {
        /// <summary>Whether the command of the GUID is hidden in the frame's menus.</summary>
        bool GetCommandHidden(Guid commandGuid);
    }

    public interface ICommandManager7 : ICommandManager6
    {
        /// <summary>Raised when a command run by ExecuteCommand throws; a handler may take the exception over.</summary>
        event EventHandler<CommandExceptionEventArgs> CommandRaisedException;
    }
}
