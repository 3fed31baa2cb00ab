/*
 * Connects a trace visualization element to a generated plot function block and keeps it fed with
 * online trace data. The first ElementCall overload branches on flags: the init value configures
 * the plot block from the trace's plot settings, registers the monitoring variables and allocates
 * the paint vectors, while the update value copies the trace ring buffer into those vectors and
 * pushes any error text onto the element. The second overload answers requests from the element,
 * chosen by a call-type code: a variable value, a variable name, or the buffer position of a
 * timestamp. A one-time lookup on every ElementCall resolves the visual element, trace object,
 * trace name, record and plot settings through a delegate from ComponentManagerAccess. The public
 * Initialize(initParams) must run before any ElementCall, since every path reads _initParams
 * without a null check.
 */
using System;
using PELTELOR.ElreVia.ConvertedIECCode;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.TraceObject;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisuElementImplementationExtensions.PluginAccess;
using PELTELOR.ElreVia.VisuGenerated;
using PELTELOR.ElreVia.VisuInterfaceExtensions.Trace;

namespace PELTELOR.ElreVia.VisuElementImplementationExtensions.Trace.Obsolete
{
    /// <summary>
    /// Implementation of a complex element call for the trace visualization element.
    /// </summary>
    [TypeGuid("{F5266E15-2EF3-4160-8E97-3CB0DBE3AAB8}")]
    public sealed class TraceComplexElementCall : IComplexElementCall, IComplexElementCallInitialized
    {
        /// <summary>
        /// Keys for reading inputs from, and writing results to, the callParams object in the
        /// request overload of ElementCall; they must match the names that object exposes through
        /// its generic getter and setter.
        /// </summary>
        private const string ELEMENT_CALL_PARAM_CALLTYPE = "iCallType";
        private const string ELEMENT_CALL_PARAM_TIMESTAMP = "dwTimestamp";
        private const string ELEMENT_CALL_PARAM_TIMESTAMP_POSITION = "dwTimestampPos";
        private const string ELEMENT_CALL_PARAM_VARIABLE_INDEX = "dwVariableIndex";
        private const string ELEMENT_CALL_PARAM_VALUE = "sValue";

        /// <summary>
        /// Assigned only by the public Initialize(initParams); all other members dereference it
        /// directly.
        /// </summary>
        private IComplexElementCallInitializeParameters _initParams;
        /// <summary>
        /// Guards the one-time lookup in Initialize(IVisualElementIEC); it is set even when that
        /// lookup fails or VisualizationData is null, so a failed lookup is not retried on later
        /// calls.
        /// </summary>
        private bool _bInitialized;
        private IVisualElem _visualElem;
        private ITraceObject5 _trace;
        private ITraceRecord _tr;
        /// <summary>
        /// Plot settings taken from the trace; it stays null when the trace object or its record is
        /// not found, and the init branch then skips configuring the plot block.
        /// </summary>
        private IPlotLib _plPlotLib;
        private string _stTrace;

        /// <summary>
        /// One row of x values (timestamps) shared by every variable; the matching _paintYData
        /// entry holds one row per trace variable, indexed like _tr.VariableList. Both are
        /// allocated in CreatePaintDataObjects and overwritten on each update.
        /// </summary>
        private IRealVector2Dim _paintXData;
        private IRealVector2Dim[] _paintYData;
        /// <summary>
        /// Read from the element's "m_plotLib" value during init; _plotLib2 is the same object when
        /// it also implements IVisu_FbPlotLib2, and Update copies no data without it.
        /// </summary>
        private IVisu_FbPlotLib _plotLib;
        private IVisu_FbPlotLib2 _plotLib2;

        /// <summary>
        /// Call-type codes read from the global context during init and compared with iCallType in
        /// the request overload. Until init reads them they are all zero, and a zero call type then
        /// takes the first branch, the variable-value request.
        /// </summary>
        private short _sElementCallFindTimestampPositionValue;
        private short _sElementCallGetVariableNameValue;
        private short _sElementCallGetVariableValueValue;
        /// <summary>
        /// The element itself as a setter; used to write m_nTraceVarInfos during init and
        /// m_dwTriggerTimeStamp after each update.
        /// </summary>
        private IGenericSetterProvider _traceAsGenericSetterProvider;

        /// <summary>
        /// Registers the trace's online variables and reads counter, timestamp, trigger and
        /// variable values; both the update path and the request path go through it.
        /// </summary>
        private TraceMonitoringVariables _traceMonitoringVariables
            = new TraceMonitoringVariables();

        /// <summary>
        /// Error id and text that ElementCall pushes onto the element after an update whenever the
        /// text is non-empty; they are cleared only when Update finds a good counter.
        /// </summary>
        private long _lErrorId;
        private string _stErrMsg;

        /// <summary>
        /// Number of Update calls so far; it delays the counter-error message until more than 20
        /// updates have run.
        /// </summary>
        private int _iCountUpdates;

        /// <summary>
        /// Set from ComponentManagerAccess in the one-time lookup; it supplies the trace object,
        /// trace name, record and plot settings.
        /// </summary>
        private ITraceComplexElementCallDelegate _traceComplexElementCallDelegate;

