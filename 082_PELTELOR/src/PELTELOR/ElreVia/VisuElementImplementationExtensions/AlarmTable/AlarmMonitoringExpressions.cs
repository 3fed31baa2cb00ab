/*
 * Registers the online variables for one alarm that carry its timestamps, its acknowledge flag,
 * and optional typed copies of its trigger and latch values, then reads them back with fallbacks.
 * GetVariables builds the fully qualified path of each variable. The constructor registers those
 * variables, parses the trigger expression and resumes everything it tracks. The getters return 0
 * or EMPTY_VALUE whenever a source is missing or not good. Release frees every variable and
 * expression held in the two tracking lists, and SetAcknowledge writes the acknowledge flag
 * subject to the alarm class setting.
 */
namespace PELTELOR.ElreVia.VisuElementImplementationExtensions.AlarmTable
{
    using System.Collections.Generic;
    using PELTELOR.ElreVia.ConvertedIECCode;
    using PELTELOR.ElreVia.Core.Online;
    using PELTELOR.ElreVia.AlarmConfigurationObjects;
    using PELTELOR.ElreVia.OnlineExpressionInterpreter;
    using PELTELOR.ElreVia.VisuGenerated;

    /// <summary>
    /// These are the keys of the dictionary built by GetVariables; the first five are always
    /// present, and the last three only when the alarm configures them.
    /// </summary>
    internal enum AlarmMonitoringVariable
    {
        TimestampLast,
        TimestampActive,
        TimestampInactive,
        TimestampAcknowledge,
        ToAcknowledge,
        TriggerValue,
        LatchVar1Value,
        LatchVar2Value
    }

    internal sealed class AlarmMonitoringExpressions
    {
        /// <summary>
        /// Shared result for every getter that has no good value, holding no value and type 0;
        /// callers receive this same instance each time.
        /// </summary>
        private static readonly ValueTypeBundle EMPTY_VALUE = new ValueTypeBundle(null, 0L);

        private IVisuOnlineVariable _onlineVarTimestampLast;
        private IVisuOnlineVariable _onlineVarTimestampActive;
        private IVisuOnlineVariable _onlineVarTimestampInactive;
        private IVisuOnlineVariable _onlineVarTimestampAcknowledge;
        private IOnlineExpression _onlineExprCurrentValue;
        private ValueTypeBundle _valueTypeBundleTriggerValue;
        private ValueTypeBundle _valueTypeBundleLatchVariable1;
        private ValueTypeBundle _valueTypeBundleLatchVariable2;
        private IVisuOnlineVariable _onlineVarToAcknowledge;
        /// <summary>
        /// Read from the alarm class in the constructor. It stays false when the class cannot be
        /// found, which lets a multiple acknowledgement write the flag.
        /// </summary>
        private bool _bAcknowledgeSeparately;

        /// <summary>
        /// Builds member paths relative to the alarm through GetFullyQualifiedVariable. The five
        /// timestamp and acknowledge entries are always added. TriggerValue is added only for an
        /// expression observation with a non-empty expression, and each latch entry only for a
        /// non-empty latch variable, so readers must apply the same conditions before indexing.
        /// </summary>
        internal static Dictionary<AlarmMonitoringVariable, string> GetVariables(AlarmVariableInfo alarmVariableInfo, IAlarm alarm, IOnlineExpressionInterpreter onlineExpressionInterpreter, System.Guid gdOnlineApplication)
        {
            Dictionary<AlarmMonitoringVariable, string> htResult = new Dictionary<AlarmMonitoringVariable, string>();
            
            string stVar = alarmVariableInfo.GetFullyQualifiedVariable("m_liTimestampLast");
            htResult.Add(AlarmMonitoringVariable.TimestampLast, stVar);


            stVar = alarmVariableInfo.GetFullyQualifiedVariable("m_liTimestampActive");
            htResult.Add(AlarmMonitoringVariable.TimestampActive, stVar);


            stVar = alarmVariableInfo.GetFullyQualifiedVariable("m_liTimestampInactive");
            htResult.Add(AlarmMonitoringVariable.TimestampInactive, stVar);


            stVar = alarmVariableInfo.GetFullyQualifiedVariable("m_liTimestampAcknowledge");
            htResult.Add(AlarmMonitoringVariable.TimestampAcknowledge, stVar);


            stVar = alarmVariableInfo.GetFullyQualifiedVariable("m_xToAcknowledge");
            htResult.Add(AlarmMonitoringVariable.ToAcknowledge, stVar);


            // A null observation type, or any type other than IExpressionObservation, adds no
            // TriggerValue entry.
            IObservationType alarmObservationType = alarm.ObservationType;
            if (null != alarmObservationType)
            {
                if(alarmObservationType is IExpressionObservation)
                {
                    IExpressionObservation alarmObservationTypeExpression = (IExpressionObservation)alarmObservationType;

                    AddAlarmManagerTypedValue(alarmObservationTypeExpression.Expression,
                    "m_tiggerValue",
                    AlarmMonitoringVariable.TriggerValue, alarmVariableInfo, onlineExpressionInterpreter, gdOnlineApplication, htResult);
                }
            }

            AddAlarmManagerTypedValue(alarm.LatchVariable1,
                "m_latchVar1Value",
                AlarmMonitoringVariable.LatchVar1Value, alarmVariableInfo, onlineExpressionInterpreter, gdOnlineApplication, htResult);

            AddAlarmManagerTypedValue(alarm.LatchVariable2,
                "m_latchVar2Value",
                AlarmMonitoringVariable.LatchVar2Value, alarmVariableInfo, onlineExpressionInterpreter, gdOnlineApplication, htResult);

            return htResult;
        }

