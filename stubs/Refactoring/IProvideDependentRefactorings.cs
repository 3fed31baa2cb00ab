// Part of the stand-in for the platform: the operations that renaming a signature or a property
// brings along (the renames of derived and implementing methods and properties), which plug-ins add
// while a refactoring collects its operations (PELTELOR.ElreVia.Refactoring).
using System;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.LanguageModelUtilities;

namespace PELTELOR.ElreVia.Refactoring
{
    public interface IRefactoringRenameSignatureOperation : IRefactoringRenameOperation
    {
        ISignature Signature { get; }

        string OldName { get; }

        string NewName { get; }
    }

    public interface IRefactoringRenamePropertyOperation : IRefactoringRenameOperation
    {
        /// <summary>The signature of the POU that holds the property.</summary>
        ISignature Signature { get; }

        string OldName { get; }

        string NewName { get; }

        /// <summary>The accessors' signatures, null where the property has none.</summary>
        ISignature Getter { get; }

        ISignature Setter { get; }
    }

    public interface IRefactoringOperationFactories
    {
        IRefactoringRenameSignatureOperation CreateRenameSignatureOperation(ISignature signature, SignatureRelationFlags reason, string stNewName);

        IRefactoringRenamePropertyOperation CreateRenamePropertyOperation(Guid pouGuid, string stOldName, SignatureRelationFlags reason, string stNewName);
    }

    public class RefactoringCollectDependingRefactoringsEventArgs : EventArgs
    {
        private readonly IMultiRefactoringOperation _operation;
        private readonly Action<IRefactoringOperation> _add;

        public RefactoringCollectDependingRefactoringsEventArgs(IMultiRefactoringOperation operation, Action<IRefactoringOperation> add)
        {
            _operation = operation;
            _add = add;
        }

        /// <summary>The operations collected so far.</summary>
        public IMultiRefactoringOperation Operation
        {
            get { return _operation; }
        }

        public void AddOperation(IRefactoringOperation operation)
        {
            _add(operation);
        }
    }

    /// <summary>A plug-in that adds the operations that the collected ones bring along.</summary>
    public interface IProvideDependentRefactorings
    {
        void ProvideDependentRefactorings(RefactoringCollectDependingRefactoringsEventArgs args);
    }
}
