/*
 * Records a change of an alarm's observation details, the expression text an observation type
 * evaluates, as an undoable edit. A static constructor caches the supported observation types from
 * a factory, together with the index of the digital one. ApplyDetails first asks the observation
 * type of the group's alarm to derive the new expression; if it accepts, the node's copy is
 * updated and the listener receives the parts of the expression. If it refuses,
 * FindSuitableInstance parses the text and looks for another type that supports its operator,
 * falling back to the digital type. ApplyDetails then switches to fresh instances of that type and
 * calls itself once more, switching back if that also fails.
 */
using System;
using static PELTELOR.ElreVia.Core.SystemInstances;
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.TableModels;
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.AlarmConfigurationEditors.Common;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.Actions.Alarm
{
    internal sealed class ChangeAlarmDetailTreeTableNodeAction : AbstractAlarmTreeTableNodeAction, IUndoableAction
    {
        #region Class Fields

        private string _stNewDetails;
        private string _stOldDetails;

        /// <summary>
        /// Filled once by the static constructor and shared by all instances; the index is -1 when
        /// no supported type is a digital observation.
        /// </summary>
        private static IObservationType[] s_possibleObservationTypes;
        private static int s_IndexDigitalObservation;

        #endregion

        #region Class Constructors

        static ChangeAlarmDetailTreeTableNodeAction()
        {
            IObservationTypeFactory factory = (IObservationTypeFactory)ComponentManager.Singleton.CreateInstance(PELTELOR.ElreVia.AlarmConfigurationEditors.Common.Guids.OBSERVATION_TYPE_FACTORY);
            s_possibleObservationTypes = factory.SupportedInstances;
            s_IndexDigitalObservation = -1;
            bool found = false;
            int i = 0;
            // The loop stops at the first IDigitalObservation, so with types [A, Digital, Digital]
            // the index is 1.
            while (!found && i < s_possibleObservationTypes.Length)
            {
                found = s_possibleObservationTypes[i] is IDigitalObservation;
                if (found)
                {
                    s_IndexDigitalObservation = i;
                }
                else
                {
                    i++;
                }
            }
        }

        #endregion

        #region Class Properties

        /// <summary>
        /// Returns null when no digital observation type was found.
        /// </summary>
        internal static IObservationType DigitalObservation
        {
            get
            {
                IObservationType digitalObservation = null;
                if (0 <= s_IndexDigitalObservation)
                {
                    digitalObservation = s_possibleObservationTypes[s_IndexDigitalObservation];
                }
                return digitalObservation;
            }
        }

        #endregion

        #region Static Methodes



        /// <summary>
        /// The old details come from the node's observation type, read through IConfigurable. Null
        /// and empty count as equal, so an action is built only when the text differs, and only
        /// when there is a group object to modify.
        /// </summary>
        internal static IUndoableAction CreateAction(AlarmTreeTableNode node, int iCol, object value, IAlarmGroupObjectModel alarmGroupObjectModel, IAlarmGroupObjectEditorModelListener alarmGroupObjectEditorModelListener)
        {
            IUndoableAction action = null;
            string stNewDetails = value as string;
            string stOldDetails = string.Empty;
            try
            {
                stOldDetails = ((IConfigurable)node.Alarm.ObservationType).Details;
            }
            catch (IncompleteConfigurationException) { /* Observation Type isn't completely configured - description is empty */}

            if ((!string.IsNullOrEmpty(stOldDetails) && string.IsNullOrEmpty(stNewDetails)) ||
                (string.IsNullOrEmpty(stOldDetails) && !string.IsNullOrEmpty(stNewDetails)) ||
                (!string.IsNullOrEmpty(stOldDetails) && !string.IsNullOrEmpty(stNewDetails) && !stNewDetails.Equals(stOldDetails)))
            {
                if (alarmGroupObjectModel.AlarmGroupObjectToModify != null)
                {
                    action = new ChangeAlarmDetailTreeTableNodeAction(node, iCol, stOldDetails, stNewDetails, alarmGroupObjectModel, alarmGroupObjectEditorModelListener);
                }
            }
            return action;
        }

        private ChangeAlarmDetailTreeTableNodeAction(AlarmTreeTableNode node, int iCol, string stOldDetails, string stNewDetails, IAlarmGroupObjectModel alarmGroupObjectModel, IAlarmGroupObjectEditorModelListener alarmGroupObjectEditorModelListener)
            : base(node, iCol, alarmGroupObjectModel, alarmGroupObjectEditorModelListener)
        {
            _stNewDetails = stNewDetails;
            _stOldDetails = stOldDetails;
        }

        #endregion

        #region IUndoableAction Members

        public string Description
        {
            get { return string.Format(Strings.ChangeAlarmDetailsTreeTableNodeAction_Description, _stOldDetails, _stNewDetails); }
        }
        
        /// <summary>
        /// Undo goes through the same path as Redo, so restoring the old details can itself switch
        /// the observation type when the current one cannot take them.
        /// </summary>
        public object Undo()
        {
            bool invalidExpression = false;
            return ApplyDetails(_stOldDetails, false, out invalidExpression);
        }

        public object Redo()
        {
            bool invalidExpression = false;
            return ApplyDetails(_stNewDetails, false, out invalidExpression);
        }

        #endregion

        #region Private Methodes

        /// <summary>
        /// After a type switch the result of the nested call is returned; every other path returns
        /// the base EditorPosition. bWithinRecursiveCall limits switching to one level: inside the
        /// nested call, a refused expression leads straight to the error and sets
        /// bInvalidExpression.
        /// </summary>
        private EditorPosition ApplyDetails(string stDetail, bool bWithinRecursiveCall, out bool bInvalidExpression)
        {
            bInvalidExpression = false;
            IAlarmGroupObject alarmGroupObject = _alarmGroupObjectModel.AlarmGroupObjectToModify;
            IAlarm alarm = alarmGroupObject.GetAlarm(_node.Alarm.ID);
            IExpressionObservation2 detailsChanged = alarm.ObservationType as IExpressionObservation2;
              
            if (detailsChanged != null) // Observation types without details can't be changed
            {
                // The group's alarm is tried first. The node's alarm is changed only when that
                // succeeds, and listeners are told only when both accept the text.
                if (detailsChanged.DeriveExpression(stDetail))
                {
                    detailsChanged = _node.Alarm.ObservationType as IExpressionObservation2;
                    if (detailsChanged != null && detailsChanged.DeriveExpression(stDetail))
                    {
                        _alarmGroupObjectModel.AlarmTreeTableModel.RaiseChanged(_node);
                        // Listeners always get the observed expression. Comparison and area
                        // observations also send their compare expression or their bounds, with
                        // the operators wrapped by OperatorAdapter.
                        _alarmGroupObjectEditorModelListener.ObservedExpressionChanged(_node.Alarm.ObservationType.Type, detailsChanged.Expression);

                        ISingleComparisonObservation singleComparisonObservation = detailsChanged as ISingleComparisonObservation;
                        if (singleComparisonObservation != null)
                        {
                            _alarmGroupObjectEditorModelListener.CompareExpressionChanged(_node.Alarm.ObservationType.Type, singleComparisonObservation.ExpressionToCompare);
                            _alarmGroupObjectEditorModelListener.CompareOperatorChanged(_node.Alarm.ObservationType.Type, OperatorAdapter.CreateInstance(singleComparisonObservation.Comparison));
                        }

                        IAreaObservation areaObservation = detailsChanged as IAreaObservation;
                        if (areaObservation != null)
                        {
                            _alarmGroupObjectEditorModelListener.LowerBoundExpressionChanged(_node.Alarm.ObservationType.Type, areaObservation.LowerBound);
                            _alarmGroupObjectEditorModelListener.LowerBoundOperatorChanged(_node.Alarm.ObservationType.Type, OperatorAdapter.CreateInstance(areaObservation.ComparisonLowerBound));
                            _alarmGroupObjectEditorModelListener.UpperBoundExpressionChanged(_node.Alarm.ObservationType.Type, areaObservation.UpperBound);
                            _alarmGroupObjectEditorModelListener.UpperBoundOperatorChanged(_node.Alarm.ObservationType.Type, OperatorAdapter.CreateInstance(areaObservation.ComparisonUpperBound));
                        }
                    }
                }
                else // current observation-type can't evaluate given expression
                {
                    IObservationType possibleInstance = null;
                    if (!bWithinRecursiveCall)
                    {
                        IExpression expression = null;
                        bool bOperatorExpression = false;
                        possibleInstance = FindSuitableInstance(stDetail, out expression, out bOperatorExpression);
                        // An expression that parsed but matched no operator-capable type is turned
                        // into a test against TRUE for the digital type. For example, "A AND B"
                        // becomes "(A AND B) = TRUE" when it parsed as an operator expression, and
                        // "Flag" becomes "Flag = TRUE" otherwise.
                        if (possibleInstance == null && expression != null) // try digital observation
                        {
                            if (0 <= s_IndexDigitalObservation)
                            {
                                possibleInstance = s_possibleObservationTypes[s_IndexDigitalObservation] as IExpressionObservation;

                                if (bOperatorExpression)
                                {
                                    stDetail = String.Format("({0}) = TRUE", stDetail);
                                }
                                else
                                {
                                    stDetail = stDetail + " = TRUE";
                                }
                            }
                        }
                        if (possibleInstance != null)
                        {
                            // The current objects are saved before the switch so they can be put
                            // back unchanged if the nested call reports an invalid expression.
                            IObservationType observationTypeAlarm = alarm.ObservationType;
                            IObservationType observationTypeNode = _node.Alarm.ObservationType;
                            SwitchObservationType(alarm, possibleInstance.NewInstance, possibleInstance.NewInstance);
                            // The nested call passes true, so it does not search again; its out
                            // flag decides whether to switch back.
                            EditorPosition editorPositionAfter = ApplyDetails(stDetail, true, out bInvalidExpression);
                            if (bInvalidExpression)
                            {
                                // switch back
                                SwitchObservationType(alarm, observationTypeAlarm, observationTypeNode);
                            }
                            return editorPositionAfter;
                        }
                    }

                    // Reached when nothing suitable was found, or inside the nested call. The
                    // error is shown and the caller sees bInvalidExpression set.
                    if (possibleInstance == null)
                    {
                        bInvalidExpression = true;
                        Engine.MessageService.Error(Strings.InvalidExpression_Error);
                    }
                }
            }

            return EditorPosition;
        }

        /// <summary>
        /// The caller passes a separate instance for each copy, so the group object and the node never
        /// share one observation object. A switch back therefore restores the saved objects themselves.
        /// </summary>
        private void SwitchObservationType(IAlarm alarm, IObservationType observationTypeAlarm, IObservationType observationTypeNode)
        {
            alarm.ObservationType = observationTypeAlarm;
            _node.Alarm.ObservationType = observationTypeNode;
            _alarmGroupObjectModel.AlarmTreeTableModel.RaiseChanged(_node);
            ChangeAlarmObservationTypeTreeTableNodeAction.HandleObservationTypeChanged(_node.Alarm.ObservationType, _alarmGroupObjectEditorModelListener);
        }

        /// <summary>
        /// Returns null, with bOperatorExpression false, when the text does not parse to an
        /// operator expression. Otherwise the types are tried in factory order.
        /// CheckSupportedOperator signals an unsupported operator by throwing ArgumentException,
        /// which moves on to the next type, and the first supporting type that is not a change
        /// observation is returned.
        /// </summary>
        private IExpressionObservation FindSuitableInstance(string stExpression, out IExpression expression, out bool bOperatorExpression)
        {
            IExpressionObservation suitableInstance = null;
            bOperatorExpression = false;


            IScanner scanner = LanguageModelMgr.CreateScanner(stExpression, false, false, false, false);
            IParser2 parser = LanguageModelMgr.CreateParser(scanner) as IParser2;
            
            expression = parser.ParseExpression();

            bool found = false;
            int i = 0;

            IOperatorExpression operatorExpression = expression as IOperatorExpression;
            if(operatorExpression != null)
            {
                bOperatorExpression = true;
                while (!found && i < s_possibleObservationTypes.Length)
                {
                    IExpressionObservation2 possibleInstance = s_possibleObservationTypes[i] as IExpressionObservation2;
                    if (possibleInstance != null)
                    {
                        try
                        {
                            possibleInstance.CheckSupportedOperator(operatorExpression.Code);                            
                            found = !(possibleInstance is IChangeObservation); // don't use 'Compare to old value' observation
                        }
                        catch (ArgumentException)
                        {
                        }
                    }

                    if (found)
                    {
                        suitableInstance = possibleInstance;
                    }
                    else
                    {
                        i++;
                    }
                }
            }

            return suitableInstance;
        }        
    
        #endregion
    }
}