        /// <summary>
        /// See <see cref="PELTELOR.ElreVia.VisuGenerated.IComplexElementCall"/>.
        /// </summary>
        public bool ElementCall(IVisualElementIEC pVisElement, IVisualisationIEC parentVis, long dwFlags, IGlobalContext globalContext)
        {
            // Runs on every call but only does work the first time, so the fields it fills are
            // ready before either flag branch.
            bool bOk = true;
            Initialize(pVisElement);

            // Without this global-context interface the flag values cannot be read; only an error
            // is logged and true is returned.
            if (globalContext is IVisuGlobalContextAccess)
            {
                IVisuGlobalContextAccess visuGlobalContextAccess = (IVisuGlobalContextAccess)globalContext;
                IElementErrorHandling eh = null;
                // The error handling may be null, in which case init does not register the
                // library-version error message.
                if (_initParams.VisualizationData != null)
                {
                    eh = _initParams.VisualizationData.ErrorHandling;
                }
                // Flags are compared for equality, not tested as bits; a value matching neither
                // the update nor the init code does nothing and returns true.
                if (dwFlags == visuGlobalContextAccess.GetVisuComplexUpdateValue())
                {
                    // The error text pushed next may come from Update itself or from init's
                    // library-version error, because Update clears it only when the counter is
                    // good.
                    bOk = Update(globalContext);
                    if (pVisElement is IVisualElementIECGenericAccess
                        && !String.IsNullOrEmpty(_stErrMsg))
                    {
                        IVisualElementIECGenericAccess visElement = (IVisualElementIECGenericAccess)pVisElement;
                        visElement.SetErrorState(_lErrorId);
                        visElement.SetErrorText(_stErrMsg);
                    }
                }
                else if (dwFlags == visuGlobalContextAccess.GetVisuComplexInitValue())
                {
                    // Order matters: the plot block is configured first, then the monitoring
                    // variables are registered using the record and trace name from the one-time
                    // lookup, then the paint vectors are sized from _tr.VariableList.
                    Initialize(pVisElement, eh, globalContext);
                    _traceMonitoringVariables.RegisterVariables(pVisElement, _initParams, _traceComplexElementCallDelegate, _tr, _stTrace, globalContext);
                    CreatePaintDataObjects(pVisElement, globalContext);
                }
            }
            else
            {
                // The message manager comes from _initParams, so this branch also relies on
                // Initialize(initParams) having run.
                _initParams.VisuMessageManager.AddError(StringsVisuElementImplementationExtensions.TraceNoIVisuGlobalContextAccess_Error, _initParams.SourcePosition);
            }

            return bOk;
        }

        /// <summary>
        /// See <see cref="PELTELOR.ElreVia.VisuGenerated.IComplexElementCall"/>.
        /// </summary>
        public bool ElementCall(IVisualElementIEC pVisElement, IVisualisationIEC parentVis, object callParams, IGlobalContext globalContext)
        {
            // Starts true and is overwritten only through the out parameter of the branch that
            // runs; an unmatched call type writes nothing and returns true.
            bool bOk = true;
            if (callParams is IGenericGetterProvider)
            {
                IGenericGetterProvider params2 = (IGenericGetterProvider)callParams;
                // GetShortValue unboxes with a cast, so the iCallType value must be boxed as a
                // short; any other boxed type throws InvalidCastException.
                short sCallType = GetShortValue(params2, ELEMENT_CALL_PARAM_CALLTYPE);
                // The same object must provide both interfaces: inputs are read through the getter
                // and the result is written back through the setter.
                if (callParams is IGenericSetterProvider)
                {
                    IGenericSetterProvider params1 = (IGenericSetterProvider)callParams;
                    if (sCallType == _sElementCallGetVariableValueValue)
                    {
                        // Index and position go through Convert.ToInt32, so any convertible
                        // numeric type is accepted here, unlike the strict unboxing used for the
                        // call type and timestamp.
                        int iVariableIndex = ConvertToInt32(params2.GetValueGeneric(ELEMENT_CALL_PARAM_VARIABLE_INDEX));
                        int iTimestampPosition = ConvertToInt32(params2.GetValueGeneric(ELEMENT_CALL_PARAM_TIMESTAMP_POSITION));
                        // The monitoring variables format the value at the given buffer position
                        // and report success through bOk.
                        string stValue = _traceMonitoringVariables.GetVariableValue(iVariableIndex, iTimestampPosition, out bOk, globalContext);
                        params1.SetValueGeneric(ELEMENT_CALL_PARAM_VALUE, stValue);
                    }
                    else if (sCallType == _sElementCallGetVariableNameValue)
                    {
                        int iVariableIndex = ConvertToInt32(params2.GetValueGeneric(ELEMENT_CALL_PARAM_VARIABLE_INDEX));
                        // Returns an empty string with bOk false when the index is at or past the
                        // end of _tr.VariableList.
                        string stValue = GetVariableName(iVariableIndex, out bOk);
                        params1.SetValueGeneric(ELEMENT_CALL_PARAM_VALUE, stValue);
                    }
                    else if (sCallType == _sElementCallFindTimestampPositionValue)
                    {
                        // Unboxed directly to long; the found position is written back under
                        // dwTimestampPos, the same key the value request reads its position from.
                        long lTimestamp = GetLongValue(params2, ELEMENT_CALL_PARAM_TIMESTAMP);
                        long lResult = _traceMonitoringVariables.FindTimestampPosition(lTimestamp, out bOk, globalContext);
                        params1.SetValueGeneric(ELEMENT_CALL_PARAM_TIMESTAMP_POSITION, lResult);
                    }
                }
                else
                {
                    AddInterfaceError("callParams", "IGenericSetterProvider");
                }
            }
            else
            {
                AddInterfaceError("callParams", "IGenericGetterProvider");
            }
            return bOk;
        }

        /// <summary>
        /// Initialize this instance with common complex element call initialize parameters.
        /// </summary>
        /// <param name="initParams">Common initialize parameters</param>
        public void Initialize(PELTELOR.ElreVia.VisuGenerated.IComplexElementCallInitializeParameters initParams)
        {
            // Only stores the reference; the per-element lookups wait for the first ElementCall.
            _initParams = initParams;
        }

