/*
 * Base for actions that edit one cell of the display options tree table. The constructor records
 * the node, the cell coordinates and the node's alarm state. It also computes once the editor
 * position that Undo and Redo return. Undo/redo starts disabled, and a subclass enables it once it
 * accepts the new value. Two properties give the display options to change on each side: the copy
 * held by the table node, and the one stored in the alarm class object for the recorded state.
 * Each property creates and attaches a fresh instance when none exists yet.
 */
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.TableModels;
using PELTELOR.ElreVia.AlarmConfigurationEditors.Common;
using static PELTELOR.ElreVia.AlarmConfigurationEditors.Common.Utils;
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.Actions.DisplayOptions
{

    internal abstract class AbstractDisplayOptionsTreeTableNodeAction : AbstractAction
    {
        #region Methods

        protected AbstractDisplayOptionsTreeTableNodeAction(DisplayOptionsTreeTableNode node,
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
            // Captured once. DisplayOptionsToStore looks up the stored options by this state on
            // every access.
            _state = node.State;
            _bUndoRedoPossible = false;
            // The column is cast to a byte for the calculator. Every later Undo and Redo returns
            // this same position.
            _editorPosition = EditorPositionCalculator.CalculateEditorPosition(
                EmbeddedSubelement.DISPLAY_OPTIONS, iRow, (byte)iCol);
        }

        /// <summary>
        /// Reading this can modify the alarm class object. When no options exist for _state, a new
        /// instance is created and set on the object before it is returned.
        /// </summary>
        protected IDisplayOptions DisplayOptionsToStore
        {
            get
            {
                IDisplayOptions displayOptions = _alarmClassObjectModel.AlarmClassObjectToModify.GetDisplayOptions(_state);
                if (null == displayOptions)
                {
                    displayOptions = (IDisplayOptions)ComponentManager.Singleton.CreateInstance(Guids.DISPLAY_OPTIONS);
                    _alarmClassObjectModel.AlarmClassObjectToModify.SetDisplayOptions(_state, displayOptions);
                }
                return displayOptions;
            }
        }

        /// <summary>
        /// Same lazy creation for the node's own copy. After a read, the node always has display
        /// options.
        /// </summary>
        protected IDisplayOptions DisplayOptionsInNode
        {
            get
            {
                IDisplayOptions displayOptions = _node.DisplayOptions;
                if (null == displayOptions)
                {
                    displayOptions = (IDisplayOptions)ComponentManager.Singleton.CreateInstance(Guids.DISPLAY_OPTIONS);
                    _node.DisplayOptions = displayOptions;
                }
                return displayOptions;
            }
        }

        #endregion

        #region Fields

        protected DisplayOptionsTreeTableNode _node;
        protected int _iRow;
        protected int _iCol;

        protected AlarmState _state;

        /// <summary>
        /// Subclass Undo and Redo apply a value only while this is true. Otherwise they just return
        /// _editorPosition.
        /// </summary>
        protected bool _bUndoRedoPossible;

        // Editor position to select after undo or redo.
        protected EditorPosition _editorPosition;

        #endregion

    }

}
