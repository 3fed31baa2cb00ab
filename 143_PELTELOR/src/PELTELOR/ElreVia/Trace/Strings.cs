/*
 * Gives typed access to the trace editor's localized texts. Each static property passes its own
 * name as the key to one shared ResourceManager, which reads the "PELTELOR.ElreVia.Trace.Strings"
 * resources of this assembly, with the Culture property as the lookup culture. The manager is
 * built on the first read of ResourceManager and reused after that, so setting Culture, not
 * building a new manager, is how the language is switched. No property caches or formats anything
 * itself: every read goes to the manager again, so a later change of Culture shows on the next
 * read.
 */
namespace PELTELOR.ElreVia.Trace {
    using System;

    /// <summary>
    ///   The localized texts of the trace editor (Strings.resx beside this file).
    /// </summary>
    internal class Strings {

        /// <summary>
        /// Stays null until ResourceManager is first read; only that getter assigns it.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;

        /// <summary>
        /// Creates the manager lazily with the base name PELTELOR.ElreVia.Trace.Strings and this
        /// class's assembly. The base name must match the name of the embedded resources, otherwise
        /// a lookup throws MissingManifestResourceException when no usable resources are found.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                // ReferenceEquals tests for null without any equality operator of ResourceManager
                // taking part.
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("PELTELOR.ElreVia.Trace.Strings", typeof(Strings).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Passed to every GetString call. When it is left null, ResourceManager uses the current
        /// thread's UI culture, and a missing entry falls back through the parent cultures to the
        /// neutral resources.
        /// </summary>
        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        /// <summary>
        /// The key and the property name are the same literal, so renaming only the property leaves
        /// the lookup on the old key; both must change together.
        /// </summary>
        internal static string AppearanceSavedAsDefault {
            get { return ResourceManager.GetString("AppearanceSavedAsDefault", Culture); }
        }

        /// <summary>
        /// Returns null, not an empty string, when neither Culture nor any culture it falls back to
        /// holds this key.
        /// </summary>
        internal static string BufferSize {
            get { return ResourceManager.GetString("BufferSize", Culture); }
        }

        /// <summary>
        /// The _2 ending is part of the key itself, so the resource entry must be named
        /// CSV_ErrorMsg_2 exactly.
        /// </summary>
        internal static string CSV_ErrorMsg_2 {
            get { return ResourceManager.GetString("CSV_ErrorMsg_2", Culture); }
        }

        /// <summary>
        /// While the manager's IgnoreCase stays at its default of false, the lookup is
        /// case-sensitive and the entry's casing must match.
        /// </summary>
        internal static string CSV_InvalidBool_2 {
            get { return ResourceManager.GetString("CSV_InvalidBool_2", Culture); }
        }

        /// <summary>
        /// Nothing here caches the text; each read calls GetString again with the Culture in force
        /// at that moment.
        /// </summary>
        internal static string CSV_InvalidBufferEntries {
            get { return ResourceManager.GetString("CSV_InvalidBufferEntries", Culture); }
        }

        internal static string CSV_InvalidDouble_2 {
            get { return ResourceManager.GetString("CSV_InvalidDouble_2", Culture); }
        }

        /// <summary>
        /// The _3 ending belongs to the key, just as the _2 endings of the neighbouring CSV_
        /// entries do.
        /// </summary>
        internal static string CSV_InvalidFlag_3 {
            get { return ResourceManager.GetString("CSV_InvalidFlag_3", Culture); }
        }

        /// <summary>
        /// A caller that keeps the returned string keeps the text of the culture read at that time,
        /// not of a later change.
        /// </summary>
        internal static string CSV_InvalidHeader {
            get { return ResourceManager.GetString("CSV_InvalidHeader", Culture); }
        }

        internal static string CSV_InvalidHex_2 {
            get { return ResourceManager.GetString("CSV_InvalidHex_2", Culture); }
        }

        internal static string CSV_InvalidMeasurement {
            get { return ResourceManager.GetString("CSV_InvalidMeasurement", Culture); }
        }

        /// <summary>
        /// A read-only property: its text changes only through the resources or through Culture.
        /// </summary>
        internal static string CSV_InvalidNCycles {
            get { return ResourceManager.GetString("CSV_InvalidNCycles", Culture); }
        }

        internal static string CSV_InvalidTimestamp {
            get { return ResourceManager.GetString("CSV_InvalidTimestamp", Culture); }
        }

        internal static string CSV_InvalidTriggerEdge {
            get { return ResourceManager.GetString("CSV_InvalidTriggerEdge", Culture); }
        }

        internal static string CSV_InvalidTriggerFlags {
            get { return ResourceManager.GetString("CSV_InvalidTriggerFlags", Culture); }
        }

        /// <summary>
        /// Like every property here, its first read also creates the shared manager if no read came
        /// before.
        /// </summary>
        internal static string CSV_InvalidTriggerPosition {
            get { return ResourceManager.GetString("CSV_InvalidTriggerPosition", Culture); }
        }

        internal static string CSV_InvalidTypeClass {
            get { return ResourceManager.GetString("CSV_InvalidTypeClass", Culture); }
        }

        internal static string CSV_InvalidUInt_2 {
            get { return ResourceManager.GetString("CSV_InvalidUInt_2", Culture); }
        }

        internal static string CSV_InvalidULong_2 {
            get { return ResourceManager.GetString("CSV_InvalidULong_2", Culture); }
        }

        internal static string CSV_InvalidVariableData {
            get { return ResourceManager.GetString("CSV_InvalidVariableData", Culture); }
        }

        /// <summary>
        /// Returns the resource text unchanged; this class fills in no arguments and does no
        /// formatting.
        /// </summary>
        internal static string CSV_OnlineManagerTooOld {
            get { return ResourceManager.GetString("CSV_OnlineManagerTooOld", Culture); }
        }

        /// <summary>
        /// The _1 ending is kept in the key, so the entry must carry it too.
        /// </summary>
        internal static string CSV_UnexpectedEOI_1 {
            get { return ResourceManager.GetString("CSV_UnexpectedEOI_1", Culture); }
        }

        internal static string CSV_UnexpectedInputExpectedEOL_1 {
            get { return ResourceManager.GetString("CSV_UnexpectedInputExpectedEOL_1", Culture); }
        }

        internal static string CSV_UnexpectedInputExpectedKey_1 {
            get { return ResourceManager.GetString("CSV_UnexpectedInputExpectedKey_1", Culture); }
        }

        internal static string CSV_UnexpectedInputExpectedValue_1 {
            get { return ResourceManager.GetString("CSV_UnexpectedInputExpectedValue_1", Culture); }
        }

        /// <summary>
        /// The command's description and name come from two keys; if one is missing, only that
        /// property yields null.
        /// </summary>
        internal static string Cmd_AddVariable_Description {
            get { return ResourceManager.GetString("Cmd_AddVariable_Description", Culture); }
        }

        internal static string Cmd_AddVariable_Name {
            get { return ResourceManager.GetString("Cmd_AddVariable_Name", Culture); }
        }

        /// <summary>
        /// Each key of the pair is looked up on its own, and neither falls back to the other.
        /// </summary>
        internal static string Cmd_AutoFit_Description {
            get { return ResourceManager.GetString("Cmd_AutoFit_Description", Culture); }
        }

        internal static string Cmd_AutoFit_Name {
            get { return ResourceManager.GetString("Cmd_AutoFit_Name", Culture); }
        }

        internal static string Cmd_Configuration_Description {
            get { return ResourceManager.GetString("Cmd_Configuration_Description", Culture); }
        }

        internal static string Cmd_Configuration_Name {
            get { return ResourceManager.GetString("Cmd_Configuration_Name", Culture); }
        }

        /// <summary>
        /// This key ends in _Desc, not _Description like the other commands, and is used as it
        /// stands.
        /// </summary>
        internal static string Cmd_ExportSymbolicTraceCfg_Desc {
            get { return ResourceManager.GetString("Cmd_ExportSymbolicTraceCfg_Desc", Culture); }
        }

        internal static string Cmd_ExportSymbolicTraceCfg_Name {
            get { return ResourceManager.GetString("Cmd_ExportSymbolicTraceCfg_Name", Culture); }
        }

        /// <summary>
        /// A single key with no _Name or _Description partner, unlike the other Cmd_ entries around
        /// it.
        /// </summary>
        internal static string Cmd_HideInstancePaths {
            get { return ResourceManager.GetString("Cmd_HideInstancePaths", Culture); }
        }

        /// <summary>
        /// Cmd_StartTrace and Cmd_StopTrace are two independent keys; the manager knows no link
        /// between them.
        /// </summary>
        internal static string Cmd_StartTrace {
            get { return ResourceManager.GetString("Cmd_StartTrace", Culture); }
        }

        internal static string Cmd_StopTrace {
            get { return ResourceManager.GetString("Cmd_StopTrace", Culture); }
        }

        /// <summary>
        /// A plain key with no prefix; the entry name is just Comment.
        /// </summary>
        internal static string Comment {
            get { return ResourceManager.GetString("Comment", Culture); }
        }

        /// <summary>
        /// CompressTrace uses Description and Name endings without underscores, unlike the Cmd_
        /// pairs.
        /// </summary>
        internal static string CompressTraceDescription {
            get { return ResourceManager.GetString("CompressTraceDescription", Culture); }
        }

        internal static string CompressTraceName {
            get { return ResourceManager.GetString("CompressTraceName", Culture); }
        }

        /// <summary>
        /// The same word ends Cmd_Configuration_Name, yet this is a separate key with its own
        /// entry.
        /// </summary>
        internal static string Configuration {
            get { return ResourceManager.GetString("Configuration", Culture); }
        }

        /// <summary>
        /// DifToMostRecentAfter and DifToMostRecentBefore differ only in their last word, and each
        /// needs its own entry.
        /// </summary>
        internal static string DifToMostRecentAfter {
            get { return ResourceManager.GetString("DifToMostRecentAfter", Culture); }
        }

        internal static string DifToMostRecentBefore {
            get { return ResourceManager.GetString("DifToMostRecentBefore", Culture); }
        }

        internal static string DownloadTraceDescription {
            get { return ResourceManager.GetString("DownloadTraceDescription", Culture); }
        }

        internal static string DownloadTraceName {
            get { return ResourceManager.GetString("DownloadTraceName", Culture); }
        }

        internal static string EditAppearance {
            get { return ResourceManager.GetString("EditAppearance", Culture); }
        }

        /// <summary>
        /// The Err prefix without an underscore here and the Err_ keys further down are different
        /// keys; both are kept exactly as written.
        /// </summary>
        internal static string ErrInvalidFormat {
            get { return ResourceManager.GetString("ErrInvalidFormat", Culture); }
        }

        internal static string ErrLengthNotPositive {
            get { return ResourceManager.GetString("ErrLengthNotPositive", Culture); }
        }

        internal static string ErrMinNotLessThanMax {
            get { return ResourceManager.GetString("ErrMinNotLessThanMax", Culture); }
        }

        internal static string ErrTickMarkDistanceNotPositive {
            get { return ResourceManager.GetString("ErrTickMarkDistanceNotPositive", Culture); }
        }

        internal static string ErrTickMarkDistanceTooLarge {
            get { return ResourceManager.GetString("ErrTickMarkDistanceTooLarge", Culture); }
        }

        internal static string ErrTickMarkDistanceTooSmall {
            get { return ResourceManager.GetString("ErrTickMarkDistanceTooSmall", Culture); }
        }

        internal static string ErrTickMarkSubdivisionsNotPositive {
            get { return ResourceManager.GetString("ErrTickMarkSubdivisionsNotPositive", Culture); }
        }

        internal static string ErrTickMarkSubdivisionsTooMany {
            get { return ResourceManager.GetString("ErrTickMarkSubdivisionsTooMany", Culture); }
        }

        /// <summary>
        /// ErrUncaughtException_1 keeps its _1 ending as part of the key.
        /// </summary>
        internal static string ErrUncaughtException_1 {
            get { return ResourceManager.GetString("ErrUncaughtException_1", Culture); }
        }

        /// <summary>
        /// Written with an underscore after Err, this is a different key from the ErrXxx ones
        /// above.
        /// </summary>
        internal static string Err_ComplexBitAccessNotSupported {
            get { return ResourceManager.GetString("Err_ComplexBitAccessNotSupported", Culture); }
        }

        internal static string Err_Condition {
            get { return ResourceManager.GetString("Err_Condition", Culture); }
        }

        internal static string Err_Creating_Symbolic_TraceCfg_1 {
            get { return ResourceManager.GetString("Err_Creating_Symbolic_TraceCfg_1", Culture); }
        }

        /// <summary>
        /// Err_In_Condition_Var_1, Err_In_Trace_Var_1 and Err_In_Trigger_Var_1 differ only in their
        /// middle word, and each is resolved on its own.
        /// </summary>
        internal static string Err_In_Condition_Var_1 {
            get { return ResourceManager.GetString("Err_In_Condition_Var_1", Culture); }
        }

        internal static string Err_In_Trace_Var_1 {
            get { return ResourceManager.GetString("Err_In_Trace_Var_1", Culture); }
        }

        internal static string Err_In_Trigger_Var_1 {
            get { return ResourceManager.GetString("Err_In_Trigger_Var_1", Culture); }
        }

        internal static string Err_InvalidExpression {
            get { return ResourceManager.GetString("Err_InvalidExpression", Culture); }
        }

        internal static string Err_InvalidParameter {
            get { return ResourceManager.GetString("Err_InvalidParameter", Culture); }
        }

        internal static string Err_InvalidParameterType {
            get { return ResourceManager.GetString("Err_InvalidParameterType", Culture); }
        }

        /// <summary>
        /// Err_MonitoringAttributeIsMissing and MonitoringAttributeMissing further down are
        /// distinct keys with distinct entries.
        /// </summary>
        internal static string Err_MonitoringAttributeIsMissing {
            get { return ResourceManager.GetString("Err_MonitoringAttributeIsMissing", Culture); }
        }

        internal static string Err_MonitoringNotSupportedByDevice {
            get { return ResourceManager.GetString("Err_MonitoringNotSupportedByDevice", Culture); }
        }

        internal static string Err_NonASCIICharacters {
            get { return ResourceManager.GetString("Err_NonASCIICharacters", Culture); }
        }

        internal static string Err_Param_In_Symbolic_TraceCfg {
            get { return ResourceManager.GetString("Err_Param_In_Symbolic_TraceCfg", Culture); }
        }

        internal static string Err_ParameterNotFound {
            get { return ResourceManager.GetString("Err_ParameterNotFound", Culture); }
        }

        internal static string Err_TraceVar {
            get { return ResourceManager.GetString("Err_TraceVar", Culture); }
        }

        internal static string Err_TriggerVar {
            get { return ResourceManager.GetString("Err_TriggerVar", Culture); }
        }

        /// <summary>
        /// A long key is looked up just as it is; no shortening or mapping happens on the way.
        /// </summary>
        internal static string ExpectedTriggerLevelForAnalogTrigger {
            get { return ResourceManager.GetString("ExpectedTriggerLevelForAnalogTrigger", Culture); }
        }

        internal static string FileExportSymbolicTraceConfigTitle {
            get { return ResourceManager.GetString("FileExportSymbolicTraceConfigTitle", Culture); }
        }

        /// <summary>
        /// FileFilterCSV, FileFilterTrace, FileFilterTraceConfig and FileFilterTxt each need their
        /// own entry, and each text is returned as stored.
        /// </summary>
        internal static string FileFilterCSV {
            get { return ResourceManager.GetString("FileFilterCSV", Culture); }
        }

        internal static string FileFilterTrace {
            get { return ResourceManager.GetString("FileFilterTrace", Culture); }
        }

        internal static string FileFilterTraceConfig {
            get { return ResourceManager.GetString("FileFilterTraceConfig", Culture); }
        }

        internal static string FileFilterTxt {
            get { return ResourceManager.GetString("FileFilterTxt", Culture); }
        }

        /// <summary>
        /// FileOpenTitle and FileSaveTitle are separate keys, resolved again on each read.
        /// </summary>
        internal static string FileOpenTitle {
            get { return ResourceManager.GetString("FileOpenTitle", Culture); }
        }

        internal static string FileSaveTitle {
            get { return ResourceManager.GetString("FileSaveTitle", Culture); }
        }

        internal static string FindValueByMouse {
            get { return ResourceManager.GetString("FindValueByMouse", Culture); }
        }

        internal static string GenerateVisuCode {
            get { return ResourceManager.GetString("GenerateVisuCode", Culture); }
        }

        /// <summary>
        /// InvalidBufferSizeRange_2 has a _2 ending while InvalidBufferSizeSyntax below has none;
        /// both are kept as they stand.
        /// </summary>
        internal static string InvalidBufferSizeRange_2 {
            get { return ResourceManager.GetString("InvalidBufferSizeRange_2", Culture); }
        }

        internal static string InvalidBufferSizeSyntax {
            get { return ResourceManager.GetString("InvalidBufferSizeSyntax", Culture); }
        }

        internal static string InvalidPostTriggerSyntax {
            get { return ResourceManager.GetString("InvalidPostTriggerSyntax", Culture); }
        }

        internal static string InvalidRefreshRateRange_2 {
            get { return ResourceManager.GetString("InvalidRefreshRateRange_2", Culture); }
        }

        internal static string InvalidRefreshRateSyntax {
            get { return ResourceManager.GetString("InvalidRefreshRateSyntax", Culture); }
        }

        /// <summary>
        /// InvalidTraceBufferSizeRange_2 is not InvalidBufferSizeRange_2: the extra Trace makes it
        /// a different key.
        /// </summary>
        internal static string InvalidTraceBufferSizeRange_2 {
            get { return ResourceManager.GetString("InvalidTraceBufferSizeRange_2", Culture); }
        }

        internal static string InvalidTraceBufferSizeSyntax {
            get { return ResourceManager.GetString("InvalidTraceBufferSizeSyntax", Culture); }
        }

        internal static string InvalidTriggerLevel {
            get { return ResourceManager.GetString("InvalidTriggerLevel", Culture); }
        }

        internal static string InvalidTriggerLevelType {
            get { return ResourceManager.GetString("InvalidTriggerLevelType", Culture); }
        }

        internal static string LoadTraceDescription {
            get { return ResourceManager.GetString("LoadTraceDescription", Culture); }
        }

        /// <summary>
        /// The key is LoadTraceMenueName as spelled, and the entry must carry that same spelling.
        /// </summary>
        internal static string LoadTraceMenueName {
            get { return ResourceManager.GetString("LoadTraceMenueName", Culture); }
        }

        internal static string LowerLimitGTUpperLimit {
            get { return ResourceManager.GetString("LowerLimitGTUpperLimit", Culture); }
        }

        internal static string MonitoringAttributeMissing {
            get { return ResourceManager.GetString("MonitoringAttributeMissing", Culture); }
        }

        internal static string MultiChannel {
            get { return ResourceManager.GetString("MultiChannel", Culture); }
        }

        /// <summary>
        /// NoTaskDefined here and TaskNotDefined further down are two keys, each resolved on its
        /// own.
        /// </summary>
        internal static string NoTaskDefined {
            get { return ResourceManager.GetString("NoTaskDefined", Culture); }
        }

        internal static string NoTraceOnline {
            get { return ResourceManager.GetString("NoTraceOnline", Culture); }
        }

        internal static string NoTriggerLevelAllowedForBooleanTrigger {
            get { return ResourceManager.GetString("NoTriggerLevelAllowedForBooleanTrigger", Culture); }
        }

        internal static string NotATraceVariable {
            get { return ResourceManager.GetString("NotATraceVariable", Culture); }
        }

        internal static string NumericValueExpected {
            get { return ResourceManager.GetString("NumericValueExpected", Culture); }
        }

        /// <summary>
        /// OnErrInvalidPacketHandle starts with OnErr while the two keys after it start with
        /// OnlErr; all three are matched exactly.
        /// </summary>
        internal static string OnErrInvalidPacketHandle {
            get { return ResourceManager.GetString("OnErrInvalidPacketHandle", Culture); }
        }

        internal static string OnlErrWatchError {
            get { return ResourceManager.GetString("OnlErrWatchError", Culture); }
        }

        internal static string OnlErrWatchesNotRegistered {
            get { return ResourceManager.GetString("OnlErrWatchesNotRegistered", Culture); }
        }

        /// <summary>
        /// OnlineListDescription and OnlineListName form another description and name pair without
        /// underscores.
        /// </summary>
        internal static string OnlineListDescription {
            get { return ResourceManager.GetString("OnlineListDescription", Culture); }
        }

        internal static string OnlineListName {
            get { return ResourceManager.GetString("OnlineListName", Culture); }
        }

        internal static string OverwriteExistingOnlineTrace {
            get { return ResourceManager.GetString("OverwriteExistingOnlineTrace", Culture); }
        }

        /// <summary>
        /// Parameter is a key of its own; TraceParameterCategory further down is a separate entry.
        /// </summary>
        internal static string Parameter {
            get { return ResourceManager.GetString("Parameter", Culture); }
        }

        internal static string PostTrigger {
            get { return ResourceManager.GetString("PostTrigger", Culture); }
        }

        /// <summary>
        /// Record, RecordCondition and the keys that extend them are all distinct entries, not
        /// prefixes of one another.
        /// </summary>
        internal static string Record {
            get { return ResourceManager.GetString("Record", Culture); }
        }

        internal static string RecordCondition {
            get { return ResourceManager.GetString("RecordCondition", Culture); }
        }

        internal static string RecordConditionContainsPointerDeRef {
            get { return ResourceManager.GetString("RecordConditionContainsPointerDeRef", Culture); }
        }

        /// <summary>
        /// RecordConditionInvalidType_1 keeps a _1 ending, unlike
        /// RecordConditionContainsPointerDeRef above it.
        /// </summary>
        internal static string RecordConditionInvalidType_1 {
            get { return ResourceManager.GetString("RecordConditionInvalidType_1", Culture); }
        }

        internal static string RecordInEvery {
            get { return ResourceManager.GetString("RecordInEvery", Culture); }
        }

        internal static string RefreshRate {
            get { return ResourceManager.GetString("RefreshRate", Culture); }
        }

        /// <summary>
        /// ResetScrollAndZoom and ResetScrollAndZoomDescription are separate entries, and the first
        /// has no Name ending.
        /// </summary>
        internal static string ResetScrollAndZoom {
            get { return ResourceManager.GetString("ResetScrollAndZoom", Culture); }
        }

        internal static string ResetScrollAndZoomDescription {
            get { return ResourceManager.GetString("ResetScrollAndZoomDescription", Culture); }
        }

        internal static string ResetTrigger {
            get { return ResourceManager.GetString("ResetTrigger", Culture); }
        }

        internal static string SaveTraceDescription {
            get { return ResourceManager.GetString("SaveTraceDescription", Culture); }
        }

        /// <summary>
        /// SaveTraceMenueName matches LoadTraceMenueName in spelling; both keys are used as they
        /// stand.
        /// </summary>
        internal static string SaveTraceMenueName {
            get { return ResourceManager.GetString("SaveTraceMenueName", Culture); }
        }

        internal static string StretchTraceDescription {
            get { return ResourceManager.GetString("StretchTraceDescription", Culture); }
        }

        internal static string StretchTraceName {
            get { return ResourceManager.GetString("StretchTraceName", Culture); }
        }

        /// <summary>
        /// Task, TaskNotDefined and TaskNotFound_1 are three keys, and only the last carries a _1
        /// ending.
        /// </summary>
        internal static string Task {
            get { return ResourceManager.GetString("Task", Culture); }
        }

        internal static string TaskNotDefined {
            get { return ResourceManager.GetString("TaskNotDefined", Culture); }
        }

        internal static string TaskNotFound_1 {
            get { return ResourceManager.GetString("TaskNotFound_1", Culture); }
        }

        /// <summary>
        /// TextBoth, TextNegative, TextNone and TextPositive are four independent keys, each
        /// needing its own entry.
        /// </summary>
        internal static string TextBoth {
            get { return ResourceManager.GetString("TextBoth", Culture); }
        }

        internal static string TextNegative {
            get { return ResourceManager.GetString("TextNegative", Culture); }
        }

        internal static string TextNone {
            get { return ResourceManager.GetString("TextNone", Culture); }
        }

        internal static string TextPositive {
            get { return ResourceManager.GetString("TextPositive", Culture); }
        }

        /// <summary>
        /// Time and Timestamp_1 are distinct keys; the _1 belongs to the second only.
        /// </summary>
        internal static string Time {
            get { return ResourceManager.GetString("Time", Culture); }
        }

        internal static string Timestamp_1 {
            get { return ResourceManager.GetString("Timestamp_1", Culture); }
        }

        /// <summary>
        /// The Tooltip keys are looked up like any other text; nothing in this class ties them to a
        /// control.
        /// </summary>
        internal static string TooltipRecordCondition {
            get { return ResourceManager.GetString("TooltipRecordCondition", Culture); }
        }

        internal static string TooltipTraceVariable {
            get { return ResourceManager.GetString("TooltipTraceVariable", Culture); }
        }

        internal static string TooltipTriggerLevel {
            get { return ResourceManager.GetString("TooltipTriggerLevel", Culture); }
        }

        internal static string TooltipTriggerVariable {
            get { return ResourceManager.GetString("TooltipTriggerVariable", Culture); }
        }

        /// <summary>
        /// Trace is also the first word of many keys below, but this property asks only for the
        /// entry named Trace.
        /// </summary>
        internal static string Trace {
            get { return ResourceManager.GetString("Trace", Culture); }
        }

        /// <summary>
        /// A long key resolved just as written; the lookup does not split it into words.
        /// </summary>
        internal static string TraceBufferSmallerThanTwiceRTSBuffer {
            get { return ResourceManager.GetString("TraceBufferSmallerThanTwiceRTSBuffer", Culture); }
        }

        /// <summary>
        /// TraceBufferTooSmall_1 ends in _1, and the entry must carry that ending.
        /// </summary>
        internal static string TraceBufferTooSmall_1 {
            get { return ResourceManager.GetString("TraceBufferTooSmall_1", Culture); }
        }

        internal static string TraceConditionCategory {
            get { return ResourceManager.GetString("TraceConditionCategory", Culture); }
        }

        internal static string TraceDescription {
            get { return ResourceManager.GetString("TraceDescription", Culture); }
        }

        internal static string TraceEntrySize {
            get { return ResourceManager.GetString("TraceEntrySize", Culture); }
        }

        /// <summary>
        /// TraceLoadError, TraceLoadErrorReadOnly and TraceLoadFileInvalid_2 are three separate
        /// entries.
        /// </summary>
        internal static string TraceLoadError {
            get { return ResourceManager.GetString("TraceLoadError", Culture); }
        }

        internal static string TraceLoadErrorReadOnly {
            get { return ResourceManager.GetString("TraceLoadErrorReadOnly", Culture); }
        }

        internal static string TraceLoadFileInvalid_2 {
            get { return ResourceManager.GetString("TraceLoadFileInvalid_2", Culture); }
        }

        /// <summary>
        /// TraceManagerCommunicationError_3 ends in _3, like CSV_InvalidFlag_3 above.
        /// </summary>
        internal static string TraceManagerCommunicationError_3 {
            get { return ResourceManager.GetString("TraceManagerCommunicationError_3", Culture); }
        }

        internal static string TraceMenu {
            get { return ResourceManager.GetString("TraceMenu", Culture); }
        }

        /// <summary>
        /// The Category keys that start with Trace are each resolved on their own read.
        /// </summary>
        internal static string TraceParameterCategory {
            get { return ResourceManager.GetString("TraceParameterCategory", Culture); }
        }

        internal static string TraceSettings {
            get { return ResourceManager.GetString("TraceSettings", Culture); }
        }

        internal static string TraceStopped {
            get { return ResourceManager.GetString("TraceStopped", Culture); }
        }

        internal static string TraceTriggerLevelCategory {
            get { return ResourceManager.GetString("TraceTriggerLevelCategory", Culture); }
        }

        internal static string TraceTriggersCategory {
            get { return ResourceManager.GetString("TraceTriggersCategory", Culture); }
        }

        internal static string TraceVariablesCategory {
            get { return ResourceManager.GetString("TraceVariablesCategory", Culture); }
        }

        /// <summary>
        /// TriggerEdge, TriggerLevel and TriggerVariable are separate from the Tooltip keys that
        /// use the same words.
        /// </summary>
        internal static string TriggerEdge {
            get { return ResourceManager.GetString("TriggerEdge", Culture); }
        }

        internal static string TriggerIsPointerDeRef {
            get { return ResourceManager.GetString("TriggerIsPointerDeRef", Culture); }
        }

        internal static string TriggerLevel {
            get { return ResourceManager.GetString("TriggerLevel", Culture); }
        }

        /// <summary>
        /// TriggerReached and TriggerStarted are two entries, and the manager links them in no way.
        /// </summary>
        internal static string TriggerReached {
            get { return ResourceManager.GetString("TriggerReached", Culture); }
        }

        internal static string TriggerStarted {
            get { return ResourceManager.GetString("TriggerStarted", Culture); }
        }

        internal static string TriggerVariable {
            get { return ResourceManager.GetString("TriggerVariable", Culture); }
        }

        internal static string UnableToReadTraceRecord {
            get { return ResourceManager.GetString("UnableToReadTraceRecord", Culture); }
        }

        internal static string UnknownCondition {
            get { return ResourceManager.GetString("UnknownCondition", Culture); }
        }

        /// <summary>
        /// UnknownTraceParameter and UnknownTriggerParameter differ in one word and need one entry
        /// each.
        /// </summary>
        internal static string UnknownTraceParameter {
            get { return ResourceManager.GetString("UnknownTraceParameter", Culture); }
        }

        internal static string UnknownTriggerParameter {
            get { return ResourceManager.GetString("UnknownTriggerParameter", Culture); }
        }

        /// <summary>
        /// Another description and name pair; each half returns null alone if its own entry is
        /// missing.
        /// </summary>
        internal static string UploadTraceConfigurationDescription {
            get { return ResourceManager.GetString("UploadTraceConfigurationDescription", Culture); }
        }

        internal static string UploadTraceConfigurationName {
            get { return ResourceManager.GetString("UploadTraceConfigurationName", Culture); }
        }

        /// <summary>
        /// Value is a plain one-word key, so the entry name is just Value.
        /// </summary>
        internal static string Value {
            get { return ResourceManager.GetString("Value", Culture); }
        }

        internal static string Variables {
            get { return ResourceManager.GetString("Variables", Culture); }
        }

        internal static string VisuTraceDoesNotSupportParameters {
            get { return ResourceManager.GetString("VisuTraceDoesNotSupportParameters", Culture); }
        }

        internal static string WaitingForTrigger {
            get { return ResourceManager.GetString("WaitingForTrigger", Culture); }
        }

        /// <summary>
        /// ZoomByMouse matches FindValueByMouse above in its name, but it is looked up as its own
        /// key.
        /// </summary>
        internal static string ZoomByMouse {
            get { return ResourceManager.GetString("ZoomByMouse", Culture); }
        }

        /// <summary>
        /// thCycle starts in lowercase, and with case-sensitive lookup the entry must too.
        /// </summary>
        internal static string thCycle {
            get { return ResourceManager.GetString("thCycle", Culture); }
        }
    }
}
