/*
 * Base for actions that edit a row of the alarm notification tree table. It keeps the node, row
 * and column, and starts with undo/redo disabled. It computes once the editor position that
 * subclass Undo and Redo return.
 */
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.TableModels;
using static PELTELOR.ElreVia.AlarmConfigurationEditors.Common.Utils;
using PELTELOR.ElreVia.AlarmConfigurationObjects;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.Actions.Notifiable
{

    internal abstract class AbstractAlarmNotificationTreeTableNodeAction : AbstractAction
    {

        #region Methods

        protected AbstractAlarmNotificationTreeTableNodeAction(AlarmNotificationTreeTableNode node,
            int iRow,
            int iCol,
            object value,
            IAlarmClassObjectModel alarmClassObjectModel,
            IAlarmClassObjectEditorModelListener alarmClassObjectEditorModelListener)
            : base(alarmClassObjectModel, alarmClassObjectEditorModelListener)
        {
            _node = node;
            _iRow = iRow;
            _iCol = iCol;
            _bUndoRedoPossible = false;
            // Built from the alarm notification subelement, the row and the column cast to a byte.
            _editorPosition = EditorPositionCalculator.CalculateEditorPosition(
                EmbeddedSubelement.ALARM_NOTIFICATION, iRow, (byte)iCol);
        }

        #endregion

        #region Fields

        protected AlarmNotificationTreeTableNode _node;
        protected int _iRow;
        protected int _iCol;

        /// <summary>
        /// Left false here. Subclasses that read it set it to true once they accept the edited
        /// value.
        /// </summary>
        protected bool _bUndoRedoPossible;

        // Editor position to select after undo or redo.
        protected EditorPosition _editorPosition;

        #endregion

    }

}
