/*
 * Wraps one parsed online expression and exposes its value, state, monitoring control and release.
 * The string constructor replaces the current-client placeholder, builds create arguments and
 * hands over to Initialize. Initialize resolves parameters when the IEC visualisation supports it,
 * parses with the requested result type, reports parse errors unless told to ignore them, and
 * registers any parsed expression. CreateCopy builds a new instance from another expression string
 * with the stored context. The constant constructor only parses and leaves the context fields at
 * their defaults.
 */
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.OnlineExpressionInterpreter;
using PELTELOR.ElreVia.VisuGenerated.PluginAccess;
using PELTELOR.ElreVia.VisuGenerated.Visualisation;
using System;

namespace PELTELOR.ElreVia.VisuGenerated.Online
{
    internal sealed class VisuOnlineExpression : IDisposable
    {
        /// <summary>
        /// Can be null after parsing; every member checks it, returning null or Unsubscribed
        /// instead of failing.
        /// </summary>
        IOnlineExpression                       _onlineExpression;
        Guid                                    _gdOnlineApplication;
        IVisualisationIEC                       _visualisationIEC;
        long                                    _lSourcePosition;
        IVisuMessageManager _messageManager;
        /// <summary>
        /// Set only when parsing failed, errors are not ignored, and the variable is not the
        /// unit-conversion case; while set, State reports VarNotSubscribed regardless of the parsed
        /// expression.
        /// </summary>
        Exception                               _creationException;
        VisualizationData                       _visualizationData;
        /// <summary>
        /// Stays TypeNone for instances built from a constant value.
        /// </summary>
        PELTELOR.ElreVia.Core.LanguageModel.TypeClass _resultType = PELTELOR.ElreVia.Core.LanguageModel.TypeClass.TypeNone;

        internal VisuOnlineExpression(Guid                                      gdOnlineApplication, 
                                      string                                    stExpression, 
                                      IVisualisationIEC                         visualisationIEC, 
                                      IVisuMessageManager   messageManager,
                                      VisualizationData                         visualizationData,
                                      long                                      lSourcePosition,
                                      PELTELOR.ElreVia.Core.LanguageModel.TypeClass  resultType,
                                      bool                                      bIgnoreOnlineExpressionErrors)
        {
            // The placeholder replacement happens only here; CreateCopy builds its arguments from
            // the string as given.
            stExpression = visualizationData.ReplaceCurrentClientID(stExpression);
            IOnlineVarRefCreateArguments expression = visualizationData.GetOnlineVarRefCreateArgumentsFactory().CreateInstance(stExpression);
            Initialize(gdOnlineApplication, expression, visualisationIEC, messageManager, visualizationData, lSourcePosition, resultType, bIgnoreOnlineExpressionErrors);
        }

        /// <summary>
        /// Used only by CreateCopy, which fills the fields through Initialize.
        /// </summary>
        private VisuOnlineExpression()
        {
        }

        /// <summary>
        /// The copy shares the online application, IEC visualisation, message manager,
        /// visualization data, source position and result type, but always passes false for
        /// ignoring errors, so its parse errors are reported.
        /// </summary>
        internal VisuOnlineExpression CreateCopy(string stExpression)
        {
            VisuOnlineExpression copy = new VisuOnlineExpression();
            IOnlineVarRefCreateArguments expression = _visualizationData.GetOnlineVarRefCreateArgumentsFactory().CreateInstance(stExpression);
            copy.Initialize(_gdOnlineApplication, expression, _visualisationIEC, _messageManager, _visualizationData, _lSourcePosition, _resultType, false);
            return copy;
        }

        /// <summary>
        /// An argument that already implements IOnlineVarRefCreateArguments is parsed as is; any
        /// other value is converted with ToString first. Parsing here uses no result type or
        /// variable provider, and no registration or error reporting takes place.
        /// </summary>
        internal VisuOnlineExpression(object constantValue, VisualizationData visualizationData)
        {
            IOnlineVarRefCreateArguments expression = constantValue as IOnlineVarRefCreateArguments;
            if (null == expression)
            {
                expression = visualizationData.GetOnlineVarRefCreateArgumentsFactory().CreateInstance(constantValue.ToString());
            }
            _onlineExpression = OnlineExpressionInterpreterAccess.Parse(expression);
        }

