using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.TableModels;
using static PELTELOR.ElreVia.AlarmConfigurationEditors.Common.Utils;
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.Actions.Alarm
{
    /// <summary>
    /// The abstract base class for alarm tree table node actions.
    /// </summary>
    internal abstract class AbstractAlarmTreeTableNodeAction : AbstractAction
    {
        /// <summary>
        /// The related node.
        /// </summary>
        protected AlarmTreeTableNode _node;

        /// <summary>
        /// The related column.
        /// </summary>
        private int _iCol;

        /// <summary>
        /// Undo and redo should only be possible if certain states 
        /// regarding to the known rows and columns are matching.
        /// </summary>
        protected bool _bUndoRedoPossible;

        /// <summary>
        /// The editor position.
        /// </summary>
        private EditorPosition _editorPosition;

        /// <summary>
        /// Initializes a new instance of this class.
        /// </summary>
        /// <param name="node">The related node.</param>
        /// <param name="iCol">The related column.</param>
        /// <param name="alarmGroupObjectModel">The model of the AlarmGroupObject.</param>
        /// <param name="alarmGroupObjectEditorModelListener">The listener of the editor model.</param>
        protected AbstractAlarmTreeTableNodeAction(AlarmTreeTableNode node, int iCol, IAlarmGroupObjectModel alarmGroupObjectModel, IAlarmGroupObjectEditorModelListener alarmGroupObjectEditorModelListener)
            : base(alarmGroupObjectModel, alarmGroupObjectEditorModelListener)
        {
            _node = node;
            _iCol = iCol;
            // Subclasses set this to true only once they hold enough state to reverse themselves.
            // Until then, Undo and Redo change nothing.
            _bUndoRedoPossible = false;
            _editorPosition = 0;
        }

        /// <summary>
        /// Gets or sets the editor position.
        /// </summary>
        protected EditorPosition EditorPosition
        {
            get
            {
                // 0 means no explicit position was set, so one is computed from the alarm and the
                // column.
                if (0 != _editorPosition)
                {
                    return _editorPosition;
                }
                int iHashCode = 0;
                if (_node.Alarm != null)
                {
                    // A node without an alarm uses hash 0.
                    iHashCode = _node.Alarm.ID.GetHashCode();
                }
                // The column is cast to byte and wraps above 255, so column 300 would give 44.
                return EditorPositionCalculator.CalculateEditorPosition(EmbeddedSubelement.ALARM, iHashCode, (byte)_iCol);
            }
            set
            {
                _editorPosition = value;
            }
        }
    }
}
