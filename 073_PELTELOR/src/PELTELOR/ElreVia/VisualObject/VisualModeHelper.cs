/*
 * Switches an application object between integrated and target visualization modes, each switch
 * wrapped in one compound action on the project's undo manager and shown as a lengthy operation.
 * Every public method opens the compound action and a progress callback, and its finally block
 * finishes the callback and closes the action even when a step throws. Target mode registers the
 * language models of visualization-related sub-objects and ensures a visu task. Integrated mode
 * removes those models and the task. All three public methods resolve libraries for the
 * application and then again with Guid.Empty.
 */
using System;
using System.Diagnostics;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.ApplicationObject;

namespace PELTELOR.ElreVia.VisualObject {

    internal class VisualModeHelper {

        /// <summary>
        /// Fixed at construction; every method uses this pair to find the undo manager, the object
        /// stubs and the visu task updater.
        /// </summary>
        private int _iProjectHandle;
        private Guid _gdApplication;

        #region ctor

        /// <summary>
        /// The checks that the object exists and implements IApplicationObject are Debug.Assert
        /// calls, so they run only in debug builds.
        /// </summary>
        public VisualModeHelper(int iProjectHandle, Guid gdApplication) {
            _iProjectHandle = iProjectHandle;
            _gdApplication = gdApplication;
            Debug.Assert(SystemInstances.ObjectMgr.ExistsObject(iProjectHandle, gdApplication));
            Debug.Assert(typeof(IApplicationObject).IsAssignableFrom(SystemInstances.ObjectMgr.GetMetaObjectStub(iProjectHandle, gdApplication).ObjectType));
        }

        #endregion ctor

        #region public

        public void SwitchToIntegratedMode() {
            // Starts as null so the finally block calls Finish only if StartLengthyOperation
            // returned a callback.
            IProgressCallback callback = null;
            try {
                SystemInstances.ObjectMgr.GetUndoManager(_iProjectHandle).BeginCompoundAction("Switch to integrated visu");
                callback = SystemInstances.Engine.StartLengthyOperation();

                callback.NextTask(Strings.UpdatingVisuCompileInformation, 1, "");
                // Models are removed before libraries are resolved, so resolution runs without the
                // visual objects' language models registered.
                RemoveLanguageModel();
                AssureLibrariesLoaded(callback);
                // Skipped while the undo manager is undoing or redoing (the step removes it itself). Only the
                // compile information and libraries are updated then.
                if (!SystemInstances.ObjectMgr.GetUndoManager(_iProjectHandle).InUndo && !SystemInstances.ObjectMgr.GetUndoManager(_iProjectHandle).InRedo) {
                    RemoveVisuTask();
                }

            } finally {
                if (callback != null) {
                    callback.Finish();
                }
                SystemInstances.ObjectMgr.GetUndoManager(_iProjectHandle).EndCompoundAction();
            }
        }

        /// <summary>
        /// Called when the VisuMode may switch (visu taskconfig is added or removed)
        /// </summary>
        public void VisuModeMaySwitched() {
            // Neither changes language models nor touches the visu task; it only re-resolves
            // libraries in case the mode changed.
            IProgressCallback callback = null;
            try {
                SystemInstances.ObjectMgr.GetUndoManager(_iProjectHandle).BeginCompoundAction("visu mode may switched");
                callback = SystemInstances.Engine.StartLengthyOperation();
                AssureLibrariesLoaded(callback);
            } finally {
                if (callback != null) {
                    callback.Finish();
                }
                SystemInstances.ObjectMgr.GetUndoManager(_iProjectHandle).EndCompoundAction();
            }
        }

        public void SwitchToTargetMode() {
            IProgressCallback callback = null;
            try {
                SystemInstances.ObjectMgr.GetUndoManager(_iProjectHandle).BeginCompoundAction("Switch to target visu");
                callback = SystemInstances.Engine.StartLengthyOperation();

                AddLanguageModel(callback);
                AssureLibrariesLoaded(callback);
                // Only undo suppresses this step here, unlike the integrated switch, which also
                // skips during redo; during a redo the task is still ensured.
                if (!SystemInstances.ObjectMgr.GetUndoManager(_iProjectHandle).InUndo) {
                    AssureVisuTask();
                }
            } finally {
                if (callback != null) {
                    callback.Finish();
                }
                SystemInstances.ObjectMgr.GetUndoManager(_iProjectHandle).EndCompoundAction();
            }
        }

