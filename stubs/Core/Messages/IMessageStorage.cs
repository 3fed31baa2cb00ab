// Part of the stand-in for the platform: the interface of the message storage (held by part 127).
namespace PELTELOR.ElreVia.Core.Messages
{
    public delegate void MessageEventHandler(IMessageCategory category, IMessage message);

    public delegate void MessageCategoryEventHandler(IMessageCategory category);

    public interface IMessageStorage
    {
        IMessageCategory[] Categories { get; }
        IMessage[] GetMessages(IMessageCategory category, Severity severity);
        IMessage[] GetMessages(IMessageCategory category);
        void ClearMessages(IMessageCategory category);
        void AddMessage(IMessageCategory category, IMessage message);
        event MessageCategoryEventHandler CategoryAdded;
        event MessageCategoryEventHandler MessagesCleared;
        event MessageEventHandler MessageAdded;
    }
}
