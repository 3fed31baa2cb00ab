// Part of the stand-in for the platform: the refactoring operation that renames a variable of a
// signature (PELTELOR.ElreVia.Refactoring).
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.Refactoring
{
    public interface IRefactoringRenameVariableOperation : IRefactoringRenameOperation
    {
        /// <summary>The signature that declares the variable.</summary>
        ISignature Signature { get; }
    }
}
