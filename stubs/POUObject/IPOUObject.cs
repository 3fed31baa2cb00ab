// Part of the stand-in for the platform: a program organization unit (program, function block,
// function; part 020 POUObject implements it).
using PELTELOR.ElreVia.VarDeclObject;

namespace PELTELOR.ElreVia.POUObject
{
    public interface IPOUObject
    {
        /// <summary>The declaration part.</summary>
        IVarDeclObject Interface { get; }
    }
}
