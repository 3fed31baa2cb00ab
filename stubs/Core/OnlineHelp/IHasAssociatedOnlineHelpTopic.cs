// Part of the stand-in for the platform: an object (dialog, view) that names its own help topic.
namespace PELTELOR.ElreVia.Core.OnlineHelp
{
    public interface IHasAssociatedOnlineHelpTopic
    {
        string GetOnlineHelpKeyword();
        string GetOnlineHelpUrl();
    }
}
