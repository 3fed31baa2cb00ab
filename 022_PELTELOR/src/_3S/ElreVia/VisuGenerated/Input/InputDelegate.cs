/*
 * Routes input events for a generated visualisation to the input actions and complex inputs
 * configured on the visual element that an element number identifies. The constructor does three
 * things. It numbers all elements depth-first, so nested elements come before their parent. It
 * maps each element to its IEC counterpart. It either builds the element's complex input objects
 * from collected assignments, or marks the element as tooltip-only when it has neither complex
 * inputs nor input events. Every Execute* method runs the same sequence: DetermineInputActions
 * finds the element and the actions of the event whose method name matches, ExecuteEvent runs the
 * integrated actions after resolving their variables, then the complex inputs are preprocessed and
 * executed under an "On…" name. The EventHandlingElement, ConfigurationContainingElement,
 * VariablePreprocessor and CurrentClientData setters store state that every later event call uses.
 */
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.OnlineExpressionInterpreter;
using PELTELOR.ElreVia.VisuGenerated;
using PELTELOR.ElreVia.VisuGenerated.Assignments;
using PELTELOR.ElreVia.VisuGenerated.Visualisation;
using PELTELOR.ElreVia.VisuGenerated.Online;
using PELTELOR.ElreVia.ConvertedIECCode;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;


namespace PELTELOR.ElreVia.VisuGenerated.Input
{
    /// <summary>
    /// Holds no per-event state of its own beyond the shared arguments object, so the setters must
    /// be called before the events they are meant to affect.
    /// </summary>
    internal sealed class InputDelegate : IInputDelegate, IInputDelegateInitialized
    {
        private IVisuMessageManager                                                  _messageManager;
        /// <summary>
        /// Element numbers assigned in post-order by FillMappingHashtable, starting at 0 for each
        /// constructed delegate; these are the diElemNr values the Execute methods and
        /// GetElementInfo look up.
        /// </summary>
        private Dictionary<int, IVisualElem>                                         _mapElemNrToVisualElem;
        /// <summary>
        /// Created only when the constructor receives a non-null allVisualElements array; otherwise
        /// it stays null and every lookup checks for that. For a repeated element the first IEC
        /// counterpart is kept.
        /// </summary>
        private Dictionary<IVisualElem, IVisualElementIEC>                           _mapVisualElemToVisualElementIEC;
        /// <summary>
        /// Same lifetime as the IEC map; an element appears here only if it has at least one
        /// complex input, and the array keeps the order of its configured complex inputs.
        /// </summary>
        private Dictionary<IVisualElem, IComplexInputGenericAccess[]>                _mapVisualElemToComplexInputs;
        /// <summary>
        /// Used as a set: only the keys matter and every value is null. An element lands here when
        /// it has no complex inputs and no input events, and GetElementInfo reports it as
        /// tooltip-only.
        /// </summary>
        private Dictionary<IVisualElem, Object>                                      _dictTooltipOnlyElements = new Dictionary<IVisualElem, Object>();
        /// <summary>
        /// A single arguments object reused for every action; ExecuteEvent overwrites its
        /// VisualElementIEC and VisualElem before each event, and CurrentClientData replaces its
        /// client data, so values persist between calls until overwritten.
        /// </summary>
        private IntegratedVisuInputActionExecuteArguments                            _integratedVisuInputActionExecuteArguments;
        private IInputVariables2                                                     _inputVariables;
        private IGlobalContext                                                       _globalContext;
        /// <summary>
        /// When non-null, this IEC element is used for every event in place of the per-element
        /// lookup, and it is also passed to the variable preprocessor.
        /// </summary>
        private IVisualElementIEC                                                    _eventHandlingElement;
        /// <summary>
        /// When non-null, every event is attributed to this element and the diElemNr passed to the
        /// Execute methods is ignored for action and complex-input lookup.
        /// </summary>
        private IVisualElem                                                          _configurationContainingElement;
        /// <summary>
        /// May remain null; complex-input preprocessing is then skipped, while actions still
        /// receive the null value.
        /// </summary>
        private IVariablePreprocessor                                                _variablePreprocessor;
        /// <summary>
        /// Taken with an as-cast, so it is null when the IEC visualisation lacks this interface;
        /// DetermineOnlineVarRefs uses it to resolve parameters in variable expressions.
        /// </summary>
        private IVisualisationIECParameterAccess3                                    _visualisationIECParameterAccess3;
        private PELTELOR.ElreVia.VisuGenerated.Online.OnlineManager                       _onlineManager;
        private IVisualObjectSearchAlgorithms2                                       _searchPathAlgorithms;
        private VisualisationFactoryCreateArguments                                  _createArguments;
        private IVisualisationFactory                                                _visualisationFactory;


