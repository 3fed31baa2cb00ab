/*
 * Handles rename-signature refactorings for task objects by renaming the task's POU entries that
 * carry the old name. Supports admits only that one operation kind on a TaskObject with no
 * embedded types. Perform applies either each selected sub-operation of a multi-operation or the
 * single operation, and a shared flag records whether any entry changed. The helper decides per
 * entry from the application the signature belongs to, compared with the object two levels above
 * the task object.
 */
using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Refactoring;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.TaskObject
{
    [TypeGuid("{E37F7732-9EF0-4BBB-ADC7-81505CB95ED9}")]
    public class SymbolConfigRefactoringSupport : ISupportExternalRefactoring
    {
        /// <summary>
        /// Returns true only when the object type is TaskObject, the embedded types are null or
        /// empty, and the operation type is assignable to IRefactoringRenameSignatureOperation.
        /// </summary>
        public bool Supports(Type operation, Type objectType, Type[] embeddedObjectTypes)
        {
            if (objectType == typeof(TaskObject))
            {
                if (embeddedObjectTypes == null || embeddedObjectTypes.Length == 0)
                {
                    return typeof(IRefactoringRenameSignatureOperation).IsAssignableFrom(operation);
                }
            }
            return false;
        }
        public bool Perform(RefactoringExecutionPerformerEventArgs refactoringEvent, IMetaObject mo, ICrossRefCollection crossReferences)
        {
            bool bModified = false;
            TaskObject t = (TaskObject)mo.Object;
            IPouObjectList pous = t.POUs;
            IMultiRefactoringOperation multiOperation = refactoringEvent.Operation;
            if (multiOperation != null)
            {
                // Each sub-operation is cast to IRefactoringRenameSignatureOperation, so a
                // sub-operation of another type throws InvalidCastException.
                foreach (IRefactoringOperation oper in multiOperation.SelectedSubOperations)
                {
                    IRefactoringRenameSignatureOperation sigRename = (IRefactoringRenameSignatureOperation)oper;
                    Perform(mo, pous, sigRename, ref bModified);
                }
            }
            else
            {
                IRefactoringRenameSignatureOperation sigRename = (IRefactoringRenameSignatureOperation)refactoringEvent.Operation;
                Perform(mo, pous, sigRename, ref bModified);
            }
            // True if any operation renamed at least one POU entry.
            return bModified;
        }

        /// <summary>
        /// Walks every POU entry of the task, so several entries with the old name are all renamed;
        /// the signature lookup is repeated for each matching entry.
        /// </summary>
        static void Perform(IMetaObject mo, IPouObjectList pous, IRefactoringRenameSignatureOperation sigRename, ref bool bModified)
        {
            IPreCompileContext context = null;
            for (int i = 0; i < pous.Count; i++)
            {
                IPouObject pou = pous[i];
                if (pou.Name == sigRename.OldName)
                {
                    // Only the out context is used here; its ApplicationGuid decides which of the
                    // two rename branches below applies.
                    SystemInstances.LanguageModelMgr.FindSignature(sigRename.Signature.ObjectGuid, out context);
                    // Goes up two levels: first to the stub of the task object's parent, then to
                    // that stub's parent, whose guid is compared with the signature's application.
                    IMetaObjectStub tskStub = SystemInstances.ObjectMgr.GetMetaObjectStub(mo.ProjectHandle, mo.ParentObjectGuid);
                    System.Guid confObjGuid = tskStub.ParentObjectGuid;
                    // If the signature lies outside any application, the entry is renamed unless
                    // the grandparent directly holds a POU-type object with the old name. In that
                    // case the helper returns at once and leaves this entry and any later entries
                    // unchanged.
                    if (context.ApplicationGuid == System.Guid.Empty)
                    {
                        IMetaObjectStub confObj = SystemInstances.ObjectMgr.GetMetaObjectStub(mo.ProjectHandle, confObjGuid);
                        foreach (System.Guid subGuid in confObj.SubObjectGuids)
                        {
                            IMetaObjectStub sub = SystemInstances.ObjectMgr.GetMetaObjectStub(mo.ProjectHandle, subGuid);
                            if (typeof(IPOUObject).IsAssignableFrom(sub.ObjectType) && sub.Name == sigRename.OldName)
                            {
                                return;
                            }
                        }
                        pou.Name = sigRename.NewName;
                        bModified = true;
                    }
                    // If the signature belongs to the application that is the grandparent object,
                    // the entry is renamed without the sub-object check.
                    if (context.ApplicationGuid == confObjGuid)
                    {
                        pou.Name = sigRename.NewName;
                        bModified = true;
                    }
                }
            }
        }
    }
}
