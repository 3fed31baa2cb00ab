/*
 * Lists whether an item sits directly under a Plc, under an address, or under either.
 */
namespace PELTELOR.ElreVia.DataSourceObject
{
    public enum NetworkLocationType
    {
        DirectChildOfPlc,

        DirectChildOfAddress,

        DirectChildOfPlcOrAddress,
    }
}
