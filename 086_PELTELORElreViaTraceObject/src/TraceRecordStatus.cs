/*
 * Persistent status of one trace record: packet state, trace start timestamp, trigger state,
 * trigger start date and latest trigger timestamp. Setting the trigger timestamp also logs its
 * offset from the start timestamp in a history list, so the start timestamp must be set first for
 * the offsets to be meaningful.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.TraceObject
{
  [StorageVersion("3.3.0.0")]
  [TypeGuid("{A9F0FED2-7BEA-468b-A163-C84948F9D008}")]
  public class TraceRecordStatus : GenericObject2, ITraceMgrStatus
  {
    private PacketState _psPacketStatus;
    private ulong _ulTraceStartTimeStamp;
    private TriggerState _tsTriggerState;
    /// <summary>
    /// DateTime.MinValue until assigned.
    /// </summary>
    private DateTime _dtTriggerStartDate = DateTime.MinValue;
    private ulong _ulTriggerTimeStamp;
    private List<ulong> _alTriggerTimeStampHistory;

    #region ITraceMgrStatus Members

    [DefaultDuplication(DuplicationMethod.Deep)]
    public PacketState psPacketState
    {
      get { return this._psPacketStatus; }
      set { this._psPacketStatus = value; }
    }

    [DefaultDuplication(DuplicationMethod.Deep)]
    public ulong ulTraceStartTimeStamp
    {
      get { return this._ulTraceStartTimeStamp; }
      set { this._ulTraceStartTimeStamp = value; }
    }

    [DefaultDuplication(DuplicationMethod.Deep)]
    public TriggerState tsTriggerState
    {
      get { return this._tsTriggerState; }
      set { this._tsTriggerState = value; }
    }

    [DefaultDuplication(DuplicationMethod.Deep)]
    public DateTime dtTriggerStartDate
    {
      get { return this._dtTriggerStartDate; }
      set { this._dtTriggerStartDate = value; }
    }

    [DefaultDuplication(DuplicationMethod.Deep)]
    public ulong ulTriggerTimeStamp
    {
      get { return this._ulTriggerTimeStamp; }
      // Example: start 1000, trigger 1500 adds 500; setting 1500 again adds nothing; 800 or 0 is
      // stored as the trigger but adds no entry.
      set
      {
        // The list is created on the first trigger set even when no entry follows; before that the
        // history getter returns null.
        if (this._alTriggerTimeStampHistory == null) this._alTriggerTimeStampHistory = new List<ulong>();
        this._ulTriggerTimeStamp = value;
        if ((this._ulTriggerTimeStamp != 0) && (this._ulTriggerTimeStamp > this._ulTraceStartTimeStamp))
        {
          ulong delta = this._ulTriggerTimeStamp - this._ulTraceStartTimeStamp;
          if (!this._alTriggerTimeStampHistory.Contains(delta))
            this._alTriggerTimeStampHistory.Add(delta);
        }
      }
    }

    [DefaultDuplication(DuplicationMethod.Deep)]
    public List<ulong> alTriggerTimeStampHistory
    {
      get { return this._alTriggerTimeStampHistory; }
      // Replaces the list wholesale; after setting null, the next trigger set creates a fresh
      // empty list.
      set { this._alTriggerTimeStampHistory = value; }
    }

    #endregion
  }
}
