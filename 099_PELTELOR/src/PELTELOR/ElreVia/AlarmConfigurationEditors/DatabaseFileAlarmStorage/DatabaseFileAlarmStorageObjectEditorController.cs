/*
 * Connects an alarm storage editor view to the database-file storage object it edits. The view
 * reports each edited field through one of the *Changed methods. Each method first checks
 * CanApplyChange, then compares the new value with the value on the active object. If nothing can
 * be modified, it pushes the stored value back to the view; otherwise it wraps the old and new
 * values in an undoable action and runs it through the base class. LoadObjectForEditing fills the
 * view from the active object. Undo and redo events, subscribed in the constructor and
 * unsubscribed on disposal or finalization, move the view's focus.
 */
namespace PELTELOR.ElreVia.AlarmConfigurationEditors.DatabaseFileAlarmStorage
{
	using System;
	using System.Diagnostics;

	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Objects;

	using PELTELOR.ElreVia.AlarmConfigurationObjects;
	using PELTELOR.ElreVia.RuntimeStorage;
	using PELTELOR.ElreVia.AlarmConfigurationEditors.Common;

    /// <summary>
    /// Acts both as the view's listener and as the model that every created action receives as
    /// "this", so actions can reach DatabaseFileAlarmStorageObjectToModify.
    /// </summary>
    sealed class DatabaseFileAlarmStorageObjectEditorController : AlarmObjectEditorController, IDatabaseFileAlarmStorageObjectEditorViewListener, IDatabaseFileAlarmStorageObjectModel
	{
        /// <summary>
        /// The same listener instance handed to the base constructor; it receives stored values,
        /// the unit list and focus requests, and is passed into every action.
        /// </summary>
        private IDatabaseFileAlarmStorageObjectEditorModelListener _databaseFileAlarmStorageObjectEditorModelListener = null;
        /// <summary>
        /// Makes UnregisterEventHandler run its body at most once, because both
        /// PresentationLayerDisposed and the finalizer call it.
        /// </summary>
        private Boolean _bEventHandlerRegistered = false;

        /// <summary>
        /// Creates new instance of <see cref="DatabaseFileAlarmStorageObjectEditorController"/>
        /// </summary>
        /// <param name="databaseFileAlarmStorageObjectEditorModelListener">Presentation layer of the editor</param>
        internal DatabaseFileAlarmStorageObjectEditorController(IDatabaseFileAlarmStorageObjectEditorModelListener databaseFileAlarmStorageObjectEditorModelListener)
            : base(databaseFileAlarmStorageObjectEditorModelListener)
		{
            _databaseFileAlarmStorageObjectEditorModelListener = databaseFileAlarmStorageObjectEditorModelListener;
			// register event handler which is Called when action is redone or undone
			_undoMgr.ActionRedone += new UndoEventHandler(OnActionUndoneOrRedone);
			_undoMgr.ActionUndone += new UndoEventHandler(OnActionUndoneOrRedone);
            // Set only after both subscriptions succeed, so a later unregister removes exactly
            // what was added.
            _bEventHandlerRegistered = true;
        }

        /// <summary>
        /// Destructor of <see cref="DatabaseFileAlarmStorageObjectEditorController" />
        /// You cannot be sure the finalizer is called because of a memory leak
        /// so unregister event handler in PresentationLayerDipsosed().
        /// </summary>
        ~DatabaseFileAlarmStorageObjectEditorController()
        {
            UnregisterEventHandler();
        }

		/// <summary>
        /// Unregister event handlers
		/// </summary>
		private void UnregisterEventHandler()
		{
            if (_bEventHandlerRegistered)
            {
                // Removing a freshly created delegate works because delegate removal matches on
                // target and method, not on the delegate instance.
                _undoMgr.ActionRedone -= new UndoEventHandler(OnActionUndoneOrRedone);
                _undoMgr.ActionUndone -= new UndoEventHandler(OnActionUndoneOrRedone);
                _bEventHandlerRegistered = false;
            }
		}