        internal InputDelegate(VisualisationFactoryCreateArguments createArguments, 
                           IVisualElemList visualElemList, 
                           IVisualisationElement[] allVisualElements,
                           IVisualisationIEC visualisationIEC,
                           IInputVariables inputVariables, 
                           ITypeNodeCollector2 typeNodeCollector,
                           IVisualisationFactory visualisationFactory)
        {
            _createArguments = createArguments;
            _globalContext   = createArguments.GlobalContext;
            _mapElemNrToVisualElem = new Dictionary<int, IVisualElem>();
            _integratedVisuInputActionExecuteArguments = new IntegratedVisuInputActionExecuteArguments(createArguments, visualisationIEC);
            _visualisationIECParameterAccess3 = visualisationIEC as IVisualisationIECParameterAccess3;
            // Direct cast, so construction throws InvalidCastException if the arguments carry a
            // different online manager implementation.
            _onlineManager   = (PELTELOR.ElreVia.VisuGenerated.Online.OnlineManager)createArguments.VisuOnlineManager;
            _messageManager  = createArguments.VisuMessageManager;
            _visualisationFactory = visualisationFactory;
            _createArguments = createArguments;
            // Direct cast of the visualization data; the search algorithms are read once here and
            // kept for the delegate's lifetime.
            _searchPathAlgorithms = ((VisualizationData)createArguments.VisualizationInstance.VisualizationData).SearchPathAlgorithms;

            // With a null list the element-number map stays empty, so lookups by number find
            // nothing unless ConfigurationContainingElement is set.
            if (null != visualElemList)
            {
                FillMappingHashtable(visualElemList);
            }

            // Each entry of allVisualElements contributes its IEC mapping and, exclusively, either
            // its complex inputs or possibly a tooltip-only mark.
            if (null != allVisualElements)
            {
                _mapVisualElemToVisualElementIEC = new Dictionary<IVisualElem, IVisualElementIEC>();
                _mapVisualElemToComplexInputs    = new Dictionary<IVisualElem, IComplexInputGenericAccess[]>();

                IComplexInput[]           complexInputs = null;
                IComplexInputGenericAccess[] vievcs     = null;
                IAssignment[]                assignments;
                for (int i = 0; i < allVisualElements.Length; i++)
                {
                    // The same visual element can occur more than once; only its first IEC
                    // counterpart is recorded, because Dictionary.Add would throw on a duplicate
                    // key.
                    if (!_mapVisualElemToVisualElementIEC.ContainsKey(allVisualElements[i].VisualElem))
                    {
                        _mapVisualElemToVisualElementIEC.Add(allVisualElements[i].VisualElem, allVisualElements[i].VisualElementIEC);
                    }

                    // Complex inputs take precedence: an element that has any is never considered
                    // for the tooltip-only set, whatever its input events.
                    complexInputs = allVisualElements[i].InputConfiguration.ComplexInputs;
                    if (null != complexInputs && complexInputs.Length > 0)
                    {
                        vievcs = new IComplexInputGenericAccess[complexInputs.Length];
                        for (int j = 0; j < complexInputs.Length; j++)
                        {
                            // One generic access object per configured complex input, created by
                            // its implementation name, at the same index as its configuration.
                            vievcs[j] = createArguments.VisuAssemblyObjectFactory.CreateComplexInput(complexInputs[j].ImplementationName, _globalContext);
                            // Assignments are collected from the complex input's description tree
                            // relative to the element's top-level position, converted to a
                            // Hashtable and pushed into the new instance before it is stored.
                            assignments = typeNodeCollector.CollectAssignments(complexInputs[j].DescriptionTree, allVisualElements[i].TopLevelPosition);                                
                            vievcs[j].SetValuesGeneric((Hashtable)AssignmentTools.Instance.GetAssignments(assignments));                            
                        }

                        // For a repeated element the instances built for the later occurrence are
                        // created and initialised but not stored; the first occurrence's array
                        // stays.
                        if (!_mapVisualElemToComplexInputs.ContainsKey(allVisualElements[i].VisualElem))
                        {
                            _mapVisualElemToComplexInputs.Add(allVisualElements[i].VisualElem, vievcs);
                        }
                    }
                    else
                    {
                        // Reached only when there are no complex inputs; an element with input
                        // events but no complex inputs is left out of every complex-input and
                        // tooltip structure.
                        IInputEvent[] inputEvents = allVisualElements[i].InputConfiguration.InputEvents;
                        if (null == inputEvents || inputEvents.Length == 0)
                        {
                            if (!_dictTooltipOnlyElements.ContainsKey(allVisualElements[i].VisualElem))
                            {
                                _dictTooltipOnlyElements.Add(allVisualElements[i].VisualElem, null);
                            }
                        }
                    }
                }
            }

            // Direct cast: an input variables object that does not implement IInputVariables2
            // makes construction throw.
            _inputVariables = (IInputVariables2)inputVariables;
        }

