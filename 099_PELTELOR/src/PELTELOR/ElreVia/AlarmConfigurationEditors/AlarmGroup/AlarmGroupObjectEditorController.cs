/*
 * Controls an alarm group editor. It reads the edited alarm group through the base controller's
 * object access and builds an AlarmTreeTableModel of its alarms. It pushes alarm classes, storage
 * objects, text lists and the deactivation expression to the view listener. Most user edits arrive
 * through the view listener interface and become undoable actions run by ExecuteUndoableAction.
 * Changes made elsewhere arrive as object manager, project structure and text list row
 * notifications, which reload the affected lists or swap the text list adapter and re-send the
 * table model. The constructor subscribes to global events, SetObject binds the project structure,
 * LoadObjectForEditing builds the model, and PresentationLayerDisposed or the finalizer removes
 * the subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.TableModels;
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.Textlist;
using PELTELOR.ElreVia.AlarmConfigurationEditors.Common;
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.TextList;
using static PELTELOR.ElreVia.AlarmConfigurationEditors.Common.Utils;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.ImagePool;
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.Actions;
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.Actions.Alarm;
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.Actions.ObservationTypes;
namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup
{
    /// <summary>
    /// Presentation Logic Class for Alarm Group
    /// </summary>
    internal sealed class AlarmGroupObjectEditorController : AlarmObjectEditorController, IAlarmGroupObjectEditorViewListener, IAlarmGroupObjectModel
    {
        /// <summary>
        /// Receives every state push from this controller: lists, table model, focus, wait cursor
        /// and error feedback. The same instance is passed to the base constructor and to each
        /// undoable action created here.
        /// </summary>
        private IAlarmGroupObjectEditorModelListener _alarmGroupObjectEditorModelListener;
        /// <summary>
        /// Built in LoadObjectForEditing and null until then, which is why ReloadAlarmClasses and
        /// DetachFromModel check it before use.
        /// </summary>
        private AlarmTreeTableModel _alarmTreeTableModel;
        /// <summary>
        /// Filled once in the constructor from the observation type factory and handed to each new
        /// table model as the choices for observation types.
        /// </summary>
        private IObservationType[] _possibleObservationTypes;
        /// <summary>
        /// Cached result of DetermineAlarmClasses. It is null when no alarm class passes the
        /// filter, and is passed to the table model in that state too.
        /// </summary>
        private IAlarmClassObject[] _alarmClasses;
        /// <summary>
        /// Cached by DetermineStorageObjects and read back through AlarmStorageObjects; null when
        /// no storage object was found.
        /// </summary>
        private IAlarmStorageObject[] _alarmStorageObjects;
        /// <summary>
        /// Adapter for the group's current text list. It is a DefaultTextListAdapter when the list
        /// resolves, and a NonExistingTextListAdapter carrying only the name when it does not.
        /// </summary>
        private ITextListAdapter _textListAdapter;
        /// <summary>
        /// Guards UnregisterEventHandler so the constructor's subscriptions are removed once,
        /// whether PresentationLayerDisposed or the finalizer runs first.
        /// </summary>
        private bool _bEventHandlerRegistered;
        /// <summary>
        /// Held only while subscribed to its Changed event; set in SetObject and cleared in
        /// UnregisterEventHandler.
        /// </summary>
        private IProjectStructure _projectStructure;
        /// <summary>
        /// Reset and seeded with the numeric IDs of the loaded alarms in LoadObjectForEditing, and
        /// exposed to the actions through AlarmIDGenerator.
        /// </summary>
        private LocalUniqueIdGenerator _alarmIDGenerator = new LocalUniqueIdGenerator(); // alarm id generator

        #region Constructor/Destructor
        /// <summary>
        /// Subscribes to undo/redo, object modification and text list row events at once, so
        /// notifications can arrive before SetObject and LoadObjectForEditing have run.
        /// </summary>
        internal AlarmGroupObjectEditorController(IAlarmGroupObjectEditorModelListener alarmGroupObjectEditorModelListener)
            : base(alarmGroupObjectEditorModelListener)
        {
            _alarmGroupObjectEditorModelListener = alarmGroupObjectEditorModelListener;

            //register interest in any further changes of objects, especially of the textlist and alarmclass objects
            _undoMgr.ActionRedone += new UndoEventHandler(OnActionUndoneOrRedone);
            _undoMgr.ActionUndone += new UndoEventHandler(OnActionUndoneOrRedone);

            // Create the available observation types
            IObservationTypeFactory observationTypeFactory = (IObservationTypeFactory)ComponentManager.Singleton.CreateInstance(Guids.OBSERVATION_TYPE_FACTORY);
            // The factory is created through the component manager, but only its
            // SupportedInstances array is kept.
            _possibleObservationTypes = observationTypeFactory.SupportedInstances;
            // Only ObjectModified is taken from the object manager here. Additions, removals and
            // moves are picked up through the project structure subscription made in SetObject.
            SystemInstances.ObjectMgr.ObjectModified += new ObjectModifiedEventHandler(OnObjectMgr_ObjectModified);


            //register on textlist changes and update browse buttons depending on selected textlist
            ITextListObjectChangeNotifier textListObjectChangeNotifier =
                (ITextListObjectChangeNotifier)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ITextListObjectChangeNotifier).FullName);
            // The notifier is fetched from the system instance factory by its interface's full
            // name, and UnregisterEventHandler fetches it the same way to detach.
            textListObjectChangeNotifier.TextListRowChanged += new TextListRowEventHandler(OnTextListRowChanged);
            // Set after all three subscriptions exist, so UnregisterEventHandler only detaches
            // what was attached.
            _bEventHandlerRegistered = true;
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~AlarmGroupObjectEditorController()
        {
            // Runs on the finalizer thread when PresentationLayerDisposed was never called. The
            // flag and the null check inside make a second call do nothing.
            UnregisterEventHandler();
        }

        /// <summary>
        /// Remove any eventhandler that has been registered.
        /// </summary>
        private void UnregisterEventHandler()
        {
            // Handlers are removed with fresh delegate instances. This works because delegates
            // with the same target and method compare equal.
            if (_bEventHandlerRegistered)
            {
                _undoMgr.ActionRedone -= new UndoEventHandler(OnActionUndoneOrRedone);
                _undoMgr.ActionUndone -= new UndoEventHandler(OnActionUndoneOrRedone);

                // Detaches from the table model's AlarmAdded and AlarmChanged events; does nothing
                // when no model was built yet.
                DetachFromModel();

                SystemInstances.ObjectMgr.ObjectModified -= new ObjectModifiedEventHandler(OnObjectMgr_ObjectModified);

                ITextListObjectChangeNotifier textListObjectChangeNotifier =
                    (ITextListObjectChangeNotifier)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ITextListObjectChangeNotifier).FullName);
                textListObjectChangeNotifier.TextListRowChanged -= new TextListRowEventHandler(OnTextListRowChanged);

                // Cleared so that a later call, such as the finalizer after
                // PresentationLayerDisposed, skips this whole block.
                _bEventHandlerRegistered = false;
            }

            //CR00556
            if (_projectStructure != null)
            {
                // The project structure subscription is handled apart from the flag because
                // SetObject creates it. It is removed whenever a structure is still held.
                _projectStructure.Changed -= new EventHandler<PSChangedEventArgs>(ProjectStructure_OnProjectChanged);
                // Dropping the reference makes a later SetObject fetch the structure again instead
                // of only re-subscribing.
                _projectStructure = null;
            }
        }
        #endregion


        #region Object Notification Events
       
        /// <summary>
        /// Called from ProjectStructure_OnProjectChanged for inserted nodes. The inserted object's
        /// type decides which list is reloaded, and at most one branch runs.
        /// </summary>
        private void OnObjectMgr_ObjectAdded(int iProjectHandle, Guid objectGuid)
        {
            // The stub is looked up by project handle and GUID to learn the new object's type and
            // name without loading the object.
            IMetaObjectStub metaObject = SystemInstances.ObjectMgr.GetMetaObjectStub(iProjectHandle, objectGuid);
            //was it a alarm class object?
            if (typeof(IAlarmClassObject).IsAssignableFrom(metaObject.ObjectType))
            {
                // A new alarm class only affects the class choices in the table, so nothing else
                // is reloaded.
                ReloadAlarmClasses();
                return;
            }
            //was it a alarm storage object?
            else if (typeof(IAlarmStorageObject).IsAssignableFrom(metaObject.ObjectType))
            {
                // LoadStorageObjects re-sends both the storage choices and the group's current
                // storage.
                LoadStorageObjects();
            }
            //was it a textlist?
            else if (typeof(ITextListObject).IsAssignableFrom(metaObject.ObjectType))
            {
                // Repairs an unresolved reference. When the group names a text list that could not
                // be found, and a list with exactly that technical name appears, the adapter is
                // rebuilt from the new object. The name comparison is an exact, case-sensitive
                // string match.
                if (!_textListAdapter.Available && _textListAdapter.TechnicalName.Equals(metaObject.Name))
                {
                    IMetaObject textListMetaObject = SystemInstances.ObjectMgr.GetObjectToRead(metaObject.ProjectHandle, metaObject.ObjectGuid);
                    ITextListObject textListObject = (ITextListObject)textListMetaObject.Object;
                    _textListAdapter = new DefaultTextListAdapter(textListObject);
                    _alarmGroupObjectEditorModelListener.SetTextListName(_textListAdapter);
                    _alarmGroupObjectEditorModelListener.SetTableModel(_alarmTreeTableModel);
                }
                // Runs for every added text list, matching or not, so the selectable list names
                // include the new one.
                LoadTextlists();
            }

        }



        /// <summary>
        /// If alarm classes change, we need to reload them.
        /// </summary>
        private void OnObjectMgr_ObjectModified(object sender, ObjectModifiedEventArgs e)
        {
            // Unpacks the event arguments into the overload that the project structure handler
            // also uses for moved nodes.
            OnObjectMgr_ObjectModified(e.ProjectHandle, e.ObjectGuid);
        }

        /// <summary>
        /// Reacts to a modified or moved object according to its type. For text lists, it rebuilds
        /// the adapter only when the modified list is the one this group references.
        /// </summary>
        private void OnObjectMgr_ObjectModified(int nProjectHandle, Guid objectGuid)
        {
            IMetaObjectStub metaObject = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid);
            //was it a alarm class object?
            if (typeof(IAlarmClassObject).IsAssignableFrom(metaObject.ObjectType))
            {
                ReloadAlarmClasses();
                return;
            }
            //was it a textlist?
            else if (typeof(ITextListObject).IsAssignableFrom(metaObject.ObjectType))
            {
                try
                {
                    // Reading TextList can throw TextListNotFoundException when the referenced
                    // list cannot be resolved. That case is swallowed below, and only the list
                    // names are reloaded.
                    ITextListObject textListObject = AlarmGroupObjectToRead.TextList;
                    Guid readableObjGuid = (textListObject != null) ? textListObject.MetaObject.ObjectGuid : Guid.Empty;
                    // These fallback values never decide a match, because the condition below also
                    // requires textListObject to be non-null.
                    int readableProjGuid = (textListObject != null) ? textListObject.MetaObject.ProjectHandle : 0;
                    if ((textListObject != null) && (readableProjGuid == nProjectHandle) && (readableObjGuid.Equals(objectGuid)))
                    {
                        // A fresh read object is fetched so the new adapter reflects the modified
                        // contents.
                        IMetaObject textListMetaObject = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, objectGuid);
                        textListObject = (ITextListObject)textListMetaObject.Object;
                        _textListAdapter = new DefaultTextListAdapter(textListObject);
                        _alarmGroupObjectEditorModelListener.SetTextListName(_textListAdapter);
                        // The same table model is set again after the adapter changes, so the view
                        // refreshes its rows.
                        _alarmGroupObjectEditorModelListener.SetTableModel(_alarmTreeTableModel);
                    }
                }
                catch (TextListNotFoundException)
                {
                    //if internal state is inconsisten somehow
                }
                // Reached whether or not the modified list was the referenced one, and also after
                // the swallowed exception.
                LoadTextlists();
            }//was it a alarm storage object?
            else if (typeof(IAlarmStorageObject).IsAssignableFrom(metaObject.ObjectType))
            {
                // Storage changes refresh the choices and the current selection. A missing storage
                // is reported through HandleAlarmStorageNotFoundException.
                LoadStorageObjects();
            }
        }



        /// <summary>
        /// Unlike the add and modify handlers, this one does not look up a stub: type, handle, GUID
        /// and name come straight from the removed project structure node.
        /// </summary>
        private void OnObjectMgr_ObjectRemoved(Type objectType, int iProjectHandle, Guid objectGuid, string objectName)
        {
            //was it a alarm class object?
            if (typeof(IAlarmClassObject).IsAssignableFrom(objectType))
            {
                ReloadAlarmClasses();
                return;
            }//was it a textlist?
            else if (typeof(ITextListObject).IsAssignableFrom(objectType))
            {
                // Tracks whether the adapter was replaced, so the view is only updated when the
                // removed list was the group's own.
                bool bChanged = false;
                try
                {
                    ITextListObject textlist = AlarmGroupObjectToRead.TextList;
                    if ((textlist != null) && (textlist.MetaObject.ProjectHandle == iProjectHandle))
                    {
                        Guid readableObjGuid = textlist.MetaObject.ObjectGuid;
                        if (readableObjGuid.Equals(objectGuid))
                        {
                            // The removed list's name is kept in a NonExistingTextListAdapter, so
                            // the editor can still display what the group refers to.
                            _textListAdapter = new NonExistingTextListAdapter(objectName);
                            bChanged = true;
                        }
                    }
                }
                catch (TextListNotFoundException txlfEx)
                {
                    // If the reference already failed to resolve, the exception's list name is
                    // used and the view is updated the same way.
                    bChanged = true;
                    _textListAdapter = new NonExistingTextListAdapter(txlfEx.TextListName);
                }
                if (bChanged)
                {
                    _alarmGroupObjectEditorModelListener.SetTextListName(_textListAdapter);
                    _alarmGroupObjectEditorModelListener.SetTableModel(_alarmTreeTableModel);
                }
                // The names are always reloaded so the removed list disappears from the choices.
                LoadTextlists();
            }//was it a alarm storage object?
            else if (typeof(IAlarmStorageObject).IsAssignableFrom(objectType))
            {
                // The storage choices are reloaded first, then the group's own storage reference
                // is checked against the removed object.
                LoadStorageObjects();
                IAlarmGroupObject alarmGroupObject = AlarmGroupObjectToRead;
                IAlarmStorageObject storage = null;
                try
                {
                    // A missing storage throws AlarmStorageNotFoundException. It is ignored here
                    // and storage stays null, so the check below is skipped.
                    storage = alarmGroupObject.GetAlarmStorage(_nProjectHandle);
                }
                catch (AlarmStorageNotFoundException)
                {
                    //handled elsewhere
                }
                if (storage != null
                    && storage.MetaObject.ProjectHandle == iProjectHandle)
                {
                    Guid readableObjGuid = storage.MetaObject.ObjectGuid;
                    if (readableObjGuid.Equals(objectGuid))
                    {
                        // Passing null runs the usual change path in StorageObjectChanged, which
                        // compares it with the storage the group currently resolves to.
                        StorageObjectChanged(null);
                    }
                }
            }
        }

        #endregion


        #region Event Handler
        /// <summary>
        /// Handles changes of the project structure and forwards them to the object notification handlers.
        /// </summary>
        private void ProjectStructure_OnProjectChanged(object sender, PSChangedEventArgs e)
        {
            // Each change in the batch is dispatched on its own, so one event can trigger several
            // reloads.
            for (int i = 0; i < e.Changes.Length; i++)
            {
                IPSNode affectedNode = e.Changes[i].AffectedNode;
                // Actions other than Inserted, Removed and Moved match no case and are ignored.
                switch (e.Changes[i].Action)
                {
                    case PSChangeAction.Inserted://Alarmclass or...
                        {
                            // Inserted nodes are looked up again by handle and GUID inside
                            // OnObjectMgr_ObjectAdded.
                            OnObjectMgr_ObjectAdded(affectedNode.ProjectHandle, affectedNode.ObjectGuid);
                            break;
                        }
                    case PSChangeAction.Removed://Alarmclass or...
                        {
                            // The name from GetName(false) is passed along so a removed text list
                            // can still be shown by name.
                            OnObjectMgr_ObjectRemoved(affectedNode.ObjectType,
                                affectedNode.ProjectHandle, affectedNode.ObjectGuid, affectedNode.GetName(false));
                            break;
                        }
                    case PSChangeAction.Moved://.. textlists or storage objects, which can be moved!
                        {
                            // A move is treated like a modification: the text list adapter is
                            // rebuilt, or the storage objects are reloaded, for the moved object.
                            OnObjectMgr_ObjectModified(affectedNode.ProjectHandle, affectedNode.ObjectGuid);
                            break;
                        }
                }
            }
        }


        #endregion

        #region Object loading
        /// <summary>
        /// Load and set new StorageObjects.
        /// </summary>
        private void LoadStorageObjects()
        {
            // May return null when no storage object passes the filter; that null is forwarded to
            // the listener unchanged.
            IAlarmStorageObject[] storageObjects = DetermineStorageObjects();
            _alarmGroupObjectEditorModelListener.SetStorageObjects(storageObjects);
            IAlarmStorageObject storageObject = null;
            try
            {
                IAlarmGroupObject alarmGroupObject = AlarmGroupObjectToRead;
                // Resolving the group's storage can throw. In that case the listener gets an error
                // through HandleAlarmStorageNotFoundException instead of a StorageObjectChanged
                // call.
                storageObject = alarmGroupObject.GetAlarmStorage(_nProjectHandle);
                _alarmGroupObjectEditorModelListener.StorageObjectChanged(storageObject);
            }
            catch (AlarmStorageNotFoundException asnfex)
            {
                HandleAlarmStorageNotFoundException(asnfex);
            }
        }

        /// <summary>
        /// Load and set new textlists.
        /// </summary>
        private void LoadTextlists()
        {
            // Null means no text list passed the filter. In that case SetTextListNames is not
            // called, and the view keeps its previous names.
            ITextListObject[] textListObjects = DetermineTextlists();
            if (textListObjects != null)
            {
                List<DefaultTextListAdapter> textListAdapters = new List<DefaultTextListAdapter>();
                for (int i = 0; i < textListObjects.Length; i++)
                {
                    textListAdapters.Add(new DefaultTextListAdapter(textListObjects[i]));
                }
                // Sorts by adapter name with DefaultTextListAdapterComparer, so the offered list
                // follows the current culture's string order.
                textListAdapters.Sort(new DefaultTextListAdapterComparer());
                DefaultTextListAdapter[] adapters = textListAdapters.ToArray();
                _alarmGroupObjectEditorModelListener.SetTextListNames(adapters);
            }
            // The current adapter is pushed even when no lists exist, so a
            // NonExistingTextListAdapter still shows its name.
            _alarmGroupObjectEditorModelListener.SetTextListName(_textListAdapter);
        }

        /// <summary>
        /// loads and refreshes list of alarm classes after having received messages of changes 
        /// or new alarm classes from object manager
        /// </summary>
        private void ReloadAlarmClasses()
        {
            // Always refreshes the cached classes. The table model is only updated once
            // LoadObjectForEditing has created it.
            _alarmClasses = DetermineAlarmClasses();
            if (_alarmTreeTableModel != null)
            {
                _alarmTreeTableModel.SetAlarmClasses(_alarmClasses);
                // The same model instance is set again so the view picks up the new class choices.
                _alarmGroupObjectEditorModelListener.SetTableModel(_alarmTreeTableModel);
            }
        }


        /// <summary>
        /// Checks for highlighted textlist-object whether the highlighted rows is changed.
        /// </summary>
        private void OnTextListRowChanged(object sender, TextListRowChangedEventArgs e)
        {
            // Only changes in the first two text list columns are considered; edits in other
            // columns never touch the adapter.
            if (e.ColumnIndex == 0 || 1 == e.ColumnIndex)
            {
                bool bChanged = false;
                try
                {
                    ITextListObject textListObject = AlarmGroupObjectToRead.TextList;
                    Guid readableObjGuid = (textListObject != null) ? textListObject.MetaObject.ObjectGuid : Guid.Empty;
                    int readableProjGuid = (textListObject != null) ? textListObject.MetaObject.ProjectHandle : 0;
                    // Acts only when the changed row belongs to the text list this group
                    // references, matched by both project handle and GUID.
                    if ((textListObject != null) && (readableProjGuid == e.ProjectHandle) && (readableObjGuid.Equals(e.ObjectGuid)))
                    {
                        //first we check whether our text list has been modified in other editors
                        //if this is the case we have to flush these changes to get actual information
                        IEditorView[] edViews = SystemInstances.Engine.Frame.GetEditorViews();
                        if (edViews != null)
                        {
                            bool bFound = false;
                            int iView = 0;
                            // Searches the open editor views for one showing the same text list.
                            // The loop stops at the first match, leaving iView pointing at it.
                            while ((!bFound) && (iView < edViews.Length))
                            {
                                Guid editorViewObjGuid = edViews[iView].Editor.ObjectGuid;
                                if (editorViewObjGuid.Equals(readableObjGuid) &&
                                    edViews[iView].Editor.ProjectHandle == readableProjGuid)
                                {
                                    bFound = true;
                                }
                                else
                                {
                                    iView++;
                                }
                            }
                            if (bFound)
                            {
                                // Saving that editor first means the GetObjectToRead call below
                                // sees its changes.
                                edViews[iView].Editor.Save(true);
                            }
                        }

                        //then we have to recreate the adatpter, so that we get the correct values for further processing
                        IMetaObject textListMetaObject = SystemInstances.ObjectMgr.GetObjectToRead(readableProjGuid, readableObjGuid);
                        textListObject = (ITextListObject)textListMetaObject.Object;
                        // The adapter is rebuilt from the object read after the save.
                        _textListAdapter = new DefaultTextListAdapter(textListObject);
                        bChanged = true;
                    }
                }
                catch (TextListNotFoundException tlEx)
                {
                    // An unresolved list becomes a NonExistingTextListAdapter with an error at the
                    // text list position. bChanged stays false, so the table model is not re-sent.
                    _textListAdapter = new NonExistingTextListAdapter(tlEx.TextListName);
                    string message = string.Format(Strings.TextListNotFound_Error, tlEx.TextListName);
                    AddErrorMessage(message, EditorPosition.Textlist);
                }
                if (bChanged)
                {
                    // Only the table model is re-sent; the text list name shown in the view is not
                    // changed here.
                    _alarmGroupObjectEditorModelListener.SetTableModel(_alarmTreeTableModel);
                }
            }
        }
        #endregion

        #region Alarm Properties


        /// <summary>
        /// Determines whether some editable value could be changed
        /// </summary>
        private bool CanApplyChange
        {
            // Every handler that checks this applies nothing while the base controller's
            // _bDuringReload is set, or while AlarmGroupObjectToRead is null.
            get { return (!_bDuringReload) && (null != AlarmGroupObjectToRead); }
        }

        /// <summary>
        /// Gets the selected alarms 
        /// </summary>
        private AlarmTreeTableNode[] SelectedNodes
        {
            // Maps the stored row indices through the sentinel's children and drops empty nodes.
            // It returns null, not an empty array, when nothing remains. For example, selection
            // [0, 2] where row 2 is empty yields one node.
            get
            {
                AlarmTreeTableNode[] selectedNodes = null;
                if (null != _selectedAlarms && 0 < _selectedAlarms.Length)
                {
                    List<AlarmTreeTableNode> newSelectedNodes = new List<AlarmTreeTableNode>();
                    for (int i = 0; i < _selectedAlarms.Length; ++i)
                    {
                        // The cast relies on each child of the sentinel being an
                        // AlarmTreeTableNode and on each stored index still being a valid child
                        // index.
                        AlarmTreeTableNode node = (AlarmTreeTableNode)_alarmTreeTableModel.Sentinel.GetChild(_selectedAlarms[i]);
                        if (!node.IsEmpty)
                            newSelectedNodes.Add(node);
                    }
                    if (0 < newSelectedNodes.Count)
                        selectedNodes = newSelectedNodes.ToArray();
                }
                return selectedNodes;
            }
        }

        /// <summary>
        /// Gets the observation type of the only selected alarm
        /// </summary>
        private IObservationType SelectedObservationType
        {
            // Non-null only when exactly one non-empty alarm is selected. A multi-selection, or a
            // selection of only empty rows, yields null.
            get
            {
                AlarmTreeTableNode[] selectedNodes = SelectedNodes;
                IObservationType observationType = null;
                if (null != selectedNodes && 1 == selectedNodes.Length)
                    observationType = selectedNodes[0].Alarm.ObservationType;
                return observationType;
            }
        }


        /// <summary>
        /// Retrieves all available alarm classes
        /// </summary>
        private IAlarmClassObject[] DetermineAlarmClasses()
        {
            // Returns null rather than an empty array when no alarm class remains after
            // FilterMyApplicationOrPoolObjects, and adds an error at the alarm group position in
            // that case.
            IAlarmClassObject[] alarmClasses = null;
            List<IObject> lstAlarmClasses = Common.Utils.ObjectManagerUtilities.GetAllObjects(_nProjectHandle, typeof(IAlarmClassObject));
            lstAlarmClasses = FilterMyApplicationOrPoolObjects(lstAlarmClasses);
            if (0 == lstAlarmClasses.Count)
            {
                AddErrorMessage(Strings.NoAlarmClasses_Error, EditorPosition.AlarmGroup);
            }
            else
            {
                // The filtered objects are copied into a typed array in the order returned by the
                // object manager utilities.
                alarmClasses = new IAlarmClassObject[lstAlarmClasses.Count];
                for (int i = 0; i < lstAlarmClasses.Count; ++i)
                {
                    alarmClasses[i] = (IAlarmClassObject)lstAlarmClasses[i];
                }
            }
            return alarmClasses;
        }

        /// <summary>
        /// Retrieves all available storage objects
        /// </summary>
        private IAlarmStorageObject[] DetermineStorageObjects()
        {
            // The cache is cleared first, so an empty result also leaves AlarmStorageObjects null.
            _alarmStorageObjects = null;
            List<IObject> lstStorages = Common.Utils.ObjectManagerUtilities.GetAllObjects(_nProjectHandle, typeof(IAlarmStorageObject));
            lstStorages = FilterMyApplicationOrPoolObjects(lstStorages);
            if (0 == lstStorages.Count)
            {
                //this should never happen
                return null;
            }
            _alarmStorageObjects = new IAlarmStorageObject[lstStorages.Count];
            for (int i = 0; i < lstStorages.Count; ++i)
            {
                _alarmStorageObjects[i] = (IAlarmStorageObject)lstStorages[i];
            }
            return _alarmStorageObjects;
        }

        /// <summary>
        /// Returns the array cached by the last DetermineStorageObjects call; nothing is recomputed
        /// here.
        /// </summary>
        public IAlarmStorageObject[] AlarmStorageObjects
        {
            get
            {
                return _alarmStorageObjects;
            }
        }

        /// <summary>
        /// Retrieves all available text lists
        /// </summary>
        private ITextListObject[] DetermineTextlists()
        {
            // Same pattern as DetermineAlarmClasses, but an empty result is not reported as an
            // error; it just yields null.
            ITextListObject[] textLists = null;
            List<IObject> lstTextLists = Common.Utils.ObjectManagerUtilities.GetAllObjects(_nProjectHandle, typeof(ITextListObject));
            lstTextLists = FilterMyApplicationOrPoolObjects(lstTextLists);
            if (0 < lstTextLists.Count)
            {
                textLists = new ITextListObject[lstTextLists.Count];
                for (int i = 0; i < lstTextLists.Count; ++i)
                {
                    textLists[i] = (ITextListObject)lstTextLists[i];
                }
            }
            return textLists;
        }

        #endregion

        #region Clipboard
        /// <summary>
        /// Gets whether this editor can execute the given command.
        /// </summary>
        /// <param name="commandGuid">The GUID of the command to be checked.</param>
        /// <returns><b>true</b> whether the command with the given GUID can be executed.</returns>
        public override bool CanExecuteStandardCommand(Guid commandGuid)
        {
            // Commands the base controller can execute are accepted first. The clipboard commands
            // below are only checked when the base declines.
            if (base.CanExecuteStandardCommand(commandGuid))
                return true;

            if (Guids.EDIT_DELETE == commandGuid
                || Guids.EDIT_COPY == commandGuid
                || Guids.EDIT_CUT == commandGuid)
            {
                // SelectedNodes is null when nothing, or only empty rows, is selected; this
                // disables delete, copy and cut.
                return (null != SelectedNodes);
            }
            if (Guids.EDIT_PASTE == commandGuid)
            {
                // Paste needs matching clipboard data, while delete, copy and cut need at least
                // one non-empty node.
                return CanPaste();
            }
            if (Guids.EDIT_SELECT_ALL == commandGuid)
            {
                // Select all is offered even for an empty table.
                return true;
            }

            // Any other command is declined.
            return false;
        }

        /// <summary>
        /// Executes the standard command from clipboard functionality
        /// </summary>
        /// <param name="commandGuid">The GUID of the command to be executed.</param>
        public override void ExecuteStandardCommand(Guid commandGuid)
        {
            // The base controller receives every command before the cases below are checked, and
            // each case returns after handling its command.
            base.ExecuteStandardCommand(commandGuid);
            if (Guids.EDIT_DELETE == commandGuid)
            {
                Delete();
                return;
            }
            if (Guids.EDIT_COPY == commandGuid)
            {
                CopyToClipboard();
                return;
            }
            if (Guids.EDIT_CUT == commandGuid)
            {
                // Cut copies before deleting, because Delete removes the selected nodes that
                // CopyToClipboard reads.
                CopyToClipboard();
                Delete();
                return;
            }
            if (Guids.EDIT_PASTE == commandGuid)
            {
                PasteFromClipboard();
                return;
            }
            if (Guids.EDIT_SELECT_ALL == commandGuid)
            {
                SelectAll();
                return;
            }
        }

        /// <summary>
        /// Forces the editor to show the given object.
        /// </summary>
        /// <param name="nProjectHandle">The project handle of the given object guid.</param>
        /// <param name="objectGuid">The GUID of the object to be viewed.</param>
        public override void SetObject(int nProjectHandle, Guid objectGuid)
        {
            base.SetObject(nProjectHandle, objectGuid);

            // Each of the four calls pairs an input assistant with its IntelliSense provider for
            // one kind of expression field, all bound to the same project handle and application
            // object.
            _alarmGroupObjectEditorModelListener.InitializeIntellisenseDeactivationAlarmGroup(_nProjectHandle, _applObjectGuid, InputAssistantHelper.DeactivationExpressionInputAssistant, InputAssistantHelper.DeactivationExpressionIntelliSense);
            _alarmGroupObjectEditorModelListener.InitializeIntellisenseDigitalObservation(_nProjectHandle, _applObjectGuid, InputAssistantHelper.DigitalObservationExpressionInputAssistant, InputAssistantHelper.DigitalObservationExpressionIntelliSense);
            _alarmGroupObjectEditorModelListener.InitializeIntellisenseNumericObservation(_nProjectHandle, _applObjectGuid, InputAssistantHelper.NumericLimitExpressionInputAssistant, InputAssistantHelper.NumericLimitExpressionIntelliSense);
            _alarmGroupObjectEditorModelListener.InitializeIntellisenseAnyTypeObservation(_nProjectHandle, _applObjectGuid, InputAssistantHelper.AnyTypeExpressionInputAssistant, InputAssistantHelper.AnyTypeExpressionIntelliSense);

            // Resolving the text list can throw TextListNotFoundException. The editor still opens,
            // with a NonExistingTextListAdapter and an error at the text list position.
            try
            {
                ITextListObject textListObject = AlarmGroupObjectToRead.TextList;
                _textListAdapter = new DefaultTextListAdapter(textListObject);
            }
            catch (TextListNotFoundException tlEx)
            {
                _textListAdapter = new NonExistingTextListAdapter(tlEx.TextListName);
                string message = string.Format(Strings.TextListNotFound_Error, tlEx.TextListName);
                AddErrorMessage(message, EditorPosition.Textlist);
            }
            // The adapter is sent to the view in both the found and the not-found case.
            _alarmGroupObjectEditorModelListener.SetTextListName(_textListAdapter);


            // The project structure is only reachable when the object manager implements
            // IObjectManager8. Otherwise no add, remove or move notifications are received.
            IObjectManager8 objectManager = SystemInstances.ObjectMgr as IObjectManager8; //CR00556
            //get object managers project structure; register project structure event handler
            if (objectManager != null)
            {
                // The structure is fetched only when none is held. Otherwise the existing handler
                // is removed first, so adding it below never leaves two subscriptions on the same
                // structure.
                if (_projectStructure == null)
                {
                    _projectStructure = objectManager.GetProjectStructure(nProjectHandle);
                }
                else
                {
                    _projectStructure.Changed -= new EventHandler<PSChangedEventArgs>(ProjectStructure_OnProjectChanged);
                }
                if (_projectStructure != null)
                {
                    // The null check covers a structure that could not be obtained; then no
                    // handler is attached.
                    _projectStructure.Changed += new EventHandler<PSChangedEventArgs>(ProjectStructure_OnProjectChanged);
                }
            }
        }

        /// <summary>
        /// Performs a cut operation to the given part of the given presentation.
        /// </summary>
        private void Delete()
        {
            // Deletion needs a modifiable object. When GetObjectToModify returns null, the command
            // does nothing.
            if (null != GetObjectToModify())
            {
                // The action receives both the raw selected indices and the resolved non-empty
                // nodes.
                IUndoableAction action = new DeleteAlarmTreeTableNodeAction(_selectedAlarms, SelectedNodes, this, _alarmGroupObjectEditorModelListener);
                ExecuteUndoableAction(action);
            }
        }

        /// <summary>
        /// Selects all rows of the current table
        /// </summary>
        private void SelectAll()
        {
            // Selects every row index from 0 to RowCount - 1, then asks the view to mirror that
            // selection. For example, RowCount 3 gives [0, 1, 2].
            int count = _alarmTreeTableModel.RowCount;
            _selectedAlarms = new int[count];
            for (int i = 0; i < count; ++i)
            {
                _selectedAlarms[i] = i;
            }
            _alarmGroupObjectEditorModelListener.SelectAll();
        }


        /// <summary>
        /// Checks if an paste opertaion is possible.
        /// </summary>
        /// <returns>TRUE if paste possible.</returns>
        private bool CanPaste()
        {
            // Uses the same "Alarms" format name that PasteFromClipboard reads, so paste is only
            // offered when data in that format is present.
            return IsClipboardDataOfFormat("Alarms");
        }

        /// <summary>
        /// Performs a copy operation to the given part of the given presentation.
        /// </summary>
        private void CopyToClipboard()
        {
            // Nothing is copied when no non-empty node is selected.
            AlarmTreeTableNode[] selectedNodes = SelectedNodes;
            if (null != selectedNodes)
            {
                IAlarm[] alarms = new IAlarm[selectedNodes.Length];
                for (int i = 0; i < selectedNodes.Length; ++i)
                {
                    // The alarms are collected in selection order and wrapped in one
                    // AlarmClipboardData.
                    alarms[i] = (IAlarm)selectedNodes[i].Alarm;
                }
                try
                {
                    // The wait cursor is switched off in finally, so it is restored even if
                    // placing the data on the clipboard throws.
                    _alarmGroupObjectEditorModelListener.ShowWaitCursor(true);
                    AlarmClipboardData alarmClipboardData = new AlarmClipboardData(alarms);
                    CopyToClipboard(alarmClipboardData);
                }
                finally
                {
                    _alarmGroupObjectEditorModelListener.ShowWaitCursor(false);

                }
            }
        }

        /// <summary>
        /// Performs a paste operation to the given part of the given presentation.
        /// </summary>
        private void PasteFromClipboard()
        {
            try
            {
                _alarmGroupObjectEditorModelListener.ShowWaitCursor(true);
                // Data in the right format but of another type is skipped by the as-cast below.
                IClipboardData clipboardData = GetFromClipboard("Alarms");
                if (null != clipboardData)
                {
                    AlarmClipboardData alarmClipboardData = clipboardData as AlarmClipboardData;
                    if (null != alarmClipboardData)
                    {
                        if (null != alarmClipboardData.Alarms)
                        {
                            //enable/disable focus ctrl
                            int iInsertPosition = _alarmTreeTableModel.RowCount - 1;
                            // By default the paste goes at index RowCount - 1 without
                            // insertBefore; for five rows that is index 4. Focus is applied only
                            // when the table has more than one row.
                            bool insertBefore = false;
                            bool bApplyFocus = _alarmTreeTableModel.RowCount > 1;
                            //find out insertionpoint
                            AlarmTreeTableNode[] selectedNodes = SelectedNodes;
                            // With exactly one selected node, the paste goes before that node.
                            // With several selected, the default position is kept.
                            if (null != selectedNodes && 1 == selectedNodes.Length)
                            {
                                insertBefore = true;
                                iInsertPosition = SelectedNodes[0].GetIndex(SelectedNodes[0]);
                            }

                            // The whole paste is recorded as a single undoable action.
                            IUndoableAction action = new InsertAlarmTreeTableNodeAction(alarmClipboardData.Alarms, iInsertPosition, insertBefore, bApplyFocus, this, _alarmGroupObjectEditorModelListener);
                            ExecuteUndoableAction(action);
                        }
                    }
                }
            }
            finally
            {
                _alarmGroupObjectEditorModelListener.ShowWaitCursor(false);

            }
        }



        #endregion

        #region              override AlarmObjectEditorController

        /// <summary>
        /// Given to the view as its user input callback. The character is ignored, and the result
        /// is true whenever no modifiable alarm group object can be obtained.
        /// </summary>
        private bool IsEditableObjectNotAvailable(char c)
        {
            return (null == AlarmGroupObjectToModify);
        }

        /// <summary>
        /// Returns the readable alarm group object.
        /// </summary>
        public IAlarmGroupObject AlarmGroupObjectToRead
        {
            get
            {
                // Callers rely on a readable object existing; the assertion checks this only in
                // debug builds.
                IMetaObject metaObject = GetObjectToRead();
                Debug.Assert(null != metaObject);
                return (IAlarmGroupObject)metaObject.Object;
            }
        }



        /// <summary>
        /// Builds everything the editor shows, in this order: alarm classes, storage objects and
        /// text lists first, because the table model takes the alarm classes as input; then the
        /// model itself; then its sorting and event wiring.
        /// </summary>
        protected override void LoadObjectForEditing()
        {
            _alarmClasses = DetermineAlarmClasses();
            LoadStorageObjects();
            LoadTextlists();

            // The image pool searcher is created and initialized for the current project and
            // application object before the new table model is built.
            IImagePoolSearcher searcher = (IImagePoolSearcher)ComponentManager.Singleton.CreateInstance(AlarmConfigurationEditors.Common.Guids.IMAGE_POOL_SEARCHER);
            searcher.Initialize(_nProjectHandle, _applObjectGuid, true);
            AlarmTreeTableModel.ImagePoolSearcher = searcher;


            IAlarmGroupObject alarmGroupObject = AlarmGroupObjectToRead;
            // The deactivation expression is pushed straight to the view; it is not part of the
            // table model.
            _alarmGroupObjectEditorModelListener.DeactivationChanged(alarmGroupObject.Deactivation);

            IAlarm[] alarms = alarmGroupObject.Alarms;

            // The model receives the observation types, alarm classes and alarms, together with
            // the input assistants for deactivation and latch variable cells.
            _alarmTreeTableModel = new AlarmTreeTableModel(_possibleObservationTypes, _alarmClasses, alarms,
               this, _alarmGroupObjectEditorModelListener,
                _nProjectHandle, _applObjectGuid, _metaObject.ObjectGuid,
                InputAssistantHelper.DeactivationExpressionInputAssistant, InputAssistantHelper.DeactivationExpressionIntelliSense,
                InputAssistantHelper.LatchVariableInputAssistant, InputAssistantHelper.LatchVariableIntelliSense);

            
            // Sorting by column 0 happens before the model is handed to the view, so the first
            // display is already ordered.
            SortingChanged(0);
            _alarmGroupObjectEditorModelListener.SetTableModel(_alarmTreeTableModel);
            // Handlers are attached after the model is sorted and shown. From here on, edits in
            // the table reach OnAlarmAdded and OnAlarmChanged.
            AttachToModel();
            // The generator is reset, then told about each alarm ID that parses as a long. For
            // example, IDs "3", "7" and "x" mark 3 and 7 as used, and "x" is skipped.
            _alarmIDGenerator.Reset();
            if (null != alarms)
            {
                for (int i = 0; i < alarms.Length; ++i)
                {
                    long iID = 0;
                    if (long.TryParse(alarms[i].ID, out iID))
                    {
                        _alarmIDGenerator.Use(iID);
                    }
                }
            }
            // The callback is registered last, after the model and the deactivation expression are
            // in place.
            _alarmGroupObjectEditorModelListener.SetUserInputCallback(new UserInputCallback(IsEditableObjectNotAvailable));
        }
        #endregion

        #region Undo/Redo Handling

        /// <summary>
        /// An undo or redo result that is an EditorPosition moves the view's focus to that
        /// position. Any other result leaves focus unchanged.
        /// </summary>
        private void OnActionUndoneOrRedone(object sender, UndoEventArgs e)
        {
            if (e.Result is EditorPosition)
            {
                EditorPosition editorPosition = (EditorPosition)e.Result;
                _alarmGroupObjectEditorModelListener.SetFocus(editorPosition);
            }
        }
        #endregion

        #region IAlarmGroupObjectModel Members

        /// <summary>
        /// Returns the modifiable alarm group object.
        /// </summary>
        public IAlarmGroupObject AlarmGroupObjectToModify
        {
            get
            {
                // Returns null instead of throwing: any exception from GetObjectToModify is
                // swallowed, and a null meta object also yields null. The change handlers treat
                // null as a read-only group.
                IAlarmGroupObject alarmGroupObject = null;
                try
                {
                    IMetaObject metaObject = GetObjectToModify();
                    if (null != metaObject)
                    {
                        alarmGroupObject = (IAlarmGroupObject)metaObject.Object;
                    }
                }
                catch
                {
                }
                return alarmGroupObject;
            }
        }



        /// <summary>
        /// Orders text list adapters by Name for LoadTextlists.
        /// </summary>
        private class DefaultTextListAdapterComparer : IComparer<DefaultTextListAdapter>
        {
            #region IComparer<DefaultTextListAdapter> Members
            public int Compare(DefaultTextListAdapter x, DefaultTextListAdapter y)
            {
                // string.CompareTo compares using the current culture.
                return x.Name.CompareTo(y.Name);
            }

            #endregion
        }

        #endregion        

        /// <summary>
        /// Null until LoadObjectForEditing has run.
        /// </summary>
        public AlarmTreeTableModel AlarmTreeTableModel
        {
            get { return _alarmTreeTableModel; }
        }

        /// <summary>
        /// The setter only replaces the adapter; it does not notify the view, so callers must push
        /// the new adapter themselves.
        /// </summary>
        public ITextListAdapter TextListAdapter
        {
            get { return _textListAdapter; }
            set { _textListAdapter = value; }
        }

        #region IAlarmIDGeneratorListener Members

        /// <summary>
        /// Gets the generator for unique alarm ids.
        /// </summary>
        public IUniqueIdGenerator AlarmIDGenerator
        {
            // Returns the same generator instance for the controller's whole lifetime; it is only
            // reset in LoadObjectForEditing.
            get { return _alarmIDGenerator; }
        }

        #endregion

        /// <summary>
        /// Collects the current IDs that parse as long; for example "12", "A" and "7" give [12, 7].
        /// It returns null when the group has no alarm array, and an empty array when none of the
        /// IDs parse.
        /// </summary>
        public long[] AlreadyUsedAlarmIDs
        {
            get
            {
                long[] arrResult = null;
                IAlarm[] alarms = AlarmGroupObjectToRead.Alarms;
                if (alarms != null)
                {
                    List<long> lstResult = new List<long>();
                    for (int i = 0; i < alarms.Length; ++i)
                    {
                        long iID = 0;
                        if (long.TryParse(alarms[i].ID, out iID))
                        {
                            lstResult.Add(iID);
                        }
                    }
                    arrResult = lstResult.ToArray();
                }
                return arrResult;
            }
        }

        #region Initialization and Event Handling
        /// <summary>
        /// Connects the underlying model's view events to the event 
        /// handler
        /// </summary>
        private void AttachToModel()
        {
            // Subscribes to the model's add and change events; DetachFromModel removes the same
            // handlers.
            _alarmTreeTableModel.AlarmAdded +=
                new AlarmTreeTableModel.AlarmEventHandler(OnAlarmAdded);
            _alarmTreeTableModel.AlarmChanged +=
                new AlarmTreeTableModel.AlarmEventHandler(OnAlarmChanged);
        }

        /// <summary>
        /// Detaches the event handling for events of the underlying model
        /// </summary>
        private void DetachFromModel()
        {
            // Does nothing when no model has been built yet.
            if (null != _alarmTreeTableModel)
            {
                _alarmTreeTableModel.AlarmAdded -=
                    new AlarmTreeTableModel.AlarmEventHandler(OnAlarmAdded);
                _alarmTreeTableModel.AlarmChanged -=
                    new AlarmTreeTableModel.AlarmEventHandler(OnAlarmChanged);
            }
        }

        /// Handles the AlarmAdded event of the TableModel
        /// <param name="node">The new node in the tree</param>
        /// <param name="iRow">The row that was changed</param>
        /// <param name="iCol">The column that was changed</param>
        /// <param name="value">The new value</param>
        private void OnAlarmAdded(AlarmTreeTableNode node, int iRow, int iCol, object value)
        {
            // Additions are ignored when the group cannot be modified.
            if (null != AlarmGroupObjectToModify)
            {
                IUndoableAction action = new AddAlarmTreeTableNodeAction(node, iCol, value, this, _alarmGroupObjectEditorModelListener);
                ExecuteUndoableAction(action);
                // When the new alarm was created by choosing an observation type in column 1, the
                // detail view switches to that type right away.
                if (1 == iCol && null != node.Alarm)
                {
                    ChangeAlarmObservationTypeTreeTableNodeAction.HandleObservationTypeChanged(node.Alarm.ObservationType, _alarmGroupObjectEditorModelListener);
                }
            }
        }

        /// Handles the AlarmChanged event of the TableModel
        /// <param name="node">The node that was changed</param>
        /// <param name="iRow">The row that was changed</param>
        /// <param name="iCol">The column that was changed</param>
        /// <param name="value">The new value</param>
        private void OnAlarmChanged(AlarmTreeTableNode node, int iRow, int iCol, object value)
        {
            IUndoableAction action = null;
            // Maps the table column to its change action: 0 ID, 1 observation type, 2 detail, 3
            // deactivation, 4 alarm class, 5 message, 6 minimum pending time, 7 and 8 the two
            // latch variables, 9 higher priority alarm.
            switch (iCol)
            {
                case 0:
                    action = ChangeAlarmIDTreeTableNodeAction.CreateAction(node, iCol, value, this, _alarmGroupObjectEditorModelListener);
                    break;
                case 1:
                    action = ChangeAlarmObservationTypeTreeTableNodeAction.CreateAction(node, iCol, value, this, _alarmGroupObjectEditorModelListener);
                    break;
                case 2:
                    action = ChangeAlarmDetailTreeTableNodeAction.CreateAction(node, iCol, value, this, _alarmGroupObjectEditorModelListener);
                    break;
                case 4:
                    action = ChangeAlarmClassTreeTableNodeAction.CreateAction(node, iCol, value, this, _alarmGroupObjectEditorModelListener);
                    break;
                case 5:
                    action = ChangeAlarmMessageTreeTableNodeAction.CreateAction(node, iCol, value, this, _alarmGroupObjectEditorModelListener);
                    break;
                case 3:
                    action = ChangeAlarmDeactivationTreeTableNodeAction.CreateAction(node, iCol, value, this, _alarmGroupObjectEditorModelListener);
                    break;
                case 6:
                    action = ChangeAlarmMinPendingTimeTreeTableNodeAction.CreateAction(node, iCol, value, this, _alarmGroupObjectEditorModelListener);
                    break;
                case 7:
                    // The extra argument 1 selects the first latch variable; column 8 passes 2 for
                    // the second.
                    action = ChangeAlarmLatchVariableTreeTableNodeAction.CreateAction(node, iCol, value, 1, this, _alarmGroupObjectEditorModelListener);
                    break;
                case 8:
                    action = ChangeAlarmLatchVariableTreeTableNodeAction.CreateAction(node, iCol, value, 2, this, _alarmGroupObjectEditorModelListener);
                    break;
                case 9:
                    action = ChangeHigherPrioAlarmTreeTableNodeAction.CreateAction(node, iCol, value, this, _alarmGroupObjectEditorModelListener);
                    break;
            }
            // Columns without a case, and CreateAction calls that return null, produce no action.
            if (null != action)
            {
                ExecuteUndoableAction(action);
            }
        }

        #endregion

        #region HandleControlEvents
        /// <summary>
        /// The observation and node come from the current single selection, not from the arguments;
        /// only stExpression is forwarded to the action.
        /// </summary>
        public void ObservedExpressionChanged(ObservationType observationType, string stExpression)
        {
            //update table model entry, appropriately act on event
            AlarmTreeTableNode selectedNode = null;
            IExpressionObservation expressionObservation;
            // Both outputs can be null. The observation is null when the selection is not a single
            // alarm with an expression observation; the node is also null when CanApplyChange is
            // false. Both are passed on as they are.
            DetermineExpressionUndoableParameters(out expressionObservation, out selectedNode);
            IUndoableAction action = ChangeObservedExpressionAction.CreateAction(expressionObservation, selectedNode,
                stExpression, this, _alarmGroupObjectEditorModelListener);
            ExecuteUndoableAction(action);
        }

        /// <summary>
        /// Resolves the selected alarm's ISingleComparisonObservation and node, then passes them
        /// with the new operator to ChangeSingleComparisonAction.
        /// </summary>
        public void CompareOperatorChanged(ObservationType observationType, OperatorAdapter operatorAdapter)
        {
            //update table model entry, appropriately act on event
            AlarmTreeTableNode selectedNode = null;
            IUndoableAction action = null;
            ISingleComparisonObservation singleComparisonObservation;
            DetermineSingleComparisonUndoableParameters(out singleComparisonObservation, out selectedNode);
            action =  ChangeSingleComparisonAction.CreateAction(singleComparisonObservation, selectedNode,
                    operatorAdapter, this, _alarmGroupObjectEditorModelListener);
            ExecuteUndoableAction(action);
        }

        /// <summary>
        /// Changes the value compared against in a single comparison observation, resolved the same
        /// way as in CompareOperatorChanged.
        /// </summary>
        public void CompareExpressionChanged(ObservationType observationType, string stExpression)
        {
            AlarmTreeTableNode selectedNode = null;
            IUndoableAction action = null;
            ISingleComparisonObservation singleComparisonObservation;
            DetermineSingleComparisonUndoableParameters(out singleComparisonObservation, out selectedNode);
            action = ChangeExpressionToCompareAction.CreateAction(singleComparisonObservation, selectedNode,
                    stExpression, this, _alarmGroupObjectEditorModelListener);
            ExecuteUndoableAction(action);
        }

        /// <summary>
        /// Resolves the selection as an IHysteresisSupportingObservation, so only observation types
        /// implementing that interface yield a non-null observation.
        /// </summary>
        public void HysteresisExpressionChanged(ObservationType observationType, string stExpression)
        {
            //update table model entry, appropriately act on event
            AlarmTreeTableNode selectedNode = null;
            IHysteresisSupportingObservation observation;
            DetermineHysteresisUndoableParameters(out observation, out selectedNode);
            IUndoableAction action = ChangeHysteresisAction.CreateAction(
                       observation, selectedNode, stExpression, this, _alarmGroupObjectEditorModelListener);
            ExecuteUndoableAction(action);
        }

        /// <summary>
        /// The four bound handlers all resolve an IAreaObservation. They differ only in the action
        /// created and in whether an operator or an expression is passed.
        /// </summary>
        public void LowerBoundOperatorChanged(ObservationType observationType, OperatorAdapter operatorAdapter)
        {
            //update table model entry, appropriately act on event
            AlarmTreeTableNode selectedNode = null;
            IAreaObservation observation;
            DetermineAreaUndoableParameters(out observation, out selectedNode);
            IUndoableAction action = ChangeLowerBoundComparisonAction.CreateAction(observation, selectedNode,
                    operatorAdapter, this, _alarmGroupObjectEditorModelListener);
            ExecuteUndoableAction(action);
        }

        public void LowerBoundExpressionChanged(ObservationType observationType, string stExpression)
        {
            //update table model entry, appropriately act on event
            AlarmTreeTableNode selectedNode = null;
            IAreaObservation observation;
            DetermineAreaUndoableParameters(out observation, out selectedNode);
            IUndoableAction action = ChangeLowerBoundExpressionAction.CreateAction(observation, selectedNode,
                    stExpression, this, _alarmGroupObjectEditorModelListener);

            ExecuteUndoableAction(action);
        }

        /// <summary>
        /// Upper bound counterpart of LowerBoundOperatorChanged.
        /// </summary>
        public void UpperBoundOperatorChanged(ObservationType observationType, OperatorAdapter operatorAdapter)
        {
            //update table model entry, appropriately act on event
            AlarmTreeTableNode selectedNode = null;
            IAreaObservation observation;
            DetermineAreaUndoableParameters(out observation, out selectedNode);
            IUndoableAction action = ChangeUpperBoundComparisonAction.CreateAction(observation, selectedNode,
                    operatorAdapter, this, _alarmGroupObjectEditorModelListener);
            ExecuteUndoableAction(action);
        }

        public void UpperBoundExpressionChanged(ObservationType observationType, string stExpression)
        {
            //update table model entry, appropriately act on event
            AlarmTreeTableNode selectedNode = null;
            IAreaObservation observation;
            DetermineAreaUndoableParameters(out observation, out selectedNode);
            IUndoableAction action = ChangeUpperBoundExpressionAction.CreateAction(observation, selectedNode,
                    stExpression, this, _alarmGroupObjectEditorModelListener);
            ExecuteUndoableAction(action);
        }

        /// <summary>
        /// Turns an edited group deactivation expression into a ChangeDeactivationAction. A value
        /// equal to the stored one is ignored.
        /// </summary>
        public void DeactivationChanged(string stDeactivation)
        {
            if (CanApplyChange)
            {
                IAlarmGroupObject alarmGroupObject = AlarmGroupObjectToRead;
                if (alarmGroupObject.Deactivation != stDeactivation)
                {
                    IAlarmGroupObject alarmGroupObjectRW = AlarmGroupObjectToModify;
                    if (null == alarmGroupObjectRW)
                    {
                        // With no writable object, the view is reset to the stored expression so
                        // the rejected edit does not stay visible.
                        _alarmGroupObjectEditorModelListener.DeactivationChanged(alarmGroupObject.Deactivation);
                    }
                    else
                    {
                        // The old value is read from the writable object and passed to the action
                        // together with the new one.
                        string stOldExpression = alarmGroupObjectRW.Deactivation;
                        IUndoableAction action = new ChangeDeactivationAction(stOldExpression, stDeactivation, this, _alarmGroupObjectEditorModelListener);
                        ExecuteUndoableAction(action);
                    }
                }
            }
        }
        /// <summary>
        /// Row indices last reported by the view or set by SelectAll; read by SelectedNodes.
        /// </summary>
        private int[] _selectedAlarms;
        /// <summary>
        /// Stores the new selection and updates the detail view. With no alarm or several alarms
        /// selected, the detail view is set to undefined; otherwise it shows the selected alarm's
        /// observation type.
        /// </summary>
        public void SelectedAlarmsChanged(int[] selection)
        {
            _selectedAlarms = selection;
            IObservationType observationType = SelectedObservationType;
            if (null == observationType)
            {
                _alarmGroupObjectEditorModelListener.ActivateDetailView(SubObject.SubObjectUndefined, null);
            }
            else
            {
                ChangeAlarmObservationTypeTreeTableNodeAction.HandleObservationTypeChanged(observationType, _alarmGroupObjectEditorModelListener);
            }
        }

        /// <summary>
        /// Records a new storage selection as an undoable action when it differs from the storage
        /// the group currently resolves to.
        /// </summary>
        public void StorageObjectChanged(IAlarmStorageObject storageObject)
        {
            if (CanApplyChange)
            {
                //1. check if changed.
                IAlarmGroupObject alarmGroupObject = AlarmGroupObjectToRead;
                IAlarmStorageObject oldStorageObject = null;
                try
                {
                    // A missing storage is reported to the user and treated as null in the
                    // comparison below.
                    oldStorageObject = alarmGroupObject.GetAlarmStorage(_nProjectHandle);
                }
                catch (AlarmStorageNotFoundException asnfex)
                {
                    HandleAlarmStorageNotFoundException(asnfex);
                }
                // Three cases count as a change: null to a storage, a storage to null, and two
                // storages that are not Equals. Choosing the current storage again does nothing.
                if ((null == oldStorageObject && null != storageObject)
                        || (null != oldStorageObject && null == storageObject)
                        || (null != oldStorageObject && null != storageObject && !oldStorageObject.Equals(storageObject)))
                {
                    // Writability is checked only after a real change has been found.
                    IAlarmGroupObject alarmGroupObjectRW = AlarmGroupObjectToModify;

                    if (null == alarmGroupObjectRW)
                    {
                        // Read-only group: the view is set back to the old storage, which may be
                        // null.
                        _alarmGroupObjectEditorModelListener.StorageObjectChanged(oldStorageObject);
                    }
                    else
                    {
                        IUndoableAction action = new ChangeAlarmStorageAction(oldStorageObject, storageObject, this, _alarmGroupObjectEditorModelListener);
                        ExecuteUndoableAction(action);
                    }
                }
            }
        }

        private void HandleAlarmStorageNotFoundException(AlarmStorageNotFoundException asnfex)
        {
            // The error is added at the storage position, and the same message goes to the
            // listener through StorageObjectNotFound.
            string message = string.Format(Strings.AlarmStorageNotFound_Error, asnfex.AlarmStorageName);
            AddErrorMessage(message, EditorPosition.AlarmStorage);
            _alarmGroupObjectEditorModelListener.StorageObjectNotFound(message);
        }



        /// <summary>
        /// Is called, when the selected ITextListAdapter changed
        /// </summary>
        public void TextListChanged(ITextListAdapter textListAdapter)
        {
            // Uses the same change test as StorageObjectChanged, for text lists. The adapter's
            // TextListObject may be null, which counts as choosing no list.
            if (CanApplyChange)
            {
                //1. check if changed.
                IAlarmGroupObject alarmGroupObject = AlarmGroupObjectToRead;
                ITextListObject newTextList = textListAdapter.TextListObject; //might be null!

                ITextListObject oldTextList = null;
                try
                {
                    // An unresolved current list counts as null here, without an error message.
                    oldTextList = alarmGroupObject.TextList;
                }
                catch (TextListNotFoundException)
                {
                }
                if ((null == oldTextList && null != newTextList)
                        || (null != oldTextList && null == newTextList)
                        || (null != oldTextList && null != newTextList && !oldTextList.Equals(newTextList)))
                {
                    IAlarmGroupObject alarmGroupObjectRW = AlarmGroupObjectToModify;

                    if (null == alarmGroupObjectRW)
                    {
                        //revert
                        if (null != oldTextList)
                        {
                            // Only a resolvable old list can be shown again. Reverting a choice
                            // away from a missing list leaves the view as it is.
                            DefaultTextListAdapter oldTextListAdapter = new DefaultTextListAdapter(oldTextList);
                            _alarmGroupObjectEditorModelListener.SetTextListName(oldTextListAdapter);
                        }
                        //if old is an NonExitingTextListAdapter, there is nothing to revert
                    }
                    else
                    {
                        // The action receives the list objects, not the adapters.
                        IUndoableAction action = new ChangeTextListAction(oldTextList, newTextList, this, _alarmGroupObjectEditorModelListener);
                        ExecuteUndoableAction(action);
                    }
                }
            }
        }

        /// <summary>
        /// Is called, when the sort order changes
        /// </summary>
        public void SortingChanged(int iSortColumn)
        {
            // Requires the table model; LoadObjectForEditing calls this only after creating it.
            _alarmTreeTableModel.SortByColumn(iSortColumn);
        }

        #endregion

        #region Override AlarmObjectEditorController
        /// <summary>
        /// Base disposal runs first. Then every subscription of this controller is removed, which
        /// turns the finalizer's later call into a no-op.
        /// </summary>
        public override void PresentationLayerDisposed()
        {
            base.PresentationLayerDisposed();
            UnregisterEventHandler();
        }
        #endregion
        #region Helper methods
        /// <summary>
        /// The cast yields null unless exactly one alarm is selected and its observation implements
        /// IExpressionObservation.
        /// </summary>
        private void DetermineExpressionUndoableParameters(
            out IExpressionObservation expressionObservation,
            out AlarmTreeTableNode selectedNode)
        {
            //retrieve selected observation
            expressionObservation = SelectedObservationType as IExpressionObservation;
            selectedNode = null;
            //is this editor writable?
            if (null != expressionObservation && CanApplyChange)
            {
                AlarmTreeTableNode[] alarms = SelectedNodes;
                // alarms holds exactly one node here, because SelectedObservationType is non-null
                // only for a single selected node.
                selectedNode = alarms[0];
            }
        }

        /// <summary>
        /// Single comparison variant; the node is only provided when CanApplyChange is true.
        /// </summary>
        private void DetermineSingleComparisonUndoableParameters(
            out ISingleComparisonObservation singleComparisonObservation,
            out AlarmTreeTableNode selectedNode)
        {
            //retrieve selected observation
            singleComparisonObservation = SelectedObservationType as ISingleComparisonObservation;
            selectedNode = null;
            //is this editor writable?
            if (null != singleComparisonObservation && CanApplyChange)
            {
                AlarmTreeTableNode[] alarms = SelectedNodes;
                selectedNode = alarms[0];
            }
        }
        /// <summary>
        /// Hysteresis variant of the same lookup.
        /// </summary>
        private void DetermineHysteresisUndoableParameters(
                        out IHysteresisSupportingObservation hysteresisSupportingObservation,
                    out AlarmTreeTableNode selectedNode)
        {
            //retrieve selected observation
            hysteresisSupportingObservation = SelectedObservationType as IHysteresisSupportingObservation;
            selectedNode = null;
            //is this editor writable?
            if (null != hysteresisSupportingObservation && CanApplyChange)
            {
                AlarmTreeTableNode[] alarms = SelectedNodes;
                selectedNode = alarms[0];
            }
        }

        /// <summary>
        /// Area variant used by the four bound handlers; as in the other variants, alarms[0] is the
        /// only selected node.
        /// </summary>
        private void DetermineAreaUndoableParameters(out IAreaObservation areaObservation,
                    out AlarmTreeTableNode selectedNode)
        {
            //retrieve selected observation
            areaObservation = SelectedObservationType as IAreaObservation;
            selectedNode = null;
            //is this editor writable?
            if (null != areaObservation && CanApplyChange)
            {
                AlarmTreeTableNode[] alarms = SelectedNodes;
                selectedNode = alarms[0];
            }
        }

        #endregion
    }
}