        /// <summary>
        /// This function is automatically called for each dynamic array when generating an instance.
        /// </summary>
        /// <param name="array">dynamic array</param>
        public void PreprocessDynamicArray(ref object[] array)
        {
            // do nothing
        }
 
        /// <summary>
        /// Resolves the visual element from the visualization data, then the delegate, trace object
        /// and trace name, and only when the trace object exists the record and plot settings. Each
        /// missing piece logs an error, and the work is never repeated.
        /// </summary>
        private void Initialize(IVisualElementIEC visualElementIEC)
        {
            if (!_bInitialized)
            {
                if (_initParams.VisualizationData != null)
                {
                    IVisualizationData visualizationData = _initParams.VisualizationData;

                    _visualElem = visualizationData.GetVisualElem(visualElementIEC);
                    if (_visualElem == null)
                    {
                        _initParams.VisuMessageManager.AddError(StringsVisuElementImplementationExtensions.TraceNoVisualElementInstance_Error, _initParams.SourcePosition);
                    }
                    else
                    {
                        _traceComplexElementCallDelegate = ComponentManagerAccess.TraceComplexElementCallDelegate;
                        // A direct cast: a non-null result that does not implement ITraceObject5
                        // throws InvalidCastException, while null passes through and skips the
                        // rest of the lookup.
                        _trace = (ITraceObject5)_traceComplexElementCallDelegate.GetTraceObject(_visualElem, _initParams);
                        _stTrace = _traceComplexElementCallDelegate.GetTrace(_visualElem, _initParams);
                        // Only if TraceObject is found the rest of initialization can be done
                        if (_trace != null)
                        {
                            Initialize();
                        }
                    }
                }
                _bInitialized = true;
            }
        }

        /// <summary>
        /// Gets the record for the trace; when none is found an error is logged and _plPlotLib
        /// stays null, which makes the init branch skip plot-block configuration.
        /// </summary>
        private void Initialize()
        {
            _tr = _traceComplexElementCallDelegate.GetTraceRecord(_trace);

            if (_tr == null)
            {
                _initParams.VisuMessageManager.AddError(StringsVisuElementImplementationExtensions.TraceUnknownDrawspaceName_Error, _initParams.SourcePosition);
                return;
            }
            // Plot settings come from the delegate for this trace and record; they are the source
            // of every color, axis and graph setting copied later.
            _plPlotLib = _traceComplexElementCallDelegate.GetPlotLib(_trace, _tr);
        }

        /// <summary>
        /// Init-time checks, nested so that each failing interface check logs its own error and
        /// stops further setup. When all pass, the plot block is taken from the element, configured
        /// if plot settings exist, and the call-type codes are read from the global context.
        /// </summary>
        private void Initialize(IVisualElementIEC pVisElement, IElementErrorHandling errorHandling, IGlobalContext globalContext)
        {
            if (_initParams.AssemblyObjectFactory is IVisuGeneratedAssemblyObjectFactory)
            {
                IVisuGeneratedAssemblyObjectFactory visuObjectFactory = (IVisuGeneratedAssemblyObjectFactory)_initParams.AssemblyObjectFactory;
                if (_initParams.AssemblyObjectFactory is IGeneratedTraceAssemblyObjectFactory)
                {
                    IGeneratedTraceAssemblyObjectFactory traceObjectFactory = (IGeneratedTraceAssemblyObjectFactory)_initParams.AssemblyObjectFactory;
                    if (pVisElement is IGenericGetterProvider)
                    {
                        IGenericGetterProvider genericElem = (IGenericGetterProvider)pVisElement;

                        // The plot block is read from the element by the value name "m_plotLib"
                        // and must implement IVisu_FbPlotLib.
                        object objectPlotLib = genericElem.GetValueGeneric("m_plotLib");
                        if (objectPlotLib != null && objectPlotLib is IVisu_FbPlotLib)
                        {
                            _plotLib = (IVisu_FbPlotLib)objectPlotLib;
                            _plotLib2 = _plotLib as IVisu_FbPlotLib2;

                            if (pVisElement is IGenericSetterProvider)
                            {
                                _traceAsGenericSetterProvider = (IGenericSetterProvider)pVisElement;
                            }
                            else
                            {
                                // A missing setter interface is logged but setup continues;
                                // writing m_nTraceVarInfos and the trigger timestamp is then
                                // skipped.
                                _initParams.VisuMessageManager.AddError(StringsVisuElementImplementationExtensions.TraceNoIGenericSetterProvider_Error, _initParams.SourcePosition);
                            }

                            // Without plot settings from the trace lookup the block is left
                            // unconfigured, but the call-type codes are still read below.
                            if (_plPlotLib != null)
                            {
                                Initialize(visuObjectFactory, traceObjectFactory, globalContext);
                            }

                            // If this interface is missing the call-type codes stay zero, and a
                            // library-version error is stored so that the next update pushes it
                            // onto the element.
                            if (globalContext is IVisuGlobalContextTraceAccess)
                            {
                                IVisuGlobalContextTraceAccess visuGlobalContextTraceAccess = (IVisuGlobalContextTraceAccess)globalContext;
                                _sElementCallFindTimestampPositionValue = visuGlobalContextTraceAccess.GetElementCallFindTimestampPositionValue();
                                _sElementCallGetVariableNameValue = visuGlobalContextTraceAccess.GetElementCallGetVariableNameValue();
                                _sElementCallGetVariableValueValue = visuGlobalContextTraceAccess.GetElementCallGetVariableValueValue();
                            }
                            else
                            {
                                _initParams.VisuMessageManager.AddError(StringsVisuElementImplementationExtensions.TraceNoIVisuGlobalContextTraceAccess_Error, _initParams.SourcePosition);

                                if (errorHandling != null)
                                {
                                    // The text stays in _stErrMsg until an update with a good
                                    // counter clears it.
                                    _stErrMsg = StringsVisuElementImplementationExtensions.TraceLibraryVersion3320_Error;
                                    _lErrorId = errorHandling.RegisterErrorMessage(_stErrMsg);
                                    _initParams.VisuMessageManager.AddError(_stErrMsg, _initParams.SourcePosition);
                                }
                            }
                        }
                        else
                        {
                            _initParams.VisuMessageManager.AddError(StringsVisuElementImplementationExtensions.TraceNoIVisuFbFPlot_Error, _initParams.SourcePosition);
                        }
                    }
                    else
                    {
                        _initParams.VisuMessageManager.AddError(StringsVisuElementImplementationExtensions.TraceNoIGenericGetterProvider_Error, _initParams.SourcePosition);
                    }
                }
                else
                {
                    _initParams.VisuMessageManager.AddError(StringsVisuElementImplementationExtensions.TraceNoIGeneratedTraceAssemblyObjectFactory_Error, _initParams.SourcePosition);
                }
            }
            else
            {
                _initParams.VisuMessageManager.AddError(StringsVisuElementImplementationExtensions.TraceNoIVisuGeneratedAssemblyObjectFactory_Error, _initParams.SourcePosition);
            }
        }