        /// <summary>
        /// Adds nothing for a null or empty configured variable. Otherwise the configured text is
        /// parsed only to learn its ResultingType, whose formatted value selects the member under
        /// m_Value. For stAlarmManagerVariable "m_latchVar2Value" and a type that formats as "T",
        /// the path is "m_latchVar2Value.m_Value.compT". Dictionary.Add throws if the key already
        /// exists, so each key must be passed only once.
        /// </summary>
        private static void AddAlarmManagerTypedValue(
            string stConfiguredVariable,
            string stAlarmManagerVariable,
            AlarmMonitoringVariable eAlarmMonitoringVariable,
            AlarmVariableInfo alarmVariableInfo,
            IOnlineExpressionInterpreter onlineExpressionInterpreter,
            System.Guid gdOnlineApplication,
            Dictionary<AlarmMonitoringVariable, string> htResult)
        {
            if (!string.IsNullOrEmpty(stConfiguredVariable))
            {
                IOnlineExpression onlineExpressionTrigger = onlineExpressionInterpreter.Parse(gdOnlineApplication, stConfiguredVariable);
                
                string stVar = string.Format("{0}.m_Value.comp{1}", stAlarmManagerVariable, onlineExpressionTrigger.ResultingType);
                stVar = alarmVariableInfo.GetFullyQualifiedVariable(stVar);

                htResult.Add(eAlarmMonitoringVariable, stVar);
            }
        }

        /// <summary>
        /// Tracks every variable and expression this instance registers, so that resuming and
        /// Release reach all of them; the field initializers run before the constructor body, so
        /// both lists exist there.
        /// </summary>
        private List<IVisuOnlineVariable> _allOnlineVariables = new List<IVisuOnlineVariable>();
        private List<IOnlineExpression> _allOnlineExpressions = new List<IOnlineExpression>();