        /// <summary>
        /// False while _bDuringReload is set or when the active object is null; every change
        /// handler below then returns without touching the object or the view.
        /// </summary>
        private bool CanApplyChange
        {
            get
            {
                if (!_bDuringReload)
                {
                    if (null == this.DatabaseFileAlarmStorageObjectToRead)
                        return false;
                    else
                        return true;
                }
                else
                    return false;
            }
        }		
        /// <summary>
        /// To be called when the subdirectorie has changed
        /// </summary>
        public void SubDirectoryChanged(String stSubDirectory)
		{
            // When this guard fails, the view keeps whatever the user entered, because no stored
            // value is pushed back.
            if (this.CanApplyChange)
            {
                IDatabaseFileAlarmStorageObject databaseFileAlarmStorageObject = this.DatabaseFileAlarmStorageObjectToRead;
                // stSubDirectory must be non-null, since Equals is called on it; the comparison is
                // ordinal and case-sensitive, so "Alarms" versus "alarms" counts as a change.
                if(false == stSubDirectory.Equals((databaseFileAlarmStorageObject as IDatabaseFileRuntimeStorage).SubDirectory))
                {
                    IDatabaseFileAlarmStorageObject databaseFileAlarmStorageObjectToModify = this.DatabaseFileAlarmStorageObjectToModify;
                    if(null == databaseFileAlarmStorageObjectToModify)
                    {
                        // No modifiable object, so the view is reset to the stored value: for
                        // example, stored "Alarms" and typed "Logs" sends "Alarms" back to the
                        // view.
                        _databaseFileAlarmStorageObjectEditorModelListener.SubDirectoryChanged((databaseFileAlarmStorageObject as IDatabaseFileRuntimeStorage).SubDirectory);
                    }
                    else
                    {
                        // The action gets the old value read from the active object and the new
                        // value from the view; ExecuteUndoableAction in the base class runs it.
                        IUndoableAction action = new PELTELOR.ElreVia.AlarmConfigurationEditors.DatabaseFileAlarmStorage.Actions.ChangeSubDirectoryAction((databaseFileAlarmStorageObject as IDatabaseFileRuntimeStorage).SubDirectory, stSubDirectory, this, _databaseFileAlarmStorageObjectEditorModelListener);
                        ExecuteUndoableAction(action);
                    }
                }
            }
		}

        /// <summary>
        /// To be called when the limit has changed
        /// </summary>
        public void LimitChanged(FileLimit limit)
        {
            if (this.CanApplyChange)
            {
                IDatabaseFileAlarmStorageObject databaseFileAlarmStorageObject = this.DatabaseFileAlarmStorageObjectToRead;
                // Only the limit type is compared below, but the whole current limit object is
                // passed to the action as the old value.
                IFileLimit fileLimit = (databaseFileAlarmStorageObject as IDatabaseFileRuntimeStorage).FileLimit;
                if(limit != fileLimit.Type)
                {
                    IDatabaseFileAlarmStorageObject databaseFileAlarmStorageObjectToModify = this.DatabaseFileAlarmStorageObjectToModify;
                    if(null == databaseFileAlarmStorageObjectToModify)
                    {
                        // Reverts the view's limit selection to the stored type when the object
                        // cannot be modified.
                        _databaseFileAlarmStorageObjectEditorModelListener.LimitChanged(fileLimit.Type);
                    }
                    else
                    {
                        IUndoableAction action = new PELTELOR.ElreVia.AlarmConfigurationEditors.DatabaseFileAlarmStorage.Actions.ChangeLimitAction(fileLimit, limit, this, _databaseFileAlarmStorageObjectEditorModelListener);
                        ExecuteUndoableAction(action);
                    }
                }
            }
        }

