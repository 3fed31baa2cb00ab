// Part of the stand-in for the platform: a category of messages, identified by its [TypeGuid].
namespace PELTELOR.ElreVia.Core.Messages
{
    public interface IMessageCategory
    {
        string Text { get; }
    }
}
