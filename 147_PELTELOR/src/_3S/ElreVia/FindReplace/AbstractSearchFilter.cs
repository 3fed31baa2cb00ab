using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.FindReplace;


namespace PELTELOR.ElreVia.FindReplace {
	/// <summary>
	/// Provides the abstract base class for search filters.
	/// </summary>
	public abstract class AbstractSearchFilter : GenericObject2, ISearchFilter {
		/// <summary>
		/// Gets or sets the name of the search filter.
		/// </summary>
		public abstract string PersistentName {
			// Built-in filters return their display name here and ignore assignments. User-defined
			// filters store the value.
			get;
			set;
		}
		
		/// <summary>
		/// Gets the display name of the search filter.
		/// </summary>
		public abstract string DisplayName {
			get;
		}

		/// <summary>
		/// Called to select an object for search.
		/// </summary>
		/// <param name="mos">Reference to a meta object stub that holds management information, and general 
		/// information about the variables declared in the manageable object. The method decides if the manageable
		/// object is included in the search. If so, it adds the object to the searchset.</param>
		/// <param name="searchSet">Contains a list of each object, to include in the search. Each must implement 
		/// the <see cref="IFindReplace" />interface.</param>
		public abstract void Fill(IMetaObjectStub mos, SearchSet searchSet) ;

		/// <summary>
		/// Called to select an object for search.
		/// </summary>
		/// <param name="metaObject">Reference to a meta object that holds management information, and the manageable object.
		/// The method decides if the manageable object is included in the search. If so, it adds the object to the searchset.</param>
		/// <param name="searchSet">Contains a list of each object, to include in the search. Each must implement 
		/// the <see cref="IFindReplace" />interface.</param>
		public abstract void Fill(IMetaObject metaObject, SearchSet searchSet);

		/// <summary>
		/// Called to select the objects for search (and put them in the search set).
		/// </summary>
		/// <param name="searchSet">Contains a list of each object, to include in the search. Each must implement 
		/// the <see cref="IFindReplace" />interface.</param>
		public abstract void Fill(SearchSet searchSet);

		/// <summary>
		/// Called to unselect an object for search.
		/// </summary>
		/// <param name="nProjectHandle">Project the object which should be removed, resides in.</param>
		/// <param name="objectGuid">GUID of the object erased.</param>
		/// <param name="searchSet">Contains a list of each object, which is included in the existing search. An object, which
		/// is deleted or changed, should be removed from this list.</param>
		public void Unfill(int nProjectHandle, Guid objectGuid, SearchSet searchSet) {
			// SearchSet.Remove stops after the first match. Put never adds a second entry for the
			// same project handle and GUID, so this removes the object completely. If the object
			// is not in the set, nothing happens.
			searchSet.Remove(nProjectHandle, objectGuid);
		}

		/// <summary>
		/// Checks if a meta object should be added to the search set.
		/// </summary>
		/// <param name="mos">Reference to the object, which should be considered for the search.</param>
		/// <param name="searchSet">Contains a list of each object, which is included in the existing search. If the meta
		/// object is suitable, it is added to this list.</param>
		/// <param name="selection">Reference to a selection (the text parts of the object to search in). 
		/// <c>null</c> to select the whole object.</param>
		protected void AcceptObject(IMetaObjectStub mos, SearchSet searchSet, IEnumerable<SourceRange> selection) {
			if (mos == null) {
				throw new ArgumentNullException("mos");
			}
			if (searchSet == null) {
				throw new ArgumentNullException("searchSet");
			}
			// This checks the declared object type from the stub, without loading the object.
			// Types that do not implement IFindReplace are skipped silently, with no error.
			if (typeof(IFindReplace).IsAssignableFrom(mos.ObjectType)) {
				// Putting an object that is already in the set replaces its selection. It does not
				// add a second entry.
				searchSet.Put(mos, selection);
			}
		}

		/// <summary>
		/// Checks if a meta object should be added to the search set.
		/// </summary>
		/// <param name="metaObject">The object, which should be considered for the search.</param>
		/// <param name="searchSet">Contains a list of each object, which is included in the existing search. If the meta
		/// object is suitable, it is added to this list.</param>
		/// <param name="selection">Reference to a selection (the text parts of the object to search in). 
		/// <c>null</c> to select the whole object.</param>
		protected void AcceptObject(IMetaObject metaObject, SearchSet searchSet, IEnumerable<SourceRange> selection) {
			if (metaObject == null) {
				throw new ArgumentNullException("metaObject");
			}
			if (searchSet == null) {
				throw new ArgumentNullException("searchSet");
			}
			// Here the loaded instance is tested rather than a declared type. A meta object whose
			// Object is null is skipped.
			if (metaObject.Object is IFindReplace) {
				// The meta object is stored with the entry. SearchSet.GetBlocks then uses it
				// instead of loading the object again.
				searchSet.Put(metaObject, selection);
			}
		}
	}
}
