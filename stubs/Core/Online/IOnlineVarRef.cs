// Part of the stand-in for the platform: a watch of an online variable (created by the online
// manager or a device parameter) and its state.
using System;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.Core.Online
{
    public enum VarRefState
    {
        Disconnected,
        Error,
        /// <summary>Good, Valid and Ok name one state, a value read (part 153 sets Ok; 069 and 072 ask Valid, 022 and 070 Good).</summary>
        Good = Ok,
        Unknown = 3,
        Valid = Ok,
        Ok = 5,
        Invalid,
        Void,
        Offline,
        NotLoggedIn,
        NotMonitoredYet,
        NotInScope,
        Suspended,
        MonitoringSuspended,
        MonitoringNotPossible,
        MonitoringNotSupported,
        MonitoringResultError,
        ServiceError,
        BadVarRef,
        BadInstancePath,
        InvalidVarList,
        InvalidIndex,
        InvalidArea,
        InvalidPointer,
        InvalidIP,
        InvalidBranchOffset,
        BufferSizeExceeded,
        ConsistencyError,
        TaskInfoConsistenceError,
        VarLengthTooLong,
        NestingDepth,
        UnsupportedDataType,
        UnsupportedOperator,
        OperationDenied,
        Exception,
        DivisionByZero,
        StackOverflow,
        StackUnderflow,
        WrongFunction,
        FunctionMonitorWrongFuncNr,
        IoParam,
        DevBufferSizeExceeded,
        DevDivididionByZero,
        DevException,
        DevIndexInvalid,
        DevInvalidArea,
        DevInvalidBranchOffset,
        DevInvalidInOutParameter,
        DevNoApplication,
        DevNoBP,
        DevOperationDenied,
        DevPointerWithoutValue,
        DevStackOverflow,
        DevStackUnderflow,
        DevTooComplex,
        DevUnsupportedOperator,
        DevUnsupportedType,
        /// <summary>Created, but not read yet.</summary>
        Idle,
        OK = Ok,
        /// <summary>The online expression interpreter's (part 126) name of a value read.</summary>
        GOOD = Ok,
        /// <summary>A new value is being read (or a prepared one being set): the online manager (153) reports
        /// it as not monitored yet.</summary>
        Refreshing = NotMonitoredYet,
        Preparing,
        /// <summary>The recipe manager's (part 106) states of its min/max values: not configured, a
        /// constant (as good as a value read), an error of their own.</summary>
        Disabled,
        Okay = Good,
        OnlineError,
        /// <summary>The SoftMotion editor's (part 001) names of a value read.</summary>
        ok = Ok,
        Active = Ok,
        /// <summary>Part 022's (generated visualization) names: a value read, an invalid reference; states of its own
        /// (not subscribed, too complex, out of range, no breakpoint, an invalid reference or array index, a context error).</summary>
        ONLINE_SUCCESS = Ok, VARSTATE_OK = Ok, INVALID = Invalid,
        VarNotSubscribed = 200, Unsubscribed = 201, TooComplex = 202, OutOfRange = 203, NoBP = 204, InvalidVarRef = 205,
        InvalidArrayIndex = 206, ContextError = 207
    }

    /// <summary>What a variable reference is (forced, a property call, not monitorable, ...).</summary>
    [Flags]
    public enum VarRefFlag
    {
        None = 0,
        Forced = 1,
        NotMonitorable = 2,
        PropertyCall = 4,
        CallCanBeActivated = 8,
        PropertyGetActivated = 16,
        TaskInfo = 32,
        /// <summary>How the expression is accessed where it stands in the code (inline monitoring).</summary>
        SimpleWatchExpression = 64,
        IsReadAccess = 128,
        IsWrittenAccess = 256,
        IsAssignmentAccess = 512,
        IsPropertyAccess = 1024,
        /// <summary>The expression holds a colon (e.g. a qualified step flag), which is not monitored.</summary>
        HasColon = 2048,
        /// <summary>The expression names nothing that the application declares.</summary>
        NotResolved = 4096,
        /// <summary>The expression can't be parsed.</summary>
        ErrorInExpression = 8192
    }

    public delegate void OnlineVarRefEventHandler(IOnlineVarRef varRef);

    /// <summary>A variable reference of a flow value (whether the code was reached).</summary>
    public interface IFlowVarRef : IVarRef
    {
        /// <summary>The breakpoint position whose flow the value is.</summary>
        IBreakpoint Breakpoint { get; }

        /// <summary>Whether the value is read (else written) at the position.</summary>
        bool ReadAccess { get; }

        /// <summary>Whether the code at the position was reached.</summary>
        bool Reached { get; set; }
    }

    public interface IOnlineVarRef
    {
        VarRefState State { get; }
        IExpression Expression { get; }

        /// <summary>The value last read.</summary>
        object Value { get; }

        /// <summary>The value that the next write sends.</summary>
        object PreparedValue { get; set; }

        /// <summary>The bytes of the value last read.</summary>
        byte[] RawValue { get; }

        void ResumeMonitoring();
        void SuspendMonitoring();
        void Release();

        event OnlineVarRefEventHandler Changed;

        /// <summary>A text that tells the state (why there is no value), null where there is nothing to tell.</summary>
        string GetStateMessage();
    }

    public interface IOnlineVarRef2 : IOnlineVarRef
    {
        /// <summary>Whatever the creator of the watch attaches to it (e.g. the cell that shows it).</summary>
        object Tag { get; set; }
    }

    public interface IOnlineVarRef3 : IOnlineVarRef2
    {
        event OnChangingPreparedValuesEventHandler OnChangingPreparedValues;
    }

    public interface IOnlineVarRef4 : IOnlineVarRef3 { }

    public interface IOnlineVarRef5 : IOnlineVarRef4
    {
        /// <summary>The expression as the watch list shows it.</summary>
        string WatchListExpression { get; set; }

        /// <summary>Prepares the value as raw bytes (written with the next write).</summary>
        void SetPreparedRawValue(byte[] byRaw);
    }

    public interface IOnlineVarRef6 : IOnlineVarRef5
    {
        /// <summary>The monitoring expression the value is read with.</summary>
        IMonitoringExpression3 GetMonitoringExpression();
    }
}
