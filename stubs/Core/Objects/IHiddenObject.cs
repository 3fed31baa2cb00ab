// Part of the stand-in for the platform: an object that the navigators don't show (with its children).
namespace PELTELOR.ElreVia.Core.Objects
{
    public interface IHiddenObject
    {
    }
}
