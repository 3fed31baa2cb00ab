/*
 * Undoable change of the value of one structure component assignment in the additional parameter
 * table. The constructor keeps the assignment's row and the row of the notification action it
 * belongs to. It reads the old value from the node and accepts only a string as the new one. Undo
 * and Redo write a value to the node's assignment and to the matching assignment in the stored
 * call notifiable, skipping whichever is missing. They then raise a change for the node.
 */
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.TableModels;
using static PELTELOR.ElreVia.AlarmConfigurationEditors.Common.Utils;
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.Actions.NotifiableDetails
{

    internal sealed class ChangeAdditionalParameterStructureTreeTableNodeAction : AbstractAction, IUndoableAction
    {
        #region Methods

        internal ChangeAdditionalParameterStructureTreeTableNodeAction(
            AdditionalParameterStructureTreeTableNode node,
            int iRow,
            int iRowCallNotifiable,
            object value,
            IAlarmClassObjectModel alarmClassObjectModel,
            IAlarmClassObjectEditorModelListener alarmClassObjectEditorModelListener)
            : base(alarmClassObjectModel, alarmClassObjectEditorModelListener)
        {
            _node = node;
            _iRow = iRow;
            _iRowCallNotifiable = iRowCallNotifiable;
            _bUndoRedoPossible = false;
            // The position always points at the RValue column of this row, whichever cell was
            // edited.
            _editorPosition = EditorPositionCalculator.CalculateEditorPosition(
                EmbeddedSubelement.ADDITIONAL_PARAMETER, iRow, (byte)AdditionalParameterStructureTableColumns.COLIDX_RVALUE);

            // The old value comes from the node's assignment, not the stored one.
            _stOldRValue = StructureComponentAssignmentInNode.RValue;
            // A null or non-string value leaves undo/redo disabled, and the action only returns
            // its position.
            if (null != value && value is string)
            {
                _stNewRValue = (string)value;
                _bUndoRedoPossible = true;
            }
        }

        /// <summary>
        /// Looks up the assignment at _iRow inside the action at _iRowCallNotifiable. Returns null
        /// if that executable is not a call notifiable, has no components, or has too few. For
        /// example, with 3 components, _iRow 3 gives null.
        /// </summary>
        private IStructureComponentAssignment StructureComponentAssignmentToStore
        {
            get
            {
                IStructureComponentAssignment structureComponentAssignment = null;
                ICallNotifiable callNotifiable = _alarmClassObjectModel.AlarmClassObjectToModify.NotificationActions[_iRowCallNotifiable].Executable as ICallNotifiable;
                if (null != callNotifiable)
                {
                    IStructureComponentAssignment[] structureComponents = callNotifiable.StructureComponents;
                    if (null != structureComponents && _iRow < structureComponents.Length)
                    {
                        structureComponentAssignment = structureComponents[_iRow];
                    }
                }
                return structureComponentAssignment;
            }
        }

        private IStructureComponentAssignment StructureComponentAssignmentInNode
        {
            get
            {
                return _node.StructureComponentAssignment;
            }
        }

        #endregion

        #region IUndoableAction Members

        public string Description
        {
            get
            {
                return string.Format(Strings.ChangeAdditionalParameterStructureComponentsAssignmentAction_Description, _stOldRValue, _stNewRValue);
            }
        }

        public object Undo()
        {
            return SetRValue(_stOldRValue);
        }

        public object Redo()
        {
            return SetRValue(_stNewRValue);
        }

        /// <summary>
        /// Each side is written only when present, so the node can be updated even when the stored
        /// assignment is missing.
        /// </summary>
        private EditorPosition SetRValue(string stRValue)
        {
            if (_bUndoRedoPossible)
            {
                IStructureComponentAssignment structureComponentAssignment = StructureComponentAssignmentInNode;
                IStructureComponentAssignment structureComponentAssignmentToStore = StructureComponentAssignmentToStore;
                if (null != structureComponentAssignment)
                { structureComponentAssignment.RValue = stRValue; }
                
                if (null != structureComponentAssignmentToStore)
                { structureComponentAssignmentToStore.RValue = stRValue; }

                // Raised whenever undo/redo is enabled, even if neither assignment was found.
                _alarmClassObjectModel.AdditionalParameterStructureTreeTableModel.RaiseChanged(_node);
            }
            return _editorPosition;
        }

        #endregion

        #region Fields

        private AdditionalParameterStructureTreeTableNode _node;
        private int _iRow;
        /// <summary>
        /// Row of the call notifiable in NotificationActions, as opposed to _iRow, which is the
        /// component index inside it.
        /// </summary>
        private int _iRowCallNotifiable;

        private string _stOldRValue;
        private string _stNewRValue;
        private bool _bUndoRedoPossible;

        // Editor position to select after undo or redo.
        private EditorPosition _editorPosition;

        #endregion

    }
	
}
