using System;
using System.Diagnostics;

using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.ConvertedIECCode;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.VisuGenerated;
using PELTELOR.ElreVia.VisuGenerated.Assignments;
using PELTELOR.ElreVia.VisuGenerated.ComplexElementCall;
using PELTELOR.ElreVia.VisuGenerated.Online;
using PELTELOR.ElreVia.VisuGenerated.Visualisation;

namespace PELTELOR.ElreVia.VisuGenerated.VisualElement.TypeNode
{
    /// <summary>
    /// Concrete ITypeNodeCollector to be used by the VM and preview editor.
    /// </summary>
    [TypeGuid("{A7420CE9-92D6-4820-9FFB-7546130B34A7}")]
    public class TypeNodeCollectorComplete : PELTELOR.ElreVia.VisuGenerated.VisualElement.TypeNode.TypeNodeCollector, ITypeNodeCollector4
    {
        #region locals
        /// <summary>
        /// Visualisation passed to Initialize. Its create arguments supply the VisualizationData
        /// for unchecked update assignments, and it is the referencing side when frame parameters
        /// of array entries are resolved.
        /// </summary>
        VisualisationIec _visualisationIec = null;                  //!< The visualisation that owns the elements and provides the resources

        IVisualObjectSearchAlgorithms2 _visualObjectSearchAlgorithms2 = null;   //!< VisualObject search algorithms

        /// <summary>
        /// Reset in BeforeCollection. AfterCollection acts only when both this and _dynamicArray
        /// were set during the same element.
        /// </summary>
        IComplexElementCallInitialized _complexElementCallInitialized = null; //!< Set in case one of the processed elements returns an 'IComplexElementCallInitialized'.
        object[] _dynamicArray=null; //!< Set in case a dynamic array node has been handled.
        
        private IVisualizationNodeProcessorDelegate _visualizationNodeProcessorDelegate=null;// !< Delegate for processing VisualizationNodes.
        /// <summary>
        /// The Delegate for processing the ComplexElementCalls.
        /// </summary>
        private IComplexElementCallProcessorDelegate _complexElementCallProcessorDelegate=null;// !< Delegate for processing the ComplexElementCalls.
        #endregion

        /// <summary>
        /// Initializes the ITypeNodeCollector to be used by the VM, the online-simulation and the preview editor.
        /// </summary>
        /// <param name="createArguments"></param>
        /// <param name="visualObjectSearchAlgorithms2"></param>
        /// <param name="visualisationIec"></param>
        /// <param name="dynamicArrayProcessorDelegate"></param>
        public void Initialize(IVisualisationFactoryCreateArguments createArguments, IVisualObjectSearchAlgorithms2 visualObjectSearchAlgorithms2, IVisualisationIEC visualisationIec, IDynamicArrayProcessorDelegate dynamicArrayProcessorDelegate, IVisualizationNodeProcessorDelegate visualizationNodeProcessorDelegate, IComplexElementCallProcessorDelegate complexElementCallProcessorDelegate)
        {
            // This delegate is used for every visualization node array, so it is required up
            // front.
            if(visualizationNodeProcessorDelegate==null)
                throw new ArgumentNullException("visualizationNodeProcessorDelegate");
            base.Initialize(createArguments, dynamicArrayProcessorDelegate);

            _visualObjectSearchAlgorithms2 = visualObjectSearchAlgorithms2;
            // The argument must be a VisualisationIec or null; any other IVisualisationIEC
            // implementation makes this cast throw.
            _visualisationIec = (VisualisationIec)visualisationIec;
            _visualizationNodeProcessorDelegate=visualizationNodeProcessorDelegate;
            _complexElementCallProcessorDelegate=complexElementCallProcessorDelegate;
        }

        #region overriden virtual methods
        /// <summary>
        /// Initializes data for collection of a new visualisation element
        /// </summary>
        protected override void BeforeCollection()
        {
            // Reset per element so that an initializer or array found while collecting a previous
            // element is never preprocessed with this one.
            _complexElementCallInitialized = null;
            _dynamicArray = null;
        }

