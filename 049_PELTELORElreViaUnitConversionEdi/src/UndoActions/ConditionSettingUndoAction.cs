/*
 * Records one change of a conversion's condition value as the conversion's name plus the old and
 * new texts. Redo applies the new text and Undo the old one, both through Apply, which finds the
 * conversion by that name in the object held for modification. It then sets the value, redraws the
 * row, and reloads the condition control only while that conversion is the table's selection.
 */
using System;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.UnitConversionEditor.ConversionTable;
using PELTELOR.ElreVia.UnitConversionObject;

namespace PELTELOR.ElreVia.UnitConversionEditor
{
	/// <summary>
	/// A change of a conversion's condition value (the languages or the variable comparison); undo
	/// gives the former value back, shown in the condition control again.
	/// </summary>
	public class ConditionSettingUndoAction : IUndoableAction
	{
		private string _stConversionName;
		private string _stOldValue;
		private string _stNewValue;
		private UnitConversionEditor _editor;

		public ConditionSettingUndoAction(ConversionTableNode node, string stOldValue, string stNewValue, IConversionTypeControlHost host)
		{
			if (node == null)
				throw new ArgumentNullException("node");
			_stConversionName = node.Conversion.ConversionName;
			_stOldValue = stOldValue;
			_stNewValue = stNewValue;
			// Only a UnitConversionEditor host is kept; any other host leaves the field null.
			_editor = host as UnitConversionEditor;
		}

		public string Description
		{
			get { return "NoDescription"; }
		}

		public object Redo()
		{
			return Apply(_stNewValue);
		}

		public object Undo()
		{
			return Apply(_stOldValue);
		}

		public bool Merge(IUndoableAction action)
		{
			return false;
		}

		private object Apply(string stValue)
		{
			IUnitConversionObject obj = _editor.GetConversionObject(true);
			IUnitConversionBase conversion = obj == null ? null : obj.GetConversion(_stConversionName);
			// A conversion renamed or removed after this action was recorded is not found, so
			// nothing changes and null is returned.
			if (conversion == null)
				return null;
			conversion.ConditionValue = stValue;
			_editor.RefreshNode(conversion);
			// After the selection moves to another row, undo still changes the value and the row,
			// but leaves the condition control as it is.
			if (_editor.ConversionEqualNodeSelection(conversion))
				_editor.ReloadConversionSettingValues(conversion.ConversionCondition, stValue);
			return conversion;
		}
	}
}
