/*
 * Undoable changes to the entries of a switchable conversion: adding, editing and removing them.
 * On every redo and undo, an action looks up the switchable type of its conversion in the object
 * held for modification through SwitchableUndoHelper.GetType. It then changes the type's entry
 * list, makes the same change in the control's view, and finally calls Changed so that the
 * conversion's settings text and table row follow. Entries are found by EntryId, not by list
 * position. When the object, the conversion or its switchable type can't be found, the action
 * changes nothing and returns null.
 */
using System.Collections.Generic;
using PELTELOR.ElreVia.UnitConversionEditor.ConversionTable;
using PELTELOR.ElreVia.UnitConversionObject;

namespace PELTELOR.ElreVia.UnitConversionEditor.ConversionTypeControls.TypeSwitchable
{
	/// <summary>
	/// Where the switchable undo actions change the object: the switchable type of the selected
	/// conversion, in the object held for modification. After a change the conversion's settings
	/// text follows the entries.
	/// </summary>
	internal static class SwitchableUndoHelper
	{
		/// <summary>
		/// The conversion is found by the parent node's conversion name. It comes back null when
		/// the object or that name is missing, and the result is also null when the conversion's
		/// type is not a TypeSwitchableObject.
		/// </summary>
		internal static TypeSwitchableObject GetType(TypeSwitchableControl control, ConversionTableNode parentNode, out IUnitConversionBase conversion)
		{
			IUnitConversionObject obj = control.Editor.GetConversionObject(true);
			conversion = obj == null ? null : obj.GetConversion(parentNode.Conversion.ConversionName);
			return conversion == null ? null : conversion.ConversionType as TypeSwitchableObject;
		}

		/// <summary>
		/// Call this after every change of the entries, since the settings column text is built
		/// from them by TypeSettingsInfo; the table node is then redrawn.
		/// </summary>
		internal static void Changed(TypeSwitchableControl control, IUnitConversionBase conversion, TypeSwitchableObject type)
		{
			conversion.ConversionSetting = type.TypeSettingsInfo();
			control.Editor.RefreshNode(conversion);
		}

		/// <summary>
		/// Example: entries with ids [4, 7, 9] and EntryId 7 give 1. An unknown id or a null list
		/// gives -1.
		/// </summary>
		internal static int IndexOf(TypeSwitchableObject type, int EntryId)
		{
			return type.RefConversions == null ? -1 : type.RefConversions.FindIndex(delegate(ISwitchableTypeEntry entry) { return entry.EntryId == EntryId; });
		}
	}

	/// <summary>
	/// Adds an entry to the switchable conversion: one entered in the control's empty row (the
	/// control shows it already) or one pasted (added to the control too). The type gives a new
	/// entry its id.
	/// </summary>
	public class AddRefConversionUndoAction : SingleSwitchEntryUndoAction
	{
		/// <summary>
		/// Set only by the first constructor: the view row the entry was typed into.
		/// </summary>
		private SwitchableConversionNode _node;
		private bool _bInView;
		/// <summary>
		/// Taken from the row position when the entry was typed, or given by the caller for a
		/// paste.
		/// </summary>
		private int _iInsertIndex;

		public AddRefConversionUndoAction(TypeSwitchableControl control, SwitchableConversionNode node, ConversionTableNode parentNode)
			: base(control, node, parentNode)
		{
			_node = node;
			_bInView = true;
			_iInsertIndex = node.GetIndex(node);
		}

		public AddRefConversionUndoAction(TypeSwitchableControl control, ISwitchableTypeEntry switchEntry, ConversionTableNode parentNode, bool bAddToView, int iInsertIndex)
			: base(control, switchEntry, parentNode)
		{
			// A pasted entry has no row yet, so the first redo must add one.
			_bInView = !bAddToView;
			_iInsertIndex = iInsertIndex;
		}

		protected override object DoRedo()
		{
			IUnitConversionBase conversion;
			TypeSwitchableObject type = SwitchableUndoHelper.GetType(Control, ParentNode, out conversion);
			if (type == null)
				return null;
			ISwitchableTypeEntry entry = type.CreateRefConversion(RefConversion.RefConversionName, RefConversion.SwitchConditionValue, RefConversion.EntryId);
			// The type may assign a new id. It is written back so that undo removes exactly this
			// entry.
			RefConversion.EntryId = entry.EntryId;
			int iCount = type.RefConversions == null ? 0 : type.RefConversions.Count;
			// An index from 0 to the count inserts there; any other, such as -1, appends. Example:
			// with 3 entries, index 3 inserts at the end, and index 5 appends.
			ISwitchableTypeEntry added = (_iInsertIndex >= 0 && _iInsertIndex <= iCount) ? type.InsertRefConversionAt(_iInsertIndex, entry) : type.AddRefConversion(entry);
			// The first redo of a typed entry links the row already shown to the added entry;
			// every other redo adds a row at _iInsertIndex.
			if (_bInView && _node != null)
				Control.SetIndexInNode(added, _node);
			else
				Control.AddRefConversionNodeToView(added, _iInsertIndex);
			// Undo removes the row, so any later redo must add it to the view again.
			_bInView = false;
			SwitchableUndoHelper.Changed(Control, conversion, type);
			return added;
		}