        #region IInputDelegate Members

        #region EventHandling

        /// <summary>
        /// Setting this changes the client data that every following ExecuteEvent call passes to
        /// its actions through the shared arguments object.
        /// </summary>
        internal IVisuStructClientData CurrentClientData
        {
            set 
            {
                _integratedVisuInputActionExecuteArguments.ClientData = value;
            }
        }

        /// <summary>
        /// The setter casts directly, so assigning an object without IInputVariables2 throws
        /// InvalidCastException; the getter returns the same object.
        /// </summary>
        public IInputVariables InputVariables
        {
            get
            {
                return _inputVariables;
            }
            set
            {
                _inputVariables = (IInputVariables2)value;
            }
        }

        /// <summary>
        /// The counter is passed by reference through the whole recursion, so numbers are unique
        /// and consecutive across all top-level elements and their nested elements.
        /// </summary>
        private void FillMappingHashtable(IVisualElemList visualElemList)
        {
            int iElemNr = 0;
            for (int i = 0; i < visualElemList.Count; i++)
            {
                AddElementRecursively(visualElemList[i], ref iElemNr);
            }
        }

        /// <summary>
        /// Mutually recursive with AddElementRecursively; keeps the shared counter so siblings and
        /// their subtrees are numbered in array order.
        /// </summary>
        private void AddElementsRecursively(IVisualElem[] elems, ref int iElemNr)
        {
            Debug.Assert(null != elems);
            foreach (IVisualElem elem in elems)
            {
                AddElementRecursively(elem, ref iElemNr);
            }
        }