        /// <summary>
        /// To be called when the circular buffer attribute has changed
        /// </summary>
        public void CircularBufferChanged(bool bCircularBuffer)
        {
            if (this.CanApplyChange)
            {
                IDatabaseFileAlarmStorageObject databaseFileAlarmStorageObject = this.DatabaseFileAlarmStorageObjectToRead;
                // The current flag is read once and used both for the revert and as the action's
                // old value.
                bool bCurrentCircularBuffer = (databaseFileAlarmStorageObject as IDatabaseFileRuntimeStorage).CircularBuffer;
                if (bCircularBuffer != bCurrentCircularBuffer)
                {
                    IDatabaseFileAlarmStorageObject databaseFileAlarmStorageObjectToModify = this.DatabaseFileAlarmStorageObjectToModify;
                    if (null == databaseFileAlarmStorageObjectToModify)
                    {
                        _databaseFileAlarmStorageObjectEditorModelListener.CircularBufferChanged(bCurrentCircularBuffer);
                    }
                    else
                    {
                        IUndoableAction action = new PELTELOR.ElreVia.AlarmConfigurationEditors.DatabaseFileAlarmStorage.Actions.ChangeCircularBufferAction(bCurrentCircularBuffer, bCircularBuffer, this, _databaseFileAlarmStorageObjectEditorModelListener);
                        ExecuteUndoableAction(action);
                    }
                }
            }
        }

