/*
 * Undoable edits of single values in an alarm's observation type, shown in the details column of
 * the alarm table. The generic base keeps the old and new value, and Undo and Redo both go through
 * Apply. Apply writes the value into the node's alarm with the subclass's SetValue. When the alarm
 * group being modified holds a different object for the same alarm ID, Apply writes that one too,
 * then raises a change for the node. Each subclass offers a static CreateAction that reads the
 * current value and returns null when IsChange finds nothing to change, so callers must expect
 * null.
 */
using System;
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.Actions.Alarm;
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.TableModels;
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.Actions.ObservationTypes
{
    /// <summary>
    /// Changes one value of the observation type of the selected alarm (the details of the alarm
    /// table): in the node's alarm and in the alarm of the alarm group to modify.
    /// </summary>
    internal abstract class AbstractObservationDetailAction<TObservation, TValue> : AbstractAlarmTreeTableNodeAction, IUndoableAction
        where TObservation : class
    {
        /// <summary>
        /// Captured once at creation; later edits to the observation do not change what Undo
        /// restores.
        /// </summary>
        private readonly TValue _oldValue;
        private readonly TValue _newValue;
        /// <summary>
        /// Filled by string.Format with the old value as argument 0 and the new one as argument 1.
        /// </summary>
        private readonly string _stDescriptionFormat;

        protected AbstractObservationDetailAction(AlarmTreeTableNode node, TValue oldValue, TValue newValue, string stDescriptionFormat,
            IAlarmGroupObjectModel alarmGroupObjectModel, IAlarmGroupObjectEditorModelListener alarmGroupObjectEditorModelListener)
            : base(node, AlarmTableColumns.COLIDX_DETAILS, alarmGroupObjectModel, alarmGroupObjectEditorModelListener)
        {
            _oldValue = oldValue;
            _newValue = newValue;
            _stDescriptionFormat = stDescriptionFormat;
        }

        /// <summary>Whether the action changes something: a selected alarm of the type, another value, an object to modify.</summary>
        protected static bool IsChange(TObservation observation, AlarmTreeTableNode node, TValue oldValue, TValue newValue, IAlarmGroupObjectModel alarmGroupObjectModel)
        {
            // The observation is checked first, so the later tests never run for a missing one.
            // object.Equals counts two nulls as equal, so clearing an already empty expression
            // makes no action. Likewise, old "x > 5" and new "x > 5" give none.
            return null != observation && null != node && null != node.Alarm && !Equals(oldValue, newValue)
                && null != alarmGroupObjectModel.AlarmGroupObjectToModify;
        }

        /// <summary>
        /// Writes the one property the subclass stands for; Apply may call it twice for a single
        /// Undo or Redo.
        /// </summary>
        protected abstract void SetValue(TObservation observation, TValue value);

        public string Description
        {
            get { return string.Format(_stDescriptionFormat, _oldValue, _newValue); }
        }

        public object Undo()
        {
            return Apply(_oldValue);
        }

        public object Redo()
        {
            return Apply(_newValue);
        }

        private EditorPosition Apply(TValue value)
        {
            // The node's alarm gets the value first, its observation type cast to the subclass's
            // observation interface.
            SetValue(_node.Alarm.ObservationType as TObservation, value);
            IAlarm alarm = _alarmGroupObjectModel.AlarmGroupObjectToModify.GetAlarm(_node.Alarm.ID);
            // The group's alarm is written only when it exists and is a different object from the
            // node's alarm. A missing alarm leaves only the node's alarm changed, and when both
            // are the same object the value is not written twice.
            if (alarm != null && !ReferenceEquals(alarm, _node.Alarm))
            {
                SetValue(alarm.ObservationType as TObservation, value);
            }
            // The tree table model is told the node changed after both writes, so it sees the
            // final value.
            _alarmGroupObjectModel.AlarmTreeTableModel.RaiseChanged(_node);
            // The position comes from the base class, which was given the details column.
            return EditorPosition;
        }
    }

    /// <summary>
    /// Sets the observed expression of an expression observation.
    /// </summary>
    internal sealed class ChangeObservedExpressionAction : AbstractObservationDetailAction<IExpressionObservation, string>
    {
        internal static IUndoableAction CreateAction(IExpressionObservation observation, AlarmTreeTableNode node, string stExpression,
            IAlarmGroupObjectModel alarmGroupObjectModel, IAlarmGroupObjectEditorModelListener alarmGroupObjectEditorModelListener)
        {
            // The old value is read only when there is an observation. With none it stays null,
            // and IsChange rejects the action anyway.
            string stOld = null != observation ? observation.Expression : null;
            return IsChange(observation, node, stOld, stExpression, alarmGroupObjectModel)
                ? new ChangeObservedExpressionAction(node, stOld, stExpression, alarmGroupObjectModel, alarmGroupObjectEditorModelListener) : null;
        }

        /// <summary>
        /// Private, so instances come only from CreateAction after IsChange has passed.
        /// </summary>
        private ChangeObservedExpressionAction(AlarmTreeTableNode node, string stOld, string stNew, IAlarmGroupObjectModel model, IAlarmGroupObjectEditorModelListener listener)
            : base(node, stOld, stNew, Strings.ChangeAlarmDetailsTreeTableNodeAction_Description, model, listener)
        {
        }

        protected override void SetValue(IExpressionObservation observation, string value)
        {
            observation.Expression = value;
        }
    }

    /// <summary>
    /// Sets the comparison operator of a single comparison observation; the new operator comes from
    /// an OperatorAdapter.
    /// </summary>
    internal sealed class ChangeSingleComparisonAction : AbstractObservationDetailAction<ISingleComparisonObservation, Operator>
    {
        internal static IUndoableAction CreateAction(ISingleComparisonObservation observation, AlarmTreeTableNode node, OperatorAdapter operatorAdapter,
            IAlarmGroupObjectModel alarmGroupObjectModel, IAlarmGroupObjectEditorModelListener alarmGroupObjectEditorModelListener)
        {
            // Both are checked here because the next line reads observation.Comparison and
            // operatorAdapter.Operator directly, unlike the string actions, which guard with a
            // conditional.
            if (null == observation || null == operatorAdapter)
                return null;
            // When the adapter's operator equals the current comparison, Equals holds and no
            // action is made.
            return IsChange(observation, node, observation.Comparison, operatorAdapter.Operator, alarmGroupObjectModel)
                ? new ChangeSingleComparisonAction(node, observation.Comparison, operatorAdapter.Operator, alarmGroupObjectModel, alarmGroupObjectEditorModelListener) : null;
        }

        private ChangeSingleComparisonAction(AlarmTreeTableNode node, Operator oldOperator, Operator newOperator, IAlarmGroupObjectModel model, IAlarmGroupObjectEditorModelListener listener)
            : base(node, oldOperator, newOperator, Strings.ChangeAlarmDetailsTreeTableNodeAction_Description, model, listener)
        {
        }

        protected override void SetValue(ISingleComparisonObservation observation, Operator value)
        {
            observation.Comparison = value;
        }
    }

    /// <summary>
    /// Works on the same observation interface as ChangeSingleComparisonAction but sets the
    /// expression compared against. It shares that action's description format.
    /// </summary>
    internal sealed class ChangeExpressionToCompareAction : AbstractObservationDetailAction<ISingleComparisonObservation, string>
    {
        internal static IUndoableAction CreateAction(ISingleComparisonObservation observation, AlarmTreeTableNode node, string stExpression,
            IAlarmGroupObjectModel alarmGroupObjectModel, IAlarmGroupObjectEditorModelListener alarmGroupObjectEditorModelListener)
        {
            string stOld = null != observation ? observation.ExpressionToCompare : null;
            return IsChange(observation, node, stOld, stExpression, alarmGroupObjectModel)
                ? new ChangeExpressionToCompareAction(node, stOld, stExpression, alarmGroupObjectModel, alarmGroupObjectEditorModelListener) : null;
        }

        private ChangeExpressionToCompareAction(AlarmTreeTableNode node, string stOld, string stNew, IAlarmGroupObjectModel model, IAlarmGroupObjectEditorModelListener listener)
            : base(node, stOld, stNew, Strings.ChangeAlarmDetailsTreeTableNodeAction_Description, model, listener)
        {
        }

        protected override void SetValue(ISingleComparisonObservation observation, string value)
        {
            observation.ExpressionToCompare = value;
        }
    }

    /// <summary>
    /// Works on any observation that supports hysteresis; the description uses its own format
    /// string.
    /// </summary>
    internal sealed class ChangeHysteresisAction : AbstractObservationDetailAction<IHysteresisSupportingObservation, string>
    {
        internal static IUndoableAction CreateAction(IHysteresisSupportingObservation observation, AlarmTreeTableNode node, string stHysteresis,
            IAlarmGroupObjectModel alarmGroupObjectModel, IAlarmGroupObjectEditorModelListener alarmGroupObjectEditorModelListener)
        {
            string stOld = null != observation ? observation.Hysteresis : null;
            return IsChange(observation, node, stOld, stHysteresis, alarmGroupObjectModel)
                ? new ChangeHysteresisAction(node, stOld, stHysteresis, alarmGroupObjectModel, alarmGroupObjectEditorModelListener) : null;
        }

        private ChangeHysteresisAction(AlarmTreeTableNode node, string stOld, string stNew, IAlarmGroupObjectModel model, IAlarmGroupObjectEditorModelListener listener)
            : base(node, stOld, stNew, Strings.ChangeHysteresis_Description, model, listener)
        {
        }

        protected override void SetValue(IHysteresisSupportingObservation observation, string value)
        {
            observation.Hysteresis = value;
        }
    }

    /// <summary>
    /// The four area actions below pair an operator and an expression for each bound, each with its
    /// own description format.
    /// </summary>
    internal sealed class ChangeLowerBoundComparisonAction : AbstractObservationDetailAction<IAreaObservation, Operator>
    {
        internal static IUndoableAction CreateAction(IAreaObservation observation, AlarmTreeTableNode node, OperatorAdapter operatorAdapter,
            IAlarmGroupObjectModel alarmGroupObjectModel, IAlarmGroupObjectEditorModelListener alarmGroupObjectEditorModelListener)
        {
            if (null == observation || null == operatorAdapter)
                return null;
            // Compares against the lower-bound operator only; the upper bound is left to
            // ChangeUpperBoundComparisonAction.
            return IsChange(observation, node, observation.ComparisonLowerBound, operatorAdapter.Operator, alarmGroupObjectModel)
                ? new ChangeLowerBoundComparisonAction(node, observation.ComparisonLowerBound, operatorAdapter.Operator, alarmGroupObjectModel, alarmGroupObjectEditorModelListener) : null;
        }

        private ChangeLowerBoundComparisonAction(AlarmTreeTableNode node, Operator oldOperator, Operator newOperator, IAlarmGroupObjectModel model, IAlarmGroupObjectEditorModelListener listener)
            : base(node, oldOperator, newOperator, Strings.ChangeLowerBoundComparison_Description, model, listener)
        {
        }

        protected override void SetValue(IAreaObservation observation, Operator value)
        {
            observation.ComparisonLowerBound = value;
        }
    }

    internal sealed class ChangeLowerBoundExpressionAction : AbstractObservationDetailAction<IAreaObservation, string>
    {
        internal static IUndoableAction CreateAction(IAreaObservation observation, AlarmTreeTableNode node, string stExpression,
            IAlarmGroupObjectModel alarmGroupObjectModel, IAlarmGroupObjectEditorModelListener alarmGroupObjectEditorModelListener)
        {
            // The lower-bound expression is read the same way as in the other string actions.
            string stOld = null != observation ? observation.LowerBound : null;
            return IsChange(observation, node, stOld, stExpression, alarmGroupObjectModel)
                ? new ChangeLowerBoundExpressionAction(node, stOld, stExpression, alarmGroupObjectModel, alarmGroupObjectEditorModelListener) : null;
        }

        private ChangeLowerBoundExpressionAction(AlarmTreeTableNode node, string stOld, string stNew, IAlarmGroupObjectModel model, IAlarmGroupObjectEditorModelListener listener)
            : base(node, stOld, stNew, Strings.ChangeLowerBoundExpression_Description, model, listener)
        {
        }

        protected override void SetValue(IAreaObservation observation, string value)
        {
            observation.LowerBound = value;
        }
    }

    internal sealed class ChangeUpperBoundComparisonAction : AbstractObservationDetailAction<IAreaObservation, Operator>
    {
        internal static IUndoableAction CreateAction(IAreaObservation observation, AlarmTreeTableNode node, OperatorAdapter operatorAdapter,
            IAlarmGroupObjectModel alarmGroupObjectModel, IAlarmGroupObjectEditorModelListener alarmGroupObjectEditorModelListener)
        {
            if (null == observation || null == operatorAdapter)
                return null;
            // Mirrors the lower-bound check, reading ComparisonUpperBound instead.
            return IsChange(observation, node, observation.ComparisonUpperBound, operatorAdapter.Operator, alarmGroupObjectModel)
                ? new ChangeUpperBoundComparisonAction(node, observation.ComparisonUpperBound, operatorAdapter.Operator, alarmGroupObjectModel, alarmGroupObjectEditorModelListener) : null;
        }

        private ChangeUpperBoundComparisonAction(AlarmTreeTableNode node, Operator oldOperator, Operator newOperator, IAlarmGroupObjectModel model, IAlarmGroupObjectEditorModelListener listener)
            : base(node, oldOperator, newOperator, Strings.ChangeUpperBoundComparison_Description, model, listener)
        {
        }

        protected override void SetValue(IAreaObservation observation, Operator value)
        {
            observation.ComparisonUpperBound = value;
        }
    }

    internal sealed class ChangeUpperBoundExpressionAction : AbstractObservationDetailAction<IAreaObservation, string>
    {
        internal static IUndoableAction CreateAction(IAreaObservation observation, AlarmTreeTableNode node, string stExpression,
            IAlarmGroupObjectModel alarmGroupObjectModel, IAlarmGroupObjectEditorModelListener alarmGroupObjectEditorModelListener)
        {
            // Reads UpperBound, the value that Undo will write back.
            string stOld = null != observation ? observation.UpperBound : null;
            return IsChange(observation, node, stOld, stExpression, alarmGroupObjectModel)
                ? new ChangeUpperBoundExpressionAction(node, stOld, stExpression, alarmGroupObjectModel, alarmGroupObjectEditorModelListener) : null;
        }

        private ChangeUpperBoundExpressionAction(AlarmTreeTableNode node, string stOld, string stNew, IAlarmGroupObjectModel model, IAlarmGroupObjectEditorModelListener listener)
            : base(node, stOld, stNew, Strings.ChangeUpperBoundExpression_Description, model, listener)
        {
        }

        /// <summary>
        /// Sets UpperBound only; the lower bound stays as it is.
        /// </summary>
        protected override void SetValue(IAreaObservation observation, string value)
        {
            observation.UpperBound = value;
        }
    }
}
