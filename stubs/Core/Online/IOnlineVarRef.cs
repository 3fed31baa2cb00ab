// Part of the stand-in for the platform: a watch of an online variable (created by the online
// manager or a device parameter) and its state.
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.Core.Online
{
    public enum VarRefState
    {
        Disconnected,
        Error,
        Good
    }

    public interface IOnlineVarRef
    {
        VarRefState State { get; }
        IExpression Expression { get; }

        /// <summary>The value last read.</summary>
        object Value { get; }

        /// <summary>The value that the next write sends.</summary>
        object PreparedValue { get; set; }

        void ResumeMonitoring();
        void SuspendMonitoring();
        void Release();
    }
}
