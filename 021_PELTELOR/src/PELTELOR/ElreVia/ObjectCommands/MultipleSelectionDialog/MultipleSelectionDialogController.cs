/*
 * Drives a two-list picker in which items move between an available list and a selected list. The
 * view is reached only through IMultipleSelectionDialogModelListener, and all state is kept in a
 * MultipleSelectionDialogModel. Initialize must run first, because it fills the model's lists and
 * index arrays that the other methods dereference. The view reports highlighted rows through
 * SelectedAvailableItemsChanged and SelectedSelectedItemsChanged. Select, Unselect, SelectAll and
 * UnselectAll then move items, re-sort the receiving list, push both lists back to the view and
 * clear both highlight selections. Every state change ends in CheckAccessibility, and Ok reads the
 * final selection.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ObjectCommands;
using PELTELOR.ElreVia.ObjectManagerUtilities;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Utilities;

// Implementation
namespace PELTELOR.ElreVia.ObjectCommands.MultipleSelectionDialog
{
	internal sealed class MultipleSelectionDialogController : IMultipleSelectionDialogViewListener  
	{
		private IMultipleSelectionDialogModelListener _multipleSelectionDialogModelListener;
		private MultipleSelectionDialogModel _model;
		private static readonly Guid OBJECT_MANAGER_UTILITIES = new Guid("{41892AE0-6612-4007-9931-DD544013765F}");
		/// <summary>
		/// Shared empty index array used to reset both highlight selections after items move, since
		/// old row indices no longer point at the same items.
		/// </summary>
		static readonly int[] NO_SELECTION = new int[0];

		internal MultipleSelectionDialogController(IMultipleSelectionDialogModelListener multipleSelectionDialogModelListener)
		{
			_multipleSelectionDialogModelListener = multipleSelectionDialogModelListener;
			_model = new MultipleSelectionDialogModel();
		}

		/// <summary>
		/// Recomputes enablement from the model alone. When AllSelected is set, both lists and all
		/// four move buttons are disabled and Ok is enabled whatever the selection holds. Otherwise
		/// each move button is enabled only when it has something to move, and Ok depends on the
		/// configured cardinality.
		/// </summary>
		private void CheckAccessibility()
		{
			bool bConditionIsTrue = _model.AllSelected;
			_multipleSelectionDialogModelListener.SetEnabled(EditorPosition.AvailableItems, !bConditionIsTrue);
			_multipleSelectionDialogModelListener.SetEnabled(EditorPosition.SelectedItems, !bConditionIsTrue);		

			if (bConditionIsTrue)
			{
				_multipleSelectionDialogModelListener.SetEnabled(EditorPosition.Select, false);
				_multipleSelectionDialogModelListener.SetEnabled(EditorPosition.SelectAll, false);
				_multipleSelectionDialogModelListener.SetEnabled(EditorPosition.Unselect , false);
				_multipleSelectionDialogModelListener.SetEnabled(EditorPosition.UnselectAll , false);
				_multipleSelectionDialogModelListener.SetEnabled(EditorPosition.Ok , true);
				return;
			}
			ICollection<int> collection = _model.SelectedIndicesAvailable;
			bConditionIsTrue = (null != collection) && 0 < collection.Count;
			_multipleSelectionDialogModelListener.SetEnabled(EditorPosition.Select, bConditionIsTrue);
			collection = _model.SelectedIndicesSelected;
			bConditionIsTrue = (null != collection) && 0 < collection.Count;
			_multipleSelectionDialogModelListener.SetEnabled(EditorPosition.Unselect, bConditionIsTrue);

			// SelectAll
			bConditionIsTrue = 0 < _model.AvailableItems.Count;
			_multipleSelectionDialogModelListener.SetEnabled(EditorPosition.SelectAll, bConditionIsTrue);
			// UnselectAll
			bConditionIsTrue = 0 < _model.SelectedItems.Count;
			_multipleSelectionDialogModelListener.SetEnabled(EditorPosition.UnselectAll, bConditionIsTrue);

			// Example: AtLeastN with Count 3 and two selected items gives 3 <= 2, which is false,
			// so Ok stays disabled; ExactlyN with Count 2 and two items enables it. Cardinalities
			// not listed here never enable Ok.
			switch (_model.SelectionConfiguration.SelectionCardinality)
			{
				case SelectionCardinality.ExactlyN:
				bConditionIsTrue =  _model.SelectionConfiguration.Count == _model.SelectedItems.Count;
				break;
				case SelectionCardinality.AtLeastOne:
				bConditionIsTrue = 0 < _model.SelectedItems.Count;
				break;
				case SelectionCardinality.AtLeastN:
				bConditionIsTrue =  _model.SelectionConfiguration.Count <= _model.SelectedItems.Count;
				break;
				default:
				bConditionIsTrue = false;
				break;
			}
			// Only AtLeastOne is relaxed: with AllowEmptySelection an empty selected list also
			// enables Ok, so in that mode Ok is enabled for any count.
			if (! bConditionIsTrue && _model.SelectionConfiguration.AllowEmptySelection && 
				(SelectionCardinality.AtLeastOne == _model.SelectionConfiguration.SelectionCardinality))
			{
				bConditionIsTrue = 0 == _model.SelectedItems.Count;
			}

			_multipleSelectionDialogModelListener.SetEnabled(EditorPosition.Ok,
				bConditionIsTrue);
		}

		/// <summary>
		/// Copies the indices in enumeration order; Select and Unselect depend on that order when
		/// removing rows.
		/// </summary>
		private int[] ToArray(ICollection<int> intCollection)
		{
			LList<int> list = new LList<int>();

			foreach (int value in intCollection)
				list.Add(value);

			return list.ToArray();
		}
		private void Sort(LList<MetaObjectStubListboxItem> list)
		{
			list.Sort(new MetaObjectStubListboxItemComparer());
		}

		/// <summary>
		/// Returns true only when the owner list, from its first entry to its end, equals the tail
		/// of the array that starts at the first array entry whose ObjectGuid matches the list's
		/// first entry. Example: array [A,B,C] and list [B,C] match B then C and run out together,
		/// so true; list [B] stops with one array entry left, so false; list [C,B] or an empty
		/// input gives false.
		/// </summary>
		private bool IsContained(IMetaObjectStub[] mosApplicationObjects, IList<IMetaObjectStub> mosApplObjectsList)
		{
			if (0 < mosApplicationObjects.Length && 0 < mosApplObjectsList.Count)
			{
				int nIdx = 0;
				int nIdxList = 0;

				// Determine the index of the first metaobjectstub from the metaobjectstub array which should keep selected in dialog
				bool bObjectContained = false;

				// Only the list's first entry is searched for here; nIdxList is still 0.
				while (nIdx < mosApplicationObjects.Length && !bObjectContained)
				{
					bObjectContained = (mosApplObjectsList[nIdxList].ObjectGuid == mosApplicationObjects[nIdx].ObjectGuid);

					if (! bObjectContained)
					{
						nIdx++;
					}
				}

				// If at least one metaobjectstub from arrays should keep selected, check with counter if all metaobjectstub a from metaobject stub array are selected
				if (bObjectContained)
				{
					// Compare selected metaobjectstubs with metaobjectstubs from array ...
					bool bObjectFromListIsInArray = true;
					// Both indices advance together even after a mismatch, but the cleared flag
					// then forces a false result.
					while (bObjectFromListIsInArray && nIdxList < mosApplObjectsList.Count && nIdx < mosApplicationObjects.Length)
					{
						bObjectFromListIsInArray = (mosApplObjectsList[nIdxList].ObjectGuid == mosApplicationObjects[nIdx].ObjectGuid);
						nIdxList++;
						nIdx ++;
					}

					// If both have the same length, all objects from list are selected.
					return (bObjectFromListIsInArray && nIdxList == mosApplObjectsList.Count && nIdx == mosApplicationObjects.Length);
				}
				return false;
			}
			return false;
		}

		//////
		// Interface-Methods
		/////
		public void Initialize(ICollection<IMetaObjectStub> mosApplObjects, System.Type typeToDisplay, Icon associatedIcon, string[] stAlreadySelected, bool bAllSelected , ISelectionConfiguration selectionConfiguration)
		{
			// The first element's ProjectHandle is read below, so the collection must hold at
			// least one object whenever the utilities component is available.
			IMetaObjectStub[] mosApplicationObjects = new IMetaObjectStub[mosApplObjects.Count];
			mosApplObjects.CopyTo(mosApplicationObjects, 0);
			
			// If the component cannot be created or lacks IObjectManagerUtilities2, the available
			// list stays empty and SetAvailableItems is not called here.
			IObjectManagerUtilities2 omUtilities = ComponentManager.Singleton.CreateInstance(OBJECT_MANAGER_UTILITIES) as IObjectManagerUtilities2;
			LList<MetaObjectStubListboxItem> available = new LList<MetaObjectStubListboxItem>();
			LList<MetaObjectStubListboxItem> selected  = new LList<MetaObjectStubListboxItem>();
			if (null != omUtilities)
			{
				int nProjectHandleFrom = mosApplicationObjects[0].ProjectHandle;				
				List<IMetaObjectStub> mosAllApplObjects = omUtilities.GetAllMetaObjectStubs(nProjectHandleFrom, typeToDisplay);
				
				// Keeps only objects of typeToDisplay whose owning application objects fit the
				// passed objects as IsContained requires.
				foreach (IMetaObjectStub mosCurrent in mosAllApplObjects)
				{
					List<IMetaObjectStub> mosApplObjectsList = omUtilities.FindOwningObjects(nProjectHandleFrom, mosCurrent.ObjectGuid, typeof(IApplicationObject));

					if (IsContained(mosApplicationObjects, mosApplObjectsList))
					{
						available.Add(new MetaObjectStubListboxItem(mosCurrent ,associatedIcon ));
					}
				}
				Sort(available);
				_multipleSelectionDialogModelListener.SetAvailableItems(available);
			}
			
			_multipleSelectionDialogModelListener.AllChanged(bAllSelected);
			
			// The model holds the same list instance handed to SetAvailableItems; the move methods
			// mutate the model's lists in place and pass them to the view again.
			_model.AvailableItems = available;
			_model.SelectedItems = selected;
			_model.SelectedIndicesAvailable = NO_SELECTION;
            _model.SelectedIndicesSelected = NO_SELECTION;
			_model.SelectionConfiguration = selectionConfiguration;
			_model.AllSelected = bAllSelected;

			// Pre-selection matches by Name. Duplicate names in stAlreadySelected collapse in the
			// set, and every available item carrying a listed name is collected in ascending index
			// order, which Select needs.
			if ((null != stAlreadySelected) && (0 < stAlreadySelected.Length))
			{
				LHashSet<string> already = new LHashSet<string>();
				for (int i = 0; i < stAlreadySelected.Length; ++i)
				{
					already.Add(stAlreadySelected[i]);

				}
				LList<int> alreadyIndices = new LList<int>();
				int nCount = 0;
				foreach (MetaObjectStubListboxItem item in available)
				{
					IMetaObjectStub mosCurrent = item.MetaObjectStub;
					
					if (already.Contains(mosCurrent.Name))
					{
						alreadyIndices.Add(nCount);
					}
					nCount ++;
				}
				
				// Setting the highlighted indices and then calling Select reuses the normal move
				// path, which also re-sorts and refreshes the view.
				SelectedAvailableItemsChanged(alreadyIndices);
				Select();
			}		

			// Runs even when nothing was pre-selected, so the initial enablement reflects the
			// configuration and bAllSelected.
			CheckAccessibility();
		}

		/// <summary>
		/// Moves every available item to the selected list; both index selections are cleared
		/// because every row position has changed.
		/// </summary>
		public void SelectAll()
		{
			LList<MetaObjectStubListboxItem> available = _model.AvailableItems;
			LList<MetaObjectStubListboxItem> selected = _model.SelectedItems;

			selected.AddRange(available);
			available.Clear();
			Sort(selected);

			_multipleSelectionDialogModelListener.SetAvailableItems(available);
			_multipleSelectionDialogModelListener.SetSelectedItems(selected);
			
			_model.SelectedIndicesAvailable = NO_SELECTION;
			_model.SelectedIndicesSelected = NO_SELECTION;

			CheckAccessibility();
		}

		public void Select()
		{
			int[] selectedIndices = _model.SelectedIndicesAvailable;
			LList<MetaObjectStubListboxItem> available = _model.AvailableItems;
			LList<MetaObjectStubListboxItem> selected = _model.SelectedItems;

			// Removing from the highest index down keeps the lower indices valid, provided they
			// ascend. For example, [1,3] removes row 3 and then row 1. An index out of range
			// throws.
			for (int i = selectedIndices.Length - 1; i >= 0; i--)
			{
				int nIndex = selectedIndices[i];
				MetaObjectStubListboxItem item = available[nIndex];
				available.RemoveAt(nIndex);
				selected.Add(item);
			}
			// Only the receiving list is sorted; removing items leaves the source list in its
			// existing order.
			Sort(selected);
			_multipleSelectionDialogModelListener.SetAvailableItems(available);
			_multipleSelectionDialogModelListener.SetSelectedItems(selected);
			
			_model.SelectedIndicesAvailable = NO_SELECTION;
			_model.SelectedIndicesSelected = NO_SELECTION;
			CheckAccessibility();
		}

		public void UnselectAll()
		{
			LList<MetaObjectStubListboxItem> available = _model.AvailableItems;
			LList<MetaObjectStubListboxItem> selected = _model.SelectedItems;

			available.AddRange(selected);
			selected.Clear();
			Sort(available);
			
			_multipleSelectionDialogModelListener.SetAvailableItems(available);
			_multipleSelectionDialogModelListener.SetSelectedItems(selected);
			
			_model.SelectedIndicesAvailable = NO_SELECTION;
			_model.SelectedIndicesSelected = NO_SELECTION;

			CheckAccessibility();
		}

		public void Unselect()
		{
			int[] selectedIndices = _model.SelectedIndicesSelected;
			LList<MetaObjectStubListboxItem> available = _model.AvailableItems;
			LList<MetaObjectStubListboxItem> selected = _model.SelectedItems;
			
			// Same backward removal as Select, applied to the selected list.
			for (int i = selectedIndices.Length - 1; i >= 0; i--)
			{
				int nIndex = selectedIndices[i];
				MetaObjectStubListboxItem item = selected[nIndex];
				selected.RemoveAt(nIndex);
				available.Add(item);
			}
			Sort(available);

			_multipleSelectionDialogModelListener.SetAvailableItems(available);
			_multipleSelectionDialogModelListener.SetSelectedItems(selected);
			
			_model.SelectedIndicesAvailable = NO_SELECTION;
			_model.SelectedIndicesSelected = NO_SELECTION;

			CheckAccessibility();
		}

		/// <summary>
		/// Returns the selected stubs in their sorted display order together with the AllSelected
		/// flag; it does not itself check whether Ok was enabled.
		/// </summary>
		public void Ok(out ICollection<IMetaObjectStub> selected, out bool bAllSelected)
		{
			LList<MetaObjectStubListboxItem> selectedItems = _model.SelectedItems;

			selected = new LList<IMetaObjectStub>();

			foreach (MetaObjectStubListboxItem item in selectedItems)
				selected.Add(item.MetaObjectStub);

			bAllSelected = _model.AllSelected;
		}

		/// <summary>
		/// The view's highlight indices are copied into an array so the model keeps its own
		/// snapshot.
		/// </summary>
		public void SelectedAvailableItemsChanged(ICollection<int> selectedIndices)
		{
            _model.SelectedIndicesAvailable = ToArray(selectedIndices);
			CheckAccessibility();
		}

		public void SelectedSelectedItemsChanged(ICollection<int> selectedIndices)
		{
            _model.SelectedIndicesSelected = ToArray(selectedIndices);
			CheckAccessibility();
		}

		/// <summary>
		/// Toggling AllSelected moves no items; it only changes enablement.
		/// </summary>
		public void AllChanged(bool bAll)
		{
            _model.AllSelected = bAll;
			CheckAccessibility();
		}
		
		private class MetaObjectStubListboxItemComparer : IComparer<MetaObjectStubListboxItem>
		{
			/// <summary>
			/// Orders items by TextToDisplay using string.CompareTo, which is a culture-sensitive
			/// comparison.
			/// </summary>
			public int Compare(MetaObjectStubListboxItem x, MetaObjectStubListboxItem y)
			{
				return x.TextToDisplay.CompareTo(y.TextToDisplay);
			}
		}
	}
}
