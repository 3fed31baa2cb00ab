/*
 * Records one change of the count-records file limit as an undoable step that holds the old and
 * new count. Undo and Redo both go through SetCountRecords, which writes the value into the
 * storage object's limit, notifies the editor listener, and returns the CountRecordsValue editor
 * position. The inherited Merge returns false, so each change stays its own undo step.
 */
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.RuntimeStorage;
using System;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.DatabaseFileAlarmStorage.Actions
{
    /// <summary>
    /// action class for changing the count records within IDatabaseFileRuntimeStorage
    /// </summary>
    internal sealed class ChangeCountRecordsAction : AbstractAction, IUndoableAction
    {
        #region internal attributes

        private ulong _ulOldCountRecords;

        private ulong _ulNewCountRecords;

        #endregion
        #region constructors

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="ulOldCountRecords"></param>
        /// <param name="ulNewCountRecords"></param>
        /// <param name="databaseFileAlarmStorageObjectModel">the objects to be modified</param>
        /// <param name="databaseFileAlarmStorageObjectEditorModelListener">the editor to be updated</param>
        internal ChangeCountRecordsAction(ulong ulOldCountRecords, ulong ulNewCountRecords, IDatabaseFileAlarmStorageObjectModel databaseFileAlarmStorageObjectModel, IDatabaseFileAlarmStorageObjectEditorModelListener databaseFileAlarmStorageObjectEditorModelListener)
            : base(databaseFileAlarmStorageObjectModel, databaseFileAlarmStorageObjectEditorModelListener)
        {
            _ulOldCountRecords = ulOldCountRecords;
            _ulNewCountRecords = ulNewCountRecords;
        }

        #endregion 
        #region IUndoableAction Members

        public string Description
        {
            get 
            {
                // Formats the localized description with the old value as argument 0 and the new
                // value as argument 1, for example 1000 and 5000.
                return String.Format(Strings.ChangeCountRecordsAction_Description, _ulOldCountRecords, _ulNewCountRecords);
            }
        }

        public object Undo()
        {            
            return SetCountRecords(_ulOldCountRecords);
        }

        public object Redo()
        {
            return SetCountRecords(_ulNewCountRecords); 
        }

        #endregion


        #region private methods

        private EditorPosition SetCountRecords(ulong ulCountRecords)
        {
            // The object to modify must be an IDatabaseFileRuntimeStorage whose FileLimit is an
            // ICountRecordsLimit. A failed direct cast throws InvalidCastException. A limit of
            // another kind makes the as-cast yield null, so the next line throws
            // NullReferenceException.
            ICountRecordsLimit cml = ((IDatabaseFileRuntimeStorage)_databaseFileAlarmStorageObjectModel.DatabaseFileAlarmStorageObjectToModify).FileLimit as ICountRecordsLimit;
            cml.CountRecords = ulCountRecords;

            _databaseFileAlarmStorageObjectEditorModelListener.CountRecordsChanged(ulCountRecords);

            // This position becomes the result of both Undo and Redo, naming the editor field the
            // change concerns.
            return EditorPosition.CountRecordsValue;
        }

        #endregion

    }
}
