// Part of the stand-in for the platform: an action of a POU (an object of its own, below the POU in
// the project tree). The parts only test object types against it.
namespace PELTELOR.ElreVia.ActionObject
{
    public interface IActionObject
    {
    }
}
