// Part of the stand-in for the platform: the event of the command manager when a command it runs
// throws (ICommandManager7.CommandRaisedException).
using System;

namespace PELTELOR.ElreVia.Core
{
    public class CommandExceptionEventArgs : EventArgs
    {
        public CommandExceptionEventArgs(Guid commandGuid, Exception exception)
        {
            CommandGuid = commandGuid;
            Exception = exception;
        }

        public Guid CommandGuid { get; private set; }

        public Exception Exception { get; private set; }

        /// <summary>A handler took the exception over: the command manager doesn't report it.</summary>
        public bool MessageSuppressed { get; private set; }

        public void SuppressMessage()
        {
            MessageSuppressed = true;
        }
    }
}
