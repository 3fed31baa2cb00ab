/*
 * Holds the project handle, GUIDs and generated-code and runtime services passed to a
 * visualisation factory. The internal constructor sets everything once, and the getters of
 * IVisualisationFactoryCreateArguments then return it unchanged, since the class has no setters.
 * Two extra values, the containing project handle and the search application, start equal to the
 * online application's values.
 */
namespace PELTELOR.ElreVia.VisualElem
{
	#region using
	using System;
	using PELTELOR.ElreVia.VisuGenerated;
	using PELTELOR.ElreVia.ConvertedIECCode;
	#endregion

	/// <summary>
	/// Sealed and internal, so only this assembly can create it; other code sees it only through
	/// the interface.
	/// </summary>
	internal sealed class VisualisationFactoryCreateArguments: IVisualisationFactoryCreateArguments
	{
		private int _iOnlineApplicationProjectHandle;
		private int _iVisuContainingProjectHandle;
		private Guid _gdVisualObject = Guid.Empty;
		private Guid _gdOnlineApplication = Guid.Empty;
		private Guid _gdVisuSearchApplication = Guid.Empty;
		private IGeneratedVisualizationInstance _visualizationInstance;
		private IGeneratedElementObjectFactory _elementObjectFactory;
		private IGeneratedAssemblyObjectFactory _assemblyObjectFactory;
		private IEnumValueLookup _enumValueLookup;
		private IGlobalContext _globalContext;
		private IVisuOnlineManager _visuOnlineManager;
		private IVisuMessageManager _visuMessageManager;

		/// <summary>
		/// No argument is checked, so a null service passed in is stored and later returned as null
		/// by its getter.
		/// </summary>
		internal VisualisationFactoryCreateArguments(int iOnlineApplicationProjectHandle, Guid gdVisualObject, Guid gdOnlineApplication,
													IGeneratedVisualizationInstance visualizationInstance, 
													IGeneratedElementObjectFactory elementObjectFactory, 
													IGeneratedAssemblyObjectFactory assemblyObjectFactory,
													IEnumValueLookup enumValueLookup,
													IGlobalContext globalContext,
													IVisuOnlineManager visuOnlineManager,
													IVisuMessageManager visuMessageManager)
		{
			_iOnlineApplicationProjectHandle = iOnlineApplicationProjectHandle;
			_gdVisualObject = gdVisualObject;
			_gdOnlineApplication = gdOnlineApplication;
			_visualizationInstance = visualizationInstance;
			_elementObjectFactory = elementObjectFactory;
			_assemblyObjectFactory = assemblyObjectFactory;
			_enumValueLookup = enumValueLookup;
			_globalContext = globalContext;
			_visuOnlineManager = visuOnlineManager;
			_visuMessageManager = visuMessageManager;

			// The containing project handle and the search application are copied from the online
			// application's handle and GUID. A handle of 7 therefore gives 7 for both
			// OnlineApplicationProjectHandle and VisuContainingProjectHandle, and with no setter
			// they stay equal.
			_iVisuContainingProjectHandle = iOnlineApplicationProjectHandle;
			_gdVisuSearchApplication = gdOnlineApplication;
		}
		#region IVisualisationFactoryCreateArguments Members

		public int OnlineApplicationProjectHandle
		{
			get { return _iOnlineApplicationProjectHandle; }
		}

		public Guid VisualObject
		{
			get { return _gdVisualObject; }
		}

		public Guid OnlineApplication
		{
			get { return _gdOnlineApplication; }
		}

		public IGeneratedVisualizationInstance VisualizationInstance
		{
			get { return _visualizationInstance; }
		}

		public IGeneratedElementObjectFactory ElementObjectFactory
		{
			get { return _elementObjectFactory; }
		}

		public IGeneratedAssemblyObjectFactory AssemblyObjectFactory
		{
			get { return _assemblyObjectFactory; }
		}

		public IEnumValueLookup EnumValueLookup
		{
			get { return _enumValueLookup; }
		}

		public IGlobalContext GlobalContext
		{
			get { return _globalContext; }
		}

		public IVisuOnlineManager VisuOnlineManager
		{
			get { return _visuOnlineManager; }
		}

		public IVisuMessageManager VisuMessageManager
		{
			get { return _visuMessageManager; }
		}
		
		/// <summary>
		/// Equals OnlineApplicationProjectHandle as constructed.
		/// </summary>
		public int VisuContainingProjectHandle
		{
			get{return _iVisuContainingProjectHandle;}
		}

		public Guid VisuSearchApplication
		{
			get{return _gdVisuSearchApplication;}
		}


		#endregion
	}
}