        /// <summary>
        /// Numbers in post-order: all nested elements first, then the element itself. Example: a
        /// list [A with nested B and C, then D] gives B=0, C=1, A=2, D=3. Elements not implementing
        /// IVisualElem5 are treated as having no nested elements. Since the counter only grows, Add
        /// never meets a duplicate key.
        /// </summary>
        private void AddElementRecursively(IVisualElem baseElem, ref int iElemNr)
        {
            IVisualElem5 elem = baseElem as IVisualElem5;
            IVisualElem[] nestedElems = null;
            if (null != elem)
            {
                nestedElems = elem.NestedElements;
            }
            if (null != nestedElems)
            {
                AddElementsRecursively(nestedElems, ref iElemNr);
            }
            _mapElemNrToVisualElem.Add(iElemNr, baseElem);
            iElemNr++;
        }

        /// <summary>
        /// Produces the element, the actions of the first input event whose method name matches
        /// stMethodName, and the element's complex inputs. Any of the three can come back null: an
        /// unknown number gives all nulls, and an element without a matching event can still return
        /// complex inputs.
        /// </summary>
        private void DetermineInputActions(int diElemNr, 
                                               string stMethodName, 
                                               out IVisualElem visualElem, 
                                               out IInputAction[] inputActions,
                                               out IComplexInputGenericAccess[] complexInputs)
        {
            visualElem = null;
            inputActions = null;
            complexInputs = null;

            // A configured containing element overrides the number lookup entirely, so diElemNr is
            // not consulted in that case.
            if (null != _configurationContainingElement)
            {
                visualElem = _configurationContainingElement;
            }
            else if (_mapElemNrToVisualElem.ContainsKey(diElemNr))
            {
                visualElem = _mapElemNrToVisualElem[diElemNr];
            }

            if (null != visualElem)
            {
                IInputEvent[] inputEvents;
                // IVisualElem8 elements supply their input events directly; other elements take
                // them from their input configuration.
                if (visualElem is IVisualElem8)
                {
                    inputEvents = ((IVisualElem8)visualElem).InputEvents;
                }
                else
                {
                    inputEvents = visualElem.InputConfiguration.InputEvents;
                }
                // A null inputEvents means the element has no input events.
                if (null != inputEvents && inputEvents.Length > 0)
                {
                    bool bFound = false;
                    int i = 0;
                    // Linear search that stops at the first case-insensitive match, e.g. an event
                    // named "executemouseup" matches the call from ExecuteMouseUp; later events
                    // with the same name are ignored.
                    while (!bFound && i < inputEvents.Length)
                    {
                        if (Utilities.EqualsIgnoreCase(inputEvents[i].MethodName, stMethodName))
                        {
                            bFound = true;
                            inputActions = inputEvents[i].Actions;
                        }
                        else
                        {
                            i++;
                        }
                    }
                }

                
                // Complex inputs are looked up independently of the event search, so they run even
                // when no input event matches.
                if (null != _mapVisualElemToComplexInputs && _mapVisualElemToComplexInputs.ContainsKey(visualElem))
                {
                    complexInputs = _mapVisualElemToComplexInputs[visualElem];
                }
            
            }
        }

