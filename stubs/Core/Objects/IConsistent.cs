// Part of the stand-in for the platform: an object that tells whether it was loaded consistently.
namespace PELTELOR.ElreVia.Core.Objects
{
    public interface IConsistent
    {
        bool IsConsistent { get; }
    }
}
