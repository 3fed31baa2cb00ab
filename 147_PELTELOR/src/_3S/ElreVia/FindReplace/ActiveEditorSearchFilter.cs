using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using System.Diagnostics;


namespace PELTELOR.ElreVia.FindReplace {
	/// <summary>
	/// Filter to search in the active editor (the editor in front).
	/// </summary>
	[TypeGuidAttribute("{A2A96612-46D4-4305-BA0D-C5D5128D974E}")]
	[StorageVersionAttribute("3.3.0.0")]
	public class ActiveEditorSearchFilter : AbstractSearchFilter {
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
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ActiveEditor"); }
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
			if (mos == null) {
				throw new ArgumentNullException("mos");
			}
			// Only the editor in front counts. Both the project handle and the GUID must match, so
			// the same GUID in another open project is not accepted.
			IEditorView view = SystemInstances.Engine.Frame.EditorViewInFront;
			if (view != null && view.Editor.ProjectHandle == mos.ProjectHandle && view.Editor.ObjectGuid == mos.ObjectGuid) {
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
			IEditorView view = SystemInstances.Engine.Frame.EditorViewInFront;
			if (view != null && view.Editor.ProjectHandle == metaObject.ProjectHandle 
				&& view.Editor.ObjectGuid == metaObject.ObjectGuid) {
				base.AcceptObject(metaObject, searchSet, null);
			}
		}

		/// <summary>
		/// Called to select the objects for search (and put them in the search set).
		/// </summary>
		/// <param name="searchSet">Contains a list of each object, to include in the search. Each must implement 
		/// the <see cref="IFindReplace" />interface.</param>
		public override void Fill(SearchSet searchSet) {
			IEditorView view = SystemInstances.Engine.Frame.EditorViewInFront;
			// With no editor in front, nothing is added.
			if (view != null) {
				IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(view.Editor.ProjectHandle, view.Editor.ObjectGuid);
				Debug.Assert(mos != null);
				// A null selection means the whole object is searched, not just the selected text.
				base.AcceptObject(mos, searchSet, null);
			}
		}
	}
}
