using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using System.Diagnostics;


namespace PELTELOR.ElreVia.FindReplace {
	/// <summary>
	/// Filter to search in the entire project.
	/// </summary>
	[TypeGuidAttribute("{1CEF3B81-31FE-4b76-93ED-0E8667FC2BFD}")]
	[StorageVersionAttribute("3.3.0.0")]
	public class EntireProjectSearchFilter : AbstractSearchFilter {
		/// <summary>
		/// Gets or sets the name of the search filter.
		/// </summary>
		public override string PersistentName {
			// The setter ignores values, so this name always comes from the resource string.
			get { return DisplayName; }
			set { }
		}
		
		/// <summary>
		/// Gets the display name of the search filter.
		/// </summary>
		public override string DisplayName {
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "EntireProject"); }
		}
		
		/// <summary>
		/// Called to select an object for search.
		/// </summary>
		/// <param name="mos">Reference to a meta object stub that holds management information, and general 
		/// information about the variables declared in the manageable object. The method decides if the manageable
		/// object is included in the search. If so, it adds the object to the searchset.</param>
		/// <param name="searchSet">Contains a list of each object, to include in the search. Each must implement 
		/// the <see cref="IFindReplace" />interface.</param>
		public override void Fill(IMetaObjectStub mos, SearchSet searchSet) {
			// Every object is offered with a null selection, meaning the whole object. Only the
			// IFindReplace check in AcceptObject excludes any.
			base.AcceptObject(mos, searchSet, null);
		}

		/// <summary>
		/// Called to select an object for search.
		/// </summary>
		/// <param name="metaObject">Reference to a meta object that holds management information, and the manageable object.
		/// The method decides if the manageable object is included in the search. If so, it adds the object to the searchset.</param>
		/// <param name="searchSet">Contains a list of each object, to include in the search. Each must implement 
		/// the <see cref="IFindReplace" />interface.</param>
		public override void Fill(IMetaObject metaObject, SearchSet searchSet) {
			base.AcceptObject(metaObject, searchSet, null);
		}
		
		/// <summary>
		/// Called to select the objects for search (and put them in the search set).
		/// </summary>
		/// <param name="searchSet">Contains a list of each object, to include in the search. Each must implement 
		/// the <see cref="IFindReplace" />interface.</param>
		public override void Fill(SearchSet searchSet) {
			IProject activeProject = SystemInstances.Engine.Projects.PrimaryProject;
			// Without a primary project nothing is added, and entries already in the set stay.
			if (activeProject != null) {
				Guid[] guids = SystemInstances.ObjectMgr.GetAllObjects(activeProject.Handle);
				Debug.Assert(guids != null);
				foreach (Guid guid in guids) {
					IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(activeProject.Handle, guid);
					Debug.Assert(mos != null);
					// This goes through the virtual Fill overload, so an override in a derived
					// filter decides for each object.
					Fill(mos, searchSet);
				}
			}
		}
	}
}
