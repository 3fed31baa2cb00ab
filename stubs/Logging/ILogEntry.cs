// Part of the stand-in for the platform: a log entry of the logging service (part 065) and what it may
// tell about an object, a position in it and a user.
using System;

namespace PELTELOR.ElreVia.Logging
{
    public enum LogSeverity
    {
        Information,
        Warning,
        Error,
        Exception,
        FatalError,
        DebugInfo,
        Text,
        Message,
        Fatal,
        Notification,
        Debug
    }

    public interface ILogEntry
    {
        LogSeverity Severity { get; }

        DateTime TimeStamp { get; }

        string Text { get; }
    }

    public interface IObjectInformation
    {
        Guid ObjectGuid { get; }

        string ObjectName { get; }
    }

    public interface IObjectPositionInformation : IObjectInformation
    {
        long Position { get; }

        short PositionOffset { get; }

        short Length { get; }
    }

    public interface IUserInformation
    {
        Guid UserId { get; }

        string UserName { get; }
    }
}
