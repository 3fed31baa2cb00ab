/*
 * Walks every visual element's configured input events, actions and complex inputs, and turns the
 * expressions they reference into registered online variable references, reporting problems to the
 * visualisation message manager. RegisterInputVariables drives the walk: each action is
 * initialised, checked for availability, and then asked for its variables. Each variable goes
 * through ProcessVariable, which tries, in order, a literal, a visualisation-parameter expression,
 * a complex expression and a plain variable, then checks its type. Successful references and
 * per-element errors are collected in one InputVariables instance that is rebuilt on every
 * RegisterInputVariables call. Messages carry the element's position and the event and action
 * indexes so they can be located in the configuration.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.VisuGenerated.Online;
using PELTELOR.ElreVia.VisuGenerated.Online.LocalVar;
using PELTELOR.ElreVia.VisuGenerated.PluginAccess;
using PELTELOR.ElreVia.VisuGenerated.Visualisation;
using PELTELOR.ElreVia.OnlineExpressionInterpreter;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.VisuGenerated.Input
{
    internal sealed class InputVariablesChecker : IInputVariablesChecker3 {
        /// <summary>
        /// Keeps the factory arguments for the online application, project handle, visual object
        /// and message manager used later. Only the concrete VisualizationData is stored, because
        /// ReplaceCurrentClientID, GetOnlineVarRefCreateArgumentsFactory and GetVisualization are
        /// called on it; any other implementation reaches the assertion and leaves
        /// _visualizationData null.
        /// </summary>
        internal InputVariablesChecker(VisualisationFactoryCreateArguments createArguments) {
            _createArguments = createArguments;
            IVisualizationData visualizationData = createArguments.VisualizationInstance.VisualizationData;
            if (visualizationData is VisualizationData) {
                _visualizationData = (VisualizationData)visualizationData;
                return;
            }
            Utilities.Assert(false, "IGeneratedVisualizationInstance.VisualizationData is no VisualizationData instance");
        }

        /// <summary>
        /// Created lazily on first complex input and bound to this checker through Initialize
        /// before it is handed out; later accesses reuse the same collector.
        /// </summary>
        private IComplexInputVariableCollector ComplexInputVariableCollector {
            get {
                if (_complexInputVariableCollector == null) {
                    _complexInputVariableCollector = ComponentManagerAccess.ComplexInputVariableCollector;
                    _complexInputVariableCollector.Initialize(this);
                }
                return _complexInputVariableCollector;
            }
        }

        /// <summary>
        /// Resolved on first use and cached; ProcessIfLiteral uses it to validate literal values
        /// against a type class.
        /// </summary>
        private IConverterToIEC ConverterToIEC {
            get {
                if (_converterToIEC == null)
                    _converterToIEC = LanguageModelManagerAccess.ConverterToIEC;
                return _converterToIEC;
            }
        }

        /// <summary>
        /// Starts a fresh InputVariables on every call, so results from an earlier call are not
        /// carried over; null or empty element arrays return an empty collection. For each element,
        /// input events are handled before complex inputs, and j and k are passed along as the
        /// event and action numbers that later messages report.
        /// </summary>
        public IInputVariables RegisterInputVariables(IVisualisationElement[] allVisualElements, IVariablePreprocessor variablePreprocessor) {
            _inputVariables = new InputVariables();
            if (allVisualElements != null && allVisualElements.Length > 0) {
                IInputConfiguration inputConfiguration = null;
                IInputEvent[] inputEvents = null;
                IComplexInput[] complexInputs = null;
                for (int i = 0; i < allVisualElements.Length; i++) {
                    inputConfiguration = allVisualElements[i].InputConfiguration;
                    if (inputConfiguration != null) {
                        inputEvents = inputConfiguration.InputEvents;
                        if (inputEvents != null && inputEvents.Length > 0) {
                            for (int j = 0; j < inputEvents.Length; j++)
                                if (inputEvents[j].Actions != null && inputEvents[j].Actions.Length > 0)
                                    for (int k = 0; k < inputEvents[j].Actions.Length; k++) {
                                        // Initialisation comes first so that the action's
                                        // Available state, read by IsAvailable, reflects the
                                        // element, preprocessor and online application it was set
                                        // up with.
                                        Initialize(inputEvents[j].Actions[k], allVisualElements[i], j, k, variablePreprocessor);
                                        // Only available integrated actions reach
                                        // ProcessInputAction, which relies on this to cast without
                                        // checking.
                                        if (IsAvailable(inputEvents[j].Actions[k], allVisualElements[i], j, k))
                                            ProcessInputAction(inputEvents[j].Actions[k], allVisualElements[i], j, k, variablePreprocessor);
                                    }
                        }
                        // Complex inputs are independent of the events above and are delegated to
                        // the shared collector.
                        complexInputs = inputConfiguration.ComplexInputs;
                        if (complexInputs != null && complexInputs.Length > 0)
                            for (int k = 0; k < complexInputs.Length; k++)
                                ProcessComplexInput(complexInputs[k], allVisualElements[i], variablePreprocessor);
                    }
                }
            }
            return _inputVariables;
        }

        /// <summary>
        /// Non-integrated actions are skipped here; IsAvailable reports them as errors afterwards.
        /// </summary>
        private void Initialize(IInputAction inputAction, IVisualisationElement visualElement, int iInputEventNr, int iInputActionNr, IVariablePreprocessor variablePreprocessor) {
            if (inputAction is IIntegratedVisuInputAction) {
                IIntegratedVisuInputAction integratedVisuInputAction = (IIntegratedVisuInputAction)inputAction;
                integratedVisuInputAction.Initialize(visualElement.VisualElem, variablePreprocessor, _createArguments.OnlineApplication);
            }
        }

        /// <summary>
        /// Maps the action's availability to a message and the out flag. Any value outside the five
        /// cases leaves bAvailable true and reports nothing. The fixed warning texts are formatted
        /// with the action's localized name as argument 0, while the two Available... cases use the
        /// action's own Message text as is. Every message here is sent with Severity.Error.
        /// </summary>
        private void AddMessageIfNecessary(IIntegratedVisuInputAction integratedVisuInputAction, IVisualisationElement visualElement, int iInputEventNr, int iInputActionNr, out bool bAvailable) {
            bAvailable = true;
            bool bAdditionalUnsupportedVisuTargetMsg = false;
            string stMessage = null;
            string stMessageUnformatted = null;
            switch (integratedVisuInputAction.Available) {
                case IIntegratedVisuInputActionAvailability.NeverAvailable:
                    bAvailable = false;
                    stMessage = StringsVisuGenerated.InputActionNeverAvailable_Warning;
                    break;
                case IIntegratedVisuInputActionAvailability.NotAvailable:
                    bAvailable = false;
                    stMessage = StringsVisuGenerated.InputActionNotAvailable_Warning;
                    break;
                case IIntegratedVisuInputActionAvailability.NotYetImplemented:
                    bAvailable = false;
                    stMessage = StringsVisuGenerated.InputActionNotYetImplemented_Warning;
                    break;
                case IIntegratedVisuInputActionAvailability.AvailableWithoutMonitoring:
                    bAvailable = false;
                    stMessageUnformatted = integratedVisuInputAction.Message;
                    break;
                // Same as the previous case, but the text gets the unsupported-target note
                // appended below.
                case IIntegratedVisuInputActionAvailability.AvailableWhenTargetSupportsVisualization:
                    bAvailable = false;
                    stMessageUnformatted = integratedVisuInputAction.Message;
                    bAdditionalUnsupportedVisuTargetMsg = true;
                    break;
            }
            if (!bAvailable) {
                if (stMessage != null)
                    stMessageUnformatted = string.Format(stMessage, integratedVisuInputAction.LocalizedName);
                if (bAdditionalUnsupportedVisuTargetMsg)
                    AddMessage(stMessageUnformatted + " " + StringsVisuGenerated.UnsupportedTargetVisuFeature_Error, Severity.Error, visualElement, iInputEventNr, iInputActionNr);
                else
                    AddMessage(stMessageUnformatted, Severity.Error, visualElement, iInputEventNr, iInputActionNr);
            }
        }

        /// <summary>
        /// Returns false for actions that are not IIntegratedVisuInputAction and reports that as an
        /// error; otherwise the result is whatever AddMessageIfNecessary decides.
        /// </summary>
        private bool IsAvailable(IInputAction inputAction, IVisualisationElement visualElement, int iInputEventNr, int iInputActionNr) {
            bool bAvailable = false;
            if (inputAction is IIntegratedVisuInputAction) {
                IIntegratedVisuInputAction integratedVisuInputAction = (IIntegratedVisuInputAction)inputAction;
                AddMessageIfNecessary(integratedVisuInputAction, visualElement, iInputEventNr, iInputActionNr, out bAvailable);
            }
            else
                AddErrorMessage(StringsVisuGenerated.NoIIntegratedVisuInputAction_Error, visualElement, iInputEventNr, iInputActionNr);
            return bAvailable;
        }

        /// <summary>
        /// The cast is valid because RegisterInputVariables calls this only after IsAvailable
        /// returned true, which requires IIntegratedVisuInputAction. The action lists the variables
        /// it needs; each is checked with its own name and required type.
        /// </summary>
        private void ProcessInputAction(IInputAction inputAction, IVisualisationElement visualElement, int iInputEventNr, int iInputActionNr, IVariablePreprocessor variablePreprocessor) {
            IIntegratedVisuInputAction integratedVisuInputAction = (IIntegratedVisuInputAction)inputAction;
            IInputVariable[] variables = null;
            // The extended interface is preferred because its GetVariables also receives the
            // project handle and visual object.
            IIntegratedVisuInputAction2 integratedInputAction2 = integratedVisuInputAction as IIntegratedVisuInputAction2;
            if (integratedInputAction2 != null)
                variables = integratedInputAction2.GetVariables(visualElement.VisualElem, variablePreprocessor, _createArguments.VisuContainingProjectHandle, _createArguments.VisualObject, _createArguments.OnlineApplication);
            else
                variables = integratedVisuInputAction.GetVariables(visualElement.VisualElem, variablePreprocessor, _createArguments.OnlineApplication);
            if (variables != null && variables.Length > 0)
                for (int i = 0; i < variables.Length; i++)
                    ProcessVariable(variables[i], variables[i].Name, variables[i].RequiredType, visualElement, iInputEventNr, iInputActionNr, variablePreprocessor);
            // Called even when no variables were returned, so the action can judge the whole set.
            // On errors the availability message logic runs again; it only adds a message if
            // Available now reports one of the unavailable states, and the flag is discarded.
            bool bFinalCheckHasErrors = integratedVisuInputAction.FinalCheckHasErrors(variables, variablePreprocessor);
            if (bFinalCheckHasErrors) {
                bool bAvailable;
                AddMessageIfNecessary(integratedVisuInputAction, visualElement, iInputEventNr, iInputActionNr, out bAvailable);
            }
        }

        private void ProcessComplexInput(IComplexInput complexInput, IVisualisationElement visualElement, IVariablePreprocessor variablePreprocessor) {
            IComplexInputVariableCollector collector = ComplexInputVariableCollector;
            collector.ProcessComplexInput(complexInput, visualElement, variablePreprocessor);
        }

        /// <summary>
        /// The message names the variable from the create arguments, i.e. after preprocessing and
        /// parameter resolution.
        /// </summary>
        private void IssueWritableVariableExpectedError(IOnlineVarRefCreateArguments varArgs, IVisualisationElement elem, int iInputEventNr, int iInputActionNr) {
            System.Diagnostics.Debug.Assert(varArgs != null, "varArgs != null");
            string stMessage = string.Format(StringsVisuGenerated.WritableVariableExpected_Error, varArgs.GetVariableName());
            AddErrorMessage(stMessage, elem, iInputEventNr, iInputActionNr);
        }

        /// <summary>
        /// Treats a reference as constant only when it supports IOnlineVarRef6 and its monitoring
        /// expression has a var ref with a non-null ConstantValue; anything less is considered not
        /// constant.
        /// </summary>
        private bool IsConstant(IOnlineVarRef onlVar) {
            System.Diagnostics.Debug.Assert(onlVar != null, "onlVar != null");
            IOnlineVarRef6 onlineVarRef6 = onlVar as IOnlineVarRef6;
            if (onlineVarRef6 == null)
                return false;
            IMonitoringExpression monExpression = onlineVarRef6.GetMonitoringExpression();
            if (monExpression == null)
                return false;
            return monExpression.VarRef != null && monExpression.VarRef.ConstantValue != null;
        }

        /// <summary>
        /// Builds and validates one online reference for an expression and registers it under the
        /// element's IEC object. The expression is rewritten in steps: client id replacement,
        /// create-argument creation with the expected compiled type, optional preprocessing, then
        /// visualisation parameter resolution, which also yields paramType. The rewritten
        /// stExpressionOrg is what later error texts show. Requires RegisterInputVariables to have
        /// created _inputVariables first.
        /// </summary>
        public void ProcessVariable(IInputVariable variable, string stExpressionOrg, InputVariableFlags flags, IInputVariableType expectedType, IVisualisationElement visualElement, int iInputEventNr, int iInputActionNr, IVariablePreprocessor variablePreprocessor) {
            ICompiledType expectedCompiledType = null;
            if (expectedType != null)
                expectedCompiledType = expectedType.Type;
            stExpressionOrg = _visualizationData.ReplaceCurrentClientID(stExpressionOrg);
            IOnlineVarRefCreateArguments createAguments = _visualizationData.GetOnlineVarRefCreateArgumentsFactory().CreateInstance(stExpressionOrg, expectedCompiledType);
            IVariablePreprocessor2 variablePreprocessor2 = variablePreprocessor as IVariablePreprocessor2;
            if (variablePreprocessor2 != null)
                createAguments = variablePreprocessor2.PreprocessVariableExpression(createAguments, visualElement);
            // Stays VarRef when the element's visualisation offers no parameter access, so the
            // expression path below is then never taken.
            VisualisationParameterType paramType = VisualisationParameterType.VarRef;
            IVisualisationIECParameterAccess3 visualisationParameterAccess = _visualizationData.GetVisualization(visualElement.VisualElementIEC) as IVisualisationIECParameterAccess3;
            if (visualisationParameterAccess != null)
                createAguments = visualisationParameterAccess.ResolveParameters(createAguments, out paramType);
            // A literal is fully handled there, even when it produced an error, so processing
            // stops. A literal can never be written, so a Writable flag adds a second error.
            if (ProcessIfLiteral(variable, expectedType, visualElement, iInputEventNr, iInputActionNr, createAguments)) {
                // Bitwise test: for example flags Readable|Writable contains the Writable bit, so
                // the error is issued.
                if (((int)flags & (int)InputVariableFlags.Writable) == (int)InputVariableFlags.Writable)
                    IssueWritableVariableExpectedError(createAguments, visualElement, iInputEventNr, iInputActionNr);
                return;
            }
            try {
                IOnlineVarRef onlineVarRef = null;
                // A parameter that resolves to an expression gets its reference from the
                // visualisation itself, which must then act as IOnlineVarRefProvider2.
                if (VisualisationParameterType.Expression == paramType) {
                    System.Diagnostics.Debug.Assert(visualisationParameterAccess != null);
                    IOnlineVarRefProvider2 varRefProvider = visualisationParameterAccess as IOnlineVarRefProvider2;
                    Utilities.Assert(varRefProvider != null, "varRefProvider != null");
                    onlineVarRef = varRefProvider.GetVarRef(createAguments);
                }
                else {
                    IExpression complexExpression = null;
                    // Complex expressions are evaluated locally and registered by
                    // ProcessComplexExpression without the type check below; like literals they
                    // cannot be written.
                    if (Utilities.IsComplexExpression(createAguments, out complexExpression)) {
                        ProcessComplexExpression(variable, stExpressionOrg, visualElement, iInputEventNr, iInputActionNr, createAguments);
                        if (((int)flags & (int)InputVariableFlags.Writable) == (int)InputVariableFlags.Writable)
                            IssueWritableVariableExpectedError(createAguments, visualElement, iInputEventNr, iInputActionNr);
                        return;
                    }
                    onlineVarRef = OnlineUtilities.CreateOnlineVariable(createAguments, _visualizationData);
                    // A plain variable fails the Writable requirement only when it resolves to a
                    // constant; the reference is still type checked and registered.
                    if (((int)flags & (int)InputVariableFlags.Writable) == (int)InputVariableFlags.Writable && IsConstant(onlineVarRef))
                        IssueWritableVariableExpectedError(createAguments, visualElement, iInputEventNr, iInputActionNr);
                }
                // Registration happens only when the type matches; in every failing branch the
                // created reference is released so it is not kept alive without an owner.
                if (expectedType != null) {
                    ICompiledType foundType;
                    if (HasCorrectType(onlineVarRef, expectedType, out foundType)) {
                        _inputVariables.Add(createAguments, onlineVarRef, visualElement.VisualElementIEC);
                        if (variable != null)
                            variable.OnlineVarRef = onlineVarRef;
                    }
                    else
                        if (foundType != null) {
                            TypeClass typeClass = DetermineRequiredTypeClass(expectedType);
                            string stErrorMsg = string.Format(StringsVisuGenerated.InvalidVariableType_Error, stExpressionOrg, typeClass, foundType);
                            AddErrorMessage(stErrorMsg, visualElement, iInputEventNr, iInputActionNr);
                            onlineVarRef.Release();
                        }
                        else {
                            string stErrorMsg = string.Format(StringsVisuGenerated.InvalidExpression_Error, stExpressionOrg);
                            AddErrorMessage(stErrorMsg, visualElement, iInputEventNr, iInputActionNr);
                            onlineVarRef.Release();
                        }
                }
                else {
                    string stErrorMsg = string.Format(StringsVisuGenerated.InvalidExpression_Error, stExpressionOrg);
                    AddErrorMessage(stErrorMsg, visualElement, iInputEventNr, iInputActionNr);
                    if (onlineVarRef != null)
                        onlineVarRef.Release();
                }
            }
            catch (InvalidVarRefException) {
                string stErrorMsg = string.Format(StringsVisuGenerated.InvalidExpression_Error, stExpressionOrg);
                AddErrorMessage(stErrorMsg, visualElement, iInputEventNr, iInputActionNr);
            }
            catch (Exception ex) {
                // Unexpected exceptions keep their message, appended in parentheses.
                string stErrorMsg = string.Format(StringsVisuGenerated.InvalidExpression_Error, stExpressionOrg) + string.Format(" ({0})", ex.Message);
                AddErrorMessage(stErrorMsg, visualElement, iInputEventNr, iInputActionNr);
            }
        }

        /// <summary>
        /// Variables that do not implement IInputVariable2 are treated as read-only, so no writable
        /// checks apply to them.
        /// </summary>
        public void ProcessVariable(IInputVariable variable, string stExpressionOrg, IInputVariableType expectedType, IVisualisationElement visualElement, int iInputEventNr, int iInputActionNr, IVariablePreprocessor variablePreprocessor) {
            InputVariableFlags flags = InputVariableFlags.Readable;
            IInputVariable2 inputVariable2 = variable as IInputVariable2;
            if (inputVariable2 != null)
                flags = inputVariable2.Flags;
            ProcessVariable(variable, stExpressionOrg, flags, expectedType, visualElement, iInputEventNr, iInputActionNr, variablePreprocessor);
        }

        /// <summary>
        /// Parses an expression that is not a single variable and registers a local expression
        /// reference for it. The type class passed to the parser stays Any unless replacing
        /// visualisation-local variables shows a right-hand-side parameter and its type can be
        /// determined. Parse errors are reported and nothing is registered.
        /// </summary>
        private void ProcessComplexExpression(IInputVariable variable, string stExpressionOrg, IVisualisationElement visualElement, int iInputEventNr, int iInputActionNr, IOnlineVarRefCreateArguments onlineVarRefCreateArguments) {
            IVisualisationIEC iecVisualization = _visualizationData.GetVisualization(visualElement.VisualElementIEC);
            IOnlineVarRefProvider2 onlineVarRefProvider = iecVisualization as IOnlineVarRefProvider2;
            IVisualisationIECParameterAccess3 paramAccess = iecVisualization as IVisualisationIECParameterAccess3;
            TypeClass typeClass = TypeClass.Any;
            ICompiledType compiledType = null;
            if (paramAccess != null) {
                IVisualisationParameters3 visualisationParameters = paramAccess.VisualisationParameters;
                bool bRHSParameter;
                IOnlineVarRefCreateArguments replacedCreateArguments = visualisationParameters.ReplaceVisuLocalVariables(onlineVarRefCreateArguments, out bRHSParameter);
                if (bRHSParameter)
                    Utilities.TryToDetermineExpressionType(replacedCreateArguments, onlineVarRefProvider, ref compiledType, ref typeClass);
            }
            OnlineExpressionException exs = null;
            IOnlineExpression exp = PluginAccess.OnlineExpressionInterpreterAccess.Parse(onlineVarRefCreateArguments, typeClass, onlineVarRefProvider, out exs);
            if (exs != null) {
                string stErrorMsg = string.Format(StringsVisuGenerated.InvalidExpression_Error1, stExpressionOrg, exs.Message);
                // Unsupported visualisation features get the extra target note so the user sees
                // that the target, not the syntax, is the cause.
                if (exs.Type != OnlineExpressionExceptionType.UnsupportedVisuFeature)
                    AddErrorMessage(stErrorMsg, visualElement, iInputEventNr, iInputActionNr);
                else
                    AddErrorMessage(stErrorMsg + " " + StringsVisuGenerated.UnsupportedTargetVisuFeature_Error, visualElement, iInputEventNr, iInputActionNr);
                return;
            }
            PrereleaseChecks.Assert(exp != null, "No online expression returned");
            // A type determined from the parameter takes precedence over the parser's result type.
            if (compiledType == null)
                compiledType = exp.ResultingCompiledType;
            // The expression is announced to the visualisation data before it is wrapped and
            // registered.
            OnlineUtilities.OnlineExpressionCreated(exp, _visualizationData);
            IOnlineVarRef localExpressionVarRef = new LocalVisualizationExpressionVarRef(exp, compiledType, stExpressionOrg);
            // Registered with the create arguments as received, not with the replaced ones used
            // only for type detection.
            _inputVariables.Add(onlineVarRefCreateArguments, localExpressionVarRef, visualElement.VisualElementIEC);
            if (variable != null)
                variable.OnlineVarRef = localExpressionVarRef;
        }

        /// <summary>
        /// Returns false only when the name is not a literal, letting the caller continue.
        /// Otherwise the literal is consumed here, successfully or with an error, and true is
        /// returned. The target class comes from the expected type; Any means the literal's own
        /// class is kept, for example 5 against an Any expectation stays in the class
        /// ConstantChecker reports.
        /// </summary>
        private bool ProcessIfLiteral(IInputVariable variable, IInputVariableType expectedType, IVisualisationElement visualElement, int iInputEventNr, int iInputActionNr, IOnlineVarRefCreateArguments onlineVarRefCreateArguments) {
            object value = null;
            TypeClass constantTypeClass = TypeClass.Any;
            bool bConstant = ConstantChecker.IsConstant(onlineVarRefCreateArguments.GetVariableName(), out value, out constantTypeClass);
            if (!bConstant)
                return false;
            TypeClass expectedTypeClass = DetermineRequiredTypeClass(expectedType);
            try {
                if (TypeClass.Any == expectedTypeClass)
                    expectedTypeClass = constantTypeClass;
                // None arises when there is no expected type or its class has no mapping in
                // DetermineRequiredTypeClass, so the literal is rejected.
                if (expectedTypeClass != TypeClass.None) {
                    // The returned text is not used; the call serves as a check, and an exception
                    // means the value cannot be represented in that class and lands in the catch
                    // below.
                    ConverterToIEC.GetLiteralText(value, expectedTypeClass);
                    IOnlineVarRef onlineVarRef = new ConstantOnlineVarRef(value, expectedTypeClass);
                    _inputVariables.Add(onlineVarRefCreateArguments, onlineVarRef, visualElement.VisualElementIEC);
                    if (variable != null)
                        variable.OnlineVarRef = onlineVarRef;
                }
                else {
                    string stErrorMsg = string.Format(StringsVisuGenerated.InvalidExpression_Error, value);
                    AddErrorMessage(stErrorMsg, visualElement, iInputEventNr, iInputActionNr);
                }
            }
            catch {
                string stErrorMsg = string.Format(StringsVisuGenerated.InvalidConstantType_Error, value.ToString(), expectedTypeClass.ToString());
                AddErrorMessage(stErrorMsg, visualElement, iInputEventNr, iInputActionNr);
            }
            return true;
        }

        /// <summary>
        /// A concrete compiled type wins over AllowedTypeClass. Generic classes map to the widest
        /// member so that a literal fits: AnyNum and AnyReal give LReal, AnyInt gives ULInt,
        /// AnyDate gives DateAndTime. Any other class, including AnyBit, Bool and Bit, gives None.
        /// </summary>
        private TypeClass DetermineRequiredTypeClass(IInputVariableType type) {
            if (type == null)
                return TypeClass.None;
            else if (type.Type != null)
                return type.Type.Class;
            switch (type.AllowedTypeClass) {
                case TypeClass.Any:
                    return TypeClass.Any;
                case TypeClass.AnyNum:
                    return TypeClass.LReal;
                case TypeClass.AnyDate:
                    return TypeClass.DateAndTime;
                case TypeClass.AnyInt:
                    return TypeClass.ULInt;
                case TypeClass.AnyReal:
                    return TypeClass.LReal;
                default:
                    return TypeClass.None;
            }
        }

        /// <summary>
        /// Decides whether a created reference fits the expected type and reports the found type
        /// through effectiveType. Any without a concrete type accepts everything without inspecting
        /// the reference, leaving effectiveType null. A reference without an expression type fails
        /// with effectiveType null, which the caller reports as an invalid expression.
        /// </summary>
        private bool HasCorrectType(IOnlineVarRef onlineVar, IInputVariableType expectedType, out ICompiledType effectiveType) {
            System.Diagnostics.Debug.Assert(expectedType != null);
            effectiveType = null;
            if (expectedType.Type == null && expectedType.AllowedTypeClass == TypeClass.Any)
                return true;
            if (onlineVar.Expression != null)
                effectiveType = onlineVar.Expression.Type;
            if (effectiveType == null)
                return false;
            else if (expectedType.Type != null) {
                // When the found type supports it and the application has a compile context,
                // compatibility is checked against the global scope; otherwise the scope-free
                // check is used.
                ICompiledType2 effectiveType2 = effectiveType as ICompiledType2;
                ICompileContext compileContext = SystemInstances.LanguageModelMgr.GetCompileContext(_createArguments.OnlineApplication);
                IScope2 sc = compileContext != null ? compileContext.CreateGlobalIScope() as IScope2 : null;
                if (effectiveType2 != null && sc != null)
                    return effectiveType2.IsCompatible(expectedType.Type, sc);
                else
                    return effectiveType.IsCompatible(expectedType.Type);
            }
            else {
                // Class-based matching is deliberately loose for integers: AnyInt also accepts
                // bit-string classes, so a WORD variable satisfies AnyInt, and AnyNum accepts
                // integer, real and bit-string classes. AnyDate includes Time. Bool and Bit are
                // interchangeable; any other class, including AnyString, fails.
                IType foundType = effectiveType;
                TypeClass foundTypeClass = foundType.Class;
                switch (expectedType.AllowedTypeClass) {
                    case TypeClass.AnyBit:
                        return IsBitType(foundTypeClass);
                    case TypeClass.AnyDate:
                        return TypeClass.Time == foundTypeClass || TypeClass.Date == foundTypeClass || TypeClass.TimeOfDay == foundTypeClass || TypeClass.DateAndTime == foundTypeClass;
                    case TypeClass.AnyInt:
                        return IsIntegerType(foundTypeClass) || IsBitType(foundTypeClass);
                    case TypeClass.AnyNum:
                        return IsIntegerType(foundTypeClass) || IsRealType(foundTypeClass) || IsBitType(foundTypeClass);
                    case TypeClass.AnyReal:
                        return IsRealType(foundTypeClass);
                    case TypeClass.Bool: 
                    case TypeClass.Bit:
                        return TypeClass.Bool == foundTypeClass || TypeClass.Bit == foundTypeClass;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Bit-string classes only; Bool is not counted here.
        /// </summary>
        private bool IsBitType(TypeClass typeToCheck) {
            return TypeClass.Byte == typeToCheck || TypeClass.Bit == typeToCheck || TypeClass.Word == typeToCheck || TypeClass.DWord == typeToCheck || TypeClass.LWord == typeToCheck;
        }

        /// <summary>
        /// All eight signed and unsigned integer widths from SInt to ULInt.
        /// </summary>
        private bool IsIntegerType(TypeClass typeToCheck) {
            return TypeClass.SInt == typeToCheck || TypeClass.USInt == typeToCheck ||
                                TypeClass.Int == typeToCheck || TypeClass.UInt == typeToCheck ||
                                TypeClass.DInt == typeToCheck || TypeClass.UDInt == typeToCheck ||
                                TypeClass.LInt == typeToCheck || TypeClass.ULInt == typeToCheck;
        }

        private bool IsRealType(TypeClass typeToCheck) {
            return TypeClass.Real == typeToCheck || TypeClass.LReal == typeToCheck;
        }

        /// <summary>
        /// Records the error twice: against the element's IEC object in the collected input
        /// variables, and in the visualisation message manager.
        /// </summary>
        private void AddErrorMessage(string stErrMsg, IVisualisationElement visualElement, int iInputEventNr, int iInputActionNr) {
            _inputVariables.AddError(visualElement.VisualElementIEC, stErrMsg);
            AddMessage(stErrMsg, Severity.Error, visualElement, iInputEventNr, iInputActionNr);
        }

        /// <summary>
        /// Builds a source position from the element's top-level position, marked as a
        /// configured-input compile position with the event and action numbers, and uses its
        /// Position value as the message cookie. Only Severity.Warning goes out as a warning; every
        /// other severity is added as an error.
        /// </summary>
        private void AddMessage(string stMessage, Severity severity, IVisualisationElement visualElement, int iInputEventNr, int iInputActionNr) {
            IVisualSourcePosition2 visualSourcePosition = PluginAccess.ComponentManagerAccess.VisualSourcePosition2;
            visualSourcePosition.SetElementNumber((short)visualElement.TopLevelPosition);
            visualSourcePosition.SetCompilePosition(true);
            visualSourcePosition.SetConfiguredInput(true);
            visualSourcePosition.ConfiguredInputEventNr = iInputEventNr;
            visualSourcePosition.ConfiguredInputActionNr = iInputActionNr;
            IVisualSourcePosition pos = visualSourcePosition;
            long lMessageCookie = pos.Position;
            if (Severity.Warning == severity)
                _createArguments.VisuMessageManager.AddWarning(stMessage, lMessageCookie);
            else
                _createArguments.VisuMessageManager.AddError(stMessage, lMessageCookie);
        }

        /// <summary>
        /// Factories that let input actions describe the type they require, either by class or by
        /// concrete compiled type.
        /// </summary>
        public IInputVariableType CreateInstance(TypeClass typeClass) {
            return new InputVariableType(typeClass);
        }

        public IInputVariableType CreateInstance(ICompiledType type) {
            return new InputVariableType(type);
        }

        /// <summary>
        /// Source of the online application, project handle, visual object and message manager used
        /// across the checks.
        /// </summary>
        private VisualisationFactoryCreateArguments _createArguments;
        private IConverterToIEC _converterToIEC;
        /// <summary>
        /// Set only by RegisterInputVariables; every method that adds references or errors writes
        /// into this instance.
        /// </summary>
        private InputVariables _inputVariables;
        private VisualizationData _visualizationData;
        /// <summary>
        /// Cached by the ComplexInputVariableCollector property; null until the first complex input
        /// is processed.
        /// </summary>
        private IComplexInputVariableCollector _complexInputVariableCollector;
    }
}
