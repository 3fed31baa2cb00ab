// Part of the stand-in for the platform: the event arguments of the command manager after a command ran
// (ICommandManager3.CommandExecuted of the platform): which command, and whether its execution was cancelled.
using System;

namespace PELTELOR.ElreVia.Core
{
    public class CommandExecutedEventArgs : EventArgs
    {
        public CommandExecutedEventArgs(Guid commandGuid, bool bExecutionCancelled)
        {
            CommandGuid = commandGuid;
            ExcecutionCancelled = bExecutionCancelled;
        }

        public Guid CommandGuid { get; private set; }

        public bool ExcecutionCancelled { get; private set; }
    }
}
