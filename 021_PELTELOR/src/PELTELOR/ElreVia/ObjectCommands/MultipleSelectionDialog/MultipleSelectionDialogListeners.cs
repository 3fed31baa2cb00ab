using System;
using System.Collections.Generic;
using System.Drawing;

using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.ObjectCommands.MultipleSelectionDialog
{
	/// <summary>
	/// The parts of the multiple selection dialog that the controller enables and disables.
	/// </summary>
	public enum EditorPosition
	{
		Select,
		SelectAll,
		Unselect,
		UnselectAll,
		Ok,
		AvailableItems,
		SelectedItems
	}

	/// <summary>
	/// The view (the dialog) as the controller sees it.
	/// </summary>
	public interface IMultipleSelectionDialogModelListener
	{
		void SetEnabled(EditorPosition editorPosition, bool bEnable);
		void SetAvailableItems(ICollection<MetaObjectStubListboxItem> items);
		void SetSelectedItems(ICollection<MetaObjectStubListboxItem> items);
		void AllChanged(bool bAll);
	}

	/// <summary>
	/// The controller as the view (the dialog) sees it.
	/// </summary>
	public interface IMultipleSelectionDialogViewListener
	{
		void Initialize(ICollection<IMetaObjectStub> mosApplObjects, Type typeToDisplay, Icon associatedIcon, string[] stAlreadySelected, bool bAllSelected, ISelectionConfiguration selectionConfiguration);
		void Select();
		void SelectAll();
		void Unselect();
		void UnselectAll();
		void Ok(out ICollection<IMetaObjectStub> selected, out bool bAllSelected);
		void SelectedAvailableItemsChanged(ICollection<int> selectedIndices);
		void SelectedSelectedItemsChanged(ICollection<int> selectedIndices);
		void AllChanged(bool bAll);
	}
}
