using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using System.Diagnostics;


namespace PELTELOR.ElreVia.FindReplace {
	/// <summary>
	/// Filter to search in selected text parts (e.g. selected words or expressions in source code).
	/// </summary>
	[TypeGuidAttribute("{BEF76F6D-397B-4e6d-A798-7320B2181965}")]
	[StorageVersionAttribute("3.3.0.0")]
	public class SelectionOnlySearchFilter : AbstractSearchFilter {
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
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "SelectionOnly"); }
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
			// Only the editor in front has a selection that is used. Other objects offered here
			// are never accepted.
			IEditorView view = SystemInstances.Engine.Frame.EditorViewInFront;
			if (view != null && view.Editor.ProjectHandle == mos.ProjectHandle && view.Editor.ObjectGuid == mos.ObjectGuid) {
				// Views with multi-selection supply all their ranges. Other views give one
				// position and length pair, which is wrapped as a single range. The selection is
				// never null here, so SearchSet.GetBlocks requires IFindReplace2 on the object.
				if (view is ISupportsMultiSelection) {
					base.AcceptObject(mos, searchSet, ((ISupportsMultiSelection) view).GetSelection());
				} else {
					long position;
					int length;
					// The range is passed on as the view reports it. No check is made for a zero
					// length.
					view.GetSelection(out position, out length);
					base.AcceptObject(mos, searchSet, new SourceRange[] { new SourceRange(position, length) });
				}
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
				if (view is ISupportsMultiSelection) {
					base.AcceptObject(metaObject, searchSet, ((ISupportsMultiSelection) view).GetSelection());
				} else {
					long position;
					int length;
					view.GetSelection(out position, out length);
					base.AcceptObject(metaObject, searchSet, new SourceRange[] { new SourceRange(position, length) });
				}
			}
		}
		
		/// <summary>
		/// Called to select the objects for search (and put them in the search set).
		/// </summary>
		/// <param name="searchSet">Contains a list of each object, to include in the search. Each must implement 
		/// the <see cref="IFindReplace" />interface.</param>
		public override void Fill(SearchSet searchSet) {
			IEditorView view = SystemInstances.Engine.Frame.EditorViewInFront;
			if (view != null) {
				IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(view.Editor.ProjectHandle, view.Editor.ObjectGuid);
				Debug.Assert(mos != null);
				// Same choice between multi-selection and single range as in the overloads above,
				// for the editor in front.
				if (view is ISupportsMultiSelection) {
					base.AcceptObject(mos, searchSet, ((ISupportsMultiSelection) view).GetSelection());
				} else {
					long position;
					int length;
					view.GetSelection(out position, out length);
					base.AcceptObject(mos, searchSet, new SourceRange[] { new SourceRange(position, length) });
				}
			}
		}
	}
}
