/*
 * Holds the dialog state for MultipleSelectionDialogController as plain properties with no
 * validation. The state is the two item lists, the highlighted row indices in each list, the
 * cardinality configuration and the all-selected flag.
 */
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.ObjectCommands.MultipleSelectionDialog
{
	internal sealed class MultipleSelectionDialogModel   
	{
		private ISelectionConfiguration _selectionConfiguration;
		/// <summary>
		/// Row indices into _availableItems highlighted in the view; reset to an empty array after
		/// every move because positions shift.
		/// </summary>
		private int[] _selectedIndicesAvailable;
		private int[] _selectedIndicesSelected;
		private LList<MetaObjectStubListboxItem> _availableItems;
		private LList<MetaObjectStubListboxItem> _selectedItems;
		/// <summary>
		/// When true, the controller disables item movement and enables Ok.
		/// </summary>
		private bool _bAll;

		internal ISelectionConfiguration SelectionConfiguration
		{
			set
			{
				_selectionConfiguration = value;
			}
			get
			{
				return _selectionConfiguration;
			}
		}

		internal int[] SelectedIndicesAvailable
		{
			set
			{
				_selectedIndicesAvailable = value;
			}
			get
			{
				return _selectedIndicesAvailable;
			}
		}
		internal int[] SelectedIndicesSelected
		{
			set
			{
				_selectedIndicesSelected = value;
			}
			get
			{
				return _selectedIndicesSelected;
			}
		}
		internal LList<MetaObjectStubListboxItem> AvailableItems
		{
			set
			{
				_availableItems = value;
			}
			get
			{
				return _availableItems;
			}
		}
		internal LList<MetaObjectStubListboxItem> SelectedItems
		{
			set
			{
				_selectedItems = value;
			}
			get
			{
				return _selectedItems;
			}
		}
		
		internal bool AllSelected
		{
			set
			{
				_bAll = value;
			}
			get
			{
				return _bAll;
			}
		}

	}
}
