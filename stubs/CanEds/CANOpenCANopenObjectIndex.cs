// Part of the stand-in for the platform: index ranges of the CANopen object dictionary as the platform's CanEds library
// names them (CiA 301: the communication profile below the manufacturer-specific objects).
namespace PELTELOR.ElreVia.CanEds
{
    public enum CANOpenCANopenObjectIndex : uint
    {
        /// <summary>The first manufacturer-specific (user) object.</summary>
        UserObjectStart = 0x2000
    }
}
