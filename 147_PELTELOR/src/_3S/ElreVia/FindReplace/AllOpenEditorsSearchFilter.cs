using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using System.Diagnostics;

 namespace PELTELOR.ElreVia.FindReplace {
	/// <summary>
	/// Filter to search in open editors (e.g. one or more POUs in independent windows).
	/// </summary>
	[TypeGuidAttribute("{604C7FDF-7ABC-465d-978D-AC07D06688F2}")]
	[StorageVersionAttribute("3.3.0.0")]
	public class AllOpenEditorsSearchFilter : AbstractSearchFilter {
		/// <summary>
		/// Gets or sets the name of the search filter.
		/// </summary>
		public override string PersistentName {
			get { return DisplayName; }
			set { }
		}

		/// <summary>
		/// Gets the display name of the search filter.
		/// </summary>
		public override string DisplayName {
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "AllOpenEditors"); }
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
			// The object counts as open when at least one editor view shows it. A null or empty
			// array means it is not open.
			IEditorView[] views = SystemInstances.Engine.Frame.GetEditorViews(mos);
			if (views != null && views.Length > 0) {
				base.AcceptObject(mos, searchSet, null);
			}
		}

		/// <summary>
		/// Called to select an object for search.
		/// </summary>
		/// <param name="metaObject">Reference to a meta object that holds management information, and the manageable object.
		/// The method decides if the manageable object is included in the search. If so, it adds the object to the searchset.</param>
		/// <param name="searchSet">Contains a list of each object, to include in the search. Each must implement 
		/// the <see cref="IFindReplace" />interface.</param>
		public override void Fill(IMetaObject metaObject, SearchSet searchSet) {
			if (metaObject == null) {
				throw new ArgumentNullException("metaObject");
			}
			// The editor lookup needs a stub, so the stub is fetched by project handle and GUID.
			// The meta object itself is still what gets put, so its loaded instance is kept.
			IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(metaObject.ProjectHandle, metaObject.ObjectGuid);
			Debug.Assert(mos != null);
			IEditorView[] views = SystemInstances.Engine.Frame.GetEditorViews(mos);
			if (views != null && views.Length > 0) {
				base.AcceptObject(metaObject, searchSet, null);
			}
		}

		/// <summary>
		/// Called to select the objects for search (and put them in the search set).
		/// </summary>
		/// <param name="searchSet">Contains a list of each object, to include in the search. Each must implement 
		/// the <see cref="IFindReplace" />interface.</param>
		public override void Fill(SearchSet searchSet) {
			IEditorView[] views = SystemInstances.Engine.Frame.GetEditorViews();
			if (views != null && views.Length > 0) {
				// An object shown in several views is put once per view. SearchSet keeps a single
				// entry for it.
				foreach (IEditorView ov in views) {
					IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(ov.Editor.ProjectHandle, ov.Editor.ObjectGuid);
					Debug.Assert(mos != null);
					// This calls AcceptObject directly, so an override of Fill(IMetaObjectStub) is
					// not applied here.
					base.AcceptObject(mos, searchSet, null);
				}
			}
		}
	}
}