        /// <summary>
        /// Lets the complex element call preprocess the dynamic array at the end of collection of a new visualisation element
        /// </summary>
        protected override void AfterCollection()
        {
            // Needs both an initializer from BasicTypeNodeSpecialHandling and an object[] from
            // DynamicArrayNodeHandled. The array is passed by ref so the initializer may replace
            // it, and the replacement stays in _dynamicArray.
            if (_complexElementCallInitialized != null && _dynamicArray != null)
            {
                _complexElementCallInitialized.PreprocessDynamicArray(ref _dynamicArray);
            }
        }
        
        /// <summary>
        /// Handles the case where the TypeNode represents a dynamic array.
        /// Must be overriden by classes that collect assignments from the TypeNode tree
        /// and the dynamic array is initialized by assignments.
        /// </summary>
        protected override void DynamicArrayNodeHandled(IDynamicArrayNode node, object array)
        {
            // Arrays of value types such as int[] are not object[] and are ignored here, so they
            // never reach PreprocessDynamicArray. Arrays of reference types pass through array
            // covariance.
            if (array is object[])
            {
                _dynamicArray = array as object[];
            }
        }

        /// <summary>
        /// Builds one slot per child. Each child names a referenced visualization, which is created
        /// and given its resolved frame parameters. bPreventAssignment is always false here.
        /// </summary>
        protected override object GetVisualizationNodeInDynamicArrayAssignments(ITypeNode tnNodeParent, out bool bPreventAssignment)
        {
            int iChildCount = tnNodeParent.ChildCount;

            // Sized to the full child count before the loop so that slot i always belongs to child
            // i. Every slot gets filled, with a DummyVisualization when the reference is not
            // found.
            object createdArray=_visualizationNodeProcessorDelegate.CreateArray(iChildCount);
            
            bPreventAssignment = false;
            // These asserts run only in prerelease builds. The collector construction below relies
            // on the same two conditions in every build.
            if (PrereleaseChecks.IsPrerelease)
            {
                PrereleaseChecks.Assert(CreateArguments.VisualizationInstance != null, "Visualizationinstance necessary for collecting frames");//Should have been checked by VM
                VisualizationData visuData = CreateArguments.VisualizationInstance.VisualizationData as VisualizationData;
                PrereleaseChecks.Assert(visuData != null, "VisualizationData necessary for collecting frames");
            }

            for (int i = 0; i < iChildCount; i++)
            {
                // Every child of this parent must be an IVisualizationNode; otherwise the cast
                // throws.
                IVisualizationNode childNode = (IVisualizationNode)tnNodeParent.GetChild(i);
                // The collector uses the child's source position, while
                // frameParameters.SourcePosition and the not-found error use the parent's.
                FrameParametersCollector collector = new FrameParametersCollector(DetermineSourcePosition(childNode), CreateArguments.VisuMessageManager, (VisualizationData)CreateArguments.VisualizationInstance.VisualizationData);

                int iProjectHandle;
                Guid guidVisu;
                // getting the ID of the referenced visualization
                bool bFound = _visualObjectSearchAlgorithms2.FindVisualization(childNode.ReferencedVisualization, _createArguments.VisuContainingProjectHandle,
                                                                                _createArguments.VisuSearchApplication, out iProjectHandle, out guidVisu);
                if (bFound)
                {
                    // The delegate stores the element into slot i itself. If it returns something
                    // that is not IVisualisationIEC, the 'as' yields null and that null is passed
                    // on to CollectAssignments.
                    object arrayChildElement=_visualizationNodeProcessorDelegate.CreateArrayElement(createdArray,i,iProjectHandle, guidVisu,childNode.ReferencedVisualization);
                    IVisualisationIEC visualizationElement = arrayChildElement as IVisualisationIEC;
                    // getting the parametres of the visualization and the alarm configuration
                    VisualisationParameters frameParameters = collector.CollectAssignments(childNode, iProjectHandle, guidVisu, visualizationElement);
                    frameParameters.ReferencedVisualization = childNode.ReferencedVisualization;
                    frameParameters.SourcePosition = DetermineSourcePosition(tnNodeParent);
                    // Resolved with _visualisationIec as the referencing visualisation.
                    _visualizationNodeProcessorDelegate.ProcessVisualizationParameters(_visualisationIec,arrayChildElement,frameParameters);
                }
                else
                {
                    // A missing visualization is reported, not thrown, so the remaining children
                    // are still processed.
                    string stErrMessage = string.Format(StringsVisuGenerated.ReferencedVisuNotFound_Error, childNode.ReferencedVisualization);
                    long lPosErr = DetermineSourcePosition(tnNodeParent);
                    CreateArguments.VisuMessageManager.AddError(stErrMessage, lPosErr);
                    _visualizationNodeProcessorDelegate.StoreArrayElement(createdArray,i, new DummyVisualization(CreateArguments));
                } //else if (bFound)
            } // for (int i = 0; i < iChildCount; i++)
            return createdArray;
        }

