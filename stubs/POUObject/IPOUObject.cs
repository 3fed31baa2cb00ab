// Part of the stand-in for the platform: a program organization unit (program, function block,
// function; part 020 POUObject implements it).
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.VarDeclObject;

namespace PELTELOR.ElreVia.POUObject
{
    /// <summary>A POU keeps its children (methods, properties, actions) in the order they were added.</summary>
    public interface IPOUObject : IObject, IOrderedSubObjects
    {
        /// <summary>The declaration part.</summary>
        IVarDeclObject Interface { get; }

        /// <summary>The body in its language.</summary>
        IImplementationObject Implementation { get; set; }
    }

    public interface IPOUObject2 : IPOUObject
    {
        /// <summary>The library context that the (dotted) namespace expression names, searched from the
        /// context; null where there is none.</summary>
        IPreCompileContext FindPrecompileContext(IExpression exp, IPreCompileContext comconMy);
    }

    public interface IPOUObject3 : IPOUObject2
    {
    }
}