        internal AlarmMonitoringExpressions(AlarmVariableInfo alarmVariableInfo, IAlarm alarm, IVisuOnlineManager onlineManager, IOnlineExpressionInterpreter onlineExpressionInterpreter, IVisualElementIEC pVisElement, System.Guid gdOnlineApplication, int iVisuContainingProjectHandle, IGlobalContext globalContext)
        {
            // A missing alarm class is tolerated: the exception is swallowed and
            // _bAcknowledgeSeparately keeps false.
            try
            {
                IAlarmClassObject alarmClass = alarm.GetAlarmClass(iVisuContainingProjectHandle);
                _bAcknowledgeSeparately = alarmClass.AcknowledgeSeparately;
            }
            catch(AlarmClassNotFoundException)
            {
            }

            Dictionary<AlarmMonitoringVariable, string> htVariables = GetVariables(alarmVariableInfo, alarm, onlineExpressionInterpreter, gdOnlineApplication);

            // The five base keys are always in htVariables, so these indexer reads cannot miss.
            string stVar = htVariables[AlarmMonitoringVariable.TimestampLast];
            _onlineVarTimestampLast = onlineManager.RegisterVariable(pVisElement, stVar, globalContext);
            _allOnlineVariables.Add(_onlineVarTimestampLast);

            stVar = htVariables[AlarmMonitoringVariable.TimestampActive];
            _onlineVarTimestampActive = onlineManager.RegisterVariable(pVisElement, stVar, globalContext);
            _allOnlineVariables.Add(_onlineVarTimestampActive);

            stVar = htVariables[AlarmMonitoringVariable.TimestampInactive];
            _onlineVarTimestampInactive = onlineManager.RegisterVariable(pVisElement, stVar, globalContext);
            _allOnlineVariables.Add(_onlineVarTimestampInactive);

            stVar = htVariables[AlarmMonitoringVariable.TimestampAcknowledge];
            _onlineVarTimestampAcknowledge = onlineManager.RegisterVariable(pVisElement, stVar, globalContext);
            _allOnlineVariables.Add(_onlineVarTimestampAcknowledge);

            stVar = htVariables[AlarmMonitoringVariable.ToAcknowledge];
            _onlineVarToAcknowledge = onlineManager.RegisterVariable(pVisElement, stVar, globalContext);
            _allOnlineVariables.Add(_onlineVarToAcknowledge);

            IObservationType alarmObservationType = alarm.ObservationType;
            if(null != alarmObservationType)
            {
                if(alarmObservationType is IExpressionObservation)
                {
                    IExpressionObservation alarmObservationTypeExpression = (IExpressionObservation)alarmObservationType;

                    string stExpression = alarmObservationTypeExpression.Expression;

                    // GetVariables adds TriggerValue under this same non-empty-expression
                    // condition, so the indexer read below finds its key. The parsed expression is
                    // kept both for GetCurrentValue and in _allOnlineExpressions for resuming and
                    // releasing.
                    if(!string.IsNullOrEmpty(stExpression))
                    {
                        _onlineExprCurrentValue = onlineExpressionInterpreter.Parse(gdOnlineApplication, stExpression);
                        _allOnlineExpressions.Add(_onlineExprCurrentValue);

                        // The bundle receives _allOnlineVariables, the same list that is resumed
                        // below and released in Release.
                        _valueTypeBundleTriggerValue = new ValueTypeBundle(stExpression, htVariables[AlarmMonitoringVariable.TriggerValue],
                            gdOnlineApplication, onlineManager, onlineExpressionInterpreter, _allOnlineVariables, pVisElement, globalContext);
                    }
                }
            }

            // The latch bundles follow the same non-empty rule as AddAlarmManagerTypedValue, which
            // keeps these key lookups in step with GetVariables.
            if(!string.IsNullOrEmpty(alarm.LatchVariable1))
            {
                _valueTypeBundleLatchVariable1 = new ValueTypeBundle(alarm.LatchVariable1, htVariables[AlarmMonitoringVariable.LatchVar1Value], 
                    gdOnlineApplication, onlineManager, onlineExpressionInterpreter, _allOnlineVariables, pVisElement, globalContext);
            }

            if(!string.IsNullOrEmpty(alarm.LatchVariable2))
            {
                _valueTypeBundleLatchVariable2 = new ValueTypeBundle(alarm.LatchVariable2, htVariables[AlarmMonitoringVariable.LatchVar2Value],
                    gdOnlineApplication, onlineManager, onlineExpressionInterpreter, _allOnlineVariables, pVisElement, globalContext);
            }

            // Resuming starts only after every variable and expression of this alarm has been
            // registered or parsed.
            foreach(IVisuOnlineVariable ovOnlineVariable in _allOnlineVariables)
            {
                ovOnlineVariable.Resume(globalContext);
            }

            foreach(IOnlineExpression ovOnlineExpression in _allOnlineExpressions)
            {
                ovOnlineExpression.ResumeMonitoring();
            }
        }

        /// <summary>
        /// Releases everything in both lists but neither clears the lists nor nulls the fields; the
        /// banner removes its reference right after calling this.
        /// </summary>
        internal void Release(IGlobalContext globalContext)
        {
            foreach(IVisuOnlineVariable ovOnlineVariable in _allOnlineVariables)
            {
                ovOnlineVariable.Release(globalContext);
            }

            foreach(IOnlineExpression oeOnlineExpression in _allOnlineExpressions)
            {
                oeOnlineExpression.Release();
            }
        }

        internal long GetTimestampLast(IGlobalContext globalContext)
        {
            // Returns 0 when the variable is missing or not good, so the result cannot be told
            // apart from a real zero timestamp.
            long lTimestampLast = 0;

            if(null != _onlineVarTimestampLast)
            {
                if(_onlineVarTimestampLast.IsGood(globalContext))
                {
                    // The boxed value is unboxed directly to long, which requires the variable to
                    // deliver a boxed long.
                    lTimestampLast = (long)_onlineVarTimestampLast.GetValue(globalContext);
                }
            }

            return lTimestampLast;
        }

