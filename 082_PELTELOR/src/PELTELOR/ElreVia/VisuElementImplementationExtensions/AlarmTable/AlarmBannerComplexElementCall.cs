/*
 * Picks a single alarm from the alarm state variables that the base class watches and hands it to
 * the banner element as a one-row data block. AfterInitialize fixes the selection rule once.
 * DetermineActiveAlarms then scans every watched variable on each call and keeps
 * AlarmMonitoringExpressions for an alarm only while its state value is 2. It compares candidates
 * with ComparePriority and CompareTimestampActive, and GetPriority finds the alarm configuration
 * again through a fresh AlarmVariableInfo built from the stub. The data block is published only
 * when every state variable read was good.
 */
namespace PELTELOR.ElreVia.VisuElementImplementationExtensions.AlarmTable
{
    using PELTELOR.ElreVia.Core.Components;
    using PELTELOR.ElreVia.VisuInterfaceExtensions.AlarmTable;
    using PELTELOR.ElreVia.VisuGenerated;
    using PELTELOR.ElreVia.ConvertedIECCode;
    using PELTELOR.ElreVia.VisuElementImplementationExtensions.AlarmTable.MetaObjectStubs;
    using PELTELOR.ElreVia.AlarmConfigurationObjects;

    /// <summary>
    /// The call determines the newest alarm or the most important alarm and passes
    /// it to the visualisation element AlarmBanner.
    /// </summary>
    [TypeGuid("{B20D3CC9-0D3D-4217-B39A-96F918787CD1}")]
    public sealed class AlarmBannerComplexElementCall : AlarmTableComplexElementCall
    {
        /// <summary>
        /// These are the values of _sFilterCriterion that DetermineActiveAlarms acts on; any other
        /// value falls through to the warning branch.
        /// </summary>
        private const short FILTER_CRITERION_MOST_IMPORTANT = 0;
        private const short FILTER_CRITERION_NEWEST = 1;

        /// <summary>
        /// These are the results of ComparePriority and CompareTimestampActive, always read as
        /// "first argument compared with second".
        /// </summary>
        private const int LESS = -1;
        private const int EQUAL = 0;
        private const int GREATER = 1;

        /// <summary>
        /// Holds the selection rule. It stays 0, the most-important rule, when AfterInitialize gets
        /// no short back from the enum lookup.
        /// </summary>
        private short _sFilterCriterion;

        protected override void AfterInitialize()
        {
            string FilterCriterionEnumString = GetAlarmTableComplexElementDelegate(_visualElem).GetFilterCriterion();

            object FilterCriterionEnumValue = _initParams.EnumValueLookup.GetEnumValue("VisuEnumAlarmBannerFilterCriterion", FilterCriterionEnumString);

            // The lookup result is used only when it is a boxed short; any other result, including
            // null, leaves the current value unchanged.
            if (FilterCriterionEnumValue is short)
            {
                _sFilterCriterion = (short)FilterCriterionEnumValue;
            }
        }

