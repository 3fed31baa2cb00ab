// Part of the stand-in for the platform: a message of the message storage, and its severity.
using System.Drawing;

namespace PELTELOR.ElreVia.Core.Messages
{
    public enum Severity
    {
        FatalError,
        Error,
        Warning,
        Info,
        Text
    }

    public interface IMessage
    {
        string Text { get; }
        Severity Severity { get; }
    }

    public interface IMessage4 : IMessage
    {
        string Prefix { get; }
        int? Number { get; }
        Icon Icon { get; }
    }
}