        /// <summary>
        /// Add an update assignment, that belongs to a dynamic array.
        /// </summary>
        /// <param name="typeNode">IBasicTypeNode or similar with the value.</param>
        /// <param name="lId">Encoded VisualizationVariable Id.</param>
        /// <param name="stCompletePath">Relative Path to the variable in visualization context.</param>
        /// <param name="value">The value, that should be assigned.</param>
        /// <param name="lSourcePosition">Source position in visucode</param>
        protected override void AddUpdateAssignmentIfNecessaryUnchecked(ITypeNode typeNode,long lId, string stCompletePath, object value, long lSourcePosition)
        {
            bool bExpressionAllowed = IsExpressionAllowed(typeNode);
            UpdateAssignment updateAssignment = new UpdateAssignment();
            // The value's string form is used as the online variable expression, so value must not
            // be null. The VisualizationData comes from _visualisationIec's create arguments, not
            // from this collector's own.
            OnlineVarRefCreateArguments createArguments = new OnlineVarRefCreateArguments(value.ToString(),_createArguments.OnlineApplication, null);
            // Expression resolving parameter
            VisualizationData visuData = (VisualizationData)_visualisationIec.CreateArguments.VisualizationInstance.VisualizationData;
            updateAssignment.Initialize(lId, createArguments, stCompletePath, visuData, bExpressionAllowed, lSourcePosition, typeNode.Type.Name);
            _updateAssignments.Add(updateAssignment);
        }

        /// <summary>
        /// Add an update assignment, that neither belongs to initialize assignments nor arrays.
        /// </summary>
        /// <param name="typeNode">IBasicTypeNode or similar with the value.</param>
        /// <param name="lId">Encoded VisualizationVariable Id.</param>
        /// <param name="stCompletePath">Relative Path to the variable in visualization context.</param>
        /// <param name="value">The value, that should be assigned.</param>
        /// <param name="lSourcePosition">Source position in visucode</param>
        protected override void AddUpdateAssignmentIfNecessary(ITypeNode typeNode, long lId, string stCompletePath, object value, long lSourcePosition)
        {
            bool bExpressionAllowed = IsExpressionAllowed(typeNode);
            UpdateAssignment updateAssignment = new UpdateAssignment();
            // not online: create an update assignment
            object constVal = null;
            // constants can just be assigned faster
            if (ConstantChecker.IsConstant(value.ToString(), out constVal))
            {
                updateAssignment.Initialize(lId, value, stCompletePath, CreateArguments.VisualizationInstance.VisualizationData, bExpressionAllowed, lSourcePosition, typeNode.Type.Name);
            }
            else
            {
                updateAssignment.Initialize(CreateArguments.OnlineApplication, lId, value, stCompletePath, _visualisationIec, CreateArguments.VisuMessageManager, CreateArguments.VisualizationInstance.VisualizationData,
                    lSourcePosition, typeNode.Type.Class, _bIgnoreOnlineExpressionErrors, bExpressionAllowed, typeNode.Type.Name);
                // Only online-resolved assignments get an exact type.
                updateAssignment.ExactType = GetExactType(typeNode);
            }
            _updateAssignments.Add(updateAssignment);
        }