        /// <summary>
        /// Determines the newest alarm or the most important alarm and passes
        /// it to the visualisation element AlarmBanner.
        /// CallParam.Set_alarmdatablock sets that
        /// datablock that displayed in the AlarmBanner.
        /// </summary>
        protected override void DetermineActiveAlarms(IVisuStructAlarmTableElementCallParam3 alarmTableElementCallParam, IVisualElementIEC pVisElement, IGlobalContext globalContext)
        {
            // Cleared as soon as one state variable is not good, which then suppresses the row
            // count update and the Set_alarmdatablock call at the end.
            bool bAllGood = true;

            IVisuOnlineManager onlineManager = (IVisuOnlineManager)_initParams.VisuOnlineManager;

            // Winner so far; stays null when no alarm qualifies, which later yields zero rows.
            AlarmMetaObjectStub alarmMosBest = null;

            foreach(IVisuOnlineVariable ovOnlineVariable in _htVisuOnlineVariablesState.Keys)
            {
                if(ovOnlineVariable.IsGood(globalContext))
                {
                    AlarmVariableInfo alarmVariableInfo = _htVisuOnlineVariablesState[ovOnlineVariable];

                    AlarmMonitoringExpressions alarmMonitoringExpressions = null;

                    // TryGetValue leaves alarmMonitoringExpressions null when none exists yet for
                    // this alarm.
                    _htMonitoringExpressions.TryGetValue(alarmVariableInfo, out alarmMonitoringExpressions);

                    IAlarm alarmConfig = null;
                    // A state variable without a matching alarm configuration is skipped as a
                    // candidate, but it still counts as good.
                    if(_htAlarms.TryGetValue(alarmVariableInfo, out alarmConfig))
                    {
                        // The online value is read as a double and truncated to short before it is
                        // compared with 2.
                        short sAlarmState = (short)ovOnlineVariable.GetValueAsDouble(globalContext);

                        if(sAlarmState == 2)
                        {
                            // On the first call that sees state 2, the monitoring expressions are
                            // created and stored and the alarm is skipped by continue, so it can
                            // only become a candidate on a later call.
                            if(null == alarmMonitoringExpressions)
                            {
                                alarmMonitoringExpressions = new AlarmMonitoringExpressions(alarmVariableInfo, alarmConfig,
                                    onlineManager, s_OnlineExpressionInterpreter, pVisElement, _initParams.OnlineApplication,
                                    _initParams.VisuContainingProjectHandle, globalContext);

                                _htMonitoringExpressions.Add(alarmVariableInfo, alarmMonitoringExpressions);
                                continue;
                            }

                            AlarmMetaObjectStub alarmMos = new AlarmMetaObjectStub(alarmVariableInfo, alarmMonitoringExpressions);
                            alarmMos.SetState(sAlarmState);

                            // The first qualifying alarm becomes the winner without any
                            // comparison.
                            if (null == alarmMosBest)
                            {
                                alarmMosBest = alarmMos;
                            }
                            else
                            {
                                switch (_sFilterCriterion)
                                {
                                    case FILTER_CRITERION_MOST_IMPORTANT:
                                        {
                                            // The lower priority number wins. With priority 3 for
                                            // the candidate and 7 for the current winner,
                                            // ComparePriority returns LESS and the candidate
                                            // replaces the winner. A tie goes to the later active
                                            // timestamp, and a still-equal timestamp keeps the
                                            // earlier winner.
                                            int iPriorityResult = ComparePriority(alarmMos, alarmMosBest);

                                            switch (iPriorityResult)
                                            {
                                                case LESS:
                                                    {
                                                        alarmMosBest = alarmMos;
                                                    }
                                                    break;

                                                case EQUAL:
                                                    {
                                                        int iTimestampResult = CompareTimestampActive(alarmMos, alarmMosBest);

                                                        if (GREATER == iTimestampResult)
                                                        {
                                                            alarmMosBest = alarmMos;
                                                        }
                                                    }
                                                    break;

                                                default:
                                                    break;
                                            }
                                        }
                                        break;

                                    case FILTER_CRITERION_NEWEST:
                                        {
                                            // The later active timestamp wins. On equal timestamps
                                            // the lower priority number decides, and full equality
                                            // keeps the current winner.
                                            int iTimestampResult = CompareTimestampActive(alarmMos, alarmMosBest);

                                            switch (iTimestampResult)
                                            {
                                                case GREATER:
                                                    {
                                                        alarmMosBest = alarmMos;
                                                    }
                                                    break;

                                                case EQUAL:
                                                    {
                                                        int iPriorityResult = ComparePriority(alarmMos, alarmMosBest);

                                                        if (LESS == iPriorityResult)
                                                        {
                                                            alarmMosBest = alarmMos;
                                                        }
                                                    }
                                                    break;

                                                default:
                                                    break;
                                            }
                                        }
                                        break;

                                    // Reached once per compared candidate, so an unknown criterion
                                    // can add several warnings in one call while the first
                                    // qualifying alarm stays the winner.
                                    default:
                                        string stWarning = string.Format(StringsVisuElementImplementationExtensions.UnknownFilterCriterion_Warning, _sFilterCriterion);
                                        _initParams.VisuMessageManager.AddWarning(stWarning, _initParams.SourcePosition);
                                        break;
                                }
                            }
                        }
                        else
                        {
                            // Any state other than 2 releases this alarm's registered variables
                            // and expressions and drops the entry, so they are built again if the
                            // alarm returns to state 2.
                            if(null != alarmMonitoringExpressions)
                            {
                                alarmMonitoringExpressions.Release(globalContext);
                                _htMonitoringExpressions.Remove(alarmVariableInfo);
                            }
                        }
                    }
                }
                else
                {
                    bAllGood = false;
                }
            }

            // With all variables good, the block gets either zero rows and no alarms, or exactly
            // one row holding the winner.
            if(bAllGood)
            {
                if(null == alarmMosBest)
                {
                    _activeAlarmsDataBlock.SetCountRows(0, globalContext);
                    _activeAlarmsDataBlock.SetActiveAlarms(null, globalContext);
                }
                else
                {
                    _activeAlarmsDataBlock.SetCountRows(1, globalContext);
                    _activeAlarmsDataBlock.SetActiveAlarms(new IAlarmMetaObjectStub3[]{alarmMosBest}, globalContext);
                }

                alarmTableElementCallParam.Set_alarmdatablock(_activeAlarmsDataBlock);
            }
            else
            {
                // When any read was bad, only the alarm list is cleared; the row count keeps its
                // old value and the element's data block is not reassigned.
                _activeAlarmsDataBlock.SetActiveAlarms(null, globalContext);
            }
        }

