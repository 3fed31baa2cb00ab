/*
 * Makes a change of an alarm's observation type undoable and refreshes the detail editor to match
 * the type that is now active. CreateAction builds the action only when the new value is an
 * IObservationType whose Type differs from the current one. Undo and Redo write the old or new
 * type into the tree node's alarm and into the alarm with the same ID in the group object, raise a
 * change for the node, and then call HandleObservationTypeChanged. That static method picks the
 * detail view through a static map filled once in the static constructor. It then pushes the
 * type's expressions and operators to the listener.
 */
using System.Collections.Generic;
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.TableModels;
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.Actions.Alarm
{
	/// <summary>
	/// Defines an undoable action for changing an observation type in an alarm tree table node.
	/// </summary>
	internal sealed class ChangeAlarmObservationTypeTreeTableNodeAction : AbstractAlarmTreeTableNodeAction, IUndoableAction
	{
		private IObservationType _newObservationType;
		private IObservationType _oldObservationType;
		/// <summary>
		/// This map is shared by all instances and filled once by the static constructor. It maps
		/// each of the seven ObservationType values added there, Undefined included, to the
		/// SubObject whose detail view is shown.
		/// </summary>
		private static Dictionary<ObservationType, SubObject> s_MapObservationTypeToSubObject;

        static ChangeAlarmObservationTypeTreeTableNodeAction()
        {
            s_MapObservationTypeToSubObject = new Dictionary<ObservationType, SubObject>();
            s_MapObservationTypeToSubObject.Add(ObservationType.Digital, SubObject.ObservationTypeDigital);
            s_MapObservationTypeToSubObject.Add(ObservationType.UpperLimit, SubObject.ObservationTypeUpperLimit);
            s_MapObservationTypeToSubObject.Add(ObservationType.LowerLimit, SubObject.ObservationTypeLowerLimit);
            s_MapObservationTypeToSubObject.Add(ObservationType.OutOfArea, SubObject.ObservationTypeOutOfArea);
            s_MapObservationTypeToSubObject.Add(ObservationType.ForbiddenArea, SubObject.ObservationTypeForbiddenArea);
            s_MapObservationTypeToSubObject.Add(ObservationType.Change, SubObject.ObservationTypeChange);
            s_MapObservationTypeToSubObject.Add(ObservationType.Undefined, SubObject.SubObjectUndefined);
        }

		/// <summary>
		/// Only the Type values are compared, so choosing a type of the same kind yields no action
		/// even if its settings differ. The current observation type must not be null, because its
		/// Type is read. A value that is not an IObservationType gives no action.
		/// </summary>
		internal static IUndoableAction CreateAction(AlarmTreeTableNode node, int iCol, object value, IAlarmGroupObjectModel alarmGroupObjectModel, IAlarmGroupObjectEditorModelListener alarmGroupObjectEditorModelListener)
		{
			IUndoableAction retval = null;
			IObservationType oldObservationType = node.Alarm.ObservationType;
			IObservationType newObservationType = value as IObservationType;

			if (newObservationType != null && oldObservationType.Type != newObservationType.Type)
			{
				if (alarmGroupObjectModel.AlarmGroupObjectToModify != null)
				{
					retval = new ChangeAlarmObservationTypeTreeTableNodeAction(node, iCol, oldObservationType, newObservationType, alarmGroupObjectModel, alarmGroupObjectEditorModelListener);
				}
			}

			return retval;
		}

		private ChangeAlarmObservationTypeTreeTableNodeAction(AlarmTreeTableNode node, int iCol, IObservationType oldObservationType, IObservationType newObservationType, IAlarmGroupObjectModel alarmGroupObjectModel, IAlarmGroupObjectEditorModelListener alarmGroupObjectEditorModelListener)
			: base(node, iCol, alarmGroupObjectModel, alarmGroupObjectEditorModelListener)
		{
			_newObservationType = newObservationType;
			_oldObservationType = oldObservationType;
		}

		#region IUndoableAction Members

		public string Description
		{
			get
			{
				string description;
				// A missing old or new type is shown as "(none)" in the description.
				string oldObservationType = "(none)";
				string newObservationType = "(none)";

				if (_oldObservationType != null)
				{
					oldObservationType = _oldObservationType.Name;
				}
				if (_newObservationType != null)
				{
					newObservationType = _newObservationType.Name;
				}

				description = string.Format(Strings.ChangeAlarmObservationTypeTreeTableNodeAction_Description, oldObservationType, newObservationType);

				return description;
			}
		}

		public object Undo()
		{
			return SetObservationType(_oldObservationType);
		}

		public object Redo()
		{
			return SetObservationType(_newObservationType);
		}

		private EditorPosition SetObservationType(IObservationType observationType)
		{
			_node.Alarm.ObservationType = observationType;

			IAlarmGroupObject alarmGroupObjectToModify = _alarmGroupObjectModel.AlarmGroupObjectToModify;
			IAlarm alarm = alarmGroupObjectToModify.GetAlarm(_node.Alarm.ID);
			alarm.ObservationType = observationType;

			_alarmGroupObjectModel.AlarmTreeTableModel.RaiseChanged(_node);
			// This runs after RaiseChanged, so the detail editor is refreshed for the type just
			// written, on Undo as well as on Redo.
			HandleObservationTypeChanged(observationType, _alarmGroupObjectEditorModelListener);
			return EditorPosition;
		}

		/// <summary>
		/// The method is static and internal, so it needs only an observation type and a listener,
		/// not an action instance. The interface checks below are independent of each other: a type
		/// that implements several of them triggers each matching group of listener calls in turn.
		/// </summary>
		internal static void HandleObservationTypeChanged(IObservationType observationType, IAlarmGroupObjectEditorModelListener alarmGroupObjectEditorModelListener)
		{
			SubObject subObject = SubObject.SubObjectUndefined;
			// Looks up the detail view for the type's kind in the static map.
			s_MapObservationTypeToSubObject.TryGetValue(observationType.Type, out subObject);

			alarmGroupObjectEditorModelListener.ActivateDetailView(subObject, observationType);

			IExpressionObservation expressionObservation = observationType as IExpressionObservation;
			if (expressionObservation != null)
			{
				alarmGroupObjectEditorModelListener.ObservedExpressionChanged(observationType.Type, expressionObservation.Expression);
				alarmGroupObjectEditorModelListener.SetSupportedOperators(expressionObservation, OperatorAdapter.CreateInstances(expressionObservation.SupportedOperators));
			}

			ISingleComparisonObservation singleComparisonObservation = observationType as ISingleComparisonObservation;
			if (singleComparisonObservation != null)
			{
				alarmGroupObjectEditorModelListener.CompareOperatorChanged(observationType.Type, OperatorAdapter.CreateInstance(singleComparisonObservation.Comparison));
				alarmGroupObjectEditorModelListener.CompareExpressionChanged(observationType.Type, singleComparisonObservation.ExpressionToCompare);
			}

			IHysteresisSupportingObservation hysteresisSupportingObservation = observationType as IHysteresisSupportingObservation;
			if (hysteresisSupportingObservation != null)
			{
				alarmGroupObjectEditorModelListener.HysteresisExpressionChanged(observationType.Type, hysteresisSupportingObservation.Hysteresis);
			}

			IAreaObservation areaObservation = observationType as IAreaObservation;
			if (areaObservation != null)
			{
				// The same supported operators are passed for both the lower and the upper bound.
				// After that, each bound's operator and expression are sent separately.
				alarmGroupObjectEditorModelListener.SetSupportedOperators(areaObservation, OperatorAdapter.CreateInstances(areaObservation.SupportedOperators), OperatorAdapter.CreateInstances(areaObservation.SupportedOperators));
				alarmGroupObjectEditorModelListener.LowerBoundOperatorChanged(observationType.Type, OperatorAdapter.CreateInstance(areaObservation.ComparisonLowerBound));
				alarmGroupObjectEditorModelListener.LowerBoundExpressionChanged(observationType.Type, areaObservation.LowerBound);
				alarmGroupObjectEditorModelListener.UpperBoundOperatorChanged(observationType.Type, OperatorAdapter.CreateInstance(areaObservation.ComparisonUpperBound));
				alarmGroupObjectEditorModelListener.UpperBoundExpressionChanged(observationType.Type, areaObservation.UpperBound);
			}
		}

		#endregion

	}
}
