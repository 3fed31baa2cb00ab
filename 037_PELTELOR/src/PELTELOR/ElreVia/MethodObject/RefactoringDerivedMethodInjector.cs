/*
 * Extends a rename refactoring so that renaming a function-block method also renames its related
 * signatures to the same new name. The related signatures are the derived, overriding and
 * interface implementations found by the cross-reference service. A dictionary keyed by signature
 * gives each signature at most one rename operation, whether it was requested or injected.
 */
namespace PELTELOR.ElreVia.MethodObject
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using PELTELOR.ElreVia.Core;
    using PELTELOR.ElreVia.Core.Components;
    using PELTELOR.ElreVia.Core.LanguageModel;
    using PELTELOR.ElreVia.LanguageModelUtilities;
    using PELTELOR.ElreVia.Refactoring;

    [PELTELOR.ElreVia.Core.Components.TypeGuid("{f5b7454e-e114-4753-8798-d43c5560ae71}")]
    public class RefactoringDerivedMethodInjector : IProvideDependentRefactorings
    {
        #region static fields

        /// <summary>
        /// Both services are resolved once, when the class is initialized, and shared by all calls.
        /// </summary>
        private static readonly ICrossReferenceService s_csService = (ICrossReferenceService)ComponentManager.Singleton.InstanceFactory.CreateInstance(new Guid("{46B78F02-D871-41DF-A993-382AFF8FC20C}"));
        private static readonly IRefactoringService s_refactoringHelper = (IRefactoringService)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IRefactoringService).FullName);

        #endregion

        /// <summary>
        /// Selects which related signatures the cross-reference service returns.
        /// </summary>
        private const SignatureRelationFlags FLAGS = SignatureRelationFlags.DerivedImplemented | 
                                                     SignatureRelationFlags.OverriddenImplemented | 
                                                     SignatureRelationFlags.InterfaceImplemented;

        #region IProvideDependentRefactorings Members

        public void ProvideDependentRefactorings(RefactoringCollectDependingRefactoringsEventArgs args)
        {
            // renaming a FB method
            Dictionary<ISignature, IRefactoringRenameSignatureOperation> mapSignatureToRenameOperation = new Dictionary<ISignature, IRefactoringRenameSignatureOperation>();

            // first collect all renameoperations within this refactoring
            foreach (IRefactoringRenameSignatureOperation renameOperation in args.Operation.OfType<IRefactoringRenameSignatureOperation>())
            {
                ISignature sig = renameOperation.Signature;
                
                // we only consider fb-method renamings
                if (sig.POUType != Operator.FunctionBlock)
                    continue;

                // Using the indexer means that if a signature appears twice, its last operation is
                // kept.
                mapSignatureToRenameOperation[sig] = renameOperation;
            }
            
            // iterate over all renameOperations and inject possible other signaturerenamings
            foreach (IRefactoringRenameSignatureOperation renameOperation in mapSignatureToRenameOperation.Values.ToArray())
            {
                ISignature renamingSignature = renameOperation.Signature;

                // Example: renaming method M of an FB to N, where a related FB's M is returned
                // here, injects a rename of that M to N.
                IList<IRelatedSignature> renamedRelatedSignatures = s_csService.GetRelatedSignatures(renamingSignature,
                    FLAGS);

                // the new name of the method
                string newMethodName = renameOperation.NewName;

                foreach (IRelatedSignature renamedSignature in renamedRelatedSignatures)
                {
                    // is the related signature already renamed within this refactoring?
                    if (mapSignatureToRenameOperation.ContainsKey(renamedSignature.Signature))
                        continue;

                    // not found - generate a new operation for injection
                    var operation = s_refactoringHelper.Factories.CreateRenameSignatureOperation(renamedSignature.Signature, renamedSignature.Reason, newMethodName);

                    // Recording the new operation means that when two renamed methods share a
                    // related signature, only the first one injects a rename for it.
                    mapSignatureToRenameOperation.Add(renamedSignature.Signature, operation);

                    args.AddOperation(operation);
                }
            }
        }

        #endregion
    }
}