        /// <summary>
        /// Copies the trace's plot settings into the plot block in a fixed order: general
        /// properties, then the initialized flag, then one axis system built from the first axis
        /// and its subdivisions, then one line graph per visible trace variable.
        /// </summary>
        private void Initialize(IVisuGeneratedAssemblyObjectFactory visuObjectFactory, IGeneratedTraceAssemblyObjectFactory traceObjectFactory, IGlobalContext globalContext)
        {
            _plotLib.__setBindAllAxisX(_plPlotLib.GetBindAllXAxis(), globalContext);

            _plotLib.__setSelected(true, globalContext);

            // GetColorValue parses the color name as hex; for example, a color whose Name is
            // "ff0000ff" gives 0xFF0000FF, which is 4278190335. Both fields of the color struct
            // get the same value.
            long lColor = GetColorValue(_plPlotLib.GetBackColor());
            IVisuStructColors backColor
                = visuObjectFactory.CreateIVisuStructColors(lColor, lColor, globalContext);
            _plotLib.__setBackColor(backColor, globalContext);

            long lColorOnSelect = GetColorValue(_plPlotLib.GetBackColorOnSelection());
            IVisuStructColors backColorOnSelection = visuObjectFactory.CreateIVisuStructColors(lColorOnSelect, lColorOnSelect, globalContext);
            _plotLib.__setBackColorOnSelection(backColorOnSelection, globalContext);

            _plotLib.__setVisibleEx(_plPlotLib.GetVisibleEx(), globalContext);

            _plotLib.__setAppearanceName(_plPlotLib.GetAppearanceName(), globalContext);

            // all configuration parameters should be set before set Initialized! (see lsg-code of __setInitialized.
            _plotLib.__setInitialized(true, globalContext);

            // Every axis is visited, but each pass overwrites both counts, so they end up holding
            // the values of the last axis in the array; the X count changes only when that axis
            // has X subdivisions.
            IAxisSystemInterface[] axisInterfaces = _plPlotLib.GetAxis();
            int iAxisCount = axisInterfaces.Length;

            int iXSubDivisionPointsCount = 0;
            int iYSubDivisionPointsCount = 0;

            // The subdivision lists used further down are read from axis 0, not from this loop
            // variable.
            IAxisSystemConfigClass axisConfig = null;

            for (int iAxisCounter = 0; iAxisCounter < iAxisCount; iAxisCounter++)
            {
                axisConfig = axisInterfaces[iAxisCounter].GetProperties();

                if (axisConfig.GetPsubX() != null)
                {
                    iXSubDivisionPointsCount = axisConfig.GetPsubX().Length;
                }

                iYSubDivisionPointsCount = axisConfig.GetPsubY().Length;
            }

            ISubDivisionConfigVector vSubDivVectorX
                = traceObjectFactory.CreateISubDivisionConfigVector(globalContext);
            ISubDivisionConfigVector vSubDivVectorY
                = traceObjectFactory.CreateISubDivisionConfigVector(globalContext);

            // Both vectors are cleared right after creation so that they hold only the
            // subdivisions added below.
            vSubDivVectorX.Clear(globalContext);
            vSubDivVectorY.Clear(globalContext);

            IVisu_FbSubDivisionConfig fbsubDivConfig = null;
            ISubDivisionConfigClass[] aSubdivisionList = _plPlotLib.GetAxis()[0].GetProperties().GetPsubX();

            // X-axis labels are centered horizontally and placed at the bottom; Y-axis labels (set
            // below) are right-aligned and vertically centered. Each value is looked up by enum
            // name and member name through EnumValueLookup.
            short sHorizontalAlignment = GetEnumShortValue("VisuEnumHorizontalAlignment", "HCENTER");
            short sVerticalAlignment = GetEnumShortValue("VisuEnumVerticalAlignment", "BOTTOM");

            for (int iSubXCounter = 0; iSubXCounter < iXSubDivisionPointsCount; iSubXCounter++)
            {
                // Each subdivision is converted into a function-block config with the shared
                // alignments and appended to the X vector in its original order.
                fbsubDivConfig = CreateSubDivisionConfig(aSubdivisionList[iSubXCounter], sHorizontalAlignment, sVerticalAlignment, visuObjectFactory, traceObjectFactory, globalContext);
                vSubDivVectorX.AddSubDivisionConfig(fbsubDivConfig, globalContext);
            }

            aSubdivisionList = _plPlotLib.GetAxis()[0].GetProperties().GetPsubY();

            sHorizontalAlignment = GetEnumShortValue("VisuEnumHorizontalAlignment", "RIGHT");
            sVerticalAlignment = GetEnumShortValue("VisuEnumVerticalAlignment", "VCENTER");

            for (int iSubYCounter = 0; iSubYCounter < iYSubDivisionPointsCount; iSubYCounter++)
            {
                fbsubDivConfig = CreateSubDivisionConfig(aSubdivisionList[iSubYCounter], sHorizontalAlignment, sVerticalAlignment, visuObjectFactory, traceObjectFactory, globalContext);
                vSubDivVectorY.AddSubDivisionConfig(fbsubDivConfig, globalContext);
            }

            // The same config is passed to both the constructor and EditProperties, and the
            // resulting axis is added to the plot block before any graph so that each graph can be
            // bound to it.
            IVisu_FbAxisSystemConfig axisSystemConfig = InitializeAxisSystemConfig(visuObjectFactory, traceObjectFactory, vSubDivVectorX, vSubDivVectorY, globalContext);

            IVisu_FbAxisSystem fbAxis = traceObjectFactory.CreateIVisu_FbAxisSystem(true, axisSystemConfig, globalContext);

            fbAxis.EditProperties(axisSystemConfig, globalContext);
            _plotLib.AddAxis(fbAxis, globalContext);

            // Get max count of variables 
            if (_traceAsGenericSetterProvider != null)
            {
                // Writes the total number of trace variables, visible or not, into the element's
                // m_nTraceVarInfos.
                _traceAsGenericSetterProvider.SetValueGeneric("m_nTraceVarInfos", _tr.VariableList.Count);
            }

            IGraphInterface[] aGraphInterfaceList = _plPlotLib.GetGraph();

            // Counts only visible variables and indexes the graph list, so the n-th visible
            // variable takes graph n; for variables [visible, hidden, visible], graphs 0 and 1 are
            // used. Once it reaches the number of graphs, later variables get no graph.
            int iTraceVarInfosIndex = 0;
            for (int iTracerCounter = 0; iTracerCounter < _tr.VariableList.Count; iTracerCounter++)
            {
                // Entries that are not ITraceVariable2 become null and are skipped like hidden
                // variables.
                ITraceVariable2 trVar = _tr.VariableList[iTracerCounter] as ITraceVariable2;

                // Nur die Variablen holen, die verwendet werden
                if (trVar != null && trVar.bVisible
                    && iTraceVarInfosIndex < aGraphInterfaceList.Length)
                {

                    IGraphTypeConfigClass graphTypeConfig = aGraphInterfaceList[iTraceVarInfosIndex].GetProperties();

                    // Pen width is truncated to short; the same width is used for both the plot
                    // pen and the warning pen.
                    short sLineWidth = (short)graphTypeConfig.GetPen().Width;
                    long lColorVal = GetColorValue(graphTypeConfig.GetPen().Color);

                    // The second color is 0, unlike the background colors, which repeat the same
                    // value.
                    IVisuStructColors colors = visuObjectFactory.CreateIVisuStructColors(lColorVal, 0, globalContext);

                    IVisuStructElementLook look = visuObjectFactory.CreateIVisuStructElementLook(sLineWidth, 0, lColorVal, globalContext);

                    IVisuStructElementPen plotPen = traceObjectFactory.CreateIVisuStructElementPen(sLineWidth, colors, look, globalContext);

                    // The warning pen takes its color from the maximum-warning pen and reuses the
                    // plot pen's width and look; no separate pen is built for the minimum warning.
                    long lMaxWarningColorVal = GetColorValue(graphTypeConfig.GetMaximumWarningPen().Color);

                    IVisuStructColors colorsWarning = visuObjectFactory.CreateIVisuStructColors(lMaxWarningColorVal, 0, globalContext);

                    IVisuStructElementPen warningPen = traceObjectFactory.CreateIVisuStructElementPen(sLineWidth, colorsWarning, look, globalContext);

                    // Whether warnings are active comes from the trace variable, while the
                    // threshold values come from the graph settings and are unboxed to float.
                    bool bMaxWarning = trVar.bActivateMaxWarning;
                    bool bMinWarning = trVar.bActivateMinWarning;

                    float fMaxWarning = GetFloatValue(graphTypeConfig.GetMaximumWarning());
                    float fMinWarning = GetFloatValue(graphTypeConfig.GetMinimumWarning());

                    IVisu_FbGraphTypeConfig fbGraphTypeConfig
                        = traceObjectFactory.CreateIVisu_FbGraphTypeConfig(
                            (short)graphTypeConfig.GetNType(), graphTypeConfig.GetTypeName(),
                            plotPen, (short)graphTypeConfig.GetLabeled(), bMaxWarning, bMinWarning, fMaxWarning, fMinWarning, warningPen, globalContext);

                    IVisu_FbLineGraph fbLineGraph = traceObjectFactory.CreateIVisu_FbLineGraph(globalContext);

                    // The line graph is initialized against the axis and this graph config before
                    // being added to the plot block with the same axis and config.
                    fbLineGraph.Initialize(fbAxis, fbGraphTypeConfig, _plotLib, globalContext);

                    _plotLib.AddGraph(fbAxis, fbGraphTypeConfig, fbLineGraph, globalContext);

                    // Runs once per added graph; with no visible variables or no graphs the block
                    // is never switched online.
                    _plotLib.__setOnline(true, globalContext);

                    iTraceVarInfosIndex++;
                }
            }
        }

