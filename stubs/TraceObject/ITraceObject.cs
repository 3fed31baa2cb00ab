// Part of the stand-in for the platform: a trace object (part 086 TraceObject).
using System;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.TraceObject
{
    public interface ITraceObject : IObject
    {
        /// <summary>The object whose code the trace is compiled with (the trace object itself).</summary>
        Guid ApplicationGuid { get; }
    }

    public interface ITraceObject2 : ITraceObject
    {
        ITraceSettings TraceSettings { get; set; }

        ITraceRecordList RecordList { get; set; }
    }

    public interface ITraceObject3 : ITraceObject2
    {
        ITraceRecord CreateTraceRecord();

        ITraceVariable CreateTraceVariable();
    }

    public interface ITraceObject4 : ITraceObject3
    {
        /// <summary>Gives the generated trace code new ids (all of them unless bVisuOnly).</summary>
        void UpdateGuids(string stName, bool bVisuOnly);
    }

    public interface ITraceObject5 : ITraceObject4, PELTELOR.ElreVia.Core.Online.ITraceObjectFactory
    {
        ITraceTypeHelper GetTypeHelper();
    }

    public interface ITraceObject6 : ITraceObject5
    {
        /// <summary>The trace's one record: its packet settings, trigger, variables and appearance.</summary>
        ITraceRecord Record { get; set; }

        bool HasVisuRecords { get; }
    }

    public interface ITraceObject7 : ITraceObject6, PELTELOR.ElreVia.Core.LanguageModel.ILanguageModelProvider
    {
        void PutApplicationModel();
    }
}