        private void Initialize(Guid                                      gdOnlineApplication, 
                                IOnlineVarRefCreateArguments              expression, 
                                IVisualisationIEC                         visualisationIEC, 
                                IVisuMessageManager   messageManager,
                                VisualizationData                         visualizationData,
                                long                                      lSourcePosition,
                                PELTELOR.ElreVia.Core.LanguageModel.TypeClass  resultType,
                                bool                                      bIgnoreOnlineExpressionErrors)
        {            
            _gdOnlineApplication = gdOnlineApplication;            
            _visualisationIEC    = visualisationIEC;
            _messageManager      = messageManager;            
            _lSourcePosition     = lSourcePosition;
            _resultType          = resultType;
            _visualizationData   = visualizationData;

            // Parameters are resolved before parsing so the parser sees the concrete expression.
            if (null != visualisationIEC && visualisationIEC is IVisualisationIECParameterAccess3)
            {
                IVisualisationIECParameterAccess3 visualisationIEC3 = (IVisualisationIECParameterAccess3)visualisationIEC;                                
                expression = visualisationIEC3.ResolveParameters(expression);
            }   
            
            // May be null when the IEC visualisation lacks this interface; it is handed to the
            // parser unchanged.
            IOnlineVarRefProvider2 onlineVarRefProvider = visualisationIEC as IOnlineVarRefProvider2;

            OnlineExpressionException oee = null;
            _onlineExpression = OnlineExpressionInterpreterAccess.Parse(expression, resultType, onlineVarRefProvider, out oee);

            // When errors are ignored, the exception is dropped, _creationException stays null,
            // and State follows the parsed expression.
            if (null != oee && !bIgnoreOnlineExpressionErrors)
            {
                string stMessage = String.Empty;
                // The unit-conversion variable gets a fixed message and is not stored as a
                // creation exception.
                if (expression.GetVariableName().Equals(@"PELTELOR.ElreVia.VisualElem.VariableWithConversion"))
                {                    
                    stMessage = StringsVisuGenerated.NotSupportedUnitConversion_Error;
                }
                else
                {
                    _creationException = oee;

                    //we want to add the detailed error message to the main error message
                    string stErrorDetail;
                    // The checker may supply a more specific explanation; when it reports no
                    // invalid usage, the parser's message is used as the detail instead.
                    InvalidLocalVariablesUsageChecker checker = new InvalidLocalVariablesUsageChecker(expression.GetVariableName(), visualisationIEC as IVisualisationIECParameterAccess3);
                    bool bIsInvalidUsageType = checker.InvalidUsage(out stErrorDetail);

                    if (!bIsInvalidUsageType)
                    {
                        stErrorDetail = oee.Message;
                    }

                    stMessage = String.Format(StringsVisuGenerated.InvalidExpression_Error1, expression.GetVariableName(), stErrorDetail);
                }
                // The error is reported at the stored source position with the composed message.
                Utilities.AddOnlineExpressionExceptionError(oee, messageManager, stMessage, lSourcePosition);
            }

            // Registration happens whenever parsing produced an expression, even if an error was
            // also reported.
            if(null != _onlineExpression)
            {
                OnlineUtilities.OnlineExpressionCreated(_onlineExpression, _visualizationData);
            }
        }

        #region IOnlineMonitoring Members

        internal void Suspend()                      
        { 
            if(null != _onlineExpression)
            {
                _onlineExpression.SuspendMonitoring();
            }
        }

        /// <summary>
        /// Always returns true, whether or not an expression exists.
        /// </summary>
        internal bool Resume()         
        { 
            bool bResult = true;
            if (null != _onlineExpression)
            {
                _onlineExpression.ResumeMonitoring();
            }
            return bResult;
        }

        #endregion

        #region IOnlineApplicationSubscriber Members

        internal object Value             
        { 
            get 
            { 
                if(null != _onlineExpression)
                {
                    return _onlineExpression.Value; 
                }
                return null;
            } 
        }

        #endregion
        #region IDisposable Members

        /// <summary>
        /// Releases the parsed expression if there is one; later calls to Value or State still
        /// reach the same object.
        /// </summary>
        public void Dispose()
        {
            if(null != _onlineExpression)
            {
                _onlineExpression.Release();
            }
        }

        #endregion
        #region IVarRef members

        /// <summary>
        /// A creation exception takes precedence over the expression's own state; without any
        /// expression the state is Unsubscribed.
        /// </summary>
        public VarRefState State
        {
            get 
            { 
                if(null != _creationException)
                {
                    return VarRefState.VarNotSubscribed;
                }
                if(null != _onlineExpression)
                {
                    return _onlineExpression.State;
                }
                return VarRefState.Unsubscribed;
            }
        }

        #endregion

        public Exception CreationException
        {
            get
            {
                return _creationException;
            }
        }
    }
}