        /// <summary>
        /// Converts one subdivision setting into a function-block config: distance becomes the
        /// position, division the division length, size the length, direction the start point. It
        /// also builds a line pen and a grid pen, each with a look of width 1 and the dash style
        /// passed twice, plus the label font and color and the given alignments.
        /// </summary>
        private IVisu_FbSubDivisionConfig CreateSubDivisionConfig(ISubDivisionConfigClass sdcc, short sHorizontalAlignment, short sVerticalAlignment, IVisuGeneratedAssemblyObjectFactory visuObjectFactory, IGeneratedTraceAssemblyObjectFactory traceObjectFactory, IGlobalContext globalContext)
        {
            float fPos = sdcc.GetDistance();
            float fLenDiv = sdcc.GetDivision();

            short sLen = (short)sdcc.GetSize();

            short sLabelAlignment = (short)sdcc.GetLabelAlignmentType();
            short sLabelType = (short)sdcc.GetTypeOfLabel();
            // Direction components are truncated to short before the point is built.
            IVisuStructPoint start = visuObjectFactory.CreateIVisuStructPoint((short)sdcc.GetDirection().X, (short)sdcc.GetDirection().Y, globalContext);

            long lPenColorVal = GetColorValue(sdcc.GetPen().Color);
            IVisuStructColors penColors = visuObjectFactory.CreateIVisuStructColors(lPenColorVal, lPenColorVal, globalContext);
            short sPenStyle = (short)sdcc.GetPen().DashStyle;
            IVisuStructElementLook penLook = visuObjectFactory.CreateIVisuStructElementLook(1, sPenStyle, sPenStyle, globalContext);
            short sPenWidth = (short)sdcc.GetPen().Width;
            IVisuStructElementPen lineGridPen = traceObjectFactory.CreateIVisuStructElementPen(sPenWidth, penColors, penLook, globalContext);

            long lPenColorValGrid = GetColorValue(sdcc.GetGridPen().Color);
            IVisuStructColors penColorsGrid = visuObjectFactory.CreateIVisuStructColors(lPenColorValGrid, lPenColorValGrid, globalContext);
            sPenStyle = (short)sdcc.GetGridPen().DashStyle;
            IVisuStructElementLook penLookGrid = visuObjectFactory.CreateIVisuStructElementLook(1, sPenStyle, sPenStyle, globalContext);
            sPenWidth = (short)sdcc.GetGridPen().Width;
            IVisuStructElementPen gridPen = traceObjectFactory.CreateIVisuStructElementPen(sPenWidth, penColorsGrid, penLookGrid, globalContext);

            IVisuStructTextProperties linePropertyText = visuObjectFactory.CreateIVisuStructTextProperties(sHorizontalAlignment, sVerticalAlignment, globalContext);

            short sSizeValue = (short)sdcc.GetLabelFont().Size;
            // Maps the font's style flags to text flags; size is truncated to short and the label
            // color is used for both the font and the font colors.
            long lFontFlags = GetFontFlags(sdcc.GetLabelFont());
            long lFontColorVal = GetColorValue(sdcc.GetLabelColor().Color);

            IVisuStructFont fontStruct = visuObjectFactory.CreateIVisuStructFont(sSizeValue, lFontFlags, lFontColorVal, globalContext);
            IVisuStructColors fontColors = visuObjectFactory.CreateIVisuStructColors(lFontColorVal, lFontColorVal, globalContext);

            IVisu_FbSubDivisionConfig subDivConfig
                = traceObjectFactory.CreateIVisu_FbSubDivisionConfig(
                    start, lineGridPen, sLen, fLenDiv, fPos, sLabelAlignment, sLabelType,
                    fontStruct, fontColors, linePropertyText, sdcc.GetGrid(), gridPen, globalContext);

            // The font family name is set on the config after it is created, not passed to the
            // factory.
            subDivConfig.SetLabelFontName(sdcc.GetLabelFont().FontFamily.Name, globalContext);

            return subDivConfig;
        }

