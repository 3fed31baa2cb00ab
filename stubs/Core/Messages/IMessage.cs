// Part of the stand-in for the platform: a message of the message storage, and its severity.
using System.Drawing;

namespace PELTELOR.ElreVia.Core.Messages
{
    // A bit mask: the message storage filters by any overlapping bit, and a lower value is the more
    // severe. Its base type takes both (Severity)~0 and (Severity)uint.MaxValue as "every severity".
    [System.Flags]
    public enum Severity : long
    {
        FatalError = 0x01,
        Error = 0x02,
        Warning = 0x04,
        Info = 0x08,
        Text = 0x10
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
