using System;
using PELTELOR.ElreVia.ConvertedIECCode;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.VisuGenerated.Visualisation;
using PELTELOR.ElreVia.VisuGenerated;

namespace PELTELOR.ElreVia.VisuGenerated.VisualElement.TypeNode
{
    /// <summary>
    /// Class used by the InstancePathTypeNodeCollector to manipulate arrays containing VisualizationNodes.
    /// </summary>
    [TypeGuid("{FA678BD1-F67D-4017-91E2-E656A584EC72}")]
    sealed class VisualizationNodeProcessor
        :IVisualizationNodeProcessorDelegate
    {
        private IVisualisationFactory _visualisationFactory;
        private VisualisationFactoryCreateArguments _createArguments;

        internal static VisualizationNodeProcessor CreateInstance(IVisualisationFactory visualisationFactory, VisualisationFactoryCreateArguments createArguments)
        {
            VisualizationNodeProcessor visualizationNodeProcessor = new VisualizationNodeProcessor();
            visualizationNodeProcessor.Initialize(visualisationFactory, createArguments);
            return visualizationNodeProcessor;
        }

        /// <summary>
        /// Initializes the class. Sets anything that must be intialized (e.g. called constructors of refered classes)
        /// </summary>
        /// <param name="visualisationFactory"></param>
        /// <param name="createArguments"></param>
        public void Initialize(IVisualisationFactory visualisationFactory, IVisualisationFactoryCreateArguments createArguments)
        {
            _visualisationFactory = visualisationFactory;
            // createArguments must be a VisualisationFactoryCreateArguments; otherwise the cast
            // throws.
            _createArguments = (VisualisationFactoryCreateArguments)createArguments;

        }

        /// <summary>
        /// Creates the array.
        /// </summary>
        /// <param name="iChildCount">Number of elements of the array.</param>
        /// <returns>the created array.</returns>
        public object CreateArray(int iChildCount)
        {
            // Slots start as null; the caller fills each one by CreateArrayElement or
            // StoreArrayElement.
            return new IVisualisationIEC[iChildCount];
        }

        /// <summary>
        /// Instantiades an element of type IVisualisationIEC.
        /// The element may be added to the given array.
        /// </summary>
        /// <param name="array"></param>
        /// <param name="iIndex"></param>
        /// <param name="iProjectHandle"></param>
        /// <param name="gdVisualObject"></param>
        /// <param name="stVisualizationName"></param>
        /// <returns>the created element.</returns>
        public object CreateArrayElement(object array, int iIndex, int iProjectHandle, Guid gdVisualObject, string stVisualizationName)
        {
            // array must be the IVisualisationIEC[] made by CreateArray, and iIndex must be within
            // it.
            IVisualisationIEC[] iVisualizationIECs = (IVisualisationIEC[])array;
            // A new argument object is built from the stored ones for each element, and only it
            // receives this element's visual object and project handle.
            VisualisationFactoryCreateArguments createArguments = new VisualisationFactoryCreateArguments(_createArguments);
            createArguments.VisualObject = gdVisualObject;
            createArguments.VisuContainingProjectHandle = iProjectHandle;
            IVisualisationIEC visualizationElement = _visualisationFactory.CreateVisualization(createArguments);
            iVisualizationIECs[iIndex] = visualizationElement;
            return visualizationElement;
        }

        /// <summary>
        /// Processes the frame parameters of a visualisation.
        /// </summary>
        /// <param name="referencingVisualisation"></param>
        /// <param name="referencedVisualisation"></param>
        /// <param name="visualisationParameters"></param>
        public void ProcessVisualizationParameters(IVisualisationIEC referencingVisualisation, object referencedVisualisation, IVisualisationParameters2 visualisationParameters)
        {
            // Parameters are applied only when both sides support parameter access; otherwise
            // nothing happens. The referencing side must also be IVisualisationIECParameterAccess3
            // and the parameters IVisualisationParameters3, or the casts throw.
            if (referencedVisualisation is IVisualisationIECParameterAccess && referencingVisualisation is IVisualisationIECParameterAccess)
            {
                IVisualisationIECParameterAccess parameterAccess = (IVisualisationIECParameterAccess)referencedVisualisation;
                IVisualisationIECParameterAccess3 parameterAccess2 = (IVisualisationIECParameterAccess3)referencingVisualisation;
                IVisualisationParameters3 frameParameters = (IVisualisationParameters3)parameterAccess2.ResolveParameters((IVisualisationParameters3)visualisationParameters, (IVisualisationIEC)parameterAccess);
                parameterAccess.FrameParameters = frameParameters;
            }
        }

        /// <summary>
        /// Stores a child element in the array.
        /// </summary>
        /// <param name="array"></param>
        /// <param name="iIndex"></param>
        /// <param name="arrayElement"></param>
        public void StoreArrayElement(object array, int iIndex, object arrayElement)
        {
            IVisualisationIEC[] iVisualizationIECs = (IVisualisationIEC[])array;
            // The element must be an IVisualisationIEC, such as the DummyVisualization the
            // collector stores; otherwise the cast throws.
            IVisualisationIEC visualizationElement = (IVisualisationIEC)arrayElement;
            iVisualizationIECs[iIndex] = visualizationElement;
        }
    }
}
