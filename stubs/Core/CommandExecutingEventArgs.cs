// Part of the stand-in for the platform: the event arguments of the command manager before a command runs
// (ICommandManager3.CommandExecuting of the platform): which command.
using System;

namespace PELTELOR.ElreVia.Core
{
    public class CommandExecutingEventArgs : EventArgs
    {
        public CommandExecutingEventArgs(Guid commandGuid)
        {
            CommandGuid = commandGuid;
        }

        public Guid CommandGuid { get; private set; }
    }
}
