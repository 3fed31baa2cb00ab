using System;
using PELTELOR.ElreVia.ConvertedIECCode;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisuGenerated.Visualisation
{
    /// <summary>
    /// Create arguments
    /// </summary>
    public sealed class VisualisationFactoryCreateArguments : IVisualisationFactoryCreateArguments
    {
        /// <summary>
        /// Every value is taken from the template in the constructor. Only the two project handles
        /// and the visual object id have setters; everything else is read-only afterwards.
        /// </summary>
        int                                _iOnlineApplicationProjectHandle;
        int                                _iVisuContainingProjectHandle;
        IGeneratedVisualizationInstance    _visualizationInstance;
        IGeneratedElementObjectFactory     _elementObjectFactory;
        IGeneratedAssemblyObjectFactory    _assemblyObjectFactory;
        IEnumValueLookup                   _enumValueLookup;
        IGlobalContext                     _globalContext;
        IVisuOnlineManager                 _visuOnlineManager;
        IVisuMessageManager                _visuMessageManager;

        /// <summary>
        /// Copies each value from the template once. Guids and ints are copied by value. Interface
        /// members refer to the same objects as the template, so state changes on those objects are
        /// visible through both.
        /// </summary>
        internal VisualisationFactoryCreateArguments(IVisualisationFactoryCreateArguments template)
        {
            _gdVisualObject         = Guid.Empty;
            _gdOnlineApplication    = Guid.Empty;
            _gdVisuSearchApplication= Guid.Empty;

            _iOnlineApplicationProjectHandle = template.OnlineApplicationProjectHandle;
            _iVisuContainingProjectHandle = template.VisuContainingProjectHandle;
            _gdVisualObject          = template.VisualObject;            
            _gdOnlineApplication     = template.OnlineApplication;
            _gdVisuSearchApplication = template.VisuSearchApplication;
            _visualizationInstance   = template.VisualizationInstance;      
            _elementObjectFactory    = template.ElementObjectFactory;      
            _assemblyObjectFactory   = template.AssemblyObjectFactory;    
            _enumValueLookup         = template.EnumValueLookup;           
            _globalContext           = template.GlobalContext;             
            _visuOnlineManager       = template.VisuOnlineManager;    
            _visuMessageManager      = template.VisuMessageManager;              
        }

        /// <summary>
        /// The object (e.g. vis-object) as guid
        /// </summary>
        private Guid _gdVisualObject;

        /// <summary>
        /// The online project that is connected to the visu
        /// </summary>
        private Guid _gdOnlineApplication;

        /// <summary>
        /// The application in which the VisuApplication object is located
        /// </summary>
        private Guid _gdVisuSearchApplication;

        /// <summary>
        /// Gets/sets the project handle of the online application that is visualized
        /// </summary>
        public int OnlineApplicationProjectHandle
        {
            get
            {
                return _iOnlineApplicationProjectHandle;
            }
            set
            {
                // No range check is made; any int is accepted as a handle.
                _iOnlineApplicationProjectHandle = value;
            }
        }

        /// <summary>
        /// Gets/sets the id of the vis-object
        /// </summary>
        public Guid VisualObject 
        {
            get
            {           
                return _gdVisualObject;
            }
            set
            {                
                // Replacing the id here does not change the template it was copied from.
                _gdVisualObject = value;
            }
        }

        /// <summary>
        /// Gets the id of the online application (PlCProgLib->Project->Application->Object/Nr)
        /// </summary>
        public Guid OnlineApplication { get { return _gdOnlineApplication; } }

        /// <summary>
        /// Gets the visualisation instance
        /// </summary>
        public IGeneratedVisualizationInstance VisualizationInstance { get { return _visualizationInstance; } }

        /// <summary>
        /// Gets the factory which is used to create instances of generated visu elements
        /// </summary>
        public IGeneratedElementObjectFactory ElementObjectFactory { get { return _elementObjectFactory; } }
            
        /// <summary>
        /// Gets the factory used to create assembly objects
        /// </summary>
        public IGeneratedAssemblyObjectFactory AssemblyObjectFactory { get { return _assemblyObjectFactory; } }

        /// <summary>
        /// Gets the factory used to create assembly objects.
        /// </summary>
        public IVisuGeneratedAssemblyObjectFactory VisuAssemblyObjectFactory { get { return (IVisuGeneratedAssemblyObjectFactory)_assemblyObjectFactory; } }

        /// <summary>
        /// Gets the class that is used to access enum values
        /// </summary>
        public IEnumValueLookup EnumValueLookup { get { return _enumValueLookup; } }

        /// <summary>
        /// Gets the global context
        /// </summary>
        public IGlobalContext GlobalContext { get { return _globalContext; } }
        
        
        /// <summary>
        /// Gets the visualisation global online manager object
        /// </summary>
        public IVisuOnlineManager VisuOnlineManager { get { return _visuOnlineManager; } }

        /// <summary>
        /// Gets the message manager
        /// </summary>
        public IVisuMessageManager VisuMessageManager { get { return _visuMessageManager; } }

        /// <summary>
        /// Gets/sets the project handle of the Vis-object container
        /// </summary>
        public int VisuContainingProjectHandle
        {
            get
            {
                return _iVisuContainingProjectHandle;
            }            
            set
            {
                // Like OnlineApplicationProjectHandle, any int is accepted.
                _iVisuContainingProjectHandle = value;
            }
        }    

        /// <summary>
        /// Gets the id of the Application in which the VisuApplication object is located
        /// </summary>
        public Guid VisuSearchApplication
        {
            get
            {
                return _gdVisuSearchApplication;
            }
        }
    }
}
