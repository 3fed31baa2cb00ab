using System;
using static PELTELOR.ElreVia.AlarmConfigurationObjects.CodeGeneration.Utils;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Xml.Serialization;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
    /// <summary>
    /// Abstract base class for both IAlarmClassObject and IAlarmClassTemplateObject.
    /// Implemets common interfaces.
    /// </summary>
    [Serializable]
    abstract class AbstractAlarmClassObject : AlarmConfigurationChildObject, IAlarmClassObject2
    {
        #region Constructors

        /// <summary>
        /// Constructor. The localized name is set in the specialized class constructor.
        /// </summary>
        public AbstractAlarmClassObject()
        {
            ((ILanguageModelManager6)SystemInstances.LanguageModelMgr).SignatureChanged += new SignatureChangedEventHandler(OnSignatureChanged);
        }

        /// <summary>
        /// Destructor.
        /// </summary>
        ~AbstractAlarmClassObject()
        {
            ((ILanguageModelManager6)SystemInstances.LanguageModelMgr).SignatureChanged -= OnSignatureChanged;
        }

        #endregion

        /// <summary>
        /// Event handler for the SignatureChanged event of the language model manager.
        /// </summary>
        private void OnSignatureChanged(object sender, SignatureChangedEventArgs e)
        {
            // need to check, whether an executable uses this signature
            if (Operator.FunctionBlock == e.OldSignature.POUType)
            {
                // Only function block signatures are checked. This first pass stops at the first
                // notification action whose call uses the old signature, and it only decides
                // whether an update is needed at all.
                bool bUpdate = false;
                IAlarmNotificationAction[] notificationActions = NotificationActions;
                for (int iAction = 0; iAction < notificationActions.Length && !bUpdate; iAction++)
                {
                    CallNotifiable theCallNotifiable = notificationActions[iAction].Executable as CallNotifiable;
                    if (theCallNotifiable != null)
                    {
                        bUpdate = theCallNotifiable.UsesAdditionalParameterStructure(e.OldSignature);
                    }
                }

                // the signature has been changed => update the _additionalParameterStructure
                if (bUpdate && _metaObject != null)
                {
                    // Changes must go to a writable object. The held meta object is reused if it
                    // is already open for modification; otherwise a writable one is requested from
                    // the object manager. Any exception leaves metaThis null, which skips the
                    // update.
                    IMetaObject metaThis = null;
                    try
                    {
                        if (_metaObject != null
                            && _metaObject.IsToModify)
                        {
                            metaThis = _metaObject;
                        }
                        else
                        {
                            metaThis = SystemInstances.ObjectMgr.GetObjectToModify(_metaObject.ProjectHandle, _metaObject.ObjectGuid);
                        }
                    }
                    catch (System.Exception)
                    {
                    }

                    if (metaThis != null)
                    {
                        // The update goes to the object obtained for modification, not to this
                        // instance. Every action that uses the old signature is updated here, not
                        // only the first one found above.
                        IAlarmClassObject thisAlarmClassObject = (IAlarmClassObject)metaThis.Object;

                        foreach (IAlarmNotificationAction notificationAction in thisAlarmClassObject.NotificationActions)
                        {
                            CallNotifiable theCallNotifiable = notificationAction.Executable as CallNotifiable;
                            if (theCallNotifiable != null && theCallNotifiable.UsesAdditionalParameterStructure(e.OldSignature))
                            {
                                theCallNotifiable.UpdateAdditionalParameterStructure(e.OldSignature, e.NewSignature);
                            }
                        }

                        // Writes the modified object back so the updated parameter structures take
                        // effect.
                        SystemInstances.ObjectMgr.SetObject(metaThis, true, null);
                    }
                }
            }
        }

        /// <summary>
        /// Event handler for the ObjectAdded event of the ObjectManager.
        /// Called when the correspondig interface is actually implemented.
        /// </summary>
        /// <param name="iProjectHandle">handle of actual project</param>
        /// <param name="objectGuid">GUID of new object</param>
        protected override void OnObjectMgr_ObjectAdded(int iProjectHandle, Guid objectGuid)
        {
            // This handler sees every added object, so only alarm class objects are handled.
            IMetaObjectStub meta = SystemInstances.ObjectMgr.GetMetaObjectStub(iProjectHandle, objectGuid);
            if (typeof(IAlarmClassObject).IsAssignableFrom(meta.ObjectType))
            {
                IMetaObject metaThis = null;
                try
                {
                    metaThis = SystemInstances.ObjectMgr.GetObjectToModify(meta.ProjectHandle, meta.ObjectGuid);
                }
                catch (System.Exception)
                {
                }
                if (metaThis != null)
                {
                    AlarmClassObject thisAlarmClassObject = metaThis.Object as AlarmClassObject;
                    // An InternalID of 0 means no ID has been assigned yet, so an object that
                    // already carries an ID keeps it. Only objects with a parent get an ID, and
                    // that parent is expected to be an AlarmConfigurationObject, which is checked
                    // only by a debug assertion.
                    if (thisAlarmClassObject != null && thisAlarmClassObject.InternalID == 0)
                    {
                        // find AlarmConfigurationObject (only children with existing parent object)
                        if (Guid.Empty.Equals(meta.ParentObjectGuid) == false)
                        {
                            IMetaObject metaTargetParent = SystemInstances.ObjectMgr.GetObjectToRead(meta.ProjectHandle, meta.ParentObjectGuid);
                            AlarmConfigurationObject alarmConfigurationObj = metaTargetParent.Object as AlarmConfigurationObject;
                            Debug.Assert(null != alarmConfigurationObj, "Class AlarmClassObject needs an instance of AlarmConfigurationObject as parent object");

                            // set UniqueID
                            IUniqueIdGenerator idGenerator = alarmConfigurationObj.GetChildElementUniqueIdGenerator();
                            // IDs come from the parent configuration's generator, so they are
                            // unique among that configuration's children.
                            thisAlarmClassObject._uiID = (UInt32)idGenerator.GetNext(true);
                        }
                    }

                    // The object is written back in every case once it was obtained for
                    // modification, whether or not an ID was assigned.
                    SystemInstances.ObjectMgr.SetObject(metaThis, true, null);
                }
            }
        }

        #region IAlarmClassObject and IAlarmClassTemplateObject Interface *************************************

        /// <summary>
        /// The namespace is constant and constituted in the specialized class
        /// </summary>
        public abstract Guid Namespace { get; }

        /// <summary>
        /// Returns the unique ID 
        /// </summary>
        public UInt32 InternalID => _uiID;

        /// <summary>
        /// gets/sets the priority of the alarm classe
        /// </summary>
        public byte Priority
        {
            get
            {
                return _byPriority;
            }
            set 
            {
                _byPriority = value;
            }
        }
        /// <summary>
        /// gets/sets the AcknowledgeMethod
        /// </summary>
        public AcknowledgeMethod AcknowledgeMethod
        {
            get
            {
                return _acknowledgeMethod;
            }
            set 
            { 
                _acknowledgeMethod = value;
            }
        }
        /// <summary>
        /// gets/sets whether an acknowledgement is necessary
        /// </summary>
        public bool AcknowledgeSeparately
        {
            get
            {
                return _bAcknowledgeSeparately;
            }
            set
            {
                _bAcknowledgeSeparately = value;
            }
        }

  
        /// <summary>
        /// gets/sets whether an archiving of the alarm condition is done every time
        /// </summary>
        public bool Archiving
        {
            get
            {
                return _bArchiving;
            }
            set
            {
                _bArchiving = value;
            }
        }

        /// <summary>
        /// The notification action lists
        /// </summary>
        public IAlarmNotificationAction[] NotificationActions
        {
            get
            {
                // Returns a new array on each call. Reordering or replacing entries in it does not
                // change the stored list, but the elements are the same action instances.
                IAlarmNotificationAction[] actionArray = new IAlarmNotificationAction[_notificationActions.Count];
                for (int iIndex = 0; iIndex < _notificationActions.Count; ++iIndex)
                {
                    actionArray[iIndex] = (IAlarmNotificationAction)_notificationActions[iIndex];
                }

                return actionArray;
            }
        }


        /// <summary>
        /// Add an AlarmNotificationAction to NotificationActions
        /// </summary>
        public void AddNotificationAction(IAlarmNotificationAction alarmNotificationAction)
        {
            _notificationActions.Add(alarmNotificationAction);
        }


        /// <summary>
        /// Removes an AlarmNotificationAction from NotificationActions
        /// </summary>
        public void RemoveNotificationAction(IAlarmNotificationAction alarmNotificationAction)
        {
            _notificationActions.Remove(alarmNotificationAction);
        }

        /// <summary>
        /// Removes an AlarmNotificationAction from NotificationActions by specification of the index
        /// </summary>
        public void RemoveNotificationActionAt(int iIndex)
        {
            // Out-of-range indices are silently ignored.
            if (iIndex >= 0 && iIndex < _notificationActions.Count)
            {
                _notificationActions.RemoveAt(iIndex);
            }
        }


        /// <summary>
        /// Inserts an AlarmNotificationAction into NotificationActions by specification of the index
        /// If the index is _notificationActions.Count, the action will be simply added
        /// </summary>
        public void InsertNotificationActionAt(IAlarmNotificationAction alarmNotificationAction, int iIndex)
        {
            // An index equal to Count appends, and any other out-of-range index is ignored. For
            // example, with 3 actions, index 3 appends and index 4 does nothing.
            if (iIndex >= 0 && iIndex < _notificationActions.Count)
            {
                _notificationActions.Insert(iIndex, alarmNotificationAction);
            }
            else if (iIndex == _notificationActions.Count)
            {
                _notificationActions.Add(alarmNotificationAction);
            }
        }

        /// <summary>
        /// Retrieves the display options for the specified alarmState
        /// </summary>
        public IDisplayOptions GetDisplayOptions(AlarmState alarmState)
        {
            // Returns null when no options are stored for the state.
            IDisplayOptions displayOptions = null;
            if (_htDisplayOptions.ContainsKey(alarmState))
            {
                displayOptions = (IDisplayOptions)_htDisplayOptions[alarmState];
            }
            return displayOptions;
        }


        /// <summary>
        /// Sets the display options for the sepcified alarmState 
        /// </summary>
        public void SetDisplayOptions(AlarmState alarmState, IDisplayOptions displayOptions)
        {
            // Removing first is needed because Hashtable.Add throws on an existing key, so this
            // call also replaces existing options.
            RemoveDisplayOptions(alarmState);
            _htDisplayOptions.Add(alarmState, displayOptions);
        }

        /// <summary>
        /// Remove the display options for the specified alarm state
        /// </summary>
        public void RemoveDisplayOptions(AlarmState alarmState)
        {
            if (_htDisplayOptions.ContainsKey(alarmState))
            {
                _htDisplayOptions.Remove(alarmState);
            }
        }

        #endregion

        /// <summary>
        /// Get all searchable text blocks of this child
        /// </summary>
        public SearchableTextBlock[] GetSearchableTextBlocks(long nPosition, int nLength)
        {
            // The position and length are ignored, so all blocks are always returned.
            return GetSearchableTextBlocks();
        }

        /// <summary>
        /// Get all searchable text blocks of this child
        /// </summary>
        public SearchableTextBlock[] GetSearchableTextBlocks()
        {
            List<SearchableTextBlock> lstTextBlocks = new List<SearchableTextBlock>();

            // Priority
            AddSearchableTextBlock(lstTextBlocks, _byPriority.ToString(), EditorPosition.LTConfigPriority);

            int iCol = 0;
            EditorPosition editorPos = default(EditorPosition);

            // NotificationActionList
            int actionCount = _notificationActions.Count;
            for (int iRow = 0; iRow < actionCount; iRow++)
            {
                IAlarmNotificationAction alarmNotificationAction = (IAlarmNotificationAction)_notificationActions[iRow];

                // Executable
                AlarmNotificationActionColumnLookup.Initialize(alarmNotificationAction.StateGraph.Transitions.Length);
                // The column index is read after Initialize with this action's transition count,
                // so column numbers can differ from row to row.
                iCol = AlarmNotificationActionColumnLookup.GetColumnIndex(AlarmNotificationActionProperty.Executable);
                // The position is computed before the null check, but it is only used when an
                // executable exists.
                editorPos = CodeGeneration.Utils.EditorPositionCalculator.CalculateEditorPosition(EmbeddedSubelement.NotificationActionList, iRow, (byte)iCol);
                if (alarmNotificationAction.Executable != null) // can be null, if type is undefined
                {
                    SearchableTextBlock[] searchTextBlocks = alarmNotificationAction.Executable.GetSearchableTextBlocks(editorPos, iRow);
                    if (searchTextBlocks != null && 0 < searchTextBlocks.Length)
                    {
                        lstTextBlocks.AddRange(searchTextBlocks);
                    }
                }

                // Deactivation
                if (string.IsNullOrEmpty(alarmNotificationAction.Deactivation) == false)
                {
                    // Empty deactivation texts produce no search block.
                    iCol = AlarmNotificationActionColumnLookup.GetColumnIndex(AlarmNotificationActionProperty.Deactivation);
                    editorPos = CodeGeneration.Utils.EditorPositionCalculator.CalculateEditorPosition(EmbeddedSubelement.NotificationActionList, iRow, (byte)iCol);
                    AddSearchableTextBlock(lstTextBlocks, alarmNotificationAction.Deactivation, editorPos);
                }
            }


            // DisplayOptions
            foreach (object alarmState in _htDisplayOptions.Keys)
            {
                // Keys that are not AlarmState values are skipped. The row identifier is the
                // state's integer value, which DetermineDisplayOptions casts back.
                if (alarmState is AlarmState)
                {
                    AlarmState castAlarmState = (AlarmState)alarmState;

                    IDisplayOptions displayOptions = (IDisplayOptions)_htDisplayOptions[alarmState];

                    if (displayOptions != null)
                    {
                        // BitmapID is the only searchable display option.
                        if (displayOptions.BitmapID != null)
                        {
                            iCol = DisplayOptionsColumnLookup.GetColumnIndex(DisplayOptionsProperty.BitmapID);
                            editorPos = CodeGeneration.Utils.EditorPositionCalculator.CalculateEditorPosition(EmbeddedSubelement.DisplayOptions, (int)castAlarmState, (byte)iCol);
                            AddSearchableTextBlock(lstTextBlocks, displayOptions.BitmapID, editorPos);
                        }
                    }
                }
            }

            return lstTextBlocks.ToArray();
        }

        /// <summary>
        /// Replace all occurences as defined by the search options in the searchable texts of this child
        /// Used for Find/Replace
        /// </summary>
        /// <remarks>
        /// No matter what the encapsulated texts are, for example simple alarm configuration texts or 
        /// code, the language identifiers shall be replaced correctly.
        /// </remarks>
        public void Replace(long nPosition, int nLength, string stReplacement)
        {
            Replace2(nPosition, nLength, stReplacement);
        }

        /// <summary>
        /// A child implementing the IUpdateableGuids interaface shall get the chance to update the GUIDs belonging to the memory.
        /// </summary>
        public virtual void UpdateGuids()
        {
            // Only notification actions implement IUpdateableGuids, so we may forward that call to them...
            IAlarmNotificationAction[] notificationActions = NotificationActions;
            if( notificationActions != null )
            {
                for( int iIndex = 0; iIndex < notificationActions.Length; ++iIndex )
                {
                    // Only actions implementing IUpdateableGuids are forwarded the call; others
                    // are skipped.
                    if (notificationActions[iIndex] is IUpdateableGuids)
                    {
                        ((IUpdateableGuids)notificationActions[iIndex]).UpdateGuids();
                    }
                }
            }
        }


        #region IAlarmConfigurationObject implementations

        #region GetContentString

        /// <summary>
        /// Returns the value of the element at the specified position, returns string.Empty
        /// if the position is not found.
        /// </summary>
        protected override string GetContentString(EditorPosition position)
        {
            // Priority is the only directly addressed position; every other position yields
            // string.Empty.
            if (EditorPosition.LTConfigPriority == position)
            {
                return _byPriority.ToString();
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the value of all elements mabrked by the absolute position specified, returns string.Empty
        /// if the position is not found.
        /// - subElement: declares which sub element in this class is addressed
        /// - iRowIdentifier
        ///        In case of an alarm notification action, the iRowIdentifier is the zero bassed 
        ///        row index in the action list. But in the end it defines, then usually a complete "line"
        ///        is marked. 
        ///        In case of the display options, the iRowIndentifier is the alarm state.
        /// - position is the editor position an is needed to specify which part of the returned content is required
        ///        For example: An Executable wants to know, which of the texts (ExecutableScript or AdditionalParameter)
        ///        is marked.
        /// </summary>
        protected override string GetContentString(EmbeddedSubelement subElement, int iRowIdentifier, byte byCol, EditorPosition position)
        {
            string stContent = string.Empty;
            IAlarmNotificationAction notificationAction = null;
            AlarmNotificationActionProperty NotificationActionProperty = 0;
            IDisplayOptions displayOptions;
            DisplayOptionsProperty DisplayOptionsProperty;
            int iRow;

            switch (subElement)
            {
                case EmbeddedSubelement.NotificationActionList:
                    // For a row out of range this returns Undefined and leaves notificationAction
                    // null. No case then matches, so the result is string.Empty.
                    NotificationActionProperty = DetermineAlarmNotificationAction(iRowIdentifier, byCol, out notificationAction);
                    switch (NotificationActionProperty)
                    {
                        case AlarmNotificationActionProperty.Deactivation:
                            stContent = notificationAction.Deactivation;
                            break;
                        case AlarmNotificationActionProperty.Executable:
                            stContent = notificationAction.Executable.GetContentString(position);
                            break;

                    }
                    break;

                case EmbeddedSubelement.DisplayOptions:
                    displayOptions = null;
                    DisplayOptionsProperty = DetermineDisplayOptions(iRowIdentifier, byCol, out displayOptions);
                    if (DisplayOptionsProperty == DisplayOptionsProperty.BitmapID 
                        && displayOptions.BitmapID != null)
                    {
                        stContent = displayOptions.BitmapID;
                    }
                    break;

                case EmbeddedSubelement.Parameter:
                    // For parameters, the notification action row is carried in position, while
                    // iRowIdentifier and byCol address the parameter inside the executable.
                    iRow = (int)position;
                    NotificationActionProperty = DetermineAlarmNotificationAction(iRow, 0, out notificationAction);
                    if (notificationAction != null && notificationAction.Executable != null)
                    {
                        // The position is recomputed relative to the Parameter subelement so the
                        // executable can locate the parameter text.
                        EditorPosition executablePosition = CodeGeneration.Utils.EditorPositionCalculator.CalculateEditorPosition(EmbeddedSubelement.Parameter, iRowIdentifier, byCol);
                        stContent = notificationAction.Executable.GetContentString(executablePosition);
                    }
                    break;

            }

            return stContent;
        }

        #endregion

        #region Replace

        /// <summary>
        /// Replaces the text at the specified positions. Does not refer to clipboard.
        /// The method returns a message which shall be handled by by the object manager.
        /// The pointer may be null: this means that no message shall be passed to the system.
        /// </summary>
        protected override IMessage Replace(long nPosition, EditorPosition position, short nPositionOffset, int nLength, string stReplacement)
        {
            // The edit is applied to the decimal text of the priority and parsed back. Example:
            // priority 12, replacing the "1" at offset 0 with "3" gives 32. Any result that is not
            // a number from 0 to 255 fails TryParse, keeps the old priority and returns an error
            // message.
            if (EditorPosition.LTConfigPriority == position)
            {
                string stContent = _byPriority.ToString();

                AlarmCommon.Replace(ref stContent, nPositionOffset, nLength, stReplacement);

                byte byReplaced = 0;
                if (byte.TryParse(stContent, out byReplaced))
                {
                    _byPriority = byReplaced;
                }
                else
                {
                    return new AlarmManagementMessage(Strings.NoReplacePriority_Error, _metaObject.ProjectHandle, _metaObject.ObjectGuid, nPosition, Severity.Error);
                }
            }

            // Null means there is nothing to report, including for positions other than priority.
            return null;
        }

        /// <summary>
        /// Replaces the text at the specified positions. Does not refer to clipboard.
        /// The method returns a message which shall be handled by by the object manager.
        /// The pointer may be null: this means that no message shall be passed to the system.
        /// </summary>
        protected override IMessage Replace(long nPosition, EmbeddedSubelement subElement, int iRowIdentifier, byte byCol, EditorPosition position, short nPositionOffset, int nLength, string stReplacement)
        {
            IMessage message = null;

            switch (subElement)
            {
                case EmbeddedSubelement.NotificationActionList:
                    IAlarmNotificationAction notificationAction = null;
                    AlarmNotificationActionProperty NotificationActionProperty = DetermineAlarmNotificationAction(iRowIdentifier, byCol, out notificationAction);
                    // The action itself performs the replacement for the resolved property.
                    if (notificationAction != null)
                    {
                        message = notificationAction.Replace(NotificationActionProperty, position, nPositionOffset, nLength, stReplacement);
                    }
                    break;

                case EmbeddedSubelement.DisplayOptions:
                    IDisplayOptions displayOptions = null;
                    DisplayOptionsProperty DisplayOptionsProperty = DetermineDisplayOptions(iRowIdentifier, byCol, out displayOptions);
                    // A BitmapID cannot be replaced. The value is left as it is and a warning, not
                    // an error, is returned.
                    if (DisplayOptionsProperty.BitmapID == DisplayOptionsProperty)
                    {
                        message = new AlarmManagementMessage(Strings.NoReplaceBitmapId_Error, _metaObject.ProjectHandle, _metaObject.ObjectGuid, nPosition, Severity.Warning);
                    }
                    break;

                case EmbeddedSubelement.Parameter:
                    // As in GetContentString, the action row comes from position and the parameter
                    // address from iRowIdentifier and byCol.
                    int iRow = (int)position;
                    IAlarmNotificationAction ParameterNotificationAction;
                    AlarmNotificationActionProperty ParameterNotificationActionProperty = DetermineAlarmNotificationAction(iRow, 0, out ParameterNotificationAction);
                    if (ParameterNotificationAction != null && ParameterNotificationAction.Executable != null)
                    {
                        EditorPosition executablePosition = CodeGeneration.Utils.EditorPositionCalculator.CalculateEditorPosition(EmbeddedSubelement.Parameter, iRowIdentifier, byCol);
                        // The property is fixed to Executable because parameters belong to the
                        // executable.
                        message = ParameterNotificationAction.Replace(AlarmNotificationActionProperty.Executable, executablePosition, nPositionOffset, nLength, stReplacement);
                    }
                    break;

            }
            return message;
        }

        #endregion

        private AlarmNotificationActionProperty DetermineAlarmNotificationAction(int iRowIdentifier, byte byCol, out IAlarmNotificationAction alarmNotificationAction)
        {
            alarmNotificationAction = null;

            // A row out of range yields Undefined with a null action.
            if (0 <= iRowIdentifier && iRowIdentifier < _notificationActions.Count)
            {
                alarmNotificationAction = (IAlarmNotificationAction)_notificationActions[iRowIdentifier];
                // The column lookup must be initialized with this action's transition count before
                // the column is mapped to a property.
                AlarmNotificationActionColumnLookup.Initialize(alarmNotificationAction.StateGraph.Transitions.Length);
                return AlarmNotificationActionColumnLookup.GetProperty(byCol);
            }

            return AlarmNotificationActionProperty.Undefined;
        }

        private DisplayOptionsProperty DetermineDisplayOptions(int iRowIdentifier, byte byCol, out IDisplayOptions displayOptions)
        {
            displayOptions = null;
            DisplayOptionsProperty DisplayOptionsProperty = 0;
            // The row identifier is the alarm state's numeric value. An unknown state yields
            // property 0 and null options.
            AlarmState alarmState = (AlarmState)iRowIdentifier; 
            if (_htDisplayOptions.ContainsKey(alarmState))
            {
                displayOptions = (IDisplayOptions)_htDisplayOptions[alarmState];
                DisplayOptionsProperty = DisplayOptionsColumnLookup.GetProperty(byCol);
            }
            return DisplayOptionsProperty;
        }

        #endregion

        #region AlarmClassObject operations

        /// <summary>
        /// This methos copies properties of source to target
        /// </summary>
        protected void Copy(AbstractAlarmClassObject source, AbstractAlarmClassObject target)
        {
            // Cloning first means the target receives the clone's action list and display option
            // table rather than the source's own collections. _uiID is not copied, so a copy
            // starts with ID 0 and gets an ID when it is added.
            AbstractAlarmClassObject sourceClone = (AlarmClassTemplateObject)source.Clone();

            target._byPriority = sourceClone._byPriority;
            target._bArchiving = sourceClone._bArchiving;
            target._acknowledgeMethod = sourceClone._acknowledgeMethod;
            target._bAcknowledgeSeparately = sourceClone._bAcknowledgeSeparately;
            target._notificationActions = sourceClone._notificationActions;
            target._htDisplayOptions = sourceClone._htDisplayOptions;
        }

        #endregion


        #region Serializable Data Members

        #region IAlarmClassObject serializable data members

        /// <summary>
        /// Unique ID
        /// </summary>
        [StorageVersion("3.4.4.0")]
        [DefaultSerialization("InternalID")]
        [DefaultDuplication(DuplicationMethod.Shallow)]
        protected UInt32 _uiID;
        /// <summary>
        /// see Priority
        /// </summary>
        [StorageVersion("3.4.3.0")]
        [DefaultDuplication(DuplicationMethod.Shallow)]        
        [DefaultSerialization("Priority")]
        protected byte _byPriority;
        /// <summary>
        /// see Archiving
        /// </summary>
        [DefaultSerialization("Archiving")]
        [StorageVersion("3.4.3.0")]
        [DefaultDuplication(DuplicationMethod.Shallow)]
        protected bool _bArchiving;
        /// <summary>
        /// see AcknowledgeMethod
        /// </summary>
        [DefaultSerialization("AcknowledgeMethod")]
        [StorageVersion("3.4.3.0")]
        [DefaultDuplication(DuplicationMethod.Shallow)]
        protected AcknowledgeMethod _acknowledgeMethod = AcknowledgeMethod.FirstToCome;
        /// <summary>
        /// see AcknowledgeSeparately
        /// </summary>
        [DefaultSerialization("AcknowledgeSeparately")]
        [StorageVersion("3.4.3.0")]
        [DefaultDuplication(DuplicationMethod.Shallow)]
        protected bool _bAcknowledgeSeparately;
        /// <summary>
        /// see NotificationActions
        /// </summary>
        [StorageVersion("3.4.3.0")]
        [DefaultDuplication(DuplicationMethod.Deep)]        
        [DefaultSerialization("NotificationActions")]
        protected ArrayList _notificationActions = new ArrayList();
        /// <summary>
        /// see DisplayOptions
        /// </summary>
        [DefaultSerialization("DisplayOptions")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        [StorageVersion("3.4.3.0")]
        protected Hashtable _htDisplayOptions = new Hashtable();

        #endregion

        #endregion
    }
}
