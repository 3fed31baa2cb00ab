/*
 * Exposes a live alarm's state to the alarm table by forwarding each query to the
 * AlarmMonitoringExpressions object given at construction, which owns the values and timestamps.
 * The constructor copies the alarm's ID and alarm group from the AlarmVariableInfo into base-class
 * fields, so the stub carries its identity itself but reads everything else on demand. GetChecksum
 * folds the base-class state, three timestamps and four values into one number so a caller can
 * tell whether the row changed. Acknowledging is also passed through to the expressions object.
 */
namespace PELTELOR.ElreVia.VisuElementImplementationExtensions.AlarmTable.MetaObjectStubs
{
    using PELTELOR.ElreVia.ConvertedIECCode;

    using PELTELOR.ElreVia.Core;
    using PELTELOR.ElreVia.Core.Document;
    using PELTELOR.ElreVia.Core.ErrorHandling;
    using PELTELOR.ElreVia.Core.Manager;

    using PELTELOR.ElreVia.VisuGen2C;
    using PELTELOR.ElreVia.VisuGenerated;
    using PELTELOR.ElreVia.VisuInterfaceExtensions.AlarmTable;
    using PELTELOR.ElreVia.Core.Components;


    internal sealed class AlarmMetaObjectStub : AbstractAlarmMetaObjectStub, IAlarmMetaObjectStub3
    {
        /// <summary>
        /// Source for every value, timestamp and acknowledge call; it is set once in the
        /// constructor and never replaced.
        /// </summary>
        private AlarmMonitoringExpressions _alarmMonitoringExpressions;

        #region constructors and destructors
        internal AlarmMetaObjectStub(AlarmVariableInfo alarmVariableInfo, AlarmMonitoringExpressions alarmMonitoringExpressions)
        {
            _uiID = alarmVariableInfo.GetId();
            _stAlarmGroup = alarmVariableInfo.GetAlarmGroup();
            _alarmMonitoringExpressions = alarmMonitoringExpressions;
        }
        #endregion

        #region IAlarmMetaObjectStub3 Members

        public void SetAcknowledge(bool bAcknowledgeMultiple, IGlobalContext globalcontext)
        {
            _alarmMonitoringExpressions.SetAcknowledge(bAcknowledgeMultiple, globalcontext);
        }

        /// <summary>
        /// Starts at 0 and stays 0 when the context is not an IVisuGlobalContextProxy2, since the
        /// folding function lives on that interface. Otherwise it folds, in this order, the state,
        /// the acknowledge, active and inactive timestamps, then the hashes of the current, trigger
        /// and both latch values.
        /// </summary>
        public long GetChecksum(PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalcontext)
        {
            long checksum = 0;
            if (globalcontext is IVisuGlobalContextProxy2)
            {
                IVisuGlobalContextProxy2 globalContext = (IVisuGlobalContextProxy2)globalcontext;
                checksum = globalContext.VisuFctAddChecksum(checksum, (long)_sState, globalcontext);

                long lTimestamp = 0;
                lTimestamp = _alarmMonitoringExpressions.GetTimestampAcknowledge(globalcontext);
                checksum = AddChecksum(lTimestamp, checksum, globalContext, globalcontext);

                lTimestamp = _alarmMonitoringExpressions.GetTimestampActive(globalcontext);
                checksum = AddChecksum(lTimestamp, checksum, globalContext, globalcontext);

                lTimestamp = _alarmMonitoringExpressions.GetTimestampInactive(globalcontext);
                checksum = AddChecksum(lTimestamp, checksum, globalContext, globalcontext);

                // Each value goes through ValueTypeBundle.GetChecksum, which hashes the held
                // value, or the string "null" when none is held.
                ValueTypeBundle valueBundle = _alarmMonitoringExpressions.GetCurrentValue();
                checksum = globalContext.VisuFctAddChecksum(checksum, ValueTypeBundle.GetChecksum(valueBundle), globalcontext);

                valueBundle = _alarmMonitoringExpressions.GetTriggerValue(globalcontext);
                checksum = globalContext.VisuFctAddChecksum(checksum, ValueTypeBundle.GetChecksum(valueBundle), globalcontext);

                valueBundle = _alarmMonitoringExpressions.GetLatchVariable1Value(globalcontext);
                checksum = globalContext.VisuFctAddChecksum(checksum, ValueTypeBundle.GetChecksum(valueBundle), globalcontext);

                valueBundle = _alarmMonitoringExpressions.GetLatchVariable2Value(globalcontext);
                checksum = globalContext.VisuFctAddChecksum(checksum, ValueTypeBundle.GetChecksum(valueBundle), globalcontext);

            }
            return checksum;
        }


        /// <summary>
        /// The context argument is not passed on; the current value is read without it.
        /// </summary>
        public ITypedValue GetCurrentValue(PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalcontext)
        {
            return _alarmMonitoringExpressions.GetCurrentValue();
        }

        public ITypedValue GetTriggerValue(IGlobalContext globalcontext)
        {
            return _alarmMonitoringExpressions.GetTriggerValue(globalcontext);
        }

        public ITypedValue GetLatchVar1Value(PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalcontext)
        {
            return _alarmMonitoringExpressions.GetLatchVariable1Value(globalcontext);
        }

        public ITypedValue GetLatchVar2Value(PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalcontext)
        {
            return _alarmMonitoringExpressions.GetLatchVariable2Value(globalcontext);
        }

        /// <summary>
        /// Returned to callers but not part of GetChecksum, so a change of this timestamp alone
        /// does not alter the checksum.
        /// </summary>
        public long GetTimestampLast(PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalcontext)
        {
            return _alarmMonitoringExpressions.GetTimestampLast(globalcontext);
        }

        public long GetTimestampAcknowledge(PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalcontext)
        {
            return _alarmMonitoringExpressions.GetTimestampAcknowledge(globalcontext);
        }

        public long GetTimestampActive(PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalcontext)
        {
            return _alarmMonitoringExpressions.GetTimestampActive(globalcontext);
        }

        public long GetTimestampInactive(PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalcontext)
        {
            return _alarmMonitoringExpressions.GetTimestampInactive(globalcontext);
        }

        #endregion

    }
}
