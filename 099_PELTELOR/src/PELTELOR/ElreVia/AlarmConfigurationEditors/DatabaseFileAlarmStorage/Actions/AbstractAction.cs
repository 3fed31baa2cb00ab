using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.DatabaseFileAlarmStorage.Actions
{
    /// <summary>
    /// base class of concrete action types
    /// </summary>
    internal abstract class AbstractAction
    {
        #region protected attributes 

        /// <summary>
        /// reference to the alarm object model
        /// </summary>
        protected IDatabaseFileAlarmStorageObjectModel _databaseFileAlarmStorageObjectModel = null;

        /// <summary>
        /// reference to the EditorModelListener
        /// </summary>
        protected IDatabaseFileAlarmStorageObjectEditorModelListener _databaseFileAlarmStorageObjectEditorModelListener = null;

        #endregion
        #region constructors 

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="databaseFileAlarmStorageObjectModel"></param>
        /// <param name="databaseFileAlarmStorageObjectEditorModelListener"></param>
        protected AbstractAction(IDatabaseFileAlarmStorageObjectModel databaseFileAlarmStorageObjectModel, IDatabaseFileAlarmStorageObjectEditorModelListener databaseFileAlarmStorageObjectEditorModelListener)
        {
            // Both references are stored without a null check. Concrete actions dereference them
            // only in Undo and Redo, so a null argument fails there rather than here.
            _databaseFileAlarmStorageObjectModel = databaseFileAlarmStorageObjectModel;
            _databaseFileAlarmStorageObjectEditorModelListener = databaseFileAlarmStorageObjectEditorModelListener;
        }
        #endregion
        #region IUndoableAction Members

        /// <summary>
        /// no, we can't merge than action
        /// </summary>
        /// <param name="action"></param>
        /// <returns></returns>
        public bool Merge(IUndoableAction action)
        {
            // Never merges, so every change stays its own undo step, even consecutive edits of the
            // same value. This class does not implement IUndoableAction itself; subclasses that
            // declare it get Merge from here.
            return false;
        }

        #endregion
    }
}
