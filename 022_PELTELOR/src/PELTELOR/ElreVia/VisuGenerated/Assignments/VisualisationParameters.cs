/*
 * Turns the parameter assignments of a referenced visualization frame into local visualization
 * variables that online code can look up, read and write. CheckAssignments or
 * DetermineVisualizationParameters must run first. Both rebuild the variable map and may add
 * implicit assignments taken from the visualization's interface. CheckAssignments also type-checks
 * each assigned value against the declared interface type and reports failures to the message
 * manager. ResolveParameters then rewrites a variable expression assignment by assignment, counts
 * which kinds of parameter matched to classify the result, creates local variables on demand, and
 * registers an online expression for local-variable expressions. Static helpers parse and typify
 * IEC type text through the language model manager.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.ConvertedIECCode;
using PELTELOR.ElreVia.VisuGenerated.Visualisation.Placeholder;
using PELTELOR.ElreVia.VisuGenerated.Online;
using PELTELOR.ElreVia.VisuGenerated.Online.LocalVar;
using PELTELOR.ElreVia.VisuGenerated.PluginAccess;
using PELTELOR.ElreVia.OnlineExpressionInterpreter;
using PELTELOR.ElreVia.VisuGenerated.Visualisation;

namespace PELTELOR.ElreVia.VisuGenerated.Assignments
{
    /// <summary>
    /// Keeps one visualization call's assignment list and the map of local variable references
    /// built from it. Every lookup key is made by the visualization data's factory, so an
    /// Initialize overload that takes visualization data must run before any lookup, SetValue or
    /// ResolveParameters call.
    /// </summary>
    [TypeGuid("{D6845C7C-3068-4761-BB51-E53B068F3BE0}")]
    internal sealed class VisualisationParameters : IVisualisationParameters3, IVisualisationParameters2, IVisualisationParameters, IOnlineVarRefProvider2, IOnlineVarRefProvider
    {
        /// <summary>
        /// Does nothing; all instance state comes from the Initialize overloads and the setters.
        /// </summary>
        public VisualisationParameters()
        {
        }

        /// <summary>
        /// Receives every error found while checking or resolving. It is set only by the two- and
        /// three-argument Initialize overloads and is used without a null check.
        /// </summary>
        private IVisuMessageManager _messageManager;
        /// <summary>
        /// A null or empty array both mean "no assignments". CheckAssignments and
        /// DetermineVisualizationParameters may replace this array with a new one holding implicit
        /// assignments.
        /// </summary>
        private IFrameParameterAssignment[] _assignments;
        /// <summary>
        /// Position passed with errors from CheckAssignments and ResolveParameters.
        /// AddExpressionVariable reports at position 0 instead.
        /// </summary>
        private long _lSourcePosition;
        /// <summary>
        /// Only used to fill the type-mismatch message in CheckAssignments.
        /// </summary>
        private string _stReferencedVisualization = String.Empty;
        /// <summary>
        /// Maps lookup arguments to local variable references. CheckAssignments and
        /// DetermineVisualizationParameters each create a fresh map, dropping all earlier entries.
        /// Until one of them has run the map is null: GetVarRef then returns null, while SetValue,
        /// HasVariable, the monitoring methods and ResolveParameters need it to exist.
        /// </summary>
        private LocalVisualizationVarRefMapping _localVisualisationVariables;
        /// <summary>
        /// Shared by all instances and filled once by the static constructor. DetermineType reads
        /// it to map type text to a TypeClass.
        /// </summary>
        private static TypeClassMapping s_Types;
        /// <summary>
        /// Stored as the concrete class because the cast in Initialize requires that type. Its
        /// factory produces every lookup key this class uses.
        /// </summary>
        private VisualizationData _visualizationData;

        static VisualisationParameters()
        {
            // Each key is the ToString() form of a supported TypeClass. Type text spelled any
            // other way is not found, and DetermineType then returns VisuComplexParameter.
            s_Types = new TypeClassMapping();
            for( int i = 0; i < LocalVisualizationVariable.SUPPORTED_TYPES.Length; i++ )
                s_Types.Add( LocalVisualizationVariable.SUPPORTED_TYPES[i].ToString(), LocalVisualizationVariable.SUPPORTED_TYPES[i] );
        }

        #region IVisualisationParameters Members

        public IFrameParameterAssignment[] Assignments
        {
            // Returns the stored array itself, not a copy. ResolveParameters(parent, child,
            // parameters) rewrites the elements of this array in place.
            get { return _assignments; }
        }

        private bool HasAssignments
        {
            // Treats null and zero-length alike, so loops guarded by this can index _assignments
            // safely.
            get { return (_assignments != null) && (_assignments.Length > 0); }
        }

        internal long SourcePosition { set { _lSourcePosition = value; } }

        public string ReferencedVisualization { set { _stReferencedVisualization = value; } }

        public void Initialize( IFrameParameterAssignment[] assignments )
        {
            // Replaces only the assignments; the message manager and visualization data keep their
            // previous values.
            _assignments = assignments;
        }

        public void Initialize( IVisuMessageManager messageManager, IVisualizationData visualizationData )
        {
            // Passes null assignments, so any earlier assignment list is cleared.
            Initialize( null, messageManager, visualizationData );
        }

        public void Initialize( IFrameParameterAssignment[] assignments, IVisuMessageManager messageManager, IVisualizationData visualizationData )
        {
            _assignments = assignments;
            _messageManager = messageManager;
            // The direct cast throws InvalidCastException for any other implementation of
            // IVisualizationData.
            _visualizationData = (VisualizationData)visualizationData;
        }

        public int GetCount()
        {
            // Returns 0 when the assignments are null.
            int count = 0;
            if( _assignments != null )
                count = _assignments.Length;
            return count;
        }

        /// <summary>
        /// Sets the value of a local visualization variable; visualization must have been opened before
        /// </summary>
        /// <param name="stVariableName">Name of the variable, like it appears in the assignments list</param>
        /// <param name="value"></param>
        public void SetValue( string stVariableName, object value, IGlobalContext globalContext )
        {
            // Builds the key with the same factory used when the variable was added. A name with
            // no matching local variable is silently ignored and nothing is written.
            IOnlineVarRefCreateArguments lookupInput = _visualizationData.GetOnlineVarRefCreateArgumentsFactory().CreateInstance( stVariableName );
            ILocalVisualizationVarRef localVariable;
            bool bFound = _localVisualisationVariables.TryGetValue( lookupInput, out localVariable );
            if( bFound )
                localVariable.Variable.WriteValue( value, globalContext );
        }

        /// <summary>
        /// Queries for a local visualization variable
        /// </summary>
        /// <param name="stVariableName"></param>
        /// <returns></returns>
        public bool HasVariable( string stVariableName )
        {
            // The key must come from the same factory as the stored keys, or an existing variable
            // is not found.
            IOnlineVarRefCreateArguments lookupInput = _visualizationData.GetOnlineVarRefCreateArgumentsFactory().CreateInstance( stVariableName );
            return _localVisualisationVariables.ContainsKey( lookupInput );
        }

        /// <summary>
        /// Rebuilds the local variable map and adds implicit assignments for the interface's local
        /// and output variables. It then checks every explicit assignment whose parameter is
        /// declared in the interface. Its value is parsed and typified and must be compatible with
        /// the declared type, and reference or undefined-type parameters may not receive literals.
        /// Each problem is reported as an error; nothing is thrown to the caller for incompatible
        /// types.
        /// </summary>
        public void CheckAssignments( IVisualObject visualObject, int iOnlineApplicationProjectHandle, Guid gdOnlineApplication, GetVariablesRequest variablesRequest )
        {
            // A new map means every variable reference created earlier is discarded.
            _localVisualisationVariables = new LocalVisualizationVarRefMapping();
            IVisualInterfaceService objVip = PluginAccess.ComponentManagerAccess.VisualInterfaceService;
            // The interface service is initialized with the object behind the visual object's meta
            // object before its variables are queried.
            objVip.Initialize( (IVisualObject)( (IObject)visualObject ).MetaObject.Object );

            IVisualInterfaceVariable[] vari = objVip.GetVariables( variablesRequest );
            if( vari != null && vari.Length > 0 )
            {
                // Keys are lower-cased names and values are upper-cased type texts. Dictionary.Add
                // throws ArgumentException if two interface variables share a name ignoring case.
                Dictionary<string, string> variables = new Dictionary<string, string>();
                List<IFrameParameterAssignment> implicitAssignments = new List<IFrameParameterAssignment>();

                for( int i = 0; i < vari.Length; i++ )
                {
                    variables.Add( vari[i].Name.ToLowerInvariant(), vari[i].Type.ToUpperInvariant() );
                    // Implicit assignments carry a null value and the VisuLocalVariable flag, so
                    // the type check below skips them.
                    if( vari[i].VariableType == Operator.VarLocal || vari[i].VariableType == Operator.VarOutput )
                        implicitAssignments.Add( 
                            new FrameParameterAssignment( vari[i].Name, null, BasicTypeNodeFlags.VisuLocalVariable, vari[i].Type ) );
                }

                // The implicit assignments come first and the existing ones follow. For example, 2
                // implicit plus 3 explicit assignments give 5 entries, with the implicit ones at
                // indexes 0 and 1.
                if( implicitAssignments.Count > 0 )
                {
                    if( HasAssignments )
                    {
                        for( int i = 0; i < _assignments.Length; i++ )
                            implicitAssignments.Add( _assignments[i] );
                    }

                    _assignments = implicitAssignments.ToArray();
                }

                if( HasAssignments )
                {
                    string stParameter = null;
                    string stVarType = null;
                    string stMessage = null;

                    for( int i = 0; i < _assignments.Length; i++ )
                    {
                        // The cast requires every assignment to be a FrameParameterAssignment; any
                        // other implementation throws InvalidCastException.
                        FrameParameterAssignment objFrameParameterAssignment = (FrameParameterAssignment)_assignments[i];
                        // Lower-cased so it matches the keys of the variables dictionary.
                        stParameter = objFrameParameterAssignment.Parameter.ToLowerInvariant();                  
                
                        // Only assignments that are not plain local variables and not of undefined
                        // type, and whose parameter is declared in the interface, are checked.
                        // Parameters missing from the interface are skipped without an error.
                        if( BasicTypeNodeFlags.VisuLocalVariable != objFrameParameterAssignment.Type &&
                            BasicTypeNodeFlags.VisuLocalVariableUndefinedType != objFrameParameterAssignment.Type &&
                            variables.ContainsKey( stParameter ) )
                        {
                            stVarType = variables[stParameter];

                            // parse and typify the expression of the assignment
                            IParser2 p = PluginAccess.LanguageModelManagerAccess.CreateParser2( objFrameParameterAssignment.Value );
                            IExpression exp = p.ParseExpression();
                            IExpressionTypifier2 typifier = CreateExpressionTypifier2( gdOnlineApplication, exp );
                            typifier.TypifyExpression( exp );

                            // A null type from typifying alone does not yet mean failure; the GVL
                            // lookup below may still supply one.
                            ICompiledType expType = exp.Type;
                            if( exp.Type == null )
                            {
                                // got no valid type => in this case try to find a GVL variable, because it is possible
                                // that it's type can not be determined in this context
                                IVarRef varRef = null;
                                varRef = SystemInstances.LanguageModelMgr.GetVarReference( gdOnlineApplication, objFrameParameterAssignment.Value );
                                if( varRef != null && varRef.WatchExpression != null && varRef.WatchExpression.Type != null )
                                    expType = varRef.WatchExpression.Type;
                            }

                            // No type from either source: the assignment is reported and the
                            // compatibility check is skipped.
                            if( expType == null )
                            {
                                stMessage = String.Format( StringsVisuGenerated.ExpressionTypifyFailed_Error, objFrameParameterAssignment.Value );
                                _messageManager.AddError( stMessage, _lSourcePosition );
                            }
                            else
                            {
                                try
                                {
                                    // IsCompatible throws ArgumentException when the expected type
                                    // text cannot be turned into a type. The catch below reports
                                    // that case as a type mismatch.
                                    if( !IsCompatible( stVarType, expType, gdOnlineApplication, ( (IObject)visualObject ).MetaObject.ProjectHandle ) )
                                    {
                                        stMessage = String.Format( StringsVisuGenerated.FrameParameterTypeMismatch_Error, _stReferencedVisualization );
                                        _messageManager.AddError( stMessage, _lSourcePosition );
                                    }
                                    else
                                        if( ( objFrameParameterAssignment.Type & ( BasicTypeNodeFlags.VisuLocalVariableReference | BasicTypeNodeFlags.VisuLocalVariableUndefinedType ) ) != 0 )
                                        {
                                            // Reached only for reference or undefined-type
                                            // parameters, and only after the types matched. If the
                                            // value reduces to a literal in the global scope, that
                                            // literal is reported as an error. When no compile
                                            // context or scope exists, the check is skipped.
                                            ICompileContext ctx = SystemInstances.LanguageModelMgr.GetCompileContext( gdOnlineApplication );
                                            IScope globScope = ( ctx != null ) ? ctx.CreateGlobalIScope() : null;
                                            if( globScope != null )
                                            {
                                                ILiteralValue literalArg = exp.Literal( globScope );
                                                if( literalArg != null )
                                                {
                                                    _messageManager.AddError( String.Format( StringsVisuGenerated.NoConstArgumentForReferenceParam_Error, objFrameParameterAssignment.Value ), _lSourcePosition );
                                                }
                                            }
                                        }
                                }
                                catch( Exception )
                                {
                                    // Any exception from the compatibility check gets the same
                                    // mismatch message as a plain incompatibility.
                                    stMessage = String.Format( StringsVisuGenerated.FrameParameterTypeMismatch_Error, _stReferencedVisualization );
                                    _messageManager.AddError( stMessage, _lSourcePosition );
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rewrites the expression by replacing each assignment's parameter placeholder, in
        /// assignment order. Each matched assignment is counted by kind, and plain local variables
        /// are created in the map on first use. The out parameter is set only when exactly one kind
        /// matched. The rewritten text is returned as new arguments, and for the LocalVariable kind
        /// it is also registered as an online expression.
        /// </summary>
        public IOnlineVarRefCreateArguments ResolveParameters( IOnlineVarRefCreateArguments expression, int iOnlineApplicationProjectHandle, Guid gdOnlineApplication, IVisualObject visualObject, out VisualisationParameterType parameterType, IGlobalContext globalContext )
        {
            // gdOnlineApplication is guid  to compile context => see linecheck, there was set ProjectGuid with not existing compile context
            // changed this by setting onlineApplicationGuid in every call to linecheck from visuman

            string stVariable = ( (OnlineVarRefCreateArguments)expression ).Variable;
            // Rewritten by every assignment in turn, so a later assignment sees the text produced
            // by earlier substitutions.
            string stVariableToCheck = stVariable;
            // Stays at the default value when no assignment matched or when matches of different
            // kinds were mixed.
            parameterType = default( VisualisationParameterType );

            if( HasAssignments )
            {
                // Counts of matched assignments per kind; only their zero or non-zero state is
                // used, to pick the parameter type below.
                int cntCachedLocalVarReadonly = 0;
                int cntCachedVarInout = 0;
                int cntLocalVars = 0;

                for( int i = 0; i < _assignments.Length; i++ )
                {
                    FrameParameterAssignment objFrameParameterAssignment = (FrameParameterAssignment)_assignments[i];

                    string stValue = objFrameParameterAssignment.Value;
                    // For a plain local variable the placeholder maps to itself, so the name stays
                    // in the expression and is resolved through the variable map.
                    if( BasicTypeNodeFlags.VisuLocalVariable == objFrameParameterAssignment.Type )
                    {
                        // variable name is the name of the local visu variable
                        stValue = objFrameParameterAssignment.Parameter;
                    }

                    bool bIsConstant;
                    bool bReplaced;
                    // bIsConstant reports whether the substituted value was a constant. Only the
                    // declaration case below uses it.
                    stVariableToCheck = PlaceholderResolver.ReplacePlaceholder( stVariableToCheck, objFrameParameterAssignment.Parameter, stValue, false, out bReplaced, out bIsConstant );

                    // was a replacement performed at all?
                    if( bReplaced )
                    {
                        // Only VisuLocalVariable leaves the switch to create a variable. Path
                        // matches count toward nothing, and declaration, reference and
                        // undefined-type matches only increase their counters.
                        switch( objFrameParameterAssignment.Type )
                        {
                            case BasicTypeNodeFlags.VisuLocalVariablePath:
                                continue;
                            case BasicTypeNodeFlags.VisuLocalVariableDeclaration:
                                if( bIsConstant )
                                    ++cntCachedLocalVarReadonly;
                                else
                                    ++cntCachedVarInout;
                                continue;
                            case BasicTypeNodeFlags.VisuLocalVariableReference:
                            case BasicTypeNodeFlags.VisuLocalVariableUndefinedType:
                                ++cntCachedVarInout;
                                continue;
                            case BasicTypeNodeFlags.VisuLocalVariable:
                                break;
                            default:
                                continue;
                        }

                        // The key uses the parameter name, not the rewritten expression, so one
                        // variable is shared by all expressions that use that parameter.
                        IOnlineVarRefCreateArguments lookupInput = _visualizationData.GetOnlineVarRefCreateArgumentsFactory().CreateInstance( objFrameParameterAssignment.Parameter );
                        if( !_localVisualisationVariables.ContainsKey( lookupInput ) )
                        {
                            // retrieve type information from the parameter declaration
                            TypeClass typeClass = DetermineType( objFrameParameterAssignment.IECType );
                            // possibly the type is complex; in this case try to find the elementary type used
                            if( TypeClass.VisuComplexParameter == typeClass )
                            {
                                // If the derived class is still VisuComplexParameter, an error is
                                // reported, but the variable is still created with that class.
                                // objFrameParameterAssignment.Class is assigned only in the else
                                // branch, that is, when DetermineType found the type directly.
                                typeClass = DeriveComplexTypeClass( gdOnlineApplication, objFrameParameterAssignment.IECType );
                                if( TypeClass.VisuComplexParameter == typeClass )
                                {
                                    string stMessage = String.Format( StringsVisuGenerated.UnsupportedLocalVariableType_Error, stVariable, objFrameParameterAssignment.Parameter, objFrameParameterAssignment.IECType );
                                    _messageManager.AddError( stMessage, _lSourcePosition );
                                }
                            }
                            else
                                objFrameParameterAssignment.Class = typeClass;

                            // _assignments[i] is the same object as objFrameParameterAssignment,
                            // so this is the parameter name again.
                            LocalVisualizationVariable variable = new LocalVisualizationVariable( _assignments[i].Parameter, typeClass );
                            LocalVisualizationVarRef value = new LocalVisualizationVarRef( variable, globalContext );
                            _localVisualisationVariables.Add( lookupInput, value );
                        }

                        // Counted even when the variable already existed, so repeated calls
                        // classify the expression the same way.
                        ++cntLocalVars;
                    }
                }

                // The result is set only when exactly one counter is non-zero. For example, 2
                // readonly declarations and nothing else give CachedLocalVariableReadonly; 1
                // readonly declaration plus 1 reference leave the default.
                if( ( cntCachedLocalVarReadonly != 0 ) && ( cntCachedVarInout == 0 ) && ( cntLocalVars == 0 ) )
                    parameterType = VisualisationParameterType.CachedLocalVariableReadonly;
                else
                    if( ( cntCachedLocalVarReadonly == 0 ) && ( cntCachedVarInout != 0 ) && ( cntLocalVars == 0 ) )
                        parameterType = VisualisationParameterType.CachedVariableInout;
                    else
                        if( ( cntCachedLocalVarReadonly == 0 ) && ( cntCachedVarInout == 0 ) && ( cntLocalVars != 0 ) )
                            parameterType = VisualisationParameterType.LocalVariable;
            }

            // actually, if this is an expression with indices or structure elements, we don't need to add the expression,
            // because - when resolving with the custom placeholder resolver - the lhs part is an ordinary variable,
            // which will be resolved by it.
            // but if this is a parameterized visu call, we have to create an online expression right now
            AddExpressionVariable( stVariableToCheck, gdOnlineApplication, parameterType );
            // The returned arguments carry the rewritten text and the application guid, with null
            // as the third argument.
            return new OnlineVarRefCreateArguments( stVariableToCheck, gdOnlineApplication, null );
        }

        /// <summary>
        /// Maps an IEC type text that DetermineType could not resolve to a TypeClass. First it
        /// parses the text as a type declaration, accepting only STRING and WSTRING classes. Then
        /// it parses the text as an expression and, for a function block type, uses the type class
        /// of its first local's initial value. It returns VisuComplexParameter when neither attempt
        /// gives a class.
        /// </summary>
        TypeClass DeriveComplexTypeClass( Guid gdOnlineApplication, string stType )
        {
            IParser2 parser = PluginAccess.LanguageModelManagerAccess.CreateParser2( stType );
            // Any other class from the declaration parse, including a scalar one, is ignored; only
            // the two string classes end this step.
            ICompiledType type = ( (IParser)parser ).ParseTypeDeclaration();
            if( type != null )
                if( type.Class == TypeClass.String || type.Class == TypeClass.WString )
                    return type.Class;

            // second chance: maybe the derived data type is built up with terms, like ARRAY[1..4] OF FB_Test
            parser = PluginAccess.LanguageModelManagerAccess.CreateParser2( stType );
            // parse as an Expression
            IExpression exp = parser.ParseExpression();

            // Uses scope id -1, so the text is typified in the application's compile context
            // rather than a library scope.
            IExpressionTypifier2 typifier = CreateExpressionTypifier2( gdOnlineApplication, exp );
            // typify this expression
            typifier.TypifyExpression( exp );

            // if it's of function block type, take the type class of the initial value of its first local
            if( ( exp != null ) && ( exp.Type != null ) && ( exp.Type is IUserdefType ) )
            {
                IUserdefType userType = (IUserdefType)exp.Type;
                ICompileContext ctx = SystemInstances.LanguageModelMgr.GetCompileContext( gdOnlineApplication );
                // ctx is used without a null check, so the application must have a compile context
                // once the expression typified to a user-defined type.
                ISignature sig = ctx.GetSignatureById( userType.SignatureId );
                if( sig != null && sig.GetFlag( SignatureFlag.FunctionBlock ) && ( sig.Locals != null ) && ( sig.Locals.Length > 0 ) )
                {
                    // Only the first local is looked at. A function block without locals, or one
                    // whose first local has no typed initial value, ends in VisuComplexParameter.
                    if( sig.Locals[0].Initial != null && sig.Locals[0].Initial.Type != null )
                        return sig.Locals[0].Initial.Type.Class;
                }
            }

            return TypeClass.VisuComplexParameter;
        }

        /// <summary>
        /// Passes this object's assignments into the given inner parameter object. Each outer
        /// parameter placeholder in every inner assignment value is replaced with the outer value.
        /// The inner assignments are changed in place and the same inner object is returned.
        /// Nothing changes unless both sides have assignments. parameters must be a
        /// VisualisationParameters, or the cast throws.
        /// </summary>
        public IVisualisationParameters ResolveParameters( IVisualObject parent, IVisualObject child, IVisualisationParameters parameters )
        {
            VisualisationParameters ccp = (VisualisationParameters)parameters;
            if( HasAssignments && ccp.HasAssignments )
            {
                IFrameParameterAssignment[] outerAssignments = Assignments;
                IFrameParameterAssignment[] innerAssignments = ccp.Assignments;
                // Every outer assignment is applied to every inner value in outer order, so a
                // value already rewritten by one outer assignment can be rewritten again by a
                // later one.
                for( int outerIndex = 0; outerIndex < outerAssignments.Length; outerIndex++ )
                {
                    for( int innerIndex = 0; innerIndex < innerAssignments.Length; innerIndex++ )
                    {
                        FrameParameterAssignment outerAssignment = (FrameParameterAssignment)outerAssignments[outerIndex];
                        // The last argument tells the resolver whether the inner assignment is an
                        // instance-path assignment, which may change how the replacement is made.
                        string stValue = PlaceholderResolver.ReplacePlaceholder( innerAssignments[innerIndex].Value, outerAssignment.Parameter, outerAssignment.Value, innerAssignments[innerIndex] is InstancePathFrameParameterAssignment );
                        ( (FrameParameterAssignment)innerAssignments[innerIndex] ).Value = stValue;
                    }
                }
            }

            return ccp;
        }

        public void SuspendMonitoring()
        {
            // The map must already exist; each stored reference suspends its own monitoring.
            foreach( ILocalVisualizationVarRef variable in _localVisualisationVariables.Values )
                variable.SuspendMonitoring();
        }

        public void ResumeMonitoring()
        {
            // Mirrors SuspendMonitoring over the same references.
            foreach( ILocalVisualizationVarRef variable in _localVisualisationVariables.Values )
                variable.ResumeMonitoring();
        }

        public IVisuOnlineVariable GetVariable( IOnlineVarRefCreateArguments variableName )
        {
            IVisuOnlineVariable onlineVarRef = null;
            // The cast succeeds because every value in the map is an ILocalVisualizationVarRef.
            // Returns null when the name is unknown or the map has not been built.
            ILocalVisualizationVarRef localIVarRef = (ILocalVisualizationVarRef)GetVarRef( variableName );
            if( localIVarRef != null )
                onlineVarRef = localIVarRef.Variable;
            return onlineVarRef;
        }

        public IOnlineVarRef GetVarRef( string stVariable )
        {
            // Always throws; lookups must use the IOnlineVarRefCreateArguments overload.
            throw new InvalidOperationException( "Method GetVarRef(string) is no longer supported" );
        }

        public IOnlineVarRef GetVarRef( IOnlineVarRefCreateArguments variable )
        {
            ILocalVisualizationVarRef result = null;
            // A null map means neither CheckAssignments nor DetermineVisualizationParameters has
            // run; the result is then null instead of an exception.
            if( _localVisualisationVariables != null )
            {
                _localVisualisationVariables.TryGetValue( variable, out result );
                return result as IOnlineVarRef;
            }
            else
                return null;

        }

        public IOnlineVarRefCreateArgumentsFactory GetFactory()
        {
            // Gives callers the same factory used for every stored key, so keys they build match
            // the map.
            return _visualizationData.GetOnlineVarRefCreateArgumentsFactory();
        }

        #endregion

        private string GetDefaultInitializationValue( TypeClass typeClass )
        {
            string stReturnValue = null;

            switch( typeClass )
            {
                case TypeClass.Bool:
                    stReturnValue = "FALSE";
                    break;
                case TypeClass.Bit:
                case TypeClass.Byte:
                case TypeClass.Word:
                case TypeClass.DWord:
                case TypeClass.LWord:
                case TypeClass.SInt:
                case TypeClass.Int:
                case TypeClass.DInt:
                case TypeClass.LInt:
                case TypeClass.USInt:
                case TypeClass.UInt:
                case TypeClass.UDInt:
                case TypeClass.ULInt:
                case TypeClass.Pointer:
                case TypeClass.Enum:
                    stReturnValue = "0";
                    break;
                case TypeClass.Real:
                case TypeClass.LReal:
                    stReturnValue = "0.0";
                    break;
                case TypeClass.String:
                    stReturnValue = "''";
                    break;
                case TypeClass.WString:
                    stReturnValue = "\"\"";
                    break;
                case TypeClass.Time:
					stReturnValue = "0ms";
					break;
				case TypeClass.LTime:
					stReturnValue = "0ns";
					break;
                case TypeClass.Date:
                    stReturnValue = "1970-01-01";
                    break;
                case TypeClass.DateAndTime:
                    stReturnValue = "1970-01-01-00:00";
                    break;
                case TypeClass.TimeOfDay:
                    stReturnValue = "00:00";
                    break;
                default:
                    // save fallback
                    stReturnValue = string.Empty;
                    break;
            }

            return stReturnValue;
        }

        private void AddExpressionVariable( string stExpression, Guid gdOnlineApplication, VisualisationParameterType parameterType )
        {
            // The key is made from the whole rewritten expression, so each distinct expression
            // gets its own cached entry.
            IOnlineVarRefCreateArguments lookupInput = _visualizationData.GetOnlineVarRefCreateArgumentsFactory().CreateInstance( stExpression );

            // Only LocalVariable expressions not yet cached are handled; all other parameter types
            // leave the map unchanged.
            if( VisualisationParameterType.LocalVariable == parameterType )
                if( !_localVisualisationVariables.ContainsKey( lookupInput ) )
                {
                    IParser2 parser = PluginAccess.LanguageModelManagerAccess.CreateParser2( stExpression );
                    IExpression exp = parser.ParseExpression();
                    // A bare variable resolves through the variable map; only compound expressions
                    // get an online expression here.
                    if( !( exp is IVariableExpression ) )
                    {
                        // replace the local visualization variables with suitable default values to find a correct type
                        // (we have to find the type by hand because the OnlineExpressionParser does it via the VariableExpression;
                        // but a VariableExpression can't occur here, because local visu variables are resolved differently
                        bool bAnyReplaced;
                        // The type is worked out from a copy where local variables are replaced by
                        // typed defaults, since the interpreter cannot type those names itself.
                        IOnlineVarRefCreateArguments modifiedLookup = ReplaceVisuLocalVariables( lookupInput, out bAnyReplaced );

                        // determine a TypeClass to be able to pass a COM constant
                        TypeClass tpExpected = TypeClass.UserDefined;
                        ICompiledType compiledExpectedType = null;

                        if( bAnyReplaced )
                            Utilities.TryToDetermineExpressionType( modifiedLookup, this, ref compiledExpectedType, ref tpExpected );

                        OnlineExpressionException exceptionOut;
                        // Parses the original expression, not the copy with defaults, so the
                        // online expression still reads the real local variables through this
                        // object as its provider.
                        IOnlineExpression expression = PluginAccess.OnlineExpressionInterpreterAccess.Parse( lookupInput, tpExpected, this, out exceptionOut );
                        
                        // add a messge to the visu manager 
                        ILocalVisualizationVarRef varRef;
                        // On a parse error, an ErrorVarRef is cached under the key. Because of the
                        // ContainsKey check above, the same expression is not parsed or reported
                        // again.
                        if( exceptionOut != null )
                        {
                            string stMessage = exceptionOut.Message;

                            InvalidLocalVariablesUsageChecker checker = new InvalidLocalVariablesUsageChecker( lookupInput.GetVariableName(), this );
                            string errorMessage;
                            bool isInvalidUsage = checker.InvalidUsage( out errorMessage );
                            // The usage checker's text is appended only when it finds an invalid
                            // use of local variables.
                            if( isInvalidUsage )
                                stMessage += ": " + errorMessage;

                            // Reported at position 0 rather than _lSourcePosition.
                            _messageManager.AddError( stMessage, 0 );

                            varRef = new ErrorVarRef();
                        }
                        else
                        {
                            PrereleaseChecks.Assert( expression != null, "No online expression returned" );

                            // Falls back to the interpreter's resulting type when the replacement
                            // step found no type.
                            if( compiledExpectedType == null )
                                compiledExpectedType = expression.ResultingCompiledType;

                            OnlineUtilities.OnlineExpressionCreated( expression, _visualizationData );

                            // but the output of the expression is the variable for online purposes
                            varRef = new LocalVisualizationExpressionVarRef( expression, compiledExpectedType, stExpression );
                        }
                        // cache the online expression for this variable name
                        Debug.Assert( varRef != null );
                        // Add cannot meet a duplicate key here, because the key was checked as
                        // absent above.
                        _localVisualisationVariables.Add( lookupInput, varRef );
                    }
                }
        }

        /// <summary>
        /// For every visu local parameter, generate a corresponding expression for which a default value is created 
        /// (default for type BOOL is "FALSE", for STRING it is ''), and replace the placeholder wiht this expression
        /// </summary>
        /// <param name="exprArgs"></param>
        /// <param name="bAnyReplaced">Is set to true, if any visu localparameter has been replaced</param>
        /// <returns>The input online expression creation arguments, or, if there were any replacements,
        /// new arguments which can be used to determine the type of the result expression.</returns>
        public IOnlineVarRefCreateArguments ReplaceVisuLocalVariables( IOnlineVarRefCreateArguments exprArgs, out bool bAnyReplaced )
        {
            bAnyReplaced = false;
            // No assignments means nothing can be replaced; bAnyReplaced stays false.
            if( _assignments == null || _assignments.Length == 0 )
                return exprArgs;

            string stExpressionToCheck = exprArgs.GetVariableName();

            for( int i = 0; i < _assignments.Length; ++i )
            {
                FrameParameterAssignment fpa = (FrameParameterAssignment)_assignments[i];
                // is the parameter kind of a LocalVariable?
                if( BasicTypeNodeFlags.VisuLocalVariable == fpa.Type && fpa.Class != TypeClass.VisuComplexParameter )
                {
                    // Each eligible parameter becomes a typed literal. For example, a parameter of
                    // IEC type INT with class Int is replaced by INT#0, and one of type BOOL by
                    // BOOL#FALSE.
                    string stGlobalIECType = fpa.IECType + "#";
                    string stDefaultValue = GetDefaultInitializationValue( fpa.Class );

                    bool bReplaced;
                    bool bIsConstant;
                    stExpressionToCheck = PlaceholderResolver.ReplacePlaceholder( stExpressionToCheck, fpa.Parameter, string.Format( "{0}{1}", stGlobalIECType, stDefaultValue ), false, out bReplaced, out bIsConstant );
                    // Accumulates, so one successful replacement among several assignments is
                    // enough to return new arguments.
                    bAnyReplaced |= bReplaced;
                }
            }

            // New arguments come from the factory so they are built the same way as stored keys;
            // without replacements the caller's object is returned unchanged.
            if( bAnyReplaced )
                return _visualizationData.GetOnlineVarRefCreateArgumentsFactory().CreateInstance( stExpressionToCheck );
            else
                return exprArgs;
        }

        #region Visu local variables

        /// <summary>
        /// Determine the locally defined visualization parameters
        /// </summary>
        /// <param name="visualObject"></param>
        /// <param name="variablesRequest">A set of flags what variables to query</param>
        internal void DetermineVisualizationParameters( IVisualObject visualObject, GetVariablesRequest variablesRequest )
        {

            // Like CheckAssignments, this starts a new, empty variable map.
            _localVisualisationVariables = new LocalVisualizationVarRefMapping();
            IVisualInterfaceService visuService = PluginAccess.ComponentManagerAccess.VisualInterfaceService;
            visuService.Initialize( (IVisualObject)( (IObject)visualObject ).MetaObject.Object );

            IVisualInterfaceVariable[] vari = visuService.GetVariables( variablesRequest );
            if( vari != null && vari.Length > 0 )
            {
                List<IFrameParameterAssignment> implicitAssignments = new List<IFrameParameterAssignment>();

                for( int i = 0; i < vari.Length; i++)
                {
                    // Interface variables of any kind other than local, input, output or temp get
                    // no flags, so ResolveParameters' switch skips them as a match.
                    BasicTypeNodeFlags flags = (BasicTypeNodeFlags)0;
                    switch( vari[i].VariableType )
                    {
                        case Operator.VarLocal: flags = BasicTypeNodeFlags.VisuLocalVariable; break;
                        case Operator.VarInput:
                        case Operator.VarOutput: flags = BasicTypeNodeFlags.VisuLocalVariableReference; break;
                        case Operator.VarTemp: flags = BasicTypeNodeFlags.VisuLocalVariableDeclaration; break;
                    }

                    // The value is a cast expression built from the declared type text.
                    implicitAssignments.Add( new FrameParameterAssignment( vari[i].Name, string.Format("__CAST(__targetInfo.uiMajor, {0})", vari[i].Type), flags, vari[i].Type ) );
                }

                // Unlike CheckAssignments, this replaces the whole assignment list, so assignments
                // passed to Initialize are dropped. If the interface has no variables, the
                // existing list is kept.
                if( implicitAssignments.Count > 0 )
                    _assignments = implicitAssignments.ToArray();
            }
        }

        #endregion

        #region Deprecated

        /// <summary>
        /// Looks the type text up in the static mapping; any text not found gives
        /// VisuComplexParameter.
        /// </summary>
        internal static TypeClass DetermineType( string stType )
        {
            TypeClass returnType = TypeClass.VisuComplexParameter;

            if( s_Types.ContainsKey( stType ) )
            {
                returnType = s_Types.GetValue( stType );
            }

            return returnType;
        }
        #endregion

        #region static helper methods

        private static IExpressionTypifier2 CreateExpressionTypifier2( Guid gdOnlineApplication, IExpression expression )
        {
            // Scope id -1 selects the application's compile context itself rather than a library
            // scope.
            return CreateExpressionTypifier2( gdOnlineApplication, expression, -1 );
        }

        private static IExpressionTypifier2 CreateExpressionTypifier2( Guid gdOnlineApplication, IExpression expression, int scopeId )
        {
            ILanguageModelManager9 lmm = SystemInstances.LanguageModelMgr as ILanguageModelManager9;
            // Without an ILanguageModelManager9, an OnlineExpressionException naming the
            // expression text is thrown.
            if( lmm == null )
                throw ( new OnlineExpressionException( ( (IExprement)expression ).ToString(), "No ILanguageModelManager9 available" ) );

            // The typifier is created for the given application and scope.
            return (IExpressionTypifier2)lmm.CreateTypifier( gdOnlineApplication, scopeId, false, false );
        }

        /// <summary>
        /// Scalar expected classes are parsed directly from the text; other classes are compiled as
        /// an expression so user-defined and library types resolve in the right scope.
        /// </summary>
        private static ICompiledType GetTypeForComparison( string typeText, TypeClass tcExpected, Guid onlineApplication, int projectHandleScope )
        {
            if( TypeUtilities.IsScalarType( tcExpected ) )
                return TypeUtilities.ParseType( typeText );
            else
                return CompileTypeString( typeText, onlineApplication, projectHandleScope );
        }


        // Finds the signature id of a library, that is referenced by a library.
        // This is only called from CompileTypeString() which in turn is needed to compare types created in a library 
        // and returned structure/union types.
        // SignatureId -1 means the compile context of the primary project.
        // Otherwise this is the global scope of the library containing the visualization, so that
        // the local and global symbols of the visualisation's library can be found.
        private static int GetSignatureIdFromProjectHandle( Guid onlineApplication, int projectHandle )
        {
            if( SystemInstances.Engine.Projects.PrimaryProject != null && projectHandle == SystemInstances.Engine.Projects.PrimaryProject.Handle )
                return -1;

            IProject project = SystemInstances.Engine.Projects.GetProjectByHandle( projectHandle );
            if( project == null )
                return -1;

            ICompileContext cctx = SystemInstances.LanguageModelMgr.GetCompileContext( onlineApplication );
            if( cctx == null )
                return -1;

            // Returns the id of the first signature whose LibraryPath equals the project's Id,
            // ignoring case.
            foreach( ISignature cra in cctx.AllSignatures )
            {
                if( cra.LibraryPath.Equals( project.Id, StringComparison.OrdinalIgnoreCase ) )
                {
                    return cra.Id;
                }
            }

            return -1;
        }

        /// <summary>
        /// Returns null when the parser or the parsed expression is null. Otherwise it returns the
        /// type the typifier assigns, which may itself be null.
        /// </summary>
        private static ICompiledType CompileTypeString( string type, Guid onlineApplication, int projectHandleScope )
        {
            // Allow type compiled types to be compared like this:
            // MyUnionVar := __CAST(__targetInfo.uiMajor, library.MyUnion);
            // MyStructVar := __CAST(__targetInfo.uiMajor, MyTestStructType);
            string expr = String.Format( "__CAST(__targetInfo.uiMajor, {0})", type );
            IParser2 parser = PluginAccess.LanguageModelManagerAccess.CreateParser2( expr, true );
            if( parser != null )
            {
                IExpression exp = parser.ParseExpression();
                if( exp != null )
                {
                    // Typifies in the scope of the library that holds the visualization, or in the
                    // primary context when the handle maps to no library.
                    IExpressionTypifier2 typifier = CreateExpressionTypifier2( onlineApplication, exp, GetSignatureIdFromProjectHandle( onlineApplication, projectHandleScope ) );
                    if( typifier != null )
                    {
                        typifier.TypifyExpression( exp );
                        return exp.Type;
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// Tells whether the actual parameter type is compatible with the declared type text. It
        /// throws when either argument is null or the expected text cannot be turned into a type;
        /// CheckAssignments catches all of these and reports them as type mismatches.
        /// </summary>
        private static bool IsCompatible( string stExpectedType, ICompiledType parameterType, Guid gdOnlineApplication, int projectHandleScope )
        {
            if( stExpectedType == null )
                throw new ArgumentNullException( "stExpectedType" );
            if( parameterType == null )
                throw new ArgumentNullException( "type" );

            // The actual type's class decides how the expected text is read. A scalar actual type
            // makes the text parse as a plain type; otherwise it is compiled.
            ICompiledType expectedType = GetTypeForComparison( stExpectedType, parameterType.Class, gdOnlineApplication, projectHandleScope );
            if( expectedType == null )
                throw new ArgumentException( "No valid type. Expected type: " + stExpectedType );

            ICompiledType2 objCT2 = parameterType as ICompiledType2;
            ICompileContext ctx = SystemInstances.LanguageModelMgr.GetCompileContext( gdOnlineApplication );
            IScope2 globIScope2 = ( ctx != null ) ? ctx.CreateGlobalIScope() as IScope2 : null;

            // The scope-aware check is used when both the extended type interface and a global
            // scope are available; otherwise the plain IsCompatible overload is used.
            if( (objCT2 != null) && (globIScope2 != null) )
                return objCT2.IsCompatible( expectedType, globIScope2 );
            else
                return parameterType.IsCompatible( expectedType );
        }

        #endregion
    }
}