        /// <summary>
        /// To be called when the count records attribute has changed
        /// </summary>
        public void CountRecordsChanged(ulong ulCountRecords)
        {
            if (this.CanApplyChange)
            {
                IDatabaseFileAlarmStorageObject databaseFileAlarmStorageObject = this.DatabaseFileAlarmStorageObjectToRead;
                // The cast yields null when the active limit is of another kind; the input is then
                // dropped without reverting the view. For example, under a storage size limit,
                // CountRecordsChanged(500) does nothing.
                ICountRecordsLimit countRecordsLimit = (databaseFileAlarmStorageObject as IDatabaseFileRuntimeStorage).FileLimit as ICountRecordsLimit;
                // Switching between different limits might have changed the current limit
                if (null != countRecordsLimit)
                {
                    ulong ulCurrentCountRecords = countRecordsLimit.CountRecords;
                    // Compared as raw ulong values; no range check is made here, so 0 is treated
                    // like any other count.
                    if (ulCountRecords != ulCurrentCountRecords)
                    {
                        IDatabaseFileAlarmStorageObject databaseFileAlarmStorageObjectToModify = this.DatabaseFileAlarmStorageObjectToModify;
                        if (null == databaseFileAlarmStorageObjectToModify)
                        {
                            // Reverts the view to the stored record count when no modifiable
                            // object exists.
                            _databaseFileAlarmStorageObjectEditorModelListener.CountRecordsChanged(ulCurrentCountRecords);
                        }
                        else
                        {
                            IUndoableAction action = new PELTELOR.ElreVia.AlarmConfigurationEditors.DatabaseFileAlarmStorage.Actions.ChangeCountRecordsAction(ulCurrentCountRecords, ulCountRecords, this, _databaseFileAlarmStorageObjectEditorModelListener);
                            ExecuteUndoableAction(action);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// To be called when the storage size has changed
        /// </summary>
        public void StorageSizeChanged(ulong ulSize)
        {
            if (this.CanApplyChange)
            {
                IDatabaseFileAlarmStorageObject databaseFileAlarmStorageObject = this.DatabaseFileAlarmStorageObjectToRead;
                // Size and unit are separate attributes with separate actions; the size is
                // compared without regard to the unit, so 10 MB to 10 GB changes only the unit.
                IStorageSizeLimit storageSizeLimit = (databaseFileAlarmStorageObject as IDatabaseFileRuntimeStorage).FileLimit as IStorageSizeLimit;
                // Switching between different limits might have changed the current limit
                if (null != storageSizeLimit)
                {
                    ulong ulCurrentStorageSize = storageSizeLimit.Size;
                    if (ulSize != ulCurrentStorageSize)
                    {
                        IDatabaseFileAlarmStorageObject databaseFileAlarmStorageObjectToModify = this.DatabaseFileAlarmStorageObjectToModify;
                        if (null == databaseFileAlarmStorageObjectToModify)
                        {
                            _databaseFileAlarmStorageObjectEditorModelListener.StorageSizeChanged(ulCurrentStorageSize);
                        }
                        else
                        {
                            // Only the numeric size goes into this action; the unit stays as it
                            // is.
                            IUndoableAction action = new PELTELOR.ElreVia.AlarmConfigurationEditors.DatabaseFileAlarmStorage.Actions.ChangeStorageSizeAction(ulCurrentStorageSize, ulSize, this, _databaseFileAlarmStorageObjectEditorModelListener);
                            ExecuteUndoableAction(action);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// To be called when the storage size unit has changed
        /// </summary>
        public void StorageSizeUnitChanged(StorageSizeUnit unit)
        {
            if (this.CanApplyChange)
            {
                IDatabaseFileAlarmStorageObject databaseFileAlarmStorageObject = this.DatabaseFileAlarmStorageObjectToRead;
                // Same null rule as for size: the unit is ignored unless the active limit is a
                // storage size limit.
                IStorageSizeLimit storageSizeLimit = (databaseFileAlarmStorageObject as IDatabaseFileRuntimeStorage).FileLimit as IStorageSizeLimit;
                // Switching between different limits might have changed the current limit
                if (null != storageSizeLimit)
                {
                    StorageSizeUnit currentStorageSizeUnit = storageSizeLimit.Unit;
                    if (unit != currentStorageSizeUnit)
                    {
                        IDatabaseFileAlarmStorageObject databaseFileAlarmStorageObjectToModify = this.DatabaseFileAlarmStorageObjectToModify;
                        if (null == databaseFileAlarmStorageObjectToModify)
                        {
                            // Reverts the view's unit selection to the stored unit.
                            _databaseFileAlarmStorageObjectEditorModelListener.StorageSizeUnitChanged(currentStorageSizeUnit);
                        }
                        else
                        {
                            IUndoableAction action = new PELTELOR.ElreVia.AlarmConfigurationEditors.DatabaseFileAlarmStorage.Actions.ChangeStorageSizeUnitAction(currentStorageSizeUnit, unit, this, _databaseFileAlarmStorageObjectEditorModelListener);
                            ExecuteUndoableAction(action);
                        }
                    }
                }
            }
        }

        public override void PresentationLayerDisposed()
        {
            // The base cleanup runs first, then the undo manager subscriptions are removed so the
            // undo manager no longer references this controller.
            base.PresentationLayerDisposed();
            UnregisterEventHandler();
        }

        #region Object access
        /// <summary>
        /// Gets the <see cref="IDatabaseFileAlarmStorageObject"/> to read (= active object)
        /// </summary>
        private IDatabaseFileAlarmStorageObject DatabaseFileAlarmStorageObjectToRead
        {
            get
            {
                // Debug.Assert only checks in debug builds.
                IMetaObject metaObject = base.GetObjectToRead();
                Debug.Assert(null != metaObject);

                // A hard cast: an object that is not an IDatabaseFileAlarmStorageObject throws
                // InvalidCastException instead of returning null.
                return (IDatabaseFileAlarmStorageObject)metaObject.Object;
            }
        }
        #endregion //Access

        /// <summary>
        /// Load attributes of the active <see cref="IDatabaseFileAlarmStorageObject"/>
        /// in the presentation layer for editing in GUI.
        /// </summary>
        protected override void LoadObjectForEditing()
        {
            IDatabaseFileAlarmStorageObject databaseFileAlarmStorageObject = this.DatabaseFileAlarmStorageObjectToRead;

            String stSubDirectory = (databaseFileAlarmStorageObject as IDatabaseFileRuntimeStorage).SubDirectory;
            // A null subdirectory is not sent, so the view keeps its previous text.
            if (null != stSubDirectory)
            {
                _databaseFileAlarmStorageObjectEditorModelListener.SubDirectoryChanged(stSubDirectory);
            }

            {
                // Fill combobox for StorageSizeUnit
                Array storageSizeUnitValues = System.Enum.GetValues(typeof(StorageSizeUnit));
                // Copies the untyped array from Enum.GetValues into a typed array, keeping its
                // order, which is sorted by underlying value rather than by declaration order.
                PELTELOR.ElreVia.RuntimeStorage.StorageSizeUnit[] storageSizeUnits = new PELTELOR.ElreVia.RuntimeStorage.StorageSizeUnit[storageSizeUnitValues.Length];
                int i = 0;
                foreach (PELTELOR.ElreVia.RuntimeStorage.StorageSizeUnit value in storageSizeUnitValues)
                {
                    storageSizeUnits[i] = value;
                    i++;
                }
                // The unit list is sent before any unit value, so the value at the end of this
                // method can be selected from the list.
                _databaseFileAlarmStorageObjectEditorModelListener.SetStorageSizeUnits(storageSizeUnits);
            }
            IFileLimit fileLimit = (databaseFileAlarmStorageObject as IDatabaseFileRuntimeStorage).FileLimit;
            // The limit type is pushed before EnableComponents runs and before the limit-specific
            // values are sent.
            _databaseFileAlarmStorageObjectEditorModelListener.LimitChanged(fileLimit.Type);
            PELTELOR.ElreVia.AlarmConfigurationEditors.DatabaseFileAlarmStorage.Actions.ChangeLimitAction.EnableComponents(fileLimit.Type, _databaseFileAlarmStorageObjectEditorModelListener);
            _databaseFileAlarmStorageObjectEditorModelListener.CircularBufferChanged((databaseFileAlarmStorageObject as IDatabaseFileRuntimeStorage).CircularBuffer);
            // Only the values that belong to the active limit type are sent; for any other type,
            // nothing beyond the type and the circular buffer flag reaches the view.
            switch (fileLimit.Type)
            {
                case FileLimit.CountRecords:
                    ICountRecordsLimit countRecordsLimit = fileLimit as ICountRecordsLimit;
                    // If the type says CountRecords but the object does not implement
                    // ICountRecordsLimit, no count is sent.
                    if (null != countRecordsLimit)
                    {
                        _databaseFileAlarmStorageObjectEditorModelListener.CountRecordsChanged(countRecordsLimit.CountRecords);
                    }
                    break;
                case FileLimit.StorageSize:
                    IStorageSizeLimit storageSizeLimit = fileLimit as IStorageSizeLimit;
                    if (null != storageSizeLimit)
                    {
                        // Size is sent before unit; both come from the same limit object.
                        _databaseFileAlarmStorageObjectEditorModelListener.StorageSizeChanged(storageSizeLimit.Size);
                        _databaseFileAlarmStorageObjectEditorModelListener.StorageSizeUnitChanged(storageSizeLimit.Unit);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Called when an Undo- or Redo-Action was performed
        /// </summary>
		private void OnActionUndoneOrRedone(object sender, UndoEventArgs e)
		{
			// Only an EditorPosition result moves focus; a null result or any other type fails the
			// "is" test and is ignored.
			if (e.Result is EditorPosition)
			{
				EditorPosition position = (EditorPosition)e.Result;
				_databaseFileAlarmStorageObjectEditorModelListener.SetFocus(position);
			}
		}

		#region IDatabaseFileAlarmStorageObjectModel Members

		/// <summary>
		/// Returns null when nothing can be modified; each change handler above treats null as the
		/// signal to revert the view instead of creating an action.
		/// </summary>
		public PELTELOR.ElreVia.AlarmConfigurationObjects.IDatabaseFileAlarmStorageObject DatabaseFileAlarmStorageObjectToModify
		{
			get 
			{
				PELTELOR.ElreVia.AlarmConfigurationObjects.IDatabaseFileAlarmStorageObject databaseFileAlarmStorageObject = null;
				// The catch swallows every exception from GetObjectToModify and from the cast, so
				// a failure here looks the same as a read-only object.
				try
				{
					IMetaObject metaObject = base.GetObjectToModify();
					if(null != metaObject)
					{
						databaseFileAlarmStorageObject = (PELTELOR.ElreVia.AlarmConfigurationObjects.IDatabaseFileAlarmStorageObject)metaObject.Object;
					}
				}
				catch
				{
				}
				// Remains null unless both the lookup and the cast succeeded.
				return databaseFileAlarmStorageObject;
			}
		}

		#endregion
	}
}
