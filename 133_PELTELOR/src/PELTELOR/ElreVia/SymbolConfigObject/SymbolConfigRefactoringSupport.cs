/*
 * Lets symbol configuration objects take part in rename refactorings and in cross-reference
 * searches. Perform unwraps a multi-operation into its selected sub-operations and routes each one
 * through the private Perform. That method applies a variable or signature rename to both the
 * selected signatures and the selected types, replacing matching entries by index and raising a
 * shared changed flag. The cross-reference side turns a name or a regex into one predicate and
 * walks the symbol configuration objects of the primary project, or of one application. It yields
 * declaration nodes built through a lazily created cross-reference service.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.LanguageModelUtilities;
using PELTELOR.ElreVia.Refactoring;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.SymbolConfigObject
{
    [TypeGuid("{EB132467-DE0F-4D8F-8F27-BFEF128004D7}")]
    public class SymbolConfigRefactoringSupport : ISupportExternalRefactoring, IAdditionalCrossReferenceProvider
    {
        /// <summary>
        /// Created on the first access of Service by the component manager's instance factory.
        /// Lazy&lt;T&gt; in its default mode runs this factory only once, even under concurrent
        /// access. The cast throws InvalidCastException if the created instance is not an
        /// ICrossReferenceService.
        /// </summary>
        private static readonly Lazy<ICrossReferenceService> s_Service = new Lazy<ICrossReferenceService>(() => (ICrossReferenceService)ComponentManager.Singleton.InstanceFactory.CreateInstance(new Guid("46B78F02-D871-41DF-A993-382AFF8FC20C"), null));
        private static ICrossReferenceService Service => s_Service.Value;
        #region ISupportExternalRefactoring Members
        public bool Supports(Type operation, Type objectType, Type[] embeddedObjectTypes)
        {
            // Do do anything on nested objects (from the same object),
            // we can not access IProjectModify.Execute because of our deadlock
            // and the objectmanager does not update indirectly affected objects.
            if (objectType != (typeof(SymbolConfigObject)) || (embeddedObjectTypes != null && embeddedObjectTypes.Length > 0)) return false;

            // A multi-operation is accepted here without its sub-operations being inspected. The
            // private Perform later throws for any sub-operation that is neither a variable rename
            // nor a signature rename.
            if (typeof(IRefactoringRenameSignatureOperation).IsAssignableFrom(operation) ||
                typeof(IRefactoringRenameVariableOperation).IsAssignableFrom(operation) ||
                typeof(IMultiRefactoringOperation).IsAssignableFrom(operation))
            {
                return true;
            }
            return false;
        }

        

        /// <summary>
        /// Returns true if at least one configured signature or variable was replaced. The cast of
        /// mo.Object is unchecked and relies on Supports having accepted only SymbolConfigObject.
        /// </summary>
        public bool Perform(RefactoringExecutionPerformerEventArgs refactoringEvent, IMetaObject mo, ICrossRefCollection crossReferences)
        {
            SymbolConfigObject smbObject = (SymbolConfigObject)mo.Object;
            bool bChanged = false;

            var multi = refactoringEvent.Operation as IMultiRefactoringOperation;
            if (multi != null)
            {
                // The same bChanged is passed by reference to every sub-operation, so it ends true
                // if any one of them changed something.
                foreach (var operation in multi.SelectedSubOperations)
                    Perform(operation, smbObject, ref bChanged);
            }
            else
            {
                Perform(refactoringEvent.Operation, smbObject, ref bChanged);
            }                
            
            return bChanged;
        }

        /// <summary>
        /// Applies one rename to both lists of the object. An operation matching neither rename
        /// interface raises InvalidOperationException carrying the operation's description.
        /// </summary>
        private void Perform(IRefactoringOperation operation, SymbolConfigObject obj, ref bool bChanged)
        {
            var varOperation = operation as IRefactoringRenameVariableOperation;
            if (varOperation != null)
            {
                PerformVariableRename(obj.SelectedSignatures, varOperation, ref bChanged);
                PerformVariableRename(obj.SelectedTypes, varOperation, ref bChanged);
                return;
            }

            var sigOperation = operation as IRefactoringRenameSignatureOperation;
            if (sigOperation != null)
            {
                PerformSignatureRename(obj.SelectedSignatures, sigOperation, ref bChanged);
                PerformSignatureRename(obj.SelectedTypes, sigOperation, ref bChanged);
                return;
            }

            throw new InvalidOperationException(operation.Description);
        }

        #endregion
        #region IAdditionalCrossReferenceProvider Members
        /// <summary>
        /// Returns additional cross references
        /// </summary>
        /// <param name="stName">Name to search</param>
        /// <param name="guidObject">Guid of the searched object</param>
        /// <param name="searchType">Type of search</param>
        /// <param name="occurence">Cross reference occurence</param>
        /// <param name="guidApplication">the guid of the application</param>
        /// <returns>Cross references</returns>
        public IEnumerable<ICrossReferenceNode> GetAdditionalCrossReferences(
            string stName, 
            Guid guidObject, 
            CrossRefSearchType searchType, 
            CrossRefOccurence occurence,
            CrossReferenceMatchType matchType,
            Guid guidApplication)
        {
            // Name search uses case-insensitive ordinal equality, so "Foo" matches "FOO" but not
            // "Foo1".
            Predicate<string> matcher = s => stName.Equals(s, StringComparison.OrdinalIgnoreCase);
            return GetAdditionalCrossReferences(matcher, guidObject, 
                searchType, occurence, matchType, guidApplication);
        }

        public IEnumerable<ICrossReferenceNode> GetAdditionalCrossReferences(
            Regex regex, 
            Guid guidObject,
            CrossRefSearchType searchType,
            CrossRefOccurence occurence, 
            CrossReferenceMatchType matchType, 
            Guid guidApplication)
        {
            // Regex search passes the regex's IsMatch as the predicate. An unanchored pattern
            // therefore also matches names that merely contain it.
            return GetAdditionalCrossReferences(regex.IsMatch, guidObject,
                searchType, occurence, matchType, guidApplication);
        }

        private IEnumerable<ICrossReferenceNode> GetAdditionalCrossReferences(
            Predicate<string> matcher,
            Guid guidObject,
            CrossRefSearchType searchType,
            CrossRefOccurence occurence,
            CrossReferenceMatchType matchType,
            Guid guidApplication)
        {
            // Without a primary project the result is null rather than an empty sequence, so
            // callers must handle null.
            IProject proj = SystemInstances.Engine.Projects.PrimaryProject;
            if (proj == null) return null;

            // Results of each symbol configuration object are appended with Concat. Because the
            // per-object overload is an iterator, no object is read until the caller enumerates
            // the result.
            var crefs = System.Linq.Enumerable.Empty<ICrossReferenceNode>();

            // An empty application guid searches every object of the project. Otherwise only the
            // direct sub-objects of the given application's stub are checked.
            if(guidApplication == Guid.Empty)
            {                
                foreach(var subObjGuid in SystemInstances.ObjectMgr.GetAllObjects(proj.Handle)) {
                    var mos = SystemInstances.ObjectMgr.GetMetaObjectStub(proj.Handle, subObjGuid);
                    if(typeof(SymbolConfigObject) == mos.ObjectType) {
                        var cs = GetAdditionalCrossReferences(mos, 
                            matcher, guidObject, searchType, occurence, matchType);
                        crefs = crefs.Concat(cs);
                    }
                }
            }
            else
            {
                var mo = SystemInstances.ObjectMgr.GetMetaObjectStub(proj.Handle, guidApplication);
                
                foreach(var subObjGuid in mo.SubObjectGuids) {
                    var mos = SystemInstances.ObjectMgr.GetMetaObjectStub(proj.Handle, subObjGuid);
                    if(typeof(SymbolConfigObject) == mos.ObjectType) {
                        var cs = GetAdditionalCrossReferences(mos, 
                            matcher, guidObject, searchType, occurence, matchType);
                        crefs = crefs.Concat(cs);
                    }
                }
            }

            return crefs;            
        }

        private IEnumerable<ICrossReferenceNode> GetAdditionalCrossReferences(
            IMetaObjectStub mos, Predicate<string> matcher, Guid guidObject, 
            CrossRefSearchType searchType, 
            CrossRefOccurence occurence, 
            CrossReferenceMatchType matchType)
        {
            // Only declaration searches with exact-content matching produce results; for any other
            // flags this iterator yields nothing. The object is fetched for reading only when
            // enumeration starts.
            if (occurence.HasFlag(CrossRefOccurence.Declaration)
                && matchType.HasFlag(CrossReferenceMatchType.ExactContent)
                ) {
                var symObject = (SymbolConfigObject)SystemInstances
                    .ObjectMgr
                    .GetObjectToRead(mos.ProjectHandle, mos.ObjectGuid)
                    .Object;
                // Datatype search matches the signature name itself, in both lists, and only for
                // entries whose SignatureGuid equals guidObject. These nodes get a null access,
                // which maps to NotApplicable.
                if (searchType.HasFlag(CrossRefSearchType.Datatype)) {
                    foreach (var signature in symObject.SelectedTypes) {
                        if (signature.SignatureGuid != guidObject) continue;

                        if (matcher(signature.Name)) {
                            yield return CreateCrossRefNode(mos, signature.Name, null, 
                                CrossRefSearchType.Datatype, CrossReferenceMatchType.ExactContent);
                        }
                    }
                    foreach (var signature in symObject.SelectedSignatures) {
                        if (signature.SignatureGuid != guidObject) continue;

                        if (matcher(signature.Name)) {
                            yield return CreateCrossRefNode(mos, signature.Name, null, 
                                CrossRefSearchType.Datatype, CrossReferenceMatchType.ExactContent);
                        }
                    }
                }
                // Program error-list search matches the variable names inside the entries for
                // guidObject. It skips variables with Disabled access and passes each variable's
                // access on to the node.
                if (searchType.HasFlag(CrossRefSearchType.ProgErrList)) {
                    foreach (var signature in symObject.SelectedTypes) {
                        if (signature.SignatureGuid != guidObject) continue;
                        
                        foreach (ISymbolConfigVariable variable in signature.Variables) {
                            if (variable.Access == SymbolAccess.Disabled) continue;

                            if (matcher(variable.Name)) {
                                yield return CreateCrossRefNode(mos, variable.Name, variable.Access,
                                    CrossRefSearchType.ProgErrList, CrossReferenceMatchType.ExactContent);
                            }
                        }
                    }
                    foreach (var signature in symObject.SelectedSignatures) {
                        if (signature.SignatureGuid != guidObject) continue;
                        
                        foreach (ISymbolConfigVariable variable in signature.Variables) {
                            if (variable.Access == SymbolAccess.Disabled) continue;

                            if (matcher(variable.Name)) {
                                yield return CreateCrossRefNode(mos, variable.Name, variable.Access,
                                    CrossRefSearchType.ProgErrList, CrossReferenceMatchType.ExactContent);
                            }
                        }
                    }
                }
            }
        }

        private ICrossReferenceNode CreateCrossRefNode(IMetaObjectStub mos, string stName, 
            SymbolAccess? access, 
            CrossRefSearchType searchType, 
            CrossReferenceMatchType matchType)
        {
            // With no access the flag is NotApplicable. Read and ReadOnConfiguration give Read,
            // ReadWrite gives ReadAndWrite and Write gives Write. Any other access value keeps 0.
            AccessFlag accessFlag = 0;
            if (access.HasValue == false) 
                accessFlag = AccessFlag.NotApplicable;
            else {
                if (access == SymbolAccess.Read || access == SymbolAccess.ReadOnConfiguration)
                    accessFlag = AccessFlag.Read;
                else if (access == SymbolAccess.ReadWrite)
                    accessFlag = AccessFlag.ReadAndWrite;
                else if (access == SymbolAccess.Write)
                    accessFlag = AccessFlag.Write;
            }
            
            // The position refers to the symbol configuration object itself. The access info then
            // ties that position to the object's parent guid and its own guid.
            var sourcePosition = Service.CreateSourcePosition(mos.ProjectHandle, mos.ObjectGuid, 
                1L, null, 0);
            var accessInfo = Service.CreateAccessInfo(sourcePosition, accessFlag, 
                mos.ParentObjectGuid, mos.ObjectGuid);
            
            return Service.CreateNode(stName, accessInfo, searchType, 
                CrossRefOccurence.Declaration, matchType);
        }        

        #endregion
        #region IExternalRefactorBehavior Members
        /// <summary>
        /// Only signatures whose SignatureGuid equals the renamed signature's ObjectGuid are
        /// touched. A variable of the same name under another signature is left alone.
        /// </summary>
        private void PerformVariableRename(IEnumerable<ISymbolConfigSignature> signatures, IRefactoringRenameVariableOperation operation, ref bool bChanged)
        {
            foreach (ISymbolConfigSignature sign in signatures)
            {
                if (sign.SignatureGuid == operation.Signature.ObjectGuid)
                {
                    for (int i = 0; i < sign.Variables.Count; i++)
                    {
                        ISymbolConfigVariable configVariable = sign.Variables[i];
                        // The comparison ignores case, and every matching entry is replaced, not
                        // just the first.
                        if (configVariable.Name.Equals(operation.OldName, StringComparison.OrdinalIgnoreCase))
                        {
                            // The entry is replaced by a new SymbolVariable that keeps the type,
                            // access, maximal access and variable type; only the name changes.
                            SymbolVariable var = new SymbolVariable(operation.NewName, configVariable.Type, configVariable.Access, configVariable.MaximalAccess, configVariable.VariableType);
                            sign.Variables[i] = var;
                            bChanged = true;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The renamed signature keeps its LibraryId and SignatureGuid. Later variable renames and
        /// cross-reference lookups by guid therefore still find the entry.
        /// </summary>
        private void PerformSignatureRename(IList<ISymbolConfigSignature> signatures, IRefactoringRenameSignatureOperation operation, ref bool bChanged)
        {
            for (int i = 0; i < signatures.Count; i++)
            {
                ISymbolConfigSignature sign = signatures[i];
                if (sign.SignatureGuid == operation.Signature.ObjectGuid)
                {
                    var pouSignature = new SymbolSignature(operation.NewName, sign.LibraryId, sign.SignatureGuid);

                    // Add variables.
                    foreach (ISymbolConfigVariable var in sign.Variables)
                    {
                        // The existing variable objects are added to the new signature unchanged,
                        // so their access settings carry over.
                        pouSignature.Variables.Add(var);
                    }
                    // The new signature is written back by index into the list, so the caller's
                    // object sees the renamed entry in the same position.
                    signatures[i] = pouSignature;
                    bChanged = true;
                }
            }
        }
        #endregion
    }
}
