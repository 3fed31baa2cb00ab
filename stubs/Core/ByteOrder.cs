// Part of the stand-in for the platform: the byte order of a target's code generator.
namespace PELTELOR.ElreVia.Core
{
    public enum ByteOrder
    {
        Intel,
        Motorola
    }
}
