// Part of the stand-in for the platform: the mark of a view that object commands (such as an editor's) act on.
namespace PELTELOR.ElreVia.Core.Views
{
    public interface IObjectCommandTarget
    {
    }
}
