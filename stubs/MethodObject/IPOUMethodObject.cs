// Part of the stand-in for the platform: the methods of function blocks, programs and interfaces
// (part 037's POUMethodObject and InterfaceMethodObject implement them).
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.VarDeclObject;

namespace PELTELOR.ElreVia.MethodObject
{
    public interface IMethodObject : IObject
    {
        /// <summary>The declaration part.</summary>
        IVarDeclObject Interface { get; set; }

        /// <summary>The body, null where the method has none (a method of an interface).</summary>
        IImplementationObject Implementation { get; set; }
    }

    public interface IPOUMethodObject : IMethodObject
    {
    }

    public interface IInterfaceMethodObject : IMethodObject
    {
    }
}
