/*
 * Records a change of an alarm class's archiving flag as an undoable action; Undo and Redo write
 * the flag to the object being edited, notify the editor listener and return the class details tab
 * page position.
 */
using System;

using PELTELOR.ElreVia.AlarmConfigurationObjects;

using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.TableModels;

using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.Actions
{
    internal sealed class ChangeArchiveFlagAction : AbstractAction, IUndoableAction
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        internal ChangeArchiveFlagAction(bool bNewFlag, IAlarmClassObjectModel alarmClassObjectModel, IAlarmClassObjectEditorModelListener alarmClassObjectEditorModelListener) : base(alarmClassObjectModel, alarmClassObjectEditorModelListener)
        {
            _bNewFlag = bNewFlag;
        }
        #region IUndoableAction Members

        public string Description
        {
            get
            {
                return string.Format(Strings.ChangeArchiveFlagAction_Description, _bNewFlag);
            }
        }

        public Object Undo()
        {
            // Undo derives the earlier value as the negation of the new flag rather than reading a
            // stored one, so it matches the prior state only if the action was created for a real
            // toggle.
            _alarmClassObjectModel.AlarmClassObjectToModify.Archiving = !_bNewFlag;
            _alarmClassObjectEditorModelListener.ArchivingChanged(!_bNewFlag);

            return EditorPosition.AlarmClassDetailsTabPage;
        }

        public Object Redo()
        {
            _alarmClassObjectModel.AlarmClassObjectToModify.Archiving = _bNewFlag;
            _alarmClassObjectEditorModelListener.ArchivingChanged(_bNewFlag);

            return EditorPosition.AlarmClassDetailsTabPage;
        }

        #endregion

        #region Member Attributes

       	// Input attributes
		private bool _bNewFlag = false;

        #endregion
    }
}
