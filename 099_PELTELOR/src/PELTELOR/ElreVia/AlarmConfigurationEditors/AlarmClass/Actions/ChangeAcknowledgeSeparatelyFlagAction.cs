/*
 * Records a change of an alarm class's acknowledge-separately flag as an undoable action; Undo and
 * Redo each write the flag to the object being edited, tell the editor listener, and return the
 * same editor position.
 */
using System;

using PELTELOR.ElreVia.AlarmConfigurationObjects;

using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.TableModels;

using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.Actions
{
    internal sealed class ChangeAcknowledgeSeparatelyFlagAction : AbstractAction, IUndoableAction
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        internal ChangeAcknowledgeSeparatelyFlagAction(bool bNewFlag, IAlarmClassObjectModel alarmClassObjectModel, IAlarmClassObjectEditorModelListener alarmClassObjectEditorModelListener) : base(alarmClassObjectModel, alarmClassObjectEditorModelListener)
        {
            _bNewFlag = bNewFlag;
        }
        #region IUndoableAction Members

        public string Description
        {
            get
            {
                // The description shows only the new flag value.
                return string.Format(Strings.ChangeAcknowledgeSeparatelyAction_Description, _bNewFlag);
            }
        }

        public Object Undo()
        {
            // No previous value is stored: undo writes the negation of the new flag, which
            // restores the prior state only when the action was built for an actual change of the
            // flag.
            _alarmClassObjectModel.AlarmClassObjectToModify.AcknowledgeSeparately = !_bNewFlag;
            _alarmClassObjectEditorModelListener.AcknowledgeSeparatelyChanged(!_bNewFlag);

            return EditorPosition.AlarmClassDetailsAckSeparately;
        }

        public Object Redo()
        {
            _alarmClassObjectModel.AlarmClassObjectToModify.AcknowledgeSeparately = _bNewFlag;
            _alarmClassObjectEditorModelListener.AcknowledgeSeparatelyChanged(_bNewFlag);

            return EditorPosition.AlarmClassDetailsAckSeparately;
        }

        #endregion

        #region Member Attributes

       	// Input attributes
		private bool _bNewFlag = false;

        #endregion
    }
}
