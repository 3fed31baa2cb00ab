// Part of the stand-in for the platform: IPlcLogicObject, the Plc Logic node of a device under which
// its applications sit (its class PlcLogicObject is in part 120).
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.PlcLogicObject
{
    public interface IPlcLogicObject : IObject
    {
        /// <summary>The name of the device that holds the node.</summary>
        string DeviceName { get; }
    }
}
