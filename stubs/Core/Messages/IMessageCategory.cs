// Part of the stand-in for the platform: a category of messages, identified by its [TypeGuid].
using PELTELOR.ElreVia.Core.Components;
namespace PELTELOR.ElreVia.Core.Messages
{
    public interface IMessageCategory
    {
        string Text { get; }
    }

    public interface IMessageCategory2 : IMessageCategory
    {
        /// <summary>Whether the message storage clears this category when the primary project is
        /// closed.</summary>
        bool DeleteOnPrimaryProjectSwitch { get; }
    }
}