        /// <summary>
        /// Runs nothing unless there is at least one action and an IEC element can be determined
        /// for the shared arguments.
        /// </summary>
        private void ExecuteEvent(IInputAction[] inputActions, IVisualElem visualElem)
        {
            if (null != inputActions && inputActions.Length > 0)
            {
                // Cleared first so an IEC element from a previous event cannot leak into this one
                // when neither source below supplies one.
                _integratedVisuInputActionExecuteArguments.VisualElementIEC = null;
                if (null != _eventHandlingElement)
                {
                    _integratedVisuInputActionExecuteArguments.VisualElementIEC = _eventHandlingElement;
                }
                else if (null != _mapVisualElemToVisualElementIEC && _mapVisualElemToVisualElementIEC.ContainsKey(visualElem))
                {
                    _integratedVisuInputActionExecuteArguments.VisualElementIEC = _mapVisualElemToVisualElementIEC[visualElem];
                }

                // Mirrors the override in DetermineInputActions, so actions see the containing
                // element whenever one is configured.
                if (null == _configurationContainingElement)
                {
                    _integratedVisuInputActionExecuteArguments.VisualElem = visualElem;
                }
                else
                {
                    _integratedVisuInputActionExecuteArguments.VisualElem = _configurationContainingElement;
                }

                // Without an IEC element no action executes, even when actions were found.
                if (null != _integratedVisuInputActionExecuteArguments.VisualElementIEC)
                {
                    IIntegratedVisuInputAction current = null;
                    IInputVariable[] inputVariables;
                    bool ok = true;
                    for (int i = 0; i < inputActions.Length; i++)
                    {
                        // Actions that are not integrated visu input actions are skipped silently.
                        if (inputActions[i] is IIntegratedVisuInputAction)
                        {
                            current = (IIntegratedVisuInputAction)inputActions[i];
                            // Each action's variables are resolved separately; an action whose
                            // variables fail is not executed and an error is reported, but the
                            // remaining actions are still attempted.
                            inputVariables = DetermineOnlineVarRefs(current, visualElem, out ok);
                            if (ok)
                            {                                
                                try
                                {
                                    // All integrated actions share the same arguments object,
                                    // preprocessor and online manager in array order.
                                    current.Execute(_integratedVisuInputActionExecuteArguments, 
                                                    inputVariables, 
                                                    _variablePreprocessor, 
                                                    _onlineManager);                                    
                                }
                                catch (IntegratedVisuInputActionException e)
                                {
                                    _messageManager.AddError(e.ErrorMessage, 0);                                    
                                }
                                catch (Exception e)
                                {
                                    string stMessage = String.Format(StringsVisuGenerated.InputActionException_Pattern_Error, current.ToString(), e.Message);
                                    _messageManager.AddError(stMessage, 0);
                                }
                            }
                            else
                            {
                                _messageManager.AddError(StringsVisuGenerated.InvalidInputActionVariable_Error, 0);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies the same element and IEC overrides as ExecuteEvent, then passes extra context to
        /// every complex input in a Hashtable keyed by lowercase names.
        /// </summary>
        private void ExecuteComplexInputs(string stCalledFrom, 
                                          IComplexInputGenericAccess[] complexInputs, 
                                          IVisualElem visualElem, 
                                          IVisuStructClientData pClientData,
                                          IVisuStructPoint ptMouse)
        {
            // Overrides the element passed in even when DetermineInputActions already chose it, so
            // a direct call still respects the containing element.
            if (null != _configurationContainingElement)
            {
                visualElem = _configurationContainingElement;
            }

            IVisualElementIEC veiec = null;

            if (null != _eventHandlingElement)
            {
                veiec = _eventHandlingElement;
            }
            else if (null != visualElem && null != _mapVisualElemToVisualElementIEC && _mapVisualElemToVisualElementIEC.ContainsKey(visualElem))
            {
                veiec = _mapVisualElemToVisualElementIEC[visualElem];
            }

            // Nothing is executed unless complex inputs, an element and an IEC element are all
            // present.
            if (null != complexInputs &&
                null != visualElem &&
                null != veiec)
            {
                // "iveowning" is always present; "pclientdata" and "ptmouse" are added only when
                // given, so events without a mouse position, such as mouse enter, omit that key.
                Hashtable additionalArgs = new Hashtable();

                additionalArgs.Add("iveowning", veiec);
                if (null != pClientData)
                {
                    additionalArgs.Add("pclientdata", pClientData);
                }
                if (null != ptMouse)
                {
                    additionalArgs.Add("ptmouse", ptMouse);
                }

                // Every complex input receives the same name, the same argument table and the
                // global context, in configuration order.
                for (int i = 0; i < complexInputs.Length; i++)
                {
                    complexInputs[i].ExecuteGeneric(stCalledFrom, additionalArgs, _globalContext);
                }
            }
        }

        /// <summary>
        /// Returns the action's variables with their online references filled in, and reports
        /// through bOk whether all of them are usable. A variable counts as valid only if the input
        /// variables contain it and exactly one of OnlineVarRef or OnlineExpression is set, with
        /// that one in state OK. A single invalid variable sets bOk to false, yet the loop
        /// continues and still fills the rest.
        /// </summary>
        private IInputVariable[] DetermineOnlineVarRefs(IIntegratedVisuInputAction integratedVisuInputAction,
                                                        IVisualElem visualElem,
                                                        out bool bOk)
        {
            bOk = true;
            IInputVariable[] inputVariables;

            // Actions implementing IIntegratedVisuInputAction2 receive the project handle and
            // visual object in addition to the element, preprocessor and online application.
            IIntegratedVisuInputAction2 visuInput2 = integratedVisuInputAction as IIntegratedVisuInputAction2;
            if (null != visuInput2)
            {
                inputVariables = visuInput2.GetVariables(visualElem, _variablePreprocessor, _createArguments.VisuContainingProjectHandle, _createArguments.VisualObject, _createArguments.OnlineApplication);
            }
            else
            {
                inputVariables = integratedVisuInputAction.GetVariables(visualElem, _variablePreprocessor, _createArguments.OnlineApplication);
            }
            // An action with no variables keeps bOk true and runs with a null or empty array.
            if (null != inputVariables && inputVariables.Length > 0)
            {
                VisualizationData visualizationData = ((VisualizationData)_createArguments.VisualizationInstance.VisualizationData);
                IOnlineVarRefCreateArgumentsFactory onlineVarRefCreateArgumentsFactory = visualizationData.GetOnlineVarRefCreateArgumentsFactory();
                string stVariableName;
                IOnlineVarRefCreateArguments expression;
                for (int i = 0; i < inputVariables.Length; i++)
                {
                    // The current-client placeholder in the name is replaced before the create
                    // arguments are built, so lookups use the client-specific name.
                    stVariableName = visualizationData.ReplaceCurrentClientID(inputVariables[i].Name);

                    expression = onlineVarRefCreateArgumentsFactory.CreateInstance(stVariableName);
                    
                    // Parameters are resolved before the lookup so the key matches how the input
                    // variables were registered.
                    expression = _visualisationIECParameterAccess3.ResolveParameters(expression);

                    if (_inputVariables.ContainsVariable(expression))
                    {
                        inputVariables[i].OnlineVarRef = _inputVariables.GetOnlineVarRef(expression);
                        inputVariables[i].OnlineExpression = _inputVariables.GetOnlineExpression(expression);

                        // Both null and both set are rejected; exactly one of the two must be
                        // present.
                        if (inputVariables[i].OnlineVarRef == null && inputVariables[i].OnlineExpression == null)
                        {
                            bOk = false;
                        }
                        else if (inputVariables[i].OnlineVarRef != null && inputVariables[i].OnlineExpression != null)
                        {
                            bOk = false;
                        }
                        else if (inputVariables[i].OnlineVarRef != null && inputVariables[i].OnlineVarRef.State != VarRefState.OK)
                        {
                            bOk = false;
                        }
                        else if (inputVariables[i].OnlineExpression != null && inputVariables[i].OnlineExpression.State != VarRefState.OK)
                        {
                            bOk = false;
                        }
                    }
                    else
                    {
                        bOk = false;
                    }
                }
            }

            return inputVariables;
        }


        /// <summary>
        /// Actions run before complex inputs, and the preprocessor runs just before the complex
        /// inputs. The same four steps, with their own event and "On…" names, make up every Execute
        /// method that follows.
        /// </summary>
        public void ExecuteMouseUp(IVisuStructClientData pClientData, IVisuStructPoint ptMouse, int diElemNr)
        {
            IVisualElem visualElem = null;
            IInputAction[] inputActions = null;
            IComplexInputGenericAccess[] complexInputs = null;

            DetermineInputActions(diElemNr, @"ExecuteMouseUp", out visualElem, out inputActions, out complexInputs);            

            ExecuteEvent(inputActions, visualElem);

            PreprocessComplexInputVariables(complexInputs);
            ExecuteComplexInputs(@"OnMouseUp", complexInputs, visualElem, pClientData, ptMouse);
        }

        public void ExecuteMouseDblClick(IVisuStructClientData pClientData, IVisuStructPoint ptMouse, int diElemNr)
        {
            IVisualElem visualElem = null;
            IInputAction[] inputActions = null;
            IComplexInputGenericAccess[] complexInputs = null;

            DetermineInputActions(diElemNr, @"ExecuteMouseDblClick", out visualElem, out inputActions, out complexInputs);

            ExecuteEvent(inputActions, visualElem);

            PreprocessComplexInputVariables(complexInputs);
            ExecuteComplexInputs(@"OnMouseDblClick", complexInputs, visualElem, pClientData, ptMouse);
        }

        /// <summary>
        /// Complex inputs get neither client data nor a mouse point, so their argument table holds
        /// only "iveowning".
        /// </summary>
        public void ExecuteDialogClosed(int diElemNr)
        {
            IVisualElem visualElem = null;
            IInputAction[] inputActions = null;
            IComplexInputGenericAccess[] complexInputs = null;

            DetermineInputActions(diElemNr, "ExecuteDialogClosed", out visualElem, out inputActions, out complexInputs);

            ExecuteEvent(inputActions, visualElem);

            PreprocessComplexInputVariables(complexInputs);
            ExecuteComplexInputs("OnDialogClosed", complexInputs, visualElem, null, null);
        }

        public void ExecuteMouseClick(IVisuStructClientData pClientData, IVisuStructPoint ptMouse, int diElemNr)
        {
            IVisualElem visualElem = null;
            IInputAction[] inputActions = null;
            IComplexInputGenericAccess[] complexInputs = null;

            DetermineInputActions(diElemNr, @"ExecuteMouseClick", out visualElem, out inputActions, out complexInputs);

            ExecuteEvent(inputActions, visualElem);

            PreprocessComplexInputVariables(complexInputs);
            ExecuteComplexInputs(@"OnMouseClick", complexInputs, visualElem, pClientData, ptMouse);
        }

        public void ExecuteMouseDown(IVisuStructClientData pClientData, IVisuStructPoint ptMouse, int diElemNr)
        {
            IVisualElem visualElem = null;
            IInputAction[] inputActions = null;
            IComplexInputGenericAccess[] complexInputs = null;

            DetermineInputActions(diElemNr, @"ExecuteMouseDown", out visualElem, out inputActions, out complexInputs);

            ExecuteEvent(inputActions, visualElem);

            PreprocessComplexInputVariables(complexInputs);
            ExecuteComplexInputs(@"OnMouseDown", complexInputs, visualElem, pClientData, ptMouse);
        }

        /// <summary>
        /// Like ExecuteDialogClosed, no client data or mouse point reaches the complex inputs.
        /// </summary>
        public void ExecuteLooseCapture(int diElemNr)
        {
            IVisualElem visualElem = null;
            IInputAction[] inputActions = null;
            IComplexInputGenericAccess[] complexInputs = null;

            DetermineInputActions(diElemNr, @"ExecuteLooseCapture", out visualElem, out inputActions, out complexInputs);

            ExecuteEvent(inputActions, visualElem);

            PreprocessComplexInputVariables(complexInputs);
            ExecuteComplexInputs(@"OnLooseCapture", complexInputs, visualElem, null, null);
        }

        public void ExecuteMouseMove(IVisuStructClientData pClientData, IVisuStructPoint ptMouse, int diElemNr)
        {
            IVisualElem visualElem = null;
            IInputAction[] inputActions = null;
            IComplexInputGenericAccess[] complexInputs = null;

            DetermineInputActions(diElemNr, @"ExecuteMouseMove", out visualElem, out inputActions, out complexInputs);

            ExecuteEvent(inputActions, visualElem);

            PreprocessComplexInputVariables(complexInputs);
            ExecuteComplexInputs(@"OnMouseMove", complexInputs, visualElem, pClientData, ptMouse);
        }

        /// <summary>
        /// The client data is forwarded but no mouse point, so "ptmouse" is absent for complex
        /// inputs.
        /// </summary>
        public void ExecuteMouseEnter(IVisuStructClientData pClientData, int diElemNr)
        {
            IVisualElem visualElem = null;
            IInputAction[] inputActions = null;
            IComplexInputGenericAccess[] complexInputs = null;

            DetermineInputActions(diElemNr, @"ExecuteMouseEnter", out visualElem, out inputActions, out complexInputs);

            ExecuteEvent(inputActions, visualElem);

            PreprocessComplexInputVariables(complexInputs);
            ExecuteComplexInputs(@"OnMouseEnter", complexInputs, visualElem, pClientData, null);
        }

        /// <summary>
        /// Same as ExecuteMouseEnter: the client data is forwarded without a mouse point.
        /// </summary>
        public void ExecuteMouseLeave(IVisuStructClientData pClientData, int diElemNr)
        {
            IVisualElem visualElem = null;
            IInputAction[] inputActions = null;
            IComplexInputGenericAccess[] complexInputs = null;

            DetermineInputActions(diElemNr, @"ExecuteMouseLeave", out visualElem, out inputActions, out complexInputs);

            ExecuteEvent(inputActions, visualElem);

            PreprocessComplexInputVariables(complexInputs);
            ExecuteComplexInputs(@"OnMouseLeave", complexInputs, visualElem, pClientData, null);
        }

        /// <summary>
        /// Looks up only the element-number map, ignoring ConfigurationContainingElement, and does
        /// not use pClientData. An unknown number or an element with inputs yields the unhandled
        /// result.
        /// </summary>
        public long GetElementInfo(IVisuStructClientData pClientData, int diElemNr)
        {
            IVisualElem visualElem;
            if (_mapElemNrToVisualElem.TryGetValue(diElemNr, out visualElem) &&
                _dictTooltipOnlyElements.ContainsKey(visualElem))
            {
                return (long)InputHandled.InputDelegateResults.InputDelegateToolTipOnly;
            }
            return (long)InputHandled.InputDelegateResults.InputDelegateResultUnhandled;
        }

        /// <summary>
        /// Set-only; the value stays in effect for all later events until replaced, and null
        /// restores the per-element lookup.
        /// </summary>
        public IVisualElementIEC EventHandlingElement
        {
            set
            {
                _eventHandlingElement = value;
            }
        }

        /// <summary>
        /// Set-only; null restores lookup by element number.
        /// </summary>
        public IVisualElem ConfigurationContainingElement
        {
            set
            {
                _configurationContainingElement = value;
            }
        }

        /// <summary>
        /// Set-only; shared by action execution, variable resolution and complex-input
        /// preprocessing.
        /// </summary>
        public IVariablePreprocessor VariablePreprocessor
        {
            set
            {
                _variablePreprocessor = value;
            }
        }

        /// <summary>
        /// Each complex input is offered to the preprocessor as an IVariableResetter via an
        /// as-cast, so an input without that interface is passed as null; nothing happens without a
        /// preprocessor.
        /// </summary>
        private void PreprocessComplexInputVariables(IComplexInputGenericAccess[] complexInputs)
        {
            if (null != _variablePreprocessor && null != complexInputs)
            {
                for (int i = 0; i < complexInputs.Length; i++)
                {
                    _variablePreprocessor.PreprocessVariables(_eventHandlingElement,
                                                              complexInputs[i] as IVariableResetter);
                }
            }    
        }
        #endregion

        #endregion




    }

}