        /// <summary>
        /// Builds the axis-system config from axis 0: a single-string X description vector, a
        /// bottom vector holding one empty string, both fonts at size 8 with no flags and color 0,
        /// the axis line look from the axis pen color, and the X/Y limit vectors.
        /// </summary>
        private IVisu_FbAxisSystemConfig InitializeAxisSystemConfig(IVisuGeneratedAssemblyObjectFactory visuObjectFactory, IGeneratedTraceAssemblyObjectFactory traceObjectFactory, ISubDivisionConfigVector vSubDivVectorX, ISubDivisionConfigVector vSubDivVectorY, IGlobalContext globalContext)
        {
            IAxisSystemConfigClass axisConfig = _plPlotLib.GetAxis()[0].GetProperties();

            IStringVector descVector = traceObjectFactory.CreateIStringVector(globalContext);
            descVector.Clear(globalContext);
            descVector.AddString(axisConfig.GetDescriptionXText(), globalContext);
            IVisuStructFont fontDescVectorX = visuObjectFactory.CreateIVisuStructFont(8, 0, 0, globalContext);

            IStringVector bottomVector = traceObjectFactory.CreateIStringVector(globalContext);
            bottomVector.Clear(globalContext);
            bottomVector.AddString(String.Empty, globalContext);
            IVisuStructFont fontDescVectorY = visuObjectFactory.CreateIVisuStructFont(8, 0, 0, globalContext);

            long lColor = GetColorValue(axisConfig.GetPen().Color);
            // Here the axis pen color fills the second and third look arguments, whereas
            // CreateSubDivisionConfig passes the dash style in those places.
            IVisuStructElementLook lineLook = visuObjectFactory.CreateIVisuStructElementLook(1, lColor, lColor, globalContext);

            IVisuStructPoint startDirection = visuObjectFactory.CreateIVisuStructPoint((short)axisConfig.GetDirection().X, (short)axisConfig.GetDirection().Y, globalContext);
            IVisuStructPoint position = visuObjectFactory.CreateIVisuStructPoint((short)axisConfig.GetPosition().X, (short)axisConfig.GetPosition().Y, globalContext);

            // Min/max Achse X
            float fMinX = GetFloatValue(((object[])axisConfig.GetXFrontiers())[0]);
            float fMaxX = GetFloatValue(((object[])axisConfig.GetXFrontiers())[1]);

            // Min/max Achse y
            float fMaxY = GetFloatValue(((object[])axisConfig.GetYFrontiers())[1]);
            float fMinY = GetFloatValue(((object[])axisConfig.GetYFrontiers())[0]);

            IRealVector vectorXFrontiers = traceObjectFactory.CreateIRealVector(globalContext); ;
            IRealVector vectorYFrontiers = traceObjectFactory.CreateIRealVector(globalContext); ;

            vectorXFrontiers.Clear(globalContext);
            vectorYFrontiers.Clear(globalContext);

            // The minimum is appended at index 0, then the maximum is written to index 1 with
            // SetReal.
            vectorXFrontiers.AddReal(fMinX, globalContext);
            vectorXFrontiers.SetReal(1, fMaxX, globalContext);

            vectorYFrontiers.AddReal(fMinY, globalContext);
            vectorYFrontiers.SetReal(1, fMaxY, globalContext);

            // Enum-like settings from the axis are cast to short for the function-block config.
            short sPaintArrow = (short)axisConfig.GetPaintArrow();
            short sArrowSize = (short)axisConfig.GetArrowSize();
            short sXLabelAlignment = (short)axisConfig.GetDescriptionXStyle();
            short sYLabelAlignment = (short)axisConfig.GetDescriptionYStyle();
            short sForceFrontiers = (short)axisConfig.GetForceFrontiers();

            IVisu_FbAxisSystemConfig axisSystemConfig
                = traceObjectFactory.CreateIVisu_FbAxisSystemConfig(
                    vectorXFrontiers, vectorYFrontiers, position, startDirection, vSubDivVectorX, vSubDivVectorY, sForceFrontiers, lineLook,
                    sPaintArrow, sArrowSize, descVector, bottomVector, sXLabelAlignment, sYLabelAlignment,
                    fontDescVectorX, fontDescVectorY, globalContext);

            return axisSystemConfig;
        }

