// Part of the stand-in for the platform: a method of a function block or program (part 037's
// POUMethodObject implements it). The parts only test object types against it.
namespace PELTELOR.ElreVia.MethodObject
{
    public interface IPOUMethodObject
    {
    }
}
