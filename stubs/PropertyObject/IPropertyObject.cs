// Part of the stand-in for the platform: the properties of function blocks, programs, GVLs and
// interfaces and their Get and Set accessors (part 134 PropertyObject implements them).
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.VarDeclObject;

namespace PELTELOR.ElreVia.PropertyObject
{
    public interface IPropertyObject : IObject
    {
        /// <summary>The declaration part.</summary>
        IVarDeclObject Interface { get; set; }
    }

    public interface IInterfacePropertyObject : IObject
    {
        /// <summary>The declaration part.</summary>
        IVarDeclObject Interface { get; set; }
    }

    public interface IPropertyAccessorObject : IObject
    {
        /// <summary>The declaration part.</summary>
        IVarDeclObject Interface { get; set; }

        IImplementationObject Implementation { get; set; }

        /// <summary>true: the Get accessor; false: the Set accessor.</summary>
        bool IsGetAccessor { get; set; }
    }

    /// <summary>An accessor of an interface's property: a declaration only (its property declares
    /// itself with the accessors it has, as with the accessors of a function block).</summary>
    public interface IInterfacePropertyAccessorObject : IPropertyAccessorObject
    {
    }
}
