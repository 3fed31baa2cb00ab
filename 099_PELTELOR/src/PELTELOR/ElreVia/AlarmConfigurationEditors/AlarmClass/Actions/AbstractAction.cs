/*
 * Base for the alarm class editor's undoable actions. It holds the object model and the editor
 * listener that subclasses read and write through, and it declines to merge with any other action.
 */
namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.Actions
{
    internal abstract class AbstractAction
    {
        #region Methods

        protected AbstractAction(IAlarmClassObjectModel alarmClassObjectModel, IAlarmClassObjectEditorModelListener alarmClassObjectEditorModelListener)
        {
            _alarmClassObjectModel = alarmClassObjectModel;
            _alarmClassObjectEditorModelListener = alarmClassObjectEditorModelListener;
        }

        #endregion

        #region IUndoableAction Members

        /// <summary>
        /// Subclasses that declare IUndoableAction get their Merge from here. It returns false for
        /// every action passed in, so each action stays a separate step.
        /// </summary>
        public bool Merge(Core.Objects.IUndoableAction action)
        {
            return false;
        }

        #endregion

        #region Fields

        protected IAlarmClassObjectModel _alarmClassObjectModel;

        protected IAlarmClassObjectEditorModelListener _alarmClassObjectEditorModelListener;

        #endregion

    }

}
