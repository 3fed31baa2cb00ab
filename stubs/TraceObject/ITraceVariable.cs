// Part of the stand-in for the platform: a variable of a trace object (part 086 TraceObject), as the
// device trace manager takes it, and the list of variables.
using System;
using System.Collections;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.TraceObject
{
    public interface ITraceVariable : ITraceMgrVariable
    {
        Guid guid { get; set; }

        string stGraphName { get; set; }

        bool bVisible { get; set; }

        Hashtable htPlotLib { get; set; }

        new ITraceMgrInfo tmiVariableInfo { get; set; }
    }

    public interface ITraceVariable2 : ITraceVariable, ITraceMgrVariable2
    {
        /// <summary>Whether the variable's graph is shown (one member for both bases).</summary>
        new bool bVisible { get; set; }

        /// <summary>The recorded time stamps and values.</summary>
        object[] Times { get; set; }

        object[] Values { get; set; }
    }

    public interface ITraceVariable3 : ITraceVariable2, ITraceMgrVariable3
    {
        IAxisSettings YAxisSettings { get; set; }
    }

    public interface ITraceVariableList : IEnumerable
    {
        ITraceVariable this[int nIndex] { get; set; }

        int Count { get; }

        int Add(ITraceVariable tv);

        void Insert(int nIndex, ITraceVariable tv);

        void Remove(ITraceVariable tv);

        void RemoveAt(int nIndex);

        bool Contains(ITraceVariable tv);

        int IndexOf(ITraceVariable tv);

        void Clear();

        void CopyTo(Array array, int nIndex);
    }
}
