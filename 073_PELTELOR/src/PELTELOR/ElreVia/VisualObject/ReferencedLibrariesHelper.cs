/*
 * Collects the library projects referenced by an application, for a caller that reads them as an
 * array. Initialize indexes every open project by Id, then picks one of two strategies by compiler
 * version. Both strategies look their results up in that shared index, so only libraries that are
 * open as projects can appear. The newer strategy asks a reference cache. The older one walks
 * precompile contexts recursively and resolves placeholders through the owning device.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.VisualObject.CodeGeneration;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.LibManObject;


namespace PELTELOR.ElreVia.VisualObject
{
	#region ReferencedLibrariesHelper Klasse
	
	/// <summary>
	/// Helper-Klasse zur Bestimmung der Lib-References
	/// </summary>
	[TypeGuid("{1FC3F153-5BE3-4d1f-B60B-EDCCC30E4745}")]
	public class ReferencedLibrariesHelper : IReferencedLibrariesSearcher
	{
		/// <summary>
		/// Maps project Id to project, ignoring case; when two projects share an Id the first one
		/// enumerated is kept, and projects without an Id are left out.
		/// </summary>
		private Dictionary<string, IProject> _dictAllLibraries = new Dictionary<string, IProject>(StringComparer.OrdinalIgnoreCase);

		private ILibReferenceImplementation _impl = null;
		
		public ReferencedLibrariesHelper()
		{
		}

		/// <summary>
		/// Must run before AllLibraryProjects is read; calling it again adds only Ids not yet
		/// indexed and replaces the strategy.
		/// </summary>
		public void Initialize(int iProjectHandle, System.Guid gdApp)
		{
			IProjects po = SystemInstances.Engine.Projects;
			foreach(IProject p in po.Projects)
			{
				if(!string.IsNullOrEmpty(p.Id) && !_dictAllLibraries.ContainsKey(p.Id))
				{
					_dictAllLibraries.Add(p.Id, p);
				}
			}
			
			if(CompilerVersions.GE_V34)	// Compiler ab Version V34 verwendet neue Methode
				_impl = new LibReferenceImplementationRecent(iProjectHandle, gdApp, this );
			else
				_impl = new LibReferenceImplementation3320(iProjectHandle, gdApp, this );
		}
		
		#region Properties

		/// <summary>
		/// Copies the strategy's collection into a new array, so callers cannot change the cached
		/// list.
		/// </summary>
		public IProject[] AllLibraryProjects
		{
			get{
				System.Diagnostics.Debug.Assert(_impl != null);
				ICollection<IProject> coll = _impl.AllLibraryProjects;
				IProject[] ips = new IProject[coll.Count];
				coll.CopyTo(ips, 0);
				return ips;
			}
		}

		#endregion
		
		#region private InfoClasses
		private class LibReferenceImplementationRecent : ILibReferenceImplementation
		{
			private readonly ReferencedLibrariesHelper _parent;
			
			// sorted according to name
			private readonly ICollection<IProject> _result;
			
			public LibReferenceImplementationRecent(int iProjectHandle, System.Guid gdApp, ReferencedLibrariesHelper parent)
			{
				System.Diagnostics.Debug.Assert(parent != null);
				System.Diagnostics.Debug.Assert(parent._dictAllLibraries != null);
				_parent = parent;
				
				// we never have the used target, so simulate the default target
				string[] libs = LibraryReferencesCache.Singleton.GetReferencedLibraries(iProjectHandle, gdApp);
				// Guid.Empty stands for the default target; its libraries are merged with the
				// application's.
				string[] defaultLibs = LibraryReferencesCache.Singleton.GetReferencedLibraries(iProjectHandle, Guid.Empty);
				// Used as a case-insensitive set, so a name found in both lists appears once.
				Dictionary<string, object> list = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
				foreach(string l in libs)
					list[l] = null;
				foreach(string l in defaultLibs)
					list[l] = null;
				
				List<string> names = new List<string>(list.Keys);
				// Sorted before lookup so the result comes out in name order; names with no open
				// project are dropped without notice.
				names.Sort();
				List<IProject> immp = new List<IProject>();
				IProject ip;
				foreach(string name in names)
					if(_parent._dictAllLibraries.TryGetValue(name, out ip))
						immp.Add(ip);
				_result = immp;
			}
			
			public ICollection<IProject> AllLibraryProjects
			{
				get{
					return _result;
				}
			}
		}
		
		/// <summary>
		/// Builds the list depth first. Libraries of the application's context come before those of
		/// the default context, and each library is followed by the libraries its own context
		/// references.
		/// </summary>
		private class LibReferenceImplementation3320 : ILibReferenceImplementation
		{
			private readonly IDeviceIdentification _deviceId = null;
			private readonly ReferencedLibrariesHelper _parent;
			private Dictionary<string, IPreCompileContext> _dictAllPreComs = new Dictionary<string, IPreCompileContext>(StringComparer.OrdinalIgnoreCase);
			private ILanguageModelManager _lmm;
            private List<IProject> _allLibraries = new List<IProject>();
			
			public LibReferenceImplementation3320(int iProjectHandle, System.Guid gdApp, ReferencedLibrariesHelper parent )
			{
				System.Diagnostics.Debug.Assert(parent != null);
				System.Diagnostics.Debug.Assert(parent._dictAllLibraries != null);
				_parent = parent;
				
				// get device
				if(gdApp != Guid.Empty)
				{
					IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(iProjectHandle, gdApp);
					// Climbs the object tree from the application until a device object or the
					// root is reached. If no device is found, or the application guid is empty,
					// _deviceId stays null and no placeholders are resolved.
					while(!typeof(IDeviceObject).IsAssignableFrom(mos.ObjectType) && mos.ParentObjectGuid != Guid.Empty )
						mos = SystemInstances.ObjectMgr.GetMetaObjectStub(iProjectHandle, mos.ParentObjectGuid);
					if(typeof(IDeviceObject).IsAssignableFrom(mos.ObjectType))
					{
						IMetaObject imo = SystemInstances.ObjectMgr.GetObjectToRead(mos.ProjectHandle, mos.ObjectGuid);
						IDeviceObject devObj = (IDeviceObject) imo.Object;
						// The non-simulation identification is preferred where the device offers
						// it.
						IDeviceObject5 devObj5 = devObj as IDeviceObject5;
						if(devObj5 != null)
							this._deviceId = devObj5.DeviceIdentificationNoSimulation;
						else
							_deviceId = devObj.DeviceIdentification;
					}
				}
				
				// load included projects
				foreach (IPreCompileContext pre in SystemInstances.LanguageModelMgr.AllPreCompileContexts(false, true))
				{
					// Indexed by library path ignoring case, keeping the first context, so a
					// library Id can be mapped to its own context for recursion.
					if(!string.IsNullOrEmpty(pre.LibraryPath) && !_dictAllPreComs.ContainsKey(pre.LibraryPath))
						_dictAllPreComs.Add(pre.LibraryPath, pre);
				}

				this._lmm = SystemInstances.LanguageModelMgr;
				IPreCompileContext pcc = _lmm.GetPrecompileContext(gdApp);
				IPreCompileContext pc = _lmm.GetPrecompileContext(Guid.Empty);
				this.AddLibraryProjects(pcc as IPreCompileContext4);
				this.AddLibraryProjects(pc as IPreCompileContext4);
			}
			
			#region ILibReferenceImplementation Member

			public ICollection<IProject> AllLibraryProjects
			{
				get
				{
                    return _allLibraries;
				}
			}

            private void AddLibraryProjects(IPreCompileContext4 pcc4)
            {
                if (pcc4 == null)
                    return;
                
                IPrecompileLibInfo[] ids = pcc4.ReferencedLibraries;
                ILibraryPlaceholder[] plc = pcc4.ReferencedPlaceholders;

                IProject p;
                IPreCompileContext preSub;
                foreach (IPrecompileLibInfo inf in ids)
                {
                    // The Contains check stops the recursion when libraries reference each other
                    // in a cycle, and keeps each project in the list once.
                    if (this._parent._dictAllLibraries.TryGetValue(inf.Identification, out p) && !_allLibraries.Contains(p))
                    {
                        this._allLibraries.Add(p);
                        if (_dictAllPreComs.TryGetValue(inf.Identification, out preSub))
                            this.AddLibraryProjects(preSub as IPreCompileContext4);
                    }
                }

                foreach (ILibraryPlaceholder pl in plc)
                {
                    ILibraryPlaceholderResolution pr = null;
                    // A resolver that cannot be created is skipped, and so is its placeholder.
                    try { pr = (ILibraryPlaceholderResolution)ComponentManager.Singleton.CreateInstance(pl.Resolver); }
                    catch { }
                    if (pr != null && this._deviceId != null)
                    {
                        string stId;
                        // The resolver maps the placeholder name and default library to a path for
                        // the device's target settings; an empty path leaves the placeholder out.
                        string stPath = pr.ResolvePlaceholder(SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(this._deviceId), pl.Name, pl.DefaultLibraryId, out stId);
                        if (!string.IsNullOrEmpty(stPath) && this._parent._dictAllLibraries.TryGetValue(stPath.ToLowerInvariant(), out p) && !_allLibraries.Contains(p))
                        {
                            this._allLibraries.Add(p);
                            if (_dictAllPreComs.TryGetValue(stPath.ToLowerInvariant(), out preSub))
                                this.AddLibraryProjects(preSub as IPreCompileContext4);
                        }
                    }
                }
            }

			#endregion
		}
		
		private interface ILibReferenceImplementation
		{
			ICollection<IProject> AllLibraryProjects
			{
				get;
			}
			
		}
		#endregion
		
		
	}
	#endregion
}
