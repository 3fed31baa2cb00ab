// Part of the stand-in for the platform: marks a view that the frame closes when the projects it shows
// are closed (PELTELOR.ElreVia.Core.Views).
namespace PELTELOR.ElreVia.Core.Views
{
    public interface ICloseViewOnClose
    {
    }
}