        /// <summary>
        /// Allocates the paint vectors only when the factory implements
        /// IGeneratedTraceAssemblyObjectFactory2; otherwise they stay null. The y array is sized by
        /// the total variable count, not the visible count, so Update can index it with the same
        /// index as _tr.VariableList.
        /// </summary>
        private void CreatePaintDataObjects(IVisualElementIEC pVisElement, IGlobalContext globalContext)
        {
            IGeneratedTraceAssemblyObjectFactory2 factoryTemp = _initParams.AssemblyObjectFactory as IGeneratedTraceAssemblyObjectFactory2;

            if (factoryTemp != null)
            {
                int iNumPaintPoints = _tr.VariableList.Count;

                _paintXData = factoryTemp.CreateIRealVector2Dim(globalContext);
                // x-Werte sind nur einmal vorhanden
                _paintXData.AddRealVector(factoryTemp.CreateIRealVector(globalContext), globalContext);

                _paintYData = new IRealVector2Dim[iNumPaintPoints];

                for (int iTraceVarIndex = 0; iTraceVarIndex < iNumPaintPoints; iTraceVarIndex++)
                {
                    _paintYData[iTraceVarIndex] = factoryTemp.CreateIRealVector2Dim(globalContext);
                    _paintYData[iTraceVarIndex].AddRealVector(factoryTemp.CreateIRealVector(globalContext), globalContext);
                }
            }
        }

        private long GetColorValue(System.Drawing.Color color)
        {
            // Parses Color.Name as a hex number; for example, "ff00ff00" gives 0xFF00FF00, which
            // is 4278255360.
            return long.Parse(color.Name, System.Globalization.NumberStyles.HexNumber);
        }

        /// <summary>
        /// ORs together one text-flag bit for each style set on the font; a bold italic font gives
        /// eBOLD | eITALIC, and a plain font gives 0.
        /// </summary>
        private long GetFontFlags(System.Drawing.Font font)
        {
            long lFlags = 0;
            if (font.Italic)
            {
                lFlags |= (long)VisuEnumTextFlags.eITALIC;
            }
            if (font.Bold)
            {
                lFlags |= (long)VisuEnumTextFlags.eBOLD;
            }
            if (font.Underline)
            {
                lFlags |= (long)VisuEnumTextFlags.eUNDERLINE;
            }
            if (font.Strikeout)
            {
                lFlags |= (long)VisuEnumTextFlags.eSTRIKEOUT;
            }

            return lFlags;
        }

