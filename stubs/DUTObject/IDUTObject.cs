// Part of the stand-in for the platform: a data unit type (structure, enumeration; part 129
// DUTObject).
using PELTELOR.ElreVia.VarDeclObject;

namespace PELTELOR.ElreVia.DUTObject
{
    public interface IDUTObject : PELTELOR.ElreVia.Core.Objects.IObject
    {
        /// <summary>The declaration part.</summary>
        IVarDeclObject Interface { get; }
    }
}
