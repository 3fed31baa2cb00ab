/*
 * Lazily builds and drives the runtime model of one visualization. The first call to almost any
 * interface method runs Initialize(), which reads the visual object and builds the top-level and
 * flattened element arrays. It registers those elements in the shared VisualizationData, creates
 * input delegates and animation instances, applies initialize assignments and stores update
 * assignments, then initializes every top-level element. After that, Paint, Update, GetUpdateRects
 * and HandleInput loop over the top-level elements inside a message-manager scope that a finally
 * block always clears, and hand per-element exceptions to ExceptionHandler so the remaining
 * elements still run. ElementInfo suspends or resumes online monitoring on visibility changes, and
 * parameter resolution goes through a lazily created parameters object.
 */
using System;

using System.Collections;
using System.Collections.Generic;
using System.Resources;

using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualElemRepository;
using PELTELOR.ElreVia.VisuGenerated.VisualElement;
using PELTELOR.ElreVia.VisuGenerated.Assignments;
using PELTELOR.ElreVia.VisuGenerated.Input;
using PELTELOR.ElreVia.VisuGenerated.Online;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.OnlineExpressionInterpreter;
using PELTELOR.ElreVia.ConvertedIECCode;
using PELTELOR.ElreVia.ImagePool;

namespace PELTELOR.ElreVia.VisuGenerated.Visualisation
{
	// This class represents the IEC structure containing all functions that belong to it
	internal class VisualisationIec : 
		IVisualisationIEC,
		IVisualisationIECCreateArgumentsAccess,
        IVisualisationIECFrameAccess,
		IVisualisationIECInstanceCreator,
		IVisualisationIECParameterAccess3, // See interface description catch for disposing
		IVisualElementIEC,
		IOnlineVarRefProvider2,
        IDisposable
	{
		#region ctors and fields

        /// <summary>
        /// Built in the constructor from the caller's arguments and then shared with the exception
        /// handler, the element helper, the input delegates and most other collaborators; the
        /// CreateArguments property returns it.
        /// </summary>
        protected VisualisationFactoryCreateArguments _createArguments;
         /// <summary>
         /// Source of _visualObject, which is read lazily in Initialize(), VisualisationParameters,
         /// FrameParameters and DetermineVisualizationParameters; a parent visualization also reads
         /// a child's wrapper directly in ResolveParameters(parameters, child).
         /// </summary>
         private IVisualObjectWrapper _visualObjectWrapper;

        /// <summary>
        /// Should only be used for calculation
        /// </summary>
        protected IVisualObject _visualObject;
        	 
        /// <summary>
        /// Top-level elements, each carrying its nested children; index i lines up with
        /// _ElemArray[i] and _ElemIdArray[i]. It stays null when there is no visual object, so the
        /// flattening helper receives null in that case.
        /// </summary>
        private VisuGenerated.VisualElement.HierarchicalVisualElement[] _hierarchicalVisualElements;
        private HierarchicalVisualElementHelper _hierarchicalVisualElementHelper;

		/// <summary>
		/// Set only through Initialize(parentVisu, globalContext); null marks this instance as top
		/// level, which decides frame path registration and the isTopLevelFrame flag used when
		/// drawing the background.
		/// </summary>
		IVisualisationIEC _parentVisu;
		/// <summary>
		/// Top-level element objects in display order; Paint, Update, SetClientData and HandleInput
		/// act only on these, and each element passes the calls on to its own children.
		/// </summary>
		IVisualElementIEC[] _ElemArray;
		/// <summary>
		/// Element ids parallel to _ElemArray; an entry stays 0 when its element does not implement
		/// IVisualElem6.
		/// </summary>
		short[] _ElemIdArray;
		/// <summary>
		/// Client data from the last SetClientData call, passed to background drawing and to the
		/// deactivated-look switch during Paint.
		/// </summary>
		IVisuStructClientData _pCurrentClientData;
		/// <summary>
		/// Passed as a wrapper to the background-drawing call, so SetVisuFlagsInternal can change
		/// it after Paint has already handed it on.
		/// </summary>
		BoolWrapper _bDrawBackground = new BoolWrapper(false); 
		/// <summary>
		/// Cached result of GetNamespace; null means not yet computed, and an empty string is
		/// cached as a real value.
		/// </summary>
		string _stNamespace;
		IVisualisationFactory _visualisationFactory;
		IVisuGlobalContextAccess _globalContextAccess;
		private IVisuGlobalContextProxy _globalContextProxy;
        private bool _bInitialized = false;
        /// <summary>
        /// Set before the element build starts, so a call that reaches Initialize() again while the
        /// build is running returns at once instead of recursing.
        /// </summary>
        private bool _bDuringInitialization = false;
		/// <summary>
		/// Stays true until Initialize(parentVisu, globalContext) runs; SetClientData makes that
		/// call itself, with a null parent, if no container has done so.
		/// </summary>
		bool _bToInitialize = true;

		/// <summary>
		/// One delegate is added per CreateInstances call, or a single delegate without elements
		/// when there is no visual object; SetClientData, ElementInfo, Update and Dispose iterate
		/// this list.
		/// </summary>
		List<InputDelegate> _lstInputDelegates = new List<InputDelegate>();
        /// <summary>
        /// Indexed like the flattened element array, so nested elements get update assignments too,
        /// not only the top-level ones.
        /// </summary>
        UpdateAssignments[] _updateAssignments;
        /// <summary>
        /// Same index as _updateAssignments: entry i receives the values and error state computed
        /// from _updateAssignments[i].
        /// </summary>
        IVisualElementIECGenericAccess[] _updateAssignable;
        /// <summary>
        /// Created lazily by the VisualisationParameters getter, replaced by the FrameParameters
        /// setter or DetermineVisualizationParameters, and suspended or resumed by ElementInfo when
        /// it is not null.
        /// </summary>
        IVisualisationParameters3 _visualisationParameters;

		IVisuStructPoint _visualizationSize;
        private ExceptionHandler _exceptionHandler;

		/// <summary>
		/// Only validates and stores its inputs; all element work waits until the first call to
		/// Initialize(). Throws when the global context does not implement both
		/// IVisuGlobalContextAccess and IVisuGlobalContextProxy.
		/// </summary>
		internal VisualisationIec(
            IVisualisationFactoryCreateArguments createArguments,
            IVisualObjectWrapper visualObjectWrapper,
			IVisualisationFactory visualisationFactory)
		{
			_visualObjectWrapper = visualObjectWrapper;
			_createArguments = new VisualisationFactoryCreateArguments(createArguments);
			_visualisationFactory = visualisationFactory;
            _exceptionHandler = new ExceptionHandler(_createArguments);
			_globalContextAccess = createArguments.GlobalContext as IVisuGlobalContextAccess;
			_globalContextProxy = createArguments.GlobalContext as IVisuGlobalContextProxy;
			if(_globalContextAccess == null)
				throw new Exception("Global context parameter is no IGlobalContextAccess");
			if(_globalContextProxy == null)
				throw new Exception("Global context parameter is no IGlobalContextProxy");
            // The helper receives VisualizationData, which is read from
            // _createArguments.VisualizationInstance, so the create arguments must already carry a
            // visualization instance at construction time.
            _hierarchicalVisualElementHelper = new HierarchicalVisualElementHelper(this, _createArguments, VisualizationData);

			_bInitialized = false;
		}
		#endregion

        /// <summary>
        /// Runs the full build once. It fetches the visual object, prepares the type node
        /// collector, builds and maps the elements, creates instances, collects assignments, checks
        /// the interface, initializes the elements and sets their static state. The message manager
        /// is switched to filter mode with this visualization as current for the whole build, and
        /// the finally block resets it even when a step throws.
        /// </summary>
        void Initialize()
        {
            if (!_bInitialized && !_bDuringInitialization)
            {
                try
                {
                    // Read here rather than in the constructor, so the wrapper is asked for the
                    // object only when the visualization is first used.
                    _visualObject = _visualObjectWrapper.VisualObject;

                    // Set visualization for message-filtering
                    _createArguments.VisuMessageManager.SetCurrentVisualization(this);
                    // Switch messagemanager to filter mode for error-messages
                    _createArguments.VisuMessageManager.Filter = true;

                    // Set only after the message manager is prepared, so the filter is already
                    // active for any call back into this instance made during the build.
                    _bDuringInitialization = true;

                    // The collector comes from the plugin component manager; when it also
                    // implements ITypeNodeCollector4, assignments are collected with a name
                    // dictionary of the top-level elements.
                    ITypeNodeCollector3 typeNodeCollector = PluginAccess.ComponentManagerAccess.TypeNodeCollector;
                    ITypeNodeCollector4 typeNodeCollector4 = typeNodeCollector as ITypeNodeCollector4;
                    // Must run before CreateInstances and CollectAssignments below, because both
                    // rely on the search algorithms and processors given here.
                    typeNodeCollector.Initialize(
                        this._createArguments,
                        this.SearchPathAlgorithms,
                        this,
                        VisualElement.TypeNode.DynamicArrayProcessor.CreateInstance(_createArguments),
                        VisualElement.TypeNode.VisualizationNodeProcessor.CreateInstance(_visualisationFactory, _createArguments),
                        VisualElement.TypeNode.ComplexElementCallProcessor.GetInstance());

                    // Registers input variables while the input delegates are created, and is
                    // stored later in VisualizationData for use outside this method.
                    InputVariablesChecker inputVariablesChecker = new InputVariablesChecker(_createArguments);

                    IGlobalContext globalContext = _createArguments.GlobalContext;

                    // Computed before the branch, so the size is (0, 0) when the visual object is
                    // null.
                    this._visualizationSize = this.CalculateVisuSize(globalContext);

                    if (_visualObject == null)
                    {
                        // With no visual object there are no elements, one input delegate without
                        // elements, and no update assignments. _updateAssignable and
                        // _hierarchicalVisualElements stay unassigned.
                        _ElemArray = new IVisualElementIEC[0];
                        _ElemIdArray = new short[0];
                        _lstInputDelegates.Add(new InputDelegate(_createArguments, null, null, this, inputVariablesChecker.RegisterInputVariables(null, null), typeNodeCollector, _visualisationFactory));
                        this._updateAssignments = new UpdateAssignments[0];
                    }
                    else
                    {
                        // Builds the tree first and then links nested elements, so the per-element
                        // data below can see each element's children.
                        _hierarchicalVisualElements = _hierarchicalVisualElementHelper.CreateHierarchicalVisualElementArray(_visualObject.VisualElemList);
                        _hierarchicalVisualElementHelper.SetNestedElements(_hierarchicalVisualElements);

                        int len = _hierarchicalVisualElements.Length;
                        this._ElemArray = new IVisualElementIEC[len];
                        this._ElemIdArray = new short[len];
                        IVisualElem t_visualElem = null;
                        IVisualElem6 t_visualElem6 = null;
                        
                        // Only top-level elements are handled here; an element that is not
                        // IVisualElem6 keeps id 0 and the default SubElementCount. Warnings from
                        // installed element checks are raised once per top-level element.
                        for (int i = 0; i < len; i++)
                        {
                            this._ElemArray[i] = _hierarchicalVisualElements[i].VisualElementIEC;
                            t_visualElem = _hierarchicalVisualElements[i].VisualElem;
                            if (t_visualElem is IVisualElem6)
                            {
                                t_visualElem6 = (IVisualElem6)t_visualElem;
                                this._ElemIdArray[i] = (short)t_visualElem6.Id;
                                // GetUpdateRects later adds this count to the running element
                                // index, so it must cover every number that the element and its
                                // nested children take.
                                _hierarchicalVisualElements[i].SubElementCount = CalculateSubElementCount(t_visualElem6);
                            }
                            CreateWarningsForVisuElements(t_visualElem,_visualObject);
                        }
                                                                                                

                        // The flat array holds top-level and nested elements; each one gets three
                        // mappings in the shared data: top-level position, id (only for
                        // IVisualElem6) and its IVisualElem.
                        VisuGenerated.VisualElement.VisualElement[] allVisualElements = _hierarchicalVisualElementHelper.RetrieveFlatVisualElementArray(_hierarchicalVisualElements);
                        VisualizationData visualizationData = VisualizationData;
                        len = allVisualElements.Length;
                        for (int i = 0; i < len; i++)
                        {
                            visualizationData.AddMapping(allVisualElements[i].VisualElementIEC, allVisualElements[i].TopLevelPosition);
                            if (allVisualElements[i].VisualElem is IVisualElem6)
                            {
                                visualizationData.AddMappingId(allVisualElements[i].VisualElementIEC, ((IVisualElem6)allVisualElements[i].VisualElem).Id);
                            }
                            visualizationData.AddMapping(allVisualElements[i].VisualElementIEC, allVisualElements[i].VisualElem);
                        }

                        visualizationData.InputVariablesChecker = inputVariablesChecker;


                        // Passing a null preprocessor, this creates the element input delegate and
                        // the animation instances for all flattened elements before any assignment
                        // is collected, since the assignments are applied to those instances.
                        this.CreateInstances(allVisualElements, typeNodeCollector, inputVariablesChecker, null, globalContext);

                        
                        // Collect variablerefs
                        IVisualElementIECGenericAccess elementIec = null;
                        IAssignment[] assignments = null;
                        IUpdateAssignment[] lstUpdateAssignments = null;

                        

                        // Both arrays match the flat element count, so index i in Update and
                        // ElementInfo refers to allVisualElements[i].
                        this._updateAssignments = new UpdateAssignments[allVisualElements.Length];
                        this._updateAssignable = new IVisualElementIECGenericAccess[allVisualElements.Length];

                        // Create dictionary for use of meta knowledge only
                        Dictionary<string, IVisualElementIEC> generatedVisualElementsDictionary = null;
                        // The dictionary is built only when ITypeNodeCollector4 is available and
                        // holds top-level names only. On a duplicate name the first element stays
                        // in the dictionary and the second is reported; for example two elements
                        // named Rect1 give one error and map Rect1 to the first.
                        if (typeNodeCollector4 != null)
                        {
                            generatedVisualElementsDictionary = new Dictionary<string, IVisualElementIEC>();
                            for (int i = 0; i < this._hierarchicalVisualElements.Length; i++)
                            {
                                HierarchicalVisualElement hit = this._hierarchicalVisualElements[i];
                                if (generatedVisualElementsDictionary.ContainsKey(hit.VisualElem.InstanceName))
                                    _exceptionHandler.HandleException(hit, new Exception(string.Format(StringsVisuGenerated.ElementNameAmbigous_Pattern, hit.VisualElem.InstanceName)));
                                else
                                    generatedVisualElementsDictionary.Add(hit.VisualElem.InstanceName, hit.VisualElementIEC);
                            }
                        }
                        for (int i = 0; i < allVisualElements.Length; i++)
                        {
                            elementIec = allVisualElements[i].VisualElementIEC as IVisualElementIECGenericAccess;
                            this._updateAssignments[i] = new UpdateAssignments();
                            this._updateAssignable[i] = elementIec;
                            // Dummy elements get an empty update list and no initialize values, so
                            // Update pushes only empty mappings to them.
                            if (elementIec is DummyVisualElementIec)
                            {
                                this._updateAssignments[i].Assignments = new IUpdateAssignment [0];
                            }
                            else
                            { 
                                IAssignmentsBundle assignmentsBundle = null;
                                // Uses the ITypeNodeCollector4 overload with the name dictionary
                                // when available, otherwise the basic collector.
                                if (typeNodeCollector4 == null)
                                    assignmentsBundle = typeNodeCollector.CollectAssignments(allVisualElements[i], this, _visualObject);
                                else
                                    assignmentsBundle = typeNodeCollector4.CollectAssignments(allVisualElements[i], this, _visualObject, generatedVisualElementsDictionary);
                                assignments = assignmentsBundle.InitializeAssignments; 
                                lstUpdateAssignments = assignmentsBundle.UpdateAssignments;
                                // Initialize assignments are evaluated and applied once here; the
                                // update assignments are kept and evaluated again on every Update
                                // call.
                                elementIec.SetValuesGeneric(AssignmentTools.Instance.GetAssignments(assignments));
                                this._updateAssignments[i].Assignments = lstUpdateAssignments;
                            }
                        }

						IObject temp = _visualObject;
						IMetaObject tempMetaObject = temp.MetaObject;
                        // The interface check runs only once per project handle and object Guid
                        // across every instance that shares this VisualizationData, so repeated
                        // instances of the same visualization do not report its errors again.
                        if (!VisualizationData.InterfaceErrorChecks.WasAlreadyChecked(tempMetaObject.ProjectHandle, tempMetaObject.ObjectGuid))
                        {
                            this.CheckVisualizationInterface();
                            VisualizationData.InterfaceErrorChecks.Add(tempMetaObject.ProjectHandle, tempMetaObject.ObjectGuid);
                        }

						// Initialize all Elements 
						_globalContextProxy.Visu_FctAssignElemNumbers(this._ElemArray, _ElemArray.Length, 0, globalContext);
						// Element numbers were just assigned from 0 over the top-level array; each
						// element is then initialized in its own try block, so one failing element
						// does not stop the rest.
						for(int elementCnt=0; elementCnt<this._ElemArray.Length; elementCnt++)
						{
                            try
                            {
                                _ElemArray[elementCnt].Initialize(this, globalContext);
                            }
                            catch (Exception e)
                            {
                                _exceptionHandler.HandleException(this._ElemArray[elementCnt], e);
                            }
                        }
						// Only a top-level visualization registers path info, and it does so for
						// frames at any depth of the flat array, passing the element's instance
						// name, an empty index string and length 0.
						if(_parentVisu == null && allVisualElements != null)
						{
							// Für alle Frames wird die Setzung der visuId und laenge des Index-Teilstrings 
							// an die visuId benoetigt um Ohne Handle Zugriffe auf Visualisierte Elemente zu realisieren.
							// Alle Suchmuster wurden so bereits im VisuManager eingeloggt.
							for(int cnt=0; cnt<allVisualElements.Length; cnt++)
							{
                                if (allVisualElements[cnt].VisualElementIEC is IFrameElementBase)
								{
                                    _globalContextProxy.Visu_FctCallFrameSetPathElementInfo(allVisualElements[cnt].VisualElementIEC, this, allVisualElements[cnt].VisualElem.InstanceName, string.Empty, 0, _globalContextAccess);
								}
							}
						}
                        

						// Set static state for all elements
						for(int elementCnt=0; elementCnt<this._ElemArray.Length; elementCnt++)
						{
                            // Static state is set only after every element has been initialized;
                            // failures again go to the exception handler per element.
                            try
                            {
                                _ElemArray[elementCnt].SetStaticState(globalContext);
                            }
                            catch (Exception e)
                            {
                                _exceptionHandler.HandleException(this._ElemArray[elementCnt], e);
                            }
                        }

                    }

                    // Reached only if the whole body completes; an exception leaves this false and
                    // goes on to the caller after the finally block resets the message manager.
                    _bInitialized = true;
                }
                finally
                {
                    // This always switches the filter off and removes the current visualization.
                    _createArguments.VisuMessageManager.Filter = false;
                    _createArguments.VisuMessageManager.RemoveCurrentVisualization();
                }
            }
        }

		/// <summary>
		/// Copies the interface service's error messages, leaving out Text and Information
		/// severities, into the message manager, then validates every ParameterStringOf attribute.
		/// Each such attribute must be non-empty, sit on an input variable and name an existing
		/// variable. Returns early, without reporting anything, when the service is not available.
		/// </summary>
		private void CheckVisualizationInterface()
		{
			System.Diagnostics.Debug.Assert(_visualObject != null);
            IVisualInterfaceService3 vifService3 = PluginAccess.ComponentManagerAccess.VisualInterfaceService3;
			if(vifService3 == null)
				return;

			vifService3.Initialize(_visualObject);
            // Copy error messages
			foreach(IVisualInterfaceErrorMessage vim in vifService3.GetErrorMessages())
			{                
				if((vim.Severity != Severity.Text) && (vim.Severity != Severity.Information))
					_createArguments.VisuMessageManager.AddError(vim.Message, vim.SourcePosition);
			}

            // ParameterStringOf attribute checking
            List<KeyValuePair<string, IVisualInterfaceVariable2>> stringOfSources = new List<KeyValuePair<string, IVisualInterfaceVariable2>>();
			// All variables are fetched once and reused by the second pass, which looks up source
			// names among them.
			IVisualInterfaceVariable[] variables = vifService3.GetVariables(GetVariablesRequest.All);
			foreach(IVisualInterfaceVariable variable in variables)
			{
                IVisualInterfaceVariable2 variable2 = variable as IVisualInterfaceVariable2;
                if (variable2 != null)
                {
                    IDictionary<string, string> attributesToCheck = variable2.Attributes;
                    string stName;
                    // Example: an input variable carrying ParameterStringOf with value sName
                    // passes only if some interface variable is named sName, compared without
                    // regard to case.
                    if (attributesToCheck.TryGetValue("ParameterStringOf", out stName))
                    {
                        if (string.IsNullOrEmpty(stName))
                        {
                            String message = string.Format(StringsVisuGenerated.ParameterStringOfMissingSource_Error_Pattern, "ParameterStringOf");
							_createArguments.VisuMessageManager.AddError(message, variable2.SourcePosition);
                        }
                        else 
                        {
                            stringOfSources.Add(new KeyValuePair<string, IVisualInterfaceVariable2>(stName, variable2));
                        }

                        // This check runs apart from the empty-value check, so an empty attribute
                        // on a non-input variable produces two errors.
                        if (variable.VariableType != Operator.Input)
                        {
                            String message = string.Format(StringsVisuGenerated.ParameterStringOfOnlyOnInputs_Error_Pattern, "ParameterStringOf");
							_createArguments.VisuMessageManager.AddError(message, variable2.SourcePosition);
                        }
                    }
                }
			}
            // Source names are checked only after all attributes are collected, so a source
            // declared after the variable that refers to it is still found.
            foreach (KeyValuePair<string, IVisualInterfaceVariable2> stringOfSource in stringOfSources)
            {
                bool contained = false;
                foreach (IVisualInterfaceVariable interfaceVariable in variables)
                {
                    if (Utilities.EqualsIgnoreCase(interfaceVariable.Name, stringOfSource.Key))
                    {
                        contained = true;
                        break;
                    }
                }
                if (!contained)
                {
                    String message = string.Format(StringsVisuGenerated.ParameterStringOfMissingSourceVar_Error_Pattern, stringOfSource.Key, "ParameterStringOf");
                    IVisualInterfaceVariable2 interfaceVariable2 = stringOfSource.Value;
                    _createArguments.VisuMessageManager.AddError(message, interfaceVariable2.SourcePosition);
                }
            }
		}

        /// <summary>
        /// Returns 1 for a plain element. For an element with nested elements, or for a frame, it
        /// asks the element counter for the maximal count within the containing project and online
        /// application. The result is cast to short, so a count above 32767 wraps around.
        /// </summary>
        private short CalculateSubElementCount(IVisualElem6 visualElem6)
        {
            IVisualElem5 visualElem5 = visualElem6 as IVisualElem5; 
            IVisualElem visualElem = visualElem6 as IVisualElem;
            if ((visualElem5.NestedElements != null && visualElem5.NestedElements.Length > 0) || visualElem.IsFrame)
            {

                // Nested inner elements will be accounted in the element count
                IElementCounter elementCounter = PluginAccess.ComponentManagerAccess.ElementCounter;
                elementCounter.Initialize(SearchPathAlgorithms);
                return (short)elementCounter.CalculateMaximalElementCountInElement(visualElem6, _createArguments.VisuContainingProjectHandle, _createArguments.OnlineApplication);
            }
            return 1;
        }

		#region Properties
        /// <summary>
        /// Read through VisualizationData on every access instead of being cached in this instance.
        /// </summary>
        private IVisualObjectSearchAlgorithms2 SearchPathAlgorithms
        {
            get
            {
                return VisualizationData.SearchPathAlgorithms;
            }
        }
		private IElementErrorHandling ErrorHandling
		{
			get
			{
				return VisualizationData.ErrorHandling;
			}
		}
		#endregion

        /// <summary>
        /// Casts the create arguments' visualization data to the concrete class on every access;
        /// several members here need it, including the constructor via the helper.
        /// </summary>
        private VisualizationData VisualizationData
        {
            get
            {
                return (VisualizationData)_createArguments.VisualizationInstance.VisualizationData;
            }
        }

		
		


		#region private helper functions
		/// <summary>
		/// Width and height are cast to short, so values above 32767 wrap around; without a visual
		/// object the point is (0, 0).
		/// </summary>
		IVisuStructPoint CalculateVisuSize(IGlobalContext globalContext)
		{
			short nX = 0;
			short nY = 0;

			if(_visualObject != null)
			{
				System.Drawing.Size size = _visualObject.Size;
				nX = (short) size.Width;
				nY = (short) size.Height;
			}

			return _createArguments.VisuAssemblyObjectFactory.CreateIVisuStructPoint(nX, nY, globalContext);
		}
		#endregion
		
		#region visu interface member functions
		/// <summary>
		/// CAUTION: this function changes the Visu Flags depending on visu internal Constants  
		/// In this case changes the drawing of the background depending of the parameter dwParam.
		/// Normaly a command has to exits for this. 
		/// But this command isn't documented in Visu manual 
		/// -> therefore its realized with the one bool value.
		/// </summary>
		/// <param name="dwFlags"></param>
		/// <param name="dwParam"></param>
		/// <param name="globalContext"></param>
		/// <returns></returns>
		public bool SetVisuFlagsInternal(long dwFlags, long dwParam, IGlobalContext globalContext)
		{
			// Only the full-repaint flag is handled: any non-zero dwParam turns background drawing
			// on, and zero turns it off. Other flags are ignored, and the method returns false in
			// every case.
			Initialize();

			if(dwFlags == _globalContextAccess.GetVisuVfSetFullRRepaintValue())
			{
				_bDrawBackground.value = dwParam != 0;
			}
			return false;
		}

		public IVisuStructPoint GetSize(IGlobalContext globalContext) 
		{
			// Returns the size calculated during Initialize(); it is not recalculated when the
			// visual object changes later.
			Initialize();
			return _visualizationSize;
		}
		public IVisualElementIEC[] GetElementArray(ShortWrapper nElementCount, IGlobalContext globalContext) 
		{
			// Returns the internal array itself and writes its length into the wrapper as a short.
			Initialize();
			int temp = _ElemArray.Length;
            nElementCount.value = (short) temp;
			return _ElemArray;
		}
		public short[] GetElementIdArray(ShortWrapper nElementCount, IGlobalContext globalContext) 
		{
			// Same pattern as GetElementArray; ids of non-IVisualElem6 elements are 0.
			Initialize();
			int temp = _ElemIdArray.Length;
			nElementCount.value = (short)temp;
			return _ElemIdArray;
		}
		public IVisuTextTranslator GetTranslator(IGlobalContext globalContext) 
		{
			// Returns null when the context does not implement IVisuGlobalContextAccess.
			Initialize();
			IVisuTextTranslator iPointer = null;

			if(globalContext is IVisuGlobalContextAccess)
			{
				IVisuGlobalContextAccess iGlobalContext = (IVisuGlobalContextAccess)globalContext;
				iPointer = iGlobalContext.GetDynamicTextTranslator();
			}
			return iPointer;
		}
		public string GetName(bool bFullName, IGlobalContext globalContext) 
		{
			// Does not call Initialize(); the name comes from the object manager's meta object.
			// Example: namespace App.Folder and name Main give App.Folder.Main for a full name,
			// and Main otherwise or when the namespace is empty.
			string tempString = null;

            IMetaObject metaObject = PELTELOR.ElreVia.VisuGenerated.PluginAccess.ObjectManagerAccess.GetObjectToRead(_createArguments.VisuContainingProjectHandle, _createArguments.VisualObject);
			string stName = metaObject.Name;
			string stNamespace = GetNamespace(globalContext);

			if(bFullName && stNamespace.Length > 0)
			{
				tempString = stNamespace + "." + stName;
			}
			else
			{
				tempString = stName;
			}

			return tempString;
		}
		public string GetNamespace(IGlobalContext globalContext)
		{
			// Computed once: the text after the last dot of the visualization path is cut off.
			// Example: App.Folder.Visu gives App.Folder, and a path without any dot gives an empty
			// namespace.
			if(_stNamespace == null)
			{
				// Get visualization path, which will be used as namespace
                string szNamespacePath = VisualizationData.SearchPathAlgorithms.GetVisualizationPathWithContext(_createArguments.VisuContainingProjectHandle, _createArguments.VisualObject, _createArguments.OnlineApplicationProjectHandle, _createArguments.OnlineApplication);
                System.Diagnostics.Debug.Assert(szNamespacePath != null);
				int nIndexOfDot = szNamespacePath.LastIndexOf('.');
				if(nIndexOfDot >= 0)
					_stNamespace = szNamespacePath.Substring(0, nIndexOfDot);
				else
					_stNamespace = null;
			    // Ensure default value
			    if(_stNamespace == null)
				_stNamespace = string.Empty;
			}
			return _stNamespace;
		}
		public IVisuStructClientData GetClientData(IGlobalContext globalContext) 
		{
			// Builds the visualization if needed but does not return the stored client data.
			Initialize();
			// Never called from outside
			return null;
		}
		public bool SetClientData(IVisuStructClientData pClientData, IGlobalContext globalContext) 
		{
			// Initialize() runs first, so the element build happens before any parent is set here;
			// when no container has called Initialize(parentVisu, ...), a null parent is set and
			// SetStaticState is called.
			Initialize();

			if(_bToInitialize)
			{
				Initialize(null, globalContext);
				SetStaticState(globalContext);
			}

			// The new client data goes to the field, the top-level elements, every input delegate
			// and the shared VisualizationData, in that order.
			_pCurrentClientData = pClientData;

			// Set ClientData for all childs 
			for(int elementCnt=0; elementCnt<this._ElemArray.Length; elementCnt++)
			{
				_ElemArray[elementCnt].SetClientData(pClientData, globalContext);
			}

			// Set ClientData for all input-delegates
			foreach(InputDelegate currentDelegate in _lstInputDelegates)
			{
				currentDelegate.CurrentClientData = pClientData;
			}

            VisualizationData.ClientData = pClientData;
			
			return false;
		}
		public  bool ContainsPoint(IVisuStructPoint pt, IGlobalContext globalContext) 
		{
			// Hit testing is left to the elements, so this always reports false.
			Initialize();
			return false;
		}
		public bool Paint(long dwFlags, IGlobalContext globalContext) 
		{
            // Works out the background first: a color masked to 32 bits, an optional bitmap with
            // its size, and extra paint flags. It draws the background only when the background
            // bit is set in dwFlags, then paints each top-level element in its own try block.
            Initialize();

            try
            {
                _createArguments.VisuMessageManager.SetCurrentVisualization(this);
                // Switch messagemanager to filter mode for error-messages
                _createArguments.VisuMessageManager.Filter = true;

                short nX = 0, nY = 0;
                long addPaintFlags = _globalContextAccess.GetVisuDbfFixedValue();
                // Defaults used when there is no visual object or the element list is not
                // IVisualElemList3: white color, no bitmap, size (0, 0).
                long bgcolor = 0xffffff; // white background
                string bkButName = string.Empty;
                if (_visualObject != null && _visualObject.VisualElemList is IVisualElemList3)
                {
                    IVisualElemList3 visualElemList3 = (IVisualElemList3)_visualObject.VisualElemList;
                    IBackgroundSettings background = visualElemList3.Background;
                    // The mask keeps only the low 32 bits of the configured color.
                    bgcolor = 0xffffffff & background.BackgroundColor;
                    if (background.UseBackgroundBitmap)
                    {
                        bkButName = background.BackgroundBitmapId;
                    }
                    if (!string.IsNullOrEmpty(bkButName))
                    {
                        IObject visuObject = _visualObject;
                        IMetaObject visuMetaObject = visuObject.MetaObject;
                        // Find the Bitmap requested and then load it if allowed
                        IImagePoolObject topImgPool = GetImagePoolFromId(bkButName, visuMetaObject.ProjectHandle, visuMetaObject.ObjectGuid);
                        if (topImgPool != null)
                        {
                            string bmpId = bkButName;
                            // The pool is searched with the full name, but the image is looked up
                            // by the part after the last dot: Pool.Img gives Img, and A.B.C gives
                            // C.
                            if (bkButName.Contains("."))
                            {
                                string[] parts = bkButName.Split('.');
                                bmpId = parts[parts.Length - 1];  // Need local id, not the complete identifier
                            }
                            System.Drawing.Image topImg = topImgPool.GetImageFromID(bmpId);
                            // When the pool or the image is not found, the bitmap name is still
                            // passed on, but the size stays (0, 0).
                            if (topImg != null)
                            {
                                nX = (short)topImg.Width;
                                nY = (short)topImg.Height;
                            }
                        }
                    }
                    // Adds the no-background-color flag to the fixed flags when the color is
                    // switched off.
                    if (!background.UseBackgroundColor)
                    {
                        addPaintFlags |= _globalContextAccess.GetVisuDbfNoBgColorValue();
                    }
                }
				
				IVisuStructPoint pt = _createArguments.VisuAssemblyObjectFactory.CreateIVisuStructPoint(nX, nY, globalContext);

				// The background bit is looked up by enum name on every paint call.
				long lPaintBackground = (long)_createArguments.EnumValueLookup.GetEnumValue("VisuEnumPaintFlags", "Background");

                if ((dwFlags & lPaintBackground) != 0)
                {
                    // The newer proxy interface adds the top-level flag; without it the older call
                    // is used with the same other arguments.
                    IVisuGlobalContextProxy4 globalContextProxy4 = _globalContextProxy as IVisuGlobalContextProxy4;
                    if (globalContextProxy4 == null)
                    {
                        _globalContextProxy.Visu_FctHandleVisuDrawBackground(this._pCurrentClientData, this, bkButName, pt, addPaintFlags, bgcolor, _bDrawBackground, globalContext);
                    }
                    else
                    {
                        bool isTopLevelFrame = (null == _parentVisu);
                        globalContextProxy4.Visu_FctHandleVisuDrawBackground2(this._pCurrentClientData, this, bkButName, pt, addPaintFlags, bgcolor, _bDrawBackground, isTopLevelFrame, globalContext);
                    }
                }
               
                // When the proxy lacks IVisuGlobalContextProxy5, no element is treated as
                // deactivated.
                IVisuGlobalContextProxy5 globalContextProxy5 = _globalContextProxy as IVisuGlobalContextProxy5;

				// Paint all childs
				for(int elementCnt=0; elementCnt<this._ElemArray.Length; elementCnt++)
				{
                    try
                    {
                        // For a deactivated element, the deactivated look is switched on in the
                        // client data before it paints and switched off again after it paints.
                        bool elementDeactivated = false;

                        //isDeactivated feature
                        if (null != globalContextProxy5)
                        {
                            elementDeactivated = globalContextProxy5.VisuFctIsDeactivated(this._ElemArray[elementCnt], globalContext);
                            if (elementDeactivated)
                            {
                                globalContextProxy5.VisuFctSetElementLookDeactive(this._pCurrentClientData, true, globalContext);
                            }
                        }
                        //isDeactivated feature

                        //Pain the elements
                        _ElemArray[elementCnt].Paint(dwFlags, globalContext);

                        //isDeactivated feature
                        if (elementDeactivated)
                        {
                            globalContextProxy5.VisuFctSetElementLookDeactive(this._pCurrentClientData, false, globalContext);
                        }
                    }
                    catch (Exception e)
                    {
                        _exceptionHandler.HandleException(_ElemArray[elementCnt], e);
                    }
                }
            }
            finally
            {
                _createArguments.VisuMessageManager.Filter = false;
                _createArguments.VisuMessageManager.RemoveCurrentVisualization();
            }
			return false;
		}
        
		public bool GetTextProperties(
			IVisuStructFont font, 
			LongWrapper dwOptAlignment, 
			LongWrapper dwFlags, 
			IGlobalContext globalContext
			)  {Initialize(); return false;}
		public IVisuStructSimpleRectangle GetSurroundingRect(IGlobalContext globalContext) 
		{
			// Starts with a zero rectangle from (0, 0) to (0, 0) and replaces it with the
			// rectangle around all top-level elements only when the context implements
			// IVisuGlobalContextProxy3.
			Initialize();
			IVisuStructPoint startPoint = _createArguments.VisuAssemblyObjectFactory.CreateIVisuStructPoint(0, 0, globalContext);
			IVisuStructSimpleRectangle retVal = _createArguments.VisuAssemblyObjectFactory.CreateIVisuStructSimpleRectangle(startPoint, startPoint, globalContext);
			if(globalContext is IVisuGlobalContextProxy3)
			{
				IVisuGlobalContextProxy3 iGlobalContext = (IVisuGlobalContextProxy3)globalContext;
				retVal = iGlobalContext.VisuFctCalculateSurroundingSimpleRectOfElemArray(this._ElemArray, (short)_ElemArray.Length, globalContext);
			}
			return retVal;
		}
		/// <summary>
		/// Information for Elements
		/// </summary>
		/// CAUTION: The next function ElementInfo must not be changed because of function call SetFramePath.
		/// This function always expects a ElementInfo(1, &data) call with parameter.iRequestedInfo teh information 
		/// about the current Visu_HANDLE attribut Number (element number). 
		/// Therefoer the message loop in this function must not be changed.
		/// Even generally you should never change the message loops for generated code.
		/// <param name="pData"></param>
		/// <param name="globalContext"></param>
		/// <returns></returns>
		public short ElementInfo(IVisu_StructElementInfo pData, IGlobalContext globalContext) 
		{
			// Returns the unknown-service value for every request except the max-subelement-count
			// request. That request and the set-frame-path request do not trigger the element
			// build.
			short retVal = (short)(_globalContextAccess.GetVisuEleminfoServiceUnknownValue());
			short elementInfo = pData.Get_irequestedinfo();

			// Do not call initialize in the following cases, because initialize will be called later
			if(elementInfo != _globalContextAccess.GetVisuEleminfoMaxSubelementCountValue() &&
				elementInfo != _globalContextAccess.GetVisuEleminfoSetFramePathValue())
			{
				Initialize();
			}

			// VisuEleminfoMaxSubelementCount
			if(elementInfo == _globalContextAccess.GetVisuEleminfoMaxSubelementCountValue())
			{
                // The count comes from the wrapper and the search algorithms, without building the
                // elements, which lets a container ask for it before initialization.
                int subElementCount = _visualObjectWrapper.GetElementCount(SearchPathAlgorithms);

				pData.Set_dwparam1(subElementCount);
				retVal = _globalContextAccess.GetVisuEleminfoServiceHandledOkValue();
			}

			// VisuEleminfoSetFramePath
			else if(elementInfo == _globalContextAccess.GetVisuEleminfoSetFramePathValue())
				// dwParam1 is a IVisuTextTranslator, but is handled in VisuAccessComponent 
				// as also "frame is set" function
			{
				if(pData.Get_brecursive())
				{
				}
			}
			else if(elementInfo == _globalContextAccess.GetVisuEleminfoVisuVisibilityValue())
			{
				// A value of 1 or 3 runs the resume branch, and any other value, for example 2,
				// runs the suspend branch. The flag is then also passed to the online manager.
				long dwVisibility = pData.Get_dwparam1();

				bool suspendInfo = (dwVisibility == 1) || (dwVisibility == 3);
				// Suspsend or resume visu updating
				if(suspendInfo)
				{
					//Resume variables
					bool allResumed = false;
					int updatablesIndex = 0;
					// The same running index addresses _updateAssignable. An entry with no
					// assignments counts as fully resumed and gets error state 0; if any
					// expression fails to resume, the fixed non-zero error state is set.
					foreach(UpdateAssignments x in _updateAssignments)
					{
						allResumed = true;
						foreach(UpdateAssignment y in x.Assignments)
                        {
                            allResumed &= y.VisuOnlineExpression.Resume();
                        }

						if (allResumed)
						{
							this._updateAssignable[updatablesIndex].SetErrorState(0);
						}
						else
						{
							this._updateAssignable[updatablesIndex].SetErrorState(1073741824);
						}
						updatablesIndex ++;
					}

					// Input variables and the visualization parameters are resumed after the
					// element assignments.
					foreach(InputDelegate currentDelegate in _lstInputDelegates)
					{
						((InputVariables)currentDelegate.InputVariables).Resume(this, _createArguments.VisualizationInstance.VisualizationData);
					}

					if(_visualisationParameters != null)
                    {
						_visualisationParameters.ResumeMonitoring();
                    }
				}
				else
				{
					// Suspend all
					foreach(UpdateAssignments x in _updateAssignments)
					{
						// Suspending sets no error states, unlike resuming.
						foreach(UpdateAssignment y in x.Assignments)
                        {
                            y.VisuOnlineExpression.Suspend();
                        }

					}

					foreach(InputDelegate currentDelegate in _lstInputDelegates)
					{
						((InputVariables)currentDelegate.InputVariables).Suspend(this, _createArguments.VisualizationInstance.VisualizationData);
					}

					if(_visualisationParameters != null)
					{						
						_visualisationParameters.SuspendMonitoring();
					}
				}

				// Call OnVisuVisibilityChanged for all online managements
				((OnlineManager)_createArguments.VisuOnlineManager).OnVisuVisibilityChanged(this, suspendInfo, _globalContextAccess);

				// recursive call for all elements in item
				if(pData.Get_brecursive())
				{
					// set visibility for all subelements
					for(int cnt = 0; cnt<_ElemArray.Length; cnt++)
					{
						// Top-level elements get the request first and pass it on to their own
						// children.
						this._ElemArray[cnt].ElementInfo(pData, globalContext);
					}
                    // Then every nested element that is not also in the top-level array gets the
                    // request directly, so each element of the flat array is reached.
                    VisuGenerated.VisualElement.VisualElement[] allVisualElements = _hierarchicalVisualElementHelper.RetrieveFlatVisualElementArray(_hierarchicalVisualElements);

                    for (int cnt = 0, len = allVisualElements.Length; cnt < len; cnt++)
					{
						if (Array.IndexOf(_ElemArray, allVisualElements[cnt].VisualElementIEC) < 0)
							allVisualElements[cnt].VisualElementIEC.ElementInfo(pData, globalContext);
					}
                    
				}
			}

			return retVal;
		}
		public bool Destruct(IGlobalContext globalContext) 
		{
			Initialize();
			return false;
		}
        public bool Update(IGlobalContext globalContext)
        {
            // Each flat element's update assignments are evaluated and pushed, and an error code
            // is derived from the state of its online variables. Input delegates then flag
            // elements with bad references, and finally each top-level element's Update runs in
            // its own try block.
            Initialize();

            try
            {
                _createArguments.VisuMessageManager.SetCurrentVisualization(this);
                // Switch messagemanager to filter mode for error-messages
                _createArguments.VisuMessageManager.Filter = true;

                // Update assignments
                OnlineManager onlineManager = (OnlineManager)_createArguments.VisuOnlineManager; //casting unlocks methods which should not be exposed by the interface

                IEnumerable<IVisuOnlineVariable> onlineVars = null;
                Hashtable onlineVarMappings = null;

                //UpdateAssignments
                long tempErrorCode = 0;
                // Indexes the flattened elements, so nested elements get their values here, not
                // only through their parents.
                for (int updatablesIndex = 0; updatablesIndex < this._updateAssignments.Length; updatablesIndex++)
                {
                    // The out parameter starts the element's error code with the result of
                    // evaluating its assignments.
                    onlineVarMappings = AssignmentTools.Instance.GetAssignments(this._updateAssignments[updatablesIndex].Assignments, _createArguments.GlobalContext, this.ErrorHandling, out tempErrorCode);
                    this._updateAssignable[updatablesIndex].SetValuesGeneric(onlineVarMappings);

                    // Update online manager for possible communication error
                    onlineVars = onlineManager.GetVariables(this._updateAssignable[updatablesIndex]);
                    // Each variable whose state is not Ok overwrites the code: its creation
                    // exception is registered if it has one, otherwise its state is mapped to a
                    // monitoring error. The last such variable decides the code.
                    if (onlineVars != null)
                    {
                        foreach (IVisuOnlineVariable onlineVar in onlineVars)
                        {
                            long errorCode = 0;
                            try
                            {
                                VarRefState state = onlineVar.GetState(globalContext);
                                if (state != VarRefState.Ok)
                                {
                                    OnlineVariable vv = onlineVar as OnlineVariable;
                                    if (vv != null && vv.CreationException != null)
                                    {
                                        tempErrorCode = this.ErrorHandling.RegisterException(vv.CreationException);
                                    }
                                    else
                                    {
                                        tempErrorCode = ElementErrorCodes.GetMonitoringErrorCode(state);
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                _exceptionHandler.HandleException(e); // intentionally not on elements
                                errorCode = this.ErrorHandling.RegisterException(e);
                            }
                            // An exception's code is used only when no code is set yet; for
                            // example 0 plus an exception code of 5 gives 5.
                            if (tempErrorCode == 0 && errorCode != 0)
                                tempErrorCode = errorCode;
                        }
                    }
                    // Set for every element, so a code of 0 clears any earlier error.
                    this._updateAssignable[updatablesIndex].SetErrorState(tempErrorCode);
                }

                // UpdateInputs
                ICollection<KeyValuePair<IVisualElementIEC, long>> inputErroneousElements;
                foreach (InputDelegate currentDelegate in _lstInputDelegates)
                {
                    // Error states from bad input references are set after the assignment error
                    // states, so they overwrite them for the same element.
                    inputErroneousElements = ((InputVariables)currentDelegate.InputVariables).DetermineBadOnlineVarRefs(this.ErrorHandling);
                    foreach (KeyValuePair<IVisualElementIEC, long> pair in inputErroneousElements)
                        ((IVisualElementIECGenericAccess)pair.Key).SetErrorState(pair.Value);
                }

                // Call update function of visu elements
                for (int elementCnt = 0; elementCnt < this._ElemArray.Length; elementCnt++)
                {
                    try
                    {
                        _ElemArray[elementCnt].Update(globalContext);
                    }
                    catch (ReferencedVisualizationNotFoundException refEx)
                    {
                        // A missing referenced visualization is shown as the element's error state
                        // instead of going to the exception handler; it is ignored for elements
                        // without generic access.
                        if (this._ElemArray[elementCnt] is IVisualElementIECGenericAccess)
                        {
                            IVisualElementIECGenericAccess vv = (IVisualElementIECGenericAccess)this._ElemArray[elementCnt];
                            vv.SetErrorState(this.ErrorHandling.RegisterException(refEx));
                        }

                    }
                    catch (Exception e)
                    {
                        _exceptionHandler.HandleException(this._ElemArray[elementCnt], e);
                    }
                }                
            }
            finally
            {
                _createArguments.VisuMessageManager.Filter = false;
                _createArguments.VisuMessageManager.RemoveCurrentVisualization();
            }
			return false;
		}
		
		public bool Initialize(IVisualisationIEC parentVisu, IGlobalContext globalContext) 
		{
			// Does not build elements; it only stores the parent and clears _bToInitialize.
			_parentVisu = parentVisu;
			_bToInitialize = false;//unlock initialize-method
			return false;
		}
		public char[] GetText(IGlobalContext globalContext) 
		{
			Initialize();
			return null;
		}
		public bool SetStaticState(IGlobalContext globalContext) 
		{
			// A no-op here; the elements' static state is set inside Initialize().
			return false;
		}
        /// <summary>
		/// PAINT CALL: Update rectangle 
		/// Calls of GetUpdateRects move from VisuElementManager::Draw_Update_CMD to the VisuElementBase::GetUpdateRects.
		/// Therefore alle visu elements must implement this method for call of the own childs.
		/// </summary>
		/// <param name="elemIndex"></param>
		/// <param name="globalContext"></param>
		/// <returns></returns>
		public bool GetUpdateRects(short elemIndex, IGlobalContext globalContext) 
		{
			// Walks the top-level elements in order and hands each one its starting element index.
			Initialize();

            try
            {
                _createArguments.VisuMessageManager.SetCurrentVisualization(this);
                // Switch messagemanager to filter mode for error-messages
                _createArguments.VisuMessageManager.Filter = true;

                // Copied so the caller's start index stays as given while the running index
                // advances.
                short elemIdx = elemIndex;
                System.Diagnostics.Debug.Assert(_ElemArray.Length == _hierarchicalVisualElements.Length);
                for (short i = 0; i < _ElemArray.Length; i++)
                {
                    try
                    {
                        System.Diagnostics.Debug.Assert(_ElemArray[i] == _hierarchicalVisualElements[i].VisualElementIEC);
                        _ElemArray[i].GetUpdateRects(elemIdx, globalContext);
                        // Each top-level element takes SubElementCount consecutive element
                        // numbers, so the next element starts after them. Example: elemIndex 10
                        // with counts 1, 5 and 1 gives start indices 10, 11 and 16. If an element
                        // throws, the catch below advances the index the same way.
                        elemIdx += _hierarchicalVisualElements[i].SubElementCount;
                    }
                    catch (Exception e)
                    {
                        elemIdx += _hierarchicalVisualElements[i].SubElementCount;
                        _exceptionHandler.HandleException(_hierarchicalVisualElements[i], e);
                    }
                }
            }
            finally
            {
                _createArguments.VisuMessageManager.Filter = false;
                _createArguments.VisuMessageManager.RemoveCurrentVisualization();
            }
			return false;
		}

		public char[] GetTooltip(IGlobalContext globalContext) 
		{
			Initialize();
			return null;
		}
        public bool HandleInput(IVisuStructEvent pEvent, IGlobalContext globalContext)
        {
            // Starts at the last top-level element and moves toward the first, stopping at the
            // first element that reports the event handled. With an empty array it returns false.
            // Unlike Paint and Update, filter mode is not switched on here.
            Initialize();

            int elementCount = _ElemArray.Length - 1;
            bool tempHandled = false;

            // The messagemanager must be informed no for Messages in the following code
            try
            {
                // Set visualization
                _createArguments.VisuMessageManager.SetCurrentVisualization(this);

                // Handle input for all visualization-elements as long as one of them does not set the handled-flag
                while (!tempHandled && elementCount >= 0)
                {
                    // The element that stays in front, at the end of the array, gets the first
                    // chance to take the input.
                    tempHandled = _ElemArray[elementCount].HandleInput(pEvent, globalContext);
                    if (!tempHandled)
                        elementCount--;
                }
            }
            finally
            {
                _createArguments.VisuMessageManager.RemoveCurrentVisualization();
            }

            return tempHandled;
        }
        #endregion

        #region Helper Methods
        private IImagePoolObject GetImagePoolFromId(string stBmpId, int iProjHandleSearching, System.Guid gdObjSearching)
        { 
            // The searcher is initialized for the given project and object before every search.
            IImagePoolSearcher imagePoolSearcher = PELTELOR.ElreVia.VisuGenerated.PluginAccess.ComponentManagerAccess.ImagePoolSearcher; 
            imagePoolSearcher.Initialize(iProjHandleSearching, gdObjSearching, false);
            return imagePoolSearcher.SearchForImagePool(stBmpId);
        }
        		
		#endregion

		
		#region IDisposable Members

		public void Dispose()
		{
            // Disposes the shared data obtained from the create arguments and then drops the input
            // delegates.
            IDisposable visualizationData = VisualizationData;
            if (visualizationData != null)
            {
                visualizationData.Dispose();
            }
			_lstInputDelegates.Clear();
		}

		#endregion

        // IVisualisationIECFrameAccess
        public IFrameElementBase FindFrameInstance(Guid elementIdentification)
        {
            // Linear search over the flattened elements that stops at the first matching Guid. It
            // returns null when nothing matches or when the matching element is not a frame.
            IFrameElementBase result = null;

            VisuGenerated.VisualElement.VisualElement[] allVisualElements = _hierarchicalVisualElementHelper.RetrieveFlatVisualElementArray(_hierarchicalVisualElements);
            if(allVisualElements != null && allVisualElements.Length > 0)
            {
                bool ready = false;
                int index = 0;
                while(!ready && index < allVisualElements.Length)
                {
                    IVisualElem ee = allVisualElements[index].VisualElem;
                    Guid current = ee.Identification;
                    if(current.Equals(elementIdentification))
                    {
                        ready = true;
                        if(allVisualElements[index].VisualElementIEC is IFrameElementBase)
                        {
                            result = (IFrameElementBase)(allVisualElements[index].VisualElementIEC);
                        }
                    }
                    else
                    {
                        index++; 
                    }
                }
            }

            return result;
        }

        #region Variable creation for Migration
        public IVisualisationParameters3 VisualisationParameters
        {
            get
            {
                // Created once on first access; the visual object is fetched if still missing, and
                // assignments are checked against the online application using
                // ValidVariablesRequest.
                if (_visualisationParameters == null)
                {
                    _visualisationParameters = PluginAccess.ComponentManagerAccess.VisualisationParameters3;
                    _visualisationParameters.Initialize(_createArguments.VisuMessageManager, VisualizationData);

                    if (_visualObject == null)
                        _visualObject = _visualObjectWrapper.VisualObject;

                    _visualisationParameters.CheckAssignments(_visualObject, _createArguments.OnlineApplicationProjectHandle, _createArguments.OnlineApplication, ValidVariablesRequest);
                }
                return _visualisationParameters;
            }
        }

        public IVisualisationParameters FrameParameters
        {
            set
            {
                // Replaces any existing parameters; the cast throws when the value is not
                // IVisualisationParameters3, and assignments are checked again at once.
                _visualisationParameters = (IVisualisationParameters3)value;
                if (_visualObject == null)
                    _visualObject = _visualObjectWrapper.VisualObject;

                _visualisationParameters.CheckAssignments(_visualObject, _createArguments.OnlineApplicationProjectHandle, _createArguments.OnlineApplication, ValidVariablesRequest);
            }
        }

        public string ResolveParameters(string stExpression)
        {
            // These string-based overloads and the name-based lookups below are kept only to
            // satisfy the interfaces and throw when called.
            throw new InvalidOperationException("Method ResolveParameters(string) is no longer supported");
        }
        public string ResolveParameters(string stExpression, out VisualisationParameterType parameterType)
        {
            throw new InvalidOperationException("Method ResolveParameters(string, out VisualisationParameterType) is no longer supported");
        }
        public IVisualisationParameters ResolveParameters(IVisualisationParameters parameters)
        {
            throw new InvalidOperationException("Method ResolveParameters(IVisualisationParameters) is no longer supported");
        }

        public IOnlineVarRef GetVarRef(string stVariableName)
        {
            throw new InvalidOperationException("Method GetVarRef(string) is no longer supported");
        }
        public IVisuOnlineVariable GetVariable(string stVariableName)
        {
            throw new InvalidOperationException("Method GetVariable(string) is no longer supported");
        }

        public IOnlineVarRefCreateArguments ResolveParameters(IOnlineVarRefCreateArguments expression, out VisualisationParameterType parameterType)
        {
            // Goes through the property, so the parameters object is created on first use.
            return this.VisualisationParameters.ResolveParameters(expression, this._createArguments.OnlineApplicationProjectHandle, this._createArguments.OnlineApplication, _visualObject, out parameterType, this._createArguments.GlobalContext);
        }

        public IOnlineVarRefCreateArguments ResolveParameters(IOnlineVarRefCreateArguments expression)
        {
            VisualisationParameterType visualizationParameterType;
            return this.ResolveParameters(expression, out visualizationParameterType);
        }

        public IVisualisationParameters ResolveParameters(IVisualisationParameters parameters, IVisualisationIEC child)
        {
            // Called by container/frame which is the current instance
            VisualisationIec childImplementation = (VisualisationIec)child;
            IVisualObjectWrapper tempDescriptor = childImplementation._visualObjectWrapper;
            return this.VisualisationParameters.ResolveParameters(this._visualObject, tempDescriptor.VisualObject, parameters);
        }

        public IVisualObject GetVisualObject()
        {
            return this._visualObject;
        }

        public IOnlineVarRef GetVarRef(IOnlineVarRefCreateArguments variableName)
        {
            // Uses the field and not the property, so the parameters must already exist, otherwise
            // the call fails on a null reference.
            IOnlineVarRefProvider2 onlineVarRefProvider = (IOnlineVarRefProvider2)this._visualisationParameters;
            return onlineVarRefProvider.GetVarRef(variableName);
        }

        public IOnlineVarRefCreateArgumentsFactory GetFactory()
        {
            return this.VisualizationData.GetOnlineVarRefCreateArgumentsFactory();
        }

        public IInputDelegate CreateInstances(IVisualisationElement[] allVisualElements, 
            ITypeNodeCollector typeNodeCollector, 
            IInputVariablesChecker inputVariablesChecker, 
            IVariablePreprocessor variablePreprocessor,
            IGlobalContext globalContext)
        {
            // Creates one input base object and one input delegate for all given elements, links
            // them, and adds the delegate to the list. Then, for each IVisualElem5 element, it
            // builds a mapping from member ids to the global context access, creates animation and
            // multiple-usage instances, and sets the input base on the element under a fixed key.
            // Needs a non-null visual object.
            IVisuFbInputBase2 visuFbInputBase = this._createArguments.VisuAssemblyObjectFactory.CreateIVisuFbInputBase2(_globalContextAccess);
            InputDelegate result = new InputDelegate(this._createArguments, _visualObject.VisualElemList, allVisualElements, this, inputVariablesChecker.RegisterInputVariables(allVisualElements, variablePreprocessor), (ITypeNodeCollector2)typeNodeCollector, this._visualisationFactory);

            visuFbInputBase.SetInputDelegate(result, _globalContextAccess);

            this._lstInputDelegates.Add(result);
			
            IVisualElementIECGenericAccess elementIec = null;
            IVisualElem5 currentVisualElement = null;
            IVisualElemMemberList memberList = null;
			Hashtable newMappings = null;

            for (int currentIndex= 0; currentIndex < allVisualElements.Length; currentIndex++)
			{
                if (allVisualElements[currentIndex].VisualElem is IVisualElem5)
				{
                    currentVisualElement = (IVisualElem5)allVisualElements[currentIndex].VisualElem;
                    if (currentVisualElement is IVisualElem10)
                    {
                        // IVisualElem10.GetMemberList(createArguments, visualObject) is in no part: 064's elements give their MemberList.
                        memberList = currentVisualElement.MemberList;
                    }
                    else
                    {
                        memberList = currentVisualElement.MemberList;
                    }
                    elementIec = (IVisualElementIECGenericAccess)allVisualElements[currentIndex].VisualElementIEC;
					newMappings = new Hashtable();
                    // Members with an empty string value are skipped; null values and values of
                    // other types are kept.
                    for (int j = memberList.Count, i = 0; i < j; i++)
                    {
                        IVisualElemMember paramete = memberList.GetVisualElemMember(i);
						if(paramete.Value != null && paramete.Value is string)
						{
							string tempValue = (string)paramete.Value;
							if(tempValue.Length == 0)
								continue;
						}
						//ModuleManager 3184209983
						//VisuElUsageClientdata = 1285906596
						if(1285906596 != paramete.Id && 
							3184209983 != paramete.Id )
							newMappings[paramete.Id] = this._globalContextAccess;
					}

                    // Both instance creators receive the same member-id mapping.
                    elementIec.CreateAnimationInstances(newMappings, this._globalContextAccess);
					// This interface needs to be kept.
					elementIec.CreateMultipleUsageInstances(newMappings, globalContext);
					// new CreateObject mappings for InputDelegate 
					newMappings = new Hashtable();
					// A separate mapping holds only this entry, so SetValuesGeneric receives
					// nothing but the input base.
					newMappings[(long)9223372036854775793]  = visuFbInputBase;
					elementIec.SetValuesGeneric(newMappings);

				}
			}

            return result;
		}

        public IVisualisationFactoryCreateArguments CreateArguments
        {
            get
            {
                // Exposes the wrapped arguments built in the constructor.
                return _createArguments;
            }
        }

        protected virtual GetVariablesRequest ValidVariablesRequest
        {
            get
            {
                // Virtual so a derived class can limit which variables the parameter checks
                // accept; here every variable is valid.
                return GetVariablesRequest.All;
            }
        }

        // Will be called in case of complex frames to retrieve input variables. In case of new automation/migration call 
        // path uses assignments without input variables, hence still assignment can be used.
        public void DetermineVisualizationParameters()
        {
			// Unlike the lazy property, this always creates and initializes a new parameters
			// object, replacing any existing one. It casts it to the concrete
			// VisualisationParameters class.
			_visualisationParameters = PluginAccess.ComponentManagerAccess.VisualisationParameters3;
            _visualisationParameters.Initialize(_createArguments.VisuMessageManager, VisualizationData);

            if (_visualObject == null)
				_visualObject = _visualObjectWrapper.VisualObject;

            VisualisationParameters visualisationParam = (VisualisationParameters)_visualisationParameters;
		    visualisationParam.DetermineVisualizationParameters(_visualObject, this.ValidVariablesRequest);
        }
        #endregion Variable creation for Migration

        /// <summary>
        /// Analyses the AttributList and executes all the embedded Checks.
        /// </summary>
        /// <param name="elem">the element which is associated with the attributlist</param>
        /// <param name="visObj">the visualization containing the element</param>
        private void CreateWarningsForVisuElements(IVisualElem elem, IVisualObject visObj)
        {
            // Attributes are read as additionalcheck1, additionalcheck2 and so on until the first
            // number that is missing; for example 1 and 2 present with 3 absent give two checks.
            // The first ';'-separated part must be a Guid, and values with fewer than three parts
            // are skipped.
            IVisualElementIdentification5 idi = Utilities.VisualElementRepository.FindInstalledElement(elem.TypeName) as IVisualElementIdentification5;
            if (idi != null && idi.HasAttribute("additionalcheck1"))
            {
                for (int i=1;true;i++)
                {
                    if (!idi.HasAttribute("additionalcheck" + i.ToString()))
                        break;
                    string current = idi.GetAttributeValue("additionalcheck" + i.ToString());
                    string[] parts = current.Split(';');
                    if (parts.Length >= 3)
                    {
                        IVisualElemAdditionalCheck check = null;
                        try
                        {
                            check = ComponentManager.Singleton.CreateInstance(new Guid(parts[0])) as IVisualElemAdditionalCheck;
                        }
                        catch (Exception)
                        {
                            // An invalid Guid shows an information box and moves on to the next
                            // numbered attribute.
                            System.Windows.Forms.MessageBox.Show(StringsVisuGenerated.VisuElem_WrongGuidInAttribute, StringsVisuGenerated.VisuElem_Info,
                              System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                            continue;
                        }
                        if (check == null)
                            continue;
                        // The check gets the whole attribute value, the element and the
                        // visualization, and a returned message is stored in the visual message
                        // category.
                        check.Initialize(current, elem,visObj);
                        IMessage m = check.Check();
                        if (m != null)
                        {
                            IMessageCategory messageCategory = (IMessageCategory)ComponentManager.Singleton.CreateInstance(Guids.VisualMessageCategory);
                            SystemInstances.MessageStorage.AddMessage(messageCategory, m);
                        }
                    }
                }
            }
        }
       
    }
}
