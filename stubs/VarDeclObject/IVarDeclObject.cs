// Part of the stand-in for the platform: the declaration part of a POU or data type (part 077
// VarDeclObject implements it).
namespace PELTELOR.ElreVia.VarDeclObject
{
    public interface IVarDeclObject
    {
        /// <summary>The declaration text.</summary>
        string GetDeclarationSnippet();
    }
}