        internal long GetTimestampActive(IGlobalContext globalContext)
        {
            // Same fallback to 0 and same unboxing as GetTimestampLast.
            long lTimestampActive = 0;

            if(null != _onlineVarTimestampActive)
            {
                if(_onlineVarTimestampActive.IsGood(globalContext))
                {
                    lTimestampActive = (long)_onlineVarTimestampActive.GetValue(globalContext);
                }
            }

            return lTimestampActive;
        }

        internal long GetTimestampInactive(IGlobalContext globalContext)
        {
            // Same fallback to 0 and same unboxing as GetTimestampLast.
            long lTimestampInactive = 0;

            if(null != _onlineVarTimestampInactive)
            {
                if(_onlineVarTimestampInactive.IsGood(globalContext))
                {
                    lTimestampInactive = (long)_onlineVarTimestampInactive.GetValue(globalContext);
                }
            }

            return lTimestampInactive;
        }

        internal long GetTimestampAcknowledge(IGlobalContext globalContext)
        {
            // Same fallback to 0 and same unboxing as GetTimestampLast.
            long lTimestampAcknowledge = 0;

            if(null != _onlineVarTimestampAcknowledge)
            {
                if(_onlineVarTimestampAcknowledge.IsGood(globalContext))
                {
                    lTimestampAcknowledge = (long)_onlineVarTimestampAcknowledge.GetValue(globalContext);
                }
            }

            return lTimestampAcknowledge;
        }

        internal ValueTypeBundle GetCurrentValue()
        {
            // Starts from the shared EMPTY_VALUE. A new bundle holding the expression's value and
            // its ResultingType as a long is built only when the expression exists and its state
            // is Ok.
            ValueTypeBundle valueTypeBundleResult = EMPTY_VALUE;

            if(null != _onlineExprCurrentValue)
            {
                if(VarRefState.Ok == _onlineExprCurrentValue.State)
                {
                    valueTypeBundleResult = new ValueTypeBundle(_onlineExprCurrentValue.Value, (long)_onlineExprCurrentValue.ResultingType);
                }
            }

            return valueTypeBundleResult;
        }

        /// <summary>
        /// Returns the stored bundle itself, not a copy, when it exists and is good; otherwise it
        /// returns EMPTY_VALUE.
        /// </summary>
        internal ValueTypeBundle GetTriggerValue(IGlobalContext globalContext)
        {
            if(null != _valueTypeBundleTriggerValue)
            {
                if(_valueTypeBundleTriggerValue.IsGood(globalContext))
                {
                    return _valueTypeBundleTriggerValue;
                }
            }

            return EMPTY_VALUE;
        }

        internal ValueTypeBundle GetLatchVariable1Value(IGlobalContext globalContext)
        {
            // Same rule as GetTriggerValue: the stored bundle when present and good, otherwise
            // EMPTY_VALUE.
            if(null != _valueTypeBundleLatchVariable1)
            {
                if(_valueTypeBundleLatchVariable1.IsGood(globalContext))
                {
                    return _valueTypeBundleLatchVariable1;
                }
            }

            return EMPTY_VALUE;
        }

        internal ValueTypeBundle GetLatchVariable2Value(IGlobalContext globalContext)
        {
            // Same rule as GetTriggerValue: the stored bundle when present and good, otherwise
            // EMPTY_VALUE.
            if(null != _valueTypeBundleLatchVariable2)
            {
                if(_valueTypeBundleLatchVariable2.IsGood(globalContext))
                {
                    return _valueTypeBundleLatchVariable2;
                }
            }

            return EMPTY_VALUE;
        }

        /// <summary>
        /// Writes true only when the flag variable exists and is good. A single acknowledgement
        /// always writes. A multiple acknowledgement is skipped when the alarm class requires
        /// separate acknowledgement, so bAcknowledgeMultiple true with _bAcknowledgeSeparately true
        /// writes nothing.
        /// </summary>
        internal void SetAcknowledge(bool bAcknowledgeMultiple, IGlobalContext globalContext)
        {
            if(null != _onlineVarToAcknowledge)
            {
                if(_onlineVarToAcknowledge.IsGood(globalContext))
                {
                    if(bAcknowledgeMultiple)
                    {
                        if(!_bAcknowledgeSeparately)
                        {
                            _onlineVarToAcknowledge.WriteValue(true, globalContext);
                        }
                    }
                    else
                    {
                        _onlineVarToAcknowledge.WriteValue(true, globalContext);
                    }
                }
            }
        }
    }
}
