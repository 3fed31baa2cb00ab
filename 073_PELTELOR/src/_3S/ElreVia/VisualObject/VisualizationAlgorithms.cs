namespace PELTELOR.ElreVia.VisualObject {
	using System;
	using PELTELOR.ElreVia.VisualObject.CodeGeneration;
	using PELTELOR.ElreVia.VisualObject.CodeGeneration.Obsolete;
	using PELTELOR.ElreVia.Core.Objects;
	using PELTELOR.ElreVia.ApplicationObject;
	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Components;
    
	#region Default console helper
	/// <summary>
	/// The default algorithm helper for mapping a reference to an object to its (unique) path and vice versa.
	/// </summary>
	[TypeGuid("{D94606DF-6B19-45C3-AA6E-4F551417DD0C}")]
	public class Before33VisualizationAlgorithmHelper : IVisualObjectSearchAlgorithms {
		
		/// <summary>
		/// Mapps a path to an visualization object.
		/// </summary>
		/// <param name="stPath">Path of the visualization</param>
		/// <param name="iProjectHandle">The project handle of the visualization</param>
		/// <param name="gdObject">The object id of the visualization</param>
		/// <returns>
		/// true if found, else false
		/// </returns>
		public bool FindVisualization (string stPath, out int iProjectHandle, out Guid gdObject) {
			// The lookup without a start project always starts from the primary project's handle.
			// Without a primary project this throws instead of returning false.
			if (SystemInstances.Engine.Projects.PrimaryProject == null) {
				throw new InvalidOperationException("FindVisualization must only be called when there is a primary project");
			}
			return ObjectUtils.FindVisualObjectBefore33(stPath, SystemInstances.Engine.Projects.PrimaryProject.Handle, out iProjectHandle, out gdObject);
		}
		
		/// <summary>
		/// Mapps a visualization object to its unique path.
		/// </summary>
		/// <param name="iProjectHandle">The project handle of the visualization</param>
		/// <param name="gdVisualization">The object id of the visualization</param>
		/// <returns>path</returns>
		public string GetVisualizationPath (int iProjectHandle, Guid gdVisualization) {
			IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(iProjectHandle, gdVisualization);
			// Only the type of the returned stub is checked. A stub of any type that is not visual
			// throws ArgumentException.
			if (!typeof(IVisualObject).IsAssignableFrom(mos.ObjectType)) {
				throw new ArgumentException("Object identification does not point to a visualization");
			}
			return GetVisuFullName(mos);
		}
		
		/// <summary>
		/// Mapps a visualization object to its unique path in a given application context.
		/// </summary>
		/// <param name="iProjectHandle">The project handle of the visualization</param>
		/// <param name="gdVisualization">The object id of the visualization</param>
		/// <param name="iProjectHandleApp">The project handle of the application</param>
		/// <param name="gdApp">The object id of the application</param>
		/// <returns>path</returns>
		public string GetVisualizationPath (int iProjectHandle, Guid gdVisualization, int iProjectHandleApp, Guid gdApp) {
			IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(iProjectHandle, gdVisualization);
			if (!typeof(IVisualObject).IsAssignableFrom(mos.ObjectType)) {
				throw new ArgumentException("Object identification does not point to a visualization");
			}
			// The second stub must be an IApplicationObject, otherwise ArgumentException is thrown
			// before any name is built.
			IMetaObjectStub app = SystemInstances.ObjectMgr.GetMetaObjectStub(iProjectHandleApp, gdApp);
			if (!typeof(IApplicationObject).IsAssignableFrom(app.ObjectType)) {
				throw new ArgumentException("Object identification does not point to a visualization");
			}
			return VisuNameUtilsBefore33.GetFullVisuname(mos, app);
		}
		
		/// <summary>
		/// Returns the display name of the library.
		/// </summary>
		/// <param name="iProjectHandle">The project handle of the library</param>
		/// <returns>Display name of the library</returns>
		public string GetLibraryDisplayName (int iProjectHandle) {
			return ObjectUtils.GetLibraryDisplayName(iProjectHandle);
		}
		
		/// <summary>
		/// Mapps a path to an vsiualizations in from context of another object.
		/// </summary>
		/// <param name="stPath">Path of the visualization</param>
		/// <param name="iSearchingProjectHandle">The project handle of the object to start the search</param>
		/// <param name="iProjectHandle">The project handle of the visualization</param>
		/// <param name="gdObject">The object id of the visualization</param>
		/// <returns>
		/// true if found, else false
		/// </returns>
		public bool FindVisualization (string stPath, int iSearchingProjectHandle, out int iProjectHandle, out Guid gdObject) {
			return ObjectUtils.FindVisualObjectBefore33(stPath, iSearchingProjectHandle, out iProjectHandle, out gdObject);
		}
		
		/// <summary>
		/// Returns the object path name in 3.2.
		/// </summary>
		/// <param name="mos">Meta object</param>
		protected virtual string GetVisuFullName(IMetaObjectStub mos) {
			// Virtual so the caching subclass can swap in the cached name lookup. The
			// application-context overload does not go through here.
			return VisuNameUtilsBefore33.GetFullVisuname(mos);
		}
	}
	

	/// <summary>
	/// The default algorithm helper for mapping a reference to an object to its (unique) path and vice versa.
	/// </summary>
	[TypeGuid("{E5D9579D-F504-427e-B379-68F2685F20E2}")]
	public class Before33CachingVisualizationAlgorithmHelper : Before33VisualizationAlgorithmHelper {
		
		/// <summary>
		/// Returns the object path name in 3.2.
		/// </summary>
		/// <param name="mos">Meta object</param>
		protected override string GetVisuFullName(IMetaObjectStub mos) {
			return VisuNameUtilsBefore33.GetFullVisunameCached(mos, _dictNamespaces);
		}
		
		/// <summary>
		/// Nothing in this class clears the dictionary, so entries live as long as the helper
		/// instance.
		/// </summary>
		private System.Collections.Generic.Dictionary<int, string> _dictNamespaces = new System.Collections.Generic.Dictionary<int, string>();
	}
	#endregion
	
	
	#region Default library acompliant helper 
	/// <summary>
	/// The default algorithm helper for mapping a reference to an object to its (unique) path and vice versa.
	/// </summary>
	[TypeGuid("{A27D413D-C3A5-4A98-8CD6-CAD2D059DA44}")]
	public class VisualizationAlgorithmHelper : IVisualObjectSearchAlgorithms3 {
		
		/// <summary>
		/// Each instance owns its own pre-3.3 helper. Every overload that is not 3.3-specific
		/// delegates to it, so those calls keep pre-3.3 naming, and the plain FindVisualization
		/// still throws without a primary project.
		/// </summary>
		private IVisualObjectSearchAlgorithms _oldAlgos = VisualizationAlgorithmFactory.CreateBefore33Algorithm();
		
		/// <summary>
		/// Mapps a path to an visualization object.
		/// </summary>
		/// <param name="stPath">Path of the visualization</param>
		/// <param name="iProjectHandle">The project handle of the visualization</param>
		/// <param name="gdObject">The object id of the visualization</param>
		/// <returns>
		/// true if found, else false
		/// </returns>
		public bool FindVisualization (string stPath, out int iProjectHandle, out Guid gdObject) {
			int projHandle;
			Guid objId;
			// The result and outputs are passed through unchanged from the pre-3.3 lookup.
			bool result = _oldAlgos.FindVisualization(stPath, out projHandle, out objId);
			iProjectHandle = projHandle;
			gdObject = objId;
			return result;
		}
		
		/// <summary>
		/// Mapps a visualization object to its unique path.
		/// </summary>
		/// <param name="iProjectHandle">The project handle of the visualization</param>
		/// <param name="gdVisualization">The object id of the visualization</param>
		/// <returns>path</returns>
		public string GetVisualizationPath (int iProjectHandle, Guid gdVisualization) {
			return _oldAlgos.GetVisualizationPath(iProjectHandle, gdVisualization);
		}
		
		/// <summary>
		/// Mapps a visualization object to its unique path in a given application context.
		/// </summary>
		/// <param name="iProjectHandle">The project handle of the visualization</param>
		/// <param name="gdVisualization">The object id of the visualization</param>
		/// <param name="iProjectHandleApp">The project handle of the application</param>
		/// <param name="gdApp">The object id of the application</param>
		/// <returns>path</returns>
		public string GetVisualizationPath (int iProjectHandle, Guid gdVisualization, int iProjectHandleApp, Guid gdApp) {
			return ((Before33VisualizationAlgorithmHelper)_oldAlgos).GetVisualizationPath(iProjectHandle, gdVisualization, iProjectHandleApp, gdApp);
		}
		
		/// <summary>
		/// Returns the display name of the library.
		/// </summary>
		/// <param name="iProjectHandle">The project handle of the library</param>
		/// <returns>Display name of the library</returns>
		public string GetLibraryDisplayName (int iProjectHandle) {
			return _oldAlgos.GetLibraryDisplayName(iProjectHandle);
		}
		
		/// <summary>
		/// Mapps a path to an vsiualizations in from context of another object.
		/// </summary>
		/// <param name="stPath">Path of the visualization</param>
		/// <param name="iSearchingProjectHandle">The project handle of the object to start the search</param>
		/// <param name="gdSearchingApplication">The guid of the application to start the search</param>
		/// <param name="iProjectHandle">The project handle of the visualization</param>
		/// <param name="gdObject">The object id of the visualization</param>
		/// <returns>
		/// true if found, else false
		/// </returns>
		public virtual bool FindVisualization (string stPath, int iSearchingProjectHandle, Guid gdSearchingApplication, out int iProjectHandle, out Guid gdObject) {
			// A new LibraryInfoCache per call means no library data is reused between calls.
			return ObjectUtils.FindVisualObject(stPath, iSearchingProjectHandle, gdSearchingApplication, new LibraryInfoCache(), false, 
			                                    out iProjectHandle, out gdObject);
		}

		/// <summary>
		/// Mapps a path to an vsiualizations in from context of another object.
		/// </summary>
		/// <param name="stPath">Path of the visualization</param>
		/// <param name="iSearchingProjectHandle">The project handle of the object to start the search</param>
		/// <param name="iProjectHandle">The project handle of the visualization</param>
		/// <param name="gdObject">The object id of the visualization</param>
		/// <returns>
		/// true if found, else false
		/// </returns>
		public virtual bool FindVisualization (string stPath, int iSearchingProjectHandle, out int iProjectHandle, out Guid gdObject) {
			// Same lookup without an application: Guid.Empty as the searching application, and
			// true for the flag that the application overload passes as false.
			return ObjectUtils.FindVisualObject(stPath, iSearchingProjectHandle, Guid.Empty, new LibraryInfoCache(), true, 
			                                    out iProjectHandle, out gdObject);
		}
		
		/// <summary>
		/// Mapps a visualization object to its unique path in a given application context, should it be accessable from
		/// there, else in context without the application.
		/// </summary>
		/// <param name="iProjectHandle">The project handle of the visualization</param>
		/// <param name="gdVisualization">The object id of the visualization</param>
		/// <param name="iProjectHandleApp">The project handle of the application</param>
		/// <param name="gdApp">The object id of the application</param>
		/// <returns>path</returns>
		public string GetVisualizationPathWithContext (int iProjectHandle, Guid gdVisualization, int iProjectHandleApp, Guid gdApp) {
			IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(iProjectHandle, gdVisualization);
			if (!typeof(IVisualObject).IsAssignableFrom(mos.ObjectType)) {
				throw new ArgumentException("Object identification does not point to a visualization");
			}
			// The application is validated only when both handle and guid are set. A negative
			// handle or an empty guid skips the check, and gdApp is still passed on as given.
			if (iProjectHandleApp >= 0 && gdApp != Guid.Empty) {
				IMetaObjectStub app = SystemInstances.ObjectMgr.GetMetaObjectStub(iProjectHandleApp, gdApp);
				if (!typeof(IApplicationObject).IsAssignableFrom(app.ObjectType)) {
					throw new ArgumentException("Object identification does not point to a visualization");
				}
			}
			// Goes through the two-argument overload, which asks for visualization-only names.
			return GetVisuFullName(mos, gdApp);
		}
		
		/// <summary>
		/// Returns the object path name in 3.3 or greater. If searching application was specified, only applicationwide
		/// visualizations may be found.
		/// </summary>
		/// <param name="mos">Meta object</param>
		/// <param name="gdSearchingApp">Guid of application where the search should be limited to</param>
		protected virtual string GetVisuFullName(IMetaObjectStub mos, Guid gdSearchingApp) {
			// Always requests visualization-only names. GetObjectPathWithContext uses the
			// three-argument overload to pass false.
			return VisuNameUtils.GetFullVisuname(mos, gdSearchingApp, true);
		}

		/// <summary>
		/// Returns the object path name in 3.3 or greater.
		/// </summary>
		/// <param name="mos">Meta object</param>
		/// <param name="gdSearchingApp">Guid of application where the search should be limited to</param>
		/// <param name="bCheckForVisu">only visus are requested</param>
		protected virtual string GetVisuFullName(IMetaObjectStub mos, Guid gdSearchingApp, bool bCheckForVisu) {
			return VisuNameUtils.GetFullVisuname(mos, gdSearchingApp, bCheckForVisu);
		}

		/// <summary>
		/// Mapp an object path in given application context, short without global prefix.
		/// </summary>
		/// <param name="iProjectHandle">The project handle of the object</param>
		/// <param name="gdObject">The object id of the object</param>
		/// <param name="iProjectHandleApp">The project handle of the application</param>
		/// <param name="gdApp">The object id of the application</param>
		/// <returns>path</returns>
		public string GetObjectPathWithContext(int iProjectHandle, Guid gdObject, int iProjectHandleApp, Guid gdApp) {
			// Unlike GetVisualizationPathWithContext, the object's type is not checked, so any
			// object can be named here.
			IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(iProjectHandle, gdObject);
			if (iProjectHandleApp >= 0 && gdApp != Guid.Empty) {
				IMetaObjectStub app = SystemInstances.ObjectMgr.GetMetaObjectStub(iProjectHandleApp, gdApp);
				if (!typeof(IApplicationObject).IsAssignableFrom(app.ObjectType)) {
					throw new ArgumentException("Object identification does not point to an application");
				}
			}
			// Passing false builds the name for any object type, not just for visualizations.
			return GetVisuFullName(mos, gdApp, false);
		}
	}
	

	/// <summary>
	/// The default algorithm helper for mapping a reference to an object to its (unique) path and vice versa.
	/// </summary>
	[TypeGuid("{E45135BE-7B83-4d53-99D7-9685403410C6}")]
	public class CompatibilityCachingVisualizationAlgorithmHelper : VisualizationAlgorithmHelper {}
	
	
	/// <summary>
	/// The default algorithm helper for mapping a reference to an object to its (unique) path and vice versa.
	/// </summary>
	[TypeGuid("{47052825-DADB-4503-B0C8-690FF121DABE}")]
	public class CompatibilityVisualizationAlgorithmHelper : VisualizationAlgorithmHelper {

		/// <summary>
		/// Mapps a path to an vsiualizations in from context of another object.
		/// </summary>
		/// <param name="stPath">Path of the visualization</param>
		/// <param name="iSearchingProjectHandle">The project handle of the object to start the search</param>
		/// <param name="gdSearchingApplication">The guid of the application to start the search</param>
		/// <param name="iProjectHandle">The project handle of the visualization</param>
		/// <param name="gdObject">The object id of the visualization</param>
		/// <returns>
		/// true if found, else false
		/// </returns>
		public override bool FindVisualization (string stPath, int iSearchingProjectHandle, Guid gdSearchingApplication, out int iProjectHandle, out Guid gdObject) {
			// Passing null instead of a LibraryInfoCache runs the lookup with no cache at all.
			// This is the only behaviour that differs from the base class.
			return ObjectUtils.FindVisualObject(stPath, iSearchingProjectHandle, gdSearchingApplication, 
			                                    /*no cache*/null, 
			                                    false, 
			                                    out iProjectHandle, out gdObject);
		}
	}
	

	/// <summary>
	/// The default algorithm helper for mapping a reference to an object to its (unique) path and vice versa.
	/// </summary>
	[TypeGuid("{BDF35711-9D78-4929-A9B3-FBEA729D6915}")]
	public class CachingVisualizationAlgorithmHelper : VisualizationAlgorithmHelper {
		
		/// <summary>
		/// One LibraryInfoCache is shared by all lookups of this instance, unlike the base class,
		/// which builds a new one per call.
		/// </summary>
		private LibraryInfoCache _libInfo = new LibraryInfoCache();
		private bool _ignoreLibraries;

		/// <summary>
		/// Default ctor
		/// </summary>
		public CachingVisualizationAlgorithmHelper() : this(false) {}
		
		/// <summary>
		/// Ctor.
		/// </summary>
		/// <param name="ignoreLibraries">Setting this value to <c>true</c> will prevent that a lib path is considered 
		/// valid even if it is not allowed in the current configuration.</param>
		public CachingVisualizationAlgorithmHelper(bool ignoreLibraries) {
			_ignoreLibraries = ignoreLibraries;
		}
		
		/// <summary>
		/// Mapps a path to an vsiualizations in from context of another object.
		/// </summary>
		/// <param name="stPath">Path of the visualization</param>
		/// <param name="iSearchingProjectHandle">The project handle of the object to start the search</param>
		/// <param name="gdSearchingApplication">The guid of the application to start the search</param>
		/// <param name="iProjectHandle">The project handle of the visualization</param>
		/// <param name="gdObject">The object id of the visualization</param>
		/// <returns>
		/// true if found, else false
		/// </returns>
		public override bool FindVisualization (string stPath, int iSearchingProjectHandle, Guid gdSearchingApplication, out int iProjectHandle, out Guid gdObject) {
			// With ignoreLibraries set, a path whose first dot comes after the first character
			// counts as library-qualified and is rejected without a lookup. "Lib.Visu" returns
			// false, while "Visu" and ".Visu" are searched. The not-found outputs are handle 0 and
			// Guid.Empty.
			if (stPath.IndexOf('.') > 0 && _ignoreLibraries) {
				iProjectHandle = 0;
				gdObject = Guid.Empty;
				return false;
			}
			return ObjectUtils.FindVisualObject(stPath, iSearchingProjectHandle, gdSearchingApplication, _libInfo, 
			                                    false, out iProjectHandle, out gdObject);
		}
		
		/// <summary>
		/// Mapps a path to an vsiualizations in from context of another object.
		/// </summary>
		/// <param name="stPath">Path of the visualization</param>
		/// <param name="iSearchingProjectHandle">The project handle of the object to start the search</param>
		/// <param name="iProjectHandle">The project handle of the visualization</param>
		/// <param name="gdObject">The object id of the visualization</param>
		/// <returns>
		/// true if found, else false
		/// </returns>
		public override bool FindVisualization (string stPath, int iSearchingProjectHandle, out int iProjectHandle, out Guid gdObject) {
			// Same library rejection as the overload that takes an application.
			if (stPath.IndexOf('.') > 0 && _ignoreLibraries) {
				iProjectHandle = 0;
				gdObject = Guid.Empty;
				return false;
			}
			return ObjectUtils.FindVisualObject(stPath, iSearchingProjectHandle, Guid.Empty, _libInfo, true, 
			                                    out iProjectHandle, out gdObject);
		}
	}
	

	/// <summary>
	/// Creates algos depending on actual compiler.
	/// </summary>
	public static class VisualizationAlgorithmFactory {
		
		/// <summary>
		/// Create visu algo helper
		/// </summary>
		public static IVisualObjectSearchAlgorithms CreateAlgorithm(bool bIgnoreLibraries) {
			// GE_V33 picks the 3.3 helper, which honours bIgnoreLibraries. The pre-3.3 helper has
			// no such option, so the flag is dropped there.
			if (CompilerVersions.GE_V33) {
				return new CachingVisualizationAlgorithmHelper(bIgnoreLibraries);
			} else {
				return new Before33VisualizationAlgorithmHelper();
			}
		}

		/// <summary>
		/// Create visu algo helper
		/// </summary>
		public static IVisualObjectSearchAlgorithms CreateAlgorithm() {
			// Same choice as above, with library paths not ignored.
			if (CompilerVersions.GE_V33) {
				return new CachingVisualizationAlgorithmHelper();
			} else {
				return new Before33VisualizationAlgorithmHelper();
			}
		}

		/// <summary>
		/// Create pre-3.3 visu algo helper. Needed by some part of old compilers.
		/// </summary>
		public static IVisualObjectSearchAlgorithms CreateBefore33Algorithm() {
			// Always returns the pre-3.3 helper, whatever the compiler version.
			return new Before33VisualizationAlgorithmHelper();
		}
	}
	#endregion
}
