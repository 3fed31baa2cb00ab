/*
 * Holds the status of a trace as plain read-write properties for ITraceMgrStatus, with no
 * validation or logic; each getter returns exactly what was last set.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.VisuElementImplementationExtensions.Trace
{
    internal sealed class TraceMgrStatus : ITraceMgrStatus
    {
        private PacketState _packetState;
        private ulong _ulTraceStartTimeStamp;
        private TriggerState _triggerState;
        private ulong _ulTriggerTimeStamp;
        /// <summary>
        /// Defaults to DateTime.MinValue until it is assigned.
        /// </summary>
        private DateTime _triggerStartDate;
        /// <summary>
        /// Not initialized here, so the history is null until a list is assigned, and readers must
        /// handle null. The setter stores the caller's list instance, so later changes made through
        /// either reference are shared.
        /// </summary>
        private List<ulong> _lstTriggerTimeStampHistory;

        public PacketState psPacketState
        {
            get { return _packetState; }
            set { _packetState = value; }
        }

        public ulong ulTraceStartTimeStamp
        {
            get { return _ulTraceStartTimeStamp; }
            set { _ulTraceStartTimeStamp = value; }
        }

        public TriggerState tsTriggerState
        {
            get { return _triggerState; }
            set { _triggerState = value; }
        }

        public ulong ulTriggerTimeStamp
        {
            get { return _ulTriggerTimeStamp; }
            set { _ulTriggerTimeStamp = value; }
        }

        public DateTime dtTriggerStartDate
        {
            get { return _triggerStartDate; }
            set { _triggerStartDate = value; }
        }

        /// <summary>
        /// Holds the timestamps at which the a trigger occurs.
        /// </summary>
        public List<ulong> alTriggerTimeStampHistory
        {
            get { return _lstTriggerTimeStampHistory; }
            set { _lstTriggerTimeStampHistory = value; }
        }
    }
}
