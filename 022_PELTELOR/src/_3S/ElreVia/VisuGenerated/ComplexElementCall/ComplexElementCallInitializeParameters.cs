using PELTELOR.ElreVia.ConvertedIECCode;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualObject;
using System;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisuGenerated.ComplexElementCall
{
    /// <summary>
    ///  Parameters for the Initialize method on the IComplexElementCallElement.
    ///  <para>Jumbo-Interface for interface versions 1 to 3.</para>
    /// </summary>
    [TypeGuid("{D9254C7E-C67E-4379-84C9-F108B530B39C}")]
    sealed internal class ComplexElementCallInitializeParameters : IComplexElementCallInitializeParameters3
    {
        #region IComplexElementCallInitializeParameters3

        #region IComplexElementCallInitializeParameters2.OnlineApplication

        /// <summary>
        /// Returns the online application.
        /// </summary>
        public Guid OnlineApplication
        {
            // Returns the value passed to the last Initialize call, which copies it from the
            // create arguments in the second overload.
            get { return this._gdOnlineApplication; }
        }
        /// <summary>
        /// Reads as -1 until one of the Initialize overloads has run.
        /// </summary>
        public int VisuContainingProjectHandle
        {
            get { return _iVisuContainingProjectHandle;}
        }


        #endregion

        #region IComplexElementCallInitializeParameters.VisualizationInstance

        /// <summary>
        /// Returns the visualization instance. 
        /// </summary>
        public IGeneratedVisualizationInstance VisualizationInstance
        {
            get { return _instance; }
        }

        #endregion

        #region IComplexElementCallInitializeParameters.ElementObjectFactory

        /// <summary>
        /// Returns the element object factory. 
        /// </summary>
        public IGeneratedElementObjectFactory ElementObjectFactory
        {
            get { return _elementObjectFactory; }
        }

        #endregion

        #region IComplexElementCallInitializeParameters.AssemblyObjectFactory

        /// <summary>
        /// Returns the assembly object factory. 
        /// </summary>
        public IGeneratedAssemblyObjectFactory AssemblyObjectFactory
        {
            get { return _assemblyObjectFactory; }
        }

        #endregion

        #region IComplexElementCallInitializeParameters.EnumValueLookup

        /// <summary>
        /// Returns the enum value lookup. 
        /// </summary>
        public IEnumValueLookup EnumValueLookup
        {
            get { return _enumValueLookup; }
        }

        #endregion

        #region IComplexElementCallInitializeParameters.TypeLookup

        /// <summary>
        /// Returns the type lookup. 
        /// </summary>
        public ITypeNodeCollector TypeNodeCollector
        {
            get { return _typeNodeCollector; }
        }

        #endregion

        #region IComplexElementCallInitializeParameters.VisualizationData

        /// <summary>
        /// Returns the visualization data. 
        /// </summary>
        public IVisualizationData VisualizationData
        {
            get { return _visualizationData; }
        }

        #endregion

        #region IComplexElementCallInitializeParameters.VisuOnlineManager

        /// <summary>
        /// Returns the visualization online manager. 
        /// </summary>
        public IVisuOnlineManagerInitialized VisuOnlineManager
        {
            get { return _visuOnlineManager; }
        }

        #endregion

        #region IComplexElementCallInitializeParameters.VisuMessageManager

        /// <summary>
        /// Returns the visualization message manager. 
        /// </summary>
        public IVisuMessageManager VisuMessageManager
        {
            get { return _visuMessageManager; }
        }

        #endregion

        #region ISourcePosition
        /// <summary>
        /// Returns the value of the current top level visual object position.
        /// Used for creating ExpressionResults.
        /// </summary>
        public Int32 TopLevelPosition
        {
            // Returns the value passed as iTopLevelPositionOrID, unchanged.
            get { return _iTopLevelPositionOrID; }
        }
        /// <summary>
        /// Returns the value of the current visual element cookie.
        /// </summary>
        public Int64 SourcePosition
        {
            get { return _lSourcePosition; }
        }

        #region IComplexElementCallInitializeParameters.Initialize

        /// <summary>
        /// Initialize the parameters for the initialize phase of the IComplexElementCallElement.
        /// </summary>
        /// <param name="gdOnlineApplication">
        /// The application that accesses the variables.
        /// </param>
        /// <param name="iVisuContainingProjectHandle">
        /// The visu manager handle of the project.
        /// </param>        
        /// <param name="instance">
        /// The hosting visualization instance of the element.
        /// </param>
        /// <param name="elementObjectFactory">
        /// Factory that can create visualization element objects.
        /// </param>
        /// <param name="assemblyObjectFactory">
        /// Factory that can create assemblies.
        /// </param>
        /// <param name="enumValueLookup">
        /// Lookup class for enum values.
        /// </param>
        /// <param name="typeNodeCollector">
        /// Collects type nodes.
        /// </param>
        /// <param name="visualizationData">
        /// The visualization data.
        /// </param>
        /// <param name="visuOnlineManager">
        /// The visualization online manager.
        /// </param>
        /// <param name="visuMessageManager">
        /// The visualization message manager.
        /// </param>
        /// <param name="iTopLevelPositionOrID">
        /// See <see cref="TopLevelPosition"/> for details.
        /// </param>
        /// <param name="lSourcePosition">
        /// See <see cref="SourcePosition"/> for details.
        /// </param>
        public void Initialize(
            Guid gdOnlineApplication,
            int iVisuContainingProjectHandle,
            IGeneratedVisualizationInstance instance,
            IGeneratedElementObjectFactory elementObjectFactory,
            IGeneratedAssemblyObjectFactory assemblyObjectFactory,
            IEnumValueLookup enumValueLookup,
            ITypeNodeCollector typeNodeCollector,
            IVisualizationData visualizationData,
            IVisuOnlineManagerInitialized visuOnlineManager,
            IVisuMessageManager visuMessageManager,
            int iTopLevelPositionOrID,
            long lSourcePosition)
        {
            // Stores every argument as given, with no null checks, so each getter returns exactly
            // what was passed here. This overload does not touch _createArguments or
            // _visualObject: after it they are null, or still hold the values from an earlier call
            // of the other overload.
            this._gdOnlineApplication = gdOnlineApplication;
            this._iVisuContainingProjectHandle = iVisuContainingProjectHandle;
            this._instance = instance;
            this._elementObjectFactory = elementObjectFactory;
            this._assemblyObjectFactory = assemblyObjectFactory;
            this._enumValueLookup = enumValueLookup;
            this._typeNodeCollector = typeNodeCollector;
            this._visualizationData = visualizationData;
            this._visuOnlineManager = visuOnlineManager;
            this._visuMessageManager = visuMessageManager;
            this._iTopLevelPositionOrID = iTopLevelPositionOrID;
            this._lSourcePosition = lSourcePosition;
        }

        /// <summary>
        /// Fills most values from createArguments and keeps createArguments and visualObject for
        /// GetCreateArguments and GetVisualObject. createArguments must not be null, because every
        /// line below reads from it. typeNodeCollector, visuOnlineManager and both positions are
        /// passed separately and not read from createArguments.
        /// </summary>
        public void Initialize(
            IVisualisationFactoryCreateArguments createArguments,
            IVisualObject visualObject,
            ITypeNodeCollector typeNodeCollector,
            IVisuOnlineManagerInitialized visuOnlineManager,
            int iTopLevelPositionOrID,
            long lSourcePosition)
        {
            _createArguments = createArguments;
            _visualObject = visualObject;

            this._gdOnlineApplication = createArguments.OnlineApplication;
            this._iVisuContainingProjectHandle = createArguments.VisuContainingProjectHandle;
            this._instance = createArguments.VisualizationInstance;
            this._elementObjectFactory = createArguments.ElementObjectFactory;
            this._assemblyObjectFactory = createArguments.AssemblyObjectFactory;
            this._enumValueLookup = createArguments.EnumValueLookup;
            this._typeNodeCollector = typeNodeCollector;
            // Read from the instance, not from createArguments.
            // createArguments.VisualizationInstance must therefore be non-null here, or this line
            // throws.
            this._visualizationData = _instance.VisualizationData;
            this._visuOnlineManager = visuOnlineManager;
            this._visuMessageManager = createArguments.VisuMessageManager;
            this._iTopLevelPositionOrID = iTopLevelPositionOrID;
            this._lSourcePosition = lSourcePosition;
        }

        /// <summary>
        /// Returns null unless the second Initialize overload has run.
        /// </summary>
        public IVisualisationFactoryCreateArguments GetCreateArguments()
        {
            return _createArguments;
        }

        public IVisualObject GetVisualObject()
        {
            return _visualObject;
        }

        IVisualisationFactoryCreateArguments _createArguments;
        IVisualObject _visualObject;
        #endregion
        
        #endregion

        #endregion

        #region Member
        Guid _gdOnlineApplication;
        /// <summary>
        /// The -1 stays visible until an Initialize overload overwrites it.
        /// </summary>
        int _iVisuContainingProjectHandle = -1;
        IGeneratedVisualizationInstance _instance;
        IGeneratedElementObjectFactory _elementObjectFactory;
        IGeneratedAssemblyObjectFactory _assemblyObjectFactory;
        IEnumValueLookup _enumValueLookup;
        ITypeNodeCollector _typeNodeCollector;
        IVisualizationData _visualizationData;
        IVisuOnlineManagerInitialized _visuOnlineManager;
        IVisuMessageManager _visuMessageManager;
        int _iTopLevelPositionOrID;
        long _lSourcePosition;
        #endregion
    }
}
