// Part of the stand-in for the platform: the record of a trace object (part 086 TraceObject), its packet
// settings, trigger and variables as the device trace manager takes them, and the list of records.
using System;
using System.Collections;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.TraceObject
{
    public interface ITraceRecord : ITraceMgrPacket
    {
        ITraceVariableList VariableList { get; set; }

        Hashtable htPlotLib { get; set; }

        string stTriggerLevel { get; set; }

        Guid guidPOU { get; set; }

        bool bMicroSeconds { get; set; }

        bool bAutostart { get; set; }

        bool bGenerateVisuCode { get; set; }

        bool bVisible { get; set; }

        bool bSelected { get; set; }

        string stRecordName { get; set; }

        new ITraceMgrInfo tmiTrigger { get; set; }

        new ITraceMgrInfo tmiCondition { get; set; }

        new ITraceMgrStatus tmsStatus { get; set; }
    }

    public interface ITraceRecord2 : ITraceRecord, ITraceMgrPacket2
    {
        bool GetTriggerLevel(out ulong ulTriggerLevel);

        void SetTriggerLevel(ulong ulTriggerLevel);
    }

    public interface ITraceRecord3 : ITraceRecord2, ITraceMgrPacket3
    {
        IAppearanceSettings Appearance { get; set; }
    }

    public interface ITraceRecord4 : ITraceRecord3
    {
        Hashtable GetLegacyPlotLibConfig();

        void ResetAppearance();

        void UseAsDefaultAppearance();
    }

    public interface ITraceRecord5 : ITraceRecord4
    {
        Hashtable GetLegacyPlotLibConfig();

        void UpdatePostTriggerSamples();
    }

    public interface ITraceRecordList : IEnumerable
    {
        ITraceRecord this[int nIndex] { get; set; }

        int Count { get; }

        int Add(ITraceRecord tr);

        void Insert(int nIndex, ITraceRecord tr);

        void Remove(ITraceRecord tr);

        void RemoveAt(int nIndex);

        bool Contains(ITraceRecord tr);

        int IndexOf(ITraceRecord tr);

        void Clear();

        void CopyTo(Array array, int nIndex);
    }
}
