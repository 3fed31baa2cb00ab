/*
 * Connects an alarm class editor view, reached through the model listener interface, to the alarm
 * class object, and turns each edit from the view into an undoable action run through the undo
 * manager. On load it sends priority, archiving and acknowledge settings to the view and builds
 * three tree table models: notification actions, display options and additional parameter
 * structure. It handles their change events the same way, by creating an action. The selected
 * notification rows are kept as row indices, and when exactly one non-empty row is selected its
 * notifiable's interface type picks a detail view to fill. The controller reloads when the object
 * manager reports a change to the same alarm class, and it handles delete, copy, cut, paste and
 * select all. Its event subscriptions are removed when the presentation layer is disposed or in
 * the finalizer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.TableModels;
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.InputAssistant;
using PELTELOR.ElreVia.AlarmConfigurationEditors.Common;
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.Actions;
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.Actions.DisplayOptions;
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.Actions.Notifiable;
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.Actions.NotifiableDetails;
using static PELTELOR.ElreVia.AlarmConfigurationEditors.Common.Utils;
using PELTELOR.ElreVia.AlarmConfigurationObjects;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass
{
    /// <summary>
    /// Editing state such as _metaObject, _nProjectHandle, _applObjectGuid, _objectGuid, _undoMgr
    /// and _bDuringReload is not declared in this sealed class and comes from
    /// AlarmObjectEditorController. This class adds the alarm class specific handlers for the view
    /// callbacks and the IAlarmClassObjectModel members.
    /// </summary>
    internal sealed class AlarmClassObjectEditorController : AlarmObjectEditorController, IAlarmClassObjectEditorViewListener, IAlarmClassObjectModel
    {

        #region member fields
        /// <summary>
        /// AdditionalParameterStructure Attribute
        /// </summary>
        private const string ATTRIBUTE_ADDITIONAL_PARAMETER_STRUCTURE = "AlarmManagerAdditionalData";

        /// <summary>
        /// represents the AlarmManagerEditorView
        /// </summary>
        private IAlarmClassObjectEditorModelListener _alarmClassObjectEditorModelListener;

        /// <summary>
        /// Null until LoadObjectForEditing runs. AcknowledgeMethodChanged and SetTableModels
        /// replace it, and each replacement goes through DetachFromModels and AttachToModels so the
        /// handlers never stay subscribed to an old model.
        /// </summary>
        private AlarmNotificationTreeTableModel _alarmNotificationTreeTableModel;
        /// <summary>
        /// Replaced together with the notification model when the acknowledge method changes, and
        /// shares its attach and detach cycle.
        /// </summary>
        private DisplayOptionsTreeTableModel _displayOptionsTreeTableModel;
        /// <summary>
        /// Created in LoadObjectForEditing and subscribed there, not in AttachToModels, so the
        /// model swaps in AcknowledgeMethodChanged and SetTableModels leave it and its handler in
        /// place. Only UnregisterEventHandler removes that handler.
        /// </summary>
        private AdditionalParameterStructureTreeTableModel _additionalParameterStructureTreeTableModel;

        /// <summary>
        /// the selected rows
        /// </summary>
        private int[] _selectedNotificationActions;

        /// <summary>
        /// map a alarm notifiables to the corresponding subobject
        /// </summary>
        private static Dictionary<Type, SubObject> s_MapIAlarmNotifiableToSubObject = new Dictionary<Type, SubObject>();

        /// <summary>
        /// Set at the end of the constructor and cleared by UnregisterEventHandler, so only the
        /// first of PresentationLayerDisposed and the finalizer removes the handlers, and a second
        /// call does nothing.
        /// </summary>
        private bool _bEventHandlerRegistered = false;

        /// <summary>
        /// the instance of the notifiables
        /// </summary>
        private IAlarmNotifiable[] _possibleNotifiables;

        /// <summary>
        /// Fills the lookup that HandleAlarmNotifableChanged walks to choose a detail view. Each
        /// key is an interface, and the walk takes the first key the notifiable implements. A
        /// notifiable implementing none of these four interfaces gets SubObjectUndefined.
        /// </summary>
        static AlarmClassObjectEditorController()
        {

            s_MapIAlarmNotifiableToSubObject.Add(typeof(IVariableNotifiable), SubObject.VariableNotifiable);
            s_MapIAlarmNotifiableToSubObject.Add(typeof(IMessageNotifiable), SubObject.MessageNotifiable);
            s_MapIAlarmNotifiableToSubObject.Add(typeof(IExecuteNotifiable), SubObject.ExecuteNotifiable);
            s_MapIAlarmNotifiableToSubObject.Add(typeof(ICallNotifiable), SubObject.CallNotifiable);

        }
        #endregion

        #region InputAssistantHelper

        /// <summary>
        /// Supplies the call notifiable input assistant category used in SetObject and opens the
        /// function block instance input assistant on request.
        /// </summary>
        InputAssistantHelper _inputAssistantHelper = new InputAssistantHelper();

        #endregion member fields

        #region IAlarmClassObjectEditorController Members

        /// <summary>
        /// Runs once per editor. It subscribes to undo and redo so focus moves to the edited place,
        /// asks the component manager's factory once for the supported notifiable instances, and
        /// subscribes to the global object modification event.
        /// </summary>
        internal AlarmClassObjectEditorController(IAlarmClassObjectEditorModelListener alarmClassObjectEditorModelListener)
            : base(alarmClassObjectEditorModelListener)
        {
            _alarmClassObjectEditorModelListener = alarmClassObjectEditorModelListener;

            // The same handler serves both directions, because undo and redo each report the
            // edited position as the action's result.
            _undoMgr.ActionRedone += new UndoEventHandler(OnActionUndoneOrRedone);
            _undoMgr.ActionUndone += new UndoEventHandler(OnActionUndoneOrRedone);

            // The supported instances obtained here are passed into every
            // AlarmNotificationTreeTableModel this controller builds, both on load and on an
            // acknowledge method change.
            IAlarmNotifiableFactory notifiableFactory = (IAlarmNotifiableFactory)ComponentManager.Singleton.CreateInstance(Guids.ALARM_NOTIFIABLE_FACTORY);
            _possibleNotifiables = notifiableFactory.SupportedInstances;

            // register for object modifications in general
            SystemInstances.ObjectMgr.ObjectModified += new ObjectModifiedEventHandler(OnObjectMgr_ObjectModified);
            // Marks that the undo and object manager handlers are attached, so
            // UnregisterEventHandler has something to remove.
            _bEventHandlerRegistered = true;
        }

        /// <summary>
        /// Runs the same cleanup as PresentationLayerDisposed. If that already ran, the flag turns
        /// this call into a no-op.
        /// </summary>
        ~AlarmClassObjectEditorController()
        {
            UnregisterEventHandler();
        }

        /// <summary>
        /// Removes every subscription this class makes: undo and redo, the two swapped models, the
        /// additional parameter structure model and the object manager event. The flag keeps the
        /// work to a single run.
        /// </summary>
        private void UnregisterEventHandler()
        {
            if (_bEventHandlerRegistered)
            {
                // Removing a newly created delegate works because delegate equality compares the
                // target and the method, not the delegate instance.
                _undoMgr.ActionRedone -= new UndoEventHandler(OnActionUndoneOrRedone);
                _undoMgr.ActionUndone -= new UndoEventHandler(OnActionUndoneOrRedone);

                DetachFromModels();

                // The additional parameter structure model exists only after LoadObjectForEditing,
                // so cleanup before a load must skip it.
                if (_additionalParameterStructureTreeTableModel != null)
                {
                    _additionalParameterStructureTreeTableModel.AdditionalParameterStructureChanged -= OnAdditionalParameterStructureChanged;
                }

                SystemInstances.ObjectMgr.ObjectModified -= new ObjectModifiedEventHandler(OnObjectMgr_ObjectModified);
                _bEventHandlerRegistered = false;
            }
        }

        /// <summary>
        /// reloads the edited object if it has this guid
        /// </summary>
        /// <param name="sender">the sender</param>
        /// <param name="evt">the parameter</param>
        private void OnObjectMgr_ObjectModified(object sender, ObjectModifiedEventArgs evt)
        {
            // Every modification in any project reaches this handler. It reloads only when the
            // object is an alarm class, an object is being edited, the project handle matches and
            // the GUID equals the edited object's GUID.
            IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(evt.ProjectHandle, evt.ObjectGuid);
            // _metaObject is null until an object has been set, so a modification reported before
            // then is ignored.
            if (typeof(IAlarmClassObject).IsAssignableFrom(stub.ObjectType) && this._metaObject != null && this._metaObject.ProjectHandle == evt.ProjectHandle)
            {
                Guid metaObjectGuid = this._metaObject.ObjectGuid;
                if (metaObjectGuid.Equals(evt.ObjectGuid))
                {
                    // The current row indices are copied into a separate array before Reload so
                    // they can be reapplied afterwards, even if the field is replaced meanwhile.
                    // Without this the reloaded view would lose its detail panel.
                    int[] selection = null;
                    if (this._selectedNotificationActions != null)
                    {
                        selection = new int[this._selectedNotificationActions.Length];
                        for (int j = 0; j < selection.Length; j++)
                        {
                            selection[j] = this._selectedNotificationActions[j];
                        }
                    }

                    this.Reload();

                    if (selection != null)
                    {
                        // Reapplying goes through SelectedNotificationActionsChanged, so the
                        // detail view is rebuilt from the freshly loaded nodes rather than the old
                        // ones.
                        this.SelectedNotificationActionsChanged(selection);
                    }
                }
            }
        }

        /// <summary>
        /// False while a reload is running, so the values LoadObjectForEditing sends to the view,
        /// which the view may echo back, do not become undo actions. Also false when there is no
        /// readable object.
        /// </summary>
        private bool CanApplyChange
        {
            get
            {
                return (this._bDuringReload == false && this.AlarmClassObjectToRead != null);
            }
        }

        /// <summary>
        /// Maps the stored row indices to children of the notification model's sentinel and drops
        /// empty nodes. For example, with the selection {0, 2} where row 2 is empty, the result
        /// holds one node. It returns null rather than an empty array when nothing remains, and the
        /// command checks rely on that.
        /// </summary>
        private AlarmNotificationTreeTableNode[] SelectedNodes
        {
            get
            {
                AlarmNotificationTreeTableNode[] selectedNodes = null;
                if (this._selectedNotificationActions != null && 0 < this._selectedNotificationActions.Length)
                {
                    List<AlarmNotificationTreeTableNode> nodes = new List<AlarmNotificationTreeTableNode>();
                    for (int i = 0; i < this._selectedNotificationActions.Length; i++)
                    {
                        // The indices are used as given, so they must be valid for the current
                        // notification model.
                        AlarmNotificationTreeTableNode node = (AlarmNotificationTreeTableNode)this._alarmNotificationTreeTableModel.Sentinel.GetChild(this._selectedNotificationActions[i]);

                        if (node.IsEmpty == false)
                        {
                            nodes.Add(node);
                        }
                    }

                    if (0 < nodes.Count)
                    {
                        selectedNodes = nodes.ToArray();
                    }
                }

                return selectedNodes;
            }
        }

        /// <summary>
        /// Non-null only when exactly one non-empty row is selected. Selecting two rows, or only
        /// empty rows, gives null, and callers then clear or skip the detail view. The notifiable
        /// is the action's Executable.
        /// </summary>
        public IAlarmNotifiable SelectedAlarmNotifiable
        {
            get
            {

                AlarmNotificationTreeTableNode[] nodes = SelectedNodes;
                IAlarmNotifiable retVal = null;
                if (nodes != null && 1 == nodes.Length)
                {
                    retVal = nodes[0].AlarmNotificationAction.Executable;
                }

                return retVal;
            }
        }

        /// <summary>
        /// Picks the SubObject from the notifiable's interface type, activates the matching detail
        /// view and then pushes that notifiable's current values into it. For an unmatched type the
        /// view is activated as SubObjectUndefined and no values are pushed.
        /// </summary>
        public void HandleAlarmNotifableChanged(IAlarmNotifiable alarmNotifiable)
        {
            SubObject sub = SubObject.SubObjectUndefined;

            ICollection<Type> types = s_MapIAlarmNotifiableToSubObject.Keys;
            foreach (Type t in types)
            {
                // Each key is tested with IsAssignableFrom against the runtime type, so a class
                // that implements the interface matches its key.
                if (null != t && t.IsAssignableFrom(alarmNotifiable.GetType()))
                {
                    sub = s_MapIAlarmNotifiableToSubObject[t];
                    break;
                }
            }

            // The detail view is activated before its fields are set, so the values below go into
            // the view that is now active.
            _alarmClassObjectEditorModelListener.ActivateDetailView(sub, alarmNotifiable);

            switch (sub)
            {
                case SubObject.MessageNotifiable:
                    IMessageNotifiable messageNotifiable = alarmNotifiable as IMessageNotifiable;
                    _alarmClassObjectEditorModelListener.MessageChanged(messageNotifiable.Message);
                    break;
                case SubObject.VariableNotifiable:
                    IVariableNotifiable variableNotifiable = alarmNotifiable as IVariableNotifiable;
                    _alarmClassObjectEditorModelListener.LValueChanged(variableNotifiable.LValue);
                    _alarmClassObjectEditorModelListener.RValueChanged(variableNotifiable.RValue);
                    break;
                case SubObject.ExecuteNotifiable:
                    IExecuteNotifiable executeNotifiable = alarmNotifiable as IExecuteNotifiable;
                    _alarmClassObjectEditorModelListener.ExecutableChanged(executeNotifiable.Executable);
                    // Parameters are shown through ChangeParametersNotifiableAction.ToString.
                    // ParametersChanged uses the same conversion when it compares, so an unchanged
                    // text is not taken as an edit.
                    _alarmClassObjectEditorModelListener.ParametersChanged(ChangeParametersNotifiableAction.ToString(executeNotifiable.Parameters));
                    break;
                case SubObject.CallNotifiable:
                    ICallNotifiable callNotifiable = alarmNotifiable as ICallNotifiable;
                    _alarmClassObjectEditorModelListener.FunctionblockInstanceChanged(callNotifiable.FunctionblockInstance);

                    // The model is loaded with the call notifiable's component assignments before
                    // the view receives the structure name and the model, so the view shows
                    // current rows.
                    _additionalParameterStructureTreeTableModel.SetStructureComponentAssignments(callNotifiable.StructureComponents);

                    _alarmClassObjectEditorModelListener.AdditionalParameterStructureChanged(callNotifiable.AdditionalParameterStructure);
                    _alarmClassObjectEditorModelListener.SetTableModel(_additionalParameterStructureTreeTableModel);
                    break;
            }
        }

        /// <summary>
        /// Whatever the base class allows stays allowed. Otherwise delete, copy and cut are allowed
        /// only when SelectedNodes is non-null, select all is always allowed, and any other command
        /// is refused.
        /// </summary>
        public override bool CanExecuteStandardCommand(Guid commandGuid)
        {
            bool bCanExecute = base.CanExecuteStandardCommand(commandGuid);
            if (bCanExecute == true)
            {
                return bCanExecute;
            }

            // Delete
            if (Guids.EDIT_DELETE == commandGuid)
            {
                return (null != this.SelectedNodes) ? true : false;
            }
            // Copy (Ctrl+C)
            if (Guids.EDIT_COPY == commandGuid)
            {
                return (null != this.SelectedNodes) ? true : false;
            }
            // Cut (Ctrl+X)
            if (Guids.EDIT_CUT == commandGuid)
            {
                return (null != this.SelectedNodes) ? true : false;
            }
            // Paste (Ctrl+V)
            if (Guids.EDIT_PASTE == commandGuid)
            {
                // Paste needs matching clipboard data, whereas delete, copy and cut need at least
                // one non-empty row.
                return CanPaste();
            }
            // Select All (Ctrl+A)
            if (Guids.EDIT_SELECT_ALL == commandGuid)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The base class always handles the command first. Then at most one branch here runs, and
        /// each one returns after handling its command.
        /// </summary>
        public override void ExecuteStandardCommand(Guid commandGuid)
        {
            base.ExecuteStandardCommand(commandGuid);

            // Delete
            if (Guids.EDIT_DELETE == commandGuid)
            {
                this.Delete();
                return;
            }

            // Copy (Ctrl+C)
            if (Guids.EDIT_COPY == commandGuid)
            {
                this.CopyToClipboard();
                return;
            }

            // Cut (Ctrl+X)
            if (Guids.EDIT_CUT == commandGuid)
            {
                // Copying comes before deleting, so the clipboard already holds the rows when they
                // are removed. The copy and the delete use the same selection.
                this.CopyToClipboard();
                this.Delete();
                return;
            }

            // Paste (Ctrl+V)
            if (Guids.EDIT_PASTE == commandGuid)
            {
                PasteFromClipboard();
                return;
            }

            // Select All (Ctrl+A)
            if (Guids.EDIT_SELECT_ALL == commandGuid)
            {
                this.SelectAll();
            }
        }


        /// <summary>
        /// The intellisense setup runs only after base.SetObject, and it reads the project handle
        /// and application GUID fields at that point. It prepares the variable notifiable and call
        /// notifiable detail editors.
        /// </summary>
        public override void SetObject(int nProjectHandle, Guid objectGuid)
        {
            base.SetObject(nProjectHandle, objectGuid);
            _alarmClassObjectEditorModelListener.InitializeIntellisenseVariableNotifiable(_nProjectHandle,
                                                                                        _applObjectGuid,
                                                                                        InputAssistantHelper.VariableNotifiableLValueCategory,
                                                                                        InputAssistantHelper.GetVariableNotifiableRValueCategory(this),
                                                                                        InputAssistantHelper.GetVariableNotifiableIntelliSenseCategory(this));
            _alarmClassObjectEditorModelListener.InitializeIntellisenseCallNotifiable(_nProjectHandle,
                                                                                        _applObjectGuid,
                                                                                        _inputAssistantHelper.CallNotifiableFBInstanceCategory,
                                                                                        InputAssistantHelper.CallNotifiableFBInstanceIntelliSenseCategory);
        }

        /// <summary>
        /// Shows the pattern shared by the single-value handlers. Nothing happens unless
        /// CanApplyChange holds and the value differs from the readable object. If no modifiable
        /// object is available, the old value is sent back to the view to undo the UI change.
        /// Otherwise an undoable action carries the change.
        /// </summary>
        public void PriorityChanged(byte byPriority)
        {
            if (CanApplyChange)
            {
                IAlarmClassObject alarmClassObject = this.AlarmClassObjectToRead;
                if (alarmClassObject.Priority != byPriority)
                {

                    IAlarmClassObject objectToModify = this.AlarmClassObjectToModify;
                    if (objectToModify == null)
                    {
                        // there is no object to modify, set the old value again because we want to reject the change
                        _alarmClassObjectEditorModelListener.PriorityChanged(alarmClassObject.Priority);
                        return;
                    }
                    // The old priority is read from the modifiable object, not the readable one,
                    // so undo restores what was actually stored.
                    byte oldPriority = objectToModify.Priority;
                    IUndoableAction action = new ChangePriorityAction(oldPriority, byPriority, this, _alarmClassObjectEditorModelListener);
                    this.ExecuteUndoableAction(action);
                }
            }
        }

        /// <summary>
        /// Follows the same pattern as PriorityChanged. The action receives only the new flag.
        /// </summary>
        public void ArchivingChanged(bool bArchiving)
        {
            if (CanApplyChange)
            {
                IAlarmClassObject alarmClassObject = this.AlarmClassObjectToRead;
                if (alarmClassObject.Archiving != bArchiving)
                {
                    IAlarmClassObject objectToModify = this.AlarmClassObjectToModify;
                    if (objectToModify == null)
                    {
                        // there is no object to modify, set the old value again because we want to reject the change
                        _alarmClassObjectEditorModelListener.ArchivingChanged(alarmClassObject.Archiving);
                        return;
                    }
                    IUndoableAction action = new ChangeArchiveFlagAction(bArchiving, this, _alarmClassObjectEditorModelListener);
                    this.ExecuteUndoableAction(action);
                }
            }
        }

        /// <summary>
        /// Besides the flag-like pattern, this change replaces the notification and display options
        /// models with new ones built for the new method. The old and new models both go into the
        /// action, so undo and redo can swap them back.
        /// </summary>
        public void AcknowledgeMethodChanged(AcknowledgeMethod acknowledgeMethod)
        {
            if (CanApplyChange)
            {
                IAlarmClassObject alarmClassObject = this.AlarmClassObjectToRead;
                AcknowledgeMethod oldAcknowledgeMethod = alarmClassObject.AcknowledgeMethod;
                if (oldAcknowledgeMethod != acknowledgeMethod)
                {

                    // note: there is only one alarmclass if multiple view

                    IAlarmClassObject objectToModify = this.AlarmClassObjectToModify;
                    if (objectToModify == null)
                    {
                        // there is no object to modify, set the old value again because we want to reject the change
                        _alarmClassObjectEditorModelListener.AcknowledgeMethodChanged(oldAcknowledgeMethod);
                        return;
                    }
                    // The old model is kept for the action. Detaching comes before the fields are
                    // overwritten, because after that the old model's handlers could no longer be
                    // reached.
                    AlarmNotificationTreeTableModel oldAlarmNotificationTreeTableModel = _alarmNotificationTreeTableModel;
                    DetachFromModels();
                    // The new model gets null where LoadObjectForEditing passes the object's
                    // NotificationActions.
                    _alarmNotificationTreeTableModel = new AlarmNotificationTreeTableModel(this._alarmClassObjectEditorModelListener, this._possibleNotifiables, acknowledgeMethod, null,
                                                                                            _nProjectHandle, _applObjectGuid,
                                                                                            InputAssistantHelper.DeactivationVariableCategory,
                                                                                            InputAssistantHelper.DeactivationVariableIntelliSenseCategory,
                                                                                            InputAssistantHelper.GeneralExpressionRValueCategory,
                                                                                            InputAssistantHelper.GeneralExpressionRValueCategory
                                                                                            );

                    DisplayOptionsTreeTableModel oldDisplayOptionsTreeTableModel = _displayOptionsTreeTableModel;
                    // Unlike in LoadObjectForEditing, this display options model is built without
                    // the alarm class object argument.
                    _displayOptionsTreeTableModel = new DisplayOptionsTreeTableModel(acknowledgeMethod, _nProjectHandle, _applObjectGuid, _objectGuid);
                    // The handlers are attached to the new models before the action runs, so edits
                    // in the new tables create undo actions straight away.
                    AttachToModels();

                    IUndoableAction action = new ChangeAcknowledgeMethodAction(oldAcknowledgeMethod, acknowledgeMethod, oldAlarmNotificationTreeTableModel, _alarmNotificationTreeTableModel, oldDisplayOptionsTreeTableModel, _displayOptionsTreeTableModel, this, _alarmClassObjectEditorModelListener);
                    this.ExecuteUndoableAction(action);
                }
            }
        }

        /// <summary>
        /// Follows the same pattern as PriorityChanged, and the action carries only the new flag.
        /// </summary>
        public void AcknowledgeSeparatelyChanged(bool bAcknowledgeSeparately)
        {
            if (CanApplyChange)
            {
                IAlarmClassObject alarmClassObject = this.AlarmClassObjectToRead;
                bool oldFlag = alarmClassObject.AcknowledgeSeparately;
                if (oldFlag != bAcknowledgeSeparately)
                {
                    IAlarmClassObject objectToModify = this.AlarmClassObjectToModify;
                    if (objectToModify == null)
                    {
                        // there is no object to modify, set the old value again because we want to reject the change
                        _alarmClassObjectEditorModelListener.AcknowledgeSeparatelyChanged(oldFlag);
                        return;
                    }
                    IUndoableAction action = new ChangeAcknowledgeSeparatelyFlagAction(bAcknowledgeSeparately, this, _alarmClassObjectEditorModelListener);
                    this.ExecuteUndoableAction(action);
                }
            }
        }

        /// <summary>
        /// Stores the view's row indices, which may be null, as they are. When exactly one
        /// non-empty row is selected, the detail view for its notifiable is shown. Otherwise the
        /// detail view is switched to SubObjectUndefined with no notifiable.
        /// </summary>
        public void SelectedNotificationActionsChanged(int[] selection)
        {
            this._selectedNotificationActions = selection;

            IAlarmNotifiable alarmNotifiable = SelectedAlarmNotifiable;
            if (null != alarmNotifiable)
            {
                HandleAlarmNotifableChanged(alarmNotifiable);
            }

            else
            {
                _alarmClassObjectEditorModelListener.ActivateDetailView(SubObject.SubObjectUndefined, null);
            }
        }

        /// <summary>
        /// Acts only when exactly one non-empty row holding a variable notifiable is selected and
        /// changes are allowed. In that case SelectedNodes has exactly one element, so indexing [0]
        /// is valid. The row index from the node goes into the action along with the node.
        /// </summary>
        public void LValueChanged(string stLValue)
        {
            IVariableNotifiable variableNotifiable = SelectedAlarmNotifiable as IVariableNotifiable;
            if (null != variableNotifiable && this.CanApplyChange)
            {
                AlarmNotificationTreeTableNode[] selectedNodes = this.SelectedNodes;
                AlarmNotificationTreeTableNode node = selectedNodes[0];
                int iRow = node.GetIndex(node);

                // An identical value creates no action, so the view echoing the current value does
                // not fill the undo history.
                if (stLValue.Equals(variableNotifiable.LValue) == false)
                {
                    IAlarmClassObject objectToModify = this.AlarmClassObjectToModify;
                    if (objectToModify == null)
                    {
                        // there is no object to modify, set the old value again because we want to reject the change
                        _alarmClassObjectEditorModelListener.LValueChanged(variableNotifiable.LValue);
                        return;
                    }
                    IUndoableAction action = new ChangeLValueAction(node, iRow, stLValue, this, _alarmClassObjectEditorModelListener);
                    this.ExecuteUndoableAction(action);
                }
            }
        }

        /// <summary>
        /// Follows the same checks and pattern as LValueChanged, applied to the right-hand value of
        /// a variable notifiable.
        /// </summary>
        public void RValueChanged(string stRValue)
        {

            IVariableNotifiable variableNotifiable = SelectedAlarmNotifiable as IVariableNotifiable;
            if (null != variableNotifiable && CanApplyChange)
            {
                AlarmNotificationTreeTableNode[] selectedNodes = this.SelectedNodes;
                AlarmNotificationTreeTableNode node = selectedNodes[0];
                int iRow = node.GetIndex(node);

                if (stRValue.Equals(variableNotifiable.RValue) == false)
                {
                    IAlarmClassObject objectToModify = this.AlarmClassObjectToModify;
                    if (objectToModify == null)
                    {
                        // there is no object to modify, set the old value again because we want to reject the change
                        _alarmClassObjectEditorModelListener.RValueChanged(variableNotifiable.RValue);
                        return;
                    }
                    IUndoableAction action = new ChangeRValueAction(node, iRow, stRValue, this, _alarmClassObjectEditorModelListener);
                    this.ExecuteUndoableAction(action);
                }
            }
        }

        /// <summary>
        /// Follows the same checks and pattern as LValueChanged, applied to the text of a message
        /// notifiable.
        /// </summary>
        public void MessageChanged(string stMessage)
        {

            IMessageNotifiable messageNotifiable = SelectedAlarmNotifiable as IMessageNotifiable;
            if (null != messageNotifiable && CanApplyChange)
            {
                AlarmNotificationTreeTableNode[] selectedNodes = this.SelectedNodes;
                AlarmNotificationTreeTableNode node = selectedNodes[0];
                int iRow = node.GetIndex(node);

                if (stMessage.Equals(messageNotifiable.Message) == false)
                {
                    IAlarmClassObject objectToModify = this.AlarmClassObjectToModify;
                    if (objectToModify == null)
                    {
                        // there is no object to modify, set the old value again because we want to reject the change
                        _alarmClassObjectEditorModelListener.MessageChanged(messageNotifiable.Message);
                        return;
                    }
                    IUndoableAction action = new ChangeMessageNotifiableAction(node, iRow, stMessage, this, _alarmClassObjectEditorModelListener);
                    this.ExecuteUndoableAction(action);
                }
            }
        }

        /// <summary>
        /// Follows the same checks and pattern as LValueChanged, applied to an execute notifiable's
        /// executable. SelectExecutable also feeds its result through here.
        /// </summary>
        public void ExecutableChanged(string stExecutable)
        {

            IExecuteNotifiable executeNotifiable = SelectedAlarmNotifiable as IExecuteNotifiable;
            if (null != executeNotifiable && CanApplyChange)
            {
                AlarmNotificationTreeTableNode[] selectedNodes = this.SelectedNodes;
                AlarmNotificationTreeTableNode node = selectedNodes[0];
                int iRow = node.GetIndex(node);

                if (stExecutable.Equals(executeNotifiable.Executable) == false)
                {
                    IAlarmClassObject objectToModify = this.AlarmClassObjectToModify;
                    if (objectToModify == null)
                    {
                        // there is no object to modify, set the old value again because we want to reject the change
                        _alarmClassObjectEditorModelListener.ExecutableChanged(executeNotifiable.Executable);
                        return;
                    }
                    IUndoableAction action = new ChangeExecutableNotifiableAction(node, iRow, stExecutable, this, _alarmClassObjectEditorModelListener);
                    this.ExecuteUndoableAction(action);
                }
            }
        }

        /// <summary>
        /// Parameters are not stored as a string, so both sides are compared in string form. The
        /// same old string is sent back to the view when the change is rejected.
        /// </summary>
        public void ParametersChanged(string stParameters)
        {

            IExecuteNotifiable executeNotifiable = SelectedAlarmNotifiable as IExecuteNotifiable;
            if (null != executeNotifiable && CanApplyChange)
            {
                AlarmNotificationTreeTableNode[] selectedNodes = this.SelectedNodes;
                AlarmNotificationTreeTableNode node = selectedNodes[0];
                int iRow = node.GetIndex(node);
                string stOldParameters = ChangeParametersNotifiableAction.ToString(executeNotifiable.Parameters);

                if (stParameters.Equals(stOldParameters) == false)
                {
                    IAlarmClassObject objectToModify = this.AlarmClassObjectToModify;
                    if (objectToModify == null)
                    {
                        // there is no object to modify, set the old value again because we want to reject the change
                        _alarmClassObjectEditorModelListener.ParametersChanged(stOldParameters);
                        return;
                    }
                    IUndoableAction action = new ChangeParametersNotifiableAction(node, iRow, stParameters, this, _alarmClassObjectEditorModelListener);
                    this.ExecuteUndoableAction(action);
                }
            }
        }

        /// <summary>
        /// A cancelled dialog changes nothing. A chosen file goes through ExecutableChanged, so it
        /// passes the same selection and equality checks and creates the same undo action as typed
        /// input.
        /// </summary>
        public void SelectExecutable(IWin32Window owner)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = Strings.ExecutableFiles_Filter_Exe;
            dlg.Title = Strings.SelectExecutable_Title;
            if (dlg.ShowDialog(owner) == DialogResult.OK)
            {
                this.ExecutableChanged(dlg.FileName);
            }
        }

        /// <summary>
        /// Before the action is created, the function block instance is resolved to its additional
        /// parameter structure and the structure table is filled. The action receives the structure
        /// name and the component assignments together with the new instance.
        /// </summary>
        public void FunctionblockInstanceChanged(string stFunctionblockInstance)
        {
            ICallNotifiable callNotifiable = SelectedAlarmNotifiable as ICallNotifiable;
            if (null != callNotifiable && CanApplyChange)
            {
                AlarmNotificationTreeTableNode[] selectedNodes = this.SelectedNodes;
                AlarmNotificationTreeTableNode node = selectedNodes[0];
                int iRow = node.GetIndex(node);
                string oldFunctionblockInstance = callNotifiable.FunctionblockInstance;

                if (stFunctionblockInstance.Equals(oldFunctionblockInstance) == false)
                {
                    IAlarmClassObject objectToModify = this.AlarmClassObjectToModify;
                    if (objectToModify == null)
                    {
                        // there is no object to modify, set the old value again because we want to reject the change
                        _alarmClassObjectEditorModelListener.FunctionblockInstanceChanged(oldFunctionblockInstance);
                        return;
                    }

                    IStructureComponentAssignment[] structureComponents = null;
                    string stAdditionalParameterStructureInstance = null;
                    // This also reports an attribute or type error for this row when there is one,
                    // and it refreshes the structure table even when the result is null.
                    this.ShowParameterStructure(callNotifiable, stFunctionblockInstance, iRow, out structureComponents, out stAdditionalParameterStructureInstance);

                    IUndoableAction action = new ChangeFbInstanceNotifiableAction(node, iRow, stFunctionblockInstance,
                                                                                    stAdditionalParameterStructureInstance, structureComponents,
                                                                                    this, _alarmClassObjectEditorModelListener);
                    this.ExecuteUndoableAction(action);
                }
            }
        }

        /// <summary>
        /// Delegates to the helper, which holds the call notifiable function block instance
        /// category.
        /// </summary>
        public void FunctionblockInstanceLaunchInputAssistant()
        {
            _inputAssistantHelper.FunctionblockInstanceLaunchInputAssistant();
        }

        /// <summary>
        /// After the base cleanup, all subscriptions of this controller are dropped. The finalizer
        /// then finds the flag cleared.
        /// </summary>
        public override void PresentationLayerDisposed()
        {
            base.PresentationLayerDisposed();

            UnregisterEventHandler();
        }

        /// <summary>
        /// Looks up the type of the function block instance and scans the attributes of the first
        /// signature for that type name for AlarmManagerAdditionalData. It then resolves the named
        /// structure and builds component assignments. If the instance has no type information, it
        /// returns null and reports nothing. Otherwise any error found is sent to the view and
        /// added as an error message at this row.
        /// </summary>
        private string DetermineAdditionalParameterStructure(ICallNotifiable callNotifiable, int iRow, string stFbInstance,
                                                            out IStructureComponentAssignment[] structureComponents)
        {
            string stAdditionalParameterStructure = null;
            structureComponents = null;

            // get additional param type by functionblockInstance attribute
            IPreCompileContext context = SystemInstances.LanguageModelMgr.GetPrecompileContext(_applObjectGuid);
            IIdentifierInfo[] identifierInfos = context.GetIdentifierInfo(_applObjectGuid, stFbInstance);

            if (identifierInfos != null && 0 < identifierInfos.Length && identifierInfos[0].Type != null)
            {
                string stException = null;
                ILanguageModelManager9 manager9 = SystemInstances.LanguageModelMgr as ILanguageModelManager9;
                // The type is searched by name in the application, and only the first signature
                // found is inspected.
                ISignature[] signaturesOfType = manager9.FindSignaturesByName(_nProjectHandle, _applObjectGuid, _applObjectGuid, identifierInfos[0].Type.ToString());
                if (signaturesOfType != null && 0 < signaturesOfType.Length && signaturesOfType[0].Attributes != null && 0 < signaturesOfType[0].Attributes.Length)
                {
                    // The scan stops at the first attribute that yields a non-null structure name.
                    for (int i = 0; null == stAdditionalParameterStructure && i < signaturesOfType[0].Attributes.Length; i++)
                    {
                        string attribute = (string)signaturesOfType[0].Attributes[i];
                        // For example, "AlarmManagerAdditionalData := MyStruct" splits into two
                        // tokens, and the trimmed second token "MyStruct" becomes the name.
                        string[] tokens = attribute.Split(new string[] { ":=" }, StringSplitOptions.RemoveEmptyEntries);
                        if (tokens[0].Trim().Equals(ATTRIBUTE_ADDITIONAL_PARAMETER_STRUCTURE))
                        {
                            bool bVaild = true;
                            // Exactly two tokens is the normal form. Three or more, as in "A := B
                            // := C", count as invalid syntax and leave the name null.
                            if (2 == tokens.Length)
                            {
                                stAdditionalParameterStructure = tokens[1].Trim();
                            }
                            else if (1 == tokens.Length)
                            {
                                // for compatibility: the value for a flag attribute should be char(1) but before ST-Meta:3.4
                                // the value was empty
                                stAdditionalParameterStructure = signaturesOfType[0].GetAttributeValue(ATTRIBUTE_ADDITIONAL_PARAMETER_STRUCTURE);
                                bVaild = false == string.IsNullOrEmpty(stAdditionalParameterStructure);
                            }
                            else
                            {
                                bVaild = false;
                            }
                            if (false == bVaild)
                            {
                                stException = string.Format(Strings.InvalidAttributeSyntax_Error, ATTRIBUTE_ADDITIONAL_PARAMETER_STRUCTURE);
                            }
                        }
                    }
                }

                // With a name found, the structure's own type is resolved. Building assignments
                // also needs a call notifiable.
                if (stAdditionalParameterStructure != null)
                {
                    // get additional param struct type information
                    identifierInfos = context.GetIdentifierInfo(_applObjectGuid, stAdditionalParameterStructure);
                    if (identifierInfos != null && 0 < identifierInfos.Length && callNotifiable != null)
                    {
                        if (identifierInfos[0].Signature == null)
                        {
                            stException = string.Format(Strings.TypeNotFound_Error, stAdditionalParameterStructure);
                        }
                        else
                        {
                            try
                            {
                                structureComponents = callNotifiable.CreateStructureComponentAssignments(identifierInfos[0].Signature);
                            }
                            catch (InvalidPOUException ipex)
                            {
                                // The POU type name goes into the message, except that an enum POU
                                // is reported as "Enum".
                                string poutype = ipex.Signature.POUType.ToString();
                                if (ipex.Signature.GetFlag(SignatureFlag.SIG_FLAG_IS_ENUM_POU))
                                    poutype = "Enum";
                                stException = string.Format(Strings.InvalidAdditionalParameterPOUType_Error, ipex.Signature.OrgName, poutype);
                            }
                        }
                    }
                }

                // check for error
                _alarmClassObjectEditorModelListener.SetAdditionalParameterStructureError(stException);
                // The view has just received the error text, or null when there is none. A
                // non-null error is also logged at the additional parameter structure cell of this
                // row, column 0, with the DataRow flag added to the position.
                if (stException != null)
                {
                    EditorPosition editorPos = EditorPositionCalculator.CalculateEditorPosition(EmbeddedSubelement.ActionAdditionalParameterStruct, iRow, 0);
                    editorPos |= EditorPosition.DataRow;

                    AddErrorMessage(stException, editorPos);
                }
            }

            return stAdditionalParameterStructure;
        }

        /// <summary>
        /// Needs a modifiable object, otherwise it does nothing. The action gets both the raw row
        /// indices, which may include empty rows, and the filtered non-empty nodes.
        /// </summary>
        private void Delete()
        {
            IMetaObject objectToModify = this.GetObjectToModify();
            if (null != objectToModify)
            {
                IUndoableAction action = new DeleteAlarmNotificationTreeTableNodeAction(this._selectedNotificationActions, this.SelectedNodes, this, _alarmClassObjectEditorModelListener);
                this.ExecuteUndoableAction(action);
            }
        }

        /// <summary>
        /// Selects every row index from 0 to RowCount - 1, empty rows included. For example, 3 rows
        /// give {0, 1, 2}. SelectedNodes later filters out empty rows. The view is then told to
        /// select all rows.
        /// </summary>
        private void SelectAll()
        {
            int count = _alarmNotificationTreeTableModel.RowCount;
            _selectedNotificationActions = new int[count];
            for (int i = 0; i < count; i++)
            {
                _selectedNotificationActions[i] = i;
            }
            _alarmClassObjectEditorModelListener.SelectAll();
        }

        /// <summary>
        /// The format name must match the one PasteFromClipboard requests.
        /// </summary>
        private bool CanPaste()
        {
            return this.IsClipboardDataOfFormat("AlarmNotificationActions");
        }

        /// <summary>
        /// Copies the actions of the non-empty selected rows. The wait cursor is reset in finally,
        /// so an exception while copying does not leave it on.
        /// </summary>
        private void CopyToClipboard()
        {
            AlarmNotificationTreeTableNode[] selectedTableNodes = this.SelectedNodes;
            if (null != selectedTableNodes)
            {
                IAlarmNotificationAction[] selectedNotifications = new IAlarmNotificationAction[selectedTableNodes.Length];
                for (int i = 0; i < selectedTableNodes.Length; i++)
                {
                    selectedNotifications[i] = selectedTableNodes[i].AlarmNotificationAction;
                }

                try
                {
                    _alarmClassObjectEditorModelListener.ShowWaitCursor(true);
                    AlarmNotificationActionClipboardData clipboardData = new AlarmNotificationActionClipboardData(selectedNotifications);
                    this.CopyToClipboard(clipboardData);
                }
                finally
                {
                    _alarmClassObjectEditorModelListener.ShowWaitCursor(false);
                }
            }
        }

        /// <summary>
        /// Inserts the clipboard actions as a single undoable action. Without a modifiable object
        /// or matching clipboard data it does nothing, but the wait cursor is still reset.
        /// </summary>
        private void PasteFromClipboard()
        {
            try
            {
                _alarmClassObjectEditorModelListener.ShowWaitCursor(true);
                IClipboardData iClipboardData = this.GetFromClipboard("AlarmNotificationActions");
                if (null != iClipboardData && null != this.AlarmClassObjectToModify)
                {
                    AlarmNotificationActionClipboardData clipboardData = iClipboardData as AlarmNotificationActionClipboardData;
                    if (null != clipboardData && null != clipboardData.AlarmNotificationActions)
                    {
                        // The default position is the last row with positionAfterSelectedRow
                        // false. With exactly one selected non-empty row, the position becomes
                        // that row and the flag becomes true. For example, with 5 rows and row 1
                        // selected the values are row 1 and true, and with nothing selected they
                        // are row 4 and false.
                        int row = this._alarmNotificationTreeTableModel.RowCount - 1;
                        bool positionAfterSelectedRow = false;
                        AlarmNotificationTreeTableNode[] selNodes = this.SelectedNodes;
                        if (null != selNodes && 1 == selNodes.Length)
                        {
                            positionAfterSelectedRow = true;
                            row = selNodes[0].GetIndex(selNodes[0]);
                        }

                        IUndoableAction action = new InsertAlarmNotificationTreeTableNodeAction(clipboardData.AlarmNotificationActions, row, positionAfterSelectedRow, this, _alarmClassObjectEditorModelListener);
                        this.ExecuteUndoableAction(action);
                    }
                }
            }
            finally
            {
                _alarmClassObjectEditorModelListener.ShowWaitCursor(false);
            }
        }

        /// <summary>
        /// Expects a readable object to exist, as asserted in debug builds, and casts its payload
        /// to IAlarmClassObject.
        /// </summary>
        private IAlarmClassObject AlarmClassObjectToRead
        {
            get
            {
                IMetaObject metaObject = this.GetObjectToRead();
                Debug.Assert(null != metaObject);
                return (IAlarmClassObject)metaObject.Object;
            }
        }

        /// <summary>
        /// Sends each scalar setting to the view, then builds the three table models from the
        /// object, hands each one to the view and subscribes to their events. CanApplyChange turns
        /// false while _bDuringReload is set, so the view echoing these values during a reload
        /// creates no undo actions.
        /// </summary>
        protected override void LoadObjectForEditing()
        {
            IAlarmClassObject alarmClassObject = this.AlarmClassObjectToRead;

            _alarmClassObjectEditorModelListener.PriorityChanged(alarmClassObject.Priority);

            _alarmClassObjectEditorModelListener.ArchivingChanged(alarmClassObject.Archiving);

            // The full list of acknowledge methods is given to the view before the current method
            // is set, so the value can be selected from it; a value of several names comes once.
            Array enumValues = Enum.GetValues(typeof(AcknowledgeMethod));
            List<AcknowledgeMethod> items = new List<AcknowledgeMethod>();
            foreach (AcknowledgeMethod method in enumValues)
            {
                if (!items.Contains(method))
                    items.Add(method);
            }
            _alarmClassObjectEditorModelListener.SetAcknowledgeMethods(items.ToArray());

            // NONE is replaced by ToAppear directly on the readable object, outside the undo
            // manager. This happens before the models are built, so both of them receive ToAppear.
            if (alarmClassObject.AcknowledgeMethod == AcknowledgeMethod.NONE)
            {
                alarmClassObject.AcknowledgeMethod = AcknowledgeMethod.ToAppear;
            }
            _alarmClassObjectEditorModelListener.AcknowledgeMethodChanged(alarmClassObject.AcknowledgeMethod);

            _alarmClassObjectEditorModelListener.AcknowledgeSeparatelyChanged(alarmClassObject.AcknowledgeSeparately);

            // Unlike in AcknowledgeMethodChanged, this model is built from the object's existing
            // notification actions.
            _alarmNotificationTreeTableModel = new AlarmNotificationTreeTableModel(this._alarmClassObjectEditorModelListener, this._possibleNotifiables,
                                                alarmClassObject.AcknowledgeMethod, alarmClassObject.NotificationActions
                                                , _nProjectHandle, _applObjectGuid,
                                                InputAssistantHelper.DeactivationVariableCategory,
                                                InputAssistantHelper.DeactivationVariableIntelliSenseCategory,
                                                InputAssistantHelper.GeneralExpressionRValueCategory,
                                                InputAssistantHelper.GeneralExpressionRValueCategory
                                                );
            _alarmClassObjectEditorModelListener.SetTableModel(_alarmNotificationTreeTableModel);
            _displayOptionsTreeTableModel = new DisplayOptionsTreeTableModel(alarmClassObject.AcknowledgeMethod, alarmClassObject, _nProjectHandle, _applObjectGuid, _objectGuid);
            _alarmClassObjectEditorModelListener.SetTableModel(_displayOptionsTreeTableModel);

            _additionalParameterStructureTreeTableModel = new AdditionalParameterStructureTreeTableModel(_nProjectHandle, _applObjectGuid,
                                                InputAssistantHelper.AdditionalParameterStructureAssignmentCategory,
                                                InputAssistantHelper.AdditionalParameterStructureAssignmentIntelliSenseCategory);
            // This subscription sits outside AttachToModels, so it survives the model swaps, and
            // UnregisterEventHandler removes it.
            _additionalParameterStructureTreeTableModel.AdditionalParameterStructureChanged += OnAdditionalParameterStructureChanged;
            _alarmClassObjectEditorModelListener.SetTableModel(_additionalParameterStructureTreeTableModel);

            // Attaches the handlers for the notification and display options models created just
            // above.
            AttachToModels();
        }

        /// <summary>
        /// Only results of type EditorPosition move the focus. Any other result is ignored.
        /// </summary>
        private void OnActionUndoneOrRedone(object sender, UndoEventArgs e)
        {
            if (e.Result is EditorPosition)
            {
                EditorPosition ep = (EditorPosition)e.Result;
                _alarmClassObjectEditorModelListener.SetFocus(ep);
            }
        }

        /// <summary>
        /// Returns null when no modifiable object is available, and also when getting it throws,
        /// because the exception is swallowed. Callers treat null as a rejected change and send the
        /// old value back to the view.
        /// </summary>
        public IAlarmClassObject AlarmClassObjectToModify
        {
            get
            {
                IAlarmClassObject retVal = null;
                try
                {
                    IMetaObject metaObject = this.GetObjectToModify();
                    if (metaObject != null)
                    {
                        retVal = (IAlarmClassObject)metaObject.Object;
                    }
                }
                catch
                {
                }
                return retVal;
            }
        }

        /// <summary>
        /// Null until LoadObjectForEditing has run. The same holds for the two model properties
        /// below.
        /// </summary>
        public AlarmNotificationTreeTableModel AlarmNotificationTreeTableModel
        {
            get
            {
                return _alarmNotificationTreeTableModel;
            }
        }

        public DisplayOptionsTreeTableModel DisplayOptionsTreeTableModel
        {
            get
            {
                return _displayOptionsTreeTableModel;
            }
        }

        public AdditionalParameterStructureTreeTableModel AdditionalParameterStructureTreeTableModel
        {
            get
            {
                return _additionalParameterStructureTreeTableModel;
            }
        }

        /// <summary>
        /// set the table models
        /// </summary>
        /// <param name="alarmNotificationTreeTableModel"></param>
        /// <param name="displayOptionsTreeTableModel"></param>
        public void SetTableModels(AlarmNotificationTreeTableModel alarmNotificationTreeTableModel, DisplayOptionsTreeTableModel displayOptionsTreeTableModel)
        {
            // Detaches before swapping and attaches after, so handlers move to the new pair. The
            // additional parameter structure model is left as it is.
            DetachFromModels();
            _alarmNotificationTreeTableModel = alarmNotificationTreeTableModel;
            _displayOptionsTreeTableModel = displayOptionsTreeTableModel;
            AttachToModels();
        }

        /// <summary>
        /// With a null call notifiable both out values are null and the structure table is left
        /// untouched. Otherwise the table is set to the assignments found, which may be null.
        /// </summary>
        public void ShowParameterStructure(ICallNotifiable callNotifiable, string stFunctionblockInstance, int iRow,
            out IStructureComponentAssignment[] structureComponentAssignments, out string stAdditionalParameterStructure)
        {
            structureComponentAssignments = null;
            stAdditionalParameterStructure = null;

            if (null != callNotifiable)
            {
                stAdditionalParameterStructure = DetermineAdditionalParameterStructure(callNotifiable, iRow, stFunctionblockInstance, out structureComponentAssignments);

                _additionalParameterStructureTreeTableModel.SetStructureComponentAssignments(structureComponentAssignments);
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Expects both models to be non-null. It must be paired with DetachFromModels, since
        /// subscribing twice would run each handler twice and create two undo actions per edit.
        /// </summary>
        private void AttachToModels()
        {
            this._alarmNotificationTreeTableModel.AlarmNotificationAdded += OnAlarmNotificationAdded;
            this._alarmNotificationTreeTableModel.AlarmNotificationChanged += OnAlarmNotificationChanged;

            this._displayOptionsTreeTableModel.DisplayOptionsChanged += OnDisplayOptionsChanged;
        }

        /// <summary>
        /// Null-safe, so it can run before any load and from UnregisterEventHandler.
        /// </summary>
        private void DetachFromModels()
        {
            if (null != this._alarmNotificationTreeTableModel)
            {
                this._alarmNotificationTreeTableModel.AlarmNotificationAdded -= OnAlarmNotificationAdded;
                this._alarmNotificationTreeTableModel.AlarmNotificationChanged -= OnAlarmNotificationChanged;
            }
            if (null != this._displayOptionsTreeTableModel)
            {
                this._displayOptionsTreeTableModel.DisplayOptionsChanged -= OnDisplayOptionsChanged;
            }
        }

        /// <summary>
        /// A row added in the notification table becomes an undoable action when an object can be
        /// modified. When node.IsColumnIndex(iCol, 0) holds and the node has an action, the detail
        /// view is refreshed for that action's notifiable.
        /// </summary>
        private void OnAlarmNotificationAdded(AlarmNotificationTreeTableNode node, int iRow, int iCol, object value)
        {

            if (null != this.AlarmClassObjectToModify)
            {
                IUndoableAction action = new AddAlarmNotificationTreeTableNodeAction(node, iRow, iCol, value, this, _alarmClassObjectEditorModelListener);
                this.ExecuteUndoableAction(action);

                // gui update
                if (node.IsColumnIndex(iCol, 0) && null != node.AlarmNotificationAction)
                {
                    HandleAlarmNotifableChanged(node.AlarmNotificationAction.Executable);
                }
            }
        }

        /// <summary>
        /// The details column uses a factory that may return null, in which case nothing is
        /// executed and the detail view is not refreshed. Other columns always get a
        /// ChangeAlarmNotificationTreeTableNodeAction.
        /// </summary>
        private void OnAlarmNotificationChanged(AlarmNotificationTreeTableNode node, int iRow, int iCol, object value)
        {

            if (null != this.AlarmClassObjectToModify)
            {
                IUndoableAction action = null;

                // different undo-Action for the details
                if (node.ColDetails == iCol)
                {
                    action = ChangeAlarmNotificationDetailTreeTableNodeAction.CreateAction(node, iRow, iCol, value, this, _alarmClassObjectEditorModelListener);
                }
                else
                {
                    action = new ChangeAlarmNotificationTreeTableNodeAction(node, iRow, iCol, value, this, _alarmClassObjectEditorModelListener);
                }
                if (null != action)
                {
                    this.ExecuteUndoableAction(action);

                    // gui update
                    if (node.IsColumnIndex(iCol, 0))
                    {
                        HandleAlarmNotifableChanged(node.AlarmNotificationAction.Executable);
                    }
                }
            }
        }

        /// <summary>
        /// Columns 1 to 5 map to font, background color, bitmap, transparent flag and transparent
        /// color. Any other column yields no action and is ignored.
        /// </summary>
        private void OnDisplayOptionsChanged(DisplayOptionsTreeTableNode node, int iRow, int iCol, object value)
        {

            if (null != this.AlarmClassObjectToModify)
            {
                IUndoableAction action = null;
                switch (iCol)
                {
                    case 1:
                        action = new ChangeFontTreeTableNodeAction(node, iRow, iCol, value, this, _alarmClassObjectEditorModelListener);
                        break;
                    case 2:
                        action = new ChangeBackgroundColorTreeTableNodeAction(node, iRow, iCol, value, this, _alarmClassObjectEditorModelListener);
                        break;
                    case 3:
                        action = new ChangeBitmapTreeTableNodeAction(node, iRow, iCol, value, this, _alarmClassObjectEditorModelListener);
                        break;
                    case 4:
                        action = new ChangeTransparentTreeTableNodeAction(node, iRow, iCol, value, this, _alarmClassObjectEditorModelListener);
                        break;
                    case 5:
                        action = new ChangeTransparentColorTreeTableNodeAction(node, iRow, iCol, value, this, _alarmClassObjectEditorModelListener);
                        break;
                }

                // no gui update needed here

                if (null != action)
                {
                    this.ExecuteUndoableAction(action);
                }
            }
        }

        /// <summary>
        /// Only edits in the right-value column become actions, and only while exactly one call
        /// notifiable row is selected. The index of that selected notification row goes into the
        /// action as the parent row.
        /// </summary>
        private void OnAdditionalParameterStructureChanged(AdditionalParameterStructureTreeTableNode node, int iRow, int iCol, object value)
        {
            ICallNotifiable callNotifiable = SelectedAlarmNotifiable as ICallNotifiable;
            if (null != this.AlarmClassObjectToModify && null != callNotifiable)
            {
                AlarmNotificationTreeTableNode[] selectedNodes = this.SelectedNodes;
                int iRowParent = selectedNodes[0].GetIndex(selectedNodes[0]);

                if (AdditionalParameterStructureTableColumns.COLIDX_RVALUE == iCol)
                {
                    IUndoableAction action = new ChangeAdditionalParameterStructureTreeTableNodeAction(node, iRow, iRowParent, value, this, _alarmClassObjectEditorModelListener);
                    this.ExecuteUndoableAction(action);
                }
            }
        }
        #endregion

    }
}
