// Part of the stand-in for the platform: what a view or object tells the refactoring commands about
// its selection (PELTELOR.ElreVia.Refactoring).
using System;

namespace PELTELOR.ElreVia.Refactoring
{
    public enum RefactoringContextType
    {
        None,
        Signature,
        POU
    }

    public interface IRefactoringCommandContext
    {
        RefactoringContextType GetRefactoringContext(out Guid signatureGuid, out string stDescription);
    }
}