        private byte GetPriority(AlarmMetaObjectStub alarmMetaObjectStub)
        {
            IGlobalContext globalContext = _initParams.VisualizationInstance.GlobalContext;

            // The stub is turned back into an AlarmVariableInfo so the configuration can be found
            // in _htAlarms; the lookup depends on this new instance matching an existing
            // dictionary key.
            AlarmVariableInfo alarmVariableInfo = new AlarmVariableInfo(alarmMetaObjectStub, globalContext);

            IAlarm alarmConfig = null;
            if (_htAlarms.TryGetValue(alarmVariableInfo, out alarmConfig))
            {
                IAlarmClassObject alarmClassObject = GetAlarmClass(alarmConfig);

                return alarmClassObject.Priority;
            }

            // An alarm without a configuration gets 255, the largest byte, so under the lower-wins
            // rule it loses to any configured alarm with a smaller number.
            const byte PRIORITY_LOWEST = 255;
            return PRIORITY_LOWEST;
        }

        /// <summary>
        /// Returns LESS when the first alarm has the smaller priority number: 2 against 5 gives
        /// LESS, and 5 against 2 gives GREATER.
        /// </summary>
        private int ComparePriority(AlarmMetaObjectStub alarmMos1, AlarmMetaObjectStub alarmMos2)
        {
            byte bPriority1 = GetPriority(alarmMos1);
            byte bPriority2 = GetPriority(alarmMos2);

            int iResult = EQUAL;
            if(bPriority1 < bPriority2)
            {
                iResult = LESS;
            }
            else if(bPriority1 > bPriority2)
            {
                iResult = GREATER;
            }

            return iResult;
        }

        private int CompareTimestampActive(AlarmMetaObjectStub alarmMos1, AlarmMetaObjectStub alarmMos2)
        {
            IGlobalContext globalContext = _initParams.VisualizationInstance.GlobalContext;

            long lTimestampActive1 = alarmMos1.GetTimestampActive(globalContext);
            long lTimestampActive2 = alarmMos2.GetTimestampActive(globalContext);

            // Starts at LESS, which is kept when the first active timestamp is the smaller one;
            // equal values give EQUAL and a larger first value gives GREATER.
            int iResult = LESS;
            if(lTimestampActive1 == lTimestampActive2)
            {
                iResult = EQUAL;
            }
            else if(lTimestampActive1 > lTimestampActive2)
            {
                iResult = GREATER;
            }

            return iResult;
        }
    }
}
