// Part of the stand-in for the platform: refactoring (renaming across the project) that the objects
// take part in, the operations that it performs and the service that helps the objects with it
// (PELTELOR.ElreVia.Refactoring).
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.LanguageModelUtilities;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.TextDocument;

namespace PELTELOR.ElreVia.Refactoring
{
    public interface IRefactoringOperation
    {
        /// <summary>What the operation does, for the user (and the messages of those that can't do it).</summary>
        string Description { get; }
    }

    public interface IRefactoringRenameOperation : IRefactoringOperation
    {
        string OldName { get; }

        string NewName { get; }
    }

    /// <summary>The operations performed together.</summary>
    public interface IMultiRefactoringOperation : IEnumerable<IRefactoringOperation>, IRefactoringOperation
    {
        IRefactoringOperation this[int nIndex] { get; }

        /// <summary>The operations that are performed (those the user didn't deselect).</summary>
        IEnumerable<IRefactoringOperation> SelectedSubOperations { get; }
    }

    public class RefactoringExecutionPerformerEventArgs : EventArgs
    {
        private readonly IMultiRefactoringOperation _operation;

        public RefactoringExecutionPerformerEventArgs(IMultiRefactoringOperation operation)
        {
            _operation = operation;
        }

        public IMultiRefactoringOperation Operation
        {
            get { return _operation; }
        }
    }

    /// <summary>The cross references within one object that an operation changes.</summary>
    public interface ICrossRefCollection : IEnumerable<ICrossReferenceNode>
    {
        /// <summary>The operation performed at the cross reference.</summary>
        IRefactoringOperation this[ICrossReferenceNode node] { get; }

        /// <summary>The cross references grouped by the line id of their position.</summary>
        IDictionary<long, ICrossRefCollection> SplitByPositionId();
    }

    public interface ISupportRefactoring
    {
        bool Supports(Type operation);

        /// <summary>Changes the object at the cross references; true where it changed.</summary>
        bool Perform(RefactoringExecutionPerformerEventArgs args, ICrossRefCollection crossReferences);
    }

    /// <summary>A plug-in that performs refactorings for objects of another part (which don't support them).</summary>
    public interface ISupportExternalRefactoring
    {
        bool Supports(Type operation, Type objectType, Type[] embeddedObjectTypes);

        /// <summary>Changes the object; true where it changed.</summary>
        bool Perform(RefactoringExecutionPerformerEventArgs refactoringEvent, IMetaObject mo, ICrossRefCollection crossReferences);
    }

    public interface IRefactoringHelper
    {
        /// <summary>The collection of the cross references that the operation changes.</summary>
        ICrossRefCollection CreateCrossRefCollection(IEnumerable<ICrossReferenceNode> crossReferences, IRefactoringOperation operation);

        /// <summary>Renames in the text of the object at the cross references; true where it changed.</summary>
        bool PerformRenameInText(ICrossRefCollection crossReferences, IEmbeddedObject embeddedObject, ITextDocument textDocument);

        /// <summary>Whether one of the embedded objects (the parts of an object) supports the operation.</summary>
        bool CheckRefactoringSupportForEmbeddedObjects(Type operation, params IEmbeddedObject[] embeddedObjects);

        /// <summary>Performs the operation on the embedded objects; true where one of them changed.</summary>
        bool PerformRefactoringForEmbeddedObjects(RefactoringExecutionPerformerEventArgs args, ICrossRefCollection crossReferences, params IEmbeddedObject[] embeddedObjects);
    }

    public interface IRefactoringService
    {
        IRefactoringHelper Helper { get; }

        /// <summary>Makes the operations that a refactoring adds (see IProvideDependentRefactorings).</summary>
        IRefactoringOperationFactories Factories { get; }
    }
}