        #endregion public

        #region private

        private void AssureLibrariesLoaded(IProgressCallback callback) {
            // If the loader does not implement ILibraryLoader7, nothing is resolved and no
            // progress task is announced.
            ILibraryLoader7 resolver = Common.LibraryLoader as ILibraryLoader7;
            if (resolver != null) {
                callback.NextTask(Strings.LoadingLibraries, 1, "");
                resolver.ResolveAllLibraries(_iProjectHandle, _gdApplication);
                // A second pass uses Guid.Empty instead of the application guid.
                resolver.ResolveAllLibraries(_iProjectHandle, Guid.Empty);
            }
        }

        private void AssureVisuTask() {
            // A fresh updater is built on each call, so it reflects the application's current
            // state.
            VisuTaskUpdater updater = VisuTaskUpdater.FromApplication(_iProjectHandle, _gdApplication);
            updater.AddVisuTaskIfNeeded();
        }

        private void RemoveVisuTask() {
            VisuTaskUpdater updater = VisuTaskUpdater.FromApplication(_iProjectHandle, _gdApplication);
            updater.RemoveVisuTask(true);
        }

        private void AddLanguageModel(IProgressCallback callback) {
            Debug.Assert(callback != null);
            // Optional; without it the task is still announced, but no per-object progress is
            // reported.
            IProgressCallback2 callback2 = callback as IProgressCallback2;

            IMetaObjectStub thisStub = SystemInstances.ObjectMgr.GetMetaObjectStub(_iProjectHandle, _gdApplication);
            Guid[] subObjects = thisStub.SubObjectGuids;

            // The task length counts all direct sub-objects, and i is the position among them.
            // With 5 sub-objects and visual ones at positions 1 and 4, progress jumps to 1 and
            // then 4 of 5.
            callback.NextTask(Strings.UpdatingVisuCompileInformation, subObjects.Length, "");

            for (int i = 0; i < subObjects.Length; i++) {
                IMetaObjectStub subObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(thisStub.ProjectHandle, subObjects[i]);
                if (IsVisualizationRelevantObject(subObjectStub.ObjectType)) {
                    if (callback2 != null) {
                        callback2.TaskProgressAbsolute(subObjectStub.Name, i);
                    }

                    // Relevant objects must implement ILanguageModelProvider, or this cast throws
                    // and the finally block in the caller still closes the action.
                    ILanguageModelProvider declObject = (ILanguageModelProvider)SystemInstances.ObjectMgr.GetObjectToRead(subObjectStub.ProjectHandle, subObjectStub.ObjectGuid).Object;
                    SystemInstances.LanguageModelMgr.PutLanguageModel(declObject, false);
                }
            }
        }

        private void RemoveLanguageModel() {
            IMetaObjectStub thisStub = SystemInstances.ObjectMgr.GetMetaObjectStub(_iProjectHandle, _gdApplication);
            // Only the application's direct SubObjectGuids are visited; nested objects are not
            // walked.
            foreach (Guid subObjectGuid in thisStub.SubObjectGuids) {
                IMetaObjectStub subObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(thisStub.ProjectHandle, subObjectGuid);
                if (IsVisualizationRelevantObject(subObjectStub.ObjectType)) {
                    SystemInstances.LanguageModelMgr.RemoveLanguageModelOfObject(subObjectStub.ProjectHandle, subObjectStub.ObjectGuid);
                }
            }
        }

        private bool IsVisualizationRelevantObject(Type type) {
            Debug.Assert(type != null);
            // Shared by the add and remove paths, so both act on the same set of objects: those
            // implementing either visual interface.
            return typeof(IVisualObject).IsAssignableFrom(type) || typeof(IVisualManagerObject).IsAssignableFrom(type);
        }
        #endregion private
    }
}