        /// <summary>
        /// Processes basic type nodes that need special hanling.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        protected override bool BasicTypeNodeSpecialHandling(IBasicTypeNode node)
        {
            Debug.Assert(node!=null);//guaranteed by TypeNodeCollector
            // checking for a complexelement init provider
            if (node.Attributes.HasAttribute("visucodeconversion_complexelement_initprovider"))
            {
                string stInitProviderGuid = node.Attributes.GetAttributeValue("visucodeconversion_complexelement_initprovider");
                // Null for a malformed GUID or when creation throws.
                object componentInstance = CreateObjectByGuid(stInitProviderGuid);
                // Passed by ref: the delegate may replace the instance, and the replacement is
                // what gets assigned and initialized.
                bool bIsValid=_complexElementCallProcessorDelegate.IsValidInstance(ref componentInstance);
                if (bIsValid)
                {
                    AddAssignment(node, componentInstance);
                    long localTopLevelPosition = DetermineSourcePosition(node);
                    ComplexElementCallInitializeParameters parameters = new ComplexElementCallInitializeParameters();
                    // Both the whole element's TopLevelPosition and this node's own position are
                    // passed.
                    parameters.Initialize(CreateArguments, null, this, (IVisuOnlineManagerInitialized)CreateArguments.VisuOnlineManager, TopLevelPosition, localTopLevelPosition);
                    // Tested first so that an instance implementing both interfaces gets the
                    // variant that also receives node.Value. A valid instance implementing neither
                    // is assigned but not remembered, so AfterCollection skips it.
                    if (componentInstance is IComplexElementCallInitialized2)
                    {
                        IComplexElementCallInitialized2 icp = (IComplexElementCallInitialized2)componentInstance;
                        icp.Initialize(parameters,node.Value);// must be called prior to Complex Element initialized
                        _complexElementCallInitialized = icp;
                    }
                    else if (componentInstance is IComplexElementCallInitialized)
                    {
                        IComplexElementCallInitialized icp = (IComplexElementCallInitialized)componentInstance;
                        icp.Initialize(parameters);
                        _complexElementCallInitialized = icp;
                    }
                }
                else if (componentInstance==null)
                {
                    string stErrorMessage = String.Format(StringsVisuGenerated.InvalidAttributeValue_Error, stInitProviderGuid, "visucodeconversion_complexelement_initprovider");
                    long lPosition = DetermineSourcePosition(node);
                    CreateArguments.VisuMessageManager.AddError(stErrorMessage, lPosition);

                }
                else
                {
                    string stErrorMessage = String.Format(StringsVisuGenerated.NoIComplexElementCall_Message, stInitProviderGuid);
                    long lPosition = DetermineSourcePosition(node);
                    CreateArguments.VisuMessageManager.AddError(stErrorMessage, lPosition);
                }
                return true;
            }
            else if (HandleApplication(node))
                return true;
            else if (HandleAttachedElementInstance(node))
                return true;
            else if (HandleNamedColorIf(node, true))
                return true;
            return false;
        }

        /// <summary>
        /// Processes structured type nodes that need special hanling.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        protected override bool StructuredTypeNodeSpecialHandling(IStructuredTypeNode node)
        {
            // Font description wins over gradient color when both could claim the node.
            if (HandleFontDescriptionIf(node, true))
                return true;
            if (HandleNamedColorForGradient(node, true))
                return true;
            return false;
        }

        protected override bool IsCollectingInitAssignmentsOnly()
        {
            // False: this collector also produces update assignments, not just init assignments.
            return false;
        }

        /// <summary>
        /// Creates an object from the GUID
        /// </summary>
        /// <param name="stGuid"></param>
        /// <returns>the created object, null otherwise</returns>
        private object CreateObjectByGuid(String stGuid)
        {
            // Any exception, whether a bad GUID format, a null string or a failure inside
            // CreateInstance, yields null. The caller reports that as an invalid attribute value.
            try
            {
                Guid guid = new Guid(stGuid);
                return ComponentManager.Singleton.CreateInstance(guid);
            }
            catch
            {
                return null;
            }
        }
        #endregion
    }
}
