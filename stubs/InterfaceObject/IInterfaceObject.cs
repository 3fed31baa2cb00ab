// Part of the stand-in for the platform: an IEC interface (part 078 InterfaceObject implements it).
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.InterfaceObject
{
    public interface IInterfaceObject : IObject
    {
        /// <summary>The declaration part.</summary>
        PELTELOR.ElreVia.VarDeclObject.IVarDeclObject Interface { get; }
    }
}