        /// <summary>
        /// Runs once per update call. When the counter is good it unrolls the trace ring buffer
        /// starting at the counter value, writes timestamps into the x row and each variable's
        /// values into its y row, passes every row to FillData, and writes the trigger timestamp
        /// back to the element. When the counter is not good it may set the too-many-variables
        /// error instead.
        /// </summary>
        private bool Update(IGlobalContext globalContext)
        {
            _iCountUpdates++;
            bool bOk = false;
            if (_plotLib2 != null && _traceMonitoringVariables.IsCounterGood(globalContext))
            {
                // Clearing here means an error from init is pushed only until the first update
                // with a good counter.
                _stErrMsg = string.Empty;
                _lErrorId = 0;

                bOk = true;
                int iTraceVarNum = _tr.VariableList.Count;

                // The record is cast directly to ITraceMgrPacket for its buffer size; with zero
                // entries both copy loops are empty and the modulo is never evaluated.
                int lBufferSize = (int)((ITraceMgrPacket)_tr).uiBufferEntries;
                int lCounterValue = _traceMonitoringVariables.GetCounterValue(globalContext);

                int lCounterBegin = lCounterValue;

                float fValue = 0;

                // One full buffer is copied, starting at the counter. For example, with size 5 and
                // counter 3, iCountUpdate runs 3 to 7, I_Aktuell 0 to 4 and Z_Link 3, 4, 0, 1, 2.
                int lIndex = lCounterBegin + lBufferSize;

                if (_traceMonitoringVariables.IsTimestampGood(globalContext))
                {
                    for (int iCountUpdate = lCounterBegin; iCountUpdate < lIndex; iCountUpdate++)
                    {
                        int I_Aktuell = iCountUpdate - lCounterBegin;
                        int Z_Link = iCountUpdate % lBufferSize;

                        fValue = _traceMonitoringVariables.GetTimestampValue(Z_Link, globalContext);
                        _paintXData.SetReal(0, I_Aktuell, fValue, globalContext);
                    }
                }
                else
                {
                    // Returns before any y data or trigger timestamp is written; the error text
                    // stays cleared.
                    return false;
                }

                for (int iTraceVarIndex = 0; iTraceVarIndex < iTraceVarNum; iTraceVarIndex++)
                {
                    // One bad variable returns false at once; rows already passed to FillData for
                    // earlier variables are kept.
                    if (_traceMonitoringVariables.IsVariableGood(iTraceVarIndex, globalContext))
                    {
                        for (int iCountUpdate = lCounterBegin; iCountUpdate < lIndex; iCountUpdate++)
                        {
                            int I_Aktuell = iCountUpdate - lCounterBegin;
                            int Z_Link = iCountUpdate % lBufferSize;

                            fValue = _traceMonitoringVariables.GetVariableValue(iTraceVarIndex, Z_Link, globalContext);

                            _paintYData[iTraceVarIndex].SetReal(0, I_Aktuell, fValue, globalContext);
                        }

                        // Each variable is filled with the shared x row and its own y row, using
                        // the trace variable index as the graph index.
                        _plotLib2.FillData(iTraceVarIndex, _paintXData, _paintYData[iTraceVarIndex], globalContext);
                    }
                    else
                    {
                        return false;
                    }
                }

                // The trigger timestamp is written only when the setter exists and the trigger
                // value is good; otherwise the result is false even though all data was already
                // filled.
                if ((_traceAsGenericSetterProvider != null)
                    && _traceMonitoringVariables.IsTriggerTimestampGood(globalContext))
                {
                    long dwTriggerTimeStamp = _traceMonitoringVariables.GetTriggerTimestampValue(globalContext);
                    _traceAsGenericSetterProvider.SetValueGeneric("m_dwTriggerTimeStamp", dwTriggerTimeStamp);
                }
                else
                {
                    bOk = false;
                }
            }
            else
            {
                if (_initParams.VisualizationData != null)
                {
                    // The counter's reference state decides whether a failure is reported; other
                    // states leave the error text unchanged.
                    VarRefState state = _traceMonitoringVariables.GetCounterState(globalContext);
                    if (VarRefState.Error == state
                        || VarRefState.Disconnected == state)
                    {
                        IElementErrorHandling eh = _initParams.VisualizationData.ErrorHandling;
                        // The 21st update is the first that can set this message, so short
                        // start-up gaps do not produce it.
                        if (20 < _iCountUpdates)
                        {
                            _stErrMsg = StringsVisuElementImplementationExtensions.ProbablyTooManyVariables_Error;
                            _lErrorId = eh.RegisterErrorMessage(_stErrMsg);
                        }
                    }
                }
            }

            return bOk;
        }

        private void AddInterfaceError(string stVariable, string stExpectedInterface)
        {
            // Formats the variable name and the expected interface name into the message and logs
            // it at the element's source position.
            string stMsg = string.Format(StringsVisuElementImplementationExtensions.NoExpectedInterface_Error, stVariable, stExpectedInterface);
            _initParams.VisuMessageManager.AddError(stMsg, _initParams.SourcePosition);
        }

        /// <summary>
        /// Reads the variable name through a direct cast to ITraceMgrVariable; an index at or past
        /// the count gives an empty string and bOk false.
        /// </summary>
        private string GetVariableName(int iVariableIndex, out bool bOk)
        {
            bOk = true;
            string stRet = string.Empty;
            if (iVariableIndex < _tr.VariableList.Count)
            {
                stRet = ((ITraceMgrVariable)_tr.VariableList[iVariableIndex]).stVariableName;
            }
            else
            {
                bOk = false;
            }
            return stRet;
        }

        private short GetShortValue(IGenericGetterProvider genericGetterProvider, string stKey)
        {
            // Unboxing cast: the stored value must be a boxed short, otherwise
            // InvalidCastException is thrown.
            return (short)genericGetterProvider.GetValueGeneric(stKey);
        }

        private long GetLongValue(IGenericGetterProvider genericGetterProvider, string stKey)
        {
            // Same strict unboxing as GetShortValue, here for a boxed long.
            return (long)genericGetterProvider.GetValueGeneric(stKey);
        }

        private short GetEnumShortValue(string stEnumName, string stEnumValue)
        {
            // Looks up the numeric value of an enum member by enum name and member name, then
            // casts it to short.
            return (short)_initParams.EnumValueLookup.GetEnumValue(stEnumName, stEnumValue);
        }

        private float GetFloatValue(object value)
        {
            // Unboxes directly, so a boxed double or int throws InvalidCastException rather than
            // being converted.
            return (float)value;
        }

        private int ConvertToInt32(object value)
        {
            // Convert.ToInt32 accepts any convertible type, returns 0 for null and rounds
            // fractional values to the nearest integer.
            return Convert.ToInt32(value);
        }
    }

}
