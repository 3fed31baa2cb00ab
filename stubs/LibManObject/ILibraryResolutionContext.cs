// Part of the stand-in for the platform: the cache of one library resolution (placeholders and
// library look-ups), made by a library manager object of part 027 and handed through its calls.
namespace PELTELOR.ElreVia.LibManObject
{
    public interface ILibraryResolutionContext
    {
    }
}
