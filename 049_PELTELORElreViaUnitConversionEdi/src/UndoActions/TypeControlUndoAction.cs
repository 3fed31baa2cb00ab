/*
 * Records one edit of a conversion's type as an undo step. The constructor keeps only the
 * conversion's name and clones of the old and new type. Redo and Undo both go through Apply, which
 * finds the conversion by that name in the editor's object, sets the given type and the settings
 * text derived from it, and refreshes the table.
 */
using System;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.UnitConversionEditor.ConversionTable;
using PELTELOR.ElreVia.UnitConversionObject;

namespace PELTELOR.ElreVia.UnitConversionEditor
{
	/// <summary>
	/// A change in a conversion type's control (factor, offset, ...): the conversion takes the new
	/// type values and their settings text; undo the old ones, shown in the control again.
	/// </summary>
	public class TypeControlUndoAction : IUndoableAction
	{
		private string _stConversionName;
		private IConversionType _oldType;
		private IConversionType _newType;
		private UnitConversionEditor _editor;

		public TypeControlUndoAction(ConversionTableNode node, IConversionType oldType, IConversionType newType, IConversionTypeControlHost host)
		{
			if (node == null)
				throw new ArgumentNullException("node");
			_stConversionName = node.Conversion.ConversionName;
			_oldType = (IConversionType)oldType.Clone();
			_newType = (IConversionType)newType.Clone();
			_editor = host as UnitConversionEditor;
		}

		public string Description
		{
			get { return "NoDescription"; }
		}

		public object Redo()
		{
			return Apply(_newType);
		}

		public object Undo()
		{
			return Apply(_oldType);
		}

		/// <summary>
		/// Returning false keeps each type change a separate undo step.
		/// </summary>
		public bool Merge(IUndoableAction action)
		{
			return false;
		}

		private object Apply(IConversionType type)
		{
			IUnitConversionObject obj = _editor.GetConversionObject(true);
			// If no conversion of that name is found, the step does nothing and returns null.
			IUnitConversionBase conversion = obj == null ? null : obj.GetConversion(_stConversionName);
			if (conversion == null)
				return null;
			conversion.ConversionType = (IConversionType)type.Clone();
			conversion.ConversionSetting = conversion.ConversionType.TypeSettingsInfo();
			_editor.RefreshNode(conversion);
			// The type control is reloaded only when this conversion's node is the selected one.
			if (_editor.ConversionEqualNodeSelection(conversion))
				_editor.ReloadTypeControlValues(conversion);
			return conversion;
		}
	}
}
