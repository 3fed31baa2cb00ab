// Part of the stand-in for the platform: a message service that shows an online help topic with its next message
// (part 122 asks for it; the stand-in's message service is none).
namespace PELTELOR.ElreVia.Core
{
    public interface IMessageServiceWithOnlineHelp
    {
        void SetOnlineHelpTopicForNextCall(string stOnlineHelpTopic);
    }
}
