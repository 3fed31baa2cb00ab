/*
 * Collects the element and attribute names used in the trace XML format. The values are
 * compile-time constants, so code that reads and code that writes trace XML share the same names.
 */
using System;

namespace PELTELOR.ElreVia.Trace
{
    public abstract class TraceXmlConstants
    {
		/// <summary>
		/// The root element name that identifies a trace document.
		/// </summary>
		public const String TAG_ROOT = "Trace"; // KEIN Versionswechsel -> oeffentlich machen um das laden falscher Tracefiles zu vermeiden

        /// <summary>
        /// The data-pair, timestamp and value names are one or two characters long, keeping
        /// repeated per-sample elements small.
        /// </summary>
        public const String TAG_TRACEMEMORYENTRY = "TraceMemoryEntry";
        public const String TAG_DATAPAIR = "DP";
        public const String TAG_TIMESTAMP = "t";
        public const String TAG_VALUE = "v";
        /// <summary>
        /// Names prefixed ATTR_ are attribute names, and names prefixed TAG_ are element names.
        /// </summary>
        public const String ATTR_TRACENAME = "Name";
        public const String ATTR_VARNAME = "VarName";
        public const String ATTR_TYPE = "Type";
        public const String ATTR_DRAWSPACENUMBER = "DrawSpaceNumber";
        public const String ATTR_GRAPHNUMBER = "GraphNumber";
        public const String ATTR_STARTTIMESTAMP = "StartTimeStamp";
        public const String ATTR_VARIABLEINDEX = "VariableIndex";
		public const String ATTR_VERSION = "Version";
		public const String TAG_TRACECONFIGURATION = "TraceConfiguration";
        public const String TAG_TRACEDATA = "TraceData";
        public const String TAG_TRACEVARIABLE = "TraceVariable";
        public const String TAG_VALUES = "Values";
        public const String TAG_TIMESTAMPS = "Timestamps";
        public const String TAG_TRACERECORD = "TraceRecord";
        public const String TAG_TRIGGERSTATE = "TriggerState";
        public const String TAG_STARTTIME = "StartTime";
        public const String TAG_TRIGGERSTARTDATE = "TriggerStartDate";
        public const String TAG_TRIGGERTIMESTAMP = "TriggerTimeStamp";
        public const String TAG_TRIGGERHISTORY = "TriggerHistory";
    }

}
