/*
 * Type anchor used when looking up this component's resource strings.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.PlcLogicObject
{
    class Strings
    {
    }
}
