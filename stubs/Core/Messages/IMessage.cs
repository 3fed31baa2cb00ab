// Part of the stand-in for the platform: a message of the message storage, and its severity.
using System.Drawing;

namespace PELTELOR.ElreVia.Core.Messages
{
    // A bit mask: the message storage filters by any overlapping bit, and a lower value is the more
    // severe. Its base type takes both (Severity)~0 and (Severity)uint.MaxValue as "every severity".
    [System.Flags]
    public enum Severity : long
    {
        None = 0,
        FatalError = 0x01,
        Fatal = FatalError,
        Fatal_Error = FatalError,
        Error = 0x02,
        Exception = FatalError,
        Warning = 0x04,
        Info = 0x08,
        Information = Info,
        Message = Info,
        Text = 0x10,
        /// <summary>An error of the compiler itself (the visualization, part 073, tells it apart).</summary>
        InternalError = 0x20,
        /// <summary>Below every message severity: where the element repository (part 122) starts looking for the most fatal one.</summary>
        Verbose = 0x40,
        Success = 0x80
    }

    public interface IMessage
    {
        string Text { get; }
        Severity Severity { get; }
        /// <summary>The project the message refers to; negative for none.</summary>
        int ProjectHandle { get; }
        /// <summary>The object the message refers to; Guid.Empty for none.</summary>
        System.Guid ObjectGuid { get; }
        long Position { get; }
        short Length { get; }
    }

    /// <summary>Called when the user asks for the details of a message.</summary>
    public delegate void MessageDetailsHandler(IMessage message, object data);

    public interface IMessage2 : IMessage
    {
        short PositionOffset { get; }
        Color FontColor { get; }
    }

    public interface IMessage3 : IMessage2
    {
        MessageDetailsHandler DetailsHandler { get; }
        object DetailsHandlerData { get; }
    }

    public interface IMessage4 : IMessage
    {
        string Prefix { get; }
        uint? Number { get; }
        Icon Icon { get; }
    }
}
