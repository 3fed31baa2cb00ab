// Part of the stand-in for the platform: the errors of online functions (no connection, not logged in,
// a command the target doesn't know).
using System;

namespace PELTELOR.ElreVia.Core.Online
{
    public class OnlineManagerException : Exception
    {
        public OnlineManagerException(string stMessage) : base(stMessage)
        {
        }
    }

    public class DeviceNotConnectedException : OnlineManagerException
    {
        public DeviceNotConnectedException(string stMessage) : base(stMessage)
        {
        }
    }

    public class DeviceConnectFailedException : OnlineManagerException
    {
        public DeviceConnectFailedException(string stMessage) : base(stMessage)
        {
        }
    }

    public class ApplicationNotLoggedInException : OnlineManagerException
    {
        public ApplicationNotLoggedInException(string stMessage) : base(stMessage)
        {
        }
    }

    public class UnknownCommandException : OnlineManagerException
    {
        public UnknownCommandException(string stMessage, bool bCommandGroup) : base(stMessage)
        {
            CommandGroup = bCommandGroup;
        }

        /// <summary>Whether the whole command group is unknown (else only the command).</summary>
        public bool CommandGroup { get; private set; }
    }
}
