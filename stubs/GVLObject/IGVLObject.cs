// Part of the stand-in for the platform: a global variable list (implemented by part 109).
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.GVLObject
{
    public interface IGVLObject : IObject
    {
        /// <summary>The declaration of the list's variables.</summary>
        PELTELOR.ElreVia.VarDeclObject.IVarDeclObject Interface { get; }
    }

    public interface IGVLObject2 : IGVLObject
    {
        /// <summary>The list's network-variable settings, null where it has none.</summary>
        INetVarProperties NetVarProperties { get; set; }

        /// <summary>New network-variable settings (not yet the list's).</summary>
        INetVarProperties CreateNetVarProperties();
    }

    public interface IGVLObject3 : IGVLObject2
    {
        /// <summary>Reads the list again from the file it is linked to.</summary>
        void UpdateFileLink();

        /// <summary>Whether the list is the parameter list of a library.</summary>
        bool ParameterList { get; }
    }
}
