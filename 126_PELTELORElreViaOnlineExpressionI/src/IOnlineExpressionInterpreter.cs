using System;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.OnlineExpressionInterpreter
{
    /// <summary>
    /// The system service that turns an expression of an online application into an online expression:
    /// the expression typed, its variables monitored, its value and its text with their live values.
    /// </summary>
    public interface IOnlineExpressionInterpreter
    {
    }

    public interface IOnlineExpressionInterpreter2 : IOnlineExpressionInterpreter
    {
        /// <summary>
        /// The online expression of the text in the application; its variables come from the provider
        /// where one is given (else from the online manager). Null, with the reason in ex, where the text
        /// is no expression of the application.
        /// </summary>
        IOnlineExpression Parse(Guid gdOnlineApplication, string stExpression, TypeClass resultType, IOnlineVarRefProvider2 onlineVarRefProvider, out OnlineExpressionException ex);
    }

    /// <summary>
    /// An expression whose variables are monitored. ToString writes it with their current values, e.g.
    /// a + b as (DINT#3 + DINT#4).
    /// </summary>
    public interface IOnlineExpression
    {
        /// <summary>The typed expression.</summary>
        IExpression Expression { get; }

        /// <summary>The class of the expression's result.</summary>
        TypeClass ResultingType { get; }

        ICompiledType ResultingCompiledType { get; }

        /// <summary>GOOD where every variable has a value, else the state of the first that has none.</summary>
        VarRefState State { get; }

        /// <summary>The value of the expression from the current values, null where it has none.</summary>
        object Value { get; }

        void SuspendMonitoring();

        void ResumeMonitoring();

        /// <summary>Releases the monitored variables.</summary>
        void Release();

        /// <summary>Raised when a value of the expression's variables changed.</summary>
        event OnlineExpressionEventHandler Changed;
    }

    public delegate void OnlineExpressionEventHandler(IOnlineExpression onlineExpression);

    /// <summary>What kind of expression an OnlineExpressionException refuses (part 022 asks).</summary>
    public enum OnlineExpressionExceptionType
    {
        General,
        RunTimeFeatureNotPresent,
        InvalidArrayAccess,
        UnsupportedVisuFeature
    }

    /// <summary>An expression that is no expression of the application (its messages joined).</summary>
    public class OnlineExpressionException : Exception
    {
        public OnlineExpressionException(string stMessage)
            : base(stMessage)
        {
        }

        /// <summary>The expression's text and why it is refused.</summary>
        public OnlineExpressionException(string stExpression, string stMessage)
            : base(string.Format("{0}: {1}", stExpression, stMessage))
        {
        }

        public OnlineExpressionExceptionType Type
        {
            get { return OnlineExpressionExceptionType.General; }
        }
    }
}
