/*
 * Holds a fixed snapshot of an alarm, filled through the setter methods, and answers the same
 * queries as the live alarm stub from those stored fields instead of from monitoring expressions.
 * The getters ignore their context argument and return whatever was last set; unset timestamps
 * read 0 and unset values read null. The current value is the stored trigger value, acknowledging
 * does nothing, and GetChecksum folds the base-class state, three timestamps and the three stored
 * values.
 */
namespace PELTELOR.ElreVia.VisuElementImplementationExtensions.AlarmTable.MetaObjectStubs
{
    using PELTELOR.ElreVia.ConvertedIECCode;

    using PELTELOR.ElreVia.Core;
    using PELTELOR.ElreVia.Core.Document;
    using PELTELOR.ElreVia.Core.ErrorHandling;
    using PELTELOR.ElreVia.Core.Manager;

    using PELTELOR.ElreVia.VisuGenerated;
    using PELTELOR.ElreVia.VisuInterfaceExtensions.AlarmTable;
    using PELTELOR.ElreVia.Core.Components;

    internal sealed class AlarmStorageMetaObjectStub : AbstractAlarmMetaObjectStub, IAlarmMetaObjectStub3, IAlarmStorageMetaObjectStub2
    {
        private long _lTimestampLast;
        private long _lTimestampAcknowledge;
        private long _lTimestampActive;
        private long _lTimestampInactive;
        private ITypedValue _triggerValue;
        private ITypedValue _latchVar1Value;
        private ITypedValue _latchVar2Value;

        /// <summary>
        /// Creates an empty snapshot; the ID and alarm group are base-class fields filled later
        /// through SetID and SetAlarmGroup.
        /// </summary>
        public AlarmStorageMetaObjectStub()
        {
        }

        #region IAlarmStorageMetaObjectStub2 Members

        public void SetTimestampLast(long lTimestamp)
        {
            _lTimestampLast = lTimestamp;
        }

        public void SetTimestampAcknowledge(long lTimestamp)
        {
            _lTimestampAcknowledge = lTimestamp;
        }

        public void SetTimestampActive(long lTimestamp)
        {
            _lTimestampActive = lTimestamp;
        }

        public void SetTimestampInactive(long lTimestamp)
        {
            _lTimestampInactive = lTimestamp;
        }
        public void SetID(long uiId)
        {
            _uiID = uiId;
        }

        public void SetAlarmGroup(string stId)
        {
            _stAlarmGroup = stId;
        }

        public void SetTriggerValue(ITypedValue value)
        {
            _triggerValue = value;
        }

        public void SetLatchVar1Value(ITypedValue value)
        {
            _latchVar1Value = value;
        }

        public void SetLatchVar2Value(ITypedValue value)
        {
            _latchVar2Value = value;
        }

        #endregion
        #region IAlarmMetaObjectStub Members

        /// <summary>
        /// Returns the value from SetTimestampLast, or 0 if it was never called; the context is not
        /// used.
        /// </summary>
        public long GetTimestampLast(IGlobalContext globalcontext)
        {
            return _lTimestampLast;
        }

        public long GetTimestampAcknowledge(IGlobalContext globalcontext)
        {
            return _lTimestampAcknowledge;
        }

        public long GetTimestampActive(IGlobalContext globalcontext)
        {
            return _lTimestampActive;
        }

        public long GetTimestampInactive(IGlobalContext globalcontext)
        {
            return _lTimestampInactive;
        }
        #endregion

        #region IAlarmMetaObjectStub3 Members

        /// <summary>
        /// Does nothing; the stored state and timestamps stay as they were set.
        /// </summary>
        public void SetAcknowledge(bool bAcknowledgeMultiple, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalcontext)
        {
        }

        /// <summary>
        /// Returns 0 when the context is not an IVisuGlobalContextProxy2. Otherwise the fold order
        /// is state, acknowledge, active and inactive timestamps, then trigger and the two latch
        /// values; the last timestamp is not included. The trigger and latch values must be set
        /// first, because ValueTypeBundle.GetChecksum calls GetValue on the object it receives.
        /// </summary>
        public long GetChecksum(IGlobalContext globalcontext)
        {
            long checksum = 0;
            if (globalcontext is IVisuGlobalContextProxy2)
            {
                IVisuGlobalContextProxy2 globalContext = (IVisuGlobalContextProxy2)globalcontext;
                checksum = globalContext.VisuFctAddChecksum(checksum, (long)_sState, globalcontext);

                checksum = AddChecksum(checksum, _lTimestampAcknowledge, globalContext, globalcontext);
                checksum = AddChecksum(checksum, _lTimestampActive, globalContext, globalcontext);
                checksum = AddChecksum(checksum, _lTimestampInactive, globalContext, globalcontext);

                checksum = globalContext.VisuFctAddChecksum(checksum, ValueTypeBundle.GetChecksum(_triggerValue), globalcontext);
                checksum = globalContext.VisuFctAddChecksum(checksum, ValueTypeBundle.GetChecksum(_latchVar1Value), globalcontext);
                checksum = globalContext.VisuFctAddChecksum(checksum, ValueTypeBundle.GetChecksum(_latchVar2Value), globalcontext);
            }
            return checksum;
        }

        /// <summary>
        /// Returns the stored trigger value, as this stub keeps no separate current value.
        /// </summary>
        public ITypedValue GetCurrentValue(IGlobalContext globalcontext)
        {
            return _triggerValue;
        }

        public ITypedValue GetTriggerValue(IGlobalContext globalcontext)
        {
            return _triggerValue;
        }

        public ITypedValue GetLatchVar1Value(IGlobalContext globalcontext)
        {
            return _latchVar1Value;
        }

        public ITypedValue GetLatchVar2Value(IGlobalContext globalcontext)
        {
            return _latchVar2Value;
        }

        #endregion
     
    }
}
