/*
 * Carries out the follow-up work when the active visualization profile or its extensions change:
 * it works out which update descriptions apply between the old and new library versions, takes the
 * affected library managers, visualizations and visual manager objects of the primary project for
 * modification, applies the updates and saves them, or hands them back unsaved if a step fails.
 * Execute drives the whole run inside one undo compound action. It collects updates and one-time
 * updaters, lets ObjectsToChangeCollector take the objects, posts warnings about text ids and
 * meter elements, closes visualization editors, updates library managers before visualizations,
 * saves, rebuilds language models of other visualizations and reports libraries left incompatible.
 * The profiles, extensions and one-time updater instances are shared by all these steps.
 * ExecuteForVisualization applies only the non-library updates to a single visualization handed in
 * by the caller.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.TextList;
using PELTELOR.ElreVia.VisualElemRepository.Profiles.FixingUpdates;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisualElemRepository.Profiles
{
    /// <summary>
    /// Tasks to do after or during change of visualization profiles.
    /// </summary>
    class ProfileChangingTasks
    {
        /// <summary>
        /// Task recorded per visual manager object by CheckObjectsToUpdate and carried out by
        /// UpdateOtherObjects. Both values end up writing VisualizationStyle: the assign task
        /// writes the default style display name, the remove task writes null.
        /// </summary>
        enum ObjectUpdateTask
        {
            VisuMgr_AssignDefaultStyle = 1,
            VisuMgr_RemoveDefaultStyle = 2
        }

        /// <summary>
        /// Binds one change description to the update information set it was read from and to its
        /// direction. The flag is true when CollectNecessaryUpdates took the description from the
        /// new profile's list and false when it came from the old profile's list. Execute hands all
        /// three to the description, so the same wrapper can be applied to a library manager or a
        /// visualization.
        /// </summary>
        class ProfileUpdateInformation
        {
            ProfileSwitchUpdateInformation _updateInfo;
            ProfileSwitchChangeDescriptionBase _singleUpdate;
            bool _bToNewer;
            bool _bAffectsLibraries;

            public ProfileUpdateInformation(ProfileSwitchUpdateInformation updateInfo, ProfileSwitchChangeDescriptionBase singleUpdate, bool bToNewer)
            {
                Debug.Assert(updateInfo != null);
                Debug.Assert(singleUpdate != null);

                _updateInfo = updateInfo;
                _singleUpdate = singleUpdate;
                _bToNewer = bToNewer;
                // Cached once at construction. It decides which pass applies the update:
                // UpdateLibraryManagers runs only those with true, UpdateVisualizations only those
                // with false, and CheckAllVisusAffected and ContainsLibraryUpdates read it to
                // decide what the collector must take.
                _bAffectsLibraries = _singleUpdate.AffectsLibraries;
            }

            public bool AffectsLibraries
            {
                get { return _bAffectsLibraries; }
            }

            public void Execute(IObject obj)
            {
                Debug.Assert(obj != null);
                // obj is a library manager or a visualization already taken for modification; the
                // description changes it in place, and storing the change is left to the collector
                // in Execute or to the caller of ExecuteForVisualization.
                _singleUpdate.Execute(_updateInfo, obj, _bToNewer);
            }
        }

        /// <summary>
        /// Collects the objects of the project that are to be changed and takes them for modification.
        /// </summary>
        class ObjectsToChangeCollector
        {
            /// <summary>
            /// Handle of the primary project; all objects taken for modification come from this
            /// project, while the language model stubs may come from any open project.
            /// </summary>
            int _iProjectToWorkOn;
            bool _bPoolLibrariesAffected;
            bool _bAppLibrariesAffected;
            bool _bVisusAffected;
            /// <summary>
            /// Visualization stubs that need one-time updates, matched in
            /// IsVisuToUpdateSpecifically by object guid and project handle, so a stub from another
            /// lookup of the same object still matches.
            /// </summary>
            ICollection<IMetaObjectStub> _lstVisusToUpdateSpecifically;
            /// <summary>
            /// Other objects needing a specific task, matched in IsToUpdateSpecifically by
            /// reference identity, so only the exact stub instances held in this collection count,
            /// not equal stubs with the same guid.
            /// </summary>
            ICollection<IMetaObjectStub> _objectsUpdateSpecifically;
            /// <summary>
            /// Library managers taken for modification. Both CollectModifiableObjects and
            /// CreateNecessaryLibraryManagers add to it, and ReturnObjects hands each entry back
            /// together with the other two lists.
            /// </summary>
            List<ILibManObject> _lstLibMans = new List<ILibManObject>();
            List<IVisualObject> _lstVisusToUpdate = new List<IVisualObject>();
            List<IObject> _lstObjectsToUpdate = new List<IObject>();
            /// <summary>
            /// Stubs of visual objects from projects that provide a language model or are compiled
            /// libraries. They are only gathered here, never taken for modification by the
            /// collector; Execute reads them for warnings and the language model rebuild.
            /// </summary>
            List<IMetaObjectStub> _lstAllVisus = new List<IMetaObjectStub>();

            /// <summary>
            /// Only stores the settings; nothing is read or taken until Collect runs. The two
            /// collections are kept by reference and iterated during Collect, so they must not
            /// change while it runs.
            /// </summary>
            public ObjectsToChangeCollector(int nProjectHandle, bool bPoolLibrariesAffected, bool bAppLibrariesAffected, bool bVisusAffected,
                ICollection<IMetaObjectStub> lstVisusToUpdateSpecifically, ICollection<IMetaObjectStub> otherObjectsToUpdate)
            {
                Debug.Assert(nProjectHandle >= 0);
                Debug.Assert(lstVisusToUpdateSpecifically != null, "lstVisusToUpdateSpecifically != null");
                Debug.Assert(otherObjectsToUpdate != null, "otherObjectsToUpdate != null");

                _iProjectToWorkOn = nProjectHandle;
                _bPoolLibrariesAffected = bPoolLibrariesAffected;
                _bAppLibrariesAffected = bAppLibrariesAffected;
                _bVisusAffected = bVisusAffected;
                _lstVisusToUpdateSpecifically = lstVisusToUpdateSpecifically;
                _objectsUpdateSpecifically = otherObjectsToUpdate;
            }

            public void Collect()
            {
                // Runs first because it is the only step that takes objects for modification, and
                // it returns them itself if taking one fails; the language model step afterwards
                // only gathers stubs and takes nothing.
                CollectModifiableObjects();
                CollectVisualObjectsForLanguageModelUpdate();
            }

            public void CreateNecessaryLibraryManagers()
            {
                // parents of the library managers: Guid.Empty stands for the pool
                List<Guid> lstParents = new List<Guid>();
                // An empty parent guid stands for the pool, so its library manager is looked up
                // with Guid.Empty as parent.
                if (_bPoolLibrariesAffected)
                    lstParents.Add(Guid.Empty);

                if (_bAppLibrariesAffected)
                {
                    // Each application object of the primary project that holds at least one
                    // visual sub object becomes a parent; applications without visualizations get
                    // no library manager here.
                    foreach (Guid gdObj in SystemInstances.ObjectMgr.GetAllObjects(_iProjectToWorkOn))
                    {
                        IMetaObjectStub mosObj = SystemInstances.ObjectMgr.GetMetaObjectStub(_iProjectToWorkOn, gdObj);
                        if (typeof(IApplicationObject).IsAssignableFrom(mosObj.ObjectType) && IsVisuApplication(mosObj.ProjectHandle, mosObj.ObjectGuid))
                            lstParents.Add(mosObj.ObjectGuid);
                    }
                }

                foreach (Guid gdParent in lstParents)
                {
                    Guid gdLibMan;
                    // Returns in gdLibMan the guid of the library manager belonging to this parent
                    // in the primary project, which the code below then takes for modification.
                    LibraryUtils.AssureLibraryManager(_iProjectToWorkOn, gdParent, out gdLibMan);

                    // The manager may already sit in _lstLibMans from CollectModifiableObjects;
                    // comparing object guids keeps it from being taken for modification a second
                    // time.
                    bool bAlreadyCollected = false;
                    foreach (ILibManObject lmo in _lstLibMans)
                    {
                        if (gdLibMan == lmo.MetaObject.ObjectGuid)
                            bAlreadyCollected = true;
                    }
                    if (!bAlreadyCollected)
                        _lstLibMans.Add((ILibManObject)SystemInstances.ObjectMgr.GetObjectToModify(_iProjectToWorkOn, gdLibMan).Object);
                }
            }

            /// <summary>
            /// Saves and releases every collected object; Execute calls it only after all update
            /// steps have finished without an exception.
            /// </summary>
            public void SaveAll()
            {
                ReturnObjects(true);
            }

            /// <summary>
            /// Releases every collected object without saving; Execute calls it when any update
            /// step throws, before rethrowing.
            /// </summary>
            public void UndoChanges()
            {
                ReturnObjects(false);
            }

            /// <summary>
            /// The properties expose the live lists, not copies; Execute reads them after Collect
            /// and, for library managers, after CreateNecessaryLibraryManagers has added any
            /// missing ones.
            /// </summary>
            public ICollection<ILibManObject> LibraryManagers
            {
                get { return _lstLibMans; }
            }

            public ICollection<IVisualObject> VisualObjectsToUpdate
            {
                get { return _lstVisusToUpdate; }
            }

            public ICollection<IObject> OtherObjectsToUpdate
            {
                get { return _lstObjectsToUpdate; }
            }

            public ICollection<IMetaObjectStub> AllVisualObjects
            {
                get { return _lstAllVisus; }
            }

            void CollectVisualObjectsForLanguageModelUpdate()
            {
                // Scans every open project, not only the primary one. A project counts when it has
                // either attribute, and then all of its visual objects by type are gathered;
                // IsVisualizationToUpdateLanguageModel later drops primary-project ones that were
                // updated.
                foreach (IProject proj in SystemInstances.Engine.Projects.Projects)
                {
                    if (proj.HasAttribute(ProjectAttributes.ProvidesLanguageModel) || proj.HasAttribute(ProjectAttributes.CompiledLibrary))
                    {
                        foreach (Guid gdObj in SystemInstances.ObjectMgr.GetAllObjects(proj.Handle))
                        {
                            AddMetaObjectStubOfType<IVisualObject>(SystemInstances.ObjectMgr.GetMetaObjectStub(proj.Handle, gdObj), _lstAllVisus);
                        }
                    }
                }
            }

            bool IsVisuApplication(int nProjectHandle, Guid gdApp)
            {
                // Checks only the direct sub objects of the application; it returns true at the
                // first visual object found and false when there are none.
                foreach (Guid gdSub in SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, gdApp).SubObjectGuids)
                {
                    IMetaObjectStub mosSub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, gdSub);
                    if (typeof(IVisualObject).IsAssignableFrom(mosSub.ObjectType))
                        return true;
                }
                return false;
            }

            bool IsLibManInVisuApplicationOrInPool(IMetaObjectStub mosLibMan)
            {
                // An empty parent guid marks the pool library manager, which is always accepted
                // without looking at any application.
                if (mosLibMan.ParentObjectGuid == Guid.Empty)
                    return true;
                return IsVisuApplication(mosLibMan.ProjectHandle, mosLibMan.ParentObjectGuid);
            }

            void CollectModifiableObjects()
            {
                List<IMetaObjectStub> lstLibMans = new List<IMetaObjectStub>();
                List<IMetaObjectStub> lstVisus = new List<IMetaObjectStub>();
                List<IMetaObjectStub> lstOtherObjects = new List<IMetaObjectStub>();

                // In a visual element library project no library manager is collected at all,
                // whatever the library flags say.
                bool bIsVisualElementLibrary = Utilities.IsVisualElementLibrary(_iProjectToWorkOn);
                foreach (Guid gdObj in SystemInstances.ObjectMgr.GetAllObjects(_iProjectToWorkOn))
                {
                    IMetaObjectStub mosObj = SystemInstances.ObjectMgr.GetMetaObjectStub(_iProjectToWorkOn, gdObj);

                    // library managers (not in visual element libraries)
                    if (!bIsVisualElementLibrary)
                    {
                        // The parent guid decides which flag applies: empty means pool, any other
                        // parent means an application. E.g. with only pool libraries affected, a
                        // library manager under an application gives false and is not collected,
                        // since CreateNecessaryLibraryManagers then adds only the pool one.
                        bool bLibManAffected = (_bAppLibrariesAffected && mosObj.ParentObjectGuid != Guid.Empty)
                            || (_bPoolLibrariesAffected && mosObj.ParentObjectGuid == Guid.Empty);
                        // The continue keeps each object in at most one list; the order of the
                        // tests gives library managers precedence over visualizations and
                        // visualizations over other objects.
                        if (bLibManAffected && AddMetaObjectStubOfType<ILibManObject>(mosObj, lstLibMans, IsLibManInVisuApplicationOrInPool))
                            continue;
                    }

                    // visualizations
                    if ((_bVisusAffected || IsVisuToUpdateSpecifically(mosObj)) && AddMetaObjectStubOfType<IVisualObject>(mosObj, lstVisus))
                        continue;

                    // other objects
                    if (IsToUpdateSpecifically(mosObj))
                        AddMetaObjectStubOfType<IObject>(mosObj, lstOtherObjects);
                }

                // Objects are taken in three passes. If any take or cast throws, the objects
                // already added to the field lists are handed back unsaved before the exception
                // continues, so a failed Collect leaves nothing taken.
                try
                {
                    AddModifiableObjects<ILibManObject>(lstLibMans, _lstLibMans);
                    AddModifiableObjects<IVisualObject>(lstVisus, _lstVisusToUpdate);
                    AddModifiableObjects<IObject>(lstOtherObjects, _lstObjectsToUpdate);
                }
                catch
                {
                    ReturnObjects(false);
                    throw;
                }
            }

            bool IsToUpdateSpecifically(IMetaObjectStub mos)
            {
                foreach (IMetaObjectStub mosOther in _objectsUpdateSpecifically)
                {
                    // Reference comparison: only the same stub instance matches, so callers must
                    // pass stubs from the same lookup as those in the collection.
                    if (object.ReferenceEquals(mosOther, mos))
                        return true;
                }
                return false;
            }

            bool IsVisuToUpdateSpecifically(IMetaObjectStub mos)
            {
                if (typeof(IVisualObject).IsAssignableFrom(mos.ObjectType))
                {
                    foreach (IMetaObjectStub mosVisu in _lstVisusToUpdateSpecifically)
                    {
                        if (mosVisu.ObjectGuid == mos.ObjectGuid && mosVisu.ProjectHandle == mos.ProjectHandle)
                            return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Adds the stub when its object type is assignable to T and the optional predicate, if
            /// given, accepts it. The return value tells CollectModifiableObjects whether this
            /// object is classified and the next categories can be skipped.
            /// </summary>
            bool AddMetaObjectStubOfType<T>(IMetaObjectStub mos, List<IMetaObjectStub> lst, Predicate<IMetaObjectStub> optAdditionalCondition)
            {
                Debug.Assert(mos != null);
                Debug.Assert(lst != null);
                if (typeof(T).IsAssignableFrom(mos.ObjectType))
                {
                    if (optAdditionalCondition == null || optAdditionalCondition(mos))
                    {
                        lst.Add(mos);
                        return true;
                    }
                }
                return false;
            }

            bool AddMetaObjectStubOfType<T>(IMetaObjectStub mos, List<IMetaObjectStub> lst)
            {
                // Same as the three-argument overload with no extra condition, so only the type
                // test decides.
                return AddMetaObjectStubOfType<T>(mos, lst, null);
            }

            /// <summary>
            /// Each object is added to the destination list as soon as it is taken, so when a later
            /// take throws, the ones taken before are already in the field list and ReturnObjects
            /// can return them.
            /// </summary>
            void AddModifiableObjects<T>(List<IMetaObjectStub> lstObjects, List<T> lstDest) where T : IObject
            {
                foreach (IMetaObjectStub mos in lstObjects)
                {
                    IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(mos.ProjectHandle, mos.ObjectGuid);
                    lstDest.Add((T)mo.Object);
                }
            }

            /// <summary>
            /// Gathers all three lists into one and calls SetObject for each object with bSave.
            /// SaveAll passes true, while UndoChanges and the failure path in
            /// CollectModifiableObjects pass false. The lists themselves are left unchanged.
            /// </summary>
            void ReturnObjects(bool bSave)
            {
                List<IObject> lstObjects = new List<IObject>();
                foreach (ILibManObject lmo in _lstLibMans)
                    lstObjects.Add(lmo);
                foreach (IVisualObject visu in _lstVisusToUpdate)
                    lstObjects.Add(visu);
                foreach (IObject obj in _lstObjectsToUpdate)
                    lstObjects.Add(obj);

                foreach (IObject obj in lstObjects)
                {
                    SystemInstances.ObjectMgr.SetObject(obj.MetaObject, bSave, null);
                }
            }
        }

        /// <summary>
        /// _oldProfile is null when there was no previous profile or when the extension constructor
        /// was used; every reader either tests for null or, like DetermineProfileVersion, maps it
        /// to version 0.0.
        /// </summary>
        VisualizationProfile _oldProfile, _newProfile;
        /// <summary>
        /// Set only by the extension constructor; otherwise both stay null and Execute uses the
        /// profile-based UpdateLibraryManagers overload instead.
        /// </summary>
        IVisualizationProfile[] _oldExtensions, _newExtensions;
        /// <summary>
        /// One-time updaters shared by the check and update phases: CheckVisusToUpdateSpecifically
        /// prepares and queries them, and DoSpecificVisuUpdates later calls Update on the same
        /// instances. Any state they keep between StartCheckForUpdate and Update therefore lives in
        /// these objects, and each ProfileChangingTasks has its own set.
        /// </summary>
        IOneTimeProfileSwitchUpdater[] _oneTimeUpdaters = new IOneTimeProfileSwitchUpdater[]{
            new TextIdProfileSwitchUpdater(),
            new InconsistentGuidsProfileSwitchUpdater(),
            new ProfileSwitchVisuUpdaterTraceToRuntimeTrace(),
            new ProfileSwitchVisuUpdaterRuntimeTraceToTrace(),
            new HistogramWrongArrayDimensionUpdater()
        };

        /// <summary>
        /// Flag indicating whether updates are to be done or not. 
        /// If false, Execute does nothing. This is e.g. used if the profile is a compatibility profile or the 
        /// project contains no visualization objects. So we can prevent the updates and make the startup
        /// time faster on large projects without any visualization objects.
        /// </summary>
        bool _bDoUpdates;
        
        /// <summary>
        /// Flag indicating that extensions are to be updated in LMs.
        /// </summary>
        bool _bUpdateExtensions;

        #region Construction

        /// <summary>
        /// Profile switch; oldProfile may be null. Updates are skipped entirely when the project
        /// has no visualizations or the new profile is a compatibility profile.
        /// </summary>
        public ProfileChangingTasks(VisualizationProfile oldProfile, VisualizationProfile newProfile, bool bContainsVisualizations)
        {
            Debug.Assert(newProfile != null);
            _bUpdateExtensions = false;

            _oldProfile = oldProfile;
            _newProfile = newProfile;
            _bDoUpdates = bContainsVisualizations && !newProfile.CompatibilityProfile;
        }

        /// <summary>
        /// Extension change within one active profile. _oldProfile stays null, so
        /// CollectNecessaryUpdates adds every forward update whose change version the active
        /// profile's library reaches, CheckLibrariesAffected marks pool and application libraries
        /// affected, CheckObjectsToUpdate uses 0.0 as old version and CheckVisuElements does
        /// nothing.
        /// </summary>
        public ProfileChangingTasks(VisualizationProfile activeProfile, IVisualizationProfile[] oldExtensions, IVisualizationProfile[] newExtensions, bool bContainsVisualizations)
        {
            Debug.Assert(activeProfile != null);
            _bUpdateExtensions = true;

            _oldProfile = null;
            _newProfile = activeProfile;
            _oldExtensions = oldExtensions;
            _newExtensions = newExtensions;
            _bDoUpdates = bContainsVisualizations && !_newProfile.CompatibilityProfile;
        }

        /// <summary>
        /// Applies the non-library updates to one visualization and sets its compatibility id. The
        /// empty dictionary means no one-time updater runs, and there is no progress callback. It
        /// neither checks _bDoUpdates nor takes, saves or returns the object, so the caller passes
        /// one already open for modification; this is asserted when it has a MetaObject.
        /// </summary>
        public void ExecuteForVisualization(IVisualObject vo)
        {
            Debug.Assert(_newProfile != null);
            // get candidates for update
            List<ProfileUpdateInformation> lstUpdates = CollectNecessaryUpdates(_oldProfile, _newProfile);

            // no updates to ODT and text lists needed - only update visus
            Dictionary<IMetaObjectStub, List<IOneTimeProfileSwitchUpdater>> dictVisusToUpdateSpecifically = new Dictionary<IMetaObjectStub, List<IOneTimeProfileSwitchUpdater>>();

            UpdateVisualizations(new IVisualObject[] { vo }, dictVisusToUpdateSpecifically, lstUpdates, _newProfile.ProfileInfo.UpdateInformation, null);
        }

        public void Execute()
        {
            // With _bDoUpdates false the method returns without touching anything, not even the
            // undo manager or the progress display.
            if (_bDoUpdates)
            {
                Debug.Assert(SystemInstances.Engine.Projects.PrimaryProject != null);
                int nPrimaryProjectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
                // The whole run is one compound action on the primary project's undo manager; the
                // finally block ends it even when an exception leaves the try block.
                IUndoManager undo = SystemInstances.ObjectMgr.GetUndoManager(nPrimaryProjectHandle);
                Debug.Assert(undo != null);

                IProgressCallback progress = SystemInstances.Engine.StartLengthyOperation();

                try
                {
                    // Each NextTask starts a new stage of the progress display; the count and unit
                    // arguments are only given where per-object progress follows.
                    progress.NextTask(Strings.CollectingObjectsToUpdate, 1, string.Empty);

                    undo.BeginCompoundAction("ChangedVisuProfileActions");

                    bool bPoolLibsAffected, bAppLibsAffected;
                    // get candidates for update
                    List<ProfileUpdateInformation> lstUpdates = CollectNecessaryUpdates(_oldProfile, _newProfile);
                    // Both flags are decided from the update list and the profiles before the
                    // collector is built, because the collector uses them to pick library
                    // managers.
                    CheckLibrariesAffected(lstUpdates, out bPoolLibsAffected, out bAppLibsAffected);

                    // optimize update speed: if no update visu update info exists --> skip visu updating
                    bool bAllVisusAffected = CheckAllVisusAffected(lstUpdates);

                    // determine the visualizations that need specific updates
                    Dictionary<IMetaObjectStub, List<IOneTimeProfileSwitchUpdater>> dictVisusToUpdateSpecifically = CheckVisusToUpdateSpecifically();

                    // determine objects (only IObject), that need generic (generic == all VI programmed by the gen. VU without further identification)
                    // updates to determine the need of a visu update
                    Dictionary<IMetaObjectStub, ObjectUpdateTask> dictSpecificOtherObjectUpdates = CheckObjectsToUpdate();

                    // The dictionary key collections are passed live; the dictionaries are not
                    // changed afterwards, so the collector sees the same stubs that
                    // UpdateVisualizations and UpdateOtherObjects later look up by guid and
                    // handle.
                    ObjectsToChangeCollector collector = new ObjectsToChangeCollector(nPrimaryProjectHandle, bPoolLibsAffected, bAppLibsAffected, bAllVisusAffected, dictVisusToUpdateSpecifically.Keys, dictSpecificOtherObjectUpdates.Keys);
                    // If Collect throws, the collector has already returned what it took, so only
                    // the outer finally runs; the inner try starts after this point for that
                    // reason.
                    collector.Collect();

                    try
                    {
                        // Both checks work on the language model stubs and post warnings.
                        // CheckVisuElements may also take, change and store visualizations itself
                        // when the meter library moves below its threshold.
                        CheckAndMentionInvalidTextIds(collector.AllVisualObjects);

                        CheckVisuElements(collector.AllVisualObjects, _oldProfile, _newProfile);

                        progress.NextTask(Strings.ClosingOpenVisuEditors, 1, string.Empty);
                        // update opened visu editors first because the runtime control could close the object with the visu control
                        CloseOpenVisuEditors();

                        progress.NextTask(Strings.UpdatingLibraryManagers, 1, string.Empty);
                        // Missing library managers are created or taken only now, after the
                        // editors are closed; any taken here join the collector's list and are
                        // saved or returned with the rest.
                        collector.CreateNecessaryLibraryManagers();

                        // update libraries
                        if (_bUpdateExtensions)
                            UpdateLibraryManagers(collector.LibraryManagers, _newProfile, _oldExtensions, _newExtensions, lstUpdates);
                        else
                            UpdateLibraryManagers(collector.LibraryManagers, _oldProfile, _oldProfile?.ProfileInfo, _newProfile.ProfileInfo, lstUpdates);

                        // One progress step per visualization taken for modification, matching the
                        // TaskProgress calls made inside UpdateVisualizations.
                        progress.NextTask(Strings.UpdatingVisualizations, collector.VisualObjectsToUpdate.Count, Strings.Visualizations_Unit);
                        UpdateVisualizations(collector.VisualObjectsToUpdate, dictVisusToUpdateSpecifically, lstUpdates, _newProfile.ProfileInfo.UpdateInformation, progress);
                        // Runs last in the guarded block, applying the style tasks to the visual
                        // manager objects the collector took.
                        UpdateOtherObjects(collector.OtherObjectsToUpdate, dictSpecificOtherObjectUpdates);
                    }
                    catch
                    {
                        // Any failure in the update steps returns every taken object unsaved
                        // before rethrowing; SaveAll below is reached only when all steps
                        // succeeded.
                        collector.UndoChanges();
                        throw;
                    }

                    // Changes are stored before the language model rebuild, which reads objects
                    // again.
                    collector.SaveAll();

                    // The step count is the difference of the two collections, e.g. 40 language
                    // model stubs and 10 updated visualizations give 30 steps.
                    progress.NextTask(Strings.UpdatingLanguageModel, collector.AllVisualObjects.Count - collector.VisualObjectsToUpdate.Count, Strings.Visualizations_Unit);
                    // Runs after saving: visualizations of the primary project updated in this run
                    // are skipped, all others get their language model rebuilt in memory.
                    UpdateVisualizationLanguageModel(nPrimaryProjectHandle, collector.AllVisualObjects, collector.VisualObjectsToUpdate, progress);

                    // Works on the same data after saving and only posts a warning listing library
                    // projects whose visualizations still carry another compatibility id.
                    CheckAndReportLibrariesToUpdateManually(collector.AllVisualObjects, collector.VisualObjectsToUpdate, lstUpdates, _newProfile.ProfileInfo.UpdateInformation, nPrimaryProjectHandle);
                }
                finally
                {
                    // Runs on success and failure alike, so the undo compound action is always
                    // closed and the progress display finished.
                    undo.EndCompoundAction();
                    progress.Finish();
                }
            }
        }

        /// <summary>
        /// For each object taken for modification, finds its task in the dictionary and writes the
        /// visualization style accordingly; objects without a matching entry are left unchanged.
        /// </summary>
        void UpdateOtherObjects(ICollection<IObject> objects, Dictionary<IMetaObjectStub, ObjectUpdateTask> dictSpecificOtherObjectUpdates)
        {
            foreach (IObject obj in objects)
            {
                foreach (KeyValuePair<IMetaObjectStub, ObjectUpdateTask> otherObjectTask in dictSpecificOtherObjectUpdates)
                {
                    // Matched by project handle and object guid because obj.MetaObject is not the
                    // stub instance used as dictionary key.
                    if (obj.MetaObject.ProjectHandle == otherObjectTask.Key.ProjectHandle
                        && obj.MetaObject.ObjectGuid == otherObjectTask.Key.ObjectGuid)
                    {
                        if (otherObjectTask.Value == ObjectUpdateTask.VisuMgr_AssignDefaultStyle
                            || otherObjectTask.Value == ObjectUpdateTask.VisuMgr_RemoveDefaultStyle)
                        {
                            IVisualManagerObject vmo = obj as IVisualManagerObject;
                            Debug.Assert(vmo != null, "vmo != null");
                            IVisualManagerViewSettings5 viewSettings = vmo.ViewSettings as IVisualManagerViewSettings5;
                            Debug.Assert(viewSettings != null, "viewSettings != null");
                            // The assign task writes the default style display name, the remove
                            // task writes null, which CheckObjectsToUpdate treats as no explicit
                            // style.
                            string defaultStyle = ((otherObjectTask.Value == ObjectUpdateTask.VisuMgr_AssignDefaultStyle)
                                ? PELTELOR.ElreVia.VisualElemRepository.Common.StyleUtilities.GetDefaultStyleDisplayName()
                                : null);
                            viewSettings.VisualizationStyle = defaultStyle;
                        }
                        // At most one task per object; the first matching entry ends the search
                        // for this object.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Decides for every visual manager object of the primary project whether its style has to
        /// be set to or cleared from the default, by comparing the main library versions of old and
        /// new profile against one threshold version. Throws when no project is open.
        /// </summary>
        Dictionary<IMetaObjectStub, ObjectUpdateTask> CheckObjectsToUpdate()
        {
            if (SystemInstances.Engine.Projects.PrimaryProject == null)
                throw new InvalidOperationException("The change of the ActiveProfile is only allowed when there is an open project");

            Dictionary<IMetaObjectStub, ObjectUpdateTask> dictResult = new Dictionary<IMetaObjectStub, ObjectUpdateTask>();

            int nPrimaryProjectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
            // update: visu profile version >= last version that is affected by the visu profile
            // for each object in all projects
            foreach (Guid gdObj in SystemInstances.ObjectMgr.GetAllObjects(nPrimaryProjectHandle))
            {
                IMetaObjectStub mosObj = SystemInstances.ObjectMgr.GetMetaObjectStub(nPrimaryProjectHandle, gdObj);

                // quick-skip to next guid when current one is not a IVisualManagerObject
                if (!typeof(IVisualManagerObject).IsAssignableFrom(mosObj.ObjectType))
                    continue;

                // Only read here; the object is taken for modification later by the collector if
                // it appears in the result.
                IVisualManagerObject vmo = (IVisualManagerObject)(SystemInstances.ObjectMgr.GetObjectToRead(mosObj.ProjectHandle, mosObj.ObjectGuid).Object);
                IVisualManagerViewSettings5 viewSettings = vmo.ViewSettings as IVisualManagerViewSettings5;
                // skip if IVisualManagerObject does not implement IVisualManagerViewSettings5
                if (viewSettings == null)
                    continue;

                // DetermineProfileVersion gives 0.0 for a missing profile or main library, which
                // is below the threshold, so a first profile whose main library reaches
                // versionChange counts as crossing upward.
                Version versionOldProfile = DetermineProfileVersion(_oldProfile);
                Version versionNewProfile = DetermineProfileVersion(_newProfile);
                Version versionChange = new Version("3.4.4.0");

                // style of visualization is default (null) --> new setting is real profile --> new style needs to be set
                if (viewSettings.VisualizationStyle == null)
                {
                    if (versionNewProfile >= versionChange && versionOldProfile < versionChange)
                        dictResult.Add(mosObj, ObjectUpdateTask.VisuMgr_AssignDefaultStyle);
                }
                // style of visualization is default style --> remove default style 
                else if (versionNewProfile < versionChange && versionOldProfile >= versionChange)
                {
                    if (viewSettings.VisualizationStyle == PELTELOR.ElreVia.VisualElemRepository.Common.StyleUtilities.GetDefaultStyleDisplayName())
                        dictResult.Add(mosObj, ObjectUpdateTask.VisuMgr_RemoveDefaultStyle);
                }
            }
            return dictResult;
        }

        /// <summary>
        /// Uses the version of the profile's main library as the profile version; without a profile
        /// or main library the result is 0.0.
        /// </summary>
        Version DetermineProfileVersion(VisualizationProfile profile)
        {
            if (profile == null)
                return new Version(0, 0);

            IVisualizationLibrary mainLibrary = Utilities.GetMainLibrary(profile.ProfileInfo.Libraries._Libraries);
            if (mainLibrary != null)
                return mainLibrary.Version;
            return new Version(0, 0);
        }

        /// <summary>
        /// Collects the open library projects whose visualizations were not updated in this run and
        /// carry a compatibility id other than the new profile's, then reports them in one warning.
        /// </summary>
        void CheckAndReportLibrariesToUpdateManually(ICollection<IMetaObjectStub> allVisus, ICollection<IVisualObject> updatedVisus,
            List<ProfileUpdateInformation> lstUpdates, ProfileSwitchUpdateInformation newUpdateInfo, int nPrimaryProjectHandle)
        {
            Debug.Assert(allVisus != null);
            Debug.Assert(updatedVisus != null);
            Debug.Assert(lstUpdates != null);
            Debug.Assert(newUpdateInfo != null);

            // The same id UpdateVisualizations writes into every visualization it updates, so
            // visualizations updated in this run match it.
            long lCompatibilityId = newUpdateInfo.CalculateId();
            List<int> lstProjectHandlesToUpdateManually = new List<int>();

            // for all visu objects check if update manually necessary:
            //      if visu object is in an open project other than the primary project AND was not updated by
            //      the automatic process AND does not match the new profile
            //      collect lib project
            foreach (IMetaObjectStub mos in allVisus)
            {
                // Only open projects other than the primary one are checked, and a project already
                // recorded is skipped, so each project is listed once.
                if (SystemInstances.Engine.Projects.GetProjectByHandle(mos.ProjectHandle) != null &&
                    mos.ProjectHandle != nPrimaryProjectHandle &&
                    !lstProjectHandlesToUpdateManually.Contains(mos.ProjectHandle))
                {
                    // determine if current visu is in the list of updated visus
                    bool bManual = true;
                    foreach (IVisualObject visu in updatedVisus)
                    {
                        if (visu.MetaObject.ProjectHandle == mos.ProjectHandle &&
                            visu.MetaObject.ObjectGuid == mos.ObjectGuid)
                        {
                            bManual = false;
                            break;
                        }
                    }
                    // Only visualizations not updated in this run are read; visual objects without
                    // IVisualObject2 have no id and never cause a report.
                    if (bManual)
                    {
                        IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(mos.ProjectHandle, mos.ObjectGuid);
                        IVisualObject2 visu2 = mo.Object as IVisualObject2;
                        if (visu2 != null && visu2.ProfileCompatibilityId != lCompatibilityId)
                        {
                            lstProjectHandlesToUpdateManually.Add(mos.ProjectHandle);
                        }
                    }
                }
            }
            AddLibrariesToUpdateManuallyMessage(lstProjectHandlesToUpdateManually);
        }

        /// <summary>
        /// Posts nothing for an empty collection; otherwise the header warning comes first, then
        /// one indented text line with each project's id, all in the repository message category in
        /// that order.
        /// </summary>
        void AddLibrariesToUpdateManuallyMessage(ICollection<int> projectHandles)
        {
            Debug.Assert(projectHandles != null);
            if (projectHandles.Count > 0)
            {
                List<IMessage> lstMessages = new List<IMessage>();
                lstMessages.Add(new VisualElementRepositoryMessage(Strings.LibrariesNotCompatibleToProfile_Warning, Severity.Warning));
                foreach (int ph in projectHandles)
                {
                    IProject proj = SystemInstances.Engine.Projects.GetProjectByHandle(ph);
                    Debug.Assert(proj != null);
                    lstMessages.Add(new VisualElementRepositoryMessage("  • " + proj.Id, Severity.Text));
                }
                foreach (IMessage mes in lstMessages)
                {
                    SystemInstances.MessageStorage.AddMessage(VisualElementRepositoryMessageCategory.Singleton, mes);
                }
            }
        }

        /// <summary>
        /// Returns the libraries of the given set that LibraryToInsert accepts, keeping their
        /// order; an empty result means there is nothing to insert.
        /// </summary>
        static ICollection<SingleLibraryInformation> GetLibrariesFromNewProfileToAdd(LibrariesInformation libs)
        {
            Debug.Assert(libs != null);
            {
                List<SingleLibraryInformation> lstLibsToAdd = new List<SingleLibraryInformation>();

                // check for missing or new version of new profile --> is there need to update the libraries
                foreach (SingleLibraryInformation libNewProfile in libs._Libraries)
                {
                    if (LibraryUtils.LibraryToInsert(libNewProfile))
                    {
                        lstLibsToAdd.Add(libNewProfile);
                    }
                }

                return lstLibsToAdd;
            }
        }

        /// <summary>
        /// Closes every editor view whose edited object is a visual object; without a frame nothing
        /// happens, and other editors stay open.
        /// </summary>
        static void CloseOpenVisuEditors()
        {
            if (SystemInstances.Engine.Frame != null)
            {
                foreach (IEditorView ev in SystemInstances.Engine.Frame.GetEditorViews())
                {
                    IEditor editor = ev.Editor;
                    // ProjectHandle >= 0 and ExistsObject are tested before GetMetaObjectStub, so
                    // editors without a project object are skipped rather than looked up.
                    if (editor != null && editor.ProjectHandle >= 0 && SystemInstances.ObjectMgr.ExistsObject(editor.ProjectHandle, editor.ObjectGuid))
                    {
                        IMetaObjectStub mosEditor = SystemInstances.ObjectMgr.GetMetaObjectStub(editor.ProjectHandle, editor.ObjectGuid);
                        if (typeof(IVisualObject).IsAssignableFrom(mosEditor.ObjectType))
                            SystemInstances.Engine.Frame.CloseView(ev);
                    }
                }
            }
        }

        /// <summary>
        /// True as soon as one update is not meant for libraries, because UpdateVisualizations
        /// applies such updates and every visualization of the primary project then has to be
        /// taken. An empty list or one with only library updates gives false, leaving only
        /// specifically listed visualizations.
        /// </summary>
        bool CheckAllVisusAffected(List<ProfileUpdateInformation> lstUpdates)
        {
            foreach (ProfileUpdateInformation upd in lstUpdates)
            {
                if (!upd.AffectsLibraries)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Warns once per non-primary project whose global text list does not cover the text ids of
        /// one of its visualizations.
        /// </summary>
        void CheckAndMentionInvalidTextIds(ICollection<IMetaObjectStub> allVisus)
        {
            Debug.Assert(allVisus != null, "allVisus != null");
            Debug.Assert(SystemInstances.Engine.Projects.PrimaryProject != null, "SystemInstances.Engine.Projects.PrimaryProject != null");
            HashSet<int> libProjectHandles = new HashSet<int>();
            foreach (IMetaObjectStub mosVisu in allVisus)
            {
                // A project already flagged is not checked again; a project whose visualizations
                // pass is checked anew for each of them.
                if (mosVisu.ProjectHandle != SystemInstances.Engine.Projects.PrimaryProject.Handle
                    && !libProjectHandles.Contains(mosVisu.ProjectHandle))
                {
                    // Projects without a global text list object are not checked at all.
                    if (SystemInstances.ObjectMgr.ExistsObject(mosVisu.ProjectHandle, Guids.GlobalTextListObject))
                    {
                        ITextListObject tlo = (ITextListObject)SystemInstances.ObjectMgr.GetObjectToRead(mosVisu.ProjectHandle, Guids.GlobalTextListObject).Object;
                        if (!Utilities.AllTextIdsOkInVisualization(mosVisu, tlo))
                        {
                            // The project is flagged unless it is a library whose Id starts with
                            // the prefix tested below, compared ignoring case; a non-library
                            // project with that prefix is still flagged.
                            IProject proj = SystemInstances.Engine.Projects.GetProjectByHandle(mosVisu.ProjectHandle);
                            // ignore VisuDialogs system library - is a library with a visu but this library is not
                            // developed and delivered by the repository development team
                            if (!proj.Library || !proj.Id.StartsWith("visudialogs", StringComparison.OrdinalIgnoreCase))
                                libProjectHandles.Add(mosVisu.ProjectHandle);
                        }
                    }
                }
            }
            // One warning per flagged project, tied to the project handle with an empty object
            // guid.
            foreach (int nProjectHandle in libProjectHandles)
            {
                IMessage message = new VisualElementRepositoryMessage(
                    Strings.LibraryTextIdsNotUpToDate, Severity.Warning, nProjectHandle, Guid.Empty);
                SystemInstances.MessageStorage.AddMessage(VisualElementRepositoryMessageCategory.Singleton, message);
            }
        }

        /// <summary>
        /// Checks bar and meter elements when the meter library version crosses one threshold
        /// between old and new profile. Upward it only warns; downward it turns color areas back on
        /// in bar elements of non-library projects, stores those visualizations and warns about
        /// meter backgrounds. Nothing happens without both profiles.
        /// </summary>
        void CheckVisuElements(ICollection<IMetaObjectStub> allVisus, VisualizationProfile oldProfile, VisualizationProfile newProfile)
        {
            if (oldProfile == null || newProfile == null)
                return;

            bool bOldProfileIncludesVuElemMeter = false;
            bool bNewProfileIncludesVuElemMeter = false;
            Version vOldVisuElemMeterLibVersion = null;
            Version vNewVisuElemMeterLibVersion = null;


            // Check, if old or new profile contains VisuElemMeter
            foreach (SingleLibraryInformation oldLibInfo in oldProfile.ProfileInfo.Libraries._Libraries)
            {
                // The title match is exact and case-sensitive, and the first match gives the
                // version; if the library is missing in either profile, both checks below are
                // skipped.
                if (oldLibInfo.Title.Equals("VisuElemMeter"))
                {
                    bOldProfileIncludesVuElemMeter = true;
                    vOldVisuElemMeterLibVersion = oldLibInfo.Version;
                    break;
                }
            }
            foreach (SingleLibraryInformation newLibInfo in newProfile.ProfileInfo.Libraries._Libraries)
            {
                if (newLibInfo.Title.Equals("VisuElemMeter"))
                {
                    bNewProfileIncludesVuElemMeter = true;
                    vNewVisuElemMeterLibVersion = newLibInfo.Version;
                    break;
                }
            }

            //
            // Check "Bar Display"
            //
            // -------------------------
            // OldProfile |  NewProfile
            // V2.x       | V3.5 SP3 +
            // -------------------------

            Version libChangeLayoutOfBarDisplayImage = new Version("3.5.3.0");

            if (bOldProfileIncludesVuElemMeter)
            {
                if (bNewProfileIncludesVuElemMeter)
                {
                    if (vOldVisuElemMeterLibVersion < libChangeLayoutOfBarDisplayImage && vNewVisuElemMeterLibVersion >= libChangeLayoutOfBarDisplayImage)
                    {
                        Debug.Assert(allVisus != null, "allVisus != null");
                        foreach (IMetaObjectStub mosVisu in allVisus)
                        {
                            IVisualObject visu = null;
                            // Stubs whose type is not visual leave visu null and are skipped.
                            if (typeof(IVisualObject).IsAssignableFrom(mosVisu.ObjectType))
                            {
                                IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(mosVisu.ProjectHandle, mosVisu.ObjectGuid);
                                visu = mo.Object as IVisualObject;
                            }
                            if (visu != null)
                            {
                                IVisualElemList visuElemList = visu.VisualElemList;

                                foreach (IVisualElem visuElem in visuElemList)
                                {
                                    if (visuElem.ElementName.Equals("Bar Display") || visuElem.ElementName.Equals("BarDisplayImage"))
                                    {
                                        // correctLayout turns false when color areas are switched
                                        // off; the second flag turns true when at least one area
                                        // is defined.
                                        bool correctLayout = true;
                                        bool areThreeMinMaxPairsPresent = false;

                                        foreach (ITypeNode node in visuElem.DescriptionTree.TypeNodes)
                                        {
                                            if (node.Name.Equals("m_Colors"))
                                            {
                                                for (int i = 0; i < node.ChildCount; i++)
                                                {
                                                    ITypeNode child = node.GetChild(i);

                                                    if (child.Name.Equals("bUseColorAreas"))
                                                    {
                                                        IBasicTypeNode basicChild = child as IBasicTypeNode;
                                                        if (basicChild != null)
                                                        {
                                                            if ((bool)basicChild.Value == false)
                                                                correctLayout = false;
                                                        }
                                                    }
                                                    else if (child.Name.Equals("ColorAreas"))
                                                    {
                                                        // The second child of ColorAreas holds the count
                                                        // read here; any count above zero sets the flag.
                                                        ITypeNode gChild = child.GetChild(1);
                                                        if (gChild != null)
                                                        {
                                                            IBasicTypeNode basicChild = gChild as IBasicTypeNode;
                                                            if (basicChild != null)
                                                            {
                                                                int numberOfMinMaxPairs = Convert.ToInt32(basicChild.Value);

                                                                if (numberOfMinMaxPairs > 0)
                                                                    areThreeMinMaxPairsPresent = true;
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                        }

                                        // A warning is posted per element whose color areas are
                                        // switched off while at least one area is defined, so one
                                        // visualization can yield several warnings.
                                        if (!correctLayout)
                                        {
                                            if (areThreeMinMaxPairsPresent)
                                            {
                                                IMessage message = new VisualElementRepositoryMessage(Strings.CheckVisuElements_BarMessage, Severity.Warning, mosVisu.ProjectHandle, mosVisu.ObjectGuid);
                                                SystemInstances.MessageStorage.AddMessage(VisualElementRepositoryMessageCategory.Singleton, message);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            //
            // Check "Bar Display" back to old layout
            //
            // -------------------------
            // OldProfile |  NewProfile
            // V3.5 SP3 + | V2.xx
            // -------------------------

            Version baToComboDefCor = new Version("3.5.3.0");

            if (bOldProfileIncludesVuElemMeter)
            {
                if (bNewProfileIncludesVuElemMeter)
                {
                    if (vOldVisuElemMeterLibVersion >= baToComboDefCor && vNewVisuElemMeterLibVersion < baToComboDefCor)
                    {
                        Debug.Assert(allVisus != null, "allVisus != null");
                        foreach (IMetaObjectStub mosVisu in allVisus)
                        {
                            IVisualObject visu = null;
                            IMetaObject mo = null;
                            bool changed = false;
                            if (typeof(IVisualObject).IsAssignableFrom(mosVisu.ObjectType))
                            {
                                IProject project = SystemInstances.Engine.Projects.GetProjectByHandle(mosVisu.ProjectHandle);
                                // Closed projects and library projects are skipped before anything
                                // is taken, so only visualizations of open non-library projects
                                // are changed.
                                if (project == null || project.Library)
                                    continue;

                                // Taken for modification directly, outside the collector;
                                // SetObject at the end of the iteration stores it only when an
                                // element changed.
                                mo = SystemInstances.ObjectMgr.GetObjectToModify(mosVisu.ProjectHandle, mosVisu.ObjectGuid);
                                visu = mo.Object as IVisualObject;
                            }
                            if (visu != null)
                            {
                                IVisualElemList visuElemList = visu.VisualElemList;

                                foreach (IVisualElem visuElem in visuElemList)
                                {
                                    if (visuElem.ElementName.Equals("Bar Display") || visuElem.ElementName.Equals("BarDisplayImage"))
                                    {
                                        bool elemChanged = false;
                                        // index remembers where bUseColorAreas sits if it comes
                                        // before ColorAreas. The loop stops at ColorAreas, so a
                                        // bUseColorAreas placed after it is found only by the
                                        // search in the else branch.
                                        int index = -1;

                                        foreach (ITypeNode node in visuElem.DescriptionTree.TypeNodes)
                                        {
                                            if (node.Name.Equals("m_Colors"))
                                            {
                                                for (int i = 0; i < node.ChildCount; i++)
                                                {
                                                    ITypeNode child = node.GetChild(i);

                                                    if (child.Name.Equals("ColorAreas"))
                                                    {
                                                        ITypeNode gChild = child.GetChild(1);
                                                        if (gChild == null)
                                                            break;
                                                        IBasicTypeNode basicChild = gChild as IBasicTypeNode;
                                                        if (basicChild == null)
                                                            break;
                                                        int numberOfMinMaxPairs = Convert.ToInt32(basicChild.Value);
                                                        // A zero or negative count, or a missing or
                                                        // non-basic count node, ends the scan with the
                                                        // element unchanged.
                                                        if (numberOfMinMaxPairs <= 0)
                                                            break;

                                                        // Sets both the element flag and the
                                                        // per-visualization flag that decides whether the
                                                        // object is stored.
                                                        elemChanged = changed = true;
                                                        break;
                                                    }
                                                    else if (child.Name.Equals("bUseColorAreas"))
                                                    {
                                                        index = i;
                                                    }
                                                }
                                                if (elemChanged)
                                                {
                                                    // With a remembered position the node there is
                                                    // switched on directly; the name is checked again
                                                    // before writing.
                                                    if (index != -1)
                                                    {
                                                        ITypeNode old = node.GetChild(index);
                                                        if (old.Name.Equals("bUseColorAreas"))
                                                        {
                                                            IBasicTypeNode oldType = old as IBasicTypeNode;
                                                            if (oldType != null)
                                                                oldType.Value = true;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Fallback search for bUseColorAreas after
                                                        // ColorAreas; the first match is switched on and the
                                                        // search ends.
                                                        for (int i = 0; i < node.ChildCount; i++)
                                                        {
                                                            ITypeNode old = node.GetChild(i);
                                                            if (old.Name.Equals("bUseColorAreas"))
                                                            {
                                                                IBasicTypeNode oldType = old as IBasicTypeNode;
                                                                if (oldType == null)
                                                                    break;
                                                                oldType.Value = true;
                                                                break;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // Meter-Apperance switched from "Position of background = Position of pointer" to "Allow background moving"
                                    if (visuElem.ElementName.Equals("Meter180") || visuElem.ElementName.Equals("Meter90") || visuElem.ElementName.Equals("Meter360") || visuElem.ElementName.Equals("BarDisplayImage") || visuElem.ElementName.Equals("Potentiometer360"))
                                    {
                                        // containsOwnImage becomes true once an m_Background node
                                        // is seen and is cleared only when its
                                        // m_BackgroundOwnImage child has exactly two children and
                                        // the first holds "<default>". E.g. an m_Background
                                        // without that child still produces a warning.
                                        bool containsOwnImage = false;
                                        foreach (ITypeNode node in visuElem.DescriptionTree.TypeNodes)
                                        {
                                            if (node.Name.Equals("m_Background"))
                                            {
                                                containsOwnImage = true;
                                                for (int i = 0; i < node.ChildCount; i++)
                                                {
                                                    ITypeNode child = node.GetChild(i);
                                                    if (child.Name.Equals("m_BackgroundOwnImage"))
                                                    {
                                                        if (child.ChildCount == 2)
                                                        {
                                                            containsOwnImage = false;

                                                            ITypeNode grandChild = child.GetChild(0);

                                                            IBasicTypeNode ownImage = grandChild as IBasicTypeNode;
                                                            if (ownImage.Value.Equals("<default>"))
                                                            {
                                                                break;
                                                            }
                                                            else
                                                            {
                                                                containsOwnImage = true;
                                                                break;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        // One warning per element; a BarDisplayImage element can
                                        // get both the color area change above and this warning.
                                        if (containsOwnImage)
                                        {
                                            IMessage message = new VisualElementRepositoryMessage(Strings.CheckVisuElements_Meter, Severity.Warning, mosVisu.ProjectHandle, mosVisu.ObjectGuid);
                                            SystemInstances.MessageStorage.AddMessage(VisualElementRepositoryMessageCategory.Singleton, message);
                                        }
                                    }

                                }
                            }
                            // Passes changed as the save flag, so a visualization is stored only
                            // when at least one bar element was switched on.
                            SystemInstances.ObjectMgr.SetObject(mo, changed, null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds, for each visualization of the primary project, the one-time updaters that must
        /// run on it. Throws when no project is open.
        /// </summary>
        Dictionary<IMetaObjectStub, List<IOneTimeProfileSwitchUpdater>> CheckVisusToUpdateSpecifically()
        {
            if (SystemInstances.Engine.Projects.PrimaryProject == null)
                throw new InvalidOperationException("The change of the ActiveProfile is only allowed when there is an open project");

            int nPrimaryProjectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
            Dictionary<IMetaObjectStub, List<IOneTimeProfileSwitchUpdater>> dictResult = new Dictionary<IMetaObjectStub, List<IOneTimeProfileSwitchUpdater>>();

            // prepare the updaters
            foreach (IOneTimeProfileSwitchUpdater updater in _oneTimeUpdaters)
            {
                // Every updater gets both profiles and the primary project before any
                // visualization is asked, and EndCheckForUpdate after all are asked; IsToUpdate is
                // only called between the two.
                updater.SetProfiles(_oldProfile, _newProfile);
                updater.StartCheckForUpdate(nPrimaryProjectHandle);
            }

            // collect the visualizations and the updaters to apply to them
            foreach (Guid gdObj in SystemInstances.ObjectMgr.GetAllObjects(nPrimaryProjectHandle))
            {
                IMetaObjectStub mosObj = SystemInstances.ObjectMgr.GetMetaObjectStub(nPrimaryProjectHandle, gdObj);

                // quick-skip to next guid when current one is not a IVisualObject
                if (!typeof(IVisualObject).IsAssignableFrom(mosObj.ObjectType))
                    continue;

                // Only read here; the collector takes the listed visualizations for modification
                // later.
                IVisualObject visu = (IVisualObject)(SystemInstances.ObjectMgr.GetObjectToRead(mosObj.ProjectHandle, mosObj.ObjectGuid).Object);

                foreach (IOneTimeProfileSwitchUpdater updater in _oneTimeUpdaters)
                {
                    if (updater.IsToUpdate(visu))
                    {
                        List<IOneTimeProfileSwitchUpdater> lstUpdaters;
                        if (!dictResult.TryGetValue(mosObj, out lstUpdaters))
                        {
                            lstUpdaters = new List<IOneTimeProfileSwitchUpdater>();
                            dictResult.Add(mosObj, lstUpdaters);
                        }
                        lstUpdaters.Add(updater);
                        // Sorting after each add keeps the list in ascending Ordinal order, which
                        // is the order DoSpecificVisuUpdates runs them; e.g. ordinals 3 then 1
                        // give [1, 3] whatever the array order.
                        lstUpdaters.Sort(
                            delegate (IOneTimeProfileSwitchUpdater lhs, IOneTimeProfileSwitchUpdater rhs)
                            {
                                return lhs.Ordinal - rhs.Ordinal;
                            });
                    }
                }
            }

            // after updates have methods to call after checking
            foreach (IOneTimeProfileSwitchUpdater updater in _oneTimeUpdaters)
            {
                updater.EndCheckForUpdate();
            }

            // Keys are the stubs from GetMetaObjectStub; only visualizations with at least one
            // updater appear in the result.
            return dictResult;
        }

        /// <summary>
        /// Decides whether pool and application library managers must be touched, from the profiles
        /// and the update list.
        /// </summary>
        void CheckLibrariesAffected(List<ProfileUpdateInformation> lstUpdates, out bool bPoolLibsAffected, out bool bAppLibsAffected)
        {
            Debug.Assert(_newProfile != null);

            bPoolLibsAffected = false;
            bAppLibsAffected = false;

            // No previous profile, a compatibility old profile or any library update: both kinds
            // of library manager count as affected.
            if (_oldProfile == null || _oldProfile.CompatibilityProfile || ContainsLibraryUpdates(lstUpdates))
            {
                bPoolLibsAffected = true;
                bAppLibsAffected = true;
                return;
            }

            // Same library set and no library update: no library manager needs changing, both
            // flags stay false.
            if (_oldProfile.ProfileInfo.Libraries.IsEqual(_newProfile.ProfileInfo.Libraries))
                return;

            // Different libraries always touch the pool; application library managers only when
            // either profile uses device placeholders, the same rule InterestingLibman applies.
            bPoolLibsAffected = true;

            if (_oldProfile.ProfileInfo.DevicePlaceholdersUsed || _newProfile.ProfileInfo.DevicePlaceholdersUsed)
                bAppLibsAffected = true;
        }

        /// <summary>
        /// True as soon as one update is meant for libraries; an empty list gives false.
        /// </summary>
        bool ContainsLibraryUpdates(List<ProfileUpdateInformation> lstUpdates)
        {
            foreach (ProfileUpdateInformation upd in lstUpdates)
            {
                if (upd.AffectsLibraries)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Rebuilds the in-memory language model of each stub that
        /// IsVisualizationToUpdateLanguageModel accepts; progress must be non-null here.
        /// </summary>
        static void UpdateVisualizationLanguageModel(int nProjectHandle, ICollection<IMetaObjectStub> objsToUpdateLanguageModel, ICollection<IVisualObject> alreadyTouchedVisus, IProgressCallback progress)
        {
            foreach (IMetaObjectStub mosVisu in objsToUpdateLanguageModel)
            {
                if (IsVisualizationToUpdateLanguageModel(nProjectHandle, mosVisu, alreadyTouchedVisus))
                {
                    progress.TaskProgress(mosVisu.Name);
                    // Visualizations of closed projects are skipped, though their progress step
                    // has already been reported.
                    if (SystemInstances.Engine.Projects.GetProjectByHandle(mosVisu.ProjectHandle) != null)
                    {
                        try
                        {
                            // The old model is removed before the object is read, refreshed and
                            // put back; a failure at any step becomes an error message for that
                            // visualization and the loop goes on.
                            SystemInstances.LanguageModelMgr.RemoveLanguageModelOfObject(mosVisu.ProjectHandle, mosVisu.ObjectGuid);
                            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(mosVisu.ProjectHandle, mosVisu.ObjectGuid);
                            IVisualObject visu = (IVisualObject)mo.Object;

                            UpdateDescriptionTreesInMemory(visu);
                            SystemInstances.LanguageModelMgr.PutLanguageModel((PELTELOR.ElreVia.Core.LanguageModel.ILanguageModelProvider)visu, false);
                        }
                        catch (Exception exc)
                        {
                            string message = string.Format(Strings.ProblemDuringPutLanguageModel, exc.Message);
                            IMessage imessage = new VisualElementRepositoryMessage(message, Severity.Error, mosVisu.ProjectHandle, mosVisu.ObjectGuid);
                            SystemInstances.MessageStorage.AddMessage(VisualElementRepositoryMessageCategory.Singleton, imessage);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Calls Update with RootTypeChanged on each element of a flat list built from the
        /// visualization's element list, so the description trees are rebuilt before the language
        /// model is put.
        /// </summary>
        static void UpdateDescriptionTreesInMemory(IVisualObject vo)
        {
            Debug.Assert(vo != null);
            IFlatVisualElementList flat = (IFlatVisualElementList)ComponentManager.Singleton.CreateInstance(Guids.FlatVisualElemList);
            flat.Initialize(vo.VisualElemList);
            foreach (IVisualElem ve in flat)
            {
                ve.Update(VisualUpdateFlags.RootTypeChanged);
            }
        }

        /// <summary>
        /// Visualizations of other projects are always rebuilt; in the given project only those not
        /// updated in this run, since updated ones had their model removed and are stored with the
        /// save.
        /// </summary>
        static bool IsVisualizationToUpdateLanguageModel(int nProjectHandle, IMetaObjectStub mosVisu, ICollection<IVisualObject> alreadyTouchedVisus)
        {
            Debug.Assert(mosVisu != null);
            Debug.Assert(alreadyTouchedVisus != null);

            if (mosVisu.ProjectHandle != nProjectHandle)
                return true;

            foreach (IVisualObject visu in alreadyTouchedVisus)
            {
                if (visu.MetaObject.ProjectHandle == mosVisu.ProjectHandle &&
                       visu.MetaObject.ObjectGuid == mosVisu.ObjectGuid)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Builds the list of updates to apply: forward ones from the new profile's update
        /// information, then backward ones from the old profile's. A null old profile yields only
        /// forward updates.
        /// </summary>
        static List<ProfileUpdateInformation> CollectNecessaryUpdates(VisualizationProfile oldProfile, VisualizationProfile newProfile)
        {
            Debug.Assert(newProfile != null);
            List<ProfileUpdateInformation> lstUpdatesRequiered = new List<ProfileUpdateInformation>();

            Debug.Assert(newProfile.ProfileInfo.UpdateInformation != null);
            {
                // 2. Add new upgrades
                // check for missing or new version of new profile --> is there need to give some update info to the object
                foreach (ProfileSwitchChangeDescriptionBase upd in newProfile.ProfileInfo.UpdateInformation.NecessaryUpdates)
                {
                    // The library is looked up by title and company taken from the update
                    // description; a missing library in the old profile gives null.
                    Version newProfileLibVersion = FindLibraryVersion(newProfile.ProfileInfo.Libraries, upd.LibraryTitle, upd.LibraryCompany);
                    Debug.Assert(newProfileLibVersion != null);
                    Version oldProfileLibVersion = null;

                    if (oldProfile != null)
                        oldProfileLibVersion = FindLibraryVersion(oldProfile.ProfileInfo.Libraries, upd.LibraryTitle, upd.LibraryCompany);

                    // update info required?
                    // new profile >= update version and old profile < upadte version
                    if (newProfileLibVersion >= upd.ChangeVersion)
                    {
                        if (oldProfileLibVersion == null || oldProfileLibVersion < upd.ChangeVersion)
                        {
                            // add update stuff depending on the current lib version of the process object
                            lstUpdatesRequiered.Add(new ProfileUpdateInformation(newProfile.ProfileInfo.UpdateInformation, upd, true));
                        }
                    }
                }
            }

            // Backward updates use the old profile's update information, so a change the old
            // profile had reached can be undone when the new one is below it.
            if (oldProfile != null)
            {
                Debug.Assert(oldProfile.ProfileInfo.UpdateInformation != null);
                if (oldProfile.ProfileInfo.UpdateInformation != null)
                {
                    // 1. Store old updates
                    // check for missing or new version of old profile --> is there need to defend the visu against 
                    // newer profile switched objects
                    foreach (ProfileSwitchChangeDescriptionBase upd in oldProfile.ProfileInfo.UpdateInformation.NecessaryUpdates)
                    {
                        Version oldProfileLibVersion = FindLibraryVersion(oldProfile.ProfileInfo.Libraries, upd.LibraryTitle, upd.LibraryCompany);
                        Debug.Assert(oldProfileLibVersion != null);

                        Version newProfileLibVersion = FindLibraryVersion(newProfile.ProfileInfo.Libraries, upd.LibraryTitle, upd.LibraryCompany);

                        // update info required?
                        // old profile >= affectedVersion and new profile < upadte version (or does not exist)
                        if (oldProfileLibVersion >= upd.ChangeVersion)
                        {
                            if (newProfileLibVersion == null || newProfileLibVersion < upd.ChangeVersion)
                            {
                                // add update stuff depending on the old lib version of the process object
                                lstUpdatesRequiered.Add(new ProfileUpdateInformation(oldProfile.ProfileInfo.UpdateInformation, upd, false));
                            }
                        }
                    }
                }
            }

            // Order matters to the callers: forward updates first, backward ones after, and each
            // is applied in this order.
            return lstUpdatesRequiered;
        }

        /// <summary>
        /// Compares company and title ignoring case and returns the version of the first match, or
        /// null when none matches.
        /// </summary>
        static Version FindLibraryVersion(LibrariesInformation libsInfo, string stTitle, string stCompany)
        {
            foreach (IVisualizationLibrary lib in libsInfo._Libraries)
            {
                if (lib.Company.Equals(stCompany, StringComparison.OrdinalIgnoreCase) &&
                    lib.Title.Equals(stTitle, StringComparison.OrdinalIgnoreCase))
                {
                    return lib.Version;
                }
            }
            return null;
        }

        /// <summary>
        /// For each visualization, applies the non-library updates, then its one-time updaters,
        /// stamps the new compatibility id and drops its language model from memory.
        /// </summary>
        void UpdateVisualizations(ICollection<IVisualObject> visus, Dictionary<IMetaObjectStub, List<IOneTimeProfileSwitchUpdater>> dictSpecificUpdates, List<ProfileUpdateInformation> lstUpdates, ProfileSwitchUpdateInformation newUpdateInfo, IProgressCallback progress)
        {
            Debug.Assert(visus != null);
            Debug.Assert(lstUpdates != null);
            Debug.Assert(newUpdateInfo != null);
            foreach (IVisualObject vo in visus)
            {
                // Visualizations with a MetaObject must already be open for modification; those
                // without one skip the checks tied to it.
                if (vo.MetaObject != null)
                    Debug.Assert(vo.MetaObject.IsToModify);
                if (progress != null && vo.MetaObject != null)
                    progress.TaskProgress(vo.MetaObject.Name);

                // Only updates not meant for libraries run here, in list order: forward ones from
                // the new profile first, then backward ones.
                foreach (ProfileUpdateInformation updInfo in lstUpdates)
                {
                    if (!updInfo.AffectsLibraries)
                    {
                        updInfo.Execute(vo);
                    }
                }

                // One-time updaters run after the generic updates.
                DoSpecificVisuUpdates(vo, dictSpecificUpdates);

                IVisualObject2 vo2 = vo as IVisualObject2;
                if (vo2 != null)
                {
                    // The id comes from the new update information, so
                    // CheckAndReportLibrariesToUpdateManually sees this visualization as matching.
                    vo2.ProfileCompatibilityId = newUpdateInfo.CalculateId();
                }

                // Visualizations without a MetaObject skip the language model removal.
                if (vo.MetaObject != null)
                {
                    // remove lm in mem (update during save necessary!)
                    SystemInstances.LanguageModelMgr.RemoveLanguageModelOfObject(vo.MetaObject.ProjectHandle, vo.MetaObject.ObjectGuid);
                }
            }
        }

        /// <summary>
        /// Looks up the visualization's updaters by guid and project handle, since its MetaObject
        /// is not the stub used as key; visualizations without a MetaObject get none.
        /// </summary>
        void DoSpecificVisuUpdates(IVisualObject visualObject, Dictionary<IMetaObjectStub, List<IOneTimeProfileSwitchUpdater>> dictSpecificUpdates)
        {
            Debug.Assert(visualObject != null, "visualObject != null");
            Debug.Assert(dictSpecificUpdates != null, "dictSpecificUpdates");
            if (visualObject.MetaObject != null)
            {
                foreach (KeyValuePair<IMetaObjectStub, List<IOneTimeProfileSwitchUpdater>> kvp in dictSpecificUpdates)
                {
                    if (kvp.Key.ObjectGuid == visualObject.MetaObject.ObjectGuid && kvp.Key.ProjectHandle == visualObject.MetaObject.ProjectHandle)
                    {
                        DoSpecificVisuUpdates(visualObject, kvp.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Runs the updaters in list order, which is Ordinal order from
        /// CheckVisusToUpdateSpecifically. Throws when no project is open.
        /// </summary>
        void DoSpecificVisuUpdates(IVisualObject visualObject, List<IOneTimeProfileSwitchUpdater> updates)
        {
            Debug.Assert(visualObject != null, "visualObject != null");
            Debug.Assert(updates != null, "updates");
            if (SystemInstances.Engine.Projects.PrimaryProject == null)
                throw new InvalidOperationException("The change of the ActiveProfile is only allowed when there is an open project");
            foreach (IOneTimeProfileSwitchUpdater updater in updates)
            {
                updater.Update(visualObject);
            }
        }

        /// <summary>
        /// Extension variant: removes entries of old extensions, adds placeholders for libraries of
        /// new extensions, then applies the library updates. Every extension must be a
        /// VisualizationExtension, otherwise the cast throws.
        /// </summary>
        static void UpdateLibraryManagers(ICollection<ILibManObject> libmans, VisualizationProfile activeProfile, IVisualizationProfile[] oldExtensions, IVisualizationProfile[] newExtensions, List<ProfileUpdateInformation> lstUpdates)
        {
            Debug.Assert(libmans != null);
            Debug.Assert(activeProfile != null);
            Debug.Assert(newExtensions != null);

            ICollection<SingleLibraryInformation> libs_activeProfile = activeProfile.ProfileInfo.Libraries._Libraries;

            // Without old extensions the removal step is skipped and only additions and updates
            // run.
            if (oldExtensions != null)
            {
                // remove extension placeholders
                foreach (IVisualizationProfile ext in oldExtensions)
                {
                    VisualizationExtension visuExt = (VisualizationExtension)ext;

                    foreach (ILibManObject lmo in libmans)
                    {
                        if (InterestingLibman(visuExt.ProfileInfo, lmo))
                        {
                            // GetAllLibraries returns an array, so removing items while looping
                            // over it does not disturb the loop.
                            foreach (ILibManItem lmi in lmo.GetAllLibraries(false))
                            {
                                foreach (SingleLibraryInformation sliNewProfile in visuExt.ProfileInfo.Libraries._Libraries)
                                {
                                    // Only libraries of an old extension that are not part of the
                                    // active profile itself are removed; profile libraries stay.
                                    if (!libs_activeProfile.Contains(sliNewProfile) && LibraryUtils.LibraryToInsert(sliNewProfile))
                                    {
                                        // check for name or place holder name and remove
                                        IPlaceholderLibManItem placeholder = lmi as IPlaceholderLibManItem;
                                        IManagedLibManItem managed = lmi as IManagedLibManItem;

                                        // An item matches by placeholder name or by managed
                                        // display name, both compared ignoring case.
                                        if ((placeholder != null && placeholder.PlaceholderName.Equals(sliNewProfile.PlaceholderName, StringComparison.OrdinalIgnoreCase))
                                            || (managed != null && managed.Name.Equals(sliNewProfile.DisplayName, StringComparison.OrdinalIgnoreCase)))
                                        {
                                            lmo.Remove(lmi);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }


            // get loader interface
            ILibraryLoader3 loader3 = Common.LibraryLoader3;

            // get the names of the libraries to add
            foreach (IVisualizationProfile ext in newExtensions)
            {
                VisualizationExtension visuExt = (VisualizationExtension)ext;
                // Only libraries that LibraryToInsert accepts are considered for each new
                // extension.
                ICollection<SingleLibraryInformation> libs_newProfile = GetLibrariesFromNewProfileToAdd(visuExt.ProfileInfo.Libraries);

                // add libraries
                foreach (ILibManObject lmo in libmans)
                {
                    if (InterestingLibman(visuExt.ProfileInfo, lmo))
                    {
                        foreach (SingleLibraryInformation sli in libs_newProfile)
                        {
                            // Libraries the active profile already lists are skipped, so no
                            // duplicate placeholder is added for them.
                            if (libs_activeProfile.Contains(sli))
                                // do not insert placeholders for system libs (they are inserted by profile contents)
                                continue;

                            LibraryUtils.AddLibraryAsPlaceholder(lmo, sli, false);
                        }
                    }
                }
            }

            // update libraries in library manager
            foreach (ILibManObject lmo in libmans)
            {
                // Library updates run last, after removals and additions, on every collected
                // library manager whether or not InterestingLibman accepts it.
                foreach (ProfileUpdateInformation upd in lstUpdates)
                {
                    if (upd.AffectsLibraries)
                    {
                        upd.Execute(lmo);
                    }
                }
            }
        }

        /// <summary>
        /// Profile variant: removes entries of the old profile, adds placeholders for the new
        /// profile's libraries, converts older managed entries when there was no real old profile,
        /// then applies the library updates. A null profileInfoOld skips the removal step.
        /// </summary>
        static void UpdateLibraryManagers(ICollection<ILibManObject> libmans, VisualizationProfile oldProfile, ProfileInformation profileInfoOld, ProfileInformation profileInfoNew, List<ProfileUpdateInformation> lstUpdates)
        {
            Debug.Assert(libmans != null);
            Debug.Assert(profileInfoNew != null);

            if (profileInfoOld != null)
            {
                // remove old library entries
                foreach (ILibManObject lmo in libmans)
                {
                    // Only library managers that InterestingLibman accepts for the old profile are
                    // cleaned.
                    if (InterestingLibman(profileInfoOld, lmo))
                    {
                        foreach (ILibManItem lmi in lmo.GetAllLibraries(false))
                        {
                            foreach (SingleLibraryInformation sliOldProfile in profileInfoOld.Libraries._Libraries)
                            {
                                if (LibraryUtils.LibraryToInsert(sliOldProfile))
                                {
                                    IPlaceholderLibManItem placeholder = lmi as IPlaceholderLibManItem;
                                    IManagedLibManItem managed = lmi as IManagedLibManItem;

                                    if ((placeholder != null && placeholder.PlaceholderName.Equals(sliOldProfile.PlaceholderName, StringComparison.OrdinalIgnoreCase)) ||
                                                      (managed != null && managed.Name.Equals(sliOldProfile.DisplayName, StringComparison.OrdinalIgnoreCase)))
                                    {
                                        lmo.Remove(lmi);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // get loader interface
            ILibraryLoader3 loader3 = Common.LibraryLoader3;
            // Computed once; the same list is added to every library manager that
            // InterestingLibman accepts for the new profile.
            ICollection<SingleLibraryInformation> libsAdd = GetLibrariesFromNewProfileToAdd(profileInfoNew.Libraries);

            // add new library entries or update existing ones with new version number
            foreach (ILibManObject lmo in libmans)
            {
                if (InterestingLibman(profileInfoNew, lmo))
                {
                    // Snapshot taken before placeholders are added, so the conversion below only
                    // sees items that were there before.
                    ILibManItem[] libManItems = lmo.GetAllLibraries(false);

                    foreach (SingleLibraryInformation sli in libsAdd)
                    {
                        // insert new item (fails if item is already found by placeholder name)
                        bool bAlreadyExists = LibraryUtils.AddLibraryAsPlaceholder(lmo, sli, false);

                        // only if there was no old profile or the old profile is a legacy or compatibility profile
                        if (loader3 != null
                            && (profileInfoOld == null || (oldProfile != null && (oldProfile is LegacyProfile || oldProfile.CompatibilityProfile))))
                        {
                            // check if the env item was in the project before --> remove it so that the version number in item is correct
                            foreach (ILibManItem lmi in libManItems)
                            {
                                // Only managed items whose display name the loader can split into
                                // title, version and company are examined.
                                IManagedLibManItem managedItem = lmi as IManagedLibManItem;
                                string title, version, company;
                                // Unparseable names leave the item untouched.
                                if (managedItem != null && loader3.ParseDisplayName(lmi.Name, out title, out version, out company))
                                {
                                    if (title.Equals(sli.Title, StringComparison.OrdinalIgnoreCase) && 
                                        company.Equals(sli.Company, StringComparison.OrdinalIgnoreCase) )
                                    {
                                        if (bAlreadyExists || version != sli.Version.ToString())
                                        {
                                            // already existing entry found in library manager --> 
                                            // -> remove display name
                                            // -> insert place holder name and place holder display name
                                            lmo.Remove(lmi);
                                            // continue moves to the next item, so a removed item
                                            // is not tested by the special case below.
                                            continue;
                                        }
                                    }

                                    // check for extension specialties
                                    // VisuDialogs 3.2 SP2 --> VisuDialogs *
                                    if (title == "VisuDialogs" && SafeVersionBelow33(version))
                                    {
                                        // An old managed item with the title tested above and a
                                        // version below 3.3 or with a wildcard is replaced by a
                                        // managed entry; its name comes from the resolver and
                                        // falls back to the fixed string when the resolver throws.
                                        lmo.Remove(lmi);

                                        string name = "VisuDialogs, * (System)";
                                        try
                                        {
                                            RepositoryElementsResolver.ILibraryResolver resolver = (RepositoryElementsResolver.ILibraryResolver)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(RepositoryElementsResolver.ILibraryResolver).FullName);
                                            name = resolver.GetLibraryDisplayName("PELTELOR.ElreVia.VisualObject.VisuDialogs");
                                        }
                                        catch { }

                                        LibraryUtils.AddManagedLibrary(lmo, name, false);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // update libraries in library manager
            foreach (ILibManObject lmo in libmans)
            {
                // Library updates run last, after removals, additions and conversions, on every
                // collected library manager.
                foreach (ProfileUpdateInformation upd in lstUpdates)
                {
                    if (upd.AffectsLibraries)
                    {
                        upd.Execute(lmo);
                    }
                }
            }
        }

        static bool SafeVersionBelow33(string stVersion)
        {
            try
            {
                if (stVersion.Contains("*"))
                    return true;
                else
                    return new Version(stVersion) < new Version(3, 3, 0, 0);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// With device placeholders every library manager is relevant; otherwise only the pool one,
        /// whose parent guid is empty.
        /// </summary>
        static bool InterestingLibman(ProfileInformation profileInfo, ILibManObject lmo)
        {
            Debug.Assert(profileInfo != null);
            Debug.Assert(lmo != null);
            if (profileInfo.DevicePlaceholdersUsed)
                return true;
            else
                return lmo.MetaObject.ParentObjectGuid == Guid.Empty;
        }

        #endregion
    }
}
