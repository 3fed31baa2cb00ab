// Part of the stand-in for the platform: an object whose code the compiler generates (its changes go
// into the next build).
namespace PELTELOR.ElreVia.Core.Objects
{
    public interface IGenerateableObject
    {
    }
}