		protected override object DoUndo()
		{
			IUnitConversionBase conversion;
			TypeSwitchableObject type = SwitchableUndoHelper.GetType(Control, ParentNode, out conversion);
			if (type == null)
				return null;
			type.RemoveRefConversion(RefConversion.EntryId);
			Control.RemoveRefConversionNodeFromView(RefConversion.EntryId);
			SwitchableUndoHelper.Changed(Control, conversion, type);
			return null;
		}
	}

	/// <summary>
	/// A change of an entry in the control (conversion or condition value); undo gives the entry
	/// its former values back.
	/// </summary>
	public class EditRefConversionUndoAction : SingleSwitchEntryUndoAction
	{
		/// <summary>
		/// A clone of the entry as it was before the edit, taken at construction. It stays null
		/// when the entry was not found, and then undo does nothing.
		/// </summary>
		private ISwitchableTypeEntry _oldEntry;

		public EditRefConversionUndoAction(TypeSwitchableControl control, SwitchableConversionNode node, ConversionTableNode parentNode, int EntryId)
			: base(control, node, parentNode)
		{
			// The id ties both the new values and the saved old values to the same entry.
			RefConversion.EntryId = EntryId;
			IUnitConversionBase conversion = control.Editor.GetConversionObject(false).GetConversion(parentNode.Conversion.ConversionName);
			TypeSwitchableObject type = conversion == null ? null : conversion.ConversionType as TypeSwitchableObject;
			ISwitchableTypeEntry old = type == null ? null : type.GetRefConversion(EntryId);
			_oldEntry = old == null ? null : (ISwitchableTypeEntry)old.Clone();
		}

		protected override object DoRedo()
		{
			return Apply(RefConversion);
		}

		protected override object DoUndo()
		{
			return Apply(_oldEntry);
		}

		private object Apply(ISwitchableTypeEntry values)
		{
			IUnitConversionBase conversion;
			TypeSwitchableObject type = SwitchableUndoHelper.GetType(Control, ParentNode, out conversion);
			// Only the name and condition value are copied. The entry stays the same object in the
			// list and keeps its id and position. Nothing happens when no entry with that id
			// exists.
			ISwitchableTypeEntry entry = (type == null || values == null) ? null : type.GetRefConversion(values.EntryId);
			if (entry == null)
				return null;
			entry.RefConversionName = values.RefConversionName;
			entry.SwitchConditionValue = values.SwitchConditionValue;
			Control.RefreshNode(entry);
			SwitchableUndoHelper.Changed(Control, conversion, type);
			return entry;
		}
	}

	/// <summary>
	/// Removes entries from the switchable conversion and the control; undo puts them back at their
	/// positions, with their ids.
	/// </summary>
	public class RemoveRefConversionUndoAction : AbstractUndoAction
	{
		private RefConversionNodeNameAndIndex[] _entries;
		private ConversionTableNode _parentNode;
		/// <summary>
		/// Pairs of the list index each entry had when it was removed and a clone of that entry.
		/// </summary>
		private readonly List<KeyValuePair<int, ISwitchableTypeEntry>> _removed = new List<KeyValuePair<int, ISwitchableTypeEntry>>();

		public RemoveRefConversionUndoAction(TypeSwitchableControl control, RefConversionNodeNameAndIndex[] entries, ConversionTableNode parentNode)
			: base(control)
		{
			_entries = entries;
			_parentNode = parentNode;
		}

		protected override object DoRedo()
		{
			IUnitConversionBase conversion;
			TypeSwitchableObject type = SwitchableUndoHelper.GetType(Control, _parentNode, out conversion);
			if (type == null)
				return null;
			// Cleared so that a redo after an undo records fresh positions instead of adding to
			// the old ones.
			_removed.Clear();
			foreach (RefConversionNodeNameAndIndex entry in _entries)
			{
				int iIndex = SwitchableUndoHelper.IndexOf(type, entry.EntryId);
				// Entries that are no longer in the type are skipped and not recorded.
				if (iIndex < 0)
					continue;
				// The index is read after the earlier removals in this loop. Example: removing A
				// and C from [A, B, C] records 0 for A and then 1 for C, in [B, C].
				_removed.Add(new KeyValuePair<int, ISwitchableTypeEntry>(iIndex, (ISwitchableTypeEntry)type.RefConversions[iIndex].Clone()));
				type.RemoveRefConversion(entry.EntryId);
				Control.RemoveRefConversionNodeFromView(entry.EntryId);
			}
			SwitchableUndoHelper.Changed(Control, conversion, type);
			return null;
		}

		protected override object DoUndo()
		{
			IUnitConversionBase conversion;
			TypeSwitchableObject type = SwitchableUndoHelper.GetType(Control, _parentNode, out conversion);
			if (type == null)
				return null;
			// Reversed order makes each recorded index valid again. With the example, C goes back
			// at 1 to give [B, C], then A at 0 to give [A, B, C].
			for (int i = _removed.Count - 1; i >= 0; i--)
			{
				// Clamped to the list's end, so a list that has shrunk gets the entry appended.
				int iIndex = System.Math.Min(_removed[i].Key, type.RefConversions.Count);
				ISwitchableTypeEntry added = type.InsertRefConversionAt(iIndex, _removed[i].Value);
				Control.AddRefConversionNodeToView(added, iIndex);
			}
			SwitchableUndoHelper.Changed(Control, conversion, type);
			return null;
		}
	}
}
