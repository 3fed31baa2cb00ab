/*
 * Runs one table element of a visualization at runtime. The host calls ElementCall with a call
 * type, and the class passes it on to initialization, cyclic update, input-event,
 * variable-registration or index-check handling. Initialize(initParams) has to run first to store
 * the shared parameters. The first ElementCall then finds the element's configuration and
 * delegate, checks the bound array against its configuration-time type, and allocates a grid of
 * visible rows by columns. The Initialization event builds the per-column cell arrays and
 * assignment dictionaries, keyed by those arrays. InitializeVariables later turns INDEX
 * placeholders into concrete row numbers, computed from the first row index plus the scroll start
 * row. The class also acts as a variable preprocessor: it writes row numbers into expressions and
 * resets variables when the event-handling cell changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using PELTELOR.ElreVia.ConvertedIECCode;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.LanguageModelUtilities;
using PELTELOR.ElreVia.OnlineExpressionInterpreter;
using PELTELOR.ElreVia.VisuGenerated;
using PELTELOR.ElreVia.VisuElementImplementationExtensions;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualObject;



namespace PELTELOR.ElreVia.VisuElementImplementationExtensions
{

	#region TableComplexElementCall



	/// <summary>
	/// Keeps state between calls, so call types must arrive in order. The Initialization event
	/// fills the cell grid and assignment tables before InitializeVariables, CycleUpdateCall or
	/// Event can do anything useful with them. One instance serves one table element.
	/// </summary>
	[TypeGuid("{5AD87B97-CED9-4624-B401-45034FFB7B86}")]
	public class TableComplexElementCall : IComplexElementCall, IComplexElementCallInitialized, IVariablePreprocessor2, IVariablePreprocessor, IEmbeddedVisualElement
	{		

		#region constants

		/// <summary>
		/// Keys into the call-parameter structure, all read through GetShortValue. The value stored
		/// under each key must therefore be a boxed short; a boxed int or a missing entry fails at
		/// the unboxing cast.
		/// </summary>
		protected const string ELEMENT_CALL_PARAM_CALLTYPE = "iCallType";
        private const string ELEMENT_CALL_PARAM_METHOD = "iMethod";
		protected const string ELEMENT_CALL_PARAM_COLUMN = "iColumn";
		protected const string ELEMENT_CALL_PARAM_ROW = "iRow";
		protected const string ELEMENT_CALL_PARAM_SELECTED_ROW = "iSelectedRow";
        /// <summary>
        /// The dotted keys are passed unchanged to the generic getter. HandleInput turns the two
        /// values into the point handed to the input delegate.
        /// </summary>
        private const string ELEMENT_CALL_PARAM_MOUSE_X = "ptMouseCursor.iX";
        private const string ELEMENT_CALL_PARAM_MOUSE_Y = "ptMouseCursor.iY";
		/// <summary>
		/// Read only on the InitializeVariables event into _iFirstVisibleRow, which shifts every
		/// row number that RegisterVariables resolves afterwards.
		/// </summary>
		protected const string ELEMENT_CALL_PARAM_STARTROW = "iStartRow";
		
		#endregion //constants

		#region Members

		/// <summary>
		/// Assigned by Initialize(initParams). Almost every other method dereferences it, so that
		/// call must come before any ElementCall.
		/// </summary>
		protected IComplexElementCallInitializeParameters _initParams = null;

		/// <summary>
		/// Obtained only when VisualizationData also implements IVisualizationData3; otherwise it
		/// stays null and the string-based preprocessing overloads cannot build expressions.
		/// </summary>
		private IOnlineVarRefCreateArgumentsFactory _onlineVarRefCreateArgumentsFactory = null;

		/// <summary>
		/// Makes Initialize(IVisualElementIEC) run its lookup and allocation once. It is set even
		/// when VisualizationData is null, but not when the delegate is missing, so a missing
		/// delegate is retried on every call.
		/// </summary>
		private bool _bInitialized = false;
        protected IVisualElem _visualElem = null;
        /// <summary>
        /// Held only for GetOwner and SetOwner; nothing else in the class reads it.
        /// </summary>
        private IVisualElementIEC _visuElemOwner = null;                                                    // local ref to visu elements_owner
        /// <summary>
        /// Supplies the column and visible-row counts, the iteration over selected columns,
        /// assignment collection, CRC ids and INDEX substitution. ElementCall returns false for as
        /// long as it is null.
        /// </summary>
        protected ITableComplexElementDelegate4 _tableComplexElementDelegate = null;          // my association to the term

        private IGlobalContext _globalContext = null;                  // my association to the global context
        /// <summary>
        /// Both counts come from the delegate at first initialization and fix the dimensions of
        /// _cells for the lifetime of the instance.
        /// </summary>
        protected int _iCountColumns;
        protected int _iCountVisibleRows;
        /// <summary>
        /// Array index that displayed row 0 maps to; it is the base of every resolved row number.
        /// With a value of 1, cell row 0 resolves to INDEX 1.
        /// </summary>
        protected int _iFirstRowIndex = 0;          // the row index of the first cell in array m_arrRowHeaders
        /// <summary>
        /// Scroll offset taken from iStartRow. Adding it to _iFirstRowIndex gives the array row
        /// shown in the first visible cell.
        /// </summary>
        protected int _iFirstVisibleRow = 0;        // the index of the first visible row
        /// <summary>
        /// Stays -1 until a call with a getter provider arrives. PreprocessVariableExpression
        /// chooses its row source from this value, so the last call type decides how expressions
        /// are resolved.
        /// </summary>
        protected short _iCallType = -1;
		protected int _iSelectedRow;
        protected int _iSelectedColumn;
        /// <summary>
        /// Upper clamp for every resolved row. It starts at int.MaxValue, so nothing is clamped
        /// until a CheckIndexVariables event sets it. For example, first row 0, start row 8 and
        /// cell row 5 give 13, which becomes 10 when the maximum is 10.
        /// </summary>
        protected int _iMaxArrayRowIndex = int.MaxValue;

        /// <summary>
        /// Row of the cell currently handling an input event; during Event_Event calls the
        /// preprocessor writes it into expressions.
        /// </summary>
        private int _iEventHandlingRow;

		/// <summary>
		/// Row counter used while the call type is Initialization_Event: each expression in which
		/// INDEX was actually replaced takes the next row. It is reset to 0 before the instances of
		/// each template column are created.
		/// </summary>
		protected int _iCurrProcessedRow = 0;

        // for each table cell that is related to a column for which update assignments are defined
        // the column's update assignments are stored here. They are adjusted to the row index of the table cell
        protected Dictionary<IVisualElementIECGenericAccess[], IUpdateAssignment[]> _updateAssignments = null;

        // This attribute is an adaption of the attribute updateAssignments. Instead of IVisualElementIECGenericAccess[] the keys
        // are IVisualElementIECGenericAccesses and the entries are the same as the entries of updateAssignments.
        // In other words, the table cells are not grouped in rows any longer. By doing this, it is easier to handle these information 
        // in function RegisterVariables(), rThs. in an event handling loop where the UpdateCalls are executed
        protected Dictionary<IVisualElementIECGenericAccess, IUpdateAssignment[]> _adjustedUpdateAssignments = null;
 
        // for each text variable provided by VisuFbAnalyzeTextVars for each row
        // the assiciated assignement is stored here
        protected Dictionary<IGenericSetterProvider[], IAssignment> _textVarAssignments = null;

        // for each table cell that is related to a column for which initialize assignments are defined
        // the column's initialize assignments are stored here
        protected Dictionary<IVisualElementIECGenericAccess[], IAssignment[]> _initializeAssignments = null;

        // the association of the table cells as VisuElementIECs to the IVisualElementIEC array grouped by the columns
        protected IVisualElementIEC[,] _cells;
        /// <summary>
        /// Maps each template cell to the input delegate created for its column, so HandleInput can
        /// route a click on grid position (row, column) to that delegate.
        /// </summary>
        protected Dictionary<IVisualElementIEC, IInputDelegate> _inputDelegates;
        /// <summary>
        /// Maps each input delegate to the TableCellVisualElement array it was built from.
        /// RegisterVariables walks this map to renumber rows and register input variables again.
        /// </summary>
        protected Dictionary<IInputDelegate, IVisualisationElement[]> _inputDelegatesForElements;
        /// <summary>
        /// Maps each template cell to the configuration element of its column template; HandleInput
        /// hands it to the delegate as ConfigurationContainingElement.
        /// </summary>
        protected Dictionary<IVisualElementIEC, IVisualElem> _visualElems;

        /// <summary>
        /// Last element passed to PreprocessVariables; a change of element triggers a variable
        /// reset.
        /// </summary>
        private IVisualElementIEC _lastEventHandlingElement;

        /// <summary>
        /// Refreshed on every ElementCall and used by the column initialization to map every
        /// created cell to this visualization.
        /// </summary>
        protected IVisualisationIEC _parentVisu; // the visualization in which the complex element call is executed

        #endregion // members

        #region interface IComplexElementCall
        /// <summary>
        /// Returns true without touching any state, so no initialization or update happens through
        /// this overload.
        /// </summary>
        public bool ElementCall(IVisualElementIEC pVisElement, IVisualisationIEC parentVis, long dwFlags, IGlobalContext globalContext)
		{// this method is normally not called

			return true;
		}
		
		/// <summary>
		/// Every call first runs the one-time Initialize(pVisElement), then reads iCallType and
		/// dispatches on it. The result is false when the delegate is missing or the call type is
		/// unknown or undefined. A callParams that is not an IGenericGetterProvider only logs an
		/// error and still returns true.
		/// </summary>
		public virtual bool ElementCall(IVisualElementIEC pVisElement, IVisualisationIEC parentVis, object callParams, IGlobalContext globalContext)
		{
            // Stored before initialization because the Initialization branch maps every created
            // cell to this visualization.
            _parentVisu = parentVis;

            string message = null;

			this.Initialize(pVisElement); //initializes the delegate and fills the private member variables
			// Initialize has already logged the missing delegate; without it none of the call
			// types can be handled.
			if (null == _tableComplexElementDelegate)
			{
				return false;
			}

			Debug.Assert(! (null == _tableComplexElementDelegate));
			bool retVal=true;
            

            if (callParams is IGenericGetterProvider)
            {
                IGenericGetterProvider provider = (IGenericGetterProvider)callParams;
                // The value is also kept in _iCallType, because later preprocessing callbacks use
                // it to pick their row source.
                _iCallType = GetShortValue(provider, ELEMENT_CALL_PARAM_CALLTYPE);

                switch (_iCallType)
                {
                    // The initial update call needs no work here; the values of the cells are set
                    // on initialization and on cyclic updates.
                    case (short)ExtensionConfiguration.UpdateCall_Event:            // InitialUpdateCall
                        break;

                    case (short)ExtensionConfiguration.Initialization_Event:        // Initialization
                        // Calculates the number of visible rows in the visualization depended on the visualization size. 
                        // This normally only happens during the event initialization
                        // Other visu elements have not to be called during the initialization
                        // This makes up the difference to the InitialUpdateCall
                        this.Initialize(pVisElement, globalContext);
                        break;

                    case (short)ExtensionConfiguration.CycleUpdateCall_Event:       // CycleUpdateCall
                        // Both update dictionaries are created together in the column
                        // initialization, so this null check covers the loop too.
                        // _adjustedUpdateAssignments is filled only by RegisterVariables, so the
                        // loop does nothing before the first InitializeVariables event.
                        if (null != this._updateAssignments)
                        {

                            IAssignmentTools assignmentTools = this._initParams.VisualizationData.AssignmentTools;
                            IUpdateAssignment[] updateAssignments = null;

                            foreach (IVisualElementIECGenericAccess iec in this._adjustedUpdateAssignments.Keys)
                            {

                                updateAssignments = _adjustedUpdateAssignments[iec];

                                long lErrorState = 0;
                                // Evaluates the cell's row-resolved update assignments in the
                                // current global context and returns the values together with an
                                // error state. The values and the error state go to the same cell,
                                // values first.
                                Hashtable hashAssignments = assignmentTools.GetAssignments(updateAssignments, globalContext, this._initParams.VisualizationData.ErrorHandling, out lErrorState);
                                iec.SetValuesGeneric(hashAssignments);
                                iec.SetErrorState(lErrorState);
                            }
                        }
                        break;

                    case (short)ExtensionConfiguration.Event_Event:
                        // The row and column in the parameters index directly into _cells, so they
                        // must lie within the visible rows and the column count.
                        this.HandleInput(provider, globalContext);
                        break;

                    case (short)ExtensionConfiguration.InitializeVariables_Event:
                        // The start row must be stored before RegisterVariables, because every row
                        // number it resolves adds _iFirstVisibleRow. Scrolling from 0 to 10
                        // therefore turns cell row 0 from array row _iFirstRowIndex into
                        // _iFirstRowIndex + 10.
                        this._iFirstVisibleRow = GetShortValue(provider, ELEMENT_CALL_PARAM_STARTROW);
                        this.RegisterVariables(pVisElement, globalContext);
                        break;

                    case (short)ExtensionConfiguration.CheckIndexVariables_Event:
                        // Reuses the iRow key as the highest array index allowed. Because it is
                        // read as a short, the clamp cannot exceed 32767 once set.
                        this._iMaxArrayRowIndex = GetShortValue(provider, ELEMENT_CALL_PARAM_ROW);
                        break;

                    // An undefined call type is handled exactly like an unknown one: a warning
                    // naming the key and value, and a false result.
                    case (short)ExtensionConfiguration.ComplexElementCallTypeUndefined_Event:
                        message = string.Format(StringsVisuElementImplementationExtensions.UnknownTableComplexElementCallType_Warning, ELEMENT_CALL_PARAM_CALLTYPE, this._iCallType);
                        this._initParams.VisuMessageManager.AddWarning(message, _initParams.SourcePosition);
                        retVal = false;
                        break;

                    default:
                        message = string.Format(StringsVisuElementImplementationExtensions.UnknownTableComplexElementCallType_Warning, ELEMENT_CALL_PARAM_CALLTYPE, this._iCallType);
                        this._initParams.VisuMessageManager.AddWarning(message, _initParams.SourcePosition);
                        retVal = false;
                        break;
                }
            }
            else
            {
                // The return value stays true in this branch; only the logged error shows the
                // wrong parameter type.
                this.AddInterfaceError("callParams", "IGenericGetterProvider");
            }

			return retVal;
			
		}

        /// <summary>
        /// Stores the parameters before any check, so later error reporting through _initParams
        /// works even when the factory cannot be obtained. Without IVisualizationData3 the error is
        /// logged and _onlineVarRefCreateArgumentsFactory stays null.
        /// </summary>
        public void Initialize(IComplexElementCallInitializeParameters initParams)
        {
            this._initParams = initParams;

            IVisualizationData3 visualizationData3 = initParams.VisualizationData as IVisualizationData3;
            if (visualizationData3 == null)
            {
                initParams.VisuMessageManager.AddError(StringsVisuElementImplementationExtensions.NoIVisualizationData3_Error, 0);
                return;
            }
            this._onlineVarRefCreateArgumentsFactory = visualizationData3.GetOnlineVarRefCreateArgumentsFactory();
        }
        #endregion //interface IComplexElementCall

        #region interface IVariablePreprocessor2

        /// <summary>
        /// Stable partition of the dynamic array: elements whose "selected" member is true come
        /// first, then the others, each group in its original order. For example, [A(selected), B,
        /// C(selected)] becomes [A, C, B]. Only elements implementing IGenericGetterProvider are
        /// collected, and the rewrite fills positions from index 0 onward.
        /// </summary>
        public void PreprocessDynamicArray(ref object[] array)
        {
            if ((array != null) && (array.Length > 0))
            {
                // 1. Determine all arrayelements being marked as selected
                IGenericGetterProvider dynamicArrayElement = null;
                object selected = null;

                List<object> selectedElements = new List<object>();
                List<object> notSelectedElements = new List<object>();
                // Becomes true as soon as any unselected element exists, even one already at the
                // end. The rewrite then reproduces the same order, so [A(selected), B] stays [A,
                // B].
                bool needsReordering = false;

                for (int i = 0; i < array.Length; i++)
                {
                    if (array[i] is IGenericGetterProvider)
                    {
                        dynamicArrayElement = (IGenericGetterProvider)array[i];
                        selected = dynamicArrayElement.GetValueGeneric("selected");
                        // Only a boxed bool true counts as selected; a null, a non-bool value or
                        // false puts the element into the unselected group.
                        if ( (null != selected) && (selected is bool) && ((bool)selected))
                        {
                            selectedElements.Add(dynamicArrayElement);
                        }
                        else
                        {
                            notSelectedElements.Add(dynamicArrayElement);
                            needsReordering = true;
                        }
                    }
                }

                // 2. Move all elements not being marked as selected behind the last selected element
                if (needsReordering)
                {
                    int i = 0;
                    foreach (object of in selectedElements)
                    {
                        array[i] = of;
                        ++i;
                    }
                    foreach (object of in notSelectedElements)
                    {
                        array[i] = of;
                        ++i;
                    }
                }
            } 
        }

        #endregion

        #region private functions

        /// <summary>
        /// Scans and parses the text as an expression and evaluates it to a constant with the given
        /// evaluator. CheckArrayBounds uses it so that a bound identifier and a stored bound value
        /// end up as comparable literal values.
        /// </summary>
        private ILiteralValue GetLiteralValue(string stLiteral, IConstantEvaluator eval)
        {
            IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(stLiteral, false, false ,false, false);
            IParser2 parser = SystemInstances.LanguageModelMgr.CreateParser(scanner) as IParser2;
            IExpression exp = parser.ParseExpression();
            return eval.Evaluate(exp);
        }

        /// <summary>
        /// For each stored bound description, evaluates the identifier in the current compile
        /// context, evaluates the value recorded at configuration time, and requires the same
        /// literal kind and value. It stops at the first mismatch or
        /// LanguageModelUtilitiesException and returns false. A null array returns true. For
        /// example, an identifier evaluating to Integer 10 matches a stored value of 10 but not 12.
        /// </summary>
        private bool CheckArrayBounds(IArrayBoundDescription[] arrayBoundDescriptions, Guid gdLanguageModelContext)
        {
            bool bBoundsEqual = true;

            if (arrayBoundDescriptions != null)
            {
                // for precompilation description see PELTELOR.ElreVia.LanguageModelUtilities.cs
                ILanguageModelUtilities lmu = (ILanguageModelUtilities)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ILanguageModelUtilities).FullName);


                for (int i = 0; i < arrayBoundDescriptions.Length; i++)
                {
                    try
                    {
                        // Context and evaluator are created inside the try for each description,
                        // so a failure to create them also counts as a bound mismatch instead of
                        // escaping.
                        IEvaluationContext _3SElreViaLanguageModelUtilitiesIEvaluationContext = lmu.PreCompileUtils.CreateContext(this._initParams.OnlineApplication, gdLanguageModelContext);
                        IConstantEvaluator _3SElreViaLanguageModelUtilitiesIConstantEvaluator = lmu.PreCompileUtils.CreateConstantEvaluator(_3SElreViaLanguageModelUtilitiesIEvaluationContext);

                        ILiteralValue cBoundIdentifier = this.GetLiteralValue(arrayBoundDescriptions[i].BoundIdentifier, _3SElreViaLanguageModelUtilitiesIConstantEvaluator);
                        // The stored value is converted to text and parsed again, so both sides go
                        // through the same evaluator and yield ILiteralValue objects.
                        ILiteralValue cCurrentBoundValue = this.GetLiteralValue(arrayBoundDescriptions[i].BoundValue.ToString(), _3SElreViaLanguageModelUtilitiesIConstantEvaluator);

                        if (bBoundsEqual)
                        {
                            // Different literal kinds count as a mismatch even when the numbers
                            // agree; an Integer 5 and an Unsigned 5 are not equal here. Kinds the
                            // switch below does not list stay equal once the kinds match.
                            bBoundsEqual = cCurrentBoundValue.KindOf == cBoundIdentifier.KindOf;
                        }

                        if (bBoundsEqual)
                        {
                            switch(cCurrentBoundValue.KindOf)
                            {
                                case KindOfLiteral.Bool:
                                    bBoundsEqual = cCurrentBoundValue.Bool == cBoundIdentifier.Bool;
                                    break;
                                case KindOfLiteral.Integer:
                                    bBoundsEqual = cCurrentBoundValue.SignedLong == cBoundIdentifier.SignedLong;
                                    break;
                                case KindOfLiteral.Unsigned:
                                    bBoundsEqual = cCurrentBoundValue.UnsignedLong == cBoundIdentifier.UnsignedLong;
                                    break;
                                case KindOfLiteral.String:
                                    bBoundsEqual = cCurrentBoundValue.String == cBoundIdentifier.String;
                                    break;
                                case KindOfLiteral.Float:
                                    bBoundsEqual = cCurrentBoundValue.Float == cBoundIdentifier.Float;
                                    break;
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                    catch (LanguageModelUtilitiesException)
                    {
                        bBoundsEqual = false;
                        break;
                    }
                }
            }

            return bBoundsEqual;
        }

        /// <summary>
        /// Parses both type declarations and returns true when their string forms are equal.
        /// Otherwise both must be arrays with the same base type text and the same number of
        /// dimensions, and the lower and upper borders of the first dimension must evaluate to
        /// equal signed values. For example, ARRAY[0..9] and ARRAY[0..N] of the same base match
        /// when N evaluates to 9. Dimensions after the first are compared only by count.
        /// </summary>
        private bool CheckArrayDeclaration(string stArrayDeclarationAtConfigurationTime, string stArrayDeclarationCurrent, Guid gdLanguageModelContext)
        {
            IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(stArrayDeclarationAtConfigurationTime, false, false, false, false);
            IParser parser = SystemInstances.LanguageModelMgr.CreateParser(scanner);
            ICompiledType typeAtConfiguration = parser.ParseTypeDeclaration();

            scanner = SystemInstances.LanguageModelMgr.CreateScanner(stArrayDeclarationCurrent, false, false, false, false);
            parser = SystemInstances.LanguageModelMgr.CreateParser(scanner);
            ICompiledType typeCurrent = parser.ParseTypeDeclaration();
            
            // both types shoud be arrays
            if (typeAtConfiguration == null || typeCurrent == null)
            {
                // A declaration that does not parse to a type is treated as a mismatch.
                return false;
            }

            // Identical text needs no evaluation, so the evaluator is created only when the forms
            // differ.
            if (typeAtConfiguration.ToString().Equals(typeCurrent.ToString()))
            {
                return true;
            }

            bool bBaseEqual = true;
            IArrayType typeCurrentArray = null;
            IArrayType typeAtConfigurationArray = null;
            
            if( bBaseEqual )
            {
                typeCurrentArray = typeCurrent as IArrayType;
                typeAtConfigurationArray = typeAtConfiguration as IArrayType;

                bBaseEqual = (null != typeCurrentArray && null != typeAtConfigurationArray);
            }
            
            if( bBaseEqual )
            {
                bBaseEqual = typeAtConfigurationArray.Base.ToString().Equals(typeCurrentArray.Base.ToString());
            }

            if( bBaseEqual )
            {
                // The counts must match, but only dimension 0 is evaluated below, so a difference
                // in a later dimension's borders is not detected here.
                bBaseEqual = typeAtConfigurationArray.Dimensions.Length == typeCurrentArray.Dimensions.Length;
            }



            try
            {
                IConstantEvaluator _3SElreViaLanguageModelUtilitiesIConstantEvaluator = null;

                // The evaluator is created only when the structure matches. The upper-border check
                // runs only when the lower borders were equal, so the evaluator is always set by
                // the time it is used.
                if( bBaseEqual )
                {
                    // for precompilation description see PELTELOR.ElreVia.LanguageModelUtilities.cs
                    ILanguageModelUtilities lmu = (ILanguageModelUtilities)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ILanguageModelUtilities).FullName);
                    IEvaluationContext _3SElreViaLanguageModelUtilitiesIEvaluationContext = lmu.PreCompileUtils.CreateContext(this._initParams.OnlineApplication, gdLanguageModelContext);
                    _3SElreViaLanguageModelUtilitiesIConstantEvaluator = lmu.PreCompileUtils.CreateConstantEvaluator(_3SElreViaLanguageModelUtilitiesIEvaluationContext);

                    ILiteralValue typeAtConfigurationLower = _3SElreViaLanguageModelUtilitiesIConstantEvaluator.Evaluate(typeAtConfigurationArray.Dimensions[0].LowerBorder);
                    ILiteralValue typeCurrLower = _3SElreViaLanguageModelUtilitiesIConstantEvaluator.Evaluate(typeCurrentArray.Dimensions[0].LowerBorder);

                    bBaseEqual = typeAtConfigurationLower.SignedLong == typeCurrLower.SignedLong;
                }
                
                if( bBaseEqual )
                {
                    ILiteralValue typeAtConfigurationUpper = _3SElreViaLanguageModelUtilitiesIConstantEvaluator.Evaluate(typeAtConfigurationArray.Dimensions[0].UpperBorder);
                    ILiteralValue typeCurrentUpper = _3SElreViaLanguageModelUtilitiesIConstantEvaluator.Evaluate(typeCurrentArray.Dimensions[0].UpperBorder);

                    bBaseEqual = typeAtConfigurationUpper.SignedLong == typeCurrentUpper.SignedLong;
                }
            }
            catch (LanguageModelUtilitiesException)
            {
                // Any evaluation failure is reported as a declaration mismatch rather than thrown.
                bBaseEqual = false;
            }

            return bBaseEqual;
        }

        #endregion

        #region internal functions

        /// <summary>
        /// One-time setup. An embedded element is resolved to its owner first, so the configuration
        /// lookup finds the table's own settings. The method then fetches the delegate, reads the
        /// counts and allocates _cells. When DataArray holds a string and the configuration
        /// implements IVisualElem5, it checks the stored bounds and type. A mismatch logs an error
        /// but does not stop initialization.
        /// </summary>
        protected void Initialize(IVisualElementIEC visualElementIEC)
        {
            if (false == this._bInitialized)
            {
                // With no VisualizationData nothing is set up, yet the flag below is still set, so
                // later calls do not retry and the delegate stays null.
                if (null != _initParams.VisualizationData)
                {
                    IVisualizationData visualizationData = _initParams.VisualizationData;
                    if (visualElementIEC is IEmbeddedVisualElement)
                    {
                        IEmbeddedVisualElement element = visualElementIEC as IEmbeddedVisualElement;
                        // Uses the owner returned by the embedded element; the configuration
                        // lookup on the next line then runs on that owner.
                        visualElementIEC = element.GetOwner(this._globalContext);
                    }
                    this._visualElem = visualizationData.GetVisualElem(visualElementIEC);

                    //fill delegate member and set attributes for the application
                    //the mdelegate handles the element depending attribute lists 
                    this._tableComplexElementDelegate = PluginAccess.ComponentManagerAccess.TableComplexElementDelegate;

                    if (null == _tableComplexElementDelegate)
                    {
                        // Returns before the flag is set, so the next ElementCall tries again to
                        // obtain the delegate.
                        this.AddInterfaceError("_tableComplexElementDelegate", "TableComplexElementDelegate3");
                        return;
                    }
                    else
                    {
                        this._tableComplexElementDelegate.Initialize(this._visualElem);
                    }

                    // the abbreviations are defined the same way as they are defined in ITableComplexElementDelegate and in ITableComplexElementDelegate2
                    this._iCountColumns = this._tableComplexElementDelegate.GetColumnCount();
                    // Together with the column count, this fixes the cell grid below; every later
                    // access by event row and column must stay inside it.
                    this._iCountVisibleRows = this._tableComplexElementDelegate.GetVisibleRowCount();

                    // _cells corresponds to the naming convention "Columns.Column.[x].Cells.[y]"
                    this._cells = new IVisualElementIEC[_iCountVisibleRows, _iCountColumns];

                    // this should later determine the text of the instance attribute <DataTextArray>
                    // if this attribute exists there should be a corresponding assignment
                    string stTextVariableExpression = null;
                    // The DataArray member holds the expression of the array bound to the table;
                    // only a string value is used for the type check.
                    IVisualElemMember mTextVariableExpressionProp = this._visualElem.GetVisualElemMember("DataArray");
                    if (
                        null != mTextVariableExpressionProp
                        && null != mTextVariableExpressionProp.Value
                        && mTextVariableExpressionProp.Value is string
                       )
                    {
                        stTextVariableExpression = (string)mTextVariableExpressionProp.Value;
                    }

                    // dummy element for which the data type checks can be done
                    if (
                        this._visualElem is IVisualElem5
                        && null != stTextVariableExpression
                       )
                    {
                        IVisualElem5 visualElem5 = (IVisualElem5)_visualElem;
                        IMetaObjectStub mosVisual = SystemInstances.ObjectMgr.GetMetaObjectStub(this._initParams.VisuContainingProjectHandle, _visualElem.OwningObjectGuid);
                        // The language-model context decides in which compile scope bound
                        // identifiers and declarations are evaluated; see
                        // GetLanguageModelContextGuid.
                        Guid gdLanguageModelContext = GetLanguageModelContextGuid(mosVisual);
                        bool bEqual = true;

                        // check the array bounds
                        if (bEqual)
                        {
                            // Bounds saved at configuration time under OriginalArrayBounds. If the
                            // data is missing or of another type, the cast yields null and
                            // CheckArrayBounds reports the bounds as equal.
                            bEqual = CheckArrayBounds(visualElem5.GetAdditionalData("OriginalArrayBounds") as IArrayBoundDescription[], gdLanguageModelContext);
                        }                        
                        
                        // check the array data type
                        if (bEqual)
                        {
                            string stVarType = this._tableComplexElementDelegate.GetVariableDeclarationInfo(stTextVariableExpression, this._initParams.VisuContainingProjectHandle, this._visualElem.OwningObjectGuid, this._initParams.OnlineApplication, gdLanguageModelContext);
                            // The current declaration comes from the delegate, while the
                            // configuration-time declaration was stored under ArrayVarType; the
                            // two are compared structurally.
                            string stVarTypeAtConfigurationTime = visualElem5.GetAdditionalData("ArrayVarType") as string;

                            bEqual = CheckArrayDeclaration(stVarTypeAtConfigurationTime, stVarType, gdLanguageModelContext);
                        }

                        if (!bEqual)
                        {
                            // Names both the array expression and the element instance so the
                            // mismatch can be traced to the configured table.
                            string message = string.Format(StringsVisuElementImplementationExtensions.TableArrayTypeMismatch_Error, stTextVariableExpression, this._visualElem.InstanceName);
                            this._initParams.VisuMessageManager.AddError(message, _initParams.SourcePosition);
                        }
                    }
                }

                this._bInitialized = true;
            }
        }

        //Retrieves the assignments for each selected column and fills the cell arrays, the text variable
        //providers and the row header arrays of the table instance.
        public virtual void Initialize(IVisualElementIECGenericAccess visualElementIECGenericAccess, IDynamicArrayElementGetterProvider dynamicArrayElementGetterProvider, ITypeNode columnsNode, IVisualElemList subelements, IGlobalContext globalContext)
        {
            // The value is handed to the delegate as a configured column index. Starting at -1
            // lets the first GetNextSelectedColumnIndex return the first selected column.
            int iRowIndex=-1;
            ITypeNode columnRootNode = TypeNodeUtilities.GetColumnRootNode(columnsNode);

            //here we create and fill all lists related with the ITableComplexElementDelegate2.
            //the returned dynamicarrayelementetter contains all subelements for the columns

            //at first set the columncount as the settings hash values
            Hashtable pluginSettingsMap = new Hashtable();
			// Settings are keyed by CRC id numbers and collected in one hashtable, which is
			// applied to the element in a single SetValuesGeneric at the end.
			long lkey = TypeNodeUtilities.GetCountColumnsNodeCRCIdNumber(columnsNode, this._visualElem);
            pluginSettingsMap.Add(lkey, (short)this._iCountColumns);

            // set the index of the first row in array m_arrRowHeaders
            long lNrFirstRowIndex = 0;
			// Fills _iFirstRowIndex and the CRC key under which the same value is sent to the
			// element, so runtime and element agree on the first row.
			TypeNodeUtilities.GetFirstRowIndex(this._tableComplexElementDelegate, this._visualElem, out this._iFirstRowIndex, out lNrFirstRowIndex);
            pluginSettingsMap.Add(lNrFirstRowIndex, (short)this._iFirstRowIndex);


            // All lookup tables are recreated here, so a repeated Initialization event discards
            // the earlier mappings; _cells itself keeps its size and is overwritten per template
            // column.
            this._updateAssignments = new Dictionary<IVisualElementIECGenericAccess[], IUpdateAssignment[]>();
            this._adjustedUpdateAssignments = new Dictionary<IVisualElementIECGenericAccess, IUpdateAssignment[]>();
            this._textVarAssignments = new Dictionary<IGenericSetterProvider[], IAssignment>();
            this._initializeAssignments = new Dictionary<IVisualElementIECGenericAccess[], IAssignment[]>();
            this._inputDelegates = new Dictionary<IVisualElementIEC, IInputDelegate>();
            this._inputDelegatesForElements = new Dictionary<IInputDelegate, IVisualisationElement[]>();
            this._visualElems = new Dictionary<IVisualElementIEC, IVisualElem>();

            Object[] arrCells = null;
            Object[] arrVisuFbAnalyzeTextVars = null;

            IGenericSetterProvider cellsProvider = null;
			IAssignment[] assignments = null;
			IUpdateAssignment[] updateAssignments = null;

            ITypeNodeCollector typeNodeCollector = this._initParams.TypeNodeCollector;

			//get the user settings vor the column (the assignment values)
			for (int i = 0; i < this._iCountColumns; ++i)
			{
                // i is the position in the grid and in the Columns.column array, while iRowIndex
                // is the configured index of the next selected column. For example, with selected
                // columns 0, 2 and 5, the step i = 1 uses configured column 2.
                iRowIndex = this._tableComplexElementDelegate.GetNextSelectedColumnIndex(iRowIndex);
                // the array of VisuFbElemSimple objects to be initialized.
				arrCells = (object[])this._initParams.AssemblyObjectFactory.CreateArray("VisuFbElemSimple", this._iCountVisibleRows, globalContext);

				// The column element receives the new arrays and the cell count; the count is
				// written as a short, the type the element stores.
				cellsProvider = dynamicArrayElementGetterProvider.GetDynamicArrayElementGeneric("Columns.column", i);
				cellsProvider.SetValueGeneric("m_arrCells", arrCells);
                cellsProvider.SetValueGeneric("m_icountcells", (short)this._iCountVisibleRows);

                // add the code for the column
				arrVisuFbAnalyzeTextVars = (object[])this._initParams.AssemblyObjectFactory.CreateArray("VisuFbAnalyzeTextVarsConverted", this._iCountVisibleRows, globalContext);
				cellsProvider.SetValueGeneric("m_arrVisuFbAnalyzeTextVars", arrVisuFbAnalyzeTextVars);


                // the terms of a template are now supposed to contain a hint to identifiy them as such
                bool isTemplateSelected=false;
                // Decides the path below: template columns get cloned cells with input delegates,
                // while other columns can get a text-variable analyzer.
                isTemplateSelected = this._tableComplexElementDelegate.IsTemplateSelected(iRowIndex);


                // get the assignments for the current column
                // we do not need to store the ITypeNode here (only to pass through)
                // as the settings are provided through the IAssignment interface which is of TypeNodeCollector
				object oArrayAssignments = null;
				object oArrayUpdateAssignemnts =null;

                // Both out values come back as objects and are cast to assignment arrays below;
                // either one may be null when the column defines no such settings.
                this._tableComplexElementDelegate.CollectAssignments
					(columnRootNode, 
                    iRowIndex, // the column index 
					out oArrayAssignments,out oArrayUpdateAssignemnts,
                    this._initParams ,
					this._tableComplexElementDelegate);

				assignments = (IAssignment[])oArrayAssignments;
				updateAssignments = (IUpdateAssignment[])oArrayUpdateAssignemnts;
                // change the index value in a CRC
                TypeNodeUtilities.AdjustCRCId(assignments, iRowIndex, this._tableComplexElementDelegate);
                TypeNodeUtilities.AdjustCRCId(updateAssignments, iRowIndex, this._tableComplexElementDelegate);

                // Assignments are recorded only when the first cell supports generic access.
                // Otherwise the column keeps its arrays but receives no assignments, templates or
                // text variables.
                if (arrCells != null && arrCells.Length > 0 && arrCells[0] is IVisualElementIECGenericAccess) // if the column has cell objects
                {
                    IVisualElementIECGenericAccess[] visuFbsElemSimple = new IVisualElementIECGenericAccess[arrCells.Length];
                    IVisualElementIECGenericAccess visuFbElemSimple = null;

                    IAssignment[] plainInitializeAssignment = null;
                    IAssignment[] indexPlaceholderAssignment = null;
                    // Plain initialize assignments can be applied now. Those containing INDEX are
                    // deferred to RegisterVariables, because the start row is only known then.
                    this.SplitInitializeAssignments(assignments, out plainInitializeAssignment, out indexPlaceholderAssignment);


                    IAssignmentTools assignmentTools = this._initParams.VisualizationData.AssignmentTools;
				    Hashtable hashAssignments = null;
				    
                    for (int j = 0; j < arrCells.Length; j++) 
						{
						visuFbElemSimple = (IVisualElementIECGenericAccess)arrCells[j];
						visuFbsElemSimple[j] = visuFbElemSimple; 

                        //fill the additional values ito the hashtable an set it as input values to the visu element
                        hashAssignments = assignmentTools.GetAssignments(assignments);
                        visuFbElemSimple.CreateAnimationInstances(hashAssignments, globalContext);
                        visuFbElemSimple.CreateMultipleUsageInstances(hashAssignments, globalContext);

                        hashAssignments = assignmentTools.GetAssignments(updateAssignments);
                        visuFbElemSimple.CreateMultipleUsageInstances(hashAssignments, globalContext);

                        // do the initialization as defined in the configuration
                        hashAssignments = assignmentTools.GetAssignments(plainInitializeAssignment);
                        // Only the assignments without INDEX are applied here. The placeholder
                        // ones are stored below and resolved per row later.
                        visuFbElemSimple.SetValuesGeneric(hashAssignments);

                        if (updateAssignments != null)
                        {
                            hashAssignments = assignmentTools.GetAssignments(updateAssignments);
                            visuFbElemSimple.CreateAnimationInstances(hashAssignments, globalContext);
                        }

                        // Maps each cell to the parent visualization stored in ElementCall.
                        this._initParams.VisualizationInstance.VisualizationData.AddMapping(visuFbElemSimple, this._parentVisu);
					}
                    
                    if (null != updateAssignments)
                    {
                        // The key is the cell array itself, compared by reference, so later
                        // lookups must use the same array instance.
                        this._updateAssignments.Add(visuFbsElemSimple, updateAssignments);
                    }

                    if (null != indexPlaceholderAssignment)
                    {
                        this._initializeAssignments.Add(visuFbsElemSimple, indexPlaceholderAssignment);
                    }

                    // Here we want to create the Template visu element and a pluignin
					if (isTemplateSelected)
					{
                        // After the loop this variable refers to the last row's cell, so the
                        // template is cloned from that cell.
                        if (visuFbElemSimple is IDeeplyCloneable)
                        {
						    object template=((IDeeplyCloneable)visuFbElemSimple).Clone(globalContext);						

						    cellsProvider.SetValueGeneric("Template", template);
                        }
                        else
                        {
                            AddInterfaceError("visuFbElemSimple","IDeeplyCloneable");
                        }

                        IVisualElementIEC[] visuFbsElemSimpleTmp = new IVisualElementIEC[arrCells.Length];
                        for (int j = 0; j < arrCells.Length; j++)
                        {

                            visuFbsElemSimpleTmp[j] = (IVisualElementIEC)arrCells[j];
                            // Only template columns fill the grid; other columns leave their slots
                            // null, and HandleInput ignores events on null cells.
                            this._cells[j,i] = visuFbsElemSimpleTmp[j];
                        }


                        // Returns null when no subelement is named as this column's template; the
                        // column then gets no input delegate, and the loop moves on.
                        IVisualisationElement[] visuElems = this.CreateTemplateInstances(subelements, visuFbsElemSimpleTmp, iRowIndex, this._iFirstRowIndex);
                        if (null == visuElems)
                        {
                            continue;
                        }

                        // CreateInstances receives this object as preprocessor. While the call
                        // type is Initialization_Event, PreprocessVariableExpression numbers rows
                        // from this counter, so it restarts at 0 for each template column.
                        this._iCurrProcessedRow = 0;

                        IVisualizationData visualizationData = this._initParams.VisualizationData;
                        IVisualisationIECInstanceCreator instanceCreator = (IVisualisationIECInstanceCreator)visualizationData.GetVisualization(visualElementIECGenericAccess);
                        IInputDelegate _inputDelegate = instanceCreator.CreateInstances(visuElems, typeNodeCollector, visualizationData.InputVariablesChecker, this, globalContext);

                        // store the input delegates for later registration of variables
                        this._inputDelegatesForElements.Add(_inputDelegate, visuElems);

                        for (int j = 0; j < visuElems.Length; j++)
                        {
                            // Dictionary.Add throws ArgumentException on a duplicate key; every
                            // cell element is added only once, because each column creates its own
                            // cells.
                            this._inputDelegates.Add(visuElems[j].VisualElementIEC, _inputDelegate);
                            this._visualElems.Add(visuElems[j].VisualElementIEC, visuElems[j].VisualElem);
                        }
					}
                    else if (arrVisuFbAnalyzeTextVars != null && arrVisuFbAnalyzeTextVars.Length > 0 && arrVisuFbAnalyzeTextVars[0] is IGenericSetterProvider) // if the column has text variables
					{
                        IGenericSetterProvider[] visuFbAnalyzeTextVars = new IGenericSetterProvider[arrVisuFbAnalyzeTextVars.Length];

                        // look for the DataText attribute
                        IAssignment dataTextAssignment = null;
                        int z = 0;
                        bool bDataTextAssignmentFound = false;
                        // Takes the first assignment recognised as a text variable; later ones in
                        // the same column are ignored. When none is found, the column is not
                        // registered below.
                        while (!bDataTextAssignmentFound && z < assignments.Length)
                        {
                            if (TypeNodeUtilities.IsTextVariable(assignments[z]))
                            {
                                bDataTextAssignmentFound = true;
                                dataTextAssignment = assignments[z];
                            }
                            else
                            {
                                ++z;
                            }
                        }

					    // set the dataTextAssignment of each VisuFbAnalyzeTextVars instance
					    z = 0;
					    for(; z < arrVisuFbAnalyzeTextVars.Length; ++z)
					    {
						    visuFbAnalyzeTextVars[z] = (IGenericSetterProvider)arrVisuFbAnalyzeTextVars[z];
					    }

                        if (null != dataTextAssignment)
                        {
                            // Keyed by the analyzer array, so RegisterVariables can give every
                            // row's analyzer the same assignment resolved to that row.
                            this._textVarAssignments.Add(visuFbAnalyzeTextVars, dataTextAssignment);
                        }
                    }


                }//if (arrCells != null)
			}//for columns

            // add m_iCRCIdHidePlaceholderRow to the Hashtable pluginSettingsMap
            lkey = this._tableComplexElementDelegate.CalculateCRCId("m_RowHeaderColumn.m_arrCells.");
            // The row-header cell type switches from text field to button when the delegate,
            // viewed as ITableComplexElementDelegate3, reports true from IsGEV3_4_4_0.
            string stRowHeaderCellType = "VisuFbElemTextField";

            if ((null != _tableComplexElementDelegate) && ((ITableComplexElementDelegate3)_tableComplexElementDelegate).IsGEV3_4_4_0())
            {
                // from version 3.4.4.0 on the cell type needs to be switched to "VisuFbElemButton"
                stRowHeaderCellType = "VisuFbElemButton";
            }
            // The row-header cells and their labels are created with one entry per visible row and
            // handed to the element under their CRC ids.
            arrCells = (object[])this._initParams.AssemblyObjectFactory.CreateArray(stRowHeaderCellType, this._iCountVisibleRows, globalContext);
            pluginSettingsMap.Add(lkey, arrCells);

			// add m_iCRCIdCountCells to the Hashtable pluginSettingsMap
            lkey = this._tableComplexElementDelegate.CalculateCRCId("m_RowHeaderColumn.m_iCountCells");
			pluginSettingsMap.Add(lkey, (short)this._iCountVisibleRows);

            // add m_iCRCIdLabels to the Hashtable pluginSettingsMap
            lkey = this._tableComplexElementDelegate.CalculateCRCId("m_RowHeaderColumn.m_arrCellLabelsW.");
			arrCells = (Object[])this._initParams.AssemblyObjectFactory.CreateArray("__IecString", this._iCountVisibleRows, globalContext);
            pluginSettingsMap.Add(lkey, arrCells);

			// activate the instance
			visualElementIECGenericAccess.SetValuesGeneric(pluginSettingsMap);
			
		}
    
		/// <summary>
		/// Runs on the Initialization event. It checks that the element supports dynamic array
		/// access and generic access, that the configuration is IVisualElem8 and that a Columns
		/// node exists, then builds the columns. Each failed check logs an error and skips the
		/// build.
		/// </summary>
		protected void Initialize(IVisualElementIEC visualElementIEC, IGlobalContext globalContext)
        {
			if (visualElementIEC is IDynamicArrayElementGetterProvider && visualElementIEC is IVisualElementIECGenericAccess)
                {
                    IDynamicArrayElementGetterProvider dynamicArrayElementGetterProvider = (IDynamicArrayElementGetterProvider)visualElementIEC;
					IVisualElementIECGenericAccess visualElementIECGenericAccess = (IVisualElementIECGenericAccess)visualElementIEC;

					if (this._visualElem is IVisualElem8)
					{
					IVisualElem8 vVis8 = (IVisualElem8)this._visualElem;

					IVisualElemList subelements = vVis8.GetSubElements();

					bool bColumnsNodeFound=false;
					ITypeNode columnsNode = TypeNodeUtilities.GetColumnsNode(this._visualElem, out bColumnsNodeFound);

					if (bColumnsNodeFound)
						{
                            if (null != _initParams.VisualizationData)
                            {
                                //initialize the term suitable for the list
                                this.Initialize(visualElementIECGenericAccess, dynamicArrayElementGetterProvider, columnsNode, subelements, globalContext);
                            }
                            else
                            {
                                this.AddInterfaceError("this._initParams.VisualizationData", "VisualizationData");
                            }
					}
					else
						{
                        // Unlike the other errors, this message is a literal and not a formatted
                        // resource string.
                        this._initParams.VisuMessageManager.AddError("Node <Columns> not found or does not have exactly 2 child nodes", this._initParams.SourcePosition);
					}
				}
				else
					{
					this.AddInterfaceError("this._visualElem", "IVisualElem8");
				}

			}
			else
			{
				this.AddInterfaceError("visualElementIEC", "IDynamicArrayElementGetterProvider");
			}
		}

		/// <summary>
		/// Searches the subelements linearly for the instance named Columns.Column.[n].Template,
		/// then wraps each row's cell in a TableCellVisualElement whose RowIndex is iFirstRowIndex
		/// + i. For column 2 with first row 1 and three rows, it looks for
		/// Columns.Column.[2].Template and numbers the rows 1, 2, 3. It returns null when the cells
		/// are null or no template exists.
		/// </summary>
		protected IVisualisationElement[] CreateTemplateInstances(IVisualElemList subelements, IVisualElementIEC[] visuFbElemsSimple, int iSelColIndex, int iFirstRowIndex)
        {
			IVisualisationElement[] visuElems = null;

            if (visuFbElemsSimple != null)
            {

                string templateElemInstanceName = string.Format("Columns.Column.[{0}].Template", iSelColIndex);
                bool templateElementFound = false;
                int numSubelems = subelements.Count;
                int i = 0;

				IVisualElem elem = null;

                while (!templateElementFound && i < numSubelems)
                {
					
                    elem = subelements.GetVisualElem(i);

                    if (elem.InstanceName.Equals(templateElemInstanceName))
                    {
                        templateElementFound = true;
                    }
                    else
                    {
                        i++;
                    }

                }


				if (templateElementFound)
				{
					visuElems = new IVisualisationElement[visuFbElemsSimple.Length];

                    TableCellVisualElement visuElem = null;

					for (i = 0; i < visuFbElemsSimple.Length; ++i)
					{
						visuElem = new TableCellVisualElement(elem, visuFbElemsSimple[i], this._initParams.TopLevelPosition);
                        visuElem.RowIndex = iFirstRowIndex + i;

						visuElems[i] = visuElem;
					}
				}

            }

            return visuElems;

        }

        /// <summary>
        /// Returns a new array in which every assignment containing INDEX is replaced by a copy
        /// with the resolved row; the others are the same objects as in the input.
        /// RegisterVariables relies on this reference identity to tell row copies from shared
        /// assignments. With first row 1 and row 4, INDEX becomes 5.
        /// </summary>
        private IUpdateAssignment[] AdjustUpdateAssigments(IUpdateAssignment[] updateAssignments, int iFirstRowIndex, int iRowIndex)
        {
            IUpdateAssignment[] resolvedUpdateAssignments = updateAssignments;

            // The clamp keeps rows beyond the configured array range on the last allowed index.
            int resolvedRowIndex = Math.Min(iFirstRowIndex + iRowIndex, this._iMaxArrayRowIndex);
            string stResolvedRowIndex = string.Format("{0}", resolvedRowIndex);
            
            if (updateAssignments != null)
            {
                // A fresh array is built even when nothing is replaced, so the stored original
                // array is never modified.
                resolvedUpdateAssignments = new IUpdateAssignment[updateAssignments.Length];


                // iterate over the assigments and replace INDEX with _currentTableCellRow as described in "3STable for Visu V2.pdf" (27.3.2009)
                string stResolvedIndexExpression = null;
                for (int i = 0; i < updateAssignments.Length; ++i)
                {
                    stResolvedIndexExpression = this.GetResolvedIndexExpression(updateAssignments[i], stResolvedRowIndex);

                    if (null == stResolvedIndexExpression)
                    {
                        resolvedUpdateAssignments[i] = updateAssignments[i];
                    }
                    else
                    {
                        resolvedUpdateAssignments[i] = (IUpdateAssignment)updateAssignments[i].CreateCopy(stResolvedIndexExpression);                  
                    }
                }
            }


            return resolvedUpdateAssignments;
        }

        /// <summary>
        /// Same resolution as for update assignments, but for plain assignments. A null input comes
        /// back as null, and unchanged entries are shared with the input.
        /// </summary>
        protected IAssignment[] AdjustInitializeAssignments(IAssignment[] initializeAssignments, int iFirstRowIndex, int iRowIndex)
        {
            IAssignment[] resolvedInitializeAssignments = initializeAssignments;

            // for initial assigments the INDEX can be resolved right way. We can replace the string "INDEX" with the number of the current row
            int resolvedRowIndex = Math.Min(iFirstRowIndex + iRowIndex, this._iMaxArrayRowIndex);
            string stResolvedRowIndex = string.Format("{0}", resolvedRowIndex);
            
            if (initializeAssignments != null)
            {
                resolvedInitializeAssignments = new IAssignment[initializeAssignments.Length];


                // iterate over the assigments and replace INDEX with _currentTableCellRow as described in "3STable for Visu V2.pdf" (27.3.2009)
                string stResolvedIndexExpression = null;
                for (int i = 0; i < initializeAssignments.Length; ++i)
                {
                    stResolvedIndexExpression = this.GetResolvedIndexExpression(initializeAssignments[i], stResolvedRowIndex);

                    if (null == stResolvedIndexExpression)
                    {
                        resolvedInitializeAssignments[i] = initializeAssignments[i];
                    }
                    else
                    {
                        resolvedInitializeAssignments[i] = initializeAssignments[i].CreateCopy(stResolvedIndexExpression);
                    }
                }
            }


            return resolvedInitializeAssignments;
        }

        /// <summary>
        /// Sorts initialize assignments into plain ones and ones using INDEX. Entries with a null
        /// Value are dropped, non-string values count as plain, and an empty group comes back as
        /// null instead of an empty array. For example, constant 5, text x and text a[INDEX] give
        /// plain [5, x] and placeholder [a[INDEX]].
        /// </summary>
        protected void SplitInitializeAssignments(IAssignment[] initializeAssignments, out IAssignment[] plainInitializeAssignments, out IAssignment[] indexPlaceholderAssignments)
        {
            plainInitializeAssignments = null;
            indexPlaceholderAssignments = null;

            if (initializeAssignments != null)
            {
                List<IAssignment> lPlainInitializeAssignments = new List<IAssignment>();
                List<IAssignment> lIndexPlaceholderAssignments = new List<IAssignment>();

                string stExpression = null;

                // iterate over the assigments and replace INDEX with _currentTableCellRow as described in "3STable for Visu V2.pdf" (27.3.2009)
                for (int i = 0; i < initializeAssignments.Length; ++i)
                {
                    if (null != initializeAssignments[i].Value)
                    {
                        if (initializeAssignments[i].Value is string)
                        {
                            stExpression = (string)initializeAssignments[i].Value;

                            // INDEX may be part of a variable name
                            // only use the variable name for validation
                            if (this.UsesIndexPlaceholder(stExpression))
                            {
                                lIndexPlaceholderAssignments.Add(initializeAssignments[i]);
                            }
                            else
                            {
                                lPlainInitializeAssignments.Add(initializeAssignments[i]);
                            }
                        }
                        else
                        {
                            lPlainInitializeAssignments.Add(initializeAssignments[i]);
                        }
                    }
                }

                if (0 < lPlainInitializeAssignments.Count)
                {
                    plainInitializeAssignments = lPlainInitializeAssignments.ToArray();
                }


                if (0 < lIndexPlaceholderAssignments.Count)
                {
                    indexPlaceholderAssignments = lIndexPlaceholderAssignments.ToArray();
                }
            }

        }

        /// <summary>
        /// Token search for INDEX. With IComplexElementCallInitializeParameters3 available, the
        /// delegate also receives the visual object for the check; otherwise the older overload is
        /// used. A null expression never counts as using the placeholder.
        /// </summary>
        private bool UsesIndexPlaceholder(string stExpression)
        {
            if (null == stExpression)
            {
                return false;
            }

            if (_initParams is IComplexElementCallInitializeParameters3 && _tableComplexElementDelegate != null)
            {
                IComplexElementCallInitializeParameters3 initializeParameters3 = (IComplexElementCallInitializeParameters3)this._initParams;
                ITableComplexElementDelegate2 tableComplexElementDelegate2 = _tableComplexElementDelegate;

                return tableComplexElementDelegate2.ContainsTokenInString(stExpression, "INDEX", initializeParameters3.GetVisualObject());
            }
            else
            {
                //Just left for compatibility reasons. It creates to many false positives, so that this method is really only compatible.
                return this._tableComplexElementDelegate.ContainsTokenInString(stExpression, "INDEX");
            }
        }

        /// <summary>
        /// Only a string Value is turned into an online expression; any other value reaches the
        /// delegate as null. A null result tells the callers to keep the original assignment.
        /// </summary>
        private string GetResolvedIndexExpression(IAssignment assigment, string stCurrRowIndex)
        {
            IOnlineVarRefCreateArguments variableExpression = null;

			if (null !=assigment.Value && assigment.Value is string )
			{
                variableExpression = this._onlineVarRefCreateArgumentsFactory.CreateInstance((string)assigment.Value);
			}

            string stResolvedIndexExpression = null;

            stResolvedIndexExpression = this._tableComplexElementDelegate.GetResolvedIndexExpression(variableExpression, stCurrRowIndex, this.GetVisualObject());

            return stResolvedIndexExpression;
        }

        /// <summary>
        /// Formats the missing-interface message with the variable name and the expected interface
        /// name and logs it at the element's source position.
        /// </summary>
        protected void AddInterfaceError(string stVariable, string stExpectedInterface)
        {
            string message = string.Format(StringsVisuElementImplementationExtensions.NoExpectedInterface_Error, stVariable, stExpectedInterface);
            _initParams.VisuMessageManager.AddError(message, _initParams.SourcePosition);
	    }

        /// <summary>
        /// Reads the row, column, method and mouse position, then routes the event to the input
        /// delegate of the template cell at that grid position. For the duration of the call, this
        /// object is installed as variable preprocessor on the online manager and on the delegate,
        /// and it is removed afterwards.
        /// </summary>
        protected void HandleInput(IGenericGetterProvider callParameters, IGlobalContext globalContext)
        {
            short iEventHandlingRow = this.GetShortValue(callParameters, ELEMENT_CALL_PARAM_ROW);
            short iEventHandlingColumn = this.GetShortValue(callParameters, ELEMENT_CALL_PARAM_COLUMN);

            short iMethodTypeID = this.GetShortValue(callParameters, ELEMENT_CALL_PARAM_METHOD);
            short iX = this.GetShortValue(callParameters, ELEMENT_CALL_PARAM_MOUSE_X);
            short iY = this.GetShortValue(callParameters, ELEMENT_CALL_PARAM_MOUSE_Y);

            if (null != this._cells[iEventHandlingRow, iEventHandlingColumn])
            {
                // Stored so that PreprocessVariableExpression resolves INDEX to this row during
                // the Event_Event call.
                _iEventHandlingRow = iEventHandlingRow;

                IVisuStructPoint vsp = ((IVisuGeneratedAssemblyObjectFactory)this._initParams.AssemblyObjectFactory).CreateIVisuStructPoint(iX, iY, globalContext);

                
                // provide this as variable preprocessor in this case as well
                this._initParams.VisuOnlineManager.VariablePreprocessor = this;

                IInputDelegate inputDelegate = null;
                IInputDelegateInitialized inputDelegateInitialized = null;
                IVisualElem visualElem = null;
                // Both maps must know the cell; otherwise no delegate is prepared for the event.
                if (this._inputDelegates.ContainsKey(this._cells[iEventHandlingRow, iEventHandlingColumn]) && this._visualElems.ContainsKey(this._cells[iEventHandlingRow, iEventHandlingColumn]))
                {
                    visualElem = this._visualElems[this._cells[iEventHandlingRow, iEventHandlingColumn]];
                    inputDelegate = this._inputDelegates[this._cells[iEventHandlingRow, iEventHandlingColumn]];
                    inputDelegateInitialized = inputDelegate as IInputDelegateInitialized;
                    if (null != inputDelegateInitialized)
                    {
                        inputDelegateInitialized.EventHandlingElement = this._cells[iEventHandlingRow, iEventHandlingColumn];
                        inputDelegateInitialized.ConfigurationContainingElement = visualElem;
                        inputDelegateInitialized.VariablePreprocessor = this;
                    }
                }
                
                
                IVisuStructClientData clientData = null;

                if (null != this._initParams.VisualizationData)
                {
                    clientData = this._initParams.VisualizationData.ClientData;
                }


                // A method id not listed below is ignored.
                switch (iMethodTypeID)
                {
                    case (short)ExtensionConfiguration.VisuElemClick_Event:
                        inputDelegate.ExecuteMouseClick(clientData, vsp, -1);
                        break;
                    case (short)ExtensionConfiguration.VisuElemMouseDown_Event:
                        inputDelegate.ExecuteMouseDown(clientData, vsp, -1);
                        break;
                    case (short)ExtensionConfiguration.VisuElemMouseLeave_Event:
                        inputDelegate.ExecuteMouseLeave(clientData, -1);
                        break;
                    case (short)ExtensionConfiguration.VisuElemMouseMove_Event:
                        inputDelegate.ExecuteMouseMove(clientData, vsp, -1);
                        break;
                    case (short)ExtensionConfiguration.VisuElemMouseUp_Event:
                        inputDelegate.ExecuteMouseUp(clientData, vsp, -1);
                        break;
                    default:
                        break;
                }

                // Clears everything set before dispatch, so later input on other elements does not
                // use this table's event element, configuration or preprocessor.
                if (null != inputDelegateInitialized)
                {
                    inputDelegateInitialized.EventHandlingElement = null;
                    inputDelegateInitialized.ConfigurationContainingElement = null;
                    inputDelegateInitialized.VariablePreprocessor = null;
                }

                this._initParams.VisuOnlineManager.VariablePreprocessor = null;
            }
        }

        /// <summary>
        /// Rebuilds all row-dependent state for the current start row in four passes: text
        /// variables, deferred INDEX initialize assignments, per-cell update assignments, and
        /// re-registration of input variables. Each pass resolves rows from the base
        /// _iFirstRowIndex + _iFirstVisibleRow. Finally every text analyzer is pointed at the
        /// owning element.
        /// </summary>
        protected void RegisterVariables(IVisualElementIEC pVisElement, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext)
        {
            // Initialize the text variable provider
            IAssignment[] assignments = null;
            IAssignment[] initAssignmentsCopy = null;
            IVariableResetter variableResetter = null;
            foreach (IGenericSetterProvider[] texts in this._textVarAssignments.Keys)
            {
                // Wraps the single text assignment in an array so it can go through
                // AdjustInitializeAssignments.
                assignments = new IAssignment[1];
                assignments[0] = this._textVarAssignments[texts];
                
                for (int iRow = 0; iRow < texts.Length; ++iRow)
                {
                    // With first row 1 and start row 10, the analyzer of row 0 receives the
                    // expression for row 11.
                    initAssignmentsCopy = this.AdjustInitializeAssignments(assignments, this._iFirstRowIndex + _iFirstVisibleRow, iRow);

                    // if the reset interface is defined we may call this here
                    variableResetter = texts[iRow] as IVariableResetter;

                    if (null != variableResetter)
                    {
                        // Clears the analyzer's old variables before it receives the newly
                        // resolved expression.
                        variableResetter.ResetVariables(globalContext);
                    }

                    // set the resolved expression to the text analyzer
                    texts[iRow].SetValueGeneric("pstTextVariable", initAssignmentsCopy[0].Value);
                    texts[iRow].SetValueGeneric("pVarText", initAssignmentsCopy[0].Value);
                }
            }






            // initialize the other terms of the table the same way as in Initialize except that here the terms are only initialized with the INDEX
            // dependent expressions. Those term attributes we can resolve their variables compared to the text term attributes have been initialized in 
            // the initialize call. here they are initialized with the INDEX dependent expressions for which the variables cannot be resolved.
            IAssignment[] initializeAssignments = null;
            IAssignment[] initAssignments = null;
            foreach (IVisualElementIECGenericAccess[] visuElems in this._initializeAssignments.Keys)
            {
                initializeAssignments = this._initializeAssignments[visuElems];

                
                for (int iRow = 0; iRow < visuElems.Length; ++iRow)
                {
                    // The assignments deferred during initialization are now resolved per row and
                    // applied, so each cell shows its own array element.
                    initAssignments = this.AdjustInitializeAssignments(initializeAssignments, this._iFirstRowIndex + this._iFirstVisibleRow, iRow);

                    IAssignmentTools assignmentTools = this._initParams.VisualizationData.AssignmentTools;
                    Hashtable hashAssignments = assignmentTools.GetAssignments(initAssignments);
                    visuElems[iRow].SetValuesGeneric(hashAssignments);
                }
            }

            // build a dictionary that corresponds exactly to the visuElems dictionary; the row copies
            // of the previous start row are suspended, the assignments without INDEX are shared by
            // every row and go on
            foreach (IVisualElementIECGenericAccess[] visuElems in this._updateAssignments.Keys)
            {
                IUpdateAssignment[] oldUpdateAssignments = null;
                foreach (IVisualElementIECGenericAccess visuElem in visuElems)
                {
                    // Suspends only the row copies from the previous pass, found by reference
                    // difference from the originals. Assignments without INDEX are shared by every
                    // row and keep monitoring.
                    if (this._adjustedUpdateAssignments.TryGetValue(visuElem, out oldUpdateAssignments) && null != oldUpdateAssignments)
                    {
                        for (int i = 0; i < oldUpdateAssignments.Length; ++i)
                        {
                            if (oldUpdateAssignments[i] != this._updateAssignments[visuElems][i])
                            {
                                oldUpdateAssignments[i].SuspendMonitoring();
                            }
                        }
                    }
                }
            }
            // Cleared only after the old copies were suspended; otherwise their monitoring would
            // be lost without being stopped.
            this._adjustedUpdateAssignments.Clear();
            IUpdateAssignment[] updateAssignments = null;
            IUpdateAssignment[] updateAssignmentsCopy = null;
            foreach (IVisualElementIECGenericAccess[] visuElems in this._updateAssignments.Keys)
            {
                updateAssignments = this._updateAssignments[visuElems];

                for (int iRow = 0; iRow < visuElems.Length; ++iRow)
                {
                    updateAssignmentsCopy = this.AdjustUpdateAssigments(updateAssignments, this._iFirstRowIndex + this._iFirstVisibleRow, iRow);
                    // Each cell gets its own array, which the cyclic update evaluates.
                    this._adjustedUpdateAssignments.Add(visuElems[iRow], updateAssignmentsCopy);
                }
            }

            // initialize the input variables for the epaper structure
            IVisualizationData visualizationData = this._initParams.VisualizationData;
            IInputVariables iv = null;
            IVisualisationElement[] visuElems2 = null;
            foreach (IInputDelegate inputDelegate in this._inputDelegatesForElements.Keys)
            {
                // release the online var refs before we subscribe to new ones
                visuElems2 = this._inputDelegatesForElements[inputDelegate];
                
                IInputDelegateInitialized inputDelegateInitialized = inputDelegate as IInputDelegateInitialized;
                if (null != inputDelegateInitialized)
                {
                    // Releases the delegate's old variable references and expressions. It also
                    // suspends every adjusted update assignment, including the ones just created;
                    // ActivateVariables resumes them below.
                    this.ReleaseVariables(inputDelegateInitialized);
                }

                TableCellVisualElement cell = null;
                for (int i = 0; i < visuElems2.Length; ++i)
                {
                    // adjust column numer to row number
                    if (visuElems2[i] is TableCellVisualElement)
                    {
                        cell = (TableCellVisualElement)visuElems2[i];
                        // Renumbers the rows with the scroll offset; the preprocessor overload
                        // that takes an element reads this RowIndex when the variables are
                        // registered.
                        cell.RowIndex = i + this._iFirstRowIndex + this._iFirstVisibleRow;
                    }
                }

                // Registers the cells' input variables with this object as preprocessor, so
                // expressions are resolved to the rows just set.
                iv = visualizationData.InputVariablesChecker.RegisterInputVariables(visuElems2, this);
                
                if (null != inputDelegateInitialized)
                {
                    inputDelegateInitialized.InputVariables = iv;
                
                    // resume monitoring of the newly registered variables
                    this.ActivateVariables(inputDelegateInitialized);
                }
            }

            foreach (IGenericSetterProvider[] genericSetterProviders in this._textVarAssignments.Keys)
            {
                foreach (IGenericSetterProvider genericSetterProvider in genericSetterProviders)
                {
                    // Each text analyzer learns the table element it belongs to.
                    genericSetterProvider.SetValueGeneric("_owningElement", pVisElement);
                }
            }
        }

        // Called from RegisterVariables!
        private void ReleaseVariables(IInputDelegateInitialized inputDelegate)
        {
            // Calls Release on every online variable reference and expression of the delegate and
            // suspends the update assignments of all cells, not only this delegate's. It is paired
            // with ActivateVariables within RegisterVariables.
            Debug.Assert(!(null == inputDelegate));

            ICollection<IOnlineVarRef> ovRefs = inputDelegate.InputVariables.OnlineVarRefs;
            foreach (IOnlineVarRef ovRef in ovRefs)
            {
                ovRef.Release();
            }

            ICollection<IOnlineExpression> oExpressions = inputDelegate.InputVariables.OnlineExpressions;
            foreach (IOnlineExpression oExpression in oExpressions)
            {
                oExpression.Release();
            }


            // release the updateAssignments
            foreach (IUpdateAssignment[] updateAssignments in this._adjustedUpdateAssignments.Values)
            {
                if (null != updateAssignments)
                {
                    foreach (IUpdateAssignment updateAssignment in updateAssignments)
                    {
                        updateAssignment.SuspendMonitoring();
                    }
                }
            }
        }
        /// <summary>
        /// Mirror of ReleaseVariables: resumes monitoring of the delegate's new references and
        /// expressions and of all adjusted update assignments.
        /// </summary>
        private void ActivateVariables(IInputDelegateInitialized inputDelegate)
        {
            Debug.Assert(!(null == inputDelegate));

            ICollection<IOnlineVarRef> ovRefs = inputDelegate.InputVariables.OnlineVarRefs;
            foreach (IOnlineVarRef ovRef in ovRefs)
            {
                ovRef.ResumeMonitoring();
            }

            ICollection<IOnlineExpression> oExpressions = inputDelegate.InputVariables.OnlineExpressions;
            foreach (IOnlineExpression oExpression in oExpressions)
            {
                oExpression.ResumeMonitoring();
            }

            // resume the updateAssignments
            foreach (IUpdateAssignment[] updateAssignments in this._adjustedUpdateAssignments.Values)
            {
                if (null != updateAssignments)
                {
                    foreach (IUpdateAssignment updateAssignment in updateAssignments)
                    {
                        updateAssignment.ResumeMonitoring();
                    }
                }
            }
        }

        #endregion //internal functions

        #region IVariablePreprocessor

        /// <summary>
        /// Wraps the text in an expression object, resolves it with the element's row and returns
        /// the resulting variable name.
        /// </summary>
        public string PreprocessVariableExpression(string stVariableExpression, IVisualisationElement visualisationElement)
        {
            IOnlineVarRefCreateArguments variableExpression = this._onlineVarRefCreateArgumentsFactory.CreateInstance(stVariableExpression);
            variableExpression = this.PreprocessVariableExpression(variableExpression, visualisationElement);

            return variableExpression.GetVariableName();
        }

        /// <summary>
        /// Same as above without an element, so the row comes from the current call type.
        /// </summary>
        public string PreprocessVariableExpression(string stVariableExpression)
        {
            IOnlineVarRefCreateArguments variableExpression = this._onlineVarRefCreateArgumentsFactory.CreateInstance(stVariableExpression);
            variableExpression = this.PreprocessVariableExpression(variableExpression);

            return variableExpression.GetVariableName();
        }

        /// <summary>
        /// Resets variables only when the event-handling element differs from the last one seen.
        /// The first call only records the element, and null arguments leave the recorded element
        /// unchanged.
        /// </summary>
        public void PreprocessVariables(IVisualElementIEC eventHandlingElement, IVariableResetter variableResetter)
        {
            if (eventHandlingElement != null && variableResetter != null)
            {
                // if _lastEncounteredElement has changed, then we want to reset the variables
                if (_lastEventHandlingElement != null && !eventHandlingElement.Equals(_lastEventHandlingElement))
                {
                    variableResetter.ResetVariables(this._initParams.VisualizationInstance.GlobalContext);
                }

                _lastEventHandlingElement = eventHandlingElement;
            }
        }

        #endregion

        /// <summary>Replaceable ToShort extension</summary>
        protected short GetShortValue(IGenericGetterProvider genericGetterProvider, string stKey)
        {
            // The cast unboxes, so the stored value must be a boxed short; a null value throws
            // NullReferenceException and another numeric type throws InvalidCastException.
            return (short)genericGetterProvider.GetValueGeneric(stKey);
        }
        
        #region IVariablePreprocessor2 implementation

        public IOnlineVarRefCreateArguments PreprocessVariableExpression(IOnlineVarRefCreateArguments variableExpression)
        {
            // During initialization each expression claims the next row, but the counter is
            // decremented when nothing was replaced, so only expressions containing INDEX consume
            // rows. For example, a, b[INDEX] and c[INDEX] leave a unchanged and give b row 0 and c
            // row 1.
            bool bResolveIndex = false;
            int currRowIndex = 0;

            switch(this._iCallType)
            {
                case (int)ExtensionConfiguration.Initialization_Event:
                    currRowIndex = this._iCurrProcessedRow;
                    ++this._iCurrProcessedRow;
                    bResolveIndex = true;
                    break;

                case (int)ExtensionConfiguration.Event_Event:
                    currRowIndex = this._iEventHandlingRow;
                    bResolveIndex = true;
                    break;

                default:
                    break;
            }


            
            if ( bResolveIndex )
            {
                bool bReplaced = false;
                // The row written into the expression is _iFirstRowIndex + _iFirstVisibleRow +
                // currRowIndex, clamped to _iMaxArrayRowIndex; for example 1 + 10 + 3 gives "14".
                // Only Initialization_Event and Event_Event get here; every other call type
                // returns the expression unchanged.
                string stCurrRowIndex = string.Format("{0}", Math.Min(this._iFirstRowIndex + this._iFirstVisibleRow + currRowIndex, this._iMaxArrayRowIndex));
                // The delegate reports through bReplaced whether the expression contained an index
                // to substitute; that result decides whether the claimed row is given back.
                variableExpression = this._tableComplexElementDelegate.GetResolvedIndexExpression(variableExpression, stCurrRowIndex, this._onlineVarRefCreateArgumentsFactory, this.GetVisualObject(), out bReplaced);

                // in this case the index reference is totaly consumend so we just decrement the row to get back to the old position
                if( !bReplaced && this._iCallType == (int)ExtensionConfiguration.Initialization_Event)
                {
                    --this._iCurrProcessedRow;
                }
            }


            return variableExpression;
        }

        /// <summary>
        /// Uses the cell's own RowIndex, clamped to the maximum, so the result does not depend on
        /// the call type. The replacement flag is not used. An element that is not a table cell
        /// logs an error and returns the expression unchanged.
        /// </summary>
        public IOnlineVarRefCreateArguments PreprocessVariableExpression(IOnlineVarRefCreateArguments variableExpression, IVisualisationElement visualisationElement)
        {
            if (visualisationElement is TableCellVisualElement)
            {
                // the cell index is adjusted
                TableCellVisualElement tablecell = (TableCellVisualElement)visualisationElement;
                string stCurrRowIndex = string.Format("{0}", Math.Min(tablecell.RowIndex, this._iMaxArrayRowIndex));

                bool bReplaced = false;
                variableExpression = this._tableComplexElementDelegate.GetResolvedIndexExpression(variableExpression, stCurrRowIndex, this._onlineVarRefCreateArgumentsFactory, this.GetVisualObject(), out bReplaced);
            }
            else
            {
                this.AddInterfaceError("visualisationElement", "TableCellVisualElement");
            }
			
            return variableExpression;
        }


        #endregion IVariablePreprocessor2 implementation
        #region IEmbeddedVisualElement functions

        /// <summary>
        /// Returns null when the initialization parameters do not implement
        /// IComplexElementCallInitializeParameters3.
        /// </summary>
        private IVisualObject GetVisualObject()
        {
            IVisualObject visualObject = null;

            if (_initParams is IComplexElementCallInitializeParameters3)
            {
                IComplexElementCallInitializeParameters3 initializeParameters3 = (IComplexElementCallInitializeParameters3)this._initParams;
                visualObject = initializeParameters3.GetVisualObject();
            }

            return visualObject;
        }

		/// <summary>
		/// Returns the owner stored by SetOwner; the global context argument is not used.
		/// </summary>
		public IVisualElementIEC GetOwner(IGlobalContext GlobalContext)
        {
            return _visuElemOwner;
        }

        /// <summary>
        /// Stores the owner unconditionally and always reports success.
        /// </summary>
        public bool SetOwner(IVisualElementIEC visuElem, IGlobalContext GlobalContext)
        {
            _visuElemOwner = visuElem;
            return true;
        }

        #endregion IEmbeddedVisualElement functions
        #region helpers

        /// <summary>
        /// Looks up the precompile context of the parent object. If that context holds a signature
        /// for the object itself, the object's GUID is returned; otherwise the GUID of the last
        /// signature in the list is used. Without a context or signatures, the object's own GUID is
        /// the fallback.
        /// </summary>
        internal static Guid GetLanguageModelContextGuid(IMetaObjectStub mosVisu)
        {
            Debug.Assert(!(null == mosVisu));
            IPreCompileContext preCompileContext = SystemInstances.LanguageModelMgr.GetPrecompileContext(mosVisu.ParentObjectGuid);
            if (null != preCompileContext)
            {
                if (null != preCompileContext.GetSignature(mosVisu.ObjectGuid))
                {
                    return mosVisu.ObjectGuid;
                }
                else
                {
                    // In J_V2.9+ the list is guaranteed to be sorted. For the moment only look for the last signature in the list
                    ISignature[] signatures = preCompileContext.AllSignatures;
                    if ((null != signatures) && (signatures.Length > 0))
                    {
                        return signatures[signatures.Length - 1].ObjectGuid;
                    }
                }
            }

            // Fallback: Return visu object guid as context
            return mosVisu.ObjectGuid;
        }
        #endregion helpers
    }

    
    #endregion

}
