// Part of the stand-in for the platform: an undeclared name found in a text (IPreCompileContext4.ParseForUnknownIdentifiers),
// with the kind and type of declaration that its use suggests.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public interface IDeclarationInfo
    {
        string Name { get; }

        /// <summary>The object whose declaration the name goes into (the POU, or its method).</summary>
        System.Guid ObjectGuid { get; }

        /// <summary>The kind of variable suggested (VAR_GLOBAL for a qualified global name; else none).</summary>
        VarFlag VarFlag { get; }

        /// <summary>The type that the use suggests, null where none does.</summary>
        IType DerivedType { get; }
    }
}
